/*
 * Holds a machine's port records: a plain port linked to a machine, a high-voltage cable port
 * linked to a cable and an owner, and an axle port with an extension amount. SetFrom places each
 * port in the world from the owner's minimum position, base dimensions and rotation. The cable
 * port has a flat message form that swaps references for instance ids plus presence flags;
 * MachineManager lookups turn them back. Connecting and clearing a cable keeps three records in
 * step: this record, the owner's copy in its grid info (and its junction box when the owner is a
 * cable), and the cable's own end.
 */
using System;
using MessagePack;
using UnityEngine;
using static GridManager;

[Serializable]
public struct PortConnection
{
    public PortStatus status;
    public GenericMachineInstanceRef conn;
    public int rotation;
    public Vector3Int pos;

    public void SetFrom(PortInfo port, in Vector3Int minPos, in Vector3Int baseDims, int rot)
    {
        // Adds the port's own rotation to the owner's and wraps at 360, so 270 + 180 = 450 gives
        // 90. A negative sum would stay negative, because % keeps the sign.
        this.rotation = (rot + port.GetRotation(in baseDims)) % 360;
        // The offset uses the owner rotation rot, not the combined port rotation.
        pos = minPos + port.GetOffset(rot, in baseDims);

    }

    public void ClearConn(uint instanceId)
    {
        // Clears only an open port linked to the given id, so removing one machine leaves ports
        // joined to other machines alone.
        if (status != PortStatus.Closed && conn.instanceId == instanceId)
        {
            conn = GenericMachineInstanceRef.INVALID_REFERENCE;
            status = PortStatus.Closed;
        }
    }
}

/// <summary>
/// Flat copy of HVCPortConnection for messaging. The cable and owner references become instance
/// ids, each with a flag saying whether it was present.
/// </summary>
[Serializable]
public struct MessagableHVCPortConnection
{
    public HVCPortStatus status;
    public bool hasCableRef;
    public uint cableId;
    public bool hasOwnerRef;
    public uint ownerId;
    public bool attachedToCableStart;
    public bool isSplitterConnection;
    public int splitterIndex;
    public int portIndex;
    public int rotation;
    public Vector3Int cableAttachPos;

    /// <summary>
    /// The (xOffset, zOffset) pairs by rotation are 0: (-1, 1), 90: (1, 1), 180: (1, -1) and 270:
    /// (-1, -1). Any other value gives (1, -1).
    /// </summary>
    public int xOffset => (rotation == 0 || rotation == 270) ? -1 : 1;
    public int zOffset => (rotation == 0 || rotation == 90) ? 1 : -1;
    public bool isZFacing => rotation is 0 or 180;

    /// <summary>
    /// Lower corner of the 2x2x2 block that IsUnobstructed scans, shifted from the attach point by
    /// rotation. Example: attach point (5, 3, 7) gives (4, 2, 7) at rotation 0 and (4, 2, 5) at
    /// rotation 180.
    /// </summary>
    public Vector3Int minPos
    {
        get
        {
            return rotation switch
            {
                90 => new Vector3Int(cableAttachPos.x, cableAttachPos.y - 1, cableAttachPos.z - 1),
                180 => new Vector3Int(cableAttachPos.x - 1, cableAttachPos.y - 1, cableAttachPos.z - 2),
                270 => new Vector3Int(cableAttachPos.x - 2, cableAttachPos.y - 1, cableAttachPos.z - 1),
                _ => new Vector3Int(cableAttachPos.x - 1, cableAttachPos.y - 1, cableAttachPos.z),
            };
        }
    }


    /// <summary>
    /// Steps from the attach point by the voxel nearest to the direction between the control point
    /// and the attach point, then subtracts one on every axis.
    /// </summary>
    public Vector3Int minSplitterPos
    {
        get
        {
            Vector3Int cableAttachPos = this.cableAttachPos;
            Vector3 controlPoint = GetControlPoint();
            Vector3 cableAttachPoint = (Vector3)cableAttachPos;
            return cableAttachPos + WELVEREL_Utils.GetNearestVoxel(WELVEREL_Utils.DirectionTo(in controlPoint, in cableAttachPoint)) - Vector3Int.one;
        }
    }

