/*
 * Converts several kinds of build-action messages to Mirror network bytes and back. Each action
 * kind has a pair of methods for the outer action and another pair for its info payload. The
 * action writer calls the info writer first and then appends cost and identity fields; the
 * matching reader reads them back in the same order. Reference payloads start with a presence
 * bool, so null is sent and received as null. Port connections, pending cores and enums have no
 * such flag. No field carries a tag, so each writer and its reader must list the same fields in
 * the same order.
 */
using UnityEngine;

namespace Mirror
{
    public static partial class GeneratedNetworkCode
    {
        /// <summary>
        /// Writes a presence bool, then the two port connections, placement fields, timing, the two
        /// strings and finally the action type. _Read_HvcBuildInfo reads the same sequence in the
        /// same order, so any field added, removed or moved here must change there too.
        /// </summary>
        public static void _Write_HvcBuildInfo(NetworkWriter writer, global::HvcBuildInfo value)
        {
            // A null value becomes a single false and nothing else. The reader turns that false
            // back into null without reading any further bytes.
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            // True tells the reader that the full field block follows. The reader only builds an
            // object after it reads this true.
            writer.WriteBool(true);
            // The start connection always comes before the end connection. The reader assigns the
            // first block it reads to startConnection, so swapping these two calls would swap the
            // ends on the receiving side.
            GeneratedNetworkCode._Write_MessagableHVCPortConnection(writer, value.startConnection);
            GeneratedNetworkCode._Write_MessagableHVCPortConnection(writer, value.endConnection);
            writer.WriteVector3Int(value.minGridPos);
            writer.WriteInt(value.rotation);
            writer.WriteUInt(value.machineId);
            writer.WriteInt(value.variationIndex);
            writer.WriteInt(value.recipeId);
            writer.WriteInt(value.machineType);
            writer.WriteInt(value.tick);
            // The action ID and the display-name string are sent again inside the info, even
            // though the enclosing action writes its own actionID. The two copies are serialized
            // separately and nothing here checks that they match.
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// No presence flag comes before these fields, so every call writes the whole block. The
        /// reader below always builds a new instance from it.
        /// </summary>
        public static void _Write_MessagableHVCPortConnection(NetworkWriter writer, global::MessagableHVCPortConnection value)
        {
            GeneratedNetworkCode._Write_HVCPortStatus(writer, value.status);
            // Each has-flag is followed by its id whether the flag is true or false. The reader
            // therefore always consumes the cableId and ownerId values, even when the matching
            // flag is false.
            writer.WriteBool(value.hasCableRef);
            writer.WriteUInt(value.cableId);
            writer.WriteBool(value.hasOwnerRef);
            writer.WriteUInt(value.ownerId);
            // The two splitter-related values and the index values are written as plain bools and
            // ints. Their meaning depends entirely on the order the reader uses.
            writer.WriteBool(value.attachedToCableStart);
            writer.WriteBool(value.isSplitterConnection);
            writer.WriteInt(value.splitterIndex);
            writer.WriteInt(value.portIndex);
            writer.WriteInt(value.rotation);
            writer.WriteVector3Int(value.cableAttachPos);
        }
        /// <summary>
        /// Sends the enum as its underlying int. If enum members are renumbered or reordered, the
        /// same int means a different status to a peer built from other enum definitions.
        /// </summary>
        public static void _Write_HVCPortStatus(NetworkWriter writer, global::HVCPortStatus value)
        {
            writer.WriteInt((int)value);
        }
        /// <summary>
        /// The outer bool says whether an action follows. The nested info has its own bool. For
        /// example, the byte sequence true, false gives an action whose info is null, and reading
        /// continues straight on to resourceCostID.
        /// </summary>
        public static global::HVCBuildAction _Read_HVCBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::HVCBuildAction result = new global::HVCBuildAction();
            // The info is read before the cost fields. This matches an action writer that emits
            // info first, as the other action writers in this class do.
            result.info = GeneratedNetworkCode._Read_HvcBuildInfo(reader);
            result.resourceCostID = reader.ReadInt();
            result.resourceCostAmount = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.destroyPropsOnBuild = reader.ReadBool();
            result.actionID = reader.ReadString();
            // The action type is the last value in the action block. Whatever comes after it in
            // the stream belongs to the caller.
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Mirrors _Write_HvcBuildInfo field for field. A false presence bool returns null and
        /// consumes nothing else.
        /// </summary>
        public static global::HvcBuildInfo _Read_HvcBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::HvcBuildInfo result = new global::HvcBuildInfo();
            // Two connection blocks are read in a row, and the first one becomes startConnection.
            result.startConnection = GeneratedNetworkCode._Read_MessagableHVCPortConnection(reader);
            result.endConnection = GeneratedNetworkCode._Read_MessagableHVCPortConnection(reader);
            result.minGridPos = reader.ReadVector3Int();
            result.rotation = reader.ReadInt();
            result.machineId = reader.ReadUInt();
            result.variationIndex = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.machineType = reader.ReadInt();
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Builds a new connection on every call. C# object initializers assign members in the
        /// order they are written, so the order of these reads is the wire order and must match
        /// _Write_MessagableHVCPortConnection.
        /// </summary>
        public static global::MessagableHVCPortConnection _Read_MessagableHVCPortConnection(NetworkReader reader)
        {
            return new global::MessagableHVCPortConnection
            {
                // Status is read first because the writer emits it before any of the has-flags.
                status = GeneratedNetworkCode._Read_HVCPortStatus(reader),
                hasCableRef = reader.ReadBool(),
                cableId = reader.ReadUInt(),
                hasOwnerRef = reader.ReadBool(),
                ownerId = reader.ReadUInt(),
                attachedToCableStart = reader.ReadBool(),
                isSplitterConnection = reader.ReadBool(),
                splitterIndex = reader.ReadInt(),
                portIndex = reader.ReadInt(),
                rotation = reader.ReadInt(),
                cableAttachPos = reader.ReadVector3Int()
            };
        }
        /// <summary>
        /// The cast accepts any int, including values that match no named HVCPortStatus member. Any
        /// range checking has to happen in the code that uses the value.
        /// </summary>
        public static global::HVCPortStatus _Read_HVCPortStatus(NetworkReader reader)
        {
            return (global::HVCPortStatus)reader.ReadInt();
        }
        /// <summary>
        /// Writes a presence bool, then the MassTransitBuildInfo block, then the cost triple, the
        /// destroy-props flag, the actionID and the action type. _Read_MassTransitBuildAction reads
        /// them back in that order.
        /// </summary>
        public static void _Write_MassTransitBuildAction(NetworkWriter writer, global::MassTransitBuildAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The nested info writer adds its own presence bool. A non-null action with null info
            // therefore writes true, then false, then the cost fields.
            GeneratedNetworkCode._Write_MassTransitBuildInfo(writer, value.info);
            writer.WriteInt(value.resourceCostID);
            writer.WriteInt(value.resourceCostAmount);
            writer.WriteInt(value.recipeId);
            writer.WriteBool(value.destroyPropsOnBuild);
            writer.WriteString(value.actionID);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Adds cable-chain data ahead of the placement fields that the HvcBuildInfo layout also
        /// carries. The reader must read these cable fields first, before minGridPos.
        /// </summary>
        public static void _Write_MassTransitBuildInfo(NetworkWriter writer, global::MassTransitBuildInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteInt(value.overrideHeight);
            // The cable start point and the next chain point are integer grid vectors.
            // useCableChain is sent as its own bool, so both points are always written whether or
            // not a chain is used.
            writer.WriteVector3Int(value.cableStartPoint);
            writer.WriteVector3Int(value.nextCableChainPoint);
            writer.WriteBool(value.useCableChain);
            writer.WriteUInt(value.erasedCableId);
            // The three lists are written one after another, each on its own. Nothing in this
            // method ties their lengths together, so any pairing between cableConnections and
            // cableConnectionSides depends on the code that fills them.
            GeneratedNetworkCode._Write_UIntList(writer, value.cableIds);
            GeneratedNetworkCode._Write_UIntList(writer, value.cableConnections);
            GeneratedNetworkCode._Write_BoolList(writer, value.cableConnectionSides);
            writer.WriteVector3Int(value.minGridPos);
            writer.WriteInt(value.rotation);
            writer.WriteUInt(value.machineId);
            writer.WriteInt(value.variationIndex);
            writer.WriteInt(value.recipeId);
            writer.WriteInt(value.machineType);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }

        /// <summary>
        /// Hands the list to Mirror's WriteList, which writes it in the format ReadList&lt;bool&gt;
        /// expects on the other side.
        /// </summary>
        public static void _Write_BoolList(NetworkWriter writer, System.Collections.Generic.List<bool> value)
        {
            writer.WriteList(value);
        }
        /// <summary>
        /// Same layout as the HVC action reader, but it reads a MassTransitBuildInfo in place of
        /// the HVC info.
        /// </summary>
        public static global::MassTransitBuildAction _Read_MassTransitBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MassTransitBuildAction result = new global::MassTransitBuildAction();
            result.info = GeneratedNetworkCode._Read_MassTransitBuildInfo(reader);
            result.resourceCostID = reader.ReadInt();
            result.resourceCostAmount = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.destroyPropsOnBuild = reader.ReadBool();
            result.actionID = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }

        /// <summary>
        /// Reads the cable-chain fields first, then the placement fields, in the exact order
        /// _Write_MassTransitBuildInfo writes them.
        /// </summary>
        public static global::MassTransitBuildInfo _Read_MassTransitBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MassTransitBuildInfo result = new global::MassTransitBuildInfo();
            result.overrideHeight = reader.ReadInt();
            result.cableStartPoint = reader.ReadVector3Int();
            result.nextCableChainPoint = reader.ReadVector3Int();
            result.useCableChain = reader.ReadBool();
            result.erasedCableId = reader.ReadUInt();
            // The lists come back in the order cableIds, cableConnections, cableConnectionSides.
            // If two of them were swapped on one side only, a uint list would be read as a bool
            // list, and every later field would be read from the wrong bytes.
            result.cableIds = GeneratedNetworkCode._Read_UIntList(reader);
            result.cableConnections = GeneratedNetworkCode._Read_UIntList(reader);
            result.cableConnectionSides = GeneratedNetworkCode._Read_BoolList(reader);
            result.minGridPos = reader.ReadVector3Int();
            result.rotation = reader.ReadInt();
            result.machineId = reader.ReadUInt();
            result.variationIndex = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.machineType = reader.ReadInt();
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }

