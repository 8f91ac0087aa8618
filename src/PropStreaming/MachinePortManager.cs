/*
 * Keeps pooled port records for streamed machines and turns them into GPU-instanced draws of
 * inserter, high-voltage and axle port meshes. Each port type has a pool list whose first
 * usedPorts entries are live, and each machine instance, keyed per machine type by the hash of its
 * instance reference, holds the ports it took from those pools. UpdateMachinePorts claims ports
 * the first time an instance is seen, copies each port's status from the grid and caches its
 * transform. DrawMachinePortGPUIs later appends the live ports' transforms to the mesh group
 * picked by type and status. Release takes two steps: PrepClearMachinePorts marks instances,
 * updates in between unmark the ones still streamed, and ClearMachinePorts swaps the rest out of
 * the live range.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

namespace PropStreaming {
    /// <summary>
    /// Manages machine input and output ports, as well as an additional one used for axles.
    /// </summary>
    public class MachinePortManager {
        /// <summary>
        /// One pooled port; typeIndex and portIndex locate it in allPorts, and status selects a
        /// column of gpuiTypeStatusMatrix.
        /// </summary>
        public class Port {
            /// <summary>
            /// Set on an instance's first port by PrepClearMachinePorts and reset by
            /// UpdateMachinePorts; ClearMachinePorts releases the instance only while it is still
            /// set.
            /// </summary>
            public bool shouldClear;
            public int typeIndex;
            /// <summary>
            /// Must equal this port's current position in allPorts[typeIndex]; every swap in
            /// ClearMachinePorts rewrites it.
            /// </summary>
            public int portIndex;
            /// <summary>
            /// -1 hides the port; otherwise it is copied from the grid port status for inserter,
            /// high-voltage and axle ports.
            /// </summary>
            public int status;
            /// <summary>
            /// Filled only for axle ports and used only to stretch the extension mesh.
            /// </summary>
            public int extensionAmount;
            /// <summary>
            /// Stays at the streaming default position until the first transform update.
            /// </summary>
            public Vector3 cachedPosition = FactorySimManager.STREAMING_DEFAULT_POSITION;
            public Quaternion cachedRotation;
            public Vector3 cachedScale;
        }

        /// <summary>
        /// Initial pool size per port type, indexed by the PortType value; setup reads it for every
        /// type, so it needs at least PortType.NumTypes entries.
        /// </summary>
        private static readonly int[] PORT_TYPE_INITIAL_COUNTS = {0, 512, 0, 256, 256};
        /// <summary>
        /// Live port count per type; the live ports are always the first usedPorts[type] entries of
        /// allPorts[type].
        /// </summary>
        private static int[] usedPorts = new int[(int) PortType.NumTypes];
        /// <summary>
        /// Per-type pools; entries past usedPorts are free and are reused before new ones are
        /// allocated.
        /// </summary>
        private static List<Port>[] allPorts = new List<Port>[(int) PortType.NumTypes];
        /// <summary>
        /// Per machine type, maps an instance reference hash to the ports it owns, in the same
        /// order as its baked port data.
        /// </summary>
        private static Dictionary<int, List<Port>>[] instanceHashToPorts = new Dictionary<int, List<Port>>[(int) MachineTypeEnum.NUMBER_OF_TYPES];

        /// <summary>
        /// Collects keys during ClearMachinePorts, since a Dictionary cannot be changed while it is
        /// being enumerated.
        /// </summary>
        private static List<int> tempInstancesToRemove = new List<int>();
        /// <summary>
        /// Rows are port types, columns are port statuses, and values are GPUI mesh group ids or -1
        /// for nothing to draw.
        /// </summary>
        private static int[,] gpuiTypeStatusMatrix;

        private const int PORT_HIDDEN = -1;
        private const int INVALID_GPUI = -1;
        /// <summary>
        /// Pool growth step used when a type has no free ports left.
        /// </summary>
        private const int PORT_ALLOCATION_AMOUNT = 64;


        /// <summary>
        /// An axle with status 1 and a positive extension is scaled by these factors; axles whose
        /// Euler y reaches AXLE_MAX_DIRECTION are hidden.
        /// </summary>
        private const float AXLE_PORT_SCALE = 1.5f;
        private const float AXLE_EXTENSION_SCALE = 1.8f;
        private const float AXLE_MAX_DIRECTION = 95;

        private static bool setup = false;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SetupIfNeeded() {
            // Runs once until Shutdown clears the flag; PrepClearMachinePorts, ClearMachinePorts
            // and UpdateMachinePorts call it before touching any state.
            if (setup) {
                return;
            }

            setup = true;
            for (int i = 0, iLen = (int) MachineTypeEnum.NUMBER_OF_TYPES; i < iLen; i++) {
                instanceHashToPorts[i] = new Dictionary<int, List<Port>>();
            }

            {
                // Resets live counts and fills each pool with its initial number of empty ports.
                int len = (int) PortType.NumTypes;
                for (int i = 0; i < len; i++) {
                    int count = PORT_TYPE_INITIAL_COUNTS[i];
                    usedPorts[i] = 0;
                    allPorts[i] = new List<Port>(count);
                    for (int j = 0; j < count; j++) {
                        allPorts[i].Add(new Port());
                    }
                }
            }

            // Resolves the GPUI group id of each port prefab's mesh, so GameDefines and
            // GPUI_Manager instances must exist at first use.
            InserterPortVisuals inserterData = GameDefines.instance.inserterPortPrefab.GetComponent<InserterPortVisuals>();
            int inserterInputGpuiId = GPUI_Manager.instance.GetGroupIdForPrototype(inserterData.inputGpui.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.InserterPorts);
            int inserterOutputGpuiId = GPUI_Manager.instance.GetGroupIdForPrototype(inserterData.outputGpui.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.InserterPorts);
            int inserterHiddenGpuiId = GPUI_Manager.instance.GetGroupIdForPrototype(inserterData.closedGpui.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.InserterPorts);

            AxlePortVisuals axleData = GameDefines.instance.axlePortPrefab.GetComponent<AxlePortVisuals>();
            int axleGpui = GPUI_Manager.instance.GetGroupIdForPrototype(axleData.portGpui.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.AxlePorts);
            int axleExtenstionGpui = GPUI_Manager.instance.GetGroupIdForPrototype(axleData.extensionConnectorGpuis[0].prefab.prefabPrototype, GPUI_Manager.ClearBufferType.AxlePorts);

            HvcPortVisuals hvcPortData = GameDefines.instance.highVoltageCablePortPrefab.GetComponent<HvcPortVisuals>();
            int hvcGpuiId = GPUI_Manager.instance.GetGroupIdForPrototype(hvcPortData.gpui.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.HvcPorts);
            // Row 1 holds inserter statuses 0 closed, 1 input and 2 output; row 3 gives
            // high-voltage statuses 0 and 1 one shared mesh; row 4 holds the axle port and
            // extension connector; column 3 draws nothing for any type.
            gpuiTypeStatusMatrix = new[,] {
                {-1, -1, -1, -1},
                {inserterHiddenGpuiId, inserterInputGpuiId, inserterOutputGpuiId, -1},
                {-1, -1, -1, -1},
                {hvcGpuiId, hvcGpuiId, -1, -1},
                {axleGpui, axleExtenstionGpui, -1, -1}
            };
        }

        /// <summary>
        /// Drops every pooled port and instance mapping; usedPorts is zeroed on the next setup,
        /// which rebuilds the pools from the initial counts.
        /// </summary>
        public static void Shutdown() {
            if (!setup) {
                return;
            }

            int len = (int) PortType.NumTypes;
            for (int i = 0; i < len; i++) {
                int pLen = allPorts[i].Count;
                for (int j = 0; j < pLen; j++) {
                    allPorts[i][j] = null;
                }

                allPorts[i].Clear();
            }

            int iLen = (int) MachineTypeEnum.NUMBER_OF_TYPES;
            for (int i = 0; i < iLen; i++) {
                instanceHashToPorts[i].Clear();
            }

            // Clearing the flag makes the next SetupIfNeeded re-resolve the GPUI ids, and makes
            // DrawMachinePortGPUIs draw nothing until then.
            setup = false;
        }

        /// <summary>
        /// Marks the ports of every instance whose first port is of one of the given types to be cleared
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void PrepClearMachinePorts(GPUI_Manager.MachineGpuiUpdateType clearMode, MachineTypeEnum machineType, HashSet<PortType> types) {
            // Only static-mesh updates release ports; other update modes leave every instance in
            // place.
            if ((clearMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) == 0) {
                return;
            }

            SetupIfNeeded();
            int machineTypeAsInt = (int) machineType;
            foreach (var kvp in instanceHashToPorts[machineTypeAsInt]) {
                // An instance is judged by its first port's type alone, and only that port carries
                // the mark read later.
                if (types.Contains((PortType) kvp.Value[0].typeIndex)) {
                    kvp.Value[0].shouldClear = true;
                }
            }
        }

        /// <summary>
        /// Clears all `Ports` where the first element has `shouldClear` set to true
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ClearMachinePorts(GPUI_Manager.MachineGpuiUpdateType clearMode, MachineTypeEnum machineType) {
            // Meant to follow PrepClearMachinePorts; a mark still set here means the instance was
            // not updated in between.
            if ((clearMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) == 0) {
                return;
            }

            SetupIfNeeded();
            int machineTypeAsInt = (int) machineType;
            foreach (var kvp in instanceHashToPorts[machineTypeAsInt]) {
                // A null port list counts as empty and is skipped.
                int count = kvp.Value?.Count ?? 0;
                if (count > 0 && kvp.Value[0].shouldClear) {
                    for (int i = 0; i < count; i++) {
                        Port item = kvp.Value[i];
                        int itemType = item.typeIndex;
                        int itemIndex = item.portIndex;
                        // Swap-remove: with 5 live ports and this one at index 1, the port at 4
                        // moves to 1, this one moves to 4, and the live count drops to 4, so the
                        // live range stays contiguous for drawing.
                        int lastItemIndex = usedPorts[itemType] - 1;
                        // copy last in use item to all ports on the current position
                        allPorts[itemType][itemIndex] = allPorts[itemType][lastItemIndex];
                        allPorts[itemType][itemIndex].portIndex = itemIndex; // update index.
                        // move current item to last in use item
                        allPorts[itemType][lastItemIndex] = item;
                        allPorts[itemType][lastItemIndex].portIndex = lastItemIndex; // update index

                        // Resetting status and transform leaves no stale values in the free part
                        // of the pool.
                        item.status = PORT_HIDDEN;
                        item.cachedPosition = FactorySimManager.STREAMING_DEFAULT_POSITION;
                        item.cachedRotation = Quaternion.identity;
                        item.cachedScale = Vector3.one; // probably not needed, since it will get overridden

                        usedPorts[itemType] = lastItemIndex;
                    }

                    // The instance loses its entry; if it streams back in, UpdateMachinePorts
                    // treats it as new and claims fresh ports.
                    tempInstancesToRemove.Add(kvp.Key);
                }
            }

            // remove ports from cache. it will get re-added if it comes back
            int toRem = tempInstancesToRemove.Count;
            for (int i = 0; i < toRem; i++) {
                instanceHashToPorts[machineTypeAsInt].Remove(tempInstancesToRemove[i]);
            }

            tempInstancesToRemove.Clear();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AllocateAdditionalPorts(PortType portType) {
            // Adds 64 free ports to the pool; the caller checks the free count first.
            int portTypeAsInt = (int) portType;
            for (int i = 0; i < PORT_ALLOCATION_AMOUNT; i++) {
                allPorts[portTypeAsInt].Add(new Port());
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UpdateMachinePorts<MachType, MachDef>(
            GPUI_Manager.MachineGpuiUpdateType updateMode,
            MachineTypeEnum machineType,
            in GenericMachineInstanceRef instRef,
            BuilderInfo builderInfo,
            Span<Matrix4x4> worldMatrices,
            ref StreamedMachineData<MachType, MachDef> visData,
            ref GridInfo gridInfo,
            HashSet<PortType> portTypesToUpdate,
            PortTypesUpdate isFullUpdate
        )
            where MachType : struct, IMachineInstance<MachType, MachDef>, IMachineInstance<MachType>
            where MachDef : MachineDefinition<MachType, MachDef> {
            SetupIfNeeded();
            // Machines with no baked port data own no ports and get no dictionary entry.
            if (!builderInfo.bakedData.hasPortData) {
                return;
            }

            int machineTypeAsInt = (int) machineType;

            bool updateStaticMeshes = (updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) != 0;
            ref var portData = ref builderInfo.bakedData.portData;
            int portDataLen = portData.Length;
            // The instance is keyed by this hash within its machine type.
            int hash = instRef.GetHashCode();
            bool newlyInserted = false;
            List<Port> tempPorts = null;
            // First sighting: create the port list and size the instance's own port slots to match
            // the baked data.
            if (!instanceHashToPorts[machineTypeAsInt].ContainsKey(hash)) {
                tempPorts = new List<Port>(portDataLen);
                instanceHashToPorts[machineTypeAsInt][hash] = tempPorts;
                visData.commonData.InitPorts(portDataLen);
                newlyInserted = true;
            } else {
                tempPorts = instanceHashToPorts[machineTypeAsInt][hash];
            }

            for (int i = 0; i < portDataLen; i++) {
                int portType = (int) portData[i].portType;
                int subTypeIdx = portData[i].indexAmongSubType;

                Port currentPort = null;

                // inserting new port
                if (newlyInserted) {
                    // Takes the first free port of this type, growing the pool when every entry is
                    // live.
                    int nextPortIndex = usedPorts[portType];
                    if (nextPortIndex >= allPorts[portType].Count) {
                        AllocateAdditionalPorts(portData[i].portType);
                    }

                    usedPorts[portType]++;

                    currentPort = allPorts[portType][nextPortIndex];
                    tempPorts.Add(currentPort);

                    // Status 0 is a placeholder; the grid status is copied below when available.
                    currentPort.status = 0; // hidden by default, it will get updated bellow anyway
                    currentPort.typeIndex = portType;
                    currentPort.portIndex = nextPortIndex;
                    visData.commonData.FulfillPort(i, currentPort);
                }
                // updating instance already present in the index
                else {
                    // Known instance: ports are matched by position, so the baked port order must
                    // stay the same between calls.
                    currentPort = tempPorts[i];
                }

                // Don't update port if we're doing specific types and it doesn't match, or we're not doing static meshes for this machine
                bool doUpdateThisItem = isFullUpdate != PortTypesUpdate.Partial || portTypesToUpdate.Contains((PortType) portType);
                // Unmarks the instance so a pending ClearMachinePorts keeps it.
                currentPort.shouldClear = false;


                // update port status
                if (portData[i].portType == PortType.Inserter) {
                    if (gridInfo.inserterPorts != null && gridInfo.inserterPorts.Length > subTypeIdx) {
                        currentPort.status = (int) gridInfo.inserterPorts[subTypeIdx].status;
                    }
                    else {
                        currentPort.status = INVALID_GPUI;
                    }
                }
                else if (portData[i].portType == PortType.HighVoltage) {
                    if (gridInfo.hvcPorts != null && gridInfo.hvcPorts.Length > subTypeIdx) {
                        currentPort.status = (int) gridInfo.hvcPorts[subTypeIdx].status;
                    }
                    else {
                        currentPort.status = INVALID_GPUI;
                    }
                }
                else if (portData[i].portType == PortType.Axle) {
                    if (gridInfo.axlePorts != null && gridInfo.axlePorts.Length > subTypeIdx) {
                        currentPort.status = (int) gridInfo.axlePorts[subTypeIdx].status;
                        currentPort.extensionAmount = gridInfo.axlePorts[subTypeIdx].extensionAmount;
                    }
                    else {
                        currentPort.status = INVALID_GPUI;
                    }
                }

                // The -1 check must come before the matrix lookup, since -1 is not a valid column;
                // a status whose cell is -1 keeps its old cached transform.
                if (doUpdateThisItem && updateStaticMeshes && currentPort.status != INVALID_GPUI && gpuiTypeStatusMatrix[portType, currentPort.status] != INVALID_GPUI) {
                    Matrix4x4 mat = worldMatrices[portData[i].matrixIndex];
                    // The port transform is the machine's world matrix for this part times the
                    // port's baked local offset.
                    mat *= portData[i].offsetMat;
                    currentPort.cachedScale = WELVEREL_Utils.GetScaleFromMatrix(in mat);
                    currentPort.cachedRotation = mat.rotation;
                    currentPort.cachedPosition = WELVEREL_Utils.GetPositionFast(mat);

                    if (portData[i].portType == PortType.Axle) {
                        // Axles turned to AXLE_MAX_DIRECTION degrees or more around y are hidden
                        // after their transform is cached.
                        if (currentPort.cachedRotation.eulerAngles.y >= AXLE_MAX_DIRECTION) {
                            currentPort.status = -1;
                        }
                        else if (currentPort.status == 1 && currentPort.extensionAmount > 0) {
                            float extensionAmount = currentPort.extensionAmount;
                            // Only x stretches with the extension: a base scale of 1 and
                            // extensionAmount 2 give x = 1 × 1.8 × 2 = 3.6, while y and z become
                            // 1.5.
                            currentPort.cachedScale = new Vector3(
                                currentPort.cachedScale.x * AXLE_EXTENSION_SCALE * extensionAmount,
                                currentPort.cachedScale.y * AXLE_PORT_SCALE,
                                currentPort.cachedScale.z * AXLE_PORT_SCALE);
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Appends one world matrix per live port of the given type to the GPUI mesh group chosen
        /// by its status; only the first usedPorts entries are read, which the swap-remove keeps
        /// equal to the live ports.
        /// </summary>
        public static void DrawMachinePortGPUIs(PortType portType) {
            if (!setup) {
                return;
            }

            // Row 0 of the matrix is all -1, so the default type is skipped early, as is the
            // NumTypes count marker.
            if (portType == default(PortType) || portType == PortType.NumTypes) {
                return;
            }

            int portTypeAsInt = (int) portType;
            if (portTypeAsInt >= usedPorts.Length || portTypeAsInt >= allPorts.Length) {
                return;
            }

            int count = usedPorts[portTypeAsInt];
            var allMeshDatas = GPUI_Manager.instance.allMeshDatas;
            for (int i = 0; i < count; i++) {
                if (i >= allPorts[portTypeAsInt].Count) {
                    continue;
                }

                Port p = allPorts[portTypeAsInt][i];
                // Guards the status column; a status of -1 passes this check and is handled next.
                if (portTypeAsInt >= gpuiTypeStatusMatrix.GetLength(0) || p.status >= gpuiTypeStatusMatrix.GetLength(1)) {
                    continue;
                }

                // Example: an inserter port with status 2 draws with the output mesh group from
                // row 1, column 2.
                int gpuiIndex = p.status == INVALID_GPUI ? INVALID_GPUI : gpuiTypeStatusMatrix[portTypeAsInt, p.status];
                if (gpuiIndex == INVALID_GPUI || gpuiIndex >= allMeshDatas.Count) {
                    continue;
                }
                // The matrix is rebuilt from the position, rotation and scale cached by
                // UpdateMachinePorts.
                var mat = WELVEREL_Utils.GetTRSMatrixOptimized(in p.cachedPosition, in p.cachedRotation, in p.cachedScale);
                allMeshDatas[gpuiIndex].AppendWorldMatrix(mat);
            }
        }
    }
}
