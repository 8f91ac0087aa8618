/*
 * Travels in two phases. The client fills machineInstanceID, replaceOptionIndex and
 * machineIDsToReplace. The host validates these, clears the id list and fills
 * machinesToBuildOnClient with one entry per machine it actually replaced, including the instance
 * id it assigned to each replacement. Peers then rebuild from those entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ReplaceInfo : NetworkActionInfo
{
    [Serializable]
    public struct ClientChangeInfo
    {
        public uint machineIDToReplace;
        public uint newMachineID;
        public int newMachineResourceID;
        /// <summary>
        /// Chosen variant of the replacement machine, passed through to BuildReplace.
        /// </summary>
        public int newMachineVariationIndex;
    }

    public uint machineInstanceID;
    public int replaceOptionIndex;

    public List<uint> machineIDsToReplace;
    public ClientChangeInfo[] machinesToBuildOnClient;

    public override void ProcessOnClient()
    {
        ClientChangeInfo cInfo;
        // Entries whose old machine cannot be found or fails Verify are skipped, not treated as
        // errors.
        for (int i = 0, ii = machinesToBuildOnClient.Length; i < ii; i++)
        {
            cInfo = machinesToBuildOnClient[i];

            if (MachineManager.instance.GetGenericRefFromId(cInfo.machineIDToReplace, out GenericMachineInstanceRef toSwapOut) && toSwapOut.Verify())
            {
                // The host-assigned new id is reused so that ids match across peers; the "as" cast
                // yields null if the resource is not a BuilderInfo.
                toSwapOut.MyBuilderInfo.BuildReplace(toSwapOut, SaveState.GetResInfoFromId(cInfo.newMachineResourceID) as BuilderInfo, cInfo.newMachineID, cInfo.newMachineVariationIndex);
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0} ReplaceInfo: tick:{1}", base.ToString(), tick);
    }
}
