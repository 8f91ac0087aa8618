/*
 * Writes SaveState.ToolbarSettingsData as a string-keyed map of eight entries and reads it back by
 * key. The entries are the toolbar selection indices, the toolbar list and several flags.
 * Deserialize branches on key length. Most lengths hold one known key and are checked byte for
 * byte. Lengths 8 and 22 use numbers built from the key bytes, and because two keys share length
 * 22, that branch finishes with a byte compare on the remainder. Unknown keys are skipped, absent
 * ones keep the values of a new object, and null round-trips as nil.
 */
using System;
using MessagePack;

namespace MessagePack.Formatters
{
    using global::System.Buffers;
    using global::MessagePack;

    
    public sealed class SaveState_ToolbarSettingsDataFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.ToolbarSettingsData>
    {

        /// <summary>
        /// Each span is a prefix byte plus the key bytes, as the 1 + n sizes show. Serialize writes
        /// it raw. Deserialize slices off the prefix, or the prefix and the first eight key bytes,
        /// before comparing.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_selectedToolbar() { return new byte[1 + 15] { 175, 115, 101, 108, 101, 99, 116, 101, 100, 84, 111, 111, 108, 98, 97, 114 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_secondaryToolbar() { return new byte[1 + 16] { 176, 115, 101, 99, 111, 110, 100, 97, 114, 121, 84, 111, 111, 108, 98, 97, 114 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_selectedToolbarSlot() { return new byte[1 + 19] { 179, 115, 101, 108, 101, 99, 116, 101, 100, 84, 111, 111, 108, 98, 97, 114, 83, 108, 111, 116 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_primaryToolbarSelected() { return new byte[1 + 22] { 182, 112, 114, 105, 109, 97, 114, 121, 84, 111, 111, 108, 98, 97, 114, 83, 101, 108, 101, 99, 116, 101, 100 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_toolbars() { return new byte[1 + 8] { 168, 116, 111, 111, 108, 98, 97, 114, 115 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_stowedItem() { return new byte[1 + 10] { 170, 115, 116, 111, 119, 101, 100, 73, 116, 101, 109 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_primaryToolbarLocked() { return new byte[1 + 20] { 180, 112, 114, 105, 109, 97, 114, 121, 84, 111, 111, 108, 98, 97, 114, 76, 111, 99, 107, 101, 100 }; }
        static global::System.ReadOnlySpan<byte> GetSpan_secondaryToolbarLocked() { return new byte[1 + 22] { 182, 115, 101, 99, 111, 110, 100, 97, 114, 121, 84, 111, 111, 108, 98, 97, 114, 76, 111, 99, 107, 101, 100 }; }

        public void Serialize(ref MessagePackWriter writer, global::SaveState.ToolbarSettingsData value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // The count must equal the eight key/value pairs written below.
            writer.WriteMapHeader(8);
            writer.WriteRaw(GetSpan_selectedToolbar());
            writer.Write(value.selectedToolbar);
            writer.WriteRaw(GetSpan_secondaryToolbar());
            writer.Write(value.secondaryToolbar);
            writer.WriteRaw(GetSpan_selectedToolbarSlot());
            writer.Write(value.selectedToolbarSlot);
            writer.WriteRaw(GetSpan_primaryToolbarSelected());
            writer.Write(value.primaryToolbarSelected);
            writer.WriteRaw(GetSpan_toolbars());
            // The toolbar list goes through the resolver's formatter for a List of
            // ToolbarSaveInfo. The other fields use the writer's own overloads.
            global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveState.ToolbarSaveInfo>>(formatterResolver).Serialize(ref writer, value.toolbars, options);
            writer.WriteRaw(GetSpan_stowedItem());
            writer.Write(value.stowedItem);
            writer.WriteRaw(GetSpan_primaryToolbarLocked());
            writer.Write(value.primaryToolbarLocked);
            writer.WriteRaw(GetSpan_secondaryToolbarLocked());
            writer.Write(value.secondaryToolbarLocked);
        }

        public global::SaveState.ToolbarSettingsData Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            global::MessagePack.IFormatterResolver formatterResolver = options.Resolver;
            // The loop count comes from the stream, so entries may arrive in any order. A repeated
            // key overwrites the earlier value.
            var length = reader.ReadMapHeader();
            var result = new global::SaveState.ToolbarSettingsData();

            for (int i = 0; i < length; i++)
            {
                // The raw key bytes are read without allocating a string, and their length picks
                // the branch.
                var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                var keyLength = stringKey.Length;
                
                switch (keyLength)
                {
                    case 8:
                    {
                        // An eight-byte key fits in the single number GetKey returns, so one
                        // integer compare identifies it.
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 8318818537060659060 /* toolbars */)
                        {
                            result.toolbars = global::MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveState.ToolbarSaveInfo>>(formatterResolver).Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    }
                    case 10:
                        // Lengths 10, 15, 16, 19 and 20 each hold only one known key, so a direct
                        // byte compare against the span, past its prefix byte, is enough.
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_stowedItem().Slice(1)))
                        {
                            result.stowedItem = reader.ReadBoolean();
                            continue;
                        }
                        break;
                    case 15:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_selectedToolbar().Slice(1)))
                        {
                            result.selectedToolbar = reader.ReadInt32();
                            continue;
                        }
                        break;
                    case 16:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_secondaryToolbar().Slice(1)))
                        {
                            result.secondaryToolbar = reader.ReadInt32();
                            continue;
                        }
                        break;
                    case 19:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_selectedToolbarSlot().Slice(1)))
                        {
                            result.selectedToolbarSlot = reader.ReadInt32();
                            continue;
                        }
                        break;
                    case 20:
                        if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_primaryToolbarLocked().Slice(1)))
                        {
                            result.primaryToolbarLocked = reader.ReadBoolean();
                            continue;
                        }
                        break;
                    case 22:
                    {
                        // Two known keys share length 22. GetKey takes the span by reference and
                        // consumes its first eight bytes, so the number picks the candidate. The
                        // remaining fourteen bytes are then compared with the stored span from
                        // index 9, which is past the prefix byte and those eight bytes.
                        var keyValue = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                        if (keyValue == 6087022134140957296 /* primaryToolbarSelected */)
                        {
                            if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_primaryToolbarSelected().Slice(9)))
                            {
                                result.primaryToolbarSelected = reader.ReadBoolean();
                                continue;
                            }
                        }
                        else if (keyValue == 8241979218542683507 /* secondaryToolbarLocked */)
                        {
                            if (global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_secondaryToolbarLocked().Slice(9)))
                            {
                                result.secondaryToolbarLocked = reader.ReadBoolean();
                                continue;
                            }
                        }
                        // Any mismatch reaches Skip, including a matching number with a differing
                        // tail.
                        break;
                    }
                }

                // Discards the value of an unrecognized key so the reader stays aligned on the
                // next pair.
                reader.Skip();
            }

            // Pairs with the DepthStep call made before the header.
            reader.Depth--;
            return result;
        }
    }
}
