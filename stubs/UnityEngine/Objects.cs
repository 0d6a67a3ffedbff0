// Stand-in for UnityEngine's objects, components, transforms, input, time, screen and application
// (Unity can't run here and is not rebuilt): only what the project's scripts and the example call.
// The frame loop that drives them is in StandInHost.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;

		public virtual string name { get; set; }

		// As in Unity, a destroyed object compares equal to null and reads as false.
		internal static bool Alive ( Object o ) { return !ReferenceEquals( o, null ) && !o.destroyed; }
		public static implicit operator bool ( Object o ) { return Alive( o ); }
		public static bool operator == ( Object a, Object b ) { return Alive( a ) || Alive( b ) ? ReferenceEquals( a, b ) : true; }
		public static bool operator != ( Object a, Object b ) { return !( a == b ); }
		public override bool Equals ( object other ) { return base.Equals( other ); }
		public override int GetHashCode () { return base.GetHashCode(); }

		/// <summary>
		/// Only a GameObject can be copied here. Unity also takes a component, clones its object
		/// and returns the copied component, where this cast throws.
		/// </summary>
		public static Object Instantiate ( Object original, Vector3 position, Quaternion rotation ) {
			GameObject copy = StandInHost.Copy( (GameObject)original, null, new Dictionary<Object, Object>() );
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			StandInHost.AwakeAll();
			return copy;
		}
		// Destroyed at the end of the frame, or t seconds later.
		public static void Destroy ( Object obj, float t = 0 ) { StandInHost.pendingDestroys.Add( Tuple.Create( (GameObject)obj, Time.time + t ) ); }
		public static void DontDestroyOnLoad ( Object obj ) { ( (GameObject)obj ).keptOnLoad = true; }
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool keptOnLoad;

		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; private set; }

		public GameObject ( string name ) {
			this.name = name;
			activeSelf = true;
			AddComponent<Transform>();
			StandInHost.objects.Add( this );
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeInHierarchy { get { return activeSelf && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy ); } }
		/// <summary>
		/// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
		/// scripts.
		/// </summary>
		public void SetActive ( bool value ) { activeSelf = value; }
		public bool CompareTag ( string tag ) { return this.tag == tag; }

		/// <summary>
		/// Names are compared whole here; Unity also accepts a slash-separated path through the
		/// hierarchy.
		/// </summary>
		public static GameObject Find ( string name ) {
			return StandInHost.objects.Find( o => o.name == name && o.activeInHierarchy );
		}

		public T AddComponent<T> () where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add( component );
			return component;
		}
		public T GetComponent<T> () {
			foreach ( Component c in components )
				if ( c is T found )
					return found;
			return default( T );
		}
		public T[] GetComponentsInChildren<T> () {
			List<T> found = new List<T>();
			if ( activeInHierarchy ) {
				foreach ( Component c in components )
					if ( c is T t )
						found.Add( t );
				foreach ( Transform child in transform.children )
					found.AddRange( child.gameObject.GetComponentsInChildren<T>() );
			}
			return found.ToArray();
		}

		// Calls the method on every script of this object that has it, with or without the argument.
		public void SendMessage ( string methodName, object value, SendMessageOptions options ) {
			// The options are ignored. Unity logs an error under RequireReceiver when no script
			// has the method; this stub never does.
			if ( !activeInHierarchy )
				return;
			foreach ( Component c in components.ToArray() )
				if ( c is MonoBehaviour behaviour )
					StandInHost.Call( behaviour, methodName, value );
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T> () { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T> () { return gameObject.GetComponentsInChildren<T>(); }
		public bool CompareTag ( string tag ) { return gameObject.CompareTag( tag ); }
		public void SendMessageUpwards ( string methodName, object value, SendMessageOptions options ) {
			for ( Transform t = transform; t != null; t = t.parent )
				t.gameObject.SendMessage( methodName, value, options );
		}
		internal Component Clone () { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public void StartCoroutine ( IEnumerator routine ) { StandInHost.StartCoroutine( this, routine ); }
	}

	public class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds ( float seconds ) { this.seconds = seconds; }
	}

	public class Transform : Component {
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		// Setting the parent keeps the world position and rotation, as in Unity.
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				if ( parentTransform != null )
					parentTransform.children.Remove( this );
				parentTransform = value;
				if ( value != null )
					value.children.Add( this );
				position = worldPosition;
				rotation = worldRotation;
			}
		}
		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint( localPosition ); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint( value ); }
		}
		public Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse( parentTransform.rotation ) * value; }
		}
		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale( parentTransform.lossyScale, localScale ); } }
		public Vector3 localEulerAngles { set { localRotation = Quaternion.Euler( value ); } }
		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation( value ); }
		}
		public Vector3 right { get { return rotation * Vector3.right; } }

		public void Translate ( Vector3 translation ) { position += rotation * translation; }
		public Vector3 TransformPoint ( Vector3 point ) {
			point = localPosition + localRotation * Vector3.Scale( localScale, point );
			return parentTransform == null ? point : parentTransform.TransformPoint( point );
		}
		public Vector3 InverseTransformPoint ( Vector3 point ) {
			if ( parentTransform != null )
				point = parentTransform.InverseTransformPoint( point );
			point = Quaternion.Inverse( localRotation ) * ( point - localPosition );
			return new Vector3( point.x / localScale.x, point.y / localScale.y, point.z / localScale.z );
		}
		public Vector3 InverseTransformDirection ( Vector3 direction ) { return Quaternion.Inverse( rotation ) * direction; }
	}

	public class HideInInspector : Attribute { }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum KeyCode { C, R, S, W, LeftShift }

	public static class Debug {
		public static void Log ( object message ) { Console.WriteLine( message ); }
	}

	public static class Time {
		public static float time { get; internal set; }
		/// <summary>
		/// Always 0.02 s, the fixed step, where Unity gives the time the last frame took.
		/// </summary>
		public static float deltaTime { get { return fixedDeltaTime; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		/// <summary>
		/// Fixed at 1 and read-only, where Unity's timeScale can be set.
		/// </summary>
		public static float timeScale { get { return 1; } }
	}

	public static class Screen {
		public static int width { get; internal set; }
		public static int height { get; internal set; }
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
	}

	public static class Application {
		/// <summary>
		/// Always 0 here, even after LoadLevel; Unity gives the index of the last loaded scene.
		/// </summary>
		public static int loadedLevel { get { return 0; } }
		// The scene is built again at the end of the frame.
		public static void LoadLevel ( int index ) { StandInHost.levelToLoad = index; }
	}

	// Keys and buttons by name (KeyCode names, button names, "Mouse0" to "Mouse2"), as the host sets them for the frame.
	public static class Input {
		internal static HashSet<string> held = new HashSet<string>(), heldBefore = new HashSet<string>();
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool GetKey ( KeyCode key ) { return held.Contains( key.ToString() ); }
		public static bool GetKeyDown ( KeyCode key ) { return GetButtonDown( key.ToString() ); }
		public static bool GetMouseButtonDown ( int button ) { return GetButtonDown( "Mouse" + button ); }
		public static bool GetButton ( string buttonName ) { return held.Contains( buttonName ); }
		public static bool GetButtonDown ( string buttonName ) { return held.Contains( buttonName ) && !heldBefore.Contains( buttonName ); }
		public static float GetAxis ( string axisName ) {
			float value;
			axes.TryGetValue( axisName, out value );
			return value;
		}
	}
}
