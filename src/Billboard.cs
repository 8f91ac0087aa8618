/*
 * Turns this object every frame to face the player's camera, or the main camera if no player
 * camera was found on enable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Billboard : MonoBehaviour
{
    Transform camXfm;

    private void OnEnable()
    {
        camXfm = null;
        if (Player.instance != null)
        {
            camXfm = Player.instance.cam.transform;
        }

        if (camXfm == null)
        {
            camXfm = Camera.main.transform;
        }
    }

    void LateUpdate()
    {
        transform.LookAt(camXfm.position, Vector3.up);
    }
}
