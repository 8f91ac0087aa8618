/*
 * Asset holding one fog look: emission and colors for four particle layers, terrain fog colors and
 * opacity, four depth fog layer colors plus a final color with distance settings, and ambient
 * floor, wall and ceiling colors. It holds only data and has no logic.
 */
using UnityEngine;

/// <summary>
/// Appears in the asset create menu under VFX, and new assets are named with the Fog Profile_
/// prefix.
/// </summary>
[CreateAssetMenu(menuName = "VFX/Fog Profile", fileName = "Fog Profile_")]
public class FogProfile : ScriptableObject
{
	/// <summary>
	/// The global Dark Mode profile is used regardless of this flag.
	/// </summary>
	[Tooltip("If the player is playing in Dark Mode (game mode setting), whether this profile is active or not.\nNOTE this is not required for the global Dark Mode profile as that would always be used.")]
	public bool DoesWorkInDarkMode;

	[Header("Particles")]
	public ParticleSystem.MinMaxCurve nearGroundFogEmission;

	public ParticleSystem.MinMaxGradient nearGroundFogColors;

	[Space(10f)]
	public ParticleSystem.MinMaxCurve farGroundFogEmission;

	public ParticleSystem.MinMaxGradient farGroundFogColors;

	[Space(10f)]
	public ParticleSystem.MinMaxCurve nearCloudFogEmission;

	public ParticleSystem.MinMaxGradient nearCloudFogColors;

	[Space(10f)]
	public ParticleSystem.MinMaxCurve farCloudFogEmission;

	public ParticleSystem.MinMaxGradient farCloudFogColors;

	[Header("Terrain")]
	[ColorUsage(true, true)]
	public Color terrainFogPeakColor;

	[ColorUsage(true, true)]
	public Color terrainFogValleyColor;

	[Range(0f, 1f)]
	public float terrainFogOpacity;

	[Header("Depth Fog")]
	[ColorUsage(false, true)]
	public Color depthFogLayer1Color;

	[ColorUsage(false, true)]
	public Color depthFogLayer2Color;

	[ColorUsage(false, true)]
	public Color depthFogLayer3Color;

	[ColorUsage(false, true)]
	public Color depthFogLayer4Color;

	[ColorUsage(false, true)]
	public Color depthFogFinalColor;

	[Space(10f)]
	public float depthFogStartDistance;

	public float depthFogEndDistance;

	public float depthFogDistanceFalloff;

	[Header("Ambient Lighting Settings")]
	[ColorUsage(false, true)]
	public Color ambientFloor = new Color(0.269f, 0.269f, 0.269f, 1f);

	[ColorUsage(false, true)]
	public Color ambientWall = new Color(0.093f, 0.093f, 0.093f, 1f);

	[ColorUsage(false, true)]
	public Color ambientCeiling = new Color(0f, 0f, 0f, 1f);
}
