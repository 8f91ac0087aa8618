using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ReplaceAction : NetworkAction
{
    public ReplaceInfo info;

    public ReplaceAction() : base(NetworkActionType.Replace)
    {
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    /// <summary>
    /// Each listed machine matching the reference machine's replace group is swapped for the chosen
    /// option. The net resource difference is settled once at the end. Machines that fail a check
    /// are skipped, and the action as a whole still succeeds.
    /// </summary>
    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        // Find actual players inventory
        var player = NetworkMessageRelay.GetPlayer(sender, out bool isSinglePlayer);

        // Try to find actual machine to replace
        if (!(MachineManager.instance.GetGenericRefFromId(info.machineInstanceID, out GenericMachineInstanceRef machine)
            && machine.Verify()
            && machine.MyBuilderInfo.replaceGroup != null
            && info.replaceOptionIndex >= 0
            && info.replaceOptionIndex < machine.MyBuilderInfo.replaceGroup.Options.Length))
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        var replaceGroup = machine.MyBuilderInfo.replaceGroup;
        var inv = NetworkMessageRelay.GetInventoryForPlayer(player, isSinglePlayer);

        // Net change per resource ID across all replacements. Positive is given to the player,
        // negative is taken.
        var resChanges = new Dictionary<int, int>();
        var machinesToReplace = new List<ReplaceInfo.ClientChangeInfo>();

        // Loop through all machines the client had us process
        for (int i = 0, ii = info.machineIDsToReplace.Count; i < ii; i++)
        {
            // Find every machine we'd try to replace with this new one
            if (!MachineManager.instance.GetGenericRefFromId(info.machineIDsToReplace[i], out GenericMachineInstanceRef toSwapOut)
                || !toSwapOut.Verify()
                || !replaceGroup.DoesMatchMachine(toSwapOut))
                continue;

            // The correct variant machine we are actually trying to swap out
            replaceGroup.GetSwapInfoForMachine(toSwapOut, info.replaceOptionIndex, out ReplaceGroup.SwapInfo swapOut);
            var swapIn = swapOut.ResourceInfo;

            var swapOutInfo = toSwapOut.MyBuilderInfo;
            ref var swapOutGrid = ref toSwapOut.MyGridInfo;

            // Let's validate them
            // Swap out one must not be invalid
            if (!swapOutInfo.CanBeReplaced()) continue;
            //Cannot replace identical machines
            if (swapOut.DoesMatchMachine(swapOutInfo.uniqueId, swapOutGrid.variationIndex)) continue;
            // They must have the same dimension
            if (swapOutInfo.dimensions != swapIn.dimensions)
            {
                //This should never happen. Editor hopefully catches it. But throwing up an error just in case
                Debug.LogError($"Trying to replace machines with mismatched dimensions in group {replaceGroup.name} - this should never happen! Replacing {swapOutInfo.name} with {swapIn.name}", replaceGroup);
                continue;
            }

            // Set up changes
            if (!resChanges.ContainsKey(swapOutInfo.uniqueId))
                resChanges.Add(swapOutInfo.uniqueId, 0);
            if (!resChanges.ContainsKey(swapIn.uniqueId))
                resChanges.Add(swapIn.uniqueId, 0);

            // We need enough resources for each machine we replace with, the resources changes are just an easy
            // way for us to track how many resources we'd need in total
            if (swapOutInfo.uniqueId != swapIn.uniqueId
                && !inv.HasResources(swapIn, Mathf.Abs(resChanges[swapIn.uniqueId]) + 1))
                continue;


            // Add the resources for the current machine to delta that we'd get after replacement
            MachineManager.instance.GetRefFromId(toSwapOut.instanceId, out IMachineInstanceRef oldMachineRef);
            foreach (var res in oldMachineRef.GetAllResourcesOnDeconstruct())
            {
                AddToDictionary(resChanges, res.id, res.count);
            }

            // The replacement is built here, before any resources are settled.
            var replacementMachine = toSwapOut.MyBuilderInfo.BuildReplace(toSwapOut, swapIn, 0, swapOut.VariationIndex);

            // Subtract the resources for the replacement machine from the delta
            if (!replacementMachine.IsValid()) continue;

            MachineManager.instance.GetRefFromId(replacementMachine.instanceId, out IMachineInstanceRef newMachineRef);
            foreach (var res in newMachineRef.GetAllResourcesOnDeconstruct())
            {
                AddToDictionary(resChanges, res.id, -res.count);
            }

            machinesToReplace.Add(new ReplaceInfo.ClientChangeInfo()
            {
                machineIDToReplace = toSwapOut.instanceId,
                newMachineID = replacementMachine.instanceId,
                newMachineResourceID = swapIn.uniqueId,
                newMachineVariationIndex = swapOut.VariationIndex,
            });
        }

        var inventorySlots = new List<NetworkInventorySlot>();
        // Settlement happens once per resource, after every machine has been handled.
        foreach (var (resid, count) in resChanges)
        {
            if (count > 0)
            {
                // Resources added
                inv.AddResources(resid, count);
                // Only gains are reported back to the sender.
                inventorySlots.Add(new NetworkInventorySlot
                {
                    resID = resid,
                    quantity = count,
                });
            }
            else if (count < 0)
            {
                // Resources removed
                inv.TryRemoveResources(resid, -count);
            }
        }

        NetworkMessageRelay.instance.ReplaceResponse(sender, inventorySlots.ToArray());
        // Clients receive only the host's results, with the host-assigned IDs, not the requested
        // ID list.
        info.machineIDsToReplace = null;
        info.machinesToBuildOnClient = machinesToReplace.ToArray();
        NetworkMessageRelay.instance.Replace(info);

        return true;
    }

    /// <summary>
    /// Zero counts are skipped; other counts create the entry or add to it.
    /// </summary>
    private void AddToDictionary(Dictionary<int, int> dictionary, int key, int count)
    {
        if (count == 0)
            return;
        if (!dictionary.ContainsKey(key))
            dictionary.Add(key, count);
        else
            dictionary[key] += count;
    }
}
