/*
 * Reports this zone to PlayerQuestSystem under zoneTag: LateStart registers the zone, and player
 * enter and exit events pass the same tag on. Each call is skipped when the tag is empty or
 * "None".
 */
using UnityEngine;

public class PlayerTriggerZone : TriggerZone
{
    [Header("Player Trigger Zone Settings")]
    [SerializeField, TriggerZoneTag] protected string zoneTag;

    public override void LateStart()
    {
        if (!string.IsNullOrEmpty(zoneTag) && zoneTag != "None")
            PlayerQuestSystem.instance.RegisterTriggerZone(zoneTag, this);
    }

    public override void OnPlayerEnter()
    {
        if (!string.IsNullOrEmpty(zoneTag) && zoneTag != "None")
            PlayerQuestSystem.instance.OnEnterTriggerZone(zoneTag);
    }

    public override void OnPlayerExit()
    {
        if (!string.IsNullOrEmpty(zoneTag) && zoneTag != "None")
            PlayerQuestSystem.instance.OnExitTriggerZone(zoneTag);
    }
}
