/*
 * Plays levels through the host's scenes and checks both what the screen shows, as text dumps from
 * Play.run("show") compared with localized strings, and the Level model behind it. state() and
 * solved() render the cube in one sorted string form, a token per filled block with its
 * coordinates and pipe directions, so comparing them tells whether the cube matches its designed
 * layout. Most tests start from Play.home and then Play.play(n) or Game.startGame(n), drive input
 * with drag commands in screen pixels and wait for animations and timed popups. The rules section
 * checks turns, snapping, pipe validity, the moves limit and the time label mostly on Level's
 * methods.
 */
using System.Linq;
using Analytics;
using UnityEngine;
using Xunit;

/// <summary>Level jobs and the rules they rest on, played through the host's scenes.
/// The drags are screen points of blocks as the level's camera shows them.</summary>
public class LevelTests
{
	static Level level { get { return Game.get().level; } }
	/// <summary>
	/// Expected texts come from the same lookup as the game, so they follow the current language.
	/// </summary>
	static string l(string key) { return __.l(key); }

	/// <summary>Each filled block: grid coordinates and its pipes' world directions.</summary>
	static string state()
	{
		// Uses each pipe's world direction, so a block moved by a layer turn shows its pipes where
		// they now point; rounding removes float error such as 0.9999 from the rotation. Sorting
		// within and across blocks makes the string independent of list order, and a block at
		// (0,0,0) with pipes toward +z and +x gives "(0,0,0)001100".
		return string.Join(" ", level.Blocks.Where(b => !b.isEmpty()).Select(b => "(" + b.x + "," + b.y + "," + b.z + ")" + string.Concat(
			Enumerable.Range(0, 6).Where(i => b.connections[i]).Select(i => b.directionToVector((Block.Directions)i)).Select(v => "" + Mathf.RoundToInt(v.x) + Mathf.RoundToInt(v.y) + Mathf.RoundToInt(v.z)).OrderBy(s => s))).OrderBy(s => s));
	}

	/// <summary>The level's data as designed: the state of a solved cube.</summary>
	static string solved()
	{
		// The level data is unturned, so this table maps connection indexes 0 to 5 to forward,
		// backward, right, left, up and down in place of directionToVector; the two strings are
		// equal when every block has its designed coordinates and pipes.
		var dirs = new[] { "001", "00-1", "100", "-100", "010", "0-10" };
		return string.Join(" ", level.data.blocks.Select(b => "(" + b.x + "," + b.y + "," + b.z + ")" + string.Concat(Enumerable.Range(0, 6).Where(i => b.connections[i]).Select(i => dirs[i]).OrderBy(s => s))).OrderBy(s => s));
	}

	[Fact]
	public void startingALevelShowsLoadingThenTheChapterScreenThenTheGuide()
	{
		Play.home();
		// Reading the screen right after the click catches the loading text before the level takes
		// over.
		Assert.Contains("text: " + l("TERM_LOADING"), Play.run("click Play", "show"));
		Play.run("wait 1.5");
		Assert.Equal(1, level.UID);
		Assert.Contains("text: Chapter 1: " + l("TITLE_CAMPAIGN_1"), Play.run("show"));
		Play.run("wait 3");
		Assert.DoesNotContain("Chapter 1", Play.run("show"));
		Assert.True(level.guide.speechBubble.gameObject.activeInHierarchy);
		// The guide's first speech holds the level paused.
		Assert.True(level.isPaused);
	}

