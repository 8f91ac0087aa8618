using Mirror;
using Multiplayer.Actions;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    public class CheatUpgradeAction : NetworkAction
    {
        public CheatUpgradeInfo info;
        public CheatUpgradeAction() : base(NetworkActionType.CheatUpgrade)
        {
            
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        /// <summary>
        /// Always rejects: the sender gets a failure, and nothing is applied or broadcast.
        /// </summary>
        public override bool ProcessOnHost(NetworkConnectionToClient sender)
        {
            // vestiges from original cheat implementations, leave it in for the time being if these cheats need to be moved to host side at some point
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }
    }
}