    #region GETTERS

    public Vector3 GetCableAttachPoint()
    {
        return (Vector3)cableAttachPos;
    }

    /// <summary>
    /// Returns a point one unit out from the attach point in the facing direction. Rotations other
    /// than 0, 90, 180 and 270 fall back to forward.
    /// </summary>
    public Vector3 GetControlPoint()
    {
        if (rotation == 0)
        {
            return GetCableAttachPoint() + Vector3.forward;
        }
        if (rotation == 90)
        {
            return GetCableAttachPoint() + Vector3.right;
        }
        if (rotation == 180)
        {
            return GetCableAttachPoint() + Vector3.back;
        }
        if (rotation == 270)
        {
            return GetCableAttachPoint() + Vector3.left;
        }
        return GetCableAttachPoint() + Vector3.forward;
    }

    #endregion GETTERS
}

[Serializable]
public struct HVCPortConnection
{
    public HVCPortStatus status;
    /// <summary>
    /// The connected cable, held untyped: a typed reference back into a machine struct from inside
    /// its own layout is a layout cycle the .NET type loader rejects.
    /// </summary>
    GenericMachineInstanceRef _connectedCable;
    /// <summary>
    /// The connected cable, typed again from _connectedCable.
    /// </summary>
    public MachineInstanceRef<HighVoltageCableInstance> connectedCable
    {
        // Rebuilt from the stored generic fields on every read. The setter keeps only the index,
        // id and type.
        get => new MachineInstanceRef<HighVoltageCableInstance>(_connectedCable._index, _connectedCable._instanceId, _connectedCable._typeIndex);
        set => _connectedCable = GenericMachineInstanceRef.Create(in value);
    }
    public GenericMachineInstanceRef owner;
    public bool attachedToCableStart;
    // For Splitters, the port doesn't have an inherent position about it (pos/rot)
    // So we track it separately, so we can be very explicit about where it is.
    public bool isSplitterConnection;
    /// <summary>
    /// SetFrom fills both indices. portIndex is also the slot SetOwnerPorts writes in the owner's
    /// hvcPorts.
    /// </summary>
    public int splitterIndex;
    public int portIndex;
    
    public int rotation;
    public Vector3Int cableAttachPos;
    
    public Vector3Int minPos
    {
        get
        {
            return rotation switch
            {
                90 => new Vector3Int(cableAttachPos.x, cableAttachPos.y - 1, cableAttachPos.z - 1),
                180 => new Vector3Int(cableAttachPos.x - 1, cableAttachPos.y - 1, cableAttachPos.z - 2),
                270 => new Vector3Int(cableAttachPos.x - 2, cableAttachPos.y - 1, cableAttachPos.z - 1),
                _ => new Vector3Int(cableAttachPos.x - 1, cableAttachPos.y - 1, cableAttachPos.z),
            };
        }
    }
    
    public Vector3Int minSplitterPos
    {
        get
        {
            Vector3Int cableAttachPos = this.cableAttachPos;
            Vector3 controlPoint = GetControlPoint();
            Vector3 cableAttachPoint = (Vector3)cableAttachPos;
            return cableAttachPos + WELVEREL_Utils.GetNearestVoxel(WELVEREL_Utils.DirectionTo(in controlPoint, in cableAttachPoint)) - Vector3Int.one;
        }
    }
    
    public int xOffset => (rotation == 0 || rotation == 270) ? -1 : 1;
    public int zOffset => (rotation == 0 || rotation == 90) ? 1 : -1;
    public bool isZFacing => rotation is 0 or 180;

    #region INIT
    
    public void Init()
    {
        this.isSplitterConnection = false;
        // -1 makes SetOwnerPorts skip the owner's records until SetFrom gives a real index.
        this.portIndex = -1;
        
        this.status = HVCPortStatus.Available;
        this.connectedCable = MachineInstanceRef<HighVoltageCableInstance>.INVALID_REFERENCE;
        this.owner = GenericMachineInstanceRef.INVALID_REFERENCE;
    }

