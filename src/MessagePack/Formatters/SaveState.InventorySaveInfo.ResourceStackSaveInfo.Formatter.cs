/*
 * Encodes one SaveState.InventorySaveInfo.ResourceStackSaveInfo as a two-element array, resource
 * ID then count, and reads both back by position as 32-bit integers.
 */
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class SaveState_InventorySaveInfo_ResourceStackSaveInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.InventorySaveInfo.ResourceStackSaveInfo>
    {
        public void Serialize(ref MessagePackWriter writer, global::SaveState.InventorySaveInfo.ResourceStackSaveInfo value, MessagePackSerializerOptions options)
        {
            // Null is written as nil and Deserialize returns null for nil, so a null entry in a
            // stack list survives the round trip.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteArrayHeader(2);
            writer.Write(value.resourceID);
            writer.Write(value.count);
        }

        public global::SaveState.InventorySaveInfo.ResourceStackSaveInfo Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadArrayHeader();
            var ____result = new global::SaveState.InventorySaveInfo.ResourceStackSaveInfo();

            // Index 0 is the resource ID and index 1 is the count. Missing elements keep defaults,
            // and any element past index 1 is skipped.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.resourceID = reader.ReadInt32();
                        break;
                    case 1:
                        ____result.count = reader.ReadInt32();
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
