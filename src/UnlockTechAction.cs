/*
 * Unlocks a tech on the host through UnlockTechInfo.UnlockTech. On success, it relays the unlock
 * to clients and refreshes the tech tree sidebar for that unlock ID when a UI manager exists. On
 * failure, it sends a failure for this action ID.
 */
using System;
using UnityEngine;

[Serializable]

public class UnlockTechAction : NetworkAction
{
    public UnlockTechInfo info;

    public UnlockTechAction() : base(NetworkActionType.ActivateTech)
    {

    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        bool success = info.UnlockTech();

        if (success)
        {
            NetworkMessageRelay.instance.UnlockTech(info);

            // Guards against UIManager.instance being null before touching the tech tree menu.
            if (UIManager.instance != null)
            {
                UIManager.instance.techTreeMenu.RefreshSidebarInfo(info.unlockID);
            }
        }
        else
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }
}
