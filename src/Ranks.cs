/// <summary>
/// Twenty rank identifiers, Rank_0000 to Rank_0019, numbered 0 to 19 in declaration order.
/// </summary>
public enum Ranks {
	Rank_0000,
	Rank_0001,
	Rank_0002,
	Rank_0003,
	Rank_0004,
	Rank_0005,
	Rank_0006,
	Rank_0007,
	Rank_0008,
	Rank_0009,
	Rank_0010,
	Rank_0011,
	Rank_0012,
	Rank_0013,
	Rank_0014,
	Rank_0015,
	Rank_0016,
	Rank_0017,
	Rank_0018,
	Rank_0019
}
