/*
 * Settings screen that toggles Game's music, sound and portrait flags and labels the music and
 * sound buttons with a localized term plus on or off. updateUI runs every frame, so the labels
 * also follow language changes. Both label buttons are optional; a missing one is skipped. Start
 * also subscribes to the GameLanguageChanged event.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour {

	public Button buttonMusic;
	public Button buttonSounds;
	public Button buttonPortrait;

	// Use this for initialization
	void Start () {
		updateUI();
		EventManager.getInstance().addEventListener("GameLanguageChanged", this.gameObject, "OnGameLanguageChanged");
	}
	
	// Update is called once per frame
	void Update () {		
		updateUI ();
	}

	public void OnGameLanguageChanged() {
	}

	private void updateUI() {
		string term_on = __.l("TERM_ON");
		string term_off = __.l("TERM_OFF");
		string term_music = __.l("TERM_MUSIC");
		string term_sounds = __.l("TERM_SOUNDS");
		if (buttonMusic) {
			buttonMusic.GetComponentInChildren<Text>().text = term_music + " " + ((Game.get().musicOn)?term_on:term_off);
		}
		if (buttonSounds) {
			buttonSounds.GetComponentInChildren<Text>().text = term_sounds + " " + ((Game.get().soundsOn)?term_on:term_off);
		}
	}

	public void toggleMusic() {
		Game.get().musicOn = !Game.get().musicOn;
		updateUI();
	}

	public void toggleSounds() {
		Game.get().soundsOn = !Game.get().soundsOn;
		updateUI();
	}

	public void togglePortraitMode() {
		Game.get().portraitModeOn = !Game.get().portraitModeOn;
		updateUI();
	}

	public void rateGame() {
		Game.get().rateGame();
	}
}
