/*
 * Asset data for a gated door: its display name, the research tier it unlocks, its energy cost in
 * MJ, arrays of required quantities and resource types, the techs it grants, and its quest marker
 * strings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GatedDoorConfiguration_", menuName = "Resources/Gated Door Configuration")]
public class GatedDoorConfiguration : UniqueIdScriptableObject
{
    public string displayName;
    public TechTreeState.ResearchTier unlockedTier;
    public int energyReqInMJ;
    /// <summary>
    /// Not serialized, so it is never stored in the asset and begins at 0 each time the asset is
    /// loaded.
    /// </summary>
    [System.NonSerialized]
    public int repairLevel = 0;
    public bool useGameSettingCostMultiplier;
    public int[] reqQuantities = new int[] { };
    public ResourceInfo[] reqTypes = new ResourceInfo[] { };
    public System.Collections.Generic.List<Unlock> grantedTechs = new System.Collections.Generic.List<Unlock>();
    [QuestMarker]
    public string completionQuestMarker = "";
    [QuestMarker]
    public string interactionQuestMarker = "";
}
