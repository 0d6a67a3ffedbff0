// Stand-in for UnityEngine's animator, camera, GUI, textures, audio and line renderer (Unity can't
// run here and is not rebuilt): only what the project's scripts and the example call. Nothing is
// drawn or played; what would be is recorded for the host (see StandInHost.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public struct AnimatorStateInfo {
		public int tagHash;
		public float normalizedTime;
	}

	// Runs the controller table that the scene gives (StandInHost.SetController): each layer plays one
	// state at a time. The animations hold the pose the bones had when the animator first ran, as an
	// animation poses them every frame before LateUpdate.
	public class Animator : Behaviour {
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		internal StandInHost.State[] states = new StandInHost.State[0];
		internal readonly StandInHost.State[] playing = new StandInHost.State[3];
		readonly float[] times = new float[3];
		Dictionary<Transform, Quaternion> pose;

		public static int StringToHash ( string name ) {
			int hash = -2128831035;
			foreach ( char c in name )
				hash = unchecked( ( hash ^ c ) * 16777619 );
			return hash;
		}

		T Get<T> ( string name ) {
			object value;
			return parameters.TryGetValue( name, out value ) ? (T)value : default( T );
		}
		public bool GetBool ( string name ) { return Get<bool>( name ); }
		public void SetBool ( string name, bool value ) { parameters[name] = value; }
		public int GetInteger ( string name ) { return Get<int>( name ); }
		public void SetInteger ( string name, int value ) { parameters[name] = value; }
		public float GetFloat ( string name ) { return Get<float>( name ); }
		public void SetFloat ( string name, float value ) { parameters[name] = value; }
		public void SetFloat ( string name, float value, float dampTime, float deltaTime ) {
			SetFloat( name, Mathf.Lerp( GetFloat( name ), value, deltaTime / dampTime ) );
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo ( int layerIndex ) {
			StandInHost.State state = playing[layerIndex];
			return new AnimatorStateInfo { tagHash = state == null ? 0 : StringToHash( state.Tag ), normalizedTime = times[layerIndex] };
		}
		/// <summary>
		/// Always false in this stub, unlike Unity, where it is true while the layer blends from
		/// one state to another.
		/// </summary>
		public bool IsInTransition ( int layerIndex ) { return false; }

		internal void Step () {
			if ( pose == null ) {
				pose = new Dictionary<Transform, Quaternion>();
				foreach ( Transform bone in GetComponentsInChildren<Transform>() )
					if ( bone != transform )
						pose[bone] = bone.localRotation;
			}
			foreach ( KeyValuePair<Transform, Quaternion> bone in pose )
				bone.Key.localRotation = bone.Value;

			for ( int layer = 0; layer < playing.Length; layer++ ) {
				if ( playing[layer] != null && ( times[layer] += Time.deltaTime / playing[layer].Length ) >= 1 )
					playing[layer] = null;
				if ( playing[layer] == null ) {
					playing[layer] = Array.Find( states, s => s.Layer == layer && GetBool( s.Bool ) );
					times[layer] = 0;
				}
			}
		}
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60;

		public static Camera main {
			get {
				GameObject found = StandInHost.objects.Find( o => o.activeInHierarchy && o.CompareTag( "MainCamera" ) && o.GetComponent<Camera>() != null );
				return found == null ? null : found.GetComponent<Camera>();
			}
		}

		// Viewport (0,0) is the bottom left of the screen, (1,1) the top right.
		public Ray ViewportPointToRay ( Vector3 position ) {
			float height = (float)Math.Tan( fieldOfView * Mathf.Deg2Rad / 2 );
			Vector3 direction = new Vector3( ( 2 * position.x - 1 ) * height * Screen.width / Screen.height, ( 2 * position.y - 1 ) * height, 1 );
			return new Ray( transform.position, transform.rotation * direction );
		}
	}

	public enum ScaleMode { ScaleAndCrop, ScaleToFit }

	public static class GUI {
		public static Color color = Color.white;
		public static int depth;

		/// <summary>
		/// Only records the texture and rectangle for the host; the scale mode, alpha blend and
		/// aspect are ignored, where Unity would draw the texture.
		/// </summary>
		public static void DrawTexture ( Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect ) {
			StandInHost.drawn.Add( Tuple.Create( image, position ) );
		}
	}

	public class Texture : Object { }

	public class AudioClip : Object {
		public float length { get; private set; }

		public static AudioClip Create ( string name, int lengthSamples, int channels, int frequency, bool stream ) {
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;

		/// <summary>
		/// Only records the clip's name for the host; volume and pitch are ignored, where Unity
		/// would play the clip with them.
		/// </summary>
		public void Play () { StandInHost.heard.Add( clip.name ); }
	}

	public class LineRenderer : Component {
		readonly List<Vector3> points = new List<Vector3>();

		public bool enabled = true;
		public float startWidth, endWidth;
		public int positionCount { get { return points.Count; } }

		public void SetWidth ( float start, float end ) {
			startWidth = start;
			endWidth = end;
		}
		public void SetVertexCount ( int count ) {
			if ( count < points.Count )
				points.RemoveRange( count, points.Count - count );
			while ( points.Count < count )
				points.Add( Vector3.zero );
		}
		public void SetPosition ( int index, Vector3 position ) { points[index] = position; }
		public Vector3 GetPosition ( int index ) { return points[index]; }
	}
}
