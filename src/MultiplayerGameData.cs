using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rules of one multiplayer mini-game, listed in GameDefines.multiplayerGames and picked by
/// uniqueId. MultiplayerGameState runs the phases (ready-up, countdown, running, end) and asks this
/// asset when a game may be created, started and ended and how shots score. This base game is a
/// plain team shoot-out: hits on other teams score, and when the time runs out the team with the
/// most points wins.
/// </summary>
[CreateAssetMenu(menuName = "Defines/Multiplayer/Game")]
public class MultiplayerGameData : UniqueIdScriptableObject
{
    [Header("Display Information")]
    public string DisplayName;

    [Header("Players")]
    [Tooltip("Players that must be ready (laser gun equipped) before the countdown can start")]
    public int MinPlayers = 1;

    [Header("Timing (seconds)")]
    [Tooltip("How long players have to ready up before the game is cancelled")]
    public float ReadyStateDuration = 60f;
    [Tooltip("Countdown between everyone being ready and the game running")]
    public float StartGameCountdown = 5f;
    [Tooltip("Length of a running game; 0 or less runs until a team wins")]
    public float MaxGameDuration = 300f;

    [Header("Scoring")]
    [Tooltip("Points a shooter gets for hitting a player of another team")]
    public int PointsForPlayerHit = 1;
    [Tooltip("Points a shooter gets for hitting anything that is not a player")]
    public int PointsForObjectHit = 0;

    /// <summary>
    /// Checked on the client before asking the host and again on the host: the game needs enough
    /// players connected and at least one nexus in the world to spawn teams at.
    /// </summary>
    public virtual bool CanCreateGame(out string error)
    {
        int numPlayers = GameState.instance.allPlayers.Count;
        if (numPlayers < MinPlayers)
        {
            error = $"Not enough players ({numPlayers}/{MinPlayers})";
            return false;
        }
        if (MultiplayerGameState.GetTeamNexuses(true).Count == 0)
        {
            error = "A nexus is needed to start a game";
            return false;
        }
        error = "";
        return true;
    }

    /// <summary>
    /// The countdown starts once every connected player is ready and there are at least
    /// MinPlayers of them.
    /// </summary>
    public virtual bool CanStartGame(float timer, int readyPlayers, int totalPlayers)
    {
        return readyPlayers >= Mathf.Max(1, MinPlayers) && readyPlayers >= totalPlayers;
    }

    /// <summary>
    /// Ends the game when its time is up; the leading team wins, a tie is won by nobody (NONE).
    /// </summary>
    public virtual bool CanEndGame(MultiplayerGameState gameState, float timer, out MultiplayerGameState.EGameResult result, out EMultiplayerTeam winningTeam)
    {
        if (MaxGameDuration > 0 && timer >= MaxGameDuration)
        {
            result = MultiplayerGameState.EGameResult.TimeOut;
            GetLeadingTeam(gameState, out winningTeam, out int _);
            return true;
        }
        result = MultiplayerGameState.EGameResult.None;
        winningTeam = EMultiplayerTeam.NONE;
        return false;
    }

    /// <summary>
    /// A hit on a player of another team scores for the shooter and locks the gun of the player
    /// hit, on the peer that player plays on. Hits within a team do nothing.
    /// </summary>
    public virtual void OnShotHitPlayer(ShootInfo shootInfo, ref MultiplayerGameState.PlayerState shooter, ref MultiplayerGameState.PlayerState target)
    {
        if (shooter.PlayerNetId == target.PlayerNetId || shooter.Team == target.Team)
        {
            return;
        }
        shooter.Points += PointsForPlayerHit;
        if (shootInfo.IsLocalPlayerHit)
        {
            Player.instance.equipment.GetEquipment<LaserGun>(GameDefines.instance.LaserGunInfo).LockGun();
        }
    }

    public virtual void OnShotHitObject(ShootInfo shootInfo, ref MultiplayerGameState.PlayerState shooter)
    {
        shooter.Points += PointsForObjectHit;
    }

    /// <summary>
    /// A fresh runner for the game's own per-frame logic, made when the game starts running.
    /// </summary>
    public virtual MultiplayerGameRuntimeState GetRuntimeState()
    {
        return new MultiplayerGameRuntimeState();
    }

    /// <summary>
    /// The team with the highest score; NONE when no team scored yet or the best score is shared.
    /// </summary>
    protected static void GetLeadingTeam(MultiplayerGameState gameState, out EMultiplayerTeam team, out int score)
    {
        team = EMultiplayerTeam.NONE;
        score = 0;
        if (gameState.RuntimeState.Players == null)
        {
            return;
        }
        bool tied = false;
        foreach (KeyValuePair<EMultiplayerTeam, int> teamScore in gameState.GetTeamScores())
        {
            if (teamScore.Value > score)
            {
                team = teamScore.Key;
                score = teamScore.Value;
                tied = false;
            }
            else if (teamScore.Value == score && score > 0)
            {
                tied = true;
            }
        }
        if (tied)
        {
            team = EMultiplayerTeam.NONE;
        }
    }
}
