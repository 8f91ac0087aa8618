/*
 * Writes SaveState.SaveMetadata as a MessagePack map of ten string-keyed entries and reads it back
 * by key, so the order of entries in the stream does not matter. Keys are pre-encoded byte spans.
 * Serialize emits them raw, while Deserialize first branches on key length and then compares
 * either a number built from the key bytes or the span itself. A null object is written as nil and
 * read back as null. Entries with unknown keys are skipped, and fields without an entry keep
 * whatever a new SaveMetadata holds.
 */
using System;
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class SaveState_SaveMetadataFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.SaveMetadata>
    {
        /// <summary>
        /// Each span is one prefix byte followed by the key bytes, as the 1 + n array size shows.
        /// Serialize writes the whole span raw, and Deserialize compares against Slice(1) to drop
        /// the prefix byte and leave only the key.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_build() { return new byte[1 + 5] { 165, 98, 117, 105, 108, 100 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_version() { return new byte[1 + 7] { 167, 118, 101, 114, 115, 105, 111, 110 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_saveFmt() { return new byte[1 + 7] { 167, 115, 97, 118, 101, 70, 109, 116 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_time() { return new byte[1 + 4] { 164, 116, 105, 109, 101 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_playTime() { return new byte[1 + 8] { 168, 112, 108, 97, 121, 84, 105, 109, 101 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_mpActionsFile() { return new byte[1 + 13] { 173, 109, 112, 65, 99, 116, 105, 111, 110, 115, 70, 105, 108, 101 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_worldName() { return new byte[1 + 9] { 169, 119, 111, 114, 108, 100, 78, 97, 109, 101 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_slot() { return new byte[1 + 4] { 164, 115, 108, 111, 116 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_preset() { return new byte[1 + 6] { 166, 112, 114, 101, 115, 101, 116 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_presetModified() { return new byte[1 + 14] { 174, 112, 114, 101, 115, 101, 116, 77, 111, 100, 105, 102, 105, 101, 100 }; }

        public void Serialize(ref MessagePackWriter writer, global::SaveState.SaveMetadata value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // The header count must equal the number of key/value pairs written below. Adding a
            // field means raising this count and adding a matching length branch in Deserialize.
            writer.WriteMapHeader(10);
            writer.WriteRaw(GetSpan_build());
            // String fields go through the formatter the resolver supplies for String, while the
            // int and bool fields use the writer's own overloads.
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Serialize(ref writer, value.build, options);
            writer.WriteRaw(GetSpan_version());
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Serialize(ref writer, value.version, options);
            writer.WriteRaw(GetSpan_saveFmt());
            writer.Write(value.saveFmt);
            writer.WriteRaw(GetSpan_time());
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Serialize(ref writer, value.time, options);
            writer.WriteRaw(GetSpan_playTime());
            writer.Write(value.playTime);
            writer.WriteRaw(GetSpan_mpActionsFile());
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Serialize(ref writer, value.mpActionsFile, options);
            writer.WriteRaw(GetSpan_worldName());
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Serialize(ref writer, value.worldName, options);
            writer.WriteRaw(GetSpan_slot());
            writer.Write(value.slot);
            writer.WriteRaw(GetSpan_preset());
            writer.Write(value.preset);
            writer.WriteRaw(GetSpan_presetModified());
            writer.Write(value.presetModified);
        }

        public global::SaveState.SaveMetadata Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // DepthStep raises the reader's nesting depth and fails once it passes the limit in
            // the security options. The matching decrement comes after the loop.
            options.Security.DepthStep(ref reader);
            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // The map's own entry count drives the loop, so a stream with fewer, extra or
            // reordered entries is still read one pair at a time.
            var length = reader.ReadMapHeader();
            var result = new global::SaveState.SaveMetadata();

            // If a key appears twice, the later value overwrites the earlier one.
            for (int i = 0; i < length; i++)
            {
                // ReadStringSpan returns the key's raw bytes without building a string, and their
                // length picks the switch branch.
                var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                var keyLength = stringKey.Length;
                
                switch (keyLength)
                {
                    case 4:
                    {
                        // GetKey packs the key bytes into one integer, so a key of up to eight
                        // bytes is identified by a single compare against the labelled constants.
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 1701669236 /* time */)
                        {
                            result.time = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        if (keyValue == 1953459315 /* slot */)
                        {
                            result.slot = reader.ReadInt32();
                            continue;
                        }
                        // A key of a known length but an unknown value breaks out of the switch
                        // and reaches the Skip below.
                        break;
                    }
                    case 5:
                    {
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 431315580258 /* build */)
                        {
                            result.build = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    }
                    case 6:
                    {
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 127979076547184 /* preset */)
                        {
                            result.preset = reader.ReadInt32();
                            continue;
                        }
                        break;
                    }
                    case 7:
                    {
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 31084746137298294 /* version */)
                        {
                            result.version = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        if (keyValue == 32771246415831411 /* saveFmt */)
                        {
                            result.saveFmt = reader.ReadInt32();
                            continue;
                        }
                        break;
                    }
                    case 8:
                    {
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 7308613581826780272 /* playTime */)
                        {
                            result.playTime = reader.ReadInt32();
                            continue;
                        }
                        break;
                    }
                    case 9:
                        // Keys longer than eight bytes are compared byte for byte with the stored
                        // span, past its prefix byte.
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_worldName().Slice(1)))
                        {
                            result.worldName = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    case 13:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_mpActionsFile().Slice(1)))
                        {
                            result.mpActionsFile = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.String>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    case 14:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_presetModified().Slice(1)))
                        {
                            result.presetModified = reader.ReadBoolean();
                            continue;
                        }
                        break;
                }

                // This is reached only when no branch consumed the value. The key is already read,
                // so Skip discards its value and leaves the reader at the next pair.
                reader.Skip();
            }

            // Restores the depth that DepthStep raised.
            reader.Depth--;
            return result;
        }
    }
}
