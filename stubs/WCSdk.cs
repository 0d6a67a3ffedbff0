// Stand-in for WCSdk, the analytics SDK that the menu logs with, which no registry here serves:
// it writes what it is asked to log through Debug.Log.
using UnityEngine;

public class WCSdk {
	public static readonly WCSdk Instance = new WCSdk();

	public void ShowSequence ( int sequence ) { Debug.Log( "WCSdk event: sequence " + sequence ); }
	public void LogScreen ( string screen ) { Debug.Log( "WCSdk screen: " + screen ); }
}
