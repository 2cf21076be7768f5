/*
 * Store, ad, sharing and analytics tests. Each one starts the host through Play, either as a plain
 * start, as an online player registered with a client version, or in editor mode, and then drives
 * it with typed commands and some direct calls on Game, AdManager and SocialManager. Assertions
 * read coins through Play.coins, screen text through the output of "show", and events recorded by
 * Flurry.Instance. Calling Play.online with fresh: false reuses the save folder, which is how a
 * test checks what a later session keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using UnityEngine;
using Xunit;

/// <summary>Store, ads, sharing and analytics.</summary>
public class StoreTests
{
	/// <summary>
	/// Looks for the text that __.l gives for the key, so a message is checked by its key and not
	/// by its wording in one language.
	/// </summary>
	static bool shows(string key) { return Play.run("show").Contains(__.l(key)); }
	/// <summary>
	/// Where is deferred, so each enumeration reads Flurry.Instance.events as they are at that
	/// moment.
	/// </summary>
	static IEnumerable<Flurry.LoggedEvent> logged(string name) { return Flurry.Instance.events.Where(e => e.name == name); }
	/// <summary>
	/// The location of every Ad_Viewed event, in logged order; the ad tests compare the whole
	/// sequence.
	/// </summary>
	static string[] adsViewed() { return logged("Ad_Viewed").Select(e => e.parameters["location"]).ToArray(); }

	/// <summary>The level's completion as its pipes report it, then the stats screen.</summary>
	static void complete(Level level)
	{
		// SendMessage calls OnLevelComplete on the level object's components; the wait lets the
		// stats screen appear.
		level.gameObject.SendMessage("OnLevelComplete");
		Play.run("wait 3");
	}

	[Fact]
	public void freeUpgradesPayTheirRewardsInviteWaitsADayAndTheFanRewardIsPaidOnce()
	{
		// Only the incentivized client version offers the invite and fan rewards, as the next test
		// shows.
		Play.online(GameManager.ClientVersion.Incentivized);
		Play.run("click FreeCoins");
		int start = Play.coins;
		// Worked amounts: the video pays 250, rating pays 100 and the first invite pays 100,
		// giving start + 450. A second invite pays nothing and shows the interval message.
		Play.run("click Watch a short video and earn coins.", "wait 1");
		Assert.Equal(start + 250, Play.coins);
		Play.run("click Rate the game and earn coins.", "wait 1");
		Assert.Equal(start + 350, Play.coins);
		Play.run("click Invite your friends and earn coins.", "wait 1");
		Assert.Equal(start + 450, Play.coins);
		Play.run("click Invite your friends and earn coins.", "wait 1");
		Assert.Equal(start + 450, Play.coins);
		Assert.True(shows("MSG_SOCIAL_INVITE_FRIENDS_INTERVAL"));

		// Liking the fan page pays nothing at first; the 100 arrives only after the further 2.5 s
		// wait.
		Play.run("click Like our fan page and earn coins.", "wait 1");
		Assert.Equal(start + 450, Play.coins);
		Play.run("wait 2.5");
		Assert.Equal(start + 550, Play.coins);
		Play.run("click Like our fan page and earn coins.");
		Assert.True(shows("MSG_SOCIAL_ALREADY_FAN"));
		Play.run("wait 4");
		Assert.Equal(start + 550, Play.coins);
		// The rejected invite and the second fan click log no reward, so exactly four types
		// appear, in the order they were earned.
		Assert.Equal(new[] { "RewardedVideo", "RateApp", "InviteFriends", "BecomeFan" }, logged("Reward_Earned").Select(e => e.parameters["type"]));

		// A later session: the invite still waits, the fan reward stays paid.
		Play.online(GameManager.ClientVersion.Incentivized, fresh: false);
		// The restart on the same save keeps the 550, so the base is reset before the later clicks
		// are checked.
		Assert.Equal(start + 550, Play.coins);
		start = Play.coins;
		Play.run("click FreeCoins", "click Invite your friends and earn coins.");
		Assert.True(shows("MSG_SOCIAL_INVITE_FRIENDS_INTERVAL"));
		Play.run("click Like our fan page and earn coins.", "wait 4");
		Assert.Equal(start, Play.coins);
	}

	[Fact]
	public void inviteAndFanAreOfferedToIncentivizedClientsOnly()
	{
		Play.home();
		// After a plain start the FreeCoins button is not active, and the shop's free tab lists
		// only the video.
		Assert.Contains("No active button named FreeCoins", Play.run("click FreeCoins"));
		Play.run("click Shop", "click TabFree");
		string shown = Play.run("show");
		Assert.Contains("Watch a short video", shown);
		Assert.DoesNotContain("Invite your friends", shown);
		Assert.DoesNotContain("Like our fan page", shown);
	}

	[Fact]
	public void rewardedVideoInALevelPaysThirtyPercentOfTheSolutionPriceButAtLeast250()
	{
		Play.online();
		var level = Play.play(4);
		Game.get().openUpgradesMenu(0);
		Play.run("wait 0.1");
		Assert.Contains("text: +250", Play.run("show")); // 30% of 400 is 120: the floor
		Play.run("click Close");
		// Raising the price above the floor: 30% of 1000 is 300, which beats 250, so the video
		// pays 300.
		level.data.solutionPrice = 1000;
		Game.get().openUpgradesMenu(0);
		int start = Play.coins;
		Play.run("click Watch a short video and earn coins.", "wait 1");
		Assert.Equal(start + 300, Play.coins);
	}

	[Fact]
	public void paidUpgradeFailsUnpaidAndOnceThePurchaseIsPaidItIsBoughtAndAdsStop()
	{
		Play.home();
		Play.run("click Profile", "click BuyCoins");
		Assert.Contains("text: 2.99$", Play.run("show"));
		// Before the store reports payment, the click fails, grants no item and leaves ads on.
		Play.run("click Remove all ads from the game.", "wait 1");
		Assert.True(shows("MSG_STORE_TRANSACTION_FAILED"));
		Assert.False(Game.get().player.inventory.hasItem(Items.UpgradeAdFree));
		Assert.True(Game.get().shouldShowAds());

		// The store reports the purchase paid.
		OpenIABEventManager.purchaseSucceededEvent(new OnePF.Purchase { Sku = "sku_adfree", DeveloperPayload = "" });
		// The purchaseSucceeded event alone grants the item, shows the bought title and logs the
		// SKU in upper case, although it arrived in lower case.
		Play.run("wait 1");
		Assert.True(Game.get().player.inventory.hasItem(Items.UpgradeAdFree));
		Assert.Contains("text: " + __.l("TITLE_UPGRADE_BOUGHT"), Play.run("show"));
		Assert.Equal("SKU_ADFREE", Assert.Single(logged("Upgrade_Purchased")).parameters["purchase"]);
		Assert.False(Game.get().shouldShowAds());

		// Lost from the profile, the purchase is not restored by the stand-in store, which holds none.
		Game.get().player.inventory.setItemUnits(Items.UpgradeAdFree, 0);
		// Restore gets nothing back here, so the item count stays at zero.
		Play.run("click Restore", "wait 1");
		Assert.False(Game.get().player.inventory.hasItem(Items.UpgradeAdFree));
	}

	[Fact]
	public void inEditorModeTheStoreReportsBillingNotSupported()
	{
		// An editor start runs on a copied data folder, and billing is reported as unsupported
		// both on opening the shop and on a later purchase attempt.
		Play.start(editor: true);
		Play.run("click Accept", "wait 5", "click Shop");
		Assert.True(shows("MSG_STORE_BILLING_NOT_SUPPORTED"));
		Play.run("wait 6", "click Get the full game without ads.");
		Assert.True(shows("MSG_STORE_BILLING_NOT_SUPPORTED"));
		Assert.False(Game.get().player.inventory.hasItem(Items.UpgradeFullVersion));
	}

	[Fact]
	public void skuMappingIsCaseBlind()
	{
		Play.home();
		// The lower-case SKU maps to UpgradeSolutions, and Assert.Same shows that differently
		// cased SKUs give the same object.
		Assert.Equal((int)Items.UpgradeSolutions, AppStore.IAPurchase.purchaseFromSKU("sku_solutions").id);
		Assert.Same(AppStore.IAPurchase.purchaseFromSKU("SKU_SOLUTIONS"), AppStore.IAPurchase.purchaseFromSKU("Sku_Solutions"));
	}

	/// <summary>Continue on the stats screen (and rank notifications) until the next level has loaded and its intros are closed.</summary>
	static void next(Level level)
	{
		int idx = level.index;
		// Each loop is capped, with Continue at most 4 times until the index changes and Confirm
		// at most 6 times while paused, so a stuck screen ends the helper instead of hanging the
		// test.
		for (int i = 0; i < 4 && level.index == idx; i++) Play.run("click Continue", "wait 6");
		for (int i = 0; i < 6 && level.isPaused; i++) Play.run("click Confirm", "wait 2");
	}

	[Fact]
	public void startupAdThenInterstitialsFromAdsShowFromLevelOnEveryOtherLoadAndAVideoAfterUnpausedPlay()
	{
		Play.online();
		// Right after the online start, the startup ad is the only ad viewed.
		Assert.Equal(new[] { "Startup" }, adsViewed());
		Assert.True(shows("MSG_HINT_REMOVE_ADS"));

		var level = Play.play(2);
		complete(level); // index 2, load 1: below adsShowFromLevel
		next(level);
		complete(level); // index 3, load 2: cached only
		Assert.Equal(new[] { "Startup" }, adsViewed());
		next(level);

		// A video after adVideoTimeInterval s of play; on a cellular network it falls back to an interstitial, which pauses play.
		Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		bool pausedDuringAd = false;
		// Records whether play was paused and an ad was flagged as showing at the moment the
		// interstitial displayed.
		ChartboostSDK.Chartboost.didDisplayInterstitial += l => pausedDuringAd = level.isPaused && Game.isShowingAd;
		Game.get().adVideoTimeInterval = 25;
		// With the interval set to 25, waiting 25 s of unpaused play triggers the video. On the
		// cellular network it is served as an interstitial at the Pause location.
		Play.run("wait 25");
		Assert.Equal(new[] { "Startup", "Pause" }, adsViewed());
		Assert.Equal("video_interstitial", logged("Ad_Viewed").Last().parameters["type"]);
		Assert.True(pausedDuringAd);
		// Once the ad ends, play resumes and the showing flag is cleared.
		Assert.False(level.isPaused || Game.isShowingAd);

		complete(level); // index 4, load 3: shown
		Assert.Equal(new[] { "Startup", "Pause", "Level Start" }, adsViewed());
	}

	[Fact]
	public void interstitialLocationsRotateOnShowsAndCachingUsesTheNextOne()
	{
		Play.online();
		var level = Play.play(3);
		var cached = new List<string>();
		ChartboostSDK.Chartboost.didCacheInterstitial += l => cached.Add(l.ToString());
		for (int load = 1; load <= 5; load++) {
			// The load counter is set directly, so onLevelCompleted sees loads 1 to 5 without
			// playing levels. Shown locations advance in turn, and each cache names the location
			// that follows.
			level.levelsLoadCounter = load;
			Game.get().onLevelCompleted();
		}
		Assert.Equal(new[] { "Startup", "Level Start", "TurnComplete", "Level Complete" }, adsViewed());
		Assert.Equal(new[] { "TurnComplete", "Level Complete" }, cached);
	}

	[Fact]
	public void aFailedAdLoadTriesTheNextNetworkOnce()
	{
		Play.home();
		int chartboost = 0, adTapsy = 0;
		ChartboostSDK.Chartboost.didFailToLoadInterstitial += (l, e) => chartboost++;
		AdTapsy.OnAdFailedToShow += () => adTapsy++;
		bool? completed = null;
		// Chartboost fails once, then AdTapsy fails once, and no further network is tried; the
		// callback then receives done false.
		AdManager.showInterstitial("Default", (done, canceled) => completed = done);
		Assert.Equal((1, 1, false), (chartboost, adTapsy, completed));
	}

	[Fact]
	public void networksStartTheirSessionForTheRunningPlatformAndReportAnAdAsItShowsCloses()
	{
		Play.online();
		// AdTapsy on iOS: its iOS session serves the ad, which reports its show before it is closed.
		Application.platform = RuntimePlatform.IPhonePlayer;
		AdManager.getProvider(AdManager.AdNetwork.AdTapsy);
		bool? completed = null, closedWhenShown = null;
		// closedWhenShown would be true if completion had already arrived when the show was
		// reported. The assertion expects false, meaning the show is reported first.
		AdTapsy.OnAdShown += () => closedWhenShown = completed != null;
		AdManager.showInterstitial(AdManager.AdNetwork.AdTapsy, "Default", (done, canceled) => completed = done);
		Assert.False(closedWhenShown);
		Assert.True(AdManager.didShowAd);
		Assert.NotNull(completed);

		// A plain Unity Ads video ends as a video, not as a rewarded one.
		var unityAds = AdManager.getProvider(AdManager.AdNetwork.UnityAds);
		AdProvider.AdType? type = null;
		// A plain showVideo must close as Video, not as a rewarded type.
		unityAds.onDidCloseAd = e => type = e.adType;
		unityAds.showVideo("Default");
		Assert.Equal(AdProvider.AdType.Video, type);
	}

	[Fact]
	public void noAdsAtAllWithAdFreeOrFullVersion()
	{
		foreach (var item in new[] { Items.UpgradeAdFree, Items.UpgradeFullVersion }) {
			Play.online();
			// The item is granted and saved, then a second start on the same save loads it. Even a
			// 5 s video interval, 10 s of play and a completed level then show no ad, not even the
			// startup one.
			Game.get().player.inventory.setItemUnits(item, 1);
			Game.get().updatePlayer();
			Play.online(fresh: false);
			Game.get().adVideoTimeInterval = 5;
			var level = Play.play(4);
			level.levelsLoadCounter = 1;
			Play.run("wait 10");
			complete(level);
			Assert.Empty(adsViewed());
		}
	}

	[Fact]
	public void sharingTheLevelResultAndARankPostsOncePaysIncentivizedClientsAndFailsOffline()
	{
		Play.home();
		// Offline and logged out, the share fails with the login message and logs no Shared event.
		Game.get().Social.logout(SocialManager.SocialPlatform.FACEBOOK);
		var level = Play.play(3);
		complete(level);
		Play.run("click ShareLevel", "wait 1");
		Assert.True(shows("MSG_SOCIAL_LOGINFAILED"));
		Assert.Empty(logged("Shared"));

		Play.online(GameManager.ClientVersion.Incentivized);
		level = Play.play(3);
		Game.get().player.inventory.addItemUnits(Items.Coins, 1000); // reaches Rank_0003 on completion
		complete(level);
		var share = level.statsMenu.GetComponent<LevelStatsMenu>().shareWidgetLevel;
		int start = Play.coins;
		Play.run("click ShareLevel", "wait 1");
		Assert.True(shows("MSG_SOCIAL_SHAREDSUCCESS"));
		Assert.Equal(start + 100, Play.coins);
		// After a successful share the widget hides; calling shareUserStory directly pays nothing
		// more and logs no second event.
		Assert.False(share.gameObject.activeSelf);
		share.shareUserStory();
		Assert.Equal(start + 100, Play.coins);
		Assert.Equal("YOUR_APP_NAMESPACE:master", Assert.Single(logged("Shared")).parameters["type"]);

		// The rank share pays a further 200 (start + 100 becomes start + 300) and logs a second
		// Shared event.
		Play.run("click Continue", "wait 1", "click ShareRank", "wait 1");
		Assert.Equal(start + 300, Play.coins);
		Assert.Equal(2, logged("Shared").Count());
	}

	[Fact]
	public void analyticsEventsCarryTheirParametersLevelPlayedIsTimedOddListsAndDisabledAnalyticsSendNothing()
	{
		Play.home();
		var level = Play.play(3);
		// Level_Played is timed: a Begin event when the level starts carries level_idx, and an End
		// event on completion carries completed.
		Assert.Equal("3", logged("Level_Played").Single(e => e.kind == Flurry.EventKind.Begin).parameters["level_idx"]);
		complete(level);
		Assert.Equal("True", logged("Level_Played").Single(e => e.kind == Flurry.EventKind.End).parameters["completed"]);
		Assert.Equal("1", Assert.Single(logged("Level_Completed")).parameters["campaign"]);

		int count = Flurry.Instance.events.Count;
		// A key left without a value (an odd-length list) logs nothing. With analytics disabled, a
		// completed level and an even list log nothing either.
		Game.get().logAnalyticsEventParams(Game.TrackedEvents.Shared, "type", "story", "platform");
		Assert.Equal(count, Flurry.Instance.events.Count);
		Game.get().analyticsEnabled = false;
		next(level);
		complete(level);
		Game.get().logAnalyticsEventParams(Game.TrackedEvents.Shared, "type", "story");
		Assert.Equal(count, Flurry.Instance.events.Count);
	}

	[Fact]
	public void socialManagerCallsReportThroughTheSignInToTheirCallbacks()
	{
		Play.online();
		var social = Game.get().Social;
		var fb = SocialManager.SocialPlatform.FACEBOOK;
		var results = new List<bool>();
		SocialManager.SocialProfile user = null;
		// Online, login returns the same profile that getUserProfile later gives, and all seven
		// calls report success to their callbacks.
		social.login(fb, (u, payload, message) => user = u);
		Assert.True(social.isLoggedIn(fb));
		Assert.Equal(user.ProfileId, social.getUserProfile(fb).ProfileId);
		Assert.Equal(fb, user.Platform);
		Action<bool, string, string> done = (ok, payload, message) => results.Add(ok);
		social.likePage(fb, "page", done);
		social.shareStatus(fb, "status", done);
		social.shareFeedStory(fb, "message", "name", "caption", "description", "link", "picture", done);
		social.sharePicture(fb, null, "title", "message", done);
		social.inviteFriends(fb, "message", "title", done);
		social.openAppRatings((ok, payload) => results.Add(ok));
		social.logout(fb, (ok, message) => results.Add(ok));
		Assert.Equal(Enumerable.Repeat(true, 7), results);
		Assert.False(social.isLoggedIn(fb));

		// Without connectivity, login returns no user and a non-empty message, and the invite
		// reports failure.
		Application.internetReachability = NetworkReachability.NotReachable;
		string error = null;
		social.login(fb, (u, payload, message) => { user = u; error = message; });
		social.inviteFriends(fb, "message", "title", done);
		Assert.Null(user);
		Assert.NotEmpty(error);
		Assert.False(results.Last());
	}
}
