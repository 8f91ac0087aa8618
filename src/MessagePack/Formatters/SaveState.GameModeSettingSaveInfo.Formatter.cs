/*
 * Encodes SaveState.GameModeSettingSaveInfo as a two-element array, an integer setting type
 * followed by the setting value, and decodes it by position. A null object is written as nil, and
 * nil is read back as null.
 */
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class SaveState_GameModeSettingSaveInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.GameModeSettingSaveInfo>
    {
        public void Serialize(ref MessagePackWriter writer, global::SaveState.GameModeSettingSaveInfo value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteArrayHeader(2);
            writer.Write(value.settingType);
            writer.Write(value.settingValue);
        }

        public global::SaveState.GameModeSettingSaveInfo Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadArrayHeader();
            var ____result = new global::SaveState.GameModeSettingSaveInfo();

            // Elements are matched by index. Missing ones keep the values of a new object, and any
            // element past index 1 is skipped.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.settingType = reader.ReadInt32();
                        break;
                    case 1:
                        ____result.settingValue = reader.ReadSingle();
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
