/*
 * Checks once per frame until no flow transition is running and a player exists, then gives the
 * canvas the player's camera as its world camera.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasCameraAssigner : MonoBehaviour
{
    [SerializeField] private Canvas canvas;

    void Start()
    {
        StartCoroutine(AssignCameraWhenAvailable());
    }

    IEnumerator AssignCameraWhenAvailable()
    {
        while (FlowManager.isTransitioning || Player.instance == null)
        {
            yield return null;
        }

        canvas.worldCamera = Player.instance.cam;
    }
}
