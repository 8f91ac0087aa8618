using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PropStreaming
{
	/// <summary>
	/// Keeps track of the StreamedAudioSources and all their placements
	/// </summary>
	[Serializable]
	public class AudioSourceManager
	{
		StreamedAudioSource[] audioSourcePool = new StreamedAudioSource[0];

		//chunk index goes in, AudioSource instance index out -> used to quickly find and disable all the AudioSource instances when unloading
		Dictionary<int, List<int>> audioSourceChunkIndexLookup = new Dictionary<int, List<int>>();

		//prop instance lookup goes in (chunk ID, typeID, index), AudioSource instance index out -> used to quickly find an individual AudioSource instance when removing a prop
		Dictionary<InstanceLookup, List<int>> audioSourceInstanceLookup = new Dictionary<InstanceLookup, List<int>>();

		//AudioSource instance index goes in, prop instance lookup to remove from audioSourceInstanceLookup when removing
		Dictionary<int, InstanceLookup> audioSourceReverseInstanceLookup = new Dictionary<int, InstanceLookup>();

		//we'll use this to claim indices when we can instantiate stuff, and return them when we despawn an instance
		Stack<int> audioSourceUnusedPoolInstances = new Stack<int>();

		HashSet<int> loadedChunks = new HashSet<int>();

		public StreamedAudioSource audioSourcePrefab;
		Transform audioSourcePoolXfm;


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Init(int audioSourcePoolStartSize)
		{
			audioSourcePoolXfm = new GameObject("Audio Source Pool").transform;

			ExpandAudioSourcePool(audioSourcePoolStartSize);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ExpandAudioSourcePool(int amountToAdd)
		{
			//expand
			int fromCount = audioSourcePool.Length;
			int toCount = fromCount + amountToAdd;
			Array.Resize(ref audioSourcePool, toCount);
			for (int i = fromCount; i < toCount; i++)
			{
				// Every pooled emitter is parented under the pool object created in Init, so Init
				// must run before any expansion.
				StreamedAudioSource newSAS = GameObject.Instantiate(audioSourcePrefab, audioSourcePoolXfm);
				audioSourcePool[i] = newSAS;
				audioSourceUnusedPoolInstances.Push(i);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void LoadChunk(in ChunkData chunkData)
		{
			//if this chunk is already loaded, don't do anything
			if (loadedChunks.Contains(chunkData.chunkIndex)) { return; }
			// The chunk is marked loaded before anything is placed, so a second call for the same
			// chunk places nothing twice.
			loadedChunks.Add(chunkData.chunkIndex);

			//we only want to add a new list if one does not exist in the lookup already
			if (!audioSourceChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
				audioSourceChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());

			//place its own stuff first
			for (int i = 0; i < chunkData.audioSourceData.Length; i++)
			{
				PlaceAudioSource(chunkData.chunkIndex, chunkData.audioSourceData[i]);
			}

			//remove and place props
			PrefabData prefabData;
			for (int p = 0; p < chunkData.prefabData.Count; p++)
			{
				prefabData = chunkData.prefabData[p];
				//skip ones we're supposed to actually
				if (prefabData.shouldSkip) { continue; }

				//if theres stuff to place, place it
				if (PropManager.instance.GetAudioSourceData(prefabData.typeID, out StreamableAudio.AudioSourceData[] propASData))
				{
					for (int i = 0; i < prefabData.totalCount; i++)
					{
						// Only live props get emitters; a prop that is not alive gets none until
						// its chunk is loaded again.
						if (prefabData.propStates[i].isAlive)
						{
							for (int j = 0; j < propASData.Length; j++)
							{
								PlaceAudioSource(prefabData.lookups[i], prefabData.spawnData[i], propASData[j]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Places an AudioSource not linked to any particular instance in the world (one which belongs to the Chunk itself)
		/// </summary>
		/// <param name="audioSourceData"></param>
		private void PlaceAudioSource(int chunkIndex, in StreamableAudio.AudioSourceData audioSourceData)
		{
			//make sure theres enough space
			if (audioSourceUnusedPoolInstances.Count == 0) { ExpandAudioSourcePool(audioSourcePool.Length); }
			// When the stack is empty the pool doubles: a pool of 8 grows to 16, pushing 8 through
			// 15. A pool of zero length cannot grow this way and Pop would throw.
			int poolInstanceIndex = audioSourceUnusedPoolInstances.Pop();

			//add it to the chunk AudioSource instance lookup
			audioSourceChunkIndexLookup[chunkIndex].Add(poolInstanceIndex);

			//handle the actual fmod audio source object
			var sas = audioSourcePool[poolInstanceIndex];
			// The emitter takes the FMOD source from the data, so its position is set on that
			// source right after.
			sas.audioSource = audioSourceData.audioSource;
			sas.transform.position = audioSourceData.offset;
			//set its position is 3D, so that the occlusion raycast starts from it
			sas.audioSource.SetPosition(sas.transform.position);
			//make sure this is enabled
			sas.enabled = true;
			//play
			sas.Execute();
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void PlaceAudioSource(in InstanceLookup lookup, in SpawnData spawnData, in StreamableAudio.AudioSourceData audioSourceData)
		{
			//make sure theres enough space
			if (audioSourceUnusedPoolInstances.Count == 0) { ExpandAudioSourcePool(audioSourcePool.Length); }
			// Prop emitters are filed under the column index converted from the lookup's chunk ID,
			// so UnloadChunk must be called with that same index to free them.
			int poolInstanceIndex = audioSourceUnusedPoolInstances.Pop();

			//add it to the chunk AudioSource instance lookup
			audioSourceChunkIndexLookup[VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID)].Add(poolInstanceIndex);

			//add it to the prop instance lookup
			if (!audioSourceInstanceLookup.ContainsKey(lookup)) 
				audioSourceInstanceLookup.Add(lookup, new List<int>());
			// A prop with several sounds adds several indices to one list, one per entry in its
			// AudioSourceData.
			audioSourceInstanceLookup[lookup].Add(poolInstanceIndex);

			//also add this to the reverse lookup
			audioSourceReverseInstanceLookup.Add(poolInstanceIndex, lookup);

			//handle the actual fmod audio source object
			var sas = audioSourcePool[poolInstanceIndex];
			sas.audioSource = audioSourceData.audioSource;
			// The offset is local to the prop and is moved into world space by the spawn matrix;
			// chunk-owned sounds in the other overload use their offset as a world position
			// directly.
			sas.transform.position = spawnData.matrix.MultiplyPoint3x4(audioSourceData.offset);
			//set its position is 3D, so that the occlusion raycast starts from it
			sas.audioSource.SetPosition(sas.transform.position);
			//make sure this is enabled
			sas.enabled = true;
			//play
			sas.Execute();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void UnloadChunk(in int chunkIndex)
		{
			//if theres nothing here, don't do anything
			loadedChunks.Remove(chunkIndex);
			// loadedChunks is cleared before the early return, so a chunk that never had a lookup
			// entry can still be loaded again later.
			if (!audioSourceChunkIndexLookup.ContainsKey(chunkIndex)) { return; }

			//iterate the lookup
			List<int> audioSourceInstances = audioSourceChunkIndexLookup[chunkIndex];
			int index;
			for (int i = audioSourceInstances.Count - 1; i >= 0; i--)
			{
				index = audioSourceInstances[i];
				//disable and mark this as available
				audioSourcePool[index].enabled = false;
				// Pushing the index back makes the emitter reusable by the next PlaceAudioSource;
				// its chunk entry is cleared below, so it is never returned twice from this list.
				audioSourceUnusedPoolInstances.Push(index);

				//only exists if associated with particular instances
				if (audioSourceReverseInstanceLookup.ContainsKey(index))
				{
					// This drops the whole prop's list, not just this index, so its other emitters
					// in this chunk are released by later passes through the reverse lookup alone.
					audioSourceInstanceLookup.Remove(audioSourceReverseInstanceLookup[index]);
					audioSourceReverseInstanceLookup.Remove(index);
				}
			}

			//clear out the chunk lookup too
			audioSourceInstances.Clear();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RemoveAudioSource(in InstanceLookup lookup)
		{
			//what if there aren't any with this lookup? i.e. an object was removed which didnt have any audio sources at all
			if (!audioSourceInstanceLookup.ContainsKey(lookup)) { return; }

			//iterate the lookup
			List<int> instances = audioSourceInstanceLookup[lookup];
			// Emitters stay in every lookup here, so they are not pushed back to the pool; only
			// UnloadChunk frees them.
			for (int i = instances.Count - 1; i >= 0; i--)
			{
				//disable the relevant AudioSource, but retain its position in the lookups in case it comes back
				//so that we don't have to call GetLookups again for this object
				audioSourcePool[instances[i]].enabled = false;
			}
		}
	}
}
