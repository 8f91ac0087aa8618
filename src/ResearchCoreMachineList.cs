/*
 * Builds research core instances from build info and adds each one to the list even when its grid
 * setup fails, which is only logged.
 */
using UnityEngine;

public class ResearchCoreMachineList : MachineInstanceList<ResearchCoreInstance, ResearchCoreDefinition>
{
    public override ResearchCoreInstance BuildFromBuildInfo(BuildInfo_V2 input)
    {
        ResearchCoreInstance newInst = GenerateInstanceFromDef();
        newInst.commonInfo.flags |= MachineFlags.AlwaysCalcSleep;
        bool initSuccess = newInst.gridInfo.Init(input);
        if (!initSuccess)
        {
            Debug.LogError($"newInst.gridInfo.Init could not initialized for {definition}!");
        }
        AddMachineToList(newInst);
        return newInst;
    }
}
