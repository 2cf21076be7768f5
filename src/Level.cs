/*
 * Builds a cubic puzzle of blocks from a LevelData, scrambles it with the stored shuffle, and
 * tracks moves, time, pausing, rewards and completion for one play session. load resets counters,
 * reads campaign data and player stats, and creates the grid plus a one-block boundary layer. It
 * then fills saved blocks, applies the shuffle and calls updateConnections. Each player rotation
 * ends in onBlockReleased, which counts the move, stores it for single-step undo and reruns
 * updateConnections. That pass either checks the moves limit or, when the cube is valid, runs
 * completion: stats, rewards, analytics and a delayed stats menu. The shared _isPaused flag gates
 * the timer in Update and is set by the guide, menus and completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/*
 Represents a cubic puzzle
 containing blocks.
 */
public class Level : MonoBehaviour {

	/// <summary>
	/// Live blocks searched by blockForCoordinates; new blocks wait in _blocksToAdd until
	/// asyncWorldUpdate moves them here, so a freshly created block cannot be found before that
	/// call.
	/// </summary>
	protected List<Block> _blocks = new List<Block>();
	protected List<Block> _blocksToAdd = new List<Block>();

	/// <summary>
	/// When set, load leaves input muted and the canvas hidden and calls this instead of run.
	/// </summary>
	public Action OnLoadingDone;
	public GameCamera cam;
	LevelEditor editor;
	public GameObject defaultBlock;
	public bool standalone = true;
	[HideInInspector] public LevelData data = new LevelData();
	public int index {
		get { return data.index; }
	}
	public int cubeSize = 2;	 	// size of cube in blocks (2x2x2, 3x3x3, NxNxN)
	public float blockLength = 4;	// size of block in scene units.
	int _totalSize;
	Vector3 center;
	public bool showGridNumbers = false;
	public bool userInputMuted = false;
	bool _isDragging = false;
	int UIDCounter = 0;
	bool _isPaused = false;
	bool _reloaded = false;
	public List<Block> Blocks { get { return _blocks; } }

	/// <summary>
	/// The last player rotation, kept for a single undo; null hides the undo button and makes
	/// undoLastStep do nothing.
	/// </summary>
	ShuffleData _lastStep;
	/// <summary>
	/// Set by undoLastStep so that the next recordStep treats the release as an undo instead of a
	/// new move.
	/// </summary>
	bool _isUndoingStep;

	int shuffleCount;
	int moveCount;
	int minMovesCount;
	float levelStartTime;
	float levelTime;
	bool isComplete;
	/// <summary>
	/// Extra moves granted by upgradeMoves, added to the limit in checkMovesLimit and zeroed by
	/// reset.
	/// </summary>
	int movesLimitExtended;
	public List<Game.CollectableRank> lastAchievedRanks;
	public bool bonusMovesAlreadyCollected;
	public bool levelAlreadyCompleted;
	public bool trainingMode;

	//################# UI exposed properties
	public Canvas mainCanvas;
	public Sprite statusValid;
	public Sprite statusInvalid;
	public Sprite spriteSolution;
	public Sprite spriteSolutionUnlocked;
	public SpriteRenderer imageBackground;
	public Image uiStatusImage;
	public GameObject buttonEditor;
	public Text labelLevel;
	public Text labelMoves;
	public Text labelLevelTime;
	public Text labelSolutionPrice;
	public PlayerGuide guide;
	public GameObject HUD;
	public GameObject pauseMenu;
	public GameObject statsMenu;
	public GameObject hintsMenu;
	public GameObject movesInfoMenu;
	public Button buttonSolution;
	public Button buttonToggleSounds;
	public Button buttonToggleMusic;
	public Button buttonResumeLevel;
	public Button buttonUndoStep;
	public RewardIndicator rewardCompletionIndicator;
	public RewardIndicator rewardMovesIndicator;
	public MovesLimitInidicator movesLimitIndicator;

	//##########################################
	public float runtime { get { return levelTime; } }
	#region IDEBUGLEVEL

	public int UID;
	[HideInInspector] public int levelsLoadCounter = 0;
	public int restartCounter = 0;
	public bool debugLevel;
	public Block activeBlock;
	public int blocksCount = 0;
	public int invalidPathsCount = 0;
	public int pathCounts = 0;
	public int entrancesCount = 0;
	public int exitsCount = 0;

	#endregion

	#region ELEMENT_PROPERTIES

	public bool isCompleted() { return isComplete; }
	public int getMovesCount() { return moveCount; }
	public int getMinMovesCount() { return minMovesCount; }
	/// <summary>
	/// The limit never drops below the minimum move count; with a 5-step shuffle and movesLimit 3
	/// this returns 5.
	/// </summary>
	public int getMovesLimit() { return Mathf.Max(minMovesCount, data.movesLimit); }
	public bool hasMovesLimit() { return data.movesLimitOn; }

	public string getFullName() {
		// indexInCampaign is zero-based, so index 0 is shown with number 1.
		return __.l(data.campaignData.name)+" - "+__.l("TERM_LEVEL")+" "+(data.indexInCampaign + 1);
	}

	public string getShortName() {
		return __.l("TERM_LEVEL") +" "+ (data.indexInCampaign + 1);
	}
	public string getNumericName() {
		// Campaign plus zero-based index, e.g. campaign 2 index 0 gives "2-0"; used as the
		// analytics level key.
		return data.campaign+"-"+data.indexInCampaign;
	}

	public bool hasRewardForCompletion { get { return data.rewardCompletion != null && data.rewardCompletion.units > 0; } }
	public bool hasRewardForMoves { get { return data.rewardMoves != null && data.rewardMoves.units > 0; } }
	public ItemData rewardForCompletion { get { return data.rewardCompletion; } }
	public ItemData rewardForMoves { get { return data.rewardMoves; } }

	public bool uncollectedRewardForCompletion() {
		// Paid only if the level was not completed before this load and the solution was not
		// bought for it.
		return hasRewardForCompletion && !levelAlreadyCompleted && !usedSolution();
	}

	public bool uncollectedRewardForMoves() {
		return hasRewardForMoves && !bonusMovesAlreadyCollected;
	}

	public bool didReceiveMovesReward() {
		return data.playerStats.bonusMoves;
	}

