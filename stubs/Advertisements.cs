// Stand-in for the Unity Ads package (UnityEngine.Advertisements): the ad service is not rebuilt.
// Every zone configured in AdServiceStandIn.Zones is ready and each ad is watched to the end,
// unless a test's own call sets AdServiceStandIn otherwise.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static bool isReady ( string zoneId ) { return AdServiceStandIn.Ready && Array.IndexOf( AdServiceStandIn.Zones, zoneId ) >= 0; }
		public static void Show ( string zoneId, ShowOptions options ) {
			if ( options.resultCallback != null )
				options.resultCallback( AdServiceStandIn.Result );
		}
	}

	// The zones set up for the game, as the service's dashboard holds them; for tests only, whether
	// zones are ready and how the viewer ends each ad.
	public static class AdServiceStandIn {
		public static string[] Zones = new string[0];
		public static bool Ready = true;
		public static ShowResult Result = ShowResult.Finished;
	}
}
