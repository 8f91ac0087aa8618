using System;
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

/// <summary>
/// Places conveyor belts. The first build press fixes the start of a run, and the belts follow the
/// aim from there: a straight run along the longer axis, one corner onto the other axis, and a
/// vertical belt at the end when the aim is higher or lower than the start. A second press (or
/// releasing the button away from the start) sends the run as a ConveyorBuildInfo, its belts
/// grouped into chains of same-shaped pieces. While dragging, the planned belts are shared with the
/// other players as temporary previews.
/// </summary>
public class ConveyorBuilder : ProceduralBuilder
{
    /// <summary>
    /// The shape of one planned belt, as sent in a TempBeltData. It is the belt's own shape, so it
    /// carries ConveyorInstance.BeltShape's values one for one.
    /// </summary>
    public enum ConveyorShape
    {
        Straight = ConveyorInstance.BeltShape.Straight,
        Clockwise = ConveyorInstance.BeltShape.Clockwise,
        Counterclockwise = ConveyorInstance.BeltShape.Counterclockwise,
        Up = ConveyorInstance.BeltShape.Up,
        Down = ConveyorInstance.BeltShape.Down,
        Hub = ConveyorInstance.BeltShape.Hub,
        Vertical = ConveyorInstance.BeltShape.Vertical,
        NumTypes = ConveyorInstance.BeltShape.NumTypes
    }

    /// <summary>
    /// One planned belt: its base voxel, yaw and shape, and for a vertical belt its height, the yaw
    /// of its top and which end takes the items in.
    /// </summary>
    [Serializable]
    public struct TempBeltData
    {
        public Vector3Int pos;
        public int rot;
        public ConveyorShape shape;
        public int variationIndex;
        public int verticalHeight;
        public int topYawRot;
        public bool showTopCap;
        public bool inputBottom;
    }

    /// <summary>
    /// The belt visuals of the first registered conveyor definition (set by MachineManager); the
    /// other players' previews are drawn with them.
    /// </summary>
    public static ConveyorVisuals prefabReference;

    public ConveyorBuildInfo newBuildInfo = new ConveyorBuildInfo { machineIds = new List<uint>() };

    /// <summary>
    /// Number of belts in the run being planned (a vertical belt counts once).
    /// </summary>
    public int curBeltCount;

    /// <summary>
    /// Longest run, in belts along the ground, that one drag plans.
    /// </summary>
    public int maxRunLength = 64;

    private bool isDragging;
    private Vector3Int dragStart;
    private Vector3Int lastAimVoxel;
    private bool planIsValid;

    private readonly List<TempBeltData> plannedBelts = new List<TempBeltData>();
    private readonly List<bool> plannedBeltValid = new List<bool>();
    private readonly List<ConveyorHologramData> extraPreviews = new List<ConveyorHologramData>();

    private readonly Dictionary<string, List<ConveyorHologramData>> networkBeltPreviews = new Dictionary<string, List<ConveyorHologramData>>();
    private ConveyorDefinition networkPreviewDef;

    private bool sentNetworkPlan;
    private int lastSentPlanHash;

    private ConveyorDefinition conveyorDef => curBuilderInfo as ConveyorDefinition;

    public override int currentNumUnits => Mathf.Max(1, newBuildInfo.GetQuantityToBuild());

    public override bool canRotate => true;

    #region Build press and update

    public override void CreateNewInstance(BuilderInfo newType)
    {
        base.CreateNewInstance(newType);
        ApplyShapeToPreview(myHolo as ConveyorHologramData, default(TempBeltData), true);
    }

    public override void OnShow()
    {
        base.OnShow();
        newBuildInfo.machineType = curBuilderInfo.uniqueId;
    }

    public override void OnReset()
    {
        EndDrag();
        newBuildInfo.machineType = -1;
        ReleaseExtraPreviews(0);
    }

    public override void CleanupInstance(ref StreamedHologramData oldHolo)
    {
        ReleaseExtraPreviews(0);
        base.CleanupInstance(ref oldHolo);
    }