    #endregion INIT
    
    #region CONVERT

    public MessagableHVCPortConnection ToMessagable()
    {
        MessagableHVCPortConnection msg;
        msg = new MessagableHVCPortConnection();
        msg.status = this.status;
        // An id is written only for a valid reference; otherwise it keeps its default and the
        // presence flag tells the receiver to ignore it.
        msg.hasCableRef = this.connectedCable.IsValid();
        
        if (msg.hasCableRef)
        {
            msg.cableId = connectedCable.instanceId;
        }
        
        msg.hasOwnerRef = this.owner.IsValid();
        if (msg.hasOwnerRef)
        {
            msg.ownerId = this.owner.instanceId;
        }
        
        msg.attachedToCableStart = attachedToCableStart;
        
        msg.isSplitterConnection = isSplitterConnection;
        msg.splitterIndex = splitterIndex;
        msg.portIndex = portIndex;
        
        msg.rotation = this.rotation;
        msg.cableAttachPos = this.cableAttachPos;
        return msg;
    }

    public void SetFrom(MessagableHVCPortConnection msg)
    {
        this.status = msg.status;

        if (msg.hasCableRef)
        {
            // Resolves the id through MachineManager and stores whatever reference the lookup
            // writes out. The lookup's return value isn't used here.
            MachineManager.instance.GetRefFromId<HighVoltageCableInstance>(msg.cableId, out MachineInstanceRef<HighVoltageCableInstance> cable); this.connectedCable = cable;
        }
        else
        {
            connectedCable = MachineInstanceRef<HighVoltageCableInstance>.INVALID_REFERENCE;
        }
        
        if (msg.hasOwnerRef)
        {
            // The looked-up reference is written straight into owner.
            MachineManager.instance.GetGenericRefFromId(msg.ownerId, out this.owner);
        }
        else
        {
            owner = GenericMachineInstanceRef.INVALID_REFERENCE;
        }
        
        this.attachedToCableStart = msg.attachedToCableStart;
        
        this.isSplitterConnection = msg.isSplitterConnection;
        this.splitterIndex = msg.splitterIndex;
        this.portIndex = msg.portIndex;
        
        this.rotation = msg.rotation;
        this.cableAttachPos = msg.cableAttachPos;
    }
        

    #endregion CONVERT
    
    #region SETTERS

    /// <summary>
    /// Places the port from the owner's minimum position, base dimensions and rotation, and records
    /// the owner and the splitter and port indices. Status and the cable link are left unchanged.
    /// </summary>
    public void SetFrom(PortInfo port, in GenericMachineInstanceRef ownerRef, in Vector3Int minPos, in Vector3Int baseDims, int rot, bool isSplitter, int splitterIndex = 0, int portIndex = 0)
    {
        owner = ownerRef;

        this.isSplitterConnection = isSplitter;
        this.splitterIndex = splitterIndex;
        this.portIndex = portIndex;
        
        this.rotation = (rot + port.GetRotation(in baseDims)) % 360;
        cableAttachPos = minPos + port.GetHVCAttachPos(rot, in baseDims);
    }

    public void SetEnabled(bool isEnabled)
    {
        // Parsed as (status == Disabled) == isEnabled, so only a real change acts. Enabling a
        // Disabled port makes it Available, disabling any other port makes it Disabled, and both
        // drop the cable link. Enabling an Available or InUse port does nothing.
        if (status == HVCPortStatus.Disabled == isEnabled)
        {
            this.connectedCable = MachineInstanceRef<HighVoltageCableInstance>.INVALID_REFERENCE;
            this.status = isEnabled ? HVCPortStatus.Available : HVCPortStatus.Disabled;
        }
    }

