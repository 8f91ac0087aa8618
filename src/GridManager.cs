/*
 * Keeps lookup tables for each chunk of the voxel grid: the machine that occupies each voxel, how
 * many clearance shells cover it, the inserters attached to it, protected voxels, water voxels and
 * counts of hard-frill obstructions. GetChunkIndexAndCoordIndexFromCoord turns every world
 * coordinate into a chunk array index plus a ushort index inside that chunk, and builds the chunk
 * array on first use. The CheckBuildableAt overloads and CoordIsValid only read the tables.
 * BuildObj writes a footprint and its clearance shell and stores a GridBuildData in objToCoords,
 * which RemoveObj and GetCoordsForObj later read back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using UnityEngine;

public partial class GridManager : MonoBehaviour
{
    /// <summary>
    /// Axis-aligned box for a large protection zone, stored as six ints. IsInProtectedRange treats
    /// the a corner as inclusive and the b corner as exclusive, so a zone with a=(0,0,0) and
    /// b=(3,3,3) covers coordinates 0..2 on each axis.
    /// </summary>
    public struct ZoneRange
    {
        public int ax;
        public int ay;
        public int az;
        public int bx;
        public int by;
        public int bz;

        /// <summary>
        /// Copies the components of the two corners as given, without reordering them.
        /// RegisterProtectedZone passes minCoord as a and maxCoord as b, so the range test only
        /// works if the caller's min really is the smaller corner.
        /// </summary>
        public ZoneRange(in Vector3Int newA, in Vector3Int newB)
        {
            Vector3Int vector3Int = newA;
            this.ax = vector3Int.x;
            Vector3Int vector3Int2 = newA;
            this.ay = vector3Int2.y;
            Vector3Int vector3Int3 = newA;
            this.az = vector3Int3.z;
            Vector3Int vector3Int4 = newB;
            this.bx = vector3Int4.x;
            Vector3Int vector3Int5 = newB;
            this.by = vector3Int5.y;
            Vector3Int vector3Int6 = newB;
            this.bz = vector3Int6.z;
        }
    }

    /// <summary>
    /// Tables for one chunk, all keyed by the ushort index of a voxel within that chunk. Because
    /// this is a struct held in an array, callers take it by ref, and Init must run on the array
    /// element itself; running it on a copy would leave the element's fields null.
    /// </summary>
    public struct ChunkGridData
    {
        /// <summary>
        /// Reference count of how many built objects have a clearance shell covering this voxel.
        /// BuildObj increments it and RemoveObj decrements it, and the key is dropped when the
        /// count would reach zero, so a present key normally means a count of at least one.
        /// </summary>
        public Dictionary<ushort, int> coordClearanceCheck;

        /// <summary>
        /// Occupant of each core voxel. A multi-voxel machine has one entry per voxel, all pointing
        /// to the same reference.
        /// </summary>
        public Dictionary<ushort, GenericMachineInstanceRef> coordToObj;

        /// <summary>
        /// Inserters registered at this voxel. CheckInserterChanges refreshes them whenever a build
        /// or removal touches the voxel.
        /// </summary>
        public Dictionary<ushort, HashSet<MachineInstanceRef<InserterInstance>>> inserterConnections;

        /// <summary>
        /// Voxels of small protection zones, registered one by one instead of as a ZoneRange.
        /// </summary>
        public HashSet<ushort> protectedIndividualCoords;

        /// <summary>
        /// Voxels that InitWaterVoxels copied from registered lakes and rivers. They are used by
        /// every water check.
        /// </summary>
        public HashSet<ushort> waterCoords;

        /// <summary>
        /// Count of frills at this voxel whose hardness is above
        /// BUILD_OVER_FRILL_HARDNESS_THRESHOLD. Registration increments it and unregistration
        /// decrements it or removes it.
        /// </summary>
        public Dictionary<ushort, int> coordToObstruction;

        public void Init()
        {
            this.coordClearanceCheck = new Dictionary<ushort, int>();
            this.coordToObj = new Dictionary<ushort, GenericMachineInstanceRef>();
            this.inserterConnections = new Dictionary<ushort, HashSet<MachineInstanceRef<InserterInstance>>>();
            this.protectedIndividualCoords = new HashSet<ushort>();
            this.waterCoords = new HashSet<ushort>();
            this.coordToObstruction = new Dictionary<ushort, int>();
        }
    }

    /// <summary>
    /// Snapshot of how a machine was placed, saved in objToCoords at build time so that removal and
    /// coordinate queries can replay the same footprint.
    /// </summary>
    public struct GridBuildData
    {
        /// <summary>
        /// Clearance at build time. RemoveObj reads this stored value, not the machine's current
        /// one, so that the shell counts are undone symmetrically.
        /// </summary>
        public int gridClearance;

        /// <summary>
        /// Inclusive lower corner of the machine's box.
        /// </summary>
        public Vector3Int minCoord;

        /// <summary>
        /// Inclusive upper corner of the machine's box.
        /// </summary>
        public Vector3Int maxCoord;

        /// <summary>
        /// Extra occupied voxels outside the box. BuildObj starts this empty and only
        /// UpdateExtraCoords replaces it; RemoveObj and GetCoordsForObj include these voxels.
        /// </summary>
        public Vector3Int[] extraCoords;

        /// <summary>
        /// True when the footprint comes from modOperations rather than the min..max box. This
        /// picks the custom-footprint branch in build, removal and GetCoordsForObj.
        /// </summary>
        public bool usesModifyOperations;

        /// <summary>
        /// Copy of the grid info's footprint operations, with each box already mapped into world
        /// coordinates by BuildObj.
        /// </summary>
        public ModifyOperationData[] modOperations;
    }

    /// <summary>
    /// Number of chunks along x in the loaded span. Together with the y and z counts it sizes
    /// chunkDatas and bounds every index conversion.
    /// </summary>
    [NonSerialized] public int _xNumChunks;
    [NonSerialized] public int _yNumChunks;
    [NonSerialized] public int _zNumChunks;
    /// <summary>
    /// Flat chunk array, indexed as x + y*xNum + z*xNum*yNum, where x, y and z are chunk offsets
    /// from _startingChunk.
    /// </summary>
    public ChunkGridData[] chunkDatas;
    private const int DEFAULT_WATER_CLEARANCE = 5;
    /// <summary>
    /// Packed id of the lowest chunk: x in bits 0-7, y in bits 8-15, z in bits 16-23. A negative
    /// value means the chunk array has not been built yet, and the lookup methods use that to
    /// initialise lazily.
    /// </summary>
    [NonSerialized] public int _startingChunk = -1;

    /// <summary>
    /// Build record for each machine that is currently placed. It is filled by BuildObj, changed by
    /// UpdateExtraCoords and cleared by RemoveObj.
    /// </summary>
    private Dictionary<GenericMachineInstanceRef, GridBuildData> objToCoords = new Dictionary<GenericMachineInstanceRef, GridBuildData>();
    /// <summary>
    /// Large protection zones, scanned linearly by IsInProtectedRange. Only the first
    /// numProtectedRangeCoords slots are in use; the array grows by five slots when full.
    /// </summary>
    private ZoneRange[] protectedRangeCoords = new ZoneRange[400];
    private int numProtectedRangeCoords;
    /// <summary>
    /// Lookup from voxel to the frills placed there, filled by the frill register and unregister
    /// methods and queried by GetAssociatedFrillsFromObstructionVoxel.
    /// </summary>
    private PropStreaming.PropInstanceVoxelLookup coordToFrill;

    /// <summary>
    /// Union of the voxels reported by every player's display, rebuilt by UpdatePlayerVoxels. Build
    /// checks reject these voxels.
    /// </summary>
    private HashSet<Vector3Int> playerVoxels = new HashSet<Vector3Int>();
    /// <summary>
    /// Scratch set that ends up holding the voxels that entered or left playerVoxels during the
    /// last refresh.
    /// </summary>
    private readonly HashSet<Vector3Int> _cachedPlayerVoxelsChanges = new HashSet<Vector3Int>();
    /// <summary>
    /// Set after a refresh and cleared in LateUpdate. Check paths that test this flag therefore
    /// rebuild the player voxels at most once per frame.
    /// </summary>
    private bool updatedPlayerVoxels;
    public static GridManager instance => GameLogic.instance.gridManager;

    /// <summary>
    /// A protection zone whose product of absolute extents is above this value is stored as a
    /// range, otherwise voxel by voxel.
    /// </summary>
    private const int PROTECTION_VOXEL_GROUP_THRESHOLD = 4;
    public const int BUILD_OVER_FRILL_HARDNESS_THRESHOLD = 1; // a frill hardness higher than this value obstructs building
    /// <summary>
    /// Scratch list shared by the custom-footprint check, build and removal. Its contents are only
    /// valid until the next of those calls.
    /// </summary>
    private List<Vector3Int> _customFootprintCoords = new List<Vector3Int>();
    /// <summary>
    /// Lakes and rivers waiting to be written into waterCoords. InitWaterVoxels consumes and clears
    /// both lists.
    /// </summary>
    private List<LakePolygon> _lakes = new List<LakePolygon>();
    private List<RamSpline> _rivers = new List<RamSpline>();

    /// <summary>
    /// Builds chunkDatas from VoxelManager's saved voxel dimensions. It runs only once, because
    /// _startingChunk becomes non-negative afterwards.
    /// </summary>
    private void InitChunkDataArray()
    {
        if (this._startingChunk >= 0)
        {
            // already initialized
            return;
        }

        SavedVoxelDataCollection compressedVoxData = VoxelManager.instance.compressedVoxData;

        this._xNumChunks = compressedVoxData.xNum;
        this._yNumChunks = compressedVoxData.yNum;
        this._zNumChunks = compressedVoxData.zNum;
        this._startingChunk = compressedVoxData.startingChunk;

        // One slot per chunk in the loaded span. For example, 4 by 2 by 4 chunks gives 32 entries.
        int length = this._xNumChunks * this._yNumChunks * this._zNumChunks;
        this.chunkDatas = new ChunkGridData[length];

        for (int i = 0; i < length; i++)
        {
            // Init is called on the array element in place, so each chunk's own dictionaries and
            // sets are created.
            this.chunkDatas[i].Init();
        }
    }
    
    /// <summary>
    /// Builds the chunk tables before anything writes into them. InitWaterVoxels runs last because
    /// it needs chunk indices, and only lakes and rivers registered before this call become water.
    /// </summary>
    public void Init()
    {
        this.InitChunkDataArray();
        this.coordToFrill.isSurfaceFrills = false;
        this.coordToFrill.Init();
        this.InitWaterVoxels();
    }

    /// <summary>
    /// Asks VoxelManager for the packed chunk id and the index inside the chunk, then turns the id
    /// into an array slot. Returns false with chunkIndex -1 when the chunk lies outside the loaded
    /// span; coordIndex is still written in that case and must not be used.
    /// </summary>
    public bool GetChunkIndexAndCoordIndexFromCoord(in int x, in int y, in int z, out int chunkIndex, out ushort coordIndex)
    {
        if (this._startingChunk < 0)
        {
            InitChunkDataArray();
        }

        VoxelManager.GetChunkAndIndex(in x, in y, in z, out int chunkId, out coordIndex);

        chunkIndex = this.GetChunkArrayIndexFromId(in chunkId);

        return chunkIndex >= 0;
    }

    /// <summary>
    /// Revert the GetChunkIndexAndCoordIndexFromCoord operation
    /// </summary>
    public int GetChunkIdFromArrayIndex(in int chunkIndex)
    {
        // Reverses the flat index back into a packed id. Out-of-range slots return -1.
        if (chunkIndex < 0 || chunkIndex >= this._xNumChunks * this._yNumChunks * this._zNumChunks)
        {
            return -1;
        }

        // Splits the slot into chunk offsets and adds them to the starting id's byte fields. For
        // example, with 4 by 2 chunks per layer, slot 13 gives x=1, y=1, z=1, which is
        // _startingChunk + 1 + (1<<8) + (1<<16). This only stays correct while each field plus its
        // offset fits in eight bits.
        return this._startingChunk
            + (chunkIndex % this._xNumChunks)
            + (((chunkIndex / this._xNumChunks) % this._yNumChunks) << 8)
            + ((chunkIndex / (this._xNumChunks * this._yNumChunks)) << 16);
    }

    /// <summary>
    /// Revert the GetChunkIndex portion of GetChunkIndexAndCoordIndexFromCoord.
    /// </summary>
    public Vector3Int GetCoordFromIndices(in int chunkIndex, in ushort coordIndex)
    {
        // Out-of-range slots return int.MinValue on every axis as a sentinel instead of a
        // coordinate.
        if (chunkIndex < 0 || chunkIndex >= this._xNumChunks * this._yNumChunks * this._zNumChunks)
        {
            return new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
        }

        Vector3Int coord = VoxelManager.GetChunkPosFromId(in this._startingChunk);
        // The code treats chunks as 30 voxels per side, with coordIndex = lx + ly*30 + lz*900. For
        // example, coordIndex 1234 splits into local (4, 11, 1), since 4 + 11*30 + 1*900 = 1234.
        // Each axis adds the chunk offset times 30 to the starting chunk's position.
        coord.x += (chunkIndex % this._xNumChunks) * 30 + (coordIndex % 30);
        coord.y += ((chunkIndex / this._xNumChunks) % this._yNumChunks) * 30 + ((coordIndex / 30) % 30);
        coord.z += (chunkIndex / (this._xNumChunks * this._yNumChunks)) * 30 + (coordIndex / 900);
        return coord;
    }

    /// <summary>
    /// Converts a chunkId to the index within the chunkData array
    /// </summary>
    public int GetChunkArrayIndexFromId(in int chunkId)
    {
        // Unpacks each eight-bit field of the id and subtracts the starting chunk's field. With a
        // start of (2,0,3) and an id of (5,1,3), the offset is (3,1,0), which becomes slot 3 + 1*4
        // + 0 when xNum is 4. Fields below the start give negative offsets and are rejected.
        int x = (chunkId & 0x00ff) - (this._startingChunk & 0x00ff);
        int y = ((chunkId >> 8) & 0x00ff) - ((this._startingChunk >> 8) & 0x00ff);
        int z = ((chunkId >> 16) & 0x00ff) - ((this._startingChunk >> 16) & 0x00ff);

        if (x < 0 || x >= this._xNumChunks || z < 0 || z >= this._zNumChunks || y < 0 || y >= this._yNumChunks)
        {
            return -1;
        }

        return x + y * this._xNumChunks + z * this._xNumChunks * this._yNumChunks;
    }

    public void FinalizePropVoxAssoc(){
        this.coordToFrill.ExportData();
    }

    /// <summary>
    /// Clears the per-frame flag, so the first check next frame that tests it rebuilds the player
    /// voxels.
    /// </summary>
    private void LateUpdate ()
    {
        this.updatedPlayerVoxels = false;
    }

    /// <summary>
    /// Rebuilds playerVoxels and finds which voxels changed. The old set is copied into the cache;
    /// each newly added voxel is removed from the cache if it was already there and added if not.
    /// With old {A,B} and new {B,C}, the cache ends as {A,C}. The chunk of each changed voxel is
    /// then marked as modified.
    /// </summary>
    private void UpdatePlayerVoxels()
    {
        this._cachedPlayerVoxelsChanges.Clear();
        foreach (Vector3Int vox in this.playerVoxels)
            this._cachedPlayerVoxelsChanges.Add(vox);
        
        this.playerVoxels.Clear();
        foreach (NetworkedPlayer pg in GameState.instance.allPlayers.Values)
        {
            if (pg.display == null)
                continue;
            
            foreach (Vector3Int vox in pg.display.playerVoxels)
            {
                // Add returns false for a voxel that another player already reported, so a shared
                // voxel is toggled in the cache only once.
                if (this.playerVoxels.Add(vox))
                {
                    if (!this._cachedPlayerVoxelsChanges.Remove(vox))
                    {
                        this._cachedPlayerVoxelsChanges.Add(vox);
                    }
                }
            }
        }

        foreach (Vector3Int vox in this._cachedPlayerVoxelsChanges)
        {
            int chunkId = VoxelManager.GetChunkId(in vox);
            MachineManager.instance.modifiedGridChunks.Add(chunkId);
        }

        this.updatedPlayerVoxels = true;
    }

    /// <summary>
    /// Returns the live field, not a copy, so callers see later rebuilds. Callers that pass false
    /// get whatever the last refresh produced.
    /// </summary>
    public HashSet<Vector3Int> GetAllPlayerVoxels(bool runUpdateFirst = true)
    {
        if (runUpdateFirst)
        {
            UpdatePlayerVoxels();
        }

        return this.playerVoxels;
    }

    public void ClearAllProtectionZonesCheat()
    {
    }

    #region checking

    public bool CheckProtectionOverlap(GridInfo gridObject)
    {
        Vector3Int minInt = gridObject.MinInt;
        Vector3Int maxInt = gridObject.MaxInt;

        return this.CheckProtectionOverlap(minInt, maxInt);
    }

    /// <summary>
    /// Visits every voxel of the inclusive box and stops at the first protected one, so the cost
    /// grows with the box volume times the number of protection ranges.
    /// </summary>
    public bool CheckProtectionOverlap(Vector3Int minInt, Vector3Int maxInt)
    {
        for (int x = minInt.x; x <= maxInt.x; ++x)
        {
            bool inX = x >= minInt.x && x <= maxInt.x;
            for (int y = minInt.y; y <= maxInt.y; ++y)
            {
                bool inXY = y >= minInt.y && y <= maxInt.y && inX;

                for (int z = minInt.z; z <= maxInt.z; ++z)
                {
                    Vector3Int coord = new Vector3Int(x, y, z);
                    if (this.IsProtected(in coord))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Allocates a fresh list for the invalid coordinates and hands the work to the overload that
    /// reports CheckOptions flags.
    /// </summary>
    public bool CheckBuildableAt(ref GridInfo gridObject, CheckOptions options, out CheckOptions result, out List<Vector3Int> invalidCoordinates)
    {
        invalidCoordinates = new List<Vector3Int>();
        
        return this.CheckBuildableAt(in gridObject.minPos, gridObject.MaxInt, gridObject.GridClearance, options, out result, ref invalidCoordinates);
    }

    /// <summary>
    /// Collects every failing coordinate and ORs the failure flags into result instead of stopping
    /// at the first failure. The core box and a clearance shell are checked through CoordIsValid,
    /// then optionally a water column. A null list returns false with result still None.
    /// </summary>
    public bool CheckBuildableAt(in Vector3Int minInt, in Vector3Int maxInt, int gridClearance, CheckOptions options, out CheckOptions result, ref List<Vector3Int> invalidCoordinates)
    {
        result = CheckOptions.None;
        if (invalidCoordinates == null)
        {
            return false;
        }

        bool inX = false;
        bool inXZ = false;
        bool inXYZ = false;
        Vector3Int coord = new Vector3Int();

        bool usesClearance = gridClearance > 0;
        // The shell grows by the full clearance in x and z but by at most one voxel in y. A
        // clearance of 3 extends y by 1, and a clearance of 0 adds no shell at all.
        int yMinBound = Math.Min(1, gridClearance);
        bool checkWaterInFutureBuild = (options & CheckOptions.CheckWater) > 0;

        // Height of the water column checked above the bottom of the box. It matches the constant
        // 5 used in the boolean overload and in CheckEmptySpaceAt.
        const int futureWaterCoordCount = 5; // instantly disallow team from building structures whose future bounding box covers water

        // loop over xz plane
        // loop over all y for every plane
        // water is checked separately, as the y loop will not visit the expanded '2d' plane near the bottom/top of structures

        for (int x = minInt.x - gridClearance; x <= maxInt.x + gridClearance; x++)
        {
            inX = x >= minInt.x && x <= maxInt.x;
            for (int z = minInt.z - gridClearance; z <= maxInt.z + gridClearance; z++)
            {
                inXZ = inX && z >= minInt.z && z <= maxInt.z;
                for (int y = minInt.y - yMinBound; y <= maxInt.y + yMinBound; y++)
                {
                    // Despite the name, inXYZ is true when the voxel lies outside the object's own
                    // box, that is in the clearance shell. With box (0,0,0)-(1,1,1), the voxel
                    // (0,2,0) has inXZ true but y above maxY, so it counts as shell.
                    inXYZ = !inXZ || y < minInt.y || y > maxInt.y;

                    coord.x = x;
                    coord.y = y;
                    coord.z = z;
                    
                    if (!this.CoordIsValid(in coord, usesClearance, inXYZ, options, out CheckOptions optionsResult))
                    {
                        // Contains is a linear scan; it keeps a voxel from being listed twice when
                        // the main pass and the water pass both fail on it.
                        if (!invalidCoordinates.Contains(coord))
                        {
                            invalidCoordinates.Add(coord);
                        } 
                        result |= optionsResult;
                    }
                }

                // The main pass only reaches one voxel above the top of the box, so water is
                // scanned separately in each expanded column. With minY 10 and maxY 12 the scan
                // covers y 10 through 16.
                if (checkWaterInFutureBuild)
                {
                    // for each expanded xz coordinate, check 5 voxels above minimum bound
                    // as above loop will not check '2D' coordinates that would enter water with a max placement
                    for (int y = minInt.y; y < maxInt.y + futureWaterCoordCount; y++)
                    {
                        coord.x = x;
                        coord.y = y;
                        coord.z = z;

                        if (this.CheckWaterVoxelAt(in coord))
                        {
                            result |= CheckOptions.CheckWater;
                            if (!invalidCoordinates.Contains(coord))
                            {
                                invalidCoordinates.Add(coord);
                            }
                        }
                    }
                }
            }
        }

        return result == CheckOptions.None;
    }

    /// <summary>
    /// Tests a single voxel and returns at the first failing check, so result holds exactly one
    /// flag on failure. Shell voxels can only fail on personal clearance or water; core voxels are
    /// checked for machines, then protection and obstruction, players, others' clearance and
    /// terrain, and finally water.
    /// </summary>
    public bool CoordIsValid(in Vector3Int coord, bool usesClearance, bool isInClearance, CheckOptions options, out CheckOptions result)
    {
        result = CheckOptions.None;

        bool checkVoxels = (options & CheckOptions.CheckVoxels) > 0;
        bool checkWater = (options & CheckOptions.CheckWater) > 0;
        bool checkProtection = (options & CheckOptions.CheckProtected) > 0;
        bool checkOthersClearance = (options & CheckOptions.CheckOthersClearance) > 0;
        bool checkObstruction = (options & CheckOptions.CheckObstruction) > 0;
        bool checkObstacle = (options & CheckOptions.CheckPlayer) > 0;
        bool checkPersonalClearance = (options & CheckOptions.CheckPersonalClearance) > 0;
        bool checkOtherMachiens = (options & CheckOptions.CheckOtherMachines) > 0;

        int x = coord.x;
        int y = coord.y;
        int z = coord.z;
        
        // A voxel outside the loaded chunks is reported with CheckCoordOutOfBounds rather than
        // treated as empty.
        if (!this.GetChunkIndexAndCoordIndexFromCoord(in x, in y, in z, out int chunkIndex, out ushort coordIndex))
        {
            result |= CheckOptions.CheckCoordOutOfBounds;
            return false;
        }

        ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];

        if (isInClearance)
        {
            // A machine standing in this object's shell blocks it only if that machine uses
            // clearance of its own; machines without clearance may sit in another object's shell.
            if (checkPersonalClearance && chunkData.coordToObj.TryGetValue(coordIndex, out GenericMachineInstanceRef targetClearanceMachine))
            {
                if (targetClearanceMachine.MyGridInfo.GridClearance > 0)
                {
                    result |= CheckOptions.CheckPersonalClearance;
                    return false;
                }
            }
        }
        else
        {
            if (checkOtherMachiens && chunkData.coordToObj.ContainsKey(coordIndex))
            {
                result |= CheckOptions.CheckOtherMachines;
                return false;
            }

            // While FlowManager.isTransitioning is set, protection and frill obstruction are not
            // enforced.
            if (!FlowManager.isTransitioning)
            {
                if (checkProtection && this.IsProtected(in coord, in chunkIndex, in coordIndex))
                {
                    result |= CheckOptions.CheckProtected;
                    return false;
                }

                if (checkObstruction && chunkData.coordToObstruction.ContainsKey(coordIndex))
                {
                    result |= CheckOptions.CheckObstruction;
                    return false;
                }
            }

            if (checkObstacle)
            {
                // The player voxels are rebuilt lazily, at most once per frame, because this
                // method runs once per voxel.
                if (!this.updatedPlayerVoxels)
                {
                    UpdatePlayerVoxels();
                }
                if (this.playerVoxels.Contains(coord))
                {
                    result |= CheckOptions.CheckPlayer;
                    return false;
                }
            }
            
            // Only objects that use clearance are kept out of voxels that other objects' shells
            // cover; an object with zero clearance may be placed there.
            if (checkOthersClearance && usesClearance && chunkData.coordClearanceCheck.TryGetValue(coordIndex, out int coordClearance) && coordClearance > 0)
            {
                result |= CheckOptions.CheckOthersClearance;
                return false;
            }

            if (checkVoxels && VoxelManager.instance.CheckVoxel(x, y, z, false))
            {
                result |= CheckOptions.CheckVoxels;
                return false;
            }
        }

        // Water is tested for shell and core voxels alike.
        if (checkWater && this.CheckWaterVoxelAt(in coord))
        {
            result |= CheckOptions.CheckWater;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Picks the box check unless the grid info has a custom voxel footprint. In that case the
    /// shared scratch list is filled with the footprint's voxels and each voxel is checked
    /// individually.
    /// </summary>
    public bool CheckBuildableAt(ref GridInfo gridObject, CheckOptions options, bool forceSkipCustomFootprint = false)
    {
        if (forceSkipCustomFootprint || !gridObject.HasCustomVoxelFootprint)
        {
            return this.CheckBuildableAt(in gridObject.minPos, gridObject.MaxInt, gridObject.GridClearance, options);
        }
        else
        {
            this._customFootprintCoords.Clear();
            WELVEREL_Utils.GetAllCoordsNonAlloc(in gridObject, ref this._customFootprintCoords);
            return this.CheckBuildableAt(in this._customFootprintCoords, gridObject.GridClearance, options);
        }
    }

    /// <summary>
    /// Treats every listed voxel as core, so no clearance shell is examined here, and stops at the
    /// first failure. An empty list is buildable.
    /// </summary>
    public bool CheckBuildableAt(in List<Vector3Int> coords, int gridClearance, CheckOptions options)
    {
        bool valid = true;

        bool usesClearance = gridClearance > 0;

        CheckOptions result = CheckOptions.None;

        for (int i = 0; i < coords.Count; i++)
        {
            if (!this.CoordIsValid(coords[i], usesClearance, false, options, out CheckOptions optionsResult))
            {
                result |= optionsResult;
                valid = false;
                break;
            }
        }

        return valid;
    }

    /// <summary>
    /// Boolean-only variant that returns false as soon as any voxel fails, including a voxel of the
    /// expanded box that lies outside the loaded chunks. Machine, protection, obstruction, player
    /// and others' clearance checks run whatever the options; only terrain voxels and water depend
    /// on the flags.
    /// </summary>
    public bool CheckBuildableAt(in Vector3Int minInt, in Vector3Int maxInt, int gridClearance, CheckOptions options)
    {
        if (!this.updatedPlayerVoxels)
        {
            UpdatePlayerVoxels();
        }

        bool valid = true;
        bool inX = false;
        bool inXZ = false;
        bool inXYZ = false;
        Vector3Int coord = new Vector3Int();

        bool usesClearance = gridClearance > 0;
        int yMinBound = Math.Min(1, gridClearance);
        bool checkVoxels = (options & CheckOptions.CheckVoxels) > 0;
        bool checkWater = (options & CheckOptions.CheckWater) > 0;

        // loop over xz plane
        // loop over all y for every plane
        // water is checked seperately, as the above loop will not visit the below the expanded 'plane' at the bottom

        for (int x = minInt.x - gridClearance; x <= maxInt.x + gridClearance; x++)
        {
            inX = x >= minInt.x && x <= maxInt.x;
            for (int y = minInt.y - yMinBound; y <= maxInt.y + yMinBound; y++)
            {
                // Here the loops run x, y, z, so inXZ actually tracks the x and y bounds, and z is
                // tested in the next line.
                inXZ = inX && y >= minInt.y && y <= maxInt.y;
                for (int z = minInt.z - gridClearance; z <= maxInt.z + gridClearance; z++)
                {
                    inXYZ = !inXZ || z < minInt.z || z > maxInt.z;

                    coord.x = x;
                    coord.y = y;
                    coord.z = z;

                    if (!this.GetChunkIndexAndCoordIndexFromCoord(in x, in y, in z, out int chunkIndex, out ushort coordIndex))
                    {
                        return false;
                    }

                    ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];

                    if (inXYZ)
                    {
                        // Same rule as in CoordIsValid: a shell voxel fails only when its occupant
                        // uses clearance itself.
                        if (chunkData.coordToObj.TryGetValue(coordIndex, out GenericMachineInstanceRef targetMachine) && targetMachine.MyGridInfo.GridClearance > 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (chunkData.coordToObj.ContainsKey(coordIndex))
                        {
                            return false;
                        }

                        if (!FlowManager.isTransitioning && (this.IsProtected(in coord, in chunkIndex, in coordIndex) || chunkData.coordToObstruction.ContainsKey(coordIndex)))
                        {
                            return false;
                        }
                        
                        if (this.playerVoxels.Contains(coord))
                        {
                            return false;
                        }

                        if (usesClearance && chunkData.coordClearanceCheck.TryGetValue(coordIndex, out int coordClearance) && coordClearance > 0)
                        {
                            return false;
                        }

                        if (checkVoxels)
                        {
                            if (VoxelManager.instance.CheckVoxel(x, y, z, false))
                            {
                                return false;
                            }
                        } 
                    }
                }
            }
        }

        if (checkWater)
        {
            // Water pass over every expanded column, from the bottom of the box to four voxels
            // above its top, as in the reporting overload.
            for (int x = minInt.x - gridClearance; x <= maxInt.x + gridClearance; x++)
            {
                for (int z = minInt.z - gridClearance; z <= maxInt.z + gridClearance; z++)
                {
                    // for each expanded xz coordinate, check 5 voxels above minimum bound
                    // as above loop will not check '2D' coordinates that would enter water with a max placement
                    for (int y = minInt.y; y < maxInt.y + 5; y++)
                    {
                        coord.x = x;
                        coord.y = y;
                        coord.z = z;

                        if (this.CheckWaterVoxelAt(in coord))
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return valid;
    }

    /// <summary>
    /// Reporting variant driven by the grid info. It always checks terrain voxels and never checks
    /// water.
    /// </summary>
    public bool CheckBuildableAt(GridInfo gridObject, out List<Vector3Int> invalidCoordinates)
    {
        invalidCoordinates = new List<Vector3Int>();

        int gridClearance = gridObject.GridClearance;
        Vector3Int minInt = gridObject.MinInt;
        Vector3Int maxInt = gridObject.MaxInt;

        return this.CheckBuildableAt(minInt, maxInt, gridClearance, true, ref invalidCoordinates);
    }

    /// <summary>
    /// Always rebuilds the player voxels, then records each failing voxel in the list instead of
    /// stopping. A voxel outside the loaded chunks counts as failing. Core checks run in this
    /// order: machines, terrain voxels, protection or obstruction, players, then others' clearance.
    /// </summary>
    public bool CheckBuildableAt(Vector3Int minInt, Vector3Int maxInt, int gridClearance, bool checkVoxels, ref List<Vector3Int> invalidCoordinates)
    {
        UpdatePlayerVoxels();

        bool valid = true;

        bool usesClearance = gridClearance > 0;
        int yMinBound = Math.Min(1, gridClearance);

        // loop over xz plane
        // loop over all y for every plane

        for (int x = minInt.x - gridClearance; x <= maxInt.x + gridClearance; x++)
        {
            bool inX = x >= minInt.x && x <= maxInt.x;
            for (int y = minInt.y - yMinBound; y <= maxInt.y + yMinBound; y++)
            {
                bool inXZ = inX && y >= minInt.y && y <= maxInt.y;
                
                for (int z = minInt.z - gridClearance; z <= maxInt.z + gridClearance; z++)
                {
                    bool inXYZ = !inXZ || z < minInt.z || z > maxInt.z;

                    Vector3Int coord = new Vector3Int(x, y, z);

                    bool coordIsValid = this.GetChunkIndexAndCoordIndexFromCoord(in x, in y, in z, out int chunkIndex, out ushort coordIndex);

                    if (coordIsValid)
                    {
                        ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];
                        if (inXYZ)
                        {
                            if (chunkData.coordToObj.TryGetValue(coordIndex, out GenericMachineInstanceRef targetMachine) && targetMachine.MyGridInfo.GridClearance > 0)
                            {
                                if (invalidCoordinates == null)
                                {
                                    return false;
                                }
                                coordIsValid = false;
                            }
                        }
                        else
                        {
                            if (chunkData.coordToObj.ContainsKey(coordIndex))
                            {
                                coordIsValid = false;
                            }
                            else if (checkVoxels && VoxelManager.instance.CheckVoxel(in coord))
                            {
                                coordIsValid = false;
                            }
                            else if (!FlowManager.isTransitioning && (this.IsProtected(in coord, in chunkIndex, in coordIndex) || chunkData.coordToObstruction.ContainsKey(coordIndex)))
                            {
                                coordIsValid = false;
                            }
                            else if (this.playerVoxels.Contains(coord))
                            {
                                coordIsValid = false;
                            }
                            else if (usesClearance && chunkData.coordClearanceCheck.TryGetValue(coordIndex, out int coordClearance) && coordClearance > 0)
                            {
                                coordIsValid = false;
                            }
                        }
                    }

                    if (!coordIsValid && invalidCoordinates != null)
                    {
                        valid = false;
                        invalidCoordinates.Add(coord);
                    }
                }
            }
        }

        return valid;
    }

    /// <summary>
    /// Converts the coordinate to indices; a coordinate outside the loaded chunks is reported as
    /// not empty.
    /// </summary>
    public bool CheckEmptySpaceAt(Vector3Int coord, CheckOptions options = CheckOptions.CheckProtected)
    {
        if (!this.GetChunkIndexAndCoordIndexFromCoord(coord.x, coord.y, coord.z, out int chunkIndex, out ushort coordIndex))
        {
            return false;
        }

        return this.CheckEmptySpaceAt(in chunkIndex, in coordIndex, options);
    }

    /// <summary>
    /// A voxel is empty when it has no machine and no terrain voxel, optionally has no water in a
    /// five-voxel column starting at it, and, when CheckProtected is set (the default), is neither
    /// protected nor obstructed outside a transition. Players and clearance are not considered
    /// here.
    /// </summary>
    public bool CheckEmptySpaceAt(in int chunkIndex, in ushort coordIndex, CheckOptions options = CheckOptions.CheckProtected)
    {
        if (chunkIndex < 0)
        {
            return false;
        }

        ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];

        if (chunkData.coordToObj.ContainsKey(coordIndex))
        {
            return false;
        }

        // The indices are turned back into a world coordinate because the terrain, water and
        // range-protection checks take coordinates.
        Vector3Int coord = this.GetCoordFromIndices(in chunkIndex, in coordIndex);

        if (VoxelManager.instance.CheckVoxel(in coord))
		{
            return false;
		}

        bool checkWater = (options & CheckOptions.CheckWater) > 0;

        if (checkWater)
        {
            Vector3Int waterCoord = coord;
            for (int y = coord.y; y < coord.y + 5; y++)
            {
                waterCoord.y = y;
                if (this.CheckWaterVoxelAt(in waterCoord))
                {
                    return false;
                }
            }
        }

        bool checkProtection = (options & CheckOptions.CheckProtected) > 0;

        if (checkProtection && !FlowManager.isTransitioning && (this.IsProtected(in coord, in chunkIndex, in coordIndex) || chunkData.coordToObstruction.ContainsKey(coordIndex)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the boolean overload with only CheckVoxels, so terrain voxels are checked but water is
    /// not; the other core checks still run.
    /// </summary>
    public bool CheckBuildableIncludingVoxelsAt(GridInfo gridObject)
    {
        int gridClearance = gridObject.GridClearance;
        Vector3Int minInt = gridObject.MinInt;
        Vector3Int maxInt = gridObject.MaxInt;
        return this.CheckBuildableAt(in minInt, in maxInt, gridClearance, CheckOptions.CheckVoxels);
    }

    public bool CheckBuildableSurfaceBelow(GridInfo gridObject)
    {
        return this.CheckBuildableSurfaceBelow(gridObject.MinInt, gridObject.MaxInt);
    }

    /// <summary>
    /// Requires every column under the footprint to have a non-empty voxel at minY-1. A machine, a
    /// terrain voxel, or a protected or obstructed voxel all count as support, and so does a voxel
    /// outside the loaded chunks, since CheckEmptySpaceAt reports that as not empty.
    /// </summary>
    public bool CheckBuildableSurfaceBelow(Vector3Int minInt, Vector3Int maxInt)
    {
        for (int x = minInt.x; x <= maxInt.x; x++)
        {
            for (int z = minInt.z; z <= maxInt.z; z++)
            {
                Vector3Int coord = new Vector3Int(x, minInt.y - 1, z);

                if (this.CheckEmptySpaceAt(coord))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Distance 0 tests the footprint's own bottom layer, so the result is true only when that
    /// whole layer is water.
    /// </summary>
    public bool CheckBottomSubmergedInWater(GridInfo gridObject)
    {
        return this.CheckWaterSurfaceBelow(gridObject, 0);
    }

    /// <summary>
    /// The default distance of -1 tests the layer directly below the footprint.
    /// </summary>
    public bool CheckWaterSurfaceBelow(GridInfo gridObject, int distance = -1)
    {
        return this.CheckWaterSurfaceBelow(gridObject.MinInt, gridObject.MaxInt, distance);
    }

    /// <summary>
    /// Every column of the footprint must have water at y = minY + distance. A column outside the
    /// loaded chunks fails the whole test, while an empty footprint with min above max passes.
    /// </summary>
    public bool CheckWaterSurfaceBelow(Vector3Int minInt, Vector3Int maxInt, int distance = -1)
    {
        for (int x = minInt.x; x <= maxInt.x; x++)
        {
            for (int z = minInt.z; z <= maxInt.z; z++)
            {
                if (!this.GetChunkIndexAndCoordIndexFromCoord(in x, minInt.y + distance, in z, out int chunkIndex, out ushort coordIndex))
                {
                    return false;
                }

                if (!this.CheckWaterVoxelAt(in chunkIndex, in coordIndex))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool CheckWaterVoxelAt(in Vector3Int coord)
    {
        if (!this.GetChunkIndexAndCoordIndexFromCoord(coord.x, coord.y, coord.z, out int chunkIndex, out ushort coordIndex))
        {
            return false;
        }

        return this.CheckWaterVoxelAt(in chunkIndex, in coordIndex);
    }

    /// <summary>
    /// A negative chunk index counts as dry, so callers may pass the result of a failed lookup.
    /// </summary>
    public bool CheckWaterVoxelAt(in int chunkIndex, in ushort coordIndex)
    {
        if (chunkIndex < 0)
        {
            return false;
        }

        return this.chunkDatas[chunkIndex].waterCoords.Contains(coordIndex);
    }

    /// <summary>
    /// Creates the set for this voxel on first use; the HashSet ignores a second registration of
    /// the same inserter. Coordinates outside the loaded chunks are ignored.
    /// </summary>
    public void RegisterInserter(MachineInstanceRef<InserterInstance> inserterRef, Vector3Int loc)
    {
        if (!this.GetChunkIndexAndCoordIndexFromCoord(loc.x, loc.y, loc.z, out int chunkIndex, out ushort coordIndex))
        {
            return;
        }

        if (!this.chunkDatas[chunkIndex].inserterConnections.TryGetValue(coordIndex, out HashSet<MachineInstanceRef<InserterInstance>> currentInserters))
        {
            currentInserters = new HashSet<MachineInstanceRef<InserterInstance>>();
            this.chunkDatas[chunkIndex].inserterConnections[coordIndex] = currentInserters;
        }
        currentInserters.Add(inserterRef);
    }

    /// <summary>
    /// Removes the inserter but leaves the set in place even when it becomes empty.
    /// </summary>
    public void UnregisterInserter(MachineInstanceRef<InserterInstance> inserterRef, Vector3Int loc)
    {
        if (!this.GetChunkIndexAndCoordIndexFromCoord(loc.x, loc.y, loc.z, out int chunkIndex, out ushort coordIndex))
        {
            return;
        }

        if (this.chunkDatas[chunkIndex].inserterConnections.TryGetValue(coordIndex, out HashSet<MachineInstanceRef<InserterInstance>> currentInserters))
        {
            currentInserters.Remove(inserterRef);
        }
    }

    public void CheckInserterChanges(in Vector3Int coord)
    {
        if (!this.GetChunkIndexAndCoordIndexFromCoord(coord.x, coord.y, coord.z, out int chunkIndex, out ushort coordIndex))
        {
            return;
        }

        this.CheckInserterChanges(in chunkIndex, in coordIndex);
    }

    /// <summary>
    /// Refreshes every inserter registered at the voxel. It does not check chunkIndex, so callers
    /// must pass a valid index from a successful lookup.
    /// </summary>
    public void CheckInserterChanges(in int chunkIndex, in ushort coordIndex)
    {
        if (this.chunkDatas[chunkIndex].inserterConnections.TryGetValue(coordIndex, out HashSet<MachineInstanceRef<InserterInstance>> currentInserters))
        {
            foreach (MachineInstanceRef<InserterInstance> inserterRef in currentInserters)
            {
                ref InserterInstance inserter = ref inserterRef.Get();
                inserter.RefreshConnections();
            }
        }
    }

    /// <summary>
    /// The loop starts from minPos and only changes x and z, so only inserters at the footprint's
    /// bottom layer are refreshed.
    /// </summary>
    public void CheckAllInserterPorts(in GridInfo info)
    {
        Vector3Int minInt = info.minPos;

        for (Vector3Int coord = minInt, boundsMax = info.MaxInt; coord.x <= boundsMax.x; coord.x++)
            for (coord.z = minInt.z; coord.z <= boundsMax.z; coord.z++)
                this.CheckInserterChanges(in coord);
    }

    /// <summary>
    /// Replaces the machine's extra voxels. The old ones are cleared from coordToObj, the new ones
    /// are pointed at the machine, overwriting any existing occupant, and the list is copied into
    /// the stored build record. An invalid or unknown machine is only logged.
    /// </summary>
    public void UpdateExtraCoords(GenericMachineInstanceRef machineRef, in List<Vector3Int> coordsArray)
    {
        if (!machineRef.IsValid() || !this.objToCoords.TryGetValue(machineRef, out GridBuildData gridBuildInfo))
        {
            Debug.LogError(string.Format("Couldn't find a grid manager entry for {0}! {1}", machineRef, coordsArray));
            return;
        }

        for (int index = 0; index < gridBuildInfo.extraCoords.Length; ++index)
        {
            ref Vector3Int coord = ref gridBuildInfo.extraCoords[index];
            if (this.GetChunkIndexAndCoordIndexFromCoord(coord.x, coord.y, coord.z, out int chunkIndex, out ushort coordIndex))
            {
                this.chunkDatas[chunkIndex].coordToObj.Remove(coordIndex);
            }
        }

        for (int index = 0; index < coordsArray.Count; ++index)
        {
            Vector3Int coord = coordsArray[index];
            if (this.GetChunkIndexAndCoordIndexFromCoord(coord.x, coord.y, coord.z, out int chunkIndex, out ushort coordIndex))
            {
                this.chunkDatas[chunkIndex].coordToObj[coordIndex] = machineRef;
            }
        }

        gridBuildInfo.extraCoords = coordsArray.ToArray();
        // GridBuildData is a struct, so the changed copy must be written back for the new extra
        // voxels to be kept.
        this.objToCoords[machineRef] = gridBuildInfo;
    }

    /// <summary>
    /// Adds the packed id of every chunk that the box touches to MachineManager's modified-chunk
    /// set. With positive clearance the box grows on all three axes, including y, even though
    /// occupancy only grows y by one voxel.
    /// </summary>
    public static void MarkRangeAsModified(in Vector3Int minInt, in Vector3Int maxInt, in int gridClearance)
    {
        int maxX, maxY, maxZ;
        int thisChunk;

        if (gridClearance <= 0)
        {
            thisChunk = GridInfo.GetChunksRange(minInt, maxInt, out maxX, out maxY, out maxZ);
        }
        else
        {
            Vector3Int unbuildedMinInt = (minInt - Vector3Int.one * gridClearance);
            Vector3Int unbuildedMaxInt = (maxInt + Vector3Int.one * gridClearance);
            thisChunk = GridInfo.GetChunksRange(unbuildedMinInt, unbuildedMaxInt, out maxX, out maxY, out maxZ);
        }

        HashSet<int> hashPtr = MachineManager.instance.modifiedGridChunks;

        for (int x = 0; x <= maxX; x++)
        {
            for (int y = 0; y <= maxY; y++)
            {
                for (int z = 0; z <= maxZ; z++)
                {
                    // GetChunksRange returns the first chunk id and inclusive offsets. With
                    // offsets (1,0,1) this adds four ids: thisChunk, thisChunk+1, thisChunk+65536
                    // and thisChunk+65537.
                    hashPtr.Add(thisChunk + x + (y << 8) + (z << 16));
                }
            }
        }
    }

    /// <summary>
    /// Writes a machine into the grid. It records the build data, marks the touched chunks, then
    /// either replays the custom footprint or claims the box's voxels while raising the clearance
    /// counts of its shell. Transit cables return before anything is recorded, so they have no grid
    /// entry for RemoveObj to undo.
    /// </summary>
    public void BuildObj(GenericMachineInstanceRef machineRef)
    {
        if (!machineRef.IsValid())
        {
            Debug.LogError("Tried to build null Grid Object");
            return;
        }

        if (machineRef.typeIndex == MachineTypeEnum.TransitCable)
            return;

        GridInfo gridControllerRef = machineRef.MyGridInfo;

        int gridClearance = gridControllerRef.GridClearance;
        int minYClearance = Math.Min(1, gridClearance);
        Vector3Int minInt = gridControllerRef.MinInt;
        Vector3Int maxInt = gridControllerRef.MaxInt;

        GridBuildData gridBuildInfo = new GridBuildData
        {
            minCoord = minInt,
            maxCoord = maxInt,
            gridClearance = gridClearance,
            extraCoords = new Vector3Int[0]
        };

        Vector3Int arrayPosition;
        Vector3Int arrayEnd;

        if (gridControllerRef.HasCustomVoxelFootprint)
        {
            gridBuildInfo.usesModifyOperations = true;
            WELVEREL_Utils.CopySimpleStructArray(ref gridBuildInfo.modOperations, in gridControllerRef.voxelFootprintModifyOperations);

            // Maps each footprint operation's local box into world space using the current
            // rotation and offset.
            for (int i = 0; i < gridBuildInfo.modOperations.Length; i++)
            {
                ref ModifyOperationData data = ref gridBuildInfo.modOperations[i];

                data.skip = gridControllerRef.voxelFootprintModifyOperations[i].skip;

                // Rotation can swap which corner is lower on an axis, so the two mapped corners
                // are combined with TakeMin and TakeMax until minCoord and maxCoord enclose both.
                // The mapped points (5,0,1) and (3,0,4), for example, give min (3,0,1) and max
                // (5,0,4).
                Vector3Int mappedMax = gridControllerRef.MapFromLocalCoordinateWithRotationAndOffset(data.minCoord);
                Vector3Int mappedMin = gridControllerRef.MapFromLocalCoordinateWithRotationAndOffset(data.maxCoord);

                data.minCoord = mappedMax;
                WELVEREL_Utils.TakeMin(ref data.minCoord, mappedMin);
                data.maxCoord = mappedMin;
                WELVEREL_Utils.TakeMax(ref data.maxCoord, mappedMax);
            }
        }

        // The record has to exist before this method returns through either branch, because
        // RemoveObj and GetCoordsForObj can only find the machine through objToCoords.
        this.objToCoords[machineRef] = gridBuildInfo; // saves us the trouble of constructing the minInt and maxInt again

        GridManager.MarkRangeAsModified(minInt, maxInt, gridClearance);

        if (gridBuildInfo.usesModifyOperations)
        {
            this.BuildObjWithCustomFootprint(machineRef, ref gridControllerRef, gridClearance, in minInt, in maxInt, in gridBuildInfo);
            return;
        }

        arrayPosition = minInt;
        arrayEnd = maxInt;

        // Walks the core box plus a shell of gridClearance in x and z and at most one voxel in y.
        // RemoveObj walks the same region so the counts cancel out.
        for (int x = arrayPosition.x - gridClearance; x <= arrayEnd.x + gridClearance; x++)
        {
            bool inX = x >= arrayPosition.x && x <= arrayEnd.x;
            for (int y = arrayPosition.y - minYClearance; y <= arrayEnd.y + minYClearance; y++)
            {
                bool inXY = inX && y >= arrayPosition.y && y <= arrayEnd.y;
                for (int z = arrayPosition.z - gridClearance; z <= arrayEnd.z + gridClearance; z++)
                {
                    bool inXYZ = !inXY || z < arrayPosition.z || z > arrayEnd.z;
                    if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex))
                    {
                        // Shell voxels outside the loaded chunks are skipped silently; only
                        // missing core voxels are logged.
                        if (!inXYZ)
                        {
                            Debug.LogError(string.Format("Trying to build at invalid coordinates ({0}, {1}, {2})", x, y, z));
                        }
                        continue;
                    }

                    ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];

                    if (inXYZ)
                    {
                        // The shell count goes up by one, starting from zero when the voxel has no
                        // entry yet.
                        if (!chunkData.coordClearanceCheck.TryGetValue(coordIndex, out int coordGridRef))
                        {
                            coordGridRef = 0;
                        }
                        chunkData.coordClearanceCheck[coordIndex] = coordGridRef + 1;
                    }
                    else if (!chunkData.coordToObj.ContainsKey(coordIndex))
                    {
                        chunkData.coordToObj.Add(coordIndex, machineRef);
                        // Inserters at a newly claimed voxel are refreshed so that they can
                        // connect to the new machine.
                        this.CheckInserterChanges(in chunkIndex, in coordIndex);
                    }
                    else
                    {
                        // An occupied core voxel keeps its existing occupant; the conflict is only
                        // logged.
                        Debug.LogError(string.Format("Grid space ({0}, {1}, {2}) already occupied by {3}, cannot build {4}", x, y, z, chunkData.coordToObj[coordIndex], gridControllerRef));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a custom footprint. The clearance shell here grows by the full clearance on every
    /// axis, y included; then the footprint is assembled from the operations and each resulting
    /// voxel is claimed. RemoveObjWithCustomFootprint walks the same shell, so the counts stay
    /// balanced.
    /// </summary>
    private void BuildObjWithCustomFootprint(GenericMachineInstanceRef machineRef, ref GridInfo gridInfo, int gridClearance, in Vector3Int boundsMinInt, in Vector3Int boundsMaxInt, in GridBuildData gridBuildInfo)
    {
        // handle clearance
        if (gridClearance > 0)
        {
            for (int x = boundsMinInt.x - gridClearance; x <= boundsMaxInt.x + gridClearance; x++)
            {
                bool inX = x >= boundsMinInt.x && x <= boundsMaxInt.x;
                for (int y = boundsMinInt.y - gridClearance; y <= boundsMaxInt.y + gridClearance; y++)
                {
                    bool inXY = inX && y >= boundsMinInt.y && y <= boundsMaxInt.y;
                    for (int z = boundsMinInt.z - gridClearance; z <= boundsMaxInt.z + gridClearance; z++)
                    {
                        bool inXYZ = !inXY || z < boundsMinInt.z || z > boundsMaxInt.z;

                        if (inXYZ)
                        {
                            if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex))
                            {
                                Debug.LogError(string.Format("Trying to build at invalid coordinates ({0}, {1}, {2}) for {3}", x, y, z, machineRef));
                            }
                            else
                            {
                                ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];
                                if (!chunkData.coordClearanceCheck.TryGetValue(coordIndex, out int coordGridRef))
                                {
                                    coordGridRef = 0;
                                }
                                chunkData.coordClearanceCheck[coordIndex] = coordGridRef + 1;
                            }
                        }
                    }
                }
            }
        }

        // handle modify operations

        this._customFootprintCoords.Clear();
        Vector3Int coord = Vector3Int.zero;

        // Operations are applied in order: an add operation unions its box into the list and a
        // subtract operation removes its box, so a later add can restore voxels that an earlier
        // subtract removed. Operations flagged skip are ignored.
        for (int i = 0; i < gridBuildInfo.modOperations.Length; ++i)
        {
            ModifyOperationData data = gridBuildInfo.modOperations[i];
            if (data.skip)
            {
                continue;
            }

            Vector3Int dataMinCoord = data.minCoord;
            Vector3Int dataMaxCoord = data.maxCoord;

            for (int x = dataMinCoord.x; x <= dataMaxCoord.x; ++x)
            {
                for (int y = dataMinCoord.y; y <= dataMaxCoord.y; ++y)
                {
                    for (int z = dataMinCoord.z; z <= dataMaxCoord.z; ++z)
                    {
                        coord.x = x;
                        coord.y = y;
                        coord.z = z;

                        if (data.isSubtractOperation)
                        {
                            // Contains and Remove on a List are linear, so assembling the
                            // footprint costs roughly the footprint size times the number of
                            // voxels the operations cover.
                            if (this._customFootprintCoords.Contains(coord))
                            {
                                this._customFootprintCoords.Remove(coord);
                            }
                        }
                        else
                        {
                            if (!this._customFootprintCoords.Contains(coord))
                            {
                                this._customFootprintCoords.Add(coord);
                            }
                        }
                    }
                }
            }
        }

        // take completed footprint and add to coordToObj at every coordinate

        for (int i = 0; i < this._customFootprintCoords.Count; ++i)
        {
            coord = this._customFootprintCoords[i];
            int x = coord.x;
            int y = coord.y;
            int z = coord.z;

            if (!this.GetChunkIndexAndCoordIndexFromCoord(in x, in y, in z, out int chunkIndex, out ushort coordIndex))
            {
                Debug.LogError(string.Format("Trying to build at invalid coordinates ({0}, {1}, {2}) for {3}", x, y, z, machineRef));
            }
            else
            {
                ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];
                // A voxel that is already occupied keeps its occupant and is only logged, but its
                // inserters are still refreshed.
                if (!chunkData.coordToObj.ContainsKey(coordIndex))
                {
                    chunkData.coordToObj.Add(coordIndex, machineRef);
                }
                else
                {
                    Debug.LogError(string.Format("Grid space ({0}, {1}, {2}) already occupied by {3}, cannot build {4} for {5}", x, y, z, chunkData.coordToObj[coordIndex], gridInfo, machineRef));
                }
                this.CheckInserterChanges(in chunkIndex, in coordIndex);
            }
        }
    }

#endregion checking
    #region Getting

    /// <summary>
    /// Appends the stored footprint voxels of a machine, followed by its extra voxels, to the
    /// caller's list without clearing it; an unknown machine leaves the list unchanged. The box
    /// branch uses the stored corners, not the machine's current grid info.
    /// </summary>
    public void GetCoordsForObj(GenericMachineInstanceRef gridAligned, ref List<Vector3Int> coords)
    {
        Vector3Int arrayPosition;
        Vector3Int arrayEnd;
        Vector3Int coord = Vector3Int.zero;

        if (this.objToCoords.TryGetValue(gridAligned, out GridBuildData gridBuildInfo))
        {
            if (gridBuildInfo.usesModifyOperations)
            {
                for (int i = 0; i < gridBuildInfo.modOperations.Length; ++i)
                {
                    ModifyOperationData data = gridBuildInfo.modOperations[i];
                    if (data.skip)
                    {
                        continue;
                    }

                    Vector3Int dataMinCoord = data.minCoord;
                    Vector3Int dataMaxCoord = data.maxCoord;

                    for (int x = dataMinCoord.x; x <= dataMaxCoord.x; ++x)
                    {
                        for (int y = dataMinCoord.y; y <= dataMaxCoord.y; ++y)
                        {
                            for (int z = dataMinCoord.z; z <= dataMaxCoord.z; ++z)
                            {
                                coord.x = x;
                                coord.y = y;
                                coord.z = z;

                                // List.Remove drops only the first match, and it can also remove a
                                // matching coordinate that the caller put in the list earlier. Add
                                // operations append without checking for duplicates, unlike the
                                // build path.
                                if (data.isSubtractOperation)
                                {
                                    coords.Remove(coord);
                                }
                                else
                                {
                                    coords.Add(coord);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                arrayPosition = gridBuildInfo.minCoord;
                arrayEnd = gridBuildInfo.maxCoord;

                for (int x = arrayPosition.x; x <= arrayEnd.x; ++x)
                {
                    for (int y = arrayPosition.y; y <= arrayEnd.y; ++y)
                    {
                        for (int z = arrayPosition.z; z <= arrayEnd.z; ++z)
                        {
                            coord.x = x;
                            coord.y = y;
                            coord.z = z;
                            coords.Add(coord);
                        }
                    }
                }
            }

            coords.AddRange(gridBuildInfo.extraCoords);
        }
    }

    #endregion Getting
    #region Removing

    /// <summary>
    /// Undoes a build. The extra voxels are cleared first, then either the custom footprint or the
    /// box and its shell are released. The box comes from the machine's current grid info while the
    /// clearance comes from the stored record, so removal relies on the grid info still describing
    /// the box that was built.
    /// </summary>
    public void RemoveObj(GenericMachineInstanceRef machineRef)
    {
        if (!machineRef.IsValid())
        {
            return;
        }

        if (!this.objToCoords.TryGetValue(machineRef, out GridBuildData gridBuildInfo))
        {
            return;
        }

        int gridClearance = gridBuildInfo.gridClearance;
        int minYClearance = Math.Min(1, gridClearance);

        Vector3Int minInt = machineRef.MyGridInfo.MinInt;
        Vector3Int maxInt = machineRef.MyGridInfo.MaxInt;

        MarkRangeAsModified(in minInt, in maxInt, gridClearance);

        // Extra voxels are released first, and their inserters are refreshed one voxel at a time.
        for (int i = 0; i < gridBuildInfo.extraCoords.Length; ++i)
        {
            ref Vector3Int coord = ref gridBuildInfo.extraCoords[i];
            int x = coord.x;
            int y = coord.y;
            int z = coord.z;
            if (!this.GetChunkIndexAndCoordIndexFromCoord(in x, in y, in z, out int chunkIndex, out ushort coordIndex))
            {
                Debug.LogError(string.Format("Trying to remove at invalid coordinates ({0}) for {1}", coord, machineRef));
                continue;
            }
            this.chunkDatas[chunkIndex].coordToObj.Remove(coordIndex);
            this.CheckInserterChanges(in chunkIndex, in coordIndex);
        }

        if (gridBuildInfo.usesModifyOperations)
        {
            // For custom footprints the record is removed only after the helper runs, because the
            // helper rebuilds the voxel list through GetCoordsForObj, which needs the record.
            this.RemoveObjWithCustomFootprint(machineRef, in gridBuildInfo, gridClearance, in minInt, in maxInt);
            this.objToCoords.Remove(machineRef);
            return;
        }

        this.objToCoords.Remove(machineRef);

        Vector3Int arrayPosition = minInt;
        Vector3Int arrayEnd = maxInt;
        for (int x = arrayPosition.x - gridClearance; x <= arrayEnd.x + gridClearance; x++)
        {
            bool inX = x >= arrayPosition.x && x <= arrayEnd.x;
            for (int y = arrayPosition.y - minYClearance; y <= arrayEnd.y + minYClearance; y++)
            {
                bool inXY = inX && y >= arrayPosition.y && y <= arrayEnd.y;
                for (int z = arrayPosition.z - gridClearance; z <= arrayEnd.z + gridClearance; z++)
                {
                    bool inXYZ = !inXY || z < arrayPosition.z || z > arrayEnd.z;
                    if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex))
                    {
                        if (!inXYZ)
                        {
                            Debug.LogError(string.Format("Trying to remove at invalid coordinates ({0}, {1}, {2}) for {3}", x, y, z, machineRef));
                        }
                        continue;
                    }

                    ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];

                    if (inXYZ)
                    {
                        // Decrements the shell count and drops the key when the count is one or
                        // less, so IsClearanceRequired and the build checks stop seeing it.
                        if (chunkData.coordClearanceCheck.TryGetValue(coordIndex, out int coordGridRef))
                        {
                            if (coordGridRef <= 1)
                            {
                                chunkData.coordClearanceCheck.Remove(coordIndex);
                            }
                            else
                            {
                                chunkData.coordClearanceCheck[coordIndex] = coordGridRef - 1;
                            }
                        }
                    }
                    else if (chunkData.coordToObj.ContainsKey(coordIndex))
                    {
                        // Inserters at a freed voxel are refreshed so they can drop their
                        // connection to the removed machine.
                        chunkData.coordToObj.Remove(coordIndex);
                        this.CheckInserterChanges(in chunkIndex, in coordIndex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Releases a custom footprint. Shell counts are decremented over the same full-clearance
    /// region that BuildObjWithCustomFootprint incremented, then the footprint is recomputed from
    /// the stored operations and those voxels are cleared.
    /// </summary>
    private void RemoveObjWithCustomFootprint(GenericMachineInstanceRef machineRef, in GridBuildData gridBuildInfo, int gridClearance, in Vector3Int boundsMinInt, in Vector3Int boundsMaxInt)
    {
        // handle clearance
        if (gridClearance > 0)
        {
            for (int x = boundsMinInt.x - gridClearance; x <= boundsMaxInt.x + gridClearance; x++)
            {
                bool inX = x >= boundsMinInt.x && x <= boundsMaxInt.x;
                for (int y = boundsMinInt.y - gridClearance; y <= boundsMaxInt.y + gridClearance; y++)
                {
                    bool inXY = inX && y >= boundsMinInt.y && y <= boundsMaxInt.y;
                    for (int z = boundsMinInt.z - gridClearance; z <= boundsMaxInt.z + gridClearance; z++)
                    {
                        bool inXYZ = !inXY || z < boundsMinInt.z || z > boundsMaxInt.z;

                        if (inXYZ)
                        {
                            if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex))
                            {
                                Debug.LogError(string.Format("Trying to remove at invalid coordinates ({0}, {1}, {2}) for {3}", x, y, z, machineRef));
                            }
                            else
                            {
                                ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];
                                if (chunkData.coordClearanceCheck.TryGetValue(coordIndex, out int coordGridRef))
                                {
                                    if (coordGridRef <= 1)
                                    {
                                        chunkData.coordClearanceCheck.Remove(coordIndex);
                                    }
                                    else
                                    {
                                        chunkData.coordClearanceCheck[coordIndex] = coordGridRef - 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // handle modify operations

        this._customFootprintCoords.Clear();
        // GetCoordsForObj appends to the list, so the shared scratch list is cleared first. The
        // extra voxels it adds were already released by RemoveObj.
        this.GetCoordsForObj(machineRef, ref this._customFootprintCoords);

        for (int i = 0; i < this._customFootprintCoords.Count; ++i)
        {
            Vector3Int coord = this._customFootprintCoords[i];
            int x = coord.x;
            int y = coord.y;
            int z = coord.z;

            if (!this.GetChunkIndexAndCoordIndexFromCoord(in x, in y, in z, out int chunkIndex, out ushort coordIndex))
            {
                Debug.LogError(string.Format("Trying to build at invalid coordinates ({0}, {1}, {2}) for {3}", x, y, z, machineRef));
            }
            else
            {
                ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];
                if (chunkData.coordToObj.ContainsKey(coordIndex))
                {
                    chunkData.coordToObj.Remove(coordIndex);
                    this.CheckInserterChanges(in chunkIndex, in coordIndex);
                }
            }
        }
    }

    #endregion Removing
    #region Add/Remove range

    /// <summary>
    /// Stores a protection zone either as one range or as individual voxels, depending on its size.
    /// From (0,0,0) to (3,3,3) the product is 27, which is above 4, so the zone becomes a range;
    /// from (0,0,0) to (4,1,1) the product is 4, so its voxels are listed. A zone with zero extent
    /// on any axis has a product of 0 and always takes the per-voxel path.
    /// </summary>
    public void RegisterProtectedZone(ProtectionZone protectionZone)
    {
        Vector3Int vector3Int = protectionZone.minCoord - protectionZone.maxCoord;
        if (Mathf.Abs(vector3Int.x) * Mathf.Abs(vector3Int.y) * Mathf.Abs(vector3Int.z) > PROTECTION_VOXEL_GROUP_THRESHOLD)
        {
            // When the array is full it grows by five slots, so registering many large zones past
            // the initial 400 resizes it repeatedly.
            if (this.numProtectedRangeCoords >= this.protectedRangeCoords.Length)
            {
                Array.Resize(ref this.protectedRangeCoords, this.numProtectedRangeCoords + 5);
            }
            this.protectedRangeCoords[this.numProtectedRangeCoords] = new ZoneRange(protectionZone.minCoord, protectionZone.maxCoord);
            this.numProtectedRangeCoords++;
        }
        else
        {
            // Voxels of small zones that lie outside the loaded chunks are dropped.
            List<Vector3Int> zoneCoords = protectionZone.GetCoordsList();
            for (int i = 0; i < zoneCoords.Count; ++i)
            {
                Vector3Int coord = zoneCoords[i];
                if (this.GetChunkIndexAndCoordIndexFromCoord(coord.x, coord.y, coord.z, out int chunkIndex, out ushort coordIndex))
                {
                    this.chunkDatas[chunkIndex].protectedIndividualCoords.Add(coordIndex);
                }
            }
        }
    }

    #endregion Add/Remove range
    #region Queries

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsInProtectedRange(in Vector3Int coord)
    {
        int x = coord.x;
        int y = coord.y;
        int z = coord.z;

        return this.IsInProtectedRange(in x, in y, in z);
    }

    /// <summary>
    /// Linear scan over the registered ranges, with upper bounds exclusive. For a range from
    /// (0,0,0) to (3,3,3), the coordinate (2,2,2) is inside but (3,0,0) is not.
    /// </summary>
    public bool IsInProtectedRange(in int cx, in int cy, in int cz)
    {
        for (int i = 0, length = this.numProtectedRangeCoords; i < length; ++i)
        {
            ref readonly ZoneRange range = ref this.protectedRangeCoords[i];
            if (range.ax <= cx && cx < range.bx
                && range.ay <= cy && cy < range.by
                && range.az <= cz && cz < range.bz
                )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A negative chunk index, as left by a failed lookup, counts as unprotected.
    /// </summary>
    public bool IsProtectedIndividual(in int chunkIndex, in ushort coordIndex)
    {
        if (chunkIndex < 0)
        {
            return false;
        }

        return this.chunkDatas[chunkIndex].protectedIndividualCoords.Contains(coordIndex);
    }

    public bool IsProtected(in Vector3Int coord, in int chunkIndex, in ushort coordIndex)
    {
        return this.IsInProtectedRange(in coord) || this.IsProtectedIndividual(in chunkIndex, in coordIndex);
    }

    /// <summary>
    /// The range test needs no chunk lookup, so it runs first. If the lookup then fails, chunkIndex
    /// is -1 and the individual test returns false.
    /// </summary>
    public bool IsProtected(in Vector3Int coord)
    {
        if (this.IsInProtectedRange(in coord))
        {
            return true;
        }

        this.GetChunkIndexAndCoordIndexFromCoord(coord.x, coord.y, coord.z, out int chunkIndex, out ushort coordIndex);
        return this.IsProtectedIndividual(in chunkIndex, in coordIndex);
    }

    /// <summary>
    /// True when the voxel is covered by at least one built object's clearance shell.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsClearanceRequired(in Vector3Int coord)
    {
        int x = coord.x;
        int y = coord.y;
        int z = coord.z;

        if (!this.GetChunkIndexAndCoordIndexFromCoord(in x, in y, in z, out int chunkIndex, out ushort coordIndex))
        {
            return false;
        }

        return this.chunkDatas[chunkIndex].coordClearanceCheck.TryGetValue(coordIndex, out int clearance) && clearance > 0;
    }

    public bool CheckForMachineAt(in Vector3Int coord)
    {
        int x = coord.x;
        int y = coord.y;
        int z = coord.z;
        if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex))
        {
            return false;
        }

        return this.chunkDatas[chunkIndex].coordToObj.ContainsKey(coordIndex);
    }

    /// <summary>
    /// Be careful to check for validity of the ref (common bug), as it will always be returned
    /// </summary>
    public bool TryGetMachine(in Vector3Int coord, out GenericMachineInstanceRef machineRef)
    {
        int x = coord.x;
        int y = coord.y;
        int z = coord.z;

        if (this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex) 
            && this.chunkDatas[chunkIndex].coordToObj.TryGetValue(coordIndex, out machineRef)
            )
        {
            return true;
        }

        // On failure the out value is the invalid reference, never an uninitialised value.
        machineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
        return false;
    }

    /// <summary>
    /// Be careful to check for validity of the ref (common bug), as it will always be returned
    /// </summary>
    public bool TryGetMachine(in int x, in int y, in int z, out GenericMachineInstanceRef machineRef)
    {
        if (this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex) && this.chunkDatas[chunkIndex].coordToObj.TryGetValue(coordIndex, out machineRef))
        {
            return true;
        }

        machineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
        return false;
    }

    /// <summary>
    /// Unlike the inclusive bounds used elsewhere in this class, maxCoord is exclusive here. The
    /// test matches the occupant's builder uniqueId.
    /// </summary>
    public bool CheckForMachineOfTypeInBounds(in Vector3Int minCoord, in Vector3Int maxCoord, int uniqueID)
    {
        for (int x = (int)minCoord.x; x < (int)maxCoord.x; x++)
        {
            for (int y = (int)minCoord.y; y < (int)maxCoord.y; y++)
            {
                for (int z = (int)minCoord.z; z < (int)maxCoord.z; z++)
                {
                    if (this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex)
                        && this.chunkDatas[chunkIndex].coordToObj.TryGetValue(coordIndex, out GenericMachineInstanceRef logicObject) && logicObject.MyBuilderInfo.uniqueId == uniqueID)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true if any machine in the half-open box belongs to a power network that currently
    /// generates more than zero. A null network is skipped.
    /// </summary>
    public bool CheckForPowerInBounds(in Vector3Int minCoord, in Vector3Int maxCoord)
    {
        for (int x = (int)minCoord.x; x < (int)maxCoord.x; x++)
        {
            for (int y = (int)minCoord.y; y < (int)maxCoord.y; y++)
            {
                for (int z = (int)minCoord.z; z < (int)maxCoord.z; z++)
                {
                    if (this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex)
                        && this.chunkDatas[chunkIndex].coordToObj.TryGetValue(coordIndex, out GenericMachineInstanceRef logicObject)
                        )
                    {
                        PowerNetwork network = PowerNetwork.GetNetwork(logicObject.GetPowerInfo().powerNetwork);
                        if (network != null && network.totalGenerated > 0)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the invalid reference for empty voxels or voxels outside the loaded chunks; callers
    /// test IsValid.
    /// </summary>
    public GenericMachineInstanceRef GetLogObjectAt(in Vector3Int coord)
    {
        int x = coord.x;
        int y = coord.y;
        int z = coord.z;
        if (this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex) 
            && this.chunkDatas[chunkIndex].coordToObj.TryGetValue(coordIndex, out GenericMachineInstanceRef ret)
            )
        {
            return ret;
        }

        return GenericMachineInstanceRef.INVALID_REFERENCE;
    }

    /// <summary>
    /// Adds every occupant in the inclusive box to the caller's set without clearing it. The set
    /// collapses the repeated entries of a machine that covers many voxels.
    /// </summary>
    public void GetMachinesInArea(HashSet<GenericMachineInstanceRef> foundVals, int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
    {
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex) || !this.chunkDatas[chunkIndex].coordToObj.TryGetValue(coordIndex, out GenericMachineInstanceRef logObject))
                    {
                        continue;
                    }

                    foundVals.Add(logObject);
                }
            }
        }
    }

    /// <summary>
    /// Collects the occupants of the machine's box grown by range on every axis, diagonals
    /// included, then drops the machine itself.
    /// </summary>
    [Obsolete]
    public HashSet<GenericMachineInstanceRef> GetNeighboringObjectsFor(GenericMachineInstanceRef gridAligned, int range = 1)
    {
        HashSet<GenericMachineInstanceRef> neighbors = new HashSet<GenericMachineInstanceRef>();

        GridInfo debugger = gridAligned.MyGridInfo;

        Vector3Int minCoordinate = debugger.MinInt - Vector3Int.one * range;
        Vector3Int maxCoordinate = debugger.MaxInt + Vector3Int.one * range;

        for (int x = minCoordinate.x; x <= maxCoordinate.x; ++x)
        {
            for (int y = minCoordinate.y; y <= maxCoordinate.y; ++y)
            {
                for (int z = minCoordinate.z; z <= maxCoordinate.z; ++z)
                {
                    Vector3Int coord = new Vector3Int(x, y, z);
                    GenericMachineInstanceRef machine = this.GetLogObjectAt(in coord);
                    if (machine.IsValid())
                    {
                        neighbors.Add(machine);
                    }
                }
            }
        }

        if (neighbors.Contains(gridAligned))
        {
            neighbors.Remove(gridAligned);
        }
        return neighbors;
    }

    /// <summary>
    /// Scans a one-voxel shell around the box and keeps only face-adjacent voxels, meaning exactly
    /// one axis is on the shell's edge; edges, corners and the interior are skipped. Around a
    /// single voxel at the origin this visits just the six face neighbours. The list's Contains
    /// keeps each machine once.
    /// </summary>
    public void GetAdjacentObjectsFor(in Vector3Int gridMinInt, in Vector3Int gridMaxInt, ref List<GenericMachineInstanceRef> neighbors)
    {
        Vector3Int coordMinBound = gridMinInt - Vector3Int.one;
        Vector3Int coordMaxBound = gridMaxInt + Vector3Int.one;
        for (int x = coordMinBound.x; x <= coordMaxBound.x; ++x)
        {
            bool xOnEdge = x == coordMinBound.x || x == coordMaxBound.x;
            for (int y = coordMinBound.y; y <= coordMaxBound.y; ++y)
            {
                bool yOnEdge = y == coordMinBound.y || y == coordMaxBound.y;
                if (xOnEdge && yOnEdge)
                {
                    continue;
                }

                for (int z = coordMinBound.z; z <= coordMaxBound.z; ++z)
                {
                    bool zOnEdge = z == coordMinBound.z || z == coordMaxBound.z;
                    // If x or y is on an edge, z must not be; if neither is, z must be. Together
                    // with the previous skip, this leaves exactly one axis on an edge.
                    if (zOnEdge == (yOnEdge || xOnEdge))
                    {
                        continue;
                    }

                    Vector3Int coord = new Vector3Int(x, y, z);
                    GenericMachineInstanceRef machine = this.GetLogObjectAt(in coord);
                    if (machine.IsValid() && !neighbors.Contains(machine))
                    {
                        neighbors.Add(machine);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the shell between gridMinInt-1 and gridMinInt+dimBounds and keeps voxels where two or
    /// three axes lie on the shell's edge, which are the edge and corner positions. With dimBounds
    /// (1,1,1) at the origin that gives 12 edges plus 8 corners. Power-conduit occupants are
    /// resolved to pole indices, and the set removes duplicates.
    /// </summary>
    public void GetDiagonalNeighborsForPowerConduit(in Vector3Int gridMinInt, in Vector3Int dimBounds, HashSet<int> foundDiagonals)
    {
        Vector3Int coordMinBound = gridMinInt - Vector3Int.one;
        Vector3Int coordMaxBound = gridMinInt + dimBounds;

        Vector3Int coord = gridMinInt;
        for (int x = coordMinBound.x; x <= coordMaxBound.x; ++x)
        {
            coord.x = x;
            bool xOnEdge = x == coordMinBound.x || x == coordMaxBound.x;
            for (int y = coordMinBound.y; y <= coordMaxBound.y; ++y)
            {
                coord.y = y;
                bool yOnEdge = y == coordMinBound.y || y == coordMaxBound.y;
                for (int z = coordMinBound.z; z <= coordMaxBound.z; ++z)
                {
                    bool zOnEdge = z == coordMinBound.z || z == coordMaxBound.z;
                    if ((xOnEdge ? 1 : 0) + (yOnEdge ? 1 : 0) + (zOnEdge ? 1 : 0) <= 1)
                    {
                        continue;
                    }

                    coord.z = z;
                    if (!this.TryGetMachine(in coord, out GenericMachineInstanceRef machine) || !PowerState.CanTypeBePowerConduit(in machine._typeIndex))
                    {
                        continue;
                    }

                    int powerPoleIndex = PowerState.instance.LookupPowerConduit(in machine);
                    if (powerPoleIndex >= 0)
                    {
                        foundDiagonals.Add(powerPoleIndex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears and fills the caller's set with occupants found straight along the six axis
    /// directions at distances 1 to range, with no diagonals, and returns that same set.
    /// </summary>
    public HashSet<GenericMachineInstanceRef> GetNeighboringObjectsFor(ref HashSet<GenericMachineInstanceRef> neighbors, in Vector3Int coord, int range = 1)
    {
        neighbors.Clear();

        Vector3Int findCoord = coord;
        for (int searchR = 1; searchR <= range; searchR++)
        {
            for (int dir = 0; dir < 6; ++dir)
            {
                // findCoord is carried from one direction to the next, so each case resets the
                // axis the previous pair moved. Case 0 resets z after the previous radius's case
                // 5, case 2 resets x and case 4 resets y. Radius 1 therefore visits x-1, x+1, y-1,
                // y+1, z-1 and z+1.
                switch (dir)
                {
                    case 0:
                        findCoord.x = coord.x - searchR;
                        findCoord.z = coord.z;
                        break;
                    case 1:
                        findCoord.x = coord.x + searchR;
                        break;
                    case 2:
                        findCoord.x = coord.x;
                        findCoord.y = coord.y - searchR;
                        break;
                    case 3:
                        findCoord.y = coord.y + searchR;
                        break;
                    case 4:
                        findCoord.y = coord.y;
                        findCoord.z = coord.z - searchR;
                        break;
                    case 5:
                        findCoord.z = coord.z + searchR;
                        break;
                }

                GenericMachineInstanceRef machine = this.GetLogObjectAt(in findCoord);
                if (machine.IsValid())
                {
                    neighbors.Add(machine);
                }
            }
        }
        return neighbors;
    }
    #endregion Queries
    #region Water/Frills

    /// <summary>
    /// Copies the voxels of every lake and river registered so far into waterCoords, then empties
    /// both pending lists.
    /// </summary>
    private void InitWaterVoxels()
    {
        for (int i = 0; i < this._lakes.Count; i++)
        {
            RegisterWater(this._lakes[i].waterVoxels);
        }
        for (int i = 0; i < this._rivers.Count; i++)
        {
            RegisterWater(this._rivers[i].waterVoxels);
        }
        this._lakes.Clear();
        this._rivers.Clear();
    }

    /// <summary>
    /// Voxels outside the loaded chunks are skipped; the set ignores duplicates.
    /// </summary>
    private void RegisterWater(List<Vector3Int> waterVoxel)
    {
        for (int i = waterVoxel.Count - 1; i >= 0; i--)
        {
            Vector3Int voxelPos = waterVoxel[i];
            if (this.GetChunkIndexAndCoordIndexFromCoord(voxelPos.x, voxelPos.y, voxelPos.z, out int chunkIndex, out ushort coordIndex))
            {
                this.chunkDatas[chunkIndex].waterCoords.Add(coordIndex);
            }
        }
    }

    /// <summary>
    /// List.Contains prevents the same lake from being queued twice before InitWaterVoxels runs.
    /// </summary>
    public void RegisterLake(LakePolygon lake)
    {
        if (!this._lakes.Contains(lake))
            this._lakes.Add(lake);
    }

    public void RegisterRiver(RamSpline river)
    {
        if (!this._rivers.Contains(river))
            this._rivers.Add(river);
    }

    /// <summary>
    /// Frills harder than the threshold add to the voxel's obstruction count: hardness 1 never
    /// obstructs, hardness 2 does. Every frill is also added to the voxel-to-frill lookup, except a
    /// hard frill whose voxel is outside the loaded chunks, which returns early.
    /// </summary>
    public void RegisterAssociatedFrillObstructionVoxel(in Vector3Int coord, in PropStreaming.InstanceLookup frill, in int hardnessLevel)
    {
        if (hardnessLevel > BUILD_OVER_FRILL_HARDNESS_THRESHOLD)
        {
            int x = coord.x;
            int y = coord.y;
            int z = coord.z;
            if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex))
            {
                return;
            }

            ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];
            if (!chunkData.coordToObstruction.TryGetValue(coordIndex, out int checkValue))
            {
                checkValue = 0;
            }
            chunkData.coordToObstruction[coordIndex] = checkValue + 1;
        }

        this.coordToFrill.AddFrill(coord, frill);
    }

    /// <summary>
    /// Mirrors registration. The same hardness must be passed as was used to register, or the
    /// obstruction count will be decremented for a frill that never incremented it, or left raised.
    /// </summary>
    public void UnregisterAssociatedFrillObstructionVoxel(in Vector3Int coord, in PropStreaming.InstanceLookup frill, int hardnessLevel)
    {
        if (hardnessLevel > BUILD_OVER_FRILL_HARDNESS_THRESHOLD)
        {
            int x = coord.x;
            int y = coord.y;
            int z = coord.z;
            if (!this.GetChunkIndexAndCoordIndexFromCoord(x, y, z, out int chunkIndex, out ushort coordIndex))
            {
                return;
            }

            ref ChunkGridData chunkData = ref this.chunkDatas[chunkIndex];
            if (chunkData.coordToObstruction.TryGetValue(coordIndex, out int checkValue))
            {
                if (checkValue <= 1)
                {
                    chunkData.coordToObstruction.Remove(coordIndex);
                }
                else
                {
                    chunkData.coordToObstruction[coordIndex] = checkValue - 1;
                }
            }
        }

        this.coordToFrill.RemoveFrillAt(coord, frill);
    }

    /// <summary>
    /// Allocates a new list for every call and fills it from the voxel-to-frill lookup.
    /// </summary>
    public bool GetAssociatedFrillsFromObstructionVoxel(Vector3Int coord, out List<PropStreaming.InstanceLookup> propList)
    {
        propList = new List<PropStreaming.InstanceLookup>();
        return this.coordToFrill.GetFrillListForCoord(in coord, ref propList);
    }

    /// <summary>
    /// Walks the half-open box and looks only at the first frill recorded at each voxel. A voxel
    /// counts when digStrength reaches that frill's minBreakStrength; its strength is then added to
    /// totalHardness and its current health to totalIntegrity. With digStrength 3 and frills
    /// needing 2 and 5, only the first counts and totalHardness is 2.
    /// </summary>
    public List<Vector3Int> GetFrillsInSpace(Vector3Int min, Vector3Int max, int digStrength, out int totalHardness, out int totalIntegrity) 
    {
        List<Vector3Int> affectedCoords = new List<Vector3Int>();

        totalHardness = 0;
        totalIntegrity = 0;

        Vector3Int currentCoord = Vector3Int.zero;

        PropStreaming.PropManager propManager = PropStreaming.PropManager.instance;

        for (int x = min.x; x < max.x; ++x)
        {
            for (int y = min.y; y < max.y; ++y)
            {
                for (int z = min.z; z < max.z; ++z)
                {
                    currentCoord.x = x;
                    currentCoord.y = y;
                    currentCoord.z = z;

                    if (this.GetAssociatedFrillsFromObstructionVoxel(currentCoord, out List<PropStreaming.InstanceLookup> propsAtCoord))
                    {
                        if (propsAtCoord.Count > 0)
                        {
                            if (propManager.GetDestructibleData(propsAtCoord[0], out DestructibleData destructibleData))
                            {
                                if (digStrength >= destructibleData.minBreakStrength)
                                {
                                    totalHardness += destructibleData.minBreakStrength;
                                    if (propManager.GetPropState(propsAtCoord[0], out PropStreaming.PropState state))
                                    {
                                        totalIntegrity += state.currentHealth;
                                    }
                                    affectedCoords.Add(currentCoord);
                                }
                            }
                        }
                    }
                }
            }
        }

        return affectedCoords;
    }
    #endregion Water/Frills
}
