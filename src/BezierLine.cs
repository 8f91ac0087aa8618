/*
 * Draws a cubic Bezier curve from source to target through the attached LineRenderer in every
 * LateUpdate, in edit mode as well, using the two influence transforms as inner control points. It
 * first estimates the curve length from four chords, then samples evenly spaced t values so that
 * each segment spans about lineResolution world units, writing them into a reusable position
 * buffer.
 */
using System;
using UnityEngine;

// If you are editing things in realtime you also need to execute the script,
// so that it can talk to you while you are spawning and editing. It requires
// a line renderer in the object as well.

[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class BezierLine : MonoBehaviour
{
    public LineRenderer lineRenderer;

    [Space(10)]
    public Transform target;
    public Transform targetInfluence;
    [Space(10)]
    public Transform source;
    public Transform sourceInfluence;

    public float lineResolution;

    [Space(10)]
    public bool useSinusoidalVariation;

    public bool scrollTexture;
    public float scrollSpeed;

    Vector3[] _lineRendererPositionsCache = new Vector3[256];

    void Start()
    {
        if(lineRenderer == null)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
        lineRenderer.useWorldSpace = true;
    }

    void LateUpdate()
    {
        // A missing transform or a non-positive resolution skips the update and leaves the line as
        // it was last drawn; the resolution check also guards the division below.
        if(lineResolution <= 0f || target == null || targetInfluence == null || source == null || sourceInfluence == null)
        {
            return;
        }

        var travel = 0f;
        var prev = source.position;
        // Quarter steps are exact in binary floating point, so the loop lands on t = 1 exactly.
        for(float i = 0.25f; i <= 1f; i += 0.25f)
        {
            var pos = GetBezierPosition(i);
            travel += WELVEREL_Utils.Distance(prev, pos);
            prev = pos;
        }
        // Example: a travel of 10 with lineResolution 3 gives num = 4, so five points are sampled
        // at t = 0, 0.25, 0.5, 0.75 and 1.
        var num = Mathf.CeilToInt(travel / lineResolution);
        
        int idx = 0;
        for (int i = 0; i <= num; i++)
        {
            float t = num > 0 ? i / (float)num : 0f;
            if (idx >= _lineRendererPositionsCache.Length)
            {
                // When the buffer is full it grows by half, for example from 256 to 384 entries.
                Array.Resize(ref _lineRendererPositionsCache, Mathf.RoundToInt(_lineRendererPositionsCache.Length * 1.5f));
            }
            _lineRendererPositionsCache[idx++] = GetBezierPosition(t);
        }
        lineRenderer.positionCount = idx;
        // The whole buffer is passed, but the positionCount set just above limits the line to the
        // first idx points.
        lineRenderer.SetPositions(_lineRendererPositionsCache);

        if (scrollTexture)
        {
            lineRenderer.sharedMaterial.SetTextureOffset("_MainTex", Vector2.right * (Time.time * scrollSpeed % 1));
        }
    }

    public Vector3 GetBezierPosition(float t)
    {
        return GetBezierPosition(t, source.position, sourceInfluence.position, targetInfluence.position, target.position);
    }

    public static Vector3 GetBezierPosition(float t, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        // Cubic Bernstein form: t = 0 gives p1 and t = 1 gives p4, while p2 and p3 bend the curve
        // without lying on it.
        return (1 - t) * (1 - t) * (1 - t) * p1 + 3 * (1 - t) * (1 - t) * t * p2 + 3 * (1 - t) * t * t * p3 + t * t * t * p4;
    }

    public void TargetTransform(Transform newTarget)
    {
        target = newTarget;
    }
}
