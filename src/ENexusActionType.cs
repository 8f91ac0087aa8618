/// <summary>
/// What a nexus action changes: its team or its spawn points.
/// </summary>
public enum ENexusActionType
{
	SetTeam,
	SpawnPoints
}
