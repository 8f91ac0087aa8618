/*
 * Holds the per-placement state of a memory tree, which turns research cores from its input
 * inventory into queued core placements around itself. FillCorePlaces precomputes a fixed list of
 * candidate slots. In each SimUpdate, while canBuild holds and a core is in stock, a power-scaled
 * timer counts down. When it runs out, the first free slot found by FindCorePlace is appended to
 * pendingCores and one core is taken from the inventory. On the host, UpdateCanBuild re-checks for
 * free slots starting at the lastFound cursor and broadcasts any change of canBuild.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

using static MACHINE_INSTANCE_HELPER_EXTENSIONS;
using static ResearchCoreDefinition;
using System;


[Serializable]
public struct MemoryTreeInstance : IMachineInstance<MemoryTreeInstance, MemoryTreeDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;

    public MemoryTreeDefinition _myDef;
    public MemoryTreeDefinition myDef
    {
        get => _myDef;
        set => _myDef = value;
    }
    public FunctionContainerForMachineInstance<MemoryTreeInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref MemoryTreeInstance inst) { return ref inst.commonInfo; }
    public ref GridInfo GetGridInfoRef(ref MemoryTreeInstance inst) { return ref inst.gridInfo; }
    public ref PowerInfo GetPowerInfoRef(ref MemoryTreeInstance inst) { return ref inst.powerInfo; }

    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        this.gridInfo = newGridInfo;
    }

    public int numInventories => commonInfo.inventories.Length;

    public float curEfficiency { get => funcStruct.getCurEfficiency(ref this); }
    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    /// <summary>
    /// Only the first pendingCoreCount entries are live. The array grows by doubling, and each live
    /// entry blocks its slot in FindCorePlace until ClearPendingCores resets the count.
    /// </summary>
    public PendingCore[] pendingCores;
    public int pendingCoreCount;
    public float coreBuildTimer;
    public bool canBuild;

    /// <summary>
    /// Candidate core positions in search order, filled by FillCorePlaces.
    /// </summary>
    public Vector3Int[] corePlaces;

    /// <summary>
    /// Chunk column numbers touched by any core slot, rebuilt by FillCorePlaces.
    /// </summary>
    public HashSet<int> affectedChunks;

    /// <summary>
    /// The host's search cursor into corePlaces. UpdateCanBuild resumes from it rather than
    /// scanning from slot 0.
    /// </summary>
    public int lastFound;
    /// <summary>
    /// When set, the next UpdateCanBuild on the host resets the cursor to 0 and clears this flag.
    /// </summary>
    public bool needCheckBuildStatus;



    /// <summary>
    /// A null source collection is not copied, so the destination keeps its own.
    /// </summary>
    public void CopyFrom(in MemoryTreeInstance src)
    {
        if (src.pendingCores != null) WELVEREL_Utils.CopySimpleStructArray(ref pendingCores, src.pendingCores);
        if (src.corePlaces != null) WELVEREL_Utils.CopySimpleStructArray(ref corePlaces, src.corePlaces);
        if (src.affectedChunks != null) WELVEREL_Utils.CopySimpleStructArray(ref affectedChunks, src.affectedChunks);

        pendingCoreCount = src.pendingCoreCount;
        coreBuildTimer = src.coreBuildTimer;
        canBuild = src.canBuild;
        needCheckBuildStatus = src.needCheckBuildStatus;
        lastFound = src.lastFound;

        CommonMachineInfo.CopyBasicInfoFrom<MemoryTreeDefinition>(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);
    }

    public ref Inventory GetInputInventory()
    {
        return ref commonInfo.inventories[0];
    }

    /// <summary>
    /// Searches only inventory 0 and returns the first stack that holds at least one research core.
    /// On failure it leaves stackIndex at -1 and info null.
    /// </summary>
    public bool FindCoreInInventory(out int stackIndex, out ResearchCoreDefinition info)
    {
        stackIndex = -1;
        info = null;
        ref Inventory inventory = ref GetInputInventory();
        for (int i = 0; i < inventory.myStacks.Length; ++i)
        {
            ResourceStack curStack = inventory.myStacks[i];
            if (curStack.count > 0 && curStack.info is ResearchCoreDefinition)
            {
                stackIndex = i;
                info = (ResearchCoreDefinition)curStack.info;
                break;
            }
        }

        return info != null;
    }

    public void SimUpdate(float dt)
    {
        if (powerInfo.shouldRefreshPowerNetwork)
        {
            powerInfo.RefreshPowerNetwork(gridInfo.neighbors, this.CreateRef<MemoryTreeInstance>());
        }

        // Power is drawn, and the timer runs, only while building is allowed and a core is in
        // stock.
        bool useDtAndPower = canBuild && FindCoreInInventory(out int stackIndex, out ResearchCoreDefinition resCore);
        powerInfo.UpdateSimplePowerUsage(useDtAndPower);

        if (!useDtAndPower)
        {
            // Any interruption, such as running out of cores or canBuild turning false, restarts
            // the full interval.
            coreBuildTimer = myDef.coreBuildInterval;
        }
        else
        {
            if (!powerInfo.showPowerWarning)
            {
                bool isHost = NetworkConnector.IsHost;
                int unused = 0;

                if (coreBuildTimer > 0)
                {
                    // Power satisfaction scales progress. With an interval of 5 and a satisfaction
                    // of 0.5, the timer takes 10 seconds.
                    coreBuildTimer -= dt * powerInfo.powerSatisfaction;
                }
                else if ((canBuild || isHost) && FindCoreInInventory(out stackIndex, out resCore) && FindCorePlace(out Vector3Int place, ref unused))
                {
                    // This local search starts at slot 0, and the cursor variable passed to it
                    // ends at the found index plus 1.
                    coreBuildTimer = myDef.coreBuildInterval;

                    // Doubles capacity when full; for example, adding a fifth pending core to a
                    // 4-slot array resizes it to 8.
                    if (pendingCoreCount + 1 > pendingCores.Length)
                    {
                        Array.Resize(ref pendingCores, pendingCores.Length * 2);
                    }
                    pendingCores[pendingCoreCount++] = new PendingCore
                    {
                        place = place,
                        coreType = resCore.uniqueId,
                        memoryTreeId = commonInfo.instanceId,
                        type = resCore.coreType
                    };

                    // Exactly one core is consumed from the stack FindCoreInInventory chose for
                    // this placement.
                    GetInputInventory().RemoveResourcesFromSlot(stackIndex, out _, 1, false);

                    if (isHost)
                    {
                        // Points the host cursor at the slot just filled (found index plus 1,
                        // minus 1). The new pending core now blocks that slot, so UpdateCanBuild
                        // moves past it.
                        lastFound = Math.Max(0, unused - 1);
                        UpdateCanBuild();
                    }
                }
            }
        }

        // Clients never clear this flag, because UpdateCanBuild acts only on the host.
        if (needCheckBuildStatus)
        {
            UpdateCanBuild();
        }
    }

    public enum ErrorState { None, Full, Unpowered }
    /// <summary>
    /// The power warning takes priority over a full tree.
    /// </summary>
    public ErrorState GetErrorState()
    {
        if (powerInfo.showPowerWarning)
            return ErrorState.Unpowered;
        if (!canBuild)
            return ErrorState.Full;
        return ErrorState.None;
    }

    /// <summary>
    /// Acts only on the host; clients receive canBuild through the network action below.
    /// </summary>
    public void UpdateCanBuild()
    {
        if (NetworkConnector.IsHost)
        {
            // The search resumes from the last found place instead of checking every location each frame,
            // and the host tells clients whenever the result of that search changes.
            var result = FindCorePlace(out var place, ref lastFound);

            // FindCorePlace leaves the cursor at the found index plus 1, or at corePlaces.Length
            // on failure. A failure, or a forced check, restarts the next search at 0. Otherwise,
            // stepping back by one makes the next search start at the slot just found; for
            // example, a hit at slot 7 leaves the cursor at 7.
            if (needCheckBuildStatus || lastFound >= corePlaces.Length)
            {
                lastFound = 0;
            }
            else if (lastFound > 0)
            {
                lastFound--;
            }

            // The network message is sent only when the result differs from the current canBuild.
            if (result != canBuild)
            {
                var _info = new MemoryTreeCanBuildInfo
                {
                    memoryTreeId = commonInfo.instanceId,
                    canBuild = result
                };

                var _action = new MemoryTreeCanBuildAction
                {
                    info = _info
                };

                NetworkMessageRelay.instance.SendNetworkAction(_action);
            }

            canBuild = result;

            needCheckBuildStatus = false;
        }
    }

    public void ClearPendingCores()
    {
        pendingCoreCount = 0;
    }

    /// <summary>
    /// Lays out maxCores slots as a stack of square spiral layers above the machine. Each layer
    /// fills (2r+1)² slots around the centre column, using trunkRadius for the first trunkHeight
    /// layers and headRadius after that.
    /// </summary>
    public void FillCorePlaces()
    {
        if (corePlaces == null)
        {
            corePlaces = new Vector3Int[myDef.maxCores];
        }
        else if (corePlaces.Length != myDef.maxCores)
        {
            Array.Resize(ref corePlaces, myDef.maxCores);
        }

        if (affectedChunks == null)
        {
            affectedChunks = new HashSet<int>();
        }
        else
        {
            affectedChunks.Clear();
        }

        // With trunkRadius 2, this gives 5 x 5 = 25 slots per layer.
        int layerMaxSize = (myDef.trunkRadius * 2 + 1) * (myDef.trunkRadius * 2 + 1);

        // The spiral state walks outward from the centre. It is reset at each layer boundary, so
        // every layer starts at offset (0, 0).
        Vector2Int direction = new Vector2Int(0, 1);
        Vector2Int current = Vector2Int.zero;
        int distToChangeDirection = 1;
        float nextIncrement = 1;

        int layerIndex = -1;
        int layerStart = 0;
        for (int i = 0; i < myDef.maxCores; ++i)
        {
            // A new layer starts every layerMaxSize slots from the previous boundary. With the
            // defaults (radius 2, height 3, head 5), the boundaries are 0, 25, 50, 75, 196, and so
            // on.
            if ((i - layerStart) % layerMaxSize == 0)
            {
                layerStart = i;
                ++layerIndex;
                if (layerIndex == myDef.trunkHeight)
                {
                    // The new layer size only affects the next layer boundary. The current layer
                    // starts at index i, which is recorded in layerStart.
                    layerMaxSize = (myDef.headRadius * 2 + 1) * (myDef.headRadius * 2 + 1);
                }

                direction = new Vector2Int(0, 1);
                current = Vector2Int.zero;
                distToChangeDirection = 1;
                nextIncrement = 1;
            }

            // Slots sit on a 2-unit grid, both horizontally and between layers, starting above the
            // machine's top at a fixed offset from minPos. Each slot spans the cube from place to
            // place + one.
            corePlaces[i] = gridInfo.minPos + new Vector3Int(4, 0, 4) + new Vector3Int(1, gridInfo.Dimensions.y, 1) + new Vector3Int(current.x, layerIndex, current.y) * 2;
            // Records every chunk column that the slot's cube overlaps.
            ChunkOverlapHelper(corePlaces[i], corePlaces[i] + Vector3Int.one, affectedChunks);

            current += direction;

            // Rotating 90 degrees and adding 0.5 each turn gives run lengths of 1, 1, 2, 2, 3, 3
            // and so on. The offsets therefore go (0,0), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1),
            // (1,-1), and so on.
            if (--distToChangeDirection == 0)
            {
                direction = new Vector2Int(-direction.y, direction.x);
                nextIncrement += 0.5f;
                distToChangeDirection = WELVEREL_Utils.FloorToInt(nextIncrement);
            }
        }
    }

    /// <summary>
    /// Adds to chunkColNums every chunk column number that lies between the two corners, inclusive
    /// on every axis.
    /// </summary>
    public static void ChunkOverlapHelper(in Vector3Int minStart, in Vector3Int maxEnd, HashSet<int> chunkColNums)
    {
        int baseChunkColNum = GridInfo.GetChunksRange(minStart, maxEnd, out int chunkNumXRange, out int chunkNumYRange, out int chunkNumZRange);
        for (int x = 0; x <= chunkNumXRange; ++x)
        {
            for (int y = 0; y <= chunkNumYRange; ++y)
            {
                for (int z = 0; z <= chunkNumZRange; ++z)
                {
                    // Offsets are packed as x in the low bits, y shifted by 8 and z shifted by 16,
                    // all added to the base column number.
                    chunkColNums.Add(baseChunkColNum + x + (y << 8) + (z << 16));
                }
            }
        }
    }

    /// <summary>
    /// Searches from slot 0 and discards the cursor.
    /// </summary>
    public bool FindCorePlace(out Vector3Int place)
    {
        var _startAt = 0;
        return FindCorePlace(out place, ref _startAt);
    }

    /// <summary>
    /// Returns the first slot at or after startSearchAt that no live pending core occupies and that
    /// GridManager reports as buildable for its whole cube. The cursor is advanced to the found
    /// index plus 1.
    /// </summary>
    public bool FindCorePlace(out Vector3Int place, ref int startSearchAt)
    {
        GridManager mgr = GridManager.instance;
        for (int i = startSearchAt; i < corePlaces.Length; ++i)
        {
            bool foundPending = false;
            // Linear scan over the live pending entries only.
            for (int j = 0; j < pendingCoreCount; ++j)
            {
                if (pendingCores[j].place == corePlaces[i])
                {
                    foundPending = true;
                    break;
                }
            }

            if (!foundPending &&
                !foundPending &&
                mgr.CheckBuildableAt(corePlaces[i], corePlaces[i] + Vector3Int.one, 0, GridManager.CheckOptions.ALL))
            {
                place = corePlaces[i];
                startSearchAt = i + 1;
                return true;
            }
        }

        // On failure, the cursor is moved to the end and place is set to zero.
        startSearchAt = corePlaces.Length;
        place = Vector3Int.zero;
        return false;
    }



    public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref MemoryTreeInstance me)
    {
        return me.GetAllResourcesOnDeconstruct();
    }

    /// <summary>
    /// Returns one unit of the machine's own resource, followed by every stack from every
    /// inventory.
    /// </summary>
    List<ResourceStack> GetAllResourcesOnDeconstruct()
    {
        List<ResourceStack> stacks = new List<ResourceStack>();
        stacks.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1));

        for (int i = 0; i < numInventories; ++i)
        {
            stacks.AddRange(this.GetInventory(i).myStacks);
        }

        return stacks;
    }

    public static bool ValidateAddResources(ref MemoryTreeInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    }

    /// <summary>
    /// Accepts only research cores. For InserterReady checks, it also requires the inventory total
    /// to stay below the game-wide memory tree limit, and the inventory to accept the resource.
    /// slotNum is always -1.
    /// </summary>
    bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        slotNum = -1;

        if (SaveState.GetResInfoFromId(resId) is ResearchCoreDefinition)
        {
            if (validationType == AddResourceValidationType.InserterReady)
            {
                ref var inv = ref commonInfo.inventories[inventoryIndex];
                return inv.GetTotalResourceCount() < GameDefines.instance.memoryTreeCoreInventoryLimit && inv.CanAddResources(resId);
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The interface copy forwards to the public CopyFrom.
    /// </summary>
    void IMachineInstance<MemoryTreeInstance>.CopyFrom(in MemoryTreeInstance src) { this.CopyFrom(src); }



    /// <summary>
    /// A core queued for placement: its slot, the tree that queued it, and the core's id and type,
    /// all copied from the consumed core definition.
    /// </summary>
    [Serializable]
    public struct PendingCore
    {
        public Vector3Int place;
        public UInt32 machineId;
        public UInt32 memoryTreeId;
        public int coreType;
        public ResearchCoreDefinition.CoreType type;
    }
}
