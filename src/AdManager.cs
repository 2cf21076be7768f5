/*
 * Routes every ad request in the game to a per-network AdProvider. Static show and cache calls
 * forward to the scene's AdManager, which resolves BEST_FIT by rotating through inspector-set
 * network lists, creates and initialises each provider once, and wires the provider's events to
 * its own handlers. The request's location and callback are kept in shared fields, so a load
 * failure can retry once on the next network and the callback fires once on close, skip or final
 * failure. Video and interstitial rotation go back to their first networks after every 180 seconds
 * of uptime.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//
//		Usage:
//			AdManager.showInterstitial(AdManager.AdLocations.Startup, callback_method);
//

public class AdManager : MonoBehaviour {
	
	/// <summary>
	/// Inspector-ordered network lists that BEST_FIT requests walk through; each list in use needs
	/// at least one entry, since indexes are taken modulo its length.
	/// </summary>
	public AdNetwork[] interstitialAdNetworks;
	public AdNetwork[] videoAdNetworks;
	public AdNetwork[] appwallAdNetworks;
	
	
	[TextArea]
	public string adTapsyID_IOS;
	[TextArea]
	public string adTapsyID_Android;
	[TextArea]
	public string adTapsyID_WP8;
	
	[TextArea]
	public string unityAdsID_Android;
	[TextArea]
	public string unityAdsID_IOS;
	
	/// <summary>
	/// Host pinged by checkInternetConnectionAsync; leaving it empty turns that check into a no-op.
	/// </summary>
	public string testServerIP;
	
	//New Ad Locations   
	private string _lastShownAdLocation;
	/// <summary>
	/// Retry count after a load failure: 0 allows one retry on the next network, 1 means the next
	/// failure ends the request.
	/// </summary>
	private int _adLoadTryCounter = 0;
	
	/// <summary>
	/// Positions into the matching network lists, advanced by rotateAdNetwork after a failure.
	/// </summary>
	private int _networkRotationVideo = 0;
	private int _networkRotationInterstitial = 0;
	private int _networkRotationAppWall = 0;
	
	/// <summary>
	/// Seconds of uptime after which video and interstitial rotation return to their first
	/// networks.
	/// </summary>
	private float _adNetworkResetInterval = 180f;
	
	private float _uptimeTimer = 0f;
	
	//--- Global Events ---//
	public static Action onWillShowAd;
	public static Action<string> onDidClickAd;
	public static Action onNoInternetConnection;
	
	//--- Variables ---//
	public static bool connectionAvailable = false; 
	
	/// <summary>
	/// Reset by listenTo at each show request and set by provider events, so they describe only the
	/// latest request.
	/// </summary>
	public static bool didShowAd = false;
    public static bool didClickAd = false;
    
	/// <summary>
	/// Callback of the single request in flight; a new show call replaces it, and _triggerCallback
	/// clears it after calling it.
	/// </summary>
	private static AdCallback _activeAdCallback = null;
	
	/// <summary>
	/// completed is true only when the ad closed; skips and exhausted retries pass false.
	/// </summary>
	public delegate void AdCallback(bool completed, bool userCanceled = false);
	
	#region " ---- Properties ---- "
	
	public enum AdNetwork {
		/// <summary>
		/// BEST_FIT has no provider of its own; getAdProvider swaps it for the rotated network from
		/// the list for the ad type.
		/// </summary>
		BEST_FIT = 0,
		Chartboost = 1,
        UnityAds = 2,
        AdTapsy = 3
	}
	
	#endregion 

	
	//--- Properties ---//
	private static AdManager _instance = null;
	/// <summary>
	/// Returns the instance recorded in Awake, or searches the scene when Awake has not run yet;
	/// the search result is not stored.
	/// </summary>
	public static AdManager Instance {
		get {
			if ((null != _instance)) {
				return _instance;
			}

			return FindObjectOfType<AdManager>();
		}
	}
	
	/// <summary>
	/// One provider per network, filled by createAdProvider so each network's SDK is initialised
	/// once.
	/// </summary>
	private Dictionary<AdNetwork, AdProvider> adProvidersMap = new Dictionary<AdNetwork, AdProvider>();
	
	//--- Methods ---//
	
	#region " ---- Life Cycle Methods ---- "
	
	void Awake()
	{
	    _instance = this;
        // Keeps the manager and its provider cache alive across scene loads.
        DontDestroyOnLoad (_instance);
	}
	
	void Start ()
    {
	}
	
	void Update () {
        _uptimeTimer += Time.deltaTime;
		_checkAdNetworkRotation();
	}
	
	void OnEnable()
	{
		Debug.Log("Starting Ad Manager...");
		init();
	}
    	 
	void OnDisable() {
		shutdown();
	}

	#endregion
	
	//--- Private Methods ---//

	private void _checkAdNetworkRotation()
	{
		// With a 180 s interval the reset happens on the first frame after uptime passes 180 s,
		// and the timer restarts from zero.
		if (_uptimeTimer > _adNetworkResetInterval)
		{
			resetAdNetworkRotation();
			_uptimeTimer = 0;
		}
	}

	//--- Rotating Ad Networks
	public void resetAdNetworkRotation()
	{
		_networkRotationInterstitial = 0;
		_networkRotationVideo = 0;
	}
	
	public void rotateAdNetwork(AdProvider.AdType adType)
	{
		// Video and rewarded video share one index; with three video networks it runs 0, 1, 2, 0.
		// Banner and AppWall change no index.
		if (AdProvider.AdType.Video == adType || AdProvider.AdType.RewardedVideo == adType) {
				_networkRotationVideo = ((_networkRotationVideo + 1) % videoAdNetworks.Length);
		}
		else if (AdProvider.AdType.Interstitial == adType){
				_networkRotationInterstitial = ((_networkRotationInterstitial + 1) % interstitialAdNetworks.Length);	
				
		}
	}
	
	public AdNetwork findBestAdNetwork(AdProvider.AdType adType)
	{
		if (AdProvider.AdType.Video == adType || AdProvider.AdType.RewardedVideo == adType){
			// The modulo keeps the index in range even if a list was shortened; index 3 with two
			// networks picks entry 1.
			return  videoAdNetworks [(_networkRotationVideo % videoAdNetworks.Length)];
		}
		else if (AdProvider.AdType.Interstitial == adType) {
			return  interstitialAdNetworks [(_networkRotationInterstitial % interstitialAdNetworks.Length)];
		}
		else if (AdProvider.AdType.AppWall == adType) {
			return  appwallAdNetworks [(_networkRotationAppWall % appwallAdNetworks.Length)];
		}
		
		// Banner falls back to the first interstitial network.
		return interstitialAdNetworks[0];
	}
	 
	public AdProvider getAdProvider(AdNetwork providerName = AdNetwork.BEST_FIT, AdProvider.AdType adType = AdProvider.AdType.Interstitial)
	{
		if (AdNetwork.BEST_FIT == providerName) {
			providerName = findBestAdNetwork(adType);
		}
		
		AdProvider adProvider = null;
		// A provider is created, initialised and stored only the first time its network is asked
		// for; later calls reuse it.
		if (false == adProvidersMap.ContainsKey(providerName)) {
			adProvider = createAdProvider(providerName);
		}
		else {
			adProvider = adProvidersMap[providerName];
		}
		
		return adProvider;
	}
	
	private AdProvider createAdProvider(AdNetwork name)
	{
		AdProvider adProvider = null;
		// Development builds and the editor run the SDKs in test mode.
		bool testMode = Debug.isDebugBuild || Application.isEditor;
		
		if (AdNetwork.Chartboost == name) {
			adProvider = new ChartboostAdsProvider();
		}
		else if (AdNetwork.UnityAds == name) {
			adProvider = new UnityAdsProvider(unityAdsID_Android, unityAdsID_IOS, testMode);
		}	
		else if (AdNetwork.AdTapsy == name) {
			adProvider = new AdTapsyAdsProvider(adTapsyID_Android, adTapsyID_IOS, testMode);
		}	

		// A network with no matching branch, such as BEST_FIT, yields null and is not stored.
		if (null != adProvider) {
			adProvidersMap.Add(name, adProvider);
			adProvider.init();
		}
		
		return adProvider;
	}
	
	public void init()
	{
		checkConnectionAvailable();
	}

	public void shutdown()
	{	
	}	
	
	/// <summary>
	/// Only logs the current reachability; connectionAvailable is left as it is.
	/// </summary>
	private void checkConnectionAvailable()
	{
		NetworkReachability internetReachability = Application.internetReachability;
		string message = "Unknown";
		
		if (NetworkReachability.ReachableViaLocalAreaNetwork == internetReachability) {
			message = "WiFi or Cable";
		}
		else if (NetworkReachability.ReachableViaCarrierDataNetwork == internetReachability) {
			message = "Cellular";
		}
		else if (NetworkReachability.NotReachable == internetReachability) {
			message = "No Connection";
		}
		
		Debug.Log("Connectivity: " + message);
	}
	
	public bool isInternetAvailable()
	{
		// Wi-Fi, cable and cellular all count as available.
		return NetworkReachability.NotReachable != Application.internetReachability;
	}
	
	public bool isWifiAvailable()
	{
		return NetworkReachability.ReachableViaLocalAreaNetwork == Application.internetReachability;
	}
	
	
	public IEnumerator checkInternetConnectionAsync(float timeout = 5f)
	{
		if (string.IsNullOrEmpty(testServerIP)) {
			yield break;
		}
		
		Ping ping = new Ping(testServerIP);
        Debug.Log("AdManager checking connectivity: " + ping.ip);
		float startTime = Time.time;
		
		// Polls every 0.1 s until the ping finishes or the timeout passes; starting at Time.time
		// 10 with the default 5 s, it gives up at 15.
		while (false == ping.isDone && Time.time < (startTime + timeout)) {
			yield return new WaitForSeconds(0.1f);
		}
		
		// A ping that finished in time counts as connected whatever its reply time; otherwise
		// onNoInternetConnection listeners are told.
		if (ping.isDone) {
			connectionAvailable = true;
			Debug.Log ("GOT Internet connection");
		}
		else {
			connectionAvailable = false;
			if (null != onNoInternetConnection) {
				onNoInternetConnection();
			}
			
			Debug.Log ("NO Internet connection");
		}
	}
	
	public IEnumerator checkConnectivityAfterSeconds(float timeout = 3f)
	{
		yield return new WaitForSeconds(timeout);
		// Checks only if no ad was shown since the last show request, and always with a 2 s ping
		// timeout.
		if (false == didShowAd) {
			checkInternetConnection(2f);
		}
	}
	
	
	
	
	
	
	// --- Public static calls
	public static void checkInternetConnection(float timeout = 3f)
	{
		// Coroutines need a MonoBehaviour to run on, so the static call uses the manager instance.
		Instance.StartCoroutine ( Instance.checkInternetConnectionAsync(timeout));
	}
	
	public static void checkConnectivity(float waitBeforeChecking = 3f)
	{
		Instance.StartCoroutine ( Instance.checkConnectivityAfterSeconds(waitBeforeChecking));
	}
	
	public static bool hasAdSupport()
	{
		return true;
	}

	public string rotateAdLocation(string[] list, ref int curIndex)
	{
		// Returns the entry at the caller's index and advances it; three locations and curIndex 4
		// give entry 1 and leave curIndex at 5.
		string location = list[curIndex % list.Length];
		curIndex++;
		
		return location;
	}
	
	private void _retryShowAdWithDifferentProvider(AdProvider.AdEvent evt)
	{
		
		
		AdProvider.AdType adType = evt.adType;
		
		// Rotating first makes the BEST_FIT retry below land on the next network in the list.
		rotateAdNetwork(adType);
		
		// First failure sees 0, sets 1 and retries with the stored location and callback; a
		// failure of that retry sees 1, resets to 0 and reports failure.
		if (_adLoadTryCounter < 1) {
			_adLoadTryCounter++;
			if (AdProvider.AdType.Video == adType){
				// The failed provider's waitForAdClose setting carries over to the retry.
				showVideoAd(AdNetwork.BEST_FIT, _lastShownAdLocation, _activeAdCallback, evt.provider.waitForAdClose);	
			}
			else if (AdProvider.AdType.RewardedVideo == adType){
				showRewardedVideoAd(AdNetwork.BEST_FIT, _lastShownAdLocation, _activeAdCallback, evt.provider.waitForAdClose);	
			}
			else if (AdProvider.AdType.Interstitial == adType) {
				showInterstitialAd(AdNetwork.BEST_FIT, _lastShownAdLocation, _activeAdCallback, evt.provider.waitForAdClose);	
			}
			else {
				_triggerCallback(false, false);
			}
		}
		else {
			_adLoadTryCounter = 0;
			_triggerCallback(false, false);	
		}
	}
	
	// --- Public methods for calling ad network method 
	public static AdProvider getProvider(AdNetwork providerName)
	{
		return Instance.getAdProvider(providerName);
	}

	public static void showInterstitial(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		Instance.showInterstitialAd(providerName, location, callback, waitForClose);
	}
	
	public static void showInterstitial(string location, AdCallback callback = null, bool waitForClose = false)
	{
		Instance.showInterstitialAd(AdNetwork.BEST_FIT, location, callback, waitForClose);
	}
	
	public static void showVideoInterstitial(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		Instance.showVideoAd(providerName, location, callback, waitForClose);
	}
	
	public static void showVideoInterstitial(string location, AdCallback callback = null,  bool waitForClose = false)
	{
		Instance.showVideoAd(AdNetwork.BEST_FIT, location, callback, waitForClose);
	}
	
	public static void showRewardedVideo(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		Instance.showRewardedVideoAd(providerName, location, callback, waitForClose);
	}
	
	public static void showRewardedVideo(string location, AdCallback callback = null, bool waitForClose = false)
	{
		Instance.showRewardedVideoAd(AdNetwork.BEST_FIT, location, callback, waitForClose);
	}
	
	public static void showAppWall(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		Instance.showAppWallAd(providerName, location, callback, waitForClose);
	}
	
	public static void showAppWall(string location, AdCallback callback = null, bool waitForClose = false)
	{
		Instance.showAppWallAd(AdNetwork.BEST_FIT, location, callback, waitForClose);
	}
	
	public static void cacheAd(string location, AdProvider.AdType adType = AdProvider.AdType.Interstitial)
	{
		Instance.cacheAdMedia(AdNetwork.BEST_FIT, location, adType);
	}
	
	public static void cacheAd(AdNetwork providerName, string location, AdProvider.AdType adType = AdProvider.AdType.Interstitial)
	{
		Instance.cacheAdMedia(providerName, location, adType);
	}
	
	
	/// <summary>
	/// When set, video requests away from Wi-Fi or cable become interstitials; rewarded video is
	/// unaffected.
	/// </summary>
	private static bool _videoWifiOnly = false;
	public static bool allowVideoInWifiOnly
	{
		get { 
			return _videoWifiOnly; 
		}
		set {
			_videoWifiOnly = value;
		}
	}

	public void showAppWallAd(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		// Location and callback are stored for a later retry and for _triggerCallback.
		_lastShownAdLocation = location;
		
		_activeAdCallback = callback;
		AdProvider provider = getAdProvider(providerName, AdProvider.AdType.AppWall);
		
		// Handlers are attached before the show call, so every event the provider raises for this
		// request reaches the manager.
		listenTo(provider);
		provider.waitForAdClose = waitForClose;
		
		provider.showAppWall(location);
	}
	
	public void showInterstitialAd(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		_lastShownAdLocation = location;
		
		_activeAdCallback = callback;
		AdProvider provider = getAdProvider(providerName, AdProvider.AdType.Interstitial);
		
		listenTo(provider);
		provider.waitForAdClose = waitForClose;
		
		provider.showInterstitial(location);
	}
		
	public void showVideoAd(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		// Off LAN with the Wi-Fi-only setting on, the request becomes an interstitial with the
		// same network choice and callback.
		if (allowVideoInWifiOnly && (false == isWifiAvailable())) {
			showInterstitial(providerName, location, callback, waitForClose);
			return;
		}
		
		_lastShownAdLocation = location;
		_activeAdCallback = callback;
		
		AdProvider provider = getAdProvider(providerName, AdProvider.AdType.Video);
		listenTo(provider);
		provider.waitForAdClose = waitForClose;
		
		provider.showVideo(location);
	}
	
	public void showRewardedVideoAd(AdNetwork providerName, string location, AdCallback callback = null, bool waitForClose = false)
	{
		_lastShownAdLocation = location;
		_activeAdCallback = callback;
		
		AdProvider provider = getAdProvider(providerName, AdProvider.AdType.RewardedVideo);
		listenTo(provider);
		provider.waitForAdClose = waitForClose;
		
		provider.showRewardedVideo(location);
	}
	
	public void cacheAdMedia(AdNetwork providerName, string location, AdProvider.AdType adType = AdProvider.AdType.Interstitial)
	{
		// Caching leaves the stored location, callback and event handlers untouched.
		AdProvider provider = getAdProvider(providerName, adType);
		
		if (null != provider) {
			provider.cacheAd(adType, location);
		}
	}
	////--- Callback management
	private void _triggerCallback(bool completed, bool userCanceled = false)
	{
		// Resetting the counter here gives the next request its own retry.
		_adLoadTryCounter = 0;
		
		if (null != _activeAdCallback) {
			_activeAdCallback(completed, userCanceled);
		}
		
		// Clearing the callback makes later events for the same request reach no caller.
		_activeAdCallback = null;
	}
	
	/// <summary>
	/// Location names passed unchanged to providers; several contain spaces.
	/// </summary>
	public class AdLocations {
			public static string Default = "Default";
			public static string Startup = "Startup";
			public static string HomeScreen = "Home Screen";
			public static string MainMenu = "Main Menu";
			public static string GameScreen = "Game Screen";
			public static string Achievements = "Achievements";
			public static string Quests = "Quests";
			public static string Pause = "Pause";
			public static string LevelStart = "Level Start";
			public static string LevelComplete = "Level Complete";
			public static string TurnComplete = "TurnComplete";
			public static string IAPStore = "IAP Store";
			public static string ItemStore = "Item Store";
			public static string GameOver = "Game Over";
			public static string Leaderboard = "Leaderboard";
			public static string Settings = "Settings";
			public static string Quit = "Quit";
		
		}
		
		
		#region " ---- REDIRECT DELEGATES ---- "
	
	private void listenTo(AdProvider provider)
	{
		// Delegates are assigned, not added, so each provider reports to one set of handlers and
		// earlier subscribers are replaced.
		didShowAd = false;
		didClickAd = false;
		provider.onDidCacheAd = this._onDidCacheAd;
		provider.onWillShowAd = this._onWillShowAd;
		provider.onDidShowAd = this._onDidShowAd;
		provider.onDidClickAd = this._onDidClickAd;
		provider.onDidSkipAd = this._onDidSkipAd;
		provider.onDidCloseAd = this._onDidCloseAd;
		provider.onDidFailToLoadAd = this._onDidFailToLoadAd;
		provider.onDidFailToRegisterClick = this._onDidFailToRegisterClick;
	}

		
	public void _onDidCacheAd(AdProvider.AdEvent evt)
	{
	}
	
	public void _onWillShowAd(AdProvider.AdEvent evt)
	{
		if (null != onWillShowAd) {
			onWillShowAd();
		}
	}
	
	public void _onDidShowAd(AdProvider.AdEvent evt)
	{
		didShowAd = true;
	}
	
	public void _onDidClickAd(AdProvider.AdEvent evt)
	{
		didClickAd = true;
        if (null != onDidClickAd) {
            // Listeners get the ad type's enum name, such as "RewardedVideo".
            onDidClickAd(evt.adType.ToString());
        }
	}
	
	public void _onDidSkipAd(AdProvider.AdEvent evt)
	{
		_triggerCallback(false, false);
	}
	
	public void _onDidCloseAd(AdProvider.AdEvent evt)
	{
		// Close is the only event that reports completed as true.
		_triggerCallback(true, false);
	}
	
	public void _onDidFailToLoadAd(AdProvider.AdEvent evt)
	{
		Debug.Log ("Failed to load Ad from Network: " + evt.provider.ToString());
		// Load failures go to the retry path instead of straight to the callback.
		_retryShowAdWithDifferentProvider(evt);
	}
	
	public void _onDidFailToRegisterClick(AdProvider.AdEvent evt)
	{
	}
	
	#endregion

}
