/*
 * Places a machine into the grid from a marker placed in the scene. In play mode, Start adds the
 * marker to GameState's prebuilt list, unless it is reserved for a pre-scripted sequence, in which
 * case it is deactivated instead. BuildMe either builds the machine, with diagonal belts going
 * through the conveyor builder and everything else through the default builder, or, when asked
 * only to update, reapplies protection and configuration to a machine already at pos. After a
 * successful build or update it increments the prebuilt count for that machine type, and the
 * marker destroys itself unless it belongs to a sequence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// With ExecuteAlways, Start also runs in the editor, where it returns at once.
/// </summary>
[ExecuteAlways]
public class PreBuiltMachine : MonoBehaviour
{
    public BuilderInfo machineType;
    public List<InventoryStartingData> initialInventories = new List<InventoryStartingData>();

    /// <summary>
    /// A value of -1 means unset; when the type has variations, BuildMe builds variation 0 in its
    /// place.
    /// </summary>
    [ShowIf(nameof(HasVariations))]
    public int variationIndex = -1;

    /// <summary>
    /// Bit flags combined with OR. In the update-only path of BuildMe, a value of 0 skips every
    /// step, including the prebuilt count.
    /// </summary>
    public ProtectionStatus protectionStatus = (ProtectionStatus.Protected | ProtectionStatus.RestrictedInventory | ProtectionStatus.FixedRecipeSettings);
    
    [Tooltip("Instead of building on level start, wait to trigger building when activating an associated prescripted sequence.")]
    public bool usedForPreScriptedSequence = false;

    public enum SpecialBuildType
    {
        None,
        UpDiagonalBelt,
        DownDiagonalBelt
    }

    public SpecialBuildType specialBuildType = SpecialBuildType.None;
    public Vector3Int pos;
    public int rotation;
    public ResourceInfo filterOrRecipeType;

    /// <summary>
    /// Destroyed when play starts, so it never coexists with the machine that BuildMe builds.
    /// </summary>
    [ReadOnly, SerializeField] private MachineBasedLogisticsObject tempVisuals;
    [ReadOnly, SerializeField] private int prevVariationIndex;
    /// <summary>
    /// Reads machineType directly, so it only gives a useful answer once machineType is assigned.
    /// </summary>
    private bool HasVariations => machineType.hasVariations;

    public ResourceGatePlacement gateComponent;
    public ProdTerminalConfig prodTerminalConfig;

    [NonSerialized]
    double changeTimer = -1;


    protected void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        // Sequence markers are neither registered nor built at start; they are only hidden.
        if (usedForPreScriptedSequence)
        {
            gameObject.SetActive(false);
            return;
        }
        if(tempVisuals != null)
        {
            GameObject.Destroy(tempVisuals);
        }

        // Start does not build anything; it only adds the marker to the shared prebuilt list.
        GameState.instance.prebuiltMachines.Add(this);
    }

    /// <summary>
    /// With justUpdateProtectionStatus true, this expects a machine at pos and only reapplies
    /// protection and configuration; if none is found, it does a full build. With false, it builds
    /// from scratch.
    /// </summary>
    public void BuildMe(bool justUpdateProtectionStatus)
    {
        if(machineType != null)
        {
            if(justUpdateProtectionStatus)
            {
                if(protectionStatus != 0)
                {
                    GridManager gridManager = GridManager.instance;
                    if (gridManager.TryGetMachine(in pos, out GenericMachineInstanceRef machineInstance))
                    {
                        ref CommonMachineInfo commonInfo = ref machineInstance.GetCommonInfo();
                        // A type mismatch is only logged, and the found machine still receives
                        // this marker's protection and configuration.
                        if(commonInfo.typeIndex != machineType.GetInstanceType())
                        {
                            Debug.LogError($"Found {machineInstance} instead of prebuilt {machineType} at {pos} for {name}", this);
                        }
                        commonInfo.protectionStatus = this.protectionStatus;
                        MachineManager.instance.GetMachineList(machineInstance.typeIndex).IncrementPreBuiltCount();
                        // The terminal, depot and gate branches exclude each other, and a terminal
                        // config on a terminal or depot wins over any gate component.
                        if (machineInstance.typeIndex == MachineTypeEnum.ProductionTerminal && prodTerminalConfig != null)
                        {
                            machineInstance.Get<ProductionTerminalInstance>().SetConfig(prodTerminalConfig);
                        }
                        else if (machineInstance.typeIndex == MachineTypeEnum.TransitDepot && prodTerminalConfig != null)
                        {
                            machineInstance.Get<TransitDepotInstance>().attachedTerminalConfig = prodTerminalConfig;
                        }
                        else if (gateComponent != null && (machineInstance._typeIndex == MachineTypeEnum.ResourceGate || machineInstance._typeIndex == MachineTypeEnum.RepairableElevator))
                        {
                            gateComponent.SetupGateConfiguration(in machineInstance);
                        }
                    }
                    else
                    {
                        // The recursive call does the full build and its own trailing destroy
                        // step, so returning here keeps that step from running a second time.
                        BuildMe(false);
                        return;
                    }
                }
            }
            else
            {
                //Special case building of diagonal belts
                if (specialBuildType == SpecialBuildType.UpDiagonalBelt || specialBuildType == SpecialBuildType.DownDiagonalBelt)
                {
                    bool isUpDiagonal = specialBuildType == SpecialBuildType.UpDiagonalBelt;

                    //The prebuilt of a down diagonal is placed 2 voxels above the base of the down diagonal so we need to adjust the position.
                    Vector3Int buildPos = isUpDiagonal ? pos : pos + new Vector3Int(0, 2, 0);
                    // One chain segment of length 1, with the belt shape taken from the special
                    // build type.
                    var buildInfo = new ConveyorBuildInfo
                    {
                        machineType = machineType.uniqueId,
                        chainData = new List<ConveyorBuildInfo.ChainData>
                        {
                            new ConveyorBuildInfo.ChainData
                            {
                                count = 1,
                                rotation = rotation,
                                shape = isUpDiagonal ? ConveyorInstance.BeltShape.Up : ConveyorInstance.BeltShape.Down,
                                start = buildPos
                            }
                        },
                        isReversed = false,
                        machineIds = new List<uint> { 0 }
                    };

                    GenericMachineInstanceRef validBuiltConveyor = ConveyorBuilder.BuildImmediate(buildInfo);
                    if (validBuiltConveyor.IsValid())
                    {
                        validBuiltConveyor.GetCommonInfo().protectionStatus = protectionStatus;
                        MachineManager.instance.GetMachineList(validBuiltConveyor.typeIndex).IncrementPreBuiltCount();
                    }
                    else
                    {
                        // Logs the voxel type at pos to help tell a blocked cell from an invalid
                        // setup.
                        Debug.LogError($"Failed to build prebuilt {machineType} at {pos} with {rotation} for {name}, corner voxel: {VoxelManager.instance.GetVoxelType(in pos)}", this);
                    }
                }
                else
                {
                    // In the general path, a type with variations and variationIndex -1 builds
                    // variation 0; a type without variations passes -1 through unchanged.
                    var buildInfo = new SimpleBuildInfo
                    {
                        machineId = 0,
                        machineType = machineType.uniqueId,
                        minGridPos = pos,
                        rotation = rotation,
                        variationIndex = HasVariations && variationIndex == -1 ? 0 : variationIndex,
                    };

                    GenericMachineInstanceRef validBuiltMachine = MachineInstanceDefaultBuilder.BuildImmediate(buildInfo);
                    if (validBuiltMachine.IsValid())
                    {
                        ref CommonMachineInfo commonInfo = ref validBuiltMachine.GetCommonInfo();
                        if(!usedForPreScriptedSequence)
                        {
                            //Gate's preset logic uses fixed recipe to determine gate configuration; however for Gates used in PreScriptedSequence
                            //setting the fixed recipe prevents the gate from being used in some (currently unknown) way, thus it is disabled 
                            commonInfo.buildTick = int.MinValue;
                            commonInfo.protectionStatus = this.protectionStatus;
                        }

                        // Fills only the first min(machine inventories, configured entries)
                        // inventories: with 2 inventories and 3 entries, the third entry is
                        // ignored. The state is refreshed only when at least one inventory was
                        // filled.
                        ref Inventory[] inventories = ref validBuiltMachine.GetInventoriesList();
                        var inventoryCount = Math.Min(inventories.Length, initialInventories.Count);
                        if(inventoryCount > 0)
                        {
                            for (int i = 0; i < inventoryCount; i++)
                            {
                                initialInventories[i].InitializeInventory(ref inventories[i], false);
                            }
                            validBuiltMachine.RefreshInventoryState();
                        }
                        
                        if(filterOrRecipeType != null)
                        {
                            // Assemblers get the default assembler recipe for the resource, and
                            // inserters get it as their filter; any other machine type ignores
                            // filterOrRecipeType.
                            switch(validBuiltMachine._typeIndex)
                            {
                                case MachineTypeEnum.Assembler:
                                    AssemblerInstance assemblerInstance = validBuiltMachine.Get<AssemblerInstance>();
                                    SchematicsRecipeData recipe = GameDefines.instance.GetDefaultAssemblerRecipeForResource(filterOrRecipeType.uniqueId);
                                    assemblerInstance.SetRecipe(recipe);
                                    break;
                                case MachineTypeEnum.Inserter:
                                    validBuiltMachine.Get<InserterInstance>().SetFilter(filterOrRecipeType.uniqueId);
                                    break;
                            }
                        }

                        if (validBuiltMachine.typeIndex == MachineTypeEnum.ProductionTerminal && prodTerminalConfig != null)
                        {
                            ref ProductionTerminalInstance instance = ref validBuiltMachine.Get<ProductionTerminalInstance>();
                            instance.SetConfig(prodTerminalConfig);
                            // Under this game-mode setting, interactionState is set to the number
                            // of tiers in the config, and the resource requirements are then
                            // recomputed.
                            if (GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_AllResourcesNoRecipe))
                            {
                                instance.interactionState = prodTerminalConfig.tiers.Count;
                                instance.RefreshResourceRequirements();
                            }
                        }
                        else if (validBuiltMachine.typeIndex == MachineTypeEnum.TransitDepot && prodTerminalConfig != null)
                        {
                            validBuiltMachine.Get<TransitDepotInstance>().attachedTerminalConfig = prodTerminalConfig;
                        }
                        else if (gateComponent != null)
                        {
                            if (validBuiltMachine._typeIndex == MachineTypeEnum.ResourceGate || validBuiltMachine._typeIndex == MachineTypeEnum.RepairableElevator)
                            {
                                gateComponent.SetupGateConfiguration(in validBuiltMachine);
                            }
                        }
                        // Counted for every valid build, whichever configuration branch ran.
                        MachineManager.instance.GetMachineList(validBuiltMachine.typeIndex).IncrementPreBuiltCount();
                    }
                    else
                    {
                        Debug.LogError($"Failed to build prebuilt {machineType} at {pos} with {rotation} for {name}, corner voxel: {VoxelManager.instance.GetVoxelType(in pos)}", this);
                    }
                }
            }
        }
        else
        {
            Debug.LogError($"No valid machine build info for Prebuilt Machine " + name, this);
        }

        // Every marker that is not reserved for a sequence is destroyed after the attempt, whether
        // the build succeeded or not.
        if (!usedForPreScriptedSequence)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Draws the footprint as a translucent cyan box, using the type's dimensions, pos and
    /// rotation, so placement can be checked in the editor without building.
    /// </summary>
    protected void OnDrawGizmosSelected()
    {
        if(machineType != null)
        {
            Color debugColor = Color.cyan;
            debugColor.a = 0.3f;
            Gizmos.color = debugColor;

            GridInfo myGridInfo = new GridInfo()
            {
                dims = machineType.dimensions,
                minPos = pos,
                yawRot = rotation
            };
            
            Gizmos.DrawCube(myGridInfo.Center, (Vector3)myGridInfo.Dimensions);
        }
    }
}