    /// <summary>
    /// The first press fixes the start of the run; a press while dragging builds it. Missing
    /// resources are reported before placement validity.
    /// </summary>
    public override bool OnBuildPress()
    {
        if (myHolo == null || newBuildInfo.machineType == -1)
        {
            return false;
        }

        if (!Player.instance.cheats.infiniteCrafting && !Player.instance.inventory.HasResources((ResourceInfo)curBuilderInfo, isDragging ? currentNumUnits : 1))
        {
            Player.instance.audio.buildError.PlayRandomClip(true);
            UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
            return false;
        }

        if (!isDragging)
        {
            if (!myHolo.isValidBuild)
            {
                Player.instance.audio.buildError.PlayRandomClip(true);
                return false;
            }

            Player.instance.audio.buildClick.PlayRandomClip(true);
            isDragging = true;
            dragStart = lastAimVoxel;
            newBuildInfo.isReversed = false;
            OnUpdate();
            return false;
        }

        if (planIsValid)
        {
            Player.instance.audio.buildClick.PlayRandomClip(true);
            return true;
        }

        Player.instance.audio.buildError.PlayRandomClip(true);
        return false;
    }

    /// <summary>
    /// Releasing the button away from where the run started builds it, so a run can be dragged
    /// with the button held; released on the start, the run stays open for a second press.
    /// </summary>
    public override bool OnBuildRelease()
    {
        if (!isDragging || lastAimVoxel == dragStart || !planIsValid)
        {
            return false;
        }

        if (!Player.instance.cheats.infiniteCrafting && !Player.instance.inventory.HasResources((ResourceInfo)curBuilderInfo, currentNumUnits))
        {
            Player.instance.audio.buildError.PlayRandomClip(true);
            UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
            return false;
        }

        Player.instance.audio.buildClick.PlayRandomClip(true);
        return true;
    }

    /// <summary>
    /// Cancelling an open run drops it and keeps the builder out; with no run open the builder may
    /// be put away.
    /// </summary>
    public override bool OnCancel()
    {
        if (isDragging)
        {
            EndDrag();
            OnUpdate();
            return false;
        }
        return true;
    }

    /// <summary>
    /// While dragging, rotating swaps which end of the run the items flow from; otherwise the yaw
    /// the player builder keeps turns the single belt.
    /// </summary>
    public override void OnRotate()
    {
        if (isDragging)
        {
            newBuildInfo.isReversed = !newBuildInfo.isReversed;
        }
    }

    public override void OnUpdate()
    {
        if (myHolo == null || curBuilderInfo == null)
        {
            return;
        }

        myNewGridInfo.SetYawRotation(currentYawRotation);
        myNewGridInfo.SetBottomCenter(currentAimTarget);
        lastAimVoxel = myNewGridInfo.MinInt;

        plannedBelts.Clear();
        if (isDragging)
        {
            Vector3Int end = ClampRun(dragStart, lastAimVoxel);
            if (newBuildInfo.isReversed)
            {
                PlanRun(end, dragStart, (currentYawRotation + 180) % 360, plannedBelts);
            }
            else
            {
                PlanRun(dragStart, end, currentYawRotation, plannedBelts);
            }
        }
        else
        {
            plannedBelts.Add(new TempBeltData
            {
                pos = lastAimVoxel,
                rot = currentYawRotation,
                shape = ConveyorShape.Straight,
                variationIndex = currentVariationIndex,
                verticalHeight = 1,
                topYawRot = currentYawRotation,
                showTopCap = true,
                inputBottom = true,
            });
        }

        for (int i = 0; i < plannedBelts.Count; i++)
        {
            TempBeltData belt = plannedBelts[i];
            belt.variationIndex = currentVariationIndex;
            plannedBelts[i] = belt;
        }

        planIsValid = plannedBelts.Count > 0;
        plannedBeltValid.Clear();
        for (int i = 0; i < plannedBelts.Count; i++)
        {
            GridInfo beltGrid = GridForBelt(plannedBelts[i]);
            bool valid = CheckBuildIsValid(ref beltGrid);
            plannedBeltValid.Add(valid);
            planIsValid &= valid;
        }

        FillBuildInfo(plannedBelts, newBuildInfo);
        curBeltCount = plannedBelts.Count;

        myHolo.isValidBuild = planIsValid;
        UpdatePreviews();
        SendNetworkPlan();
    }

    /// <summary>
    /// A belt fits where nothing stands in its column (voxels, machines, protected ground, the
    /// player), water being allowed.
    /// </summary>
    public override bool CheckBuildIsValid(ref GridInfo gridInfo)
    {
        return GridManager.instance.CheckBuildableAt(gridInfo.MinInt, gridInfo.MaxInt, gridInfo.GridClearance, GridManager.CheckOptions.WATER_PLACEABLE);
    }

