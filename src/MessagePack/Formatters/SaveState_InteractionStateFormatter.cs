/*
 * Stores InteractionState as the int it casts to and restores it with the reverse cast; no range
 * check is made, so unnamed values pass through as-is.
 */
using MessagePack.Formatters;
using static SaveState;
using System.Buffers;

namespace MessagePack.Formatters
{
    public sealed class SaveState_InteractionStateFormatter : IMessagePackFormatter<InteractionState>
    {
        public void Serialize(ref MessagePackWriter writer, InteractionState value, MessagePackSerializerOptions options)
        {
			writer.Write((int)value);
        }

        public InteractionState Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
			return (InteractionState) reader.ReadInt32();
        }
    }
}
