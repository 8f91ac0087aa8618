/*
 * Asset holding the two point light colors for a build hologram, one for the default state and one
 * for an invalid placement, exposed read-only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Build System Data", menuName = "Defines/Build System Defines", order = 1)]
public class BuildSystemDefines : ScriptableObject
{
    [Header("Build Hologram Point Light Colors")]
    [SerializeField] private Color _defaultHologramLightColor;
    [SerializeField] private Color _invalidHologramLightColor;

    public Color DefaultHologramLightColor => _defaultHologramLightColor;
    public Color InvalidHologramLightColor => _invalidHologramLightColor;
}
