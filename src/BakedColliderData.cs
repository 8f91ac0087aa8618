using PropStreaming;
using UnityEngine;

/// <summary>
/// One collider of a machine, baked from its prefab: its shape and size, the transform it
/// follows, its tag and layer, the interaction it offers (checked generic, menu, inventory,
/// explosive, in that order) and the sound it makes when hit.
/// </summary>
[System.Serializable]
public struct BakedColliderData
{
	public MachineColliderManager.ColliderType colliderType;
	public int matrixIndex;
	public bool isTrigger;
	public Vector3 colliderOffset;
	public Vector3 colliderSize;
	public float colliderRadius;
	public float colliderHeight;
	public int colliderDirection;
	public string colliderTag;
	public int colliderLayer;
	public Mesh mesh;
	public bool hasGenericInteractable;
	public bool hasMenuInteractable;
	public bool hasInventoryInteractable;
	public bool hasExplosiveInteractable;
	public bool hasSound;
	public SoundType soundType;
}
