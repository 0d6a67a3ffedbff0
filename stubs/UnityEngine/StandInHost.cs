// Stand-in for the part of the Unity player that runs around the scripts (Unity can't run here and
// is not rebuilt): it builds the registered scene, takes each frame's input, runs the frame loop in
// Unity's order, and keeps what was drawn and heard. Only the host (the example and the tests) calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class StandInHost {
		// One row of the controller table that stands for the animator controller asset: the state
		// starts from its layer's default state when its bool is true, and plays for Length seconds.
		public class State {
			public readonly string Bool, Tag;
			public readonly int Layer;
			public readonly float Length;
			public State ( string boolName, string tag, int layer = 0, float length = 1 ) {
				Bool = boolName;
				Tag = tag;
				Layer = layer;
				Length = length;
			}
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Tuple<Texture, Rect>> drawn = new List<Tuple<Texture, Rect>>();
		internal static readonly List<string> heard = new List<string>();
		internal static readonly List<Tuple<GameObject, float>> pendingDestroys = new List<Tuple<GameObject, float>>();
		internal static int levelToLoad = -1;
		static readonly List<Tuple<MonoBehaviour, IEnumerator, float, int>> coroutines = new List<Tuple<MonoBehaviour, IEnumerator, float, int>>();
		static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
		static Action buildScene;
		static int frame;

		// What OnGUI drew in the last frame.
		public static IReadOnlyList<Tuple<Texture, Rect>> Drawn { get { return drawn; } }

		// The clips played since the last call.
		public static string[] TakeHeard () {
			string[] clips = heard.ToArray();
			heard.Clear();
			return clips;
		}

		// Registers the code that builds scene 0 and builds it, on a 1920x1080 screen.
		public static void Start ( Action sceneBuilder ) {
			objects.Clear();
			pendingDestroys.Clear();
			coroutines.Clear();
			heard.Clear();
			drawn.Clear();
			Physics.Reset();
			Input.held.Clear();
			Input.axes.Clear();
			levelToLoad = -1;
			frame = 0;
			Time.time = 0;
			Screen.width = 1920;
			Screen.height = 1080;
			buildScene = sceneBuilder;
			Build();
		}
		static void Build () {
			buildScene();
			AwakeAll();
		}

		// Keeps the object out of the scene, as a prefab that Instantiate copies.
		public static void Prefab ( GameObject prefab ) {
			objects.Remove( prefab );
			foreach ( Transform child in prefab.transform.children )
				Prefab( child.gameObject );
		}

		public static void SetController ( Animator animator, params State[] states ) { animator.states = states; }

		// The bools of the states that the animator's layers play.
		public static string[] Playing ( Animator animator ) {
			return animator.playing.Where( s => s != null ).Select( s => s.Bool ).ToArray();
		}

		// One frame with these keys and buttons held and these axis values.
		public static void Frame ( IEnumerable<string> held, IDictionary<string, float> axes ) {
			Input.heldBefore = Input.held;
			Input.held = new HashSet<string>( held );
			Input.axes = new Dictionary<string, float>( axes );
			Time.time = ++frame * Time.fixedDeltaTime;

			AwakeAll();
			foreach ( MonoBehaviour b in Behaviours().Where( b => !b.started ) ) {
				b.started = true;
				Call( b, "Start" );
			}
			Send( "FixedUpdate" );
			Physics.Step();
			Send( "Update" );
			foreach ( var routine in coroutines.ToArray() ) {
				if ( routine.Item4 == frame || Time.time < routine.Item3 - 0.0001f )
					continue;
				coroutines.Remove( routine );
				if ( Object.Alive( routine.Item1 ) && routine.Item1.gameObject.activeInHierarchy )
					Continue( routine.Item1, routine.Item2 );
			}
			foreach ( Animator animator in Active<Animator>() )
				if ( animator.enabled )
					animator.Step();
			Send( "LateUpdate" );
			drawn.Clear();
			Send( "OnGUI" );

			foreach ( var due in pendingDestroys.Where( d => d.Item2 <= Time.time ).ToArray() ) {
				pendingDestroys.Remove( due );
				DestroyNow( due.Item1 );
			}
			if ( levelToLoad >= 0 ) {
				levelToLoad = -1;
				foreach ( GameObject o in objects.Where( o => o.transform.parent == null && !o.keptOnLoad ).ToArray() )
					DestroyNow( o );
				Build();
			}
		}

		// The components of that type on the scene's active objects.
		internal static T[] Active<T> () {
			return objects.Where( o => o.activeInHierarchy ).SelectMany( o => o.components.OfType<T>() ).ToArray();
		}
		static MonoBehaviour[] Behaviours () {
			return Active<MonoBehaviour>().Where( b => b.enabled ).ToArray();
		}
		static void Send ( string message ) {
			foreach ( MonoBehaviour b in Behaviours() )
				if ( b.started && Object.Alive( b ) && b.enabled && b.gameObject.activeInHierarchy )
					Call( b, message );
		}

		internal static void AwakeAll () {
			foreach ( MonoBehaviour b in Active<MonoBehaviour>().Where( b => !b.awoken ) ) {
				b.awoken = true;
				Call( b, "Awake" );
			}
		}

		// Calls the script's method of that name, whatever its visibility, with the argument if it takes one.
		internal static void Call ( MonoBehaviour behaviour, string name, object argument = null ) {
			Tuple<Type, string> key = Tuple.Create( behaviour.GetType(), name );
			MethodInfo method;
			if ( !methods.TryGetValue( key, out method ) ) {
				for ( Type t = behaviour.GetType(); method == null && t != typeof( MonoBehaviour ); t = t.BaseType )
					method = t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ).FirstOrDefault( m => m.Name == name && m.GetParameters().Length < 2 );
				methods[key] = method;
			}
			if ( method != null )
				method.Invoke( behaviour, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { argument }, null );
		}

		// Runs the coroutine to its first yield now, then on later frames once its wait is over.
		internal static void StartCoroutine ( MonoBehaviour owner, IEnumerator routine ) { Continue( owner, routine ); }
		static void Continue ( MonoBehaviour owner, IEnumerator routine ) {
			if ( !routine.MoveNext() )
				return;
			WaitForSeconds wait = routine.Current as WaitForSeconds;
			coroutines.Add( Tuple.Create( owner, routine, Time.time + ( wait == null ? 0 : wait.seconds ), frame ) );
		}

		// Copies the object with its children and components; references inside the copied tree are
		// pointed at the copies, as Instantiate does.
		internal static GameObject Copy ( GameObject original, Transform parent, Dictionary<Object, Object> copies ) {
			GameObject copy = new GameObject( parent == null ? original.name + "(Clone)" : original.name );
			copy.tag = original.tag;
			copy.layer = original.layer;
			copy.SetActive( original.activeSelf );
			Transform from = original.transform, to = copy.transform;
			to.parent = parent;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			copies[original] = copy;
			copies[from] = to;
			foreach ( Component c in original.components.Skip( 1 ) ) {
				Component clone = c.Clone();
				clone.gameObject = copy;
				if ( clone is MonoBehaviour behaviour )
					behaviour.awoken = behaviour.started = false;
				copy.components.Add( clone );
				copies[c] = clone;
			}
			foreach ( Transform child in from.children )
				Copy( child.gameObject, to, copies );
			if ( parent == null )
				foreach ( Component c in copies.Values.OfType<Component>().ToArray() )
					for ( Type t = c.GetType(); t != typeof( Component ); t = t.BaseType )
						foreach ( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
							Object value = f.GetValue( c ) as Object, replacement;
							if ( value != null && copies.TryGetValue( value, out replacement ) )
								f.SetValue( c, replacement );
						}
			return copy;
		}

		static void DestroyNow ( GameObject o ) {
			if ( o.destroyed )
				return;
			foreach ( Transform child in o.transform.children.ToArray() )
				DestroyNow( child.gameObject );
			o.transform.parent = null;
			o.destroyed = true;
			foreach ( Component c in o.components )
				c.destroyed = true;
			objects.Remove( o );
		}
	}
}
