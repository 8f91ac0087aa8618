/*
 * Each late frame, casts a grid of rays across the camera's viewport and sets the far clip plane
 * just past the farthest hit, measured along the view direction, with a floor of 5 units. When the
 * object is selected in the editor, it draws the rays that hit in cyan.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraClippingPlaneCulling : MonoBehaviour
{
    [SerializeField] private float maxClippingDistance = 1_000f;
    [SerializeField] private Camera cam;
    [SerializeField] private Vector2Int numCasts;
    [SerializeField] private LayerMask collisionMask;

    private void LateUpdate()
    {
        if (Player.instance == null) return;
        if (numCasts.x < 1 || numCasts.y < 1) return;
        
        // With n casts per axis the step is 1/(n-1), so 3 casts sample 0, 0.5 and 1; with 1 cast
        // the step is infinite and only 0 is sampled.
        var dx = 1f / (numCasts.x - 1f);
        var dy = 1f / (numCasts.y - 1f);
        var forward = cam.transform.forward;
        var origin = cam.transform.position;
        
        var maxClip = 5f;
        for (var i = 0f; i <= 1f; i += dx)
        for (var j = 0f; j <= 1f; j += dy)
        {
            if (Physics.Raycast(cam.ViewportPointToRay(new Vector3(i, j)), out var hitInfo, this.maxClippingDistance, collisionMask, QueryTriggerInteraction.Ignore))
            {
                var vectorToPoint = hitInfo.point - origin;
                // Dot product with forward gives depth along the view axis, which is what
                // farClipPlane measures, rather than straight-line distance.
                var directionalDistance = vectorToPoint.x * forward.x + vectorToPoint.y * forward.y + forward.z * vectorToPoint.z;
                if (directionalDistance > maxClip)
                    maxClip = directionalDistance;
            }
        }

        // Misses never raise maxClip, so if nothing is hit the plane rests at 5 * 1.25 = 6.25.
        cam.farClipPlane = maxClip * 1.25f;
    }

    private void OnDrawGizmosSelected()
    {
        // Samples from 0 up to below 1, e.g. 4 casts give 0, 0.25, 0.5 and 0.75.
        var dx = 1f / numCasts.x;
        var dy = 1f / numCasts.y;
        var forward = cam.transform.forward;
        var origin = cam.transform.position;
        
        Gizmos.color = Color.cyan;
        
        for (var i = 0f; i < 1f; i += dx)
        for (var j = 0f; j < 1f; j += dy)
        {
            if (Physics.Raycast(cam.ViewportPointToRay(new Vector3(i, j)), out var hitInfo, maxClippingDistance, collisionMask, QueryTriggerInteraction.Ignore))
            {
                Gizmos.DrawLine(origin, hitInfo.point);
            }
        }
    }
}
