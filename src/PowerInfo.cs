/*
 * Holds the power state of one machine as a struct that is changed in place. Init fills it from a
 * BuilderInfo. MarkForPowerNetworkRefresh sets a flag, and RefreshPowerNetwork clears it while it
 * picks a neighbouring conduit and moves the machine's reference between the powered-object lists
 * of PowerNetwork. A pending spike request follows the machine through network changes via
 * OnNetworkChange. The two usage updaters set the warning that isPowered reports.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct PowerInfo
{
    /// <summary>
    /// Satisfaction below this value raises the power warning: 0.2 warns, 0.25 does not.
    /// </summary>
    public const float POWER_SATISFACTION_THRESHOLD = 0.25f;

    public bool isPowered { get { return !showPowerWarning; } }

    public bool usesPowerSystem;
    public int maxPowerConsumption;
    public bool isGenerator;
    public bool isAllOrNothing;
    public bool showPowerWarning;
    public float powerSatisfaction;
    public int powerNetwork;
    public int hvNetwork;
    public int connectedConduit;
    public int curPowerConsumption;
    public bool shouldRefreshPowerNetwork;
    public bool hasPowerConnection;

    public float spikeRequest;
    public int spikeTick;

    public void Init(BuilderInfo info) {
        this.usesPowerSystem = info.runtimePowerSettings.isPowered;
        this.maxPowerConsumption = info.runtimePowerSettings.GetPowerConsumption();
        this.isGenerator = false;
        this.isAllOrNothing = false;
        // isGenerator was just set to false, so satisfaction starts at 1 only for machines outside
        // the power system and at 0 for all others.
        this.powerSatisfaction = (this.isGenerator || !usesPowerSystem) ? 1.0f : 0.0f;
        this.curPowerConsumption = 0;
        this.shouldRefreshPowerNetwork = this.usesPowerSystem;
        this.hasPowerConnection = false;
        this.showPowerWarning = false;
        this.spikeRequest = 0.0f;
        // -1 marks each of these three links as absent.
        this.powerNetwork = -1;
        this.hvNetwork = -1;
        this.connectedConduit = -1;
    }

    /// <summary>
    /// Copies each field one by one, including spikeTick, which Init leaves untouched.
    /// </summary>
    public void CopyFrom(in PowerInfo info) {
        this.usesPowerSystem = info.usesPowerSystem;
        this.maxPowerConsumption = info.maxPowerConsumption;
        this.isGenerator = info.isGenerator;
        this.isAllOrNothing = info.isAllOrNothing;
        this.powerSatisfaction = info.powerSatisfaction;
        this.curPowerConsumption = info.curPowerConsumption;
        this.shouldRefreshPowerNetwork = info.shouldRefreshPowerNetwork;
        this.hasPowerConnection = info.hasPowerConnection;
        this.showPowerWarning = info.showPowerWarning;
        this.powerNetwork = info.powerNetwork;
        this.hvNetwork = info.hvNetwork;
        this.connectedConduit = info.connectedConduit;
        this.spikeRequest = info.spikeRequest;
        this.spikeTick = info.spikeTick;
    }

    /// <summary>
    /// Among the neighbours, a conduit qualifies if it can be a power conduit, is known to
    /// PowerState, sits on a network and lists objRef among its connected machines. Of those, the
    /// one with the lowest instance id wins, and that lowest id is what "closest" means here.
    /// Example: qualifying conduits with ids 12 and 7 give 7. If none qualifies, connectedConduit
    /// and the target network both become -1.
    /// </summary>
    public void RefreshPowerNetwork(List<GenericMachineInstanceRef> neighbors, GenericMachineInstanceRef objRef) {
        this.shouldRefreshPowerNetwork = false;
        int newPowerConduit = -1; //Closest power conduit
        uint closestPowerConduitInstanceId = uint.MaxValue; //Closest power conduit instance id
        int newNetwork = -1;

        PowerState powerState = PowerState.instance;

        for (int i = 0; i < neighbors.Count; i++) {
            GenericMachineInstanceRef mach = neighbors[i];
            MachineTypeEnum machType = mach.typeIndex;

            if (!PowerState.CanTypeBePowerConduit(in machType)) 
            {
                continue;
            }

            //Look for the closest powerConduit
            int nodeIndex = powerState.LookupPowerConduit(in mach);

            // Skipping ids that are not below the current best keeps the lowest id. It also avoids
            // scanning the connected-machine list of a conduit that could not win.
            if (nodeIndex < 0 || mach._instanceId >= closestPowerConduitInstanceId) {
                continue;
            }
            ref PowerConduitNode powerConduit = ref powerState.allConduits[nodeIndex];
            int networkIndex = powerConduit.powerNetwork;

            bool conduitConnectedToObj = false;

            if (networkIndex >= 0) {
                for (int j = 0; j < powerConduit.connectedMachines.Count; j++) {
                    if (powerConduit.connectedMachines[j].Equals(objRef)) {
                        conduitConnectedToObj = true;
                        break;
                    }
                }
            }

            if (!conduitConnectedToObj) {
                continue;
            }

            closestPowerConduitInstanceId = mach._instanceId;
            newPowerConduit = nodeIndex;
            newNetwork = networkIndex;
        }
        // The conduit index is stored even when the network stays the same. The networks below are
        // only touched when it changes.
        this.connectedConduit = newPowerConduit;

        //Remove from old network/add to new
        if (newNetwork != this.powerNetwork) 
        {
            if (this.powerNetwork >= 0) 
            {
                PowerNetwork oldNetwork = PowerNetwork.GetNetwork(this.powerNetwork);
                if (oldNetwork != null) 
                {
                    oldNetwork.myPoweredObjects.Remove(objRef);
                }
            }
            // This is called before powerNetwork is overwritten, so it still gets the old network
            // as prev and can move any spike reference.
            OnNetworkChange(this.powerNetwork, newNetwork, in objRef);

            if (newNetwork >= 0) {                
                PowerNetwork network = PowerNetwork.GetNetwork(newNetwork);

                if (network != null) 
                {
                    network.myPoweredObjects.Add(objRef);
                }
                // The new index is stored even if GetNetwork returned null. hasPowerConnection
                // only changes when the network changes.
                this.powerNetwork = newNetwork;
                this.hasPowerConnection = true;
                return;
            }
            this.powerNetwork = -1;
            this.hasPowerConnection = false;
        }
    }

    /// <summary>
    /// Amounts of zero or less are ignored. The amount and the current tick are stored even when
    /// the machine has no network, so OnNetworkChange can register them once it joins one.
    /// </summary>
    public void InitiateSpikeRequest(in GenericMachineInstanceRef myRef, float spikeAmount) {
        if (spikeAmount <= 0) {
            return;
        }
        this.spikeRequest = spikeAmount;
        this.spikeTick = MachineManager.instance.curTick;

        if (this.powerNetwork >= 0) 
        {
            PowerNetwork network = PowerNetwork.GetNetwork(this.powerNetwork);
            // GetNetwork's result is null checked, as in OnNetworkChange.
            if (network != null) {
                network.AddSpikeReference(in myRef, spikeRequest, spikeTick);
            }
        }
    }

    public void OnNetworkChange(int prevNetwork, int newNetwork, in GenericMachineInstanceRef myRef) {
        // Only a pending spike is moved. It is removed from the old network by instance id and
        // added to the new one with its original tick.
        if (spikeRequest > 0) {
            if (prevNetwork >= 0) {
                PowerNetwork pn = PowerNetwork.GetNetwork(prevNetwork);
                if (pn != null) {
                    pn.RemoveSpikeReference(myRef.instanceId);
                }
            }
            if (newNetwork >= 0) {
                PowerNetwork pn = PowerNetwork.GetNetwork(newNetwork);
                if (pn != null) {
                    pn.AddSpikeReference(in myRef, spikeRequest, spikeTick);
                }
            }
        }
    }

    public void RefreshPowerNetwork<T> (List<GenericMachineInstanceRef> neighbors, MachineInstanceRef<T> objRef) where T : struct, IMachineInstance<T>
    {
        this.RefreshPowerNetwork(neighbors, objRef.AsGeneric());
    }

    /// <summary>
    /// For machines that are simply on or off: they draw the full maximum while on and nothing
    /// while off. An off-network machine has its satisfaction reset to 0 after the warning, which
    /// its negative network has already set. Machines outside the power system are left unchanged.
    /// </summary>
    public void UpdateSimplePowerUsage(bool isOn) {
        if (this.usesPowerSystem) {
            this.showPowerWarning = this.powerNetwork < 0 || this.powerSatisfaction < POWER_SATISFACTION_THRESHOLD;
            this.curPowerConsumption = isOn ? this.maxPowerConsumption : 0;
            if (this.powerNetwork < 0) {
                this.powerSatisfaction = 0.0f;
            }
        }
    }

    /// <summary>
    /// Uses the same warning rule, but the caller supplies the consumption and satisfaction is left
    /// as it is.
    /// </summary>
    public void UpdatePowerUsage(int totalPowerUsage) {
        if (this.usesPowerSystem) {
            this.showPowerWarning = this.powerNetwork < 0 || this.powerSatisfaction < POWER_SATISFACTION_THRESHOLD;
            this.curPowerConsumption = totalPowerUsage;
        }
    }

    /// <summary>
    /// Only sets the flag that RefreshPowerNetwork clears; nothing here performs the refresh.
    /// </summary>
    public void MarkForPowerNetworkRefresh()
    {
        this.shouldRefreshPowerNetwork = true;
    }
}
