/*
 * Configures transit poles. Each new pole starts with no cables, the default orientation and the
 * minimum height, and height is the only extra state saved. On load, the height is clamped into
 * range and copied into the grid footprint height and the visual variation index.
 */
using System;

using UnityEngine;

using static MACHINE_INSTANCE_HELPER_EXTENSIONS;

public class TransitPoleDefinition : MachineDefinition<TransitPoleInstance, TransitPoleDefinition>
{
    /// <summary>
    /// Allowed pole heights, inclusive at both ends; height minus minHeight gives the variation
    /// index.
    /// </summary>
    public int minHeight = 4;
    public int maxHeight = 6;

    public Vector3 polePivotOffset = new Vector3(-0.5f, -0.3f, -0.5f);

    public override MachineTypeEnum GetInstanceType() { return MachineTypeEnum.TransitPole; }

    public override void InitInstance(ref TransitPoleInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        newInstance.downstreamCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
        newInstance.upstreamCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
        newInstance.isFrontSameAsUpstream = false;

        newInstance.myHeight = minHeight;
    }

    public override MachineInstanceList<TransitPoleInstance, TransitPoleDefinition> GenerateMachineList()
    {
        // The machine list also receives minHeight.
        MonorailPoleMachineList list = new MonorailPoleMachineList { minHeight = minHeight };
        list.Init(this);
        return list;
    }

    [Serializable]
    private class ExtraPoleSaveData
    {
        public int height;
    }

    public override void SaveStateData(ref TransitPoleInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        var extraSaveData = new ExtraPoleSaveData
        {
            height = inst.myHeight,
        };

        saveData.stateJson = JsonUtility.ToJson(extraSaveData);
    }

    public override void LoadStateData(ref TransitPoleInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);

        var extraSaveData = JsonUtility.FromJson<ExtraPoleSaveData>(saveData.stateJson);
        // If the JSON yields nothing, the existing height is kept.
        if (extraSaveData != null)
        {
            // With the defaults of 4 and 6, a saved height of 9 loads as 6 with variation 2, and a
            // saved height of 2 loads as 4 with variation 0.
            inst.myHeight = Math.Min(Math.Max(extraSaveData.height, minHeight), maxHeight);
            inst.gridInfo.dims.y = inst.myHeight;
            inst.commonInfo.variationIndex = inst.myHeight - minHeight;
        }
    }
}
