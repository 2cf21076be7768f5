/*
 * Connects the Chartboost SDK's static events to the AdProvider callbacks. init subscribes one
 * handler to each SDK event and shutdown removes the same set. The show and cache methods turn a
 * location name into a CBLocation and pass the request to the SDK. The SDK later calls the
 * handlers: each one logs, may set a base-class flag (didShowAd, didClickAd, rewardCollected), and
 * calls _trigger with a base-class callback and the AdType it reports. showInterstitial and
 * showVideo both request a Chartboost interstitial, so video requests come back through the
 * Interstitial handlers.
 */
using UnityEngine;
using ChartboostSDK;

public class ChartboostAdsProvider : AdProvider
{
    public ChartboostAdsProvider() {

    }

    /// <summary>
    /// Only subscribes to the SDK's static events. Pair each init with exactly one shutdown: a
    /// second init adds every handler again, and each SDK event would then reach its handler twice.
    /// </summary>
    public override void init()
    {
        registerEvents();
    }

    /// <summary>
    /// Removes the same handlers that registerEvents adds. Keep the two lists in step whenever an
    /// event is added or removed, or a handler stays attached after shutdown.
    /// </summary>
    public override void shutdown()
    {
        unregisterEvents();
    }

    private void registerEvents()
    {
        Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
        Chartboost.didDismissInterstitial += didDismissInterstitial;
        Chartboost.didCloseInterstitial += didCloseInterstitial;
        Chartboost.didClickInterstitial += didClickInterstitial;
        Chartboost.didCacheInterstitial += didCacheInterstitial;
        Chartboost.shouldDisplayInterstitial += shouldDisplayInterstitial;
        Chartboost.didDisplayInterstitial += didDisplayInterstitial;
        Chartboost.didFailToLoadMoreApps += didFailToLoadMoreApps;
        Chartboost.didDismissMoreApps += didDismissMoreApps;
        Chartboost.didCloseMoreApps += didCloseMoreApps;
        Chartboost.didClickMoreApps += didClickMoreApps;
        Chartboost.didCacheMoreApps += didCacheMoreApps;
        Chartboost.shouldDisplayMoreApps += shouldDisplayMoreApps;
        Chartboost.didDisplayMoreApps += didDisplayMoreApps;
        Chartboost.didFailToRecordClick += didFailToRecordClick;
        Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
        Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
        Chartboost.didClickRewardedVideo += didClickRewardedVideo;
        Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideo;
        Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
        Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideo;
        Chartboost.didCacheInPlay += didCacheInPlay;
        Chartboost.didFailToLoadInPlay += didFailToLoadInPlay;
        Chartboost.didPauseClickForConfirmation += didPauseClickForConfirmation;
        Chartboost.willDisplayVideo += willDisplayVideo;
    }

    private void unregisterEvents()
    {
        Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
        Chartboost.didDismissInterstitial -= didDismissInterstitial;
        Chartboost.didCloseInterstitial -= didCloseInterstitial;
        Chartboost.didClickInterstitial -= didClickInterstitial;
        Chartboost.didCacheInterstitial -= didCacheInterstitial;
        Chartboost.shouldDisplayInterstitial -= shouldDisplayInterstitial;
        Chartboost.didDisplayInterstitial -= didDisplayInterstitial;
        Chartboost.didFailToLoadMoreApps -= didFailToLoadMoreApps;
        Chartboost.didDismissMoreApps -= didDismissMoreApps;
        Chartboost.didCloseMoreApps -= didCloseMoreApps;
        Chartboost.didClickMoreApps -= didClickMoreApps;
        Chartboost.didCacheMoreApps -= didCacheMoreApps;
        Chartboost.shouldDisplayMoreApps -= shouldDisplayMoreApps;
        Chartboost.didDisplayMoreApps -= didDisplayMoreApps;
        Chartboost.didFailToRecordClick -= didFailToRecordClick;
        Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
        Chartboost.didDismissRewardedVideo -= didDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo -= didCloseRewardedVideo;
        Chartboost.didClickRewardedVideo -= didClickRewardedVideo;
        Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo -= shouldDisplayRewardedVideo;
        Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
        Chartboost.didDisplayRewardedVideo -= didDisplayRewardedVideo;
        Chartboost.didCacheInPlay -= didCacheInPlay;
        Chartboost.didFailToLoadInPlay -= didFailToLoadInPlay;
        Chartboost.didPauseClickForConfirmation -= didPauseClickForConfirmation;
        Chartboost.willDisplayVideo -= willDisplayVideo;
    }

