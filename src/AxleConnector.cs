/*
 * Links water wheels and power generators through their axle ports into shared groups and totals
 * the torque of each group. Each machine's connector keeps one ConnectionInfo slot per axle port.
 * RefreshConnections, usually run from SimUpdate once needRefreshConnections is set, scans outward
 * from each port for a machine whose port faces back, then links both sides in the grid data and
 * in both connectors. Any link change rebuilds connectionGroup by walking the chain of connected
 * ports from this machine. Every machine in the chain then receives its own copy of the summed
 * torque and ratio.
 */
using System.Collections.Generic;
using UnityEngine;

public class AxleConnector
{
    /// <summary>
    /// Resolves by reference through MachineManager on each access, so writes through it reach
    /// whatever storage GetGridInfo returns by reference, not a local copy.
    /// </summary>
    public ref GridInfo gridInfo { get => ref MachineManager.instance.GetGridInfo(genericInstRef); }
    public GenericMachineInstanceRef genericInstRef;
    public bool hasRegisteredConnections;
    /// <summary>
    /// One slot per axle port, indexed like gridInfo.axlePorts. ClearConnections and
    /// RefreshConnections always touch slots 0 and 1, so at least two slots are expected. The array
    /// is not allocated in this class.
    /// </summary>
    public ConnectionInfo[] connections;
    public bool needRefreshConnections;
    /// <summary>
    /// Number of cells CheckConnectionState scans outward from each port. With zero the scan loop
    /// never runs, so any existing link on that slot is dropped.
    /// </summary>
    public int maxAxleExtensionAmount;
    /// <summary>
    /// Torque totals for the whole chain this machine belongs to. UpdateConnectionGroup rebuilds it
    /// and hands a separate clone to every member.
    /// </summary>
    public ConnectionGroup connectionGroup;

    public void SimUpdate()
    {
        // The flag lets other code request a rescan, which then runs here on the next simulation
        // update.
        if (needRefreshConnections)
        {
            RefreshConnections();
        }
    }

    public AxleConnector(GenericMachineInstanceRef machineA)
    {
        genericInstRef = machineA;
    }

    public void ClearConnections()
    {
        // Before registration there is nothing to undo, and the slots may not be set up yet.
        if (!hasRegisteredConnections)
        {
            return;
        }

        // Resetting a slot through UpdatePortReference also clears the partner's grid port and the
        // partner's own slot, so both sides forget the link.
        UpdatePortReference(GenericMachineInstanceRef.INVALID_REFERENCE, -1, ref connections[0]);
        UpdatePortReference(GenericMachineInstanceRef.INVALID_REFERENCE, -1, ref connections[1]);
        hasRegisteredConnections = false;
    }

    public void RegisterForConnections()
    {
        ClearConnections();
        for (int i = 0; i < gridInfo.axlePorts.Length; i++)
        {
            // The connection spot is the port cell stepped once in the direction
            // DirectionFromBounds gives for the machine's bounds. Scans in CheckConnectionState
            // start from this cell.
            connections[i].connectionSpot = gridInfo.axlePorts[i].pos + WELVEREL_Utils.DirectionFromBounds(gridInfo.axlePorts[i].pos, gridInfo.MinInt, gridInfo.MaxInt);
            connections[i].myPortIndex = i;
            connections[i].connectedMachinePortNumber = -1;
        }
        // Set before RefreshConnections so that call scans instead of re-entering
        // RegisterForConnections.
        hasRegisteredConnections = true;
        RefreshConnections();
    }

