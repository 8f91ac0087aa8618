/*
 * Encodes DetectionState as the int produced by casting it, and casts the int read back, so any
 * integer value, named or not, round-trips unchanged.
 */
using MessagePack.Formatters;
using static SaveState;
using System.Buffers;

namespace MessagePack.Formatters
{
    public sealed class SaveState_DetectionStateFormatter : IMessagePackFormatter<DetectionState>
    {
        public void Serialize(ref MessagePackWriter writer, DetectionState value, MessagePackSerializerOptions options)
        {
			writer.Write((int)value);
        }

        public DetectionState Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
			return (DetectionState) reader.ReadInt32();
        }
    }
}
