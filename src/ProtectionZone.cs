/*
 * A player trigger zone that registers itself with the grid manager as protected on start.
 */
using UnityEngine;

public class ProtectionZone : PlayerTriggerZone
{
    protected override void Start()
    {
        GridManager.instance.RegisterProtectedZone(this);
    }
}