    /// <summary>
    /// Replaces the partner stored in one slot. The partner connector is called with performClear
    /// false, so its own teardown does not bounce back and clear this side again.
    /// </summary>
    void UpdatePortReference(GenericMachineInstanceRef newMachineRef, int newPortNum, ref ConnectionInfo conn, bool performClear = true)
    {
        // Same partner and same port means nothing changes. This also makes repeated resets of an
        // already empty slot return at once.
        if (conn.connectedMachineRef.instanceId == newMachineRef.instanceId && conn.connectedMachinePortNumber == newPortNum)
        {
            return;
        }

        //clear old connection
        if (!conn.connectedMachineRef.Equals(GenericMachineInstanceRef.INVALID_REFERENCE) && conn.connectedMachineRef.Verify())
        {
            ref var info = ref conn.connectedMachineRef.GetGridInfo();
            // The length check keeps the stored port index inside the partner's port array.
            if (info.axlePorts.Length > conn.connectedMachinePortNumber && performClear)
            {
                info.axlePorts[conn.connectedMachinePortNumber].ClearConn(genericInstRef.instanceId);
                // The partner's public overload with -1 resets its matching slot and, because the
                // port number is -1, rebuilds the partner's group as well.
                switch (conn.connectedMachineRef.typeIndex)
                {
                    case MachineTypeEnum.PowerGenerator:
                        conn.connectedMachineRef.Cast<PowerGeneratorInstance>().Get().axleConnector.UpdatePortReference(GenericMachineInstanceRef.INVALID_REFERENCE, -1, conn.connectedMachinePortNumber, false);
                        break;
                    case MachineTypeEnum.WaterWheel:
                        conn.connectedMachineRef.Cast<WaterWheelInstance>().Get().axleConnector.UpdatePortReference(GenericMachineInstanceRef.INVALID_REFERENCE, -1, conn.connectedMachinePortNumber, false);
                        break;
                }
                // This side's grid port is cleared last, after the partner no longer points here.
                gridInfo.axlePorts[conn.myPortIndex].ClearConn(conn.connectedMachineRef.instanceId);
            }
        }

        conn.connectedMachineRef = newMachineRef;
        conn.connectedMachinePortNumber = newPortNum;
    }
    public void UpdatePortReference(GenericMachineInstanceRef newMachineRef, int newPortNum, int myPortIndex, bool performClear = true)
    {
        UpdatePortReference(newMachineRef, newPortNum, ref connections[myPortIndex], performClear);
        // Only disconnects rebuild the group here. New links rebuild it in CheckConnectionState
        // once both sides are linked.
        if (newPortNum == -1)
        {
            UpdateConnectionGroup();
        }
    }

    public void RefreshConnections()
    {
        if (!hasRegisteredConnections)
        {
            // RegisterForConnections sets hasRegisteredConnections and then calls back into this
            // method, which performs the scan and clears the refresh flag.
            RegisterForConnections();
            return;
        }

        CheckConnectionState(ref connections[0]);
        CheckConnectionState(ref connections[1]);
        needRefreshConnections = false;
    }

    void CheckConnectionState(ref ConnectionInfo conn)
    {
        GridManager gridManager = GridManager.instance;
        int foundIndex = -1;
        bool wasMatch = false;
        // Step i = 0 checks the connection spot itself, and each later step moves one cell further
        // along the port's rotation, since RotateXZ turns the forward offset (0, i). A machine
        // that is neither the current partner nor a valid axle partner does not stop the scan.
        for (int i = 0; i < maxAxleExtensionAmount; i++)
        {
            int forwardX = 0;
            int forwardZ = i;
            WELVEREL_Utils.RotateXZ(gridInfo.axlePorts[conn.myPortIndex].rotation, ref forwardX, ref forwardZ);
            Vector3Int forwardDir = new Vector3Int(forwardX, 0, forwardZ);

            Vector3Int newConnectionSpot = conn.connectionSpot + forwardDir;

            GenericMachineInstanceRef foundMachine;
            // Reset on every step, so after the loop it is true only when the loop broke on the
            // current partner.
            wasMatch = false;
            if (gridManager.TryGetMachine(newConnectionSpot, out foundMachine))
            {
                wasMatch = (foundMachine.instanceId == conn.connectedMachineRef.instanceId);

                // A generator-to-generator link is kept only while crankConnectEnabled is on. With
                // the option off, such a link is not treated as a match.
                if (wasMatch && genericInstRef.typeIndex == MachineTypeEnum.PowerGenerator && foundMachine.typeIndex == MachineTypeEnum.PowerGenerator && !GameState.instance.crankConnectEnabled)
                {
                    wasMatch = false;
                }

                if (wasMatch)
                {
                    break;
                }

                bool foundMachineAxlePart = false;
                // A generator accepts a water wheel at any distance, or another generator only in
                // the adjacent cell (i == 0) with crankConnectEnabled. A water wheel accepts
                // either type at any distance. Any other type accepts nothing.
                switch (genericInstRef.typeIndex)
                {
                    case MachineTypeEnum.PowerGenerator:
                        foundMachineAxlePart = (foundMachine.typeIndex == MachineTypeEnum.PowerGenerator && i == 0 && GameState.instance.crankConnectEnabled) ||
                            foundMachine.typeIndex == MachineTypeEnum.WaterWheel;
                        break;
                    case MachineTypeEnum.WaterWheel:
                        foundMachineAxlePart = foundMachine.typeIndex == MachineTypeEnum.PowerGenerator ||
                            foundMachine.typeIndex == MachineTypeEnum.WaterWheel;
                        break;
                }
                if (foundMachineAxlePart)
                {
                    // The partner's port must face the opposite way. Rotation 90 needs 270, and
                    // 270 needs (270 + 180) % 360 = 90.
                    int desiredRot = (gridInfo.axlePorts[conn.myPortIndex].rotation + 180) % 360;
                    ref var matchedGridInfo = ref foundMachine.GetGridInfo();
                    foundIndex = matchedGridInfo.GetAxlePort(conn.connectionSpot, desiredRot);
                    if (foundIndex >= 0)
                    {
                        matchedGridInfo.axlePorts[foundIndex].ConnectTo(genericInstRef);
                        // Both ports record the same span. A partner found at i = 2 gives an
                        // extensionAmount of 3 on each side.
                        gridInfo.axlePorts[conn.myPortIndex].extensionAmount = (i + 1);
                        matchedGridInfo.axlePorts[foundIndex].extensionAmount = (i + 1);

                        switch (foundMachine.typeIndex)
                        {
                            case MachineTypeEnum.PowerGenerator:
                                // The partner connector records this machine in its slot
                                // foundIndex. Its newPortNum is not -1, so it does not rebuild its
                                // group at this point.
                                foundMachine.Get<PowerGeneratorInstance>().axleConnector.UpdatePortReference(genericInstRef, conn.myPortIndex, foundIndex);
                                break;
                            case MachineTypeEnum.WaterWheel:
                                foundMachine.Get<WaterWheelInstance>().axleConnector.UpdatePortReference(genericInstRef, conn.myPortIndex, foundIndex);
                                break;
                        }
                        gridInfo.axlePorts[conn.myPortIndex].ConnectTo(foundMachine);
                        // Linking this slot first clears any previous partner.
                        // UpdateConnectionGroup then pushes the new totals to every machine in the
                        // chain.
                        UpdatePortReference(foundMachine, foundIndex, ref conn);
                        UpdateConnectionGroup();
                        MachineManager.instance.MarkAxlesForRebuild();
                        break;
                    }
                }
            }
        }
        // With no kept link and no new one, the slot is reset, which also unlinks any old partner,
        // and the group is rebuilt.
        if (!wasMatch && foundIndex < 0)
        {
            UpdatePortReference(GenericMachineInstanceRef.INVALID_REFERENCE, -1, ref conn);
            UpdateConnectionGroup();
        }
    }

