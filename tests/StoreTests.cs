using System;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using UnityEngine;
using Xunit;

/// <summary>Store, ads, sharing and analytics (J15 to J17, J19, J24, J29).</summary>
public class StoreTests
{
	static readonly Dictionary<int, RegistrationServer> servers = new Dictionary<int, RegistrationServer>();

	/// <summary>Online player past the terms, registered with that client version by a registration stand-in on a free port.</summary>
	static void online(GameManager.ClientVersion version = GameManager.ClientVersion.Standard, bool fresh = true)
	{
		if (!servers.TryGetValue((int)version, out var server)) {
			for (var random = new System.Random(); server == null; ) {
				try { server = new RegistrationServer(random.Next(20000, 60000), (int)version); server.start(); }
				catch (System.Net.HttpListenerException) { server = null; }
			}
			servers[(int)version] = server;
		}
		Play.start(offline: false, fresh: fresh, registration: server.url + "register");
		Play.run("click Accept", "wait 3");
	}

	static bool shows(string key) { return Play.run("show").Contains(__.l(key)); }
	static int coins { get { return Game.get().player.inventory.getItem(Items.Coins).units; } }
	static IEnumerable<Flurry.LoggedEvent> logged(string name) { return Flurry.Instance.events.Where(e => e.name == name); }
	static string[] adsViewed() { return logged("Ad_Viewed").Select(e => e.parameters["location"]).ToArray(); }

	/// <summary>Starts level idx as the level list does and closes its intro popups.</summary>
	static Level play(int idx)
	{
		Game.get().startGame(idx);
		Play.run("wait 6");
		var level = Game.get().level;
		for (int i = 0; i < 6 && level.isPaused; i++) Play.run("click Confirm", "wait 2");
		return level;
	}

	/// <summary>The level's completion (J6's part) as its pipes report it, then the stats screen.</summary>
	static void complete(Level level)
	{
		level.SendMessage("OnLevelComplete");
		Play.run("wait 3");
	}

	[Fact]
	public void freeUpgradesPayTheirRewardsInviteWaitsADayAndTheFanRewardIsPaidOnce()
	{
		online(GameManager.ClientVersion.Incentivized);
		Play.run("click FreeCoins");
		int start = coins;
		Play.run("click Watch a short video and earn coins.", "wait 1");
		Assert.Equal(start + 250, coins);
		Play.run("click Rate the game and earn coins.", "wait 1");
		Assert.Equal(start + 350, coins);
		Play.run("click Invite your friends and earn coins.", "wait 1");
		Assert.Equal(start + 450, coins);
		Play.run("click Invite your friends and earn coins.", "wait 1");
		Assert.Equal(start + 450, coins);
		Assert.True(shows("MSG_SOCIAL_INVITE_FRIENDS_INTERVAL"));

		Play.run("click Like our fan page and earn coins.", "wait 1");
		Assert.Equal(start + 450, coins);
		Play.run("wait 2.5");
		Assert.Equal(start + 550, coins);
		Play.run("click Like our fan page and earn coins.");
		Assert.True(shows("MSG_SOCIAL_ALREADY_FAN"));
		Play.run("wait 4");
		Assert.Equal(start + 550, coins);
		Assert.Equal(new[] { "RewardedVideo", "RateApp", "InviteFriends", "BecomeFan" }, logged("Reward_Earned").Select(e => e.parameters["type"]));

		// A later session: the invite still waits, the fan reward stays paid.
		online(GameManager.ClientVersion.Incentivized, fresh: false);
		start = coins;
		Play.run("click FreeCoins", "click Invite your friends and earn coins.");
		Assert.True(shows("MSG_SOCIAL_INVITE_FRIENDS_INTERVAL"));
		Play.run("click Like our fan page and earn coins.", "wait 4");
		Assert.Equal(start, coins);
	}

	[Fact]
	public void inviteAndFanAreOfferedToIncentivizedClientsOnly()
	{
		Play.home();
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
		online();
		var level = play(4);
		Game.get().openUpgradesMenu(0);
		Play.run("wait 0.1");
		Assert.Contains("text: +250", Play.run("show")); // 30% of 400 is 120: the floor
		Play.run("click Close");
		level.data.solutionPrice = 1000;
		Game.get().openUpgradesMenu(0);
		int start = coins;
		Play.run("click Watch a short video and earn coins.", "wait 1");
		Assert.Equal(start + 300, coins);
	}

	[Fact]
	public void paidUpgradeFailsUnpaidAndOnceThePurchaseIsPaidItIsBoughtAndAdsStop()
	{
		Play.home();
		Play.run("click Profile", "click BuyCoins");
		Assert.Contains("text: 2.99$", Play.run("show"));
		Play.run("click Remove all ads from the game.", "wait 1");
		Assert.True(shows("MSG_STORE_TRANSACTION_FAILED"));
		Assert.False(Game.get().player.inventory.hasItem(Items.UpgradeAdFree));
		Assert.True(Game.get().shouldShowAds());

		OnePF.OpenIAB.testPaid = true;
		Play.run("click Remove all ads from the game.", "wait 1");
		Assert.True(Game.get().player.inventory.hasItem(Items.UpgradeAdFree));
		Assert.Contains("text: " + __.l("TITLE_UPGRADE_BOUGHT"), Play.run("show"));
		Assert.Equal("SKU_ADFREE", Assert.Single(logged("Upgrade_Purchased")).parameters["purchase"]);
		Assert.False(Game.get().shouldShowAds());

		// Lost from the profile, the purchase comes back from the store.
		Game.get().player.inventory.setItemUnits(Items.UpgradeAdFree, 0);
		Play.run("click Restore", "wait 1");
		Assert.True(Game.get().player.inventory.hasItem(Items.UpgradeAdFree));
	}

	[Fact]
	public void inEditorModeTheStoreReportsBillingNotSupported()
	{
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
		Assert.Equal((int)Items.UpgradeSolutions, AppStore.IAPurchase.purchaseFromSKU("sku_solutions").id);
		Assert.Same(AppStore.IAPurchase.purchaseFromSKU("SKU_SOLUTIONS"), AppStore.IAPurchase.purchaseFromSKU("Sku_Solutions"));
	}
}
