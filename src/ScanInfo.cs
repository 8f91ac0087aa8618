/*
 * Performs a prop scan, on the host through ScanAction and on clients through ProcessOnClient.
 * ScanFragment finds the scannable data for the prop's type and plays its dialogue for the
 * instigating player. If the data says so, it unregisters the prop and marks it destroyed, and it
 * always deregisters the prop. It then either logs a tech unlock or returns the alternate rewards,
 * and finally triggers the quest. It returns false, with rewards null, when the type has no
 * scannable data.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScanInfo : NetworkActionInfo
{
    public PropStreaming.InstanceLookup lookup;
    public string instigatingPlayerNetworkID;

    public override void ProcessOnClient()
    {
        // Clients discard the rewards; inventory additions reach them separately through the
        // host's notification.
        ScanFragment(out var rewards, instigatingPlayerNetworkID);
    }

    public bool ScanFragment(out List<FragmentReward> rewards, string instigatingPlayer)
    {
        rewards = null;

        if(PropStreaming.PropManager.instance.GetScannableData(in lookup.typeID, out var scannableData))
        {
            scannableData.PlaybackDialogue(instigatingPlayer);

            if (scannableData.destroyOnScan)
            {
                PropStreaming.PropManager.instance.UnregisterProp(lookup);
                SaveState.instance.MarkPropDestroyed(lookup);
            }

            scannableData.Deregister(in lookup);

            // Alternate rewards are returned when there is no unlock or when ProcessScan returns
            // false.
            if (scannableData.unlock != null && TechTreeState.instance.ProcessScan(scannableData.unlock.uniqueId, scannableData.variationIndex))
            {
                UIManager.instance.systemLog.ScanUnlock(scannableData.unlock, senderDisplayNameRichText);
            }
            else
            {
                rewards = scannableData.altRewards;
            }

            scannableData.TriggerQuest();

            return true;
        }
        else
        {
            return false;
        }
    }

    public override string ToString()
    {
        return base.ToString() + " ScanInfo: tick: " + tick + ", instance lookup: (" + lookup.chunkID + ", " + lookup.typeID + ", " + lookup.instanceIndex + ")";
    }
}
