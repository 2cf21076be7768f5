/*
 * Rank and reward indicator that shows a label, a counter and an icon. activate restarts the
 * object when turning on, by switching it off and on again, and sets the Animator's "active" flag
 * to false when turning off. Update re-syncs _isActive with the object's real state. setHidden
 * hides it immediately without any animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardIndicator : MonoBehaviour {
	public Text label;
	public Text counterLabel;
	public Image rewardIcon;

	private bool _isActive;

	public bool activate {
		set {
			if (value && !_isActive) {
				appear();
			} else if (!value && _isActive) {
				hide ();
			}
			_isActive = value;
		}
		// no getter
	}

	public bool greyedOut{
		set {
			// Adds a CanvasGroup on first use; greyed out means alpha 0.3, otherwise 1.
			if (null==GetComponent<CanvasGroup>()) {
				gameObject.AddComponent<CanvasGroup>();
			}
			GetComponent<CanvasGroup>().alpha = (value)?0.3f:1.0f;
		}
	}

	public string text {
		set { label.text = value; }
	}
	public string counter {
		set { counterLabel.text = value; }
	}

	void Awake () {

	}

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {	
		_isActive = gameObject.activeSelf;
	}

	private void appear() {
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}

	private void hide() {
		GetComponent<Animator>().SetBool("active", false);
	}

	public void setHidden() {
		_isActive = false;
		gameObject.SetActive(false);
	}
}
