/*
 * Planter prefab visuals; plantMeshMatrixIndices lists, per plant slot in order, the matrix index
 * PlanterMachineList draws that slot's plant at.
 */
using System.Collections.Generic;
using PropStreaming;
using UnityEngine;

public class PlanterVisuals : MachineVisuals<PlanterInstance, PlanterDefinition> {    
    [Space(10)]
    public List<Transform> growingPlantFXParents = new List<Transform>();
        
    public List<int> plantMeshMatrixIndices = new List<int>();
    public List<int> plantMeshDynamicMatrixIndices = new List<int>();
}
