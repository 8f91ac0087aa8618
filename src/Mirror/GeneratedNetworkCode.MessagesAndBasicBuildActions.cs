/*
 * Converts Mirror's built-in network messages and the game's inventory, save and build-action
 * objects to and from a byte stream, using NetworkWriter and NetworkReader. Each _Write_X method
 * puts its fields out in a fixed order, and its matching _Read_X method takes them back in exactly
 * that order, so the two must always be changed together. Class-typed values such as actions and
 * their info objects begin with a presence bool so that null can make the round trip. Value-typed
 * messages and slots are written field by field with no flag. Enums travel as their integer value,
 * and arrays and lists go through the writer's and reader's generic collection calls. An action
 * writer calls its info writer inside itself, so one action becomes a single flat run of fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

namespace Mirror
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static partial class GeneratedNetworkCode
    {
        /// <summary>
        /// The write side emits no bytes and the read side consumes none, returning default.
        /// Keeping the pair symmetric means a reader positioned after this body starts cleanly at
        /// whatever follows. The other empty pairs in this file work the same way.
        /// </summary>
        public static ReadyMessage _Read_ReadyMessage(NetworkReader reader) { return default; }
        public static void _Write_ReadyMessage(NetworkWriter writer, ReadyMessage value) { }

        public static NotReadyMessage _Read_NotReadyMessage(NetworkReader reader) { return default; }
        public static void _Write_NotReadyMessage(NetworkWriter writer, NotReadyMessage value) { }

        public static AddPlayerMessage _Read_AddPlayerMessage(NetworkReader reader) { return default; }
        public static void _Write_AddPlayerMessage(NetworkWriter writer, AddPlayerMessage value) { }

        /// <summary>
        /// Reads the name, then the operation, then the custom-handling flag, in the same order
        /// _Write_SceneMessage writes them. Swapping any two would make the reader take string
        /// bytes as a byte or a bool.
        /// </summary>
        public static SceneMessage _Read_SceneMessage(NetworkReader reader) { return new SceneMessage{sceneName = reader.ReadString(), sceneOperation = _Read_SceneOperation(reader), customHandling = reader.ReadBool()}; }
        /// <summary>
        /// The operation travels as one byte. The enum cast does no range check, so a byte that
        /// names no SceneOperation member still yields a value of the enum type rather than an
        /// error.
        /// </summary>
        public static SceneOperation _Read_SceneOperation(NetworkReader reader) { return (SceneOperation)reader.ReadByte(); }
        public static void _Write_SceneMessage(NetworkWriter writer, SceneMessage value) { writer.WriteString(value.sceneName); _Write_SceneOperation(writer, value.sceneOperation); writer.WriteBool(value.customHandling); }
        public static void _Write_SceneOperation(NetworkWriter writer, SceneOperation value) { writer.WriteByte((byte) value); }

        /// <summary>
        /// The layout is object id, component index, function hash, then the payload with its
        /// length ahead of it. The length prefix lets the reader return the payload as one segment
        /// without knowing its size in advance.
        /// </summary>
        public static CommandMessage _Read_CommandMessage(NetworkReader reader) { return new CommandMessage{netId = reader.ReadUInt(), componentIndex = reader.ReadInt(), functionHash = reader.ReadInt(), payload = reader.ReadBytesAndSizeSegment()}; }
        public static void _Write_CommandMessage(NetworkWriter writer, CommandMessage value) { writer.WriteUInt(value.netId); writer.WriteInt(value.componentIndex); writer.WriteInt(value.functionHash); writer.WriteBytesAndSizeSegment(value.payload); }

        /// <summary>
        /// This pair uses the same field order as the command pair, so the two bodies differ only
        /// in their message type, not in layout.
        /// </summary>
        public static RpcMessage _Read_RpcMessage(NetworkReader reader) { return new RpcMessage{netId = reader.ReadUInt(), componentIndex = reader.ReadInt(), functionHash = reader.ReadInt(), payload = reader.ReadBytesAndSizeSegment()}; }
        public static void _Write_RpcMessage(NetworkWriter writer, RpcMessage value) { writer.WriteUInt(value.netId); writer.WriteInt(value.componentIndex); writer.WriteInt(value.functionHash); writer.WriteBytesAndSizeSegment(value.payload); }

        /// <summary>
        /// Reads nine fields in write order: id, two ownership flags, scene id, asset id, position,
        /// rotation, scale and payload. Any change to how one of these is encoded has to be made in
        /// _Write_SpawnMessage as well.
        /// </summary>
        public static SpawnMessage _Read_SpawnMessage(NetworkReader reader) { return new SpawnMessage{netId = reader.ReadUInt(), isLocalPlayer = reader.ReadBool(), isOwner = reader.ReadBool(), sceneId = reader.ReadULong(), assetId = reader.ReadGuid(), position = reader.ReadVector3(), rotation = reader.ReadQuaternion(), scale = reader.ReadVector3(), payload = reader.ReadBytesAndSizeSegment()}; }
        public static void _Write_SpawnMessage(NetworkWriter writer, SpawnMessage value) { writer.WriteUInt(value.netId); writer.WriteBool(value.isLocalPlayer); writer.WriteBool(value.isOwner); writer.WriteULong(value.sceneId); writer.WriteGuid(value.assetId); writer.WriteVector3(value.position); writer.WriteQuaternion(value.rotation); writer.WriteVector3(value.scale); writer.WriteBytesAndSizeSegment(value.payload); }

        public static ObjectSpawnStartedMessage _Read_ObjectSpawnStartedMessage(NetworkReader reader) { return default; }
        public static void _Write_ObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage value) { }

        public static ObjectSpawnFinishedMessage _Read_ObjectSpawnFinishedMessage(NetworkReader reader) { return default; }
        public static void _Write_ObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage value) { }

        /// <summary>
        /// Destroy and hide carry only the object id, so their bodies are byte-for-byte the same
        /// and only the message type tells them apart.
        /// </summary>
        public static ObjectDestroyMessage _Read_ObjectDestroyMessage(NetworkReader reader) { return new ObjectDestroyMessage{netId = reader.ReadUInt()}; }
        public static void _Write_ObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage value) { writer.WriteUInt(value.netId); }

        public static ObjectHideMessage _Read_ObjectHideMessage(NetworkReader reader) { return new ObjectHideMessage{netId = reader.ReadUInt()}; }
        public static void _Write_ObjectHideMessage(NetworkWriter writer, ObjectHideMessage value) { writer.WriteUInt(value.netId); }

        /// <summary>
        /// The body is the object id followed by a length-prefixed payload. This code does not look
        /// inside the payload; its inner format is left to whoever fills it.
        /// </summary>
        public static EntityStateMessage _Read_EntityStateMessage(NetworkReader reader) { return new EntityStateMessage{netId = reader.ReadUInt(), payload = reader.ReadBytesAndSizeSegment()}; }
        public static void _Write_EntityStateMessage(NetworkWriter writer, EntityStateMessage value) { writer.WriteUInt(value.netId); writer.WriteBytesAndSizeSegment(value.payload); }

        public static NetworkPingMessage _Read_NetworkPingMessage(NetworkReader reader) { return new NetworkPingMessage{clientTime = reader.ReadDouble()}; }
        public static void _Write_NetworkPingMessage(NetworkWriter writer, NetworkPingMessage value) { writer.WriteDouble(value.clientTime); }

        /// <summary>
        /// The pong writes clientTime before serverTime, and the reader must take them in that
        /// order, or the two clock values swap silently.
        /// </summary>
        public static NetworkPongMessage _Read_NetworkPongMessage(NetworkReader reader) { return new NetworkPongMessage{clientTime = reader.ReadDouble(), serverTime = reader.ReadDouble()}; }
        public static void _Write_NetworkPongMessage(NetworkWriter writer, NetworkPongMessage value) { writer.WriteDouble(value.clientTime); writer.WriteDouble(value.serverTime); }

        /// <summary>
        /// The auth request body is the uid string alone.
        /// </summary>
        public static FakeNetworkAuthenticator.AuthRequestMessage _Read_AuthRequestMessage(NetworkReader reader) { return new FakeNetworkAuthenticator.AuthRequestMessage{uid = reader.ReadString()}; }
        public static void _Write_AuthRequestMessage(NetworkWriter writer, FakeNetworkAuthenticator.AuthRequestMessage value) { writer.WriteString(value.uid); }

        /// <summary>
        /// Nothing is written for this response, so any fields the type may have arrive as their
        /// defaults on the reading side.
        /// </summary>
        public static FakeNetworkAuthenticator.AuthResponseMessage _Read_AuthResponseMessage(NetworkReader reader) { return default; }
        public static void _Write_AuthResponseMessage(NetworkWriter writer, FakeNetworkAuthenticator.AuthResponseMessage value) { }

        /// <summary>
        /// WriteArray writes the element count and then each element through Mirror's writer for
        /// NetworkInventorySlot. _Write_NetworkInventorySlot gives the matching three-int encoding.
        /// </summary>
        public static void _Write_NetworkInventorySlotArray(NetworkWriter writer, NetworkInventorySlot[] value) { writer.WriteArray(value); }
        /// <summary>
        /// A slot has no null flag; it is just slotIndex, resID and quantity as ints. Example: slot
        /// 2 holding 5 of resource 17 goes out as 2, 17, 5, and _Read_NetworkInventorySlot rebuilds
        /// it in that same order.
        /// </summary>
        public static void _Write_NetworkInventorySlot(NetworkWriter writer, NetworkInventorySlot value) { writer.WriteInt(value.slotIndex); writer.WriteInt(value.resID); writer.WriteInt(value.quantity); }
        /// <summary>
        /// Reading matches the array writer: it takes the count first, then reads that many slots.
        /// </summary>
        public static NetworkInventorySlot[] _Read_NetworkInventorySlotArray(NetworkReader reader) { return reader.ReadArray<NetworkInventorySlot>(); }
        public static NetworkInventorySlot _Read_NetworkInventorySlot(NetworkReader reader) { return new NetworkInventorySlot{slotIndex = reader.ReadInt(), resID = reader.ReadInt(), quantity = reader.ReadInt()}; }

        public static void _Write_StringArray(NetworkWriter writer, string[] value) { writer.WriteArray(value); }
        public static string[] _Read_StringArray(NetworkReader reader) { return reader.ReadArray<string>(); }

        /// <summary>
        /// Elements of this array may be null, because each one is written by
        /// _Write_ResourceStackSaveInfo with its own presence flag.
        /// </summary>
        public static void _Write_ResourceStackSaveInfoArray(NetworkWriter writer, SaveState.InventorySaveInfo.ResourceStackSaveInfo[] value) { writer.WriteArray(value); }
        /// <summary>
        /// A null stack becomes a single false bool and nothing more. Otherwise the writer emits
        /// true, then resourceID, then count. Example: the array [ {3, 40}, null ] writes the
        /// count, then true, 3, 40, then false.
        /// </summary>
        public static void _Write_ResourceStackSaveInfo(NetworkWriter writer, SaveState.InventorySaveInfo.ResourceStackSaveInfo value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); writer.WriteInt(value.resourceID); writer.WriteInt(value.count); }
        public static SaveState.InventorySaveInfo.ResourceStackSaveInfo[] _Read_ResourceStackSaveInfoArray(NetworkReader reader) { return reader.ReadArray<SaveState.InventorySaveInfo.ResourceStackSaveInfo>(); }
        /// <summary>
        /// The flag is read first. On false the two ints are not read at all, which matches the
        /// writer emitting nothing after false. On true the object is built with its parameterless
        /// constructor and then filled field by field.
        /// </summary>
        public static SaveState.InventorySaveInfo.ResourceStackSaveInfo _Read_ResourceStackSaveInfo(NetworkReader reader) { if (!reader.ReadBool()) { return null; } SaveState.InventorySaveInfo.ResourceStackSaveInfo v = new SaveState.InventorySaveInfo.ResourceStackSaveInfo(); v.resourceID = reader.ReadInt(); v.count = reader.ReadInt(); return v; }

        /// <summary>
        /// The action nests its info, and the info carries its own presence flag. So a non-null
        /// action with a null info writes true, false and then goes straight on to mode. actionID
        /// and actionType appear both here and inside info; they are written separately and never
        /// compared.
        /// </summary>
        public static void _Write_ExchangeMachineAction(NetworkWriter writer, ExchangeMachineAction value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); _Write_ExchangeMachineInfo(writer, value.info); _Write_SlotTransferMode(writer, value.mode); writer.WriteBool(value.directExchange); writer.WriteBool(value.clearBuffer); writer.WriteString(value.actionID); _Write_NetworkActionType(writer, value.actionType); }
        /// <summary>
        /// The field order is machine id, direction flag, quantity, resource, source slot,
        /// destination slot, inventory index, tick, action id, sender name and action type.
        /// _Read_ExchangeMachineInfo reads them in that same order.
        /// </summary>
        public static void _Write_ExchangeMachineInfo(NetworkWriter writer, ExchangeMachineInfo value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); writer.WriteUInt(value.machineID); writer.WriteBool(value.addingToMachine); writer.WriteInt(value.quantity); writer.WriteInt(value.resID); writer.WriteInt(value.sourceInventorySlot); writer.WriteInt(value.destInventorySlot); writer.WriteInt(value.inventoryIndex); writer.WriteInt(value.tick); writer.WriteString(value.actionID); writer.WriteString(value.senderDisplayNameRichText); _Write_NetworkActionType(writer, value.actionType); }
        /// <summary>
        /// The enum goes out as its int value, not its name, so both sides must agree on the
        /// numbering. Reordering or renumbering NetworkActionType members changes what a given
        /// number means on the wire.
        /// </summary>
        public static void _Write_NetworkActionType(NetworkWriter writer, NetworkAction.NetworkActionType value) { writer.WriteInt((Int32)value); }
        public static void _Write_SlotTransferMode(NetworkWriter writer, SlotTransferMode value) { writer.WriteInt((Int32)value); }

        /// <summary>
        /// Reads the action's flag, then the nested info (which reads its own flag), then the
        /// remaining fields in the order _Write_ExchangeMachineAction wrote them.
        /// </summary>
        public static ExchangeMachineAction _Read_ExchangeMachineAction(NetworkReader reader) { if (!reader.ReadBool()) { return null; } ExchangeMachineAction v = new ExchangeMachineAction(); v.info = _Read_ExchangeMachineInfo(reader); v.mode = _Read_SlotTransferMode(reader); v.directExchange = reader.ReadBool(); v.clearBuffer = reader.ReadBool(); v.actionID = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }
        public static ExchangeMachineInfo _Read_ExchangeMachineInfo(NetworkReader reader) { if (!reader.ReadBool()) { return null; } ExchangeMachineInfo v = new ExchangeMachineInfo(); v.machineID = reader.ReadUInt(); v.addingToMachine = reader.ReadBool(); v.quantity = reader.ReadInt(); v.resID = reader.ReadInt(); v.sourceInventorySlot = reader.ReadInt(); v.destInventorySlot = reader.ReadInt(); v.inventoryIndex = reader.ReadInt(); v.tick = reader.ReadInt(); v.actionID = reader.ReadString(); v.senderDisplayNameRichText = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }
        /// <summary>
        /// The cast accepts any int, including values that no NetworkActionType member names.
        /// Callers receive that raw value rather than an exception. The same holds for
        /// _Read_SlotTransferMode.
        /// </summary>
        public static NetworkAction.NetworkActionType _Read_NetworkActionType(NetworkReader reader) { return (NetworkAction.NetworkActionType)reader.ReadInt(); }
        public static SlotTransferMode _Read_SlotTransferMode(NetworkReader reader) { return (SlotTransferMode)reader.ReadInt(); }

        /// <summary>
        /// Every build action shares this tail after its info: cost resource id, cost amount,
        /// recipe id, destroy-props flag, action id and action type. The recipe, conveyor, stairs
        /// and HVC action writers that follow differ only in which info writer they call.
        /// </summary>
        public static void _Write_SimpleBuildAction(NetworkWriter writer, SimpleBuildAction value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); _Write_SimpleBuildInfo(writer, value.info); writer.WriteInt(value.resourceCostID); writer.WriteInt(value.resourceCostAmount); writer.WriteInt(value.recipeId); writer.WriteBool(value.destroyPropsOnBuild); writer.WriteString(value.actionID); _Write_NetworkActionType(writer, value.actionType); }
        /// <summary>
        /// minGridPos is written as a Vector3Int. recipeId is written here and again in the
        /// action's tail, so one build carries it twice.
        /// </summary>
        public static void _Write_SimpleBuildInfo(NetworkWriter writer, SimpleBuildInfo value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); writer.WriteVector3Int(value.minGridPos); writer.WriteInt(value.rotation); writer.WriteUInt(value.machineId); writer.WriteInt(value.variationIndex); writer.WriteInt(value.recipeId); writer.WriteInt(value.machineType); writer.WriteInt(value.tick); writer.WriteString(value.actionID); writer.WriteString(value.senderDisplayNameRichText); _Write_NetworkActionType(writer, value.actionType); }

        public static SimpleBuildAction _Read_SimpleBuildAction(NetworkReader reader) { if (!reader.ReadBool()) { return null; } SimpleBuildAction v = new SimpleBuildAction(); v.info = _Read_SimpleBuildInfo(reader); v.resourceCostID = reader.ReadInt(); v.resourceCostAmount = reader.ReadInt(); v.recipeId = reader.ReadInt(); v.destroyPropsOnBuild = reader.ReadBool(); v.actionID = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }
        /// <summary>
        /// The flag comes first, and a false flag returns null before any field is read. The field
        /// reads follow _Write_SimpleBuildInfo exactly.
        /// </summary>
        public static SimpleBuildInfo _Read_SimpleBuildInfo(NetworkReader reader) { if (!reader.ReadBool()) { return null; } SimpleBuildInfo v = new SimpleBuildInfo(); v.minGridPos = reader.ReadVector3Int(); v.rotation = reader.ReadInt(); v.machineId = reader.ReadUInt(); v.variationIndex = reader.ReadInt(); v.recipeId = reader.ReadInt(); v.machineType = reader.ReadInt(); v.tick = reader.ReadInt(); v.actionID = reader.ReadString(); v.senderDisplayNameRichText = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }

        /// <summary>
        /// This action has the same tail as SimpleBuildAction; only the nested info writer differs.
        /// </summary>
        public static void _Write_BuildWithRecipeAction(NetworkWriter writer, BuildWithRecipeAction value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); _Write_BuildWithRecipeInfo(writer, value.info); writer.WriteInt(value.resourceCostID); writer.WriteInt(value.resourceCostAmount); writer.WriteInt(value.recipeId); writer.WriteBool(value.destroyPropsOnBuild); writer.WriteString(value.actionID); _Write_NetworkActionType(writer, value.actionType); }
        /// <summary>
        /// recipe comes first, followed by the SimpleBuildInfo fields in their same order. Because
        /// of that extra leading int, the two info layouts cannot be read with each other's reader
        /// even though most fields match.
        /// </summary>
        public static void _Write_BuildWithRecipeInfo(NetworkWriter writer, BuildWithRecipeInfo value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); writer.WriteInt(value.recipe); writer.WriteVector3Int(value.minGridPos); writer.WriteInt(value.rotation); writer.WriteUInt(value.machineId); writer.WriteInt(value.variationIndex); writer.WriteInt(value.recipeId); writer.WriteInt(value.machineType); writer.WriteInt(value.tick); writer.WriteString(value.actionID); writer.WriteString(value.senderDisplayNameRichText); _Write_NetworkActionType(writer, value.actionType); }

        public static BuildWithRecipeAction _Read_BuildWithRecipeAction(NetworkReader reader) { if (!reader.ReadBool()) { return null; } BuildWithRecipeAction v = new BuildWithRecipeAction(); v.info = _Read_BuildWithRecipeInfo(reader); v.resourceCostID = reader.ReadInt(); v.resourceCostAmount = reader.ReadInt(); v.recipeId = reader.ReadInt(); v.destroyPropsOnBuild = reader.ReadBool(); v.actionID = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }
        /// <summary>
        /// recipe is read before minGridPos, matching _Write_BuildWithRecipeInfo, and the remaining
        /// reads follow the simple-build order.
        /// </summary>
        public static BuildWithRecipeInfo _Read_BuildWithRecipeInfo(NetworkReader reader) { if (!reader.ReadBool()) { return null; } BuildWithRecipeInfo v = new BuildWithRecipeInfo(); v.recipe = reader.ReadInt(); v.minGridPos = reader.ReadVector3Int(); v.rotation = reader.ReadInt(); v.machineId = reader.ReadUInt(); v.variationIndex = reader.ReadInt(); v.recipeId = reader.ReadInt(); v.machineType = reader.ReadInt(); v.tick = reader.ReadInt(); v.actionID = reader.ReadString(); v.senderDisplayNameRichText = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }

        public static void _Write_ConveyorBuildAction(NetworkWriter writer, ConveyorBuildAction value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); _Write_ConveyorBuildInfo(writer, value.info); writer.WriteInt(value.resourceCostID); writer.WriteInt(value.resourceCostAmount); writer.WriteInt(value.recipeId); writer.WriteBool(value.destroyPropsOnBuild); writer.WriteString(value.actionID); _Write_NetworkActionType(writer, value.actionType); }
        /// <summary>
        /// The two lists, chainData and machineIds, sit between scalar fields, and each is written
        /// with its own count. The reader must consume them at exactly the same points in the
        /// stream.
        /// </summary>
        public static void _Write_ConveyorBuildInfo(NetworkWriter writer, ConveyorBuildInfo value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); writer.WriteBool(value.isReversed); _Write_ChainDataList(writer, value.chainData); writer.WriteString(value.ownerID); writer.WriteBool(value.autoHubsEnabled); _Write_UIntList(writer, value.machineIds); writer.WriteInt(value.machineType); writer.WriteInt(value.tick); writer.WriteString(value.actionID); writer.WriteString(value.senderDisplayNameRichText); _Write_NetworkActionType(writer, value.actionType); }
        /// <summary>
        /// WriteList writes the count and then each ChainData through Mirror's writer for that
        /// type, whose encoding _Write_ChainData gives.
        /// </summary>
        public static void _Write_ChainDataList(NetworkWriter writer, List<ConveyorBuildInfo.ChainData> value) { writer.WriteList(value); }
        /// <summary>
        /// ChainData has no presence flag. It is written as rotation, shape, start cell, count,
        /// height, topYawRot, inputBottom and variationIndex. Example: a run of 4 belts starting at
        /// (0,0,0) writes rotation, shape as an int, the Vector3Int (0,0,0), then 4, and so on.
        /// </summary>
        public static void _Write_ChainData(NetworkWriter writer, ConveyorBuildInfo.ChainData value) { writer.WriteInt(value.rotation); _Write_BeltShape(writer, value.shape); writer.WriteVector3Int(value.start); writer.WriteInt(value.count); writer.WriteInt(value.height); writer.WriteInt(value.topYawRot); writer.WriteBool(value.inputBottom); writer.WriteInt(value.variationIndex); }
        /// <summary>
        /// The belt shape travels as an int. As with the other enums, a numbering change alters its
        /// meaning on the wire.
        /// </summary>
        public static void _Write_BeltShape(NetworkWriter writer, ConveyorInstance.BeltShape value) { writer.WriteInt((Int32)value); }
        public static void _Write_UIntList(NetworkWriter writer, List<uint> value) { writer.WriteList(value); }

        public static ConveyorBuildAction _Read_ConveyorBuildAction(NetworkReader reader) { if (!reader.ReadBool()) { return null; } ConveyorBuildAction v = new ConveyorBuildAction(); v.info = _Read_ConveyorBuildInfo(reader); v.resourceCostID = reader.ReadInt(); v.resourceCostAmount = reader.ReadInt(); v.recipeId = reader.ReadInt(); v.destroyPropsOnBuild = reader.ReadBool(); v.actionID = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }
        /// <summary>
        /// The reads run in write order, with the two lists read at the same positions where
        /// _Write_ConveyorBuildInfo wrote them.
        /// </summary>
        public static ConveyorBuildInfo _Read_ConveyorBuildInfo(NetworkReader reader) { if (!reader.ReadBool()) { return null; } ConveyorBuildInfo v = new ConveyorBuildInfo(); v.isReversed = reader.ReadBool(); v.chainData = _Read_ChainDataList(reader); v.ownerID = reader.ReadString(); v.autoHubsEnabled = reader.ReadBool(); v.machineIds = _Read_UIntList(reader); v.machineType = reader.ReadInt(); v.tick = reader.ReadInt(); v.actionID = reader.ReadString(); v.senderDisplayNameRichText = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }
        public static List<ConveyorBuildInfo.ChainData> _Read_ChainDataList(NetworkReader reader) { return reader.ReadList<ConveyorBuildInfo.ChainData>(); }
        /// <summary>
        /// This reader builds each chain element with an initializer. The initializer's reads run
        /// top to bottom, which keeps them in the order _Write_ChainData writes.
        /// </summary>
        public static ConveyorBuildInfo.ChainData _Read_ChainData(NetworkReader reader) { return new ConveyorBuildInfo.ChainData{rotation = reader.ReadInt(), shape = _Read_BeltShape(reader), start = reader.ReadVector3Int(), count = reader.ReadInt(), height = reader.ReadInt(), topYawRot = reader.ReadInt(), inputBottom = reader.ReadBool(), variationIndex = reader.ReadInt()}; }
        public static ConveyorInstance.BeltShape _Read_BeltShape(NetworkReader reader) { return (ConveyorInstance.BeltShape)reader.ReadInt(); }
        /// <summary>
        /// The element count comes first, then that many uint machine ids.
        /// </summary>
        public static List<uint> _Read_UIntList(NetworkReader reader) { return reader.ReadList<uint>(); }

        public static void _Write_StairsBuildAction(NetworkWriter writer, StairsBuildAction value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); _Write_StairsBuildInfo(writer, value.info); writer.WriteInt(value.resourceCostID); writer.WriteInt(value.resourceCostAmount); writer.WriteInt(value.recipeId); writer.WriteBool(value.destroyPropsOnBuild); writer.WriteString(value.actionID); _Write_NetworkActionType(writer, value.actionType); }
        /// <summary>
        /// The layout is startCorner, dragDiff, rotation, the machineIds list, then the common
        /// trailing fields. It has no minGridPos or variationIndex, unlike the simple and recipe
        /// build infos.
        /// </summary>
        public static void _Write_StairsBuildInfo(NetworkWriter writer, StairsBuildInfo value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); writer.WriteVector3Int(value.startCorner); writer.WriteVector3Int(value.dragDiff); writer.WriteInt(value.rotation); _Write_UIntList(writer, value.machineIds); writer.WriteInt(value.machineType); writer.WriteInt(value.tick); writer.WriteString(value.actionID); writer.WriteString(value.senderDisplayNameRichText); _Write_NetworkActionType(writer, value.actionType); }

        public static StairsBuildAction _Read_StairsBuildAction(NetworkReader reader) { if (!reader.ReadBool()) { return null; } StairsBuildAction v = new StairsBuildAction(); v.info = _Read_StairsBuildInfo(reader); v.resourceCostID = reader.ReadInt(); v.resourceCostAmount = reader.ReadInt(); v.recipeId = reader.ReadInt(); v.destroyPropsOnBuild = reader.ReadBool(); v.actionID = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }
        /// <summary>
        /// The reads mirror _Write_StairsBuildInfo: two Vector3Ints, rotation, the id list, then
        /// the scalar fields in the same order.
        /// </summary>
        public static StairsBuildInfo _Read_StairsBuildInfo(NetworkReader reader) { if (!reader.ReadBool()) { return null; } StairsBuildInfo v = new StairsBuildInfo(); v.startCorner = reader.ReadVector3Int(); v.dragDiff = reader.ReadVector3Int(); v.rotation = reader.ReadInt(); v.machineIds = _Read_UIntList(reader); v.machineType = reader.ReadInt(); v.tick = reader.ReadInt(); v.actionID = reader.ReadString(); v.senderDisplayNameRichText = reader.ReadString(); v.actionType = _Read_NetworkActionType(reader); return v; }

        /// <summary>
        /// This writer uses the shared build-action layout: a presence flag, the nested info via
        /// _Write_HvcBuildInfo, then the common cost, recipe, props, id and type tail.
        /// </summary>
        public static void _Write_HVCBuildAction(NetworkWriter writer, HVCBuildAction value) { if (value == null) { writer.WriteBool(false); return; } writer.WriteBool(true); _Write_HvcBuildInfo(writer, value.info); writer.WriteInt(value.resourceCostID); writer.WriteInt(value.resourceCostAmount); writer.WriteInt(value.recipeId); writer.WriteBool(value.destroyPropsOnBuild); writer.WriteString(value.actionID); _Write_NetworkActionType(writer, value.actionType); }
    }
}
