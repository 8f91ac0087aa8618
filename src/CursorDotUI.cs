/*
 * Chooses each frame which cursor icon to show from the player's tool and target, and whether it
 * is lit. The cursorSetting setter makes exactly one of sixteen canvas groups visible, at the
 * highlighted or unhighlighted alpha read from isHighlighted when it is assigned. LateUpdate
 * checks cases in a fixed priority: take-resources box, deconstruction, placing a build, pickup
 * from a conveyor or inserter, targeted interactable, pickaxe, terrain tool, replace tool and eye
 * dropper. Most branches return once they set a cursor, but some fall through so later ones can
 * replace it.
 */
using UnityEngine;

public class CursorDotUI : MonoBehaviour
{
    [SerializeField] private CanvasGroup defaultCursor;
    [SerializeField] private CanvasGroup mineCursor;
    [SerializeField] private CanvasGroup cantMineCursor;
    [SerializeField] private CanvasGroup harvestCursor;
    [SerializeField] private CanvasGroup pickupCursor;
    [SerializeField] private CanvasGroup buildCursor;
    [SerializeField] private CanvasGroup cantBuildCursor;
    [SerializeField] private CanvasGroup outOfInventoryCursor;
    [SerializeField] private CanvasGroup restrictedCursor;
    [SerializeField] private CanvasGroup deconstructCursor;
    [SerializeField] private CanvasGroup inspectCursor;
    [SerializeField] private CanvasGroup interactCursor;
    [SerializeField] private CanvasGroup scanCursor;
    [SerializeField] private CanvasGroup eyeDropperCopyCursor;
    [SerializeField] private CanvasGroup eyeDropperPasteCursor;
    [SerializeField] private CanvasGroup replaceCursor = null;

    [Space(10)]
    [SerializeField] private float unhighlightedAlpha = 0.3f;
    [SerializeField] private float highlightedAlpha = 1f;

    /// <summary>
    /// Read only inside the cursorSetting setter, so it must be set before cursorSetting is
    /// assigned for the new brightness to show that frame.
    /// </summary>
    private bool isHighlighted;

    /// <summary>
    /// Each value maps to one canvas group field; a new value needs its own field and setter line,
    /// or no group shows for it.
    /// </summary>
    public enum CursorSetting
    {
        Default,
        Mine,
        CantMine,
        Harvest,
        Pickup,
        Build,
        CantBuild,
        OutOfInventory,
        Restricted,
        Deconstruct,
        Inspect,
        Interact,
        Scan,
        EyeDropperCopy,
        EyeDropperPaste,
        Replace,
    }

    private CursorSetting _cursorSetting;

    public CursorSetting cursorSetting
    {
        get => _cursorSetting;
        set
        {
            _cursorSetting = value;

            // With the defaults a lit cursor uses alpha 1 and an unlit one 0.3; every other group
            // gets 0, so only the selected one shows.
            var curAlpha = isHighlighted ? highlightedAlpha : unhighlightedAlpha;

            defaultCursor.alpha = _cursorSetting == CursorSetting.Default ? curAlpha : 0;
            mineCursor.alpha = _cursorSetting == CursorSetting.Mine ? curAlpha : 0;
            cantMineCursor.alpha = _cursorSetting == CursorSetting.CantMine ? curAlpha : 0;
            harvestCursor.alpha = _cursorSetting == CursorSetting.Harvest ? curAlpha : 0;
            pickupCursor.alpha = _cursorSetting == CursorSetting.Pickup ? curAlpha : 0;
            buildCursor.alpha = _cursorSetting == CursorSetting.Build ? curAlpha : 0;
            cantBuildCursor.alpha = _cursorSetting == CursorSetting.CantBuild ? curAlpha : 0;
            outOfInventoryCursor.alpha = _cursorSetting == CursorSetting.OutOfInventory ? curAlpha : 0;
            restrictedCursor.alpha = _cursorSetting == CursorSetting.Restricted ? curAlpha : 0;
            deconstructCursor.alpha = _cursorSetting == CursorSetting.Deconstruct ? curAlpha : 0;
            inspectCursor.alpha = _cursorSetting == CursorSetting.Inspect ? curAlpha : 0;
            interactCursor.alpha = _cursorSetting == CursorSetting.Interact ? curAlpha : 0;
            scanCursor.alpha = _cursorSetting == CursorSetting.Scan ? curAlpha : 0;
            eyeDropperCopyCursor.alpha = _cursorSetting == CursorSetting.EyeDropperCopy ? curAlpha : 0;
            eyeDropperPasteCursor.alpha = _cursorSetting == CursorSetting.EyeDropperPaste ? curAlpha : 0;
            replaceCursor.alpha = _cursorSetting == CursorSetting.Replace ? curAlpha : 0;
        }
    }