	public void overrideMoveCount(int count) {
		moveCount = count;
	}
	
	public bool usedSolution() {
		return data.playerStats.unlockedSolution;
	}
	/// <summary>
	/// True through either the per-level purchase flag or owning an UpgradeSolutions item, unlike
	/// usedSolution, which reads only the per-level flag.
	/// </summary>
	public bool unlockedSolution() {
		if (data.playerStats == null) return false;
		return data.playerStats.unlockedSolution || Game.get().player.inventory.hasItem(Items.UpgradeSolutions,1);
	}
	#endregion

	/// <summary>
	/// Needs a LevelEditor on the same object; the editor button shows only in the editor or debug
	/// builds.
	/// </summary>
	private void Awake() {
		editor = GetComponent<LevelEditor>();
		editor.level = this;
		buttonEditor.SetActive(Application.isEditor || Debug.isDebugBuild);
		debugLevel = Application.isEditor;
	}

	private void Start() {
		loadGlobalSettings();
	}

	private void loadGlobalSettings() {
		musicOn = Game.get().musicOn;
		soundsOn = Game.get().soundsOn;
	}

	/// <summary>
	/// Reached from updateConnections whenever the cube is valid, so the guard stops repeat
	/// handling once complete, while paused or in training mode. In edit mode the animation still
	/// plays, but stats and rewards are skipped.
	/// </summary>
	void OnLevelComplete() {
		if (isComplete || isPaused || trainingMode) return;
		Debug.Log("Level complete");
		runCompleteAnimation();
		if (isEditMode()) return;

		isComplete = true;
		// Pausing without the menu freezes levelTime before updatePlayerStats reads it.
		pause(false);
		updatePlayerStats ();
		
		audioSounds.PlayOneShot(soundLevelCompleted);
		// Started by name, so the string must match the coroutine method's name.
		StartCoroutine("_DelayedOnLevelComplete", 1.5f);
	}

	private void runCompleteAnimation() {
		if (!isEditMode()) {
			cam.animateToOrbit(new Vector3(45,35,0), 2f );
		}
		foreach(Block b in _blocks) {
			b.animate();
		}
	}

	/// <summary>
	/// Shows the stats menu after the delay, then waits another half second before notifying Game.
	/// </summary>
	IEnumerator _DelayedOnLevelComplete(float delay) {
		yield return new WaitForSeconds(delay);
		showLevelStats();
		yield return new WaitForSeconds(.5f);
		Game.get().onLevelCompleted();
	}

	/// <summary>
	/// Merges this run into the stored stats. bestMoves and bestTime start at 10000, so the first
	/// completion replaces them: 12 moves gives bestMoves 12 and worstMoves 12. attempts is
	/// incremented here only, on completion.
	/// </summary>
	public void updatePlayerStats() {
		LevelStatsData stats = data.playerStats;
		stats.level = data.UID;
		stats.bestTime = Mathf.Min(levelTime, stats.bestTime);
		stats.worstTime = Mathf.Max(levelTime, stats.worstTime);
		stats.bestMoves = Math.Min(moveCount, stats.bestMoves);
		stats.worstMoves = Math.Max(moveCount, stats.worstMoves);
		stats.unlocked = true;
		stats.completed = true;
		stats.attempts++;

		Player.Inventory inv = Game.get().player.inventory;
		// The reward checks read levelAlreadyCompleted and bonusMovesAlreadyCollected, captured at
		// load, not stats.completed just set above, so a first completion still pays.
		if (uncollectedRewardForCompletion()) {
			inv.addItemUnits(data.rewardCompletion.type, data.rewardCompletion.units);
		}
		// With a 4-step shuffle, solving in 4 or fewer moves earns the bonus and records it in
		// stats.
		if (uncollectedRewardForMoves() && unlockedMovesBonus()) {
			stats.bonusMoves = true;
         inv.addItemUnits(data.rewardMoves.type, data.rewardMoves.units);
      }

		// Ranks are refreshed before logging because the Rank_Achieved case iterates
		// lastAchievedRanks.
		lastAchievedRanks = Game.get().player.updateRanks();
		Game.get().updatePlayer();
		
		logLevelEvent(Game.TrackedEvents.Level_Completed);
		logLevelEvent(Game.TrackedEvents.Level_Played, false);
		logLevelEvent(Game.TrackedEvents.Rank_Achieved);
	}

	/// <summary>
	/// Builds properties per event type, and only Level_Played passes fire as true. Rank_Achieved
	/// sends one event per rank, reusing the same dictionary with "rank" overwritten, and returns
	/// before the shared call. Event types outside the switch are sent with empty properties.
	/// </summary>
	private void logLevelEvent(Game.TrackedEvents evt, bool eventStart = true) {
		Dictionary<string, object> props = new Dictionary<string,object>();
		bool fire = false;
		switch (evt) {
			case Game.TrackedEvents.Level_Played:{
				fire = true;
				props["level"] = getNumericName();
				props["level_id"] = data.UID;
				props["level_idx"] = data.index;
				props["campaign"] = data.campaign;
				props["time"] = levelTime;
				props["completed"] = isComplete;
			} break;
			case Game.TrackedEvents.Level_Completed: {
				props["level"] = getNumericName();
				props["level_idx"] = data.index;
				props["campaign"] = data.campaign;
				props["time"] = levelTime;
				props["bonus_collected"] = data.playerStats.bonusMoves;
				props["solution_used"] = usedSolution();
				props["moves"] = moveCount;
				// Moves above the minimum, e.g. 7 moves against a minimum of 5 gives 2.
				props["moves_par"] = moveCount - minMovesCount;
				props["attempts"] = data.playerStats.attempts;
			} break;
			case Game.TrackedEvents.Rank_Achieved: {
				foreach (Game.CollectableRank rank in lastAchievedRanks) {
					props["rank"] = rank.nameIdentifier;
					Game.get().logAnalyticsEvent(evt, props, false, false);
				}
			}
			return;
		}

		Game.get().logAnalyticsEvent(evt, props, fire, !eventStart);
	}

	/// <summary>
	/// Uses &lt;= while canEarnMovesBonus uses &lt;, so at exactly the minimum the bonus is still
	/// paid but the indicator is already inactive.
	/// </summary>
	private bool unlockedMovesBonus() {
		return getMovesCount() <= getMinMovesCount();
	}

