/*
 * Defines the shared shape of an ad network wrapper: subclasses implement init, shutdown and one
 * show method per ad type, and report outcomes through public AdEvent delegates that a consumer
 * assigns. _trigger is the subclass-side way to raise an event, either with a prepared AdEvent or
 * by building one that names this provider and copies rewardCollected. The didShowAd, didClickAd
 * and rewardCollected flags are per-provider state that reset clears.
 */
using System;
using UnityEngine;

// --- This class provides interfaces to display other types of ads like [Interstitial, Video, AppWall]
public abstract class AdProvider {
	
	protected bool testMode = false;
	
	protected string id_Android = null;
	protected string id_iOS = null;
	protected string id_WP8 = null;
	protected string id_Facebook = null;
	
	protected string id_Web = null;
	protected string id_Windows = null;
	protected string id_MacOS = null;
	protected string id_Linux = null;
	
	// --- These are the delegates used for EventHandling
	public Action<AdEvent> onWillShowAd = null;
	public Action<AdEvent> onDidShowAd = null;
	public Action<AdEvent> onDidCloseAd = null;
	public Action<AdEvent> onDidClickAd = null;
	public Action<AdEvent> onDidSkipAd = null;
	public Action<AdEvent> onDidFailToLoadAd = null;
	public Action<AdEvent> onDidFailToRegisterClick = null;
	public Action<AdEvent> onDidStartCachingAd = null;
	public Action<AdEvent> onDidCacheAd = null;
	
	public bool didShowAd = false;
	public bool didClickAd = false;
	
	public bool waitForAdClose = false;
    public bool rewardCollected = false;
 
	#region " ---- EVENTS ---- "
	
	/// <summary>
	/// Payload naming the raising provider and ad type, so handlers can retry or read that
	/// provider's settings.
	/// </summary>
	public class AdEvent : EventArgs
	{
		public AdProvider provider;
		public AdProvider.AdType adType;
		public bool rewardCollected = false;
		public string responseMessage = string.Empty;
		
		public AdEvent(AdProvider provider, AdProvider.AdType adType) : base()
		{
			this.provider = provider;
			this.adType = adType;
		}
	}
	
	#endregion
	
	#region " ---- Types ---- "
	
	public enum AdType { 
		Interstitial, 
		Video, 
        RewardedVideo, 
		Banner, 
		AppWall,
	}
	
	#endregion
	
	// ------------- PUBLIC METHODS --------------------------- //
	public abstract void init();
	public abstract void shutdown();
	
	public abstract void showInterstitial(string location);
	public abstract void showVideo(string location);
	public abstract void showRewardedVideo(string location);
	public abstract void showAppWall(string location);
	
	/// <summary>
	/// Does nothing by default, so networks without caching ignore cache requests.
	/// </summary>
	public virtual void cacheAd(AdType adType, string location)
	{
	}
	
	/// <summary>
	/// Detaches every consumer, including the caching delegates.
	/// </summary>
	public void removeAllCallbacks()
	{
		onWillShowAd = null;
		onDidShowAd = null;
		onDidCloseAd = null;
		onDidClickAd = null;
		onDidSkipAd = null;
		onDidFailToLoadAd = null;
		onDidFailToRegisterClick = null;
		onDidStartCachingAd = null; 
		onDidCacheAd = null;
	}
	
	protected void reset()
	{
		didShowAd = false;
		didClickAd = false;
        rewardCollected = false;
	}
	
	protected void _trigger(Action<AdEvent> callback, AdEvent evt)
	{
		if (null != callback) {
			callback.Invoke(evt);
			callback = null;
		}
	}
	
	protected void _trigger(Action<AdEvent> callback, AdType adType)
	{
		// With no listener, no event object is built.
		if (null != callback) {
			AdEvent evt = new AdEvent(this, adType);
            evt.rewardCollected = rewardCollected;
			callback.Invoke(evt);
			
			callback = null;
		}
	}
}
