/*
 * Applies shape settings to one of three attached colliders, writing a Unity property only when it
 * differs from the last value this component wrote. The caches start at zero center and unit size,
 * and at -1 for radius, height and direction. So the first call always writes those three, while a
 * first center of zero or size of one writes nothing.
 */
using UnityEngine;

public class StreamedPropCollider : MonoBehaviour
{
    [System.NonSerialized] public int poolIndex = 0;

    private Vector3 currentCenter = Vector3.zero;
    private Vector3 currentSize = Vector3.one;
    private float currentRadius = -1;
    private float currentHeight = -1;
    private int currentDirection = -1;

    public BoxCollider boxCollider;
    public SphereCollider sphereCollider;
    public CapsuleCollider capsuleCollider;

    public void SetSettings(in Vector3 center, in Vector3 size)
    {
        // Unity's Vector3 comparison is approximate, so changes under about 1e-5 are skipped. The
        // center and radius caches are shared by all three overloads, so a value cached by one
        // shape also suppresses that same value on another shape's collider.
        if(currentCenter != center)
        {
            boxCollider.center = center;
            currentCenter = center;
        }

        if(currentSize != size)
        {
            boxCollider.size = size;
            currentSize = size;
        }
    }

    public void SetSettings(in Vector3 center, in float radius)
    {
        if(currentCenter != center)
        {
            sphereCollider.center = center;
            currentCenter = center;
        }

        if(currentRadius != radius)
        {
            sphereCollider.radius = radius;
            currentRadius = radius;
        }
    }

    public void SetSettings(in Vector3 center, in float radius, in float height, in int direction)
    {
        if(currentCenter != center)
        {
            capsuleCollider.center = center;
            currentCenter = center;
        }

        if(currentRadius != radius)
        {
            capsuleCollider.radius = radius;
            currentRadius = radius;
        }

        if(currentHeight != height)
        {
            capsuleCollider.height = height;
            currentHeight = height;
        }

        if(currentDirection != direction)
        {
            capsuleCollider.direction = direction;
            currentDirection = direction;
        }
    }
}
