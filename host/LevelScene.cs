/*
 * Builds the scene "Level" in code, as Unity's scene file would hold it: camera, light and background;
 * the Level object (Level, LevelEditor, PuzzleSolver, MusicPlayer, sound and music sources); the
 * canvas with HUD, pause, stats, rank, hints, moves-info and solver screens, the player guide and the
 * editor panel; and the prefabs the scripts instantiate (block, guide hints, intro popup, tutorial
 * step, editor list entry). Buttons are named for the host's `click NAME`.
 */
using UnityEngine;
using UnityEngine.UI;

public static class LevelScene
{
	/// <summary>
	/// Wires every object in one pass, so the order matters. The prefab holder comes first because
	/// block() and hint() put their templates under it. The camera comes before the light and
	/// Level, which keep a reference to it. Level, LevelEditor and PuzzleSolver exist before the
	/// canvas because its buttons and fields are wired to them.
	/// </summary>
	public static void build()
	{
		// Templates live in an inactive holder of this scene, so they never wake and go with the scene.
		var prefabs = Ui.obj("Prefabs", null, false).transform;

		var camGo = Ui.obj("Main Camera");
		camGo.tag = "MainCamera";
		Ui.add<Camera>(camGo);
		var cam = Ui.add<GameCamera>(camGo);
		// The pose set two lines below repeats these orbit values. The rotation uses the same
		// angles as startOrbit (35, -45), and the camera stands distance 20 back along that
		// rotated forward axis from target (2, 2, 2); LookAt then turns it to the target. Changing
		// startOrbit, distance or target without those two placement lines leaves the placed
		// camera out of step with the values GameCamera receives.
		cam.startOrbit = new Vector2(35, -45);
		cam.distance = 20;
		cam.speed = 10;
		cam.target = new Vector3(2, 2, 2);
		camGo.transform.position = cam.target - Quaternion.Euler(35, -45, 0) * Vector3.forward * cam.distance;
		camGo.transform.LookAt(cam.target);
		var light = Ui.obj("Light");
		light.transform.rotation = Quaternion.Euler(50, -30, 0);
		Ui.add<Light>(light);
		// The light keeps a reference to the game camera, which is why the camera is built first.
		Ui.add<LevelLight>(light).cam = cam;
		var pit = Ui.add<MeshRenderer>(Ui.obj("Oilpit"));
		pit.material = Ui.material("Oilpit", Color.black);
		Ui.add<OilpitAnimation>(pit.gameObject);

		var levelGo = Ui.obj("Level");
		var level = Ui.add<Level>(levelGo);
		level.showGridNumbers = Application.isEditor;	// in the editor each block's meta text shows its grid number
		var editor = Ui.add<LevelEditor>(levelGo);
		var solver = Ui.add<PuzzleSolver>(levelGo);
		var music = Ui.add<MusicPlayer>(levelGo);
		level.audioSounds = Ui.add<AudioSource>(levelGo);
		// One AudioSource serves as both the level's music source and MusicPlayer's speakers.
		// Sound effects get their own source from the line above, so music and effects act on
		// separate components.
		level.audioMusic = music.speakers = Ui.add<AudioSource>(levelGo);
		level.cam = cam;
		level.imageBackground = Ui.add<SpriteRenderer>(Ui.obj("Background"));
		// level.defaultBlock is the template that block() builds under the inactive holder, not a
		// live block in the scene.
		level.defaultBlock = block(prefabs);
		level.statusValid = Ui.sprite("StatusValid");
		level.statusInvalid = Ui.sprite("StatusInvalid");
		level.spriteSolution = Ui.sprite("Solution");
		level.spriteSolutionUnlocked = Ui.sprite("SolutionUnlocked");
		level.soundBlockSnapped = Ui.clip("BlockSnapped");
		level.soundBlockConnected = Ui.clip("BlockConnected");
		level.soundLevelCompleted = Ui.clip("LevelCompleted", 3);
		level.soundSolutionUnlocked = Ui.clip("SolutionUnlocked");
		solver.level = level;

		var canvas = Ui.add<Canvas>(Ui.node("Canvas"));
		level.mainCanvas = canvas;
		var ui = canvas.transform;

		// HUD
		var hud = Ui.node("HUD", ui).transform;
		// Level and PuzzleSolver share one HUD object, so whatever either one does to it affects
		// the same object.
		level.HUD = solver.HUD = hud.gameObject;
		level.labelLevel = Ui.text(hud, "LevelName");
		level.labelMoves = Ui.text(hud, "Moves");
		level.labelLevelTime = Ui.text(hud, "Time");
		Ui.button(hud, "Pause", level, "pause", true);
		level.buttonSolution = Ui.button(hud, "Hints", level, "showHints");
		level.buttonUndoStep = Ui.button(hud, "Undo", level, "undoLastStep");
		var links = Ui.add<Hint>(Ui.node("Links", hud, false));	// menu links of the HUD (Hint's openProfileMenu / openUpgradesMenu pause the level)
		// Profile and Shop are wired to the Hint on the inactive Links node, not to Level. Shop
		// passes 1 as its argument, where Profile passes none.
		Ui.button(hud, "Profile", links, "openProfileMenu");
		Ui.button(hud, "Shop", links, "openUpgradesMenu", 1);
		// The zoom slider runs from 0 to 1 and calls cam.changeZoom. The camera also holds the
		// slider itself in sliderZoom.
		cam.sliderZoom = Ui.slider(hud, "Zoom", 0, 1, cam, "changeZoom");
		level.rewardCompletionIndicator = reward(hud, "RewardCompletion");
		level.rewardMovesIndicator = reward(hud, "RewardMoves");
		var limit = Ui.add<MovesLimitInidicator>(Ui.node("MovesLimit", hud));
		// The counter text is a child of the indicator's node, so deactivating the indicator also
		// hides the counter.
		limit.labelCounter = Ui.text(limit.transform, "MovesLeft");
		limit.colorDefault = Color.white;
		limit.colorCritical = Color.red;
		level.movesLimitIndicator = limit;
		// Editor and ResumeLevel hang directly from the canvas, not the HUD, so deactivating the
		// HUD object leaves them as they are. buttonEditor stores the GameObject, while
		// buttonResumeLevel stores the Button.
		level.buttonEditor = Ui.button(ui, "Editor", level, "toggleEditMode").gameObject;
		level.buttonResumeLevel = Ui.button(ui, "ResumeLevel", level, "resume", null, null, false);
		level.uiStatusImage = Ui.image(ui, "Status");
		Ui.add<DebugItem>(level.uiStatusImage.gameObject);

		// pause menu
		var pause = Ui.node("PauseMenu", ui, false).transform;
		// The pause, stats, rank, hints, moves-info and solver screens are all created with the
		// inactive flag and stored on the component that uses them. Nothing in this method turns
		// them on.
		level.pauseMenu = pause.gameObject;
		// The pause menu's Resume, the hints menu's CloseHints and the canvas's ResumeLevel button
		// all call the same level.resume.
		Ui.button(pause, "Resume", level, "resume", null, "Resume");
		Ui.button(pause, "Restart", level, "restart", null, "Restart");
		Ui.button(pause, "Quit", level, "quit", null, "Quit");
		// Only the Music and Sounds buttons are stored on Level; Resume, Restart and Quit are
		// wired but kept in no field.
		level.buttonToggleMusic = Ui.button(pause, "Music", level, "toggleMusic", null, "Music");
		level.buttonToggleSounds = Ui.button(pause, "Sounds", level, "toggleSoundFx", null, "Sounds");

		// stats screen and rank notification (a sibling: the tutorial shows it without the stats)
		var statsGo = Ui.node("StatsMenu", ui, false);
		var stats = Ui.add<LevelStatsMenu>(statsGo);
		// The stats object carries its own AudioSource, separate from the two on the Level object.
		Ui.add<AudioSource>(statsGo);
		level.statsMenu = statsGo;
		stats.level = level;
		stats.labelLevelName = Ui.text(statsGo.transform, "LevelName");
		stats.labelLevelTime = Ui.text(statsGo.transform, "Time");
		stats.labelMoves = Ui.text(statsGo.transform, "Moves");
		// labelSolution keeps the GameObject of the "Solution used" text rather than its Text
		// component.
		stats.labelSolution = Ui.text(statsGo.transform, "SolutionUsed", "Solution used").gameObject;
		stats.rewardCompletionIndicator = reward(statsGo.transform, "RewardCompletion");
		stats.rewardMovesIndicator = reward(statsGo.transform, "RewardMoves");
		stats.goldIndicator = reward(statsGo.transform, "Coins");
		stats.soundCoins = Ui.clip("Coins", 2);
		stats.soundBonusReceived = Ui.clip("BonusReceived");
		stats.soundRankUp = Ui.clip("RankUp");
		stats.shareWidgetLevel = share(statsGo.transform, "ShareLevel");
		// PulsingText goes on the Continue button's object. Continue calls stats.close, and so
		// does the rank notification's Continue below.
		Ui.add<PulsingText>(Ui.button(statsGo.transform, "Continue", stats, "close", null, "Continue").gameObject);
		var rankGo = Ui.node("RankInfo", ui, false);
		var rank = Ui.add<RankInfoMenu>(rankGo);
		// The rank notification is stored on the stats menu, not on Level.
		stats.rankInfoMenu = rankGo;
		rank.labelRank = Ui.text(rankGo.transform, "RankName");
		rank.imageRankIcon = Ui.image(rankGo.transform, "RankIcon");
		// The rank icon gets a RotatingText with rotation (0, 0, 10), which is a turn about the z
		// axis, the axis that faces the screen on a UI element.
		Ui.add<RotatingText>(rank.imageRankIcon.gameObject).rotation = new Vector3(0, 0, 10);
		stats.shareWidgetRanks = share(rankGo.transform, "ShareRank");
		Ui.button(rankGo.transform, "Continue", stats, "close", null, "Continue");

		// hints (solution price), moves limit reached, solver
		var hints = Ui.node("HintsMenu", ui, false).transform;
		level.hintsMenu = hints.gameObject;
		level.labelSolutionPrice = Ui.text(hints, "Price");
		// The price text is filled through level.labelSolutionPrice. UnlockSolution calls
		// level.unlockSolution, and CloseHints returns through level.resume like the pause menu
		// does.
		Ui.button(hints, "UnlockSolution", level, "unlockSolution", null, "Unlock solution");
		Ui.button(hints, "CloseHints", level, "resume", null, "Close");
		var moves = Ui.node("MovesInfo", ui, false).transform;
		level.movesInfoMenu = moves.gameObject;
		// MoreMoves passes 5 to level.upgradeMoves. Restart and Quit repeat the pause menu's
		// wiring, so the moves-limit screen offers the same two exits.
		Ui.button(moves, "MoreMoves", level, "upgradeMoves", 5, "More moves");
		Ui.button(moves, "Restart", level, "restart", null, "Restart");
		Ui.button(moves, "Quit", level, "quit", null, "Quit");
		var screen = Ui.node("Solver", ui, false).transform;
		solver.screen = screen.gameObject;
		solver.labelSteps = Ui.text(screen, "Steps");
		// Back and forward pass -1 and +1 to the same solver.moveStep, so one method serves both
		// directions by the sign of its argument.
		Ui.button(screen, "SolverBack", solver, "moveStep", -1);
		Ui.button(screen, "SolverForward", solver, "moveStep", 1);
		solver.finishButton = Ui.button(screen, "SolverFinish", solver, "forwardToEnd");
		// The finish button starts with the FastForward sprite. The Exit sprite is only handed to
		// the solver in spriteExit; this method never puts it on the button.
		solver.finishButton.image.sprite = Ui.sprite("FastForward");
		solver.spriteExit = Ui.sprite("Exit");
		Ui.button(screen, "SolverClose", solver, "close");

		// player guide (deactivates itself in Awake; the level opens it)
		var guide = Ui.add<PlayerGuide>(Ui.node("Guide", ui));
		// Level and guide are linked both ways: level.guide and guide.level are set together here.
		level.guide = guide;
		guide.level = level;
		guide.imagePerson = Ui.image(guide.transform, "Person");
		var bubble = Ui.add<SpeechBubble>(Ui.node("SpeechBubble", guide.transform));
		guide.speechBubble = bubble;
		bubble.charactersPerSecond = 30;
		var area = Ui.node("Viewport", bubble.transform).GetComponent<RectTransform>();
		// The viewport is 500 by 160 units and serves as the bubble's visibleArea; the text inside
		// it is stretched to fill it below.
		area.sizeDelta = new Vector2(500, 160);
		bubble.visibleArea = area;
		bubble.textComponent = Ui.text(area, "Text");
		bubble.textComponent.fontSize = 40;
		var textArea = bubble.textComponent.rectTransform;	// stretched over its viewport, as the prefab lays it out
		// Anchors at (0, 0) and (1, 1) with a zero sizeDelta make the text's rect exactly its
		// parent's rect, 500 by 160 here. A non-zero sizeDelta would grow or shrink it by that
		// amount on each axis.
		textArea.anchorMin = new Vector2(0, 0); textArea.anchorMax = new Vector2(1, 1); textArea.sizeDelta = new Vector2(0, 0);
		bubble.buttonScrollUp = Ui.button(bubble.transform, "ScrollUp", bubble, "scrollUp");
		bubble.buttonScrollDown = Ui.button(bubble.transform, "ScrollDown", bubble, "scrollDown");
		Ui.button(bubble.transform, "Confirm", guide, "confirm", null, "OK");
		// The tutorial screen starts inactive under the guide. Skip and Repeat are its children,
		// so they show only while it is active.
		var tutorial = Ui.node("TutorialScreen", guide.transform, false).transform;
		guide.tutorialScreen = tutorial.gameObject;
		guide.buttonSkipTutorial = Ui.button(tutorial, "Skip", guide, "skipTutorial", null, "Skip");
		guide.buttonRepeatAdvice = Ui.button(tutorial, "Repeat", guide, "repeatStepAdvice", null, "Repeat");
		var finger = Ui.node("FingerGuide", guide.transform);
		Ui.add<Image>(finger);
		Ui.add<Animator>(finger);
		// Image, Animator and FingerGuide share one node; the guide keeps only the FingerGuide.
		guide.fingerGuide = Ui.add<FingerGuide>(finger);
		guide.colorStepDefault = Color.grey;
		guide.colorStepActive = Color.yellow;
		guide.colorStepCompleted = Color.green;
		guide.iconLevelGoal = Ui.sprite("LevelGoal");
		guide.iconCompletionReward = Ui.sprite("CompletionReward");
		guide.iconMovesReward = Ui.sprite("MovesReward");
		guide.iconMovesLimit = Ui.sprite("MovesLimit");
		// Both templates come from hint(). GuideHint has only text and an animator, while
		// IntroPopup also gets an icon and an OK button. The guide stores their GameObjects, not
		// the Hint components.
		guide.hintPrefab = hint(prefabs, "GuideHint", false).gameObject;
		guide.popupIntroLarge = hint(prefabs, "IntroPopup", true).gameObject;
		// The Step template is an image with Line and Number children; only its root object is
		// kept, in stepPrefab.
		var step = Ui.image(prefabs, "Step");
		Ui.image(step.transform, "Line");
		Ui.text(step.transform, "Number");
		guide.stepPrefab = step.gameObject;

		// editor panel (shown by LevelEditor while edit mode is on)
		var panel = Ui.node("EditorPanel", ui, false).transform;
		editor.panel = panel.gameObject;
		editor.labelLevelUID = Ui.text(panel, "LevelUID");
		editor.labelLevelID = Ui.text(panel, "LevelID");
		editor.inputLevelName = Ui.input(panel, "Name", editor, "changeLevelName");
		editor.inputGuideIntro = Ui.input(panel, "Intro", editor, "changeIntroText");
		// The size slider runs from 1 to editor.maxCubeSize as that field reads at build time; the
		// value is copied into the slider, so a later change to maxCubeSize does not reach it. The
		// campaign slider runs from 0 to 1.
		editor.inputLevelSize = Ui.slider(panel, "Size", 1, editor.maxCubeSize, editor, "changeLevelSize");
		editor.labelLevelSize = Ui.text(panel, "SizeLabel");
		editor.inputCampaignId = Ui.slider(panel, "Campaign", 0, 1, editor, "changeCampaignId");
		// wholeNumbers makes both sliders snap to integers; for example, moving the campaign
		// slider to 0.7 yields 1.
		editor.inputLevelSize.wholeNumbers = editor.inputCampaignId.wholeNumbers = true;
		editor.labelCampaignId = Ui.text(panel, "CampaignLabel");
		editor.toggleLevelEnabled = Ui.toggle(panel, "Enabled", editor, "enableLevel");
		editor.buttonRecordShuffle = Ui.button(panel, "Record", editor, "recordShuffle", null, "Record shuffle");
		editor.labelMinMoves = Ui.text(panel, "MinMoves");
		editor.toggleMovesLimit = Ui.toggle(panel, "MovesLimitOn", editor, "toggleMovesLimitOn");
		editor.labelMovesLimit = Ui.text(panel, "MovesLimit");
		Ui.button(panel, "MovesLimitUp", editor, "changeMovesLimit", 1, "+");
		Ui.button(panel, "MovesLimitDown", editor, "changeMovesLimit", -1, "-");
		// Save passes true to saveChanges; the other panel buttons pass no argument, apart from
		// the +/- steppers.
		Ui.button(panel, "Save", editor, "saveChanges", true, "Save");
		Ui.button(panel, "Revert", editor, "revert", null, "Revert");
		Ui.button(panel, "Clear", editor, "clearLevel", null, "Clear");
		Ui.button(panel, "New", editor, "createLevel", null, "New");
		// Delete calls deleteWithConfirmation, while deleteLevel itself is wired only to
		// ConfirmDelete in the DeleteConfirm panel below.
		Ui.button(panel, "Delete", editor, "deleteWithConfirmation", null, "Delete");
		Ui.button(panel, "Up", editor, "moveLevelUp", null, "Up");
		Ui.button(panel, "Down", editor, "moveLevelDown", null, "Down");
		Ui.button(panel, "Reorder", editor, "reorderLevelsByCampaign", null, "Reorder");
		Ui.button(panel, "Levels", editor, "toggleLevelsList", null, "Levels");
		Ui.button(panel, "Rewards", editor, "toggleRewardsPanel", null, "Rewards");
		// RewardsPanel and DeleteConfirm are created without the inactive flag, unlike
		// LevelsPanel; all three sit inside the inactive editor panel.
		var rewards = Ui.node("RewardsPanel", panel).transform;
		editor.rewardsPanel = rewards.gameObject;
		editor.buttonRewardCompletion = Ui.button(rewards, "RewardCompletion", editor, "changeRewardCompletion");
		editor.labelRewardCompletionUnits = Ui.text(rewards, "CompletionUnits");
		Ui.button(rewards, "CompletionUnitsUp", editor, "changeRewardCompletionUnits", 1, "+");
		Ui.button(rewards, "CompletionUnitsDown", editor, "changeRewardCompletionUnits", -1, "-");
		editor.buttonRewardMoves = Ui.button(rewards, "RewardMoves", editor, "changeRewardMoves");
		editor.labelRewardMovesUnits = Ui.text(rewards, "MovesUnits");
		Ui.button(rewards, "MovesUnitsUp", editor, "changeRewardMovesUnits", 1, "+");
		Ui.button(rewards, "MovesUnitsDown", editor, "changeRewardMovesUnits", -1, "-");
		editor.labelSolutionPriceUnits = Ui.text(rewards, "PriceUnits");
		// The price changes by 100 per click, while the completion and moves units change by 1.
		Ui.button(rewards, "PriceUp", editor, "changeSolutionPriceUnits", 100, "+");
		Ui.button(rewards, "PriceDown", editor, "changeSolutionPriceUnits", -100, "-");
		var confirm = Ui.node("DeleteConfirm", panel).transform;
		editor.deleteConfirmPanel = confirm.gameObject;
		Ui.button(confirm, "ConfirmDelete", editor, "deleteLevel", null, "Delete level");
		Ui.button(confirm, "CancelDelete", editor, "cancelDelete", null, "Cancel");
		editor.levelsPanel = Ui.node("LevelsPanel", panel, false);
		editor.levelList = Ui.node("LevelList", editor.levelsPanel.transform);
		// There is one colour per campaign, three in all, which matches the three campaigns that
		// MenuScene.configure creates.
		editor.colorsCampaigns = new[] { Color.red, Color.green, Color.blue };
		editor.colorDisabled = Color.grey;
		// The list entry template is a button with an empty label and no target. It is wired
		// afterwards because the EditorLevelEntry it calls has to exist on the button's own object
		// first.
		var entryButton = Ui.button(prefabs, "LevelEntry", null, null, null, "");
		var entry = Ui.add<EditorLevelEntry>(entryButton.gameObject);
		Ui.wire(entryButton, entry, "load");
		entry.button = entryButton;
		// Find relies on Ui.button having made a child named Label. If that child is missing, Find
		// returns null and the GetComponent call throws a NullReferenceException.
		entry.label = entryButton.transform.Find("Label").GetComponent<Text>();
		editor.levelListEntry = entryButton.gameObject;
	}

