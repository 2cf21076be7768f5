/*
 * Wraps Soomla Profile login, logout, sharing, invites and app rating behind a SocialPlatform enum
 * that is mapped to Soomla providers. Each public request stores its callback in one field per
 * kind, then calls Soomla. The results arrive later as ProfileEvents, and the on* listeners
 * forward them to the stored callback. Listeners are registered in OnEnable and removed in
 * OnDisable, and Soomla is initialized in Start. Graph stories bypass Soomla and post through the
 * Facebook API directly, which hands the callback its result.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Soomla.Profile;
using Facebook;

public class SocialManager : MonoBehaviour
{
    /// <summary>
    /// Plain copy of a Soomla user profile, filled by user2SocialProfile.
    /// </summary>
    public class SocialProfile
    {
        public string ProfileId;
        public string Email;
        public string Username;
        public string FirstName;
        public string LastName;
        public string AvatarLink;
        public string Location;
        public string Gender;
        public string Language;
        public string Birthday;
        public SocialPlatform Platform;
    }

    /// <summary>
    /// Order matters: providerToPlatform casts Provider.toInt() straight to this enum, so these
    /// values must line up with those integers.
    /// </summary>
    public enum SocialPlatform
    {
        FACEBOOK,
        GOOGLEPLUS,
        TWITTER
    }

    /// <summary>
    /// Groups the same fields that shareFeedStory takes as separate arguments.
    /// </summary>
    public class FeedStory
    {
        public SocialPlatform platform;
        public string message;
        public string name;
        public string caption;
        public string description;
        public string link;
        public string pictureUrl;
    }

    public class  OpenGraphStory{
        public SocialPlatform platform;
        public string appNamespace;
        public string action;
        public bool shared = false;

        /// <summary>
        /// Story properties. The indexer getter throws KeyNotFoundException for a key never set,
        /// and the setter adds or overwrites.
        /// </summary>
        public Dictionary<string, string> data = new Dictionary<string, string>();

        public string this[string key] {
            get { return data[key];}
            set { data[key] = value; }
        }


        /// <summary>
        /// Namespace "cubes" with action "solve" gives "cubes:solve".
        /// </summary>
        public string actionName {
            get {return appNamespace + ":" + action;}
        }
    }

    // callback listeners
    private Action<SocialProfile, string, string> _callbackLogin;
    /// <summary>
    /// Each slot holds only the most recent request's callback. A second request of the same kind
    /// replaces it, and the events for both reach the newer one. Slots are never cleared, so later
    /// events of that kind call the same callback again.
    /// </summary>
    private Action<bool, string> _callbackLogout;
    private Action<bool, string, string> _callbackSocialAction;
    private Action<bool, string> _callbackUserRating;

    private Provider platform2Provider(SocialPlatform platform)
    {
        switch (platform) {
        case SocialPlatform.FACEBOOK  : return Provider.FACEBOOK; 
        case SocialPlatform.GOOGLEPLUS: return Provider.GOOGLE; 
        case SocialPlatform.TWITTER   : return Provider.TWITTER;
        }
        // Reached only for a value outside the three cases; callers then pass null on to Soomla.
        return null;
    }

    private SocialPlatform providerToPlatform(Provider prvd)
    {
        return (SocialPlatform)prvd.toInt ();
    }

    private SocialProfile user2SocialProfile(UserProfile userProf)
    {
        // A missing SDK profile becomes null, which the login callback receives as is.
        if (null == userProf) {
            return null;
        }

        return new SocialProfile () {
            ProfileId = userProf.ProfileId,
            Username = userProf.Username,
            FirstName = userProf.FirstName,
            LastName = userProf.LastName,
            Email = userProf.Email,
            AvatarLink = userProf.AvatarLink,
            Birthday = userProf.Birthday,
            Gender = userProf.Gender,
            Language = userProf.Language,
            Location = userProf.Location,
            Platform = providerToPlatform(userProf.Provider)
        };
    }

    /// <summary>
    /// A coroutine that must be run with StartCoroutine. It yields until the WWW request completes,
    /// logs any response text and hands the finished WWW to the callback whether or not it failed.
    /// </summary>
    private IEnumerator _httpRequest(string url, System.Action<WWW> callback)
    {
        WWW www = new WWW(url);
        yield return www;

        if (null != www.text) {
            Debug.Log("Server Response: " + www.text);
        }

        if (null != callback) {
            callback(www);
        }
    }

    void Start()
    {
        // OnEnable runs before Start, so the listeners are already registered when Soomla is
        // initialized.
        SoomlaProfile.Initialize();
    }

    void Update()
    {
    }

    void OnEnable()
    {
        // Runs on every enable and pairs with shutdown in OnDisable, so toggling the object never
        // subscribes a listener twice.
        init();
    }

    void OnDisable()
    {
        shutdown();
    }


    public void init()
    {
        // Register for Soomla Social calls
        registerEvents();
    }

    public void shutdown()
    {
        unregisterEvents();
    }

    private void registerEvents()
    {
        // Every += here needs a matching -= in unregisterEvents, or this component stays
        // subscribed after it is disabled.
        ProfileEvents.OnSoomlaProfileInitialized += onSoomlaProfileInitialized;
        ProfileEvents.OnUserRatingEvent += onUserRatingEvent;
        ProfileEvents.OnUserProfileUpdated += onUserProfileUpdated;
        ProfileEvents.OnLoginStarted += onLoginStarted;
        ProfileEvents.OnLoginFinished += onLoginFinished;
        ProfileEvents.OnLoginCancelled += onLoginCancelled;
        ProfileEvents.OnLoginFailed += onLoginFailed;
        ProfileEvents.OnLogoutStarted += onLogoutStarted;
        ProfileEvents.OnLogoutFinished += onLogoutFinished;
        ProfileEvents.OnLogoutFailed += onLogoutFailed;
        ProfileEvents.OnSocialActionStarted += onSocialActionStarted;
        ProfileEvents.OnSocialActionFinished += onSocialActionFinished;
        ProfileEvents.OnSocialActionCancelled += onSocialActionCancelled;
        ProfileEvents.OnSocialActionFailed += onSocialActionFailed;
        ProfileEvents.OnGetFeedStarted += onGetFeedStarted;
        ProfileEvents.OnGetFeedFinished += onGetFeedFinished;
        ProfileEvents.OnGetFeedFailed += onGetFeedFailed;
    }

    private void unregisterEvents()
    {
        ProfileEvents.OnSoomlaProfileInitialized -= onSoomlaProfileInitialized;
        ProfileEvents.OnUserRatingEvent -= onUserRatingEvent;
        ProfileEvents.OnUserProfileUpdated -= onUserProfileUpdated;
        ProfileEvents.OnLoginStarted -= onLoginStarted;
        ProfileEvents.OnLoginFinished -= onLoginFinished;
        ProfileEvents.OnLoginCancelled -= onLoginCancelled;
        ProfileEvents.OnLoginFailed -= onLoginFailed;
        ProfileEvents.OnLogoutStarted -= onLogoutStarted;
        ProfileEvents.OnLogoutFinished -= onLogoutFinished;
        ProfileEvents.OnLogoutFailed -= onLogoutFailed;
        ProfileEvents.OnSocialActionStarted -= onSocialActionStarted;
        ProfileEvents.OnSocialActionFinished -= onSocialActionFinished;
        ProfileEvents.OnSocialActionCancelled -= onSocialActionCancelled;
        ProfileEvents.OnSocialActionFailed -= onSocialActionFailed;
        ProfileEvents.OnGetFeedStarted -= onGetFeedStarted;
        ProfileEvents.OnGetFeedFinished -= onGetFeedFinished;
        ProfileEvents.OnGetFeedFailed -= onGetFeedFailed;
    }

    public void testRun()
    {
        // Stores no callback of its own, so the result goes to whatever login callback is already
        // stored, if any.
        SoomlaProfile.Login (Provider
                           .FACEBOOK, "test_login");
    }

    public void login(SocialPlatform platform, Action<SocialProfile, string, string> callback = null, string payload = "")
    {
        // When already logged in, the callback gets the stored profile at once with the payload
        // and an empty error, and Soomla is not called.
        if (isLoggedIn (platform)) {
            if (null != callback) {
                callback(getUserProfile (platform), payload, String.Empty);
            }
            return;
        }

        // Stored before the call so the login events find it. The callback receives (profile,
        // payload, error message), with a null profile on cancel or failure.
        _callbackLogin = callback;
        SoomlaProfile.Login(platform2Provider(platform), payload);
    }

    public void logout(SocialPlatform platform, Action<bool, string> callback = null)
    {
        // The callback gets (true, empty) when logout finishes and (false, text) when it fails.
        _callbackLogout = callback;
        SoomlaProfile.Logout(platform2Provider(platform));
    }

    public bool isLoggedIn(SocialPlatform platform)
    {
        return SoomlaProfile.IsLoggedIn(platform2Provider(platform));
    }

    public SocialProfile getUserProfile(SocialPlatform platform)
    {
        UserProfile userProf = SoomlaProfile.GetStoredUserProfile(platform2Provider(platform));
        return user2SocialProfile(userProf);
    }

    public void likePage(SocialPlatform platform, string pageName, Action<bool, string, string> callback = null)
    {
        // likePage, shareStatus, shareFeedStory, sharePicture and inviteFriends share this slot.
        // The callback gets (success, payload, message), and a cancel gives false with an empty
        // message.
        _callbackSocialAction = callback;
        SoomlaProfile.Like(platform2Provider(platform), pageName);
    }

    public void shareStatus(SocialPlatform platform, string status, Action<bool, string, string> callback = null, string payload = "")
    {
        _callbackSocialAction = callback;
        SoomlaProfile.UpdateStatus(platform2Provider(platform), status, payload);
    }

    public void shareFeedStory(SocialPlatform platform, string message, string name, string caption, string description, string link, string pictureUrl, Action<bool, string, string> callback = null, string payload = "")
    {
        _callbackSocialAction = callback;
        SoomlaProfile.UpdateStory(platform2Provider(platform), message, name, caption, description, link, pictureUrl, payload);
    }

    public void shareGraphStory(SocialPlatform platform, string action, Dictionary<string, string> storyParams, Action<bool, string, string> callback = null, string payload = "")
    {
        // Only Facebook with an active FB session is handled; otherwise a warning is logged and
        // the callback is never called.
        if (platform == SocialPlatform.FACEBOOK && FB.IsLoggedIn) {
            // Posts storyParams to the user's action edge: action "game:solve" posts to
            // "/me/game:solve". Success means the result has no error, and the raw response text
            // is passed as the third argument.
            FB.API ("/me/" + action, Facebook.HttpMethod.POST, delegate (FBResult r) {
                Debug.Log ("Result: " + r.Text + " | Error: " + r.Error);
                if (null != callback) {
                    callback(null != r && null == r.Error, payload, r.Text);
                }
            }, storyParams);
        } else {
            Debug.Log("WARNING: Graph stories are not available for this social platform");
        }
    }

    public void sharePicture(SocialPlatform platform, Texture2D image, string title, string message, Action<bool, string, string> callback = null, string payload = "")
    {
        _callbackSocialAction = callback;
        SoomlaProfile.UploadImage(platform2Provider(platform), message, title, image, payload);
    }

    public void inviteFriends(SocialPlatform platform, string inviteMessage, string dialogTitle, Action<bool, string, string> callback = null, string payload = "")
    {
        _callbackSocialAction = callback;
        SoomlaProfile.Invite(platform2Provider(platform), inviteMessage, dialogTitle, payload);
    }

    public void openAppRatings(Action<bool, string> callback = null)
    {
        // The only caller of this callback is onUserRatingEvent, which passes (true, empty).
        _callbackUserRating = callback;
        SoomlaProfile.OpenAppRatingPage();
    }

    /**
     * Listener methods 
     */

    public void onSoomlaProfileInitialized()
    {
        Debug.Log ("Initialized SOOMLA");
    }

    public void onUserRatingEvent()
    {
        if (null != _callbackUserRating) {
            // The event carries no result, so success is always reported.
            _callbackUserRating(true, String.Empty);
        }
    }

    public void onUserProfileUpdated(UserProfile userProfile)
    {
    }

    public void onLoginStarted(Provider provider, string payload)
    {
        Debug.Log ("Login started with payload: " + payload);
    }

    public void onLoginFinished(UserProfile userProfile, string payload)
    {
        if (null != _callbackLogin) {
            _callbackLogin(user2SocialProfile(userProfile), payload, String.Empty);
        }
    }

    public void onLoginCancelled(Provider provider, string payload)
    {
        if (null != _callbackLogin) {
            _callbackLogin(null, payload, String.Empty);
        }
    }

    public void onLoginFailed(Provider provider, string message, string payload)
    {
        if (null != _callbackLogin) {
            // Failure keeps the profile null and passes Soomla's message as the third argument; a
            // cancel leaves it empty.
            _callbackLogin(null, payload, message);
        }
    }
    public void onLogoutStarted(Provider provider)
    {
    }

    public void onLogoutFinished(Provider provider)
    {
        if (null != _callbackLogout) {
            _callbackLogout(true, String.Empty);
        }
    }

    public void onLogoutFailed(Provider provider, string message)
    {
        if (null != _callbackLogout) {
            _callbackLogout(false, message);
        }
    }

    public void onSocialActionStarted(Provider provider, SocialActionType action, string payload)
    {
    }

    public void onSocialActionFinished(Provider provider, SocialActionType action, string payload)
    {
        if (null != _callbackSocialAction) {
            _callbackSocialAction(true, payload, String.Empty);
        }
    }

    public void onSocialActionCancelled(Provider provider, SocialActionType action, string payload)
    {
        if (null != _callbackSocialAction) {
            _callbackSocialAction(false, payload, String.Empty);
        }
    }

    public void onSocialActionFailed(Provider provider, SocialActionType action, string message, string payload)
    {
        if (null != _callbackSocialAction) {
            _callbackSocialAction(false, payload, message);
        }
    }

    public void onGetContactsStarted(Provider provider, string payload)
    {
    }

    public void onGetContactsFinished(Provider provider, List<UserProfile> userProfiles, string payload)
    {
    }

    public void onGetContactsFailed(Provider provider, string payload)
    {
    }

    public void onGetFeedStarted(Provider provider)
    {
    }

    public void onGetFeedFinished(Provider provider, List<string> feed)
    {
    }

    public void onGetFeedFailed(Provider provider, string payload)
    {
    }

}
