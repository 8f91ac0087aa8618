/*
 * Turns a placed scene object into a spawn point. On Awake it copies its position, rotation and
 * settings into a spawn record, registers the record with the game state, then deactivates itself.
 */
using UnityEngine;

public class PlayerSpawnLocation : MonoBehaviour
{
    [Tooltip("Players will only use this spawn location if they unlocked the corresponding PT tier.\nNOTE: Ignored if Debug Id is set")]
    public int prodTerminalTier;

    [Tooltip("Not actually used ¯\\_(ツ)_/¯")]
    public int spawnIndex;

    [Tooltip("If set, designates this spawn location as DEBUG ONLY - the information above will be ignored, and it will only be accessible using cheats")]
    public string debugId;

    protected void Awake()
    {
        PlayerSpawnInfo spawn = new PlayerSpawnInfo()
        {
            pos = transform.position,
            rot = transform.rotation,
            tier = prodTerminalTier,
            spawnIndex = spawnIndex,
            debugId = debugId,
        };

        GameState.instance.RegisterSpawnLocation(spawn);
        // The record holds its own copies of these values, so hiding the object leaves the
        // registered spawn intact.
        gameObject.SetActive(false);
    }
}
