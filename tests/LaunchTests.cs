/*
 * Checks the first-launch flow: the terms popup holds the game off Home until Accept, the privacy
 * popup fills the whole canvas, and accepting shows Home, counts one launch in PlayerPrefs and
 * logs App_Launched to Flurry; a restart on the same data skips the popup and counts a second
 * launch.
 */
using System.Linq;
using Analytics;
using UnityEngine;
using Xunit;

public class LaunchTests
{
	[Fact]
	public void firstLaunchStopsAtTermsThenAcceptShowsHomeAndALaterStartSkipsThePopup()
	{
		Play.start();
		Assert.Contains("button: Accept", Play.run("show"));
		Assert.NotEqual("Home", Game.get().mainMenu.currentScreen);

		Play.run("click Privacy");
		var canvas = Game.mainCanvas.GetComponent<RectTransform>().sizeDelta;
		Assert.Contains(Object.FindObjectsOfType(typeof(Hint)).Cast<Hint>(), h => h.name.StartsWith("PrivacyPopup") && h.GetComponent<RectTransform>().sizeDelta.Equals(canvas));
		Play.run("click Close", "click Accept");

		Assert.Equal("Home", Game.get().mainMenu.currentScreen);
		// The welcome text is replaced by its key, so the check holds whatever the current
		// language's wording.
		Assert.Contains("MSG_GAME_WELCOME", Play.run("show").Replace(__.l("MSG_GAME_WELCOME"), "MSG_GAME_WELCOME"));
		Assert.Equal(1, PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
		Assert.Contains(Flurry.Instance.events, e => e.name == "App_Launched");

		Play.start(fresh: false);
		Assert.DoesNotContain("button: Accept", Play.run("show"));
		Assert.Equal("Home", Game.get().mainMenu.currentScreen);
		Assert.Equal(2, PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
	}
}
