/*
 * Tunes a scanner to a frequency and reports how strongly matching ore voxels, props or machines
 * lie in a cone ahead of the player's aim. Separately, it marks frequencies as discovered when the
 * player comes close to a match. Each Refresh runs discovery first, then input and cone seeking if
 * the tool is selected, then starts at most one chunk-scanning coroutine, and finally clears the
 * per-frame chunksInRange set. Both seek paths read a cache of up to 30 per-chunk coordinate
 * tables: chunks not yet cached are queued, and ProcessChunk fills one per run, nearest in-range
 * chunk first. TurnOn must run before seeking, because it computes the cone limit and squared
 * range and builds the frequency sets that discovery and prop and machine scanning use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using PropStreaming;
using UnityEngine;
using UnityEngine.Rendering;
using Voxeland5;

public class PlayerOmniseeker : MonoBehaviour
{
	/// <summary>
	/// Equality and hashing use only frequency, so HashSets of SeekInfo hold at most one entry per
	/// frequency, whatever its seek type or ids.
	/// </summary>
	[Serializable]
	public class SeekInfo : IEquatable<SeekInfo>
	{
		public int frequency;

		public SeekType seekType;

		/// <summary>
		/// Both constructors seed this list with exactly one id. SeekProps checks every entry,
		/// while buildable scanning reads only ids[0].
		/// </summary>
		public List<int> ids = new List<int>();

		public int associatedResId;

		public Sprite sprite;

		/// <summary>
		/// With this overload associatedResId equals uniqueId, and no sprite is set.
		/// </summary>
		public SeekInfo(int frequency, SeekType seekType, int uniqueId)
		{
			this.frequency = frequency;
			this.seekType = seekType;
			ids.Add(uniqueId);
			associatedResId = uniqueId;
			sprite = null;
		}

		public SeekInfo(int frequency, SeekType seekType, int uniqueId, int associatedResId, Sprite sprite)
		{
			this.frequency = frequency;
			this.seekType = seekType;
			ids.Add(uniqueId);
			this.associatedResId = associatedResId;
			this.sprite = sprite;
		}

		public override bool Equals(object obj)
		{
			SeekInfo seekInfo = obj as SeekInfo;
			if (seekInfo != null)
			{
				return Equals(seekInfo);
			}
			return false;
		}

		public bool Equals(SeekInfo other)
		{
			return frequency == other.frequency;
		}

		public override int GetHashCode()
		{
			return frequency;
		}

		public override string ToString()
		{
			return $"{seekType}@{frequency} for res {associatedResId}";
		}
	}

	/// <summary>
	/// Value type: a copy shares the dictionaries with the cached element, but changes to
	/// chunkIndex or lastCached stay in the copy until it is written back into cachedChunkData.
	/// </summary>
	public struct ChunkCacheSeekData
	{
		public int chunkIndex;

		/// <summary>
		/// Set to Time.frameCount when ProcessChunk finishes. Slots whose scan never finished keep
		/// the default 0, so eviction picks them before any finished slot.
		/// </summary>
		public int lastCached;

		/// <summary>
		/// The three coordinate lookups map an ore type id, prop id or buildable unique id to every
		/// voxel coordinate found for it in this chunk.
		/// </summary>
		public Dictionary<int, HashSet<Vector3Int>> resourceCoordLookup;

		public Dictionary<int, HashSet<Vector3Int>> propCoordLookup;

		public Dictionary<int, HashSet<Vector3Int>> buildableCoordLookup;

		/// <summary>
		/// The discoverable maps hold icon positions rather than full coordinates: one centroid per
		/// ore type, one per prop spawn and one centre per machine.
		/// </summary>
		public Dictionary<int, HashSet<Vector3>> resourceDiscoverableCoords;

		public Dictionary<int, HashSet<Vector3>> propDiscoverableCoords;

		public Dictionary<int, HashSet<Vector3>> buildableDiscoverableCoords;

		public bool hasResources => resourceCoordLookup != null && resourceCoordLookup.Count > 0;

		public bool hasProps => propCoordLookup != null && propCoordLookup.Count > 0;

		public bool hasBuildables => buildableCoordLookup != null && buildableCoordLookup.Count > 0;

		/// <summary>
		/// True when any of the three discoverable maps has at least one key.
		/// </summary>
		public bool hasDiscoverables
		{
			get
			{
				if (resourceDiscoverableCoords.Count <= 0 && propDiscoverableCoords.Count <= 0)
				{
					return buildableDiscoverableCoords.Count > 0;
				}
				return true;
			}
		}

		/// <summary>
		/// Returns the cached set itself, so callers must not change it. The result is null when
		/// the id has no entry for that seek type.
		/// </summary>
		public HashSet<Vector3> GetDiscoverableCoords(SeekType seekType, int id)
		{
			switch (seekType)
			{
			case SeekType.Voxels:
				if (resourceDiscoverableCoords.ContainsKey(id))
				{
					return resourceDiscoverableCoords[id];
				}
				break;
			case SeekType.Buildables:
				if (buildableDiscoverableCoords.ContainsKey(id))
				{
					return buildableDiscoverableCoords[id];
				}
				break;
			case SeekType.Props:
				if (propDiscoverableCoords.ContainsKey(id))
				{
					return propDiscoverableCoords[id];
				}
				break;
			}
			return null;
		}

		/// <summary>
		/// Inner sets are emptied before each map is cleared, so an evicted slot can be refilled
		/// for another chunk.
		/// </summary>
		public void Clear()
		{
			foreach (KeyValuePair<int, HashSet<Vector3Int>> entry in resourceCoordLookup)
			{
				entry.Value.Clear();
			}
			resourceCoordLookup.Clear();
			foreach (KeyValuePair<int, HashSet<Vector3Int>> entry in propCoordLookup)
			{
				entry.Value.Clear();
			}
			propCoordLookup.Clear();
			foreach (KeyValuePair<int, HashSet<Vector3Int>> entry in buildableCoordLookup)
			{
				entry.Value.Clear();
			}
			buildableCoordLookup.Clear();
			foreach (KeyValuePair<int, HashSet<Vector3>> entry in resourceDiscoverableCoords)
			{
				entry.Value.Clear();
			}
			resourceDiscoverableCoords.Clear();
			foreach (KeyValuePair<int, HashSet<Vector3>> entry in propDiscoverableCoords)
			{
				entry.Value.Clear();
			}
			propDiscoverableCoords.Clear();
			foreach (KeyValuePair<int, HashSet<Vector3>> entry in buildableDiscoverableCoords)
			{
				entry.Value.Clear();
			}
			buildableDiscoverableCoords.Clear();
		}
	}

	/// <summary>
	/// Equality and hashing use only chunkIndex, so List.Contains and List.Remove on
	/// chunksToProcess match by chunk id and ignore position.
	/// </summary>
	public class ChunkToProcess : IEquatable<ChunkToProcess>
	{
		public int chunkIndex;

		public Vector3Int position;

		public ChunkToProcess(int index)
		{
			chunkIndex = index;
		}

		public ChunkToProcess(int index, int x, int y, int z)
		{
			chunkIndex = index;
			position.x = x;
			position.y = y;
			position.z = z;
		}

		public override bool Equals(object obj)
		{
			ChunkToProcess chunkToProcess = obj as ChunkToProcess;
			if (chunkToProcess != null)
			{
				return Equals(chunkToProcess);
			}
			return false;
		}

		public bool Equals(ChunkToProcess other)
		{
			return chunkIndex == other.chunkIndex;
		}

		public override int GetHashCode()
		{
			return chunkIndex;
		}
	}

	public enum SeekType
	{
		Voxels,
		Buildables,
		Props
	}

	/// <summary>
	/// Scanner settings: step values, frequency range, cone angle, range, signal scale and
	/// discovery radii.
	/// </summary>
	[SerializeField]
	private ResourceRadarInfo info;

	/// <summary>
	/// Cosine of the cone half-angle, computed in TurnOn. A target is inside the cone when its dot
	/// product with the aim direction is at least this value.
	/// </summary>
	[SerializeField]
	[ReadOnly]
	private float maxDotProduct;

	[ReadOnly]
	[SerializeField]
	private float maxRangeSquared;

	[Header("Discoverables")]
	[SerializeField]
	private Material discoverableIconMaterial;

	/// <summary>
	/// currentStepIndex stays in [0, stepValues.Length - 1], because StepValueUp and StepValueDown
	/// wrap it.
	/// </summary>
	private int currentStepValue => info.stepValues[currentStepIndex];

	/// <summary>
	/// Starts at 0 until the player pans. targetSeekInfo stays null, and Seek does nothing, until a
	/// pan looks up frequency info.
	/// </summary>
	private int targetFrequency;

	private int currentStepIndex;

	private SeekInfo targetSeekInfo;

	private OmniseekerUI hud => UIManager.instance.omniseekerUI;

	private Vector3 camPos => Player.instance.fpcontroller.PlayerAimSource.position;

	private Vector3 camFwd => Player.instance.fpcontroller.PlayerAimSource.forward;

	/// <summary>
	/// Maps a chunk id to its slot index in cachedChunkData. Both must be updated together on
	/// insert and on eviction.
	/// </summary>
	private Dictionary<int, int> cacheLookup = new Dictionary<int, int>();

	private List<ChunkCacheSeekData> cachedChunkData = new List<ChunkCacheSeekData>();

	private const int MAX_NUMBER_CACHED_CHUNKS = 30;

	/// <summary>
	/// Chunks touched by GetChunksInLine or GetChunksInRadius during the current Refresh. It steers
	/// chunk processing order and eviction, and is cleared at the end of each Refresh.
	/// </summary>
	private HashSet<int> chunksInRange = new HashSet<int>();

	/// <summary>
	/// Queue of uncached chunks, at most one entry per chunk id.
	/// </summary>
	private List<ChunkToProcess> chunksToProcess = new List<ChunkToProcess>();

	/// <summary>
	/// Guards ProcessChunk so only one coroutine runs at a time, which also keeps the shared
	/// matData buffer in use by a single scan.
	/// </summary>
	private bool processingChunk;

	private bool isOn;

	/// <summary>
	/// Reusable buffer holding one chunk's material bytes, CHUNK_SIZE voxels along each axis.
	/// </summary>
	private Matrix3<byte> matData = new Matrix3<byte>(0, 0, 0, VoxelManager.CHUNK_SIZE, VoxelManager.CHUNK_SIZE, VoxelManager.CHUNK_SIZE);

	/// <summary>
	/// Discoverable sets exclude frequencies already in GameState's discovered list, while the
	/// seekable sets include them. Voxel entries appear only in the *Freqs sets.
	/// </summary>
	private HashSet<SeekInfo> discoverableProps = new HashSet<SeekInfo>();

	private HashSet<SeekInfo> discoverableBuildables = new HashSet<SeekInfo>();

	private HashSet<SeekInfo> discoverableFreqs = new HashSet<SeekInfo>();

	private HashSet<SeekInfo> seekableProps = new HashSet<SeekInfo>();

	private HashSet<SeekInfo> seekableBuildables = new HashSet<SeekInfo>();

	private HashSet<SeekInfo> seekableFreqs = new HashSet<SeekInfo>();

	private Mesh quadMesh;

	private float leftJoystickStartTime;

	private Direction_4Way lastRightStickDirection;

	/// <summary>
	/// Hides the three prompt sets that RefreshButtonPrompts can show. The step prompt is touched
	/// only when there is more than one step value, matching RefreshButtonPrompts.
	/// </summary>
	internal void TurnOff()
	{
		hud.Close();
		isOn = false;
		HUD hUD = UIManager.instance.hud;
		hUD.SetButtonSetVisible("Omniseeker", visible: false);
		if (info.stepValues.Length > 1)
		{
			hUD.SetButtonSetVisible("Omniseeker_Step", visible: false);
		}
		hUD.SetButtonSetVisible("Omniseeker_FreqSelect", visible: false);
		hUD.RefreshButtonMappingVisibility();
	}

	internal void TurnOn()
	{
		hud.Open();
		hud.SetMinMax(info.minFreq, info.maxFreq, currentStepValue);
		hud.SetTargetFreq(targetFrequency);
		// AngleAxis takes degrees. For example, coneAngle 30 rotates forward by 30 degrees, giving
		// a dot product of about 0.866.
		Vector3 coneEdge = Quaternion.AngleAxis(info.coneAngle, Vector3.up) * Vector3.forward;
		maxDotProduct = Vector3.Dot(Vector3.forward, coneEdge);
		maxRangeSquared = info.maxRange * info.maxRange;
		// The frequency sets are rebuilt only here, so later changes to discovered frequencies or
		// step values take effect on the next TurnOn.
		GetDiscoverables();
		GetSeekables();
		isOn = true;
		// The quad is built once and reused for every icon draw.
		if (quadMesh == null)
		{
			quadMesh = GetQuad();
		}
	}

	private void GetDiscoverables()
	{
		discoverableBuildables.Clear();
		discoverableProps.Clear();
		discoverableFreqs.Clear();
		GameState instance = GameState.instance;
		List<SeekInfo> frequencyInfo = GameDefines.instance.frequencyInfo;
		foreach (SeekInfo item in frequencyInfo)
		{
			// Only frequencies not yet discovered and divisible by some step value qualify.
			if (!instance.omniseekerDiscoveredFrequencies.Contains(item.frequency) && FrequencyWithinStep(item.frequency))
			{
				discoverableFreqs.Add(item);
				if (item.seekType == SeekType.Props)
				{
					discoverableProps.Add(item);
				}
				if (item.seekType == SeekType.Buildables)
				{
					discoverableBuildables.Add(item);
				}
			}
		}
	}

	private void GetSeekables()
	{
		seekableBuildables.Clear();
		seekableProps.Clear();
		seekableFreqs.Clear();
		// Unlike GetDiscoverables, this keeps frequencies that are already discovered.
		_ = GameState.instance;
		List<SeekInfo> frequencyInfo = GameDefines.instance.frequencyInfo;
		foreach (SeekInfo item in frequencyInfo)
		{
			if (FrequencyWithinStep(item.frequency))
			{
				seekableFreqs.Add(item);
				if (item.seekType == SeekType.Props)
				{
					seekableProps.Add(item);
				}
				if (item.seekType == SeekType.Buildables)
				{
					seekableBuildables.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Order matters: StartCoroutine runs ProcessChunk up to its first yield immediately, so its
	/// GetClosestChunk and cache-eviction choices see this frame's chunksInRange before the Clear
	/// below empties it.
	/// </summary>
	internal void Refresh(bool isSelected)
	{
		Discover();
		if (isSelected)
		{
			ProcessInput();
			if (!hud.frequencySelectMode)
			{
				Seek();
			}
			RefreshButtonPrompts();
		}
		if (chunksToProcess.Count > 0 && !processingChunk)
		{
			StartCoroutine(ProcessChunk());
		}
		chunksInRange.Clear();
	}

	private void RefreshButtonPrompts()
	{
		HUD hUD = UIManager.instance.hud;
		if (hud.frequencySelectMode)
		{
			if (info.stepValues.Length > 1)
			{
				hUD.SetButtonSetVisible("Omniseeker_Step", visible: true);
			}
			hUD.SetButtonSetVisible("Omniseeker_FreqSelect", visible: true);
			hUD.SetButtonSetVisible("Omniseeker", visible: false);
		}
		else
		{
			if (info.stepValues.Length > 1)
			{
				hUD.SetButtonSetVisible("Omniseeker_Step", visible: false);
			}
			hUD.SetButtonSetVisible("Omniseeker_FreqSelect", visible: false);
			hUD.SetButtonSetVisible("Omniseeker", visible: true);
		}
		hUD.RefreshButtonMappingVisibility();
	}

	/// <summary>
	/// Collects every cached coordinate of the target type in chunks along the aim line. When
	/// nothing is found, it leaves the HUD signal value as it was.
	/// </summary>
	private void Seek()
	{
		if (targetSeekInfo == null)
		{
			return;
		}
		HashSet<int> chunksInLine = GetChunksInLine();
		HashSet<Vector3Int> foundCoords = new HashSet<Vector3Int>();
		switch (targetSeekInfo.seekType)
		{
		case SeekType.Voxels:
			foundCoords = SeekVoxels(targetSeekInfo, chunksInLine);
			break;
		case SeekType.Buildables:
			foundCoords = SeekBuildables(targetSeekInfo, chunksInLine);
			break;
		case SeekType.Props:
			foundCoords = SeekProps(targetSeekInfo, chunksInLine);
			break;
		}
		if (foundCoords != null && foundCoords.Count > 0)
		{
			hud.SetSignalStrength(GetSignalStrength(camFwd, camPos, foundCoords));
		}
	}

	/// <summary>
	/// Keeps only coordinates within maxRange and inside the cone, then sums maxSignalStrength /
	/// distance over them nearest first, halving the weight each time. For example,
	/// maxSignalStrength 1 with distances 2 and 5 gives 0.5 + 0.2 * 0.5 = 0.6, returned as 60.
	/// </summary>
	private int GetSignalStrength(Vector3 camFwdThisFrame, Vector3 camPosThisFrame, HashSet<Vector3Int> coords)
	{
		float nearestSqrDistance = float.MaxValue;
		List<float> distances = new List<float>();
		float signalStrength = 0f;
		float weight = 1f;
		Vector3 direction = Vector3.zero;
		float sqrDistance = 0f;
		Vector3 current = camPos;
		foreach (Vector3Int coord in coords)
		{
			sqrDistance = WELVEREL_Utils.SqrDistance(camPosThisFrame, coord);
			if (!(sqrDistance > maxRangeSquared))
			{
				// The direction is taken from the camPos property, while distances use the
				// camPosThisFrame argument.
				direction = coord - current;
				direction.Normalize();
				if (WELVEREL_Utils.Dot(camFwdThisFrame, direction) >= maxDotProduct)
				{
					distances.Add(WELVEREL_Utils.Distance(camPosThisFrame, coord));
					if (sqrDistance < nearestSqrDistance)
					{
						nearestSqrDistance = sqrDistance;
					}
				}
			}
		}
		distances.Sort();
		for (int i = 0; i < distances.Count; i++)
		{
			signalStrength += info.maxSignalStrength / distances[i] * weight;
			weight *= 0.5f;
		}
		// The cutoff is against the squared range: with maxRange 20 (400 squared), a nearest find
		// at squared distance 20 or less (about 4.5 units) gives 1 - 20/400 = 0.95 and marks the
		// target frequency discovered. If nothing lies in the cone, nearestSqrDistance stays at float.MaxValue,
		// the clamp gives 1 and the test fails.
		if (1f - Mathf.Clamp01(nearestSqrDistance / (info.maxRange * info.maxRange)) >= 0.95)
		{
			SetSeekableDiscovered(targetSeekInfo);
		}
		return Mathf.RoundToInt(signalStrength * 100f);
	}

	/// <summary>
	/// Runs every Refresh, even when the scanner is off, using the small radius then and the large
	/// radius when on. A frequency counts as discovered when any of its found coordinates lies
	/// within discoveryRadius grid distance of the player's voxel.
	/// </summary>
	private void Discover()
	{
		int discoveryRadius = (isOn ? info.largeDiscoveryRadius : info.smallDiscoveryRadius);
		// Cached chunks are searched, and uncached ones get queued by the Seek* calls below.
		HashSet<int> chunksInRadius = GetChunksInRadius(discoveryRadius);
		HashSet<Vector3Int> foundCoords = new HashSet<Vector3Int>();
		Vector3Int voxel = WELVEREL_Utils.GetVoxel(camPos);
		HashSet<SeekInfo> discovered = new HashSet<SeekInfo>();
		foreach (SeekInfo seekInfo in discoverableFreqs)
		{
			switch (seekInfo.seekType)
			{
			case SeekType.Voxels:
				foundCoords = SeekVoxels(seekInfo, chunksInRadius);
				break;
			case SeekType.Buildables:
				foundCoords = SeekBuildables(seekInfo, chunksInRadius);
				break;
			case SeekType.Props:
				foundCoords = SeekProps(seekInfo, chunksInRadius);
				break;
			}
			if (foundCoords == null || foundCoords.Count <= 0)
			{
				continue;
			}
			foreach (Vector3Int coord in foundCoords)
			{
				if (WELVEREL_Utils.GridDistance(voxel, coord) <= discoveryRadius)
				{
					discovered.Add(seekInfo);
					break;
				}
			}
		}
		// Found entries are removed after the loop, because discoverableFreqs cannot be changed
		// while it is being enumerated above.
		foreach (SeekInfo seekInfo in discovered)
		{
			discoverableFreqs.Remove(seekInfo);
			switch (seekInfo.seekType)
			{
			case SeekType.Buildables:
				discoverableBuildables.Remove(seekInfo);
				break;
			case SeekType.Props:
				discoverableProps.Remove(seekInfo);
				break;
			}
			SetSeekableDiscovered(seekInfo);
		}
		if (isOn)
		{
			ShowDiscoverablesInRange(chunksInRadius);
		}
	}

	/// <summary>
	/// Gathers the icon positions of every still-undiscoverable frequency in cached chunks and
	/// draws all of them with one instanced call per frame. Uncached chunks draw nothing until
	/// processed.
	/// </summary>
	private void ShowDiscoverablesInRange(HashSet<int> chunksToDiscoverIn)
	{
		List<Matrix4x4> iconMatrices = new List<Matrix4x4>();
		foreach (int chunkId in chunksToDiscoverIn)
		{
			if (!cacheLookup.TryGetValue(chunkId, out var cacheIndex))
			{
				continue;
			}
			ChunkCacheSeekData chunkCacheSeekData = cachedChunkData[cacheIndex];
			if (!chunkCacheSeekData.hasDiscoverables)
			{
				continue;
			}
			foreach (SeekInfo discoverableFreq in discoverableFreqs)
			{
				foreach (int id in discoverableFreq.ids)
				{
					HashSet<Vector3> discoverableCoords = chunkCacheSeekData.GetDiscoverableCoords(discoverableFreq.seekType, id);
					if (discoverableCoords == null)
					{
						continue;
					}
					foreach (Vector3 coord in discoverableCoords)
					{
						Quaternion rotation = Quaternion.identity;
						Vector3 scale = Vector3.one;
						// Unit scale and no rotation: the quad covers 0..1 on local x and y, so
						// each icon's corner sits at the centroid.
						iconMatrices.Add(WELVEREL_Utils.GetTRSMatrixOptimized(coord, rotation, scale));
					}
				}
			}
		}
		if (iconMatrices.Count > 0)
		{
			Graphics.DrawMeshInstanced(quadMesh, 0, discoverableIconMaterial, iconMatrices.ToArray(), iconMatrices.Count, null, ShadowCastingMode.Off, false, 0, Player.instance.cam);
		}
	}

	/// <summary>
	/// The log entry is written only when Add reports the frequency as new, so repeat discoveries
	/// stay silent.
	/// </summary>
	private void SetSeekableDiscovered(SeekInfo seekInfo)
	{
		if (GameState.instance.omniseekerDiscoveredFrequencies.Add(seekInfo.frequency))
		{
			UIManager.instance.systemLog.OnSeekInfoDiscovered(seekInfo);
		}
	}

	/// <summary>
	/// Samples integer distances 0 through (int)maxRange along the aim direction and records each
	/// sample's chunk. For example, maxRange 20.7 gives 21 samples.
	/// </summary>
	private HashSet<int> GetChunksInLine()
	{
		HashSet<int> chunkIds = new HashSet<int>();
		for (int i = 0; i <= (int)info.maxRange; i++)
		{
			Vector3 position = camPos + camFwd * i;
			int chunkId = VoxelManager.GetChunkId(in position);
			chunkIds.Add(chunkId);
		}
		chunksInRange.UnionWith(chunkIds);
		return chunkIds;
	}

	/// <summary>
	/// Samples every integer offset in a cube of side 2 * radius + 1 around the camera. Radius 10,
	/// for example, costs 9261 chunk-id lookups, most of them hitting the same few chunks.
	/// </summary>
	private HashSet<int> GetChunksInRadius(int radius)
	{
		Vector3 center = camPos;
		HashSet<int> chunkIds = new HashSet<int>();
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				for (int k = -radius; k <= radius; k++)
				{
					Vector3 position = new Vector3(center.x + (float)i, center.y + (float)j, center.z + (float)k);
					int chunkId = VoxelManager.GetChunkId(in position);
					chunkIds.Add(chunkId);
				}
			}
		}
		chunksInRange.UnionWith(chunkIds);
		return chunkIds;
	}

	/// <summary>
	/// Picks the queued chunk whose origin is nearest the camera. Chunks outside this frame's range
	/// get 100000 added to their squared distance, so any in-range chunk wins. Returns null only
	/// when the queue is empty.
	/// </summary>
	private ChunkToProcess GetClosestChunk()
	{
		float closestSqrDistance = float.MaxValue;
		int closestIndex = -1;
		Vector3 pos = camPos;
		for (int i = 0; i < chunksToProcess.Count; i++)
		{
			float sqrDistance = WELVEREL_Utils.SqrDistance(pos, chunksToProcess[i].position);
			if (!chunksInRange.Contains(chunksToProcess[i].chunkIndex))
			{
				sqrDistance += 100000f;
			}
			if (sqrDistance < closestSqrDistance)
			{
				closestSqrDistance = sqrDistance;
				closestIndex = i;
			}
		}
		if (closestIndex != -1)
		{
			return chunksToProcess[closestIndex];
		}
		return null;
	}

	/// <summary>
	/// An existing slot is returned as is, without clearing, so a scan on it adds into its current
	/// sets.
	/// </summary>
	private int GetCachedChunkDataIndex(int chunkId)
	{
		if (cacheLookup.TryGetValue(chunkId, out var cacheIndex))
		{
			return cacheIndex;
		}
		if (cachedChunkData.Count < MAX_NUMBER_CACHED_CHUNKS)
		{
			ChunkCacheSeekData chunkCacheSeekData = new ChunkCacheSeekData
			{
				chunkIndex = chunkId,
				resourceCoordLookup = new Dictionary<int, HashSet<Vector3Int>>(),
				propCoordLookup = new Dictionary<int, HashSet<Vector3Int>>(),
				buildableCoordLookup = new Dictionary<int, HashSet<Vector3Int>>(),
				resourceDiscoverableCoords = new Dictionary<int, HashSet<Vector3>>(),
				propDiscoverableCoords = new Dictionary<int, HashSet<Vector3>>(),
				buildableDiscoverableCoords = new Dictionary<int, HashSet<Vector3>>()
			};
			// The lookup must record the index before Add, because the new element's index equals
			// the old Count.
			cacheLookup.Add(chunkId, cachedChunkData.Count);
			cachedChunkData.Add(chunkCacheSeekData);
			cacheIndex = cachedChunkData.Count - 1;
		}
		else
		{
			int evictIndex = 0;
			int oldestCachedTime = int.MaxValue;
			for (int i = 0; i < cachedChunkData.Count; i++)
			{
				ChunkCacheSeekData cachedChunk = cachedChunkData[i];
				// Eviction only considers chunks not in range this frame, taking the one cached
				// longest ago. If every cached chunk is in range, evictIndex stays 0 and slot 0 is
				// reused.
				if (!chunksInRange.Contains(cachedChunk.chunkIndex) && cachedChunk.lastCached < oldestCachedTime)
				{
					evictIndex = i;
					oldestCachedTime = cachedChunk.lastCached;
				}
			}
			ChunkCacheSeekData evictedChunk = cachedChunkData[evictIndex];
			evictedChunk.Clear();
			cacheLookup.Remove(evictedChunk.chunkIndex);
			evictedChunk.chunkIndex = chunkId;
			// The struct was changed as a copy, so it has to be written back for the new
			// chunkIndex to stick.
			cachedChunkData[evictIndex] = evictedChunk;
			cacheLookup[chunkId] = evictIndex;
			cacheIndex = evictIndex;
		}
		return cacheIndex;
	}

	/// <summary>
	/// Accepts a frequency divisible by any configured step value. With step values {5, 10}, for
	/// example, 15 passes and 12 fails.
	/// </summary>
	private bool FrequencyWithinStep(int freq)
	{
		foreach (int stepValue in info.stepValues)
		{
			if (freq % stepValue == 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// position is filled only when the chunk is newly queued. It holds the chunk origin used by
	/// GetClosestChunk.
	/// </summary>
	private void MarkChunkForProcessing(int chunkId)
	{
		ChunkToProcess chunkToProcess = new ChunkToProcess(chunkId);
		if (!chunksToProcess.Contains(chunkToProcess))
		{
			VoxelManager.GetChunkPosFromId(chunkId, out var chunkPos_x, out var chunkPos_y, out var chunkPos_z);
			chunkToProcess.position.x = chunkPos_x;
			chunkToProcess.position.y = chunkPos_y;
			chunkToProcess.position.z = chunkPos_z;
			chunksToProcess.Add(chunkToProcess);
		}
	}

	/// <summary>
	/// Scans one chunk in three phases split by yields: ore voxels, then props, then machines, so a
	/// full chunk scan does not land in a single frame. Results go into the chunk's cache slot,
	/// which is taken, or made by eviction, before the first yield.
	/// </summary>
	private IEnumerator ProcessChunk()
	{
		processingChunk = true;
		ChunkToProcess chunkPos = GetClosestChunk();
		int chunkIndex = chunkPos.chunkIndex;
		Vector3Int coord = Vector3Int.zero;
		VoxelMaterial matInst = null;
		BiomeDefinition biome = VoxelManager.instance.mainBiome.biome;
		PropManager propMan = PropManager.instance;
		ChunkData propChunkData = null;
		VoxelManager.GetChunkPosFromId(chunkIndex, out var chunkPos_x, out var chunkPos_y, out var chunkPos_z);
		Vector3Int chunkMinInt = new Vector3Int(chunkPos_x, chunkPos_y, chunkPos_z);
		Vector3Int chunkMaxInt = chunkMinInt + VoxelManager.CHUNK_SIZE * Vector3Int.one;
		int cachedChunkDataIndex = GetCachedChunkDataIndex(chunkIndex);
		ChunkCacheSeekData chunkSeekData = cachedChunkData[cachedChunkDataIndex];
		byte[] matBytes;
		// Uses the voxel store's cached material array when there is one. Otherwise it
		// decompresses into the shared matData buffer.
		if (VoxelManager.instance.compressedVoxData.cacheLookup.ContainsKey(chunkIndex))
		{
			matBytes = VoxelManager.instance.compressedVoxData.GetCachedMatData(chunkIndex).array;
		}
		else
		{
			VoxelManager.instance.compressedVoxData.GetMatData(chunkIndex, ref matData);
			matBytes = matData.array;
		}
		HashSet<int> usedIds = new HashSet<int>();
		for (int j = 0; j < matBytes.Length; j++)
		{
			if (matBytes[j] == Data.emptyByte)
			{
				continue;
			}
			// Non-empty bytes are kept only if the biome maps them to an ore material. Their
			// coordinates are grouped by oreTypeUniqueId.
			matInst = biome.GetMaterialForByte(matBytes[j]);
			if (!(matInst != null) || !matInst.isOre)
			{
				continue;
			}
			VoxelManager.GetCoord(chunkIndex, j, out chunkPos_x, out chunkPos_y, out chunkPos_z);
			coord.x = chunkPos_x;
			coord.y = chunkPos_y;
			coord.z = chunkPos_z;
			int oreTypeUniqueId = matInst.oreTypeUniqueId;
			if (!chunkSeekData.resourceCoordLookup.ContainsKey(oreTypeUniqueId))
			{
				chunkSeekData.resourceCoordLookup.Add(oreTypeUniqueId, new HashSet<Vector3Int>());
			}
			chunkSeekData.resourceCoordLookup[oreTypeUniqueId].Add(coord);
			usedIds.Add(oreTypeUniqueId);
		}
		// One icon position per ore type per chunk: the mean of its voxel coordinates. For
		// example, ore at (0,0,0) and (2,0,0) centres at (1,0,0).
		foreach (int oreId in usedIds)
		{
			if (chunkSeekData.resourceCoordLookup[oreId].Count <= 0)
			{
				continue;
			}
			Vector3 center = Vector3.zero;
			HashSet<Vector3Int> oreCoords = chunkSeekData.resourceCoordLookup[oreId];
			foreach (Vector3Int oreCoord in oreCoords)
			{
				center += oreCoord;
			}
			int count = oreCoords.Count;
			if (count > 0)
			{
				center /= count;
			}
			if (!chunkSeekData.resourceDiscoverableCoords.ContainsKey(oreId))
			{
				chunkSeekData.resourceDiscoverableCoords.Add(oreId, new HashSet<Vector3>());
			}
			chunkSeekData.resourceDiscoverableCoords[oreId].Add(center);
		}
		yield return null;
		if (propMan.GetChunkData(chunkIndex, out propChunkData))
		{
			foreach (SeekInfo seekableProp in seekableProps)
			{
				for (int i = 0; i < seekableProp.ids.Count; i++)
				{
					int seekId = seekableProp.ids[i];
					// chunkPos_x is reused here to receive the prefab index.
					if (!propChunkData.prefabLookup.TryGetValue(seekId, out chunkPos_x))
					{
						continue;
					}
					PrefabData prefabData = propChunkData.prefabData[chunkPos_x];
					if (prefabData.shouldSkip)
					{
						continue;
					}
					if (!chunkSeekData.propCoordLookup.ContainsKey(seekId))
					{
						chunkSeekData.propCoordLookup.Add(seekId, new HashSet<Vector3Int>());
					}
					Vector3Int[] buildVoxels;
					foreach (SpawnData spawnData in prefabData.spawnData)
					{
						// Each spawn gets its own centroid icon. Spawns with no build voxels add
						// coordinates to nothing and get no icon.
						Vector3 center = Vector3.zero;
						buildVoxels = spawnData.voxelAssoc.buildVoxels;
						foreach (Vector3Int buildVoxel in buildVoxels)
						{
							// Coordinates go under typeID, while the lookup check above and the
							// discoverable centres use the seek id, seekId.
							chunkSeekData.propCoordLookup[(int)prefabData.typeID].Add(buildVoxel);
							center += buildVoxel;
						}
						int voxelCount = spawnData.voxelAssoc.buildVoxels.Length;
						if (voxelCount > 0)
						{
							center /= voxelCount;
							if (!chunkSeekData.propDiscoverableCoords.ContainsKey(seekId))
							{
								chunkSeekData.propDiscoverableCoords.Add(seekId, new HashSet<Vector3>());
							}
							chunkSeekData.propDiscoverableCoords[seekId].Add(center);
						}
					}
				}
			}
		}
		yield return null;
		foreach (SeekInfo seekableBuildable in seekableBuildables)
		{
			// Only the first id is used, and only builder resources map to a machine list.
			ResourceInfo infoForId = SaveState.GetResInfoFromId(seekableBuildable.ids[0]);
			if (!(infoForId is BuilderInfo))
			{
				continue;
			}
			MachineTypeEnum instanceType = ((BuilderInfo)infoForId).GetInstanceType();
			IMachineList machineList = MachineManager.instance.GetMachineList(instanceType);
			for (int i = 0; i < machineList.GetCurrentArrayCount(); i++)
			{
				if (!machineList.IsValidIndex(i))
				{
					continue;
				}
				GridInfo gridInfo = machineList.GetGridInfo(i);
				Vector3Int minInt = gridInfo.MinInt;
				Vector3Int maxInt = gridInfo.MaxInt;
				// A machine is kept when either its min or its max corner lies inside the chunk
				// bounds, with both bounds inclusive.
				if (!(minInt.x >= chunkMinInt.x && minInt.x <= chunkMaxInt.x && minInt.y >= chunkMinInt.y && minInt.y <= chunkMaxInt.y && minInt.z >= chunkMinInt.z && minInt.z <= chunkMaxInt.z) && (!(maxInt.x >= chunkMinInt.x) || !(maxInt.x <= chunkMaxInt.x) || !(maxInt.y >= chunkMinInt.y) || !(maxInt.y <= chunkMaxInt.y) || !(maxInt.z >= chunkMinInt.z) || !(maxInt.z <= chunkMaxInt.z)))
				{
					continue;
				}
				if (!chunkSeekData.buildableCoordLookup.ContainsKey(infoForId.uniqueId))
				{
					chunkSeekData.buildableCoordLookup.Add(infoForId.uniqueId, new HashSet<Vector3Int>());
				}
				// Every voxel of the machine's bounding box is added. For example, min (3,0,3) to
				// max (4,1,4) gives 8 coordinates.
				for (int j = minInt.x; j <= maxInt.x; j++)
				{
					for (int k = minInt.y; k <= maxInt.y; k++)
					{
						for (int l = minInt.z; l <= maxInt.z; l++)
						{
							coord.x = j;
							coord.y = k;
							coord.z = l;
							chunkSeekData.buildableCoordLookup[infoForId.uniqueId].Add(coord);
						}
					}
				}
				if (!chunkSeekData.buildableDiscoverableCoords.ContainsKey(infoForId.uniqueId))
				{
					chunkSeekData.buildableDiscoverableCoords.Add(infoForId.uniqueId, new HashSet<Vector3>());
				}
				chunkSeekData.buildableDiscoverableCoords[infoForId.uniqueId].Add(gridInfo.Center);
			}
		}
		yield return null;
		// lastCached and the write-back happen only here, so an interrupted scan leaves lastCached
		// unchanged in the list.
		chunkSeekData.lastCached = Time.frameCount;
		cachedChunkData[cachedChunkDataIndex] = chunkSeekData;
		chunksToProcess.Remove(chunkPos);
		processingChunk = false;
	}

	/// <summary>
	/// The three Seek* methods share one pattern: merge cached coordinates for the given info
	/// across the chunks, and queue every uncached chunk. They return an empty set when nothing is
	/// cached, and null only for a null seekInfo.
	/// </summary>
	private HashSet<Vector3Int> SeekVoxels(SeekInfo seekInfo, HashSet<int> chunksToSeek)
	{
		if (seekInfo == null)
		{
			return null;
		}
		HashSet<Vector3Int> foundCoords = new HashSet<Vector3Int>();
		foreach (int chunkId in chunksToSeek)
		{
			if (cacheLookup.TryGetValue(chunkId, out var cacheIndex))
			{
				ChunkCacheSeekData chunkCacheSeekData = cachedChunkData[cacheIndex];
				// Voxel results are keyed by associatedResId.
				if (chunkCacheSeekData.hasResources && chunkCacheSeekData.resourceCoordLookup.TryGetValue(seekInfo.associatedResId, out var coords))
				{
					foundCoords.UnionWith(coords);
				}
			}
			else
			{
				MarkChunkForProcessing(chunkId);
			}
		}
		return foundCoords;
	}

	private HashSet<Vector3Int> SeekBuildables(SeekInfo seekInfo, HashSet<int> chunksToSeek)
	{
		if (seekInfo == null)
		{
			return null;
		}
		HashSet<Vector3Int> foundCoords = new HashSet<Vector3Int>();
		foreach (int chunkId in chunksToSeek)
		{
			if (cacheLookup.TryGetValue(chunkId, out var cacheIndex))
			{
				ChunkCacheSeekData chunkCacheSeekData = cachedChunkData[cacheIndex];
				if (chunkCacheSeekData.hasBuildables && chunkCacheSeekData.buildableCoordLookup.TryGetValue(seekInfo.associatedResId, out var coords))
				{
					foundCoords.UnionWith(coords);
				}
			}
			else
			{
				MarkChunkForProcessing(chunkId);
			}
		}
		return foundCoords;
	}

	private HashSet<Vector3Int> SeekProps(SeekInfo seekInfo, HashSet<int> chunksToSeek)
	{
		if (seekInfo == null)
		{
			return null;
		}
		HashSet<Vector3Int> foundCoords = new HashSet<Vector3Int>();
		foreach (int chunkId in chunksToSeek)
		{
			if (cacheLookup.TryGetValue(chunkId, out var cacheIndex))
			{
				ChunkCacheSeekData chunkCacheSeekData = cachedChunkData[cacheIndex];
				if (!chunkCacheSeekData.hasProps)
				{
					continue;
				}
				// Props check every id in the info, merging the coordinates of each one found.
				for (int i = 0; i < seekInfo.ids.Count; i++)
				{
					if (chunkCacheSeekData.propCoordLookup.TryGetValue(seekInfo.ids[i], out var coords))
					{
						foundCoords.UnionWith(coords);
					}
				}
			}
			else
			{
				MarkChunkForProcessing(chunkId);
			}
		}
		return foundCoords;
	}

	/// <summary>
	/// Wraps to maxFreq itself, not to an offset past it. For example, minFreq 100, maxFreq 200,
	/// step 10: from 100, 90 is below the minimum, so the result is 200.
	/// </summary>
	private void FrequencyPanLeft()
	{
		int newFrequency = targetFrequency - currentStepValue;
		if (newFrequency < info.minFreq)
		{
			newFrequency = info.maxFreq;
		}
		targetFrequency = newFrequency;
		hud.SetTargetFreq(targetFrequency);
		// If no frequency info matches, the outcome depends on GetFrequencyInfo, and Seek returns
		// early only when targetSeekInfo is null.
		GameDefines.instance.GetFrequencyInfo(targetFrequency, out targetSeekInfo);
	}

	/// <summary>
	/// Mirrors FrequencyPanLeft: stepping past maxFreq wraps to exactly minFreq.
	/// </summary>
	private void FrequencyPanRight()
	{
		int newFrequency = targetFrequency + currentStepValue;
		if (newFrequency > info.maxFreq)
		{
			newFrequency = info.minFreq;
		}
		targetFrequency = newFrequency;
		hud.SetTargetFreq(targetFrequency);
		GameDefines.instance.GetFrequencyInfo(targetFrequency, out targetSeekInfo);
	}

	private void StepValueDown()
	{
		currentStepIndex--;
		if (currentStepIndex < 0)
		{
			currentStepIndex = info.stepValues.Length - 1;
		}
	}

	private void StepValueUp()
	{
		currentStepIndex++;
		if (currentStepIndex > info.stepValues.Length - 1)
		{
			currentStepIndex = 0;
		}
	}

	/// <summary>
	/// Only while SetFrequencyMode is held: backward scroll takes priority over forward within a
	/// frame, and the toggle moves the step index down with wrap.
	/// </summary>
	private void ProcessInput()
	{
		if (InputHandler.instance.SetFrequencyMode)
		{
			hud.SetFrequenceSelectMode(isEnabled: true);
			if (InputHandler.instance.MouseScrollBackwards)
			{
				FrequencyPanLeft();
			}
			else if (InputHandler.instance.MouseScrollForward)
			{
				FrequencyPanRight();
			}
			if (InputHandler.instance.ToggleStepValue)
			{
				StepValueDown();
			}
			ProcessJoystick();
		}
		else
		{
			hud.SetFrequenceSelectMode(isEnabled: false);
		}
	}

	/// <summary>
	/// Horizontal stick pans the frequency and vertical stick changes the step, with horizontal
	/// checked first. An action fires when the direction changes, then repeats on a timer whose
	/// interval argument is 0.24 divided by stick magnitude: 0.24 at full push, 0.48 at half.
	/// </summary>
	private void ProcessJoystick()
	{
		if (!FlowManager.instance.useController)
		{
			return;
		}
		Direction_4Way direction_4Way = Direction_4Way.None;
		if (JoystickHelper.stick1OverThreshold_x)
		{
			bool shouldAct = false;
			direction_4Way = ((InputHandler.instance.UIPrimaryAxes.x > 0f) ? Direction_4Way.Right : Direction_4Way.Left);
			if (direction_4Way != Direction_4Way.None)
			{
				if (direction_4Way != lastRightStickDirection)
				{
					shouldAct = true;
					leftJoystickStartTime = Time.unscaledTime;
				}
				else if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.24f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1f)
				{
					leftJoystickStartTime = Time.unscaledTime;
					shouldAct = true;
				}
			}
			if (shouldAct && (direction_4Way == Direction_4Way.Left || direction_4Way == Direction_4Way.Right))
			{
				if (direction_4Way != Direction_4Way.Left)
				{
					if (direction_4Way == Direction_4Way.Right)
					{
						FrequencyPanRight();
					}
				}
				else
				{
					FrequencyPanLeft();
				}
			}
		}
		else if (JoystickHelper.stick1OverThreshold_y)
		{
			bool shouldAct = false;
			direction_4Way = ((InputHandler.instance.UIPrimaryAxes.y > 0f) ? Direction_4Way.Up : Direction_4Way.Down);
			if (direction_4Way != Direction_4Way.None)
			{
				if (direction_4Way != lastRightStickDirection)
				{
					shouldAct = true;
					leftJoystickStartTime = Time.unscaledTime;
				}
				else if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.24f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1f)
				{
					leftJoystickStartTime = Time.unscaledTime;
					shouldAct = true;
				}
			}
			if (shouldAct && (direction_4Way == Direction_4Way.Up || direction_4Way == Direction_4Way.Down))
			{
				switch (direction_4Way)
				{
				case Direction_4Way.Up:
					StepValueUp();
					break;
				case Direction_4Way.Down:
					StepValueDown();
					break;
				}
			}
		}
		// Records None when neither axis is over threshold, so the next push counts as a new
		// direction and acts at once.
		lastRightStickDirection = direction_4Way;
	}

	/// <summary>
	/// Unit quad in the XY plane from (0,0) to (1,1), with normals facing -Z and UVs matching the
	/// vertex corners.
	/// </summary>
	private Mesh GetQuad()
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[4]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(1f, 0f, 0f),
			new Vector3(0f, 1f, 0f),
			new Vector3(1f, 1f, 0f)
		};
		mesh.triangles = new int[6] { 0, 2, 1, 2, 3, 1 };
		mesh.normals = new Vector3[4]
		{
			-Vector3.forward,
			-Vector3.forward,
			-Vector3.forward,
			-Vector3.forward
		};
		mesh.uv = new Vector2[4]
		{
			new Vector2(0f, 0f),
			new Vector2(1f, 0f),
			new Vector2(0f, 1f),
			new Vector2(1f, 1f)
		};
		return mesh;
	}
}
