/*
 * Carves, fills, smooths and flattens the level's voxel terrain, and blasts lines of voxels for
 * explosions. Each action turns a world position and size into an inclusive voxel box and asks
 * VoxelManager for the chunk ids covering it. It then edits each chunk's cached byte matrix in
 * place, sending every single-voxel change through DoVoxOperation. That method applies protection
 * and ore rules, asks PendingVoxelChanges whether the change goes through, records it in SaveState
 * and writes the byte. A changed chunk is handed back to the Voxeland data and its bounds
 * refreshed. Results build up in a caller-owned DigResultInfo passed by ref.
 */
using UnityEngine;
using System.Collections.Generic;
using Voxeland5;
using PropStreaming;

public class PlayerDigger : MonoBehaviour {
    /// <summary>
    /// Collects the outcome of one or more terrain actions. Every method here adds to its
    /// collections without creating them, so Init must have run at least once on an instance before
    /// it is passed in; a default struct has null collections. Because it is a struct, methods take
    /// it by ref so their additions reach the caller's copy.
    /// </summary>
    public struct DigResultInfo {
        public Dictionary<ResourceInfo, int> resourceCounts;
        public List<Vector3Int> coordsModified;
        public HashSet<InstanceLookup> propsModified;
        public HashSet<VoxelMaterial> materialsFailedToDig;
        public bool hitProtectedVoxel;

        /// <summary>
        /// Each collection is cleared if it exists and created if it is null, so one instance can
        /// be reused across actions without new allocations; hitProtectedVoxel is reset as well.
        /// </summary>
        public void Init() {
            if (coordsModified == null) {
                coordsModified = new List<Vector3Int>();
            } else {
                coordsModified.Clear();
            }
            if (propsModified == null) {
                propsModified = new HashSet<InstanceLookup>();
            } else {
                propsModified.Clear();
            }
            if (resourceCounts == null) {
                resourceCounts = new Dictionary<ResourceInfo, int>();
            } else {
                resourceCounts.Clear();
            }
            if (materialsFailedToDig == null) {
                materialsFailedToDig = new HashSet<VoxelMaterial>();
            } else {
                materialsFailedToDig.Clear();
            }
            hitProtectedVoxel = false;
        }
    }

    /// <summary>
    /// Default material for fills, and the fallback when a requested fill material has no byte in
    /// the current biome.
    /// </summary>
    public VoxelMaterial playerFillMaterial;

    /// <summary>
    /// Forwards to GameLogic, so it only works once GameLogic.instance exists and its digger has
    /// been assigned.
    /// </summary>
    public static PlayerDigger instance {
        get => GameLogic.instance.digger;
    }

    /// <summary>
    /// Seeds Unity's shared Random from the coordinate hash and the level seed, so a given voxel in
    /// a given level gets the same integrity on every call. The call also resets the shared Random
    /// state for any other user. The int overload of Random.Range excludes its maximum, so the
    /// result lies in [minStartIntegrity, maxStartIntegrity), or equals the minimum when the two
    /// are equal.
    /// </summary>
    public static int GetStartIntegrity(VoxelMaterial material, Vector3Int coord) {
        Random.InitState(coord.GetHashCode() * 73483 + GameState.instance.levelSeed);
        return Random.Range(material.minStartIntegrity, material.maxStartIntegrity);
    }

    /// <summary>
    /// Passes true for resource tracking and true as the trackResources argument of DigOrFillArea,
    /// whatever value the caller gives.
    /// </summary>
    public bool DigArea(Vector3 targetPos, int diameter, bool isSphere, int digPower, int miningTier, bool trackResources, ref DigResultInfo digResultInfo, bool canMineOre = false) {
        return DigOrFillArea(targetPos, diameter, isSphere, VoxelActionType.Dig, digPower, miningTier, true, ref digResultInfo, canMineOre: canMineOre);
    }

    /// <summary>
    /// Box-shaped dig with no sphere test. Passes true for destroyDestructibles, so breakable props
    /// on obstruction voxels in the box are also collected.
    /// </summary>
    public bool DigRange(Vector3Int min, Vector3Int max, int digPower, int miningTier, bool canMineOre, bool trackResources, ref DigResultInfo digResultInfo) {
        return DigOrFillRange(min, max, VoxelActionType.Dig, digPower, miningTier, trackResources, canMineOre, true, ref digResultInfo);
    }

    /// <summary>
    /// digPower 1 and miningTier -1 are only read when digging, so they have no effect on a fill. A
    /// null voxelMaterial means playerFillMaterial.
    /// </summary>
    public bool FillArea(Vector3 targetPos, int diameter, bool isSphere, ref DigResultInfo digResultInfo, VoxelMaterial voxelMaterial = null) {
        return DigOrFillArea(targetPos, diameter, isSphere, VoxelActionType.Fill, 1, -1, false, ref digResultInfo, voxelMaterial: voxelMaterial);
    }

    /// <summary>
    /// Smooths by addition only: voxels may be filled but are never dug.
    /// </summary>
    public bool SmoothArea(Vector3 targetPos, int diameter, bool isSphere, ref DigResultInfo digResultInfo) {
        return SmoothAction(targetPos, diameter, isSphere, ref digResultInfo, false, true);
    }

