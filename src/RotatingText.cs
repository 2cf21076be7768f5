using UnityEngine;

public class RotatingText : MonoBehaviour {
	public float speed = 0.5f;
	public Vector3 rotation = Vector3.zero;

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {	
		Vector3 ping = rotation * (Mathf.PingPong(Time.time*speed, 2.0f) - 1.0f);
		transform.rotation = Quaternion.Euler(ping);
	}
}
