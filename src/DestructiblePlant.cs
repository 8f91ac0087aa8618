/*
 * Plant destructible whose prefab-edited settings (resource, interactability, break effects,
 * prompt override) back the base class's overridable properties. It reports no logistics object
 * and builds world bounds from stored local bounds.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class DestructiblePlant : Destructible
{
    #region Mod Variables

    [EditInPrefabModeOnly] public ResourceInfo plant;

    [Space(10), EditInPrefabModeOnly] public bool _interactable = true;
    
    [EditInPrefabModeOnly, Space(10)] 
    public List<PooledParticleData> onBreakFX = new List<PooledParticleData>();
    [EditInPrefabModeOnly] public PooledParticleData impactBreakFX;

    [EditInPrefabModeOnly, ButtonPromptOverride] public string _interactButtonPromptOverride;
    
    [ReadOnly] public Vector3 boundsSize;
    [ReadOnly] public Vector3 boundsCenter;

    #endregion

    #region Properties

    public override bool interactable => _interactable;
    
    public override MachineBasedLogisticsObject logisticsObject => null;

    public override string interactButtonPromptOverride => _interactButtonPromptOverride;
    
    #endregion

    #region Private Methods

    /// <summary>
    /// Size scales only by localScale, per component, so (1,2,1) at scale (2,2,2) gives (2,4,2);
    /// rotation and parent scale do not affect size.
    /// </summary>
    protected Bounds GetBounds()
    {
        return new Bounds(
            center: transform.TransformPoint(boundsCenter),
            size: Vector3.Scale(transform.localScale, boundsSize)
            );
    }
    
    #endregion
}
