using System;

/// <summary>
/// A rank of the player's profile and whether it is unlocked.
/// </summary>
[Serializable]
public class RankData {
	public Ranks type;
	public bool unlocked;
}
