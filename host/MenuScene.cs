/*
 * Builds the scene "Menu" in code, as Unity's scene file would hold it: the root "Game" (kept across
 * scenes by Game.Awake) with the game's managers and configuration, its menu canvas (MenuSystem screens
 * Home, Levels, Loading, Settings, Language, Credits) and 3D campaign map, the menu camera, and the
 * prefabs the scripts instantiate (held inactive under a prefab holder).
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class MenuScene
{
	/// <summary>
	/// on and off are a shared pair of colours: campaign progress and locked states, and the active
	/// and inactive tabs of both modals, all use it.
	/// </summary>
	static readonly Color on = new Color(1f, 0.8f, 0.2f), off = new Color(0.6f, 0.6f, 0.6f);

	/// <summary>
	/// Builds in dependency order. First comes the kept root and its managers, then configure() for
	/// Game's data, then the canvas and its screens. menu.screens is set once every screen node
	/// exists, and the prefab templates stored on Game come last.
	/// </summary>
	public static void build()
	{
		var camera = Ui.obj("MainCamera");
		camera.tag = "MainCamera";
		Ui.add<Camera>(camera);
		// The menu camera stands at z = -10 with no rotation, so it looks along +z towards the
		// origin.
		camera.transform.position = new Vector3(0, 0, -10);

		// The kept root: Game.Awake's DontDestroyOnLoad keeps this object with everything under it.
		var root = Ui.obj("Game");
		// Game, GameManager, Player, AdManager, AppStore and SocialManager are all components on
		// the one root object, so they are kept together with it.
		var game = Ui.add<Game>(root);
		var manager = Ui.add<GameManager>(root);
		game.player = Ui.add<Player>(root);
		var ads = game.adManager = Ui.add<AdManager>(root);
		Ui.add<AppStore>(root).KEY_GOOGLEPLAY = "YOUR_GOOGLEPLAY_KEY";
		game.Social = Ui.add<SocialManager>(root);
		configure(game);
		// The default client version is Standard, while the FreeCoins button below carries a
		// featureLevel of Incentivized.
		manager.defaultClientVersion = GameManager.ClientVersion.Standard;
		// The registration URL comes from the host's options rather than from a value written
		// here.
		manager.registrationUrl = Host.options.registrationUrl;
		ads.interstitialAdNetworks = new[] { AdManager.AdNetwork.Chartboost, AdManager.AdNetwork.AdTapsy };
		ads.videoAdNetworks = new[] { AdManager.AdNetwork.UnityAds, AdManager.AdNetwork.Chartboost };
		ads.appwallAdNetworks = new[] { AdManager.AdNetwork.Chartboost };
		ads.adTapsyID_Android = "YOUR_ADTAPSY_ID_ANDROID"; ads.adTapsyID_IOS = "YOUR_ADTAPSY_ID_IOS"; ads.adTapsyID_WP8 = "YOUR_ADTAPSY_ID_WP8";
		ads.unityAdsID_Android = "YOUR_UNITYADS_ID_ANDROID"; ads.unityAdsID_IOS = "YOUR_UNITYADS_ID_IOS";
		ads.testServerIP = "127.0.0.1";

		// Menu canvas under the kept root, so that it and its loading screen stand after a level.
		var canvasGo = Ui.node("MenuCanvas", root.transform);
		var c = canvasGo.transform;
		game.menuCanvas = Ui.add<Canvas>(canvasGo);
		((RectTransform)c).sizeDelta = new Vector2(Screen.width, Screen.height);
		var menu = game.mainMenu = Ui.add<MenuSystem>(canvasGo);
		var mainMenu = Ui.add<MainMenu>(canvasGo);
		// The menu's AudioSource plays the looping menu music, and MenuSystem holds it as
		// audioSource.
		var music = menu.audioSource = Ui.add<AudioSource>(canvasGo);
		music.clip = Ui.clip("MenuMusic", 120);
		music.loop = true;
		menu.defaultScreen = "";
		menu.defaultTransition = 0;

		var prefabs = Ui.prefabs("MenuPrefabs");
		// The campaign map is a 3D object under the kept root, not under the canvas. It becomes
		// the campaigns' scrollNode and is also one of the Home screen's nodes below.
		var map = Ui.obj("CampaignMap", root.transform);

		// Home: campaign map
		var home = Ui.node("Home", c);
		var campaigns = Ui.add<CampaignsMenu>(home);
		campaigns.menu = menu;
		campaigns.colorProgress = on; campaigns.colorLocked = off;
		campaigns.scrollSpeed = 0.006f; campaigns.scrollTime = 0.25f;
		campaigns.scrollNode = map.transform;
		campaigns.campaignEntry = campaignEntry(prefabs);
		campaigns.levelEntry = levelEntry(prefabs);
		campaigns.iconPlay = Ui.sprite("IconPlay"); campaigns.iconLocked = Ui.sprite("IconLocked"); campaigns.iconCompleted = Ui.sprite("IconCompleted");
		campaigns.labelTitle = Ui.text(home.transform, "Title");
		campaigns.labelCampaignProgress = Ui.text(home.transform, "Status");
		campaigns.sliderCampaignProgress = Ui.slider(home.transform, "Progress");
		// The progress bar's Background and Fill images are children of the slider's object, each
		// kept in its own field.
		campaigns.progressBarBackground = Ui.image(campaigns.sliderCampaignProgress.transform, "Background");
		campaigns.progressBar = Ui.image(campaigns.sliderCampaignProgress.transform, "Fill");
		campaigns.helpPlayIndicator = Ui.image(home.transform, "PlayHint").gameObject;
		// Play, Next and Previous use Ui.button with no localized label, while Levels and the
		// later Home buttons go through button(), which adds a LocalizedText label.
		campaigns.buttonStatusIcon = Ui.button(home.transform, "Play", campaigns, "playCampaign");
		campaigns.buttonLevels = button(home, "Levels", campaigns, "toggleLevelsList", null, "TERM_LEVELS");
		Ui.button(home.transform, "Next", campaigns, "next");
		Ui.button(home.transform, "Previous", campaigns, "pervious");
		var coins = Ui.add<InventoryMenu>(home);
		coins.labelCoins = Ui.text(home.transform, "Coins");
		var moreApps = Ui.button(home.transform, "MoreApps");
		Ui.add<Animator>(moreApps.gameObject);
		// MoreApps is made without a target and then wired to the AppPromotionIndicator added on
		// its own object.
		Ui.wire(moreApps, Ui.add<AppPromotionIndicator>(moreApps.gameObject), "openMoreApps");
		button(home, "Profile", game, "openProfileMenu", null, "TERM_PROFILE");
		button(home, "Shop", game, "openUpgradesMenu", 1, "TERM_SHOP");
		// FreeCoins and Shop call the same game.openUpgradesMenu, passing 0 and 1 respectively.
		var freeCoins = button(home, "FreeCoins", game, "openUpgradesMenu", 0, "TERM_FREE_COINS");
		Ui.add<GameFeature>(freeCoins.gameObject).featureLevel = GameManager.ClientVersion.Incentivized;
		// switchScreen takes a screen id, so "Settings" here, like "Language", "Credits" and
		// "Home" further down, has to match an id in menu.screens.
		button(home, "Settings", menu, "switchScreen", "Settings", "TITLE_SETTINGS");
		button(home, "Privacy", mainMenu, "openPrivacy", null, "TERM_PRIVACY");

		// Levels: the highlighted campaign's level list
		var levels = campaigns.panelLevels = Ui.node("Levels", c);
		// panelLevels is the same object as the Levels screen node. Its Back button calls
		// toggleLevelsList, as the Home screen's Levels button does.
		campaigns.labelTitleLevels = Ui.text(levels.transform, "Title");
		campaigns.labelCampaignLevelProgress = Ui.text(levels.transform, "Progress");
		campaigns.listLevels = Ui.node("List", levels.transform);
		button(levels, "Back", campaigns, "toggleLevelsList", null, "TERM_BACK");

		// Loading: the loading and chapter screen
		var loadingGo = Ui.node("Loading", c);
		var loading = game.loadingScreen = Ui.add<LoadingScreen>(loadingGo);
		loading.imageBackground = Ui.image(loadingGo.transform, "Background");
		loading.title = Ui.text(loadingGo.transform, "Title");
		label(loadingGo, "Label", "TERM_LOADING");
		// The spinner image gets rotationSpeed 180, the same value as the upgrades modal's loading
		// indicator.
		Ui.add<LoadingSpinner>(Ui.image(loadingGo.transform, "Spinner").gameObject).rotationSpeed = 180;
		// LoadingIcon is a plain object with a MeshRenderer under the loading screen, separate
		// from the spinner image.
		loading.loadingIcon = Ui.obj("LoadingIcon", loadingGo.transform);
		Ui.add<MeshRenderer>(loading.loadingIcon);

		// Settings
		var settingsGo = Ui.node("Settings", c);
		var settings = Ui.add<SettingsMenu>(settingsGo);
		label(settingsGo, "Title", "TITLE_SETTINGS");
		// Music and Sounds get an empty label with no LocalizedText, unlike the other settings
		// buttons.
		settings.buttonMusic = Ui.button(settingsGo.transform, "Music", settings, "toggleMusic", null, "");
		settings.buttonSounds = Ui.button(settingsGo.transform, "Sounds", settings, "toggleSounds", null, "");
		settings.buttonPortrait = button(settingsGo, "Portrait", settings, "togglePortraitMode", null, "TERM_PORTRAIT");
		button(settingsGo, "RateGame", settings, "rateGame", null, "TERM_RATE_GAME");
		button(settingsGo, "Language", menu, "switchScreen", "Language", "TITLE_LANGUAGE");
		button(settingsGo, "Credits", menu, "switchScreen", "Credits", "TITLE_CREDITS");
		// Settings goes back with switchScreen "Home", while Language and Credits go back through
		// menu.back.
		button(settingsGo, "Back", menu, "switchScreen", "Home", "TERM_BACK");

		// Language
		var languageGo = Ui.node("Language", c);
		var language = Ui.add<LanguageMenu>(languageGo);
		label(languageGo, "Title", "TITLE_LANGUAGE");
		language.listLanguages = Ui.node("List", languageGo.transform);
		language.languageItemPrefab = languageItem(prefabs);
		button(languageGo, "Back", menu, "back", null, "TERM_BACK");

		// Credits
		var creditsGo = Ui.node("Credits", c);
		var credits = Ui.add<CreditsMenu>(creditsGo);
		label(creditsGo, "Title", "TITLE_CREDITS");
		label(creditsGo, "Text", "TEXT_CREDITS");
		button(creditsGo, "Website", credits, "openWebsite", null, "TERM_WEBSITE");
		button(creditsGo, "FanPage", credits, "openFanpage", null, "TERM_FANPAGE");
		button(creditsGo, "Back", menu, "back", null, "TERM_BACK");

		// Home is the only screen with two nodes, its canvas node and the 3D map. The ids listed
		// here are the names that switchScreen receives.
		menu.screens = new[] {
			screen("Home", home, map), screen("Levels", levels), screen("Loading", loadingGo),
			screen("Settings", settingsGo), screen("Language", languageGo), screen("Credits", creditsGo)
		};

		// Prefabs the scripts instantiate
		game.hintPrefab = hint(prefabs, "Hint", null).gameObject;
		// Hint and Popup are built without a key, so their Text is plain. Popup then gets an icon
		// and an unlabelled Confirm button that calls Dismiss.
		var popup = hint(prefabs, "Popup", null);
		popup.iconLarge = Ui.image(popup.transform, "Icon");
		popup.buttonConfirm = Ui.button(popup.transform, "Confirm", popup, "Dismiss", null, "");
		game.popupPrefab = popup.gameObject;
		var removeAds = hint(prefabs, "RemoveAdsHint", null);
		// The RemoveAds button calls openUpgradesMenu with 1 on the hint's own Hint component.
		button(removeAds.gameObject, "RemoveAds", removeAds, "openUpgradesMenu", 1, "TERM_REMOVE_ADS");
		game.removeAdsHintPrefab = removeAds.gameObject;
		var welcome = hint(prefabs, "WelcomePopup", "MSG_WELCOME_TERMS");
		// The welcome popup's text is localized by MSG_WELCOME_TERMS. Its confirm button is
		// Accept, which calls acceptTerms rather than Dismiss.
		welcome.buttonConfirm = button(welcome.gameObject, "Accept", welcome, "acceptTerms", null, "TERM_ACCEPT");
		button(welcome.gameObject, "Privacy", welcome, "openPrivacy", null, "TERM_PRIVACY");
		game.welcomePopupPrefab = welcome.gameObject;
		// Inactive until Appear: createCustomPopup builds it at launch without showing it.
		var privacy = hint(prefabs, "PrivacyPopup", "TEXT_PRIVACY", false);
		// Close calls Dismiss on the privacy popup's own Hint.
		privacy.buttonConfirm = button(privacy.gameObject, "Close", privacy, "Dismiss", null, "TERM_CLOSE");
		game.privacyPopupPrefab = privacy.gameObject;
		// Both modals are templates in the prefab holder and are stored on Game as GameObjects.
		game.modalProfilePrefab = profileModal(prefabs);
		game.modalUpgradesPrefab = upgradesModal(prefabs);
	}

	/// <summary>Game's inspector values: configuration, campaigns, collectables, ranks, upgrades, languages.</summary>
	static void configure(Game game)
	{
		game.gameName = "CubePuzzle";
		game.version = 1;
		game.dataFile = "game.bytes";
		game.websiteUrl = "http://localhost/website";
		game.fanpageUrl = "http://localhost/fanpage";
		game.defaultLanguage = "en";
		game.soundCoinReward = Ui.clip("CoinReward");
		// There are two languages, and defaultLanguage "en" matches the code of the first one.
		game.languages = new[] { new Game.LanguageData { languageCode = "en", name = "English" }, new Game.LanguageData { languageCode = "de", name = "Deutsch" } };
		// Campaigns 1 to 3 take their keys, sprites, tracks and materials from n; campaign 1 gets
		// TITLE_CAMPAIGN_1, Guide1 and Background1 and is the only tutorial and pre-unlocked
		// campaign. The surface colour is (0.3n, 0.5, 1 - 0.3n), so n = 1 gives (0.3, 0.5, 0.7)
		// and n = 3 gives (0.9, 0.5, 0.1).
		game.campaigns = Enumerable.Range(1, 3).Select(n => new Campaign.CampaignData {
			name = "TITLE_CAMPAIGN_" + n, description = "DESC_CAMPAIGN_" + n, UID = n, isTutorial = n == 1, preUnlocked = n == 1,
			guideImage = Ui.sprite("Guide" + n), backgroundImage = Ui.sprite("Background" + n),
			musicPlaylist = new[] { Ui.clip("Campaign" + n + "Track1", 120), Ui.clip("Campaign" + n + "Track2", 90) },
			materialSurface = Ui.material("Surface" + n, new Color(0.3f * n, 0.5f, 1 - 0.3f * n)), materialBlock = Ui.material("Block" + n, Color.grey)
		}).ToArray();
		Items[] items = { Items.Coins, Items.RewardLevel1, Items.RewardLevel2, Items.RewardLevel3, Items.RewardLevel4, Items.RewardLevel5,
			Items.RewardPlaceholder, Items.UpgradeFullVersion, Items.UpgradeAdFree, Items.UpgradeSolutions };
		// Each item's name, key and icon come from its enum name; for example, Coins gives the
		// name Coins, the nameIdentifier ITEM_COINS and the sprite Coins. isCollectable holds for
		// Coins and for any item whose enum value is not above RewardLevel5, so which items in
		// this list count depends on the numeric order of Items.
		game.collectables = items.Select(i => new Game.CollectableItem {
			type = i, name = i.ToString(), nameIdentifier = "ITEM_" + i.ToString().ToUpper(), icon = Ui.sprite(i.ToString()),
			isCollectable = i == Items.Coins || i <= Items.RewardLevel5
		}).ToArray();
		// required is indexed by rank: rank 0 needs nothing, rank 1 one RewardLevel1, rank 2 two
		// RewardLevel2 and rank 3 1000 coins. It must keep at least as many entries as Range(0, 4)
		// below, or required[i] throws IndexOutOfRangeException.
		ItemData[][] required = { new ItemData[0], new[] { new ItemData(Items.RewardLevel1, 1) }, new[] { new ItemData(Items.RewardLevel2, 2) }, new[] { new ItemData(Items.Coins, 1000) } };
		// Keys are built from i, so i = 2 gives RANK_0002, the sprite Rank_0002 and the
		// openGraphId rank_0002; only rank 0 is pre-unlocked. The zero padding is fixed text, so i
		// = 10 would give RANK_00010.
		game.ranks = Enumerable.Range(0, 4).Select(i => new Game.CollectableRank {
			type = (Ranks)i, nameIdentifier = "RANK_000" + i, order = i, icon = Ui.sprite("Rank_000" + i),
			requiredCollectables = required[i], preUnlocked = i == 0, openGraphId = "rank_000" + i
		}).ToArray();
		// Four upgrades reward coins, and the last three are in-app purchases that purchase()
		// builds on top of upgrade().
		game.upgrades = new[] {
			upgrade(Game.UpgradeType.RewardedVideo, "REWARDEDVIDEO", new ItemData(Items.Coins, 250)),
			upgrade(Game.UpgradeType.RateApp, "RATEAPP", new ItemData(Items.Coins, 100)),
			upgrade(Game.UpgradeType.InviteFriends, "INVITEFRIENDS", new ItemData(Items.Coins, 100)),
			upgrade(Game.UpgradeType.BecomeFan, "BECOMEFAN", new ItemData(Items.Coins, 100)),
			purchase(Game.InAppPurchases.SKU_ADFREE, 199, Items.UpgradeAdFree),
			purchase(Game.InAppPurchases.SKU_FULLVERSION, 299, Items.UpgradeFullVersion),
			purchase(Game.InAppPurchases.SKU_SOLUTIONS, 199, Items.UpgradeSolutions)
		};
	}

	static Game.UpgradeData upgrade(Game.UpgradeType type, string name, ItemData reward)
	{
		// Every key derives from name; for example, RATEAPP gives the nameId UPGRADE_RATEAPP, the
		// descriptionId UPGRADE_RATEAPP_DESC and the sprite UpgradeRATEAPP.
		return new Game.UpgradeData { type = type, reward = reward, nameId = "UPGRADE_" + name, descriptionId = "UPGRADE_" + name + "_DESC", icon = Ui.sprite("Upgrade" + name) };
	}

	static Game.UpgradeData purchase(Game.InAppPurchases sku, int cents, Items item)
	{
		// The SKU's enum name serves as the name, so SKU_ADFREE gives the nameId
		// UPGRADE_SKU_ADFREE. The reward is one of the given item, and the cost is the given
		// amount of RealMoney, for example 199 for SKU_ADFREE.
		var u = upgrade(Game.UpgradeType.InAppPurchase, sku.ToString(), new ItemData(item, 1));
		u.isPurchaseItem = true; u.itemSKU = sku; u.cost = new ItemData(Items.RealMoney, cents);
		return u;
	}

	/// <summary>
	/// Pairs a screen id with the nodes that together make up that screen.
	/// </summary>
	static MenuSystem.ScreenCompound screen(string id, params GameObject[] nodes) { return new MenuSystem.ScreenCompound { id = id, nodes = nodes }; }

	/// <summary>A text whose value comes from the language files by key.</summary>
	static Text label(GameObject parent, string name, string key)
	{
		var t = Ui.text(parent.transform, name);
		Ui.add<LocalizedText>(t.gameObject).textID = key;
		return t;
	}

	/// <summary>A button wired to target.method, its label localized by key.</summary>
	static Button button(GameObject parent, string name, Object target, string method, object arg, string key)
	{
		// target, method and arg are passed straight to Ui.button, and the localized Label is
		// added as a child of the button.
		var b = Ui.button(parent.transform, name, target, method, arg);
		label(b.gameObject, "Label", key);
		return b;
	}

	/// <summary>A hint or popup template, its text localized when key is set.</summary>
	static Hint hint(Transform prefabs, string name, string key, bool active = true)
	{
		// Each template carries its own Image and Animator. Without a key its Text is plain; with
		// a key it gets LocalizedText through label(). active defaults to true, so the privacy
		// popup is the only template built inactive.
		var go = Ui.node(name, prefabs, active);
		Ui.add<Image>(go);
		Ui.add<Animator>(go);
		var h = Ui.add<Hint>(go);
		h.textComponent = key == null ? Ui.text(go.transform, "Text") : label(go, "Text", key);
		return h;
	}

	static GameObject campaignEntry(Transform prefabs)
	{
		var go = Ui.obj("Campaign", prefabs);
		Ui.add<MeshRenderer>(go);
		// The campaign entry is a 3D object: a renderer, a 1.5-unit cube collider and
		// CampaignEntry all sit on one object.
		Ui.add<BoxCollider>(go).size = new Vector3(1.5f, 1.5f, 1.5f);
		Ui.add<CampaignEntry>(go);
		return go;
	}

	static GameObject levelEntry(Transform prefabs)
	{
		var b = Ui.button(prefabs, "LevelEntry");
		var e = Ui.add<LevelMenuEntry>(b.gameObject);
		// The entry is wired to LevelMenuEntry.loadLevel after that component is added; its Label
		// text is created but kept in no field.
		Ui.wire(b, e, "loadLevel");
		Ui.text(b.transform, "Label");
		e.imageIndicator = Ui.image(b.transform, "Status");
		e.imageBonusIndicator = Ui.image(b.transform, "Bonus");
		e.imageHintIndicator = Ui.image(b.transform, "Solution");
		e.iconLocked = Ui.sprite("LevelLocked"); e.iconUnlocked = Ui.sprite("LevelUnlocked");
		e.iconCompleted = Ui.sprite("LevelCompleted"); e.iconBonusPending = Ui.sprite("BonusPending");
		return b.gameObject;
	}

	static GameObject languageItem(Transform prefabs)
	{
		var b = Ui.button(prefabs, "LanguageItem");
		var item = Ui.add<LanguageMenuItem>(b.gameObject);
		// The item is wired to its own LanguageMenuItem.select, and its Selected image is kept as
		// iconSelected.
		Ui.wire(b, item, "select");
		item.labelLanguage = Ui.text(b.transform, "Label");
		item.iconSelected = Ui.image(b.transform, "Selected");
		return b.gameObject;
	}

	/// <summary>Profile modal: tabs Inventory (InventoryMenu) and Ranks (RanksMenu), close.</summary>
	static GameObject profileModal(Transform prefabs)
	{
		var go = Ui.node("ProfileModal", prefabs);
		var tabs = Ui.add<MenuSystem>(go);
		// The modal holds its own MenuSystem for its tabs; defaultScreen "Inventory" has to match
		// one of the screen ids set below.
		tabs.defaultScreen = "Inventory";
		tabs.defaultTransition = 0;
		var profile = Ui.add<ProfileMenu>(go);
		profile.colorTabActive = on; profile.colorTabInactive = off;

		var inventoryGo = Ui.node("Inventory", go.transform);
		var inventory = Ui.add<InventoryMenu>(inventoryGo);
		inventory.labelCoins = Ui.text(inventoryGo.transform, "Coins");
		inventory.itemsList = Ui.node("Items", inventoryGo.transform);
		// The inventory and rank item templates go into the prefab holder rather than the modal,
		// and only their objects are stored on the menus.
		var item = Ui.node("InventoryItem", prefabs).AddComponent<InventoryMenuItem>();
		item.button = Ui.button(item.transform, "Item");
		item.label = Ui.text(item.transform, "Name");
		item.counter = Ui.text(item.transform, "Count");
		inventory.itemPrefab = item.gameObject;
		button(inventoryGo, "EarnCoins", inventory, "earnCoins", null, "TERM_EARN_COINS");
		button(inventoryGo, "BuyCoins", inventory, "buyCoins", null, "TERM_BUY_COINS");

		var ranksGo = Ui.node("Ranks", go.transform);
		var ranks = Ui.add<RanksMenu>(ranksGo);
		ranks.labelRank = Ui.text(ranksGo.transform, "RankName");
		ranks.imageRank = Ui.image(ranksGo.transform, "RankIcon");
		ranks.itemsList = Ui.node("Items", ranksGo.transform);
		var rank = Ui.node("RankItem", prefabs).AddComponent<RankMenuItem>();
		rank.button = Ui.button(rank.transform, "Rank");
		rank.label = Ui.text(rank.transform, "Name");
		rank.spriteLocked = Ui.sprite("RankLocked");
		ranks.itemPrefab = rank.gameObject;

		// The tab buttons call this inner MenuSystem's switchScreen, not the main menu's, and
		// ProfileMenu receives them as its tabs.
		tabs.screens = new[] { screen("Inventory", inventoryGo), screen("Ranks", ranksGo) };
		profile.tabs = new[] {
			button(go, "Inventory", tabs, "switchScreen", "Inventory", "TITLE_INVENTORY"),
			button(go, "Ranks", tabs, "switchScreen", "Ranks", "TITLE_RANKS")
		};
		// Close is made with no target and then wired to ProfileLink.closeProfile, added on its
		// own object.
		var close = button(go, "Close", null, null, null, "TERM_CLOSE");
		Ui.wire(close, Ui.add<ProfileLink>(close.gameObject), "closeProfile");
		return go;
	}

	/// <summary>Upgrades modal: free and paid tabs with their lists, restore, close, and the item template.</summary>
	static GameObject upgradesModal(Transform prefabs)
	{
		var go = Ui.node("UpgradesModal", prefabs);
		var menu = Ui.add<UpgradesMenu>(go);
		menu.colorTabActive = on; menu.colorTabInactive = off;
		// The tabs pass 0 for free and 1 for paid to menu.open; the Restore button sits only in
		// the paid content.
		menu.tabFreeOptions = button(go, "TabFree", menu, "open", 0, "TITLE_UPGRADES_FREE");
		menu.tabPaidOptions = button(go, "TabPaid", menu, "open", 1, "TITLE_UPGRADES_PAID");
		menu.tabContentFree = Ui.node("FreeOptions", go.transform);
		menu.listFreeOptions = Ui.node("List", menu.tabContentFree.transform);
		menu.tabContentPaid = Ui.node("PaidOptions", go.transform);
		menu.listPaidOptions = Ui.node("List", menu.tabContentPaid.transform);
		button(menu.tabContentPaid, "Restore", menu, "restorePurchases", null, "TERM_RESTORE_PURCHASES");
		menu.loadingIndicator = Ui.image(go.transform, "LoadingIndicator").gameObject;
		Ui.add<LoadingSpinner>(menu.loadingIndicator).rotationSpeed = 180;
		button(go, "Close", menu, "close", null, "TERM_CLOSE");

		var itemGo = Ui.node("UpgradeItem", prefabs);
		Ui.add<Image>(itemGo);
		var item = Ui.add<UpgradeMenuItem>(itemGo);
		// The Upgrade button is made inline and wired to item.callAction; only its Description
		// child is stored, as labelDescription.
		item.labelDescription = Ui.text(Ui.button(itemGo.transform, "Upgrade", item, "callAction").transform, "Description");
		item.imageIcon = Ui.image(itemGo.transform, "Icon");
		item.rewardDisplay = Ui.node("Reward", itemGo.transform);
		item.imageRewardType = Ui.image(item.rewardDisplay.transform, "RewardType");
		item.labelReward = Ui.text(item.rewardDisplay.transform, "RewardLabel");
		item.colorUpgraded = Color.green;
		menu.upgradeItemPrefab = itemGo;
		return go;
	}
}
