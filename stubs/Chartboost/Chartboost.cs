// Stand-in for the Chartboost ads plugin (ChartboostSDK.Chartboost, CBLocation): caching succeeds
// at once and showing plays the whole ad at once, raising the events a shown and closed ad raises.
// With no internet connection every request fails to load with InternetUnavailable.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		private static readonly Dictionary<string, CBLocation> _locations = new Dictionary<string, CBLocation>();
		private readonly string _name;

		private CBLocation(string name) { _name = name; }

		public static CBLocation locationFromName(string name)
		{
			CBLocation location;
			if (!_locations.TryGetValue(name, out location))
				_locations[name] = location = new CBLocation(name);
			return location;
		}

		public override string ToString() { return _name; }
	}

	public static class Chartboost
	{
		public const int RewardedVideoReward = 10;

		public static Action<CBLocation, CBImpressionError> didFailToLoadInterstitial, didFailToLoadMoreApps, didFailToLoadRewardedVideo, didFailToLoadInPlay, didFailToRecordClick;
		public static Action<CBLocation> didDismissInterstitial, didCloseInterstitial, didClickInterstitial, didCacheInterstitial, didDisplayInterstitial;
		public static Action<CBLocation> didDismissMoreApps, didCloseMoreApps, didClickMoreApps, didCacheMoreApps, didDisplayMoreApps;
		public static Action<CBLocation> didDismissRewardedVideo, didCloseRewardedVideo, didClickRewardedVideo, didCacheRewardedVideo, didDisplayRewardedVideo;
		public static Action<CBLocation> didCacheInPlay, willDisplayVideo;
		public static Func<CBLocation, bool> shouldDisplayInterstitial, shouldDisplayMoreApps, shouldDisplayRewardedVideo;
		public static Action<CBLocation, int> didCompleteRewardedVideo;
		public static Action didPauseClickForConfirmation;

		private static bool offline { get { return Application.internetReachability == NetworkReachability.NotReachable; } }

		/// <summary>
		/// Both outcomes are raised at once, inside the call; the real SDK reports caching later,
		/// from its native side, so callers here see didCache or didFail before the cache call
		/// returns.
		/// </summary>
		private static void cache(CBLocation location, Action<CBLocation> didCache, Action<CBLocation, CBImpressionError> didFail)
		{
			if (offline) didFail?.Invoke(location, CBImpressionError.InternetUnavailable);
			else didCache?.Invoke(location);
		}

		public static void cacheInterstitial(CBLocation location) { cache(location, didCacheInterstitial, didFailToLoadInterstitial); }
		public static void cacheRewardedVideo(CBLocation location) { cache(location, didCacheRewardedVideo, didFailToLoadRewardedVideo); }
		public static void cacheMoreApps(CBLocation location) { cache(location, didCacheMoreApps, didFailToLoadMoreApps); }

		public static void showInterstitial(CBLocation location)
		{
			if (offline) { didFailToLoadInterstitial?.Invoke(location, CBImpressionError.InternetUnavailable); return; }
			if (shouldDisplayInterstitial != null && !shouldDisplayInterstitial(location)) return;
			didDisplayInterstitial?.Invoke(location);
			didCloseInterstitial?.Invoke(location);
			didDismissInterstitial?.Invoke(location);
		}

		public static void showRewardedVideo(CBLocation location)
		{
			if (offline) { didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.InternetUnavailable); return; }
			if (shouldDisplayRewardedVideo != null && !shouldDisplayRewardedVideo(location)) return;
			willDisplayVideo?.Invoke(location);
			didDisplayRewardedVideo?.Invoke(location);
			// The reward here is always 10; the real SDK passes the amount set for that location
			// in the Chartboost dashboard.
			didCompleteRewardedVideo?.Invoke(location, RewardedVideoReward);
			didCloseRewardedVideo?.Invoke(location);
			didDismissRewardedVideo?.Invoke(location);
		}

		public static void showMoreApps(CBLocation location)
		{
			if (offline) { didFailToLoadMoreApps?.Invoke(location, CBImpressionError.InternetUnavailable); return; }
			if (shouldDisplayMoreApps != null && !shouldDisplayMoreApps(location)) return;
			didDisplayMoreApps?.Invoke(location);
			didCloseMoreApps?.Invoke(location);
			didDismissMoreApps?.Invoke(location);
		}
	}
}
