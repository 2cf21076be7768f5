/*
 * Gives a UI Button a click sound and property access to its image color, label text and icon.
 * Start registers OnClick, which plays soundClick through the first AudioSource found in the
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour {
	public Text textComponent;
	public Image iconComponent;
	public AudioClip soundClick;

	// Use this for initialization
	void Start () {
		GetComponent<Button>().onClick.AddListener(()=>{OnClick();});
	}
	
	// Update is called once per frame
	void Update () {		
	}

	public Color color {
		get { return GetComponent<Image>().color; }
		set { GetComponent<Image>().color = value; }
	}

	public string text {
		get { return textObject.text; }
		set { textObject.text = value; }
	}

	public Image icon {
		get { return iconComponent; }
		set { iconComponent = value; }
	}
	
	public bool iconEnabled {
		get { return iconComponent.gameObject.activeSelf; }
		set { iconComponent.gameObject.SetActive(value); }
	}

	public Text textObject {
		// Falls back to the first child Text when no label is assigned; the lookup repeats on
		// every access.
		get { return (null!=textComponent)?textComponent:GetComponentInChildren<Text>(); }
	}

	public void OnClick() {
		UnityEngine.Object.FindObjectOfType<AudioSource>().PlayOneShot(soundClick);
	}
}