        /// <summary>
        /// Partner of _Write_BoolList. It relies on Mirror's ReadList to undo what WriteList wrote.
        /// </summary>
        public static System.Collections.Generic.List<bool> _Read_BoolList(NetworkReader reader)
        {
            return reader.ReadList<bool>();
        }
        /// <summary>
        /// Same action layout as the other build actions, wrapping a MassTransitChainBuildInfo.
        /// </summary>
        public static void _Write_MassTransitChainBuildAction(NetworkWriter writer, global::MassTransitChainBuildAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            GeneratedNetworkCode._Write_MassTransitChainBuildInfo(writer, value.info);
            writer.WriteInt(value.resourceCostID);
            writer.WriteInt(value.resourceCostAmount);
            writer.WriteInt(value.recipeId);
            writer.WriteBool(value.destroyPropsOnBuild);
            writer.WriteString(value.actionID);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Describes a chain of machines. Two connection ids and three depot or rotation ints come
        /// first, then three lists, then the shared timing and identity fields.
        /// </summary>
        public static void _Write_MassTransitChainBuildInfo(NetworkWriter writer, global::MassTransitChainBuildInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The start and final cable connections are sent as bare uints with no has-flag,
            // unlike the port connections above.
            writer.WriteUInt(value.startCableConnection);
            writer.WriteUInt(value.finalCableConnection);
            writer.WriteInt(value.initialRotation);
            writer.WriteInt(value.finalDepotType);
            writer.WriteInt(value.finalDepotRotation);
            // The machine locations, cable ids and machine ids are written as three separate
            // lists. Any index-by-index link between them depends on the code that builds this
            // info.
            GeneratedNetworkCode._Write_Vector3IntList(writer, value.machineLocations);
            GeneratedNetworkCode._Write_UIntList(writer, value.cableIds);
            GeneratedNetworkCode._Write_UIntList(writer, value.machineIds);
            writer.WriteInt(value.machineType);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Hands the Vector3Int list to Mirror's WriteList. _Read_Vector3IntList is the matching
        /// reader.
        /// </summary>
        public static void _Write_Vector3IntList(NetworkWriter writer, System.Collections.Generic.List<UnityEngine.Vector3Int> value)
        {
            writer.WriteList(value);
        }
        /// <summary>
        /// Reads the chain action in the same order _Write_MassTransitChainBuildAction writes it.
        /// </summary>
        public static global::MassTransitChainBuildAction _Read_MassTransitChainBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MassTransitChainBuildAction result = new global::MassTransitChainBuildAction();
            result.info = GeneratedNetworkCode._Read_MassTransitChainBuildInfo(reader);
            result.resourceCostID = reader.ReadInt();
            result.resourceCostAmount = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.destroyPropsOnBuild = reader.ReadBool();
            result.actionID = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Reads the five scalar chain fields, then the three lists, then the timing and identity
        /// fields.
        /// </summary>
        public static global::MassTransitChainBuildInfo _Read_MassTransitChainBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MassTransitChainBuildInfo result = new global::MassTransitChainBuildInfo();
            result.startCableConnection = reader.ReadUInt();
            result.finalCableConnection = reader.ReadUInt();
            result.initialRotation = reader.ReadInt();
            result.finalDepotType = reader.ReadInt();
            result.finalDepotRotation = reader.ReadInt();
            // machineLocations must be read before the two uint lists, because the writer emits
            // the Vector3Int list first.
            result.machineLocations = GeneratedNetworkCode._Read_Vector3IntList(reader);
            result.cableIds = GeneratedNetworkCode._Read_UIntList(reader);
            result.machineIds = GeneratedNetworkCode._Read_UIntList(reader);
            result.machineType = reader.ReadInt();
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Partner of _Write_Vector3IntList.
        /// </summary>
        public static System.Collections.Generic.List<UnityEngine.Vector3Int> _Read_Vector3IntList(NetworkReader reader)
        {
            return reader.ReadList<UnityEngine.Vector3Int>();
        }
        /// <summary>
        /// Same outer action layout as the other build actions, wrapping a ResearchCoreBuildInfo.
        /// </summary>
        public static void _Write_ResearchCoreBuildAction(NetworkWriter writer, global::ResearchCoreBuildAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            GeneratedNetworkCode._Write_ResearchCoreBuildInfo(writer, value.info);
            writer.WriteInt(value.resourceCostID);
            writer.WriteInt(value.resourceCostAmount);
            writer.WriteInt(value.recipeId);
            writer.WriteBool(value.destroyPropsOnBuild);
            writer.WriteString(value.actionID);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Sends a rectangular placement as two corner positions and a rotation, followed by the id
        /// list and the shared fields.
        /// </summary>
        public static void _Write_ResearchCoreBuildInfo(NetworkWriter writer, global::ResearchCoreBuildInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // Both corners are written as given. Nothing in this method orders them or checks
            // them.
            writer.WriteVector3Int(value.startCorner);
            writer.WriteVector3Int(value.endCorner);
            writer.WriteInt(value.rotation);
            // The machine ids travel as a list because one info can cover several machines.
            GeneratedNetworkCode._Write_UIntList(writer, value.machineIds);
            writer.WriteInt(value.machineType);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Reads the research-core action with the same outer layout as the other build-action
        /// readers.
        /// </summary>
        public static global::ResearchCoreBuildAction _Read_ResearchCoreBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::ResearchCoreBuildAction result = new global::ResearchCoreBuildAction();
            result.info = GeneratedNetworkCode._Read_ResearchCoreBuildInfo(reader);
            result.resourceCostID = reader.ReadInt();
            result.resourceCostAmount = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.destroyPropsOnBuild = reader.ReadBool();
            result.actionID = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Reads the corners, the rotation and the id list, then the shared trailing fields.
        /// </summary>
        public static global::ResearchCoreBuildInfo _Read_ResearchCoreBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::ResearchCoreBuildInfo result = new global::ResearchCoreBuildInfo();
            result.startCorner = reader.ReadVector3Int();
            result.endCorner = reader.ReadVector3Int();
            result.rotation = reader.ReadInt();
            result.machineIds = GeneratedNetworkCode._Read_UIntList(reader);
            result.machineType = reader.ReadInt();
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Same outer action layout as the other build actions, wrapping an ExplosiveBuildInfo.
        /// </summary>
        public static void _Write_ExplosiveBuildAction(NetworkWriter writer, global::ExplosiveBuildAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            GeneratedNetworkCode._Write_ExplosiveBuildInfo(writer, value.info);
            writer.WriteInt(value.resourceCostID);
            writer.WriteInt(value.resourceCostAmount);
            writer.WriteInt(value.recipeId);
            writer.WriteBool(value.destroyPropsOnBuild);
            writer.WriteString(value.actionID);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Starts with three float Vector3 values and then continues with the usual integer
        /// placement fields.
        /// </summary>
        public static void _Write_ExplosiveBuildInfo(NetworkWriter writer, global::ExplosiveBuildInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // WriteVector3 sends float vectors, unlike the WriteVector3Int calls used for grid
            // positions. The reader must use ReadVector3 for these three fields and ReadVector3Int
            // for minGridPos.
            writer.WriteVector3(value.visualPositionOffset);
            writer.WriteVector3(value.visualOrientation);
            writer.WriteVector3(value.blastDirection);
            writer.WriteVector3Int(value.minGridPos);
            writer.WriteInt(value.rotation);
            writer.WriteUInt(value.machineId);
            writer.WriteInt(value.variationIndex);
            writer.WriteInt(value.recipeId);
            writer.WriteInt(value.machineType);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Reads the explosive action in the same order its writer emits it.
        /// </summary>
        public static global::ExplosiveBuildAction _Read_ExplosiveBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::ExplosiveBuildAction result = new global::ExplosiveBuildAction();
            result.info = GeneratedNetworkCode._Read_ExplosiveBuildInfo(reader);
            result.resourceCostID = reader.ReadInt();
            result.resourceCostAmount = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.destroyPropsOnBuild = reader.ReadBool();
            result.actionID = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Reads the three float vectors first, then the integer placement fields, then the shared
        /// trailing fields.
        /// </summary>
        public static global::ExplosiveBuildInfo _Read_ExplosiveBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::ExplosiveBuildInfo result = new global::ExplosiveBuildInfo();
            result.visualPositionOffset = reader.ReadVector3();
            result.visualOrientation = reader.ReadVector3();
            result.blastDirection = reader.ReadVector3();
            result.minGridPos = reader.ReadVector3Int();
            result.rotation = reader.ReadInt();
            result.machineId = reader.ReadUInt();
            result.variationIndex = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.machineType = reader.ReadInt();
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Same outer action layout as the other build actions, wrapping a MultiPlaceBuildInfo.
        /// </summary>
        public static void _Write_MultiPlaceBuildAction(NetworkWriter writer, global::MultiPlaceBuildAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            GeneratedNetworkCode._Write_MultiPlaceBuildInfo(writer, value.info);
            writer.WriteInt(value.resourceCostID);
            writer.WriteInt(value.resourceCostAmount);
            writer.WriteInt(value.recipeId);
            writer.WriteBool(value.destroyPropsOnBuild);
            writer.WriteString(value.actionID);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Has the same corner and rotation layout as ResearchCoreBuildInfo, with buildMode and
        /// variationIndex added before the id list.
        /// </summary>
        public static void _Write_MultiPlaceBuildInfo(NetworkWriter writer, global::MultiPlaceBuildInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteVector3Int(value.startCorner);
            writer.WriteVector3Int(value.endCorner);
            writer.WriteInt(value.rotation);
            // buildMode is sent as a plain int, not through an enum writer.
            writer.WriteInt(value.buildMode);
            writer.WriteInt(value.variationIndex);
            GeneratedNetworkCode._Write_UIntList(writer, value.machineIds);
            writer.WriteInt(value.machineType);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Reads the multi-place action with the shared outer layout.
        /// </summary>
        public static global::MultiPlaceBuildAction _Read_MultiPlaceBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MultiPlaceBuildAction result = new global::MultiPlaceBuildAction();
            result.info = GeneratedNetworkCode._Read_MultiPlaceBuildInfo(reader);
            result.resourceCostID = reader.ReadInt();
            result.resourceCostAmount = reader.ReadInt();
            result.recipeId = reader.ReadInt();
            result.destroyPropsOnBuild = reader.ReadBool();
            result.actionID = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Reads buildMode and variationIndex between the rotation and the id list, matching where
        /// _Write_MultiPlaceBuildInfo puts them.
        /// </summary>
        public static global::MultiPlaceBuildInfo _Read_MultiPlaceBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MultiPlaceBuildInfo result = new global::MultiPlaceBuildInfo();
            result.startCorner = reader.ReadVector3Int();
            result.endCorner = reader.ReadVector3Int();
            result.rotation = reader.ReadInt();
            result.buildMode = reader.ReadInt();
            result.variationIndex = reader.ReadInt();
            result.machineIds = GeneratedNetworkCode._Read_UIntList(reader);
            result.machineType = reader.ReadInt();
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Unlike the other action writers, this one writes no resourceCostID, resourceCostAmount,
        /// recipeId or destroyPropsOnBuild. After the info come only the actionID and the action
        /// type, and _Read_MemoryTreeCoreBuildAction must skip the cost reads as well.
        /// </summary>
        public static void _Write_MemoryTreeCoreBuildAction(NetworkWriter writer, global::MemoryTreeCoreBuildAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            GeneratedNetworkCode._Write_MemoryTreeCoreBuildInfo(writer, value.info);
            writer.WriteString(value.actionID);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Sends an array of pending cores, followed by the shared tick, strings and action type.
        /// </summary>
        public static void _Write_MemoryTreeCoreBuildInfo(NetworkWriter writer, global::MemoryTreeCoreBuildInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The cores array is the only collection in this info, and it comes first.
            GeneratedNetworkCode._Write_PendingCoreArray(writer, value.cores);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Hands the array to Mirror's WriteArray. _Read_PendingCoreArray reads it back with
        /// ReadArray.
        /// </summary>
        public static void _Write_PendingCoreArray(NetworkWriter writer, global::MemoryTreeInstance.PendingCore[] value)
        {
            writer.WriteArray(value);
        }
        /// <summary>
        /// Writes one pending core with no presence flag, in the order place, machineId,
        /// memoryTreeId, coreType, type.
        /// </summary>
        public static void _Write_PendingCore(NetworkWriter writer, global::MemoryTreeInstance.PendingCore value)
        {
            writer.WriteVector3Int(value.place);
            writer.WriteUInt(value.machineId);
            writer.WriteUInt(value.memoryTreeId);
            // The int coreType and the enum type are two separate fields and both are written. The
            // reader assigns each from its own slot.
            writer.WriteInt(value.coreType);
            GeneratedNetworkCode._Write_CoreType(writer, value.type);
        }
        /// <summary>
        /// Sends the core-type enum as its underlying int, the same way HVCPortStatus is sent.
        /// </summary>
        public static void _Write_CoreType(NetworkWriter writer, global::ResearchCoreDefinition.CoreType value)
        {
            writer.WriteInt((int)value);
        }
        /// <summary>
        /// Reads the memory-tree core action with only info, actionID and actionType, matching the
        /// shorter layout its writer uses.
        /// </summary>
        public static global::MemoryTreeCoreBuildAction _Read_MemoryTreeCoreBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MemoryTreeCoreBuildAction result = new global::MemoryTreeCoreBuildAction();
            result.info = GeneratedNetworkCode._Read_MemoryTreeCoreBuildInfo(reader);
            result.actionID = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Reads the cores array, then the tick, then the two strings and the action type.
        /// </summary>
        public static global::MemoryTreeCoreBuildInfo _Read_MemoryTreeCoreBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MemoryTreeCoreBuildInfo result = new global::MemoryTreeCoreBuildInfo();
            result.cores = GeneratedNetworkCode._Read_PendingCoreArray(reader);
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Partner of _Write_PendingCoreArray.
        /// </summary>
        public static global::MemoryTreeInstance.PendingCore[] _Read_PendingCoreArray(NetworkReader reader)
        {
            return reader.ReadArray<global::MemoryTreeInstance.PendingCore>();
        }
        /// <summary>
        /// Builds a new pending core on every call. The initializer reads its members in textual
        /// order, and that order must match _Write_PendingCore.
        /// </summary>
        public static global::MemoryTreeInstance.PendingCore _Read_PendingCore(NetworkReader reader)
        {
            return new global::MemoryTreeInstance.PendingCore
            {
                place = reader.ReadVector3Int(),
                machineId = reader.ReadUInt(),
                memoryTreeId = reader.ReadUInt(),
                coreType = reader.ReadInt(),
                type = GeneratedNetworkCode._Read_CoreType(reader)
            };
        }
        /// <summary>
        /// The cast accepts any int, so values outside the named CoreType members pass through
        /// unchanged.
        /// </summary>
        public static global::ResearchCoreDefinition.CoreType _Read_CoreType(NetworkReader reader)
        {
            return (global::ResearchCoreDefinition.CoreType)reader.ReadInt();
        }
        /// <summary>
        /// Uses the same short layout as the memory-tree core action: info, then actionID and
        /// actionType, with no cost fields.
        /// </summary>
        public static void _Write_MemoryTreeCanBuildAction(NetworkWriter writer, global::MemoryTreeCanBuildAction value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            GeneratedNetworkCode._Write_MemoryTreeCanBuildInfo(writer, value.info);
            writer.WriteString(value.actionID);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Sends a single memory-tree id and a can-build flag, followed by the shared trailing
        /// fields.
        /// </summary>
        public static void _Write_MemoryTreeCanBuildInfo(NetworkWriter writer, global::MemoryTreeCanBuildInfo value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteUInt(value.memoryTreeId);
            // canBuild goes out as one bool between the tree id and the tick.
            writer.WriteBool(value.canBuild);
            writer.WriteInt(value.tick);
            writer.WriteString(value.actionID);
            writer.WriteString(value.senderDisplayNameRichText);
            GeneratedNetworkCode._Write_NetworkActionType(writer, value.actionType);
        }
        /// <summary>
        /// Reads the short layout with info, actionID and actionType. It must stay in step with
        /// _Write_MemoryTreeCanBuildAction.
        /// </summary>
        public static global::MemoryTreeCanBuildAction _Read_MemoryTreeCanBuildAction(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MemoryTreeCanBuildAction result = new global::MemoryTreeCanBuildAction();
            result.info = GeneratedNetworkCode._Read_MemoryTreeCanBuildInfo(reader);
            result.actionID = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
        /// <summary>
        /// Reads the tree id, the can-build flag and the shared trailing fields in writer order. A
        /// false presence bool returns null.
        /// </summary>
        public static global::MemoryTreeCanBuildInfo _Read_MemoryTreeCanBuildInfo(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            global::MemoryTreeCanBuildInfo result = new global::MemoryTreeCanBuildInfo();
            result.memoryTreeId = reader.ReadUInt();
            result.canBuild = reader.ReadBool();
            result.tick = reader.ReadInt();
            result.actionID = reader.ReadString();
            result.senderDisplayNameRichText = reader.ReadString();
            result.actionType = GeneratedNetworkCode._Read_NetworkActionType(reader);
            return result;
        }
    }
}
