/*
 * One entry in the rank list. refresh shows the localized rank name and the rank's icon if it is
 * unlocked or pre-unlocked, otherwise the locked sprite; collectable and data must be assigned
 * before refresh is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankMenuItem : MonoBehaviour {
	public Button button;
	public Text label;
	public Text counter;
	public Sprite spriteLocked;
	public Material materialInactive;
	private Material materialDefault;

	[HideInInspector]
	public Game.CollectableRank collectable;
	[HideInInspector]
	public RankData data;
	
	// Use this for initialization
	void Start () {
		materialDefault = button.image.material;
	}
	
	// Update is called once per frame
	void Update () {	
	}

	public void refresh() {
		label.text = __.l (collectable.nameIdentifier);

		if (data.unlocked || collectable.preUnlocked) {
			icon = collectable.icon;
		} else {
			icon = spriteLocked;
		}
	}

	public Sprite icon {
		set {
			button.image.sprite = value;
		}
	}
}
