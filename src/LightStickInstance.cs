using UnityEngine;
using UnityEngine.Rendering;

//Struct that holds all the relevant instance data for a given light stick machine...
[System.Serializable]
public struct LightStickInstance : IMachineInstance<LightStickInstance, LightStickDefinition>
{
    //we need one field per "component" we want each machine instance to have. I.e. grid data, power (source/holder/link), and inventory data all needs to be included here.
    public GridInfo gridInfo;
    /// <summary>
    /// Each field is one component, returned by reference through the Get...Ref methods so changes
    /// land in the stored struct.
    /// </summary>
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;

    //need a reference to this things definition to know the specifics on a given machine instance
    public LightStickDefinition _myDef;
    /// <summary>
    /// Per-instance behaviour comes from this definition through funcStruct, so it must be set
    /// before curEfficiency is read.
    /// </summary>
    public LightStickDefinition myDef { get => _myDef; set => _myDef = value; }

    public FunctionContainerForMachineInstance<LightStickInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref LightStickInstance inst)
    {
        return ref inst.commonInfo;
    }
    public ref GridInfo GetGridInfoRef(ref LightStickInstance inst)
    {
        return ref inst.gridInfo;
    }
    public ref PowerInfo GetPowerInfoRef(ref LightStickInstance inst)
    {
        return ref inst.powerInfo;
    }

    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }

    public int numInventories { get { return commonInfo.inventories.Length; } }
    public float curEfficiency { get => funcStruct.getCurEfficiency(ref this); }
    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }
    /// <summary>
    /// Left empty on purpose; a light stick has no per-tick logic of its own.
    /// </summary>
    public void SimUpdate(float dt)
    {
    }

    /// <summary>
    /// Copies only definition, common, grid and power data, which are the only fields this struct
    /// has.
    /// </summary>
    public void CopyFrom(in LightStickInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
    }
}//end of struct def
