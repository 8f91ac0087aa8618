/*
 * Turns multiplayer action messages into bytes and back, for Mirror's NetworkWriter and
 * NetworkReader. Each action writer sends a presence bool, then its info object through that
 * info's writer, then the action's own actionID and actionType; each info writer sends its own
 * presence bool, its payload fields, then tick, actionID, senderDisplayNameRichText and
 * actionType. Every reader repeats its writer's calls in the same order, because nothing in the
 * stream names a field. Enums travel as ints. Arrays and lists go through Mirror's generic
 * WriteArray, WriteList, ReadArray and ReadList, which call the element writers and readers
 * defined here.
 */
using Mirror;

namespace Mirror {
    public static partial class GeneratedNetworkCode {
        /// <summary>
        /// Fields are read in exactly the order _Write_MOLEActionInfo writes them; a field added,
        /// removed or reordered on one side only shifts every later read onto the wrong bytes.
        /// </summary>
        public static global::MOLEActionInfo _Read_MOLEActionInfo(NetworkReader reader) {
            // A leading false bool marks a null reference, so null round-trips as null and no
            // fields follow it in the stream.
            if (!reader.ReadBool()) {
                // Returning here leaves the reader just past the flag, so the caller's next read
                // starts on the bytes that follow this null value.
                return null;
            }
            // Fields are set one by one on a new object, so any field the stream does not carry
            // keeps whatever value construction gives it.
            global::MOLEActionInfo value = new global::MOLEActionInfo();
            // The mode is read first through the int-based enum helper further down, matching the
            // first field the writer sends after the presence flag.
            value.type = _Read_TerrainManipulator_002EMode(reader);
            // centerPt, and later intMin and intMax, are value types and carry no presence bool;
            // their bytes follow the previous field directly.
            value.centerPt = reader.ReadVector3();
            value.shape = _Read_MOLEActionInfo_002EShape(reader);
            // currentSize, miningTier and digPower are three ints in a row, so swapping two of
            // them on one side alone would exchange their values without any read failing.
            value.currentSize = reader.ReadInt();
            value.miningTier = reader.ReadInt();
            value.digPower = reader.ReadInt();
            // canMineOre is a single bool between the dig settings and the integer bounds;
            // dropping it on one side shifts both Vector3Int reads.
            value.canMineOre = reader.ReadBool();
            // intMin and intMax are taken as sent; nothing here checks that intMin is below intMax
            // on each axis.
            value.intMin = reader.ReadVector3Int();
            value.intMax = reader.ReadVector3Int();
            // tick is the last int of the payload; the strings and the action type that follow
            // form the tail every info in this class ends with.
            value.tick = reader.ReadInt();
            // actionID is written both here in the info and again on the owning action, so each
            // copy must be kept in step on its own.
            value.actionID = reader.ReadString();
            // The display name string is read after actionID, the order every info writer in this
            // class uses for these two strings.
            value.senderDisplayNameRichText = reader.ReadString();
            // actionType closes the info, so the reader stops on exactly the byte the writer
            // stopped on.
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// The enum goes over the wire as its underlying int, so renumbering a member changes what
        /// an older peer decodes; an out-of-range int is cast through unchecked and yields an
        /// undefined enum value.
        /// </summary>
        public static global::TerrainManipulator.Mode _Read_TerrainManipulator_002EMode(NetworkReader reader) {
            return (global::TerrainManipulator.Mode)reader.ReadInt();
        }

        public static global::MOLEActionInfo.Shape _Read_MOLEActionInfo_002EShape(NetworkReader reader) {
            // Shape travels as its int value, so the numbers of its members, not their names, are
            // what both peers must agree on.
            return (global::MOLEActionInfo.Shape)reader.ReadInt();
        }

        public static void _Write_ConveyorBuilder_002EConveyorShape(NetworkWriter writer, global::ConveyorBuilder.ConveyorShape value) {
            // Each TempBeltData element's shape goes through this writer, so every element of a
            // belt preview costs four bytes here.
            writer.WriteInt((int)value);
        }

        public static global::ConveyorBuilder.ConveyorShape _Read_ConveyorBuilder_002EConveyorShape(NetworkReader reader) {
            // An int that names no ConveyorShape member still casts without error, so code reading
            // shape cannot assume a defined member.
            return (global::ConveyorBuilder.ConveyorShape)reader.ReadInt();
        }

        /// <summary>
        /// Layout is a presence bool, then the nested info (with its own presence bool), then the
        /// action's actionID and actionType. A non-null action with a null info writes true
        /// followed by false.
        /// </summary>
        public static void _Write_SortInventoryAction(NetworkWriter writer, global::SortInventoryAction value) {
            // A null action costs one bool; the reader then returns null before reading anything
            // else for it.
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            // The true flag tells the reader that an info, actionID and actionType follow, in that
            // order.
            writer.WriteBool(true);
            // The info carries its own actionID and actionType, separate from the pair written
            // after it, so both are sent even when they match.
            _Write_SortInventoryInfo(writer, value.info);
            // This actionID is the action's own copy, written after the nested info and read back
            // after it.
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Used only through the action writer above, so the info's bytes always sit between the
        /// action's flag and the action's actionID.
        /// </summary>
        public static void _Write_SortInventoryInfo(NetworkWriter writer, global::SortInventoryInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // For a non-null info the stream is true, machineID as uint, inventoryIndex, tick, two
            // strings, then the action type.
            writer.WriteUInt(value.machineID);
            // inventoryIndex is sent as a signed int, so a negative value crosses unchanged.
            writer.WriteInt(value.inventoryIndex);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Reads mirror _Write_SortInventoryAction field for field; a null info inside a non-null
        /// action comes back as a non-null action whose info is null.
        /// </summary>
        public static global::SortInventoryAction _Read_SortInventoryAction(NetworkReader reader) {
            // The false flag here is the one _Write_SortInventoryAction writes for a null action.
            if (!reader.ReadBool()) {
                return null;
            }
            global::SortInventoryAction value = new global::SortInventoryAction();
            // The info is read before the action's actionID because it was written first; the
            // other order would parse the info's flag and fields as string data.
            value.info = _Read_SortInventoryInfo(reader);
            value.actionID = reader.ReadString();
            // actionType is the last read for the action, matching the writer's final call.
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// machineID is read unsigned to match WriteUInt on the writer side; reading it as an int
        /// would still consume the bytes but could change the sign of large IDs.
        /// </summary>
        public static global::SortInventoryInfo _Read_SortInventoryInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::SortInventoryInfo value = new global::SortInventoryInfo();
            // Four bytes are read either way, so reading this field with the wrong signedness
            // would not shift later fields but could change its value.
            value.machineID = reader.ReadUInt();
            value.inventoryIndex = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            // Both this info's actionType and the action's own actionType are read, since the
            // writer sends each.
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// This layout is identical to the resource gate, elevator repair and cheat upgrade
        /// actions, with a uint machineId, an int unlockLevel and a tick. Nothing in the bytes
        /// tells them apart, so the reader must already know which type to expect.
        /// </summary>
        public static void _Write_UpgradeProductionTerminalAction(NetworkWriter writer, global::UpgradeProductionTerminalAction value) {
            // Same presence-bool, info, actionID, actionType frame as every other action writer in
            // this class.
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The info writer sends its own flag, so a null info inside a non-null action still
            // leaves the stream in step.
            _Write_UpgradeProductionTerminalInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_UpgradeProductionTerminalInfo(NetworkWriter writer, global::UpgradeProductionTerminalInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // machineId goes out with WriteUInt, so its reader must use ReadUInt to keep the same
            // value.
            writer.WriteUInt(value.machineId);
            // unlockLevel is the int that follows machineId in all four layouts of this shape.
            writer.WriteInt(value.unlockLevel);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::UpgradeProductionTerminalAction _Read_UpgradeProductionTerminalAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            // The action object exists before its info is read, so a null info leaves it non-null
            // with a null info.
            global::UpgradeProductionTerminalAction value = new global::UpgradeProductionTerminalAction();
            value.info = _Read_UpgradeProductionTerminalInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::UpgradeProductionTerminalInfo _Read_UpgradeProductionTerminalInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::UpgradeProductionTerminalInfo value = new global::UpgradeProductionTerminalInfo();
            // The read order machineId, unlockLevel, tick copies
            // _Write_UpgradeProductionTerminalInfo field for field.
            value.machineId = reader.ReadUInt();
            value.unlockLevel = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static void _Write_MainReceiverAction(NetworkWriter writer, global::MainReceiverAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // MainReceiverInfo's payload differs from the upgrade infos, starting with an enum
            // rather than a uint.
            _Write_MainReceiverInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_MainReceiverInfo(NetworkWriter writer, global::MainReceiverInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The interaction enum is written first as an int, ahead of signalID.
            _Write_MainReceiverInfo_002EReceiverInteraction(writer, value.interaction);
            // signalID comes right after the interaction, as a plain int.
            writer.WriteInt(value.signalID);
            // tick follows the payload here too, so the shared tail starts at the same point
            // relative to the payload end.
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// The cast to int fixes the wire size at four bytes whatever the enum's declared
        /// underlying type.
        /// </summary>
        public static void _Write_MainReceiverInfo_002EReceiverInteraction(NetworkWriter writer, global::MainReceiverInfo.ReceiverInteraction value) {
            writer.WriteInt((int)value);
        }

        public static global::MainReceiverAction _Read_MainReceiverAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            // The reader builds the action, then consumes the nested info through its own
            // flag-checking reader.
            global::MainReceiverAction value = new global::MainReceiverAction();
            value.info = _Read_MainReceiverInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::MainReceiverInfo _Read_MainReceiverInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::MainReceiverInfo value = new global::MainReceiverInfo();
            // interaction and signalID are both ints, so reading them in the other order would not
            // fail but would swap their values.
            value.interaction = _Read_MainReceiverInfo_002EReceiverInteraction(reader);
            value.signalID = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::MainReceiverInfo.ReceiverInteraction _Read_MainReceiverInfo_002EReceiverInteraction(NetworkReader reader) {
            // Any int from the stream casts to ReceiverInteraction, including numbers that name no
            // member.
            return (global::MainReceiverInfo.ReceiverInteraction)reader.ReadInt();
        }

        /// <summary>
        /// This writer and its reader are the resource gate pair of the shared uint, int, tick
        /// layout.
        /// </summary>
        public static void _Write_CompleteResourceGateAction(NetworkWriter writer, global::Multiplayer.Actions.NetworkActions.CompleteResourceGateAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The info's bytes sit between the action's flag and the action's own actionID.
            _Write_CompleteResourceGateInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_CompleteResourceGateInfo(NetworkWriter writer, global::CompleteResourceGateInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // machineId, unlockLevel and tick are written in the same order as the other three
            // infos of this layout.
            writer.WriteUInt(value.machineId);
            writer.WriteInt(value.unlockLevel);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::Multiplayer.Actions.NetworkActions.CompleteResourceGateAction _Read_CompleteResourceGateAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::Multiplayer.Actions.NetworkActions.CompleteResourceGateAction value = new global::Multiplayer.Actions.NetworkActions.CompleteResourceGateAction();
            // The nested info is read before actionID, as the writer wrote it.
            value.info = _Read_CompleteResourceGateInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::CompleteResourceGateInfo _Read_CompleteResourceGateInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::CompleteResourceGateInfo value = new global::CompleteResourceGateInfo();
            // ReadUInt mirrors the WriteUInt on the writer side.
            value.machineId = reader.ReadUInt();
            value.unlockLevel = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// The repair elevator pair repeats the shared layout; only the receiving type differs.
        /// </summary>
        public static void _Write_CompleteRepairElevatorAction(NetworkWriter writer, global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // A null info still writes its false flag, so the actionID after it starts where the
            // reader expects.
            _Write_CompleteRepairElevatorInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_CompleteRepairElevatorInfo(NetworkWriter writer, global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // Payload order is machineId, unlockLevel, tick, matching the reader below.
            writer.WriteUInt(value.machineId);
            writer.WriteInt(value.unlockLevel);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorAction _Read_CompleteRepairElevatorAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorAction value = new global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorAction();
            // The info comes back null when its flag is false, while the action itself stays
            // non-null.
            value.info = _Read_CompleteRepairElevatorInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorInfo _Read_CompleteRepairElevatorInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorInfo value = new global::Multiplayer.Actions.NetworkActions.CompleteRepairElevatorInfo();
            // machineId is read unsigned, as written.
            value.machineId = reader.ReadUInt();
            value.unlockLevel = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// The cheat upgrade pair repeats the same frame and payload as the resource gate and
        /// repair elevator pairs.
        /// </summary>
        public static void _Write_CheatUpgradeAction(NetworkWriter writer, global::Multiplayer.Actions.NetworkActions.CheatUpgradeAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // Written through its own info writer, which sends the info's presence flag first.
            _Write_CheatUpgradeInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_CheatUpgradeInfo(NetworkWriter writer, global::Multiplayer.Actions.NetworkActions.CheatUpgradeInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // Same three payload fields in the same order as the other infos of this layout.
            writer.WriteUInt(value.machineId);
            writer.WriteInt(value.unlockLevel);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::Multiplayer.Actions.NetworkActions.CheatUpgradeAction _Read_CheatUpgradeAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::Multiplayer.Actions.NetworkActions.CheatUpgradeAction value = new global::Multiplayer.Actions.NetworkActions.CheatUpgradeAction();
            // The info's flag is read first, then its fields, before the action's own actionID.
            value.info = _Read_CheatUpgradeInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::Multiplayer.Actions.NetworkActions.CheatUpgradeInfo _Read_CheatUpgradeInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::Multiplayer.Actions.NetworkActions.CheatUpgradeInfo value = new global::Multiplayer.Actions.NetworkActions.CheatUpgradeInfo();
            // The four-byte unsigned read mirrors WriteUInt.
            value.machineId = reader.ReadUInt();
            value.unlockLevel = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// The belt preview is written as an array of value-type elements, so each element has no
        /// presence bool of its own.
        /// </summary>
        public static void _Write_TempConveyorAction(NetworkWriter writer, global::TempConveyorAction value) {
            // A null action ends its bytes with this single false flag.
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The info starts with its own flag, then the belt array, so the array's length prefix
            // follows that flag directly.
            _Write_TempConveyorInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_TempConveyorInfo(NetworkWriter writer, global::TempConveyorInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // WriteArray writes a length prefix and then each element through
            // _Write_System_002ETempBeltData; a null array is encoded by the length prefix rather
            // than by a leading bool.
            _Write_System_002ETempBeltData_005B_005D(writer, value.beltDatas);
            // canBuildHere follows the belt array, so the reader reaches it only after every
            // element has been read.
            writer.WriteBool(value.canBuildHere);
            // ownerID is a string sent after the build flag and before tick.
            writer.WriteString(value.ownerID);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// The array helper relies on Mirror's registered writer for TempBeltData, which is the
        /// method below.
        /// </summary>
        public static void _Write_System_002ETempBeltData_005B_005D(NetworkWriter writer, global::ConveyorBuilder.TempBeltData[] value) {
            writer.WriteArray(value);
        }

        /// <summary>
        /// TempBeltData is written with no null flag because it is constructed unconditionally when
        /// read. The eight fields must stay in this order to match _Read_System_002ETempBeltData.
        /// </summary>
        public static void _Write_System_002ETempBeltData(NetworkWriter writer, global::ConveyorBuilder.TempBeltData value) {
            // pos comes first in each element; a Vector3Int carries no presence flag.
            writer.WriteVector3Int(value.pos);
            writer.WriteInt(value.rot);
            _Write_ConveyorBuilder_002EConveyorShape(writer, value.shape);
            // topYawRot and verticalHeight are two ints in a row; a swap on one side alone would
            // exchange their values unnoticed.
            writer.WriteInt(value.topYawRot);
            writer.WriteInt(value.verticalHeight);
            // inputBottom and showTopCap are adjacent bools and share the same risk of being
            // swapped silently.
            writer.WriteBool(value.inputBottom);
            writer.WriteBool(value.showTopCap);
            // variationIndex closes each element, so the next element's pos starts right after it.
            writer.WriteInt(value.variationIndex);
        }

        public static global::TempConveyorAction _Read_TempConveyorAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            // The info reader below reads the belt array before any other payload field.
            global::TempConveyorAction value = new global::TempConveyorAction();
            value.info = _Read_TempConveyorInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::TempConveyorInfo _Read_TempConveyorInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::TempConveyorInfo value = new global::TempConveyorInfo();
            // The belt array is read first, since the writer sends it right after the info's flag.
            value.beltDatas = _Read_System_002ETempBeltData_005B_005D(reader);
            // The bool, string and int that follow the array are read in the writer's order.
            value.canBuildHere = reader.ReadBool();
            value.ownerID = reader.ReadString();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// ReadArray reads the length prefix written by WriteArray and then invokes the element
        /// reader that many times.
        /// </summary>
        public static global::ConveyorBuilder.TempBeltData[] _Read_System_002ETempBeltData_005B_005D(NetworkReader reader) {
            return reader.ReadArray<global::ConveyorBuilder.TempBeltData>();
        }

        /// <summary>
        /// A fresh value is always built here, since the writer sends no presence bool for this
        /// type.
        /// </summary>
        public static global::ConveyorBuilder.TempBeltData _Read_System_002ETempBeltData(NetworkReader reader) {
            // TempBeltData is a value type, so new gives a zeroed value that each of the eight
            // reads below overwrites.
            global::ConveyorBuilder.TempBeltData value = new global::ConveyorBuilder.TempBeltData();
            value.pos = reader.ReadVector3Int();
            value.rot = reader.ReadInt();
            // shape goes through the int-based enum reader, matching the writer's third call.
            value.shape = _Read_ConveyorBuilder_002EConveyorShape(reader);
            value.topYawRot = reader.ReadInt();
            value.verticalHeight = reader.ReadInt();
            value.inputBottom = reader.ReadBool();
            value.showTopCap = reader.ReadBool();
            value.variationIndex = reader.ReadInt();
            return value;
        }

        /// <summary>
        /// Same frame as the other actions: flag, info, actionID, actionType.
        /// </summary>
        public static void _Write_UnlockDatabankEntryAction(NetworkWriter writer, global::UnlockDatabankEntryAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            _Write_UnlockDatabankEntryInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_UnlockDatabankEntryInfo(NetworkWriter writer, global::UnlockDatabankEntryInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // databankEntryID is the info's only payload field, ahead of tick.
            writer.WriteInt(value.databankEntryID);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::UnlockDatabankEntryAction _Read_UnlockDatabankEntryAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::UnlockDatabankEntryAction value = new global::UnlockDatabankEntryAction();
            // The info is read through its own flag-checking reader before the action's tail.
            value.info = _Read_UnlockDatabankEntryInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::UnlockDatabankEntryInfo _Read_UnlockDatabankEntryInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::UnlockDatabankEntryInfo value = new global::UnlockDatabankEntryInfo();
            // databankEntryID and tick are both ints, so their order must match the writer's
            // exactly.
            value.databankEntryID = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// The questIDs int array goes first with its own length prefix, so numStarted is read only
        /// after the whole array has been consumed.
        /// </summary>
        public static void _Write_QuestStatusInfo(NetworkWriter writer, global::QuestStatusInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // questIDs goes through WriteIntArray and comes back through ReadIntArray, so those
            // two helpers must use the same length encoding.
            WriteIntArray(writer, value.questIDs);
            // numStarted is written only after the whole quest id array.
            writer.WriteInt(value.numStarted);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::QuestStatusInfo _Read_QuestStatusInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::QuestStatusInfo value = new global::QuestStatusInfo();
            // ReadIntArray consumes the array's length and all its elements before numStarted is
            // read.
            value.questIDs = ReadIntArray(reader);
            value.numStarted = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// This action sends an EmptyNetworkInfo in place of a populated info, then the
        /// questCompleted enum and an extraData int, ahead of the shared actionID and actionType
        /// tail.
        /// </summary>
        public static void _Write_QuestStatusAction(NetworkWriter writer, global::QuestStatusAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The info is an EmptyNetworkInfo, written by its own writer; whatever that writes
            // must be read back before questCompleted.
            _Write_EmptyNetworkInfo(writer, value.info);
            // questCompleted goes out as its int value through the enum writer below.
            _Write_QuestStatusAction_002EClientAuthQuests(writer, value.questCompleted);
            // extraData is a plain int between the enum and the action's actionID.
            writer.WriteInt(value.extraData);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_QuestStatusAction_002EClientAuthQuests(NetworkWriter writer, global::QuestStatusAction.ClientAuthQuests value) {
            // The enum's int value is what crosses the wire, so renumbering its members changes
            // what the other side decodes.
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// The info, the enum, extraData, actionID and actionType are read in the same order they
        /// are written.
        /// </summary>
        public static global::QuestStatusAction _Read_QuestStatusAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::QuestStatusAction value = new global::QuestStatusAction();
            // _Read_EmptyNetworkInfo must consume exactly what _Write_EmptyNetworkInfo wrote, or
            // questCompleted is read from the wrong bytes.
            value.info = _Read_EmptyNetworkInfo(reader);
            value.questCompleted = _Read_QuestStatusAction_002EClientAuthQuests(reader);
            value.extraData = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::QuestStatusAction.ClientAuthQuests _Read_QuestStatusAction_002EClientAuthQuests(NetworkReader reader) {
            // Any int from the stream is cast to ClientAuthQuests, including ones that match no
            // member.
            return (global::QuestStatusAction.ClientAuthQuests)reader.ReadInt();
        }

        public static void _Write_ExplodeAction(NetworkWriter writer, global::ExplodeAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The info writer sends the explosive id array ahead of tick.
            _Write_ExplodeActionInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_ExplodeActionInfo(NetworkWriter writer, global::ExplodeActionInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // explosiveIDs is a length-prefixed uint array and comes before tick, so a long array
            // pushes every later field further along the stream.
            WriteUintArray(writer, value.explosiveIDs);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::ExplodeAction _Read_ExplodeAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::ExplodeAction value = new global::ExplodeAction();
            // The nested info comes first, then actionID and actionType.
            value.info = _Read_ExplodeActionInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::ExplodeActionInfo _Read_ExplodeActionInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::ExplodeActionInfo value = new global::ExplodeActionInfo();
            // ReadUintArray must read the array exactly as WriteUintArray wrote it for tick to
            // land on the right bytes.
            value.explosiveIDs = ReadUintArray(reader);
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// Same shape as the upgrade actions, except the int is targetLimit. The layout alone does
        /// not separate it from them.
        /// </summary>
        public static void _Write_ResizeStorageLimitAction(NetworkWriter writer, global::ResizeStorageLimitAction value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The info writer sends its flag, then machineID, targetLimit and tick.
            _Write_ResizeStorageLimitInfo(writer, value.info);
            writer.WriteString(value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static void _Write_ResizeStorageLimitInfo(NetworkWriter writer, global::ResizeStorageLimitInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // machineID goes out unsigned, like the machine ids of the upgrade layouts.
            writer.WriteUInt(value.machineID);
            // targetLimit is the signed int in the position the upgrade layouts use for
            // unlockLevel.
            writer.WriteInt(value.targetLimit);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        public static global::ResizeStorageLimitAction _Read_ResizeStorageLimitAction(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::ResizeStorageLimitAction value = new global::ResizeStorageLimitAction();
            // The info is read before the action's own actionID, matching the writer.
            value.info = _Read_ResizeStorageLimitInfo(reader);
            value.actionID = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        public static global::ResizeStorageLimitInfo _Read_ResizeStorageLimitInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::ResizeStorageLimitInfo value = new global::ResizeStorageLimitInfo();
            // The unsigned read matches WriteUInt on the writer side.
            value.machineID = reader.ReadUInt();
            value.targetLimit = reader.ReadInt();
            value.tick = reader.ReadInt();
            value.actionID = reader.ReadString();
            value.senderDisplayNameRichText = reader.ReadString();
            value.actionType = _Read_NetworkActionType(reader);
            return value;
        }

        /// <summary>
        /// ToolbarSettingsData writes three ints and a bool, then the toolbars list, then three
        /// more bools; the bools after the list are read only once the whole list has been read.
        /// </summary>
        public static void _Write_SaveState_002EToolbarSettingsData(NetworkWriter writer, global::SaveState.ToolbarSettingsData value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The three toolbar ints go first, in this exact order, before the bool and the list.
            writer.WriteInt(value.selectedToolbar);
            writer.WriteInt(value.secondaryToolbar);
            writer.WriteInt(value.selectedToolbarSlot);
            // primaryToolbarSelected is the single bool that sits before the toolbars list.
            writer.WriteBool(value.primaryToolbarSelected);
            // The whole toolbars list, with each entry's flag and its two int lists, is written
            // before the trailing bools.
            _Write_System_002ECollections_002EGeneric_002EList_00601_003CSaveState_002EToolbarSaveInfo_003E(writer, value.toolbars);
            // stowedItem and the two lock flags are three adjacent bools; swapping any two on one
            // side exchanges their values without any read failing.
            writer.WriteBool(value.stowedItem);
            writer.WriteBool(value.primaryToolbarLocked);
            writer.WriteBool(value.secondaryToolbarLocked);
        }

        /// <summary>
        /// WriteList writes a count and then each ToolbarSaveInfo through its own writer, and each
        /// of those begins with a presence bool.
        /// </summary>
        public static void _Write_System_002ECollections_002EGeneric_002EList_00601_003CSaveState_002EToolbarSaveInfo_003E(NetworkWriter writer, System.Collections.Generic.List<global::SaveState.ToolbarSaveInfo> value) {
            writer.WriteList(value);
        }

        /// <summary>
        /// Each toolbar entry carries two int lists that are each length-prefixed. assignments and
        /// assignmentsVariations are sent separately, so their lengths are not forced to match.
        /// </summary>
        public static void _Write_SaveState_002EToolbarSaveInfo(NetworkWriter writer, global::SaveState.ToolbarSaveInfo value) {
            if (value == null) {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // assignments is sent as a length-prefixed int list ahead of assignmentsVariations.
            _Write_System_002ECollections_002EGeneric_002EList_00601_003CSystem_002EInt32_003E(writer, value.assignments);
            // assignmentsVariations follows with its own count, so an entry can carry two lists of
            // different lengths.
            _Write_System_002ECollections_002EGeneric_002EList_00601_003CSystem_002EInt32_003E(writer, value.assignmentsVariations);
        }

        public static void _Write_System_002ECollections_002EGeneric_002EList_00601_003CSystem_002EInt32_003E(NetworkWriter writer, System.Collections.Generic.List<int> value) {
            // WriteList sends the list's count and then each int, so the list's length sets how
            // many bytes follow.
            writer.WriteList(value);
        }

        public static System.Collections.Generic.List<int> _Read_System_002ECollections_002EGeneric_002EList_00601_003CSystem_002EInt32_003E(NetworkReader reader) {
            // ReadList reads the count first and then that many ints, leaving the reader just
            // after the last one.
            return reader.ReadList<int>();
        }

        /// <summary>
        /// The reads mirror _Write_SaveState_002EToolbarSettingsData; a null toolbars list written
        /// as a null prefix reads back as null rather than empty.
        /// </summary>
        public static global::SaveState.ToolbarSettingsData _Read_SaveState_002EToolbarSettingsData(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::SaveState.ToolbarSettingsData value = new global::SaveState.ToolbarSettingsData();
            // The three ints are read in the writer's order: selectedToolbar, secondaryToolbar,
            // selectedToolbarSlot.
            value.selectedToolbar = reader.ReadInt();
            value.secondaryToolbar = reader.ReadInt();
            value.selectedToolbarSlot = reader.ReadInt();
            value.primaryToolbarSelected = reader.ReadBool();
            // The whole toolbars list is read here, entry by entry, before any of the trailing
            // bools.
            value.toolbars = _Read_System_002ECollections_002EGeneric_002EList_00601_003CSaveState_002EToolbarSaveInfo_003E(reader);
            // The trailing bools are read in the writer's order: stowedItem, primaryToolbarLocked,
            // secondaryToolbarLocked.
            value.stowedItem = reader.ReadBool();
            value.primaryToolbarLocked = reader.ReadBool();
            value.secondaryToolbarLocked = reader.ReadBool();
            return value;
        }

        /// <summary>
        /// ReadList calls _Read_SaveState_002EToolbarSaveInfo for each element, so a null entry
        /// inside the list survives the round trip as null.
        /// </summary>
        public static System.Collections.Generic.List<global::SaveState.ToolbarSaveInfo> _Read_System_002ECollections_002EGeneric_002EList_00601_003CSaveState_002EToolbarSaveInfo_003E(NetworkReader reader) {
            return reader.ReadList<global::SaveState.ToolbarSaveInfo>();
        }

        /// <summary>
        /// A false flag yields a null entry and consumes no list data for that entry.
        /// </summary>
        public static global::SaveState.ToolbarSaveInfo _Read_SaveState_002EToolbarSaveInfo(NetworkReader reader) {
            if (!reader.ReadBool()) {
                return null;
            }
            global::SaveState.ToolbarSaveInfo value = new global::SaveState.ToolbarSaveInfo();
            // assignments is read before assignmentsVariations, matching the writer's order.
            value.assignments = _Read_System_002ECollections_002EGeneric_002EList_00601_003CSystem_002EInt32_003E(reader);
            value.assignmentsVariations = _Read_System_002ECollections_002EGeneric_002EList_00601_003CSystem_002EInt32_003E(reader);
            return value;
        }
    }
}
