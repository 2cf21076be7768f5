/*
 * Share panel that posts an Open Graph story and may pay a coin reward. shareUserStory logs in on
 * the story's platform, then shares; _isBlocking stops overlapping requests and is cleared on
 * every callback path. On success the panel closes, a hint and an analytics event are sent, and
 * the reward is paid only on incentivized client versions.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareWidget : MonoBehaviour {
	public Text labelCallToAction;
	public AudioClip soundReward;
	[HideInInspector]
	public SocialManager.OpenGraphStory userStory;
	[HideInInspector]
	public ItemData shareReward;
	bool _isBlocking = false;

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	public void Update () {
		// On incentivized versions this overrides any callToAction text every frame.
		if (GameManager.isVersionGreaterOrEqual(GameManager.ClientVersion.Incentivized)) {
			labelCallToAction.text = __.l ("MSG_SOCIAL_SHARE_RANK_INCENTIVE");
		}
	}

	public void open(bool on) {
		gameObject.SetActive(on);
	}

	public string callToAction {
		set {
			labelCallToAction.text = value;
		}
	}

	public void shareUserStory() {
		if (null == userStory || _isBlocking) {
			return;
		}

		_isBlocking = true;
		Game.get().Social.login(userStory.platform, (SocialManager.SocialProfile user, string payload, string msg)=>{
			if (null != user) {	// LOGIN SUCCESS
				// shared already, what are you doing here cheater?
				if (userStory.shared){ _isBlocking = false; return; }

				// Marked before the request so repeated taps cannot share twice; the callback then
				// sets it to the real result, so a failed share can be retried.
				userStory.shared = true;
				Game.get().Social.shareGraphStory(userStory.platform, userStory.actionName, userStory.data, (bool success, string payld, string message)=>{
					_isBlocking = false;
					userStory.shared = success;
					if (success) {
						Game.get().showHint(__.l ("MSG_SOCIAL_SHAREDSUCCESS"), 3);
						open(false);
						if (GameManager.isVersionGreaterOrEqual(GameManager.ClientVersion.Incentivized)) {
							payoutReward();
						}
						Game.get().logAnalyticsEventParams(Game.TrackedEvents.Shared, new string[]{"type", userStory.actionName, "platform", userStory.platform.ToString()});
					} else {
						Game.get().showHint(__.l ("MSG_SOCIAL_ERROR") + "\n" + message, 3);
					}
				}, string.Empty);
			} else {	// LOGIN FAIL
				_isBlocking = false;
				Game.get().showHint(__.l ("MSG_SOCIAL_LOGINFAILED"), 3);
			}
		}, string.Empty);
	}

	private void payoutReward() {
		// Pays nothing when no reward was set; the sound also needs both an AudioSource and a
		// clip.
		if (null != shareReward) {
			Game.get().player.inventory.addItemUnits(shareReward.type, shareReward.units);
			if (null != audio && null != soundReward) {
				audio.PlayOneShot(soundReward);
			}
		}
	}
}
