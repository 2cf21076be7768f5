/*
 * Keeps a UI pointer at the screen position of a world-space target each frame, and plays named
 * Animator states on request. The Animator stays disabled until the first playAnimation call.
 */
using UnityEngine;
using UnityEngine.UI;

public class FingerGuide : MonoBehaviour {

	private string lastAnimation;

	private Transform _targetTransform;
    public Transform target {
        get { return _targetTransform; }
        set { 
			_targetTransform = value; 
			// Calling Update here moves the guide at once instead of waiting for the next frame.
			Update();
		}
    }

	// Use this for initialization
	void Start () {
		this.GetComponent<Animator>().enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (null != target) {
			Vector3 pos = Camera.main.WorldToScreenPoint(target.position);
			this.GetComponent<RectTransform>().position = pos;
		}
	}

	public void playAnimation(string anim) {
		this.GetComponent<Animator>().enabled = true;
		this.GetComponent<Animator>().Play(anim);
		lastAnimation = anim;
	}

	public void show() {
		this.gameObject.SetActive(true);
	}

	public void hide() {
		this.gameObject.SetActive(false);
	}
}