    private void LateUpdate()
    {
        // With no player nothing is assigned, so the cursor keeps its last look.
        if (Player.instance == null)
            return;

        // While the take-resources box is in use, the method continues only if there is a target;
        // without one the cursor resets to Default.
        if (Player.instance.interaction.usingTakeResourcesBox)
        {
            isHighlighted = false;

            if (Player.instance.interaction.GetTargetInteractable() != null)
            {
                IInteractable currentInteractable = Player.instance.interaction.GetTargetInteractable();

                string prompt = currentInteractable.interactButtonPromptOverride;

                // The five prompts handled by the switch further down stay unlit here; any other
                // prompt is lit when the target reports interactable. The cursor shape is picked
                // by the branches below.
                if (prompt != "Inspect" && prompt != "Interact" 
                    && prompt != "Gather" && prompt != "Pickup" 
                    && prompt != "Detonate")
                {
                    isHighlighted = currentInteractable.interactable;
                }
            }
            else
            {
                cursorSetting = CursorSetting.Default;
                return;
            }
        }

        //Deconstructing
        if (Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
        {
            // Deconstruction mode always ends the method here. When HasTargetDeconstructable
            // succeeds the cursor is a lit Restricted or Deconstruct; otherwise Deconstruct is lit
            // only if HasTargetDeconstructables reports any.
            if (Player.instance.builder.HasTargetDeconstructable(out bool isRestricted))
            {
                isHighlighted = true;
                if (isRestricted)
                {
                    cursorSetting = CursorSetting.Restricted;
                }
                else
                {
                    cursorSetting = CursorSetting.Deconstruct;
                }

                return;
            }
            else
            {
                isHighlighted = Player.instance.builder.HasTargetDeconstructables();
                cursorSetting = CursorSetting.Deconstruct;
                return;
            }
        }

        //Placing a process
        if (Player.instance.builder.CurrentBuilder != null)
        {
            isHighlighted = true;
            ProceduralBuilder builder = Player.instance.builder.CurrentBuilder;

            bool hasResources = builder != null && builder.HasSufficientResources();
            bool hasValidPlacement = builder != null && builder.HasValidPlacement();
            
            // Checked in order: a protection-zone overlap gives Restricted even without resources,
            // then missing resources gives OutOfInventory, then a valid placement gives Build, and
            // anything else gives CantBuild.
            if (builder != null && builder.CheckOverlapProtectionZone())
            {
                cursorSetting = CursorSetting.Restricted;
            }
            else if (!hasResources)
            {
                cursorSetting = CursorSetting.OutOfInventory;
            }
            else if (hasResources && hasValidPlacement)
            {
                cursorSetting = CursorSetting.Build;
            }
            else
            {
                cursorSetting = CursorSetting.CantBuild;
            }

            return;
        }

        //Taking from frobbable
        if (Player.instance.interaction.targetResourceTakeable.IsValid())
        {
            var takeableType = Player.instance.interaction.targetResourceTakeable.typeIndex;
            var takeableId = Player.instance.interaction.targetResourceTakeable.instanceId;
            IResourceTakeable targetResourceTakeable = null;
            
            if (takeableType == MachineTypeEnum.Conveyor || takeableType == MachineTypeEnum.Inserter)
            {
                MachineManager.instance.GetRefFromId(takeableId, out IMachineInstanceRef targetMachineRef);

                targetResourceTakeable = (IResourceTakeable)targetMachineRef;
                
                if (targetResourceTakeable.PeekResourcesToTake().Count > 0)
                {
                    isHighlighted = true;
                    cursorSetting = CursorSetting.Pickup;
                    return;
                }
            }
        }

        //Scanner scanning
        if (Player.instance.interaction.GetTargetInteractable() != null &&
            !Player.instance.builder.IsEyeDropperInRecipeMode && !Player.instance.builder.CanEyeDrop && !(Player.instance.toolbar.selectedInfo is ReplaceToolInfo))
        {
            isHighlighted = true;
            IInteractable interactable = Player.instance.interaction.GetTargetInteractable();

            // Scanning info override
            var frobInteractable = interactable as Frobbable;
            // The scan cursor wins only for a scannable frobbable not yet scanned, with the
            // scanner selected and its equipment reporting a scannable target.
            if (frobInteractable != null && frobInteractable.streamData != null && frobInteractable.streamData.isScannable &&
                !frobInteractable.streamData.scannableData.IsAlreadyScanned(frobInteractable.lookup) &&
                Player.instance.toolbar.selectedInfo is ScannerInfo &&
                Player.instance.equipment.GetEquipment<Scanner>(
                    Player.instance.toolbar.selectedInfo).hasScannableTarget)
            {
                cursorSetting = CursorSetting.Scan;
                return;
            }

            string prompt = interactable.interactButtonPromptOverride;

            // Hook for custom behaviors
            switch (prompt) {
                case "Inspect":
                    cursorSetting = CursorSetting.Inspect;
                    return;
                case "Interact":
                    cursorSetting = CursorSetting.Interact;
                    return;
                case "Gather":
                    cursorSetting = CursorSetting.Harvest;
                    return;
                case "Pickup":
                    cursorSetting = CursorSetting.Pickup;
                    return;
                case "Detonate":
                    cursorSetting = CursorSetting.Interact;
                    return;
            }

            isHighlighted = interactable.interactable;

            // No return here: the tool branches below can still replace this Default in the same
            // frame, e.g. a pickaxe aimed at a mineable voxel.
            cursorSetting = CursorSetting.Default;
        }

        //Pickaxe mining
        if (Player.instance.toolbar.selectedInfo is PickaxeInfo)
        {
            Pickaxe pickaxe = Player.instance.equipment.GetEquipment<Pickaxe>(Player.instance.toolbar.selectedInfo);
            RaycastHit camHit = Player.instance.fpcontroller.camHit;
            // Only a camera hit within the pickaxe's maxRange is judged; with no hit or too far,
            // control falls through to the later tool checks.
            if (Player.instance.fpcontroller.hasCamHit && camHit.distance <= pickaxe.maxRange)
            {
                Vector3 position = Player.instance.cam.transform.position;
                // A ray from the camera toward the hit point asks VoxelManager which voxel was
                // struck and where; CanModifyVoxelAt on that position decides Restricted for
                // voxels.
                Ray ray = new Ray(position, (camHit.point - position).normalized);
                VoxelMaterial voxelMat =
                    VoxelManager.instance.GetStruckVoxelPoint(ray, out Vector3Int hitPos);

                bool isRestricted = !VoxelManager.instance.CanModifyVoxelAt(hitPos);

                if (camHit.collider.CompareTag("Frobbable"))
                {
                    isHighlighted = true;
                    Frobbable frob = camHit.collider.GetComponent<Frobbable>();

                    // A frobbable counts only when the prop manager has a live state for it; dead
                    // or unknown props show CantMine.
                    if (frob != null && PropStreaming.PropManager.instance.GetPropState(frob.lookup, out PropStreaming.PropState state) && state.isAlive)
                    {
                        if (PropStreaming.PropManager.instance.GetFrobbableData(frob.lookup.typeID, out StreamableData fData)
                            && !fData.isDestructible && fData.isScannable)
                        {
                            cursorSetting = CursorSetting.CantMine;
                        }
                        
                        // Destructible data decides the result: a minimum break strength above the
                        // pickaxe's, such as 3 against 2, gives CantMine, an equal or lower one
                        // gives Mine, and no data gives CantMine.
                        if (PropStreaming.PropManager.instance.GetDestructibleData(frob.lookup, out DestructibleData d))
                        {
                            if (d.minBreakStrength > pickaxe.strength)
                            {
                                cursorSetting = CursorSetting.CantMine;
                            } 
                            else
                            {
                                cursorSetting = CursorSetting.Mine;
                            }
                        }
                        else
                        {
                            cursorSetting = CursorSetting.CantMine;
                        }
                    }
                    else
                    {
                        cursorSetting = CursorSetting.CantMine;
                    }
                }
                else if (voxelMat != null)
                {
                    isHighlighted = true;
                    int hardness =
                        VoxelManager.instance.GetAdjustedVoxelHardness(hitPos, voxelMat.minBreakStrength);
                    bool hasTier = false;
                    // Ore voxels compare the ore's required mining tier with the pickaxe's tier;
                    // other voxels compare the position-adjusted hardness with its strength, so
                    // hardness 4 against strength 5 can be mined.
                    if (voxelMat.isOre)
                    {
                        hasTier = SaveState.GetResInfoFromId(voxelMat.oreTypeUniqueId).miningTierRequired <=
                                  pickaxe.miningTier;
                    }
                    else
                    {
                        hasTier = hardness <= pickaxe.strength;
                    }

                    // Restricted takes priority over the tier check.
                    if (isRestricted)
                    {
                        cursorSetting = CursorSetting.Restricted;
                    }
                    else if (hasTier)
                    {
                        cursorSetting = CursorSetting.Mine;
                    }
                    else
                    {
                        cursorSetting = CursorSetting.CantMine;
                    }
                }
                else
                {
                    // A hit on neither a frobbable nor a voxel still shows a lit CantMine.
                    isHighlighted = true;
                    cursorSetting = CursorSetting.CantMine;
                }

                return;
            }
        }

        //Terrain engineer digging
        if (Player.instance.toolbar.selectedInfo is TerrainManipulatorInfo)
        {
            // The terrain tool shows a lit Mine cursor, without any target check.
            isHighlighted = true;
            cursorSetting = CursorSetting.Mine;
            return;
        }

        //replace tool hook
        if (Player.instance.toolbar.selectedInfo is ReplaceToolInfo toolInfo)
        {
            cursorSetting = CursorSetting.Replace;
            isHighlighted = ReplaceTool.SelectedInstance.ShowButtonPrompts;
            return;
        }

        //Eye dropper
        if (Player.instance.builder.CanEyeDrop)
        {
            cursorSetting = CursorSetting.EyeDropperCopy;
            isHighlighted = true;
        }
        else if (Player.instance.builder.IsEyeDropperInRecipeMode)
        {
            cursorSetting = CursorSetting.EyeDropperPaste;
            isHighlighted = Player.instance.builder.CanPasteEyeDropRecipe;
        }
        else if (Player.instance.interaction.GetTargetInteractable() == null)
        {
            isHighlighted = false;
            cursorSetting = CursorSetting.Default;
        }
    }
}
