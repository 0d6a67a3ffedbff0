// Stand-in for the Unity Ads package (UnityEngine.Advertisements): the ad service is not rebuilt.
// Every zone is ready and each ad is watched to the end, unless a test's own call sets
// AdServiceStandIn otherwise.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static bool isReady ( string zoneId ) { return AdServiceStandIn.Ready; }
		public static void Show ( string zoneId, ShowOptions options ) {
			if ( options.resultCallback != null )
				options.resultCallback( AdServiceStandIn.Result );
		}
	}

	// For tests only: whether zones are ready and how the viewer ends each ad.
	public static class AdServiceStandIn {
		public static bool Ready = true;
		public static ShowResult Result = ShowResult.Finished;
	}
}
