/*
 * Drives a networked third-person body. Synced fields carry its color palette, visibility and
 * name, and their hooks recolor the skinned meshes, toggle the optional objects and set the name
 * label. OnStartClient calls the color and name hooks directly with the current values. The
 * playerVoxels property returns the voxel cells the body covers and recomputes them only after the
 * transform moves.
 */
using Mirror;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;

public class NetworkedThirdPerson : NetworkBehaviour
{
    public List<PlayerColorPalette> colors = new List<PlayerColorPalette>();
    public GameObject[] togglableObjects;
    public TextMeshPro nameDisplay;

    [SyncVar(hook = nameof(SetColorPalette))]
    public PlayerColorPalette networkColor;

    [SyncVar(hook = nameof(DisplayPlayer))]
    public bool displayModel;

    [SyncVar(hook = nameof(DisplayName))]
    public string displayNameRaw;
    /// <summary>
    /// Formatted from the raw name on every read, so it follows the latest synced value.
    /// </summary>
    public string displayNameRichText => WELVEREL_Utils.FormatRichTextUsername(displayNameRaw);

    private SkinnedMeshRenderer[] meshes;

    /// <summary>
    /// One set is cleared and refilled in place, so a caller holding the returned reference sees
    /// its contents change after the player moves.
    /// </summary>
    private HashSet<Vector3Int> _playerVoxels = new HashSet<Vector3Int>();
    public HashSet<Vector3Int> playerVoxels
    {
        get
        {
            Vector3 playerPosition = transform.position;

            if (previousPlayerPosition != playerPosition)
            {
                _playerVoxels.Clear();
                Vector3 voxelOffset = new Vector3(playerVoxelRadius, 0, playerVoxelRadius);
                Vector3Int startVoxel = WELVEREL_Utils.GetVoxel(playerPosition - voxelOffset);
                Vector3Int endVoxel = WELVEREL_Utils.GetVoxel(playerPosition + voxelOffset);
                // Top of the capsule above the transform: with height 2 and center.y 1,
                // voxelHeight is 2, so endVoxel.y is raised by two cells.
                float voxelHeight = bodyCollider.height * 0.5f + bodyCollider.center.y;
                endVoxel.y += Mathf.FloorToInt(voxelHeight);
                WELVEREL_Utils.AddVoxelsInBounds(_playerVoxels, startVoxel, endVoxel);
                previousPlayerPosition = playerPosition;
            }

            return _playerVoxels;
        }
    }

#region Player Voxels

	[Header( "Player Voxels" )]
	[SerializeField]
	public float playerVoxelRadius = 0.15f;
	private Vector3 previousPlayerPosition;

#endregion

#region Player Collider

	[SerializeField]
	private CapsuleCollider bodyCollider;
	public CapsuleCollider PlayerCollider => bodyCollider;

#endregion

    void LateUpdate()
    {
        if(displayModel && FlowManager.isTransitioning == false)
        {
            // Turns the name label to share the main camera's forward direction, so its text faces
            // the viewer.
            nameDisplay.transform.forward = Camera.main.transform.forward;
        }
    }

    private void Awake()
    {
        // Cached once here; SetColorPalette and OnDestroy walk this array.
        meshes = GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    public void UpdatePosition( Transform otherTransform, Transform lookTarget )
    {
	    transform.position = otherTransform.position;

	    // Only the yaw of the direction to lookTarget is kept, so the body stays upright; the
	    // direction is measured from the newly set position.
	    Vector3 euler = new Vector3( 0, Quaternion.LookRotation( lookTarget.position - transform.position ).eulerAngles.y, 0 );
	    transform.rotation = Quaternion.Euler( euler );
    }

    public void OnHitByAShot(ShootInfo shootInfo)
    {
    
    }

    void SetColorPalette(PlayerColorPalette oldColor, PlayerColorPalette newColor)
    {
        foreach(SkinnedMeshRenderer meshRenderer in meshes)
        {
            // Each renderer needs at least four material slots; the array is edited and then
            // assigned back to the renderer.
            Material[] materials = meshRenderer.materials;
            materials[0].SetColor("_ColorA", newColor.suitColor);
            materials[0].SetColor("_ColorB", newColor.stripeColor1);
            materials[0].SetColor("_ColorC", newColor.stripeColor2);
            materials[1].SetColor("_ColorA", newColor.blastShieldColor);
            materials[2].SetColor("_ColorA", newColor.accessoryColor);
            materials[3].SetColor("_ColorA", newColor.gloveColor);
            meshRenderer.materials = materials;
        }
    }

    void DisplayName(string oldName, string newName)
    {
        nameDisplay.text = newName;
    }

    public override void OnStartClient()
    {
        SetColorPalette(networkColor, networkColor);
        DisplayName(displayNameRaw, displayNameRaw);

        // At start, the optional objects are turned off on the owning client and whenever
        // displayModel is false.
        if(hasAuthority || displayModel == false)
        {
            foreach(GameObject gameObject in togglableObjects)
            {
                gameObject.SetActive(false);
            }
        }
    }

    void DisplayPlayer(bool oldValue, bool newValue)
    {
        // The owning client never re-enables its own optional objects, whatever displayModel
        // becomes.
        if(hasAuthority == false)
        {
            foreach(GameObject gameObject in togglableObjects)
            {
                gameObject.SetActive(newValue);
            }
        }
    }

    void OnDestroy()
    {
        // Destroys the renderer components, not their GameObjects.
        foreach(SkinnedMeshRenderer meshRenderer in meshes)
        {
            Destroy(meshRenderer);
        }
    }
}