	private bool canEarnMovesBonus() {
		return getMovesCount() < getMinMovesCount();
	}

	/// <summary>
	/// Points the menu's listener at this object, which receives OnStatsMenuDismissed.
	/// </summary>
	private void showLevelStats() {
		LevelStatsMenu menu = statsMenu.GetComponent<LevelStatsMenu>();
		menu.listener = gameObject;
		statsMenu.SetActive(true);
		updateUI();
	}

	private void hideLevelStats() {
		statsMenu.SetActive(false);
	}

	/**
	 * Events triggered by LevelStatsMenu
	 */
	public void OnStatsMenuDismissed() {
		Game.get().nextLevel(this);
	}

	public void reload() {
		load(data);
	}

	/// <summary>
	/// otherLevel is computed before this.data is overwritten, so restartCounter is zeroed only
	/// when a different UID loads. campaignData and playerStats must be set before loadCampaignData
	/// and setupGuide read them. Blocks must exist before fillBlocks, and the shuffle is applied
	/// after filling.
	/// </summary>
	public void load(LevelData data) {
		reset();
		var otherLevel = this.data == null || this.data.UID != data.UID;
		this.data = data;
		this.UID = data.UID;
		cubeSize = data.size;
		name = data.name;

		data.campaignData = Game.get().campaignForLevel(data);
		data.playerStats = Game.get().player.levelStats(data.UID);
		levelAlreadyCompleted = data.playerStats.completed;
		bonusMovesAlreadyCollected = data.playerStats.bonusMoves;

		loadCampaignData(data.campaignData);
		populate(cubeSize);
		fillBlocks(data.blocks);
        resume ();
		if (!isEditMode()) {
			loadGameMode();
		}
		// In edit mode, where loadGameMode is skipped, this is the only connection pass.
		updateConnections();

		var offset = Game.IsLargeScreenDevice() ? -0.06f : 0;
		// The zoom shrinks by 0.2 per size step above 2: size 2 gives 1, size 3 gives 0.8, size 4
		// gives 0.6, and large screens subtract a further 0.06. Tutorials override this with 0.85.
		cam.setRelativeZoom(1-Mathf.Max(0, cubeSize-2) * .2f+offset);
		if (data.campaignData.isTutorial) {
			cam.setRelativeZoom(0.85f);
		}

		// The camera stays fixed and input muted until run releases them.
		cam.isFixed = true;
		userInputMuted = true;
		updateUI();

		_reloaded = true;
		if (otherLevel)
			restartCounter = 0;
		levelsLoadCounter++;
		
		if (null != OnLoadingDone) {
			mainCanvas.enabled = false;
			OnLoadingDone();
		} else {
			run();
		}
	}

	/// <summary>
	/// Releases input and camera and shows the canvas; outside edit mode it opens the guide speech.
	/// </summary>
	public void run() {
		userInputMuted = false;
		cam.isFixed = false;
		mainCanvas.enabled = true;

		if (!isEditMode()) {
			guide.OpenSpeech();
		}
	}

	/// <summary>
	/// Rebuilds the blocks from saved data and replays the shuffle, restoring the scrambled start
	/// without touching moves or time.
	/// </summary>
	public void revertCubeState() {
		populate(cubeSize);
		fillBlocks(data.blocks);
		applyShuffle(data.shuffle);
		updateConnections();
	}

	/// <summary>
	/// Clears per-run counters. OnPlayerGuideClosed also calls this, so moves and time count from
	/// the moment the guide closes.
	/// </summary>
	void reset() {
		_isPaused = false;
		isComplete = false;
		trainingMode = false;
		levelStartTime = Time.time;
		levelTime = 0;
		moveCount = 0;
        shuffleCount = 0;
		movesLimitExtended = 0;
        _lastStep = null;
		cam.isFixed = false;
	}

	/// <summary>
	/// The minimum move count is taken as the shuffle length: 6 steps give a minimum of 6, and no
	/// shuffle gives 0.
	/// </summary>
	private void loadGameMode() {
		hideLevelStats();
		cam.reset();
		audioSounds.Stop();
		if (null != data.shuffle && data.shuffle.Length > 0) {
			applyShuffle(data.shuffle);
			minMovesCount = data.shuffle.Length;
			updateConnections();
		}
		else {
			minMovesCount = 0;
		}
		checkMovesLimit();
		guide.OpenSpeech();
		logLevelEvent(Game.TrackedEvents.Level_Played);
	}
	
	/// <summary>
	/// Campaign materials go onto the defaultBlock prefab's component before populate clones it.
	/// </summary>
	private void loadCampaignData(Campaign.CampaignData aData) {
		defaultBlock.GetComponent<Block>().materialDefault = aData.materialBlock;
		defaultBlock.GetComponent<Block>().materialSurface = aData.materialSurface;
		imageBackground.sprite = aData.backgroundImage;
		MusicPlayer player = GetComponent<MusicPlayer>();
		audioMusic.playOnAwake = false;
		player.speakers = audioMusic;
		player.playlist = aData.musicPlaylist;
		player.playTitle(0,10);
		setupGuide();
	}

	void setupGuide() {
		guide.levelData = data;
		guide.listener = gameObject;
		guide.toggleOn(true);
	}

	// Player Guide events

	public void OnPlayerGuideOpened() {
		_isPaused = true;
		updateUI();
	}

	/// <summary>
	/// Resets counters, unpauses the music and calls onStartLevel on every block.
	/// </summary>
	public void OnPlayerGuideClosed() {
		reset();
		_isPaused = false;
		if (GetComponent<MusicPlayer>().paused)
			GetComponent<MusicPlayer>().paused = false;
		if (data.campaignData.isTutorial)
			guide.showTutorial();

		foreach(Block b in _blocks) {
			b.onStartLevel();
		}
	}

	/************************ CUBE METHODS ************************/

	public void clear() {
		foreach(Block block in _blocks) {
			UnityEngine.Object.Destroy(block.gameObject);
		}
		_blocksToAdd.Clear();
		_blocks.Clear();
	}

