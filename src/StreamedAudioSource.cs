using UnityEngine;

/// <summary>
/// A pooled emitter that plays the sound of a streamed prop or chunk while its chunk is loaded.
/// AudioSourceManager sets the sound and position, then calls Execute; disabling it when the chunk
/// unloads stops the sound.
/// </summary>
public class StreamedAudioSource : MonoBehaviour
{
	public FMODAudioSource audioSource;

	public void Execute()
	{
		audioSource.Play();
	}

	private void OnDisable()
	{
		audioSource.Stop();
	}
}
