/*
 * Encodes SaveState.InventorySaveInfo as a one-element array holding its stacks list. The list is
 * passed to the formatter the resolver returns for a List of ResourceStackSaveInfo, so each
 * stack's encoding is decided there. A null object is written as nil and read back as null.
 */
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class SaveState_InventorySaveInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.InventorySaveInfo>
    {
        public void Serialize(ref MessagePackWriter writer, global::SaveState.InventorySaveInfo value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // The array wraps the list, so later indices can be appended. Deserialize skips any
            // index it does not know.
            writer.WriteArrayHeader(1);
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveState.InventorySaveInfo.ResourceStackSaveInfo>>(formatterResolver).Serialize(ref writer, value.stacks, options);
        }

        public global::SaveState.InventorySaveInfo Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::SaveState.InventorySaveInfo();

            // An empty array leaves stacks as a new InventorySaveInfo sets it, and extra elements
            // are skipped.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.stacks = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveState.InventorySaveInfo.ResourceStackSaveInfo>>(formatterResolver).Deserialize(ref reader, options);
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
