// Stand-in for the sample assets' cross-platform input (UnitySampleAssets.CrossPlatformInput),
// which no registry here serves: it answers from UnityEngine.Input, the host's input for the frame.
namespace UnitySampleAssets.CrossPlatformInput {
	public static class CrossPlatformInputManager {
		public static float GetAxis ( string name ) { return UnityEngine.Input.GetAxis( name ); }
		public static bool GetButton ( string name ) { return UnityEngine.Input.GetButton( name ); }
		public static bool GetButtonDown ( string name ) { return UnityEngine.Input.GetButtonDown( name ); }
	}
}
