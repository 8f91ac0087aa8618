/*
 * Converts multiplayer player actions to and from Mirror network data. Each action and info object
 * written here is sent as a presence bool followed by its fields in a fixed order. The matching
 * reader consumes exactly the same fields in the same order. Action writers embed their info
 * record and also write their own actionID and actionType; readers rebuild the same nesting, so a
 * message decodes correctly only while both sequences agree field for field. Arrays go through the
 * library's generic array helpers, enums travel as ints, and a null object becomes a single false
 * flag that reads back as null.
 */
using Multiplayer.Actions.NetworkActions;
namespace Mirror
{
    public static partial class GeneratedNetworkCode
    {
        /// <summary>
        /// Wire layout: presence flag, machine IDs, tick, actionID, sender name, action type.
        /// _Read_TakeAllInfo reads these back in exactly this order, so inserting, removing or
        /// reordering a field here must be matched there.
        /// </summary>
        public static void _Write_TakeAllInfo(NetworkWriter writer, TakeAllInfo value)
        {
            // A null info costs one false bool and nothing else. The reader sees false, returns
            // null, and consumes no further fields.
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            // The true flag tells the reader that field data follows. Without it every later read
            // would be shifted by one bool and decode garbage.
            NetworkWriterExtensions.WriteBool(writer, true);
            
            // Serialize all fields
            WriteUintArray(writer, value.machineIDs);
            
            // Every info record in this file ends with the same four fields: tick, actionID,
            // senderDisplayNameRichText and actionType, always in that order and after the
            // record-specific fields.
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Reads the presence flag, then the nested info record, then the action's own actionID and
        /// actionType. If the info was null, the stream holds [true][false][actionID][actionType].
        /// That decodes to an action whose info is null while reading still continues into
        /// actionID.
        /// </summary>
        public static TakeAllAction _Read_TakeAllAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                // Returning before allocating keeps a null action null on the receiving side, and
                // only the single flag bool is consumed.
                return null;
            }
            TakeAllAction takeAllAction = new TakeAllAction();
            
            // Deserialize nested TakeAllInfo
            takeAllAction.info = _Read_TakeAllInfo(reader);
            // The action carries its own actionID and actionType beside the copies inside info.
            // Both are read independently, and nothing here checks that they match.
            takeAllAction.actionID = NetworkReaderExtensions.ReadString(reader);
            takeAllAction.actionType = _Read_NetworkActionType(reader);
            return takeAllAction;
        }

        /// <summary>
        /// Inverse of _Write_TakeAllInfo: the same flag-then-fields sequence, with machine IDs read
        /// before the four common trailing fields.
        /// </summary>
        public static TakeAllInfo _Read_TakeAllInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            TakeAllInfo takeAllInfo = new TakeAllInfo();
            
            // Deserialize all fields
            takeAllInfo.machineIDs = ReadUintArray(reader);
            
            takeAllInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            takeAllInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            takeAllInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            takeAllInfo.actionType = _Read_NetworkActionType(reader);
            return takeAllInfo;
        }

        /// <summary>
        /// Layout: flag, nested HitDestructibleInfo, actionID, actionType.
        /// _Read_HitDestructibleAction reads it back.
        /// </summary>
        public static void _Write_HitDestructibleAction(NetworkWriter writer, HitDestructibleAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // The info goes through its own null-checking writer, so a null info is encoded as one
            // false flag rather than failing here.
            _Write_HitDestructibleInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// The prop lookups and impact positions come first, then hitStrength and impactRadius,
        /// then the common trailing fields. propLookups and impactPos are separate arrays, and
        /// nothing here ties their lengths together.
        /// </summary>
        public static void _Write_HitDestructibleInfo(NetworkWriter writer, HitDestructibleInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            WriteInstanceLookupArray(writer, value.propLookups);
            NetworkWriterExtensions.WriteInt(writer, value.hitStrength);
            // impactRadius is a float between two ints. _Read_HitDestructibleInfo must use
            // ReadFloat at the same position, or the following int and array reads misalign.
            NetworkWriterExtensions.WriteFloat(writer, value.impactRadius);
            WriteVector3Array(writer, value.impactPos);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Delegates to the library's generic array writer, which handles the length and element
        /// encoding. ReadInstanceLookupArray uses the matching generic reader, so the two must
        /// resolve to the same element format.
        /// </summary>
        public static void WriteInstanceLookupArray(NetworkWriter writer, PropStreaming.InstanceLookup[] value)
        {
            NetworkWriterExtensions.WriteArray(writer, value);
        }

        /// <summary>
        /// Writes a lookup inline with no presence flag, so a reader always consumes exactly one
        /// int followed by two ushorts. ScanInfo uses this directly, and ReadInstanceLookup reads
        /// the fields back in chunkID, typeID, instanceIndex order.
        /// </summary>
        public static void WriteInstanceLookup(NetworkWriter writer, PropStreaming.InstanceLookup value)
        {
            NetworkWriterExtensions.WriteInt(writer, value.chunkID);
            // typeID and instanceIndex travel as ushorts, so each value on the wire lies in 0 to
            // 65535. chunkID uses the full int range.
            NetworkWriterExtensions.WriteUShort(writer, value.typeID);
            NetworkWriterExtensions.WriteUShort(writer, value.instanceIndex);
        }

        /// <summary>
        /// Vector3 arrays also use the generic array helper. ReadVector3Array is its counterpart on
        /// the read side.
        /// </summary>
        public static void WriteVector3Array(NetworkWriter writer, UnityEngine.Vector3[] value)
        {
            NetworkWriterExtensions.WriteArray(writer, value);
        }

        /// <summary>
        /// Mirrors _Write_HitDestructibleAction: flag, info, actionID, actionType. A false flag
        /// yields null without reading any of the other fields.
        /// </summary>
        public static HitDestructibleAction _Read_HitDestructibleAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            HitDestructibleAction hitDestructibleAction = new HitDestructibleAction();
            // The nested info must be read before the action's own actionID, because the writer
            // emits the whole info record first.
            hitDestructibleAction.info = _Read_HitDestructibleInfo(reader);
            hitDestructibleAction.actionID = NetworkReaderExtensions.ReadString(reader);
            hitDestructibleAction.actionType = _Read_NetworkActionType(reader);
            return hitDestructibleAction;
        }

        /// <summary>
        /// Reads fields in the writer's order: lookups array, hitStrength, impactRadius, positions
        /// array, then the four common fields.
        /// </summary>
        public static HitDestructibleInfo _Read_HitDestructibleInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            HitDestructibleInfo hitDestructibleInfo = new HitDestructibleInfo();
            hitDestructibleInfo.propLookups = ReadInstanceLookupArray(reader);
            hitDestructibleInfo.hitStrength = NetworkReaderExtensions.ReadInt(reader);
            hitDestructibleInfo.impactRadius = NetworkReaderExtensions.ReadFloat(reader);
            hitDestructibleInfo.impactPos = ReadVector3Array(reader);
            hitDestructibleInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            hitDestructibleInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            hitDestructibleInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            hitDestructibleInfo.actionType = _Read_NetworkActionType(reader);
            return hitDestructibleInfo;
        }

        /// <summary>
        /// Generic array read that pairs with WriteInstanceLookupArray.
        /// </summary>
        public static PropStreaming.InstanceLookup[] ReadInstanceLookupArray(NetworkReader reader)
        {
            return NetworkReaderExtensions.ReadArray<PropStreaming.InstanceLookup>(reader);
        }

        /// <summary>
        /// Member initializers in C# run in textual order, so the int and two ushorts are consumed
        /// as chunkID, typeID, instanceIndex. Reordering these lines would silently swap values
        /// between fields.
        /// </summary>
        public static PropStreaming.InstanceLookup ReadInstanceLookup(NetworkReader reader)
        {
            return new PropStreaming.InstanceLookup
            {
                chunkID = NetworkReaderExtensions.ReadInt(reader),
                typeID = NetworkReaderExtensions.ReadUShort(reader),
                instanceIndex = NetworkReaderExtensions.ReadUShort(reader)
            };
        }

        /// <summary>
        /// Pairs with WriteVector3Array.
        /// </summary>
        public static UnityEngine.Vector3[] ReadVector3Array(NetworkReader reader)
        {
            return NetworkReaderExtensions.ReadArray<UnityEngine.Vector3>(reader);
        }

        /// <summary>
        /// Layout: flag, nested HitVoxelInfo, previousMaterial, actionID, actionType.
        /// previousMaterial sits between the info record and the action's own ID, and
        /// _Read_HitVoxelAction keeps that position.
        /// </summary>
        public static void _Write_HitVoxelAction(NetworkWriter writer, HitVoxelAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_HitVoxelInfo(writer, value.info);
            // Written after the info record and before actionID. Moving it would make the reader
            // take bytes from the wrong field.
            NetworkWriterExtensions.WriteInt(writer, value.previousMaterial);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Three ints (digPower, minBreakStrength, miningTier), then the Vector3Int coordinate,
        /// then the common trailing fields.
        /// </summary>
        public static void _Write_HitVoxelInfo(NetworkWriter writer, HitVoxelInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            NetworkWriterExtensions.WriteInt(writer, value.digPower);
            NetworkWriterExtensions.WriteInt(writer, value.minBreakStrength);
            NetworkWriterExtensions.WriteInt(writer, value.miningTier);
            // coord uses the library's Vector3Int writer. The read side uses ReadVector3Int at the
            // same position.
            NetworkWriterExtensions.WriteVector3Int(writer, value.coord);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Reads back in the write order: info first, then previousMaterial, actionID and
        /// actionType.
        /// </summary>
        public static HitVoxelAction _Read_HitVoxelAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            HitVoxelAction hitVoxelAction = new HitVoxelAction();
            hitVoxelAction.info = _Read_HitVoxelInfo(reader);
            // Must follow the info read. The writer puts previousMaterial after the entire
            // HitVoxelInfo record, including that record's trailing fields.
            hitVoxelAction.previousMaterial = NetworkReaderExtensions.ReadInt(reader);
            hitVoxelAction.actionID = NetworkReaderExtensions.ReadString(reader);
            hitVoxelAction.actionType = _Read_NetworkActionType(reader);
            return hitVoxelAction;
        }

        /// <summary>
        /// The three ints are read in the same order they were written. Swapping any two would
        /// exchange, for example, digPower and miningTier without any error.
        /// </summary>
        public static HitVoxelInfo _Read_HitVoxelInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            HitVoxelInfo hitVoxelInfo = new HitVoxelInfo();
            hitVoxelInfo.digPower = NetworkReaderExtensions.ReadInt(reader);
            hitVoxelInfo.minBreakStrength = NetworkReaderExtensions.ReadInt(reader);
            hitVoxelInfo.miningTier = NetworkReaderExtensions.ReadInt(reader);
            hitVoxelInfo.coord = NetworkReaderExtensions.ReadVector3Int(reader);
            hitVoxelInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            hitVoxelInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            hitVoxelInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            hitVoxelInfo.actionType = _Read_NetworkActionType(reader);
            return hitVoxelInfo;
        }

        /// <summary>
        /// Layout: flag, nested RepairInfo, actionID, actionType.
        /// </summary>
        public static void _Write_RepairAction(NetworkWriter writer, RepairAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_RepairInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Writes one machine identifier followed by the common trailing fields.
        /// </summary>
        public static void _Write_RepairInfo(NetworkWriter writer, RepairInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // machineID is written as a uint, and _Read_RepairInfo reads it with ReadUInt.
            // Changing one side to a signed int would still decode but could change the value for
            // large IDs.
            NetworkWriterExtensions.WriteUInt(writer, value.machineID);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Flag, then info, then the action's own actionID and actionType, matching
        /// _Write_RepairAction.
        /// </summary>
        public static RepairAction _Read_RepairAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            RepairAction repairAction = new RepairAction();
            repairAction.info = _Read_RepairInfo(reader);
            repairAction.actionID = NetworkReaderExtensions.ReadString(reader);
            repairAction.actionType = _Read_NetworkActionType(reader);
            return repairAction;
        }

        /// <summary>
        /// Reads machineID, then the four common fields in the writer's order.
        /// </summary>
        public static RepairInfo _Read_RepairInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            RepairInfo repairInfo = new RepairInfo();
            repairInfo.machineID = NetworkReaderExtensions.ReadUInt(reader);
            repairInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            repairInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            repairInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            repairInfo.actionType = _Read_NetworkActionType(reader);
            return repairInfo;
        }

        /// <summary>
        /// Layout: flag, nested CheatInfo, actionID, actionType.
        /// </summary>
        public static void _Write_CheatAction(NetworkWriter writer, CheatAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_CheatInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// The two enum fields go through helpers that write their int values. The common trailing
        /// fields follow them.
        /// </summary>
        public static void _Write_CheatInfo(NetworkWriter writer, CheatInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // keyPressed precedes cheatCode on the wire, and _Read_CheatInfo keeps that order.
            WriteKeyCode(writer, value.keyPressed);
            WriteCheatCode(writer, value.cheatCode);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// The enum is sent as its underlying int; for example, KeyCode.Space goes out as 32 and
        /// ReadKeyCode casts 32 back to KeyCode.Space.
        /// </summary>
        public static void WriteKeyCode(NetworkWriter writer, UnityEngine.KeyCode value)
        {
            NetworkWriterExtensions.WriteInt(writer, (int)value);
        }

        /// <summary>
        /// Same int encoding as WriteKeyCode, so the wire holds the numeric value of the cheat code
        /// rather than its name.
        /// </summary>
        public static void WriteCheatCode(NetworkWriter writer, CheatInfo.ECheatCode value)
        {
            NetworkWriterExtensions.WriteInt(writer, (int)value);
        }

        /// <summary>
        /// Reads flag, nested CheatInfo, actionID and actionType in the order _Write_CheatAction
        /// wrote them.
        /// </summary>
        public static CheatAction _Read_CheatAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            CheatAction cheatAction = new CheatAction();
            cheatAction.info = _Read_CheatInfo(reader);
            cheatAction.actionID = NetworkReaderExtensions.ReadString(reader);
            cheatAction.actionType = _Read_NetworkActionType(reader);
            return cheatAction;
        }

        /// <summary>
        /// Reads the key and cheat code through the enum helpers, then the common fields.
        /// </summary>
        public static CheatInfo _Read_CheatInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            CheatInfo cheatInfo = new CheatInfo();
            cheatInfo.keyPressed = ReadKeyCode(reader);
            cheatInfo.cheatCode = ReadCheatCode(reader);
            cheatInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            cheatInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            cheatInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            cheatInfo.actionType = _Read_NetworkActionType(reader);
            return cheatInfo;
        }

        /// <summary>
        /// The cast does no range check. An int with no named KeyCode member becomes an unnamed
        /// enum value instead of raising an error.
        /// </summary>
        public static UnityEngine.KeyCode ReadKeyCode(NetworkReader reader)
        {
            return (UnityEngine.KeyCode)NetworkReaderExtensions.ReadInt(reader);
        }

        /// <summary>
        /// Same unchecked int-to-enum cast as ReadKeyCode, so an unknown number passes through as
        /// an unnamed ECheatCode.
        /// </summary>
        public static CheatInfo.ECheatCode ReadCheatCode(NetworkReader reader)
        {
            return (CheatInfo.ECheatCode)NetworkReaderExtensions.ReadInt(reader);
        }

        /// <summary>
        /// Unlike most actions here, CraftAction writes its own clear, resID and amount before the
        /// info record. The layout is flag, clear, resID, amount, info, actionID, actionType, and
        /// _Read_CraftAction follows the same order.
        /// </summary>
        public static void _Write_CraftAction(NetworkWriter writer, CraftAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // These three action fields precede the nested info. Putting them after it on only one
            // side would misread every later field.
            NetworkWriterExtensions.WriteBool(writer, value.clear);
            NetworkWriterExtensions.WriteInt(writer, value.resID);
            NetworkWriterExtensions.WriteInt(writer, value.amount);
            _Write_CraftInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Writes the crafting queue array, the ingredient index array and the timer float, then
        /// the common trailing fields.
        /// </summary>
        public static void _Write_CraftInfo(NetworkWriter writer, CraftInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // The two arrays are written back to back, each through its own generic array helper.
            // The reader must take the ResCount array first and the int array second.
            WriteResCountArray(writer, value.newCraftingQueue);
            WriteIntArray(writer, value.mainIngIndices);
            NetworkWriterExtensions.WriteFloat(writer, value._curTimer);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Generic array write for queue entries. ReadResCountArray is the read counterpart.
        /// </summary>
        public static void WriteResCountArray(NetworkWriter writer, QueuedCraftable.ResCount[] value)
        {
            NetworkWriterExtensions.WriteArray(writer, value);
        }

        /// <summary>
        /// Each entry is two ints, resType then quantity, with no presence flag. ReadResCount reads
        /// them in the same order.
        /// </summary>
        public static void WriteResCount(NetworkWriter writer, QueuedCraftable.ResCount value)
        {
            NetworkWriterExtensions.WriteInt(writer, value.resType);
            NetworkWriterExtensions.WriteInt(writer, value.quantity);
        }

        /// <summary>
        /// Generic int array write, paired with ReadIntArray.
        /// </summary>
        public static void WriteIntArray(NetworkWriter writer, int[] value)
        {
            NetworkWriterExtensions.WriteArray(writer, value);
        }

        /// <summary>
        /// Reads clear, resID and amount before the nested info, matching the writer's unusual
        /// ordering for this action.
        /// </summary>
        public static CraftAction _Read_CraftAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            CraftAction craftAction = new CraftAction();
            // The bool comes straight after the presence flag. Reading the info record here
            // instead would take this bool as the info's presence flag.
            craftAction.clear = NetworkReaderExtensions.ReadBool(reader);
            craftAction.resID = NetworkReaderExtensions.ReadInt(reader);
            craftAction.amount = NetworkReaderExtensions.ReadInt(reader);
            craftAction.info = _Read_CraftInfo(reader);
            craftAction.actionID = NetworkReaderExtensions.ReadString(reader);
            craftAction.actionType = _Read_NetworkActionType(reader);
            return craftAction;
        }

        /// <summary>
        /// Reads the two arrays, then the float timer, then the common fields, in the writer's
        /// order.
        /// </summary>
        public static CraftInfo _Read_CraftInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            CraftInfo craftInfo = new CraftInfo();
            craftInfo.newCraftingQueue = ReadResCountArray(reader);
            craftInfo.mainIngIndices = ReadIntArray(reader);
            craftInfo._curTimer = NetworkReaderExtensions.ReadFloat(reader);
            craftInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            craftInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            craftInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            craftInfo.actionType = _Read_NetworkActionType(reader);
            return craftInfo;
        }

        /// <summary>
        /// Generic array read paired with WriteResCountArray.
        /// </summary>
        public static QueuedCraftable.ResCount[] ReadResCountArray(NetworkReader reader)
        {
            return NetworkReaderExtensions.ReadArray<QueuedCraftable.ResCount>(reader);
        }

        /// <summary>
        /// Initializer order ensures resType is read before quantity, matching WriteResCount.
        /// </summary>
        public static QueuedCraftable.ResCount ReadResCount(NetworkReader reader)
        {
            return new QueuedCraftable.ResCount
            {
                resType = NetworkReaderExtensions.ReadInt(reader),
                quantity = NetworkReaderExtensions.ReadInt(reader)
            };
        }

        /// <summary>
        /// Generic array read paired with WriteIntArray.
        /// </summary>
        public static int[] ReadIntArray(NetworkReader reader)
        {
            return NetworkReaderExtensions.ReadArray<int>(reader);
        }

        /// <summary>
        /// Layout: flag, nested ScanInfo, actionID, actionType.
        /// </summary>
        public static void _Write_ScanAction(NetworkWriter writer, ScanAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_ScanInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// The lookup is written inline with no presence flag of its own. The instigating player's
        /// ID string and the common fields follow it.
        /// </summary>
        public static void _Write_ScanInfo(NetworkWriter writer, ScanInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // Because no flag precedes the lookup, the reader always consumes its int and two
            // ushorts, whatever values they hold.
            WriteInstanceLookup(writer, value.lookup);
            NetworkWriterExtensions.WriteString(writer, value.instigatingPlayerNetworkID);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Flag, then info, then the action's own actionID and actionType.
        /// </summary>
        public static ScanAction _Read_ScanAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            ScanAction scanAction = new ScanAction();
            scanAction.info = _Read_ScanInfo(reader);
            scanAction.actionID = NetworkReaderExtensions.ReadString(reader);
            scanAction.actionType = _Read_NetworkActionType(reader);
            return scanAction;
        }

        /// <summary>
        /// Reads the inline lookup, then the player ID string, then the common fields.
        /// </summary>
        public static ScanInfo _Read_ScanInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            ScanInfo scanInfo = new ScanInfo();
            scanInfo.lookup = ReadInstanceLookup(reader);
            scanInfo.instigatingPlayerNetworkID = NetworkReaderExtensions.ReadString(reader);
            scanInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            scanInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            scanInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            scanInfo.actionType = _Read_NetworkActionType(reader);
            return scanInfo;
        }

        /// <summary>
        /// Layout: flag, nested UnlockTechInfo, actionID, actionType.
        /// </summary>
        public static void _Write_UnlockTechAction(NetworkWriter writer, UnlockTechAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_UnlockTechInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Writes unlockID, then the drawPower bool, then the common trailing fields.
        /// </summary>
        public static void _Write_UnlockTechInfo(NetworkWriter writer, UnlockTechInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            NetworkWriterExtensions.WriteInt(writer, value.unlockID);
            // drawPower is a bool between two ints. _Read_UnlockTechInfo reads it at the same
            // position with ReadBool.
            NetworkWriterExtensions.WriteBool(writer, value.drawPower);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Mirrors _Write_UnlockTechAction field for field.
        /// </summary>
        public static UnlockTechAction _Read_UnlockTechAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            UnlockTechAction unlockTechAction = new UnlockTechAction();
            unlockTechAction.info = _Read_UnlockTechInfo(reader);
            unlockTechAction.actionID = NetworkReaderExtensions.ReadString(reader);
            unlockTechAction.actionType = _Read_NetworkActionType(reader);
            return unlockTechAction;
        }

        /// <summary>
        /// Reads unlockID, drawPower, then the common fields, in write order.
        /// </summary>
        public static UnlockTechInfo _Read_UnlockTechInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            UnlockTechInfo unlockTechInfo = new UnlockTechInfo();
            unlockTechInfo.unlockID = NetworkReaderExtensions.ReadInt(reader);
            unlockTechInfo.drawPower = NetworkReaderExtensions.ReadBool(reader);
            unlockTechInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            unlockTechInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            unlockTechInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            unlockTechInfo.actionType = _Read_NetworkActionType(reader);
            return unlockTechInfo;
        }

        /// <summary>
        /// Layout: flag, nested DeactivateTechInfo, actionID, actionType.
        /// </summary>
        public static void _Write_DeactivateTechAction(NetworkWriter writer, DeactivateTechAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_DeactivateTechInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Like UnlockTechInfo but without the drawPower bool: unlockID followed directly by tick.
        /// The two formats are not interchangeable on the wire.
        /// </summary>
        public static void _Write_DeactivateTechInfo(NetworkWriter writer, DeactivateTechInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            NetworkWriterExtensions.WriteInt(writer, value.unlockID);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Flag, info, actionID, actionType, as written by _Write_DeactivateTechAction.
        /// </summary>
        public static DeactivateTechAction _Read_DeactivateTechAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            DeactivateTechAction deactivateTechAction = new DeactivateTechAction();
            deactivateTechAction.info = _Read_DeactivateTechInfo(reader);
            deactivateTechAction.actionID = NetworkReaderExtensions.ReadString(reader);
            deactivateTechAction.actionType = _Read_NetworkActionType(reader);
            return deactivateTechAction;
        }

        /// <summary>
        /// Reads unlockID and then the common fields. No bool sits between them, unlike the unlock
        /// record.
        /// </summary>
        public static DeactivateTechInfo _Read_DeactivateTechInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            DeactivateTechInfo deactivateTechInfo = new DeactivateTechInfo();
            deactivateTechInfo.unlockID = NetworkReaderExtensions.ReadInt(reader);
            deactivateTechInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            deactivateTechInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            deactivateTechInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            deactivateTechInfo.actionType = _Read_NetworkActionType(reader);
            return deactivateTechInfo;
        }

        /// <summary>
        /// The nested info is an EmptyNetworkInfo holding only the common fields. The action's own
        /// payload follows it: resID, quantity, inventorySlot, isPickup, clearBuffer, mode, then
        /// actionID and actionType.
        /// </summary>
        public static void _Write_ModifyMouseBufferAction(NetworkWriter writer, ModifyMouseBufferAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_EmptyNetworkInfo(writer, value.info);
            NetworkWriterExtensions.WriteInt(writer, value.resID);
            NetworkWriterExtensions.WriteInt(writer, value.quantity);
            NetworkWriterExtensions.WriteInt(writer, value.inventorySlot);
            // Two bools follow the three ints in a fixed order. Swapping isPickup and clearBuffer
            // on only one side would exchange their meanings without any error.
            NetworkWriterExtensions.WriteBool(writer, value.isPickup);
            NetworkWriterExtensions.WriteBool(writer, value.clearBuffer);
            // mode is written through _Write_SlotTransferMode. The read side uses
            // _Read_SlotTransferMode at the same position.
            _Write_SlotTransferMode(writer, value.mode);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Writes only the four fields every info record shares, after the usual presence flag.
        /// </summary>
        public static void _Write_EmptyNetworkInfo(NetworkWriter writer, EmptyNetworkInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Reads the info record first, then the payload fields in the writer's order. A null info
        /// reads back as null while decoding continues.
        /// </summary>
        public static ModifyMouseBufferAction _Read_ModifyMouseBufferAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            ModifyMouseBufferAction modifyMouseBufferAction = new ModifyMouseBufferAction();
            // Consumes the whole EmptyNetworkInfo record, including its own trailing fields,
            // before resID.
            modifyMouseBufferAction.info = _Read_EmptyNetworkInfo(reader);
            modifyMouseBufferAction.resID = NetworkReaderExtensions.ReadInt(reader);
            modifyMouseBufferAction.quantity = NetworkReaderExtensions.ReadInt(reader);
            modifyMouseBufferAction.inventorySlot = NetworkReaderExtensions.ReadInt(reader);
            modifyMouseBufferAction.isPickup = NetworkReaderExtensions.ReadBool(reader);
            modifyMouseBufferAction.clearBuffer = NetworkReaderExtensions.ReadBool(reader);
            modifyMouseBufferAction.mode = _Read_SlotTransferMode(reader);
            modifyMouseBufferAction.actionID = NetworkReaderExtensions.ReadString(reader);
            modifyMouseBufferAction.actionType = _Read_NetworkActionType(reader);
            return modifyMouseBufferAction;
        }

        /// <summary>
        /// Reads tick, actionID, sender name and actionType after the presence flag.
        /// </summary>
        public static EmptyNetworkInfo _Read_EmptyNetworkInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            EmptyNetworkInfo emptyNetworkInfo = new EmptyNetworkInfo();
            emptyNetworkInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            emptyNetworkInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            emptyNetworkInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            emptyNetworkInfo.actionType = _Read_NetworkActionType(reader);
            return emptyNetworkInfo;
        }

        /// <summary>
        /// Layout: flag, nested InteractInfo, actionID, actionType.
        /// </summary>
        public static void _Write_InteractAction(NetworkWriter writer, InteractAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_InteractInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Writes two identifier strings, the interactable and the instigating player, ahead of the
        /// common trailing fields.
        /// </summary>
        public static void _Write_InteractInfo(NetworkWriter writer, InteractInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // Both IDs are strings written back to back. Their order must match
            // _Read_InteractInfo, or the two values swap silently.
            NetworkWriterExtensions.WriteString(writer, value.interactableID);
            NetworkWriterExtensions.WriteString(writer, value.instigatingPlayerNetworkID);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Flag, info, actionID, actionType, matching _Write_InteractAction.
        /// </summary>
        public static InteractAction _Read_InteractAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            InteractAction interactAction = new InteractAction();
            interactAction.info = _Read_InteractInfo(reader);
            interactAction.actionID = NetworkReaderExtensions.ReadString(reader);
            interactAction.actionType = _Read_NetworkActionType(reader);
            return interactAction;
        }

        /// <summary>
        /// Reads interactableID before instigatingPlayerNetworkID, then the common fields.
        /// </summary>
        public static InteractInfo _Read_InteractInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            InteractInfo interactInfo = new InteractInfo();
            interactInfo.interactableID = NetworkReaderExtensions.ReadString(reader);
            interactInfo.instigatingPlayerNetworkID = NetworkReaderExtensions.ReadString(reader);
            interactInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            interactInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            interactInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            interactInfo.actionType = _Read_NetworkActionType(reader);
            return interactInfo;
        }

        /// <summary>
        /// Layout: flag, nested ActivateMachineInfo, actionID, actionType.
        /// </summary>
        public static void _Write_ActivateMachineAction(NetworkWriter writer, ActivateMachineAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_ActivateMachineInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Writes machineId as a uint, then the common trailing fields. The shape is the same as
        /// RepairInfo, but the records are decoded by different readers.
        /// </summary>
        public static void _Write_ActivateMachineInfo(NetworkWriter writer, ActivateMachineInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            NetworkWriterExtensions.WriteUInt(writer, value.machineId);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Flag, info, actionID, actionType.
        /// </summary>
        public static ActivateMachineAction _Read_ActivateMachineAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            ActivateMachineAction activateMachineAction = new ActivateMachineAction();
            activateMachineAction.info = _Read_ActivateMachineInfo(reader);
            activateMachineAction.actionID = NetworkReaderExtensions.ReadString(reader);
            activateMachineAction.actionType = _Read_NetworkActionType(reader);
            return activateMachineAction;
        }

        /// <summary>
        /// Reads machineId with ReadUInt to match the writer, then the common fields.
        /// </summary>
        public static ActivateMachineInfo _Read_ActivateMachineInfo(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            ActivateMachineInfo activateMachineInfo = new ActivateMachineInfo();
            activateMachineInfo.machineId = NetworkReaderExtensions.ReadUInt(reader);
            activateMachineInfo.tick = NetworkReaderExtensions.ReadInt(reader);
            activateMachineInfo.actionID = NetworkReaderExtensions.ReadString(reader);
            activateMachineInfo.senderDisplayNameRichText = NetworkReaderExtensions.ReadString(reader);
            activateMachineInfo.actionType = _Read_NetworkActionType(reader);
            return activateMachineInfo;
        }

        /// <summary>
        /// Layout: flag, nested MOLEActionInfo, actionID, actionType.
        /// </summary>
        public static void _Write_MOLEAction(NetworkWriter writer, MOLEAction value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            _Write_MOLEActionInfo(writer, value.info);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Writes the terrain mode, centre point, shape, size, tier, dig power and ore flag, then
        /// integer min and max corners, then the common trailing fields. The reader of
        /// MOLEActionInfo must follow this exact sequence.
        /// </summary>
        public static void _Write_MOLEActionInfo(NetworkWriter writer, MOLEActionInfo value)
        {
            if (value == null)
            {
                NetworkWriterExtensions.WriteBool(writer, false);
                return;
            }
            NetworkWriterExtensions.WriteBool(writer, true);
            // Both enums, type here and shape two fields later, are sent as ints through the
            // helpers below.
            WriteTerrainManipulatorMode(writer, value.type);
            NetworkWriterExtensions.WriteVector3(writer, value.centerPt);
            WriteMOLEShape(writer, value.shape);
            NetworkWriterExtensions.WriteInt(writer, value.currentSize);
            NetworkWriterExtensions.WriteInt(writer, value.miningTier);
            NetworkWriterExtensions.WriteInt(writer, value.digPower);
            NetworkWriterExtensions.WriteBool(writer, value.canMineOre);
            // intMin is written before intMax. A reader that swapped them would receive inverted
            // bounds with no error.
            NetworkWriterExtensions.WriteVector3Int(writer, value.intMin);
            NetworkWriterExtensions.WriteVector3Int(writer, value.intMax);
            NetworkWriterExtensions.WriteInt(writer, value.tick);
            NetworkWriterExtensions.WriteString(writer, value.actionID);
            NetworkWriterExtensions.WriteString(writer, value.senderDisplayNameRichText);
            _Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Sends the terrain mode as its underlying int value.
        /// </summary>
        public static void WriteTerrainManipulatorMode(NetworkWriter writer, TerrainManipulator.Mode value)
        {
            NetworkWriterExtensions.WriteInt(writer, (int)value);
        }

        /// <summary>
        /// Sends the shape as its underlying int value, the same encoding as the mode.
        /// </summary>
        public static void WriteMOLEShape(NetworkWriter writer, MOLEActionInfo.Shape value)
        {
            NetworkWriterExtensions.WriteInt(writer, (int)value);
        }

        /// <summary>
        /// Flag, nested MOLEActionInfo, then the action's own actionID and actionType, in the order
        /// _Write_MOLEAction wrote them.
        /// </summary>
        public static MOLEAction _Read_MOLEAction(NetworkReader reader)
        {
            if (!NetworkReaderExtensions.ReadBool(reader))
            {
                return null;
            }
            MOLEAction moleAction = new MOLEAction();
            // Consumes the entire MOLEActionInfo record, including its trailing common fields,
            // before the action's own actionID is read.
            moleAction.info = _Read_MOLEActionInfo(reader);
            moleAction.actionID = NetworkReaderExtensions.ReadString(reader);
            moleAction.actionType = _Read_NetworkActionType(reader);
            return moleAction;
        }
    }
}