    public override Vector3 GetGridCursorCenter()
    {
        if (plannedBelts.Count > 0)
        {
            TempBeltData last = plannedBelts[plannedBelts.Count - 1];
            return GridForBelt(last).BottomCenter;
        }
        return base.GetGridCursorCenter();
    }

    public override Vector3Int GetGridCursorDimensions()
    {
        if (plannedBelts.Count > 0)
        {
            return GridForBelt(plannedBelts[plannedBelts.Count - 1]).Dimensions;
        }
        return base.GetGridCursorDimensions();
    }

    public override void SetGridDimensions(Transform dimensionsBox)
    {
        dimensionsBox.localScale = myNewGridInfo.dims;
        dimensionsBox.position = myNewGridInfo.BottomCenter;
        dimensionsBox.rotation = Player.instance.builder.CurrentRotation;
    }

    private void EndDrag()
    {
        isDragging = false;
        plannedBelts.Clear();
        plannedBeltValid.Clear();
        curBeltCount = 0;
        newBuildInfo.isReversed = false;
        newBuildInfo.chainData.Clear();
        SendEmptyNetworkPlan();
    }

    #endregion

    #region Planning

    /// <summary>
    /// Yaw of a flat unit direction: 0 forward (+z), 90 right (+x), 180 back, 270 left, the
    /// orientation ConveyorInstance.RefreshOrientation reads.
    /// </summary>
    public static int YawFromDirection(Vector3Int dir)
    {
        if (dir.x > 0) return 90;
        if (dir.x < 0) return 270;
        if (dir.z < 0) return 180;
        return 0;
    }

    public static Vector3Int DirectionFromYaw(int yaw)
    {
        switch (((yaw % 360) + 360) % 360)
        {
            case 90: return Vector3Int.right;
            case 180: return Vector3Int.back;
            case 270: return Vector3Int.left;
            default: return Vector3Int.forward;
        }
    }

    /// <summary>
    /// Keeps the run within maxRunLength belts along the ground, shortening the longer leg first.
    /// </summary>
    private Vector3Int ClampRun(Vector3Int from, Vector3Int to)
    {
        Vector3Int delta = to - from;
        int ax = Mathf.Abs(delta.x), az = Mathf.Abs(delta.z);
        int over = ax + az + 1 - maxRunLength;
        if (over > 0)
        {
            if (ax >= az)
            {
                int cut = Mathf.Min(over, ax);
                delta.x -= Math.Sign(delta.x) * cut;
                over -= cut;
            }
            else
            {
                int cut = Mathf.Min(over, az);
                delta.z -= Math.Sign(delta.z) * cut;
                over -= cut;
            }
            if (over > 0)
            {
                delta.x -= Math.Sign(delta.x) * Mathf.Min(over, Mathf.Abs(delta.x));
                delta.z -= Math.Sign(delta.z) * Mathf.Min(over, Mathf.Abs(delta.z));
            }
        }
        if (Mathf.Abs(delta.y) + 1 > maxRunLength)
        {
            delta.y = Math.Sign(delta.y) * (maxRunLength - 1);
        }
        return from + delta;
    }

