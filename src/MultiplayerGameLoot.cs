using UnityEngine;

/// <summary>
/// Loot the nexus: players stand in a loot nexus that holds points for TimeToLootNexus seconds to
/// take PointsPerLoot points for themselves, which empties the nexus for LootRespawnDelay seconds.
/// The first team to reach PointsToWin wins; otherwise the leading team wins when time runs out.
/// </summary>
[CreateAssetMenu(menuName = "Defines/Multiplayer/Loot Game")]
public class MultiplayerGameLoot : MultiplayerGameData
{
    [Header("Loot Nexus")]
    [Tooltip("Seconds a player must stay in a loot nexus to loot it")]
    public float TimeToLootNexus = 3f;
    [Tooltip("Points one loot gives to the looting player")]
    public int PointsPerLoot = 1;
    [Tooltip("Seconds a looted nexus stays empty before its points come back")]
    public float LootRespawnDelay = 10f;
    [Tooltip("Team score that wins the game")]
    public int PointsToWin = 10;

    /// <summary>
    /// Also needs a loot nexus to take points from.
    /// </summary>
    public override bool CanCreateGame(out string error)
    {
        if (!base.CanCreateGame(out error))
        {
            return false;
        }
        if (!MultiplayerGameState.GetTeamNexuses(true).ContainsKey(EMultiplayerTeam.Loot))
        {
            error = "A loot nexus is needed for this game";
            return false;
        }
        return true;
    }

    /// <summary>
    /// A team reaching PointsToWin ends the game at once; the time limit of the base game still
    /// applies.
    /// </summary>
    public override bool CanEndGame(MultiplayerGameState gameState, float timer, out MultiplayerGameState.EGameResult result, out EMultiplayerTeam winningTeam)
    {
        GetLeadingTeam(gameState, out EMultiplayerTeam leadingTeam, out int leadingScore);
        if (PointsToWin > 0 && leadingScore >= PointsToWin && leadingTeam != EMultiplayerTeam.NONE)
        {
            result = MultiplayerGameState.EGameResult.GameOver;
            winningTeam = leadingTeam;
            return true;
        }
        return base.CanEndGame(gameState, timer, out result, out winningTeam);
    }

    /// <summary>
    /// A player hit while looting loses the time already spent in the nexus.
    /// </summary>
    public override void OnShotHitPlayer(ShootInfo shootInfo, ref MultiplayerGameState.PlayerState shooter, ref MultiplayerGameState.PlayerState target)
    {
        bool enemyHit = shooter.PlayerNetId != target.PlayerNetId && shooter.Team != target.Team;
        base.OnShotHitPlayer(shootInfo, ref shooter, ref target);
        if (enemyHit && MultiplayerGameState.instance.RuntimeLogic is MultiplayerGameLootRuntimeState lootRuntimeState)
        {
            lootRuntimeState.ResetPlayerTimer(target.PlayerNetId);
        }
    }

    public override MultiplayerGameRuntimeState GetRuntimeState()
    {
        return new MultiplayerGameLootRuntimeState();
    }
}