	/* resets and populates the cube with new blocks,
	 * including a surrounding boundary layer */
	private void	populate(int size) {
		clear();
		_totalSize = size * size * size;
		var step = 1;
		var offset = -step;
		for (var y=offset; y< size+step; y+=step)
		for (var z=offset; z< size+step; z+=step)
		for (var x=offset; x< size+step; x+=step) {
			createBlock(defaultBlock, x, y, z);
		}

		var coord = (size-1)*blockLength/2;
		cam.target = center = new Vector3(coord, coord, coord);
		// Flushes the new blocks into _blocks immediately so fillBlocks can find them by
		// coordinates.
		asyncWorldUpdate();
	}

	/// <summary>
	/// Also called every frame from Update.
	/// </summary>
	void asyncWorldUpdate() {
		if (_blocksToAdd.Count > 0) {
			foreach(var bl in _blocksToAdd) {
				_blocks.Add(bl);
			}
			_blocksToAdd.Clear();
		}
	}

	/// <summary>
	/// Saved entries whose coordinates match no block are ignored; unmatched blocks stay Empty.
	/// </summary>
	private void fillBlocks(Block.BlockData[] bls) {
		foreach (var bld in bls) {
			var bl = blockForCoordinates(bld.x,bld.y,bld.z);
			if (bl) {
				bl.load(bld);
			}
		}
	}

	/// <summary>
	/// UIDCounter is never reset, so block UIDs stay unique across reloads of this component.
	/// Blocks start Empty and go to the pending list.
	/// </summary>
	private Block createBlock(GameObject blockType, int x, int y, int z) {
		GameObject go = UnityEngine.Object.Instantiate(blockType, Vector3.zero, Quaternion.identity) as GameObject;
		Block comp = go.GetComponent<Block>();
		comp.level = this;
		comp.type = Block.BlockType.Empty;
		comp.state = Block.BlockState.Default;
		comp.blockLength = blockLength;
		comp.x = x; comp.y = y; comp.z = z;
		comp.UID = UIDCounter++;
		markBoundaryBlocks(comp);
		_blocksToAdd.Add(comp);
		return comp;
	}

	/// <summary>
	/// A block is boundary if any coordinate lies outside 0..cubeSize-1; for size 2 that means a
	/// coordinate of -1 or 2.
	/// </summary>
	void markBoundaryBlocks(Block bl) {
		bl.isBoundaryBlock =  bl.x <0 || bl.x >= cubeSize
					          || bl.y <0 || bl.y >= cubeSize
					          || bl.z <0 || bl.z >= cubeSize;
	}

	// shuffle the cube
	[Serializable]
	public class ShuffleData {
		public Block.BlockAxis axis;
		public int index;
		public float degrees;
	}

	/// <summary>
	/// Turns are applied without animation, and _lastStep is cleared so the player cannot undo the
	/// shuffle.
	/// </summary>
	public void applyShuffle(ShuffleData[] shuffle) {
		if (null == shuffle)
			return;
		foreach(var step in shuffle) {
			performShuffleStep(step);
		}
		_lastStep = null;
	}

    /// <summary>
    /// The pivot is the block at the layer index on the step's axis with the other two coordinates
    /// 0; axis Y, index 1 gives block (0,1,0). Its layer is attached and rotated around the grid
    /// center, with the angle negated when going backward. If no pivot exists nothing turns, and
    /// connections are left for the caller to update.
    /// </summary>
    public void performShuffleStep(ShuffleData step, bool forward = true, bool animated = false, float animationDuration = 3) {
		var sign = forward ? 1 : -1;
		var x = 0;
		var y = 0;
		var z = 0;
		if (step.axis == Block.BlockAxis.X)
			x = step.index;
		else if (step.axis == Block.BlockAxis.Y)
			y = step.index;
		else if (step.axis == Block.BlockAxis.Z)
			z = step.index;
		Block bl = activeBlock = blockForCoordinates(x,y,z);
		if (bl) {
			attachBlocks(bl, step.axis);
			var angle = sign*step.degrees;
			if (animated) {
				bl.rotateLayerAnimated(cubeCoordinateCenter(), step.axis, angle, animationDuration);
			}
			else {
				bl.rotateLayer(cubeCoordinateCenter(), step.axis, (angle));
			}
		}
    }

    /// <summary>
    /// Returns the first Path block on the layer in list order; entrances and exits are not
    /// matched.
    /// </summary>
    public Block findNonEmptyBlockOnLayer(Block.BlockAxis axis, int index) {
        foreach (var b in _blocks) {
            if (axis == Block.BlockAxis.X && b.x == index && b.type == Block.BlockType.Path) return b;
            if (axis == Block.BlockAxis.Y && b.y == index && b.type == Block.BlockType.Path) return b;
            if (axis == Block.BlockAxis.Z && b.z == index && b.type == Block.BlockType.Path) return b;
        }
        return null;
    }

	/// <summary>
	/// Same pivot choice as performShuffleStep, without rotating.
	/// </summary>
	public Block getShuffleStepBlock(ShuffleData step) {
		var x = 0;
		var y = 0;
		var z = 0;
		if (step.axis == Block.BlockAxis.X)
			x = step.index;
		else if (step.axis == Block.BlockAxis.Y)
			y = step.index;
		else if (step.axis == Block.BlockAxis.Z)
			z = step.index;
		return blockForCoordinates(x,y,z);
	}

	/// <summary>
	/// Deterministic scramble: step i turns by 90 degrees around pivot (0, i%cubeSize, 0), with the
	/// axis taken from i%3. These turns are not written to data.shuffle.
	/// </summary>
	public void shuffleCube(int iterations = 1) {
		Vector3 coords = Vector3.zero;
		Block.BlockAxis axis = Block.BlockAxis.Y;
		var sgn = 1;
		for (var i=0;i<iterations;i++) {
			sgn = -sgn;
			coords.y = i%cubeSize;
			axis = (Block.BlockAxis) (i%3);
			Block bl = blockForCoordinates(coords);
			if (bl) {
				attachBlocks(bl, axis);
				bl.rotateLayer(cubeCoordinateCenter(), axis, 90f);
			}
		}
		updateConnections();
	}

	/// <summary>
	/// Linear scan. The float coordinates are compared with the blocks' integer coordinates, so
	/// only whole numbers match.
	/// </summary>
	public Block blockForCoordinates(Vector3 coords) {
		foreach(var b in _blocks) {
			if (b.x == coords.x && b.y == coords.y && b.z == coords.z) {
				return b;
			}
		}
		return null;
	}

