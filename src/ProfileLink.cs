using UnityEngine;

public class ProfileLink : MonoBehaviour {

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {	
	}

	public void openProfile() {
		ProfileMenu.openModalWindow();
	}

	public void closeProfile() {
		ProfileMenu.closeModalWindow();
	}
}
