/*
 * Sets the filter of an assembler or inserter through the host. The static sender builds the
 * request. Before sending, the two change getters compute the assembler's inventory moves and
 * refunds as a dry run. On the host, ProcessOnHost applies the change for real, refunds the sender
 * and broadcasts it. ChangeFilterInfo holds both the shared clearing logic and the client-side
 * apply.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Multiplayer.Actions;
using static SaveState;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class ChangeFilterAction : NetworkAction
    {
        /// <summary>
        /// Holds the target machine id, its type and the new filter id.
        /// </summary>
        public ChangeFilterInfo info;
        
        public ChangeFilterAction() : base(NetworkActionType.SetFilter)
        {
            
        }

        public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
        {
            // Lazily filled. For assemblers, GetAssemblerChanges sets both playerChanges and
            // machineChanges at once, so whichever getter runs first fills both.
            if (playerChanges == null)
            {
                // perform an exhaustive list of changes => assemblers are the exception as they have inventory (inputs + outputs)
                if (MachineManager.instance.GetRefFromId(info.machineID, out var machineRef) &&
                    info.machineType is MachineTypeEnum.Assembler)
                {
                    GetAssemblerChanges(machineRef);
                }
                else
                {
                    // A missing machine or a non-assembler yields an empty list, since only
                    // assemblers hold inventory that must move.
                    playerChanges = new List<NetworkInventorySlot>();
                }
            }
            return playerChanges;
        }

        public override Dictionary<uint, MachineInventoryChange> GetMachineInventoryChanges()
        {
            if (machineChanges == null)
            {
                // perform an exhaustive list of changes => assemblers are the exception as they have inventory (inputs + outputs)
                if (MachineManager.instance.GetRefFromId(info.machineID, out var machineRef)
                    && info.machineType is MachineTypeEnum.Assembler)
                {
                    GetAssemblerChanges(machineRef);
                }
                else
                {
                    machineChanges = new Dictionary<uint, MachineInventoryChange>();
                }
            }
            return machineChanges;
        }

        /// <summary>
        /// Runs the clearing logic in peek mode, so the assembler itself is left unchanged. Each
        /// refund is then tested against the local player's inventory with CanAddResources, which
        /// records the slots it would fill into playerChanges.
        /// </summary>
        private void GetAssemblerChanges(IMachineInstanceRef machine)
        {
            playerChanges = new List<NetworkInventorySlot>();
            machineChanges = new Dictionary<uint, MachineInventoryChange>();
            ref AssemblerInstance assembler = ref machine.Cast<AssemblerInstance>().Get();
            (var itemsToReimburseToPlayer, var machineInvChange) = info.ClearInvalidAssemblerInventoryForReassignment(ref assembler, info.filterID, true);
            foreach (InventorySaveInfo.ResourceStackSaveInfo item in itemsToReimburseToPlayer)
            {
                Player.instance.inventory.CanAddResources(item.resourceID, item.count, playerChanges);
            }

            // The whole assembler delta, input and output, sits under one entry keyed by the
            // machine id.
            machineChanges.Add(info.machineID, machineInvChange);
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        /// <summary>
        /// The host applies the change for real. Assemblers are cleared with peekOnly false and the
        /// refunds are added to the sender's inventory. Inserters just take the new filter.
        /// </summary>
        public override bool ProcessOnHost(NetworkConnectionToClient sender)
        {
            bool success = true;
            
            NetworkedPlayer player = NetworkMessageRelay.GetPlayer(sender, out var isHost);
            if (!MachineManager.instance.GetRefFromId(info.machineID, out var machineInstRef))
            {
                // An unknown machine id is the only case that sends a failure back to the client.
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }

            switch (info.machineType)
            {
                case MachineTypeEnum.Assembler:
                    Debug.Log($"updating assembler on host");
                    InventoryWrapper inventory = NetworkMessageRelay.GetInventoryForPlayer(player, isHost);
                    ref AssemblerInstance assembler = ref machineInstRef.Cast<AssemblerInstance>().Get();
                    (var itemsToReimburseToPlayer, _) = info.ClearInvalidAssemblerInventoryForReassignment(ref assembler, info.filterID, false);
                    foreach (InventorySaveInfo.ResourceStackSaveInfo item in itemsToReimburseToPlayer)
                    {
                        inventory.AddResources(item.resourceID, item.count);
                    }

                    break;
                case MachineTypeEnum.Inserter:
                    ref InserterInstance inserter = ref machineInstRef.Cast<InserterInstance>().Get();
                    inserter.SetFilter(info.filterID);
                    break;
                default:
                    // Other machine types return false here, but they still reach the broadcast
                    // below without a failure message.
                    success = false;
                    break;
            }
            
            // Runs for either machine type whenever the assembler menu is open, so the host's UI
            // shows the new state.
            if (UIManager.instance.IsMenuOpen(UIManager.instance.assemblerMenu))
            {
                Debug.Log("Refreshing assembler UI");
                UIManager.instance.assemblerMenu.RefreshAfterPicking();    
            }
            NetworkMessageRelay.instance.SetFilter(info);

            return success;
        }

        /// <summary>
        /// Called locally to start a change. Types other than assembler or inserter are logged and
        /// nothing is sent.
        /// </summary>
        public static void SendSetFilterNetworkAction(GenericMachineInstanceRef machineInstanceRef, int filterId)
        {
            if (machineInstanceRef.typeIndex != MachineTypeEnum.Assembler &&
                machineInstanceRef.typeIndex != MachineTypeEnum.Inserter)
            {
                Debug.LogError($"Trying to set filter to an invalid machine? {machineInstanceRef.typeIndex}");
                return;
            }

            var action = new ChangeFilterAction()
            {
                info = new ChangeFilterInfo()
                {
                    filterID = filterId,
                    machineID = machineInstanceRef.instanceId,
                    machineType = machineInstanceRef.typeIndex
                }
            };
            NetworkMessageRelay.instance.SendNetworkAction(action);
        }
    }
}
