/*
 * Plays playlist clips in order on one AudioSource. Update times each clip itself against its
 * length instead of querying the source, moves on when a clip's time is up, and raises volume
 * linearly over fadeInTime. Pausing mutes and arms a fade of fadeInAfterPause.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour {
	public AudioSource speakers;
	public AudioClip[] playlist;
	public bool loop = true;
	public float maxVolume = 1.0f;
	public float fadeInAfterPause = 3.0f;

	private AudioClip currentAudioTitle;
	private float clipTimer = 0.0f;
	private float currentClipLength = 0.0f;
	private float fadeInTime = 0;
	private float _fadeInTimer = 0;
	private int currentTitleIndex = -1;
	private bool _paused = true;

	/// <summary>
	/// Turning the speakers on or off restarts the fade timer with the after-pause duration.
	/// </summary>
	public bool on {
		get {
			return speakers.enabled;
		}
		set {
			speakers.enabled = value;
			fadeInTime = fadeInAfterPause;
			_fadeInTimer = 0;
		}
	}
	public bool paused {
		set {
			_paused = value;
			// Pausing mutes and arms a fresh fade-in; unpausing resumes playback only while the
			// speakers are on.
			if(value == true) {
				speakers.volume = 0;
				speakers.Pause();
				fadeInTime = fadeInAfterPause;
				_fadeInTimer = 0;
			} else if(on == true) {
				speakers.Play();
			}
		}
		get {
			return _paused;
		}
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(!on || paused) {
			return;
		}
		clipTimer += Time.deltaTime;
		_fadeInTimer += Time.deltaTime;
		if(clipTimer > currentClipLength) {
			Debug.Log("Music track ended: " + currentAudioTitle.name);
			nextTitle();
		} else if(_fadeInTimer < fadeInTime) {
			speakers.volume = (_fadeInTimer/fadeInTime) * maxVolume;
		} else {
			speakers.volume = maxVolume;
		}
	}

	public void nextTitle() {
		int nextIdx = currentTitleIndex + 1;
		// Past the last clip with loop off, playback pauses. Otherwise playTitle wraps the index
		// by modulo, so the list restarts.
		if(nextIdx >= playlist.Length && !loop) {
			paused = true;
			return;
		}
		playTitle(nextIdx);
	}
	public void playTitle(int idx, float fade = 0) {
		if(!on || playlist.Length == 0) {
			return;
		}
		// Pausing first resets the timers; fadeInTime is then overwritten with the requested fade,
		// capped at the clip length. A fading start begins at volume 0.
		paused = true;
		clipTimer = 0.0f;
		currentTitleIndex = idx % playlist.Length;
		currentAudioTitle = playlist[currentTitleIndex];
		if(null == currentAudioTitle) {
			return;
		}

		Debug.Log("Playing music track: " + currentAudioTitle.name + " -- duration: " + currentAudioTitle.length);
		currentClipLength = currentAudioTitle.length;
		fadeInTime = Mathf.Min(currentClipLength, fade);
		if(speakers)  {
			_fadeInTimer = 0;
			on = true;
			speakers.clip = currentAudioTitle;
			speakers.volume = fadeInTime > 0 ? 0 : maxVolume;
		}
		paused = false;
	}
}
