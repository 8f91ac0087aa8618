/// <summary>
/// One audio source of a machine, baked from its prefab: the transform it follows.
/// </summary>
[System.Serializable]
public struct BakedAudioData
{
	public int matrixIndex;
}