    /// <summary>
    /// Marks this port as holding the given cable by its start or end. With updateOwnerPort the
    /// owner's own record of the port (portIndex in its grid info and, for a cable's junction box,
    /// the box's slot) is marked too.
    /// </summary>
    public void ConnectCableToPort(MachineInstanceRef<HighVoltageCableInstance> cable, bool isCableStart, bool updateOwnerPort)
    {
        this.status = HVCPortStatus.InUse;
        this.connectedCable = cable;
        this.attachedToCableStart = isCableStart;

        // With onlyIfHeldBy false, the owner's records are overwritten whatever they held before.
        if (updateOwnerPort)
        {
            SetOwnerPorts(HVCPortStatus.InUse, cable, isCableStart, cable.instanceId, false);
        }
    }

    /// <summary>
    /// Drops the link to the given cable from this record, from the owner's record of the port and
    /// from the cable's own end, so neither side keeps pointing at the other. A port that holds
    /// another cable, or none, is left as it is.
    /// </summary>
    public void ClearConnForInst(uint cableInstanceId)
    {
        if (status != HVCPortStatus.InUse || connectedCable.instanceId != cableInstanceId)
        {
            return;
        }

        // The cable and the end it used are saved before clearing, because the cable's own end is
        // found from them below.
        var cable = connectedCable;
        bool isCableStart = attachedToCableStart;
        this.status = HVCPortStatus.Available;
        this.connectedCable = MachineInstanceRef<HighVoltageCableInstance>.INVALID_REFERENCE;

        // With onlyIfHeldBy true, an owner record that now holds a different cable keeps it.
        SetOwnerPorts(HVCPortStatus.Available, MachineInstanceRef<HighVoltageCableInstance>.INVALID_REFERENCE, isCableStart, cableInstanceId, true);

        // The cable end is cleared only while it is InUse, names this cable's id and belongs to
        // this port's owner, so an end that has moved elsewhere is left alone.
        if (cable.Verify())
        {
            ref var cableInst = ref cable.Get();
            ref var cableEnd = ref (isCableStart ? ref cableInst.startConn : ref cableInst.endConn);
            if (cableEnd.status == HVCPortStatus.InUse && cableEnd.connectedCable.instanceId == cableInstanceId &&
                cableEnd.owner.instanceId == owner.instanceId)
            {
                cableEnd.status = HVCPortStatus.Available;
                cableEnd.connectedCable = MachineInstanceRef<HighVoltageCableInstance>.INVALID_REFERENCE;
            }
        }
    }

    /// <summary>
    /// Writes the link into the owner's port at portIndex and, when the owner is a cable, into the
    /// junction box slot that its grid info mirrors (ports 0-3 are the start box, 4-7 the end box).
    /// With onlyIfHeldBy, a record is changed only while it holds that cable.
    /// </summary>
    private void SetOwnerPorts(HVCPortStatus newStatus, MachineInstanceRef<HighVoltageCableInstance> cable, bool isCableStart, uint heldCableId, bool onlyIfHeldBy)
    {
        // Nothing is written without a verified owner and a port index from SetFrom. A port reset
        // by Init, with index -1, returns here.
        if (!owner.IsValid() || !owner.Verify() || portIndex < 0)
        {
            return;
        }

        ref var ownerPorts = ref owner.GetGridInfo().hvcPorts;
        // A null or too-short array is skipped rather than indexed.
        if (ownerPorts != null && portIndex < ownerPorts.Length)
        {
            SetPortRecord(ref ownerPorts[portIndex], newStatus, cable, isCableStart, heldCableId, onlyIfHeldBy);
        }

        if (owner.typeIndex == MachineTypeEnum.HighVoltageCable)
        {
            ref var ownerCable = ref owner.Get<HighVoltageCableInstance>();
            // Example: portIndex 6 selects endSplitter and its slot 6 % 4 = 2. portIndex 1 selects
            // startSplitter and slot 1.
            ref var box = ref (portIndex < 4 ? ref ownerCable.startSplitter : ref ownerCable.endSplitter);
            if (box.portConns != null && portIndex % 4 < box.portConns.Length)
            {
                SetPortRecord(ref box.portConns[portIndex % 4], newStatus, cable, isCableStart, heldCableId, onlyIfHeldBy);
            }
        }
    }

