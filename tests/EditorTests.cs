/*
 * Drives the level editor end to end through Play's command runner. Each test opens the editor
 * with openEditor, then issues click, set and drag commands and checks the Level's blocks, the
 * LevelEditor's labels and the order of Game's levelsData. Drag end points are computed from each
 * block's current screen position, so they stay right however the camera has been orbited. What
 * the editor saves is checked again after Play.start(fresh: false) restarts on the same data
 * folder, and in places in the files written there: the English language text and game.bytes.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level editor of the Level scene, on a copy of the data folder (host --editor --data).</summary>
public class EditorTests
{
	/// <summary>
	/// Both read through Game.get() on every access, so after a restart or a level load they follow
	/// the newly created level and its editor.
	/// </summary>
	static Level level { get { return Game.get().level; } }
	static LevelEditor editor { get { return level.GetComponent<LevelEditor>(); } }
	/// <summary>
	/// First throws if no block has these coordinates, so a coordinate outside the grid fails the
	/// test at once.
	/// </summary>
	static Block block(int x, int y, int z) { return level.Blocks.First(b => b.x == x && b.y == y && b.z == z); }
	/// <summary>
	/// Truncates the block's projected point to whole pixels in the "x y" form a drag end takes; a
	/// block projected at (412.7, 300.2) gives "412 300".
	/// </summary>
	static string at(int x, int y, int z) { var p = block(x, y, z).screenPosition(); return (int)p.x + " " + (int)p.y; }
	/// <summary>
	/// Start and end of a horizontal drag of dx pixels from the block, used to turn a layer: 250
	/// one way, -250 the other.
	/// </summary>
	static string at(int x, int y, int z, int dx) { var p = block(x, y, z).screenPosition(); return (int)p.x + " " + (int)p.y + " " + ((int)p.x + dx) + " " + (int)p.y; }
	/// <summary>
	/// UIDs in list order, the order that the editor's Up, Down, Reorder and Delete change.
	/// </summary>
	static int[] uids() { return Game.get().levelsData.Select(l => l.UID).ToArray(); }
	const string fromBelow = "drag 50 50 50 350", fromAbove = "drag 50 400 50 100";	// orbit the camera by dragging beside the cube

	/// <summary>
	/// Passes the terms popup and the menu to reach the editor; the waits let each scene load
	/// before the next click.
	/// </summary>
	static void openEditor()
	{
		Play.start(editor: true);
		Play.run("click Accept", "wait 3", "click Play", "wait 5", "click Editor", "wait 1");
	}

	[Fact]
	public void aLevelMadeInTheEditorIsSavedAndPlayedFromTheMenuAfterARestart()
	{
		openEditor();
		Play.run("click New", fromBelow);
		// All of these arguments are computed before the fromAbove orbit at the end runs, so the
		// drag to (1,2,0) needs its own call after the camera has moved.
		Play.run("drag " + at(0, 0, 0) + " " + at(-1, 0, 0), "drag " + at(0, 0, 0) + " " + at(1, 0, 0), "drag " + at(1, 0, 0) + " " + at(1, 1, 0), fromAbove);
		Play.run("drag " + at(1, 1, 0) + " " + at(1, 2, 0));
		// Linking the chain (-1,0,0)-(0,0,0)-(1,0,0)-(1,1,0)-(1,2,0) gives the two open ends the
		// Entrance and Exit types.
		Assert.Equal(Block.BlockType.Entrance, block(-1, 0, 0).type);
		Assert.Equal(Block.BlockType.Exit, block(1, 2, 0).type);
		Play.run("click Record", fromBelow, "drag " + at(0, 0, 0, 250), "click Record");	// turn the bottom layer
		// One recorded turn means the minimum solution is one move.
		Assert.Equal("1", editor.labelMinMoves.text);
		// The Rewards clicks open and close the rewards panel around its two Up steps; the four Up
		// clicks at the end move the new level from the sixth place to the second (index 5 to 1).
		Play.run("set Name Bend", "set Intro Turn the bottom layer back.", "set Campaign 1", "set MovesLimitOn 1", "click MovesLimitUp",
			"click Rewards", "click CompletionUnitsUp", "click PriceUp", "click Rewards", "click Save", "click Up", "click Up", "click Up", "click Up");
		int uid = editor.levelData.UID;
		Assert.Equal("Level 2", editor.labelLevelID.text);
		// Carriage returns are stripped so the key line followed by the text matches with either
		// line ending.
		Assert.Contains("LEVEL_" + uid + "_INTRO\nTurn the bottom layer back.", File.ReadAllText(Path.Combine(Play.data, "Resources/Languages/levels_en.txt")).Replace("\r", ""));
		editor.levelData["name"] = "Bent";	// no language given: the current one
		Assert.Equal("Bent", editor.levelData["name"]);
		// Writing through the indexer updates the language file as well, not only the data in
		// memory.
		Assert.Contains("LEVEL_" + uid + "_NAME\nBent", File.ReadAllText(Path.Combine(Play.data, "Resources/Languages/levels_en.txt")).Replace("\r", ""));

		Play.start(fresh: false);	// a player's start on the saved data: the tutorial, then the new level
		Play.run("click Play", "wait 5", "click OK", "wait 2", "click Got it", "wait 2", "click Skip", "wait 2", "click Got it", "wait 3", "click OK", "wait 3", "click Continue", "wait 5");
		Assert.Equal(uid, level.UID);
		// The new level keeps its second place after the restart.
		Assert.Equal(new[] { 1, uid, 2, 3, 4, 5 }, uids());
		var data = Game.get().levelsData[1];
		// Every field set in the editor comes back from the saved data after the restart.
		Assert.Equal(new object[] { 1, 2, Items.Coins, 100, 300, true }, new object[] { data.campaign, data.movesLimit, data.rewardCompletion.type, data.rewardCompletion.units, data.solutionPrice, data.movesLimitOn });
		Assert.Contains("text: Turn the bottom layer back.", Play.run("show"));
		Assert.False(level.isCompleted());
		// Turning the bottom layer back the other way (-250) undoes the recorded move and solves
		// the level.
		Play.run("click OK", "wait 2", "click Got it", "wait 2", "drag " + at(0, 0, 0, -250), "wait 3");
		Assert.True(level.isCompleted());
		Assert.Equal(200, Game.get().player.inventory.getItem(Items.Coins).units);
	}

	[Fact]
	public void connectingTakesOnlyFaceNeighboursAndASecondConnectRemovesTheLink()
	{
		openEditor();
		Play.run("click New", fromBelow);
		// A drag between face neighbours links them.
		Play.run("drag " + at(0, 0, 0) + " " + at(1, 0, 0));
		Assert.True(block(0, 0, 0).isValidConnection(block(1, 0, 0)));
		// connectTo ignores a block that only touches at an edge: the target stays Empty and the
		// count stays at one.
		block(0, 0, 0).connectTo(block(1, 1, 0));	// a diagonal: no link
		Assert.Equal(Block.BlockType.Empty, block(1, 1, 0).type);
		Assert.Equal(1, block(0, 0, 0).possibleConnectionsCount());

		// Repeating the same drag removes the link, and both blocks fall back to Empty.
		Play.run("drag " + at(0, 0, 0) + " " + at(1, 0, 0));
		Assert.Equal(new[] { Block.BlockType.Empty, Block.BlockType.Empty }, new[] { block(0, 0, 0).type, block(1, 0, 0).type });
		Assert.Equal(0, block(1, 0, 0).possibleConnectionsCount());
	}

	[Fact]
	public void movingStopsAtTheEndsOfTheListAndReorderingByCampaignKeepsTheEditedLevel()
	{
		openEditor();
		// Up on the first level leaves the list as it is.
		Play.run("click Up");
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, uids());
		// Level 5 is last, so Down leaves the list as it is too.
		Play.run("click Levels", "wait 1", "click Level: 5", "click Levels", "click Down");
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, uids());
		Play.run("click Up");
		Assert.Equal(new[] { 1, 2, 3, 5, 4 }, uids());
		// The label shows the level's one-based place in the list, here fourth.
		Assert.Equal("Level 4", editor.labelLevelID.text);

		Play.run("set Campaign 0", "click Save", "click Reorder", "click Save");	// the level of campaign 2 goes to campaign 0, after the tutorial
		Assert.Equal(new[] { 1, 5, 2, 3, 4 }, uids());
		// Reorder sorts by campaign but keeps the edited level open, and its label follows it to
		// second place.
		Assert.Equal("Level 2", editor.labelLevelID.text);
		// The restart shows that both the order and the campaigns were saved.
		Play.start(editor: true, fresh: false);
		Assert.Equal(new[] { 1, 5, 2, 3, 4 }, uids());
		Assert.Equal(new[] { 0, 0, 1, 1, 1 }, Game.get().levelsData.Select(l => l.campaign).ToArray());
	}

	[Fact]
	public void deletingAsksFirstRenumbersTheSavedLevelsAndAfterTheLastLoadsTheOneBefore()
	{
		openEditor();
		Play.run("click Levels", "wait 1", "click Level: 2", "click Levels", "click Delete", "click CancelDelete");
		// Cancelling keeps all five levels.
		Assert.Equal(5, uids().Length);
		Play.run("click Delete", "click ConfirmDelete");
		Assert.Equal(new[] { 1, 3, 4, 5 }, uids());
		// After a delete the editor opens the next level in the list, here UID 3.
		Assert.Equal(3, editor.levelData.UID);
		// Reads the saved game data back: the indices are renumbered 0 to 3 with no gap where the
		// deleted level was.
		var saved = (Game.GameData)DataStorage.get().Load(Path.Combine(Play.data, "Resources/game.bytes"));
		Assert.Equal(new[] { 0, 1, 2, 3 }, saved.levels.Select(l => l.index).ToArray());

		// "Level: 4" is the fourth entry, now UID 5 and last in the list, so the editor falls back
		// to the level before it, UID 4, shown as Level 3.
		Play.run("click Levels", "wait 1", "click Level: 4", "click Levels", "click Delete", "click ConfirmDelete");
		Assert.Equal(new[] { 1, 3, 4 }, uids());
		Assert.Equal(new object[] { 4, "Level 3" }, new object[] { editor.levelData.UID, editor.labelLevelID.text });
		Play.start(editor: true, fresh: false);
		Assert.Equal(new[] { 1, 3, 4 }, uids());
		Play.run("click Play", "wait 5", "click Editor", "wait 1", "click New", "click New");	// two in the same second
		// The three kept levels plus two new ones give five distinct UIDs even when both are made
		// within the same second.
		Assert.Equal(5, uids().Distinct().Count());
	}
}
