/*
 * Lists every rank and shows the player's current rank. The first enable builds one item per rank
 * from the prefab; later enables only refresh those items. refreshProfile takes the last unlocked
 * or pre-unlocked rank, in the order of Game's rank list, as the displayed rank.
 */
using UnityEngine;
using UnityEngine.UI;

public class RanksMenu : MonoBehaviour {
	public GameObject itemPrefab;
	public GameObject itemsList;
	public Text labelRank;
	public Image imageRank;
	public bool preloadItems;
	private RankData _highestRank;
	private bool _itemsLoaded;

	// Use this for initialization
	void Start () {	
		// OnEnable runs before Start, so this flag keeps the items from being built twice.
		if (preloadItems && !_itemsLoaded) {
			loadItems ();
		}
	}
	
	// Update is called once per frame
	void Update () {	
	}

	void OnEnable() {
		if (_itemsLoaded) {
			refreshItems();
		} else {	
			loadItems ();
		}
		refreshProfile ();
	}

	private void refreshProfile() {
		foreach (Game.CollectableRank collectable in Game.get().ranks) {
			RankData data 	= Game.get().player.ranks[collectable.type];
			if (data.unlocked || collectable.preUnlocked) {
				_highestRank = data;
			}
		}

		// If no rank qualifies, the labels keep their previous contents.
		if (null != _highestRank) {
			Game.CollectableRank rank = Game.get().rankOfType(_highestRank.type);
			labelRank.text = ""+__.l(rank.nameIdentifier);
			imageRank.sprite = rank.icon;
		}
	}

	private void loadItems() {
		foreach (Game.CollectableRank collectable in Game.get().ranks) {
		
			GameObject itemObject = (GameObject)Instantiate(itemPrefab);
			itemObject.transform.SetParent(itemsList.transform);
			itemObject.transform.localScale = Vector3.one;
			RankMenuItem rankItem = itemObject.GetComponent<RankMenuItem>();
			rankItem.collectable = collectable;
			rankItem.data = Game.get().player.ranks[collectable.type];
			rankItem.refresh();
		}
		_itemsLoaded = true;
	}

	private void refreshItems() {
		foreach(Transform itemTransform in itemsList.transform) {
			itemTransform.gameObject.GetComponent<RankMenuItem>().refresh();
		}
	}

}
