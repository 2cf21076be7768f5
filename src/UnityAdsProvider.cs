/*
 * Wraps Unity Ads as an AdProvider that supports only video and rewarded video. init sets up the
 * SDK with the id for the current platform. When the fixed zone is not ready, the show methods
 * start a polling coroutine instead of showing. That coroutine retries on a fixed interval and
 * either calls the show method again or gives up with onDidFailToLoadAd. The SDK's result callback
 * is turned into close, skip or failure events, and the waiting zone is cleared.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;

public class UnityAdsProvider : AdProvider
{
    /// <summary>
    /// The zone being waited on. It is shared by waitTillAdIsReady, the polling coroutine and
    /// _handleResult, which clears it. Only one zone is tracked, so a second wait overwrites it for
    /// any poll still running.
    /// </summary>
    private string _cachingAdLocation;

    /// <summary>
    /// Seconds between readiness checks and the retry limit. With 4 and 2, the checks run at 4, 8
    /// and 12 seconds (count 0, 1, 2). At count 2 the limit is reached and onDidFailToLoadAd is
    /// raised.
    /// </summary>
    private float _adCheckInterval = 4f;
    private int _maxAdCacheTimeoutCount = 2;

    public UnityAdsProvider(string android_id, string ios_id, bool testMode = false)
    {
        this.id_Android = android_id;
        this.id_iOS = ios_id;

        this.testMode = testMode;
    }

    public override void init()
    {
        if (Advertisement.isSupported)
        {
            Debug.Log("Initializing Unity Ads");

            Advertisement.allowPrecache = true;
            // Any runtime other than the iOS player gets the Android id.
            Advertisement.Initialize(Application.platform == RuntimePlatform.IPhonePlayer ? this.id_iOS : this.id_Android, this.testMode);
        }
        else
        {
            Debug.Log("Platform not supported");
        }
    }

    public override void shutdown()
    {
        // NOOP
    }

    private void waitTillAdIsReady(string location)
    {
        _cachingAdLocation = location;
        AdHelper.Instance.StartCoroutine(_checkIfAdReady(_adCheckInterval, 0));
    }

    private IEnumerator _checkIfAdReady(float retryInSeconds, int count = 0)
    {
        Debug.Log("Waiting for Ad...");
        yield return new WaitForSeconds(retryInSeconds);
        Debug.Log("Checking if Ad is ready; try #" + count);
        // The ad kind comes from the zone name: only the exact rewarded zone counts as rewarded,
        // and any other zone is reported as Video.
        bool rewarded = "rewardedVideoZone" == _cachingAdLocation;
        if (!Advertisement.isReady(_cachingAdLocation))
        {
            if (count < _maxAdCacheTimeoutCount)
            {
                // Each retry starts a new coroutine carrying count + 1, rather than looping.
                AdHelper.Instance.StartCoroutine(_checkIfAdReady(retryInSeconds, count + 1));
            }
            else
            {
                _trigger(onDidFailToLoadAd, rewarded ? AdType.RewardedVideo : AdType.Video);
            }
        }
        else
        {
            // Calls the show method again, which runs reset and checks readiness once more before
            // showing.
            if (rewarded) { showRewardedVideo(_cachingAdLocation); } else { showVideo(_cachingAdLocation); }
            _cachingAdLocation = null;
        }

    }

    public override void showAppWall(string location)
    {
        Debug.Log("AppWall not supported");
    }

    public override void showInterstitial(string location)
    {
        Debug.Log("Not supported");
    }

    public override void showVideo(string location = null)
    {
        reset();

        // The argument is replaced by a fixed zone name, so the zone shown does not depend on what
        // the caller passes.
        location = "defaultVideoAndPictureZone";

        if (string.IsNullOrEmpty(location) || "Default" == location)
        {
            location = null;
        }

        // When the zone is not ready, polling starts and the method returns; the show then happens
        // from the coroutine.
        if (!Advertisement.isReady(location))
        {
            waitTillAdIsReady(location);
            _trigger(onDidStartCachingAd, AdType.Video);
            return;
        }

        Advertisement.Show(location, new ShowOptions()
        {
            pause = true,
            resultCallback = (result) =>
            {
                _handleResult(result, AdType.Video);
            }
        });
    }

    public override void showRewardedVideo(string location = null)
    {
        reset();

        location = "rewardedVideoZone";

        if (string.IsNullOrEmpty(location) || "Default" == location)
        {
            location = null;
        }

        if (!Advertisement.isReady(location))
        {
            waitTillAdIsReady(location);
            _trigger(onDidStartCachingAd, AdType.Video);
            return;
        }

        Advertisement.Show(location, new ShowOptions()
        {
            pause = true,
            resultCallback = (result) =>
            {
                _handleResult(result, AdType.RewardedVideo);
            }
        });
    }

    private void _handleResult(ShowResult result, AdType type)
    {
        // The result is matched by its enum name. Anything other than Finished or Skipped counts
        // as a load failure.
        string status = result.ToString();

        Debug.Log("UnityAds status: " + status);

        if (status == "Finished")
        {
            _trigger(onDidCloseAd, type);
        }
        else if (status == "Skipped")
        {
            _trigger(onDidSkipAd, type);
        }
        else if (status == "Failed")
        {
            _trigger(onDidFailToLoadAd, type);
        }
        else
        {
            _trigger(onDidFailToLoadAd, type);
        }

        // Clears the waiting zone after every result.
        _cachingAdLocation = null;
    }
}
