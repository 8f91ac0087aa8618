/*
 * Asset pairing an audio clip with the name shown in queue log messages.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Song_", menuName = "DJ/Song")]
public class Song : UniqueIdScriptableObject
{
    #region Variables

    public AudioClip clip;
    public string songName = "My Song";

    #endregion
}
