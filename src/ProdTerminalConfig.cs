/*
 * Asset holding the settings of one production terminal: its display name, the research tier and
 * unlocks granted when it is discovered, its gated door tiers, and the colours and art used in the
 * tech tree. The `primary` field is the only runtime state. It points at the live
 * `ProductionTerminalInstance`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ProdTerminalConfig_", menuName = "Resources/Prod Terminal Config")]
public class ProdTerminalConfig : UniqueIdScriptableObject
{
    public string displayName;
    public TechTreeState.ResearchTier discoveryGrantedTier;
    public bool disableManualFeeding = false;

    [Tooltip("Tech Tree - Background image for each hero tech (left of the tech tree)")]
    public Sprite UnlockedHeroTechBackground;

    public List<GatedDoorConfiguration> tiers = new List<GatedDoorConfiguration>();
    public List<Unlock> discoveryGrantedUnlocks = new List<Unlock>();

    [Header("UI")]
    [Tooltip("Tech Tree - Right PT button background")]
    public Color TechTreeButtonBackground = Color.white;
    [Tooltip("Tech Tree - Right PT button outline")]
    public Color TechTreeButtonOutline = Color.white;
    [Tooltip("Tech Tree - Background of sections for this production terminal")]
    public Color TechTreeSectionBackground = Color.white;
    // runtime access

    [NonSerialized]
    public MachineInstanceRef<ProductionTerminalInstance> primary = MachineInstanceRef<ProductionTerminalInstance>.INVALID_REFERENCE;
}
