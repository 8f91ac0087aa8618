/*
 * Converts a SaveState.PlayerSaveInfo to and from a MessagePack map keyed by member name, so its
 * eight members travel as name/value pairs rather than by position. Serialize writes each key from
 * a precomputed byte span and hands each value to the formatter that the options' resolver
 * supplies for its type. Deserialize accepts keys in any order, narrows each by length, then
 * confirms it by a packed integer or a byte comparison before assigning the decoded value to a new
 * object. Both directions use the same span helpers, so the keys Serialize writes are the keys
 * Deserialize expects.
 */
namespace MessagePack.Formatters
{
    using global::MessagePack;
    
    /// <summary>
    /// Holds no fields, so calls share no state.
    /// </summary>
    public sealed class SaveState_PlayerSaveInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveState.PlayerSaveInfo>
    {
        /// <summary>
        /// Each helper returns a key that is already encoded as a MessagePack string, header byte
        /// included, so Serialize can copy it with WriteRaw. Deserialize uses the same spans with
        /// the first byte sliced off.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_id() { return new byte[3] {162, 105, 100}; }
        static global::System.ReadOnlySpan<byte> GetSpan_playerPos() { return new byte[10] {169, 112, 108, 97, 121, 101, 114, 80, 111, 115}; }
        static global::System.ReadOnlySpan<byte> GetSpan_playerCamEuler() { return new byte[15] {174, 112, 108, 97, 121, 101, 114, 67, 97, 109, 69, 117, 108, 101, 114}; }
        static global::System.ReadOnlySpan<byte> GetSpan_autoEquippedResources() { return new byte[22] {181, 97, 117, 116, 111, 69, 113, 117, 105, 112, 112, 101, 100, 82, 101, 115, 111, 117, 114, 99, 101, 115}; }
        static global::System.ReadOnlySpan<byte> GetSpan_inventory() { return new byte[10] {169, 105, 110, 118, 101, 110, 116, 111, 114, 121}; }
        static global::System.ReadOnlySpan<byte> GetSpan_crafting() { return new byte[9] {168, 99, 114, 97, 102, 116, 105, 110, 103}; }
        static global::System.ReadOnlySpan<byte> GetSpan_toolbar() { return new byte[8] {167, 116, 111, 111, 108, 98, 97, 114}; }
        static global::System.ReadOnlySpan<byte> GetSpan_interactablesRemoved() { return new byte[21] {180, 105, 110, 116, 101, 114, 97, 99, 116, 97, 98, 108, 101, 115, 82, 101, 109, 111, 118, 101, 100}; }

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::SaveState.PlayerSaveInfo value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A null value becomes nil instead of a map, which Deserialize turns back into null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // The count of 8 must equal the number of key/value pairs written below. Adding or
            // removing a member means changing both, or readers will misparse the stream.
            writer.WriteMapHeader(8);
            writer.WriteRaw(GetSpan_id());
            // Each value's encoding is left to the resolver's formatter for its declared type.
            // GetFormatterWithVerify throws if the resolver has none.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.id, options);
            writer.WriteRaw(GetSpan_playerPos());
            formatterResolver.GetFormatterWithVerify<global::SerializableVector3>().Serialize(ref writer, value.playerPos, options);
            writer.WriteRaw(GetSpan_playerCamEuler());
            formatterResolver.GetFormatterWithVerify<global::SerializableVector3>().Serialize(ref writer, value.playerCamEuler, options);
            writer.WriteRaw(GetSpan_autoEquippedResources());
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.autoEquippedResources, options);
            writer.WriteRaw(GetSpan_inventory());
            formatterResolver.GetFormatterWithVerify<global::SaveState.InventorySaveInfo>().Serialize(ref writer, value.inventory, options);
            writer.WriteRaw(GetSpan_crafting());
            formatterResolver.GetFormatterWithVerify<global::SaveState.CraftingSaveData>().Serialize(ref writer, value.crafting, options);
            writer.WriteRaw(GetSpan_toolbar());
            formatterResolver.GetFormatterWithVerify<global::SaveState.ToolbarSettingsData>().Serialize(ref writer, value.toolbar, options);
            writer.WriteRaw(GetSpan_interactablesRemoved());
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.interactablesRemoved, options);
        }

        public global::SaveState.PlayerSaveInfo Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // DepthStep raises the reader's nesting depth and enforces the security limit before
            // any nested formatter runs.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            // Members missing from the map keep whatever the parameterless constructor gives them.
            var ____result = new global::SaveState.PlayerSaveInfo();

            // Each iteration reads one key, then either deserializes its value or skips it. If a
            // key repeats, the later value overwrites the earlier one.
            for (int i = 0; i < length; i++)
            {
                // The key is read as raw UTF-8 bytes without building a string.
                var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                // Lengths 2, 7, 8, 14, 20 and 21 each match one member, and 9 matches two.
                switch (stringKey.Length)
                {
                    case 2:
                        // GetKey packs up to eight leading bytes into a ulong, so one integer
                        // comparison tests a whole short key.
                        if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 25705UL)
                        {
                            ____result.id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                            continue;
                        }

                        break;
                    case 9:
                        {
                            var key = global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                            // Nine bytes exceed one packed ulong. GetKey consumes the first eight,
                            // so stringKey[0] is the ninth byte, and both parts must match.
                            if (key == 8021036716500544624UL && stringKey[0] == (byte)115)
                            {
                                ____result.playerPos = formatterResolver.GetFormatterWithVerify<global::SerializableVector3>().Deserialize(ref reader, options);
                                continue;
                            }

                            if (key == 8245937460236152425UL && stringKey[0] == (byte)121)
                            {
                                ____result.inventory = formatterResolver.GetFormatterWithVerify<global::SaveState.InventorySaveInfo>().Deserialize(ref reader, options);
                                continue;
                            }

                            break;
                        }

                    case 14:
                        // Slice(1) drops the stored header byte so the remainder has the same
                        // 14-byte length as the raw key read. SequenceEqual then compares the two
                        // byte by byte.
                        if (global::System.MemoryExtensions.SequenceEqual<byte>(stringKey, GetSpan_playerCamEuler().Slice(1)))
                        {
                            ____result.playerCamEuler = formatterResolver.GetFormatterWithVerify<global::SerializableVector3>().Deserialize(ref reader, options);
                            continue;
                        }

                        break;
                    case 21:
                        if (global::System.MemoryExtensions.SequenceEqual<byte>(stringKey, GetSpan_autoEquippedResources().Slice(1)))
                        {
                            ____result.autoEquippedResources = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                            continue;
                        }

                        break;
                    case 8:
                        if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 7453010381999534691UL)
                        {
                            ____result.crafting = formatterResolver.GetFormatterWithVerify<global::SaveState.CraftingSaveData>().Deserialize(ref reader, options);
                            continue;
                        }

                        break;
                    case 7:
                        if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 32195222698946420UL)
                        {
                            ____result.toolbar = formatterResolver.GetFormatterWithVerify<global::SaveState.ToolbarSettingsData>().Deserialize(ref reader, options);
                            continue;
                        }

                        break;
                    case 20:
                        if (global::System.MemoryExtensions.SequenceEqual<byte>(stringKey, GetSpan_interactablesRemoved().Slice(1)))
                        {
                            ____result.interactablesRemoved = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                            continue;
                        }

                        break;
                }

                // Reached for any key whose length or content matched no member. Skip consumes
                // that entry's value, so the next iteration starts at a key and unknown members
                // are ignored rather than causing a failure.
                reader.Skip();
            }

            // Undoes the DepthStep increment for this level before returning the filled object.
            reader.Depth--;
            return ____result;
        }
    }
}