    /// <summary>
    /// Digs or fills every voxel inside a sphere (or the full box when isSphere is false), chunk by
    /// chunk. Returns true if any chunk changed or if digResultInfo.propsModified holds entries.
    /// </summary>
    private bool DigOrFillArea(Vector3 targetPos, int diameter, bool isSphere, VoxelActionType mode, int digPower, int miningTier, bool trackResources, ref DigResultInfo digResultInfo, bool canMineOre=false, VoxelMaterial voxelMaterial = null) {
        VoxelManager vm = VoxelManager.instance;
        // DigWithBorder is handled exactly like Dig here.
        bool isDigging = mode == VoxelActionType.Dig || mode == VoxelActionType.DigWithBorder;

        GetShapeDimensions(targetPos, diameter, isSphere, out Vector3Int centerPt,
            out Vector3Int overallMin, out Vector3Int overallMax);
        Voxeland voxeland = vm.GetChunksForRegion(overallMin, overallMax, out List<int> chunkIds);
        BiomeDefinition biome = FlowManager.instance.curLevel.biome;
        // Matrix indices are world coordinates minus (vx, vy, vz); only the Y axis is shifted, by
        // the voxel manager's vertical offset.
        int vx = 0;
        int vy = vm.voxOffset.y;
        int vz = 0;
        // If the requested material has no byte in this biome, falls back to playerFillMaterial.
        // The action fails only if that also has no byte.
        VoxelMaterial overrideFillMaterial = voxelMaterial == null ? playerFillMaterial : voxelMaterial;
        byte fillVal = biome.GetByteForMaterial(overrideFillMaterial);
        if (fillVal >= Data.maxByte) {
            fillVal = biome.GetByteForMaterial(playerFillMaterial);
            overrideFillMaterial = playerFillMaterial;
        }
        if (fillVal >= Data.maxByte) {
            Debug.LogError($"Couldn't find {overrideFillMaterial} in Biome {biome}!");
            return false;
        }

        // Squared radius rounded to an int, compared against integer squared distances. For
        // diameter 5: 25/4 = 6.25, rounded to 6, so voxels within about 2.45 of the center count.
        // For diameter 0 it is 0, so only the center voxel is inside.
        int rSquared = Mathf.RoundToInt(WELVEREL_Utils.Sqr(diameter) / 4.0f);
        GridManager gm = GridManager.instance;
        PropManager pm = PropManager.instance;
        bool madeAnyChanges = false;
        for (int i = 0; i < chunkIds.Count; ++i) {
            int chunkId = chunkIds[i];
            VoxelManager.GetChunkPosFromId(chunkId, out int cy, out int cz, out int cw);
            Vector3Int chunkMin = new Vector3Int(cy, cz, cw);
            // Chunks span 30 voxels per axis, so the inclusive chunk max is min + 29. The chunk's
            // range is then clamped to the overall box, leaving only the overlap.
            Vector3Int chunkMax = chunkMin + 29 * Vector3Int.one;
            chunkMin.TakeMax(overallMin);
            chunkMax.TakeMin(overallMax);
            // This is a ref into the cache, so DoVoxOperation writes straight into the cached
            // chunk data that is later pushed to Voxeland.
            ref Matrix3<byte> matrix = ref vm.compressedVoxData.GetCachedMatData(chunkId);
            bool madeMatrixChanges = false;
            for (int x = chunkMin.x; x <= chunkMax.x; ++x) {
                int xSq = WELVEREL_Utils.Sqr(x - centerPt.x);
                for (int y = chunkMin.y; y <= chunkMax.y; ++y) {
                    int xyDist = xSq + WELVEREL_Utils.Sqr(y - centerPt.y);
                    // Rejects a whole z column early when the x,y distance alone already exceeds
                    // the radius, since the z term can only add to it.
                    if (!isSphere || xyDist <= rSquared) {
                        for (int z = chunkMin.z; z <= chunkMax.z; ++z) {
                            int xyzDist = WELVEREL_Utils.Sqr(z - centerPt.z) + xyDist;
                            if (isSphere && xyzDist > rSquared)
                                continue;

                            Vector3Int vecCoord = new Vector3Int(x, y, z);
                            bool didVoxOperation = DoVoxOperation(isDigging, vecCoord, vx, vy, vz, biome, ref matrix, fillVal, overrideFillMaterial.uniqueId, digPower, miningTier, trackResources, canMineOre, ref digResultInfo.resourceCounts, out bool voxelIsProtected);
                            if (didVoxOperation) {
                                digResultInfo.coordsModified.Add(vecCoord);
                            }
                            madeMatrixChanges = didVoxOperation || madeMatrixChanges;
                            digResultInfo.hitProtectedVoxel = digResultInfo.hitProtectedVoxel || voxelIsProtected;
                            // A successful dig queues the props attached to that surface voxel. A
                            // failed dig on an ore voxel records the ore material so callers can
                            // report it; failures on air or non-ore material are not recorded.
                            if (isDigging) {
                                if (didVoxOperation) {
                                    if (vm.GetAssociatedFrillsFromSurfaceVoxel(vecCoord, out List<InstanceLookup> allVPAt)) {
                                        for (int iFrill = 0; iFrill < allVPAt.Count; ++iFrill) {
                                            digResultInfo.propsModified.Add(allVPAt[iFrill]);
                                        }
                                    }
                                } else {
                                    VoxelMaterial type = biome.GetMaterialForByte(matrix[vecCoord.x - vx, vecCoord.y - vy, vecCoord.z - vz]);
                                    if (type != null && type.isOre) {
                                        digResultInfo.materialsFailedToDig.Add(type);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (madeMatrixChanges) {
                // The chunk origin in matrix space: X and Z are world coordinates, Y has the
                // vertical offset taken away. The end point is inclusive, so the refresh covers
                // exactly the 30-voxel chunk.
                Vector3Int start = new Vector3Int(cy, cz - vy, cw);
                Vector3Int end = new Vector3Int(start.x + 29, start.y + 29, start.z + 29);
                // Wraps the same cached array in a 30×30×30 matrix placed at the chunk origin, so
                // SetMatrix copies the edited chunk into the Voxeland data.
                Matrix3<byte> modified = new Matrix3<byte>(start.x, start.y, start.z, 30, 30, 30, matrix.array);
                voxeland.data.SetMatrix(modified);
                voxeland.RefreshWithinBounds(start, end);
            }
            // propsModified is cumulative across chunks, and across calls that share one
            // DigResultInfo. Once it holds any entry, every later chunk marks the call as changed.
            if (madeMatrixChanges || digResultInfo.propsModified.Count > 0) {
                madeAnyChanges = true;
            }
        }
        return madeAnyChanges;
    }

    /// <summary>
    /// Same chunk walk as DigOrFillArea, but over an axis-aligned inclusive box with no shape test,
    /// always with playerFillMaterial and with no material fallback. Destructibles are also checked
    /// on every voxel in the box.
    /// </summary>
    private bool DigOrFillRange(Vector3Int overallMin, Vector3Int overallMax, VoxelActionType mode, int digPower, int miningTier, bool trackResources, bool canMineOre, bool destroyDestructibles, ref DigResultInfo digResultInfo) {
        bool isDigging = mode == VoxelActionType.Dig || mode == VoxelActionType.DigWithBorder;
        VoxelManager vm = VoxelManager.instance;
        Voxeland voxeland = vm.GetChunksForRegion(overallMin, overallMax, out List<int> chunkIds);
        BiomeDefinition biome = FlowManager.instance.curLevel.biome;
        int vx = 0;
        int vy = vm.voxOffset.y;
        int vz = 0;
        bool madeStructuralChanges = false;
        VoxelMaterial overrideFillMaterial = playerFillMaterial;
        byte fillVal = biome.GetByteForMaterial(overrideFillMaterial);

        if (fillVal >= Data.maxByte) {
            Debug.LogError($"Couldn't find {overrideFillMaterial} in Biome {biome}!");
            return false;
        }

        bool madeAnyChanges = false;
        VoxelManager vManager = VoxelManager.instance;
        GridManager gManager = GridManager.instance;
        PropManager pm = PropManager.instance;
        for (int i = 0; i < chunkIds.Count; ++i) {
            int chunkId = chunkIds[i];
            VoxelManager.GetChunkPosFromId(chunkId, out int cy, out int cz, out int cw);
            Vector3Int chunkMin = new Vector3Int(cy, cz, cw);
            Vector3Int chunkMax = chunkMin + 29 * Vector3Int.one;
            chunkMin.TakeMax(overallMin);
            chunkMax.TakeMin(overallMax);
            ref Matrix3<byte> matrix = ref vManager.compressedVoxData.GetCachedMatData(chunkId);
            bool madeMatrixChanges = false;
            for (int x = chunkMin.x; x <= chunkMax.x; ++x) {
                for (int y = chunkMin.y; y <= chunkMax.y; ++y) {
                    for (int z = chunkMin.z; z <= chunkMax.z; ++z) {
                        Vector3Int vecCoord = new Vector3Int(x, y, z);
                        bool didVoxOperation = DoVoxOperation(isDigging, vecCoord, vx, vy, vz, biome, ref matrix, fillVal, overrideFillMaterial.uniqueId, digPower, miningTier, trackResources, canMineOre, ref digResultInfo.resourceCounts, out bool voxelIsProtected);
                        if (didVoxOperation) {
                            digResultInfo.coordsModified.Add(vecCoord);
                        }
                        madeMatrixChanges = didVoxOperation || madeMatrixChanges;
                        digResultInfo.hitProtectedVoxel = digResultInfo.hitProtectedVoxel || voxelIsProtected;
                        // Checked for every voxel in the box, including air and voxels that were
                        // not changed. A prop is queued only when digPower reaches its
                        // minBreakStrength.
                        if (destroyDestructibles && gManager.GetAssociatedFrillsFromObstructionVoxel(vecCoord, out List<InstanceLookup> allFrills)) {
                            for (int iFrill = 0; iFrill < allFrills.Count; ++iFrill) {
                                InstanceLookup lookup = allFrills[iFrill];
                                if (pm.GetDestructibleData(lookup, out DestructibleData destructibleData) && digPower >= destructibleData.minBreakStrength) {
                                    digResultInfo.propsModified.Add(lookup);
                                }
                            }
                        }
                        // Surface props are queued only for voxels that were actually dug.
                        if (isDigging && didVoxOperation) {
                            if (vManager.GetAssociatedFrillsFromSurfaceVoxel(vecCoord, out List<InstanceLookup> allVPAt)) {
                                for (int iFrill = 0; iFrill < allVPAt.Count; ++iFrill) {
                                    digResultInfo.propsModified.Add(allVPAt[iFrill]);
                                }
                            }
                        }
                    }
                }
            }

            if (madeMatrixChanges) {
                Vector3Int start = new Vector3Int(cy, cz - vy, cw);
                Vector3Int end = new Vector3Int(start.x + 29, start.y + 29, start.z + 29);
                Matrix3<byte> modified = new Matrix3<byte>(start.x, start.y, start.z, 30, 30, 30, matrix.array);
                voxeland.data.SetMatrix(modified);
                voxeland.RefreshWithinBounds(start, end);
            }
            if (madeMatrixChanges || digResultInfo.propsModified.Count > 0) {
                madeAnyChanges = true;
            }
        }
        return madeStructuralChanges || madeAnyChanges;
    }

    /// <summary>
    /// Levels the terrain toward a horizontal plane. For each x,z column in the footprint, it
    /// removes the top solid voxel above the plane or adds one voxel on top of the floor below it.
    /// A call changes at most one voxel per column, so repeated calls level the terrain step by
    /// step. Returns true if any voxel changed or any breakable prop lies in the box.
    /// </summary>
    public bool FlattenAction(Vector3 targetPos, int diameter, int height, bool isCylinder, ref DigResultInfo digResultInfo, int digPower = 1, int miningTier = -1, bool trackResources = true, bool destroyDestructibles = true) {
        // GetShapeDimensions splits the height into halves. A height of 1 gives halfHeight 0,
        // which would leave the Y range empty (max below min).
        if (height < 2) {
            Debug.LogError($"Trying to do a flatten operation with a height of less than 2! {height}");
            return false;
        }

        GetShapeDimensions(targetPos, diameter, isCylinder, out Vector3Int centerPt,
            out Vector3Int overallMin, out Vector3Int overallMax, height);
        Voxeland voxeland = VoxelManager.instance.GetChunksForRegion(overallMin, overallMax, out List<int> chunkIds);
        BiomeDefinition biome = FlowManager.instance.curLevel.biome;
        int vx = 0;
        int vy = VoxelManager.instance.voxOffset.y;
        int vz = 0;
        VoxelMaterial overrideFillMaterial = playerFillMaterial;
        byte fillVal = biome.GetByteForMaterial(overrideFillMaterial);
        // Lookup by material byte: ores and materials with minBreakStrength above 3 are never
        // copied into a fill; the default fill byte is used for them instead. Bytes at or above
        // Data.maxByte keep the array default of false.
        bool[] cannotFill = new bool[256];
        for (byte i = 0; i < Data.maxByte; ++i) {
            if (i < biome.materials.Count) {
                VoxelMaterial material = biome.GetMaterialForByte(i);
                cannotFill[i] = material.isOre || material.minBreakStrength > 3;
            } else {
                cannotFill[i] = false;
            }
        }

        if (fillVal >= Data.maxByte) {
            Debug.LogError($"Couldn't find {overrideFillMaterial} in Biome {biome}!");
            return false;
        }

        // Despite its name this holds the squared radius, rounded the same way as in
        // DigOrFillArea.
        int r = Mathf.RoundToInt(WELVEREL_Utils.Sqr(diameter) / 4.0f);
        bool madeStructuralChanges = false;
        bool madeAnyChanges = false;
        // If we're flattening across a seam, we need to do the two special chunks together.
        int specialHeight = 1;
        if (chunkIds.Count > 1) {
            // Counts the 30-voxel vertical chunk layers the Y range touches, using floor division
            // so negative Y works. Example: minY 28, maxY 33 gives floor(33/30) - floor(28/30) + 1
            // = 2.
            specialHeight = 1 + ((overallMax.y).DivideAndTakeFloor(30)) - ((overallMin.y).DivideAndTakeFloor(30));
        }

        if (specialHeight > 1) {
            if (specialHeight > 2) {
                Debug.LogError("Trying to flatten across more than 2 vertical chunks!");
            }

            // Reorders chunkIds so that each id sits next to the later id differing from it by
            // exactly 256, which this code treats as the chunk directly above or below. The
            // smaller id goes first. Example: [5, 9, 261, 265] becomes [5, 261, 9, 265].
            for (int i = 0; i < chunkIds.Count - 1; ++i) {
                int fromId = chunkIds[i];
                int toId = -1;
                for (int j = i + 1; j < chunkIds.Count; ++j) {
                    if ((fromId - chunkIds[j]).Abs() == 256) {
                        toId = j;
                        break;
                    }
                }

                if (toId != -1) {
                    int valFromTo = chunkIds[toId];
                    // The entry displaced from i+1 takes the partner's old slot, so no id is lost.
                    chunkIds[toId] = chunkIds[i + 1];
                    // Keeps the smaller id at index i. Otherwise the pair is swapped so the larger
                    // id moves to i+1.
                    if (valFromTo > fromId) {
                        chunkIds[i + 1] = valFromTo;
                    } else {
                        chunkIds[i] = valFromTo;
                        chunkIds[i + 1] = fromId;
                    }

                    // Skips the partner just placed at i+1, so it is not paired a second time.
                    ++i;
                }
            }

            // Walks the pairs two at a time. The helper's first parameter receives chunkIds[i+1],
            // the larger id, which it uses for voxels at or above its base Y + 30. Its second
            // parameter receives the smaller id, which sets the column's position.
            for (int i = 0; i < chunkIds.Count - 1; i += 2) {
                int topChunkId = chunkIds[i];
                int bottomChunkId = chunkIds[i + 1];
                FlattenHelper2(bottomChunkId, topChunkId, overallMin, overallMax, centerPt,
                    fillVal, isCylinder, r, vx, vy, vz, ref digResultInfo,
                    digPower, miningTier, trackResources, overrideFillMaterial, cannotFill, ref madeAnyChanges,
                    voxeland, biome, ref madeStructuralChanges);
            }
        }
        else {
            for (int i = 0; i < chunkIds.Count; ++i) {
                int chunkId = chunkIds[i];
                FlattenHelper(chunkId, overallMin, overallMax, centerPt,
                    fillVal, isCylinder, r, vx, vy, vz, ref digResultInfo,
                    digPower, miningTier, trackResources, overrideFillMaterial, cannotFill, ref madeAnyChanges,
                    voxeland, biome, ref madeStructuralChanges);
            }
        }

        // The out argument replaces digResultInfo.propsModified with a new set from the box scan,
        // so that set's earlier contents are dropped.
        bool foundDestructibles = GetDestructiblesInArea(overallMin, overallMax, digPower, out digResultInfo.propsModified, false);

        return foundDestructibles || madeAnyChanges;
    }

    /// <summary>
    /// The same per-column leveling as FlattenHelper, but over a column 60 voxels tall spanning two
    /// stacked chunks. Each Y row is read from and written to whichever matrix holds it.
    /// </summary>
    private void FlattenHelper2(int topChunkId, int bottomChunkId,
                                in Vector3Int overallMin, in Vector3Int overallMax, in Vector3Int centerPt,
                                byte defaultFillVal, bool isCylinder, int radSquared, int vx, int vy, int vz, ref DigResultInfo digResultInfo,
                                int digPower, int miningTier, bool trackResources, in VoxelMaterial fillMaterial, in bool[] cannotFill, ref bool madeAnyChanges,
                                Voxeland voxeland, BiomeDefinition biome, ref bool didDigChange) {
        VoxelManager.GetChunkPosFromId(bottomChunkId, out int cy, out int cz, out int cw);
        // Rows at or above this world Y belong to the matrix passed first; rows below belong to
        // the one whose id set cy, cz, cw.
        int topChunkMinY = cz + 30;
        Vector3Int chunkMin = new Vector3Int(cy, cz, cw);
        Vector3Int chunkMax = chunkMin + 29 * Vector3Int.one;
        // Stretches the clamp range upward over the second chunk before clamping to the overall
        // box.
        chunkMax.y += 30;
        chunkMin.TakeMax(overallMin);
        chunkMax.TakeMin(overallMax);
        ref Matrix3<byte> topMatrix = ref VoxelManager.instance.compressedVoxData.GetCachedMatData(topChunkId);
        ref Matrix3<byte> bottomMatrix = ref VoxelManager.instance.compressedVoxData.GetCachedMatData(bottomChunkId);
        bool madeMatrixChanges = false;
        for (int x = chunkMin.x; x <= chunkMax.x; ++x) {
            int xSq = WELVEREL_Utils.Sqr(x - centerPt.x);
            for (int z = chunkMin.z; z <= chunkMax.z; ++z) {
                int xyDist = WELVEREL_Utils.Sqr(z - centerPt.z) + xSq;
                if (isCylinder && xyDist > radSquared) {
                    continue;
                }

                // find the height for this x,z
                byte foundVal = centerPt.y >= topChunkMinY ?
                    topMatrix[x - vx, centerPt.y - vy, z - vz] :
                    bottomMatrix[x - vx, centerPt.y - vy, z - vz];

                byte fillVal = Data.emptyByte;
                bool isDig = foundVal != Data.emptyByte;
                // chunkMax.y doubles as the "not found" value for both searches below. A result
                // that lands exactly on chunkMax.y is therefore skipped as well.
                int bestYCoord = chunkMax.y;
                if (isDig) {
                    // digging
                    for (int y = centerPt.y + 1; y <= chunkMax.y; ++y) {
                        byte valAtY = y >= topChunkMinY ? topMatrix[x - vx, y - vy, z - vz] : bottomMatrix[x - vx, y - vy, z - vz];
                        if (valAtY == Data.emptyByte) {
                            bestYCoord = y - 1;
                            break;
                        }
                    }

                    // didn't want to dig this or nothing else found
                    if (bestYCoord == centerPt.y) {
                        continue;
                    }

                    if (bestYCoord == chunkMax.y) {
                        continue;
                    }
                } else {
                    // in the shape, need to fill
                    // find the top of the hole so we can smooth it out to match surrounding
                    for (int y = centerPt.y - 1; y >= chunkMin.y; --y) {
                        byte valAtY = y >= topChunkMinY ? topMatrix[x - vx, y - vy, z - vz] : bottomMatrix[x - vx, y - vy, z - vz];;
                        if (valAtY != Data.emptyByte) {
                            fillVal = valAtY;
                            if (cannotFill[fillVal]) {
                                fillVal = defaultFillVal;
                            }

                            bestYCoord = y + 1;
                            break;
                        }
                    }

                    if (bestYCoord == chunkMax.y) {
                        continue;
                    }
                }

                // do dig or fill
                Vector3Int vecCoord = new Vector3Int(x, bestYCoord, z);
                // Digs always reach DoVoxOperation. A fill reaches it only if a floor byte was
                // found; && short-circuits so DoVoxOperation is not called otherwise.
                bool didVoxOperation = isDig || fillVal != Data.emptyByte;
                bool voxelIsProtected = false;
                if (vecCoord.y >= topChunkMinY) {
                    // canMineOre is false, so leveling never removes ore.
                    didVoxOperation = didVoxOperation && DoVoxOperation(isDig, vecCoord, vx, vy, vz, biome, ref topMatrix, fillVal, fillMaterial.uniqueId, digPower, miningTier, trackResources, false, ref digResultInfo.resourceCounts, out voxelIsProtected);
                } else {
                    didVoxOperation = didVoxOperation && DoVoxOperation(isDig, vecCoord, vx, vy, vz, biome, ref bottomMatrix, fillVal, fillMaterial.uniqueId, digPower, miningTier, trackResources, false, ref digResultInfo.resourceCounts, out voxelIsProtected);
                }
                digResultInfo.hitProtectedVoxel = digResultInfo.hitProtectedVoxel || voxelIsProtected;
                if (didVoxOperation) {
                    digResultInfo.coordsModified.Add(vecCoord);
                }

                madeMatrixChanges = didVoxOperation || madeMatrixChanges;
                if (isDig && didVoxOperation) {
                    // Reported back through the ref so the caller can tell digs apart from fills.
                    didDigChange = true;
                }
            }
        }

        if (madeMatrixChanges) {
            madeAnyChanges = true;
            Vector3Int start = new Vector3Int(cy, cz - vy, cw);
            // The refresh box covers both chunks: 30 wide, 60 tall, 30 deep.
            Vector3Int bounds = new Vector3Int(start.x + 29, start.y + 29 + 30, start.z + 29);
            // The lower chunk is written at the shared origin and the upper one 30 voxels higher,
            // matching the Y split used for reads.
            Matrix3<byte> modified = new Matrix3<byte>(start.x, start.y, start.z, 30, 30, 30, bottomMatrix.array);
            voxeland.data.SetMatrix(modified);

            modified = new Matrix3<byte>(start.x, start.y + 30, start.z, 30, 30, 30, topMatrix.array);
            voxeland.data.SetMatrix(modified);

            voxeland.RefreshWithinBounds(start, bounds);
        }
    }

    /// <summary>
    /// Levels the columns of a single chunk. The rules match FlattenHelper2: dig the top solid
    /// voxel above the plane or fill above the floor below it, at most one voxel per column.
    /// </summary>
    private void FlattenHelper(int chunkId,
                               in Vector3Int overallMin, in Vector3Int overallMax, in Vector3Int centerPt,
                               byte defaultFillVal, bool isCylinder, int radSquared, int vx, int vy, int vz, ref DigResultInfo digResultInfo,
                               int digPower, int miningTier, bool trackResources, in VoxelMaterial fillMaterial, in bool[] cannotFill, ref bool madeAnyChanges,
                               Voxeland voxeland, BiomeDefinition biome, ref bool didDigChange) {
        VoxelManager.GetChunkPosFromId(chunkId, out int cy, out int cz, out int cw);
        Vector3Int chunkMin = new Vector3Int(cy, cz, cw);
        Vector3Int chunkMax = chunkMin + 29 * Vector3Int.one;
        chunkMin.TakeMax(overallMin);
        chunkMax.TakeMin(overallMax);
        ref Matrix3<byte> matrix = ref VoxelManager.instance.compressedVoxData.GetCachedMatData(chunkId);
        bool madeMatrixChanges = false;
        for (int x = chunkMin.x; x <= chunkMax.x; ++x) {
            int xSq = WELVEREL_Utils.Sqr(x - centerPt.x);
            for (int z = chunkMin.z; z <= chunkMax.z; ++z) {
                int xyDist = WELVEREL_Utils.Sqr(z - centerPt.z) + xSq;
                if (isCylinder && xyDist > radSquared)
                    continue;

                // find the height for this x,z
                byte foundVal;
                // If reading the plane's row from this chunk throws, the column is treated as air
                // and goes down the fill path. The coordinates and bounds are logged.
                try {
                    foundVal = matrix[x - vx, centerPt.y - vy, z - vz];
                }
                catch (System.Exception) {
                    foundVal = Data.emptyByte;
                    Debug.LogError($"Couldn't read ({x},{centerPt.y},{z}) with offset ({vx},{vy},{vz}) for chunk {chunkId}) with {chunkMin}=>{chunkMax} and overall {overallMin}=>{overallMax}");
                }

                byte fillVal = Data.emptyByte;
                bool isDig = foundVal != Data.emptyByte;
                int bestYCoord = chunkMax.y;
                if (isDig) {
                    // digging
                    for (int y = centerPt.y + 1; y <= chunkMax.y; ++y) {
                        if (matrix[x - vx, y - vy, z - vz] == Data.emptyByte) {
                            bestYCoord = y - 1;
                            break;
                        }
                    }

                    // didn't want to dig this or nothing else found
                    if (bestYCoord == centerPt.y) {
                        continue;
                    }

                    // No air was found above the plane inside the box, so the column is solid all
                    // the way through and is skipped.
                    if (bestYCoord == chunkMax.y) {
                        continue;
                    }
                } else {
                    // in the shape, need to fill
                                // find the top of the hole so we can smooth it out to match surrounding
                    for (int y = centerPt.y - 1; y >= chunkMin.y; --y) {
                        if (matrix[x - vx, y - vy, z - vz] != Data.emptyByte) {
                            fillVal = matrix[x - vx, y - vy, z - vz];
                            if (cannotFill[fillVal]) {
                                fillVal = defaultFillVal;
                            }

                            bestYCoord = y + 1;
                            break;
                        }
                    }

                    // No solid floor within range, or the floor's upper neighbor is the sentinel
                    // row: the column is left alone.
                    if (bestYCoord == chunkMax.y) {
                        continue;
                    }
                }

                // do dig or fill
                Vector3Int vecCoord = new Vector3Int(x, bestYCoord, z);
                bool didVoxOperation = isDig || fillVal != Data.emptyByte;
                bool voxelIsProtected = false;
                // ore digging is disabled here for the same reason as in FlattenHelper2, and the
                // fill byte comes from the floor material or the default.
                didVoxOperation = didVoxOperation && DoVoxOperation(isDig, vecCoord, vx, vy, vz, biome, ref matrix, fillVal, fillMaterial.uniqueId, digPower, miningTier, trackResources, false, ref digResultInfo.resourceCounts, out voxelIsProtected);
                digResultInfo.hitProtectedVoxel = digResultInfo.hitProtectedVoxel || voxelIsProtected;
                if (didVoxOperation) {
                    digResultInfo.coordsModified.Add(vecCoord);
                }

                madeMatrixChanges = didVoxOperation || madeMatrixChanges;
                if (isDig && didVoxOperation) {
                    didDigChange = true;
                }
            }
        }

        if (madeMatrixChanges) {
            madeAnyChanges = true;
            Vector3Int start = new Vector3Int(cy, cz - vy, cw);
            Vector3Int bounds = new Vector3Int(start.x + 29, start.y + 29, start.z + 29);
            Matrix3<byte> modified = new Matrix3<byte>(start.x, start.y, start.z, 30, 30, 30, matrix.array);
            voxeland.data.SetMatrix(modified);
            voxeland.RefreshWithinBounds(start, bounds);
        }
    }

    /// <summary>
    /// Smooths terrain by blurring a solid/air map of each whole chunk and comparing the result
    /// with two thresholds inside the shape. Mostly-surrounded air is filled when useAddition is
    /// set; mostly-exposed natural voxels are dug when useDigging is set. Returns true if any voxel
    /// changed or any breakable prop lies in the box.
    /// </summary>
    public bool SmoothAction(Vector3 targetPos, int diameter, bool isSphere, ref DigResultInfo digResultInfo, bool useDigging = false, bool useAddition = true, int digPower = 1, int miningTier = -1, bool trackResources = true, bool destroyDestructibles = true) {
        GetShapeDimensions(targetPos, diameter, isSphere, out Vector3Int centerPt,
            out Vector3Int overallMin, out Vector3Int overallMax);
        Voxeland voxeland = VoxelManager.instance.GetChunksForRegion(overallMin, overallMax, out List<int> chunkIds);
        BiomeDefinition biome = FlowManager.instance.curLevel.biome;
        int vx = 0;
        int vy = VoxelManager.instance.voxOffset.y;
        int vz = 0;
        VoxelMaterial overrideFillMaterial = playerFillMaterial;
        byte fillVal = biome.GetByteForMaterial(overrideFillMaterial);

        if (fillVal >= Data.maxByte) {
            Debug.LogError($"Couldn't find {overrideFillMaterial} in Biome {biome}!");
            return false;
        }

        int rSquared = Mathf.RoundToInt(WELVEREL_Utils.Sqr(diameter) / 4.0f);

        bool madeAnyChanges = false;
        GridManager gm = GridManager.instance;
        for (int i = 0; i < chunkIds.Count; ++i) {
            int chunkId = chunkIds[i];
            VoxelManager.GetChunkPosFromId(chunkId, out int cy, out int cz, out int cw);
            Vector3Int chunkMin = new Vector3Int(cy, cz, cw);
            Vector3Int chunkMax = chunkMin + 29 * Vector3Int.one;
            chunkMin.TakeMax(overallMin);
            chunkMax.TakeMin(overallMax);
            ref Matrix3<byte> matrix = ref VoxelManager.instance.compressedVoxData.GetCachedMatData(chunkId);
            // Shares the chunk matrix's cube, so the same index addresses the same voxel in both
            // matrices.
            Matrix3<float> smoothMatrixOut = new Matrix3<float>(matrix.cube);
            // Marks solid as 1 and air as 0 for the entire chunk, not only the shape, so the blur
            // sees neighbors just outside the edit area.
            for (int z=0; z<smoothMatrixOut.array.Length; z++) {
                if (matrix.array[z] != Data.emptyByte) {
                    smoothMatrixOut.array[z] = 1.0f;
                } else {
                    smoothMatrixOut.array[z] = 0.0f;
                }
            }
            // The blur uses only this chunk's data. Its outermost layer is never blurred and
            // voxels in neighboring chunks are not considered.
            BlurExistMatrix(smoothMatrixOut, 10);
            bool madeMatrixChanges = false;
            for (int x = chunkMin.x; x <= chunkMax.x; ++x) {
                int xSq = WELVEREL_Utils.Sqr(x - centerPt.x);
                for (int y = chunkMin.y; y <= chunkMax.y; ++y) {
                    int xyDist = xSq + WELVEREL_Utils.Sqr(y - centerPt.y);
                    if (isSphere && xyDist > rSquared)
                        continue;

                    for (int z = chunkMin.z; z <= chunkMax.z; ++z) {
                        int xyzDist = WELVEREL_Utils.Sqr(z - centerPt.z) + xyDist;
                        if (isSphere && xyzDist > rSquared)
                            continue;

                        // This indexes with the same vx, vy, vz offsets as DoVoxOperation, so it
                        // reads the voxel that DoVoxOperation edits.
                        int matIndex = matrix.cube.GetPos(x - vx, y - vy, z - vz);
                        // A value above 0.65 means most of the weighted neighborhood is solid;
                        // below 0.35 means it is mostly air.
                        const float kFillThreshold = 0.65f;
                        const float kDigThreshold = 0.35f;
                        if (useAddition && smoothMatrixOut.array[matIndex] > kFillThreshold) {
                            // Bytes at or above Data.constructorByte also pass this test.
                            // DoVoxOperation returns false on a fill for any non-empty byte, so
                            // only air actually changes.
                            if (matrix.array[matIndex] == Data.emptyByte || matrix.array[matIndex] >= Data.constructorByte) {
                                Vector3Int vecCoord = new Vector3Int(x, y, z);
                                bool didVoxOperation = DoVoxOperation(false, vecCoord, vx, vy, vz, biome, ref matrix, fillVal, overrideFillMaterial.uniqueId, digPower, miningTier, trackResources, false, ref digResultInfo.resourceCounts, out bool voxelIsProtected);
                                madeMatrixChanges = didVoxOperation || madeMatrixChanges;
                                digResultInfo.hitProtectedVoxel = digResultInfo.hitProtectedVoxel || voxelIsProtected;
                                if (didVoxOperation) {
                                    digResultInfo.coordsModified.Add(vecCoord);
                                }
                            }
                        }

                        // Digging is limited to natural bytes, below Data.constructorByte, that
                        // are not already air.
                        if (useDigging && smoothMatrixOut.array[matIndex] < kDigThreshold && matrix.array[matIndex] != Data.emptyByte && matrix.array[matIndex] < Data.constructorByte) {
                            Vector3Int vecCoord = new Vector3Int(x, y, z);
                            bool didVoxOperation = DoVoxOperation(true, vecCoord, vx, vy, vz, biome, ref matrix, fillVal, overrideFillMaterial.uniqueId, digPower, miningTier, trackResources, false, ref digResultInfo.resourceCounts, out bool voxelIsProtected);
                            madeMatrixChanges = didVoxOperation || madeMatrixChanges;
                            digResultInfo.hitProtectedVoxel = digResultInfo.hitProtectedVoxel || voxelIsProtected;
                            if (didVoxOperation) {
                                digResultInfo.coordsModified.Add(vecCoord);
                            }
                        }
                    }
                }
            }

            if (madeMatrixChanges) {
                madeAnyChanges = true;
                Vector3Int start = new Vector3Int(cy, cz - vy, cw);
                Vector3Int bounds = new Vector3Int(start.x + 29, start.y + 29, start.z + 29);
                // This path also records the chunk in MachineManager.modifiedGridChunks, which the
                // other edit paths do not do.
                MachineManager.instance.modifiedGridChunks.Add(chunkId);
                Matrix3<byte> modified = new Matrix3<byte>(start.x, start.y, start.z, 30, 30, 30, matrix.array);
                voxeland.data.SetMatrix(modified);
                voxeland.RefreshWithinBounds(start, bounds);
            }
        }

        bool foundDestructibles = GetDestructiblesInArea(overallMin, overallMax, digPower, out digResultInfo.propsModified, false);

        return foundDestructibles || madeAnyChanges;
    }

    /// <summary>
    /// Runs Jacobi-style smoothing passes: each interior cell becomes (4 × itself + its six face
    /// neighbors) / 10, read from src and written to a copy. Example: a solid voxel with two air
    /// neighbors becomes (4 + 4) / 10 = 0.8; an air voxel with five solid neighbors becomes 0.5.
    /// </summary>
    public void BlurExistMatrix(Matrix3<float> src, int iterations=10) {
        // Blur the existence of solid & empty in a matrix.
        Matrix3<float> tempMatrix = src.Copy();
        // The loops stop one cell short of every face, so the border layer keeps its values and
        // acts as a fixed boundary for the neighbor reads.
        CoordDir min = src.cube.offset + 1;
        CoordDir max = src.cube.offset + src.cube.size - 1;
        for (int idx = 0; idx < iterations; idx++) {
            for (int x = min.x; x < max.x; ++x) {
                for (int y = min.y; y < max.y; ++y) {
                    for (int z = min.z; z < max.z; ++z) {
                        float input = src[x, y, z] * 4;
                        input += src[x + 1, y, z];
                        input += src[x - 1, y, z];
                        input += src[x, y + 1, z];
                        input += src[x, y - 1, z];
                        input += src[x, y, z + 1];
                        input += src[x, y, z - 1];
                        tempMatrix[x, y, z] = input / 10;
                    }
                }
            }
            // Copies the finished pass back into src only after the full sweep, so every cell in a
            // pass reads the previous pass's values.
            for (int z=0; z<src.array.Length; z++) {
                src.array[z] = tempMatrix.array[z];
            }
        }
    }
    /// <summary>
    /// Turns a world position and diameter into a center voxel and an inclusive box; returns the
    /// radius as a float. Sphere, diameter 5: radius 2.5, ceiling 3, box center ± 3. Box, odd
    /// diameter 5: center ± 2, five wide. Box, even diameter 4: the center is the rounded position,
    /// which is a grid corner, and the box runs from center - 2 to center + 1, four wide. A
    /// diameter below 1 takes the odd path and gives a single voxel.
    /// </summary>
    public static float GetShapeDimensions(Vector3 targetPos, int diameter, bool isSphere, out Vector3Int centerPt,
                                    out Vector3Int overallMin, out Vector3Int overallMax, int forceHeight = -1) {
        float rad = diameter * 0.5f;
        if (isSphere) {
            int radCeil = Mathf.CeilToInt(rad);
            centerPt = targetPos.GetVoxel();
            overallMin = centerPt - radCeil * Vector3Int.one;
            overallMax = centerPt + (radCeil + 0) * Vector3Int.one;
        } else {
            int halfRad = (diameter / 2);
            if ((diameter & 0x1) == 1 || diameter < 1) { // odd
                centerPt = targetPos.GetVoxel();
                overallMin = centerPt - halfRad * Vector3Int.one;
                overallMax = centerPt + halfRad * Vector3Int.one;
            } else { // even
                centerPt = new Vector3Int(Mathf.RoundToInt(targetPos.x), Mathf.RoundToInt(targetPos.y), Mathf.RoundToInt(targetPos.z));
                overallMin = centerPt - halfRad * Vector3Int.one;
                overallMax = centerPt + (halfRad - 1) * Vector3Int.one;
            }
        }

        // Height overrides Y for leveling: halfHeight rows below the plane and halfHeight - 1
        // above it. Height 4 gives center - 2 to center + 1. An odd height 5 floors to halfHeight
        // 2, the same four rows.
        if (forceHeight > 0) {
            if ((forceHeight & 0x1) == 1) {
                Debug.LogWarning($"Only even heights work for flatten operations. Using {forceHeight - 1} instead of {forceHeight}");
            }
            int halfHeight = forceHeight / 2;
            // The small epsilon pushes exact .5 values up before Mathf.RoundToInt, which rounds
            // halves to even. Example: y = 10.5 becomes 11, and the plane is row 10.
            centerPt.y = Mathf.RoundToInt(targetPos.y + 0.00001f) - 1;
            overallMin.y = centerPt.y - halfHeight;
            overallMax.y = centerPt.y + (halfHeight - 1);
        }

        return rad;
    }

    /// <summary>
    /// Edits one voxel and returns true only if its byte changed. Digging air or filling a solid
    /// voxel returns false right away. Protected voxels, and ore when canMineOre is false, are left
    /// as they are.
    /// </summary>
    private bool DoVoxOperation(bool isDigging, Vector3Int vecCoord,
        int vx, int vy, int vz, BiomeDefinition b,
        ref Matrix3<byte> mat, byte fillVal, int fillVoxMatId, int digPower, int miningTier, bool trackResources, bool canMineOre,
        ref Dictionary<ResourceInfo, int> resourceCounts,
        out bool voxelIsProtected) {
        byte voxVal = mat[vecCoord.x - vx, vecCoord.y - vy, vecCoord.z - vz];
        voxelIsProtected = false;
        if (isDigging == (voxVal == Data.emptyByte)) { // digging air or filling a voxel
            return false;
        }

        bool didVoxOperation = false;
        // voxelIsProtected is set only on the path past the first check, so callers learn about
        // protection only for voxels that could otherwise have changed.
        voxelIsProtected = !VoxelManager.instance.CanModifyVoxelAt(vecCoord);
        if (voxelIsProtected == false) {
            if (isDigging) {
                VoxelMaterial type = b.GetMaterialForByte(voxVal);
                if (!canMineOre && type != null && type.isOre) {
                    return false;
                }

                // PendingVoxelChanges decides whether this hit breaks the voxel, given power and
                // tier. Only then is the dig saved, the byte cleared and the cracks reset.
                if (PendingVoxelChanges.instance.TryDig(vecCoord, digPower, miningTier, out int resources)) {
                    didVoxOperation = true;
                    SaveState.instance.AddDigAction(vecCoord);
                    mat[vecCoord.x - vx, vecCoord.y - vy, vecCoord.z - vz] = Data.emptyByte;
                    VoxelManager.instance.cracksManager.SetCracks(vecCoord, 0.0f);
                    // GetMaterialForByte can return null, so type is checked before use.
                    if (type != null && type.oreTypeUniqueId != -1 && type.isOre) {
                        PlayerQuestSystem.instance.OnVeinDepleted(SaveState.GetResInfoFromId(type.oreTypeUniqueId));
                    }
                }
                // Resources reported by TryDig are added whether or not the voxel broke on this
                // call. They are summed per resource type across every voxel in the action.
                if (trackResources && resources > 0 && type != null) {
                    var resInfo = SaveState.GetResInfoFromId(type.oreTypeUniqueId);
                    int preResCount = resourceCounts.ContainsKey(resInfo) ? resourceCounts[resInfo] : 0;
                    int resCount = resources + preResCount;
                    resourceCounts[resInfo] = resCount;
                }
            } else {
                if (PendingVoxelChanges.instance.TryFill(vecCoord, fillVal)) {
                    didVoxOperation = true;
                    SaveState.instance.AddFillAction(vecCoord, fillVoxMatId);
                    mat[vecCoord.x - vx, vecCoord.y - vy, vecCoord.z - vz] = fillVal;
                    // A filled voxel loses any partial-dig record at that coordinate.
                    partialDigs.Remove(vecCoord);
                }
            }
        }
        // Runs on every call that gets past the first check, including protected or refused edits.
        VoxelManager.instance.occlusionData.RebuildAllModifiedChunks();

        return didVoxOperation;
    }

    /// <summary>
    /// Partial dig state keyed by voxel coordinate; in this class entries are only removed, when a
    /// voxel is filled.
    /// </summary>
    private Dictionary<Vector3Int, PartiallyDugVoxel> partialDigs = new Dictionary<Vector3Int, PartiallyDugVoxel>();

    /// <summary>
    /// Remaining and starting integrity of one partly dug voxel. The start comes from
    /// GetStartIntegrity, so it is the same each time for that coordinate and level seed.
    /// </summary>
    public class PartiallyDugVoxel {
        public int currentIntegrity;
        public int originalIntegrity;
        public VoxelMaterial voxType;

        public PartiallyDugVoxel(VoxelMaterial material, Vector3Int coord) {
            voxType = material;
            currentIntegrity = GetStartIntegrity(material, coord);
            originalIntegrity = currentIntegrity;
        }
    }

    /// <summary>
    /// Finds props by physics overlap on the two destructible layers, with trigger colliders
    /// included and the radius padded by 0.05. Then it damages each prop once. Returns true if at
    /// least one prop was damaged.
    /// </summary>
    private bool DestroyDestructiblesInArea(Vector3 targetPos, float fRadius, bool isSphere, int digPower, bool shouldInstaBreak = false) {
        HashSet<InstanceLookup> seenLookups = new HashSet<InstanceLookup>();
        List<InstanceLookup> propsToDamage = new List<InstanceLookup>();
        bool foundProps = false;
        Collider[] cols;
        if (isSphere) {
            cols = Physics.OverlapSphere(targetPos, fRadius + 0.05f, LayerMask.GetMask("Destructible", "Player Ignored Destructible"), QueryTriggerInteraction.Collide);
        } else {
            cols = Physics.OverlapBox(targetPos, (fRadius + 0.05f) * Vector3.one, Quaternion.identity, LayerMask.GetMask("Destructible", "Player Ignored Destructible"), QueryTriggerInteraction.Collide);
        }

        // De-duplicate any hits with the same component
        foreach (Collider col in cols) {
            Frobbable frobbable = col.GetComponent<Frobbable>();
            if (frobbable == null || seenLookups.Contains(frobbable.lookup)) {
                continue;
            }
            propsToDamage.Add(frobbable.lookup);
            seenLookups.Add(frobbable.lookup);
        }

        foreach (InstanceLookup lookup in propsToDamage) {
            PropManager.instance.DamageProp(lookup, digPower, fRadius, targetPos, false, shouldInstaBreak);
            foundProps = true;
        }
        return foundProps;
    }
    /// <summary>
    /// Box version: the voxel box becomes a world box centered on the midpoint, with each side one
    /// larger because the bounds are inclusive. Example: min (0,0,0), max (2,0,0) gives center
    /// (1,0,0), size (3,1,1), half extents (1.5,0.5,0.5), and a damage radius of 1.5.
    /// </summary>
    private bool DestroyDestructiblesInArea(Vector3Int min, Vector3Int max, bool isSphere, int digPower,
        bool shouldInstaBreak = false) {
        bool foundProps = false;
        Vector3 boxCent = ((Vector3)(min + max)) * 0.5f;
        Vector3 boxDim = (max - min);
        boxDim.x = boxDim.x.Abs();
        boxDim.y = boxDim.y.Abs();
        boxDim.z = boxDim.z.Abs();
        boxDim = boxDim + Vector3.one;
        Collider[] cols = Physics.OverlapBox(boxCent, boxDim * 0.5f, Quaternion.identity, LayerMask.GetMask("Destructible", "Player Ignored Destructible"), QueryTriggerInteraction.Collide);
        HashSet<InstanceLookup> seenLookups = new HashSet<InstanceLookup>();
        List<InstanceLookup> propsToDamage = new List<InstanceLookup>();

        // De-duplicate any hits with the same component
        foreach (Collider col in cols) {
            Frobbable frobbable = col.GetComponent<Frobbable>();
            if (frobbable == null || seenLookups.Contains(frobbable.lookup)) {
                continue;
            }
            propsToDamage.Add(frobbable.lookup);
            seenLookups.Add(frobbable.lookup);
        }

        foreach (InstanceLookup lookup in propsToDamage) {
            PropManager.instance.DamageProp(lookup, digPower, Mathf.Max(boxDim.x, boxDim.y, boxDim.z) * 0.5f, boxCent, false, shouldInstaBreak);
            foundProps = true;
        }
        return foundProps;
    }

    /// <summary>
    /// Collects breakable props from the obstruction grid without damaging them, and replaces the
    /// out set each call. Each axis max is exclusive here, unlike the dig loops, so min equal to
    /// max finds nothing. shouldInstaBreak skips the strength check.
    /// </summary>
    private bool GetDestructiblesInArea(Vector3Int min, Vector3Int max, int digPower, out HashSet<InstanceLookup> props, bool shouldInstaBreak = false) {
        props = new HashSet<InstanceLookup>();
        GridManager gridManager = GridManager.instance;
        PropManager pm = PropManager.instance;
        Vector3Int searchVec = Vector3Int.zero;
        for (int x = min.x; x < max.x; ++x) {
            for (int y = min.y; y < max.y; ++y) {
                for (int z = min.z; z < max.z; ++z) {
                    searchVec.x = x;
                    searchVec.y = y;
                    searchVec.z = z;
                    if(gridManager.GetAssociatedFrillsFromObstructionVoxel(searchVec, out List<InstanceLookup> allFrills)) {
                        for(int iFrill = 0; iFrill < allFrills.Count; ++iFrill) {
                            InstanceLookup lookup = allFrills[iFrill];
                            if(pm.GetDestructibleData(lookup, out DestructibleData destructibleData) && (digPower >= destructibleData.minBreakStrength || shouldInstaBreak)) {
                                props.Add(lookup);
                            }
                        }
                    }
                }
            }
        }
        return props.Count > 0;
    }

    /// <summary>
    /// Only the Line shape builds lines; for any other shape the list stays empty, so DigLines digs
    /// nothing and returns false. A Line blast starts from a square of start voxels,
    /// explosionRadius wide, perpendicular to blastDirection, and extends each one explosionDepth
    /// voxels along that direction.
    /// </summary>
    public bool ExplodeArea(ExplodeActionInfo.Shape shape,
        int explosionRadius, int explosionDepth,
        int digPower, int miningTier, Vector3 blastDirection, Vector3 centerPt, Vector3 visualOffset,
        ref DigResultInfo digResultInfo) {
        List<Vector3Int[]> lines = new List<Vector3Int[]>();
        Vector3Int minBound = Vector3Int.zero;
        Vector3Int maxBound = Vector3Int.zero;
        Vector3Int endBound = Vector3Int.zero;
        if (shape == ExplodeActionInfo.Shape.Line) {
            Vector3 screenCenter = centerPt;
            // Half-width (radius - 1) / 2 around the center. Radius 3 gives ±1, a 3×3 face. Axes
            // where blastDirection is non-zero are then collapsed to the center, so the face lies
            // across the blast.
            Vector3 minPt = screenCenter - (explosionRadius - 1) * Vector3.one * 0.5f;
            Vector3 maxPt = screenCenter + (explosionRadius - 1) * Vector3.one * 0.5f;
            if (blastDirection.x != 0) {
                minPt.x = screenCenter.x;
                maxPt.x = screenCenter.x;
            }
            if (blastDirection.y != 0) {
                minPt.y = screenCenter.y;
                maxPt.y = screenCenter.y;
            }
            if (blastDirection.z != 0) {
                minPt.z = screenCenter.z;
                maxPt.z = screenCenter.z;
            }
            // An even radius gives a half-voxel half-width. Shifting by the sign of visualOffset
            // on the cross axes decides which side the extra row lands on.
            if ((explosionRadius & 0x1) == 0) {
                Vector3 even = new Vector3(visualOffset.x.Sign(), visualOffset.y.Sign(), visualOffset.z.Sign());
                if (blastDirection.x != 0) {
                    even.x = 0;
                }
                if (blastDirection.y != 0) {
                    even.y = 0;
                }
                if (blastDirection.z != 0) {
                    even.z = 0;
                }

                minPt += even;
                maxPt += even;
            }
            minBound = minPt.GetVoxel();
            maxBound = maxPt.GetVoxel();
            endBound = (maxPt + blastDirection * explosionDepth).GetVoxel();
            for (int x = minBound.x; x <= maxBound.x; ++x) {
                for (int y = minBound.y; y <= maxBound.y; ++y) {
                    for (int z = minBound.z; z <= maxBound.z; ++z) {
                        Vector3Int start = new Vector3Int(x, y, z);
                        Vector3Int[] line = new Vector3Int[explosionDepth];
                        line[0] = start;
                        lines.Add(line);
                    }
                }
            }

            for (int line = 0; line < lines.Count; ++line) {
                for (int i = 1; i < explosionDepth; ++i) {
                    // Each step adds blastDirection and snaps to a voxel, so a unit axis direction
                    // gives consecutive voxels.
                    lines[line][i] = (lines[line][i - 1] + blastDirection).GetVoxel();
                }
            }
        }

        return DigLines(minBound, endBound, lines, digPower, miningTier, true, true, false, ref digResultInfo);
    }

    /// <summary>
    /// Digs each line in order, one voxel at a time, and stops that line at the first voxel that
    /// blocks. A voxel blocks if DigArea did not change it and CheckVoxel reports it, or if it
    /// holds a prop too strong for digPower. Returns true if any voxel was dug.
    /// </summary>
    private bool DigLines(
            Vector3Int overallMin, Vector3Int overallMax,
            List<Vector3Int[]> lines,
            int digPower, int miningTier, bool trackResources, bool canMineOre, bool destroyDestructibles,
            ref DigResultInfo digResultInfo) {
        bool didDig = false;
        for (int line = 0; line < lines.Count; ++line) {
            for (int i = 0; i < lines[line].Length; ++i) {
                Vector3Int vec = lines[line][i];
                // A zero diameter sphere has squared radius 0, so DigArea touches only this voxel.
                // Ore may be dug and resources are tracked.
                bool dugThisVoxel = DigArea(WELVEREL_Utils.FromVoxel(vec), 0, true, digPower, miningTier, trackResources: true, ref digResultInfo, canMineOre: true);
                digResultInfo.hitProtectedVoxel = digResultInfo.hitProtectedVoxel || digResultInfo.hitProtectedVoxel;
                bool hitDestructible = false;
                if (dugThisVoxel) {
                    didDig = true;
                    if (GridManager.instance.GetAssociatedFrillsFromObstructionVoxel(vec, out List<InstanceLookup> allFrills)) {
                        // Scanning stops at the first prop too strong to break. If such a prop
                        // exists, none of this voxel's props are queued and the line ends after
                        // this voxel, which has already been dug.
                        for (int iFrill = 0; iFrill < allFrills.Count && !hitDestructible; ++iFrill) {
                            PropManager pm = PropManager.instance;
                            if(pm.GetDestructibleData(allFrills[iFrill], out DestructibleData destData) && digPower < destData.minBreakStrength) {
                                hitDestructible = true;
                            }
                        }
                        if(hitDestructible == false) {
                            for (int iFrill = 0; iFrill < allFrills.Count; ++iFrill) {
                                digResultInfo.propsModified.Add(allFrills[iFrill]);
                            }
                        }
                    }

                    // Surface props attached to the dug voxel are queued only when no strong prop
                    // blocked it.
                    if(hitDestructible == false) {
                        VoxelManager vm = VoxelManager.instance;
                        if(vm.GetAssociatedFrillsFromSurfaceVoxel(vec, out List<InstanceLookup> allFrills2)) {
                            for (int iFrill = 0; iFrill < allFrills2.Count; ++iFrill) {
                                digResultInfo.propsModified.Add(allFrills2[iFrill]);
                            }
                        }
                    }
                } else if (VoxelManager.instance.CheckVoxel(vec)) {
                    hitDestructible = true;
                }

                if(hitDestructible) {
                    break;
                }
            }
        }
        return didDig;
    }
}
