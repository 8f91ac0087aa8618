using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DeathVolume : MonoBehaviour
{
    public AudioSource audio;

    void OnTriggerEnter(Collider other)
    {
        if (audio != null)
        {
            // The single source moves to whatever entered, even while it is already playing.
            audio.transform.position = other.transform.position;
            if (!audio.isPlaying)
                audio.Play();
        }
    }

    void Reset()
    {
        // Only an object left on Default is moved; a chosen layer is kept.
        if (LayerMask.LayerToName(gameObject.layer) == "Default")
            gameObject.layer = LayerMask.NameToLayer("Environment");

        var col = GetComponent<Collider>();
        if (col != null)
            col.isTrigger = true;
    }
}
