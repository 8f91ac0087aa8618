/*
 * Converts QueuedCraftable to and from a MessagePack map keyed by field-name strings. Serialize
 * writes a fixed six-entry map: each key goes out as precomputed raw bytes, followed by its value.
 * The four list fields go through the resolver's list formatter, and the two counters are written
 * as integers. Deserialize reads the map entry by entry. It picks the target field first by key
 * length and then by key content, and skips the value of any key it does not recognise.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using MessagePack;
using MessagePack.Formatters;

namespace MessagePack.Formatters
{
    public sealed class QueuedCraftableFormatter : IMessagePackFormatter<QueuedCraftable>
    {
        /// <summary>
        /// Each GetSpan_ method returns ready-encoded key bytes that Serialize copies verbatim with
        /// WriteRaw; the processedOutput one is also reused by Deserialize for matching.
        /// </summary>
        private static ReadOnlySpan<byte> GetSpan_consumed() => new byte[] { 168, 99, 111, 110, 115, 117, 109, 101, 100 };

        private static ReadOnlySpan<byte> GetSpan_toCraft() => new byte[] { 167, 116, 111, 67, 114, 97, 102, 116 };

        private static ReadOnlySpan<byte> GetSpan_output() => new byte[] { 166, 111, 117, 116, 112, 117, 116 };

        private static ReadOnlySpan<byte> GetSpan_processedOutput() => new byte[] { 175, 112, 114, 111, 99, 101, 115, 115, 101, 100, 79, 117, 116, 112, 117, 116 };

        private static ReadOnlySpan<byte> GetSpan_curIndex() => new byte[] { 168, 99, 117, 114, 73, 110, 100, 101, 120 };

        private static ReadOnlySpan<byte> GetSpan_curCount() => new byte[] { 168, 99, 117, 114, 67, 111, 117, 110, 116 };

        public void Serialize(ref MessagePackWriter writer, QueuedCraftable value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // The header count must equal the number of key/value pairs written below, so adding
            // or removing a field means changing both.
            writer.WriteMapHeader(6);
            writer.WriteRaw(GetSpan_consumed());
            // All four list fields use the resolver's formatter for
            // List<QueuedCraftable.ResCount>, so element encoding is decided there rather than
            // here.
            formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Serialize(ref writer, value.consumed, options);
            writer.WriteRaw(GetSpan_toCraft());
            formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Serialize(ref writer, value.toCraft, options);
            writer.WriteRaw(GetSpan_output());
            formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Serialize(ref writer, value.output, options);
            writer.WriteRaw(GetSpan_processedOutput());
            formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Serialize(ref writer, value.processedOutput, options);
            writer.WriteRaw(GetSpan_curIndex());
            // The counters are written directly as integers and read back with ReadInt32 in
            // Deserialize.
            writer.Write(value.curIndex);
            writer.WriteRaw(GetSpan_curCount());
            writer.Write(value.curCount);
        }

        public QueuedCraftable Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // DepthStep raises the reader's nesting depth against the options' security limit; the
            // Depth-- before returning undoes it for the caller.
            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            int num = reader.ReadMapHeader();
            // Fields whose keys are absent keep what the parameterless constructor gives them, and
            // a key that appears twice overwrites the earlier value.
            QueuedCraftable queuedCraftable = new QueuedCraftable();
            for (int i = 0; i < num; i++)
            {
                // The key's byte length selects the case below, so keys of different lengths are
                // never compared against each other.
                ReadOnlySpan<byte> val = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                int num3 = val.Length;
                switch (num3)
                {
                    case 8:
                        // GetKey turns the 8-byte key into a ulong that is matched against one
                        // constant per known key of that length.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref val))
                        {
                            case 7234308727655788387uL:
                                queuedCraftable.consumed = formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Deserialize(ref reader, options);
                                // continue moves to the next entry; only keys matching no case
                                // fall out of the switch to reach reader.Skip.
                                continue;
                            case 8675450682040546659uL:
                                queuedCraftable.curIndex = reader.ReadInt32();
                                continue;
                            case 8389772276571207011uL:
                                queuedCraftable.curCount = reader.ReadInt32();
                                continue;
                        }
                        break;
                    case 7:
                        if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref val) == 32763666013319028uL)
                        {
                            queuedCraftable.toCraft = formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    case 6:
                        if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref val) == 128047746676079uL)
                        {
                            queuedCraftable.output = formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                    case 15:
                        // This longer key is compared byte by byte instead; Slice(1) drops the
                        // stored span's first byte so it lines up with the key bytes read above.
                        if (val.SequenceEqual(GetSpan_processedOutput().Slice(1)))
                        {
                            queuedCraftable.processedOutput = formatterResolver.GetFormatterWithVerify<List<QueuedCraftable.ResCount>>().Deserialize(ref reader, options);
                            continue;
                        }
                        break;
                }

                // Skipping the unmatched key's value keeps the reader positioned on the next key,
                // so maps with extra entries still decode.
                reader.Skip();
            }

            reader.Depth--;
            return queuedCraftable;
        }
    }
}
