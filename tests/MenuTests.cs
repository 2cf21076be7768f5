/*
 * Covers the menu scene: registration and the client version it sets, the campaign map and level
 * list, inventory and ranks, settings, language, credits, the profile modal, relaunch counting,
 * and the rules behind campaign unlocking and text lookup. Tests either click through the UI with
 * Play.run and read widgets by name with Host.find, or set model state directly, as complete does,
 * and read the derived properties. Persistence is checked by restarting with fresh: false and
 * reading PlayerPrefs.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu scene's jobs and the rules they rest on.</summary>
public class MenuTests
{
	/// <summary>
	/// Returns the first loaded object of the type, or null if there is none.
	/// </summary>
	static T one<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }
	static string text(string name) { return Host.find<Text>(name).text; }
	static Campaign.CampaignData campaign(int i) { return Game.get().campaigns[i]; }
	/// <summary>
	/// Sets only the completed flag in the player's stats, with no level played; campaign and level
	/// indexes start at 0.
	/// </summary>
	static void complete(int c, params int[] levels) { foreach (int i in levels) campaign(c).levels[i].playerStats.completed = true; }

	[Fact]
	public void registrationStoresClientIdAndVersionAndRefreshesFeatures()
	{
		// Play.online registers as the given version: Incentivized gets the FreeCoins button but
		// not MoreApps.
		Play.online(GameManager.ClientVersion.Incentivized);
		string id = GameManager.clientID;
		Assert.StartsWith("client-", id);
		Assert.Equal(GameManager.ClientVersion.Incentivized, GameManager.clientVersion);
		Assert.NotNull(Host.find<Button>("FreeCoins"));
		Assert.Null(Host.find<Button>("MoreApps"));

		// Registering again keeps the client ID, and the Standard version hides FreeCoins.
		Play.online(GameManager.ClientVersion.Standard, fresh: false);
		Assert.Equal(id, GameManager.clientID);
		Assert.Null(Host.find<Button>("FreeCoins"));
	}

	[Fact]
	public void registrationAnswerThatIsNoJsonStoresNothingAndOneWithoutPayloadKeepsTheVersion()
	{
		int port = Play.freePort();
		// A local listener answers two requests in order, first with text that is no JSON, then
		// with JSON carrying an error and no payload; GetContext blocks until the next request
		// comes.
		using var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Task.Run(() => {
			foreach (string answer in new[] { "not json", "{\"error\": \"busy\"}" }) {
				var c = listener.GetContext();
				c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
				c.Response.Close();
			}
		});
		Play.start(false, registration: "http://127.0.0.1:" + port + "/register");
		Play.run("click Accept", "wait 3");
		Assert.False(GameManager.isRegistered);
		// The -1 fallback shows that no version was stored.
		Assert.Equal(-1, PlayerPrefs.GetInt("CLIENT_VERSION", -1));
		Assert.Null(Host.find<Button>("FreeCoins"));

		// After Incentivized is stored, the second start gets the answer without a payload and
		// keeps that version.
		Play.online(GameManager.ClientVersion.Incentivized, fresh: false);
		Play.start(false, fresh: false, registration: "http://127.0.0.1:" + port + "/register");
		Play.run("wait 3");
		Assert.Equal(GameManager.ClientVersion.Incentivized, GameManager.clientVersion);
		Assert.NotNull(Host.find<Button>("FreeCoins"));
	}

	[Fact]
	public void moreAppsShowsForIncentivizedPlusAndOpensTheAppWall()
	{
		Play.online(GameManager.ClientVersion.IncentivizedPlus);
		Assert.NotNull(Host.find<Button>("MoreApps"));
		// Reset so that only this click can set the flag.
		AdManager.didShowAd = false;
		Play.run("click MoreApps");
		Assert.True(AdManager.didShowAd);
	}

	[Fact]
	public void campaignMapScrollsByButtonsDragAndTapAndPlaysOnlyUnlockedCampaigns()
	{
		Play.home();
		var map = one<CampaignsMenu>();
		Assert.Equal(__.l("TITLE_CAMPAIGN_1"), text("Title"));
		Assert.Equal("0%", text("Status"));

		Play.run("click Next");
		Assert.Equal(__.l("TERM_LOCKED"), text("Status"));
		// A locked campaign has no active Play button.
		Assert.Contains("No active button named Play", Play.run("click Play"));

		// A 400-pixel drag to the left scrolls to the next campaign.
		Play.run("click Previous", "drag 700 384 300 384");
		Assert.Equal(1, map.highlightIndex);
		// A drag that starts and ends on one point acts as a tap and highlights the card there,
		// index 2.
		Play.run("drag 678 384 678 384");
		Assert.Equal(2, map.highlightIndex);
		Assert.Equal(__.l("TITLE_CAMPAIGN_3"), text("Title"));

		complete(0, 0);
		Play.run("click Previous", "click Previous");
		Assert.Equal(__.l("TERM_COMPLETED"), text("Status"));
		// Play on a completed campaign opens its level list; on an open one it loads its first
		// level.
		Play.run("click Play");
		Assert.Equal("Levels", Game.get().mainMenu.currentScreen);

		Play.run("click Back", "click Next", "click Play");
		Assert.Equal("Loading", Game.get().mainMenu.currentScreen);
		Play.run("wait 2");
		Assert.Same(campaign(1).levels[0], Game.get().level.data);
	}

	[Fact]
	public void levelListShowsProgressAndStatesAndStartsOnlyUnlockedLevels()
	{
		Play.home();
		complete(0, 0);
		complete(1, 0);
		// The first campaign card offers no active Levels button.
		Assert.Contains("No active button named Levels", Play.run("click Levels"));
		Play.run("click Next", "click Levels");
		Assert.Equal("Levels", Game.get().mainMenu.currentScreen);
		Assert.Equal(__.l("TERM_COMPLETED_LEVELS") + " 1/3", text("Progress"));
		var entries = Object.FindObjectsOfType(typeof(LevelMenuEntry)).Cast<LevelMenuEntry>().OrderBy(e => e.index).ToArray();
		// Sorted by index, the three entries show completed, unlocked and locked.
		Assert.Equal(new[] { "LevelCompleted", "LevelUnlocked", "LevelLocked" }, entries.Select(e => e.imageIndicator.sprite.name));
		Assert.Contains(entries, e => e.imageBonusIndicator.enabled && e.imageBonusIndicator.sprite.name == "BonusPending");
		Assert.DoesNotContain(entries, e => e.imageHintIndicator.enabled);

		// A locked level stays in the list when clicked; the unlocked one loads.
		Play.run("click Level 3");
		Assert.Equal("Levels", Game.get().mainMenu.currentScreen);
		Play.run("click Level 2", "wait 2");
		Assert.Same(campaign(1).levels[1], Game.get().level.data);
	}

	[Fact]
	public void inventoryFollowsCoinsOpensUpgradeTabsAndRanksShowTheHighest()
	{
		Play.home();
		Play.run("click Profile");
		var inventory = Game.get().player.inventory;
		// The inventory shows one item for each collectable.
		Assert.Equal(Game.get().collectables.Count(c => c.isCollectable), Object.FindObjectsOfType(typeof(InventoryMenuItem)).Length);
		inventory.addItemUnits(Items.Coins, 50);
		// The added coins show at once in the coin label of every open InventoryMenu.
		Assert.All(Object.FindObjectsOfType(typeof(InventoryMenu)).Cast<InventoryMenu>(), m => Assert.Equal("150", m.labelCoins.text));

		Play.run("click EarnCoins");
		Assert.True(InventoryMenu.modalUpgrades.tabContentFree.activeSelf);
		Play.run("click Close", "click BuyCoins");
		Assert.True(InventoryMenu.modalUpgrades.tabContentPaid.activeSelf);
		Play.run("click Close");

		Game.get().player.unlockRank(Ranks.Rank_0001);
		Play.run("click Ranks");
		Assert.Equal(__.l("RANK_0001"), text("RankName"));
		var icons = Object.FindObjectsOfType(typeof(RankMenuItem)).Cast<RankMenuItem>().Select(r => r.button.image.sprite.name);
		// Rank_0000 and the newly unlocked Rank_0001 show their icons; the two others show as
		// locked.
		Assert.Equal(new[] { "Rank_0000", "Rank_0001", "RankLocked", "RankLocked" }, icons);
	}

	[Fact]
	public void settingsToggleMusicAndSoundsPersistedAndRateTheGame()
	{
		Play.home();
		Play.run("click Settings", "click Music", "click Sounds", "click Portrait");
		Assert.Equal(__.l("TERM_MUSIC") + " " + __.l("TERM_OFF"), Host.find<Button>("Music").GetComponentInChildren<Text>().text);
		Assert.False(Game.get().mainMenu.audioSource.isPlaying);
		Play.run("click RateGame");
		Assert.Contains(__.l("MSG_RATEAPP_COMPLETE"), Play.run("show"));

		// The restart shows that music, sounds and portrait mode were stored.
		Play.start(fresh: false);
		Play.run("click Settings");
		Assert.Equal(__.l("TERM_SOUNDS") + " " + __.l("TERM_OFF"), Host.find<Button>("Sounds").GetComponentInChildren<Text>().text);
		Assert.False(Game.get().mainMenu.audioSource.isPlaying);
		Assert.True(Game.get().portraitModeOn);
		Play.run("click Music");
		// Turning music on again starts the menu's audio.
		Assert.True(Game.get().mainMenu.audioSource.isPlaying);
	}

	[Fact]
	public void choosingALanguageSwitchesTextsPersistsAndGoesBack()
	{
		Play.home();
		Play.run("click Settings", "click Language");
		var items = Object.FindObjectsOfType(typeof(LanguageMenuItem)).Cast<LanguageMenuItem>().ToArray();
		Assert.Equal(new[] { "English", "Deutsch" }, items.Select(i => i.labelLanguage.text));
		// Only the current language, English, is marked.
		Assert.Equal(new[] { true, false }, items.Select(i => i.iconSelected.gameObject.activeSelf));

		Play.run("click Deutsch");
		Assert.Equal("Settings", Game.get().mainMenu.currentScreen);
		Assert.Equal(__.l("TITLE_SETTINGS", "de"), text("Title"));
		// The choice is stored under GAME_LANGUAGE and read back at the next start.
		Assert.Equal("de", PlayerPrefs.GetString("GAME_LANGUAGE", null));
		Play.start(fresh: false);
		Assert.Equal("de", TextManager.get().currentLanguage);
	}

	[Fact]
	public void creditsOpenWebsiteAndFanPage()
	{
		Play.home();
		// Cleared first, so the list holds only the URLs these clicks open.
		Application.openedUrls.Clear();
		Play.run("click Settings", "click Credits", "click Website", "click FanPage", "click Back");
		Assert.Equal(new[] { Game.get().websiteUrl, Game.get().fanpageUrl }, Application.openedUrls);
		Assert.Equal("Settings", Game.get().mainMenu.currentScreen);
	}

	[Fact]
	public void profileModalOpensOverTheCanvasHighlightsItsTabAndResumesALevelOnClose()
	{
		Play.home();
		Play.run("click Profile", "click Ranks");
		var profile = ProfileMenu.modalProfile;
		// The modal is moved under the main canvas, and an offsetMax of zero stretches it to the
		// canvas's top right corner.
		Assert.Same(Game.mainCanvas.transform, profile.transform.parent);
		Assert.Equal(Vector2.zero, profile.GetComponent<RectTransform>().offsetMax);
		// The first tab is drawn inactive and the second, Ranks, active.
		Assert.Equal(new[] { profile.colorTabInactive, profile.colorTabActive }, profile.tabs.Select(t => t.image.color));
		Play.run("click Close");
		Assert.False(profile.gameObject.activeSelf);

		complete(0, 0);
		Play.run("click Next", "click Play", "wait 5");
		// Clicks Confirm at most five times, until the level's Profile button shows.
		for (int i = 0; i < 5 && Host.find<Button>("Profile") == null; i++) Play.run("click Confirm", "wait 2");
		Play.run("click Profile");
		Assert.True(Game.get().level.isPaused);
		Play.run("click Close");
		Assert.False(Game.get().level.isPaused);
	}

	[Fact]
	public void backFromTheBackgroundAfterFifteenMinutesIsANewLaunch()
	{
		Play.home();
		// Reads the private field that holds the time of the last opening, in seconds.
		var lastOpen = typeof(Game).GetField("_timeGameLastOpen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		foreach (int minutes in new[] { 14, 16 }) {
			Engine.broadcast("OnApplicationFocus", false);
			// Moves that time back to fake a stay in the background: 14 minutes counts no launch,
			// 16 counts one, so LAUNCH_COUNT goes from 1 to 2.
			lastOpen.SetValue(Game.get(), (double)lastOpen.GetValue(Game.get()) - minutes * 60);
			Engine.broadcast("OnApplicationFocus", true);
			Assert.Equal(minutes > 15 ? 2 : 1, PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
		}
		// Two events: the first launch and the one after 16 minutes.
		Assert.Equal(2, Flurry.Instance.events.Count(e => e.name == "App_Launched"));

		// In a level it counts too, but the menu stays hidden and silent behind the level.
		Play.play(1);
		Engine.broadcast("OnApplicationFocus", false);
		lastOpen.SetValue(Game.get(), (double)lastOpen.GetValue(Game.get()) - 16 * 60);
		Engine.broadcast("OnApplicationFocus", true);
		Assert.Equal(3, PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
		Assert.NotEqual("Home", Game.get().mainMenu.currentScreen);
		Assert.False(Game.get().mainMenu.audioSource.isPlaying);
	}

	[Fact]
	public void campaignOpensOnceThePreviousCampaignsLastLevelIsCompletedTheFirstWhenPreUnlocked()
	{
		Play.home();
		Assert.Equal(new[] { true, false, false }, Enumerable.Range(0, 3).Select(i => campaign(i).unlocked));
		complete(0, 0);
		// Completing a level that isn't the campaign's last doesn't open the next campaign.
		complete(1, 1);
		Assert.True(campaign(1).unlocked);
		Assert.False(campaign(2).unlocked);
		// Index 2, the last of campaign 1's levels, opens campaign 2.
		complete(1, 2);
		Assert.True(campaign(2).unlocked);

		Play.home();
		campaign(0).preUnlocked = false;
		// With nothing completed after a new Play.home, the first campaign is open only through
		// preUnlocked.
		Assert.False(campaign(0).unlocked);
	}

	[Fact]
	public void lastUnlockedLevelFollowsCompletedLevelsAndPercentCountsThem()
	{
		Play.home();
		var c = campaign(1);
		// Null while the campaign is still locked.
		Assert.Null(c.lastUnlockedLevel);
		complete(0, 0);
		Assert.Same(c.levels[0], c.lastUnlockedLevel);
		Assert.Equal(0f, c.percentCompleted);
		complete(1, 0, 2);
		// With levels 0 and 2 done, the last unlocked level is 1, the first one not completed, and
		// two of three give 2/3.
		Assert.Same(c.levels[1], c.lastUnlockedLevel);
		Assert.Equal(2f / 3, c.percentCompleted, 5);
		Assert.False(c.completed);
		complete(1, 1);
		// Once all three are done, the last unlocked level is the final one and the percentage
		// reaches 1.
		Assert.Same(c.levels[2], c.lastUnlockedLevel);
		Assert.Equal(1f, c.percentCompleted);
		Assert.True(c.completed);
	}

	[Fact]
	public void textsFallBackToEnglishAndLVarFillsPercentSignsInOrder()
	{
		Play.home();
		Game.get().gameLanguage = "de";
		Assert.NotEqual(__.l("TITLE_SETTINGS", "en"), __.l("TITLE_SETTINGS"));
		// A key with no German text falls back to the English text.
		Assert.Equal(__.l("ITEM_REWARDLEVEL1", "en"), __.l("ITEM_REWARDLEVEL1"));
		Assert.Equal("", __.l("NO_SUCH_KEY"));
		// An unknown key gives an empty string, or the default when one is passed.
		Assert.Equal("x", __.l("NO_SUCH_KEY", "de", "x"));
		Game.get().gameLanguage = "en";
		// Each percent sign takes the next argument in order, and arguments left over are ignored.
		Assert.Equal("Chapter 2: First", __.lVar("TITLE_CHAPTER", "2", "First", "unused"));
		// Percent signs without an argument stay as they are.
		Assert.Equal("Chapter 2: %", __.lVar("TITLE_CHAPTER", "2"));
	}

	[Fact]
	public void menuBackReturnsToThePreviousScreenOnly()
	{
		Play.home();
		var menu = Game.get().mainMenu;
		Play.run("click Settings", "click Language", "click Back");
		Assert.Equal("Settings", menu.currentScreen);
		menu.back();
		// back goes to the screen shown before the current one, so after Back from Language a
		// second back returns to Language, not further up.
		Assert.Equal("Language", menu.currentScreen);
	}

	[Fact]
	public void clientVersionComparisons()
	{
		Play.home();
		Assert.Equal(GameManager.ClientVersion.Standard, GameManager.clientVersion);
		// The client version is read from PlayerPrefs, so setting the key changes the comparisons;
		// the order is Standard, Incentivized, IncentivizedPlus.
		PlayerPrefs.SetInt("CLIENT_VERSION", (int)GameManager.ClientVersion.Incentivized);
		Assert.True(GameManager.isVersionGreaterOrEqual(GameManager.ClientVersion.Incentivized));
		Assert.False(GameManager.isVersionGreater(GameManager.ClientVersion.Incentivized));
		Assert.True(GameManager.isVersionGreater(GameManager.ClientVersion.Standard));
		Assert.True(GameManager.isVersionLessOrEqual(GameManager.ClientVersion.Incentivized));
		Assert.False(GameManager.isVersionLess(GameManager.ClientVersion.Incentivized));
		Assert.True(GameManager.isVersionLess(GameManager.ClientVersion.IncentivizedPlus));
	}
}
