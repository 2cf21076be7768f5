/*
 * One inventory row. refresh copies the collectable's icon and name into the button and label, and
 * shows the units held. When the player has no data for the item, it shows the placeholder icon
 * and 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryMenuItem : MonoBehaviour {

	public Sprite icon { set { 
			button.image.sprite = value; 
		} 
	}

	public Button button = null;
	public Text label = null, counter = null;
	[HideInInspector]
	public Game.CollectableItem collectable;
	[HideInInspector]
	public ItemData data;

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void refresh() {
		icon = collectable.icon;
		label.text = __.l(collectable.nameIdentifier);
		counter.text = "" + ((data != null) ? data.units : 0);
        if (data == null)
        {
            icon = Game.get().collectableOfType(Items.RewardPlaceholder).icon;
        }
	}
}
