using UnityEngine;

public class PulsingText : MonoBehaviour {
	public float scaleOffset = .5f;
	public float pulseSpeed = .5f;

	Vector3 _originalScale;

	// Use this for initialization
	void Start () {
		this._originalScale = this.transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		float scale = Mathf.PingPong (Time.time * this.pulseSpeed, this.scaleOffset) + 1;
		this.transform.localScale = this._originalScale * scale;
	}
}