    private static void SetPortRecord(ref HVCPortConnection port, HVCPortStatus newStatus, MachineInstanceRef<HighVoltageCableInstance> cable, bool isCableStart, uint heldCableId, bool onlyIfHeldBy)
    {
        if (onlyIfHeldBy && (port.status != HVCPortStatus.InUse || port.connectedCable.instanceId != heldCableId))
        {
            return;
        }

        // Once past the guard, status, cable and end flag are overwritten together.
        port.status = newStatus;
        port.connectedCable = cable;
        port.attachedToCableStart = isCableStart;
    }

    #endregion SETTERS
    
    #region VALIDATION

    /// <summary>
    /// Accepts attach points up to one voxel outside the box on x and z and one voxel below minY,
    /// but none above maxY. Example: minX 10 and maxX 12 accept x from 9 to 13.
    /// </summary>
    public bool IsInBounds(int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
    {
        if (cableAttachPos.x < minX - 1 || cableAttachPos.x > maxX + 1)
        {
            return false;
        }
                
        if (cableAttachPos.z < minZ - 1 || cableAttachPos.z > maxZ + 1)
        {
            return false;
        }
                
        if (cableAttachPos.y < minY - 1 || cableAttachPos.y > maxY)
        {
            return false;
        }

        return true;
    }
    
    public bool IsUnobstructed()
    {
        var gridManager = GridManager.instance;
        // Scans the eight voxels from minPos to minPos + (1, 1, 1). It stops at the first voxel
        // GridManager doesn't report empty under CheckProtected.
        Vector3Int portRange = minPos;
        for (int x = 0; x < 2; x++)
        {
            portRange.x = minPos.x + x;
            for (int y = 0; y < 2; y++)
            {
                portRange.y = minPos.y + y;
                for (int z = 0; z < 2; z++)
                {
                    portRange.z = minPos.z + z;
                    if (!gridManager.CheckEmptySpaceAt(portRange, GridManager.CheckOptions.CheckProtected))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    #endregion VALIDATION
    
    #region GETTERS

    public Vector3 GetCableAttachPoint()
    {
        return (Vector3)cableAttachPos;
    }

    /// <summary>
    /// Same mapping as the message struct: one unit out from the attach point, with unknown
    /// rotations giving forward.
    /// </summary>
    public Vector3 GetControlPoint()
    {
        if (rotation == 0)
        {
            return GetCableAttachPoint() + Vector3.forward;
        }
        if (rotation == 90)
        {
            return GetCableAttachPoint() + Vector3.right;
        }
        if (rotation == 180)
        {
            return GetCableAttachPoint() + Vector3.back;
        }
        if (rotation == 270)
        {
            return GetCableAttachPoint() + Vector3.left;
        }
        return GetCableAttachPoint() + Vector3.forward;
    }

    #endregion GETTERS
}


[Serializable]
public struct AxlePortConnection
{
    public AxlePortStatus status;
    public GenericMachineInstanceRef conn;
    public int rotation;
    public Vector3Int pos;
    /// <summary>
    /// ClearConn resets this to 0; ConnectTo leaves it unchanged.
    /// </summary>
    public int extensionAmount;
    public const int MAX_EXTENSION = 3;

    public void SetFrom(PortInfo port, in Vector3Int minPos, in Vector3Int baseDims, int rot)
    {
        this.rotation = (rot + port.GetRotation(in baseDims)) % 360;
        pos = minPos + port.GetOffset(rot, in baseDims);
    }

    /// <summary>
    /// Like PortConnection.ClearConn, but also resets the extension.
    /// </summary>
    public void ClearConn(uint instanceId)
    {
        if (status != AxlePortStatus.Closed && conn.instanceId == instanceId)
        {
            conn = GenericMachineInstanceRef.INVALID_REFERENCE;
            status = AxlePortStatus.Closed;
            extensionAmount = 0;
        }
    }

    public void ConnectTo(GenericMachineInstanceRef conn)
    {
        this.status = AxlePortStatus.Connected;
        this.conn = conn;
    }

}
