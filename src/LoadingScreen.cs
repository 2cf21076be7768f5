/*
 * Loading overlay that shows the chapter title and background of a campaign and bobs an icon up
 * and down. Setting levelData fills the text and image and clears _isSetup, so the next Update
 * puts the campaign's surface material on the icon. show records the start time and a minimum
 * duration; hide either hides at once or, when a duration was given, defers to Update; hideNow
 * fires OnDoneLoading before deactivating.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour {
	public float bounceSpeed = 1.0f;
	public float iconBounceDistance = 2.0f;
	public System.Action OnDoneLoading;
	public Text title;
	public Image imageBackground;
	public Canvas mainCanvas;
	public GameObject loadingIcon;

	private Vector3 _iconStartPos;
	private float _appearTime;
	private float _showDuration;
	private bool _shouldHide;
	private Campaign.CampaignData campaign;
	private bool _isSetup;

	public Level.LevelData levelData {
		set {
			campaign = Game.get().campaigns[value.campaign];
			// Campaign indices are zero-based, so index 0 is shown as chapter 1.
			title.text = __.lVar ("TITLE_CHAPTER", new string[]{(value.campaign+1).ToString(), 
					__.l(campaign.name)});
					
			imageBackground.sprite = campaign.backgroundImage;

			if (_isSetup) {
				Update ();
			}
			_isSetup = false;
		}
	}


	// Use this for initialization
	void Start () {
		_iconStartPos = loadingIcon.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		if (!_isSetup && campaign != null) {
			loadingIcon.GetComponentInChildren<MeshRenderer>().material = campaign.materialSurface;
			_isSetup = true;
		}
		Vector3 pos = loadingIcon.transform.position;
		// PingPong moves y between the start height and start plus iconBounceDistance; with speed
		// 1 and distance 2 it rises for 2 seconds, then falls for 2.
		pos.y = Mathf.PingPong(Time.time*bounceSpeed, iconBounceDistance) + _iconStartPos.y;
		loadingIcon.transform.position = pos;

		// Deferred hide from hide(): it waits until the minimum show duration has passed.
		if (_shouldHide && Time.time >= _appearTime + _showDuration) {
			hideNow();
		}
	}

	public void show(float duration=0) {
		_showDuration = duration;
		_appearTime = Time.time;
		gameObject.SetActive(true);
	}

	public void hide() {
		if (_showDuration > 0.0f) {
			_shouldHide = true;
		} else {
			hideNow ();
		}
	}

	public void hideNow() {
		// Resetting the duration makes later hide calls without a new show hide immediately.
		_showDuration = 0.0f;
		_shouldHide = false;
		if (OnDoneLoading != null) {
			OnDoneLoading();
		}
		gameObject.SetActive(false);
	}
}
