/// <summary>
/// Validates a variant change on the host. The machine must exist and its builder must allow a
/// change, or a failure is sent. The action's own variantIndex is applied. The variation the
/// machine actually ends up with is then written into info before relaying, so clients apply the
/// host's result.
/// </summary>
[System.Serializable]
public class SwapVariantAction : NetworkAction
{
    public SwapVariantInfo info;
    /// <summary>
    /// This is the requested index, read only on the host; info.variantIndex is overwritten before
    /// relaying.
    /// </summary>
    public int variantIndex;

    public SwapVariantAction() : base(NetworkActionType.SwapVariant) { }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        if (!MachineManager.instance.GetGenericRefFromId(info.machineID, out var instanceRef))
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        if (!instanceRef.MyBuilderInfo.CanChangeVariant(instanceRef))
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        instanceRef.MyBuilderInfo.ChangeVariant(instanceRef, variantIndex);

        // The machine's resulting variationIndex is sent rather than the request, so clients copy
        // the host's state.
        info.variantIndex = instanceRef.MyGridInfo.variationIndex;
        NetworkMessageRelay.instance.SwapVariant(info);

        return true;
    }
}
