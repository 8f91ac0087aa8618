/*
 * Lets the player place research cores one at a time or as a rectangular field. Each frame
 * OnUpdate does one of two things: it moves a single preview, the root visuals, to the aim point
 * with floor snapping, or, after the first build press locks the start corner, it stretches a grid
 * of pooled previews toward the aim point through Reassemble and UpdateEndPoint. coreUnits and
 * coreUnitVisuals are parallel lists, with slot 0 as the anchored start core, and coreBuildInfo
 * mirrors the corners being dragged. The second press reports success. GenerateNetworkData then
 * packs a copy of coreBuildInfo into an action and resets, and BuildFromNetworkData turns received
 * info into machines through the static Build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class ResearchCoreBuilder : ProceduralBuilder
{
    /// <summary>
    /// Kept in step with the preview: UpdateStartPoint sets startCorner, UpdateEndPoint sets
    /// endCorner, and GenerateNetworkData sends a copy of it.
    /// </summary>
    public ResearchCoreBuildInfo coreBuildInfo = new ResearchCoreBuildInfo();
    /// <summary>
    /// coreUnits holds the grid data of each previewed core, and coreUnitVisuals holds the object
    /// showing it at the same index.
    /// </summary>
    [Space(10)]
    List<ResearchCoreInstance> coreUnits = new List<ResearchCoreInstance>();

    /// <summary>
    /// There is one pool per core definition, keyed by its uniqueId, so switching core types never
    /// hands out visuals of another prefab.
    /// </summary>
    private readonly Dictionary<int, ResearchCoreUnitPool> pools = new Dictionary<int, ResearchCoreUnitPool>();

    List<ResearchCoreVisuals> coreUnitVisuals = new List<ResearchCoreVisuals>();
    /// <summary>
    /// True when the preview passes the grid check, meaning the start core alone or any cell of the
    /// field; the second build press requires it.
    /// </summary>
    public bool canBuildHere = false;

    [SerializeField][SnapLayer] string floorSnapLayer;

    /// <summary>
    /// Pool for the selected core type, created on first use with the builder's transform as
    /// parent; it requires a selected type.
    /// </summary>
    ResearchCoreUnitPool coreUnitPool
    {
        get
        {
            ResearchCoreDefinition curResType = currentType;
            if (!pools.TryGetValue(curResType.uniqueId, out ResearchCoreUnitPool pool))
            {
                pool = new ResearchCoreUnitPool();
                pool.poolPrefab = curResType.builderPrefab as ResearchCoreVisuals;
                pool.Init(transform);
                pools[curResType.uniqueId] = pool;
            }
            return pool;
        }
    }

    [NonSerialized] public Vector3 startPoint;
    [NonSerialized] public Vector3 endPoint;
    [NonSerialized] public Quaternion cachedRotation;
    [NonSerialized] public float myCurrentYawRotation;
    [NonSerialized] public PlayerBuilder.Perspective myCurrentPerspective;
    /// <summary>
    /// False while choosing the start core; true after the first successful press, while the field
    /// is being dragged out.
    /// </summary>
    [NonSerialized] public bool useEndPoint = false;

    /// <summary>
    /// The builder's own preview object. It is not pool-owned, so the pool's release and return
    /// calls ignore it.
    /// </summary>
    private ResearchCoreVisuals rootObj => myVisuals as ResearchCoreVisuals;

    private ResearchCoreDefinition currentType
    {
        get
        {
            ResearchCoreVisuals root = rootObj;
            if (root == null)
            {
                return null;
            }
            return root.BuildInfoType as ResearchCoreDefinition;
        }
    }

    #region Interface Overrides

    /// <summary>
    /// Count of cores the current step needs, used for the resource checks. It is 1 during start
    /// placement, otherwise the field's cell count; for example, corners 6 apart on x and equal on
    /// z with side 3 give 3*1 = 3.
    /// </summary>
    public override int currentNumUnits
    {
        get
        {
            ResearchCoreDefinition curType = currentType;	// Needed for null check because of Unity...
            if (curType == null)
            {
                return 0;
            }
            if (!useEndPoint)
            {
                return 1;
            }
            int curSize = curType.dimensions.x;
            Vector3Int delta = coreBuildInfo.endCorner - coreBuildInfo.startCorner;
            int widthInBuilds = (WELVEREL_Utils.Abs(delta.x) + curSize) / curSize;
            int heightInBuilds = (WELVEREL_Utils.Abs(delta.z) + curSize) / curSize;
            return widthInBuilds * heightInBuilds;
        }
    }

    /// <summary>
    /// Floor snapping applies only to the start core; the field's other cells follow its grid.
    /// </summary>
    public override bool allowSnapping
    {
        get { return !useEndPoint; }
    }

    /// <summary>
    /// The preview's root is a copy of the core's visuals bound to the builder's hologram; the
    /// root of an earlier preview goes.
    /// </summary>
    public override void CreateNewInstance(BuilderInfo newType)
    {
        if (myVisuals != null)
            Destroy(myVisuals.gameObject);
        base.CreateNewInstance(newType);
        myVisuals = Instantiate(newType.builderPrefab, transform);
        myVisuals.streamedHologram = myHolo;
    }

    /// <summary>
    /// Pooled previews go back to their pools while the root preview stays as it is. Both lists are
    /// emptied, so slot 0 is rebuilt on the next UpdateStartPoint.
    /// </summary>
    public override void OnReset()
    {
        canBuildHere = false;
        useEndPoint = false;
        coreUnits.Clear();
        coreUnitVisuals.Clear();
        foreach (ResearchCoreUnitPool pool in pools.Values)
        {
            pool.ClearAll();
        }
    }

    /// <summary>
    /// Placement takes two presses. The first press, with resources for one core and a buildable
    /// root preview, anchors the start at core 0 and enters field mode with both corners equal,
    /// which makes one cell. The second press returns true only if some cell is buildable and
    /// resources cover every cell. Every other press returns false after an error sound, and also
    /// shakes the recipe name when resources are short.
    /// </summary>
    public override bool OnBuildPress()
    {
        ResearchCoreVisuals root = rootObj;
        if (root != null)
        {
            if (!useEndPoint)
            {
                if (!Player.instance.cheats.infiniteCrafting && !Player.instance.inventory.HasResources(currentType, currentNumUnits))
                {
                    Player.instance.audio.buildError.PlayRandomClip(true);
                    UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
                }
                else if (root.CanBuildHere)
                {
                    canBuildHere = true;
                    useEndPoint = true;
                    endPoint = currentAimTarget;
                    // Reading coreUnits[0] relies on UpdateStartPoint having filled slot 0 during
                    // earlier updates.
                    startPoint = coreUnits[0].gridInfo.BottomCenter;
                    coreBuildInfo.startCorner = coreUnits[0].gridInfo.MinInt;
                    coreBuildInfo.endCorner = coreBuildInfo.startCorner;
                    // Reassemble now lays out the one-cell field from endPoint, so the preview
                    // switches modes at once.
                    Reassemble();
                    Player.instance.audio.secondaryBuildClick.PlayRandomClip(true);
                }
                else
                {
                    Player.instance.audio.buildError.PlayRandomClip(true);
                }
            }
            else
            {
                if (canBuildHere == true && (Player.instance.inventory.HasResources(currentType, currentNumUnits) || Player.instance.cheats.infiniteCrafting))
                {
                    Player.instance.audio.buildClick.PlayRandomClip(true);
                    return true;
                }
                else
                {
                    Player.instance.audio.buildError.PlayRandomClip(true);
                    if (!Player.instance.cheats.infiniteCrafting && !Player.instance.inventory.HasResources(currentType, currentNumUnits))
                    {
                        UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
                    }
                }
            }
        }
        return false;
    }

    public override void UpdatePlaceableInstanceVisibility(bool shouldShow, BuilderInfo info, ref StreamedHologramData curHolo)
    {
        // shouldShow is ignored, so the hologram is always shown.
        base.UpdatePlaceableInstanceVisibility(true, info, ref curHolo);
    }

    /// <summary>
    /// PreBuild must run before the clone, so the sent info carries the current type and an empty
    /// id list; PostBuild then releases the previews and resets the builder.
    /// </summary>
    public override BuildMachineAction GenerateNetworkData()
    {
        PreBuild();
        ResearchCoreBuildAction output = new ResearchCoreBuildAction();
        output.info = (ResearchCoreBuildInfo)coreBuildInfo.Clone();
        PostBuild();
        return output;
    }

    /// <summary>
    /// Builds without taking resources; any other info type is logged and refused.
    /// </summary>
    public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
    {
        if (buildInfo is ResearchCoreBuildInfo coreInfo)
        {
            return Build(coreInfo, false, forceBuild);
        }
        Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
        return false;
    }

    /// <summary>
    /// Turns a field description into machines, one per cell in row order, each a sideLength step
    /// from startCorner toward endCorner. On a first pass machineIds is empty and receives one
    /// entry per cell, with 0 for cells that failed the check. When ids are present, their count
    /// must match the cell count and cells holding 0 are skipped, so a replay builds the same
    /// cells. Returns true even when no cell could be built.
    /// </summary>
    private static bool Build(ResearchCoreBuildInfo buildInfo, bool removeResources, bool forceBuild, List<ResearchCoreVisuals> logObjs = null)
    {
        bool logObjsAvail = logObjs != null;
        ResearchCoreDefinition definition = SaveState.GetResInfoFromId(buildInfo.machineType) as ResearchCoreDefinition;
        if (definition == null)
        {
            Debug.LogError($"Invalid research core definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
            return false;
        }
        ResearchCoreVisuals visuals = definition.builderPrefab as ResearchCoreVisuals;
        if (visuals == null)
        {
            Debug.LogError($"Invalid research core visuals prefab for: {definition}=>{definition.builderPrefab}");
            return false;
        }


        int sideLength = definition.dimensions.x;
        Vector3Int delta = buildInfo.endCorner - buildInfo.startCorner;
        int widthInBuilds = (WELVEREL_Utils.Abs(delta.x) + sideLength) / sideLength;
        int heightInBuilds = (WELVEREL_Utils.Abs(delta.z) + sideLength) / sideLength;
        // The sign picks the stepping direction on each axis. For a single column or row the
        // factor is multiplied by 0 anyway, since unit % 1 is 0 and unit / width is 0 for every
        // unit of one row.
        int isPositiveX = WELVEREL_Utils.Sign(delta.x) * sideLength;
        int isPositiveZ = WELVEREL_Utils.Sign(delta.z) * sideLength;

        int unitCount = widthInBuilds * heightInBuilds;
        if (buildInfo.machineIds == null)
        {
            buildInfo.machineIds = new List<uint>();
        }
        bool isInitialized = buildInfo.machineIds.Count > 0;
        if (isInitialized && buildInfo.machineIds.Count != unitCount)
        {
            Debug.LogError($"Mismatched number of ids for: {buildInfo.startCorner}=>{buildInfo.endCorner} with {buildInfo.machineIds.Count} ids");
            return false;
        }

        int yHeight = buildInfo.startCorner.y;
        int validBuildCount = 0;
        for (int unit = 0; unit < unitCount; unit++)
        {
            if(isInitialized && buildInfo.machineIds[unit] == 0)
            {
                continue;
            }
            // With startCorner.x 10, delta.x -6 and side 3, unit 2 of a width-3 row lands at x =
            // 10 + (-3*2) = 4.
            int xCoord = buildInfo.startCorner.x + (isPositiveX * (unit % widthInBuilds));
            int zCoord = buildInfo.startCorner.z + (isPositiveZ * (unit / widthInBuilds));

            ResearchCoreInstance newInstance = definition.CreateBaseInstance();
            newInstance.gridInfo.SetTransformData(new Vector3Int(xCoord, yHeight, zCoord), buildInfo.rotation);
            GridInfo gInfo = newInstance.gridInfo;
            // forceBuild skips the grid and voxel check. A recorded 0 marks the cell as skipped
            // for any later replay of the same info.
            if (!forceBuild && !GridManager.instance.CheckBuildableIncludingVoxelsAt(gInfo))
            {
                if (!isInitialized)
                {
                    buildInfo.machineIds.Add(0);
                }
                continue;
            }

            ResearchCoreVisuals newVisuals;
            // Previews passed in logObjs are reused by cell index; other cells get a fresh copy of
            // the prefab.
            if (logObjsAvail && logObjs.Count > unit)
            {
                newVisuals = logObjs[unit];
            }
            else
            {
                newVisuals = Instantiate(visuals);
            }

            // On a first pass the id is 0 and the id reported by the built object is recorded; on
            // a replay the recorded id is passed in.
            newInstance.commonInfo.instanceId = isInitialized ? buildInfo.machineIds[unit] : 0;
            newVisuals.MyCoreObject = definition.BuildTypedInstance(ref newInstance);
            if (!isInitialized)
            {
                buildInfo.machineIds.Add(newVisuals.MyCoreObject.instanceId);
            }
            validBuildCount++;
        }
        // Resources are removed only for cells actually built, so 4 built cells of 6 cost 4 cores,
        // and nothing is removed under infinite crafting.
        if (removeResources && validBuildCount > 0 && Player.instance.cheats.infiniteCrafting == false)
        {
            Player.instance.data.inventory.TryRemoveResources(buildInfo.machineType, validBuildCount);
        }
        return true;
    }

    private void PreBuild()
    {
        // With no ids, Build treats the sent info as a first pass and records new ids for it.
        coreBuildInfo.machineIds.Clear();
        // Just to be safe w.r.t. weird edge cases like noclip cheat...
        coreBuildInfo.machineType = currentType.uniqueId;
    }

    private void PostBuild()
    {
        // Cores that got an id keep their preview object, which is detached from the pool.
        // Previews for skipped cells are detached and then destroyed, except the builder's root.
        ResearchCoreUnitPool pool = coreUnitPool;
        // An id list shorter than coreUnits treats the missing entries like 0.
        for (int index = 0; index < coreUnits.Count; index++)
        {
            if (coreBuildInfo.machineIds.Count > index && coreBuildInfo.machineIds[index] != 0)
            {
                pool.FreeInstanceFromPool(coreUnitVisuals[index]);
            }
            else if (coreUnitVisuals[index] != rootObj)
            {
                pool.FreeInstanceFromPool(coreUnitVisuals[index]);
                Destroy(coreUnitVisuals[index].gameObject);
            }
        }
        // The reset comes last, emptying both lists only after the loop has used them.
        OnReset();
    }

    /// <summary>
    /// Returns false only when it steps back from field mode to start placement, which keeps the
    /// anchored core. Every other case returns true, passing the cancel on to the caller.
    /// </summary>
    public override bool OnCancel()
    {
        if (currentType != null)
        {
            if (useEndPoint)
            {
                if (coreUnits.Count > 0)
                {
                    useEndPoint = false;
                    Player.instance.audio.buildGoBack.PlayRandomClip(true);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        else
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Before the first press, the aim point and yaw move the start core. After it, only the end
    /// point follows the aim, and yaw stays as it was at the press.
    /// </summary>
    public override void OnUpdate()
    {
        if (rootObj == null) 
        {
            return;
        }
        Vector3 placementPosition = currentAimTarget;
        float currentRotation = currentYawRotation;

        if (currentType != null)
        {
            myCurrentPerspective = currentPerspective;
            if (!useEndPoint)
            {
                myCurrentYawRotation = currentRotation;
                UpdateStartPoint(placementPosition);
            }
            else
            {
                endPoint = placementPosition;
                Reassemble();
            }
        }
    }

    /// <summary>
    /// In first or third person the aim is held to the horizontal plane through the start core. If
    /// the aim hit is nearer than where the camera ray meets that plane, the point on the ray at
    /// the hit's distance is used; otherwise the plane point is used. If no intersection is
    /// reported, the hit distance is used. The height is then forced to the start core's, so the
    /// field stays flat.
    /// </summary>
    public void Reassemble()
    {
        if (useEndPoint)
        {
            Vector3 aimTarget = endPoint;
            if (myCurrentPerspective == PlayerBuilder.Perspective.FirstPerson || myCurrentPerspective == PlayerBuilder.Perspective.ThirdPerson)
            {
                Vector4 currentPlane = WELVEREL_Utils.GetPlaneFromNormal(GetPos(0), Vector3.up);
                if (WELVEREL_Utils.GetPlaneIntersect(currentPlane, Player.instance.cam.transform.position, Player.instance.cam.transform.forward, out Vector3 planeIntersect))
                {
                    float planeIntersectDist = WELVEREL_Utils.Distance(Player.instance.cam.transform.position, planeIntersect);
                    float hitDist = WELVEREL_Utils.Distance(Player.instance.cam.transform.position, endPoint);
                    if (hitDist < planeIntersectDist)
                    {
                        aimTarget = Player.instance.cam.transform.position + (1f * hitDist * Player.instance.cam.transform.forward);
                    }
                    else
                    {
                        aimTarget = planeIntersect;
                    }
                }
                else
                {
                    aimTarget = Player.instance.cam.transform.position + (1f * WELVEREL_Utils.Distance(Player.instance.cam.transform.position, endPoint) * Player.instance.cam.transform.forward);
                }
            }
            aimTarget.y = GetPos(0).y;
            UpdateEndPoint(aimTarget);
        }
        else
        {
            // Outside field mode this only re-places the start core at its last point.
            UpdateStartPoint(startPoint);
        }
    }

    private bool CheckCanBuildResearchCore(GridInfo gridInfo, GridManager gm)
    {
        return gm.CheckBuildableIncludingVoxelsAt(gridInfo);
    }

    /// <summary>
    /// Rounds the voxel offset from the start core to whole core steps, resizes the preview lists
    /// to the new cell count, and places cells 1 and up relative to slot 0. For example, with side
    /// 3, an offset of 6 on x and 0 on z sets endCorner 6 past startCorner on x and gives 3*1 = 3
    /// cells.
    /// </summary>
    private void UpdateEndPoint(Vector3 point)
    {
        GridManager gm = GridManager.instance;
        Vector3 delta = point - GetPos(0);
        int sideLength = currentType.dimensions.x;
        // A zero offset counts as positive on both axes.
        bool isPositiveX = delta.magnitude > 0f ? Vector3.Dot(Vector3.right, delta.normalized) > 0f : true;
        bool isPositiveZ = delta.magnitude > 0f ? Vector3.Dot(Vector3.forward, delta.normalized) > 0f : true;

        Vector3Int endCoord = WELVEREL_Utils.GetVoxel(point + (Vector3.up * 0.01f)) - WELVEREL_Utils.GetVoxel(GetPos(0) + (Vector3.up * 0.01f));
        // Dropping the y offset keeps endCorner at the start height, so the field is one layer.
        endCoord.y = 0;
        endCoord.x = sideLength * WELVEREL_Utils.RoundToInt(((float)endCoord.x) / sideLength);
        endCoord.z = sideLength * WELVEREL_Utils.RoundToInt(((float)endCoord.z) / sideLength);
        coreBuildInfo.endCorner = coreBuildInfo.startCorner + endCoord;
        int bWidth = (WELVEREL_Utils.Abs(endCoord.x) + sideLength) / sideLength;
        int bHeight = (WELVEREL_Utils.Abs(endCoord.z) + sideLength) / sideLength;
        int totalUnits = bWidth * bHeight;
        TrimInstances(totalUnits);
        // TrimInstances has already returned surplus slots to the pool, and new ones come from it,
        // so both lists end at totalUnits.
        for (int index = coreUnits.Count; index < totalUnits; index++)
        {
            AddNewInstance();
        }

        // canBuildHere ends up true when any cell passes, not only when all of them do.
        bool canBuildResearchCore = CheckCanBuildResearchCore(coreUnits[0].gridInfo, gm);
        coreUnitVisuals[0].SetCanBuildHere(canBuildResearchCore);

        int yawRot = coreUnits[0].gridInfo.YawRotation;
        Vector3 topVertex = GetPos(0);
        Quaternion targetRot = coreUnitVisuals[0].transform.rotation;
        for (int Zind = 0; Zind < bHeight; Zind++)
        {
            for (int Xind = 0; Xind < bWidth; Xind++)
            {
                // The index is row-major, the same cell order as Build's unit index.
                int targetInd = Xind + (Zind * bWidth);
                if(targetInd == 0)
                {
                    continue;
                }
                ResearchCoreInstance curBuild = coreUnits[targetInd];
                ResearchCoreVisuals curBuildVis = coreUnitVisuals[targetInd];
                // curBuild is a struct copy: the ref edits its gridInfo, and the copy is then
                // written back to the list and handed to the visuals.
                ref GridInfo curGridInfo = ref curBuild.gridInfo;
                Vector3 newVertex = topVertex + ((isPositiveX ? Vector3.right : (-1 * Vector3.right)) * Xind * sideLength) + ((isPositiveZ ? Vector3.forward : (-1 * Vector3.forward)) * Zind * sideLength);
                curGridInfo.SetYawRotation(yawRot);
                curGridInfo.SetBottomCenter(newVertex);
                coreUnits[targetInd] = curBuild;
                curBuildVis.cachedInstance = curBuild;
                curBuildVis.SetCanBuildHere(CheckCanBuildResearchCore(curGridInfo, gm));
                canBuildResearchCore |= curBuildVis.CanBuildHere;
            }
        }
        canBuildHere = canBuildResearchCore;
        // Refreshes every visual's cached copy, slot 0 included, after the struct edits above.
        for (int index = 0; index < coreUnits.Count; index++)
        {
            ResearchCoreInstance coreUnit = coreUnits[index];
            coreUnitVisuals[index].cachedInstance = coreUnit;
        }
    }

    /// <summary>
    /// Drops slots from the end down to targetCount and sends their visuals back to the pool,
    /// keeping both lists the same length.
    /// </summary>
    private void TrimInstances(int targetCount)
    {
        ResearchCoreUnitPool pool = coreUnitPool;
        for (int index = coreUnits.Count - 1; index >= targetCount; index--)
        {
            ResearchCoreVisuals curVisual = coreUnitVisuals[index];
            pool.DestroyInstance(curVisual);
            coreUnitVisuals.RemoveAt(index);
            coreUnits.RemoveAt(index);
        }
    }

    /// <summary>
    /// Appends one pooled preview and a fresh core instance, keeping both lists the same length.
    /// </summary>
    private void AddNewInstance()
    {
        ResearchCoreDefinition curResType = currentType;
        ResearchCoreVisuals newResInst = coreUnitPool.GetNewInstance();
        newResInst.streamedHologram = myHolo;
        ResearchCoreInstance newInst = curResType.CreateBaseInstance();
        newResInst.cachedInstance = newInst;
        coreUnits.Add(newInst);
        coreUnitVisuals.Add(newResInst);
    }

    /// <summary>
    /// In field mode the box spans the corners plus one voxel on each axis and sits centred between
    /// them: a delta of (6, 0, -3) gives scale (7, 1, 4) and position startCorner + (3.5, 0, -1).
    /// Without a field it is a single voxel at startCorner.
    /// </summary>
    public override void SetGridDimensions(Transform dimensionsBox)
    {
        if (useEndPoint)
        {
            Vector3 delta = coreBuildInfo.endCorner - coreBuildInfo.startCorner;
            Vector3 gridDims = new Vector3(WELVEREL_Utils.Abs(delta.x) + 1, WELVEREL_Utils.Abs(delta.y) + 1, WELVEREL_Utils.Abs(delta.z) + 1);
            dimensionsBox.localScale = gridDims;
            delta.y = Mathf.Min(0f, delta.y * 2f) - 1f;
            dimensionsBox.position = (Vector3)coreBuildInfo.startCorner + (0.5f * (delta + Vector3.one));
        }
        else
        {
            dimensionsBox.localScale = Vector3.one;
            dimensionsBox.position = (Vector3)coreBuildInfo.startCorner + (new Vector3(0.5f, 0f, 0.5f));
        }
        dimensionsBox.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Keeps exactly one slot and shows it with the root preview. Places it at the aim point or at
    /// an accepted floor snap, then stores its minimum corner as startCorner.
    /// </summary>
    private void UpdateStartPoint(Vector3 placementPosition)
    {
        TrimInstances(1);
        if (coreUnits.Count <= 0)
        {
            AddNewInstance();
        }

        // After a reset, AddNewInstance fills slot 0 with a pooled visual. That visual goes back
        // to the pool and the root takes its place.
        if (coreUnitVisuals[0] != rootObj)
        {
            coreUnitPool.DestroyInstance(coreUnitVisuals[0]);
            coreUnitVisuals[0] = rootObj;
            rootObj.cachedInstance = coreUnits[0];
        }

        ResearchCoreVisuals curVisual = rootObj;
        ResearchCoreInstance newInstance = coreUnits[0];
        GridManager gm = GridManager.instance;
        Quaternion targetRot = Quaternion.identity;
        float rotOffset = myCurrentYawRotation;

        if (Player.instance.builder.HasSnapRaycastHit)
        {
            HashSet<string> filters = new HashSet<string>();
            filters.Add(floorSnapLayer);
            // A snap hit counts only if it lies below the player's height plus 0.85 and is on a
            // SnapPoint of floorSnapLayer. When the aim also hits something, the snap hit may be
            // at most 0.5 beyond that hit, and the aimed object must have no machine, be the
            // snap's target, face up at the hit, or sit within 0.01 of the target's height.
            if (Player.instance.builder.GetNearestSnapHitForResearchCores(out RaycastHit snapHit, filters, (RaycastHit hitA) => {
                // Make sure that the hit is below us
                if (hitA.point.y <= Player.instance.transform.position.y + 0.85f)
                {
                    SnapPoint sP;
                    // Apply the layer filter
                    if ((sP = hitA.collider.GetComponent<SnapPoint>()) != null && filters.Contains(sP.snapLayer))
                    {
                        if (!Player.instance.builder.HasRaycastHit)
                        {
                            return true;
                        }

                        // With an aim hit, only accept snaps that are not far behind it
                        if (Player.instance.builder.HasRaycastHit)
                        {
                            if (Player.instance.builder.CurrentRaycastHit.distance + 0.5f > hitA.distance)
                            {
                                MachineBasedLogisticsObject target = WELVEREL_Utils.FindRootmostMachineBasedLogisticsObject(Player.instance.builder.CurrentRaycastHit.collider.transform);
                                if (target == null || target == sP.snapToTarget || hitA.normal.y > 0f || Mathf.Abs(target.transform.position.y - sP.snapToTarget.transform.position.y) < 0.01f)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
             }, 1f))
            {
                // The same tests are rerun on the chosen hit before its position is used, together
                // with its yaw rounded to whole degrees if the snap point asks for it.
                if (snapHit.point.y <= Player.instance.transform.position.y + 0.85f)
                {
                    SnapPoint sPoint;
                    // Apply the layer filter
                    if ((sPoint = snapHit.collider.GetComponent<SnapPoint>()) != null && filters.Contains(sPoint.snapLayer))
                    {
                        if (!Player.instance.builder.HasRaycastHit)
                        {
                            placementPosition = sPoint.GetSnapToWorldPosition();
                            if (sPoint.useSnapRotation)
                            {
                                rotOffset = Mathf.RoundToInt(sPoint.GetSnapToWorldYawRotation());
                                targetRot = Quaternion.Euler(0f, rotOffset, 0f);
                            }
                        }

                        // With an aim hit, only use snaps that are not far behind it
                        if (Player.instance.builder.HasRaycastHit)
                        {
                            if (Player.instance.builder.CurrentRaycastHit.distance + 0.5f > snapHit.distance)
                            {
                                MachineBasedLogisticsObject target = WELVEREL_Utils.FindRootmostMachineBasedLogisticsObject(Player.instance.builder.CurrentRaycastHit.collider.transform);
                                if (target == null || target == sPoint.snapToTarget || snapHit.normal.y > 0f || Mathf.Abs(target.transform.position.y - sPoint.snapToTarget.transform.position.y) < 0.01f)
                                {
                                    placementPosition = sPoint.GetSnapToWorldPosition();
                                    if (sPoint.useSnapRotation)
                                    {
                                        rotOffset = Mathf.RoundToInt(sPoint.GetSnapToWorldYawRotation());
                                        targetRot = Quaternion.Euler(0f, rotOffset, 0f);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        startPoint = placementPosition;
        ref GridInfo curGridInfo = ref newInstance.gridInfo;
        curGridInfo.SetYawRotation(Mathf.RoundToInt(rotOffset));
        curGridInfo.SetBottomCenter(placementPosition);
        coreBuildInfo.startCorner = curGridInfo.MinInt;
        coreUnits[0] = newInstance;
        // canBuildHere needs only the grid check, while the preview's shown state also needs a
        // buildable surface below.
        canBuildHere = CheckCanBuildResearchCore(curGridInfo, gm);
        curVisual.SetCanBuildHere(canBuildHere && gm.CheckBuildableSurfaceBelow(curGridInfo));
    }

    #endregion

    /// <summary>
    /// The same grid and voxel test used for every previewed cell.
    /// </summary>
    public override bool CheckBuildIsValid(ref GridInfo gridInfo)
    {
        GridManager gm = GridManager.instance;
        return CheckCanBuildResearchCore(gridInfo, gm);
    }

    #region Visualization

    /// <summary>
    /// Bottom centre of a previewed cell; slot 0 serves as the field's anchor.
    /// </summary>
    private Vector3 GetPos(int index)
    {
        GridInfo gInfo = coreUnits[index].gridInfo;
        return gInfo.BottomCenter;
    }

    #endregion
}
