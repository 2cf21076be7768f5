using UnityEngine;

public class LevelLight : MonoBehaviour {
	public GameCamera cam;
	private Vector3 _startViewOrbit;
	private Quaternion _startRotation;

	// Use this for initialization
	void Start () {
		if(null != cam) {
			_startViewOrbit = cam.viewOrbit;
		}
		_startRotation = transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {
		if(null == cam) {
			return;
		}

		float dy = cam.viewOrbit.y - _startViewOrbit.y;
		transform.rotation = _startRotation;
		transform.RotateAround(cam.target, Vector3.up, dy);
	}
}
