/*
 * Handles three behaviours chosen by info.behaviorType. Rotate turns any rotatable machine by
 * amount. FlipDirection and RotateVerticalBeltTop apply only to vertical conveyor belts. The host
 * validates and mutates the machine, writes the resulting yaw into info and broadcasts it.
 * Rotating an inserter also empties what it holds into the sender's inventory;
 * GetPlayerInventoryChanges predicts that on the client. A behaviorType matching none of these
 * branches is broadcast without checks.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RotateMachineAction : NetworkAction
{
    public RotateMachineInfo info;
    /// <summary>
    /// Kept on the action rather than in info, so peers receive the resulting targetYaw instead of
    /// the delta.
    /// </summary>
    public int amount;
    public RotateMachineAction() : base(NetworkActionType.RotateMachine)
    {
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        if(playerChanges == null)
        {
            // Built once and cached, so later calls return the same list.
            playerChanges = new List<NetworkInventorySlot>();

            // An unknown id or a non-inserter yields an empty list, not null.
            if(MachineManager.instance.GetGenericRefFromId(info.machineID, out GenericMachineInstanceRef machineRef) && machineRef._typeIndex == MachineTypeEnum.Inserter)
            {
                var instance = machineRef.Cast<InserterInstance>();
                // Mirrors what TakeAll hands back on the host, so the client can predict the
                // refund.
                var res = instance.Get().PeekResourcesToTake();
                foreach (var resStack in res)
                {
                    // Each stack is checked against the local inventory, with playerChanges passed
                    // as the list that collects the affected slots.
                    Player.instance.inventory.CanAddResources(resStack.id, resStack.count, playerChanges);
                }
            }
        }
        return playerChanges;
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        if (!MachineManager.instance.GetGenericRefFromId(info.machineID, out GenericMachineInstanceRef machine))
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        if(info.behaviorType == RotateMachineInfo.SpecialBehavior.Rotate)
        {
            // Checked before any mutation, so a rejected rotation leaves the machine untouched.
            if(!machine.CanRotate())
            {
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }
            // Rotation happens first; only then is the inserter emptied.
            machine.MyBuilderInfo.RotateBy(machine, amount);
            //Some machines need extra info server side
            if(machine._typeIndex == MachineTypeEnum.Inserter)
            {
                var instance = machine.Cast<InserterInstance>();
                var dumping = instance.Get().TakeAll();
                //Add dumped resources back to inventory
                var inv = NetworkMessageRelay.GetInventoryForPlayer(sender);
                // A TakeAll broadcast goes out only when something was actually returned.
                if (dumping.Count > 0)
                {
                    for (int i = 0; i < dumping.Count; i++)
                    {
                        inv.AddResources(dumping[i].id, dumping[i].count);
                    }
                    //Sound is repeated by the client due to playing quite quickly
                    var action = new TakeAllInfo();
                    action.machineIDs = new uint[] { machine.instanceId };
                    // Reuses the rotation's tick so both messages belong to the same tick.
                    action.tick = info.tick;
                    NetworkMessageRelay.instance.TakeAllFromMachine(action);
                }
            }
            // Read back after rotating, so clients get an absolute yaw rather than the amount.
            info.targetYaw = machine.MyGridInfo.YawRotation;
        }
        else if(info.behaviorType == RotateMachineInfo.SpecialBehavior.FlipDirection || info.behaviorType == RotateMachineInfo.SpecialBehavior.RotateVerticalBeltTop)
        {
            // Both special behaviours require a conveyor that is also vertical; each failure logs
            // and sends a failure.
            if(machine._typeIndex != MachineTypeEnum.Conveyor)
            {
                Debug.LogError($"Processing {info.behaviorType}x{amount} for {machine}, but not a belt");
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }
            ref var convInstance = ref machine.Cast<ConveyorInstance>().Get();
            if(!convInstance.isVerticalBelt)
            {
                Debug.LogError($"Processing {info.behaviorType}x{amount} for {machine}, but not a vertical belt");
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }
            if(info.behaviorType == RotateMachineInfo.SpecialBehavior.RotateVerticalBeltTop)
            {
                // Adding 720 keeps the sum non-negative for amounts down to -720, since C# % keeps
                // the dividend's sign: topYawRot 270 with amount -90 gives 900 % 360 = 180, and
                // with amount 90 it gives 0.
                info.targetYaw = ((convInstance.topYawRot + 720) + amount) % 360;
            }
            // Runs for both behaviours; only RotateVerticalBeltTop sets targetYaw beforehand.
            info.HandleSpecialRotateBehavior();
        }
        //All good to go, add to records and send to clients.
        NetworkMessageRelay.instance.RotateMachine(info);
        return true;
    }
}
