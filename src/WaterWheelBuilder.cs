/*
 * Places a water wheel hologram each frame: it picks a yaw, lifts the aim point onto water, and
 * snaps to an axle port of an aimed water wheel or power generator. OnUpdate writes the chosen
 * rotation and position into myNewGridInfo, which AlignPosition then shifts voxel by voxel until
 * the wheel's port meets the target port. UpdateAllSpecialCoords marks cells in front of free axle
 * ports of nearby machines with the orientation to use there, and OnUpdate reads those through
 * GetAutoOrientationDirection. A placement is valid only with enough water depth and a submerged
 * bottom.
 */
using System.Collections.Generic;
using UnityEngine;
using static GridManager;

public class WaterWheelBuilder : MachineInstanceDefaultBuilder
{
    private WaterWheelDefinition myDef => curBuilderInfo as WaterWheelDefinition;

    // Update is called once per frame
    public override void OnUpdate()
    {
        // Nothing to place without a hologram or a chosen machine type.
        if (myHolo == null || newBuildInfo.machineType == -1)
            return;

        var aimCoord = currentAimTarget;
        var rot = currentYawRotation;
        GridManager gm = GridManager.instance;


        //auto orientation overwrites the selected yaw rotation to match our auto orientation rot
        ref var myGridInfo = ref myNewGridInfo;
        
        var autoOrientation = GetAutoOrientationDirection(myNewGridInfo.MinInt, myNewGridInfo.MaxInt);
        bool autoOriented = autoOrientation != ProceduralBuilder.AutoOrientationDirection.None;
        
        // Auto orientation is dropped once the aim moves more than one unit horizontally from
        // where it was last applied.
        bool resetAutoOrient = WELVEREL_Utils.SqrDistanceNoY(lastAimTarget, currentAimTarget) > 1f;
        // Computed before the reset, it keeps the last auto rotation while the aim stays nearby on
        // a cell without its own orientation.
        bool hasLastAutoOrientation = prevHadAutoOrienation && !resetAutoOrient && !autoOriented;
        if(resetAutoOrient)
        {
            prevHadAutoOrienation = false;
            prevAutoOrientation = ProceduralBuilder.AutoOrientationDirection.None;
        }
        
        if (autoOriented)
        {
            rot = WELVEREL_Utils.OrientationEnumToRotation(autoOrientation);
            lastAimTarget = currentAimTarget;
            prevHadAutoOrienation = true;
            prevAutoOrientation = autoOrientation;
        }
        else if (hasLastAutoOrientation)
        {//auto orienation was defined, but not this direction. Set back to the last one we saw.
            rot = WELVEREL_Utils.OrientationEnumToRotation(prevAutoOrientation);
        }

        AlignPlacementToWater(ref aimCoord);
        // Yaw and position are written into myNewGridInfo first because AlignPosition reads that
        // grid info to place the wheel's ports.
        WELVEREL_Utils.SetYawRotation(ref myGridInfo, rot);
        WELVEREL_Utils.SetBottomCenter(ref myGridInfo, aimCoord);

        //first check axle port with original aimCoord. If that fails, try once more with new placement at bottom of the machine.
        if(!TryAlignAxlePort(ref aimCoord))
        {
            aimCoord = currentAimTarget;
            AlignPlacementToWater(ref aimCoord);
        }
        // Reapplied because a failed AlignPosition leaves minPos at the last voxel it tried.
        WELVEREL_Utils.SetBottomCenter(ref myGridInfo, aimCoord);
        
        // Both connectors are hidden first, so at most one is shown when aligned with a port.
        curBuilderInfo.hologramData.SetConnectorVisibility(myHolo, 0, false);
        curBuilderInfo.hologramData.SetConnectorVisibility(myHolo, 1, false);
        
        if(IsAlignedWithAxlePort(out int indexToEnable, out int length, out MachineTypeEnum conType))
        {
            curBuilderInfo.hologramData.SetConnectorLength(myHolo, indexToEnable, length);
            curBuilderInfo.hologramData.SetConnectorVisibility(myHolo, indexToEnable, true);
        }

        newBuildInfo.minGridPos = myGridInfo.minPos;
        newBuildInfo.rotation = myGridInfo.yawRot;
        myHolo.SetTransform(aimCoord, GridInfo.GetRotation(rot));

        // The build is valid only if the footprint is water-placeable and its bottom is under
        // water.
        bool hasEnoughWaterDepth = gm.CheckBuildableAt(ref myGridInfo, CheckOptions.WATER_PLACEABLE, false);
        bool bottomSubmergedInWater = gm.CheckBottomSubmergedInWater(myGridInfo);
        myHolo.isValidBuild = hasEnoughWaterDepth && bottomSubmergedInWater;
    }

