/*
 * Nexus visuals whose static team update, run from NexusDefinition's streamed update, refreshes
 * that nexus's indicator through its NexusMachineList.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class NexusVisuals : MachineVisuals<NexusInstance, NexusDefinition>
{
    public static void StaticUpdateTeam(ref StreamedMachineData<NexusInstance, NexusDefinition> streamedData, ref NexusInstance inst, Span<Matrix4x4> dynamicLocalMatrices)
    {
        var nexusMachineList = (NexusMachineList)inst.myDef.myMachineList;
        nexusMachineList.UpdateNexusTeamIcon(inst.commonInfo.index);
    }
}
