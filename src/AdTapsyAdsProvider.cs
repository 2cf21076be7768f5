/*
 * Adapts the static AdTapsy SDK to AdProvider: init opens a session with the iOS ID on iPhone
 * players and the Android ID on every other platform, then subscribes to the SDK's static events.
 * Each show call records the requested type in _activeAdType so the SDK's parameterless events can
 * be forwarded with it. Only interstitials reach the SDK; video, rewarded video and app wall just
 * log.
 */
using UnityEngine;

public class AdTapsyAdsProvider : AdProvider {
   
   	/// <summary>
   	/// Type of the last show request; every forwarded event reports it.
   	/// </summary>
   	private AdProvider.AdType _activeAdType;
   	
	public AdTapsyAdsProvider(string android_id, string ios_id, bool testMode)
	{
		id_Android = android_id;
		id_iOS = ios_id;
		this.testMode = testMode;
	}
	
	public override void init()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			AdTapsy.StartSessionIOS (id_iOS);
		} else {
			AdTapsy.StartSessionAndroid (id_Android);
		}

		registerEvents ();
	}
	
	public override void shutdown()
	{
		unregisterEvents ();
	}
	
	// --- Registering Events ---- START 
	private void registerEvents()
	{
		AdTapsy.OnAdShown += _onAdShown;
		AdTapsy.OnAdSkipped += _onAdSkipped;
		AdTapsy.OnAdFailedToShow += _onAdFailedToShow;
		AdTapsy.OnAdClicked += _onAdClicked;
	}
	
	/// <summary>
	/// Removes the same handlers registerEvents added, since the SDK events are static and outlive
	/// this object.
	/// </summary>
	private void unregisterEvents()
	{
		AdTapsy.OnAdShown -= _onAdShown;
		AdTapsy.OnAdSkipped -= _onAdSkipped;
		AdTapsy.OnAdFailedToShow -= _onAdFailedToShow;
		AdTapsy.OnAdClicked -= _onAdClicked;
	}
	
	// --- Default ad show method ---- //
	public override void showAppWall(string location)
	{
		Debug.Log("AppWall not supported");
		return;
	}
	
	public override void showInterstitial(string location)
	{
        _activeAdType = AdProvider.AdType.Interstitial;
		AdTapsy.ShowInterstitial ();
		return;
	}
	
	public override void showVideo(string location = null)
	{
		_activeAdType = AdProvider.AdType.Video;
		Debug.Log("Not supported");
		return;
	}
	
	public override void showRewardedVideo(string location = null)
	{
		// Rewarded requests are recorded as Video.
		showVideo (location);
		return;
	}

	// Event Handlers //////////////////
	public void _onAdShown()
	{
		Debug.Log("AdTapsy Ad shown");
		_trigger(onDidShowAd, _activeAdType);
	}
	
	public void _onAdSkipped()
	{
		Debug.Log("AdTapsy Ad skipped");
		_trigger(onDidSkipAd, _activeAdType);
	}
	
	public void _onAdFailedToShow()
	{
		Debug.Log("AdTapsy Ad failed to load");
		// Show failures are reported as load failures, which is what drives the manager's retry.
		_trigger(onDidFailToLoadAd, _activeAdType);
	}
	
	public void _onAdClicked()
	{
		Debug.Log("AdTapsy Ad clicked");
		_trigger(onDidClickAd, _activeAdType);
	}
}
