/*
 * Empty property attribute that marks string fields holding trigger zone tags.
 */
using UnityEngine;

public class TriggerZoneTagAttribute : PropertyAttribute
{
    public TriggerZoneTagAttribute() { }
}
