/*
 * Unlocks a tech by ID through TechTreeState, passing drawPower, and writes the unlock to the
 * system log on success. The host runs it through UnlockTechAction and clients through
 * ProcessOnClient; the return value tells the host whether to relay.
 */
using System;

[Serializable]
public class UnlockTechInfo : NetworkActionInfo
{
    public int unlockID;
    public bool drawPower;

    public override void ProcessOnClient()
    {
        UnlockTech();
    }

    public bool UnlockTech()
    {
        if (TechTreeState.instance.UnlockTech(unlockID, drawPower, true))
        {
            UIManager.instance.systemLog.OnTechActive(unlockID);
            return true;
        }
        return false;
    }

    public override string ToString()
    {
        return base.ToString() + "UnlockTechInfo: unlockID: " + unlockID + ", drawPower: " + drawPower;
    }
}
