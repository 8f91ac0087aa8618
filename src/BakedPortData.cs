/// <summary>
/// One port of a machine, baked from its prefab (an element of BakedMachineData.portData).
/// </summary>
[System.Serializable]
public struct BakedPortData
{
}