	public Block blockForCoordinates(int x, int y, int z) {
		foreach(var b in _blocks) {
			if (b.x == x
				&& b.y == y
				&& b.z == z) {
				return b;
			}
		}
		return null;
	}

	/// <summary>
	/// Each neighbour lookup scans every block, so this pass is quadratic: size 3 has 125 blocks
	/// and makes 750 scans. Neighbour slots run +x, -x, +y, -y, +z, -z and are null past the
	/// boundary layer. Completion is decided only by validity: at least two blocks, no invalid
	/// block, and at least one entrance and one exit.
	/// </summary>
	public void updateConnections() {
		Vector3 coords = Vector3.zero;
		blocksCount = 0;
        invalidPathsCount = 0;
		pathCounts = 0;
		entrancesCount = 0;
		exitsCount = 0;
		foreach(var bl in _blocks) {
			// check facing blocks
			coords.x = bl.x+1; coords.y = bl.y; coords.z = bl.z;
			bl.neighbours[0] = blockForCoordinates(coords);
			coords.x = bl.x-1; bl.neighbours[1] = blockForCoordinates(coords);
			coords.x = bl.x; coords.y = bl.y+1; bl.neighbours[2] = blockForCoordinates(coords);
			coords.y = bl.y-1; bl.neighbours[3] = blockForCoordinates(coords);
			coords.y = bl.y; coords.z = bl.z+1; bl.neighbours[4] = blockForCoordinates(coords);
			coords.z = bl.z-1; bl.neighbours[5] = blockForCoordinates(coords);

			// disable outer blocks
			bl.disabled = bl.isBoundaryBlock;
			if (!bl.checkValidity())
				invalidPathsCount++;
			if (bl.type == Block.BlockType.Path) pathCounts++;
			else if (bl.type == Block.BlockType.Entrance) entrancesCount++;
			else if (bl.type == Block.BlockType.Exit) exitsCount++;

			blocksCount++;
		}

		// update status images
		if (blocksCount < 2 || invalidPathsCount > 0 || entrancesCount < 1 || exitsCount < 1)
		{
			uiStatusImage.sprite = statusInvalid;
			checkMovesLimit();
		}
		else {
			uiStatusImage.sprite = statusValid;
			OnLevelComplete();
        }
	}

	/// <summary>
	/// Grid-coordinate center: size 3 gives (1,1,1) and size 2 gives (0.5,0.5,0.5), between blocks.
	/// </summary>
	public Vector3 cubeCoordinateCenter() {
		//center block
		var layerCenter = (cubeSize-1)/ 2f;
		return new Vector3(layerCenter, layerCenter, layerCenter);
	}

	/// <summary>
	/// Grid center scaled by blockLength; size 2 with length 4 gives (2,2,2), the same point
	/// populate aims the camera at.
	/// </summary>
	public Vector3 cubeWorldCenter() {
		var layerCenter = (cubeSize-1)/ 2f;
		return new Vector3(layerCenter * blockLength, layerCenter * blockLength, layerCenter * blockLength);
	}

	/// <summary>
	/// Reparents every inner block sharing bl's coordinate on the axis under bl's transform, so
	/// rotating bl carries the whole layer. Boundary blocks are skipped and stay put. Non-layer
	/// blocks get BlockStateCount as their selection state.
	/// </summary>
	public void attachBlocks(Block bl, Block.BlockAxis axis) {
		bl.removeAttachedBlocks();
		foreach(var b in _blocks) {
			if (b.isBoundaryBlock) continue;
			var on = false;
			switch (axis) {
			case Block.BlockAxis.X:
				if (b.x == bl.x) {
					b.transform.parent = bl.transform;
					on = true;
				}
				break;
			case Block.BlockAxis.Y:
				if (b.y == bl.y) {
					b.transform.parent = bl.transform;
					on = true;
	            }
				break;
			case Block.BlockAxis.Z:
				if (b.z == bl.z) {
					b.transform.parent = bl.transform;
					on = true;
				}
				break;
			}
			b.selectionState = on ? Block.BlockState.Rotate : Block.BlockState.BlockStateCount;
		}
	}

	public void setBlockSelectionStates(Block.BlockState st) {
		foreach(var b in _blocks)
			b.selectionState = st;
	}

	public void refreshBlocks() {
		foreach(var b in _blocks)
			b.refreshState();
	}

	/// <summary>
	/// On shows the inner blocks plus any boundary entrances or exits, while off hides every block.
	/// In edit mode the editor is told about each block.
	/// </summary>
	public void toggleBlocks(bool on) {
		foreach(Block b in _blocks) {
			if (on) {
				b.gameObject.SetActive(!b.isBoundaryBlock || b.type == Block.BlockType.Entrance || b.type == Block.BlockType.Exit);
			}
			else b.gameObject.SetActive(false);
			if (isEditMode()) editor.onBlockToggled(b, on);
		}
	}

	/// <summary>
	/// Hides everything, then shows the block and its six face neighbours, skipping the null slots.
	/// </summary>
	public void showOnlyNeighbourBlocks(Block bl) {
		toggleBlocks(false);
		foreach(Block b in neighbourBlocks(bl)) {
			if (b) {
				b.gameObject.SetActive(true);
				if (isEditMode()) editor.onNeighbourBlockHighlighted(b);	
			}
		}
	}

	/// <summary>
	/// Slot 0 is the block at bl's own coordinates, and slots 1-6 follow the same face order as
	/// updateConnections.
	/// </summary>
	Block[] neighbourBlocks(Block bl) {
		Block[] ngh = new Block[7];
		Block b = blockForCoordinates(bl.x,bl.y,bl.z);
		ngh[0] = b;
		b = blockForCoordinates(bl.x+1,bl.y,bl.z); ngh[1] = b;
		b = blockForCoordinates(bl.x-1,bl.y,bl.z); ngh[2] = b;
		b = blockForCoordinates(bl.x,bl.y+1,bl.z); ngh[3] = b;
		b = blockForCoordinates(bl.x,bl.y-1,bl.z); ngh[4] = b;
		b = blockForCoordinates(bl.x,bl.y,bl.z+1); ngh[5] = b;
		b = blockForCoordinates(bl.x,bl.y,bl.z-1); ngh[6] = b;
		return ngh;
	}