	[Fact]
	public void solvingByDraggingCompletesWithStatsRewardsRankAndContinueLoadsTheNextLevel()
	{
		Play.home();
		Play.play(1);
		Game.get().player.inventory.addItemUnits(Items.RewardLevel2, 1);
		Assert.Contains("text: " + l("TERM_LEVEL") + " 1", Play.run("show"));
		// These two drags are the moves that solve this level; the wait 3 after the second lets
		// its turn animation finish before completion is checked.
		Play.run("drag 512 384 612 384");
		Assert.Contains("text: " + l("TERM_MOVES") + ": 1", Play.run("show"));
		Assert.False(level.isCompleted());
		Play.run("drag 634 454 634 354", "wait 3");
		Assert.True(level.isCompleted());
		Assert.Equal(solved(), state());
		var stats = Play.run("show");
		Assert.Contains("button: Continue", stats);
		Assert.Contains("text: " + l("MSG_BONUS_COLLECTED"), stats);
		Assert.Equal(200, Play.coins);
		Assert.True(Game.get().player.levelStats(2).completed);
		// A new Player component loads the stored profile, so its stats show what was written to
		// storage; it is destroyed afterwards so that only one player stays.
		var saved = new GameObject("Saved").AddComponent<Player>();
		Assert.True(saved.levelStats(2).completed);	// the profile was saved
		Object.Destroy(saved.gameObject);
		Assert.True(Game.get().player.ranks[Ranks.Rank_0002].unlocked);

		Assert.Contains("text: " + l("RANK_0002"), Play.run("click Continue", "show"));
		Assert.Contains(Flurry.Instance.events, e => e.name == "Rank_Achieved");
		Play.run("click Continue", "wait 1");
		// Continue loads the following level, UID 3.
		Assert.Equal(3, level.UID);
	}

	[Fact]
	public void theLastLevelGoesBackToTheMenuAfterItsStats()
	{
		Play.home();
		Game.get().player.inventory.addItemUnits(Items.Coins, 300);
		// With no level after this one, Continue must lead back to the menu; the 300 coins pay for
		// the solution so the solver can finish the level within the 20 seconds.
		Game.get().startGame(4);
		Play.run("wait 5", "click Confirm", "click Confirm", "wait 1", "click Hints", "click UnlockSolution", "click SolverFinish", "wait 20");
		Assert.True(level.isCompleted());
		Play.run("click Continue", "wait 2");
		Assert.Equal("Home", Game.get().mainMenu.currentScreen);
	}

	[Fact]
	public void undoTurnsTheLayerBackAndCountsOneMoveFewer()
	{
		Play.home();
		Play.play(1);
		string start = state();
		Play.run("drag 512 384 612 384");
		string one = state();
		Play.run("drag 389 455 489 455");
		Assert.Equal(2, level.getMovesCount());
		// Undo takes back only the second turn: the count drops from 2 to 1 and the cube is as it
		// was after the first turn.
		Play.run("click Undo", "wait 1");
		Assert.Equal(1, level.getMovesCount());
		Assert.Equal(one, state());
		// The Undo button hides after use, so one step back is all that is offered here.
		Assert.DoesNotContain("button: Undo", Play.run("show"));
		// Turning the first layer back by hand returns to the start.
		Play.run("drag 512 384 412 384");
		Assert.Equal(start, state());

		// the camera orbits on a drag beside the cube, and zooms with the slider
		var orbit = level.cam.viewOrbit;
		Play.run("drag 100 100 300 100", "set Zoom 0");
		Assert.NotEqual(orbit, level.cam.viewOrbit);
		// Zoom 0 puts the camera at its greatest distance.
		Assert.Equal(level.cam.maxDistance, level.cam.distance);
	}

	[Fact]
	public void movesLimitPausesPlayAndMoreMovesComeFromARewardedVideo()
	{
		Play.home();
		Play.play(2);
		// The moves limit shown is 4; four turns use it up, which opens the moves menu and pauses
		// the level.
		Assert.Contains("text: 4", Play.run("show"));
		for (int i = 0; i < 4; i++) Play.run("drag 389 455 489 455");
		Assert.True(level.movesInfoMenu.activeSelf);
		Assert.True(level.isPaused);
		// With no network the rewarded video is not available and the level stays paused.
		Assert.Contains("text: " + l("MSG_REWARDEDVIDEO_NOTAVAILABLE"), Play.run("click MoreMoves", "show"));
		Assert.True(level.isPaused);

		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Play.run("click MoreMoves", "wait 1");
		Assert.False(level.isPaused);
		Assert.False(level.movesInfoMenu.activeSelf);
		// Once the video's reward is in, play resumes with 5 moves left.
		Assert.Equal(5, level.movesLimitIndicator.movesLeft);
	}

