using UnityEngine;

public class LoadingSpinner : MonoBehaviour {
	public float rotationSpeed = 1.0f;
	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(0, 0, -Time.deltaTime * rotationSpeed);
	}
}
