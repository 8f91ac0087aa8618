/// <summary>
/// One port visual of a machine, baked from its prefab: the transform it follows.
/// </summary>
[System.Serializable]
public struct BakedPortData
{
	public int matrixIndex;
}
