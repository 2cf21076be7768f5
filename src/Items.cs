/// <summary>
/// Item kinds used in the inventory and as reward and cost types; RealMoney marks a store-priced
/// cost.
/// </summary>
public enum Items
{
	RewardLevel1,
	RewardLevel2,
	RewardLevel3,
	RewardLevel4,
	RewardLevel5,
	RewardPlaceholder,
	Coins,
	UpgradeFullVersion,
	UpgradeAdFree,
	UpgradeSolutions,
	RealMoney // pseudo-type
}
