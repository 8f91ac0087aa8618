/// <summary>
/// Tells clients that a player looted a nexus, carrying the points and the point respawn delay, and
/// hands the whole object to MultiplayerGameState.LootNexusByPlayer.
/// </summary>
public class MultiplayerGameLootNexusInfo : NetworkActionInfo
{
    public uint playerID;
    public uint nexusID;
    public int points;
    public float pointsRespawnDelay;

    public override void ProcessOnClient()
    {
        MultiplayerGameState.instance.LootNexusByPlayer(this);
    }

    public override string ToString()
    {
        return $"{base.ToString()} SetNexusTeamInfo: tick: {tick}, playerID: {playerID}, nexusID: {nexusID}, points: {points}, pointsRespawnDelay: {pointsRespawnDelay}";
    }
}
