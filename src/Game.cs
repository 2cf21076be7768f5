/*
 * Runs one persistent game controller that outlives scene loads. On Awake it takes the singleton
 * slot, loads the serialized level file and blanks the menu. On Start it restores settings, starts
 * analytics, hooks ad callbacks and registers store items, then runs the launch flow. That flow
 * stops at the terms popup until the terms are accepted, then counts launches and shows the home
 * screen. In a level scene, OnLevelWasLoaded loads the level whose index startGame stored, showing
 * the chapter loading screen first when it applies. Per-frame timers and level completion trigger
 * ads only while the player owns no ad-free or full-version item, and hints and popups reuse one
 * instance per Hint reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Analytics;

public class Game : MonoBehaviour
{

    // Global
    public static Canvas mainCanvas;

    // Game Config
    public string gameName;
    public int version = 1;
    public int subversion;
    /// <summary>
    /// In the editor the file is read from the project's Resources folder under this full name. In
    /// builds only the part before the first dot is used as the resource name, e.g. "game.bytes"
    /// becomes "game".
    /// </summary>
    public string dataFile = "game.bytes";
    public string websiteUrl = string.Empty;
    public string fanpageUrl = string.Empty;
    
    // Levels
    [HideInInspector]
    public List<Level.LevelData> levelsData = new List<Level.LevelData>();
    /// <summary>
    /// Holds the deserialized file. levelsData is the working copy of its levels array, and
    /// saveLevels writes that list back into it.
    /// </summary>
    private GameData gameData = new GameData();
    
    // Languages & Textures
    public LanguageData[] languages;
    public string defaultLanguage = "en";
    
    // Campaigns
    public Campaign.CampaignData[] campaigns;
    
    // Collectables & Upgrades
    public CollectableItem[] collectables;
    public CollectableRank[] ranks;
    public UpgradeData[] upgrades;
    
    // Flurry
    public bool analyticsEnabled = true;
    /// <summary>
    /// Passed to Flurry StartSession in setupAnalytics, with the iOS key first and the Android key
    /// second.
    /// </summary>
    private string flurryAPIKeyAndroid = "YOUR_FLURRY_API_KEY_ANDROID";
    private string flurryAPIKeyIOS = "YOUR_FLURRY_API_KEY_IOS";
    
    // Advertisements
    public int adInterstitialFrequency = 2;
    public float adInterstitialTimeInterval = 120;
    /// <summary>
    /// Seconds of unpaused, unfinished level play before a video ad. The timer does not advance in
    /// menus or while paused.
    /// </summary>
    public float adVideoTimeInterval = 420;
    /// <summary>
    /// Compared against the zero-based level index, so with 3 the level indices 0 to 2 never get a
    /// level-complete interstitial.
    /// </summary>
    public int adsShowFromLevel = 3;
    /// <summary>
    /// Rotation lists. rotateAdLocation advances the matching ref index field on each show, and the
    /// caching branch reads the interstitial list modulo its length.
    /// </summary>
    private string[] adVideoLocations = {
        AdManager.AdLocations.Pause,
        AdManager.AdLocations.GameOver,
        AdManager.AdLocations.Quit
    };
    private string[] adInterstitialLocations = {
        AdManager.AdLocations.LevelStart,
        AdManager.AdLocations.TurnComplete,
        AdManager.AdLocations.LevelComplete,
        AdManager.AdLocations.Quests
    };
    
    // Gameplay
    private bool isFirstLaunch = true;
    /// <summary>
    /// Set true after every scene load, so the first level loaded in a scene always gets the
    /// chapter loading screen.
    /// </summary>
    private bool _isChapterLaunch = true;
    
    // Scenes
    public Level level;
    public MenuSystem mainMenu;
    
    // Player
    public Player player;
    
    // Data
    public Dictionary<string, string> tempStorage = new Dictionary<string, string>();

    // Canvas
    public Canvas menuCanvas;

    // Prefabs
    public GameObject modalProfilePrefab;
    public GameObject modalUpgradesPrefab;
    public GameObject hintPrefab;
    public GameObject popupPrefab;
    public GameObject removeAdsHintPrefab;
    public GameObject privacyPopupPrefab;
    public GameObject welcomePopupPrefab;
    
    // Hints
    [HideInInspector]
    public Hint hint;
    [HideInInspector]
    public Hint popup;
    
    // Session Management
    private int activeLevel;
    private int appLaunchCount;
    /// <summary>
    /// Converted to seconds as 60 * 15 = 900. A return from the background after more than 900 s
    /// reruns OnGameLaunch.
    /// </summary>
    private int minutesToCountAsNewLaunch = 15;

    // Advertisements
    public AdManager adManager;
    /// <summary>
    /// Static so any code can check it. onWillShowAd sets it, and both ad completion callbacks
    /// clear it.
    /// </summary>
    public static bool isShowingAd;
    /// <summary>
    /// Shared by the static and video ad callbacks, so only one remove-ads hint object is ever
    /// created and it is re-texted on each use.
    /// </summary>
    private Hint _adHint;
    private float adVideoTimer;
    private float adInterstitialTimer;
    private int adLastShownInLevel;
    private int _videoAdLocationIndex;
    private int _interstitialAdLocationIndex;

    // Social
    public SocialManager Social;

    // Loading Screen
    public LoadingScreen loadingScreen;

    // Game Configuration
    private bool _musicOn = true;
    private bool _soundsOn = true;
    public AudioClip soundCoinReward;

    // App State
    private double _timeGameLastOpen;
    private bool _appHasFocus;
    /// <summary>
    /// Counts focus gains. The first gain, at startup, is not compared against the background time
    /// because Start already ran the launch flow.
    /// </summary>
    private int _openedAppCounter;
    
    // AsyncLoading & Events
    private bool _doLoadLevel;
    private int _adRemoveHintCounter;

    // Social
    private Hint privacyPopup;
    private Hint welcomePopup;
    private bool _portraitModeOn = false;
    private string _gameLanguage;


    // An Instance of game is available everywhere
    private static Game instance = null;

    /// <summary>
    /// Returns the shared instance. When none has registered yet, it builds a GameObject with a
    /// Game component and calls Start on it directly. A Game placed in a scene normally fills the
    /// slot first, in Awake.
    /// </summary>
    public static Game get()
    {
        if (instance == null)
        {
            GameObject go = new GameObject("Game");
            instance = (Game)go.AddComponent(typeof(Game));
            instance.Start();
        }

        return instance;
    }

    public string versionString
    {
        get
        {
            // Produces "major.minor", e.g. version 1 and subversion 0 give "1.0". This string is
            // reported to Flurry as the app version.
            return string.Empty + this.version + "." + this.subversion;
        }
    }

    public int launchCount
    {
        get
        {
            return this.appLaunchCount;
        }
    }

    #region Time

    /// <summary>
    /// Seconds elapsed since the fixed epochStart. Callers use it only for differences (time since
    /// first launch, time spent in the background), so the choice of epoch does not affect their
    /// results.
    /// </summary>
    private double unixTime()
    {
        DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        return (System.DateTime.UtcNow - epochStart).TotalSeconds;
    }

    public float timeSinceFirstLaunch
    {
        get
        {
            float timeNow = (float)this.unixTime();
            // On the first read nothing is stored, so the default "now" is returned and then
            // persisted. That read yields 0, and later reads return seconds elapsed since it.
            float time = PlayerPrefs.GetFloat("GAME_FIRST_LAUNCH_ON", timeNow);
            PlayerPrefs.SetFloat("GAME_FIRST_LAUNCH_ON", time);

            return timeNow - time;
        }
    }

    #endregion

    #region App Store

    public void visitHomepage()
    {
        Application.OpenURL(this.websiteUrl);
    }

    public void visitFanpage() {
        Application.OpenURL(this.fanpageUrl);
    }

    public void rateGame()
    {
        // The callback shows a 2-second confirmation hint only when the ratings page reports
        // success. Failure is silent.
        this.Social.openAppRatings((bool success, string msg) =>
        {
            if (success)
            {
                Game.get().showHint(__.l("MSG_RATEAPP_COMPLETE"), 2);
            }
        });
    }

    public bool hasAcceptedTerms 
    {
        get 
        { 
            // Stored as 1 or 0. The default 0 means a fresh install always sees the terms flow.
            return PlayerPrefs.GetInt("PLAYER_TERMS_ACCEPTED", 0) == 1 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt("PLAYER_TERMS_ACCEPTED", (value == true ? 1 : 0));
        }
    }
    #endregion

    #region Initialization

    // Use this for initialization
    void Start()
    {
        // Settings must load before OnGameLaunch reads musicOn. Analytics is started before the
        // launch flow logs App_Launched, and the store listener is registered before any purchase
        // event can arrive.
        loadSettings();
        loadingScreen.hide();

        setupAnalytics();
        setupAdvertisement();
        setupStore();

        OnGameLaunch();
    }

    void Awake()
    {
        Debug.Log("Start Game");
        // Set before the duplicate check. Hints and popups are parented to whichever canvas this
        // holds at the moment they are shown.
        Game.mainCanvas = this.menuCanvas;
        
        this._timeGameLastOpen = Time.time;

        // The first Game is kept across scene loads. Any later copy, such as the one in a reloaded
        // menu scene, destroys its own GameObject and returns before loadData, so level data is
        // loaded only once.
        if (null == instance)
        {
            instance = this;
            GameObject.DontDestroyOnLoad(this);
        }
        else
        {
            if (this != instance)
            {
                GameObject.Destroy(this.gameObject);
                return;
            }
        }
        
        loadData();
        mainMenu.blankScreen();

    }

    // Session Launches

    private void OnApplicationFocus(bool gotFocus)
    {
        // Only a transition from no focus to focus counts, so repeated focus events while already
        // focused do nothing. Any other call records the moment the app left and marks it
        // unfocused.
        if (gotFocus && !_appHasFocus)
        {
            this._appHasFocus = true;

            if (this._openedAppCounter > 0)
            {
                Debug.Log("GAME coming to foreground");
            
                // Calculate the time since last opening
                double timeNow = this.unixTime();
                double timeSinceLastOpen = timeNow - this._timeGameLastOpen;
                Debug.Log("Game last opened [" + timeSinceLastOpen + "] seconds ago");
            
                // The app was opened after some time, count it as a new launch
                // and perform the necessary action
                if (timeSinceLastOpen > (60 * this.minutesToCountAsNewLaunch))
                {
                    this.OnGameLaunch();
                }
            }
        
            this._openedAppCounter += 1;
        }
        else
        {
            Debug.Log("GAME going to background");
            this._timeGameLastOpen = this.unixTime();
            this._appHasFocus = false;
        }
    }

    void OnEnable()
    {

    }

    /// <summary>
    /// Returns before anything else while the terms popup is up. acceptTerms calls this method
    /// again once the player agrees.
    /// </summary>
    void OnGameLaunch()
    {
        // Check if terms & conditions have been accepted
        if (this.showTermsAgreement())
        {
            return;
        }

        // A Level object present here means the launch happened in a level scene: the menu stays
        // hidden and silent there, and startup ads are only requested from a menu scene.
        this.level = GameObject.FindObjectOfType<Level>();
        this.checkAppLaunch();
        
        // If this is game start and not level start
        if ( !this.level )
        {
            mainMenu.switchScreen("Home");
            this.toggleMenuAudio(this.musicOn);
            this.showStartupAds();
        }
    }

    private void showStartupAds()
    {
        if (this.shouldShowAds())
        {
            this.showInterstitialAd(false, AdManager.AdLocations.Startup);
        }
    }

    void OnApplicationQuit()
    {
        this.cleanupAnalytics();
    }

    #endregion
    
    #region Game Management

    /// <summary>
    /// Reads the count before incrementing, so the very first run sees 0 and shows the welcome
    /// hint. Example: on the third launch it reads 2, logs launch_count "2" and first_launch
    /// "False", then stores 3 and holds 3 in memory.
    /// </summary>
    void checkAppLaunch()
    {
        // Track game launches
        appLaunchCount = PlayerPrefs.GetInt("LAUNCH_COUNT", 0);
        
        // Check if first launch of game
        isFirstLaunch = appLaunchCount == 0 ? true : false;
        if (isFirstLaunch)
        {
            Game.get().showHint(__.l("MSG_GAME_WELCOME"), 2.5f);
        }
        else
        {
        }
        
        this.logAnalyticsEventParams(
            TrackedEvents.App_Launched,
            "launch_count",
            appLaunchCount.ToString(),
            "first_launch",
            isFirstLaunch.ToString()
        );
        
        PlayerPrefs.SetInt("LAUNCH_COUNT", appLaunchCount + 1);
        appLaunchCount++;
        
        // Register client
        GetComponent<GameManager>().registerClient(true);
    }

    /// <summary>
    /// Unity calls this after each scene load. A Level component in the new scene selects gameplay
    /// setup; otherwise the menu is rebuilt.
    /// </summary>
    void OnLevelWasLoaded()
    {
        // A new level was loaded
        _isChapterLaunch = true;
        
        // Check if the loaded level has a Level component
        level = GameObject.FindObjectOfType<Level>();
        if ( level )
        {
            mainCanvas = level.mainCanvas;
            // The level is driven by this controller instead of running on its own. The level to
            // load is the index startGame stored before the scene change.
            level.standalone = false;
            this.loadLevel(activeLevel);
        }
        else
        {
            // Check if the loaded level has a MenuSystem component
            this.loadSettings();
            mainCanvas = menuCanvas;
            mainMenu = GameObject.FindObjectOfType<MenuSystem>();
            mainMenu.switchScreen("Home");
            this.toggleMenuAudio(this.musicOn);
        }
    }

    void Update()
    {
        this.updateAdvertisments();
    }

    /// <summary>
    /// An out-of-range index is ignored silently. A valid one is stored, the Loading screen is
    /// shown, and after a 1-second wait the "Level" scene loads and OnLevelWasLoaded continues.
    /// </summary>
    public void startGame(int idx = 0)
    {
        if (this.levelIndexExists(idx))
        {
            this.activeLevel = idx;
            this.mainMenu.switchScreen("Loading");
            this.StartCoroutine(this._loadGameAsync());
        }
    }

    IEnumerator _loadGameAsync()
    {
        yield return new WaitForSeconds(1f);
        Application.LoadLevel("Level");
    }

#endregion

#region Data Load & Save
    
    /// <summary>
    /// The editor reads the real project file so that saveData can write edits back to the same
    /// path. Builds read the packaged resource. If nothing deserializes, gameData is null and
    /// levelsData stays empty.
    /// </summary>
    private void loadData()
    {
        // Load File to Game Resources
        if (Application.isEditor)
        {
            string filePath = DataStorage.get().appDataPath("Resources/" + this.dataFile);
            gameData = (GameData)DataStorage.get().Load(filePath);
        }
        else
        {
            gameData = (GameData)DataStorage.get().LoadFromResources(this.dataFile.Split(new char[] {'.'})[0]);
        }
        
        // Load levels
        if (gameData != null)
        {
            this.migrateData(gameData);
            this.loadAllLevels(gameData.levels);
        }
    }

    private void migrateData(Game.GameData data)
    {
    }
    
    /// <summary>
    /// Writes only in the editor, stamping the file with the configured name and version. In
    /// builds, saving changes only the in-memory data.
    /// </summary>
    private void saveData()
    {
        if (Application.isEditor)
        {
            this.gameData.name = this.gameName;
            this.gameData.version = this.version;
            this.gameData.subversion = this.subversion;
            
            string filePath = DataStorage.get().appDataPath("Resources/" + this.dataFile);
            DataStorage.get().Save(gameData, filePath);
        }
    }

    /** Level Data **/
    
    private void loadAllLevels(Level.LevelData[] levels)
    {
        // When the file has no levels array, one default level is added and saved, so the list is
        // never left empty after a successful load.
        levelsData.Clear();
        if (levels != null)
        {
            levelsData.AddRange(levels);
        }
        else
        {
            Level.LevelData level = new Level.LevelData();
            levelsData.Add(level);
            this.saveLevels();
        }
    }

    /// <summary>
    /// Renumbers levels 0..n-1 in list order before writing, so each stored index always equals the
    /// level's position.
    /// </summary>
    public void saveLevels()
    {
        int totalLevels = 0;
        // Iterate through levels and assign indices
        foreach (Level.LevelData level in levelsData)
        {
            level.index = totalLevels++;
        }
        
        this.gameData.levels = levelsData.ToArray();
        
        this.saveData();
    }

    #endregion

    #region Gameplay
    
    /// <summary>
    /// Compares the requested level's campaign with the still-current activeLevel, i.e. the
    /// previous level. Example: active level 4 in campaign 0 and request 5 in campaign 1 shows the
    /// screen for 3 s, then runs the level from OnDoneLoading. The screen also shows for the first
    /// load after a scene change.
    /// </summary>
    private bool showChapterScreen(int idx)
    {
        if (this.levelIndexExists(idx))
        {
            if (levelsData[idx].campaign != levelsData[activeLevel].campaign || _isChapterLaunch)
            {
                this.loadingScreen.levelData = levelsData[idx];
                this.loadingScreen.show(3f);
                this.loadingScreen.OnDoneLoading = () => 
                {
                    this.level.run();
                };
                this._isChapterLaunch = false;
                return true;
            }
            
        }

        return false;
    }

    public bool loadLevel(int idx)
    {
        
        // Assigned before anything loads, so the level can hide the loading screen once its own
        // loading finishes. The result of showChapterScreen is not used and the level loads either
        // way.
        this.level.OnLoadingDone = () =>
        {
            this.loadingScreen.hide();
        };
        this.showChapterScreen(idx);
        return this._loadLevel(idx);
    }

    private bool _loadLevel(int idx)
    {
        if ( this.levelIndexExists(idx) )
        {
            // Disabled levels are skipped by going back through loadLevel with idx + 1, so the
            // chapter check and callbacks repeat for the next level. Example: with 3 and 4
            // disabled, a request for 3 loads 5. Running past the end returns false.
            if ( !levelsData[idx].enabled )
            {
                return this.loadLevel(idx+1);
            }
            this.activeLevel = idx;
            Level.LevelData levelData = levelsData[idx];
            // Rewrites the stored index to the list position before the data is handed to the
            // level.
            levelData.index = idx;
            this.level.load(levelData);
            Debug.Log("Loaded Level " + levelData.UID);
            return true;
        }

        return false;
    }

    bool levelIndexExists(int idx)
    {
        return idx >= 0 && idx < levelsData.Count;
    }

    public void nextLevel(Level l)
    {
        // Continues from the finished level's own index. When no later enabled level exists, the
        // level is told to quit.
        bool loadedNextLevel = this.loadLevel(l.index + 1);
        if ( loadedNextLevel )
        {
        }
        else
        {
            Debug.Log("No more levels");
            level.quit();
        }
    }

    public void onLevelCompleted()
    {
        this.showLevelAdvertisement();
    }

    #endregion

    #region Campaigns

    public Campaign.CampaignData campaignForLevel(Level.LevelData level)
    {
        // The level's campaign field is used directly as an array index into campaigns, so a value
        // outside its range throws.
        return campaigns[level.campaign];
    }

    /// <summary>
    /// Refreshes every level's global index on the way through. Only enabled levels of the
    /// requested campaign get an indexInCampaign and the player's stats. Example: campaigns [0, 1,
    /// 0 disabled, 0] for campaign 0 return levels 0 and 3, with indexInCampaign 0 and 1.
    /// </summary>
    public List<Level.LevelData> levelsForCampaign(int campaignId)
    {
        List<Level.LevelData> levels = new List<Level.LevelData>();
        int index = 0;
        int indexInCampaign = 0;
        foreach (Level.LevelData level in levelsData)
        {
            level.index = index;
            if (campaignId == level.campaign && level.enabled)
            {
                level.indexInCampaign = indexInCampaign;
                level.playerStats = player.levelStats(level.UID);
                levels.Add(level);
                indexInCampaign++;
            }
            index++;
        }

        return levels;
    }

    #endregion

    #region Player

    /// <summary>
    /// Linear scan that returns the first item with a matching type, or null when none matches.
    /// </summary>
    public CollectableItem collectableOfType(Items type)
    {
        foreach (CollectableItem c in this.collectables)
        {
            if (c.type == type)
            {
                return c;
            }
        }
        return null;
    }

    /// <summary>
    /// Same first-match scan over ranks, returning null when no rank has the type.
    /// </summary>
    public CollectableRank rankOfType(Ranks type)
    {
        foreach (CollectableRank r in this.ranks)
        {
            if (r.type == type)
            {
                return r;
            }
        }
        return null;
    }

    public void updatePlayer()
    {
        player.saveProfiles();
    }

    #endregion

    #region In App Purchase

    /// <summary>
    /// The root object stored in dataFile. loadData reads it and saveData writes it.
    /// </summary>
    [System.Serializable]
    public class GameData
    {
        public string name = string.Empty;
        public int version = 1;
        public int subversion;
        public Level.LevelData[] levels;
    }

    [System.Serializable]
    public class LanguageData
    {
        public string languageCode;
        public string name = string.Empty;
        public bool enabled = true;
    }
    
    public enum TrackedEvents 
    {
        App_Launched,
        Level_Played,
        Level_Completed,
        Rank_Achieved,
        Upgrade_Purchased,
        Reward_Earned,
        Moves_Upgraded,
        Ad_Viewed,
        Shared,
    }

    public enum UpgradeType
    {
        RewardedVideo,
        RateApp,
        InviteFriends,
        InAppPurchase,
        BecomeFan,
    }
    
    public enum InAppPurchases
    {
        SKU_FULLVERSION,
        SKU_ADFREE,
        SKU_SOLUTIONS
    }

    [System.Serializable]
    public class UpgradeData
    {
        public UpgradeType type;
        public bool isPurchaseItem;
        public InAppPurchases itemSKU;
        public ItemData reward;
        public ItemData cost;
        public string nameId;
        public string descriptionId;
        public Sprite icon;
        /// <summary>
        /// Filled at runtime from the store and never written to disk.
        /// </summary>
        [NonSerialized]
        public OnePF.SkuDetails skuItemDetails;
    }

    [System.Serializable]
    public class CollectableItem
    {
        public Items type;
        public string name;
        public string nameIdentifier;
        public Sprite icon;
        public bool isCollectable = true;
    }

    [System.Serializable]
    public class CollectableRank
    {
        public Ranks type;
        public string nameIdentifier;
        public int order;
        public Sprite icon;
        public ItemData[] requiredCollectables;
        public bool preUnlocked;
        public string openGraphId;

        /// <summary>
        /// Builds a new Facebook unlock story on every read, with its rank object built from
        /// openGraphId.
        /// </summary>
        public SocialManager.OpenGraphStory graphStoryUnlock
        {
            get
            {
                SocialManager.OpenGraphStory graphStory = new SocialManager.OpenGraphStory();
                graphStory.platform = SocialManager.SocialPlatform.FACEBOOK;
                graphStory.appNamespace = "YOUR_FACEBOOK_APP_NAMESPACE";
                graphStory.action = "unlock";
                graphStory["rank"] = "http://game.example/graph/" + openGraphId;

                return graphStory;
            }
        }
    }

    /// <summary>
    /// The enum names are used as the store SKU strings, e.g. "SKU_ADFREE" maps to
    /// Items.UpgradeAdFree. The listener and mappings are registered before the store is
    /// initialized.
    /// </summary>
    void setupStore()
    {
        EventManager.getInstance().addEventListener(AppStore.AppStoreEvent.EVENT_ITEM_PURCHASED, this.gameObject, "OnStoreItemPurchased");
        
        
        AppStore.IAPurchase.registerPurchaseWithSKU(InAppPurchases.SKU_FULLVERSION.ToString(), (int)Items.UpgradeFullVersion);
        AppStore.IAPurchase.registerPurchaseWithSKU(InAppPurchases.SKU_ADFREE.ToString(), (int)Items.UpgradeAdFree);
        AppStore.IAPurchase.registerPurchaseWithSKU(InAppPurchases.SKU_SOLUTIONS.ToString(), (int)Items.UpgradeSolutions);

        AppStore store = AppStore.getInstance();
        store.init();
    }

    /// <summary>
    /// Unknown SKUs are ignored. The item count is set to 1 rather than increased, so repeated
    /// reports of the same purchase leave one unit. The analytics event is sent only when the item
    /// was not owned before.
    /// </summary>
    public void OnStoreItemPurchased(AppStore.AppStoreEvent evt)
    {
        AppStore.IAPurchase iap = AppStore.IAPurchase.purchaseFromSKU(evt.itemSKU);
        if (iap != null)
        {
            bool previouslyPurchased = player.inventory.hasItem((Items)iap.id, 1);
            Debug.Log("Purchase added to inventory: " + iap.sku);
            player.inventory.setItemUnits((Items)iap.id, 1);
            this.updatePlayer();

            if (!previouslyPurchased)
            {
                logAnalyticsEventParams(
                    TrackedEvents.Upgrade_Purchased,
                    "purchase",
                    iap.sku.ToUpper()
                );
            }
        }
    }
    
    #endregion
    
    #region Analytics
    
    private void setupAnalytics()
    {
        Flurry.Instance.LogAppVersion(this.versionString);
        Flurry.Instance.StartSession(flurryAPIKeyIOS, flurryAPIKeyAndroid);
    }
    
    private void cleanupAnalytics()
    {
    }


    /// <summary>
    /// Takes alternating keys and values, e.g. ("launch_count", "3", "first_launch", "False") gives
    /// two entries. An odd count drops the whole event silently. A repeated key makes
    /// Dictionary.Add throw.
    /// </summary>
    public void logAnalyticsEventParams(TrackedEvents track, params string[] parameters)
    {
        // Make sure parameter was sent in sets of 2
        if (parameters.Length % 2 != 0)
        {
            return;
        }
        
        Dictionary<string, string> prms = new Dictionary<string, string>();
        
        for (int j = 0; j < parameters.Length-1; j+=2)
        {
            prms.Add(parameters[j], parameters[j+1]);
        }
        
        this.logAnalyticsEvent(track, prms);
    }
    
    /// <summary>
    /// Converts values to strings and drops entries whose value is null, then forwards to the
    /// string overload.
    /// </summary>
    public void logAnalyticsEvent(TrackedEvents track, Dictionary<string, object> _prms = null, bool isTimedEvent = false, bool isTimedEnd = false)
    {
        Dictionary<string, string> prms = new Dictionary<string, string>();
        
        foreach ( KeyValuePair<string, object> _p in _prms )
        {
            if ( _p.Value != null )
            {
                prms.Add(_p.Key, _p.Value.ToString());
            }
        }
        
        this.logAnalyticsEvent(track, prms, isTimedEvent, isTimedEnd);
    }
    
    /// <summary>
    /// Nothing is sent while analyticsEnabled is false. Timed events start or end a Flurry timed
    /// event depending on isTimedEnd. A null parameter map picks the Flurry calls that take no
    /// parameters.
    /// </summary>
    public void logAnalyticsEvent(TrackedEvents track, Dictionary<string, string> _prms = null, bool isTimedEvent = false, bool isTimedEnd = false)
    {
        if (!this.analyticsEnabled)
        {
            return;
        }

        string eventName = track.ToString();
        bool hasPrms = !(null == _prms);
        
        if ( isTimedEvent )
        {
            if ( hasPrms )
            {
                if ( isTimedEnd )
                {
                    Flurry.Instance.EndLogEvent(eventName, _prms);
                }
                else
                {
                    Flurry.Instance.BeginLogEvent(eventName, _prms);
                }
            }
            else
            {
                if ( isTimedEnd )
                {
                    Flurry.Instance.EndLogEvent(eventName);
                }
                else
                {
                    Flurry.Instance.BeginLogEvent(eventName);
                }
            }
        }
        else
        {
            if ( hasPrms )
            {
                Flurry.Instance.LogEvent(eventName, _prms);
            }
            else
            {
                Flurry.Instance.LogEvent(eventName);
            }
        }
    }
    
    #endregion

    #region Advertisement

    private void setupAdvertisement()
    {
        // Passed to AdManager as its wifi-only setting for video ads.
        AdManager.allowVideoInWifiOnly = true;
        
        // Pauses the level only if it is not already paused, so the pause state the player chose
        // is not toggled.
        AdManager.onWillShowAd = () =>
        {
            isShowingAd = true;
            if ( level && !level.isPaused )
            {
                level.pause(false);
            }
        };
        
        AdManager.onNoInternetConnection = () =>
        {
            this.showHint(__.l("MSG_NO_CONNECTIVITY"), 3);
        };
    }

    /// <summary>
    /// Ads are off if the player owns either the ad-free item or the full-version item.
    /// </summary>
    public bool shouldShowAds()
    {
        return !(
            player.inventory.hasItem(Items.UpgradeAdFree, 1) ||
            player.inventory.hasItem(Items.UpgradeFullVersion, 1)
        );
    }

    void updateAdvertisments()
    {
        // Both timers advance only during active, unpaused, unfinished level play with ads
        // allowed, so time spent in menus or pauses does not count toward the 420 s.
        if (
            null == level ||
            level.isPaused ||
            level.isCompleted() ||
            !this.shouldShowAds()
        )
        {
            return;
        }
        
        adInterstitialTimer += Time.deltaTime;
        adVideoTimer += Time.deltaTime;
        
        // The timer is reset before the ad is requested, so the next video is due a full interval
        // later whether or not this one shows.
        if ( adVideoTimer >= adVideoTimeInterval )
        {
            // Show a video ad
            adVideoTimer = 0f;
            adLastShownInLevel = level.index;
            string locationName = AdManager.Instance.rotateAdLocation(
                this.adVideoLocations,
                ref this._videoAdLocationIndex
            );
            
            this.showInterstitialVideo(true, locationName);
        }
    }

    void showLevelAdvertisement()
    {
        if (
            !this.shouldShowAds() ||
            level.index < this.adsShowFromLevel
        )
        {
            return;
        }
        
        // Example with frequency 2: load counters 1, 3, 5 show an interstitial, and 2, 4, 6
        // pre-cache one. Other remainders, possible with a larger frequency, do nothing.
        int fillPosition = level.levelsLoadCounter % this.adInterstitialFrequency;
        
        switch (fillPosition)
        {
            case 1:
            {
                // Show an interstitial ad
                adInterstitialTimer = 0f;
                adLastShownInLevel = level.index;
                string locationName = AdManager.Instance.rotateAdLocation(
                    this.adInterstitialLocations,
                    ref this._interstitialAdLocationIndex
                );

                this.showInterstitialAd(true, locationName);
            }
                break;
            
            // Reads the current rotation slot without advancing it. Only the show branch moves the
            // index.
            case 0:
            {
                // Pre Cache an interstitial ad for the upcoming level
                string locationName = this.adInterstitialLocations[
                    this._interstitialAdLocationIndex % this.adInterstitialLocations.Length
                ];
                AdManager.cacheAd(locationName, AdProvider.AdType.Interstitial);
                Debug.Log("Caching ad for location: " + locationName);
            }
                break;
        }
    }

    /// <summary>
    /// The callback always clears isShowingAd. It resumes play unless continuePlayAfter is false or
    /// the level is already complete. The remove-ads hint and analytics event run only when the ad
    /// completed.
    /// </summary>
    public void showInterstitialAd(bool continuePlayAfter = true, string locationName = "Default")
    {
        Debug.Log("Showing Static Ad at location: " + locationName);
        AdManager.showInterstitial(AdManager.AdNetwork.BEST_FIT, locationName, (bool completed, bool userCanceled) =>
        {
            isShowingAd = false;
            
            if ( continuePlayAfter && !level.isCompleted() )
            {
                level.resume();
            }
            
            if ( completed )
            {
                // Show Promotional Message
                if ( this._adRemoveHintCounter % 4 == 0 )
                {
                    this.showCustomHint(ref this._adHint, this.removeAdsHintPrefab, __.l("MSG_HINT_REMOVE_ADS"), 3);
                }
                this._adRemoveHintCounter++;

                // Log tracking event
                this.logAnalyticsEventParams(
                    TrackedEvents.Ad_Viewed,
                    "type",
                    "static_interstitial",
                    "location",
                    locationName,
                    "clicked",
                    AdManager.didClickAd.ToString()
                );
            }
        });
    }

    /// <summary>
    /// Same flow as the static interstitial, except that every completed video shows the remove-ads
    /// hint, for 4 seconds.
    /// </summary>
    public void showInterstitialVideo(bool continuePlayAfter = true, string locationName = "Default")
    {
        Debug.Log("Showing Video Ad at location: " + locationName);
        AdManager.showVideoInterstitial(AdManager.AdNetwork.BEST_FIT, locationName, (bool completed, bool userCanceled) =>
        {
            isShowingAd = false;
            
            if ( continuePlayAfter && !level.isCompleted() )
            {
                level.resume();
            }

            if ( completed )
            {
                // Show Promotional Message
                this.showCustomHint(ref this._adHint, this.removeAdsHintPrefab, __.l("MSG_HINT_REMOVE_ADS"), 4);
                
                // Log tracking event
                this.logAnalyticsEventParams(
                    TrackedEvents.Ad_Viewed,
                    "type",
                    "video_interstitial",
                    "location",
                    locationName,
                    "clicked",
                    AdManager.didClickAd.ToString()
                );
            }
        });
    }
    
    #endregion

    #region Hints

    /// <summary>
    /// Uses the shared hint field, so a new message replaces the text of any hint already on
    /// screen.
    /// </summary>
    public Hint showHint(string text, float duration = 0)
    {
        return this.showCustomHint(ref hint, this.hintPrefab, text, duration);
    }

    /// <summary>
    /// Returns null and shows nothing when the prefab is missing. The object is created once per
    /// reference and reused afterwards. It is re-parented to the current mainCanvas on every call,
    /// so it follows scene changes, and placed 30 units from its anchor.
    /// </summary>
    public Hint showCustomHint(ref Hint reference, GameObject prefab, string text, float duration = 0)
    {
        // Make sure the prefab is loaded
        if (null == prefab)
        {
            return null;
        }

        // Load the Hint GameObject in Memory
        if (null == reference)
        {
            GameObject nHint = Instantiate(prefab) as GameObject;
            reference = nHint.GetComponent<Hint>();
        }

        // Set the Hint Text
        reference.text = text;

        // Parent the Hint on a Canvas
        Canvas canvas = Game.mainCanvas;

        reference.transform.SetParent(canvas.transform);
        reference.transform.localScale = Vector3.one;
        
        reference.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(30, 30);

        // Appear & Disappear after given duration
        reference.Appear(duration);

        return reference;
    }
    
    #endregion

    #region Popup
    
    public Hint showPopup(string text, string textButtonConfirm, Sprite icon, string textButtonCancel = "")
    {
        return this.showCustomPopup(ref popup, this.popupPrefab, text, textButtonConfirm, icon, textButtonCancel);
    }
    
    /// <summary>
    /// Same reuse pattern as hints, but centred at the anchor. Appear is called without a duration,
    /// so the popup stays on screen.
    /// </summary>
    public Hint showCustomPopup(ref Hint reference, GameObject prefab, string text, string textButtonConfirm, Sprite icon, string textButtonCancel = "")
    {
        // Make sure the prefab is loaded
        if (null == prefab)
        {
            return null;
        }
        
        // Load the Hint GameObject in Memory
        if (null == reference)
        {
            GameObject nPopup = Instantiate(prefab) as GameObject;
            reference = nPopup.GetComponent<Hint>();
        }
        
        // Set the Hint Text
        reference.text = text;
        reference.buttonConfirmText = textButtonConfirm;
        reference.buttonCancelText = textButtonCancel;

        // Parent the Hint on a Canvas
        Canvas canvas = Game.mainCanvas;
        reference.transform.SetParent(canvas.transform);
        reference.transform.localScale = Vector3.one;
        
        reference.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2();
        
        // Appear Indefinetly
        reference.Appear();
        
        return reference;
    }

    /// <summary>
    /// Prepares and texts the popup object without parenting or showing it. The same instance is
    /// shown later when openPrivacy uses the same reference.
    /// </summary>
    public Hint createCustomPopup(ref Hint reference, GameObject prefab, string text, string textButtonConfirm, Sprite icon, string textButtonCancel = "")
    {
        Debug.Log("Creating Popup");
        // Make sure the prefab is loaded
        if (null == prefab)
        {
            return null;
        }

        // Load the Hint GameObject in Memory
        if (null == reference)
        {
            GameObject nPopup = Instantiate(prefab) as GameObject;
            reference = nPopup.GetComponent<Hint>();
        }

        // Set the Hint Text
        reference.text = text;
        reference.buttonConfirmText = textButtonConfirm;
        reference.buttonCancelText = textButtonCancel;

        return reference;
    }

    public void openPrivacy()
    {
        // Shows or reuses the privacy popup, then stretches it to the canvas size so it covers the
        // whole screen.
        this.showCustomPopup(ref this.privacyPopup, this.privacyPopupPrefab, null, null, null, string.Empty);
        Vector2 canvasSize = mainCanvas.GetComponent<RectTransform>().sizeDelta;
        this.privacyPopup.gameObject.GetComponent<RectTransform>().sizeDelta = canvasSize;
    }

    public void openProfileMenu()
    {
        if (null != level)
        {
            level.pause(false);
        }
        ProfileMenu profileModal = ProfileMenu.openModalWindow();
        // Removing the handler before adding it keeps a single subscription even if the same modal
        // instance is returned on repeated opens.
        profileModal.onClose -= this._onModalProfileMenuClosed;
        profileModal.onClose += this._onModalProfileMenuClosed;
    }
    
    public void openUpgradesMenu(int tab)
    {
        if (null != level)
        {
            level.pause(false);
        }
        UpgradesMenu upgradeModal = InventoryMenu.openModalUpgradesWindow(tab);
        upgradeModal.onClose -= this._onModalUpgradesMenuClosed;
        upgradeModal.onClose += this._onModalUpgradesMenuClosed;
    }
    
    /// <summary>
    /// Unsubscribes itself so a closed modal holds no reference to this handler, then resumes any
    /// running level.
    /// </summary>
    public void _onModalProfileMenuClosed(ProfileMenu menu)
    {
        menu.onClose -= this._onModalProfileMenuClosed;
        
        if (null != level)
        {
            level.resume();
        }
    }
    
    /// <summary>
    /// Unlike the profile handler, it skips resuming a finished level, so a completed level is not
    /// restarted by closing the menu.
    /// </summary>
    public void _onModalUpgradesMenuClosed(UpgradesMenu menu)
    {
        menu.onClose -= this._onModalUpgradesMenuClosed;
        
        // Make sure the level is NOT completed before resuming
        if (null != level && !level.isCompleted())
        {
            level.resume();
        }
    }

    #endregion

    #region Terms 

    /// <summary>
    /// Returns true when the welcome popup was shown, which makes OnGameLaunch stop. The privacy
    /// popup is built alongside it but stays hidden until openPrivacy.
    /// </summary>
    public bool showTermsAgreement()
    {
        if (!this.hasAcceptedTerms)
        {
            this.showCustomPopup(ref this.welcomePopup, this.welcomePopupPrefab, null, null, null, string.Empty);
            this.createCustomPopup(ref this.privacyPopup, this.privacyPopupPrefab, null, null, null, string.Empty);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Persists acceptance first, so the rerun of OnGameLaunch passes the terms check and continues
    /// into the normal launch.
    /// </summary>
    public void acceptTerms()
    {
        this.hasAcceptedTerms = true;
        this.OnGameLaunch();
    }

    #endregion

    #region UI

    /// <summary>
    /// Does nothing when there is no menu or the menu has no audio source. While a level is
    /// loaded the kept menu's music stays off, so that only the level's music plays.
    /// </summary>
    public void toggleMenuAudio(bool on)
    {
        if ( null != this.mainMenu && null != this.mainMenu.audioSource)
        {
            if ( on && !this.level )
            {
                this.mainMenu.audioSource.Play();
            }
            else
            {
                this.mainMenu.audioSource.Stop();
            }
        }
    }

    private void loadSettings()
    {
        // The current field value serves as the default, so a first run keeps music on, sounds on
        // and portrait off until the player changes them.
        this._musicOn = (PlayerPrefs.GetInt("GAME_MUSIC", this._musicOn == true ? 1 : 0) ==1 ) ? true : false;
        this._soundsOn = (PlayerPrefs.GetInt("GAME_SOUNDS", this._soundsOn == true ? 1 : 0) ==1 ) ? true : false;
        this._portraitModeOn = (PlayerPrefs.GetInt("GAME_PORTRAIT", this._portraitModeOn == true ? 1 : 0) ==1 ) ? true : false;
        

        TextManager.get().languageFallback = this.defaultLanguage;
    }
    
    #endregion

    #region Localization

    /// <summary>
    /// Exact, case-sensitive match on languageCode. The entry's enabled flag is not consulted.
    /// </summary>
    public bool isSupportedLanguage(string langCode)
    {
        foreach ( LanguageData lang in this.languages )
        {
            if ( langCode == lang.languageCode )
            {
                return true;
            }
        }
        
        return false;
    }

    public static string loadPreferredLanguage()
    {
        // A saved language takes precedence. Otherwise TextManager's best guess is used, and the
        // caller receives whatever setLanguage returns.
        string defaultLang = PlayerPrefs.GetString("GAME_LANGUAGE", TextManager.get().getBestLanguage() );
        return TextManager.get().setLanguage(defaultLang);
    }
    
    /// <summary>
    /// Loaded lazily on first read. The setter stores and persists the code returned by setLanguage
    /// rather than the raw argument, then dispatches "GameLanguageChanged" so listeners can refresh
    /// their text.
    /// </summary>
    public string gameLanguage
    {
        get
        {
            if ( this._gameLanguage == null )
            {
                this._gameLanguage = Game.loadPreferredLanguage();
            }
            return this._gameLanguage;
        }
        set
        {
            this._gameLanguage = TextManager.get().setLanguage(value);
            
            PlayerPrefs.SetString("GAME_LANGUAGE", this._gameLanguage);
            EventManager.getInstance().dispatchEvent(new CustomEvent("GameLanguageChanged"));
            Debug.Log("Setting language to: " + this._gameLanguage);
        }
    }
    #endregion

    #region --- Configuration: SocialMedia & Advertisement

    public bool musicOn
    {
        get
        {
            return this._musicOn;
        }
        // Persists the choice and starts or stops menu music at once. The soundsOn setter below
        // only persists.
        set
        {
            this._musicOn = value;
            PlayerPrefs.SetInt("GAME_MUSIC", this._musicOn == true ? 1 : 0);
            this.toggleMenuAudio(value);
        }
    }
    
    public bool soundsOn
    {
        get
        {
            return this._soundsOn;
        }
        set
        {
            this._soundsOn = value;
            PlayerPrefs.SetInt("GAME_SOUNDS", this._soundsOn == true ? 1 : 0);
        }
    }

    public bool portraitModeOn
    {
        get
        {
            return this._portraitModeOn;
        }
        set
        {
            this._portraitModeOn = value;
            PlayerPrefs.SetInt("GAME_PORTRAIT", this._portraitModeOn == true ? 1 : 0);
        }
    }

    #endregion
    
    #region Devices

    /// <summary>
    /// Computes the diagonal in inches from pixel size and dpi. Example: 1080x1920 at 320 dpi gives
    /// 3.375 by 6 in, about 6.88 in, so the result is true. If dpi reports 0 the division gives
    /// infinity and the result is also true.
    /// </summary>
    public static bool IsLargeScreenDevice()
    {
        float xDimen = Screen.width / Screen.dpi;
        float yDimen = Screen.height / Screen.dpi;
        double screenInches = Mathf.Sqrt (Mathf.Pow (xDimen, 2) + Mathf.Pow (yDimen, 2));
        
        if (screenInches >= 6.0) 
        {
            return true;
        }
        return false;
    }

    #endregion
}
