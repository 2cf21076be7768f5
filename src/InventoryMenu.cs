/*
 * Lists the player's collectable items, shows the coin count and opens one shared upgrades window.
 * Start subscribes to inventory changes so the coin label refreshes, and OnDestroy unsubscribes.
 * OnEnable builds the item rows once and afterwards only refreshes their data. The upgrades window
 * is held in a static field, so all menus reuse one instance parented to the main canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryMenu : MonoBehaviour {
	public GameObject itemPrefab;
	public GameObject itemsList;
    public Text labelCoins = null;
	public bool preloadItems = false;
	public static UpgradesMenu modalUpgrades;
	private bool _itemsLoaded = false;
	private Player.Inventory _inventory;
	private Player.Inventory.InventoryChangeEvent _onItemsChanged;

	// Use this for initialization
	void Start () {
		_inventory = Game.get().player.inventory;
		// The handler is kept in a field so OnDestroy can remove this exact delegate.
		_inventory.onItemsChanged += _onItemsChanged = (ItemData item) => {
			this.updateUI();
		};

		// Unity runs OnEnable before Start, so on an active object the items are usually loaded
		// already and this branch is skipped.
		if (preloadItems && !_itemsLoaded) {
			this.loadItems();
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnDestroy() {
		// This guard covers objects destroyed before Start ran, since the subscription happens in
		// Start.
		if (null != _inventory) {
			_inventory.onItemsChanged -= _onItemsChanged;
		}
	}

    void OnBecameVisible()
    {
        this.updateUI();
    }

	void OnEnable()
    {
        if (_itemsLoaded){
            refreshItems();
        }
        else {
            loadItems();
        }
		this.updateUI();
	}

	public void openModalUpgrades(int withOption = 0) {
		InventoryMenu.openModalUpgradesWindow(withOption);
	}

	public static UpgradesMenu openModalUpgradesWindow(int withOption = 0) {
		GameObject uiPrefab = Game.get().modalUpgradesPrefab;
		if (null == uiPrefab) {
			return null;
		}

		// Unity's == null is also true once the held UpgradesMenu has been destroyed, so a new
		// window is created in that case.
		if (null == modalUpgrades) {
			GameObject entryObject = Instantiate(uiPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			GameObject canvas = Game.mainCanvas.gameObject;
			entryObject.transform.SetParent(canvas.transform);

			modalUpgrades = entryObject.GetComponent<UpgradesMenu>();
		}
		
		modalUpgrades.open(withOption);
		return modalUpgrades;
	}

	public void earnCoins() {
		openModalUpgrades(0);
	}

	public void buyCoins() {
		openModalUpgrades(1);
	}

	private void updateUI() {
		if (null != labelCoins) {
            ItemData item = Game.get().player.inventory.getItem(Items.Coins);
            if (item != null){
			    labelCoins.text = ""+item.units;
            }
		}
	}

    private void refreshItems()
    {
        foreach (Transform child in itemsList.transform)
        {
	        // update item data
	        InventoryMenuItem p = child.gameObject.GetComponent<InventoryMenuItem>();
            if (null != p) {
	            // The data is fetched again by type because the player's holdings may have changed
	            // since the row was built. It may be null when nothing is held.
	            p.data = Game.get().player.inventory.getItem(p.collectable.type);
                p.refresh();
            }
        }
    }


	private void loadItems() {
		if (null == itemsList) {
			return;
		}

		foreach (Game.CollectableItem item in Game.get().collectables) {
			// Items that are not collectable get no row.
			if (!item.isCollectable) {
				continue;
			}

			GameObject entryObject = Instantiate(itemPrefab) as GameObject;
			entryObject.transform.SetParent(itemsList.transform);
			entryObject.transform.localScale = Vector3.one;

			// assign data to item model
			InventoryMenuItem p = entryObject.GetComponent<InventoryMenuItem>();
			p.collectable = item;
	        p.data = Game.get().player.inventory.getItem(item.type);
            p.refresh();
		}

		_itemsLoaded = true;
	}
}