	/// <summary>The block prefab: collider of one cell, six pipes and the parts Block shows, each with a renderer.</summary>
	static GameObject block(Transform prefabs)
	{
		// The block is parented to the holder passed in, so the template sits under the inactive
		// prefab holder.
		var go = Ui.obj("Block", prefabs);
		Ui.add<BoxCollider>(go).size = Vector3.one * 3;	// a little smaller than the cell (4): every visible block is under its own centre
		var b = Ui.add<Block>(go);
		b.materialDefault = Ui.material("BlockDefault", Color.white);
		b.materialHighlighted = Ui.material("BlockHighlighted", Color.yellow);
		b.materialSelected = Ui.material("BlockSelected", Color.cyan);
		b.materialGreyedOut = Ui.material("BlockGreyedOut", Color.grey);
		b.materialSurface = Ui.material("BlockSurface", Color.white);
		b.materialOccupied = Ui.material("PipeOccupied", Color.white);
		b.materialBoundary = Ui.material("PipeBoundary", Color.grey);
		b.materialValidConnection = Ui.material("PipeValid", Color.green);
		b.materialNoConnection = Ui.material("PipeNoConnection", Color.white);
		b.materialInvalid = Ui.material("PipeInvalid", Color.red);
		// The pipes are indexed by Block.Directions: slot i holds the part named "Pipe" plus the
		// enum name of (Directions)i. The array's order therefore follows the enum's numeric
		// values 0 to 5.
		b.pipes = new GameObject[6];
		for (int i = 0; i < 6; i++) b.pipes[i] = part(go, "Pipe" + (Block.Directions)i);
		b.connector = part(go, "Connector");
		b.placeholder = part(go, "Placeholder");
		b.entrance = part(go, "Entrance");
		b.exit = part(go, "Exit");
		b.surface = part(go, "Surface");
		// Effects and MetaText are plain children; they do not get the renderer and material that
		// part() adds.
		b.effects = Ui.add<ParticleSystem>(Ui.obj("Effects", go.transform));
		b.metaText = Ui.add<TextMesh>(Ui.obj("MetaText", go.transform));
		return go;
	}

