/*
 * Carries a machine rotation from the host to each client and applies it there. For a plain
 * rotate, it looks the machine up by ID and turns it by the difference between the requested yaw
 * and the machine's current yaw, so the value sent is an absolute target rather than a step. The
 * other two behaviours act only on conveyors flagged as vertical belts: one flips the belt and the
 * other turns the belt's top. An ID that doesn't resolve does nothing.
 */
using System;
using UnityEngine;
using static NetworkMessageRelay;

[Serializable]
public class RotateMachineInfo : NetworkActionInfo
{
    public enum SpecialBehavior
    {
        Rotate, //default
        RotateVerticalBeltTop,
        FlipDirection,
    }

    public uint machineID;
    public SpecialBehavior behaviorType;
    public int targetYaw;

    public override void ProcessOnClient()
    {
        if (behaviorType == SpecialBehavior.Rotate)
        {
            GenericMachineInstanceRef instanceRef;

            if (MachineManager.instance.GetGenericRefFromId(machineID, out instanceRef))
            {
                // Example: targetYaw 180 with a current yaw of 90 gives adjustBy 90, and with a
                // current yaw of 270 gives -90. A machine already at the target gets an adjustment
                // of 0.
                int adjustBy = targetYaw - instanceRef.MyGridInfo.YawRotation;
                instanceRef.MyBuilderInfo.RotateBy(instanceRef, adjustBy);
            }
        }
        else //we do need to perform a custom action!
        {
            HandleSpecialRotateBehavior();
        }
    }

    public void HandleSpecialRotateBehavior()
    {
        if (
            behaviorType == SpecialBehavior.FlipDirection ||
            behaviorType == SpecialBehavior.RotateVerticalBeltTop
            )
        {
            MachineInstanceRef<ConveyorInstance> ccRef;
            if (MachineManager.instance.GetRefFromId(machineID, out ccRef))
            {
                ref var cc = ref ccRef.Get();

                // Conveyors that are not vertical belts are left untouched by both special
                // behaviours.
                if (cc.isVerticalBelt)
                {
                    if (behaviorType == SpecialBehavior.FlipDirection)
                    {
                        cc.FlipBelt();
                    }
                    else if (behaviorType == SpecialBehavior.RotateVerticalBeltTop)
                    {
                        // Here targetYaw is the yaw for the belt's top only, not a rotation of the
                        // whole machine.
                        cc.RotateTopOfVerticalBelt(targetYaw);
                    }
                }
            }
        }
    }

    public override string ToString()
    {
        return base.ToString() + "RotateMachineInfo:" +
            $" tick:{tick}," +
            $" machineID: {machineID}," +
            $" targetYaw: {targetYaw}," +
            $" behaviorType: {behaviorType}";
    }
}
