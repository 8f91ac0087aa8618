/*
 * Per-building state for an explosive: the shared grid, power and common info, a detonated flag
 * and three vectors that place the mesh and aim the blast. The interface accessors expose that
 * state. Simulation does nothing each tick. Deconstruction refunds the building only while
 * detonated is false, and Detonate sends a network explode request for this instance alone and
 * notifies the quest system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static WELVEREL_Utils;

//base for the instance of the ExplosiveCharge building type. Think console card instance.
[Serializable]
public struct ExplosiveInstance : IMachineInstance<ExplosiveInstance, ExplosiveDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public ExplosiveDefinition _myDef;

    #region Explosive-Specific Instance Data
    public bool detonated;
    public Vector3 visualPositionOffset;
    public Vector3 visualOrientation;
    public Vector3 blastDirection;
    #endregion

    public ExplosiveDefinition myDef { get => _myDef; set => _myDef = value; }
    public FunctionContainerForMachineInstance<ExplosiveInstance> funcStruct => _myDef.funcContainer;

    /// <summary>
    /// The method takes the struct by ref and returns a field of that parameter, because a struct
    /// method cannot return a ref to its own fields.
    /// </summary>
    public ref CommonMachineInfo GetCommonInfoRef(ref ExplosiveInstance inst)
    {
        return ref inst.commonInfo;
    }

    public ref GridInfo GetGridInfoRef(ref ExplosiveInstance inst)
    {
        return ref inst.gridInfo;
    }

    public ref PowerInfo GetPowerInfoRef(ref ExplosiveInstance inst)
    {
        return ref inst.powerInfo;
    }

    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }

    /// <summary>
    /// This changes only the copy it is called on, so calling it on a copied struct leaves the
    /// stored instance unchanged.
    /// </summary>
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }

    public int numInventories => commonInfo.inventories.Length;
    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    /// <summary>
    /// Explosives have no per-tick logic.
    /// </summary>
    public void SimUpdate(float dt)
    {
        
    }

    /// <summary>
    /// Any new explosive field must be copied here as well as added to the save data class.
    /// </summary>
    public void CopyFrom(in ExplosiveInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
                                            src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);
        visualPositionOffset = src.visualPositionOffset;
        visualOrientation = src.visualOrientation;
        blastDirection = src.blastDirection;
        detonated = src.detonated;
    }

    #region Non-Interface Functions

    /// <summary>
    /// A static adapter matching the delegate signature that ExplosiveDefinition assigns to
    /// getAllResourcesOnDeconstruct.
    /// </summary>
    public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref ExplosiveInstance me)
    {
        return me.GetAllResourcesOnDeconstruct();
    }
    private List<ResourceStack> GetAllResourcesOnDeconstruct()
    {
        var output = new List<ResourceStack>();
        // Before detonation one of the building's own resource is returned; afterwards the list is
        // empty.
        if (!detonated)
            output.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1));
        return output;
    }

    public void Detonate()
    {
        // The action lists a single instance id, this charge's.
        var networkAction = new ExplodeAction 
        { 
            info = new ExplodeActionInfo { explosiveIDs = new uint[] { commonInfo.instanceId } } 
        };
        // This method leaves detonated unchanged; it only sends the request.
        NetworkMessageRelay.instance.SendNetworkAction(networkAction);
        PlayerQuestSystem.instance.OnDetonatedCharge();
    }
    #endregion
}