	/// <summary>
	/// Each part is a child of the block with a MeshRenderer and a white material named after the
	/// part; for example, Connector gets the material "Connector".
	/// </summary>
	static GameObject part(GameObject parent, string name)
	{
		var go = Ui.obj(name, parent.transform);
		Ui.add<MeshRenderer>(go).material = Ui.material(name, Color.white);
		return go;
	}

	static RewardIndicator reward(Transform parent, string name)
	{
		var go = Ui.node(name, parent);
		// The indicator node and its icon each get their own Animator; label, counter and icon are
		// the node's three children.
		Ui.add<Animator>(go);
		var r = Ui.add<RewardIndicator>(go);
		r.label = Ui.text(go.transform, "Label");
		r.counterLabel = Ui.text(go.transform, "Counter");
		r.rewardIcon = Ui.image(go.transform, "Icon");
		Ui.add<Animator>(r.rewardIcon.gameObject);
		return r;
	}

	/// <summary>A share offer: the widget is its own button, its label the call to action.</summary>
	static ShareWidget share(Transform parent, string name)
	{
		var b = Ui.button(parent, name, null, null, null, "Share");
		var w = Ui.add<ShareWidget>(b.gameObject);
		// The widget is wired after ShareWidget exists on the button, as with the editor's list
		// entry, and its label is found the same way, by the child name Label.
		Ui.wire(b, w, "shareUserStory");
		w.labelCallToAction = b.transform.Find("Label").GetComponent<Text>();
		w.soundReward = Ui.clip("ShareReward");
		Ui.add<AudioSource>(b.gameObject);
		return w;
	}

	/// <summary>A hint template (text, animator), or a popup with icon and a confirm button that dismisses it.</summary>
	static Hint hint(Transform prefabs, string name, bool popup)
	{
		var go = Ui.node(name, prefabs);
		Ui.add<Animator>(go);
		var h = Ui.add<Hint>(go);
		h.textComponent = Ui.text(go.transform, "Text");
		// Only popups get the icon and the confirm button; for GuideHint, iconLarge and
		// buttonConfirm stay unset.
		if (popup) {
			h.iconLarge = Ui.image(go.transform, "Icon");
			h.buttonConfirm = Ui.button(go.transform, "Confirm", h, "Dismiss", null, "OK");
		}
		return h;
	}
}
