/*
 * Converts SaveState and its nested CraftingSaveData to and from MessagePack maps keyed by
 * field-name strings. Each Serialize writes a map header with a fixed entry count, then for every
 * field a prebuilt raw key from a GetSpan_ helper followed by the value; non-primitive values go
 * to formatters obtained from the options' resolver. Each Deserialize accepts the entries in any
 * order and identifies a key first by its byte length, then by 8-byte chunks or a direct byte
 * comparison against the same helper spans. It assigns the matching field and skips the value of
 * any key it does not recognize. The GetSpan_ helpers tie the two directions together: a key
 * written by Serialize is read back only if the length cases and chunk constants in Deserialize
 * agree with its bytes.
 */
using System;
using MessagePack;
using MessagePack.Internal;
using System.Collections.Generic;
using System.Buffers;


namespace MessagePack.Formatters
{
	/// <summary>
	/// Writes every SaveState field under a string key and reads them back by key. Reading
	/// tolerates missing, reordered and extra entries.
	/// </summary>
	public sealed class SaveStateFormatter : IMessagePackFormatter<SaveState>
	{

		public void Serialize(ref MessagePackWriter writer, SaveState value, MessagePackSerializerOptions options)
		{
			// A null SaveState becomes a single nil token, which the TryReadNil check in
			// Deserialize turns back into null.
			if (value == null)
			{
				writer.WriteNil();
				return;
			}

			// The resolver is fetched once and reused for every nested value below.
			IFormatterResolver formatterResolver = options.Resolver;
			// The count must equal the number of key/value pairs written below, which is 25. If a
			// field is added without raising it, a reader consumes the wrong number of pairs and
			// misreads everything after them.
			writer.WriteMapHeader(25);
			// WriteRaw copies the key bytes unchanged, header byte included, so each span must
			// already be a complete encoded string; the value is written directly after it.
			writer.WriteRaw(SaveStateFormatter.GetSpan_voxeland());
			// GetFormatterWithVerify throws when the resolver has no formatter for the type, so
			// every nested type here must be resolvable before a save can be written.
			formatterResolver.GetFormatterWithVerify<SaveState.VoxelandSaveInfo>().Serialize(ref writer, value.voxeland, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_playerSaves());
			formatterResolver.GetFormatterWithVerify<List<SaveState.PlayerSaveInfo>>().Serialize(ref writer, value.playerSaves, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_questTracking());
			formatterResolver.GetFormatterWithVerify<SaveState.QuestTrackingSaveInfo>().Serialize(ref writer, value.questTracking, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_discoveredDatabankEntries());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.discoveredDatabankEntries, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_readDatabankEntries());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.readDatabankEntries, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_logEntryTimeStamps());
			formatterResolver.GetFormatterWithVerify<List<SerializableVector3Int>>().Serialize(ref writer, value.logEntryTimeStamps, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_queuedDialogue());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.queuedDialogue, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_acknowledgedLogEntries());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.acknowledgedLogEntries, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_acknowledgedUnlocks());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.acknowledgedUnlocks, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_acknowledgedQuestTasks());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.acknowledgedQuestTasks, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_pinnedQuestTasks());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.pinnedQuestTasks, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_storedQuestTasks());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.storedQuestTasks, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_shownQuestTasks());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.shownQuestTasks, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_keyItems());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.keyItems, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_omniseekerDiscoveredFrequencies());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.omniseekerDiscoveredFrequencies, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_mainReceiverQueuedMessages());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.mainReceiverQueuedMessages, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_recipeDefaults());
			formatterResolver.GetFormatterWithVerify<List<SerializableVector3Int>>().Serialize(ref writer, value.recipeDefaults, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_techTree());
			formatterResolver.GetFormatterWithVerify<SaveState.TechTreeSaveInfo>().Serialize(ref writer, value.techTree, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_buildings());
			formatterResolver.GetFormatterWithVerify<List<SaveState.BuildableSaveData>>().Serialize(ref writer, value.buildings, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_gameModeSettings());
			formatterResolver.GetFormatterWithVerify<List<SaveState.GameModeSettingSaveInfo>>().Serialize(ref writer, value.gameModeSettings, options);
			// Integer fields are written directly with writer.Write instead of going through a
			// resolver formatter.
			writer.WriteRaw(SaveStateFormatter.GetSpan_levelSeed());
			writer.Write(value.levelSeed);
			writer.WriteRaw(SaveStateFormatter.GetSpan_levelName());
			// The string goes through the resolver like the collections, so the string formatter
			// decides how it is encoded.
			formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.levelName, options);
			writer.WriteRaw(SaveStateFormatter.GetSpan_machineIndexNum());
			writer.Write(value.machineIndexNum);
			writer.WriteRaw(SaveStateFormatter.GetSpan_startTick());
			writer.Write(value.startTick);
			writer.WriteRaw(SaveStateFormatter.GetSpan_quickAccessIndex());
			writer.Write(value.quickAccessIndex);
		}

		public SaveState Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
		{
			// A nil token ends the call before DepthStep, so no matching depth decrement is needed
			// on this path.
			if (reader.TryReadNil())
			{
				return null;
			}

			// DepthStep raises the reader's nesting depth and checks it against the security
			// options' limit. The decrement before the return undoes it.
			options.Security.DepthStep(ref reader);
			IFormatterResolver formatterResolver = options.Resolver;
			// The entry count comes from the data rather than from the 25 the writer uses, so maps
			// with fewer or extra entries still parse.
			int num = reader.ReadMapHeader();
			// Any field whose key is absent from the map keeps whatever value the SaveState
			// constructor gives it. A key repeated in the data is assigned twice, and the later
			// value wins.
			SaveState saveState = new SaveState();
            for (int i = 0; i < num; i++)
			{
				// ReadStringSpan returns only the key's UTF-8 payload, without the header byte
				// that the GetSpan_ arrays start with. This is why every comparison below slices
				// that byte off.
				ReadOnlySpan<byte> span = CodeGenHelpers.ReadStringSpan(ref reader);
				int num2 = span.Length;
				// Switching on payload length narrows the candidates first. The cases are one less
				// than the helper array sizes, so the 9-byte voxeland array is matched under case
				// 8.
				switch (num2)
				{
				case 8:
				{
					// GetKey packs up to the first 8 bytes of the span into a ulong and advances
					// the span past them. For an 8-byte key, one call therefore covers the whole
					// name.
					ulong key = AutomataKeyGen.GetKey(ref span);
					if (key == 7236828769417719670uL)
					{
						saveState.voxeland = formatterResolver.GetFormatterWithVerify<SaveState.VoxelandSaveInfo>().Deserialize(ref reader, options);
						continue;
					}
					if (key == 7306371677332661620uL)
					{
						saveState.techTree = formatterResolver.GetFormatterWithVerify<SaveState.TechTreeSaveInfo>().Deserialize(ref reader, options);
						continue;
					}
					if (key == 8317415636946478443uL)
					{
						saveState.keyItems = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					// Leaving the switch with break, rather than continue, falls through to
					// reader.Skip so the unmatched value is discarded.
					break;
				}
				case 9:
				{
					// A 9-byte key leaves exactly one byte after GetKey consumes eight. Each
					// branch below first matches the chunk and then checks that last byte through
					// span[0].
					ulong key = AutomataKeyGen.GetKey(ref span);
					if (key == 7163349541421413491uL)
					{
						// After GetKey, span[0] is the ninth byte of the key. A first chunk that
						// matches with a different last byte still falls to the skip.
						if (span[0] == 107)
						{
							saveState.startTick = reader.ReadInt32();
							continue;
						}
					}
					else if (key == 7306337695502329196uL)
					{
						if (span[0] == 100)
						{
							saveState.levelSeed = reader.ReadInt32();
							continue;
						}
					}
					else if (key == 7453010313381246306uL)
					{
						if (span[0] == 115)
						{
							saveState.buildings = formatterResolver.GetFormatterWithVerify<List<SaveState.BuildableSaveData>>().Deserialize(ref reader, options);
							continue;
						}
					}
					else if (key == 7881667050340771180uL)
					{
						if (span[0] == 101)
						{
							saveState.levelName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
							continue;
						}
					}
					// This break is reached when no chunk matched or a last-byte check failed.
					break;
				}
				case 11:
					// Slice(1) removes the header byte so that only payloads are compared: the
					// 12-byte helper array yields the 11 bytes this case expects.
					if (span.SequenceEqual(SaveStateFormatter.GetSpan_playerSaves().Slice(1)))
					{
						saveState.playerSaves = formatterResolver.GetFormatterWithVerify<List<SaveState.PlayerSaveInfo>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 13:
					if (span.SequenceEqual(SaveStateFormatter.GetSpan_questTracking().Slice(1)))
					{
						saveState.questTracking = formatterResolver.GetFormatterWithVerify<SaveState.QuestTrackingSaveInfo>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 14:
				{
					// A 14-byte key is read as one full 8-byte chunk followed by a second GetKey
					// covering the remaining 6 bytes.
					ulong key = AutomataKeyGen.GetKey(ref span);
					if (key != 7297068829725910386uL)
					{
						// Both chunks must match. A matching first chunk with a different tail
						// still breaks out and the value is skipped.
						if (key == 7585298059322815857uL && AutomataKeyGen.GetKey(ref span) == 111554920934497uL)
						{
							saveState.queuedDialogue = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					else if (AutomataKeyGen.GetKey(ref span) == 126943873032550uL)
					{
						saveState.recipeDefaults = formatterResolver.GetFormatterWithVerify<List<SerializableVector3Int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				}
				case 15:
				{
					ulong key = AutomataKeyGen.GetKey(ref span);
					// A 15-byte key splits into 8 bytes and then the remaining 7, which the second
					// GetKey packs into the smaller constants compared here.
					if (key != 5288754736418480493uL)
					{
						if (key == 7310839104997910643uL && AutomataKeyGen.GetKey(ref span) == 32487765620061299uL)
						{
							saveState.shownQuestTasks = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					else if (AutomataKeyGen.GetKey(ref span) == 30809752349271150uL)
					{
						// This field is read as an unsigned 32-bit value, unlike the signed Int32
						// reads used for the other integer fields.
						saveState.machineIndexNum = reader.ReadUInt32();
						continue;
					}
					break;
				}
				case 16:
				{
					// A 16-byte key is two full 8-byte chunks. The first chunk chooses the branch,
					// and the second must then match.
					ulong key = AutomataKeyGen.GetKey(ref span);
					if (key == 7161639761934382449uL)
					{
						if (AutomataKeyGen.GetKey(ref span) == 8675450682040611685uL)
						{
							saveState.quickAccessIndex = reader.ReadInt32();
							continue;
						}
					}
					else if (key == 7306086873706619239uL)
					{
						// The first chunk selects this branch, and the second must match as well
						// before the list formatter runs.
						if (AutomataKeyGen.GetKey(ref span) == 8315736636167316819uL)
						{
							saveState.gameModeSettings = formatterResolver.GetFormatterWithVerify<List<SaveState.GameModeSettingSaveInfo>>().Deserialize(ref reader, options);
							continue;
						}
					}
					else if (key == 8453648362358335856uL)
					{
						// This branch and the next expect the same second chunk, so only their
						// first chunks tell the two keys apart.
						if (AutomataKeyGen.GetKey(ref span) == 8316867998735692645uL)
						{
							saveState.pinnedQuestTasks = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					else if (key == 8453648362425513075uL)
					{
						if (AutomataKeyGen.GetKey(ref span) == 8316867998735692645uL)
						{
							saveState.storedQuestTasks = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					break;
				}
				case 18:
					if (span.SequenceEqual(SaveStateFormatter.GetSpan_logEntryTimeStamps().Slice(1)))
					{
						saveState.logEntryTimeStamps = formatterResolver.GetFormatterWithVerify<List<SerializableVector3Int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 19:
				{
					ulong key = AutomataKeyGen.GetKey(ref span);
					// A 19-byte key leaves 11 bytes after the first chunk. Slice(9) on the 20-byte
					// helper array drops the header byte plus the 8 bytes already matched, which
					// also leaves 11.
					if (key == 7022344665347220850uL)
					{
						if (span.SequenceEqual(SaveStateFormatter.GetSpan_readDatabankEntries().Slice(9)))
						{
							saveState.readDatabankEntries = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					else if (key == 7308347615793079137uL)
					{
						// The first-chunk constant here is the same one that opens both 22-byte
						// keys below, so these keys share their first 8 bytes.
						if (span.SequenceEqual(SaveStateFormatter.GetSpan_acknowledgedUnlocks().Slice(9)))
						{
							saveState.acknowledgedUnlocks = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					break;
				}
				case 22:
				{
					// Both 22-byte keys begin with the same 8-byte chunk, so it is checked once up
					// front and any other prefix is skipped at once.
					if (AutomataKeyGen.GetKey(ref span) != 7308347615793079137uL)
					{
						break;
					}
					// The second chunk tells the two 22-byte keys apart, and a third GetKey then
					// checks the remaining 6 bytes.
					ulong key = AutomataKeyGen.GetKey(ref span);
					if (key == 5001088285110789988uL)
					{
						if (AutomataKeyGen.GetKey(ref span) == 126879397999726uL)
						{
							saveState.acknowledgedLogEntries = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					else if (key == 8315181279446656868uL)
					{
						// All three chunks must match in order. A mismatch at any step leads to
						// the skip.
						if (AutomataKeyGen.GetKey(ref span) == 126905334453364uL)
						{
							saveState.acknowledgedQuestTasks = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
							continue;
						}
					}
					break;
				}
				case 25:
					// The 26-byte helper minus its header byte gives the 25-byte payload this case
					// compares against.
					if (span.SequenceEqual(SaveStateFormatter.GetSpan_discoveredDatabankEntries().Slice(1)))
					{
						saveState.discoveredDatabankEntries = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 26:
					// The comparison is a full byte compare of the 26-byte payload, since this is
					// the only known key of that length.
					if (span.SequenceEqual(SaveStateFormatter.GetSpan_mainReceiverQueuedMessages().Slice(1)))
					{
						saveState.mainReceiverQueuedMessages = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 31:
					// This is the longest key: its 32-byte helper array holds 31 payload bytes
					// plus the header byte.
					if (span.SequenceEqual(SaveStateFormatter.GetSpan_omniseekerDiscoveredFrequencies().Slice(1)))
					{
						saveState.omniseekerDiscoveredFrequencies = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				}
				// This line is reached only through a break: an unknown length, or a known length
				// whose bytes did not match. Skip discards the whole value, nested content
				// included, so the next iteration starts on a key.
				reader.Skip();
			}
			// Balances the DepthStep above so that sibling values read after this map are measured
			// from the correct depth.
			reader.Depth--;
			return saveState;
		}
		/// <summary>
		/// Each helper returns a header byte followed by the key bytes. Serialize writes the full
		/// array; Deserialize compares only slices of it. Renaming a key means changing its switch
		/// length and any GetKey constants that cover its bytes.
		/// </summary>
		static ReadOnlySpan<byte> GetSpan_voxeland() { return new byte[9] { 168, 118, 111, 120, 101, 108, 97, 110, 100 }; }
		static ReadOnlySpan<byte> GetSpan_playerSaves() { return new byte[12] { 171, 112, 108, 97, 121, 101, 114, 83, 97, 118, 101, 115 }; }
		static ReadOnlySpan<byte> GetSpan_questTracking() { return new byte[14] { 173, 113, 117, 101, 115, 116, 84, 114, 97, 99, 107, 105, 110, 103 }; }
		static ReadOnlySpan<byte> GetSpan_discoveredDatabankEntries() { return new byte[26] { 185, 100, 105, 115, 99, 111, 118, 101, 114, 101, 100, 68, 97, 116, 97, 98, 97, 110, 107, 69, 110, 116, 114, 105, 101, 115 }; }
		static ReadOnlySpan<byte> GetSpan_readDatabankEntries() { return new byte[20] { 179, 114, 101, 97, 100, 68, 97, 116, 97, 98, 97, 110, 107, 69, 110, 116, 114, 105, 101, 115 }; }
		static ReadOnlySpan<byte> GetSpan_logEntryTimeStamps() { return new byte[19] { 178, 108, 111, 103, 69, 110, 116, 114, 121, 84, 105, 109, 101, 83, 116, 97, 109, 112, 115 }; }
		static ReadOnlySpan<byte> GetSpan_queuedDialogue() { return new byte[15] { 174, 113, 117, 101, 117, 101, 100, 68, 105, 97, 108, 111, 103, 117, 101 }; }
		static ReadOnlySpan<byte> GetSpan_acknowledgedLogEntries() { return new byte[23] { 182, 97, 99, 107, 110, 111, 119, 108, 101, 100, 103, 101, 100, 76, 111, 103, 69, 110, 116, 114, 105, 101, 115 }; }
		static ReadOnlySpan<byte> GetSpan_acknowledgedUnlocks() { return new byte[20] { 179, 97, 99, 107, 110, 111, 119, 108, 101, 100, 103, 101, 100, 85, 110, 108, 111, 99, 107, 115 }; }
		static ReadOnlySpan<byte> GetSpan_acknowledgedQuestTasks() { return new byte[23] { 182, 97, 99, 107, 110, 111, 119, 108, 101, 100, 103, 101, 100, 81, 117, 101, 115, 116, 84, 97, 115, 107, 115 }; }
		static ReadOnlySpan<byte> GetSpan_pinnedQuestTasks() { return new byte[17] { 176, 112, 105, 110, 110, 101, 100, 81, 117, 101, 115, 116, 84, 97, 115, 107, 115 }; }
		static ReadOnlySpan<byte> GetSpan_storedQuestTasks() { return new byte[17] { 176, 115, 116, 111, 114, 101, 100, 81, 117, 101, 115, 116, 84, 97, 115, 107, 115 }; }
		static ReadOnlySpan<byte> GetSpan_shownQuestTasks() { return new byte[16] { 175, 115, 104, 111, 119, 110, 81, 117, 101, 115, 116, 84, 97, 115, 107, 115 }; }
		static ReadOnlySpan<byte> GetSpan_keyItems() { return new byte[9] { 168, 107, 101, 121, 73, 116, 101, 109, 115 }; }
		static ReadOnlySpan<byte> GetSpan_omniseekerDiscoveredFrequencies() { return new byte[32] { 191, 111, 109, 110, 105, 115, 101, 101, 107, 101, 114, 68, 105, 115, 99, 111, 118, 101, 114, 101, 100, 70, 114, 101, 113, 117, 101, 110, 99, 105, 101, 115 }; }
		static ReadOnlySpan<byte> GetSpan_mainReceiverQueuedMessages() { return new byte[27] { 186, 109, 97, 105, 110, 82, 101, 99, 101, 105, 118, 101, 114, 81, 117, 101, 117, 101, 100, 77, 101, 115, 115, 97, 103, 101, 115 }; }
		static ReadOnlySpan<byte> GetSpan_recipeDefaults() { return new byte[15] { 174, 114, 101, 99, 105, 112, 101, 68, 101, 102, 97, 117, 108, 116, 115 }; }
		static ReadOnlySpan<byte> GetSpan_techTree() { return new byte[9] { 168, 116, 101, 99, 104, 84, 114, 101, 101 }; }
		static ReadOnlySpan<byte> GetSpan_buildings() { return new byte[10] { 169, 98, 117, 105, 108, 100, 105, 110, 103, 115 }; }
		static ReadOnlySpan<byte> GetSpan_gameModeSettings() { return new byte[17] { 176, 103, 97, 109, 101, 77, 111, 100, 101, 83, 101, 116, 116, 105, 110, 103, 115 }; }
		static ReadOnlySpan<byte> GetSpan_levelSeed() { return new byte[10] { 169, 108, 101, 118, 101, 108, 83, 101, 101, 100 }; }
		static ReadOnlySpan<byte> GetSpan_levelName() { return new byte[10] { 169, 108, 101, 118, 101, 108, 78, 97, 109, 101 }; }
		static ReadOnlySpan<byte> GetSpan_machineIndexNum() { return new byte[16] { 175, 109, 97, 99, 104, 105, 110, 101, 73, 110, 100, 101, 120, 78, 117, 109 }; }
		static ReadOnlySpan<byte> GetSpan_startTick() { return new byte[10] { 169, 115, 116, 97, 114, 116, 84, 105, 99, 107 }; }
		static ReadOnlySpan<byte> GetSpan_quickAccessIndex() { return new byte[17] { 176, 113, 117, 105, 99, 107, 65, 99, 99, 101, 115, 115, 73, 110, 100, 101, 120 }; }
	}

	/// <summary>
	/// Applies the same key-by-name scheme to CraftingSaveData, with five list fields and no
	/// integer or nested-object fields.
	/// </summary>
	public sealed class SaveState_CraftingSaveDataFormatter : IMessagePackFormatter<SaveState.CraftingSaveData>
	{

		public void Serialize(ref MessagePackWriter writer, SaveState.CraftingSaveData value, MessagePackSerializerOptions options)
		{
			// Null is written as nil, and Deserialize returns null when it reads nil.
			if (value == null)
			{
				writer.WriteNil();
				return;
			}

			IFormatterResolver formatterResolver = options.Resolver;
			// The count must stay equal to the five key/value pairs written below.
			writer.WriteMapHeader(5);
			writer.WriteRaw(SaveState_CraftingSaveDataFormatter.GetSpan_craftData());
			// The element list goes through the resolver, so QueuedCraftable must have a
			// registered formatter or this call throws.
			formatterResolver.GetFormatterWithVerify<List<QueuedCraftable>>().Serialize(ref writer, value.craftData, options);
			writer.WriteRaw(SaveState_CraftingSaveDataFormatter.GetSpan_expectedReturns());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.expectedReturns, options);
			writer.WriteRaw(SaveState_CraftingSaveDataFormatter.GetSpan_onCancel());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.onCancel, options);
			writer.WriteRaw(SaveState_CraftingSaveDataFormatter.GetSpan_craftedUniques());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.craftedUniques, options);
			writer.WriteRaw(SaveState_CraftingSaveDataFormatter.GetSpan_discoveredRecipes());
			formatterResolver.GetFormatterWithVerify<List<int>>().Serialize(ref writer, value.discoveredRecipes, options);
		}

		public SaveState.CraftingSaveData Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
		{
			if (reader.TryReadNil())
			{
				return null;
			}

			// Raises the nesting depth and checks it against the security limit; the decrement at
			// the end of the method restores it.
			options.Security.DepthStep(ref reader);
			IFormatterResolver formatterResolver = options.Resolver;
			// The entry count is taken from the data, so maps with missing or extra entries still
			// parse, and unset fields keep their constructor values.
			int num = reader.ReadMapHeader();
			SaveState.CraftingSaveData craftingSaveData = new SaveState.CraftingSaveData();
			for (int i = 0; i < num; i++)
			{
				// The returned payload excludes the header byte, which is why the comparisons
				// below use Slice(1).
				ReadOnlySpan<byte> span = CodeGenHelpers.ReadStringSpan(ref reader);
				int num2 = span.Length;
				switch (num2)
				{
				case 8:
					// An 8-byte key fits in a single GetKey chunk, so one ulong comparison
					// identifies it.
					if (AutomataKeyGen.GetKey(ref span) == 7810758454473354863uL)
					{
						craftingSaveData.onCancel = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 9:
					// The other keys have unique lengths, so after the length check one direct
					// byte comparison against the sliced helper is enough.
					if (span.SequenceEqual(SaveState_CraftingSaveDataFormatter.GetSpan_craftData().Slice(1)))
					{
						craftingSaveData.craftData = formatterResolver.GetFormatterWithVerify<List<QueuedCraftable>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 14:
					if (span.SequenceEqual(SaveState_CraftingSaveDataFormatter.GetSpan_craftedUniques().Slice(1)))
					{
						craftingSaveData.craftedUniques = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 15:
					if (span.SequenceEqual(SaveState_CraftingSaveDataFormatter.GetSpan_expectedReturns().Slice(1)))
					{
						craftingSaveData.expectedReturns = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				case 17:
					if (span.SequenceEqual(SaveState_CraftingSaveDataFormatter.GetSpan_discoveredRecipes().Slice(1)))
					{
						craftingSaveData.discoveredRecipes = formatterResolver.GetFormatterWithVerify<List<int>>().Deserialize(ref reader, options);
						continue;
					}
					break;
				}
				// Unrecognized keys and keys of a known length whose bytes differ both end here,
				// and their values are skipped whole.
				reader.Skip();
			}
			// Balances the DepthStep taken after the nil check.
			reader.Depth--;
			return craftingSaveData;
		}
		/// <summary>
		/// As with SaveState, each array is a header byte plus the key bytes. The switch cases in
		/// Deserialize rely on these lengths minus one.
		/// </summary>
		static ReadOnlySpan<byte> GetSpan_craftData() { return new byte[10] { 169, 99, 114, 97, 102, 116, 68, 97, 116, 97 }; }
		static ReadOnlySpan<byte> GetSpan_expectedReturns() { return new byte[16] { 175, 101, 120, 112, 101, 99, 116, 101, 100, 82, 101, 116, 117, 114, 110, 115 }; }
		static ReadOnlySpan<byte> GetSpan_onCancel() { return new byte[9] { 168, 111, 110, 67, 97, 110, 99, 101, 108 }; }
		static ReadOnlySpan<byte> GetSpan_craftedUniques() { return new byte[15] { 174, 99, 114, 97, 102, 116, 101, 100, 85, 110, 105, 113, 117, 101, 115 }; }
		static ReadOnlySpan<byte> GetSpan_discoveredRecipes() { return new byte[18] { 177, 100, 105, 115, 99, 111, 118, 101, 114, 101, 100, 82, 101, 99, 105, 112, 101, 115 }; }
	}
}
