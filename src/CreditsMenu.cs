/*
 * Button handlers that pass homepage and fan page requests on to Game.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsMenu : MonoBehaviour
{
	void Start () {
	}

	void Update () {
	}

	public void openWebsite() {
		Game.get().visitHomepage();
	}

	public void openFanpage() {
		Game.get().visitFanpage();
	}
}
