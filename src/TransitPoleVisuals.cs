using BelriTro.Utilities;
using System.Collections.Generic;
using UnityEngine;
using static BelriTro.Utilities.CameraUtils.CameraPlanes;


public class TransitPoleVisuals : MachineVisuals<TransitPoleInstance, TransitPoleDefinition>
{
    [SerializeField]
    private Transform slideXfm;
    public List<Collider> variationColliders;
}
