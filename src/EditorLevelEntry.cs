/*
 * A level-editor list row that shows its one-based level number. It turns green while its index
 * matches the level loaded in the listener's LevelEditor, and when pressed it asks the listener to
 * load its level.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorLevelEntry : MonoBehaviour
{
	[HideInInspector]
	public GameObject listener;
	[HideInInspector]
	public int levelIndex;
	public Button button;
	public Text label;
	private bool activated;
	private Color defaultButtonColor;

	public Color color {
		set {
			defaultButtonColor = value;
		}
	}

	void Start () {
	}

	void Update () {
		label.text = __.l("TERM_LEVEL") + ": " + (levelIndex + 1);
		activated = levelIndex == listener.GetComponent<LevelEditor>().levelData.index;
		button.image.color = activated ? Color.green : defaultButtonColor;
	}

	public void load() {
		if (listener) {
			listener.SendMessage("loadLevelByIndex", levelIndex);
		}
	}
}
