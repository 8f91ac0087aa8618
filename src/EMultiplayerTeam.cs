/// <summary>
/// A team in a multiplayer mini-game. Serialized as a short; values run from zero without gaps.
/// </summary>
public enum EMultiplayerTeam : short
{
	NONE,
	Team_1,
	Team_2,
	Team_3,
	Team_4,
	Loot
}
