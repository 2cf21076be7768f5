using System;

/// <summary>
/// A number of units of one item: an inventory entry, a reward or a cost.
/// </summary>
[Serializable]
public class ItemData {
	public Items type;
	public int units;

	public ItemData() {}

	public ItemData(Items type, int units) {
		this.type = type;
		this.units = units;
	}
}
