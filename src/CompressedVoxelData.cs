/*
 * Stores voxel terrain as a gzip-compressed asset and turns it into a SavedVoxelDataCollection.
 * ReadData decompresses the blob, DecodeFromByteStream parses a small header and one compressed
 * block per chunk, and the shared occlusion data on VoxelManager is seeded from the serialized
 * flag arrays the first time it is empty. Chunk ids pack x, y and z into the low three bytes, and
 * the collection maps them to a flat x-fastest array over a box starting at startingChunk. Chunk
 * bytes stay compressed until requested, either into a caller's matrix or into a ten-slot
 * least-recently-used cache. Chunks outside the box read as solid unbreakable border material.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Voxels.Occlusion;

[CreateAssetMenu(fileName = "CompressedVoxelData_", menuName = "Voxel Terrain/Compressed Voxel Data")]
public class CompressedVoxelData : ScriptableObject {
	/// <summary>
	/// Gzip stream in the layout written by EncodeToByteStream. ReadData reads from it, and
	/// numBytes reports its length.
	/// </summary>
	[SerializeField, HideInInspector] private byte[] compressedData;

	[Range(1, 30)]
	[SerializeField] public int occlusionColumnSize = 30;

	/// <summary>
	/// Copied into the occlusion data's colFlagData when that array is still empty.
	/// </summary>
	[SerializeField] public byte[] filledChunksData;
	/// <summary>
	/// One byte per column, copied into the occlusion flags as OcclusionChunkInfo values.
	/// </summary>
	[SerializeField] public byte[] occlusionFlags;

	public int numBytes => compressedData.Length;

	/// <summary>
	/// On any exception, the error is logged and dataToInit is reset to default. The shared
	/// occlusion data is only filled when its colFlagData is null or empty, so a later read leaves
	/// it as the first read set it.
	/// </summary>
	public void ReadData(ref SavedVoxelDataCollection dataToInit) {
		try {
			using( MemoryStream memStream = new MemoryStream(compressedData) ) {
				using( GZipStream zStream = new GZipStream(memStream, CompressionMode.Decompress) ) {
					dataToInit = SavedVoxelDataCollection.DecodeFromByteStream(zStream);

					// Null arrays are swapped for empty ones so the copies below see a length of
					// zero instead of null.
					if ( filledChunksData == null ) {
						filledChunksData = Array.Empty<byte>();
					}

					if ( occlusionFlags == null ) {
						occlusionFlags = Array.Empty<byte>();
					}

					int dummy;
					// Only the column count is kept. The byte count is computed but discarded.
					GetColumnsAndBytesPerChunk(this.occlusionColumnSize, out dataToInit.numColumnsPerChunk, out dummy);

					ref OcclusionCalculation occlusionData = ref VoxelManager.instance.occlusionData;
					if ( occlusionData.colFlagData == null || occlusionData.colFlagData.Length == 0 ) {
						occlusionData.Init(dataToInit.startingChunk, dataToInit.numColumnsPerChunk);
						CopyOcclusionFlags(ref occlusionData.occlusionFlags);
						WELVEREL_Utils.CopySimpleStructArray(ref occlusionData.colFlagData, in this.filledChunksData);
					}
				}
			}
		} catch( Exception e ) {
			Debug.LogException(e);
			dataToInit = default;
			return;
		}
	}

	/// <summary>
	/// The caller's array is reused when its length already matches and is replaced otherwise. Each
	/// element's val is overwritten, so stale contents do not survive.
	/// </summary>
	public void CopyOcclusionFlags(ref Voxels.Occlusion.OcclusionChunkInfo[] target) {
		if ( target == null || target.Length != occlusionFlags.Length ) {
			target = new OcclusionChunkInfo[occlusionFlags.Length];
		}

		for ( int i = occlusionFlags.Length - 1; i >= 0; i-- ) {
			target[i].val = occlusionFlags[i];
		}

	}

	/// <summary>
	/// Columns per side is the chunk size divided by the column size, clamped to 0..CHUNK_SIZE.
	/// Bytes hold one bit per column, rounded up. With a chunk size of 30 and a column size of 7:
	/// 30/7 = 4 columns, 4*4 = 16 bits, 16/8 = 2 bytes. With a column size of 30: 1 column, 1 bit,
	/// rounded up to 1 byte.
	/// </summary>
	private void GetColumnsAndBytesPerChunk(int newOcclusionColumnSize, out int numColumnsPerChunk, out int numBytesPerChunk) {
		numColumnsPerChunk = Math.Clamp(VoxelManager.CHUNK_SIZE / newOcclusionColumnSize, 0, VoxelManager.CHUNK_SIZE);
		numBytesPerChunk = numColumnsPerChunk * numColumnsPerChunk;
		numBytesPerChunk = numBytesPerChunk / 8 + ((numBytesPerChunk % 8) > 0 ? 1 : 0);
	}
}

[System.Serializable]
public struct SavedVoxelDataCollection {
	/// <summary>
	/// Voxel bytes per chunk, used by every compress and decompress call below.
	/// </summary>
	private const int CHUNK_SIZE = 30;
	private const int NUM_BYTES_IN_CHUNK = CHUNK_SIZE * CHUNK_SIZE * CHUNK_SIZE;

	public int startingChunk;
	public int xNum, yNum, zNum;
	public int DEBUG_xMin, DEBUG_yMin, DEBUG_zMin;
	public int DEBUG_xMax, DEBUG_yMax, DEBUG_zMax;

	public int numColumnsPerChunk;
	public int numBytesPerChunk;

	/// <summary>
	/// One entry per chunk in the box, indexed deltaX + deltaY*xNum + deltaZ*xNum*yNum.
	/// </summary>
	public ChunkData[] rawData;
	/// <summary>
	/// Returned by GetMatData for any chunk id outside the box.
	/// </summary>
	public ChunkData defaultFillForExternal;

	public Voxeland5.Matrix3<byte>[] cachedMats;
	public class ChunkCacheData : IComparable<ChunkCacheData>, IEquatable<ChunkCacheData> {
		public int chunkIndex, cacheIndex;
		public int lastAccessed;
		public bool isLowPriority;

		#region IComparable<ChunkCacheData> implementation
		/// <summary>
		/// Low-priority entries sort before normal ones. Within the same priority, older
		/// lastAccessed sorts first.
		/// </summary>
		public int CompareTo(ChunkCacheData other) {

			if(isLowPriority != other.isLowPriority) {
				return isLowPriority ? -1 : 1;
			} else {
				return lastAccessed.CompareTo(other.lastAccessed);
			}
		}
		#endregion

		#region IEquatable<ChunkCacheData> implementation
		public override bool Equals(object obj) {
			ChunkCacheData other = obj as ChunkCacheData;
			return other != null && Equals(other);
		}
		public bool Equals(ChunkCacheData other) {
			return cacheIndex == other.cacheIndex && chunkIndex == other.chunkIndex && isLowPriority == other.isLowPriority;
		}
		#endregion

		/// <summary>
		/// Equal entries share a cacheIndex, so this hash agrees with Equals.
		/// </summary>
		public override int GetHashCode() {
			return cacheIndex;
		}
	}
	public Dictionary<int, ChunkCacheData> cacheLookup;
	public List<ChunkCacheData> cachedChunkStates;

	private const int NUM_CACHED_MATRICES = 10;
	[Serializable]
	public struct ChunkData {
		public bool isAreaActive, isDataReady;
		public byte[] cachedBytes;
		public byte[] compressedBytes;
	}

	/// <summary>
	/// Allocates every cache matrix up front, so cache misses reuse these arrays instead of
	/// allocating.
	/// </summary>
	private void InitCacheData() {
		this.cachedMats = new Voxeland5.Matrix3<byte>[NUM_CACHED_MATRICES];
		for( int i = 0; i < NUM_CACHED_MATRICES; i++ ) {
			this.cachedMats[i] = new Voxeland5.Matrix3<byte> (0, 0, 0, CHUNK_SIZE, CHUNK_SIZE, CHUNK_SIZE);
		}

		this.cacheLookup = new Dictionary<int, ChunkCacheData>();
		cachedChunkStates = new List<ChunkCacheData>();
	}


	/**************************
	 * This region is for
	 * encoding and decoding
	 * the data to use.
	 * **********************************/

	//All of these things are calculated per chunk
	public int GetIndexForChunkId(int chunkId) {
		int deltaX = (chunkId & 0x0000FF) - (startingChunk & 0x0000FF);
		int deltaY = ((chunkId >> 8) & 0x0000FF) - ((startingChunk >> 8) & 0x0000FF);
		int deltaZ = ((chunkId >> 16) & 0x0000FF) - ((startingChunk >> 16) & 0x0000FF);

		if(deltaX < 0 || deltaX >= xNum) return -1;
		if(deltaY < 0 || deltaY >= yNum) return -1;
		if(deltaZ < 0 || deltaZ >= zNum) return -1;

		return deltaX + deltaY * xNum + deltaZ * xNum * yNum;
	}

	//All of these things are calculated per chunk
	public void EncodeToByteStream(Stream stream) {
		byte[] byteCache = new byte[sizeof(int)];

		byteCache[0] = (byte)startingChunk;
		byteCache[1] = (byte)(startingChunk >> 8);
		byteCache[2] = (byte)(startingChunk >> 16);

		stream.Write(byteCache, 0, 3);

		byteCache[0] = (byte)xNum;
		byteCache[1] = (byte)yNum;
		byteCache[2] = (byte)zNum;

		stream.Write(byteCache, 0, 3);

		for ( int i = 0; i < rawData.Length; i++ ) {
			ref ChunkData chunk = ref rawData[i];
			int len;
			// A null block is stored back into rawData as an empty array through the ref, and is
			// written as length 0.
			if ( chunk.compressedBytes == null ) {
				chunk.compressedBytes = Array.Empty<byte>();
				len = 0;
			} else {
				len = chunk.compressedBytes.Length;
			}
			byteCache[0] = (byte) (len);
			byteCache[1] = (byte) (len >> 8);
			stream.Write(byteCache, 0, 2);
			stream.Write(chunk.compressedBytes, 0, len);
		}
	}

	/// <summary>
	/// Stream.Read can return fewer bytes than asked, as decompressing streams often do, so it
	/// loops. At end of stream it stops early and leaves the rest of the buffer unchanged.
	/// </summary>
	private static void ReadFully(Stream stream, byte[] buffer, int count) {
		int offset = 0;
		while ( offset < count ) {
			int read = stream.Read(buffer, offset, count - offset);
			if ( read <= 0 ) {
				break;
			}
			offset += read;
		}
	}

	/// <summary>
	/// Needs VoxelManager.instance with a main biome to build the outside fill. On a parse
	/// exception, the error is logged and the partly filled collection is returned.
	/// </summary>
	public static SavedVoxelDataCollection DecodeFromByteStream(Stream memStream) {
		SavedVoxelDataCollection retVal = default;
		retVal.InitCacheData();

		retVal.InitForExternalFill();

		byte[] byteCache = new byte[sizeof(int)];
		try {
			ReadFully(memStream, byteCache, 3);

			//Gets the starting chunk and which direction the chunks banked form it.
			retVal.startingChunk = byteCache[0] +
				(byteCache[1] << 8) +
				(byteCache[2] << 16);

			ReadFully(memStream, byteCache, 3);

			retVal.xNum = byteCache[0];
			retVal.yNum = byteCache[1];
			retVal.zNum = byteCache[2];

			// Each dimension comes from a single byte, so the box is at most 255 chunks per side.
			int numChunks = retVal.xNum * retVal.yNum * retVal.zNum;

			retVal.rawData = new ChunkData[retVal.xNum * retVal.yNum * retVal.zNum];
			for ( int i = 0; i < numChunks; i++ ) {
				ReadFully(memStream, byteCache, sizeof(short));
				int len = byteCache[0] + (byteCache[1] << 8);
				// The buffer is sized to the stored length. If the stream ends early, its
				// remaining bytes stay zero.
				byte[] buffer = new byte[len];
				ReadFully(memStream, buffer, len);
				retVal.rawData[i] = new ChunkData() {
					compressedBytes = buffer,
					cachedBytes = null,
					isAreaActive = false,
					isDataReady = false
				};
			}

		} catch( Exception e ) {
			Debug.LogException(e);
		}

		return retVal;
	}

	/// <summary>
	/// Builds an unsaved collection covering VoxelManager's voxel bounds. Every chunk starts solid
	/// with the biome's first material.
	/// </summary>
	public static SavedVoxelDataCollection InitForFilledInVox() {
		Vector3Int minChunk = VoxelManager.instance.voxBoundsMin;
		Vector3Int maxChunk = VoxelManager.instance.voxBoundsMax;
		BiomeDefinition biome = VoxelManager.instance.mainBiome.biome;

		byte mostSolidByte = biome.GetByteForMaterial(biome.materials.First());
		byte unbreakableByte = biome.GetByteForMaterial(biome.unbreakableBorderMaterial);

		const int OFFSET = 128;
		const int sSPAN = 30;
		// Adding 128 chunks of 30 keeps the numerator positive, so integer division rounds down.
		// Example: x=-45 gives (-45+3840)/30 = 126, and DEBUG_xMin = (126-128)*30 = -60. The
		// result is masked into one id byte.
		int minIndexX = (minChunk.x + OFFSET * sSPAN) / sSPAN & 0x0000FF;
		int minIndexY = (minChunk.y + OFFSET * sSPAN) / sSPAN & 0x0000FF;
		int minIndexZ = (minChunk.z + OFFSET * sSPAN) / sSPAN & 0x0000FF;

		int maxIndexX = (maxChunk.x + OFFSET * sSPAN) / sSPAN & 0x0000FF;
		int maxIndexY = (maxChunk.y + OFFSET * sSPAN) / sSPAN & 0x0000FF;
		int maxIndexZ = (maxChunk.z + OFFSET * sSPAN) / sSPAN & 0x0000FF;

		var retVal = new SavedVoxelDataCollection();
		retVal.startingChunk = minIndexX + (minIndexY << 8) + (minIndexZ << 16);
		retVal.DEBUG_xMin = (minIndexX - 128) * sSPAN;
		retVal.DEBUG_yMin = (minIndexY - 128) * sSPAN;
		retVal.DEBUG_zMin = (minIndexZ - 128) * sSPAN;
		retVal.DEBUG_xMax = (maxIndexX - 128) * sSPAN + sSPAN - 1;
		retVal.DEBUG_yMax = (maxIndexY - 128) * sSPAN + sSPAN - 1;
		retVal.DEBUG_zMax = (maxIndexZ - 128) * sSPAN + sSPAN - 1;

		retVal.xNum = 1 + maxIndexX - minIndexX;
		retVal.yNum = 1 + maxIndexY - minIndexY;
		retVal.zNum = 1 + maxIndexZ - minIndexZ;

		int numChunks = retVal.xNum * retVal.yNum * retVal.zNum;

		retVal.rawData = new ChunkData[numChunks];
		retVal.InitCacheData();
		byte[] tempBytes = new byte[NUM_BYTES_IN_CHUNK];
		byte[] buffBytes;

		for ( int i = 0; i < NUM_BYTES_IN_CHUNK; i++ ) {
			tempBytes[i] = mostSolidByte;
		}
		WELVEREL_Utils.CompressByteArray(tempBytes, out buffBytes, NUM_BYTES_IN_CHUNK);

		// All chunks share one compressed array. ApplyMatData assigns a new array through out and
		// does not write into it.
		for ( int i = 0; i < numChunks; i++ ) {
			retVal.rawData[i] = new ChunkData() {
				compressedBytes = buffBytes,
				cachedBytes = null,
				isAreaActive = false,
				isDataReady = false
			};
		}

		// When both bytes are equal, tempBytes already holds the border byte, so the refill is
		// skipped.
		if ( mostSolidByte != unbreakableByte ) {
			for ( int i = 0; i < NUM_BYTES_IN_CHUNK; i++ ) {
				tempBytes[i] = unbreakableByte;
			}
		}
		retVal.defaultFillForExternal = default;
		WELVEREL_Utils.CompressByteArray(tempBytes, out retVal.defaultFillForExternal.compressedBytes, NUM_BYTES_IN_CHUNK);

		return retVal;
	}

	/// <summary>
	/// Fills the outside-of-box block with the unbreakable border material.
	/// </summary>
	private void InitForExternalFill() {
		BiomeDefinition biome = VoxelManager.instance.mainBiome.biome;
		byte unbreakableByte = biome.GetByteForMaterial(biome.unbreakableBorderMaterial);
		byte[] tempBytes = new byte[NUM_BYTES_IN_CHUNK];
		for(int i = 0; i < NUM_BYTES_IN_CHUNK; i++) {
			tempBytes[i] = unbreakableByte;
		}
		this.defaultFillForExternal = default;
		WELVEREL_Utils.CompressByteArray(tempBytes, out this.defaultFillForExternal.compressedBytes, NUM_BYTES_IN_CHUNK);
	}


	/**************************
	 * This region is for
	 * encoding and decoding
	 * the data to use.
	 * **********************************/


	public void ApplyMatData(int chunkId, in Voxeland5.Matrix3<byte> matData) {
		// Ids outside the box are logged and ignored, so nothing is stored for them.
		int arrayIndex = GetIndexForChunkId(chunkId);
		if ( arrayIndex < 0 || arrayIndex >= rawData.Length ) {
			Debug.LogError($"Invalid chunk {chunkId} with offset {chunkId - startingChunk} for {startingChunk} with ({xNum}, {yNum}, {zNum})");
			return;
		}
		WELVEREL_Utils.CompressByteArray(in matData.array, out rawData[arrayIndex].compressedBytes, NUM_BYTES_IN_CHUNK);
	}

	public void ApplyMatData(int chunkId, Voxeland5.Matrix3<byte> matData) {
		int arrayIndex = GetIndexForChunkId(chunkId);
		if ( arrayIndex < 0 || arrayIndex >= rawData.Length ) {
			Debug.LogError($"Invalid chunk {chunkId} with offset {chunkId - startingChunk} for {startingChunk} with ({xNum}, {yNum}, {zNum})");
			return;
		}
		WELVEREL_Utils.CompressByteArray(matData.array, out rawData[arrayIndex].compressedBytes, NUM_BYTES_IN_CHUNK);
	}

	/// <summary>
	/// A hit refreshes lastAccessed and returns the slot without decoding. A miss takes a free slot
	/// or evicts the entry with the smallest lastAccessed. Ties go to the earliest in the list, and
	/// isLowPriority is not considered. The slot is then re-decoded and the voxel changes are
	/// applied. The returned ref points into cachedMats, so a later miss can overwrite it.
	/// </summary>
	public ref Voxeland5.Matrix3<byte> GetCachedMatData(int chunkId) {
		int frameCount = UnityEngine.Time.frameCount;
		if(this.cacheLookup.TryGetValue(chunkId, out var retData)) {
			retData.lastAccessed = frameCount;
			return ref cachedMats[retData.cacheIndex];
		}
		if ( cachedChunkStates.Count < cachedMats.Length ) {
			retData = new ChunkCacheData() {
				cacheIndex = cachedChunkStates.Count,
				chunkIndex = chunkId,
				lastAccessed = frameCount
			};
			cachedChunkStates.Add(retData);
		} else {

			int minAccess = int.MaxValue;
			int minIndex = 0;
			for ( int i = 0; i < cachedChunkStates.Count; i++ ) {
				var tmp = cachedChunkStates[i];
				if ( tmp.lastAccessed < minAccess ) {
					minIndex = i;
					minAccess = tmp.lastAccessed;
				}
			}
			retData = cachedChunkStates[minIndex];
			// The evicted chunk's key is removed before the entry is reused, so the lookup never
			// maps two chunks to one slot.
			this.cacheLookup.Remove(retData.chunkIndex);
			retData.chunkIndex = chunkId;
			retData.lastAccessed = frameCount;
		}
		this.cacheLookup[chunkId] = retData;
		GetMatData(chunkId, ref cachedMats[retData.cacheIndex]);

		// Applied changes are layered only when GameLogic exists, and pending changes only when
		// MachineManager exists. Applied changes go first.
		if ( GameLogic.instance != null ) {
			AppliedVoxelChanges.instance.ApplyModificationsToChunkMatrix(in chunkId, ref cachedMats[retData.cacheIndex].array);
		}
		if ( MachineManager.instance != null ) {
			PendingVoxelChanges.instance.ApplyModificationsToChunkMatrix(in chunkId, ref cachedMats[retData.cacheIndex].array);
		}

		return ref cachedMats[retData.cacheIndex];
	}

	public Voxeland5.Matrix3<byte> GetMatData(int chunkId) {
		Voxeland5.Matrix3<byte> retBytes = new Voxeland5.Matrix3<byte>(0, 0, 0, CHUNK_SIZE, CHUNK_SIZE, CHUNK_SIZE);
		this.GetMatData(chunkId, ref retBytes);
		return retBytes;
	}

	/// <summary>
	/// Rejects matrices that are not CHUNK_SIZE on every axis before decoding into them.
	/// </summary>
	public void GetMatDataPreAlloc(int chunkId, ref Voxeland5.Matrix3<byte> matData) {
		if ( matData == null || matData.cube.size.x != CHUNK_SIZE || matData.cube.size.y != CHUNK_SIZE || matData.cube.size.z != CHUNK_SIZE ) {
			Debug.LogError("Mat Data is the wrong size!");
			return;
		}
		GetMatData(chunkId, ref matData);
	}

	/// <summary>
	/// The cube origin comes from the chunk position with voxOffset.y subtracted, and is set even
	/// for outside chunks.
	/// </summary>
	public void GetMatData(int chunkId, ref Voxeland5.Matrix3<byte> matData) {
		int arrayIndex = GetIndexForChunkId(chunkId);

		VoxelManager.GetChunkPosFromId(in chunkId, out var x, out var y, out var z);
		y -= VoxelManager.instance.voxOffset.y;
		matData.cube = new Voxeland5.CoordCube(x, y, z, CHUNK_SIZE, CHUNK_SIZE, CHUNK_SIZE);
		if ( arrayIndex < 0 || arrayIndex >= rawData.Length ) {
			WELVEREL_Utils.DecompressByteArray(in defaultFillForExternal.compressedBytes, ref matData.array, NUM_BYTES_IN_CHUNK);
			return;
		}
		WELVEREL_Utils.DecompressByteArray(in rawData[arrayIndex].compressedBytes, ref matData.array, NUM_BYTES_IN_CHUNK);
	}

	[Obsolete]
	public bool CheckFilledFlagWithLocalModifications(in int chunkId) {
		return CheckFilledFlag(in chunkId).isCompletelyObstructed;
	}

	public int GetChunkArrayIndexFromId(in int chunkId) {
		int deltaX = (chunkId & 0x0000FF) - (startingChunk & 0x0000FF);
		int deltaY = ((chunkId >> 8) & 0x0000FF) - ((startingChunk >> 8) & 0x0000FF);
		int deltaZ = ((chunkId >> 16) & 0x0000FF) - ((startingChunk >> 16) & 0x0000FF);

		if ( deltaX < 0 || deltaX >= xNum || deltaZ < 0 || deltaZ >= zNum || deltaY < 0 || deltaY >= yNum ) {
			return -1;
		}
		return deltaX + deltaY * xNum + deltaZ * xNum * yNum;
	}
	/// <summary>
	/// Inverse of GetChunkArrayIndexFromId. Example: index 18 with xNum=4, yNum=3 gives 18%4=2,
	/// (18/4)%3=1 and 18/12=1, so the result is startingChunk + 2 + (1&lt;&lt;8) + (1&lt;&lt;16).
	/// </summary>
	public int GetChunkIdFromArrayIndex(in int chunkIndex) {
		if ( chunkIndex < 0 || chunkIndex >= xNum * yNum * zNum ) {
			return -1;
		}
		return startingChunk + (chunkIndex % xNum) + (((chunkIndex / xNum) % yNum) << 8) + ((chunkIndex / (xNum * yNum)) << 16);
	}

	/// <summary>
	/// Drops y, so every chunk stacked in one x/z column shares an index. Example: deltas x=3, z=2
	/// with xNum=4 give 3 + 2*4 = 11.
	/// </summary>
	public int ConvertChunkIdToColumnArrayIndex(in int chunkId) {
		int deltaX = (chunkId & 0x0000FF) - (startingChunk & 0x0000FF);
		int deltaZ = ((chunkId >> 16) & 0x0000FF) - ((startingChunk >> 16) & 0x0000FF);

		if ( deltaX < 0 || deltaX >= xNum || deltaZ < 0 || deltaZ >= zNum ) {
			return -1;
		}
		return deltaX + deltaZ * xNum;
	}

	public int ConvertColumnArrayIndexToChunkId(in int chunkIndex) {
		if ( chunkIndex < 0 || chunkIndex >= xNum * zNum ) {
			return -1;
		}
		return startingChunk + (chunkIndex % xNum) + ((chunkIndex / xNum) << 16);
	}

	public void UpdateOcclusionForDig(in int chunkId, in int indexWithinChunk) {
		ref OcclusionCalculation occlusionData = ref VoxelManager.instance.occlusionData;
		int colIndex = this.ConvertChunkIdToColumnArrayIndex(in chunkId);
		occlusionData.UpdateOcclusionForDig(in colIndex, in indexWithinChunk);
	}

	/// <summary>
	/// Columns outside the box report obstructed. Columns past the end of the flag array report
	/// empty.
	/// </summary>
	public OcclusionChunkInfo CheckFilledFlag(in int chunkId) {
		int columnArrayIndex = this.ConvertChunkIdToColumnArrayIndex(in chunkId);
		if ( columnArrayIndex < 0 ) {
			return OcclusionChunkInfo.GetObstructedInfo();
		}
		ref OcclusionCalculation occlusionData = ref VoxelManager.instance.occlusionData;
		if ( occlusionData.occlusionFlags.Length <= columnArrayIndex ) {
			return OcclusionChunkInfo.GetEmptyInfo();
		}
		return occlusionData.occlusionFlags[columnArrayIndex];
	}
}
