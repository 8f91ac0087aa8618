/*
 * Converts InstanceLookup values to and from a three-element MessagePack array in the fixed order
 * chunkID, typeID, instanceIndex. Serialize writes the header and then the fields, and Deserialize
 * assigns by array position, so both methods must keep the same order.
 */
namespace MessagePack.Formatters.PropStreaming
{
    using System;
    using MessagePack;

    public sealed class InstanceLookupFormatter : IMessagePackFormatter<global::PropStreaming.InstanceLookup>
    {
        public void Serialize(ref MessagePackWriter writer, global::PropStreaming.InstanceLookup value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(3);
            writer.Write(value.chunkID);
            writer.Write(value.typeID);
            writer.Write(value.instanceIndex);
        }

        public global::PropStreaming.InstanceLookup Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // A nil value can't become this struct, so it throws rather than returning a default.
            if (reader.TryReadNil())
            {
                throw new InvalidOperationException("typecode is null, struct not supported");
            }

            // Counts this nesting level against the configured depth limit.
            options.Security.DepthStep(ref reader);
            var length = reader.ReadArrayHeader();
            var __chunkID__ = default(int);
            var __typeID__ = default(ushort);
            var __instanceIndex__ = default(ushort);

            // Elements past index 2 are skipped, and missing ones keep their defaults, so an array
            // of length 2 gives instanceIndex 0.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __chunkID__ = reader.ReadInt32();
                        break;
                    case 1:
                        __typeID__ = reader.ReadUInt16();
                        break;
                    case 2:
                        __instanceIndex__ = reader.ReadUInt16();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::PropStreaming.InstanceLookup();
            ____result.chunkID = __chunkID__;
            ____result.typeID = __typeID__;
            ____result.instanceIndex = __instanceIndex__;
            // Undoes the DepthStep increment now that this level is read.
            reader.Depth--;
            return ____result;
        }
    }
}
