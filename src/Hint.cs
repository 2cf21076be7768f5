/*
 * A popup hint whose text, icon and button labels are set through write-only properties. Appear
 * plays the show animation, optionally for a limited time after which Update dismisses it. Dismiss
 * plays the hide animation, calls onDismiss and destroys the object after disableAfterSeconds. The
 * button handlers forward to Game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Hint: MonoBehaviour {
	public delegate void Callback();

	public float disableAfterSeconds = 0.5f;	// disable seconds after hide animation.
	
	public Text textComponent;
	public Image iconLarge;
	public Image iconCorner;
	public Button buttonConfirm;
	public Button buttonCancel;

	[HideInInspector] public Callback onDismiss;

	private float appearTime;
	private float stayDuration;
	private Animator animator;
	
	public string text {
		set {
			if (value == null) return;
			textComponent.text = value;
		}
	}

	public Sprite icon {
		set {
			if( null != iconLarge ){
				iconLarge.sprite = value;
			}
		}
	}

	public string buttonConfirmText {
		set {
			if( null != buttonConfirm && value != null ){
				buttonConfirm.GetComponentInChildren<Text>().text = value;
			}
		}
	}
	public string buttonCancelText {
		set {
			if( null != buttonCancel && value != null ){
				buttonCancel.GetComponentInChildren<Text>().text = value;
			}
		}
	}

	void Awake(){
		animator = GetComponent<Animator>();
	}

	void Update(){
		// A stay duration of 0 keeps the hint until it is dismissed; Appear(3) dismisses it about
		// 3 seconds after it appears.
		if (stayDuration > 0 && Time.time - appearTime > stayDuration) {
			Dismiss ();
		}
	}

	public void Appear( float duration = 0, bool modal = false ){
		// Cancels a destroy still pending from an earlier Dismiss, so a hint shown again is not
		// removed.
		StopCoroutine("_disableDelayed");
		gameObject.SetActive(true);
		GetComponent<Animator>().SetBool( "modal", modal );
		GetComponent<Animator>().SetBool( "hide", false );
		stayDuration = duration;
		appearTime = Time.time;
	}
	public void Dismiss(){
		// Zeroing this stops Update from calling Dismiss again on every frame.
		stayDuration = 0;
		animator.SetBool( "hide", true );
		if (onDismiss != null) {
			onDismiss();
		}
		// The delay leaves time for the hide animation before the object is destroyed.
		StartCoroutine("_disableDelayed",disableAfterSeconds);
	}

	public void Destroy(){
		Object.Destroy (gameObject);
	}

	private IEnumerator _disableDelayed( float delay ){
		yield return new WaitForSeconds(delay);
		Object.Destroy( gameObject );
	}

	public void openProfileMenu(){
		Game.get().openProfileMenu();
	}
	public void openUpgradesMenu(int tab){
		Game.get().openUpgradesMenu (tab);
	}
	public void openPrivacy(){
		Game.get ().openPrivacy ();
	}
	public void acceptTerms(){
		// Starts the dismissal before Game handles the acceptance.
		Dismiss();
		Game.get().acceptTerms();
	}
}
