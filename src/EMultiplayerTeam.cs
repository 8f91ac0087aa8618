/// <summary>
/// A team in a multiplayer mini-game. Serialized as a short; values run from zero without gaps.
/// Value 0 is the loot nexus, which no player belongs to; NONE is a gun outside any team.
/// </summary>
public enum EMultiplayerTeam : short
{
	Loot,
	Team_1,
	Team_2,
	Team_3,
	Team_4,
	NONE
}
