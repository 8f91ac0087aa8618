/*
 * Describes one placed machine on the voxel grid: its lowest corner, yaw in whole degrees,
 * unrotated extents, reference, neighbors, port connections and voxel footprint operations. Sizes,
 * centres and facing directions are all derived from minPos, dims and yawRot; at 90 and 270
 * degrees the x and z extents trade places. The port update methods walk the builder's port list
 * in order and keep a separate counter for each port type, so the k-th port of a type in that list
 * fills slot k of the matching array. Changing the transform does not move the ports until one of
 * those update methods runs.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

/// <summary>
/// The player can place many of these each in a different position, rotation, with a single machine description prefab
/// </summary>
[Serializable]
public struct GridInfo {
    public List<GenericMachineInstanceRef> neighbors;
    public PortConnection[] inserterPorts;
    public AxlePortConnection[] axlePorts;
    public HVCPortConnection[] hvcPorts;
    /// <summary>
    /// Copied from the builder by ApplyVoxelFootprint, which then sets each entry's skip flag for
    /// the current variation.
    /// </summary>
    public ModifyOperationData[] voxelFootprintModifyOperations;

    public Vector3Int minPos;
    public int yawRot;
    public int myGridClearance;
    /// <summary>
    /// Extents before rotation; Dimensions gives the extents as they lie in the world.
    /// </summary>
    public Vector3Int dims;
    public GenericMachineInstanceRef myRef;
    public int variationIndex;
    
    
    public bool HasCustomVoxelFootprint => voxelFootprintModifyOperations != null && voxelFootprintModifyOperations.Length != 0;

    /// <summary>
    /// Unit quaternions for yaw about +Y; 0.7071068 is sin and cos of 45 degrees, half of a 90
    /// degree turn.
    /// </summary>
    public static Quaternion QUATERNION_0 = new Quaternion(0f, 0f, 0f, 1f);
    public static Quaternion QUATERNION_90 = new Quaternion(0f, 0.7071068f, 0f, 0.7071068f);
    public static Quaternion QUATERNION_180 = new Quaternion(0f, 1f, 0f, 0f);
    public static Quaternion QUATERNION_270 = new Quaternion(0f, 0.7071068f, 0f, -0.7071068f);

    public int YawRotation => yawRot;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Quaternion GetRotation(int eulerYRot) {
        // Adding 720 keeps the modulo non-negative for yaw down to -720, so -90 becomes 630 % 360
        // = 270; a yaw that is not a multiple of 90 falls to the identity.
        switch ((eulerYRot + 720) % 360) {
            case 90:
                return QUATERNION_90;
            case 180:
                return QUATERNION_180;
            case 270:
                return QUATERNION_270;
            default:
                return QUATERNION_0;
        }
    }
    public Quaternion Rotation {
        get { return GetRotation(yawRot); }
    }
    public Vector3 BottomCenter {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            // At 90 or 270 the footprint's x extent is dims.z. Example: dims (2,1,4), yaw 90,
            // minPos (0,0,0) gives a bottom centre of (2,0,1).
            bool swapAxes = ((yawRot + 720) % 180) != 0;
            return new Vector3(
                minPos.x + (swapAxes ? dims.z : dims.x) * 0.5f,
                minPos.y,
                minPos.z + (swapAxes ? dims.x : dims.z) * 0.5f);
        }
    }
    public Vector3 Center {
        get {
            bool swapAxes = ((yawRot + 720) % 180) != 0;
            return new Vector3(
                minPos.x + (swapAxes ? dims.z : dims.x) * 0.5f,
                minPos.y + dims.y * 0.5f,
                minPos.z + (swapAxes ? dims.x : dims.z) * 0.5f);
        }
    }

    public Vector3Int Dimensions {
        get {
            bool swapAxes = ((yawRot + 720) % 180) != 0;
            return swapAxes ? new Vector3Int(dims.z,dims.y,dims.x) : dims;
        }
    }
    public Vector3Int MinInt {
        get { return minPos; }
    }
    public Vector3Int MaxInt {
        get {
            // Inclusive upper cell: minPos (0,0,0) with world extents (2,1,3) gives (1,0,2).
            return minPos + Dimensions - Vector3Int.one;
        }
    }
    public Vector3 FwdDir {
        get {
            // Matches rotating +z by GetRotation: a 90 degree yaw turns forward into +x.
            switch ((yawRot + 720) % 360) {
                case 90:
                    return Vector3.right;
                case 180:
                    return Vector3.back;
                case 270:
                    return Vector3.left;
                default:
                    return Vector3.forward;
            }
        }
    }
    /// <summary>
    /// Always FwdDir turned a further 90 degrees clockwise seen from above.
    /// </summary>
    public Vector3 RightDir {
        get {
            switch ((yawRot + 720) % 360) {
                case 90:
                    return Vector3.back;
                case 180:
                    return Vector3.left;
                case 270:
                    return Vector3.forward;
                default:
                    return Vector3.right;
            }
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Matrix4x4 ComputeRootMatrix() {
        // The root matrix pivots on the bottom centre, not on minPos, so meshes are expected to be
        // authored centred at floor level.
        var pos = BottomCenter;
        var quat = GetRotation(yawRot);
        return WELVEREL_Utils.GetTRSMatrixOptimized(in pos, in quat);
    }
    public int GridClearance {
        get { return myGridClearance; }
    }

    /// <summary>
    /// Copies the transform, reference, neighbors and port arrays; variationIndex and
    /// voxelFootprintModifyOperations keep their current values. The existing neighbor list is
    /// cleared and refilled rather than replaced, so this struct never shares a list with the
    /// source. The source's neighbor list must not be null.
    /// </summary>
    public void CopyFrom(in GridInfo info) {
        this.minPos = info.minPos;
        this.yawRot = info.yawRot;
        this.myGridClearance = info.myGridClearance;
        this.dims = info.dims;
        this.myRef = info.myRef;
        if (this.neighbors == null) {
            this.neighbors = new List<GenericMachineInstanceRef>();
        } else {
            this.neighbors.Clear();
        }

        for (int i = 0; i < info.neighbors.Count; i++) {
            this.neighbors.Add(info.neighbors[i]);
        }
        WELVEREL_Utils.CopySimpleStructArray(ref this.inserterPorts, in info.inserterPorts);
        WELVEREL_Utils.CopySimpleStructArray(ref this.axlePorts, in info.axlePorts);
        WELVEREL_Utils.CopySimpleStructArray(ref this.hvcPorts, in info.hvcPorts);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float GetSqrDistToPos(in Vector3 playerPos) {
        return WELVEREL_Utils.SqrDistance(this.BottomCenter, in playerPos);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetTransformData(in Vector3Int minPos, in int yRot) {
        this.yawRot = yRot;
        this.minPos = minPos;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetTransformData(in Vector3Int minPos) {
        this.minPos = minPos;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetTransformData(in int yRot) {
        this.yawRot = yRot;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetTransformData() {
    }

    /// <summary>
    /// varIndex selects one bit of the variation mask: varIndex 2 gives mask 4. An operation whose
    /// variation flags are 0 always applies; flags 5 (bits 0 and 2) share bit 2 and apply; flags 3
    /// share nothing and are skipped. A negative varIndex leaves the mask at None.
    /// </summary>
    public void ApplyVoxelFootprint(BuilderInfo info, int varIndex) {
        WELVEREL_Utils.CopySimpleStructArray(ref this.voxelFootprintModifyOperations, in info.voxelFootprintData);
        VariationIndex v = VariationIndex.None;
        if (varIndex >= 0) {
            v = (VariationIndex)(1 << varIndex);
        }
        // The loop stops at the shorter array, so operations past the end of the variation indices
        // keep the skip value they were copied with.
        for (int i = 0; i < this.voxelFootprintModifyOperations.Length && i < info.voxelFootprintVariationIndices.Length; i++) {
            ref ModifyOperationData op = ref this.voxelFootprintModifyOperations[i];
            op.skip = (int)info.voxelFootprintVariationIndices[i] != 0 && ((int)v & (int)info.voxelFootprintVariationIndices[i]) == 0;
        }
    }

    /// <summary>
    /// Only stores the index; the footprint skip flags are set by ApplyVoxelFootprint, not here.
    /// </summary>
    public void SetVariationIndex(int variationIndex) {
        this.variationIndex = variationIndex;
    }

    /// <summary>
    /// Rotates a cell within the unrotated dims box so it stays inside the rotated footprint, then
    /// offsets by minPos. Example: dims (3,1,2), yaw 90, local (0,0,1) gives z = 3-0-1 = 2 and x =
    /// 1, so (1,0,2) plus minPos. yawRot is matched exactly here, so any value other than 0, 90,
    /// 180 or 270 leaves the coordinate unrotated.
    /// </summary>
    public Vector3Int MapFromLocalCoordinateWithRotationAndOffset(Vector3Int localCoord) {
        int z3;
        switch (this.yawRot) {
            case 0:
                break;
            case 90:
                z3 = this.dims.x - localCoord.x - 1;
                localCoord.x = localCoord.z;
                localCoord.z = z3;
                break;
            case 180:
                localCoord.x = this.dims.x - localCoord.x - 1;
                localCoord.z = this.dims.z - localCoord.z - 1;
                break;
            case 270:
                z3 = localCoord.x;
                localCoord.x = this.dims.z - localCoord.z - 1;
                localCoord.z = z3;
                break;
        }
        localCoord += this.minPos;

        return localCoord;
    }

    /// <summary>
    /// Check voxels and machines for each snap point provided. If occupied, don't snap to it.
    /// Supply information about occupancy in a bitfield: a set bit marks a free snap point.
    /// </summary>
    public byte TestSnapPoints(List<SnapPointData> dataList) {
        // Bit i stands for dataList[i]. A byte has eight bits, so entries at index 8 or above add
        // nothing to the result.
        byte result = 0;
        Vector3Int testPos;
        var gridManager = GridManager.instance;
        var voxelManager = VoxelManager.instance;
        
        for (int i = dataList.Count-1; i >= 0; i--) {
            var data = dataList[i];

            testPos = minPos;

            int rx = data.snapToLocalPos.x;
            int rz = data.snapToLocalPos.z;
            // Only x and z go through the yaw; the y offset is added unchanged because yaw turns
            // about the vertical axis.
            WELVEREL_Utils.RotateXZ(yawRot, ref rx, ref rz);

            testPos.x += rx;
            testPos.z += rz;
            testPos.y += data.snapToLocalPos.y;
            
            // A snap point counts as free only when neither a machine nor a voxel occupies that
            // cell.
            if (!gridManager.CheckForMachineAt(in testPos) && 
                !voxelManager.CheckVoxel(in testPos)) {
                    // Each index is visited once and sets its own bit, so adding works like a
                    // bitwise OR here.
                    result += (byte)(1 << i);
            }
        }
        return result;
    }

    public static int GetChunksRange(in Vector3Int minStart, in Vector3Int maxEnd, out int numX, out int numY, out int numZ) {
        // Chunks are 30 cells on each axis. Counts are differences of chunk indices, so a range
        // inside one chunk gives 0 on that axis, and integer division truncates toward zero, so
        // coordinates -29 to 29 all map to chunk 0.
        int maxX = maxEnd.x / 30;
        int maxY = maxEnd.y / 30;
        int maxZ = maxEnd.z / 30;
        int minX = minStart.x / 30;
        int minY = minStart.y / 30;
        int minZ = minStart.z / 30;
        numX = maxX - minX;
        numY = maxY - minY;
        numZ = maxZ - minZ;

        return VoxelManager.GetChunkId(minStart.x, minStart.y, minStart.z);
    }

    public void GenerateChunksListForRange(in Vector3Int minStart, in Vector3Int maxEnd, NativeList<InstanceAABB> instancesBounds, int boundsIndex) {
        int3 min = minStart.AsInt3();
        int3 max = maxEnd.AsInt3();
        // Only records the box at boundsIndex, which must already be inside the list's length.
        instancesBounds[boundsIndex] = new InstanceAABB(min, max);
    }

    /// <summary>
    /// Generates global positions for ports given the Vector3Int data for ports from the machine description
    /// </summary>
    public void UpdatePortPositions(in BuilderInfo info) {
        // Separate counters map the k-th Inserter and k-th HighVoltage entries of info.ports to
        // slot k of their arrays; an array shorter than its port count throws.
        int inserterIdx = 0;
        int hvcPortIdx = 0;
        for (int i = 0, iLen = info.ports.Count; i < iLen; i++) {
            PortInfo portInfo = info.ports[i];
            switch (portInfo.type) {
                case PortType.Inserter:
                    ref var connectedInsPort = ref this.inserterPorts[inserterIdx++];
                    // A live inserter on this port is flagged to refresh, so it re-links to the
                    // port's new position.
                    if (connectedInsPort.status == PortStatus.Input ||
                        connectedInsPort.status == PortStatus.Output) {
                        if (connectedInsPort.conn.typeIndex != MachineTypeEnum.Inserter || !connectedInsPort.conn.Verify()) {
                            // Nothing needed to be done here
                        } else {
                            ref var inserter = ref connectedInsPort.conn.Get<InserterInstance>(); // should... never be null
                            inserter.needRefreshConnections = true;
                        }
                    }
                    connectedInsPort.SetFrom(portInfo, in minPos, in dims, yawRot);
                    break;
                case PortType.HighVoltage:
                    ref var hvcPort = ref this.hvcPorts[hvcPortIdx++];
                    // An existing cable link is cleared before the port moves.
                    if (hvcPort.status == HVCPortStatus.InUse) {
                        hvcPort.ClearConnForInst(hvcPort.connectedCable.instanceId);
                    }
                    // A high-voltage cable machine leaves its own ports unset here, so it cannot
                    // connect to itself.
                    if (info.GetInstanceType() != MachineTypeEnum.HighVoltageCable) { // no connecting to ourself
                        // hvcPortIdx was already incremented, so hvcPortIdx - 1 is this port's own
                        // slot.
                        hvcPort.SetFrom(portInfo, in myRef, in minPos, in dims, yawRot, false, 0, hvcPortIdx - 1);
                    }
                    break;
            }
        }
        // Axle ports are handled in a separate pass over the same port list.
        if (this.axlePorts.Length != 0)
            UpdateAxlePortPositions(info);
    }

    public bool IsAnyPortConnected() {
        return this.IsAxlePortConnected() || this.IsHVCPortConnected();
    }

    /// <summary>
    /// Repeats only the inserter branch of UpdatePortPositions, leaving high-voltage and axle ports
    /// as they are.
    /// </summary>
    public void UpdateInserterPortPositions(in BuilderInfo info) {
        int inserterIdx = 0;
        for (int i = 0, iLen = info.ports.Count; i < iLen; i++) {
            PortInfo portInfo = info.ports[i];
            if (portInfo.type == PortType.Inserter) {
                ref var connectedInsPort = ref this.inserterPorts[inserterIdx++];
                if (connectedInsPort.status == PortStatus.Input || connectedInsPort.status == PortStatus.Output) {
                    if (connectedInsPort.conn.typeIndex != MachineTypeEnum.Inserter || !connectedInsPort.conn.Verify()) {
                        // Nothing needed to be done here
                    } else {
                        ref var inserter = ref connectedInsPort.conn.Get<InserterInstance>(); // should... never be null
                        
                        inserter.needRefreshConnections = true;
                    }
                }
                connectedInsPort.SetFrom(portInfo, in minPos, in dims, yawRot);
            }
        }
    }

    /// <summary>
    /// Replaces one coordinate of grabPos with the cell just outside the footprint on the side that
    /// rotation faces, then returns the first inserter port with that rotation and position, or -1.
    /// Example: minPos (0,0,0), world extents (2,1,2), rotation 90, grabPos (5,0,1) searches for
    /// (2,0,1).
    /// </summary>
    public int GetInserterPort(Vector3Int grabPos, int rotation) {
        Vector3Int outputPos = grabPos;
        switch (rotation) {
            case 90:
                outputPos.x = MaxInt.x + 1;
                break;
            case 180:
                outputPos.z = minPos.z-1;
                break;
            case 270:
                outputPos.x = minPos.x-1;
                break;
            default:
                outputPos.z = MaxInt.z + 1;
                break;
        }

        // find output port facing this direction
        for (int i = 0, len = this.inserterPorts.Length; i < len; i++) {
            ref PortConnection port = ref this.inserterPorts[i];
            if (port.rotation == rotation && port.pos.Equals(outputPos)) {
                return i;
            }
        }

        return -1;
    }
    
    public void UpdateAxlePortPositions(in BuilderInfo info) {
        int axlePortIdx = 0;
        for (int i = 0, iLen = info.ports.Count; i < iLen; i++) {
            PortInfo portInfo = info.ports[i];
            if (portInfo.type == PortType.Axle) {
                ref var connectedAxlePort = ref this.axlePorts[axlePortIdx++];
                // Only connected axle ports notify their partner; power generators and water
                // wheels are checked separately, and each must still verify.
                if (connectedAxlePort.status == AxlePortStatus.Connected) {
                    if (connectedAxlePort.conn.typeIndex != MachineTypeEnum.PowerGenerator || !connectedAxlePort.conn.Verify()) {
                        // Nothing needed to be done here
                    } else {
                        var powerGenerator = connectedAxlePort.conn.Get<PowerGeneratorInstance>(); // should... never be null
                        powerGenerator.axleConnector.needRefreshConnections = true;
                    }
                    if (connectedAxlePort.conn.typeIndex != MachineTypeEnum.WaterWheel || !connectedAxlePort.conn.Verify()) {
                        // Nothing needed to be done here
                    } else {
                        var waterWheel = connectedAxlePort.conn.Get<WaterWheelInstance>(); // should... never be null
                        waterWheel.axleConnector.needRefreshConnections = true;
                    }
                }
                connectedAxlePort.SetFrom(portInfo, in minPos, in dims, yawRot);
            }
        }
    }

    /// <summary>
    /// Same search as GetInserterPort, over the axle ports.
    /// </summary>
    public int GetAxlePort(Vector3Int grabPos, int rotation) {
        Vector3Int outputPos = grabPos;
        switch (rotation) {
            case 90:
                outputPos.x = MaxInt.x + 1;
                break;
            case 180:
                outputPos.z = minPos.z-1;
                break;
            case 270:
                outputPos.x = minPos.x-1;
                break;
            default:
                outputPos.z = MaxInt.z + 1;
                break;
        }

        // find output port facing this direction
        for (int i = 0, len = this.axlePorts.Length; i < len; i++) {
            ref AxlePortConnection port = ref this.axlePorts[i];
            if (port.rotation == rotation && port.pos.Equals(outputPos)) {
                return i;
            }
        }

        return -1;
    }
    
    /// <summary>
    /// Returns at the first connected axle port; an empty array gives false.
    /// </summary>
    public bool IsAxlePortConnected() {
        for (int i = 0, len = this.axlePorts.Length; i < len; i++) {
            ref AxlePortConnection port = ref this.axlePorts[i];
            if (port.status == AxlePortStatus.Connected) {
                return true;
            }
        }

        return false;
    }
    
    public bool IsHVCPortConnected() {
        for (int i = 0, len = this.hvcPorts.Length; i < len; i++) {
            ref HVCPortConnection port = ref this.hvcPorts[i];
            if (port.status == HVCPortStatus.InUse) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Equality uses only the reference and minPos; GetHashCode uses only the reference, so equal
    /// values always share a hash.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj is GridInfo other) {
            return other.myRef.Equals(myRef) && minPos.Equals(other.minPos);
        }
        return false;
    }

    public override int GetHashCode() {
        return myRef.GetHashCode();
    }
    
    public override string ToString() {
        // Prints the inclusive cell range, with MaxInt taking rotation into account.
        return $"{minPos}=>{MaxInt} for {myRef}";
    }
}