    public void UpdateConnectionGroup()
    {
        // Clear keeps the list object but empties it and resets the ratio to 1.
        connectionGroup.Clear();
        var originRef = genericInstRef;
        if (connectionGroup.connectedMachines == null)
        {
            connectionGroup.connectedMachines = new List<GenericMachineInstanceRef>();
        }
        // This machine is added first so that chain walks returning to it stop there.
        connectionGroup.connectedMachines.Add(originRef);

        switch (genericInstRef.typeIndex)
        {
            case MachineTypeEnum.PowerGenerator:
                connectionGroup.torqueDemand += ((genericInstRef.MyBuilderInfo as PowerGeneratorDefinition).runtimeSettings.torqueDemand);
                connectionGroup.numberOfPowerConverters++;
                break;
            case MachineTypeEnum.WaterWheel:
                connectionGroup.torqueProduction += ((genericInstRef.MyBuilderInfo as WaterWheelDefinition).runtimeSettings.torqueProduction);
                connectionGroup.numberOfWaterWheels++;
                break;
        }

        // The chain is walked from port 0 and from port 1 separately, so a machine in the middle
        // of a chain collects both sides.
        TraverseConnectionChain(originRef, 0);
        TraverseConnectionChain(originRef, 1);

        // The ratio is computed once from the full totals, before the copies are handed out.
        connectionGroup.UpdateConnectionsRatio();
        // Every member, this one included, gets its own clone with a fresh list, so a later Clear
        // on one connector does not empty another's list.
        for (int i = 0; i < connectionGroup.connectedMachines.Count; i++)
        {
            var machine = connectionGroup.connectedMachines[i];
            switch (machine.typeIndex)
            {
                case MachineTypeEnum.PowerGenerator:
                    machine.Get<PowerGeneratorInstance>().axleConnector.connectionGroup = connectionGroup.Clone();
                    break;
                case MachineTypeEnum.WaterWheel:
                    machine.Get<WaterWheelInstance>().axleConnector.connectionGroup = connectionGroup.Clone();
                    break;
            }
        }
    }