	public void highlightBlock(Block bl) {
		foreach(var b in _blocks) {
			b.highlighted = false;
		}
		bl.highlighted = true ;
	}

	/// <summary>
	/// The camera is locked for the drag only while input is live. The result allows the drag in
	/// play mode with live input, or while the editor records a shuffle.
	/// </summary>
	public bool dragging(bool on = true) {
		_isDragging = on;
		if (!userInputMuted)
			cam.isFixed = on;
		return (!userInputMuted && !isEditMode())  || editor.isRecordingShuffle;
	}

	/// <summary>
	/// Leaving edit mode reloads from data, discarding the in-game cube state.
	/// </summary>
	public void toggleEditMode() {
		editor.isActivated = !editor.isActivated;
		if (!editor.isActivated)
			reload();
		else {
			pause(false);
			hideLevelStats();
			cam.isFixed = false;
		}
	}
	
	public bool isEditMode() { return editor.isActivated; }

	public void onBlockSelected(Block bl) {
		editor.onBlockSelected(bl);
	}

	/// <summary>
	/// Input is restored before the move is counted, and a move is counted only if the layer
	/// changed position. updateConnections runs last and may trigger completion or hit the moves
	/// limit.
	/// </summary>
	public void onBlockReleased(Block bl) {
		editor.onBlockReleased(bl);
		guide.onBlockReleased(bl);
		toggleBlocks(true);
		dragging(false);

		if (bl.didChangePosition()) {
			audioSounds.PlayOneShot(soundBlockSnapped);
			moveCount++;
			updateUI();
			recordStep(bl);
		}
		updateConnections();
	}

	public void onBlockEntered(Block bl) {
		editor.onBlockEntered(bl);
	}

	public void onBlockExited(Block bl) {
		editor.onBlockExited(bl);
	}

	/// <summary>
	/// Returns false when the limit is reached: with a limit of 8, eight moves count as over and
	/// movesLeft shows 0. When over, the moves menu shows and pauses the game; when not over, it is
	/// hidden without unpausing. Completion or edit mode returns true at once.
	/// </summary>
	bool checkMovesLimit() {
		if (isComplete || isEditMode())
			return true;
		var limit = getMovesLimit() + movesLimitExtended;
		var over = data.movesLimitOn && moveCount >= limit;
		
		movesLimitIndicator.movesLeft = limit - moveCount;
		movesLimitIndicator.gameObject.SetActive(data.movesLimitOn);
		
		if (!GetComponent<PuzzleSolver>().activate && !trainingMode) {
			showMovesInfo(over, over);
		}
		return !over;
	}

	/// <summary>
	/// With autoPause false the pause flag is left alone.
	/// </summary>
	void showMovesInfo(bool on, bool autoPause) {
		if (autoPause)
			_isPaused = on;
		HUD.SetActive(!on);
		movesInfoMenu.SetActive(on);
	}

	/// <summary>
	/// Update calls this every unpaused frame, so all labels are rewritten each time. The moves
	/// indicator is active only while moves are strictly below the minimum, and its counter shows
	/// only for more than one unit.
	/// </summary>
	public void updateUI() {
		HUD.SetActive(!isEditMode() && !isPaused && !trainingMode);
		labelLevel.text = getShortName();
		labelMoves.text = __.l("TERM_MOVES")+": "+moveCount;
		
		labelLevelTime.text = ""+levelTimeAsString();
		buttonSolution.image.sprite = unlockedSolution() ? spriteSolutionUnlocked : spriteSolution;

		if (hasRewardForCompletion) {
			rewardCompletionIndicator.activate = true;
			rewardCompletionIndicator.greyedOut = !uncollectedRewardForCompletion();
			rewardCompletionIndicator.text = "+"+data.rewardCompletion.units+" ";
			rewardCompletionIndicator.rewardIcon.sprite = Game.get().collectableOfType(data.rewardCompletion.type).icon;
		}
		else {
			rewardCompletionIndicator.setHidden();
		}

		if (hasRewardForMoves) {
			rewardMovesIndicator.activate = canEarnMovesBonus();
			rewardMovesIndicator.greyedOut = !uncollectedRewardForMoves();
			rewardMovesIndicator.text = ""+minMovesCount+" "+__.l("TERM_MOVES");
			rewardMovesIndicator.counter = rewardForMoves.units > 1 ? ""+rewardForMoves.units : "";
			rewardMovesIndicator.rewardIcon.sprite = Game.get().collectableOfType(data.rewardMoves.type).icon;
		}
		else {
			rewardMovesIndicator.setHidden();
		}
		

		// The music and sound labels are refreshed only while the pause menu is open.
		if (pauseMenu.activeSelf) {
			var labelText = __.l("TERM_MUSIC")+" "+(_musicOn?__.l("TERM_ON"):__.l("TERM_OFF"));
			buttonToggleMusic.GetComponentInChildren<Text>().text = labelText;
			labelText = __.l("TERM_SOUNDS")+" "+(_soundsOn?__.l("TERM_ON"):__.l("TERM_OFF"));
			buttonToggleSounds.GetComponentInChildren<Text>().text = labelText;
		}
		buttonUndoStep.gameObject.SetActive(null != _lastStep);
	}

	/// <summary>
	/// 3725 s gives "01:02:05" and 125 s gives "02:05"; the integer divisions already round down.
	/// </summary>
	public string levelTimeAsString() {
		var time = (int)levelTime;
		string t = string.Empty;
		if (time / 3600 >= 1)
		{
			t = string.Format("{0:00}:{1:00}:{2:00}",
	                      Mathf.Floor(time/3600),
	                      Mathf.Floor(time/60)%60,
	                      Mathf.Floor(time)%60
        	             );//giving format up to hrs and minutes
		}
		else
		{
			t = string.Format("{0:00}:{1:00}",
	                      Mathf.Floor(time/60)%60,
	                      Mathf.Floor(time)%60
        	             );//giving format max up to minutes
		}
		return t;
	}

