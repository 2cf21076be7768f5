/*
 * Profile panel with tab highlighting and a single shared modal instance. Update colors each tab
 * as active when the tab's object name equals the MenuSystem's current screen. openModalWindow
 * builds the modal from Game's prefab on first use, places it under the first Canvas found and
 * caches it in modalProfile; later calls reuse it. open re-seats the panel in its parent before
 * showing it, and close deactivates it and raises onClose.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileMenu : MonoBehaviour {

	public static ProfileMenu modalProfile;
	public Button[] tabs;
	public Color colorTabActive;
	public Color colorTabInactive;
	
	public event System.Action<ProfileMenu> onClose;

	// Use this for initialization
	void Start () {
		Update ();
	}
	
	// Update is called once per frame
	void Update () {
		if (null != tabs) {
			string currentScreen = GetComponent<MenuSystem>().currentScreen;
			foreach(Button tab in tabs) {
				tab.image.color = currentScreen==(tab.name)?colorTabActive:colorTabInactive;
			}
		}
	}

	public void open() {
		place ();	
		gameObject.SetActive (true);
	}

	private void place() {
		Transform parentTransform = gameObject.transform.parent;
		// Re-attaches to the same parent, then zeroes local position, scale and the RectTransform
		// offsets from its anchors.
		gameObject.transform.parent = null;
		transform.SetParent (parentTransform);
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		GetComponent<RectTransform>().offsetMin = new Vector2 (0,0);
		GetComponent<RectTransform>().offsetMax = new Vector2 (0,0);
	}

	public void close() {
		gameObject.SetActive (false);
		if (null != onClose) {
			onClose(this);
		}
	}

	public void openModal() {
		openModalWindow ();
	}
	
	public void closeModal() {
		closeModalWindow ();
	}

	public static ProfileMenu openModalWindow() {
		GameObject modalPrefab = Game.get().modalProfilePrefab;
		// Returns null when no modal prefab is configured, so callers must handle that.
		if (null == modalPrefab) {
			return null;
		}
		// Built only once; after that the cached instance is reopened.
		if (null == modalProfile) {
			GameObject profileObject = (GameObject)Instantiate (modalPrefab, Vector3.zero, Quaternion.identity);
			GameObject canvas = ((Canvas)FindObjectOfType (typeof(Canvas))).gameObject;
			profileObject.transform.SetParent(canvas.transform);
			modalProfile = profileObject.GetComponent<ProfileMenu>();
		}
		modalProfile.open ();
		return modalProfile;
	}

	public static void closeModalWindow() {
		if (null != modalProfile) {
			modalProfile.close();
		}
	}
}