	[Fact]
	public void theSolutionCostsCoinsAndTheSolverStepsTheShuffleBackInReverse()
	{
		Play.home();
		Play.play(1);
		// The solution costs 100 coins, all the player holds, leaving 0; the steps label counts
		// the shuffle's two steps.
		Assert.Contains("text: 100", Play.run("click Hints", "show"));
		Play.run("click UnlockSolution", "show");
		Assert.Equal(0, Play.coins);
		Assert.Contains("text: " + l("TERM_STEPS") + " 0/2", Play.run("show"));
		string shuffled = state();

		Play.run("click SolverForward", "wait 4");
		Assert.Contains("text: " + l("TERM_STEPS") + " 1/2", Play.run("show"));
		string first = state();
		Play.run("click SolverBack", "wait 4");
		Assert.Equal(shuffled, state());
		level.performShuffleStep(level.data.shuffle[1], false);	// the last shuffle step, turned back: the solver's first
		Assert.Equal(first, state());
		// Plays the last shuffle step forward again, so the cube is back where the solver left it
		// before it goes on.
		level.performShuffleStep(level.data.shuffle[1]);

		Play.run("click SolverForward", "wait 4", "click SolverClose");
		// A solver step played before closing counts as one of the player's moves; Finish plays
		// the rest, two in all.
		Assert.Equal(1, level.getMovesCount());
		Assert.False(level.isPaused);
		Play.run("click Hints", "click SolverFinish", "wait 10");
		Assert.True(level.isCompleted());
		Assert.Equal(2, level.getMovesCount());
		Assert.Equal(solved(), state());
	}

	[Fact]
	public void tooFewCoinsOpenTheShopAndUpgradeSolutionsUnlocksEverySolution()
	{
		Play.home();
		Play.play(2);
		Play.run("click Hints", "show");
		// The player's 100 coins don't cover this solution, so the shop opens on its free tab,
		// nothing is charged and no solver appears.
		var shown = Play.run("click UnlockSolution", "show");
		Assert.Contains("text: " + l("MSG_INSUFFICIENT_FUNDS"), shown);
		Assert.Contains("button: TabFree", shown);
		Assert.Equal(100, Play.coins);
		Assert.Null(Host.find<UnityEngine.UI.Button>("SolverClose"));

		// With UpgradeSolutions the solution opens without payment: three steps shown, coins
		// unchanged.
		Game.get().player.inventory.addItemUnits(Items.UpgradeSolutions, 1);
		Play.run("click Close", "click CloseHints", "click Hints");
		Assert.Contains("text: " + l("TERM_STEPS") + " 0/3", Play.run("show"));
		Assert.Equal(100, Play.coins);
	}

	[Fact]
	public void pauseMenuTogglesMusicAndSoundsRestartsAndQuits()
	{
		Play.home();
		Play.play(1);
		Play.run("drag 512 384 612 384", "click Pause");
		Assert.True(level.isPaused);
		Assert.Contains("button: Music [" + l("TERM_MUSIC") + " " + l("TERM_ON") + "]", Play.run("show"));
		var shown = Play.run("click Music", "click Sounds", "show");
		Assert.Contains("button: Music [" + l("TERM_MUSIC") + " " + l("TERM_OFF") + "]", shown);
		Assert.Contains("button: Sounds [" + l("TERM_SOUNDS") + " " + l("TERM_OFF") + "]", shown);
		// Both switches are stored in PlayerPrefs as 0; 1 is read when nothing was stored.
		Assert.Equal(0, PlayerPrefs.GetInt("GAME_MUSIC", 1));
		Assert.Equal(0, PlayerPrefs.GetInt("GAME_SOUNDS", 1));
		Assert.False(level.audioMusic.enabled);
		Play.run("click Music", "click Sounds", "click Resume");
		Assert.False(level.isPaused);

		// After Restart the level opens as at any start, so the same two Confirm clicks pass its
		// popups before the count is checked.
		Play.run("click Pause", "click Restart", "wait 1", "click Confirm", "click Confirm", "wait 1");
		Assert.Equal(0, level.getMovesCount());
		Assert.False(level.isPaused);
		Play.run("click Pause", "click Quit", "wait 1");
		Assert.Equal("Home", Game.get().mainMenu.currentScreen);
	}