	void Update() {
		asyncWorldUpdate();
		// The timer advances only while unpaused; levelStartTime is not used here.
		if (!_isPaused) {
			levelTime += Time.deltaTime;
			updateUI();
		}
		else {
			HUD.SetActive(false);
		}

	}

	/* serialize the cube state into the level data */
	public void save() {
		serialize();
	}

	protected LevelData serialize() {
		var uid = data.UID;
		Debug.Log ("Saving level: "+uid);
		List <Block.BlockData> arr = new List<Block.BlockData>();
		foreach(Block bl in _blocks) {
			if (!bl.isEmpty()) {
				arr.Add(bl.serialize());
			}	
		}
		data.blocks = arr.ToArray();
		return data;
	}

	/// <summary>
	/// Returns a new LevelData holding only the blocks and leaves data untouched; its UID is
	/// generated when first read.
	/// </summary>
	public LevelData getSerialized() {
		LevelData clone = new LevelData();
		List <Block.BlockData> arr = new List<Block.BlockData>();
		foreach(Block bl in _blocks) {
			if (!bl.isEmpty()) {
				arr.Add(bl.serialize());
			}
		}
		clone.blocks = arr.ToArray();
		return clone;
	}

	/*****      ACTIONS    *****/
	public bool isPaused {
		get { return _isPaused; }
		set {
			_isPaused = value;
			if (value) pause();
			else resume();
		}
	}

	/// <summary>
	/// Completion, hints and edit mode call this with showMenu false.
	/// </summary>
	public void pause(bool showMenu = true) {
		_isPaused = true;
		cam.isFixed = true;
		HUD.SetActive(false);
		GetComponent<MusicPlayer>().paused = true;
		audioSounds.Pause();
		if (showMenu && pauseMenu) {
			pauseMenu.SetActive(true);
			updateUI();
		}
	}

	/// <summary>
	/// Resets timeScale and re-checks the moves limit, which can pause again through the moves
	/// menu.
	/// </summary>
	public void resume() {
		_isPaused = false;
		Time.timeScale = 1;
		cam.isFixed = false;
		HUD.SetActive(true);
		hintsMenu.SetActive(false);
        buttonResumeLevel.gameObject.SetActive(false);
		checkMovesLimit();
		GetComponent<MusicPlayer>().paused = false;
		if (audioSounds.enabled) audioSounds.Play();
		if (pauseMenu) {
			pauseMenu.SetActive(false);
			
		}
	}

	public void togglePause() {
		isPaused = !isPaused;
	}
	public void togglePauseOn(bool on) {
		isPaused = on;
	}

	/// <summary>
	/// load keeps restartCounter for the same UID, so repeated restarts accumulate.
	/// </summary>
	public void restart() {
		load(data);
		restartCounter++;
	}

	/// <summary>
	/// Sends the Level_Played end event before switching to the "Menu" scene.
	/// </summary>
	public void quit() {
		HUD.SetActive(false);
		guide.toggleOn(false);
		Time.timeScale = 1;
		logLevelEvent(Game.TrackedEvents.Level_Played, false);
		Application.LoadLevel("Menu");
	}

	/// <summary>
	/// Replays the stored step backward with a 0.6 s animation and mutes input; with _lastStep
	/// cleared, a second undo does nothing until a new move is recorded.
	/// </summary>
	public void undoLastStep() {
		if (null != _lastStep) {
			_isUndoingStep = true;
			userInputMuted = true;
            performShuffleStep(_lastStep, false, true, 0.6f);
            _lastStep = null;
		}
	}

	/* save the last player move */
	void recordStep(Block bl) {
		if (_isUndoingStep) {
			_isUndoingStep = false;
			moveCount = Mathf.Max (0, moveCount-2);
			userInputMuted = false;
			checkMovesLimit();
			updateUI();
			return;
		}
		if (null == _lastStep) {
			_lastStep = new ShuffleData();
		}
        _lastStep.axis = bl.activeAxis;
        _lastStep.index = bl.getIndexOfAxis(bl.activeAxis);
        _lastStep.degrees = bl.lastRotationAngle;
    }

    /// <summary>
    /// On a completed video, the granted moves raise the limit, undo is cleared, and
    /// showMovesInfo(false, true) closes the moves menu and unpauses. Otherwise only a hint is
    /// shown.
    /// </summary>
    public void upgradeMoves(int count) {
        Game.get().showHint(__.l("MSG_LOADING_VIDEO"), 2.5f);
        AdManager.showRewardedVideo("UpgradeMoves", (completed, userCanceled) => {
            if (completed) {
    			movesLimitExtended += count; // add a few more moves
    			_lastStep = null;
    			checkMovesLimit();
    			updateUI();
    			showMovesInfo(false, true);
                Game.get().logAnalyticsEventParams(Game.TrackedEvents.Moves_Upgraded);
            } else {
                // Something went wrong
                Game.get().showHint(__.l("MSG_REWARDEDVIDEO_NOTAVAILABLE"), 3);
            }
        }, true);
        AdManager.checkInternetConnection(1.5f);
    }

	/// <summary>
	/// Pauses without the menu. If the solution is available the solver starts; otherwise the price
	/// menu is shown.
	/// </summary>
	public void showHints() {
		pause(false);
		
		if (unlockedSolution()) {
			GetComponent<PuzzleSolver>().activate = true;
		}
		else {
			labelSolutionPrice.text = ""+data.solutionPrice;
			hintsMenu.SetActive(true);
		}
	}

