/*
 * Shuffles the serialized songs each time the component is enabled, then plays them through one
 * AudioSource after a startup delay. After the delay, the first clip plays. Each later step waits
 * until the source stops playing, then waits a random gap between the min and max settings, plays
 * its clip and starts the next step. The index wraps with the list length, so the shuffled order
 * repeats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private List<AudioClip> songs;

    [SerializeField] private float minTimeBetweenSongs;
    [SerializeField] private float maxTimeBetweenSongs;

    [SerializeField] private float timeTillFirstSong = 60;
    private List<AudioClip> reorderedSongs = new List<AudioClip>();

    private void OnEnable()
    {
        List<int> remainingIndexes = new List<int>();
        List<AudioClip> shuffledSongs = new List<AudioClip>(songs);
        for (int i = 0; i < shuffledSongs.Count; i++)
        {
            remainingIndexes.Add(i);
        }

        // Each pass draws one still-unused original index and removes it, so every song appears
        // once; e.g. with songs A, B, C, drawing index 1 and then 0 leaves 2, giving B, A, C.
        for (int i = 0; i < shuffledSongs.Count; i++)
        {
            int randomIndex = Random.Range(0, remainingIndexes.Count);
            int newIndex = remainingIndexes[randomIndex];
            remainingIndexes.RemoveAt(randomIndex);
            reorderedSongs.Add(shuffledSongs[newIndex]);
        }

        StartCoroutine(DelayedStartMusic(timeTillFirstSong));
    }

    private IEnumerator DelayedStartMusic(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (reorderedSongs.Count > 0)
        {
            audioSource.PlayOneShot(reorderedSongs[0]);
        }

        if (reorderedSongs.Count > 1)
        {
            StartCoroutine(WaitThenPlayNextSong(1));
        }
        else
        {
            // With a single song, the chain starts at index 0 again, so the one clip loops.
            StartCoroutine(WaitThenPlayNextSong(0));
        }
    }

    private IEnumerator WaitThenPlayNextSong(int i)
    {
        while (audioSource.isPlaying)
        {
            yield return null;
        }

        yield return new WaitForSeconds(Random.Range(minTimeBetweenSongs, maxTimeBetweenSongs));

        audioSource.PlayOneShot(reorderedSongs[i]);

        // Index 2 of 3 wraps to (2 + 1) % 3 = 0, back to the first shuffled song.
        StartCoroutine(WaitThenPlayNextSong((i + 1) % reorderedSongs.Count));
    }
}
