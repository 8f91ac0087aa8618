/*
 * Asset describing one playable level. It holds what the player and New Game menu show, the scenes
 * to load, the addressable groups and biome for voxel terrain, starting inventory, unlocks and
 * research tiers, and flags that switch quests or scans off. New assets are made through the
 * Defines/Level Definition create menu entry.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "LevelDefinition", menuName = "Defines/Level Definition", order = 2)]
public class LevelDefinition : ScriptableObject
{
    public int uniqueId;
    [Tooltip("Shown to the player")]
    public string DisplayName = string.Empty;

    [Tooltip("Used in the New Game menu")]
    public Sprite CapsuleImage;
    [Tooltip("If set, will override the default loading image when loading into the game.\nCan also be overridden by presets.")]
    public Sprite LoadingScreenBackground;
    [Tooltip("If set, will override the default loading text when loading into the game.\nCan also be overridden by presets.")]
    [TextArea(3,6)]
    public string LoadingScreenText;

    [Space]
    public List<string> levelScenes = new List<string>();
    
    // Voxel Terrain
    public AddressableIndex biomeAddressableGroup;
    public AddressableIndex voxelAddressableGroup;

    public BiomeDefinition biome;
    public InventoryStartingData startingResources;

    /// <summary>
    /// Both unlock lists start empty rather than null, so a freshly created asset can be iterated
    /// without a null check.
    /// </summary>
    public List<Unlock> startingDiscoveredUnlock	 = new List<Unlock>();
	public List<Unlock> startingUnlockedUnlocks = new List<Unlock>();
	public TechTreeState.ResearchTier startingResearchTiers;
	
	public bool disableQuests = false;
	public bool disableScans = false;
	public bool internalBuildsOnly = false;
	
	
}
