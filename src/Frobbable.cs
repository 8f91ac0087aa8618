/*
 * Configures one of three collider shapes and a layer for a streamed prop, caching each applied
 * value so repeated calls with unchanged settings skip the Unity property writes. It also
 * implements IInteractable, forwarding interaction to the prop's destructible data when that data
 * allows interaction.
 */
using UnityEngine;

public class Frobbable : MonoBehaviour, IInteractable
{
    /// <summary>
    /// The -1 sentinels make the first SetLayer, radius, height or direction call always write.
    /// Center and size start at zero and one, so a first call passing exactly those values leaves
    /// the collider's existing center or size untouched.
    /// </summary>
    private int currentLayer = -1;
    private Vector3 currentCenter = Vector3.zero;
    private Vector3 currentSize = Vector3.one;
    private float currentRadius = -1;
    private float currentHeight = -1;
    private int currentDirection = -1;

    [System.NonSerialized]
    public StreamableData streamData;
    [System.NonSerialized]
    public PropStreaming.InstanceLookup lookup;

    public BoxCollider boxCollider;
    public SphereCollider sphereCollider;
    public CapsuleCollider capsuleCollider;

    public void SetLayer(int newLayer)
    {
        if (currentLayer != newLayer)
        {
            gameObject.layer = newLayer;
            currentLayer = newLayer;
        }
    }

    /// <summary>
    /// Center and radius caches are shared by all three overloads, so each check compares against
    /// the value last written to any of the colliders.
    /// </summary>
    public void SetSettings(in Vector3 center, in Vector3 size)
    {
        if (currentCenter != center)
        {
            boxCollider.center = center;
            currentCenter = center;
        }
        if (currentSize != size)
        {
            boxCollider.size = size;
            currentSize = size;
        }
    }

    public void SetSettings(in Vector3 center, in float radius)
    {
        if (currentCenter != center)
        {
            sphereCollider.center = center;
            currentCenter = center;
        }
        if (currentRadius != radius)
        {
            sphereCollider.radius = radius;
            currentRadius = radius;
        }
    }

    public void SetSettings(in Vector3 center, in float radius, in float height, in int direction)
    {
        if (currentCenter != center)
        {
            capsuleCollider.center = center;
            currentCenter = center;
        }
        if (currentRadius != radius)
        {
            capsuleCollider.radius = radius;
            currentRadius = radius;
        }
        if (currentHeight != height)
        {
            capsuleCollider.height = height;
            currentHeight = height;
        }
        if (currentDirection != direction)
        {
            capsuleCollider.direction = direction;
            currentDirection = direction;
        }
    }

    #region INTERFACE
    /// <summary>
    /// Always the invalid reference, since this object has no machine.
    /// </summary>
    public GenericMachineInstanceRef myMachineRef => GenericMachineInstanceRef.INVALID_REFERENCE;

    /// <summary>
    /// Empty string whenever interaction is unavailable, which also avoids dereferencing a null
    /// streamData.
    /// </summary>
    public string interactButtonPromptOverride => interactable ? streamData.destructibleData.interactButtonPromptOverride : "";

    /// <summary>
    /// Every link in the chain must be present and set: streamData, its isDestructible flag,
    /// destructibleData and that data's interactable flag.
    /// </summary>
    public bool interactable => streamData != null && streamData.isDestructible && streamData.destructibleData != null && streamData.destructibleData.interactable;

    Transform IInteractable.transform => base.transform;

    public bool showHudPrompt => true;

    #endregion

    /// <summary>
    /// Does nothing when interactable is false; otherwise passes this instance's lookup on to the
    /// destructible data.
    /// </summary>
    public void Interact()
    {
        if (interactable)
        {
            streamData.destructibleData.Interact(lookup);
        }
    }
}
