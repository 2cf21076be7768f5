/*
 * Keeps the player's profiles in memory and on disk, and exposes the active profile's inventory,
 * ranks and per-level stats to the rest of the game. On Awake the storage path is resolved, all
 * profiles are read through DataStorage, and profile 0 becomes the active one. If nothing was
 * loaded, a fresh profile holding the starting coins is created and written back at once. The
 * nested Inventory, RankSystem and ProfileData classes work with dictionaries but persist plain
 * arrays: an OnSerializing hook copies each dictionary into its array, and an OnDeserialized hook
 * rebuilds the dictionary, so all changes must go through the dictionaries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class Player : MonoBehaviour {
	/// <summary>
	/// Only honoured in the editor: when set, any saved profiles are ignored and a new profile is
	/// created and saved over the file.
	/// </summary>
	public bool debugReset = false;
	private ProfileData _profile;
	/// <summary>
	/// Holds just the file name until Awake replaces it with the full path returned by
	/// userDataPath.
	/// </summary>
	public string profilesFile = "profiles.dat";
	public int startCoinBalance = 100;

	[HideInInspector]
	public List<ProfileData> userProfiles = new List<ProfileData>();

	private bool isLoaded = false;

	// properties:
	public ProfileData profile {
		// Reading never yields null: if the backing field is null, including after null was
		// assigned, a new profile is created and credited with startCoinBalance coins.
		get {
			if (this._profile == null) {
				Debug.Log ("Create new user profile");
				this._profile = new ProfileData();

				this._profile.inventory.addItemUnits (Items.Coins, this.startCoinBalance);
			}
			return this._profile;
		}
		set {
			this._profile = value;
		}
	}

	public Inventory inventory {
		get { 
			return this.profile.inventory;
		}
	}

	public RankSystem ranks {
		get { 
			return this.profile.ranks;
		}
	}

	private void Awake() {
		this.profilesFile = DataStorage.get ().userDataPath (this.profilesFile);

		if (!this.isLoaded) {
			this.loadAllProfiles ();
			// When the saved file held an empty array, index 0 is out of range and nothing is
			// selected, so the lazy getter later creates a profile that is not in userProfiles.
			this.loadProfile (0);
			this.isLoaded = true;
		}
	}

	// Use this for initialization
	private void Start () {
	
	}
	
	// Update is called once per frame
	private void Update () {
		
	}

	public void loadAllProfiles() {
		// A non-null result that is not a ProfileData array makes this cast throw.
		ProfileData[] loadedProfiles = (ProfileData[]) DataStorage.get ().Load (profilesFile);
		if (null == loadedProfiles || (Application.isEditor && debugReset)) {
			// create new user profile:
			this.userProfiles.Add (this.profile);
			this.saveProfiles ();
		} else {
			this.userProfiles.AddRange(loadedProfiles);
		}

		Debug.Log("User Profiles found: " + this.userProfiles.Count);
	}

	public void saveProfiles() {
		// Writes the whole list, which fires the OnSerializing hooks of each profile, inventory
		// and rank system.
		DataStorage.get ().Save (this.userProfiles.ToArray(), this.profilesFile);
	}

	public void loadProfile(int idx) {
		// An out-of-range index or a null entry leaves the current profile unchanged without any
		// error.
		if (idx >= 0 && idx < this.userProfiles.Count && null != this.userProfiles[idx]) {
			this.profile = this.userProfiles[idx];
		}
	}

	/// <summary>
	/// Get-or-create: a missing entry is added to levelStatsMap, so it is persisted with the
	/// profile on the next save.
	/// </summary>
	public Level.LevelStatsData levelStats(int levelUID) {
		if (this.profile.levelStatsMap.ContainsKey (levelUID)) {
			return this.profile.levelStatsMap [levelUID];
		}
		// create new stats:
		Level.LevelStatsData stats = new Level.LevelStatsData();
		stats.level = levelUID;
		this.profile.levelStatsMap [levelUID] = stats;
		return stats;
	}

	/// <summary>
	/// Returns only ranks unlocked by this call. Example: a rank needing 50 coins and 3 of another
	/// item, with 80 coins and 2 of that item, passes the coins check, fails the second and stays
	/// locked. A rank whose requirements are empty or all zero units is never unlocked here, since
	/// the flag stays false.
	/// </summary>
	public List<Game.CollectableRank>updateRanks() {
		List<Game.CollectableRank> newRanks = new List<Game.CollectableRank> ();
		foreach (Game.CollectableRank collectableRank in Game.get().ranks) {
			// The rank indexer creates a missing entry, so this check also adds every rank type to
			// the rank map.
			bool unlocked = this.ranks [collectableRank.type].unlocked;
			if (unlocked) {
				continue;
			}

			bool hasRequiredCollectables = false;
			foreach (ItemData requiredItem in collectableRank.requiredCollectables) {
				if (0 == requiredItem.units) {
					continue;
				}

				ItemData item = this.inventory.getItem (requiredItem.type);
				// Overwritten per requirement, but the break below means it ends true only when
				// every non-zero requirement is met.
				hasRequiredCollectables = null != item && !(item.units < requiredItem.units);

				// stop checking:
				if (!hasRequiredCollectables) {
					break;
				}
			}

			// rank unlocked:
			if (hasRequiredCollectables) {
				this.ranks [collectableRank.type].unlocked = true;
				newRanks.Add (collectableRank);
			}
		}

		return newRanks;
	}

	public void unlockRank(Ranks rankType) {
		this.ranks [rankType].unlocked = true;
	}

	[Serializable]
	public class RankSystem {
		/// <summary>
		/// Only valid right after a save or load; between those the dictionary is the source of
		/// truth.
		/// </summary>
		RankData[] ranks = new RankData[0]; // save as an array

		[NonSerialized]
		private Dictionary<Ranks, RankData> _ranksMap = new Dictionary<Ranks, RankData>();

		/// <summary>
		/// Reading an unknown type inserts a new RankData for it, so lookups grow the map and the
		/// saved data.
		/// </summary>
		public RankData this[Ranks type] {
			get { 
				if (!this._ranksMap.ContainsKey (type)) {
					RankData data = new RankData();
					data.type = type;
					this._ranksMap [type] = data;
				}
				return this._ranksMap [type];
			}
		}

		public List<RankData> allRanks {
			get { 
				List<RankData> all = new List<RankData> ();
				all.AddRange (this._ranksMap.Values);
				return all;
			}
		}

		[OnDeserialized]
		internal void deserialize(StreamingContext context) {
			// Binary deserialization does not run field initializers, so the non-serialized map
			// would be null without this rebuild. Dictionary.Add throws if the saved array holds
			// the same type twice.
			this._ranksMap = new Dictionary<Ranks, RankData> ();
			if (null != this.ranks) {
				foreach (RankData item in this.ranks) {
					this._ranksMap.Add (item.type, item);
				}
			}
		}

		[OnSerializing]
		internal void serialize(StreamingContext context) {
			this.ranks = new RankData[this._ranksMap.Values.Count];
			this._ranksMap.Values.CopyTo (this.ranks, 0);
		}
	}

	[Serializable]
	public class Inventory {
		/// <summary>
		/// Mirror of _itemsMap used only for persistence; refreshed by serialize and read back by
		/// deserialize.
		/// </summary>
		ItemData[] items = new ItemData[0]; // save as an array

		[NonSerialized]
		Dictionary<Items, ItemData> _itemsMap = new Dictionary<Items, ItemData>(); // work with a map

		public delegate void InventoryChangeEvent(ItemData item);
		/// <summary>
		/// Subscribers are not saved, so after a load the event is empty and listeners must
		/// subscribe again.
		/// </summary>
		[field: NonSerializedAttribute]
		public event InventoryChangeEvent onItemsChanged;

		public ItemData getItem(Items type) {
			if (this._itemsMap.ContainsKey (type)) {
				return this._itemsMap [type];
			}

			return null;
		}

		/// <summary>
		/// An item reduced to 0 units stays in the map but reports false for the default minUnits
		/// of 1.
		/// </summary>
		public bool hasItem(Items type, int minUnits = 1) {
			return ( this._itemsMap.ContainsKey (type) && 
			         !(this._itemsMap[type].units < minUnits) );
		}

		public List<ItemData> allItems	{
			get {
				List<ItemData> all = new List<ItemData>();
				all.AddRange (this._itemsMap.Values);
				return all;
			}
		}

		/// <summary>
		/// Example: with 100 coins, adding 25 stores 125 and raises onItemsChanged with that item;
		/// an unknown type is created with exactly the given units.
		/// </summary>
		public ItemData addItemUnits(Items type, int units = 1) {
			ItemData item = null;

			if (!this._itemsMap.ContainsKey (type)) {
				item = this.createItem (type, units);
				this._itemsMap [type] = item;
			} else {
				item = this._itemsMap [type];
				item.units += units;
			}

			triggerChangeEvent (item);

			return item;
		}

		public ItemData setItemUnits(Items type, int units = 1) {
			ItemData item = null;

			if (!this._itemsMap.ContainsKey (type)) {
				item = this.createItem (type, units);
				this._itemsMap [type] = item;
			} else {
				item = this._itemsMap [type];
				item.units = units;
			}

			triggerChangeEvent (item);

			return item;
		}

		public int removeItemUnits(Items type, int units = 1) {
			int newUnitCount = 0;

			if (this._itemsMap.ContainsKey (type)) {
				ItemData item = this._itemsMap [type];

				// remove as many as you can:
				item.units = newUnitCount = Mathf.Max (0, item.units - units);

				triggerChangeEvent (item);
			}

			return newUnitCount;
		}

		public void removeItemFully(Items type) {
			if (this._itemsMap.ContainsKey (type)) {
				this._itemsMap.Remove (type);

				// Handlers receive null here, so they must not assume an item is passed.
				triggerChangeEvent (null);
			}
		}

		/// <summary>
		/// Only builds the item; it is not added to the map.
		/// </summary>
		public ItemData createItem(Items type, int units = 1) {
			return new ItemData () {
				type = type,
				units = units
			};
		}

		[OnDeserialized]
		internal void deserialize(StreamingContext context) {
			Debug.Log ("Deserializing Player Inventory");

			this._itemsMap = new Dictionary<Items, ItemData> ();
			if (null != this.items) {
				foreach (ItemData item in this.items) {
					this._itemsMap.Add (item.type, item);
				}
			}
		}

		[OnSerializing]
		internal void serialize(StreamingContext context) {
			Debug.Log ("Serializing Player Inventory");

			this.items = new ItemData[this._itemsMap.Values.Count];
			this._itemsMap.Values.CopyTo (this.items, 0);
		}

		private void triggerChangeEvent(ItemData item) {
			if (null != this.onItemsChanged) {
				this.onItemsChanged (item);
			}
		}
	}

	[Serializable]
	public class ProfileData {
		public string nickname = string.Empty;
		public string firstName = string.Empty;
		public string lastName = string.Empty;
		public string email = string.Empty;

		public Inventory inventory = new Inventory();
		public RankSystem ranks = new RankSystem();

		private Level.LevelStatsData[] levelStats = new Level.LevelStatsData[0];

		[NonSerialized]
		public Dictionary<int, Level.LevelStatsData> levelStatsMap = new Dictionary<int, Level.LevelStatsData> ();

		private string _UID;
		/// <summary>
		/// Generated on first read as a 32-digit hex GUID string without dashes.
		/// </summary>
		public string UID {
			get { 
				if (null == this._UID) {
					this._UID = this._generateUID ();
				}
				return this._UID;
			}
		}

		private string _generateUID() {
			return Guid.NewGuid ().ToString ("N");
		}

		// serialization stuff:

		[OnDeserialized]
		internal void deserialize(StreamingContext context) {
			Debug.Log ("Deserializing Player Profile");

			this.levelStatsMap = new Dictionary<int, Level.LevelStatsData> ();
			if (null != this.levelStats) {
				foreach (Level.LevelStatsData stats in this.levelStats) {
					// Each level key must be unique, since Dictionary.Add throws on duplicates.
					this.levelStatsMap.Add (stats.level, stats);
				}
			}

			// init empty ranks:
			if (null == this.ranks) {
				// A saved profile whose ranks field is null gets an empty rank system, so ranks is
				// never null after loading.
				this.ranks = new RankSystem ();
			}
		}

		[OnSerializing]
		internal void serialize(StreamingContext context) {
			Debug.Log ("Serializing Player Profile");

			// Forces the UID to exist before writing so the profile keeps the same id across
			// loads.
			this._UID = this.UID;
			this.levelStats = new Level.LevelStatsData[this.levelStatsMap.Values.Count];
			this.levelStatsMap.Values.CopyTo (this.levelStats, 0);
		}
	}
}
