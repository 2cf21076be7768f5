/*
 * Builds a sideways-scrolling row of campaign previews and keeps the title, progress bar, status
 * button and levels button matched to the campaign nearest the centre. Start runs loadCampaigns,
 * which creates one entry per campaign under scrollNode and links each campaign to the one before
 * it. reset then highlights the last unlocked campaign and jumps the row to it. Each frame, Update
 * eases scrollNode toward the highlighted index unless the user is dragging, and reads drag input.
 * snap then turns scrollNode's x position back into an index to highlight. Tapping an entry, or
 * calling next or pervious, changes highlightIndex. playCampaign starts the highlighted campaign.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CampaignsMenu : MonoBehaviour {

	public Color colorDefault = Color.black;
	public Color colorProgress, colorLocked;
	/// <summary>
	/// Entry i is placed at i * entrySpacing, and scrollNode is moved to -index * entrySpacing to
	/// centre that entry.
	/// </summary>
	public Vector3 entrySpacing = new Vector3(2.5f, 0f, 0f);
	public float scrollSpeed = 0.001f, scrollTime = 2.0f;
	public MenuSystem menu;
	public GameObject campaignEntry = null, levelEntry = null;
	public Text labelTitle, labelTitleLevels, labelDescription, labelCampaignProgress, labelCampaignLevelProgress;
    public Slider sliderCampaignProgress;
	public Image progressBar, progressBarBackground;
	public Button buttonStatusIcon, buttonLevels;
    public GameObject helpPlayIndicator;
	public GameObject panelLevels, listLevels;
	public Sprite iconPlay, iconLocked, iconCompleted;

	public Transform scrollNode;

	private List<GameObject> campaignPreviews = new List<GameObject>();
	private Campaign.CampaignData[] campaigns = null;
	private Vector3 scrollVelocity;
	private Vector2 lastTouchPosition, startTouchPosition;
	private bool isManualScrolling = false;
	/// <summary>
	/// Only highlightCampaign changes this index, and it first checks that the index is in range.
	/// </summary>
	public int highlightIndex = 0;
	private int spotIndex = 0;
	private bool isVisible = false;
	private bool _didManuallyScroll = false;
	private Vector3 iconWorldOffset = new Vector3(0f, 0.6f, 0f);

	// Use this for initialization
	void Start () {
		panelLevels.SetActive(false);
		
		this.loadCampaigns(Game.get().campaigns);	
		this.reset();
	}
	
	void reset() {
		// This takes the number of unlocked campaigns minus one, so it treats the unlocked
		// campaigns as coming first. For example, three unlocked campaigns give index 2, and none
		// gives 0.
		lastUnlockedCampaignIndex = lastUnlockedCampaign();
		this.highlightCampaign(lastUnlockedCampaignIndex);
		this.moveToItem(highlightIndex);
		// moveToItem places the row instantly, and snap then works the index back out from that
		// position.
		this.snap();
	}

    void OnEnable(){
        onScreenTime = 0f;
    }

	void loadCampaigns(Campaign.CampaignData[] data) {
		campaignPreviews.Clear();
		campaigns = data;
		Vector3 pos = Vector3.zero;
		Vector3 spacing = entrySpacing;
		int i = 0;
		Campaign.CampaignData prev = null;
		foreach (Campaign.CampaignData campaign in campaigns) {
			// index, UID and previousCampaign are overwritten from each campaign's position in the
			// array. The first campaign gets a null predecessor.
			campaign.index = i;
            campaign.UID = i;
			campaign.previousCampaign = prev;
			prev = campaign;

			GameObject entry = Instantiate(campaignEntry, pos, Quaternion.identity) as GameObject;
			entry.transform.SetParent(scrollNode);
			
			// Set material
			entry.GetComponentInChildren<MeshRenderer>().material = campaign.materialSurface;

			// assign selection callback
			int index = i;
			// The per-entry copy of i is captured here, not i itself. The lambdas would otherwise
			// share the one counter and all see its final value.
			entry.GetComponentInChildren<CampaignEntry>().OnSelected = () => {
				this.scrollToItem(index);
			};
			
			pos += spacing;
			i ++;

			campaignPreviews.Add(entry);
		}
	}

	void scrollToItem(int index) {
		// The drag since the press is scaled to a 1024-wide reference. On a 2048-pixel screen, for
		// example, a 15-pixel drag counts as 7.5. A press counts as a tap only when that
		// horizontal movement is under 10.
		Vector2 delta = (Vector2)Input.mousePosition - startTouchPosition;
        delta = delta / Screen.width * 1024f;

		bool verticalScroll = Mathf.Abs(delta.x) < 10f;
		if (!verticalScroll || index == highlightIndex) {
			return;
		}
	
		this.highlightCampaign(index);
		isManualScrolling = false;
		// autoScroll stops drag input for 0.3 seconds while SmoothDamp glides to the tapped entry.
		// _postScroll then turns it off, shows the play button again and snaps.
		autoScroll = true;
		togglePlayButton(false);

		StartCoroutine(_postScroll(0.3f));
	}

	IEnumerator _postScroll(float delay) {
		yield return new WaitForSeconds(delay);
		autoScroll = false;
		togglePlayButton(true);
		snap();
	}

	int lastUnlockedCampaignIndex = 0;
	private int lastUnlockedCampaign() {
		if (campaigns == null) return 0;
		int countUnlocked = 0;
		foreach (Campaign.CampaignData camp in campaigns) {
			if (camp.unlocked) {
				countUnlocked ++;
			}
		}
		
		return Mathf.Max(0, (countUnlocked-1));
	}
	
	private void highlightCampaign(int idx) {
		if (campaigns == null || idx < 0 || idx >= campaigns.Length) {
			return;
		}

		highlightIndex = idx;

		Campaign.CampaignData camp = campaigns[idx];
		if (camp != null) {
			labelTitle.text = labelTitleLevels.text = __.l(camp.name);
            
            if (camp.unlocked) {
                bool completed = camp.completed;
			    float progress = camp.percentCompleted;
			    // Progress of 0.456, for example, is shown as 46%.
			    int progressPercent = Mathf.RoundToInt(progress * 100f);
			    labelCampaignProgress.text = completed ? __.l("TERM_COMPLETED") : "" + progressPercent + "%";
			    sliderCampaignProgress.normalizedValue = progress;
				// The levels button appears only when the last unlocked level has an index above
				// 0, and it stays hidden when there is no such level.
				bool btLevels = (camp.lastUnlockedLevel != null) ? camp.lastUnlockedLevel.indexInCampaign > 0 : false;
				buttonLevels.gameObject.SetActive(btLevels);

                progressBar.color = colorProgress;
                progressBarBackground.enabled = true;
                buttonStatusIcon.image.sprite = completed ? iconCompleted : iconPlay;
                buttonStatusIcon.enabled = true;
            } else
            {
                labelCampaignProgress.text = __.l("TERM_LOCKED");
                // A locked campaign shows a full bar in colorLocked with no background.
                sliderCampaignProgress.normalizedValue = 1f;
                progressBar.color = colorLocked;
                progressBarBackground.enabled = false;
				buttonLevels.gameObject.SetActive(false);
                buttonStatusIcon.image.sprite = iconLocked;
				buttonStatusIcon.enabled = false;
            }
		}

		// alignPlayButton reactivates the status button's GameObject in every case, including
		// locked campaigns whose Button component was just disabled.
		alignPlayButton();
	}
	
	public void toggleLevelsList() {
		// Whether the levels panel is currently active decides between opening the list and going
		// back in the menu.
		bool opening = !panelLevels.activeSelf;
		
		if (opening) {
			this.openLevelsList();
			menu.switchScreen("Levels");
		} else {
			menu.back();
		}
	}

	public void openLevelsList() {
		foreach (Transform item in listLevels.transform){
			Destroy(item.gameObject);
		}

		// This assumes highlightIndex is a valid campaign index.
		Campaign.CampaignData camp = campaigns[highlightIndex];

		Vector3 pos = Vector3.zero;
		int cx = 0;
		foreach (Level.LevelData level in camp.levels) {
			GameObject entry = Instantiate(levelEntry, pos, Quaternion.identity) as GameObject;
			entry.transform.SetParent(listLevels.transform);
			entry.transform.localScale = Vector3.one;

			LevelMenuEntry e = entry.GetComponent<LevelMenuEntry>();
			e.data = level;
			// The index is the zero-based position in this list, and LevelMenuEntry shows it as
			// index + 1.
			e.index = cx;
			cx ++;
		}

		if (null != labelCampaignLevelProgress) {
			labelCampaignLevelProgress.text = "" + __.l("TERM_COMPLETED_LEVELS") + " " + camp.completedCount + "/" + camp.levelsTotal;
		}
	}

    private void Update()
    {
        if (!isManualScrolling) {
			Vector3 newPos = (-highlightIndex * entrySpacing);

			// scrollVelocity is passed by ref so SmoothDamp keeps its velocity across frames, and
			// scrollTime sets roughly how long the glide takes.
			scrollNode.transform.position = Vector3.SmoothDamp(scrollNode.transform.position, newPos, ref scrollVelocity, scrollTime);
		}

		if (!autoScroll) {
			checkInput();
		}

        onScreenTime += Time.deltaTime;

        // The play hint shows only while the highlighted campaign is the last unlocked one.
        bool isFocusedOnLatest = lastUnlockedCampaignIndex == highlightIndex;
        togglePlayHint(isFocusedOnLatest);
    }

    private void checkInput() {
		Vector2 dragDelta = Vector2.zero;
		if (Input.GetMouseButtonDown(0)) {
			startTouchPosition = lastTouchPosition = Input.mousePosition;
			isManualScrolling = true;
		} else if (Input.GetMouseButtonUp(0)) {
			isManualScrolling = false;
		}

		if (Input.GetMouseButton(0)) {
			dragDelta = (Vector2)Input.mousePosition - lastTouchPosition;
			lastTouchPosition = Input.mousePosition;
		}

        // Drag pixels are scaled to a 1024-wide reference and then by scrollSpeed. For example, a
        // 100-pixel drag on a 1024-pixel screen with scrollSpeed 0.001 moves the row 0.1 units.
        float translateDelta = (dragDelta.x / Screen.width) * 1024f;
        translateDelta = translateDelta * scrollSpeed;
        scrollNode.transform.Translate(translateDelta, 0f, 0f);

		// snap runs on every frame that input is read, so the highlight follows the row during a
		// drag.
		snap();
	}

    private void snap()
    {
        // The index is negated because higher indices sit further left. For example, with x = -6.0
        // and a spacing of 2.5, the position rounds to -2, which gives campaign 2. Out-of-range
        // positions hide the status button.
        int x = -findSpotIndex();
        if (x >= 0  && x < campaigns.Length) {
            highlightCampaign(x);
        }
        else {
            buttonStatusIcon.gameObject.SetActive(false);
        }
    }
	
	private void moveToItem(int idx) {
		Vector3 newPos = (-idx * entrySpacing);
		scrollNode.transform.position = newPos;
	}

	private int findSpotIndex() {
		return Mathf.RoundToInt(scrollNode.transform.position.x / entrySpacing.x);
	}

	bool autoScroll = false;

	// Place Play button over campain image on the map
	void alignPlayButton() {
		buttonStatusIcon.gameObject.SetActive(true);

		GameObject entry = campaignPreviews[highlightIndex];
		// The button is placed at the screen point of the highlighted preview, lifted by
		// iconWorldOffset.
		Vector3 pos = Camera.main.WorldToScreenPoint(entry.transform.position + iconWorldOffset);
		buttonStatusIcon.transform.position = pos;
	}

	void togglePlayButton(bool on) {
		buttonStatusIcon.gameObject.SetActive(on);
	}


    float onScreenTime = 0f;

    void togglePlayHint(bool on)
    {
        helpPlayIndicator.SetActive(on);
    }

	public void next() {
		// highlightCampaign ignores out-of-range indices, so at either end highlightIndex stays
		// put and moveToItem re-centres the current entry.
		this.highlightCampaign(highlightIndex + 1);
		this.moveToItem(highlightIndex);
	}

    public void pervious()
    {
        this.highlightCampaign(highlightIndex - 1);
        this.moveToItem(highlightIndex);
    }
	
	public void playCampaign() {
		Campaign.CampaignData camp = campaigns[highlightIndex];
		// A completed campaign opens its level list. Otherwise the game starts the campaign's last
		// unlocked level, using that level's index field.
		if (camp.completed){
			this.toggleLevelsList();
		}
		else {
			Level.LevelData next = camp.lastUnlockedLevel;
			if (next != null){
				Debug.Log("Play Campaign: " + highlightIndex);
				Game.get().startGame(next.index);
			}
		}
	}
}
