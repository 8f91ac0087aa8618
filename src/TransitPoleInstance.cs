/*
 * Holds the per-placement state of a transit pole: two cable slots, a height, and a flag that maps
 * the upstream and downstream slots onto front and back. RefreshPivots may swap the slots when a
 * cable is attached while keeping front and back on the same cables, and then re-derives both
 * cables' attach points. Depot lookups read through the downstream cable first. SimUpdate does
 * nothing.
 */
using System;

using UnityEngine;

using static MACHINE_INSTANCE_HELPER_EXTENSIONS;

[Serializable]
public struct TransitPoleInstance : IMachineInstance<TransitPoleInstance, TransitPoleDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;

    public TransitPoleDefinition _myDef;
    public TransitPoleDefinition myDef
    {
        get => _myDef;
        set => _myDef = value;
    }
    public FunctionContainerForMachineInstance<TransitPoleInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref TransitPoleInstance inst) { return ref inst.commonInfo; }
    public ref GridInfo GetGridInfoRef(ref TransitPoleInstance inst) { return ref inst.gridInfo; }
    public ref PowerInfo GetPowerInfoRef(ref TransitPoleInstance inst) { return ref inst.powerInfo; }

    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        this.gridInfo = newGridInfo;
    }
    public int numInventories => commonInfo.inventories.Length;

    public float curEfficiency { get => funcStruct.getCurEfficiency(ref this); }
    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }




    public MachineInstanceRef<TransitCableInstance> downstreamCable; // FORWARD cable.
    public MachineInstanceRef<TransitCableInstance> upstreamCable;   // BACK cable.
    /// <summary>
    /// When set, frontCable reads upstreamCable and backCable reads downstreamCable.
    /// </summary>
    public bool isFrontSameAsUpstream;
    /// <summary>
    /// Kept equal to gridInfo.dims.y by SetHeight and LoadStateData.
    /// </summary>
    public int myHeight;

    public MachineInstanceRef<TransitCableInstance> frontCable { get { return isFrontSameAsUpstream ? upstreamCable : downstreamCable; } }

    public MachineInstanceRef<TransitCableInstance> backCable { get { return isFrontSameAsUpstream ? downstreamCable : upstreamCable; } }



    public void CopyFrom(in TransitPoleInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom<TransitPoleDefinition>(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);

        downstreamCable = src.downstreamCable;
        upstreamCable = src.upstreamCable;
        isFrontSameAsUpstream = src.isFrontSameAsUpstream;
        myHeight = src.myHeight;
    }

    public void SetHeight(int newHeight)
    {
        var temp = gridInfo.dims;
        temp.y = newHeight;
        gridInfo.dims = temp;

        myHeight = newHeight;
    }

    public MachineInstanceRef<TransitCableInstance> GetOtherCable(uint instanceId)
    {
        // Returns whichever slot's cable id differs from instanceId; if neither matches,
        // downstreamCable is returned.
        if (downstreamCable.instanceId != instanceId)
        {
            return downstreamCable;
        }
        else
        {
            return upstreamCable;
        }
    }

    // When a cable is added to a pole we make sure the Forward cable is always the Forward cable and vice versa
    public void RefreshPivots(MachineInstanceRef<TransitCableInstance> cableRef, bool isDownstream)
    {
        // Means that we need to swap the cables when going forward.        
        if (cableRef.Equals(isDownstream ? upstreamCable : downstreamCable))
        {
            // Swapping the slots and flipping the flag together leaves frontCable and backCable
            // unchanged. With the flag false, front reads downstream; after the swap the flag is
            // true, and front reads the new upstream, which holds the same reference.
            var temp = upstreamCable;
            upstreamCable = downstreamCable;
            downstreamCable = temp;

            isFrontSameAsUpstream = !isFrontSameAsUpstream;
        }

        // Both cables are re-derived after any swap; an invalid slot is skipped.
        if (frontCable.IsValid())
        {
            frontCable.Get().ResetAttachPointsFromCurrentEndPoints();
        }

        if (backCable.IsValid())
        {
            backCable.Get().ResetAttachPointsFromCurrentEndPoints();
        }
    }

    /// <summary>
    /// True when the primary or the secondary depot found through the preferred cable is valid.
    /// </summary>
    public bool HasDepot()
    {
        var first = GetPrimaryDepot();
        if (first.IsValid())
        {
            return true;
        }

        var second = GetSecondaryDepot();
        if (second.IsValid())
        {
            return true;
        }

        return false;
    }

    public MachineInstanceRef<TransitDepotInstance> GetPrimaryDepot()
    {
        // The upstream cable is consulted only when the downstream cable is invalid, even if the
        // downstream cable's depot reference is itself invalid.
        if (downstreamCable.IsValid())
        {
            return downstreamCable.Get().primaryDepot;
        }
        if (upstreamCable.IsValid())
        {
            return upstreamCable.Get().primaryDepot;
        }

        return MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
    }

    public MachineInstanceRef<TransitDepotInstance> GetSecondaryDepot()
    {
        if (downstreamCable.IsValid())
        {
            return downstreamCable.Get().secondaryDepot;
        }

        if (upstreamCable.IsValid())
        {
            return upstreamCable.Get().secondaryDepot;
        }

        return MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
    }

    public void SimUpdate(float dt)
    {

    }

    void IMachineInstance<TransitPoleInstance>.CopyFrom(in TransitPoleInstance src) { this.CopyFrom(src); }
}