    public override void showAppWall(string location)
    {
        // App-wall results come back through the MoreApps handlers, not through Interstitial ones.
        Chartboost.showMoreApps(CBLocation.locationFromName(location));
    }

    public override void showInterstitial(string location)
    {
        Debug.Log("Chartboost show static interstitial");
        // The base reset is called before every show request in this class except showAppWall.
        reset();

        Chartboost.showInterstitial(CBLocation.locationFromName(location));
    }

    public override void showVideo(string location)
    {
        Debug.Log("Chartboost show video interstitial");
        reset();

        // There is no separate video call here: a video request asks for an interstitial at the
        // location. Its callbacks therefore arrive in the Interstitial handlers and are reported
        // as AdType.Interstitial, not AdType.Video.
        Chartboost.showInterstitial(CBLocation.locationFromName(location));
    }

    public override void showRewardedVideo(string location)
    {
        Debug.Log("Chartboost show rewarded video");
        reset();

        Chartboost.showRewardedVideo(CBLocation.locationFromName(location));
    }

    /// <summary>
    /// Only precaches and shows nothing. The outcome comes back later through the didCache or
    /// didFailToLoad handler for that kind. Video uses the interstitial cache, as showVideo does,
    /// and any AdType not listed here does nothing.
    /// </summary>
    public override void cacheAd(AdType adType, string location)
    {
        switch (adType)
        {
            case AdType.Interstitial:
                Chartboost.cacheInterstitial(CBLocation.locationFromName(location));
                break;
            case AdType.Video:
                Chartboost.cacheInterstitial(CBLocation.locationFromName(location));
                break;
            case AdType.RewardedVideo:
                Chartboost.cacheRewardedVideo(CBLocation.locationFromName(location));
                break;
            case AdType.AppWall:
                Chartboost.cacheMoreApps(CBLocation.locationFromName(location));
                break;
        }
    }

    /// <summary>
    /// The failure is reported through onDidFailToLoadAd first, then logged through the shared
    /// _logError.
    /// </summary>
    void didFailToLoadInterstitial(CBLocation location, CBImpressionError error) {
        Debug.Log(string.Format("didFailToLoadInterstitial: {0} at location {1}", error, location));

        _trigger(onDidFailToLoadAd, AdType.Interstitial);
        _logError(error);
    }

    void didDismissInterstitial(CBLocation location) {
        Debug.Log("didDismissInterstitial: " + location);

        // Both dismiss and close raise onDidCloseAd, so a listener can receive it once from each
        // event for the same impression.
        _trigger(onDidCloseAd, AdType.Interstitial);
    }

    void didCloseInterstitial(CBLocation location) {
        Debug.Log("didCloseInterstitial: " + location);

        _trigger(onDidCloseAd, AdType.Interstitial);
    }

    void didClickInterstitial(CBLocation location) {
        Debug.Log("didClickInterstitial: " + location);
        didClickAd = true;

        _trigger(onDidClickAd, AdType.Interstitial);
    }

    void didCacheInterstitial(CBLocation location) {
        Debug.Log("didCacheInterstitial: " + location);

        _trigger(onDidCacheAd, AdType.Interstitial);
    }

    /// <summary>
    /// Always returns true, so no interstitial is held back at this step.
    /// </summary>
    bool shouldDisplayInterstitial(CBLocation location) {
        Debug.Log("shouldDisplayInterstitial: " + location);
        return true;
    }

    void didDisplayInterstitial(CBLocation location) {
        Debug.Log("didDisplayInterstitial: " + location);
        didShowAd = true;

        // Will-show and did-show are raised together here, will-show first. The interstitial path
        // has no separate will-display handler.
        _trigger(onWillShowAd, AdType.Interstitial);
        _trigger(onDidShowAd, AdType.Interstitial);
    }

    void didFailToRecordClick(CBLocation location, CBImpressionError error) {
        Debug.Log(string.Format("didFailToRecordClick: {0} at location: {1}", error, location));

        // Tagged as Interstitial whatever ad the click came from, because the SDK handler gets
        // only a location and an error.
        _trigger(onDidFailToRegisterClick, AdType.Interstitial);
        _logError(error);
    }