	[Fact]
	public void theGuideTypesTheIntroAndEachIntroPopupShowsOncePerRun()
	{
		Play.home();
		Game.get().startGame(1);
		Play.run("wait 4.2");
		var bubble = level.guide.speechBubble;
		string intro = level.data["intro"];
		Play.run("wait 1.4");	// 30 characters a second, slower after "..."
		Assert.StartsWith(bubble.textComponent.text, intro);
		Assert.InRange(bubble.textComponent.text.Length, 1, intro.Length - 1);
		// ScrollDown skips the typing and shows the whole intro at once.
		Play.run("click ScrollDown");
		Assert.Equal(intro, bubble.textComponent.text);

		Assert.Contains("text: " + l("MSG_INTRO_LEVELGOAL"), Play.run("click Confirm", "show"));
		Play.run("click Confirm", "wait 1");
		Assert.False(level.isPaused);
		Play.run("click Pause", "click Restart", "wait 1");
		// After a restart the intro popups continue where they stopped: the completion reward one
		// shows, and the level goal one does not show again.
		var shown = Play.run("click Confirm", "show");
		Assert.Contains("text: " + l("MSG_INTRO_COMPLETIONREWARD"), shown);
		Assert.DoesNotContain(l("MSG_INTRO_LEVELGOAL"), shown);
	}

	[Fact]
	public void tutorialShowsTheStepsResetsAWrongMoveAndEndsWithTheFirstRank()
	{
		Play.home();
		Play.run("click Play", "wait 5", "click Confirm", "click Confirm");
		Assert.Contains("button: Skip", Play.run("wait 2", "show"));
		// The wait after this look-around lets the guide show the first step and then offer
		// Repeat.
		Play.run("wait 9", "drag 100 100 400 100", "wait 12");	// look around, then the solver shows the first step
		Assert.Contains("button: Repeat", Play.run("wait 7", "show"));
		Play.run("click Repeat", "wait 19");
		string before = state();
		// A turn that is not the shown step brings the repeat message, and the cube is reset to
		// how it was before the drag.
		Assert.Contains("text: " + l("MSG_TUTORIAL_REPEATSTEP"), Play.run("drag 424 461 524 461", "show"));
		Assert.Equal(before, state());
		Assert.Contains("text: " + l("MSG_TUTORIAL_WELLDONE"), Play.run("drag 465 281 565 281", "show"));
		Play.run("wait 13", "drag 462 438 462 338", "wait 3");
		Assert.Contains("text: " + l("MSG_INTRO_PERSPECTIVE"), Play.run("show"));
		Play.run("click Confirm", "wait 5");
		Assert.Contains("text: " + l("MSG_TUTORIAL_COMPLETED"), Play.run("show"));
		Assert.Contains("text: " + l("RANK_0001"), Play.run("click Confirm", "show"));
		Assert.True(Game.get().player.ranks[Ranks.Rank_0001].unlocked);
		Play.run("click Continue", "wait 1");
		// After the tutorial and its rank, Continue loads UID 2.
		Assert.Equal(2, level.UID);
	}

	[Fact]
	public void skippingTheTutorialWhileTheAdviceWaitsNeverBringsBackTheRepeatButton()
	{
		Play.home();
		Play.run("click Play", "wait 5", "click Confirm", "click Confirm", "wait 11");	// the look-around step asks the player to try
		Play.run("click Skip", "wait 8");
		Assert.False(level.guide.buttonRepeatAdvice.gameObject.activeSelf);
	}

