/*
 * Payload for a destructible-prop hit: parallel arrays of prop lookups and impact positions, plus
 * one strength and radius shared by all of them. HitDestructible applies damage for a single index
 * through PropManager, and both the host action and the ProcessOnClient replay use it.
 */
using PropStreaming;
using System;
using UnityEngine;

[Serializable]
public class HitDestructibleInfo : NetworkActionInfo
{
    public InstanceLookup[] propLookups;
    public int hitStrength;
    public float impactRadius;
    public Vector3[] impactPos;

    public override void ProcessOnClient()
    {
        for (int i = 0; i < propLookups.Length; i++)
        {
            HitDestructible(out bool ignore, i, out DestructibleData destructibleData);
        }
    }

    public bool HitDestructible(out bool destroyed, int index, out DestructibleData destructibleData)
    {
        destroyed = false;

        // The two arrays are bounds-checked separately, so an index past the end of a shorter
        // impactPos returns false instead of throwing.
        if (propLookups == null || impactPos == null || index < 0 || index >= propLookups.Length || index >= impactPos.Length)
        {
            destructibleData = default;
            return false;
        }

        if (PropManager.instance.GetDestructibleData(in propLookups[index], out destructibleData))
        {
            // Returning true means only that the prop was found and damaged; whether it was
            // destroyed is reported through the destroyed out value.
            destroyed = PropManager.instance.DamageProp(in propLookups[index], hitStrength, impactRadius, impactPos[index], true);
            return true;
        }

        return false;
    }

    public override string ToString()
    {
        string resultString = base.ToString() + "tick: " + tick + ",  hitStrength: " + hitStrength + ", " + propLookups.Length + " instance lookups";
        if (propLookups.Length != 0)
        {
            resultString += ", example (" + propLookups[0].chunkID + ", " + propLookups[0].typeID + ", " + propLookups[0].instanceIndex + ")";
        }
        return resultString;
    }
}
