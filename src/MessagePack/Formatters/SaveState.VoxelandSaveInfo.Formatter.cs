/*
 * Writes SaveState.VoxelandSaveInfo as a map of six string-keyed collections and reads them back
 * by key. The collections are chunk data, destroyed props, interacted objects, scanned items,
 * detected items and found recipes. Each collection is passed to the formatter the options'
 * resolver returns for its list or dictionary type, so element encoding happens in those
 * formatters. Deserialize branches on key length. Length 12 holds two keys and is resolved with
 * two GetKey steps, while the other lengths use a byte compare. Unknown keys are skipped, absent
 * ones keep a new object's values, and null round-trips as nil.
 */
using System;
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class SaveState_VoxelandSaveInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.VoxelandSaveInfo>
    {
        /// <summary>
        /// Each span is a prefix byte plus the key bytes (1 + n). Serialize writes it raw, and
        /// Deserialize compares against Slice(1).
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_chunkData() { return new byte[1 + 9] { 169, 99, 104, 117, 110, 107, 68, 97, 116, 97 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_destroyedProps() { return new byte[1 + 14] { 174, 100, 101, 115, 116, 114, 111, 121, 101, 100, 80, 114, 111, 112, 115 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_interactedObjects() { return new byte[1 + 17] { 177, 105, 110, 116, 101, 114, 97, 99, 116, 101, 100, 79, 98, 106, 101, 99, 116, 115 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_scannedItems() { return new byte[1 + 12] { 172, 115, 99, 97, 110, 110, 101, 100, 73, 116, 101, 109, 115 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_detectedItems() { return new byte[1 + 13] { 173, 100, 101, 116, 101, 99, 116, 101, 100, 73, 116, 101, 109, 115 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_foundRecipes() { return new byte[1 + 12] { 172, 102, 111, 117, 110, 100, 82, 101, 99, 105, 112, 101, 115 }; }

        public void Serialize(ref MessagePackWriter writer, global::SaveState.VoxelandSaveInfo value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // Six entries follow, and this count must track the key/value pairs written below.
            writer.WriteMapHeader(6);
            writer.WriteRaw(GetSpan_chunkData());
            global::MessagePack.FormatterResolverExtensions
                .GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveState.VoxelandSaveInfo.ChunkData>>(formatterResolver)
                .Serialize(ref writer, value.chunkData, options);

            writer.WriteRaw(GetSpan_destroyedProps());
            global::MessagePack.FormatterResolverExtensions
                .GetFormatterWithVerify<global::System.Collections.Generic.List<global::PropStreaming.InstanceLookup>>(formatterResolver)
                .Serialize(ref writer, value.destroyedProps, options);

            writer.WriteRaw(GetSpan_interactedObjects());
            // The resolver's dictionary formatter writes a nested map, keyed by String here and by
            // InstanceLookup for detectedItems below.
            global::MessagePack.FormatterResolverExtensions
                .GetFormatterWithVerify<global::System.Collections.Generic.
                    Dictionary<global::System.String, global::SaveState.InteractionState>>(formatterResolver)
                .Serialize(ref writer, value.interactedObjects, options);

            writer.WriteRaw(GetSpan_scannedItems());
            global::MessagePack.FormatterResolverExtensions
                .GetFormatterWithVerify<global::System.Collections.Generic.List<global::PropStreaming.InstanceLookup>>(formatterResolver)
                .Serialize(ref writer, value.scannedItems, options);

            writer.WriteRaw(GetSpan_detectedItems());
            global::MessagePack.FormatterResolverExtensions
                .GetFormatterWithVerify<global::System.Collections.Generic.
                    Dictionary<global::PropStreaming.InstanceLookup, global::SaveState.DetectionState>>(formatterResolver)
                .Serialize(ref writer, value.detectedItems, options);
            writer.WriteRaw(GetSpan_foundRecipes());
            
            global::MessagePack.FormatterResolverExtensions
                .GetFormatterWithVerify<global::System.Collections.Generic.List<global::System.String>>(formatterResolver)
                .Serialize(ref writer, value.foundRecipes, options);
        }

        public global::SaveState.VoxelandSaveInfo Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // The entry count comes from the stream, so keys may arrive in any order and a
            // repeated key overwrites the earlier value.
            var length = reader.ReadMapHeader();
            var result = new global::SaveState.VoxelandSaveInfo();

            for (int i = 0; i < length; i++)
            {
                // The raw key bytes are read without allocating a string, and their length picks
                // the branch.
                var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                var keyLength = stringKey.Length;
                
                switch (keyLength)
                {
                    case 9:
                        // Lengths 9, 13, 14 and 17 each hold a single known key, checked byte for
                        // byte against the span minus its prefix byte.
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_chunkData().Slice(1)))
                        {
                            result.chunkData = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveState.VoxelandSaveInfo.ChunkData>>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    case 12:
                    {
                        // scannedItems and foundRecipes are both twelve bytes long. The first
                        // GetKey consumes eight bytes and picks the candidate, and the second
                        // reads the remaining four. The value is read only if both numbers match.
                        // Otherwise the break leads to Skip.
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 5288463387412489075 /* scannedItems */)
                        {
                            if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 1936549236)
                            {
                                result.scannedItems = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::PropStreaming.InstanceLookup>>(formatterResolver).Deserialize(ref reader, options);
                                continue;
                            }
                        }
                        else if (keyValue == 7162221373706039142 /* foundRecipes */)
                        {
                            if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 1936027753)
                            {
                                result.foundRecipes = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::System.String>>(formatterResolver).Deserialize(ref reader, options);
                                continue;
                            }
                        }
                        break;
                    }
                    case 13:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_detectedItems().Slice(1)))
                        {
                            // detectedItems is keyed by InstanceLookup, so reading it also depends
                            // on the resolver supplying a formatter for that key type.
                            result.detectedItems = global::MessagePack.FormatterResolverExtensions
                                .GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<global::PropStreaming.InstanceLookup, global::SaveState.DetectionState>>(formatterResolver)
                                    .Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    case 14:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_destroyedProps().Slice(1)))
                        {
                            result.destroyedProps = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::PropStreaming.InstanceLookup>>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    case 17:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_interactedObjects().Slice(1)))
                        {
                            result.interactedObjects = global::MessagePack.FormatterResolverExtensions
                                .GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<global::System.String, global::SaveState.InteractionState>>
                                    (formatterResolver)
                                        .Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                }

                // Reached only when no branch consumed the value. It discards the value of an
                // unrecognized key so the next iteration starts at a key.
                reader.Skip();
            }

            // Pairs with the DepthStep call made before the header.
            reader.Depth--;
            return result;
        }
    }
}
