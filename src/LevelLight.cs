using UnityEngine;

public class LevelLight : MonoBehaviour {
	public GameCamera cam;
	private Vector3 _lastViewOrbit;
	private Quaternion _startRotation;

	// Use this for initialization
	void Start () {
		if(null != cam) {
			_lastViewOrbit = cam.viewOrbit;
		}
		_startRotation = transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {
		if(null == cam) {
			return;
		}

		float dy = cam.viewOrbit.y - _lastViewOrbit.y;
		transform.rotation = _startRotation;
		transform.RotateAround(cam.target, Vector3.up, dy);
	}
}