	/// <summary>
	/// Deducts the price in coins, sets the per-level flag and updates the player through Game.
	/// With too few coins it opens the upgrades window, passing 0 or 1 depending on the client
	/// version. If already unlocked, it just starts the solver.
	/// </summary>
	public void unlockSolution() {
		if (!unlockedSolution()) {
			var coins = Game.get().player.inventory.getItem(Items.Coins).units;
			Debug.Log("Gold available: "+coins);
			Debug.Log("Price: "+data.solutionPrice);
			if (coins >= data.solutionPrice) {

				Game.get().player.inventory.removeItemUnits(Items.Coins, data.solutionPrice);
				data.playerStats.unlockedSolution = true;
				Game.get().updatePlayer();
				if (null != soundSolutionUnlocked)
					audioSounds.PlayOneShot(soundSolutionUnlocked);
				hintsMenu.SetActive(false);
				GetComponent<PuzzleSolver>().activate = true;
				updateUI();
            }
            else {
				InventoryMenu.openModalUpgradesWindow(GameManager.isVersionGreaterOrEqual(GameManager.ClientVersion.Standard) ? 0 : 1);
				Game.get().showHint(__.l("MSG_INSUFFICIENT_FUNDS"), 5);
            }
		}
		else {
			hintsMenu.SetActive(false);
			GetComponent<PuzzleSolver>().activate = true;
		}
	}
	/* music and sound fx */
	bool _musicOn;
	/// <summary>
	/// Mirrors the value into Game and the MusicPlayer; Start reads it back from Game.
	/// </summary>
	public bool musicOn {
		get { return _musicOn; }
		set {Game.get().musicOn = _musicOn = value;
			var player = GetComponent<MusicPlayer>();
			player.on = _musicOn;
			updateUI();
		}
	}

	bool _soundsOn;
	public bool soundsOn {
		get { return _soundsOn; }
		// Disables or enables the sound source and pauses whatever it was playing.
		set {Game.get().soundsOn = _soundsOn = value;
			audioSounds.enabled = value;
			audioSounds.Pause();
			updateUI();
		}
	}

	public AudioSource audioSounds;
	public AudioSource audioMusic;
	public AudioClip soundBlockSnapped;
	public AudioClip soundBlockConnected;
	public AudioClip soundLevelCompleted;
	public AudioClip soundSolutionUnlocked;

	public void toggleMusic() {
		musicOn = !musicOn;
	}
	public void toggleSoundFx() {
		soundsOn = !soundsOn;
	}

	/// <summary>
	/// Draws a unit cube at the world center in the scene view.
	/// </summary>
	void OnDrawGizmos() {
		Gizmos.DrawCube(cubeWorldCenter(), Vector3.one);
	}

	#region SERIALIZABLE_CLASSES

	/// <summary>
	/// The NonSerialized fields are runtime-only and filled at load. Clone sets shuffle before
	/// movesLimit because object initializers assign in listed order, so the clamp sees the
	/// shuffle.
	/// </summary>
	[Serializable]
	public class LevelData {
		public bool enabled = true;
		public int size = 2;
		public string name = "Level";
		public int campaign;
		[NonSerialized]
		public int indexInCampaign;
		public int index;
		public Block.BlockData[] blocks = new Block.BlockData[0];
		public Level.ShuffleData[] shuffle;
		public string textIntro;
		public int solutionPrice = 200;
		public ItemData rewardCompletion;
		public ItemData rewardMoves;
		/// <summary>
		/// Public backing field; writes that bypass the movesLimit property skip the clamp.
		/// </summary>
		public int _movesLimit;
		public int movesLimit {
			get { return _movesLimit; }
			// Clamped to the shuffle length: with 6 shuffle steps, setting 4 stores 6.
			set {
				var shufLen = shuffle!=null ? shuffle.Length : 0;
				_movesLimit = Mathf.Max(shufLen, value);
			}
		}
		public bool movesLimitOn;

		[NonSerialized]
		public LevelStatsData playerStats;
		[NonSerialized]
		public Campaign.CampaignData campaignData;
		[NonSerialized]
		public bool unlocked;

		protected int _UID;
		/// <summary>
		/// Generated on first read while 0, so reading UID can change the data.
		/// </summary>
		public int UID {
			get {
				if (_UID == 0) {
					_UID = _generateUID();
				}
				return _UID;
			}
		}

		/// <summary>
		/// Seconds since the Unix epoch, raised until no level in Game.levelsData uses it; if t and
		/// t+1 are taken, the result is t+2.
		/// </summary>
		private int _generateUID() {
			int id = (Int32) (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
			while (Game.get().levelsData.Exists(l => l._UID == id)) id++;
			return id;
		}

		/// <summary>
		/// Shallow copy: the blocks, shuffle and reward objects are shared. playerStats, unlocked
		/// and indexInCampaign are not copied, and reading this.UID may generate one.
		/// </summary>
		public LevelData Clone() {
			return new LevelData() {
				_UID = this.UID,
				enabled = this.enabled,
				name = this.name,
				campaign = this.campaign,
				index = this.index,
				size = this.size,
				blocks = this.blocks,
				shuffle = this.shuffle,
				textIntro = this.textIntro,
				rewardCompletion = this.rewardCompletion,
				rewardMoves = this.rewardMoves,
				solutionPrice = this.solutionPrice,
				movesLimit = this.movesLimit,
				movesLimitOn = this.movesLimitOn,
				campaignData = this.campaignData
			};
		}

		/// <summary>
		/// UID 42 with key "intro" gives "LEVEL_42_INTRO".
		/// </summary>
		public string fieldKey(string key) {
			return "LEVEL_"+this.UID+"_"+key.ToUpper();
		}

		/// <summary>
		/// A null lang means the current language, used as table "levels_" plus the language code.
		/// </summary>
		public string this[string key, string lang = null] {
			get { return localizedField(key, lang); }
			set { setLocalizedField(key, value, lang); }
		}
		public string localizedField(string key, string lang) {
			lang = "levels_"+(null == lang ? TextManager.get().currentLanguage : lang);
			return __.l(fieldKey(key), lang, string.Empty);
		}
		public void setLocalizedField(string key, string text, string lang) {
			lang = "levels_"+(null == lang ? TextManager.get().currentLanguage : lang);
			// The language is saved only when SetText returns true.
			if (TextManager.get().SetText(fieldKey(key), text, lang)) {
			    TextManager.get().SaveLanguage(lang);
		    }
		}
	}
	
	/// <summary>
	/// Best values start at 10000 and worst at 0, so the first Min and Max in updatePlayerStats
	/// replace them.
	/// </summary>
	[Serializable]
	public class LevelStatsData {
		public int level;
		public bool unlocked;
		public bool completed;
		public bool skipped;
		public int worstMoves;
		public float worstTime;
		public int bestMoves = 10000;
		public float bestTime = 10000;
		public bool bonusMoves;
		public int attempts;
		public bool unlockedSolution;

		public string ToString() {
			return "Level: "+level+"-- Unlocked: "+unlocked+"-- Best Time: "+bestTime;
		}
	}

    #endregion
}