	[Fact]
	public void campaignMusicFadesInMovesToTheNextTrackAndPausesWithTheLevel()
	{
		Play.home();
		Play.play(1);
		var music = level.GetComponent<MusicPlayer>();
		// The level plays its campaign's first track in place of the menu music.
		Assert.Equal("Campaign2Track1", level.audioMusic.clip.name);
		Assert.True(level.audioMusic.isPlaying);
		Game.get().openUpgradesMenu(0);
		Play.run("click Watch a short video and earn coins.", "wait 1", "click Close");
		Assert.False(Game.get().mainMenu.audioSource.isPlaying);	// only the level's music plays in a level
		Play.run("click Pause");
		Assert.True(music.paused);
		Assert.False(level.audioMusic.isPlaying);
		Play.run("click Resume", "wait 1");
		Assert.True(level.audioMusic.isPlaying);
		// One second after Resume the music is still fading in, with volume between 0.1 and 0.9;
		// three seconds later it is full.
		Assert.InRange(level.audioMusic.volume, 0.1f, 0.9f);
		Play.run("wait 3");
		Assert.Equal(1, level.audioMusic.volume);
		Play.run("wait 120");
		// After the first track ends, playback moves on to the campaign's second track.
		Assert.Equal("Campaign2Track2", level.audioMusic.clip.name);
	}

	// ---- rules

	[Fact]
	public void handTurnsLeaveTheGridAndPipesOfShuffleStepsAndTurningTheShuffleBackSolves()
	{
		Play.home();
		Game.get().startGame(4);
		Play.run("wait 5", "click Confirm", "click Confirm", "wait 1");
		var shuffle = level.data.shuffle;
		// expected[k] is the state after undoing the last k shuffle steps, newest first, each time
		// from the shuffled start that revertCubeState restores; expected[0] is the shuffled cube.
		var expected = new string[shuffle.Length + 1];
		for (int k = 0; k <= shuffle.Length; k++) {
			level.revertCubeState();
			for (int j = 0; j < k; j++) level.performShuffleStep(shuffle[shuffle.Length - 1 - j], false);
			expected[k] = state();
		}
		level.revertCubeState();
		Play.run("wait 1");
		Assert.Equal(expected[0], state());
		// One hand drag per shuffle step, each of which must reproduce the next undone step
		// exactly, so the last one leaves the cube solved.
		var drags = new[] { "drag 424 232 624 232", "drag 646 291 646 491", "drag 415 449 515 449", "drag 623 271 623 371" };
		for (int k = 0; k < drags.Length; k++) {
			if (k == 1 || k == 3) Play.run("drag 1000 20 850 20");	// orbit to reach the layer
			if (k == 3) Play.run("drag 1000 20 850 20");
			Play.run(drags[k]);
			Assert.Equal(expected[k + 1], state());
		}
		Assert.Equal(solved(), state());
		Assert.True(level.isCompleted());
	}

	[Fact]
	public void dragsSnapToQuarterTurns()
	{
		Play.home();
		Play.play(1);
		string start = state();
		Play.run("drag 389 455 429 455");	// 40 degrees: back to where it was
		Assert.Equal(0, level.getMovesCount());
		Assert.Equal(start, state());
		Play.run("drag 389 455 519 455");	// 130 degrees: one quarter turn
		Assert.Equal(1, level.getMovesCount());
		foreach (var b in level.Blocks) {
			// After snapping, every block sits at its grid coordinates times blockLength, within
			// 1e-3, and turned by whole quarter turns.
			Assert.True((new Vector3(b.x, b.y, b.z) * level.blockLength - b.transform.position).magnitude < 1e-3f);
			var e = b.transform.rotation.eulerAngles;
			Assert.True(e.x % 90 == 0 && e.y % 90 == 0 && e.z % 90 == 0, "rotation " + e);
		}
		// Every rounded pipe direction is a three-part vector of -1, 0 and 1, which is three or
		// four characters in the string.
		Assert.Matches("^(\\([-0-9,]+\\)([-01]{3,4})+ ?)+$", state());
		// Three more quarter turns make four, a full turn back to the start.
		Play.run("drag 389 455 519 455", "drag 389 455 519 455", "drag 389 455 519 455");
		Assert.Equal(start, state());
	}

