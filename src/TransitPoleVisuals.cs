/*
 * Transit pole visuals that hold a slide transform and variation colliders, with no logic of their
 * own.
 */
using System.Collections.Generic;
using UnityEngine;


public class TransitPoleVisuals : MachineVisuals<TransitPoleInstance, TransitPoleDefinition>
{
    [SerializeField]
    private Transform slideXfm;
    public List<Collider> variationColliders;
}