    /// <summary>
    /// Reused buffers, filled by UpdateAllSpecialCoords, so it allocates nothing per frame.
    /// </summary>
    private readonly HashSet<GenericMachineInstanceRef> _nearbyMachinesSet = new();
    public Dictionary<Vector3Int, AxlePortConnection> _nearbyPortsLookup = new();
    public List<AxlePortConnection> _nearbyPortsList = new();
    
    private Vector3 lastAimTarget;
    /// <summary>
    /// Used with prevHadAutoOrienation and lastAimTarget to hold the last auto rotation while the
    /// aim stays close.
    /// </summary>
    private ProceduralBuilder.AutoOrientationDirection prevAutoOrientation;
    private bool prevHadAutoOrienation;

    public override bool useAutoOrientationCoords => true;
    public override bool useSpecialCoords => true;
    public override void UpdateAllSpecialCoords(BuilderUI builderUi, ref BuilderUI.CubeMarkerPool specialCubePool, Vector3Int gridObjPos, Vector3Int objDimensions, HashSet<Vector3Int> invalidCoords)
    {
        // Scans a box of maxGridRadius horizontally and maxGridHeight vertically around gridObjPos
        // for machines with unconnected axle ports.
        int maxGridHeight = builderUi.GetMaxGridHeight();
        int maxGridRadius = builderUi.GetMaxGridRadius();
        specialCubePool.currentCoords.Clear();
        specialCubePool.coordToRotation.Clear();
        currentAutoOrientationCoords.Clear();

        int minHeight = gridObjPos.y - maxGridHeight;
        int maxHeight = gridObjPos.y + maxGridHeight;
        int minX = gridObjPos.x - maxGridRadius;
        int maxX = gridObjPos.x + maxGridRadius;
        int minZ = gridObjPos.z - maxGridRadius;
        int maxZ = gridObjPos.z + maxGridRadius;

        _nearbyMachinesSet.Clear();
        _nearbyPortsLookup.Clear();
        Vector3Int insertDir = Vector3Int.zero;
        
        GridManager.instance.GetMachinesInArea(_nearbyMachinesSet, minX, minHeight, minZ, maxX, maxHeight, maxZ);
        foreach (GenericMachineInstanceRef mRef in _nearbyMachinesSet)
        {
            ref var ports = ref mRef.MyGridInfo.axlePorts;
            for (int i = 0; i < ports.Length; i++)
            {
                ref var port = ref ports[i];
                if (port.status == AxlePortStatus.Connected)
                    continue;

                var pos = port.pos;
                var tmpPos = pos;
                int minMachineY = mRef.MyGridInfo.minPos.y;
                insertDir = Vector3Int.zero;
                int axleWidth = 1;
                // Each free port marks a 3-wide, 4-deep patch: j runs from -1 to 1 across the port
                // and k from 0 to 3 outward, rotated to the port's facing.
                for (int j = -axleWidth; j <= axleWidth; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        insertDir.x = j;
                        insertDir.z = k;
                        WELVEREL_Utils.RotateXZ(port.rotation, ref insertDir);
                        tmpPos = pos + insertDir;
                        // Marks are flattened to the owning machine's bottom y, so they sit on the
                        // ground the wheel stands on.
                        tmpPos.y = minMachineY;
                        
                        specialCubePool.currentCoords.Add(tmpPos);
                        // For a port rotation of 90, (90 - 180 + 720) % 360 gives 270; adding 720
                        // keeps the value positive before the modulo. A later port writing the
                        // same cell overwrites the earlier orientation.
                        if (mRef.typeIndex == MachineTypeEnum.PowerGenerator)
                        {
                            //rotate generator 180 degrees because we connect to back of machine, not front
                            currentAutoOrientationCoords[tmpPos] = WELVEREL_Utils.RotationToOrientationEnum((port.rotation - 180 + 720) % 360);
                        }
                        else
                        {
                            // Other machines pass on their own yaw, so the wheel lines up with
                            // them.
                            currentAutoOrientationCoords[tmpPos] = WELVEREL_Utils.RotationToOrientationEnum(mRef.MyGridInfo.yawRot);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only y changes, and only when water is found; otherwise placement is left as it was.
    /// </summary>
    private void AlignPlacementToWater(ref Vector3 placement)
    {
        int iterations = 3;
        var currentVoxel = WELVEREL_Utils.GetVoxel(currentAimTarget);
        
        for (int i = 0; i < iterations; i++)
        {
            // Because i is added to the running y, the probed heights are the aim voxel's y, then
            // y+1, then y+3.
            currentVoxel.y += i;
            if (GridManager.instance.CheckWaterVoxelAt(currentVoxel))
            {
                placement.y = currentVoxel.y;
                break;
            }
        }
    }
    
    //only valid if we found an axle port and aligned our position with it
    private bool TryAlignAxlePort(ref Vector3 placementPosition)
    {
        bool alignedWithPort = false;
        ref var myInfo = ref myNewGridInfo;
        var aimBp = Player.instance.builder.TargetSnapAgainstMachineRef;
        // Only a hit on a water wheel or power generator is tried; floors and other machines are
        // skipped.
        if(hasCastHit && aimBp.IsValid() && aimBp.typeIndex != MachineTypeEnum.Floor)
        {
            if(aimBp.typeIndex == MachineTypeEnum.WaterWheel || aimBp.typeIndex == MachineTypeEnum.PowerGenerator)
            {
                alignedWithPort = AlignPosition(ref placementPosition, ref myInfo, ref aimBp);
                // For water wheels, a second try uses the port facing away from the aim point, so
                // the wheel can join either side.
                if(!alignedWithPort && aimBp.typeIndex == MachineTypeEnum.WaterWheel)
                {
                    alignedWithPort = AlignPosition(ref placementPosition, ref myInfo, ref aimBp, false);
                }
            }
        }

        return alignedWithPort;
    }

    private bool AlignPosition(ref Vector3 placementPosition, ref GridInfo gridInfo, ref GenericMachineInstanceRef targetMachine, bool closestPort = true)
    {
        GridManager gm = GridManager.instance;
        HashSet<Vector3Int> tmpCoords = new();
        // Search distance shrinks as the wheel's grid clearance grows, e.g. clearance 1 gives 2
        // voxels.
        int maxLength = 3 - gridInfo.GridClearance;
        
        // Port positions are refreshed so they match the rotation just set in gridInfo.
        gridInfo.UpdateAxlePortPositions(myDef);
        // targetPort is on the wheel being placed and faces the aimed machine; currentPort is on
        // the aimed machine and faces the aim point.
        var targetPort = GetAxlePort(ref gridInfo, targetMachine.MyGridInfo.Center, closestPort);
        var currentPort = GetAxlePort(ref targetMachine.MyGridInfo, currentAimTarget, closestPort);

        // Ports must face each other: a wheel port at 90 needs a machine port at 270.
        if((targetPort.rotation + 180) % 360 != currentPort.rotation)
            return false;
        
        var direction = WELVEREL_Utils.DirectionFromBounds(currentPort.pos, targetMachine.MyGridInfo.MinInt, targetMachine.MyGridInfo.MaxInt);
        
        tmpCoords.Clear();
        // Voxels run outward from the machine's port in the direction it faces, up to maxLength.
        WELVEREL_Utils.AddVoxelsInLine(tmpCoords, currentPort.pos, currentPort.pos + direction * maxLength);

        var offset = (targetPort.pos - gridInfo.MinInt);
        
        foreach (var coord in tmpCoords)
        {
            // offset is the wheel port's position within its footprint, so this makes the port
            // land on coord: offset (2,0,1) and coord (10,5,7) give minPos (8,5,6). The first
            // buildable, submerged spot wins.
            gridInfo.minPos = coord - offset;
            if (gm.CheckBuildableAt(ref gridInfo, CheckOptions.WATER_PLACEABLE, false) && gm.CheckBottomSubmergedInWater(gridInfo))
            {
                placementPosition = gridInfo.BottomCenter;
                return true;
            }
        }
        
        return false;
    }

    private AxlePortConnection GetAxlePort(ref GridInfo targetGridInfo, Vector3 targetPosition, bool closestPort = true)
    {
        // Defaults to the first port when none points the wanted way.
        var targetPort = targetGridInfo.axlePorts[0];
        foreach (var port in targetGridInfo.axlePorts)
        {
            var portDirection = WELVEREL_Utils.DirectionFromBounds(port.pos, targetGridInfo.MinInt, targetGridInfo.MaxInt);
            var dirToPort = (targetPosition - port.pos).normalized;
            float dot = WELVEREL_Utils.Dot(portDirection, dirToPort);
            // When closestPort is true, this takes the first port whose outward direction points
            // toward targetPosition (positive dot); when false, the first that points away.
            if(dot > 0 && closestPort || dot < 0 && !closestPort)
            {
                targetPort = port;
                break;
            }
        }
        return targetPort;
    }
}
