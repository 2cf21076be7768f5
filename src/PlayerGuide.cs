/*
 * Drives the in-level speech bubble, the one-time introduction popups and an interactive tutorial
 * of three slides. OpenSpeech shows the level's intro text or, when that is empty, the next
 * pending introduction popup. Closing the speech notifies the listener; when the listener is this
 * object, OnPlayerGuideClosed unlocks the first rank, may show its notification, and then moves to
 * the next level. Each tutorial slide is a TutorialStep delegate built in setupTutorial. It
 * installs a per-frame updateActionCallback or a blockInteractionCallback that decides when the
 * step is done, and chains delayAction coroutines that animate the camera, puzzle solver and
 * finger guide. stepCompleted moves on to the next slide or ends the tutorial, while toggleOn and
 * stopTutorialExecution halt running coroutines and reset the state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PlayerGuide : MonoBehaviour {
	public Level level;
	public GameObject hintPrefab;
	public GameObject stepPrefab;
	public GameObject listener;
	public GameObject tutorialScreen;

	public SpeechBubble speechBubble;
	public FingerGuide fingerGuide;

	public Button buttonSkipTutorial;
	public Button buttonRepeatAdvice;

	public Image imagePerson;

	public Color colorStepDefault;
	public Color colorStepActive;
	public Color colorStepCompleted;

	public Sprite iconLevelGoal;
	public Sprite iconCompletionReward;
	public Sprite iconMovesReward;
	public Sprite iconMovesLimit;

	public GameObject popupIntroLarge;

	Hint hint;
	Hint hintLarge;

#pragma warning disable 0649
	private delegate void Action();
	private delegate void BlockAction(Block bl);
	/// <summary>
	/// One entry of introSlides; invoking it sets up that slide's hints, animations and completion
	/// check.
	/// </summary>
	private delegate void TutorialStep();
#pragma warning restore 0649

	private List<TutorialStep> introSlides = new List<TutorialStep> ();
	/// <summary>
	/// Index of the slide currently shown; changeIntroSlide and repeatStepAdvice work relative to
	/// it.
	/// </summary>
	int slideIndex;
	/// <summary>
	/// While true, block releases are ignored by the block callback; each step clears it only after
	/// its demonstration has finished.
	/// </summary>
	bool _isBlocking = true;

	[HideInInspector]
	public PuzzleSolver puzzleSolver;

	List<GameObject> stepIndicators = new List<GameObject>();

	/// <summary>
	/// Empty object parented to a block and used as the finger guide's target during the look step.
	/// </summary>
	GameObject lookHandle;
	/// <summary>
	/// Run every frame from Update; cleared whenever a slide changes, a step completes, or the
	/// tutorial ends or is reset.
	/// </summary>
	Action updateActionCallback;
	BlockAction blockInteractionCallback;

	bool tutorialMode = false;

	/// <summary>
	/// Cube state recorded after the demonstration move; the user's result must match it for the
	/// step to count.
	/// </summary>
	Level.LevelData cubeTargetState;
	/// <summary>
	/// Keeps the most recent chained coroutine so stopTutorialExecution can stop it.
	/// </summary>
	IEnumerator activeRoutine;
	IEnumerator adviceReminder;

	/// <summary>
	/// Makes the perspective popup appear at most once for this component.
	/// </summary>
	private bool _didShowInputHelp = false;

	public Level.LevelData levelData { 
		set {
			// The level's "intro" entry becomes the bubble text; the guide image changes only when
			// campaign data exists.
			this.text = value["intro"];
			if (null != value.campaignData) {
				this.campaign = value.campaignData;
			}
		}
	}

	private Campaign.CampaignData campaign{
		set {
			this.imagePerson.sprite = value.guideImage;
		}
	}

	public string text {
		get {
			return this.speechBubble.text;
		}
		set {
			this.speechBubble.text = value;
		}
	}

	// Use this for initialization
	void Awake() {
		// Because the object starts inactive, Start runs only once it is first activated.
		this.gameObject.SetActive (false); // contained in a pop-up window
	}

	void Start () {
		this.level = Game.get ().level;
		this.puzzleSolver = this.level.GetComponent<PuzzleSolver> ();

		// create tutorial slides:
		this.setupTutorial ();

		if (this.gameObject.activeSelf) {
			this.speechBubble.Open();
		}
	}

	void Update() {
		if (null != this.level) {
			// Keeps the finger pointing at whatever handle the solver currently exposes.
			if(null != this.level.GetComponent<PuzzleSolver> ().handle) {
				this.fingerGuide.target = this.level.GetComponent<PuzzleSolver> ().handle;
			}

			tutorialScreen.SetActive (this.tutorialMode && !level.isPaused);
			if (this.tutorialMode) {
                // Freezes scaled time while a tutorial level is paused, which also holds back
                // every delayAction wait.
                Time.timeScale = this.level.isPaused ? 0 : 1;
			}
		}

		if (null != updateActionCallback) {
			updateActionCallback ();
		}
	}

	public void toggleOn(bool on) {
		this.level = Game.get ().level;

		// reset last state:
		this.stopTutorialExecution ();

		this.gameObject.SetActive (on);
		this.tutorialMode = false;
		this.level.trainingMode = false;
		this.tutorialScreen.SetActive(false);
		this.fingerGuide.hide ();

		if (null != this.hint) {
			this.hint.Destroy ();
		}

		this.updateActionCallback = null;
		this.blockInteractionCallback = null;
	}

	public void OpenSpeech () {
		this.toggleOn (true);

		if (null != text && string.Empty != this.text) {
			// open speech dialog:
			if (listener) {
				listener.SendMessage ("OnPlayerGuideOpened");
			}

			this.speechBubble.gameObject.SetActive (true);
			this.speechBubble.Open ();
		} else {
			// With no intro text, a pending introduction is shown instead and the level is
			// unpaused; if none is pending, the speech closes at once, which notifies the
			// listener.
			if (this.showPendingIntroduction ()) {
				this.level.pause(false);
			} else {
				this.CloseSpeech();
			}
		}
	}

	public void CloseSpeech () {
		this.speechBubble.Close ();

		if (listener) {
			listener.SendMessage ("OnPlayerGuideClosed");
		}
	}

	public void OnPlayerGuideOpened() {
	
	}

	public void OnPlayerGuideClosed() {
        var player = Game.get().player;
        // Read before unlocking, so the rank notification appears only on the first unlock; later
        // closes go straight to the next level.
        bool firstRankUnlocked = player.ranks[Ranks.Rank_0001].unlocked;
        player.unlockRank(Ranks.Rank_0001);
        this.level.updatePlayerStats();

        if (!firstRankUnlocked) {
            LevelStatsMenu statsMenu = this.level.statsMenu.GetComponent<LevelStatsMenu>();
            // The stats menu reports back to this object once its notification is closed.
            statsMenu.listener = this.gameObject;
            statsMenu.showRankNotification(Game.get().rankOfType(Ranks.Rank_0001));
        }
        else {
            this.OnStatsMenuDismissed();
        }
	}

	public void OnStatsMenuDismissed() {
		Debug.Log ("Stats Menu dismissed");
		this.level.musicOn = true;
		this.level.trainingMode = false;
		Game.get ().nextLevel (this.level);
	}

	public void confirm() {
		// Each confirm shows the next pending introduction; only when none is left does the speech
		// close.
		if (!this.showPendingIntroduction ()) {
			this.CloseSpeech ();
		}
	}

	/// <summary>
	/// Trace with inTutorial true: endTutorial calls this, gets true and returns; dismissing the
	/// popup sets the flag and calls endTutorial again, which now gets false and shows the
	/// completion message.
	/// </summary>
	private bool showInputHelp(bool inTutorial = false) {
		if (this._didShowInputHelp) {
			return false;
		}

		if (!inTutorial) {
			this.speechBubble.Close ();
		}

		this.hintLarge = Game.get ().showCustomPopup (ref this.hintLarge, 
		                                              this.popupIntroLarge, 
		                                              __.l("MSG_INTRO_PERSPECTIVE"), 
		                                              __.l("BUTTON_INFO_CLOSE"), 
		                                              this.iconMovesLimit, 
		                                              string.Empty);
		this.hintLarge.onDismiss = delegate() {
			this._didShowInputHelp = true;
			if (inTutorial) {
				this.endTutorial();
			} else {
				this.CloseSpeech ();
			}
		};

		return true;
	}

	public bool showPendingIntroduction() {
		// Introductions are tried in a fixed order and at most one is shown per call. The key is
		// written only on dismiss, so an undismissed popup is offered again next time. The
		// level-goal popup is skipped on level index 0.
		if ( !Game.get().tempStorage.ContainsKey("GUIDE_INTRO_GOAL") && 
			 this.level.index > 0 ) {
			this.speechBubble.Close ();
			Hint h = Game.get().showPopup(__.l("MSG_INTRO_LEVELGOAL"), 
			                              __.l("BUTTON_INFO_CLOSE"), 
			                              this.iconMovesLimit, 
			                              string.Empty);
			h.icon = this.iconLevelGoal;
			h.onDismiss = delegate() {
				this.CloseSpeech();
				Game.get().tempStorage["GUIDE_INTRO_GOAL"] = "true";
			};
			return true;
		}

		if ( !Game.get().tempStorage.ContainsKey("GUIDE_INTRO_REWARD") &&
			 this.level.uncollectedRewardForCompletion() ) {
			this.speechBubble.Close ();

			Hint h = Game.get().showPopup(__.l("MSG_INTRO_COMPLETIONREWARD"), 
			                              __.l("BUTTON_INFO_CLOSE"), 
			                              this.iconMovesLimit, 
			                              string.Empty);
			h.icon = this.iconCompletionReward;
			h.onDismiss = delegate() {
				this.CloseSpeech();
				Game.get().tempStorage["GUIDE_INTRO_REWARD"] = "true";
			};
			return true;
		}

		if ( !Game.get().tempStorage.ContainsKey("GUIDE_INTRO_BONUS") &&
			 this.level.uncollectedRewardForMoves() ) {
			this.speechBubble.Close ();

			Hint h = Game.get().showPopup(__.l("MSG_INTRO_MOVESREWARD"), 
			                              __.l("BUTTON_INFO_CLOSE"), 
			                              this.iconMovesLimit, 
			                              string.Empty);
			h.icon = this.iconMovesReward;
			h.onDismiss = delegate() {
				this.CloseSpeech();
				Game.get().tempStorage["GUIDE_INTRO_BONUS"] = "true";
			};
			return true;
		}

		if ( !Game.get().tempStorage.ContainsKey("GUIDE_INTRO_MOVES") &&
			 this.level.hasMovesLimit() ) {
			this.speechBubble.Close ();

			Hint h = Game.get().showPopup(__.l("MSG_INTRO_MOVESLIMIT"), 
			                              __.l("BUTTON_INFO_CLOSE"), 
			                              this.iconMovesLimit, 
			                              string.Empty);
			h.icon = this.iconMovesLimit;
			h.onDismiss = delegate() {
				this.CloseSpeech();
				Game.get().tempStorage["GUIDE_INTRO_MOVES"] = "true";
			};
			return true;
		}

		return false;
	}

	public void showHint(string text, float duration = 0) {
		// A single Hint instance is reused for every message and positioned at (30, 30) inside
		// this panel.
		if (null == this.hint) {
			GameObject obj = Instantiate (this.hintPrefab) as GameObject;
			this.hint = obj.GetComponent<Hint> ();
		}

		this.hint.text = text;
		this.hint.transform.SetParent (this.transform);
		this.hint.transform.localScale = Vector3.one;
		this.hint.gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (30, 30);
		this.hint.Appear (duration);
	}

	public void showTutorial() {
		this.level = Game.get ().level;
		this.tutorialMode = true;
        this.level.trainingMode = true;

        this.level.cam.isFixed = true;
		this.level.userInputMuted = true;
		this.tutorialScreen.SetActive (true);
		this.buttonSkipTutorial.gameObject.SetActive (true);
		// Unlike the block steps, the tutorial starts with block releases accepted.
		this._isBlocking = false;

		this.showIntroSlide(0);

		if (this.stepIndicators.Count > 0) {
			// Turns off the second Image found under the final "end" indicator.
			this.stepIndicators [this.stepIndicators.Count - 1].GetComponentsInChildren<Image> ()[1].enabled = false;
		}
	}

	public void showIntroSlide(int i) {
		this.updateActionCallback = null;

		// An out-of-range index shows no slide, but the update callback is still cleared and the
		// repeat button hidden.
		if (i >= 0 && i < this.introSlides.Count) {
			this.slideIndex = i;
			this.introSlides [i] ();
			this.updateStepIndicators (i);
		}
		this.buttonRepeatAdvice.gameObject.SetActive (false);
	}

	private void updateStepIndicators(int curStep) {
		for (int i = 0; i < this.stepIndicators.Count; i++) {
			this.stepIndicators [i].SetActive (true);
			// Example with curStep 1 and four indicators: indicator 0 is completed, 1 is active,
			// and 2 and 3 keep the default colour.
			this.stepIndicators [i].GetComponent<Image> ().color = 
				i < curStep ? this.colorStepCompleted : i > curStep ? this.colorStepDefault : this.colorStepActive;
		}
	}

	public void changeIntroSlide(int step) {
		this.showIntroSlide (this.slideIndex + step);
	}

	public void onBlockReleased(Block bl) {
		// Releases are ignored in edit mode and when no step is waiting for one.
		if (null != this.blockInteractionCallback && !level.isEditMode()) {
			this.blockInteractionCallback (bl);
		}
	}

	public void skipTutorial() {
		this.fingerGuide.hide ();
		this.buttonSkipTutorial.gameObject.SetActive (false);
		// Must run before endTutorial, which clears tutorialMode, the flag stopTutorialExecution
		// checks.
		this.stopTutorialExecution ();
		this.endTutorial ();
	}

	public void repeatStepAdvice() {
		this.showIntroSlide (this.slideIndex);
	}

	private void endTutorial() {
		this.tutorialMode = false;
		this.updateActionCallback = null;

		if (this.hint) {
			this.hint.Destroy ();
		}

		foreach (GameObject stepIndicator in this.stepIndicators) {
			stepIndicator.SetActive (false);
		}

		if (this.showInputHelp (true)) {
			return;
		}

		// mute background music - level complete:
		level.musicOn = false;
		// Music is muted and the level-complete sound played, since finishing the tutorial counts
		// as finishing the level.
		level.audioSounds.PlayOneShot(level.soundLevelCompleted);

		// success:
		this.text = __.l ("MSG_TUTORIAL_COMPLETED");

		// Makes this object the listener, so closing the completion bubble reaches
		// OnPlayerGuideClosed here.
		listener = this.gameObject;
		this.speechBubble.Open ();

		this.buttonRepeatAdvice.gameObject.SetActive (false);
		this.buttonSkipTutorial.gameObject.SetActive (false);
	}

	private void stepCompleted() {
		this.updateActionCallback = null;
		this.showHint (__.l ("MSG_TUTORIAL_WELLDONE"), 1.5f);

		// After 2.5 seconds the next slide opens. After the last slide, updateStepIndicators
		// receives the slide count: with 3 slides, indicators 0 to 2 turn completed and the end
		// indicator (index 3) turns active.
		this.StartCoroutine (this.activeRoutine = this.delayAction (delegate {
			if (this.slideIndex + 1 < this.introSlides.Count) {
				this.changeIntroSlide (1);
			} else {
				this.updateStepIndicators(this.slideIndex + 1);
				this.endTutorial();
			}
		}, 2.5f));

		this.buttonRepeatAdvice.gameObject.SetActive (false);

		if (null != adviceReminder) {
			// Stops the pending reminder, so the repeat-advice button does not appear after a
			// success.
			this.StopCoroutine (this.adviceReminder);
		}
	}

	private void setupTutorial() {
		this.fingerGuide.gameObject.SetActive (false);

		// introduction
		this.introSlides.Clear ();
		this.introSlides.Add ( this.lookInteractionStep () );
		this.introSlides.Add ( this.blockInteractionStep(0, __.l ("MSG_TUTORIAL_H_DRAG"), __.l ("MSG_TUTORIAL_TRY")) );
		this.introSlides.Add ( this.blockInteractionStep(1, __.l ("MSG_TUTORIAL_V_DRAG"), __.l ("MSG_TUTORIAL_TRY")) );

		// remove steps when called repeatedly:
		foreach (GameObject stepIndicator in stepIndicators) {
			Destroy (stepIndicator);
		}
		stepIndicators.Clear ();

		// Creates one indicator per slide plus a final one labelled as the end, placed at x = 100,
		// 190, 280, 370 for three slides and hidden until a slide is shown.
		for (int i = 0; i <= this.introSlides.Count; i++) {
			GameObject stepIndicatorObj = Instantiate (this.stepPrefab) as GameObject;
			stepIndicatorObj.GetComponentInChildren<Text>().text = 
				( i == this.introSlides.Count ) ? __.l("BUTTON_INTRO_STEP_END") : ( string.Empty + ( i + 1 ) );
			stepIndicatorObj.transform.SetParent (this.tutorialScreen.transform);
			stepIndicatorObj.transform.localScale = Vector3.one;
			stepIndicatorObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(100 + i  * 90, -68);
			stepIndicatorObj.SetActive(false);
			this.stepIndicators.Add (stepIndicatorObj);
		}
	}

	/// <summary>
	/// Outside tutorial mode nothing is stopped; otherwise the running coroutines, the camera
	/// animation and the solver are all reset.
	/// </summary>
	private void stopTutorialExecution() {
		// reset last state:
		if (this.tutorialMode) {
			if (null != this.activeRoutine) {
				this.StopCoroutine (this.activeRoutine);
			}
			if (null != this.adviceReminder) {
				this.StopCoroutine (this.adviceReminder);
			}
			level.cam.cancelAnimation ();
			puzzleSolver.reset ();
		}
	}

	private void userCallToAction(string msg) {
		// remind user to watch steps again:
		this.StartCoroutine(this.adviceReminder = this._delayShowRepeatAdvice(7));

		this.showHint (msg, 3);
	}
	private IEnumerator _delayShowRepeatAdvice(float delay) {
		yield return new WaitForSeconds(delay);
		this.buttonRepeatAdvice.gameObject.SetActive (true);
	}

	/// <summary>
	/// Timeline: after 2 seconds the finger appears and the camera orbits to 45 degrees, 3.2
	/// seconds later back to -45, and 2.8 seconds after that the finger hides and the user is
	/// prompted. The camera is freed 0.3 seconds later, and the step completes once a drag path
	/// longer than 50 is seen.
	/// </summary>
	private TutorialStep lookInteractionStep() {
		TutorialStep action = delegate {
			if(null == this.lookHandle) {
				this.lookHandle = new GameObject();
			}

			level.userInputMuted = true;
			level.cam.isFixed = true;

			this.blockInteractionCallback = null;
			this.updateActionCallback = delegate {
				if (!level.cam.isFixed) {
					if (level.cam.lastDragPath.magnitude > 50) {
						this.stepCompleted ();
					}
				}
			};

			// put handle on block (0|0|0)
			Block bl = level.blockForCoordinates(0, 0, 0);
			this.lookHandle.transform.SetParent (bl.transform);
			// The handle sits 6 units along the block's local x axis, giving the finger a point
			// beside the block at (0, 0, 0).
			this.lookHandle.transform.localPosition = new Vector3(6, 0, 0);

			// tell user:
			this.StartCoroutine(this.activeRoutine = this.delayAction(delegate { 
				this.fingerGuide.show ();
				this.fingerGuide.target = this.lookHandle.transform;
				this.level.cam.animateToOrbit (new Vector3 (45, 35, 0), 2.5f);

				// go back:
				this.StartCoroutine(this.activeRoutine = this.delayAction(delegate {

					this.level.cam.animateToOrbit (new Vector3 (-45, 35, 0), 2.5f);

					// going back is not a requirement to complete the step, it's just an appropriate gesture! ;)
					this.StartCoroutine(this.activeRoutine = this.delayAction(delegate {
						this.fingerGuide.hide ();
						this.StartCoroutine(this.delayAction(delegate {
							this._isBlocking = false;
							this.level.cam.isFixed = false;
						}, 0.3f));

						userCallToAction (__.l ("MSG_TUTORIAL_TRY"));
					}, 2.8f));
				}, 3.2f));
			}, 2));

			showHint(__.l ("MSG_TUTORIAL_LOOKAROUND"), 4);
		};

		return action;
	}

	/// <summary>
	/// Demonstration flow: after 1.5 seconds the shuffle step plays. When the solver calls
	/// stepCallback, it clears itself, waits 1.4 seconds and replays the step with a second
	/// callback. That callback, 1.8 seconds later, records the target state, reverts one shuffle
	/// step and, after 0.8 seconds more, prompts the user. Input is restored 0.5 seconds after
	/// that.
	/// </summary>
	private TutorialStep blockInteractionStep(int step, string description, string callToAction) {
		TutorialStep action = delegate {
			// set up last known and required state:
			this._isBlocking = true;
			level.userInputMuted = true;
			level.cam.isFixed = true;
			level.cam.animateToOrbit(new Vector3(-70, 15, 0), 1);

			// find optimal block and first target state:
			puzzleSolver.findOptimalBlock = ((0 == step));

			// description and init:
			showHint(description, 5);

			puzzleSolver.stepCallback = delegate {
				puzzleSolver.stepCallback = null;

				// start with the actual tutorial:
				StartCoroutine(activeRoutine = delayAction(delegate {
					// execute target move:
					puzzleSolver.stepCallback = delegate {
						puzzleSolver.stepCallback = null;

						StartCoroutine(activeRoutine = delayAction(delegate {
							this.fingerGuide.hide ();

							// store current shuffle-target;
							cubeTargetState = puzzleSolver.getCubeShuffleState ();

							// RESET LEVEL to last state:
							puzzleSolver.moveShuffleSteps (-1, true, 0.5f); // revert the PREVIOUS step (non-targeted)
							StartCoroutine(activeRoutine = delayAction(delegate {

							
								StartCoroutine(delayAction(delegate {
									// let user control again:
									this._isBlocking = false;
									level.userInputMuted = false;
									level.cam.isFixed = false;
								}, 0.5f));

								userCallToAction(__.l ("MSG_TUTORIAL_TRY"));
							}, 0.8f));
							// wait for user to drag a block...
						}, 1.8f));
					};

					puzzleSolver.playShuffleStep(step, 1.5f);
				}, 1.4f)); // 1 step back...
			};

			StartCoroutine(activeRoutine = delayAction(delegate { 
				puzzleSolver.playShuffleStep(step, 1.5f);
				// Called directly so the finger picks up the solver's new handle in the same
				// frame.
				this.Update();
				this.fingerGuide.gameObject.SetActive (true);

			}, 1.5f));

			// block interaction
			this.blockInteractionCallback = delegate(Block bl) {
				// A release counts only after the demonstration and only if the block moved. A
				// matching cube state completes the step; otherwise the puzzle goes back to the
				// previous shuffle step and the user is asked to repeat.
				if (!this._isBlocking && bl.didChangePosition()) {
					if(puzzleSolver.compareCubeStates(cubeTargetState, puzzleSolver.getCubeShuffleState())) {
						this.stepCompleted();

					} else {
						puzzleSolver.setToShuffleStep(step - 1);
						this.showHint(__.l("MSG_TUTORIAL_REPEATSTEP"), 3f);
					}
				}
			};
		};

		return action;
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, so these delays stop while timeScale is 0.
	/// </summary>
	private IEnumerator delayAction(Action action, float delay) {
		yield return new WaitForSeconds(delay);
		action ();
	}
}
