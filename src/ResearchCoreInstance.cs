/*
 * Holds one research core's grid, power and shared machine data as a struct, along with its core
 * type and point count. Each update reports the core type and maxNumProvided to the tech tree
 * state. Copying and the interface accessors work on the grid, power and common parts.
 */
using System;
using MessagePack;
using UnityEngine;

[Serializable]
public struct ResearchCoreInstance : IMachineInstance<ResearchCoreInstance, ResearchCoreDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;

    public ResearchCoreDefinition _myDef;
    public ResearchCoreDefinition myDef { get => _myDef; set => _myDef = value; }
    
    public ResearchCoreDefinition.CoreType coreType;

    public int maxNumProvided;
    public bool isFullyPowered;

    public FunctionContainerForMachineInstance<ResearchCoreInstance> funcStruct
    {
        get { return _myDef.funcContainer; }
    }

    #region IMachineInstance Implementation

    /// <summary>
    /// The ref accessors return fields of the instance passed in, not of this copy, so callers can
    /// edit stored instances in place.
    /// </summary>
    public ref CommonMachineInfo GetCommonInfoRef(ref ResearchCoreInstance inst)
    {
        return ref inst.commonInfo;
    }

    public ref GridInfo GetGridInfoRef(ref ResearchCoreInstance inst)
    {
        return ref inst.gridInfo;
    }

    public ref PowerInfo GetPowerInfoRef(ref ResearchCoreInstance inst)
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
    #endregion

    public int numInventories
    {
        get
        {
            return commonInfo.inventories.Length;
        }
    }

    public float curEfficiency
    {
        // Delegates to the definition's function container, so _myDef must be set.
        get { return funcStruct.getCurEfficiency(ref this); }
    }

    /// <summary>
    /// Used for connections.
    /// </summary>
    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    /// <summary>
    /// Shared parts go through CopyBasicInfoFrom; the three core-specific fields are copied here.
    /// </summary>
    public void CopyFrom(in ResearchCoreInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
                                src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);
        coreType = src.coreType;
        maxNumProvided = src.maxNumProvided;
        isFullyPowered = src.isFullyPowered;
    }

    /// <summary>
    /// Refers to the first inventory, so at least one must exist.
    /// </summary>
    public ref Inventory GetFuelInventory()
    {
        return ref commonInfo.inventories[0];
    }

    public void SimUpdate(float dt)
    {
        TechTreeState.instance.MarkResearchCoresAvailable(coreType, maxNumProvided);
    }
}
