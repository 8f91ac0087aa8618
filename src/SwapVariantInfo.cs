/*
 * Client side of a variant swap: applies the host-confirmed variantIndex to the machine with the
 * given ID and ignores IDs that don't resolve.
 */
using System;

[Serializable]
public class SwapVariantInfo : NetworkActionInfo
{
    public uint machineID;
    public int variantIndex;

    public override void ProcessOnClient()
    {
        if (MachineManager.instance.GetGenericRefFromId(machineID, out var instanceRef))
        {
            instanceRef.MyBuilderInfo.ChangeVariant(instanceRef, variantIndex);
        }
    }

    public override string ToString()
    {
        return $"{base.ToString()} SwapVariantInfo: tick:{tick}, machineID: {machineID}, variantIndex: {variantIndex}";
    }
}