    void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error) {
        Debug.Log(string.Format("didFailToLoadRewardedVideo: {0} at location {1}", error, location));

        _trigger(onDidFailToLoadAd, AdType.RewardedVideo);
        _logError(error);
    }

    void didDismissRewardedVideo(CBLocation location) {
        Debug.Log("didDismissRewardedVideo: " + location);
        _trigger(onDidCloseAd, AdType.RewardedVideo);
    }

    void didCloseRewardedVideo(CBLocation location) {
        Debug.Log("didCloseRewardedVideo: " + location);

        _trigger(onDidCloseAd, AdType.RewardedVideo);
    }

    void didClickRewardedVideo(CBLocation location) {
        Debug.Log("didClickRewardedVideo: " + location);
        didClickAd = true;

        _trigger(onDidClickAd, AdType.RewardedVideo);
    }

    void didCacheRewardedVideo(CBLocation location) {
        Debug.Log("didCacheRewardedVideo: " + location);

        _trigger(onDidCacheAd, AdType.RewardedVideo);
    }

    bool shouldDisplayRewardedVideo(CBLocation location) {
        Debug.Log("shouldDisplayRewardedVideo: " + location);
        return true;
    }

    /// <summary>
    /// Sets rewardCollected. Closes early only when waitForAdClose is false; otherwise the close is
    /// left to the dismiss and close handlers. Example: with waitForAdClose false, a finished video
    /// raises onDidCloseAd here and can raise it again from didCloseRewardedVideo.
    /// </summary>
    void didCompleteRewardedVideo(CBLocation location, int reward) {
        Debug.Log(string.Format("didCompleteRewardedVideo: reward {0} at location {1}", reward, location));

        rewardCollected = true;

        if (!waitForAdClose) {
            _trigger(onDidCloseAd, AdType.RewardedVideo);
        }
    }

    void didDisplayRewardedVideo(CBLocation location) {
        Debug.Log("didDisplayRewardedVideo: " + location);

        // Only did-show is raised here. The matching will-show for rewarded video comes from
        // willDisplayVideo.
        _trigger(onDidShowAd, AdType.RewardedVideo);
    }


    void didCacheInPlay(CBLocation location) {
        Debug.Log("didCacheInPlay called: " + location);
    }

    void didFailToLoadInPlay(CBLocation location, CBImpressionError error) {
        Debug.Log(string.Format("didFailToLoadInPlay: {0} at location: {1}", error, location));

        // In-play load failures are reported as RewardedVideo. A successful in-play cache only
        // logs and triggers nothing.
        _trigger(onDidFailToLoadAd, AdType.RewardedVideo);
        _logError(error);
    }

    void didPauseClickForConfirmation() {
        Debug.Log("didPauseClickForConfirmation called");
    }

    /// <summary>
    /// Sets didShowAd and raises onWillShowAd tagged RewardedVideo for any video the SDK is about
    /// to show.
    /// </summary>
    void willDisplayVideo(CBLocation location) {
        Debug.Log("willDisplayVideo: " + location);
        didShowAd = true;

        _trigger(onWillShowAd, AdType.RewardedVideo);
    }


    /// <summary>
    /// The MoreApps handlers mirror the interstitial ones for AdType.AppWall, but they log nothing
    /// of their own apart from errors through _logError.
    /// </summary>
    void didFailToLoadMoreApps(CBLocation location, CBImpressionError error) {
        _trigger(onDidFailToLoadAd, AdType.AppWall);
        _logError(error);
    }

    void didDismissMoreApps(CBLocation location) {
        _trigger(onDidCloseAd, AdType.AppWall);
    }

    void didCloseMoreApps(CBLocation location) {
        _trigger(onDidCloseAd, AdType.AppWall);
    }

    void didClickMoreApps(CBLocation location) {
        didClickAd = true;

        _trigger(onDidClickAd, AdType.AppWall);
    }

    void didCacheMoreApps(CBLocation location) {
        _trigger(onDidCacheAd, AdType.AppWall);
    }

    /// <summary>
    /// Always lets the app wall display.
    /// </summary>
    bool shouldDisplayMoreApps(CBLocation location) {
        return true;
    }

    void didDisplayMoreApps(CBLocation location) {
        didShowAd = true;

        _trigger(onDidShowAd, AdType.AppWall);
    }


    /// <summary>
    /// Shared error sink for every failure handler; it only logs the error's ToString.
    /// </summary>
    private void _logError(CBImpressionError error)
    {
        Debug.Log("Chartboost error: " + error.ToString());
    }
}
