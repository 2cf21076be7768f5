/*
 * Runs an in-game level editor over the game's shared level list. Activating it loads the level at
 * the current index. The editor keeps the passed entry as originalLevelData and edits a clone in
 * levelData, which every setter changes and updateUI copies into the widgets. Blocks are joined by
 * pressing one, dragging onto another and releasing. Saving writes the clone back into the game's
 * list at its index, persists the list and reloads from it, so the saved copy becomes the new
 * original.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class LevelEditor : MonoBehaviour {
	[HideInInspector]
	public Level level;

	/** BOUNDARY SECTION **/
	public int maxCubeSize = 8;
	public bool showWorldBoundary = false;

	/** CONNECTION SECTION **/
	private Block selected1;
	/// <summary>
	/// selected1 is the block where the press began and selected2 the block the pointer is
	/// currently over; a connection between them is made on release.
	/// </summary>
	private Block selected2;

	/** EDITOR UI SECTION **/
	private bool _isActive = false;
	/// <summary>
	/// Turning the editor on reloads the level from its stored data, dropping any in-play state.
	/// The HUD and guide are hidden while editing and shown again when it is turned off.
	/// </summary>
	public bool isActivated {
		get {
			return _isActive;
		}
		set {
			_isActive = value;
			if(value) {
				loadLevelByIndex(level.index);
			}

			level.HUD.SetActive(! value);
			level.guide.gameObject.SetActive(! value);
		}
	}

	/// <summary>
	/// Names and intros are read and written under this language key, so edits land in one
	/// localization file whatever language is active.
	/// </summary>
	private string localizationFile {
		get {
			return TextManager.get().languageFallback; // file is always saved in eng
		}
	}
	/// <summary>
	/// Cleared while the delete confirmation or rewards panel is open, so block presses and
	/// releases are ignored behind those panels.
	/// </summary>
	private bool _enableEdit = true;

	/** SHUFFLE SECTION **/
	public bool isRecordingShuffle = false;
	/// <summary>
	/// Holds one entry per block move that changed position while recording; it becomes
	/// levelData.shuffle when recording stops.
	/// </summary>
	private List<Level.ShuffleData> shuffleRecord = new List<Level.ShuffleData>();

	/** UI SECTION **/
	private bool showLevelList = false;
	public InputField inputLevelName;
	[Multiline]
	public InputField inputGuideIntro;
	public Slider inputLevelSize;
	public Slider inputCampaignId;

	public Text labelLevelUID;
	public Text labelLevelID;
	public Text labelLevelSize;
	public Text labelCampaignId;
	public Button buttonRecordShuffle;
	public Text labelMinMoves;
	public Text labelMovesLimit;
	public Toggle toggleLevelEnabled;
	public Toggle toggleMovesLimit;
	public Button buttonRewardCompletion;
	public Button buttonRewardMoves;
	public Text labelRewardCompletionUnits;
	public Text labelRewardMovesUnits;
	public Text labelSolutionPriceUnits;

	public GameObject panel;
	public GameObject levelsPanel;
	public GameObject levelList;
	public GameObject deleteConfirmPanel;
	public GameObject rewardsPanel;
	public GameObject levelListEntry;
	public Color[] colorsCampaigns;
	public Color colorDisabled;

	void Start() {
		deleteConfirmPanel.SetActive(false);
		rewardsPanel.SetActive(false);
	}

	/** DATA/RESOURCE MANANGEMENT SECTION **/
	Level.LevelData originalLevelData;
	[HideInInspector]
	public Level.LevelData levelData;
	private bool altOptionOn = false;

	/// <summary>
	/// Positions in Game.get().collectables of the current reward types, used as cursors when
	/// cycling reward items.
	/// </summary>
	private int _activeCompletionReward = 0;
	private int _activeMovesReward = 0;

	/// <summary>
	/// Finds the position of each reward's type in the collectables array, so reward at type in
	/// slot 2 gives index 2. A null reward or a type not in the array leaves that cursor at its
	/// previous value.
	/// </summary>
	private void updateInternals() {
		int idx = 0;
		foreach(Game.CollectableItem item in Game.get().collectables) {
			if(levelData.rewardCompletion != null && levelData.rewardCompletion.type == item.type) {
				_activeCompletionReward = idx;
			}
			if(levelData.rewardMoves != null && levelData.rewardMoves.type == item.type) {
				_activeMovesReward = idx;
			}
			idx++;
		}
	}

	void Update() {
		panel.SetActive(isActivated);
		levelsPanel.SetActive(showLevelList);

		// Left Alt acts as a modifier for the reward, unit and price handlers below.
		altOptionOn = Input.GetKey(KeyCode.LeftAlt);
	}

	protected void updateUI(bool updateList = false) {
		level.guide.gameObject.SetActive(false); // no internal blocks should be visible

		if(levelData != null) {
			toggleLevelEnabled.isOn = levelData.enabled;
			labelLevelUID.text = "ID: " + levelData.UID;
			// Index is zero-based and shown one-based: index 0 reads "Level 1".
			labelLevelID.text = "Level " + (levelData.index+1);
			inputLevelName.text = levelData["name", localizationFile];
			inputGuideIntro.text = levelData["intro", localizationFile];

			inputLevelSize.maxValue = maxCubeSize;
			inputLevelSize.value = levelData.size;
			labelLevelSize.text = "Cube Size: " + levelData.size;

			inputCampaignId.maxValue = Game.get().campaigns.Length - 1;
			inputCampaignId.value = levelData.campaign;
			labelCampaignId.text = "Campaign: " + levelData.campaign;

			// Minimum moves shown is the number of recorded shuffle steps, 0 when there is no
			// shuffle.
			labelMinMoves.text = "" + (levelData.shuffle != null ? levelData.shuffle.Length : 0);
			labelMovesLimit.text = "" + levelData.movesLimit;
			toggleMovesLimit.isOn = levelData.movesLimitOn;

			buttonRecordShuffle.image.color = isRecordingShuffle ? Color.red : Color.grey;
			labelSolutionPriceUnits.text = "" + levelData.solutionPrice;

			// A missing reward shows 0 units with a default item icon.
			if(levelData.rewardCompletion != null) {
				labelRewardCompletionUnits.text = "" + levelData.rewardCompletion.units;
				buttonRewardCompletion.image.sprite = Game.get().collectableOfType(levelData.rewardCompletion.type).icon;
			} else {
				labelRewardCompletionUnits.text = "0";
				buttonRewardCompletion.image.sprite = Game.get().collectableOfType(Items.Coins).icon;
			}
			if(levelData.rewardMoves != null) {
				labelRewardMovesUnits.text = "" + levelData.rewardMoves.units;
				buttonRewardMoves.image.sprite = Game.get().collectableOfType(levelData.rewardMoves.type).icon;
			} else {
				labelRewardMovesUnits.text = "0";
				buttonRewardMoves.image.sprite = Game.get().collectableOfType(Items.RewardLevel1).icon;
			}
		}

		if(updateList) {
			foreach(Transform child in levelList.transform) {
				Destroy(child.gameObject);
			}
			foreach(Level.LevelData l in Game.get().levelsData) {
				GameObject go = Instantiate(levelListEntry) as GameObject;
				EditorLevelEntry e = go.GetComponent<EditorLevelEntry>();
				e.levelIndex = l.index;
				e.listener = this.gameObject;
				// Colour is picked by campaign modulo the palette size: campaign 5 with 3 colours
				// uses colorsCampaigns[2]; disabled levels use colorDisabled.
				e.color =  l.enabled ? colorsCampaigns[l.campaign % colorsCampaigns.Length] : colorDisabled;
				go.transform.SetParent(levelList.transform);
				// Scale is reset after parenting because SetParent keeps world scale by default,
				// which would leave the entry scaled by the container.
				go.transform.localScale = Vector3.one;
			}
		}
	}
	public void toggleLevelsList() {
		showLevelList = !showLevelList;
		if(showLevelList) {
			updateUI(true);
		}
	}
	/// <summary>
	/// Rejects a pair only when both blocks sit at or above cubeSize in y. With cubeSize 3, y 3 and
	/// y 4 are rejected while y 2 and y 5 pass.
	/// </summary>
	bool isValidConnection(Block bl1, Block bl2) {
		if(bl1.y >= level.cubeSize && bl2.y >= level.cubeSize) {
			return false;
		}
		return true;
	}
	public void toggleBoundary() {
		showWorldBoundary = ! showWorldBoundary;
		level.refreshBlocks();
	}
	/// <summary>
	/// A press locks the camera. Outside shuffle recording it also starts a connection: the block
	/// is highlighted and only its neighbours are shown.
	/// </summary>
	public void onBlockSelected(Block bl) {
		if( ! isActivated || ! _enableEdit) return;
		level.cam.isFixed = true;
		if( ! isRecordingShuffle) {
			bl.highlighted = true;
			selected1 = bl;
			selected2 = null;
			level.showOnlyNeighbourBlocks(bl);
		}
	}
	/// <summary>
	/// While recording, a release records the move instead of connecting. Otherwise it clears
	/// highlights, connects the pair if valid and frees the camera.
	/// </summary>
	public void onBlockReleased(Block bl) {
		if( ! isActivated || ! _enableEdit) return;

		if(isRecordingShuffle) {
			recordShuffleStep(bl);
			return;
		}

		selected1.highlighted = false;
		if(selected1 && selected2) {
			selected2.highlighted = false;
			if(isValidConnection(selected1, selected2)) {
				selected1.connectTo(selected2);
			}
		}
		selected1 = null;
		selected2 = null;
		level.cam.isFixed = false;
	}
	public void onBlockEntered(Block bl) {
		if( ! isActivated) return;
		// Hovering the pressed block itself is ignored; hovering another replaces the previous
		// target and moves the highlight.
		if(selected1 != null && bl != selected1) {
			if(selected2) {
				selected2.highlighted = false;
			}
			selected2 = bl;
			selected2.highlighted = true;
		}
	}
	public void onBlockExited(Block bl) {
		if( ! isActivated) return;
		// Only clears the target if the pointer leaves that same block, so leaving an unrelated
		// block keeps the selection.
		if(selected1 != null && selected2 == bl) {
			selected2.highlighted = false;
			selected2 = null;
		}
	}
	/// <summary>
	/// When a block is shown again its full collider is restored, and its selectable state is
	/// recomputed.
	/// </summary>
	public void onBlockToggled(Block bl, bool on) {
		if(on) {
			bl.GetComponent<BoxCollider>().size = bl.boxSize;
			bl.disabled = ! isSelectableBlock(bl);
		}
	}
	public void onNeighbourBlockHighlighted(Block bl) {
		// Neighbours offered during a drag get a half-size collider and are enabled whatever their
		// type.
		bl.GetComponent<BoxCollider>().size = 0.5f * bl.boxSize;
		bl.disabled = false;
	}
	/// <summary>
	/// saveChanges returns early while recording, so it runs before the flag is raised on start and
	/// after it is cleared on stop. Starting saves edits, reloads the saved state, clears the
	/// record and enables every block. Stopping stores the moves as the shuffle and saves without
	/// level.save(), so shuffled block positions are not written back.
	/// </summary>
	public void recordShuffle() {
		if( ! isRecordingShuffle) {
			saveChanges(true);
		}

		isRecordingShuffle = ! isRecordingShuffle;
		if(isRecordingShuffle) {
			revert();
			shuffleRecord.Clear();
			enableAllBlocks();
		} else {
			levelData.shuffle = shuffleRecord.ToArray();
			levelData.movesLimit = levelData.movesLimit; // same -> trigger setting shuffle as minimum moves
			shuffleRecord.Clear();
			saveChanges(false);
			updateCube();
		}
	}
	private void recordShuffleStep(Block bl) {
		// Only moves that changed position are stored, as the axis, the block's index along that
		// axis and the angle turned.
		if(bl.didChangePosition()) {
			// record state
			Level.ShuffleData shuffleData = new Level.ShuffleData();
			shuffleData.axis = bl.activeAxis;
			shuffleData.index = bl.getIndexOfAxis(bl.activeAxis);
			shuffleData.degrees = bl.lastRotationAngle;
			shuffleRecord.Add(shuffleData);
		}
	}
	private void updateCube() {
		foreach(Block bl in level.Blocks) {
			bl.disabled = ! isSelectableBlock(bl);
		}
	}
	private void enableAllBlocks() {
		foreach(Block bl in level.Blocks) {
			bl.disabled = false;
		}
	}
	private bool isSelectableBlock(Block bl) {
		// With no paths every block is selectable; otherwise Empty blocks are not.
		return level.pathCounts == 0 || ! (Block.BlockType.Empty == bl.type);
	}
	public void toggleRewardsPanel() {
		rewardsPanel.SetActive(! rewardsPanel.activeSelf);
		// Editing stays off for as long as the rewards panel is open.
		_enableEdit = ! rewardsPanel.activeSelf;
	}
	/// <summary>
	/// Wraps idx by the collectable count and returns the wrapped value: with 5 items, 5 becomes 0.
	/// </summary>
	private int getCollectableItem(int idx, out Game.CollectableItem item) {
		Game.CollectableItem[] items = Game.get().collectables;
		idx %= items.Length;
		item = items[idx];
		return idx;
	}
	public void enableLevel(bool on) {
		levelData.enabled = on;
		updateUI(true);
	}
	public void changeRewardCompletion() {
		changeRewardCompletionUnits(0); // reward item changed -> reset units
		Game.CollectableItem item;
		// Alt steps backwards, but the clamp at 0 means stepping back from the first item stays on
		// it rather than wrapping.
		int next = Mathf.Max(0, _activeCompletionReward + (altOptionOn ? -1 : 1));
		_activeCompletionReward = getCollectableItem(next, out item);
		levelData.rewardCompletion.type = item.type;
		updateUI(false);
	}
	public void changeRewardMoves() {
		changeRewardMovesUnits(0); // reward item changed -> reset units
		Game.CollectableItem item;
		int next = Mathf.Max(0, _activeMovesReward + (altOptionOn ? -1 : 1));
		_activeMovesReward = getCollectableItem(next, out item);
		levelData.rewardMoves.type = item.type;
		updateUI(false);
	}
	/// <summary>
	/// Creates a Coins reward if none exists. Coin steps are scaled: add 1 gives +100, or +10 with
	/// Alt. The total is floored at 0, so 50 units minus one step gives 0.
	/// </summary>
	public void changeRewardCompletionUnits(int add) {
		if(levelData.rewardCompletion == null) {
			levelData.rewardCompletion = new ItemData();
			levelData.rewardCompletion.type = Items.Coins;
		}
		if(levelData.rewardCompletion.type == Items.Coins) {
			if(altOptionOn) {
				add *= 10;
			} else {
				add *= 100;
			}
		}
		levelData.rewardCompletion.units = Mathf.Max(0, levelData.rewardCompletion.units + add);
		updateUI(false);
	}
	public void changeRewardMovesUnits(int add) {
		if(levelData.rewardMoves == null) {
			levelData.rewardMoves = new ItemData();
			levelData.rewardMoves.type = Items.RewardLevel1;
		}
		levelData.rewardMoves.units = Mathf.Max(0, levelData.rewardMoves.units + add);
		updateUI(false);
	}
	public void changeSolutionPriceUnits(int add) {
		if(altOptionOn) {
			// With Alt the step becomes ±1000 whatever its size; the result is floored at 0.
			add = add < 0 ? -1000 : 1000; // faster change
		}
		levelData.solutionPrice = Mathf.Max(0, levelData.solutionPrice + add);
		updateUI(false);
	}
	public void toggleMovesLimitOn(bool on) {
		levelData.movesLimitOn = on;
		updateUI(false);
	}
	public void changeMovesLimit(int step) {
		levelData.movesLimit += step;
		updateUI(false);
	}
	public void setMovesLimit(int count) {
		levelData.movesLimit = count;
		updateUI(false);
	}
	public void changeLevelName(string name) {
		levelData.name = name;
		// The name is kept on the data and in its localization entry so both stay in step.
		levelData["name", localizationFile] = name;
	}
	public void changeIntroText(string txt) {
		levelData.textIntro = txt;
		levelData["intro", localizationFile] = txt;
	}
	public void changeLevelSize(float size) {
		// The slider value is truncated to an int, then the level geometry is rebuilt.
		levelData.size = (int)size;
		updateLevel();
	}
	public void changeCampaignId(float id) {
		levelData.campaign = (int)id;
		updateUI(false);
	}
	public void loadLevelByIndex(int idx) {
		Level.LevelData data = Game.get().levelsData[idx];
		loadLevel(data);
	}

	/** BUTTON CALLBACK SECTION **/
	public void loadLevel(Level.LevelData data) {
		// The caller's entry is kept by reference and the clone is edited, so revert can reload
		// the untouched entry. Scene, reward cursors, selectability and widgets are then refreshed
		// from the clone.
		originalLevelData = data;
		levelData = data.Clone();
		level.load(levelData);
		updateInternals();
		updateCube();
		updateUI(false);
	}
	public void createLevel() {
		Level.LevelData data = new Level.LevelData();
		// The new entry gets the next free index, placing it last in the list.
		data.index = Game.get().levelsData.Count;
		Game.get().levelsData.Add(data);

		loadLevel(data);
		updateUI(true);
	}
	public void updateLevel() {
		level.reload();
		updateUI(false);
	}
	public void revert() {
		// all the hard work is about to be lost
		loadLevel(originalLevelData);
	}
	public void clearLevel() {
		// Empties the block array and rebuilds the scene from it.
		levelData.blocks = new Block.BlockData[0];
		updateLevel();
	}
	public void deleteWithConfirmation() {
		_enableEdit = false;
		deleteConfirmPanel.SetActive(true);
	}
	public void cancelDelete() {
		deleteConfirmPanel.SetActive(false);
		_enableEdit = true;
	}
	public void deleteLevel() {
		// Removes the entry at the current index and persists, then loads the level now at that
		// index, or the one before it if the last was removed. With 4 levels, deleting index 3
		// loads index 2. Nothing is loaded when the list becomes empty.
		Game.get().levelsData.RemoveAt(levelData.index);
		Game.get().saveLevels();
		levelData.campaignData.refresh();
		if(Game.get().levelsData.Count > 0) {
			int idx = levelData.index;
			if(Game.get().levelsData.Count <= levelData.index) {
				idx--;
			}
			loadLevelByIndex(idx);
		}
		updateUI(true);

		deleteConfirmPanel.SetActive(false);
		_enableEdit = true;
	}
	/// <summary>
	/// Builds the list by inserting each level after every level whose campaign is not greater,
	/// which keeps the existing order within a campaign. Campaigns [1,0,1,0] become the second,
	/// fourth, first and third levels. Indices are then renumbered to the new positions.
	/// </summary>
	public void reorderLevelsByCampaign() {
		List<Level.LevelData> oldlevels = Game.get().levelsData;
		List<Level.LevelData> newlevels = new List<Level.LevelData>();
		for(int oldidx = 0; oldidx < oldlevels.Count; oldidx++) {
			Level.LevelData data = oldlevels[oldidx];
			int newidx = 0;
			foreach(Level.LevelData d in newlevels) {
				if(d.campaign > data.campaign) {
					break;
				} else {
					newidx++;
				}
			}
			newlevels.Insert(newidx, data);
		}
		int oldIndex = levelData.index;
		for(int newidx = 0; newidx < newlevels.Count; newidx++) {
			// The working copy is not in the list, so its index is matched against the old index
			// before that entry's index is overwritten.
			if(oldIndex == newlevels[newidx].index) {
				levelData.index = newidx;
			}
			newlevels[newidx].index = newidx;
		}
		Game.get().levelsData = newlevels;
		Game.get().saveLevels();
		updateUI(true);
	}
	public void moveLevelUp() {
		// At index 0 or at the last index, swapLevels rejects the out-of-range target, so nothing
		// moves.
		int index = levelData.index;
		swapLevels(index, index - 1);
	}
	public void moveLevelDown() {
		int index = levelData.index;
		swapLevels(index, index + 1);
	}
	public void swapLevels(int pos1, int pos2) {
		int count = Game.get().levelsData.Count;
		if(pos1 < 0 || pos2 < 0 || pos1 >= count || pos2 >= count || pos1 == pos2) {
			return;
		}

		List<Level.LevelData> all = Game.get().levelsData;
		Level.LevelData l1 = all[pos1];
		// The working copy replaces the stored entry so its new index follows the move, and its
		// unsaved edits are placed in the list.
		if(levelData.index == pos1) {
			l1 = levelData;
		}
		Level.LevelData l2 = all[pos2];

		all[pos2] = l1;
		all[pos1] = l2;
		l1.index = pos2;
		l2.index = pos1;
		Game.get().saveLevels();
		updateUI(true);
	}
	public void saveChanges(bool applyBlockChanges = true) {
		// Skipped while recording so shuffle moves never reach the stored data. Reloading at the
		// end makes the saved copy the new original and clones it afresh.
		if(isRecordingShuffle) return;
		if(applyBlockChanges) { // not when changing shuffle
			level.save();
		}
		Game.get().levelsData[levelData.index] = levelData;
		Game.get().saveLevels();
		levelData.campaignData.refresh();
		loadLevel(levelData);
	}
}
