using UnityEngine;

/// <summary>
/// A Serializable Struct representing a source that emits FMODAudio and whether or not the source has an audio playing that
/// must be stopped when the machine shuts down
/// </summary>
[System.Serializable]
public struct MachineFMODSource
{
    /// <summary>
    /// Serializable, so both fields are saved with the owning Unity object.
    /// </summary>
    public FMODAudioSource fmod;
    public bool isOneShot;
}
