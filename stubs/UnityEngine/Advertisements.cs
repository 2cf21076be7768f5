// Stand-in for Unity Ads (UnityEngine.Advertisements): once initialized, an ad is ready (cached at
// once), and Show plays it to the end at once (ShowResult.Finished); with no internet connection
// the ad fails to load and Show answers ShowResult.Failed.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public bool pause;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		private static bool _initialized;

		public static bool isSupported { get { return true; } }

		public static bool allowPrecache { get; set; }

		public static void Initialize(string appId, bool testMode = false) { _initialized = true; }

		public static bool isReady(string zoneId = null)
		{
			return _initialized;
		}

		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			ShowResult result = isReady(zoneId) && Application.internetReachability != NetworkReachability.NotReachable ? ShowResult.Finished : ShowResult.Failed;
			if (options != null && options.resultCallback != null) options.resultCallback(result);
		}
	}
}
