/*
 * Self-destroying holder for one-shot audio. PlayAudioSources unmutes and starts each listed
 * source, waits for the longest clip length plus one second, keeps waiting while any source still
 * plays, then destroys the object. On Awake, the object is added to the player's cleanup-on-exit
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TempAudioSource : MonoBehaviour
{
	[SerializeField]
	private List<AudioSource> audioSources;

	private float longestClipLength
	{
		get
		{
			float num = 0f;
			foreach (AudioSource audioSource in audioSources)
			{
				// Sources without a clip are skipped; if none has a clip, the wait is only the
				// one-second margin.
				if (audioSource.clip != null)
				{
					num = Mathf.Max(num, audioSource.clip.length);
				}
			}
			return num;
		}
	}

	private bool hasSourcePlaying
	{
		get
		{
			foreach (AudioSource audioSource in audioSources)
			{
				if (audioSource.isPlaying)
				{
					return true;
				}
			}
			return false;
		}
	}

	private void Awake()
	{
		Player.instance.toCleanupOnExit.Add(base.gameObject);
	}

	public void PlayAudioSources()
	{
		foreach (AudioSource audioSource in audioSources)
		{
			audioSource.mute = false;
			audioSource.Play();
		}
		StartCoroutine(KillAudioSourceAfterDuration(longestClipLength + 1f));
	}

	private IEnumerator KillAudioSourceAfterDuration(float duration)
	{
		yield return new WaitForSeconds(duration);
		// Covers any source still playing after the fixed wait, such as a looping one.
		while (hasSourcePlaying)
		{
			yield return null;
		}
		Object.Destroy(base.gameObject);
	}
}
