using System.IO;
using UnityEngine;
using Xunit;

public class PersistenceTests
{
	[Fact]
	public void profileSavedThroughDataStorageIsWhatANewPlayerLoads()
	{
		Engine.reset();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
		var first = new GameObject("Game").AddComponent<Player>();
		first.inventory.addItemUnits(Items.Coins, 50);
		first.levelStats(7).bestMoves = 12;
		first.saveProfiles();

		Engine.reset();
		var second = new GameObject("Game").AddComponent<Player>();
		Assert.Equal(first.startCoinBalance + 50, second.inventory.getItem(Items.Coins).units);
		Assert.Equal(12, second.levelStats(7).bestMoves);
	}
}
