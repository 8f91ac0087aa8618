/*
 * Plays background music through two routes: FMOD sources (the replaceable audioWithParams and one
 * biome source per entry in biomePlaylists) and a Unity AudioSource that steps through a song
 * queue. Zones register themselves, and their playlist's song list is cached by playlist;
 * currentQueue looks up the entry for curZone. Coroutines chain playback: DelayedStartMusic starts
 * the first track, then WaitThenPlayNextSong waits for it to end, holds a random silence, plays
 * the next entry and restarts itself with the following index. PlayAudio swaps the biome music for
 * an event, and one-shot events return to biome music when they finish. Update does nothing until
 * OnFinishInit has run and Player.instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Random = UnityEngine.Random;

public class DJManager : MonoBehaviour
{
    #region Variables

    #region Private

    /// <summary>
    /// Playback phase held in currentState: PLAYING while a track runs, SILENT during a delay or
    /// gap, FADING during a fade-out.
    /// </summary>
    private enum State
    {
        PLAYING,
        FADE_WAIT,
        FADING,
        SILENT
    }

    /// <summary>
    /// A list of all existing playlist zones. This is ALWAYS needed to allow for medium and low priority zones to be
    /// exited and entered while a higher priority zone is in place.
    /// </summary>
    private List<PlaylistZone> registeredZones = new List<PlaylistZone>();

    /// <summary>
    /// A cache of all playlists for fast access.
    /// </summary>
    private Dictionary<Playlist, List<Song>> playlistToSongsDict = new Dictionary<Playlist, List<Song>>();

    [SerializeField] private AudioSource audioSource;
    /// <summary>
    /// FMOD source currently in use; it is destroyed before being replaced or restarted, and
    /// released in OnDestroy.
    /// </summary>
    private FMODAudioSource audioWithParams;

    private State currentState = State.SILENT;
    /// <summary>
    /// -1 means no song chosen; PlayNextSongInCurrentPlaylist adds one and wraps, so it starts from
    /// index 0.
    /// </summary>
    private int queueIndex = -1;

    /// <summary>
    /// When true, SwitchPlaylist replaces the cached song list with a shuffled copy.
    /// </summary>
    private bool shuffleQueue = true;
    private bool hasInit;

    /// <summary>
    /// The coroutines read curZone.playlist directly, so this must hold a zone with a playlist
    /// before they run.
    /// </summary>
    private PlaylistZone curZone;
    private float switchZoneTimer;
    private PlaylistZone reserveZone;

    #endregion

    #region Public

    /// <summary>
    /// Resolved through Player.instance on every access, so it is only usable once Player exists.
    /// </summary>
    public static DJManager instance => Player.instance.djManager;

    [Space(10)] [SerializeField] private float fadeAfterSeconds = 5;
    [SerializeField] private float fadeDuration = 15;

    /// <summary>
    /// Returns a fresh empty list when the zone, playlist or cache entry is missing, so Count 0
    /// means no queue; otherwise it returns the cached, possibly shuffled, list.
    /// </summary>
    List<Song> currentQueue => curZone == null || curZone.playlist == null || !playlistToSongsDict.ContainsKey(curZone.playlist) ? new List<Song>() : playlistToSongsDict[curZone.playlist];

    public void OnFinishInit()
    {
        hasInit = true;
    }

    public Song currentlyPlaying => queueIndex >= 0 && queueIndex < currentQueue.Count ? currentQueue[queueIndex] : null;

    /// <summary>
    /// Null is ignored; a zone is added on every call, but a playlist's songs are cached only the
    /// first time, so zones sharing a playlist share one list.
    /// </summary>
    public void RegisterPlaylistZone(PlaylistZone p)
    {
        if (p != null)
        {
            registeredZones.Add(p);
            if (p.playlist != null && !playlistToSongsDict.ContainsKey(p.playlist))
                playlistToSongsDict.Add(p.playlist, p.playlist.songs);
        }
    }

    /// <summary>
    /// Null events are ignored. Stopping the coroutine by name only matches coroutines started with
    /// the string overload, which is why the one-shot wait below is started by name too.
    /// </summary>
    public void PlayAudio(EventReference eventToPlay)
    {
        if (!eventToPlay.IsNull)
        {
            biomePlaylists[currentBiome].Stop();
            StopCoroutine("WaitThenRevertToBiomeMusic");

            audioWithParams.Destroy();
            audioWithParams.eventReference = eventToPlay;
            audioWithParams.Play();

            if (audioWithParams.IsOneShot)
            {
                StartCoroutine("WaitThenRevertToBiomeMusic");
            }
        }
    }

    /// <summary>
    /// The event is destroyed only if its GUID matches the playing one; the biome playlist is still
    /// resumed when revertToBiomePlaylist is true, even without a match.
    /// </summary>
    public void StopAudio(EventReference eventToPlay, bool revertToBiomePlaylist = true)
    {
        if (!eventToPlay.IsNull)
        {
            if (audioWithParams.eventReference.Guid == eventToPlay.Guid)
            {
                audioWithParams.Destroy();
            }

            if (revertToBiomePlaylist)
            {
                RevertToBiomePlaylist();
            }
        }
    }

    public bool loadBiomePlaylistOnStart = false;

    /// <summary>
    /// Indexed by currentBiome, which starts at 0, so at least one entry is needed before PlayAudio
    /// or RevertToBiomePlaylist runs.
    /// </summary>
    public FMODAudioSource[] biomePlaylists;
    int currentBiome = 0;

    private void OnFirstFrame()
    {
        if (loadBiomePlaylistOnStart)
        {
            RevertToBiomePlaylist();
        }

        firstFrame = false;
    }

    /// <summary>
    /// The first frame that passes both checks runs OnFirstFrame and returns, so later frames find
    /// firstFrame false.
    /// </summary>
    void Update()
    {
        if (Player.instance == null || !hasInit)
        {
            return;
        }

        if (firstFrame)
        {
            OnFirstFrame();
            return;
        }
    }

    private void OnDestroy()
    {
        audioWithParams.Destroy();

        foreach (FMODAudioSource audio in biomePlaylists)
        {
            audio.Destroy();
        }
    }

    // See if any zones are active.
    // Then return the active zone that sorts first by priority.
    private PlaylistZone PriorityZone()
    {
        // Only the camera's position is tested, not the player body.
        List<PlaylistZone> activeZones = new List<PlaylistZone>();
        foreach (var item in registeredZones)
        {
            if (item.InBounds(Player.instance.cam.transform.position))
            {
                activeZones.Add(item);
            }
        }

        // Sorting uses PlaylistZone.CompareTo in ascending order, so of zones with priorities 5
        // and 2 the one with 2 is returned; List.Sort is unstable, so the order of tied zones is
        // unspecified.
        activeZones.Sort();

        if (activeZones.Count > 0)
        {
            return activeZones[0];
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Reshuffles newPlaylist's cached list, keeping currentSong off the front, then starts music
    /// after waitTime; playback reads curZone's playlist through currentQueue.
    /// </summary>
    private void SwitchPlaylist(
        Playlist newPlaylist,
        Song currentSong = null,
        float waitTime = 0)
    {
        if (newPlaylist != null)
        {
            if (shuffleQueue)
            {
                // The indexer throws KeyNotFoundException if newPlaylist was never registered by a
                // zone.
                List<Song> randomizedPlaylist = RandomizedPlaylist(
                    playlistToSongsDict[newPlaylist],
                    newPlaylist.playFirstSong,
                    currentSong);
                playlistToSongsDict[newPlaylist] = randomizedPlaylist;
            }

            StartCoroutine(DelayedStartMusic(waitTime));
        }
        else
        {
            Debug.LogError("Trying to switch to an invalid playlist!");
        }
    }

    /// <summary>
    /// Random.Range with floats includes both bounds; the Playlist defaults give a gap of 30 to 90
    /// seconds.
    /// </summary>
    private float RandomizeWaitTime()
    {
        if (curZone != null && curZone.playlist != null)
        {
            return Random.Range(curZone.playlist.minSilenceDuration, curZone.playlist.maxSilenceDuration);
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// For example 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private void SetVolume(float volume)
    {
        float clampedVolume = Mathf.Clamp01(volume);
        audioSource.volume = clampedVolume;
    }

    #region Playlist Logic

    /// <summary>
    /// With songs [A,B,C] and playFirst B: the result starts as [B], B is taken out of the passed
    /// list, and A and C follow in random order. playFirst goes first even if songs does not
    /// contain it.
    /// </summary>
    private List<Song> RandomizedPlaylist(List<Song> songs, Song playFirst = null, Song lastPlayed = null)
    {
        List<Song> playlist = new List<Song>();
        if (playFirst != null)
        {
            playlist.Add(playFirst);
            if (songs.Contains(playFirst))
            {
                songs.Remove(playFirst);
            }
        }

        // Indexes are drawn without replacement, so each remaining song appears exactly once.
        List<int> selector = new List<int>();
        for (int i = 0; i < songs.Count; ++i)
        {
            selector.Add(i);
        }

        for (int i = 0; i < songs.Count; ++i)
        {
            int randomIndex = Random.Range(0, selector.Count);
            int indexToUse = selector[randomIndex];
            selector.RemoveAt(randomIndex);
            playlist.Add(songs[indexToUse]);
        }

        // Because playFirst sits at index 0, this only applies when there is no playFirst or
        // playFirst is lastPlayed; a single-song list [A] stays [A].
        if (lastPlayed != null && playlist.Count > 0 && playlist[0] == lastPlayed)
        {
            Debug.LogErrorFormat("Sending {0} to end of queue to avoid repetition", playlist[0].songName);
            playlist.Remove(lastPlayed);
            playlist.Add(lastPlayed);
        }

        return playlist;
    }

    #endregion

    /// <summary>
    /// The delay uses real time, so it ignores Time.timeScale. An FMOD playlist source takes
    /// precedence over the clip queue.
    /// </summary>
    private IEnumerator DelayedStartMusic(float delay)
    {
        currentState = State.SILENT;

        yield return new WaitForSecondsRealtime(delay);

        if (!curZone.playlist.playlistAudio.IsNull)
        {
            audioWithParams.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);

            audioWithParams = curZone.playlist.playlistAudio;
            audioWithParams.Play();
            currentState = State.PLAYING;
        }
        else if (currentQueue.Count > 0)
        {
            audioSource.volume = 1;
            currentState = State.PLAYING;

            audioSource.clip = currentQueue[0].clip;
            audioSource.Play();
            queueIndex = 0;
        }

        // With one song the chain restarts at index 0, so that song repeats after each gap.
        if (currentQueue.Count > 1)
        {
            StartCoroutine(WaitThenPlayNextSong(1));
        }
        else if (currentQueue.Count > 0)
        {
            StartCoroutine(WaitThenPlayNextSong(0));
        }
    }

    private bool firstFrame = true;

    /// <summary>
    /// Polls once per frame until the event stops; nothing happens when the source is null.
    /// </summary>
    private IEnumerator WaitThenRevertToBiomeMusic()
    {
        if(!audioWithParams.IsNull)
        {
            while (audioWithParams.FMODIsPlaying)
            {
                yield return null;
            }
            RevertToBiomePlaylist();
        }
    }

    public void RevertToBiomePlaylist()
    {
        biomePlaylists[currentBiome].Play();
    }

    /// <summary>
    /// Waits for whichever source is active, holds the random gap, plays index, then queues (index
    /// + 1) % Count; with Count 3, index 2 leads to 0. The chain runs until StopAllCoroutines.
    /// </summary>
    private IEnumerator WaitThenPlayNextSong(int index)
    {
        currentState = State.PLAYING;
        if (!curZone.playlist.playlistAudio.IsNull)
        {
            while (audioWithParams.IsPlaying)
            {
                yield return null;
            }
        }
        else
        {
            while (audioSource.isPlaying)
            {
                yield return null;
            }
        }

        currentState = State.SILENT;

        yield return new WaitForSecondsRealtime(RandomizeWaitTime());

        currentState = State.PLAYING;

        if (!curZone.playlist.playlistAudio.IsNull)
        {
            audioWithParams.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
            audioWithParams = curZone.playlist.playlistAudio;
            audioWithParams.Play();
        }
        else
        {
            queueIndex = index;
            audioSource.clip = currentQueue[index].clip;
            audioSource.Play();
        }

        StartCoroutine(WaitThenPlayNextSong((index + 1) % currentQueue.Count));
    }

    /// <summary>
    /// An empty queue falls back to biome music. StopAllCoroutines also cancels any pending revert
    /// or fade. The new chain still waits for the current clip to end and for a gap; from
    /// queueIndex 4 with Count 5 it plays index 0.
    /// </summary>
    public void PlayNextSongInCurrentPlaylist()
    {
        if (currentQueue.Count == 0)
        {
            instance.RevertToBiomePlaylist();
            return;
        }

        StopAllCoroutines();

        StartCoroutine(WaitThenPlayNextSong((queueIndex + 1) % currentQueue.Count));
    }


    #region Audio Fading Methods

    /// <summary>
    /// Volume falls linearly in unscaled time; with fadeTime 15 and start volume 1 it is 0.5 after
    /// 7.5 seconds. If fadeTime is 0, the loop is skipped and playback stops at once. wasPlaying is
    /// passed on so the reshuffle avoids starting with it.
    /// </summary>
    private IEnumerator FadeToNextPlaylist(float fadeTime, Song wasPlaying = null)
    {
        currentState = State.FADING;

        float currentTime = 0;
        float startVol = audioSource.volume;

        if (audioWithParams.IsNull)
        {
            while (currentTime < fadeTime)
            {
                currentTime += Time.unscaledDeltaTime;
                audioSource.volume = Mathf.Lerp(startVol, 0, currentTime / fadeTime);
                yield return null;
            }

            audioSource.volume = 0;
            audioSource.Stop();
        }
        else
        {
            while (currentTime < fadeTime)
            {
                currentTime += Time.unscaledDeltaTime;
                audioWithParams.eventInstance.setVolume(Mathf.Lerp(1, 0, currentTime / fadeTime));
                yield return null;
            }

            audioWithParams.eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        currentState = State.SILENT;

        SwitchPlaylist(curZone.playlist, wasPlaying);
    }

    #endregion
    
    #endregion
}
