/*
 * Abstract base component carrying prefab-only inspector data: name, inspectable flag, break
 * strength, start health, streamable prop, sound type and rewards. Its virtual members default to
 * not interactable, no logistics object and no prompt override, for subclasses to replace.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using NaughtyAttributes;

public abstract class Destructible : MonoBehaviour
{
    
    [Header("Inspector")]
    [EditInPrefabModeOnly]
    public string displayName;
    [EditInPrefabModeOnly]
    public bool inspectable;

    [Header("Destructible")]
    [EditInPrefabModeOnly]
    public int minBreakStrength;
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old minStartHealth name.
    /// </summary>
    [EditInPrefabModeOnly, FormerlySerializedAs("minStartHealth")]
    public int startHealth;
    [EditInPrefabModeOnly]
    public StreamableData streamableProp;
    [EditInPrefabModeOnly]
    [Tooltip("What this material sounds like when walked over or impacted")]
    public SoundType soundType;

    public List<DestructibleReward> rewards => _rewards;

    [EditInPrefabModeOnly, SerializeField]
    protected List<DestructibleReward> _rewards = new List<DestructibleReward>();

    public virtual bool interactable => false;

    public virtual MachineBasedLogisticsObject logisticsObject => null;

    public virtual string interactButtonPromptOverride => null;
}
