/*
 * Base for every player-initiated networked action. The nested enum ties each action type to its
 * action class and its info class through NetworkAttr. A client builds an action, which may
 * predict its effect locally through ClientFake and the inventory-change getters. The host runs
 * ProcessOnHost for the sending connection, and GetInfo supplies the payload that peers apply.
 * When the host answers, HandleResponse keeps the prediction or calls Undo. Actions are identified
 * only by actionID.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

[Serializable]
public abstract class NetworkAction : IEquatable<NetworkAction>
{
    /// <summary>
    /// Every member must carry a NetworkAttr, because NetworkAttrHelper reads it by reflection and
    /// fails on a member without one. Values come from declaration position, so inserting a member
    /// in the middle renumbers every member after it.
    /// </summary>
    public enum NetworkActionType
    {
        [NetworkAttr(typeof(SimpleBuildAction), typeof(SimpleBuildInfo))]
        BuildSimple,
        [NetworkAttr(typeof(ConveyorBuildAction), typeof(ConveyorBuildInfo))]
        BuildConveyor,
        [NetworkAttr(typeof(StairsBuildAction), typeof(StairsBuildInfo))]
        BuildStairs,
        [NetworkAttr(typeof(HVCBuildAction), typeof(HvcBuildInfo))]
        BuildHVC,
        [NetworkAttr(typeof(MassTransitBuildAction), typeof(MassTransitBuildInfo))]
        BuildMassTransit,
        [NetworkAttr(typeof(MassTransitChainBuildAction), typeof(MassTransitChainBuildInfo))]
        BuildMassTransitChain,
        [NetworkAttr(typeof(ResearchCoreBuildAction), typeof(ResearchCoreBuildInfo))]
        BuildResearchCore,
        [NetworkAttr(typeof(ExchangeMachineAction), typeof(ExchangeMachineInfo))]
        ExchangeWithMachine,
        [NetworkAttr(typeof(RotateMachineAction), typeof(RotateMachineInfo))]
        RotateMachine,
        [NetworkAttr(typeof(EraseMachineAction), typeof(EraseMachineInfo))]
        EraseMachine,
        [NetworkAttr(typeof(ChangeFilterAction), typeof(ChangeFilterInfo))]
        SetFilter,
        [NetworkAttr(typeof(HarvestPlantAction), typeof(HarvestPlantInfo))]
        HarvestPlant,
        [NetworkAttr(typeof(TakeAllAction), typeof(TakeAllInfo))]
        TakeAll,
        [NetworkAttr(typeof(HitDestructibleAction), typeof(HitDestructibleInfo))]
        HitDestructible,
        [NetworkAttr(typeof(HitVoxelAction), typeof(HitVoxelInfo))]
        HitVoxel,
        [NetworkAttr(typeof(RepairAction), typeof(RepairInfo))]
        RepairMachine,
        [NetworkAttr(typeof(CheatAction), typeof(CheatInfo))]
        Cheat,
        [NetworkAttr(typeof(CraftAction), typeof(CraftInfo))]
        Craft,
        [NetworkAttr(typeof(ActivatePowerAction), typeof(ActivatePowerInfo))]
        ActivatePower,
        [NetworkAttr(typeof(ScanAction), typeof(ScanInfo))]
        Scan,
        [NetworkAttr(typeof(UnlockTechAction), typeof(UnlockTechInfo))]
        ActivateTech,
        [NetworkAttr(typeof(DeactivateTechAction), typeof(DeactivateTechInfo))]
        DeactivateTech,
        /// <summary>
        /// Pairs with EmptyNetworkInfo, so this type has no client-side replay.
        /// </summary>
        [NetworkAttr(typeof(ModifyMouseBufferAction), typeof(EmptyNetworkInfo))]
        MouseBuffer,
        [NetworkAttr(typeof(InteractAction), typeof(InteractInfo))]
        Interact,
        [NetworkAttr(typeof(ActivateMachineAction), typeof(ActivateMachineInfo))]
        ActivateMachine,
        [NetworkAttr(typeof(MOLEAction), typeof(MOLEActionInfo))]
        MOLE,
        [NetworkAttr(typeof(SortInventoryAction), typeof(SortInventoryInfo))]
        Sort,
        [NetworkAttr(typeof(TempConveyorAction), typeof(TempConveyorInfo))]
        TempConveyors,
        [NetworkAttr(typeof(UpgradeProductionTerminalAction), typeof(UpgradeProductionTerminalInfo))]
        UpgradeProductionTerminal,
        [NetworkAttr(typeof(UnlockDatabankEntryAction), typeof(UnlockDatabankEntryInfo))]
        Databank,
        [NetworkAttr(typeof(QuestStatusAction), typeof(QuestStatusInfo))]
        Quest,
        [NetworkAttr(typeof(ExplosiveBuildAction), typeof(ExplosiveBuildInfo))]
        BuildExplosive,
        [NetworkAttr(typeof(ExplodeAction), typeof(ExplodeActionInfo))]
        Explode,
        [NetworkAttr(typeof(CompleteResourceGateAction), typeof(CompleteResourceGateInfo))]
        CompleteResourceGate,
        [NetworkAttr(typeof(CompleteRepairElevatorAction), typeof(CompleteRepairElevatorInfo))]
        CompleteRepairElevator,
        [NetworkAttr(typeof(CheatUpgradeAction), typeof(CheatUpgradeInfo))]
        CheatUpgrade,
        [NetworkAttr(typeof(MemoryTreeCoreBuildAction), typeof(MemoryTreeCoreBuildInfo))]
        MemoryTreeCoreBuild,
        [NetworkAttr(typeof(MainReceiverAction), typeof(MainReceiverInfo))]
        MainReceiver,
        [NetworkAttr(typeof(MemoryTreeCanBuildAction), typeof(MemoryTreeCanBuildInfo))]
        MemoryTreeCanBuild,
        [NetworkAttr(typeof(BuildWithRecipeAction), typeof(BuildWithRecipeInfo))]
        BuildWithRecipe,
        [NetworkAttr(typeof(MultiPlaceBuildAction), typeof(MultiPlaceBuildInfo))]
        MultiPlaceBuild,
        [NetworkAttr(typeof(SwapVariantAction), typeof(SwapVariantInfo))]
        SwapVariant,
        [NetworkAttr(typeof(ReplaceAction), typeof(ReplaceInfo))]
        Replace,
        [NetworkAttr(typeof(ResizeStorageLimitAction), typeof(ResizeStorageLimitInfo))]
        ResizeStorageLimit,
        [NetworkAttr(typeof(ShootAction), typeof(ShootInfo))]
        Shoot,
        [NetworkAttr(typeof(MultiplayerGameAction), typeof(MultiplayerGameInfo))]
        MultiplayerGame,
        [NetworkAttr(typeof(SetNexusTeamAction), typeof(SetNexusTeamInfo))]
        SetNexusTeam,
        [NetworkAttr(typeof(MultiplayerGameLootNexusAction), typeof(MultiplayerGameLootNexusInfo))]
        MultiplayerGameLootNexus,
    }


    /// <summary>
    /// Sole basis of Equals and GetHashCode.
    /// </summary>
    public string actionID;
    public NetworkActionType actionType;
    /// <summary>
    /// These cached change sets are excluded from serialization; subclasses fill them lazily on
    /// first request and reuse them afterwards.
    /// </summary>
    [NonSerialized]
    protected Dictionary<uint, MachineInventoryChange> machineChanges;
    [NonSerialized]
    protected MouseBufferChange mouseBufferChange; 
    [NonSerialized]
    protected List<NetworkInventorySlot> playerChanges;

    public NetworkAction(NetworkActionType actionType)
    {
        // Without a local player and a networked player, actionID stays null, and Equals and
        // GetHashCode, which dereference it, would throw.
        if(Player.instance != null && Player.instance.networkedPlayer != null)
        {
            // The sender's network id is prefixed to a fresh GUID, so ids from different players
            // can never collide even if the GUID parts did.
            this.actionID = Player.instance.networkedPlayer.NetworkID + Guid.NewGuid().ToString();
        }

        this.actionType = actionType;
    }

    /// <summary>
    /// Returns whether the host accepted the action; the shown implementations also send
    /// SendFailure to the sender when they reject it.
    /// </summary>
    public abstract bool ProcessOnHost(NetworkConnectionToClient sender);
    public void SerializeForHost(NetworkConnectionToClient sender)
    {
    }
    public abstract NetworkActionInfo GetInfo();

    /// <summary>
    /// Reverses whatever ClientFake predicted locally; HandleResponse calls it when the host
    /// rejects the action.
    /// </summary>
    public virtual void Undo()
    {
        //Implemented by sub-actions, may be empty if nothing to do.
    }
    public virtual void ClientFake()
    {
        //Implemented by sub-actions, may be empty if nothing to do.
    }
    /// <summary>
    /// Null means the action predicts no inventory change.
    /// </summary>
    public virtual List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        return null;
    }
    public virtual MouseBufferChange GetMouseBufferChange()
    {
        return null;
    }
    public virtual Dictionary<uint, MachineInventoryChange> GetMachineInventoryChanges()
    {
        return null;
    }

    /// <summary>
    /// Success keeps the client's prediction and failure rolls it back, so overrides that add
    /// behaviour call this base first.
    /// </summary>
    public virtual void HandleResponse(bool success)
    {
        if(!success)
        {
            Undo();
        }
    }

    /// <summary>
    /// Compares ids only; a null other throws instead of returning false.
    /// </summary>
    public bool Equals(NetworkAction other)
    {
        return actionID.Equals(other.actionID);
    }
    public override int GetHashCode()
    {
        return actionID.GetHashCode();
    }
    public override string ToString()
    {
        return GetInfo().ToString();
    }
}

/// <summary>
/// Adds no members; it only forwards the action type.
/// </summary>
public abstract class EmptyNetworkAction : NetworkAction
{
    public EmptyNetworkAction(NetworkActionType actionType) : base(actionType)
    {
    }
}