    /// <summary>
    /// Plans the belts from one voxel to another, in the order items travel. The run goes along
    /// the longer ground axis first, turns once onto the other, and climbs or drops at the end
    /// column with one vertical belt. With no ground distance the belt (or the vertical belt)
    /// faces defaultYaw.
    /// </summary>
    public static void PlanRun(Vector3Int from, Vector3Int to, int defaultYaw, List<TempBeltData> outBelts)
    {
        Vector3Int delta = to - from;
        int n1, n2;
        Vector3Int d1, d2;
        if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.z))
        {
            n1 = Mathf.Abs(delta.x); d1 = new Vector3Int(Math.Sign(delta.x), 0, 0);
            n2 = Mathf.Abs(delta.z); d2 = new Vector3Int(0, 0, Math.Sign(delta.z));
        }
        else
        {
            n1 = Mathf.Abs(delta.z); d1 = new Vector3Int(0, 0, Math.Sign(delta.z));
            n2 = Mathf.Abs(delta.x); d2 = new Vector3Int(Math.Sign(delta.x), 0, 0);
        }

        Vector3Int p = from;
        int lastYaw = defaultYaw;
        for (int i = 0; i < n1; i++)
        {
            lastYaw = YawFromDirection(d1);
            outBelts.Add(FlatBelt(p, lastYaw, ConveyorShape.Straight));
            p += d1;
        }

        for (int j = 0; j < n2; j++)
        {
            ConveyorShape shape = ConveyorShape.Straight;
            if (j == 0 && n1 > 0)
            {
                shape = CornerShape(d1, d2);
            }
            lastYaw = YawFromDirection(d2);
            outBelts.Add(FlatBelt(p, lastYaw, shape));
            p += d2;
        }

        if (delta.y == 0)
        {
            ConveyorShape shape = ConveyorShape.Straight;
            outBelts.Add(FlatBelt(p, lastYaw, shape));
            return;
        }

        // The vertical belt takes the items in travelling along lastYaw and sends them on the same
        // way. Its input end uses the travel yaw, its output end the opposite one, as
        // ConveyorInstance reads them (input target and output are one step "back" of each end).
        bool goingUp = delta.y > 0;
        int height = Mathf.Abs(delta.y) + 1;
        int inYaw = lastYaw;
        int outYaw = (lastYaw + 180) % 360;
        outBelts.Add(new TempBeltData
        {
            pos = new Vector3Int(p.x, Mathf.Min(from.y, to.y), p.z),
            rot = goingUp ? inYaw : outYaw,
            shape = ConveyorShape.Vertical,
            verticalHeight = height,
            topYawRot = goingUp ? outYaw : inYaw,
            showTopCap = true,
            inputBottom = goingUp,
        });
    }

    private static TempBeltData FlatBelt(Vector3Int pos, int yaw, ConveyorShape shape)
    {
        return new TempBeltData
        {
            pos = pos,
            rot = yaw,
            shape = shape,
            verticalHeight = 1,
            topYawRot = yaw,
            showTopCap = true,
            inputBottom = true,
        };
    }

    /// <summary>
    /// The turn a belt makes when items come in travelling along inDir and leave along outDir,
    /// by the sign of the flat cross product as ConveyorInstance works it out for a side feed.
    /// </summary>
    public static ConveyorShape CornerShape(Vector3Int inDir, Vector3Int outDir)
    {
        int cross = outDir.x * inDir.z - outDir.z * inDir.x;
        if (cross == 0)
        {
            return ConveyorShape.Straight;
        }
        return cross > 0 ? ConveyorShape.Clockwise : ConveyorShape.Counterclockwise;
    }

    /// <summary>
    /// Groups the planned belts into chains: consecutive belts of one shape, yaw and variant that
    /// follow each other one step along that yaw (a ramp also one step up or down) share a chain;
    /// a vertical belt is a chain of its own.
    /// </summary>
    public static void FillBuildInfo(List<TempBeltData> belts, ConveyorBuildInfo info)
    {
        info.chainData.Clear();
        for (int i = 0; i < belts.Count; i++)
        {
            TempBeltData belt = belts[i];
            ConveyorInstance.BeltShape shape = (ConveyorInstance.BeltShape)belt.shape;
            int last = info.chainData.Count - 1;
            if (last >= 0 && shape != ConveyorInstance.BeltShape.Vertical)
            {
                ConveyorBuildInfo.ChainData chain = info.chainData[last];
                if (chain.shape == shape && chain.rotation == belt.rot && chain.variationIndex == belt.variationIndex
                    && GetBeltPosition(chain, chain.count) == belt.pos)
                {
                    chain.count++;
                    info.chainData[last] = chain;
                    continue;
                }
            }

            info.chainData.Add(new ConveyorBuildInfo.ChainData
            {
                rotation = belt.rot,
                shape = shape,
                start = belt.pos,
                count = 1,
                height = shape == ConveyorInstance.BeltShape.Vertical ? belt.verticalHeight : 1,
                topYawRot = belt.topYawRot,
                inputBottom = belt.inputBottom,
                variationIndex = belt.variationIndex,
            });
        }
    }

    /// <summary>
    /// Base voxel of the index-th belt of a chain: flat belts and hubs step along the chain's yaw,
    /// an Up ramp also one voxel up per belt and a Down ramp one down, so each ramp's input is the
    /// previous one's output; vertical belts stand side by side along the yaw.
    /// </summary>
    public static Vector3Int GetBeltPosition(in ConveyorBuildInfo.ChainData chain, int index)
    {
        Vector3Int pos = chain.start + DirectionFromYaw(chain.rotation) * index;
        if (chain.shape == ConveyorInstance.BeltShape.Up)
        {
            pos.y += index;
        }
        else if (chain.shape == ConveyorInstance.BeltShape.Down)
        {
            pos.y -= index;
        }
        return pos;
    }

    private GridInfo GridForBelt(in TempBeltData belt)
    {
        GridInfo grid = myNewGridInfo;
        grid.dims = curBuilderInfo != null ? curBuilderInfo.dimensions : Vector3Int.one;
        if (belt.shape == ConveyorShape.Vertical)
        {
            grid.dims.y = Mathf.Max(1, belt.verticalHeight);
        }
        grid.yawRot = belt.rot;
        grid.minPos = belt.pos;
        return grid;
    }

    #endregion

    #region Previews

    private static bool HasShapeVisuals(ConveyorHologramData holo, ConveyorShape shape)
    {
        return holo != null && holo.conveyorPrefab != null && holo.conveyorPrefab.visuals != null
            && shape < ConveyorShape.NumTypes && (int)shape < holo.conveyorPrefab.visuals.Count;
    }

    /// <summary>
    /// Gives a belt preview the planned shape and vertical layout. A shape change drops the old
    /// preview first, since it is registered under its shape. Without visuals for the shape the
    /// preview keeps no shape, so nothing is drawn for it.
    /// </summary>
    private static void ApplyShapeToPreview(ConveyorHologramData holo, in TempBeltData belt, bool isDefault)
    {
        if (holo == null)
        {
            return;
        }

        ConveyorShape shape = isDefault ? ConveyorShape.Straight : belt.shape;
        ConveyorInstance.BeltShape newShape = HasShapeVisuals(holo, shape) ? (ConveyorInstance.BeltShape)shape : ConveyorInstance.BeltShape.NumTypes;
        if (newShape != holo.curShape)
        {
            bool hadPreview = holo.hasHologramPreview;
            if (hadPreview)
            {
                holo.AbandonHologramPreview(false);
            }
            holo.curShape = newShape;
            if (hadPreview)
            {
                holo.GetNewHologramPreview();
            }
        }

        if (!isDefault)
        {
            holo.verticalHeight = belt.verticalHeight;
            holo.topYawRot = belt.topYawRot;
            holo.inputBottom = belt.inputBottom;
            holo.showTopCap = belt.showTopCap;
        }
    }

    private static void PlacePreview(ConveyorHologramData holo, in TempBeltData belt)
    {
        ApplyShapeToPreview(holo, in belt, false);
        Vector3 bottomCenter = new Vector3(belt.pos.x + 0.5f, belt.pos.y, belt.pos.z + 0.5f);
        holo.SetTransform(bottomCenter, GridInfo.GetRotation(belt.rot), false);
        if (belt.variationIndex >= 0 && holo.type.hasVariations)
        {
            holo.SetHologramVariation(belt.variationIndex);
        }
    }

    /// <summary>
    /// The builder's own hologram shows the first planned belt; every further belt gets a preview
    /// of its own, drawn valid or invalid by its spot.
    /// </summary>
    private void UpdatePreviews()
    {
        ConveyorHologramData mainHolo = myHolo as ConveyorHologramData;
        if (mainHolo != null && plannedBelts.Count > 0)
        {
            PlacePreview(mainHolo, plannedBelts[0]);
        }

        int extraCount = Mathf.Max(0, plannedBelts.Count - 1);
        ReleaseExtraPreviews(extraCount);
        ConveyorDefinition def = conveyorDef;
        if (def == null)
        {
            return;
        }

        bool hasResources = Player.instance.cheats.infiniteCrafting || Player.instance.inventory.HasResources(def, currentNumUnits);
        for (int i = 0; i < extraCount; i++)
        {
            if (i >= extraPreviews.Count)
            {
                extraPreviews.Add(def.GenerateUnbuiltHologramData() as ConveyorHologramData);
            }
            ConveyorHologramData holo = extraPreviews[i];
            TempBeltData belt = plannedBelts[i + 1];
            PlacePreview(holo, belt);
            holo.isValidBuild = plannedBeltValid[i + 1];
            holo.ShowUnbuiltWithMode(!hasResources ? StreamedHologramData.MaterialType.OutOfInventory
                : holo.isValidBuild ? StreamedHologramData.MaterialType.Default : StreamedHologramData.MaterialType.Invalid);
        }
    }

    private void ReleaseExtraPreviews(int keep)
    {
        for (int i = extraPreviews.Count - 1; i >= keep; i--)
        {
            if (extraPreviews[i] != null)
            {
                extraPreviews[i].AbandonHologramPreview(false);
            }
            extraPreviews.RemoveAt(i);
        }
    }

    #endregion

    #region Network previews

    private static int PlanHash(List<TempBeltData> belts, bool valid)
    {
        int hash = valid ? 17 : 23;
        for (int i = 0; i < belts.Count; i++)
        {
            TempBeltData b = belts[i];
            hash = hash * 31 + b.pos.GetHashCode();
            hash = hash * 31 + b.rot;
            hash = hash * 31 + (int)b.shape;
            hash = hash * 31 + b.verticalHeight;
            hash = hash * 31 + b.topYawRot;
            hash = hash * 31 + (b.inputBottom ? 1 : 0);
            hash = hash * 31 + b.variationIndex;
        }
        return hash;
    }

    private static bool HasOtherPlayers()
    {
        return GameState.instance != null && GameState.instance.allPlayers != null && GameState.instance.allPlayers.Count > 1
            && NetworkMessageRelay.instance != null && Player.instance != null && Player.instance.networkedPlayer != null;
    }

    /// <summary>
    /// Sends the run being dragged to the other players whenever it changes; nothing is sent when
    /// no one else is playing.
    /// </summary>
    private void SendNetworkPlan()
    {
        if (!isDragging)
        {
            SendEmptyNetworkPlan();
            return;
        }
        if (!HasOtherPlayers())
        {
            return;
        }

        int hash = PlanHash(plannedBelts, planIsValid);
        if (sentNetworkPlan && hash == lastSentPlanHash)
        {
            return;
        }

        sentNetworkPlan = true;
        lastSentPlanHash = hash;
        NetworkMessageRelay.instance.SendNetworkAction(new TempConveyorAction
        {
            info = new TempConveyorInfo
            {
                beltDatas = plannedBelts.ToArray(),
                canBuildHere = planIsValid,
            }
        });
    }

    /// <summary>
    /// Clears this player's previews on the other machines once, when a run ends.
    /// </summary>
    private void SendEmptyNetworkPlan()
    {
        if (!sentNetworkPlan)
        {
            return;
        }
        sentNetworkPlan = false;
        if (!HasOtherPlayers())
        {
            return;
        }
        NetworkMessageRelay.instance.SendNetworkAction(new TempConveyorAction
        {
            info = new TempConveyorInfo
            {
                beltDatas = new TempBeltData[0],
                canBuildHere = false,
            }
        });
    }

    private ConveyorDefinition GetNetworkPreviewDefinition()
    {
        if (networkPreviewDef != null)
        {
            return networkPreviewDef;
        }
        if (conveyorDef != null)
        {
            networkPreviewDef = conveyorDef;
            return networkPreviewDef;
        }
        if (GameDefines.instance != null)
        {
            foreach (ResourceInfo resourceInfo in GameDefines.instance.resources)
            {
                if (resourceInfo is ConveyorDefinition def)
                {
                    networkPreviewDef = def;
                    break;
                }
            }
        }
        return networkPreviewDef;
    }

    /// <summary>
    /// Shows another player's planned belts: one preview per belt, kept per owner and reused from
    /// one update to the next. An empty list removes that player's previews.
    /// </summary>
    public void UpdateNetworkTempBelts(TempConveyorInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.ownerID))
        {
            return;
        }
        if (Player.instance != null && Player.instance.networkedPlayer != null && Player.instance.networkedPlayer.NetworkID == info.ownerID)
        {
            return;
        }

        networkBeltPreviews.TryGetValue(info.ownerID, out List<ConveyorHologramData> previews);
        int count = info.beltDatas == null ? 0 : info.beltDatas.Length;
        if (count == 0)
        {
            if (previews != null)
            {
                foreach (ConveyorHologramData holo in previews)
                {
                    holo.AbandonHologramPreview(false);
                }
                networkBeltPreviews.Remove(info.ownerID);
            }
            return;
        }

        ConveyorDefinition def = GetNetworkPreviewDefinition();
        if (def == null)
        {
            Debug.LogError($"No conveyor definition to show the belts planned by {info.ownerID}");
            return;
        }

        if (previews == null)
        {
            previews = new List<ConveyorHologramData>();
            networkBeltPreviews.Add(info.ownerID, previews);
        }

        for (int i = previews.Count - 1; i >= count; i--)
        {
            previews[i].AbandonHologramPreview(false);
            previews.RemoveAt(i);
        }

        for (int i = 0; i < count; i++)
        {
            if (i >= previews.Count)
            {
                ConveyorHologramData newHolo = def.GenerateUnbuiltHologramData() as ConveyorHologramData;
                if (newHolo.conveyorPrefab == null)
                {
                    newHolo.conveyorPrefab = prefabReference;
                }
                previews.Add(newHolo);
            }
            ConveyorHologramData holo = previews[i];
            PlacePreview(holo, info.beltDatas[i]);
            holo.isValidBuild = info.canBuildHere;
            holo.ShowUnbuiltWithMode(info.canBuildHere ? StreamedHologramData.MaterialType.Default : StreamedHologramData.MaterialType.Invalid);
        }
    }

    public void ClearAllNetworkBeltPreviews()
    {
        foreach (KeyValuePair<string, List<ConveyorHologramData>> pair in networkBeltPreviews)
        {
            foreach (ConveyorHologramData holo in pair.Value)
            {
                holo.AbandonHologramPreview(false);
            }
        }
        networkBeltPreviews.Clear();
    }

    #endregion

    #region Building

    /// <summary>
    /// Sends a copy of the run with no machine ids, so the host assigns them, and starts a new run.
    /// </summary>
    public override BuildMachineAction GenerateNetworkData()
    {
        newBuildInfo.machineType = curBuilderInfo.uniqueId;
        newBuildInfo.machineIds = new List<uint>();
        ConveyorBuildAction action = new ConveyorBuildAction
        {
            info = (ConveyorBuildInfo)newBuildInfo.Clone()
        };

        EndDrag();
        newBuildInfo = new ConveyorBuildInfo
        {
            machineType = curBuilderInfo.uniqueId,
            machineIds = new List<uint>()
        };
        return action;
    }

    /// <summary>
    /// Builds every belt of every chain. With machine ids given (a client repeating the host's
    /// build) each belt takes its id and an id of 0 marks a belt the host could not build; without
    /// ids the new belts' ids are written into the info, 0 for a belt that did not fit.
    /// </summary>
    public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
    {
        if (buildInfo is ConveyorBuildInfo conveyorBuildInfo)
        {
            return Build(conveyorBuildInfo, forceBuild, false, false, null) > 0;
        }
        Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
        return false;
    }

    /// <summary>
    /// Builds a run placed by the level, ignoring the voxels it overlaps; an id of 0 asks for a new
    /// id. Returns the first belt built, or an invalid ref if none was.
    /// </summary>
    public static GenericMachineInstanceRef BuildImmediate(ConveyorBuildInfo buildInfo)
    {
        List<GenericMachineInstanceRef> built = new List<GenericMachineInstanceRef>();
        Build(buildInfo, false, true, true, built);
        return built.Count > 0 ? built[0] : GenericMachineInstanceRef.INVALID_REFERENCE;
    }

    /// <summary>
    /// Sets what a belt is before it is added: its shape (a ramp for Up and Down), where it sits in
    /// its run for the build effect, and for a vertical belt its height (which is also the height
    /// of its footprint), top yaw and input end.
    /// </summary>
    public static MachineInstanceDefaultBuilder.UpdateInstanceFunc<ConveyorInstance> CreateInitFunction(
        ConveyorInstance.BeltShape shape, int numBelts, int beltIndex, int beltIndexWithHeights,
        bool buildBackwards, int verticalHeight, int topYawRot, bool inputBottom)
    {
        return (ref ConveyorInstance inst) =>
        {
            inst.beltShape = shape;
            inst.isRamp = shape == ConveyorInstance.BeltShape.Up || shape == ConveyorInstance.BeltShape.Down;
            inst.numBelts = numBelts;
            inst.beltIndex = beltIndex;
            inst.beltIndexWithHeights = beltIndexWithHeights;
            inst.buildBackwards = buildBackwards;
            inst.topYawRot = topYawRot;
            inst.inputBottom = inputBottom;
            if (shape == ConveyorInstance.BeltShape.Vertical)
            {
                inst.verticalHeight = Mathf.Max(2, verticalHeight);
                inst.gridInfo.dims.y = inst.verticalHeight;
            }
            else
            {
                inst.verticalHeight = verticalHeight;
            }
        };
    }

    /// <summary>
    /// Builds the belts of a ConveyorBuildInfo in chain order through its ConveyorDefinition.
    /// zeroIdIsNew: an id of 0 in the list asks for a new id instead of skipping the belt. Returns
    /// how many belts were built.
    /// </summary>
    private static int Build(ConveyorBuildInfo buildInfo, bool forceBuild, bool ignoreVoxels, bool zeroIdIsNew, List<GenericMachineInstanceRef> built)
    {
        ConveyorDefinition def = SaveState.GetResInfoFromId(buildInfo.machineType) as ConveyorDefinition;
        if (def == null)
        {
            Debug.LogError($"Invalid conveyor definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
            return 0;
        }

        int numBelts = 0;
        int numBeltsWithHeights = 0;
        foreach (ConveyorBuildInfo.ChainData chain in buildInfo.chainData)
        {
            numBelts += chain.count;
            numBeltsWithHeights += chain.shape == ConveyorInstance.BeltShape.Vertical ? chain.count * chain.height : chain.count;
        }

        if (buildInfo.machineIds == null)
        {
            buildInfo.machineIds = new List<uint>();
        }
        bool hasPresetIds = buildInfo.machineIds.Count > 0;
        if (hasPresetIds && buildInfo.machineIds.Count != numBelts)
        {
            Debug.LogError($"Mismatched number of ids for {buildInfo}: {buildInfo.machineIds.Count} ids for {numBelts} belts");
            return 0;
        }

        GridManager gridManager = GridManager.instance;
        int beltIndex = 0;
        int beltIndexWithHeights = 0;
        int numBuilt = 0;
        foreach (ConveyorBuildInfo.ChainData chain in buildInfo.chainData)
        {
            bool isVertical = chain.shape == ConveyorInstance.BeltShape.Vertical;
            int height = isVertical ? Mathf.Max(2, chain.height) : 1;
            int rotation = ((chain.rotation % 360) + 360) % 360;
            for (int i = 0; i < chain.count; i++, beltIndex++)
            {
                int indexWithHeights = beltIndexWithHeights;
                beltIndexWithHeights += isVertical ? height : 1;

                uint id = hasPresetIds ? buildInfo.machineIds[beltIndex] : 0u;
                if (hasPresetIds && id == 0 && !zeroIdIsNew)
                {
                    continue;
                }

                // A belt this machine already holds under the id (the host receiving its own
                // build back) is not built twice.
                if (id != 0 && MachineManager.instance.GetGenericRefFromId(id, out GenericMachineInstanceRef existing) && existing.IsValid())
                {
                    numBuilt++;
                    if (built != null)
                    {
                        built.Add(existing);
                    }
                    continue;
                }

                Vector3Int pos = GetBeltPosition(chain, i);
                bool fits = true;
                if (isVertical && !forceBuild)
                {
                    // BuildHelper checks the definition's footprint only; a vertical belt needs its
                    // whole column free.
                    GridManager.CheckOptions options = GridManager.CheckOptions.WATER_PLACEABLE;
                    if (ignoreVoxels)
                    {
                        options &= ~GridManager.CheckOptions.CheckVoxels;
                    }
                    fits = gridManager.CheckBuildableAt(pos, pos + Vector3Int.up * (height - 1), 0, options);
                }

                MachineInstanceRef<ConveyorInstance> newRef = MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE;
                if (fits)
                {
                    newRef = MachineInstanceDefaultBuilder.BuildHelper(
                        def,
                        rotation,
                        pos,
                        id,
                        CreateInitFunction(chain.shape, numBeltsWithHeights, beltIndex, indexWithHeights, buildInfo.isReversed, height, chain.topYawRot, chain.inputBottom),
                        forceBuild,
                        ignoreVoxels,
                        chain.variationIndex);
                }

                uint builtId = newRef.IsValid() ? newRef.instanceId : 0u;
                if (hasPresetIds)
                {
                    buildInfo.machineIds[beltIndex] = builtId;
                }
                else
                {
                    buildInfo.machineIds.Add(builtId);
                }

                if (newRef.IsValid())
                {
                    numBuilt++;
                    if (built != null)
                    {
                        built.Add(newRef.AsGeneric());
                    }
                }
            }
        }

        return numBuilt;
    }

    #endregion
}