	[Fact]
	public void pipesAreValidOnlyFacingPipesAndEntranceAndExitOnlyOnTheBoundary()
	{
		Play.home();
		Play.play(1);
		Block a = level.blockForCoordinates(0, 0, 0), b = level.blockForCoordinates(1, 0, 0);
		Block side = level.blockForCoordinates(-1, 0, 0), below = level.blockForCoordinates(1, 0, -1), top = level.blockForCoordinates(0, 2, 1);
		// Replaces a block's pipes with the given direction indexes while keeping its coordinates.
		System.Action<Block, int[]> pipes = (x, d) => x.load(new Block.BlockData { x = x.x, y = x.y, z = x.z, connections = Enumerable.Range(0, 6).Select(i => d.Contains(i)).ToArray() });
		// These indexes follow the same order as the table in solved().
		const int forward = 0, backward = 1, right = 2, left = 3, down = 5;

		pipes(a, new[] { right });
		// updateConnections recomputes each block's type and hasValidConnections, so it has to
		// follow every set of loads.
		level.updateConnections();
		Assert.Equal(Block.BlockType.Path, a.type);
		Assert.False(a.hasValidConnections);	// one pipe, and it faces no pipe
		pipes(a, new[] { left, right });
		pipes(side, new[] { right });
		pipes(top, new[] { down });
		level.updateConnections();
		// A pipe leading out of the grid's boundary makes a block an end: here Entrance at the
		// side and Exit at the top.
		Assert.Equal(Block.BlockType.Entrance, side.type);
		Assert.Equal(Block.BlockType.Exit, top.type);
		Assert.True(side.hasValidConnections);
		Assert.False(a.hasValidConnections);	// its right pipe faces an empty block
		pipes(b, new[] { left, backward });
		pipes(below, new[] { forward });
		level.updateConnections();
		// With b's left pipe facing a's right pipe and b's backward pipe facing below's forward
		// one, every pipe of a and b meets a pipe.
		Assert.True(a.hasValidConnections && b.hasValidConnections);
		Assert.Equal(Block.BlockType.Path, b.type);
		Assert.Equal(Block.BlockType.Entrance, below.type);
		Assert.False(top.hasValidConnections);	// faces the empty (0,1,1)
		// The invalid top block keeps the level from counting as completed.
		Assert.False(level.isCompleted());
	}

	[Fact]
	public void theMovesLimitIsNeverBelowTheShufflesLength()
	{
		Play.home();
		Play.play(2);
		level.data.movesLimit = 1;
		Play.run("click Pause", "click Restart", "wait 1", "click Confirm", "click Confirm", "wait 1");
		// Restart builds the limit from the data again, and a limit of 1 is raised to 3, the
		// length of this level's shuffle.
		Assert.Equal(3, level.getMovesLimit());
		Assert.Equal(3, level.movesLimitIndicator.movesLeft);
	}

	[Fact]
	public void theTimeLabelShowsHoursPastAnHour()
	{
		Play.home();
		Play.play(1);
		// The loop stops once runtime passes 3725 seconds (1 h 2 min 5 s), at most after 100
		// steps.
		for (int i = 0; i < 100 && level.runtime < 3725; i++) {
			Time.timeScale = 100;	// the clock runs fast (an ad on the way sets it back)
			Play.run("wait 1");
		}
		Time.timeScale = 1;
		// Past an hour the label shows hours, minutes and seconds.
		Assert.Matches("^01:[0-5][0-9]:[0-5][0-9]$", level.levelTimeAsString());
		Play.run("click Pause", "click Restart", "wait 1", "click Confirm", "click Confirm", "wait 65");
		// About 65 seconds after the restart the label is back to minutes and seconds.
		Assert.Matches("^01:0[5-9]$", level.levelTimeAsString());
	}
}
