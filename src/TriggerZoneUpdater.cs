/*
 * Keeps a static registry of box-shaped trigger zones and, each time Update is called, counts
 * players whose positions fall inside each box. Zones raise OnPlayerEnter or OnPlayerExit only
 * when their triggered state flips, not every frame. Bounds and flags are copied into value-type
 * entries at registration, so each changed entry must be written back into the list. Local zones
 * test only the local player's camera, while other zones test every player that has finished
 * loading.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class TriggerZoneUpdater 
{
	private const int DefaultZoneCapacity = 512;
	private static List<TriggerZoneEntry> zones = new List<TriggerZoneEntry>(DefaultZoneCapacity);

	public static void RegisterTriggerZone(TriggerZone zone)
	{
		var entry = new TriggerZoneEntry();
		entry.targetZone = zone;
		entry.minCoord = zone.minCoord;
        entry.maxCoord = zone.maxCoord;
        entry.requireAllPlayers = zone.requireAllPlayers;
        entry.triggering = false;
		entry.processLocally = zone.processLocally;

		zones.Add(entry);
    }

	public static void UnregisterTriggerZone(TriggerZone zone)
	{
		var toggerIndex = -1;
		for (var i = 0; i < zones.Count; i++)
		{
			if (zones[i].targetZone != zone)
				continue;

			toggerIndex = i;
			break;
		}

        if (toggerIndex == -1)
			return;

		// Swap-remove: the last entry overwrites the removed slot, so removal is constant time but
		// zone order changes.
		var lastEntry = zones[zones.Count - 1];
		zones[toggerIndex] = lastEntry;
		zones.RemoveAt(zones.Count - 1);
    }

	public static void Update()
	{
		if (GameLogic.instance == null)
			return;

		var numPlayers = GameState.instance.allPlayers.Count;
		// Only local zones use this position: the local camera rather than a player body.
		var playerPosition = Player.instance.cam.transform.position;

		var numPlayersInZone = 0;
		var numPlayersRunning = 0;
        _playerPositions.Clear();
        // Players still loading add no position, so they can never count as inside a zone.
        foreach (var (_, networkedPlayer) in GameState.instance.allPlayers)
		{
            if (!networkedPlayer.FinishedLoading)
				continue;

			numPlayersRunning++;
            // Positions are raised by one unit along each player's up vector before the bounds
            // test.
            _playerPositions.Add(
                networkedPlayer.transform.position +
				networkedPlayer.transform.up
                );

		}

		for (var i = 0; i < zones.Count; i++)
		{
			var entry = zones[i];
			numPlayersInZone = 0;

            if (numPlayers > 0)
            {
                if (entry.processLocally)
                {
                    if(PlayerWithinBounds(playerPosition, entry.minCoord, entry.maxCoord))
                    {
                        numPlayersInZone++;
                    }
                }
                else
                {
                    foreach (var position in _playerPositions)
                    {
                        if (PlayerWithinBounds(position, entry.minCoord, entry.maxCoord))
                        {
                            numPlayersInZone++;
                        }
                    }
                }
            }

            var shouldTriggerZone = false;
            if (numPlayers > 0)
            {
                // numPlayers includes players still loading, so a zone that requires all players
                // cannot trigger while anyone is loading. Example: 3 players, 2 loaded and inside,
                // gives 2 != 3, so it does not trigger.
                shouldTriggerZone =
                    (entry.requireAllPlayers && numPlayersInZone == numPlayers)
                        || (!entry.requireAllPlayers && numPlayersInZone > 0);
            }

            if (shouldTriggerZone && !entry.triggering)
			{
				entry.triggering = true;
				entry.targetZone.playerInZone = true;
                // The entry is written back before the callback, so a callback that changes the
                // list is not overwritten afterwards.
                zones[i] = entry;
                entry.targetZone.OnPlayerEnter();
                continue;
			}
			else if (!shouldTriggerZone && entry.triggering)
			{
				entry.triggering = false;
				entry.targetZone.playerInZone = false;
                zones[i] = entry;
                entry.targetZone.OnPlayerExit();
                continue;
			}
            zones[i] = entry;
		}
	}

    private static bool PlayerWithinBounds(Vector3 playerPosition, Vector3 minCoord, Vector3 maxCoord)
    {
        // Bounds are inclusive on every axis, so a point exactly on a face counts as inside.
        return 
            minCoord.x <= playerPosition.x && playerPosition.x <= maxCoord.x &&
            minCoord.y <= playerPosition.y && playerPosition.y <= maxCoord.y &&
            minCoord.z <= playerPosition.z && playerPosition.z <= maxCoord.z;
    }

    /// <summary>
    /// Bounds are copied at registration, so later changes to a zone's coordinates have no effect
    /// until it registers again.
    /// </summary>
    private struct TriggerZoneEntry
	{
		public TriggerZone targetZone;
		public Vector3 minCoord;
        public Vector3 maxCoord;
		public bool requireAllPlayers;
		public bool triggering;
		public bool processLocally;
	}

    /// <summary>
    /// Reused each Update, so collecting positions does not allocate a new list every frame.
    /// </summary>
    private static List<Vector3> _playerPositions = new List<Vector3>(
        8
        );
}
