using UnityEngine;

/// <summary>
/// One port of a machine, baked from its prefab (an element of BakedMachineData.portData): its
/// kind, its place among the machine's ports of that kind (the index into the grid's inserter,
/// high-voltage or axle ports), the baked matrix it follows and its offset in that matrix's space.
/// </summary>
[System.Serializable]
public struct BakedPortData
{
    public PortType portType;
    public int indexAmongSubType;
    public int matrixIndex;
    public Matrix4x4 offsetMat;
}
