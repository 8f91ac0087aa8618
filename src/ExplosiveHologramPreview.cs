using UnityEngine;
using static WELVEREL_Utils;

/// <summary>
/// Hologram preview for the explosive building type.
/// </summary>
public class ExplosiveHologramPreview : HologramPreview
{
    /// <summary>
    /// Mesh transform the preview moves to show the charge's offset and orientation.
    /// </summary>
    [Header("Explosive Preview")]
    public Transform meshXfm;
}
