/*
 * One row of the upgrades menu shows an upgrade's description, icon and price or reward, and runs
 * the upgrade's action when clicked. Setting data fills the labels, and refresh then chooses
 * between a price display and a reward display. callAction dispatches by upgrade type to a video
 * ad, an app rating, a friend invite, a fan page visit or a store purchase. The free actions end
 * in payoutReward, which adds the reward to the player's inventory and saves the profile, while
 * the invite cooldown and the fan flag persist in PlayerPrefs across sessions.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class UpgradeMenuItem : MonoBehaviour {

	public Text labelDescription;
	public Text labelReward;
	public Image imageIcon;
	public Image imageRewardType;
	public GameObject rewardDisplay;
	
	public Color colorUpgraded;
	public AudioClip soundReward;

	public Callback onClick;

	private Game.UpgradeData _data;
	public string description { set { labelDescription.text = value; } }
	public Sprite icon { set { imageIcon.sprite = value; } }
	/// <summary>
	/// Setting data stores the upgrade and fills the description and icon only; refresh must follow
	/// to set the reward or price label.
	/// </summary>
	public Game.UpgradeData data { 
		set {
			this.description = __.l(value.descriptionId);
			this.icon = value.icon;
			_data = value;
		}
	}
	void Start() {
		// payoutReward plays the coin sound through the audio component, so the AudioSource added
		// here has to exist by then.
		this.gameObject.AddComponent<AudioSource>();
	}

	/// <summary>
	/// Kept per item and passed by ref, together with the four video locations below, to
	/// rotateAdLocation on each video click.
	/// </summary>
	private int _adLocationIndex = 0;
	private string[] _adVideoLocations = new string[] {"RewardedVideo1", "RewardedVideo2", "RewardedVideo3", "RewardedVideo4"};

	public delegate void Callback();

	/// <summary>
	/// Purchase items show BOUGHT, a store price or a coin cost, while free items show their reward
	/// icon and "+units".
	/// </summary>
	public void refresh() {
		if (_data.isPurchaseItem) {
			imageRewardType.enabled = false;
			if (wasPurchased()) {
				// Item purchased, change display
				labelReward.text = __.l("TITLE_UPGRADE_BOUGHT");
				labelReward.color = colorUpgraded;
			}
			else if (_data.cost != null) {
				// Item for purchase
				if (_data.cost.type == Items.RealMoney) {
					if (_data.skuItemDetails != null) {
						string priceLabel = _data.skuItemDetails.PriceValue + " " + _data.skuItemDetails.CurrencyCode;
						labelReward.text = priceLabel;
					} else {
						// Without a store listing the cost is read as cents, so 199 units becomes
						// 1.99 and shows as 1.99$.
						decimal price = ((decimal)_data.cost.units) / 100m;
						labelReward.text = string.Format("{0:0.00}", price) + "$";
					}
				} else {
					labelReward.text = "" + _data.cost.units;
				}
			}
		} else if (_data.reward != null) {
			_adjustToProgress();
			imageRewardType.enabled = true;
			imageRewardType.sprite = Game.get().collectableOfType(_data.reward.type).icon;
			labelReward.text = "+" + _data.reward.units;
		}
	}

	private void _adjustToProgress() {
		var level = GameObject.FindObjectOfType<Level>();
		// calculate coin values dynamically
		if (_data.type == Game.UpgradeType.RewardedVideo) {
			if (null != level) {
				// The video payout is 30% of the current level's solution price, with a floor of
				// 250: a price of 1000 pays 300, and a price of 500 gives 150, which is raised to
				// 250. With no Level in the scene the stored units stay unchanged.
				float reward = 0.3f * level.data.solutionPrice;
				_data.reward.units = Math.Max(250,  Mathf.RoundToInt(reward));
			}
		}
		// become fan is a one-time thing, hide it after becoming fan
		if (_data.type == Game.UpgradeType.BecomeFan) {
			if (isFan()) {
				this.gameObject.SetActive(false);
				return;
			}
		}
		// hide invite friends and become fan on older versions
		if (_data.type == Game.UpgradeType.InviteFriends || _data.type == Game.UpgradeType.BecomeFan) {
			this.gameObject.SetActive(GameManager.isVersionGreaterOrEqual(GameManager.ClientVersion.Incentivized));
		}
	}
	
	private void greyoutOption()
	{
		// Halves the icon's alpha so the fan option looks used.
		Color iconColor = imageIcon.color;
		iconColor.a = 0.5f;
		imageIcon.color = iconColor;
	}
	
	private bool wasPurchased() {
		return Game.get().player.inventory.hasItem(_data.reward.type);
	}

	public void callAction() {
		switch (_data.type) {
		case Game.UpgradeType.RewardedVideo:
			actionRewardedVideo();
			break;
		case Game.UpgradeType.RateApp:
			actionRateApp();
			break;
		case Game.UpgradeType.InviteFriends:
			actionInviteFriends();
			break;
		case Game.UpgradeType.BecomeFan:
			actionBecomeFan();
			break;
		case Game.UpgradeType.InAppPurchase:
			purchaseUpgrade();
			break;
		default:
			break;
		}	
	}

	private void actionRewardedVideo() {
		Debug.Log("Watch rewarded video");
		Game.get().showHint(__.l("MSG_LOADING_VIDEO"),3.5f);
		Game.get().toggleMenuAudio(false);
		string location = AdManager.Instance.rotateAdLocation(_adVideoLocations, ref _adLocationIndex);

		// Menu audio is restored in the callback whichever way the video ends, and only a
		// completed, uncanceled view pays out.
		AdManager.showRewardedVideo(location, new AdManager.AdCallback((bool completed, bool userCanceled) => {
			if (completed && !userCanceled) {
				payoutReward();
			} else {
				Game.get().showHint(__.l("MSG_REWARDEDVIDEO_NOTAVAILABLE"),3f);
			}
			Game.get().toggleMenuAudio(true);
		}), false);
	}

	private void actionRateApp() {
		Debug.Log("Rate app");

		Game.get().Social.openAppRatings((success, payload) => { 
			if (success) {
				payoutReward();
			}
		});
	}

	private void actionBecomeFan() {
		if (!isFan ()) {
			// The flag is saved before the payout, so a second tap only shows the already-fan
			// hint, while the fan page opens either way.
			PlayerPrefs.SetInt ("UPGRADE_FBFAN", 1);

			// The reward is paid three seconds later, in scaled time, through delayAction, run by
			// the game so that closing the menu meanwhile does not stop it.
			Game.get ().StartCoroutine (delayAction (() => { 
				payoutReward ();
			}, 3.0f));		
		} else {
			Game.get ().showHint (__.l ("MSG_SOCIAL_ALREADY_FAN"), 2f);
		}
		Game.get ().visitFanpage ();
		greyoutOption ();
	}

	private bool isFan() {
		return (PlayerPrefs.GetInt("UPGRADE_FBFAN", 0) == 1) ? true : false;
	}

	private void actionInviteFriends() {
		float inviteFriendTimeout = 24f;
		// This gives 86400, in the same unit as the seconds from unixTime, so invites are spaced
		// 24 hours apart: a last invite 3600 seconds ago gives 3600 < 86400 and only shows the
		// interval hint.
		float timeoutSeconds = 3600.0f * inviteFriendTimeout;
		// The default of 1 lies far in the past, so a first invite passes the check.
		float lastInvite = PlayerPrefs.GetFloat("SOCIAL_INVITEFRIENDS_LAST", 1.0f);
		double nowTime = unixTime();
		if (lastInvite > 0.0f && timeoutSeconds > (nowTime - lastInvite)) {
			Game.get().showHint(__.l("MSG_SOCIAL_INVITE_FRIENDS_INTERVAL"), 3f);
			return;
		}

		Debug.Log("Invite friends");
		string message = __.l("MSG_SOCIAL_INVITE_FRIENDS");
		string title = __.l("MSG_SOCIAL_INVITE_FRIENDS_TITLE");
		Game.get().Social.inviteFriends(SocialManager.SocialPlatform.FACEBOOK, message, title, (success, payload, response) => { 
			Debug.Log("Facebook responded: " + response);
			if (success) {
				payoutReward();
				// The cooldown starts only on success, so a failed invite can be retried at once.
				PlayerPrefs.SetFloat("SOCIAL_INVITEFRIENDS_LAST", (float)nowTime);
			} else {
				Game.get().showHint(__.l("MSG_SOCIAL_INVITE_FRIENDS_FAILED"), 3f);
			}
		}, string.Empty);
	}

	private void purchaseUpgrade() {
		// An item that is already owned shows a hint instead of starting a second purchase.
		if (_data.isPurchaseItem && wasPurchased()) {
			Game.get().showHint(__.l("MSG_UPGRADE_ALREADY_BOUGHT"), 3f);
		} else {
			string sku = _data.itemSKU.ToString();
			if (sku != null) {
				Debug.Log("Buy upgrade");
				AppStore.getInstance().purchaseItem(sku);
			}
		}
	}

	private void payoutReward() {
		if (_data.reward != null) {
			Debug.Log("Reward paid: " + _data.reward.type);

			Game.get().player.inventory.addItemUnits(_data.reward.type, _data.reward.units);
			Game.get().updatePlayer();
			Game.get().showHint(__.l("MSG_UPGRADE_FREE_COINS_EARNED"), 2f);
			Game.get().logAnalyticsEventParams(Game.TrackedEvents.Reward_Earned, new string[] { "type", _data.type.ToString()});
			// The sound plays only for coin rewards, and only when an audio component exists.
			if (null != audio && _data.reward.type == Items.Coins) {
				soundReward = Game.get().soundCoinReward;
				audio.PlayOneShot(soundReward);
			}
		}
	}

	private double unixTime() {
		DateTime startingDate = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
		return (DateTime.UtcNow - startingDate).TotalSeconds;
	}

	/// <summary>
	/// Runs the action after delay seconds; a null action just ends the wait.
	/// </summary>
	private IEnumerator delayAction(Action action, float delay) {
		yield return new WaitForSeconds (delay);
		if (action != null)
			action ();
	}
}