    /// <summary>
    /// Follows port links from machine until it reaches a machine already in the group or a
    /// reference that is not valid. Each newly reached machine behind a Connected port adds its
    /// torque and its count once.
    /// </summary>
    public void TraverseConnectionChain(GenericMachineInstanceRef machine, int portIndex)
    {
        var currentRef = machine;
        int currentIndex = portIndex;
        while (currentRef.IsValid())
        {
            ref var info = ref currentRef.GetGridInfo();
            var nextRef = info.axlePorts[currentIndex].conn;
            if (connectionGroup.connectedMachines.Contains(nextRef))
            {
                break;
            }
            else if (info.axlePorts[currentIndex].status == AxlePortStatus.Connected)
            {
                switch (nextRef.typeIndex)
                {
                    case MachineTypeEnum.PowerGenerator:
                        connectionGroup.torqueDemand += ((nextRef.MyBuilderInfo as PowerGeneratorDefinition).runtimeSettings.torqueDemand);
                        connectionGroup.numberOfPowerConverters++;
                        break;
                    case MachineTypeEnum.WaterWheel:
                        connectionGroup.torqueProduction += ((nextRef.MyBuilderInfo as WaterWheelDefinition).runtimeSettings.torqueProduction);
                        connectionGroup.numberOfWaterWheels++;
                        break;
                }

                connectionGroup.connectedMachines.Add(nextRef);
                // If the next machine's port with the same index points back, the walk continues
                // from its other port: arriving through port 0 moves on through port 1, and the
                // other way round. Otherwise the same index is kept.
                if (nextRef.MyGridInfo.axlePorts[currentIndex].conn.Equals(currentRef))
                {
                    currentIndex = currentIndex == 1 ? 0 : 1;
                }
            }

            currentRef = nextRef;
        }
    }

    /// <summary>
    /// Totals for one chain of linked axle machines. As a struct, plain assignment copies the
    /// fields but shares the list; Clone gives a separate list.
    /// </summary>
    public struct ConnectionGroup
    {
        public float torqueDemand;
        public float torqueProduction;
        public int numberOfPowerConverters;
        public int numberOfWaterWheels;
        public List<GenericMachineInstanceRef> connectedMachines;

        /// <summary>
        /// Production over demand, clamped to 0..1. It stays at 1 after Clear while nothing demands
        /// torque.
        /// </summary>
        public float connectionsRatio;

        public void Clear()
        {
            torqueProduction = 0;
            torqueDemand = 0;

            numberOfPowerConverters = 0;
            numberOfWaterWheels = 0;

            connectedMachines?.Clear();

            connectionsRatio = 1.0f;
        }

        public void UpdateConnectionsRatio()
        {
            // With no demand, the ratio keeps its current value. Production 30 and demand 60 gives
            // 0.5, while production 90 and demand 60 clamps to 1.
            if (torqueDemand > 0)
            {
                connectionsRatio = Mathf.Clamp01(torqueProduction / torqueDemand);
            }
        }

        public float GetEfficiencyMultiplier(float powerRatio)
        {
            // A zero powerRatio is logged and replaced by 1. The result is connectionsRatio times
            // powerRatio clamped to 0..1, so 0.5 and 1.5 give 0.75.
            if (powerRatio == 0.0f)
            {
                Debug.LogWarning("A power generator has a powerRatio set to 0. This is not allowed. Setting to 1.");
                powerRatio = 1.0f;
            }

            return Mathf.Clamp01(connectionsRatio * powerRatio);
        }

        public ConnectionGroup Clone()
        {
            var clone = new ConnectionGroup();
            clone.numberOfPowerConverters = numberOfPowerConverters;
            clone.numberOfWaterWheels = numberOfWaterWheels;
            clone.torqueProduction = torqueProduction;
            clone.torqueDemand = torqueDemand;
            // A new list, so the copy's membership changes independently of this group.
            clone.connectedMachines = new List<GenericMachineInstanceRef>();
            clone.connectedMachines.AddRange(connectedMachines);
            clone.connectionsRatio = connectionsRatio;
            return clone;
        }
    }

    public struct ConnectionInfo
    {
        public Vector3Int connectionSpot; //front of the axle
        public GenericMachineInstanceRef connectedMachineRef;
        /// <summary>
        /// -1 while the slot has no partner; otherwise the index of the partner's axle port.
        /// </summary>
        public int connectedMachinePortNumber;
        /// <summary>
        /// Index of this machine's own port in gridInfo.axlePorts, set once by
        /// RegisterForConnections.
        /// </summary>
        public int myPortIndex;
    }
}
