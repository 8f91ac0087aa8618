/*
 * Places a power generator hologram each frame. It rotates and positions the grid footprint at the
 * aim point, then tries to slide it so one of its axle ports lines up with a nearby water wheel or
 * generator. When an alignment is found, it shows a connector of the measured length. Alignment
 * walks a short line of voxels outward from the target's port and keeps the first footprint that
 * is buildable with support below. The final placement's validity is written to the hologram.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using static GridManager;

public class PowerGeneratorBuilder : MachineInstanceDefaultBuilder {
    private PowerGeneratorDefinition myDef => curBuilderInfo as PowerGeneratorDefinition;
    public override void OnUpdate() {
        if(myHolo == null || newBuildInfo.machineType == -1)
            return;

        //build locations
        var placementPosition = currentAimTarget;
        var yawRot = currentYawRotation;
        var manager = GridManager.instance;
        ref var newGridInfo = ref myNewGridInfo;

        newGridInfo.SetYawRotation(in yawRot);
        newGridInfo.SetBottomCenter(in placementPosition);
        
        // Alignment may move placementPosition; the bottom center is set again afterwards because
        // AlignPosition can leave minPos on its last tried voxel when no spot is accepted.
        TryAlignAxlePort(ref placementPosition);
        
        newGridInfo.SetBottomCenter(in placementPosition);

        // Disables all axle connectors
        curBuilderInfo.hologramData.SetConnectorVisibility(myHolo, 0, false);
        curBuilderInfo.hologramData.SetConnectorVisibility(myHolo, 1, false);
        if(IsAlignedWithAxlePort(out int connectorIndex, out int length, out MachineTypeEnum alignedMachineTypeEnum, ValidMachineToCheckAxlePortAlignmentWith)) {
            // Generator-to-generator connectors appear only with crank connect enabled; other
            // machine types always show theirs.
            if((GameState.instance.crankConnectEnabled && alignedMachineTypeEnum == MachineTypeEnum.PowerGenerator) || alignedMachineTypeEnum != MachineTypeEnum.PowerGenerator) {
                curBuilderInfo.hologramData.SetConnectorLength(myHolo, connectorIndex, length);
                curBuilderInfo.hologramData.SetConnectorVisibility(myHolo, connectorIndex, true);
            }
        }

        newBuildInfo.minGridPos = newGridInfo.minPos;
        newBuildInfo.rotation = newGridInfo.yawRot;

        myHolo.SetTransform(in placementPosition, GridInfo.GetRotation(yawRot));
        // The build is valid only if the footprint passes all buildable checks and has a buildable
        // surface below.
        myHolo.isValidBuild = (manager.CheckBuildableAt(ref newGridInfo, CheckOptions.ALL, false)) && manager.CheckBuildableSurfaceBelow(newGridInfo);
    }

    private bool ValidMachineToCheckAxlePortAlignmentWith(GenericMachineInstanceRef foundMachine, int currentExtension) {
        // Filter for the alignment check: any non-generator qualifies, a generator only with crank
        // connect enabled and at an extension of 1.
        return foundMachine.typeIndex != MachineTypeEnum.PowerGenerator || (GameState.instance.crankConnectEnabled && currentExtension == 1);
    }

    private void TryAlignAxlePort(ref Vector3 placementPosition) {
        ref GridInfo gridInfo = ref myNewGridInfo;
        GenericMachineInstanceRef machineToSnapTo = Player.instance.builder.TargetSnapAgainstMachineRef;
        // Snapping runs only on a cast hit against a valid machine that is not a floor, and only
        // for water wheels and generators.
        if(hasCastHit && machineToSnapTo.IsValid() && machineToSnapTo.typeIndex != MachineTypeEnum.Floor) {
            if(machineToSnapTo.typeIndex == MachineTypeEnum.WaterWheel || machineToSnapTo.typeIndex == MachineTypeEnum.PowerGenerator) {
                // When the closest-port pass finds no spot against a generator, it retries with
                // ports on the side away from the aim.
                if(!AlignPosition(ref placementPosition, ref gridInfo, ref machineToSnapTo)) { // Use old behaviour to support Power Generator <-> Power Generator (old saves)
                    if(machineToSnapTo.typeIndex == MachineTypeEnum.PowerGenerator) {
                        AlignPosition(ref placementPosition, ref gridInfo, ref machineToSnapTo, false);
                    }
                }
            }
        }
    }

    private bool AlignPosition(ref Vector3 placementPosition, ref GridInfo gridInfo, ref GenericMachineInstanceRef targetMachine, bool closestPort = true) {
        GridManager manager = GridManager.instance;
        HashSet<Vector3Int> checkedGridSpots = new HashSet<Vector3Int>();

        // Search length is 3 voxels for a water wheel and 1 for a generator, less the footprint's
        // grid clearance: a clearance of 1 against a water wheel gives 2.
        int distance = 3; // open in next grid (works for waterwheel <-> generator)
        if(targetMachine.typeIndex == MachineTypeEnum.PowerGenerator) { // if targeting power generator
            distance = 1; // Don't offset angled parts when aligning power gen <-> power gen
        }
        distance -= gridInfo.GridClearance;

        // Get Closest available axle port
        gridInfo.UpdateAxlePortPositions(in curBuilderInfo);
        // The source port is the new machine's port facing the target's center; the target port is
        // the target's port facing the aim point.
        AxlePortConnection sourcePort = GetAxlePort(ref gridInfo, targetMachine.MyGridInfo.Center, closestPort);
        AxlePortConnection targetPort = GetAxlePort(ref targetMachine.MyGridInfo, currentAimTarget, closestPort);

        Vector3Int offsetDirection = WELVEREL_Utils.DirectionFromBounds(targetPort.pos, targetMachine.MyGridInfo.MinInt, targetMachine.MyGridInfo.MaxInt);

        // Create added voxels for align checking.
        checkedGridSpots.Clear();
        WELVEREL_Utils.AddVoxelsInLine(checkedGridSpots, targetPort.pos, targetPort.pos + (offsetDirection * distance));
        // Each candidate sets minPos so the source port lands on the voxel: minPos is the voxel
        // minus the port's offset from the footprint minimum.
        Vector3Int currentAxlePortOffset = sourcePort.pos - gridInfo.MinInt;
        foreach(Vector3Int lineOffset in checkedGridSpots) {
            gridInfo.minPos = lineOffset - currentAxlePortOffset;
            // Try to position directly in addition of the target's position
            if(manager.CheckBuildableAt(ref gridInfo, CheckOptions.ALL, false) && manager.CheckBuildableSurfaceBelow(gridInfo)) {
                placementPosition = gridInfo.BottomCenter;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Get closest port to the positioning of the target
    /// </summary>
    private AxlePortConnection GetAxlePort(ref GridInfo targetGridInfo, Vector3 targetPosition, bool closestPort) {
        // Defaults to the first port, so axlePorts must not be empty. A port qualifies when its
        // outward face direction has a positive dot product with the direction to targetPosition,
        // or a negative one when closestPort is false; e.g. a port on the +x face with the target
        // further along +x qualifies as closest. The first qualifying port in list order is
        // returned.
        AxlePortConnection gridPos = targetGridInfo.axlePorts[0];
        foreach(AxlePortConnection axleConnection in targetGridInfo.axlePorts) {
            Vector3Int direction = WELVEREL_Utils.DirectionFromBounds(axleConnection.pos, targetGridInfo.MinInt, targetGridInfo.MaxInt);
            Vector3 normal = (targetPosition - (Vector3)axleConnection.pos).normalized;
            float rotation = WELVEREL_Utils.Dot(direction, normal);
            if((rotation > 0 && closestPort) || (rotation < 0 && !closestPort)) {
                gridPos = axleConnection;
                break;
            }            
        }
        return gridPos;
    }
}
