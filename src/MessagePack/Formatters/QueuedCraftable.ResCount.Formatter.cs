/*
 * Converts the QueuedCraftable.ResCount value to and from a two-element MessagePack array, with
 * resType at index 0 and quantity at index 1. Deserialize relies on that position order, so the
 * two methods must change together.
 */
using System;
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class QueuedCraftable_ResCountFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::QueuedCraftable.ResCount>
    {
        public void Serialize(ref MessagePackWriter writer, global::QueuedCraftable.ResCount value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(2);
            writer.Write(value.resType);
            writer.Write(value.quantity);
        }

        public global::QueuedCraftable.ResCount Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // A nil where the array should be is rejected with an exception instead of returning a
            // value.
            if (reader.TryReadNil())
            {
                throw new global::System.InvalidOperationException("typecode is null, struct not supported");
            }

            options.Security.DepthStep(ref reader);
            // Fields are matched by position. A shorter array leaves the missing fields at zero,
            // and any element past index 1 is skipped.
            var length = reader.ReadArrayHeader();
            var __resType__ = default(global::System.Int32);
            var __quantity__ = default(global::System.Int32);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __resType__ = reader.ReadInt32();
                        break;
                    case 1:
                        __quantity__ = reader.ReadInt32();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes the depth step taken before the header was read.
            reader.Depth--;
            var ____result = new global::QueuedCraftable.ResCount();
            ____result.resType = __resType__;
            ____result.quantity = __quantity__;
            return ____result;
        }
    }
}
