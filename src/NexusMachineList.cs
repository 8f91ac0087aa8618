/*
 * Adds one team indicator object per nexus to the nexus machine list, keyed by instance id,
 * created on first use and destroyed with the nexus.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class NexusMachineList : MachineInstanceList<NexusInstance, NexusDefinition>
{
    private Dictionary<uint, SpriteRenderer> _machineTeamIndicators = new Dictionary<uint, SpriteRenderer>();

    public override void Destroy(int index, uint instance, bool showEraseAnimation = true)
    {
        // Destroys the indicator's whole root object and drops its entry before the base removes
        // the machine.
        if (_machineTeamIndicators.TryGetValue(instance, out var icon))
        {
            GameObject.Destroy(icon.transform.root.gameObject);
            _machineTeamIndicators.Remove(instance);
        }
        
        base.Destroy(index, instance, showEraseAnimation);
    }

    public void UpdateNexusTeamIcon(int instanceIndex)
    {
        var instanceId = myArray[instanceIndex].commonInfo.instanceId;
        
        // The first call for a nexus instantiates the indicator prefab at its bottom centre. The
        // SpriteRenderer found must sit below the prefab root, because its parent's rotation is
        // set on every call. Later calls only refresh rotation and sprite.
        if (!_machineTeamIndicators.TryGetValue(instanceId, out var icon))
        {
            var teamIndicator = GameObject.Instantiate(
                myArray[instanceIndex].myDef.teamIndicatorPrefab, 
                myArray[instanceIndex].gridInfo.BottomCenter,
                myArray[instanceIndex].gridInfo.Rotation); 
            icon = teamIndicator.GetComponentInChildren<SpriteRenderer>();
            _machineTeamIndicators.Add(instanceId, icon);
        }

        icon.transform.parent.rotation = myArray[instanceIndex].gridInfo.Rotation;
        icon.sprite = myArray[instanceIndex].myDef.GetIconForTeam(myArray[instanceIndex].team);
    }
}
