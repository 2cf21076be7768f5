/*
 * Shows one named group of GameObjects at a time. A switch deactivates the nodes of every group
 * and then activates only the requested one, either at once or after a delay through a coroutine.
 * The outgoing screen is remembered so back can return to it.
 */
using UnityEngine;
using System;
using System.Collections;

public class MenuSystem : MonoBehaviour {
	[Serializable]
	public class ScreenCompound {
		public string id;
		public GameObject[] nodes;

		public void on(bool on) {
			foreach(GameObject obj in nodes) {
				if(obj) {
					obj.SetActive(on);
				}
			}
		}
	}
	public string defaultScreen;
	public ScreenCompound[] screens;
	public float defaultTransition = 0.1f;
	public AudioSource audioSource;

	private string activeScreen;
	private string lastScreen;

	private string _nextScreen;

	public string currentScreen {
		get {
			return activeScreen;
		}
	}
	public string previousScreen {
		get {
			return lastScreen;
		}
	}

	// Use this for initialization
	void Awake () {
		if(defaultScreen != null) {
			// The default screen opens with no delay during Awake.
			switchScreen(defaultScreen, 0.0f);
		}
	}
	void Update () {

	}

	public ScreenCompound findScreenById(string id) {
		foreach(ScreenCompound screen in screens) {
			if(id == screen.id) {
				return screen;
			}
		}
		return null;
	}
	public void switchScreen(string id) {
		switchScreen(id, defaultTransition); // default transition
	}
	public void switchScreen(string id, float delay) {
		// The id is kept in _nextScreen so the coroutine switches to the latest request; a second
		// request during a delay redirects both pending switches to it.
		_nextScreen = id;
		if(delay > 0) {
			StartCoroutine("delaySwitchScreen", delay);
		} else {
			_switchScreen(id);
		}
	}
	public void back() {
		// Going back makes the current screen the previous one, so repeated calls alternate
		// between the two.
		if(lastScreen != activeScreen) {
			switchScreen(lastScreen);
		}
	}
	public void closeAllScreens() {
		toggleAllScreens(false);
	}
	public void blankScreen() {
		toggleAllScreens(false);
	}

	private void toggleScreen(string id, bool on = true) {
		// An unknown id matches nothing, so switching to it leaves every screen closed.
		ScreenCompound screen = findScreenById(id);
		if(screen != null) {
			screen.on(on);
		}
	}
	private void toggleAllScreens(bool on) {
		foreach(ScreenCompound screen in screens) {
			if(screen != null) {
				screen.on(on);
			}
		}
	}
	private void _switchScreen(string id) {
		lastScreen = activeScreen;
		activeScreen = id;
		toggleAllScreens(false); // close all
		toggleScreen(id, true); // open this
	}
	private IEnumerator delaySwitchScreen(float delay) {
		yield return new WaitForSeconds(delay);
		_switchScreen(_nextScreen);
	}
}
