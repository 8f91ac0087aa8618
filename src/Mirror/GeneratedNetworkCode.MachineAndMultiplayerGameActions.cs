/*
 * Converts multiplayer action messages for machines, nexus teams, shooting and game state to and
 * from Mirror's NetworkWriter and NetworkReader. Each outer action writer emits a presence bool,
 * passes its info object to a matching info writer, and then writes the action's own actionID and
 * actionType. Each info writer emits its own presence bool and then its fields in a fixed order.
 * The readers consume that same sequence and rebuild the objects field by field, so a writer and
 * its reader must stay in lockstep: adding, removing, reordering or resizing a field on one side
 * shifts every later read. Small helpers fix the wire width of enums and of nested data shared by
 * several actions, and no state is kept between calls.
 */
using Mirror;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

namespace Mirror {
    public static partial class GeneratedNetworkCode {
        
        /// <summary>
        /// A null action is sent as a single false flag and nothing else, and
        /// _Read_RotateMachineAction returns null after reading that flag. A non-null action with a
        /// null info is sent as true, false, amount, actionID, actionType: the reader reads true,
        /// _Read_RotateMachineInfo reads false and yields null, and reading continues at amount.
        /// </summary>
        public static void _Write_RotateMachineAction(NetworkWriter writer, RotateMachineAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            // Info must come first because _Read_RotateMachineAction reads info before amount.
            // Moving this call would make the reader treat the info's presence flag as the first
            // byte of amount.
            _Write_RotateMachineInfo(writer, value.info);
            writer.WriteInt(value.amount);
            // These are the wrapper's own actionID and actionType, written separately from the
            // copies inside info. The receiver gets both copies exactly as each was set on the
            // sender, with no check that they match.
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Field order is uint machineID, behaviorType, int targetYaw, int tick, two strings, then
        /// actionType. _Read_RotateMachineInfo reads in exactly this order.
        /// </summary>
        public static void _Write_RotateMachineInfo(NetworkWriter writer, RotateMachineInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            writer.WriteUInt(value.machineID);
            // behaviorType goes through WriteBehaviorType, which fixes its width at int.
            // ReadBehaviorType has to read that same width.
            WriteBehaviorType(writer, value.behaviorType);
            writer.WriteInt(value.targetYaw);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        /// <summary>
        /// The enum is cast to int for the wire. ReadBehaviorType casts any int back without
        /// checking that it names a defined SpecialBehavior member, so an unknown number from a
        /// peer arrives as an undefined enum value.
        /// </summary>
        public static void WriteBehaviorType(NetworkWriter writer, RotateMachineInfo.SpecialBehavior value)
        {
            writer.WriteInt((int)value);
        }
        
        public static RotateMachineAction _Read_RotateMachineAction(NetworkReader reader)
        {
            // A false flag means the writer saw null and wrote nothing more, so returning here
            // leaves the reader at the next field of the enclosing message.
            if (!reader.ReadBool()) return null;
            RotateMachineAction _RotateMachineAction = new RotateMachineAction();
            _RotateMachineAction.info = _Read_RotateMachineInfo(reader);
            // Amount is read only after the whole info block, because _Write_RotateMachineAction
            // wrote info first.
            _RotateMachineAction.amount = reader.ReadInt();
            _RotateMachineAction.actionID = reader.ReadString();
            _RotateMachineAction.actionType = _Read_NetworkActionType(reader);
            return _RotateMachineAction;
        }
        public static RotateMachineInfo _Read_RotateMachineInfo(NetworkReader reader)
        {
            // This presence flag is separate from the wrapper's flag, so info can be null even
            // when the action itself is not.
            if (!reader.ReadBool()) return null;
            RotateMachineInfo _RotateMachineInfo = new RotateMachineInfo();
            _RotateMachineInfo.machineID = reader.ReadUInt();
            // ReadBehaviorType reads an int, matching the width used by WriteBehaviorType.
            _RotateMachineInfo.behaviorType = ReadBehaviorType(reader);
            _RotateMachineInfo.targetYaw = reader.ReadInt();
            _RotateMachineInfo.tick = reader.ReadInt();
            _RotateMachineInfo.actionID = reader.ReadString();
            _RotateMachineInfo.senderDisplayNameRichText = reader.ReadString();
            _RotateMachineInfo.actionType = _Read_NetworkActionType(reader);
            return _RotateMachineInfo;
        }
        
        /// <summary>
        /// There is no range check: an int of 99 becomes (SpecialBehavior)99 whether or not such a
        /// member exists.
        /// </summary>
        public static RotateMachineInfo.SpecialBehavior ReadBehaviorType(NetworkReader reader)
        {
            return (RotateMachineInfo.SpecialBehavior)reader.ReadInt();
        }
        
        /// <summary>
        /// The layout matches the rotate action, with variantIndex in the place of amount. The
        /// sequence is flag, info, int variantIndex, actionID, actionType.
        /// </summary>
        public static void _Write_SwapVariantAction(NetworkWriter writer, SwapVariantAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_SwapVariantInfo(writer, value.info);
            // variantIndex is sent twice, here in the wrapper and inside SwapVariantInfo. Each
            // copy is read back into its own field.
            writer.WriteInt(value.variantIndex);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// The sequence is flag, uint machineID, int variantIndex, int tick, actionID,
        /// senderDisplayNameRichText, actionType, with no enum helper involved.
        /// </summary>
        public static void _Write_SwapVariantInfo(NetworkWriter writer, SwapVariantInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            writer.WriteUInt(value.machineID);
            writer.WriteInt(value.variantIndex);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        public static SwapVariantAction _Read_SwapVariantAction(NetworkReader reader)
        {
            // Returns null without touching info when the wrapper flag is false, mirroring the
            // early return in _Write_SwapVariantAction.
            if (!reader.ReadBool()) return null;
            SwapVariantAction _SwapVariantAction = new SwapVariantAction();
            _SwapVariantAction.info = _Read_SwapVariantInfo(reader);
            _SwapVariantAction.variantIndex = reader.ReadInt();
            _SwapVariantAction.actionID = reader.ReadString();
            _SwapVariantAction.actionType = _Read_NetworkActionType(reader);
            return _SwapVariantAction;
        }
        public static SwapVariantInfo _Read_SwapVariantInfo(NetworkReader reader)
        {
            // The reads mirror _Write_SwapVariantInfo one for one. If a field is inserted there,
            // it must be inserted here at the same position.
            if (!reader.ReadBool()) return null;
            SwapVariantInfo _SwapVariantInfo = new SwapVariantInfo();
            _SwapVariantInfo.machineID = reader.ReadUInt();
            _SwapVariantInfo.variantIndex = reader.ReadInt();
            _SwapVariantInfo.tick = reader.ReadInt();
            _SwapVariantInfo.actionID = reader.ReadString();
            _SwapVariantInfo.senderDisplayNameRichText = reader.ReadString();
            _SwapVariantInfo.actionType = _Read_NetworkActionType(reader);
            return _SwapVariantInfo;
        }
        
        /// <summary>
        /// Apart from the shared actionID and actionType, this wrapper carries no payload of its
        /// own; everything specific to a replace is in ReplaceInfo.
        /// </summary>
        public static void _Write_ReplaceAction(NetworkWriter writer, ReplaceAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_ReplaceInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// This is the only info type here with two variable-length collections, and both sit
        /// between fixed fields. A mismatch in how either one is encoded shifts tick, both strings
        /// and actionType on the reading side.
        /// </summary>
        public static void _Write_ReplaceInfo(NetworkWriter writer, ReplaceInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            writer.WriteUInt(value.machineInstanceID);
            writer.WriteInt(value.replaceOptionIndex);
            // Only the writer name is shown here; _Read_UIntList must decode exactly the element
            // width and count that this helper encodes.
            _Write_UIntList(writer, value.machineIDsToReplace);
            // The client build list goes through WriteClientChangeInfoArray, and
            // ReadClientChangeInfoArray decodes it at the same point, after the uint list.
            WriteClientChangeInfoArray(writer, value.machinesToBuildOnClient);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        /// <summary>
        /// Delegates to Mirror's generic WriteArray. That call relies on a writer being available
        /// for ClientChangeInfo elements, and WriteClientChangeInfo writes one element's fields.
        /// </summary>
        public static void WriteClientChangeInfoArray(NetworkWriter writer, ReplaceInfo.ClientChangeInfo[] value)
        {
            writer.WriteArray(value);
        }
        
        /// <summary>
        /// No presence flag is written per element, unlike the info types, so ReadClientChangeInfo
        /// always constructs an instance. The fields go out as uint, uint, int, int.
        /// </summary>
        public static void WriteClientChangeInfo(NetworkWriter writer, ReplaceInfo.ClientChangeInfo value)
        {
            writer.WriteUInt(value.machineIDToReplace);
            writer.WriteUInt(value.newMachineID);
            writer.WriteInt(value.newMachineResourceID);
            writer.WriteInt(value.newMachineVariationIndex);
        }
        
        public static ReplaceAction _Read_ReplaceAction(NetworkReader reader)
        {
            // A false wrapper flag ends the read here and yields null, with no ReplaceInfo
            // decoded.
            if (!reader.ReadBool()) return null;
            ReplaceAction _ReplaceAction = new ReplaceAction();
            _ReplaceAction.info = _Read_ReplaceInfo(reader);
            _ReplaceAction.actionID = reader.ReadString();
            _ReplaceAction.actionType = _Read_NetworkActionType(reader);
            return _ReplaceAction;
        }
        public static ReplaceInfo _Read_ReplaceInfo(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            ReplaceInfo _ReplaceInfo = new ReplaceInfo();
            _ReplaceInfo.machineInstanceID = reader.ReadUInt();
            _ReplaceInfo.replaceOptionIndex = reader.ReadInt();
            // The list is decoded before the array, in the same order _Write_ReplaceInfo encodes
            // them.
            _ReplaceInfo.machineIDsToReplace = _Read_UIntList(reader);
            _ReplaceInfo.machinesToBuildOnClient = ReadClientChangeInfoArray(reader);
            _ReplaceInfo.tick = reader.ReadInt();
            _ReplaceInfo.actionID = reader.ReadString();
            _ReplaceInfo.senderDisplayNameRichText = reader.ReadString();
            _ReplaceInfo.actionType = _Read_NetworkActionType(reader);
            return _ReplaceInfo;
        }
        
        /// <summary>
        /// The counterpart of WriteClientChangeInfoArray, using Mirror's generic ReadArray for
        /// ClientChangeInfo elements.
        /// </summary>
        public static ReplaceInfo.ClientChangeInfo[] ReadClientChangeInfoArray(NetworkReader reader)
        {
            return reader.ReadArray<ReplaceInfo.ClientChangeInfo>();
        }
        
        public static ReplaceInfo.ClientChangeInfo ReadClientChangeInfo(NetworkReader reader)
        {
            // Object-initializer assignments run in the order they are written, so the four reads
            // happen in the order WriteClientChangeInfo wrote them. Reordering these lines would
            // reorder the reads and scramble the IDs.
            return new ReplaceInfo.ClientChangeInfo{
                machineIDToReplace = reader.ReadUInt(),
                newMachineID = reader.ReadUInt(),
                newMachineResourceID = reader.ReadInt(),
                newMachineVariationIndex = reader.ReadInt()
            };
        }
        
        /// <summary>
        /// Like the other wrappers, this writes the presence flag, then ShootInfo, then its own
        /// actionID and actionType.
        /// </summary>
        public static void _Write_ShootAction(NetworkWriter writer, ShootAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_ShootInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// This is the largest info payload in this set. It holds a ushort hit type, four Vector3
        /// values, a hitData string, the shooter's net id and a full GameRuntimeState, so its size
        /// grows with the number of players and nexus IDs in that state.
        /// </summary>
        public static void _Write_ShootInfo(NetworkWriter writer, ShootInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            // hitType is sent at ushort width by WriteEHitType. ReadEHitType reads a ushort at the
            // same position.
            WriteEHitType(writer, value.hitType);
            writer.WriteVector3(value.origin);
            writer.WriteVector3(value.target);
            writer.WriteVector3(value.hitNormal);
            writer.WriteString(value.hitData);
            writer.WriteVector3(value.playerHitPosition);
            writer.WriteUInt(value.shooterNetId);
            // No presence flag precedes the runtime state, so ReadGameRuntimeState always builds a
            // new GameRuntimeState on the receiving side.
            WriteGameRuntimeState(writer, value.updatedRuntimeState);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        /// <summary>
        /// The unchecked cast keeps only the low 16 bits of the value. An underlying value of 70000
        /// would be written as 4464, and the reader would return (EHitType)4464.
        /// </summary>
        public static void WriteEHitType(NetworkWriter writer, ShootInfo.EHitType value)
        {
            writer.WriteUShort((ushort)value);
        }
        
        /// <summary>
        /// Writes the Players array and then the NexusInstancIDs array. The same helper serves
        /// ShootInfo and MultiplayerGameInfo, so a change here alters both messages and must be
        /// matched in ReadGameRuntimeState.
        /// </summary>
        public static void WriteGameRuntimeState(NetworkWriter writer, MultiplayerGameState.GameRuntimeState value)
        {
            WritePlayerStateArray(writer, value.Players);
            WriteUintArray(writer, value.NexusInstancIDs);
        }
        
        /// <summary>
        /// Relies on Mirror's generic WriteArray with a writer for PlayerState elements.
        /// WritePlayerState writes the per-element layout.
        /// </summary>
        public static void WritePlayerStateArray(NetworkWriter writer, MultiplayerGameState.PlayerState[] value)
        {
            writer.WriteArray(value);
        }
        
        /// <summary>
        /// Each player is sent as uint net id, int points, team at short width, and uint nexus
        /// instance id, with no presence flag. ReadPlayerState reads these in the same order.
        /// </summary>
        public static void WritePlayerState(NetworkWriter writer, MultiplayerGameState.PlayerState value)
        {
            writer.WriteUInt(value.PlayerNetId);
            writer.WriteInt(value.Points);
            _Write_EMultiplayerTeam(writer, value.Team);
            writer.WriteUInt(value.NexusInstanceId);
        }
        
        /// <summary>
        /// The team is narrowed to short. An underlying value of 40000 would keep its low 16 bits
        /// and arrive as -25536 after _Read_EMultiplayerTeam. SetNexusTeamInfo.team uses the same
        /// helper.
        /// </summary>
        public static void _Write_EMultiplayerTeam(NetworkWriter writer, EMultiplayerTeam value)
        {
            writer.WriteShort((short)value);
        }
        
        /// <summary>
        /// Shared by the runtime state's nexus IDs, EraseMachineInfo.machineIDs and
        /// ActivatePowerInfo.machineIDs, so its encoding affects all three.
        /// </summary>
        public static void WriteUintArray(NetworkWriter writer, uint[] value)
        {
            writer.WriteArray(value);
        }
        
        public static ShootAction _Read_ShootAction(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            ShootAction _ShootAction = new ShootAction();
            // ShootInfo is read in full, including the nested runtime state, before the wrapper's
            // actionID.
            _ShootAction.info = _Read_ShootInfo(reader);
            _ShootAction.actionID = reader.ReadString();
            _ShootAction.actionType = _Read_NetworkActionType(reader);
            return _ShootAction;
        }
        public static ShootInfo _Read_ShootInfo(NetworkReader reader)
        {
            // After a true flag, the fields are read in the order written by _Write_ShootInfo.
            // hitType comes first, then the three Vector3 values origin, target and hitNormal,
            // before hitData.
            if (!reader.ReadBool()) return null;
            ShootInfo _ShootInfo = new ShootInfo();
            _ShootInfo.hitType = ReadEHitType(reader);
            _ShootInfo.origin = reader.ReadVector3();
            _ShootInfo.target = reader.ReadVector3();
            _ShootInfo.hitNormal = reader.ReadVector3();
            _ShootInfo.hitData = reader.ReadString();
            _ShootInfo.playerHitPosition = reader.ReadVector3();
            _ShootInfo.shooterNetId = reader.ReadUInt();
            // The runtime state sits between shooterNetId and tick. Its two arrays must be fully
            // consumed before tick can be read correctly.
            _ShootInfo.updatedRuntimeState = ReadGameRuntimeState(reader);
            _ShootInfo.tick = reader.ReadInt();
            _ShootInfo.actionID = reader.ReadString();
            _ShootInfo.senderDisplayNameRichText = reader.ReadString();
            _ShootInfo.actionType = _Read_NetworkActionType(reader);
            return _ShootInfo;
        }
        
        /// <summary>
        /// Reads a ushort to match WriteEHitType and casts it without a range check.
        /// </summary>
        public static ShootInfo.EHitType ReadEHitType(NetworkReader reader)
        {
            return (ShootInfo.EHitType)reader.ReadUShort();
        }
        
        public static MultiplayerGameState.GameRuntimeState ReadGameRuntimeState(NetworkReader reader)
        {
            // Object-initializer order guarantees that Players is read before NexusInstancIDs,
            // matching the order in WriteGameRuntimeState.
            return new MultiplayerGameState.GameRuntimeState{
                Players = ReadPlayerStateArray(reader),
                NexusInstancIDs = ReadUintArray(reader)
            };
        }
        
        /// <summary>
        /// Mirror's generic ReadArray, with element decoding matching WritePlayerState.
        /// </summary>
        public static MultiplayerGameState.PlayerState[] ReadPlayerStateArray(NetworkReader reader)
        {
            return reader.ReadArray<MultiplayerGameState.PlayerState>();
        }
        
        public static MultiplayerGameState.PlayerState ReadPlayerState(NetworkReader reader)
        {
            // The reads run top to bottom in initializer order: net id, points, team at short
            // width, then nexus instance id. This is the same sequence WritePlayerState uses.
            return new MultiplayerGameState.PlayerState{
                PlayerNetId = reader.ReadUInt(),
                Points = reader.ReadInt(),
                Team = _Read_EMultiplayerTeam(reader),
                NexusInstanceId = reader.ReadUInt()
            };
        }
        
        /// <summary>
        /// Reads a short and widens it back to the enum, so negative values written by
        /// _Write_EMultiplayerTeam come back unchanged.
        /// </summary>
        public static EMultiplayerTeam _Read_EMultiplayerTeam(NetworkReader reader)
        {
            return (EMultiplayerTeam)reader.ReadShort();
        }
        
        /// <summary>
        /// The counterpart of WriteUintArray, used for the runtime state and for both machineIDs
        /// fields.
        /// </summary>
        public static uint[] ReadUintArray(NetworkReader reader)
        {
            return reader.ReadArray<uint>();
        }
        
        /// <summary>
        /// The wrapper has the same flag, info, actionID, actionType pattern as the others, with
        /// SetNexusTeamInfo as the payload.
        /// </summary>
        public static void _Write_SetNexusTeamAction(NetworkWriter writer, SetNexusTeamAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_SetNexusTeamInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Two enums follow machineID at different widths: nexusActionType as int and team as
        /// short. Swapping their helpers would misalign every later field.
        /// </summary>
        public static void _Write_SetNexusTeamInfo(NetworkWriter writer, SetNexusTeamInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            writer.WriteUInt(value.machineID);
            // nexusActionType uses the int-width helper, and _Read_ENexusActionType reads an int
            // at this position.
            _Write_ENexusActionType(writer, value.nexusActionType);
            // The team reuses the short-width helper shared with PlayerState, so both places
            // encode teams identically.
            _Write_EMultiplayerTeam(writer, value.team);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        /// <summary>
        /// A plain int cast; the reading side casts back without checking that the value is
        /// defined.
        /// </summary>
        public static void _Write_ENexusActionType(NetworkWriter writer, ENexusActionType value)
        {
            writer.WriteInt((int)value);
        }
        
        public static SetNexusTeamAction _Read_SetNexusTeamAction(NetworkReader reader)
        {
            // A false flag yields null without reading SetNexusTeamInfo.
            if (!reader.ReadBool()) return null;
            SetNexusTeamAction _SetNexusTeamAction = new SetNexusTeamAction();
            _SetNexusTeamAction.info = _Read_SetNexusTeamInfo(reader);
            _SetNexusTeamAction.actionID = reader.ReadString();
            _SetNexusTeamAction.actionType = _Read_NetworkActionType(reader);
            return _SetNexusTeamAction;
        }
        public static SetNexusTeamInfo _Read_SetNexusTeamInfo(NetworkReader reader)
        {
            // The reads mirror _Write_SetNexusTeamInfo: uint, int-width enum, short-width enum,
            // int tick, two strings, actionType.
            if (!reader.ReadBool()) return null;
            SetNexusTeamInfo _SetNexusTeamInfo = new SetNexusTeamInfo();
            _SetNexusTeamInfo.machineID = reader.ReadUInt();
            _SetNexusTeamInfo.nexusActionType = _Read_ENexusActionType(reader);
            _SetNexusTeamInfo.team = _Read_EMultiplayerTeam(reader);
            _SetNexusTeamInfo.tick = reader.ReadInt();
            _SetNexusTeamInfo.actionID = reader.ReadString();
            _SetNexusTeamInfo.senderDisplayNameRichText = reader.ReadString();
            _SetNexusTeamInfo.actionType = _Read_NetworkActionType(reader);
            return _SetNexusTeamInfo;
        }
        
        /// <summary>
        /// Any int read here becomes an ENexusActionType, including numbers with no named member.
        /// </summary>
        public static ENexusActionType _Read_ENexusActionType(NetworkReader reader)
        {
            return (ENexusActionType)reader.ReadInt();
        }
        
        /// <summary>
        /// Same wrapper pattern; the loot details are all in MultiplayerGameLootNexusInfo.
        /// </summary>
        public static void _Write_MultiplayerGameLootNexusAction(NetworkWriter writer, MultiplayerGameLootNexusAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_MultiplayerGameLootNexusInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// The sequence is uint playerID, uint nexusID, int points, float pointsRespawnDelay, int
        /// tick, two strings, then actionType.
        /// </summary>
        public static void _Write_MultiplayerGameLootNexusInfo(NetworkWriter writer, MultiplayerGameLootNexusInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            writer.WriteUInt(value.playerID);
            writer.WriteUInt(value.nexusID);
            writer.WriteInt(value.points);
            // The respawn delay is the only float in this set outside the Vector3 values.
            // _Read_MultiplayerGameLootNexusInfo reads it with ReadFloat at the same position.
            writer.WriteFloat(value.pointsRespawnDelay);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        public static MultiplayerGameLootNexusAction _Read_MultiplayerGameLootNexusAction(NetworkReader reader)
        {
            // A false flag yields null without reading the info block.
            if (!reader.ReadBool()) return null;
            MultiplayerGameLootNexusAction _MultiplayerGameLootNexusAction = new MultiplayerGameLootNexusAction();
            _MultiplayerGameLootNexusAction.info = _Read_MultiplayerGameLootNexusInfo(reader);
            _MultiplayerGameLootNexusAction.actionID = reader.ReadString();
            _MultiplayerGameLootNexusAction.actionType = _Read_NetworkActionType(reader);
            return _MultiplayerGameLootNexusAction;
        }
        public static MultiplayerGameLootNexusInfo _Read_MultiplayerGameLootNexusInfo(NetworkReader reader)
        {
            // Reads the two IDs, points and delay in the order _Write_MultiplayerGameLootNexusInfo
            // wrote them.
            if (!reader.ReadBool()) return null;
            MultiplayerGameLootNexusInfo _MultiplayerGameLootNexusInfo = new MultiplayerGameLootNexusInfo();
            _MultiplayerGameLootNexusInfo.playerID = reader.ReadUInt();
            _MultiplayerGameLootNexusInfo.nexusID = reader.ReadUInt();
            _MultiplayerGameLootNexusInfo.points = reader.ReadInt();
            _MultiplayerGameLootNexusInfo.pointsRespawnDelay = reader.ReadFloat();
            _MultiplayerGameLootNexusInfo.tick = reader.ReadInt();
            _MultiplayerGameLootNexusInfo.actionID = reader.ReadString();
            _MultiplayerGameLootNexusInfo.senderDisplayNameRichText = reader.ReadString();
            _MultiplayerGameLootNexusInfo.actionType = _Read_NetworkActionType(reader);
            return _MultiplayerGameLootNexusInfo;
        }
        
        /// <summary>
        /// Same wrapper pattern around MultiplayerGameInfo.
        /// </summary>
        public static void _Write_MultiplayerGameAction(NetworkWriter writer, MultiplayerGameAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_MultiplayerGameInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// multiplayerActionType goes first at int width, then a free-form data string, then a full
        /// runtime-state snapshot sharing ShootInfo's layout, then the common tail.
        /// </summary>
        public static void _Write_MultiplayerGameInfo(NetworkWriter writer, MultiplayerGameInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_EMultiplayerActionType(writer, value.multiplayerActionType);
            writer.WriteString(value.data);
            // The runtime state has no presence flag here either, so ReadGameRuntimeState always
            // returns a populated object.
            WriteGameRuntimeState(writer, value.updatedRuntimeState);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        /// <summary>
        /// Int width, matched by _Read_EMultiplayerActionType.
        /// </summary>
        public static void _Write_EMultiplayerActionType(NetworkWriter writer, EMultiplayerActionType value)
        {
            writer.WriteInt((int)value);
        }
        
        public static MultiplayerGameAction _Read_MultiplayerGameAction(NetworkReader reader)
        {
            // A false flag yields null without reading MultiplayerGameInfo.
            if (!reader.ReadBool()) return null;
            MultiplayerGameAction _MultiplayerGameAction = new MultiplayerGameAction();
            _MultiplayerGameAction.info = _Read_MultiplayerGameInfo(reader);
            _MultiplayerGameAction.actionID = reader.ReadString();
            _MultiplayerGameAction.actionType = _Read_NetworkActionType(reader);
            return _MultiplayerGameAction;
        }
        public static MultiplayerGameInfo _Read_MultiplayerGameInfo(NetworkReader reader)
        {
            // The reads mirror _Write_MultiplayerGameInfo, with the snapshot consumed between data
            // and tick.
            if (!reader.ReadBool()) return null;
            MultiplayerGameInfo _MultiplayerGameInfo = new MultiplayerGameInfo();
            _MultiplayerGameInfo.multiplayerActionType = _Read_EMultiplayerActionType(reader);
            _MultiplayerGameInfo.data = reader.ReadString();
            _MultiplayerGameInfo.updatedRuntimeState = ReadGameRuntimeState(reader);
            _MultiplayerGameInfo.tick = reader.ReadInt();
            _MultiplayerGameInfo.actionID = reader.ReadString();
            _MultiplayerGameInfo.senderDisplayNameRichText = reader.ReadString();
            _MultiplayerGameInfo.actionType = _Read_NetworkActionType(reader);
            return _MultiplayerGameInfo;
        }
        
        /// <summary>
        /// The cast back to EMultiplayerActionType is unchecked, like the other int-width enums
        /// here.
        /// </summary>
        public static EMultiplayerActionType _Read_EMultiplayerActionType(NetworkReader reader)
        {
            return (EMultiplayerActionType)reader.ReadInt();
        }
        
        /// <summary>
        /// Same wrapper pattern around EraseMachineInfo.
        /// </summary>
        public static void _Write_EraseMachineAction(NetworkWriter writer, EraseMachineAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_EraseMachineInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// This info holds one uint array followed by the common tick, strings and actionType tail.
        /// </summary>
        public static void _Write_EraseMachineInfo(NetworkWriter writer, EraseMachineInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            // The array goes through WriteUintArray, the same encoding used for the nexus instance
            // IDs.
            WriteUintArray(writer, value.machineIDs);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        public static EraseMachineAction _Read_EraseMachineAction(NetworkReader reader)
        {
            // A false flag yields null without reading EraseMachineInfo.
            if (!reader.ReadBool()) return null;
            EraseMachineAction _EraseMachineAction = new EraseMachineAction();
            _EraseMachineAction.info = _Read_EraseMachineInfo(reader);
            _EraseMachineAction.actionID = reader.ReadString();
            _EraseMachineAction.actionType = _Read_NetworkActionType(reader);
            return _EraseMachineAction;
        }
        public static EraseMachineInfo _Read_EraseMachineInfo(NetworkReader reader)
        {
            // Reads the uint array first, then the shared tail, mirroring _Write_EraseMachineInfo.
            if (!reader.ReadBool()) return null;
            EraseMachineInfo _EraseMachineInfo = new EraseMachineInfo();
            _EraseMachineInfo.machineIDs = ReadUintArray(reader);
            _EraseMachineInfo.tick = reader.ReadInt();
            _EraseMachineInfo.actionID = reader.ReadString();
            _EraseMachineInfo.senderDisplayNameRichText = reader.ReadString();
            _EraseMachineInfo.actionType = _Read_NetworkActionType(reader);
            return _EraseMachineInfo;
        }
        
        /// <summary>
        /// Same wrapper pattern around ChangeFilterInfo.
        /// </summary>
        public static void _Write_ChangeFilterAction(NetworkWriter writer, ChangeFilterAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_ChangeFilterInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// The sequence is uint machineID, machineType at int width, int filterID, then the common
        /// tail.
        /// </summary>
        public static void _Write_ChangeFilterInfo(NetworkWriter writer, ChangeFilterInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            writer.WriteUInt(value.machineID);
            // machineType is written with _Write_MachineTypeEnum at int width, matched by
            // _Read_MachineTypeEnum.
            _Write_MachineTypeEnum(writer, value.machineType);
            writer.WriteInt(value.filterID);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        /// <summary>
        /// A plain int cast, with no validation on either side.
        /// </summary>
        public static void _Write_MachineTypeEnum(NetworkWriter writer, MachineTypeEnum value)
        {
            writer.WriteInt((int)value);
        }
        
        public static ChangeFilterAction _Read_ChangeFilterAction(NetworkReader reader)
        {
            // A false flag yields null without reading ChangeFilterInfo.
            if (!reader.ReadBool()) return null;
            ChangeFilterAction _ChangeFilterAction = new ChangeFilterAction();
            _ChangeFilterAction.info = _Read_ChangeFilterInfo(reader);
            _ChangeFilterAction.actionID = reader.ReadString();
            _ChangeFilterAction.actionType = _Read_NetworkActionType(reader);
            return _ChangeFilterAction;
        }
        public static ChangeFilterInfo _Read_ChangeFilterInfo(NetworkReader reader)
        {
            // Reads machineID, machineType, filterID and tick in the order _Write_ChangeFilterInfo
            // wrote them.
            if (!reader.ReadBool()) return null;
            ChangeFilterInfo _ChangeFilterInfo = new ChangeFilterInfo();
            _ChangeFilterInfo.machineID = reader.ReadUInt();
            _ChangeFilterInfo.machineType = _Read_MachineTypeEnum(reader);
            _ChangeFilterInfo.filterID = reader.ReadInt();
            _ChangeFilterInfo.tick = reader.ReadInt();
            _ChangeFilterInfo.actionID = reader.ReadString();
            _ChangeFilterInfo.senderDisplayNameRichText = reader.ReadString();
            _ChangeFilterInfo.actionType = _Read_NetworkActionType(reader);
            return _ChangeFilterInfo;
        }
        
        /// <summary>
        /// An unchecked cast, so any int becomes a MachineTypeEnum value.
        /// </summary>
        public static MachineTypeEnum _Read_MachineTypeEnum(NetworkReader reader)
        {
            return (MachineTypeEnum)reader.ReadInt();
        }
        
        /// <summary>
        /// Same wrapper pattern around HarvestPlantInfo.
        /// </summary>
        public static void _Write_HarvestPlantAction(NetworkWriter writer, HarvestPlantAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_HarvestPlantInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// The sequence is uint machineID, int plantIndex, int tick, two strings and actionType,
        /// with no enum or collection fields.
        /// </summary>
        public static void _Write_HarvestPlantInfo(NetworkWriter writer, HarvestPlantInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            writer.WriteUInt(value.machineID);
            writer.WriteInt(value.plantIndex);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        public static HarvestPlantAction _Read_HarvestPlantAction(NetworkReader reader)
        {
            // A false flag yields null without reading HarvestPlantInfo.
            if (!reader.ReadBool()) return null;
            HarvestPlantAction _HarvestPlantAction = new HarvestPlantAction();
            _HarvestPlantAction.info = _Read_HarvestPlantInfo(reader);
            _HarvestPlantAction.actionID = reader.ReadString();
            _HarvestPlantAction.actionType = _Read_NetworkActionType(reader);
            return _HarvestPlantAction;
        }
        public static HarvestPlantInfo _Read_HarvestPlantInfo(NetworkReader reader)
        {
            // The reads mirror _Write_HarvestPlantInfo one for one.
            if (!reader.ReadBool()) return null;
            HarvestPlantInfo _HarvestPlantInfo = new HarvestPlantInfo();
            _HarvestPlantInfo.machineID = reader.ReadUInt();
            _HarvestPlantInfo.plantIndex = reader.ReadInt();
            _HarvestPlantInfo.tick = reader.ReadInt();
            _HarvestPlantInfo.actionID = reader.ReadString();
            _HarvestPlantInfo.senderDisplayNameRichText = reader.ReadString();
            _HarvestPlantInfo.actionType = _Read_NetworkActionType(reader);
            return _HarvestPlantInfo;
        }
        
        /// <summary>
        /// Same wrapper pattern around ActivatePowerInfo.
        /// </summary>
        public static void _Write_ActivatePowerAction(NetworkWriter writer, ActivatePowerAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            _Write_ActivatePowerInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// The field layout is identical to EraseMachineInfo: a uint array and then the common
        /// tail. The bytes alone do not tell the two apart, so the reader that runs decides which
        /// type is built.
        /// </summary>
        public static void _Write_ActivatePowerInfo(NetworkWriter writer, ActivatePowerInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            // Uses the shared uint-array encoding, matched by ReadUintArray in
            // _Read_ActivatePowerInfo.
            WriteUintArray(writer, value.machineIDs);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }
        
        public static ActivatePowerAction _Read_ActivatePowerAction(NetworkReader reader)
        {
            // A false flag yields null without reading ActivatePowerInfo.
            if (!reader.ReadBool()) return null;
            ActivatePowerAction _ActivatePowerAction = new ActivatePowerAction();
            _ActivatePowerAction.info = _Read_ActivatePowerInfo(reader);
            _ActivatePowerAction.actionID = reader.ReadString();
            _ActivatePowerAction.actionType = _Read_NetworkActionType(reader);
            return _ActivatePowerAction;
        }
        public static ActivatePowerInfo _Read_ActivatePowerInfo(NetworkReader reader)
        {
            // Reads the machine ID array and then the shared tail, in the order
            // _Write_ActivatePowerInfo wrote them.
            if (!reader.ReadBool()) return null;
            ActivatePowerInfo _ActivatePowerInfo = new ActivatePowerInfo();
            _ActivatePowerInfo.machineIDs = ReadUintArray(reader);
            _ActivatePowerInfo.tick = reader.ReadInt();
            _ActivatePowerInfo.actionID = reader.ReadString();
            _ActivatePowerInfo.senderDisplayNameRichText = reader.ReadString();
            _ActivatePowerInfo.actionType = _Read_NetworkActionType(reader);
            return _ActivatePowerInfo;
        }
        
        /// <summary>
        /// Follows the same layout as the other wrappers: presence flag, the info block from
        /// _Write_TakeAllInfo, then the wrapper's own actionID and actionType.
        /// </summary>
        public static void _Write_TakeAllAction(NetworkWriter writer, TakeAllAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            else
            {
                writer.WriteBool(true);
            }
            // The info block is written before actionID, so any matching reader must decode
            // TakeAllInfo before reading the wrapper's string.
            _Write_TakeAllInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }
    }
}
