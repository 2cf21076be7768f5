/*
 * Shows the end-of-level summary: the level name, time and move count, the completion and
 * move-bonus rewards, and a coin total that counts up from its value before the completion reward.
 * OnEnable runs updateStats, which sets the counter start, rate and start time; Update then
 * interpolates the displayed coins each frame and drives a looping coin sound. close hides the
 * panel, then shows queued rank-up notifications one per call, and only messages the listener with
 * "OnStatsMenuDismissed" once no rank is left to show.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelStatsMenu : MonoBehaviour {

	public Level level;
	public GameObject rankInfoMenu;
	public Text labelLevelName;
	public Text labelLevelTime;
	public Text labelMoves;
	public GameObject labelSolution;
	public RewardIndicator rewardCompletionIndicator;
	public RewardIndicator rewardMovesIndicator;
	public RewardIndicator goldIndicator;
	public AudioClip soundCoins;
	public AudioClip soundBonusReceived;
	public AudioClip soundRankUp;
	[HideInInspector]
	public GameObject listener;
	/// <summary>
	/// Time the count-up should take; updateStats turns it into goldCountPerSecond.
	/// </summary>
	private float goldCountSeconds = 2.0f;
	private float goldCountPerSecond = 3.0f;
	private int goldCounterStart;
	private float goldCountStartTime;
	private int goldTotal;
	public ShareWidget shareWidgetLevel;
	public ShareWidget shareWidgetRanks;

	public bool enableSharing = true;

	void Awake () {

	}

	// Use this for initialization
	void Start () {

	}

	void OnEnable() {
		updateStats();
		// Both widgets start closed; only the level widget is reopened by setupStatSharing, and
		// the rank widget stays closed until a rank notification opens it.
		shareWidgetLevel.open(false);
		shareWidgetRanks.open(false);
		setupStatSharing();
	}

	// Update is called once per frame
	void Update () {
		// Nothing is drawn until the level is completed, matching updateStats, which also returns
		// early for unfinished levels.
		if (null != level && level.isCompleted()) {
			// prepare gold counter animation
			int goldLabel = goldTotal;
			if (level.uncollectedRewardForCompletion())
			{
				// Min clamps the label at goldTotal. Example: start 100, total 150, rate 25 per
				// second, so after 1 second the label is 125 and after 2 seconds it stays at 150.
				goldLabel = (int)Mathf.Min(goldTotal, goldCounterStart + (Time.time - goldCountStartTime) * goldCountPerSecond);

				// Stopping here ends the loop that updateStats started, so the sound lasts exactly
				// as long as the count.
				if (goldLabel >= goldTotal) {
					// Stop counting audio when counted, allows for 100%
					audio.Stop();
				} else if (Game.isShowingAd) {
					// We might have to show an ad while counting, pause sound
					audio.Stop ();
				} else if (!audio.isPlaying) {
					audio.Play();
				}
				
			}
			goldIndicator.text = "" + goldLabel;
		}
	}

	private void setupStatSharing() {

		// Coins granted for sharing a level; rank shares in showRankNotification grant 200.
		int rewardAmount = 100;

		// Facebook OpenGraph stats sharing
		if (null != shareWidgetLevel) {
			
			SocialManager.OpenGraphStory story = new SocialManager.OpenGraphStory();
			story.platform = SocialManager.SocialPlatform.FACEBOOK;
			story.appNamespace = "YOUR_APP_NAMESPACE";
			story.action = "master";
			story["level"] = "http://samples.ogp.me/796566407085809";
			shareWidgetLevel.userStory = story;
			shareWidgetLevel.shareReward = new ItemData(Items.Coins, rewardAmount);
			shareWidgetLevel.callToAction = __.l ("MSG_SOCIAL_SHARE_LEVEL");
			shareWidgetLevel.open(enableSharing);
		}
	}

	private void updateStats() {

		if (!level.isCompleted()) {
			return;
		}
		
		// get completed level data
		ItemData goldItem = Game.get().player.inventory.getItem(Items.Coins);
		// A missing coin item counts as zero coins.
		goldTotal = (goldItem!=null)?goldItem.units:0;

		// The counter starts below the current total by the uncollected completion reward, so the
		// display counts up to the total; with nothing uncollected it starts at the total.
		goldCounterStart = goldTotal - (level.uncollectedRewardForCompletion()?level.rewardForCompletion.units:0);
		int goldOffset = goldTotal - goldCounterStart;
		goldCountStartTime = Time.time;
		// With no uncollected reward the offset is 0, so the rate is 0 and the label never moves.
		goldCountPerSecond = goldOffset / goldCountSeconds;

		labelLevelName.text = "" + level.getFullName();
		labelLevelTime.text = "" + level.levelTimeAsString();
		labelMoves.text = "" + level.getMovesCount();
		goldIndicator.activate = true;

		// Completion reward
		if (level.hasRewardForCompletion) {
			rewardCompletionIndicator.activate = true;
			// The completion reward is shown greyed out when the level was solved with the
			// solution.
			rewardCompletionIndicator.greyedOut = level.usedSolution();
			if (level.uncollectedRewardForCompletion()) {
				rewardCompletionIndicator.text = "+" + level.rewardForCompletion.units;
				// Looped on purpose; Update stops it once the count reaches the total or an ad is
				// showing.
				audio.clip = soundCoins;
				audio.loop = true;
				audio.Play();
			} else {
				rewardCompletionIndicator.text = "" + level.rewardForCompletion.units;
			}
		} else {
			rewardCompletionIndicator.setHidden();
		}
		
		// Moves reward
		Color rewardColor = Color.white;
		// Default icon tint, fully opaque white; only the missed-bonus branch changes it.
		rewardColor.a = 1.0f;
		if (level.hasRewardForMoves) {
			rewardMovesIndicator.activate = true;
			rewardMovesIndicator.greyedOut = false;

			rewardMovesIndicator.rewardIcon.sprite = Game.get().collectableOfType(level.rewardForMoves.type).icon;
			// A single unit shows no counter, so only rewards of 2 or more display a number.
			string unitCount = (level.rewardForMoves.units>1)?""+level.rewardForMoves.units:"";

			// Three cases: the bonus was collected on an earlier play, was just earned now
			// (animated and with a sound), or was missed (greyed out, no counter, icon tinted
			// translucent black).
			if (level.bonusMovesAlreadyCollected) {
				rewardMovesIndicator.text = __.l ("MSG_BONUS_GOT");
				rewardMovesIndicator.counter = unitCount;
			} else if (level.uncollectedRewardForMoves() && level.didReceiveMovesReward()) {
				rewardMovesIndicator.text = __.l ("MSG_BONUS_COLLECTED");
				rewardMovesIndicator.counter = unitCount;
				rewardMovesIndicator.rewardIcon.GetComponent<Animator>().Play("RewardAppear");
				level.audioSounds.PlayOneShot(soundBonusReceived);
			} else {
				rewardMovesIndicator.greyedOut = true;
				rewardMovesIndicator.text = __.l ("MSG_BONUS_MISSED");
				rewardMovesIndicator.counter = string.Empty;
				rewardColor = Color.black;
				rewardColor.a = 0.2f;
			}
			rewardMovesIndicator.rewardIcon.color = rewardColor;
		} else {
			rewardMovesIndicator.setHidden();
		}

		// Solution info
		labelSolution.SetActive(level.usedSolution());
	}

	/// <summary>
	/// Pops the first queued rank and shows it; returns false when the queue is empty.
	/// </summary>
	private bool showRankInfo() {
		if (level.lastAchievedRanks.Count > 0) {
			showRankNotification(level.lastAchievedRanks[0]);
			level.lastAchievedRanks.RemoveAt(0);
			return true;
		}
		return false;
	}

	public void showRankNotification(Game.CollectableRank rank) {
		rankInfoMenu.SetActive(true);
		level.audioSounds.PlayOneShot(soundRankUp);
		RankInfoMenu rankInfo = rankInfoMenu.GetComponent<RankInfoMenu>();
		rankInfo.labelRank.text = __.l(rank.nameIdentifier);
		rankInfo.imageRankIcon.sprite = rank.icon;

		shareWidgetRanks.userStory = rank.graphStoryUnlock;
		shareWidgetRanks.shareReward = new ItemData(Items.Coins, 200);
		shareWidgetRanks.callToAction = __.l ("MSG_SOCIAL_SHARE_RANK");
		shareWidgetRanks.open(enableSharing);
	}

	public void close() {
		hide();
		// Each close shows at most one queued rank, so the listener is told only after every rank
		// has been shown and closed.
		if (!showRankInfo()) {
			if (listener) {
				listener.SendMessage("OnStatsMenuDismissed");
			}
		}
	}

	private void hide() {
		gameObject.SetActive(false);
		rankInfoMenu.SetActive(false);
	}
}
