/*
 * Keeps a per-type tally of active research cores and reports, on every update, the points they
 * give to the tech tree. Init, Add and Destroy set a rebuild flag. UpdateAll recounts the active
 * entries only when that flag is set, then calls MarkResearchCoresAvailable for each core type
 * that has at least one core. CopyTo carries the tally and the flag into a copied list. The
 * visuals class keeps a build-validity flag and mirrors it onto the streamed hologram.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

public class ResearchCoreMachineList : MachineInstanceList<ResearchCoreInstance, ResearchCoreDefinition>
{
    /// <summary>
    /// Starts true so that the first UpdateAll builds the tally.
    /// </summary>
    private bool needRebuild = true;
    /// <summary>
    /// Sized by GameDefines.GetMaxResId(). It is indexed both by the uniqueId of each allMyResTypes
    /// entry and by each instance's commonInfo.resId, so both ids must share one range below that
    /// size.
    /// </summary>
    private int[] typeCounts;

    public override void Init(ResearchCoreDefinition machineDef)
    {

        needRebuild = true;
        typeCounts = new int[GameDefines.GetMaxResId()];
        base.Init(machineDef);
    }

    protected override void CopyTo(
        MachineInstanceList<ResearchCoreInstance, ResearchCoreDefinition> newList,
        bool keepVisualsData)
    {
        base.CopyTo(newList, keepVisualsData);

        if (newList is ResearchCoreMachineList newp)
        {
            WELVEREL_Utils.CopySimpleStructArray(ref newp.typeCounts, typeCounts);
            newp.needRebuild = needRebuild;
        }
    }

    public override MachineInstanceRef<ResearchCoreInstance> Add(ref ResearchCoreInstance newObj, uint newID)
    {
        needRebuild = true;
        return base.Add(ref newObj, newID);
    }

    public override void Destroy(int index, uint instance, bool showEraseAnimation = true)
    {
        needRebuild = true;
        base.Destroy(index, instance, showEraseAnimation);
    }

    public override void UpdateAll(bool shouldElapseTime, bool isRefresh)
    {
        if (isRefresh)
            UpdatePlayerPos();

        if (needRebuild)
        {
            // Only the slots for types in allMyResTypes are zeroed before the recount.
            for (int i = 0; i < allMyResTypes.Count; i++)
                typeCounts[allMyResTypes[i].uniqueId] = 0;

            for (int i = 0; i < curCount; i++)
            {
                // Inactive slots below curCount are skipped, so destroyed entries never add to the
                // tally.
                if (IsActive[i])
                    typeCounts[myArray[i].commonInfo.resId]++;
            }

            needRebuild = false;
        }

        // The report repeats on every call, even with no rebuild. For example, 3 active cores of
        // one type at 5 points each pass 15; a type with 0 cores is not reported.
        var pointsPer = GameState.instance.gameModeSettings.GetIntValue(EGameModeSettingType.Machines_ResearchCoresPoints);
        for (int i = 0; i < allMyResTypes.Count; i++)
        {
            var rcDef = allMyResTypes[i];
            if (typeCounts[rcDef.uniqueId] > 0)
                TechTreeState.instance.MarkResearchCoresAvailable(rcDef.coreType, pointsPer * typeCounts[rcDef.uniqueId]);
        }
    }
}

public class ResearchCoreVisuals : MachineVisuals<ResearchCoreInstance, ResearchCoreDefinition>
{
    [System.NonSerialized]
    public bool _canBuildHere;

    [System.Obsolete]
    public bool CanBuildHere
    {
        get { return _canBuildHere; }
    }

    [System.Obsolete]
    public void SetCanBuildHere(bool val)
    {
        _canBuildHere = val;
        // Keeps the hologram's validity in step with the stored flag.
        streamedHologram.isValidBuild = _canBuildHere;
    }
}
