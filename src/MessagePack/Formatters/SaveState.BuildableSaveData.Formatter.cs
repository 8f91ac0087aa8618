/*
 * Maps SaveState.BuildableSaveData to an eight-element MessagePack array in a fixed order and
 * reads it back by position. The fields are build type, grid min, grid dimensions, uid, yaw,
 * inventories, state JSON and the damaged flag. The two vectors, the inventory list and the string
 * go through formatters taken from the options' resolver, so their encoding is decided there.
 * Deserialize follows Serialize's index order exactly, so a new field can only be added at the end
 * without shifting existing data.
 */
using System;
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class SaveState_BuildableSaveDataFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.BuildableSaveData>
    {
        public void Serialize(ref MessagePackWriter writer, global::SaveState.BuildableSaveData value, MessagePackSerializerOptions options)
        {
            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // The count of 8 must equal the number of writes below and match the case indices 0 to
            // 7 in Deserialize.
            writer.WriteArrayHeader(8);
            writer.Write(value.buildType);
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::SerializableVector3Int>(formatterResolver).Serialize(ref writer, value.gridMin, options);
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::SerializableVector3Int>(formatterResolver).Serialize(ref writer, value.gridDim, options);
            // uid is written from its own field type and read back with ReadUInt32, so both sides
            // must keep the same width and sign.
            writer.Write(value.uid);
            writer.Write(value._gridYaw);
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<System.Collections.Generic.List<global::SaveState.InventorySaveInfo>>(formatterResolver).Serialize(ref writer, value.inventories, options);
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Serialize(ref writer, value.stateJson, options);
            writer.Write(value.damaged);
        }

        public global::SaveState.BuildableSaveData Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // A nil is rejected with an exception instead of producing a value.
            if (reader.TryReadNil())
            {
                throw new global::System.InvalidOperationException("typecode is null, struct not supported");
            }

            options.Security.DepthStep(ref reader);
            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // The result starts at its default and each case fills one field, so a shorter array
            // leaves the later fields at their defaults. Any index past 7 is skipped.
            var ____result = new global::SaveState.BuildableSaveData();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.buildType = reader.ReadInt32();
                        break;
                    case 1:
                        ____result.gridMin = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::SerializableVector3Int>(formatterResolver).Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.gridDim = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::SerializableVector3Int>(formatterResolver).Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.uid = reader.ReadUInt32();
                        break;
                    case 4:
                        ____result._gridYaw = reader.ReadInt32();
                        break;
                    case 5:
                        ____result.inventories = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<System.Collections.Generic.List<global::SaveState.InventorySaveInfo>>(formatterResolver).Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.stateJson = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.damaged = reader.ReadBoolean();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Pairs with the DepthStep call made before the header.
            reader.Depth--;
            return ____result;
        }
    }
}
