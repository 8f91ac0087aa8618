/*
 * Records which InstanceLookup values sit at each voxel coordinate, grouped by the voxel chunk
 * that holds the coordinate. It works in two phases. After Init, AddFrill fills one dictionary per
 * chunk, mapping an in-chunk coordinate index to a list. ExportData then flattens each chunk into
 * an array sorted by coordinate index and instance index, and drops the dictionaries. Queries and
 * removals check hasExported and use either the dictionaries or a binary search of the sorted
 * arrays; removals shift entries left and mark the freed tail with INVALID_INDEX rather than
 * shrinking the array. Chunk grid sizes come from VoxelManager's compressed voxel data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace PropStreaming
{
    /// <summary>
    /// As a struct, its flags are copied with the value while its arrays are shared, so it needs to
    /// live in one field and be called through that field for Init, ExportData and removals to stay
    /// in step.
    /// </summary>
    public struct PropInstanceVoxelLookup
    {
        /// <summary>
        /// One dictionary per chunk, keyed by the coordinate index within the chunk; null after
        /// ExportData.
        /// </summary>
        private Dictionary<int, List<InstanceLookup>>[] _tempDicts;

        /// <summary>
        /// One exported entry: the instance plus its in-chunk coordinate, narrowed to ushort.
        /// </summary>
        public struct InstanceLookupPlusIndex
        {
            public InstanceLookup lookup;
            public ushort indexInChunk;

            /// <summary>
            /// Returns true when other sorts after this entry, ordering by indexInChunk and then
            /// instanceIndex; equal keys give false.
            /// </summary>
            public bool CompareTo(in InstanceLookupPlusIndex other)
            {
                if (other.indexInChunk != indexInChunk)
                {
                    return other.indexInChunk > indexInChunk;
                }

                return other.lookup.instanceIndex > lookup.instanceIndex;
            }
        }

        /// <summary>
        /// Per chunk, entries sorted ascending by indexInChunk then instanceIndex. After removals
        /// the tail holds INVALID_INDEX entries, which still sort last because they carry the
        /// largest ushort.
        /// </summary>
        private InstanceLookupPlusIndex[][] chunkBasedData;

        private bool hasInit;
        private bool hasExported;

        private int xNum;
        private int yNum;
        private int zNum;
        /// <summary>
        /// Packed chunk id of the grid origin, with x, y and z in the low three bytes as
        /// GetChunkIndex reads them.
        /// </summary>
        private int startingChunk;

        public const ushort INVALID_INDEX = ushort.MaxValue;

        public bool isSurfaceFrills;

        /// <summary>
        /// Only the first call after construction or Reset has any effect. It sizes both per-chunk
        /// arrays to the chunk count and leaves the chunkBasedData entries null until ExportData.
        /// </summary>
        public void Init()
        {
            if (hasInit)
            {
                return;
            }
            hasInit = true;
            hasExported = false;
            var compressedData = VoxelManager.instance.compressedVoxData;
            xNum = compressedData.xNum;
            yNum = compressedData.yNum;
            zNum = compressedData.zNum;
            startingChunk = compressedData.startingChunk;
            var numChunks = compressedData.rawData.Length;
            chunkBasedData = new InstanceLookupPlusIndex[numChunks][];
            _tempDicts = new Dictionary<int, List<InstanceLookup>>[numChunks];

            for (int i = 0; i < numChunks; ++i)
            {
                _tempDicts[i] = new Dictionary<int, List<InstanceLookup>>();
            }
        }

        /// <summary>
        /// Drops all recorded data and returns to the dictionary phase.
        /// </summary>
        public void Reset()
        {
            hasInit = false;
            hasExported = false;
            _tempDicts = null;
            chunkBasedData = null;
            Init();
        }

        /// <summary>
        /// Builds each chunk's array by inserting every dictionary entry at its sorted position
        /// with a binary search, so n entries cost about n log n comparisons plus list shifts.
        /// Every chunk gets an array, which is empty when the chunk had no entries, and AddFrill is
        /// refused afterwards.
        /// </summary>
        public void ExportData()
        {
            hasExported = true;
            var numChunks = VoxelManager.instance.compressedVoxData.rawData.Length;
            chunkBasedData = new InstanceLookupPlusIndex[numChunks][];
            var tempList = new List<InstanceLookupPlusIndex>();
            for (int i = 0; i < numChunks; ++i)
            {
                tempList.Clear();
                var curDict = _tempDicts[i];
                foreach (var kvp in curDict)
                {
                    for (int l = 0; l < kvp.Value.Count; ++l)
                    {
                        var data = new InstanceLookupPlusIndex();
                        data.lookup = kvp.Value[l];
                        data.indexInChunk = (ushort)kvp.Key;
                        if (tempList.Count == 0)
                        {
                            tempList.Add(data);
                            continue;
                        }
                        InsertAndSortHelper(in data, tempList, 0, tempList.Count);
                    }
                }
                chunkBasedData[i] = tempList.ToArray();
            }

            // From here on, all lookups go through chunkBasedData.
            _tempDicts = null;
        }

        /// <summary>
        /// Unpacks x, y and z from the low three bytes of chunkId, makes them relative to
        /// startingChunk and flattens them with x varying fastest. Example: origin (2,1,0), chunk
        /// (5,3,1), xNum 10 and yNum 4 give 3 + 2*10 + 1*40 = 63. Returns -1 when any axis falls
        /// outside the grid.
        /// </summary>
        private int GetChunkIndex(in int chunkId)
        {
            int cX = (chunkId & 0xFF) - (startingChunk & 0xFF);
            int cY = ((chunkId >> 8) & 0xFF) - ((startingChunk >> 8) & 0xFF);
            int cZ = ((chunkId >> 16) & 0xFF) - ((startingChunk >> 16) & 0xFF);

            int id = cX + cY * xNum + cZ * xNum * yNum;
            if (cX < 0 || cX >= xNum ||
                cZ < 0 || cZ >= zNum ||
                cY < 0 || cY >= yNum)
            {
                return -1;
            }

            return id;
        }

        /// <summary>
        /// Binary search for the insertion point over the half-open range [startIndex, endIndex).
        /// Each step compares data with the middle entry and halves the range; once the range is
        /// empty, data is inserted there, ahead of any entries with equal keys. Recursion depth is
        /// about log2 of the list length.
        /// </summary>
        private void InsertAndSortHelper(in InstanceLookupPlusIndex data, List<InstanceLookupPlusIndex> tempList, int startIndex, int endIndex)
        {
            if (startIndex != endIndex)
            {
                var midPoint = (startIndex + endIndex) / 2;
                var testFrill = tempList[midPoint];
                if (testFrill.CompareTo(data))
                {
                    startIndex = midPoint + 1;
                }
                else
                {
                    endIndex = midPoint;
                }
            }

            if (startIndex == endIndex)
            {
                if (startIndex == tempList.Count)
                {
                    tempList.Add(data);
                    return;
                }
                tempList.Insert(startIndex, data);
                return;
            }

            InsertAndSortHelper(in data, tempList, startIndex, endIndex);
        }

        /// <summary>
        /// Finds the first entry in the inclusive range whose indexInChunk equals coordIndex, or
        /// returns -1. On a match the middle becomes the new end, until the range collapses onto
        /// the leftmost match. Example: keys [3,5,5,5,8] searched for 5 visit middles 2, 1, 0 and
        /// 1, and the search returns 1. An empty array (endIndex -1) returns -1 at once.
        /// </summary>
        private int FindIndexForCoordHelper(in ushort coordIndex, in int chunkIndex, int startIndex, int endIndex)
        {
            if (startIndex > endIndex)
            {
                return -1;
            }

            var midPoint = (startIndex + endIndex) / 2;

            var result = chunkBasedData[chunkIndex][midPoint].indexInChunk.CompareTo(coordIndex);
            
            if (result > 0)
            {
                endIndex = midPoint - 1;
            }
            else if (result < 0)
            {
                startIndex = midPoint + 1;
            }
            else
            {
                if (midPoint == startIndex)
                {
                    return startIndex;
                }

                endIndex = midPoint;
            }
            return FindIndexForCoordHelper(in coordIndex, in chunkIndex, startIndex, endIndex);
        }
        
        /// <summary>
        /// Works only before ExportData. The instance is appended to the list for its in-chunk
        /// coordinate, and the list is created on first use; duplicates are kept.
        /// </summary>
        public void AddFrill(in Vector3Int coord, in InstanceLookup newFrill)
        {
            if (hasExported)
            {
                Debug.LogError("Trying to add Frill after vox assoc data was exported to arrays");
                return;
            }

            VoxelManager.GetChunkAndIndex(coord.x, coord.y, coord.z, out var chunkId, out int coordId);

            var chunkIndex = GetChunkIndex(in chunkId);
            if (chunkIndex > _tempDicts.Length || chunkIndex < 0)
            {
                Debug.LogError($"Chunk Index {chunkIndex}/[{_tempDicts.Length}] OOB for Frill {newFrill} from {coord} with {VoxelManager.GetChunkPosFromId(in startingChunk)} and {xNum},{yNum},{zNum}");
                return;
            }
            if (_tempDicts[chunkIndex] == null)
            {
                _tempDicts[chunkIndex] = new Dictionary<int, List<InstanceLookup>>();
            }
            var curDict = _tempDicts[chunkIndex];
            if (curDict.TryGetValue(coordId, out var frillList))
            {
                frillList.Add(newFrill);
            }
            else
            {
                frillList = new List<InstanceLookup>();
                frillList.Add(newFrill);
                curDict[coordId] = frillList;
            }
        }

        /// <summary>
        /// Before export, the caller's reference is replaced by the stored list itself, or by null
        /// with false when the coordinate is absent, so changes to that list change the lookup.
        /// After export, matching entries are appended to the caller's list, which must already
        /// exist, and true means at least one entry was found.
        /// </summary>
        public bool GetFrillListForCoord(in Vector3Int coord, ref List<InstanceLookup> frillList)
        {
            VoxelManager.GetChunkAndIndex(coord.x, coord.y, coord.z, out var chunkId, out int coordId);
            var chunkIndex = GetChunkIndex(in chunkId);
            if (chunkIndex < 0)
            {
                return false;
            }
            if (!hasExported)
            {
                if (_tempDicts[chunkIndex] == null)
                {
                    _tempDicts[chunkIndex] = new Dictionary<int, List<InstanceLookup>>();
                }
                return _tempDicts[chunkIndex].TryGetValue(coordId, out frillList);
            }
            var maxIndex = chunkBasedData[chunkIndex].Length - 1;
            var compressedCoordId = (ushort)coordId;
            var index = FindIndexForCoordHelper(in compressedCoordId, in chunkIndex, 0, maxIndex);
            if (index < 0)
            {
                return false;
            }
            for (int i = index; i <= maxIndex; ++i)
            {
                if (chunkBasedData[chunkIndex][i].indexInChunk != compressedCoordId)
                {
                    break;
                }
                frillList.Add(chunkBasedData[chunkIndex][i].lookup);
            }
            return true;
        }
        
        /// <summary>
        /// Returns true when nothing is left. Before export that means the coordinate's list, or a
        /// missing chunk dictionary or coordinate; after export it means the whole chunk array,
        /// checked through its first entry. Chunks outside the grid also return true.
        /// </summary>
        public bool RemoveFrillAt(in Vector3Int coord, in InstanceLookup frill)
        {
            VoxelManager.GetChunkAndIndex(coord.x, coord.y, coord.z, out var chunkId, out int coordId);
            var chunkIndex = GetChunkIndex(in chunkId);
            if (chunkIndex < 0)
            {
                return true;
            }

            if (!hasExported)
            {
                if (_tempDicts[chunkIndex] == null)
                {
                    Debug.LogWarning($"PropInstanceVoxelLookup: Failed to remove {frill.chunkID}, {frill.typeID}, {frill.instanceIndex} from cache");
                    return true;
                }
                if (_tempDicts[chunkIndex].TryGetValue(coordId, out var frillList))
                {
                    if (!frillList.Remove(frill))
                    {
                        Debug.LogWarning($"PropInstanceVoxelLookup: Failed to remove {frill.chunkID}, {frill.typeID}, {frill.instanceIndex} from cache");
                    }
                    return frillList.Count == 0;
                }
                return true;
            }
            

            var maxIndex = chunkBasedData[chunkIndex].Length - 1;
            var compressedCoordId = (ushort)coordId;
            var index = FindIndexForCoordHelper(in compressedCoordId, in chunkIndex, 0, maxIndex);
            if (index < 0)
            {
                Debug.LogError($"PropInstanceVoxelLookup: Can't find data for coordinate {coord} with {coordId}@{chunkIndex} out of {maxIndex} frills");
                return true;
            }
            // Scans the coordinate's run for an entry equal to frill. From the match on, each
            // later entry moves one slot left and the last slot is marked invalid. Example: keys
            // [5a,5b,7c] with 5a removed become [5b,7c,invalid].
            var foundLookupIndex = false;
            for (int i = index; i <= maxIndex; ++i)
            {
                if (!foundLookupIndex)
                {
                    ref var data = ref chunkBasedData[chunkIndex][i];

                    if (data.indexInChunk != compressedCoordId)
                    {
                        Debug.LogError($"PropInstanceVoxelLookup: Can't find matching frill {frill} for coordinate {coord} with {index}=>{coordId}@{chunkIndex} out of {maxIndex} frills");
                        break;
                    }
                    if (!data.lookup.Equals(frill))
                    {
                        continue;
                    }
                    foundLookupIndex = true;
                }

                if (i + 1 <= maxIndex)
                {
                    // Reaching the invalid tail means every slot after it is already freed, so the
                    // shift stops here.
                    if (chunkBasedData[chunkIndex][i].indexInChunk == INVALID_INDEX)
                    {
                        break;
                    }

                    chunkBasedData[chunkIndex][i] = chunkBasedData[chunkIndex][i + 1];
                }
                else
                {
                    chunkBasedData[chunkIndex][i].indexInChunk = INVALID_INDEX;
                }
            }
            return chunkBasedData[chunkIndex].Length == 0 || chunkBasedData[chunkIndex][0].indexInChunk == INVALID_INDEX;
        }
        
        /// <summary>
        /// Before export, the coordinate's dictionary entry is dropped; after export, its whole run
        /// is removed from the sorted array.
        /// </summary>
        public void RemoveAllAtCoord(in Vector3Int coord)
        {
            VoxelManager.GetChunkAndIndex(coord.x, coord.y, coord.z, out var chunkId, out int coordId);
            var chunkIndex = GetChunkIndex(in chunkId);
            if (chunkIndex < 0)
            {
                return; // Not in our system currently
            }
            if (!hasExported)
            {
                if (_tempDicts[chunkIndex] == null)
                {
                    return; // Not in our system currently
                }
                _tempDicts[chunkIndex].Remove(coordId);
                return;
            }
            var maxIndex = chunkBasedData[chunkIndex].Length - 1;
            var compressedCoordId = (ushort)coordId;
            var index = FindIndexForCoordHelper(in compressedCoordId, in chunkIndex, 0, maxIndex);
            if (index < 0)
            {
                Debug.LogError($"PropInstanceVoxelLookup: Can't find data for coordinate {coord} with {coordId}@{chunkIndex} out of {maxIndex} frills");
                return;
            }
            // Counts the entries for this coordinate, which sit together because the array is
            // sorted.
            var numFound = 0;
            for (int i = index; i <= maxIndex; ++i)
            {
                if (chunkBasedData[chunkIndex][i].indexInChunk != compressedCoordId)
                {
                    break;
                }
                numFound++;
            }
            // Moves every later entry numFound slots left and marks the last numFound slots
            // invalid. Example: keys [5,5,7,invalid] with numFound 2 become
            // [7,invalid,invalid,invalid].
            for (int i = index; i <= maxIndex; ++i)
            {
                if (i + numFound <= maxIndex)
                {
                    if (chunkBasedData[chunkIndex][i].indexInChunk == INVALID_INDEX)
                    {
                        break;
                    }

                    chunkBasedData[chunkIndex][i] = chunkBasedData[chunkIndex][i + numFound];
                }
                else
                {
                    chunkBasedData[chunkIndex][i].indexInChunk = INVALID_INDEX;
                }
            }
        }
    }
}
