/// <summary>
/// One audio source of a machine, baked from its prefab (an element of BakedMachineData.audioData).
/// </summary>
[System.Serializable]
public struct BakedAudioData
{
}
