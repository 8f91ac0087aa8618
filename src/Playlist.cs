/*
 * Playlist asset read by DJManager: its songs, an optional first song, the silence bounds between
 * tracks and an optional FMOD source.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This designates a theme to play for a set of songs.
/// </summary>
[CreateAssetMenu(fileName = "Playlist_", menuName = "DJ/Playlist")]
public class Playlist : UniqueIdScriptableObject
{
    #region Variables

    public Song playFirstSong;

    /// <summary>
    /// Seconds of silence between tracks; DJManager picks a random value between this and the
    /// maximum.
    /// </summary>
    [SerializeField]
    private float _minSilenceDuration = 30;

    [SerializeField]
    private float _maxSilenceDuration = 90;

    public List<Song> songs = new List<Song>();

    /// <summary>
    /// When it holds an event, DJManager plays it instead of the song clips.
    /// </summary>
    public FMODAudioSource playlistAudio;
    
    #endregion

    #region Properties

    #endregion

    #region Public Methods

    public float minSilenceDuration => _minSilenceDuration;

    public float maxSilenceDuration => _maxSilenceDuration;
    
    #endregion
}
