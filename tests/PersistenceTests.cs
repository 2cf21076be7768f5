using UnityEngine;
using Xunit;

/// <summary>What a player earned and chose holds across a restart of the host on the same save folder.</summary>
public class PersistenceTests
{
	[Fact]
	public void coinsItemsRanksLevelStatsAndSettingsSurviveARestart()
	{
		Play.home();
		// the tutorial skipped and completed (item RewardLevel1, rank 1), the next level's solution bought (coins 100 -> 0)
		Play.run("click Play", "wait 5", "click OK", "wait 2", "click Got it", "wait 2", "click Skip", "wait 2", "click Got it", "wait 3", "click OK", "wait 3", "click Continue", "wait 5",
			"click OK", "wait 2", "click Got it", "wait 2", "click Hints", "click UnlockSolution", "wait 2", "click SolverClose", "click Pause", "click Quit", "wait 3",
			"click Settings", "click Music", "click Sounds", "click Portrait", "click Language", "click Deutsch", "wait 2");
		Assert.Equal(0, Game.get().player.inventory.getItem(Items.Coins).units);

		Play.start(fresh: false);
		var player = Game.get().player;
		Assert.Equal(new object[] { 0, 1, true }, new object[] { player.inventory.getItem(Items.Coins).units, player.inventory.getItem(Items.RewardLevel1).units, player.ranks[Ranks.Rank_0001].unlocked });
		Assert.Equal(new[] { true, false, true }, new[] { player.levelStats(1).completed, player.levelStats(2).completed, player.levelStats(2).unlockedSolution });
		Assert.Equal(new[] { false, false, true }, new[] { Game.get().musicOn, Game.get().soundsOn, Game.get().portraitModeOn });
		Play.run("click Settings");
		Assert.Contains("button: Music [Musik AUS]", Play.run("show"));
		Assert.Equal("de", TextManager.get().currentLanguage);
	}
}
