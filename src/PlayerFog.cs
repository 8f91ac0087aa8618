/*
 * Drives the scene's fog each frame. It picks a base fog profile, which is the dark-mode profile
 * when dark mode is on and otherwise the main biome's profile. It blends that profile toward every
 * fog override box found at the camera position, then pushes the result into the fog particle
 * systems, the scene ambient colors and a set of global shader properties. UpdateSettings fills
 * the private setting fields and ApplySettings reads them, so the two must run in that order
 * within a frame. SetDarkMode changes which profile and which boxes the next Update uses, and it
 * toggles the dark-mode post-process volume.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

public class PlayerFog : MonoBehaviour
{
    // Set these in the editor
    public ParticleSystem nearGroundFogSpawnerPS;
    /// <summary>
    /// ApplySettings gives this system and farGroundFogPS only a start color, gives the two spawner
    /// systems only an emission rate, and gives each cloud system both.
    /// </summary>
    public ParticleSystem nearGroundFogPS;
    public ParticleSystem farGroundFogSpawnerPS;
    public ParticleSystem farGroundFogPS;
    public ParticleSystem nearCloudFogPS;
    public ParticleSystem farCloudFogPS;

    [Header("")]
    [Tooltip("Will be used whenever the player selected Dark Mode in the game settings")]
    public FogProfile darkModeFogProfile;
    [Tooltip("Will get turned on when in dark mode.\nYou can change the blending weight in editor - it won't get set in code.")]
    public PostProcessVolume darkModePostProcessVolume;

    [Header("Global Depth Fog Settings")]
    [Range(0f, 0.2f)]
    public float noiseScale = 0.06667f;
    /// <summary>
    /// Each component of noiseScales belongs to one of the four depth fog noise layers, in x, y, z,
    /// w order, matching noise1Speed to noise4Speed. These inspector values go to the shaders as
    /// they are and are never blended by fog boxes.
    /// </summary>
    [Tooltip("Use Values between 1 and 5")]
    public Vector4 noiseScales = new Vector4(1f, 2f, 3f, 4f);

    [Space(10)]
    public Vector3 noise1Speed = new Vector3(0.3f, 0f, 0.5f);
    public Vector3 noise2Speed = new Vector3(0.2f, 0.2f, 0.3f);
    public Vector3 noise3Speed = new Vector3(-0.1f, 0f, 0.3f);
    public Vector3 noise4Speed = new Vector3(0.05f, 0.1f, 0.2f);

    [Space(10)]
    public Vector4 noiseDistanceStarts = new Vector4(0f, 20f, 40f, 65f);
    /// <summary>
    /// Per-layer distance ranges read component by component with noiseDistanceStarts: with the
    /// defaults, layer 2 (y) runs from 20 to 70 and layer 4 (w) from 65 to 180.
    /// </summary>
    public Vector4 noiseDistanceEnds = new Vector4(40f, 70f, 140f, 180f);
    public Vector4 noiseParallax = new Vector4(.7f, .5f, .4f, .3f);

    // Setting List
    private ParticleSystem.MinMaxCurve nearGroundFogEmission;
    /// <summary>
    /// These fields hold the current frame's blended result. UpdateSettings overwrites every one of
    /// them from the base profile before blending, so no blend carries over from one frame to the
    /// next.
    /// </summary>
    private ParticleSystem.MinMaxGradient nearGroundFogColors;
    private ParticleSystem.MinMaxCurve farGroundFogEmission;
    private ParticleSystem.MinMaxGradient farGroundFogColors;
    private ParticleSystem.MinMaxCurve nearCloudFogEmission;
    private ParticleSystem.MinMaxGradient nearCloudFogColors;
    private ParticleSystem.MinMaxCurve farCloudFogEmission;
    private ParticleSystem.MinMaxGradient farCloudFogColors;
    private Color terrainFogPeakColor;
    private Color terrainFogValleyColor;
    private float terrainFogOpacity;
    private Color depthFogLayer1Color;
    private Color depthFogLayer2Color;
    private Color depthFogLayer3Color;
    private Color depthFogLayer4Color;
    private Color depthFogFinalColor;
    private float depthFogStartDistance;
    private float depthFogEndDistance;
    private float depthFogDistanceFalloff;
    /// <summary>
    /// These HDR defaults last only until the first UpdateSettings call, which replaces them with
    /// profile values.
    /// </summary>
    [ColorUsage(false, true)] private Color ambientFloor = new Color(0.269f, 0.269f, 0.269f);
    [ColorUsage(false, true)] private Color ambientWall = new Color(0.093f, 0.093f, 0.093f);
    [ColorUsage(false, true)] private Color ambientCeiling = new Color(0f, 0f, 0f);

    /// <summary>
    /// Update reads this to choose the base profile and passes it on to the fog box query. Only
    /// SetDarkMode changes it.
    /// </summary>
    private bool _isInDarkMode;
    private List<FogOverrideBox> _fogBoxes = new List<FogOverrideBox>(64); // initial size decently large for no initial resizes
    /// <summary>
    /// Holds the weight of the fog box at the same position in _fogBoxes. The blend loop indexes
    /// both lists with one counter up to _fogBoxes.Count, so this list needs at least that many
    /// entries.
    /// </summary>
    private List<float> _fogBoxWeights = new List<float>(64);

    /// <summary>
    /// Re-reads the profile every frame with no caching, so changes to a profile's values show up
    /// on the next frame.
    /// </summary>
    private void Update()
    {
        // Sanity check
        if (VoxelManager.instance == null || VoxelManager.instance.mainBiome == null || VoxelManager.instance.mainBiome.biome == null || VoxelManager.instance.mainBiome.biome.fogProfile == null)
            return;

        // In dark mode the biome's own profile takes no part in the blend at all. The biome chain
        // checked above must still be non-null, though, or nothing updates.
        FogProfile main = _isInDarkMode ? darkModeFogProfile : VoxelManager.instance.mainBiome.biome.fogProfile;
        UpdateSettings(main);

        // Runs only after UpdateSettings, so the particle systems and shader globals receive this
        // frame's blended values.
        ApplySettings();
    }

    // Updates all the settings based on position/fog/biome/etc and sets the private variables, EXCEPT THE POST PROCESSING SETTINGS, WHICH ARE SET BY THE POST PROCESS VOLUME
    private void UpdateSettings(FogProfile mainProfile)
    {
        // sets the settings to the default before we apply overrides
        nearGroundFogEmission = mainProfile.nearGroundFogEmission;
        nearGroundFogColors = mainProfile.nearGroundFogColors;

        farGroundFogEmission = mainProfile.farGroundFogEmission;
        farGroundFogColors = mainProfile.farGroundFogColors;

        nearCloudFogEmission = mainProfile.nearCloudFogEmission;
        nearCloudFogColors = mainProfile.nearCloudFogColors;

        farCloudFogEmission = mainProfile.farCloudFogEmission;
        farCloudFogColors = mainProfile.farCloudFogColors;

        terrainFogPeakColor = mainProfile.terrainFogPeakColor;
        terrainFogValleyColor = mainProfile.terrainFogValleyColor;
        terrainFogOpacity = mainProfile.terrainFogOpacity;

        depthFogLayer1Color = mainProfile.depthFogLayer1Color;
        depthFogLayer2Color = mainProfile.depthFogLayer2Color;
        depthFogLayer3Color = mainProfile.depthFogLayer3Color;
        depthFogLayer4Color = mainProfile.depthFogLayer4Color;
        depthFogFinalColor = mainProfile.depthFogFinalColor;
        depthFogStartDistance = mainProfile.depthFogStartDistance;
        depthFogEndDistance = mainProfile.depthFogEndDistance;
        depthFogDistanceFalloff = mainProfile.depthFogDistanceFalloff;

        ambientCeiling = mainProfile.ambientCeiling;
        ambientWall = mainProfile.ambientWall;
        ambientFloor = mainProfile.ambientFloor;

        // The camera's world position is the lookup point. GetFogBoxesAtLocation gets the reusable
        // lists and the dark-mode flag, so the boxes found can differ between normal and dark
        // mode.
        Vector3 pos = Player.instance.cam.transform.position;
        VoxelManager.instance.GetFogBoxesAtLocation(pos, _isInDarkMode, _fogBoxes, _fogBoxWeights);

        // Boxes blend one after another, and each lerps from the result so far, so order matters.
        // With a base terrainFogOpacity of 0.2, a box with opacity 1 at weight 0.5 gives 0.6, and
        // a following box with opacity 0 at weight 0.5 brings it to 0.3. Mathf.Lerp and Color.Lerp
        // clamp the weight to 0..1, so a weight of 0 leaves values unchanged and a weight of 1
        // replaces them.
        for (int i = 0; i < _fogBoxes.Count; i++)
        {
            FogProfile profile = _fogBoxes[i].fogProfile;
            float weight = _fogBoxWeights[i];

            // Only the constant min and max of each emission curve and the min and max colors of
            // each gradient are blended. The curve or gradient mode and any curve or gradient data
            // still come from the base profile. MinMaxCurve and MinMaxGradient are structs, so
            // these writes change this component's copies and leave the profiles untouched.
            nearGroundFogEmission.constantMin = Mathf.Lerp(nearGroundFogEmission.constantMin, profile.nearGroundFogEmission.constantMin, weight);
            nearGroundFogEmission.constantMax = Mathf.Lerp(nearGroundFogEmission.constantMax, profile.nearGroundFogEmission.constantMax, weight);
            nearGroundFogColors.colorMin = Color.Lerp(nearGroundFogColors.colorMin, profile.nearGroundFogColors.colorMin, weight);
            nearGroundFogColors.colorMax = Color.Lerp(nearGroundFogColors.colorMax, profile.nearGroundFogColors.colorMax, weight);

            farGroundFogEmission.constantMin = Mathf.Lerp(farGroundFogEmission.constantMin, profile.farGroundFogEmission.constantMin, weight);
            farGroundFogEmission.constantMax = Mathf.Lerp(farGroundFogEmission.constantMax, profile.farGroundFogEmission.constantMax, weight);
            farGroundFogColors.colorMin = Color.Lerp(farGroundFogColors.colorMin, profile.farGroundFogColors.colorMin, weight);
            farGroundFogColors.colorMax = Color.Lerp(farGroundFogColors.colorMax, profile.farGroundFogColors.colorMax, weight);

            nearCloudFogEmission.constantMin = Mathf.Lerp(nearCloudFogEmission.constantMin, profile.nearCloudFogEmission.constantMin, weight);
            nearCloudFogEmission.constantMax = Mathf.Lerp(nearCloudFogEmission.constantMax, profile.nearCloudFogEmission.constantMax, weight);
            nearCloudFogColors.colorMin = Color.Lerp(nearCloudFogColors.colorMin, profile.nearCloudFogColors.colorMin, weight);
            nearCloudFogColors.colorMax = Color.Lerp(nearCloudFogColors.colorMax, profile.nearCloudFogColors.colorMax, weight);

            farCloudFogEmission.constantMin = Mathf.Lerp(farCloudFogEmission.constantMin, profile.farCloudFogEmission.constantMin, weight);
            farCloudFogEmission.constantMax = Mathf.Lerp(farCloudFogEmission.constantMax, profile.farCloudFogEmission.constantMax, weight);
            farCloudFogColors.colorMin = Color.Lerp(farCloudFogColors.colorMin, profile.farCloudFogColors.colorMin, weight);
            farCloudFogColors.colorMax = Color.Lerp(farCloudFogColors.colorMax, profile.farCloudFogColors.colorMax, weight);

            terrainFogPeakColor = Color.Lerp(terrainFogPeakColor, profile.terrainFogPeakColor, weight);
            terrainFogValleyColor = Color.Lerp(terrainFogValleyColor, profile.terrainFogValleyColor, weight);
            terrainFogOpacity = Mathf.Lerp(terrainFogOpacity, profile.terrainFogOpacity, weight);

            depthFogLayer1Color = Color.Lerp(depthFogLayer1Color, profile.depthFogLayer1Color, weight);
            depthFogLayer2Color = Color.Lerp(depthFogLayer2Color, profile.depthFogLayer2Color, weight);
            depthFogLayer3Color = Color.Lerp(depthFogLayer3Color, profile.depthFogLayer3Color, weight);
            depthFogLayer4Color = Color.Lerp(depthFogLayer4Color, profile.depthFogLayer4Color, weight);
            depthFogFinalColor = Color.Lerp(depthFogFinalColor, profile.depthFogFinalColor, weight);
            depthFogStartDistance = Mathf.Lerp(depthFogStartDistance, profile.depthFogStartDistance, weight);
            depthFogEndDistance = Mathf.Lerp(depthFogEndDistance, profile.depthFogEndDistance, weight);
            depthFogDistanceFalloff = Mathf.Lerp(depthFogDistanceFalloff, profile.depthFogDistanceFalloff, weight);

            // Ambient colors blend the same way as the fog colors, and ApplySettings hands them to
            // RenderSettings.
            ambientCeiling = Color.Lerp(ambientCeiling, profile.ambientCeiling, weight);
            ambientWall = Color.Lerp(ambientWall, profile.ambientWall, weight);
            ambientFloor = Color.Lerp(ambientFloor, profile.ambientFloor, weight);
        }
    }

    // Sets everything based on the main profile without any of the overrides (used so that changing settings in editor work)
    private void ForceUpdateSettings(FogProfile mainProfile)
    {
        // sets the settings to the default before we apply overrides
        nearGroundFogEmission = mainProfile.nearGroundFogEmission;
        // Does the same base copy as the start of UpdateSettings but skips the fog box query and
        // the blend, so its result is the profile with no overrides.
        nearGroundFogColors = mainProfile.nearGroundFogColors;

        farGroundFogEmission = mainProfile.farGroundFogEmission;
        farGroundFogColors = mainProfile.farGroundFogColors;

        nearCloudFogEmission = mainProfile.nearCloudFogEmission;
        nearCloudFogColors = mainProfile.nearCloudFogColors;

        farCloudFogEmission = mainProfile.farCloudFogEmission;
        farCloudFogColors = mainProfile.farCloudFogColors;

        terrainFogPeakColor = mainProfile.terrainFogPeakColor;
        terrainFogValleyColor = mainProfile.terrainFogValleyColor;
        terrainFogOpacity = mainProfile.terrainFogOpacity;

        depthFogLayer1Color = mainProfile.depthFogLayer1Color;
        depthFogLayer2Color = mainProfile.depthFogLayer2Color;
        depthFogLayer3Color = mainProfile.depthFogLayer3Color;
        depthFogLayer4Color = mainProfile.depthFogLayer4Color;
        depthFogFinalColor = mainProfile.depthFogFinalColor;
        depthFogStartDistance = mainProfile.depthFogStartDistance;
        depthFogEndDistance = mainProfile.depthFogEndDistance;
        depthFogDistanceFalloff = mainProfile.depthFogDistanceFalloff;

        ambientCeiling = mainProfile.ambientCeiling;
        ambientWall = mainProfile.ambientWall;
        ambientFloor = mainProfile.ambientFloor;
    }

    // Sets global shaders and particle systems to the value of the saved settings
    private void ApplySettings()
    {
        // EmissionModule and MainModule are handles onto the particle system, so assigning through
        // these local copies changes the live system without writing the module back.
        ParticleSystem.EmissionModule nearGroundFogSpawnerEmitter = nearGroundFogSpawnerPS.emission;
        nearGroundFogSpawnerEmitter.rateOverTime = nearGroundFogEmission; // .rateOverTime is shorthand for .rateOverTime.curve = nearGroundFogEmission but this is also important because it either sets or clears the mode (constant, curved, random, random cruved)

        ParticleSystem.EmissionModule farGroundFogSpawnerEmitter = farGroundFogSpawnerPS.emission;
        farGroundFogSpawnerEmitter.rateOverTime = farGroundFogEmission;

        ParticleSystem.EmissionModule nearCloudFogEmitter = nearCloudFogPS.emission;
        nearCloudFogEmitter.rateOverTime = nearCloudFogEmission;

        ParticleSystem.EmissionModule farCloudFogEmitter = farCloudFogPS.emission;
        farCloudFogEmitter.rateOverTime = farCloudFogEmission;

        // A start color affects only particles emitted after this point. Particles already alive
        // keep the color they spawned with.
        ParticleSystem.MainModule nearGroundFogPSMain = nearGroundFogPS.main;
        nearGroundFogPSMain.startColor = nearGroundFogColors;

        ParticleSystem.MainModule farGroundFogPSMain = farGroundFogPS.main;
        farGroundFogPSMain.startColor = farGroundFogColors;

        ParticleSystem.MainModule nearCloudFogPSMain = nearCloudFogPS.main;
        nearCloudFogPSMain.startColor = nearCloudFogColors;

        ParticleSystem.MainModule farCloudFogPSMain = farCloudFogPS.main;
        farCloudFogPSMain.startColor = farCloudFogColors;


        RenderSettings.ambientGroundColor = ambientCeiling;
        RenderSettings.ambientEquatorColor = ambientWall;
        RenderSettings.ambientSkyColor = ambientFloor;

        // Shader globals are set by name each frame, so shader property names must match these
        // strings exactly.
        Shader.SetGlobalColor("TERRAIN_FOG_PEAK_COLOR", terrainFogPeakColor);
        Shader.SetGlobalColor("TERRAIN_FOG_VALLEY_COLOR", terrainFogValleyColor);
        Shader.SetGlobalFloat("TERRAIN_FOG_OPACITY", terrainFogOpacity);

        Shader.SetGlobalColor("DEPTH_FOG_LAYER_1_COLOR", depthFogLayer1Color);
        Shader.SetGlobalColor("DEPTH_FOG_LAYER_2_COLOR", depthFogLayer2Color);
        Shader.SetGlobalColor("DEPTH_FOG_LAYER_3_COLOR", depthFogLayer3Color);
        Shader.SetGlobalColor("DEPTH_FOG_LAYER_4_COLOR", depthFogLayer4Color);
        Shader.SetGlobalColor("DEPTH_FOG_FINAL_COLOR", depthFogFinalColor);

        // The blended depth fog distances go to the AHF_ prefixed globals. The noise values that
        // follow come straight from the inspector fields.
        Shader.SetGlobalFloat("AHF_FogDistanceStart", depthFogStartDistance);
        Shader.SetGlobalFloat("AHF_FogDistanceEnd", depthFogEndDistance);
        Shader.SetGlobalFloat("AHF_FogDistanceFalloff", depthFogDistanceFalloff);

        // Depth Fog Settings
        Shader.SetGlobalFloat("DEPTH_FOG_NOISE_SCALE", noiseScale);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_SCALES", noiseScales);

        Shader.SetGlobalVector("DEPTH_FOG_NOISE_1_SPEED", noise1Speed);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_2_SPEED", noise2Speed);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_3_SPEED", noise3Speed);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_4_SPEED", noise4Speed);

        Shader.SetGlobalVector("DEPTH_FOG_NOISE_DISTANCE_STARTS", noiseDistanceStarts);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_DISTANCE_ENDS", noiseDistanceEnds);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_PARALLAX", noiseParallax);
    }

    /// <summary>
    /// Pushes only the inspector depth-fog noise globals, the same ones that end ApplySettings.
    /// Particle systems, ambient colors and profile-driven fog globals stay as they were.
    /// </summary>
    private void ApplySettingsNoProfile()
    {
        // Depth Fog Settings
        Shader.SetGlobalFloat("DEPTH_FOG_NOISE_SCALE", noiseScale);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_SCALES", noiseScales);

        Shader.SetGlobalVector("DEPTH_FOG_NOISE_1_SPEED", noise1Speed);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_2_SPEED", noise2Speed);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_3_SPEED", noise3Speed);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_4_SPEED", noise4Speed);

        Shader.SetGlobalVector("DEPTH_FOG_NOISE_DISTANCE_STARTS", noiseDistanceStarts);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_DISTANCE_ENDS", noiseDistanceEnds);
        Shader.SetGlobalVector("DEPTH_FOG_NOISE_PARALLAX", noiseParallax);
    }

    public void SetDarkMode(bool isDarkMode)
    {
        // The log fires only when dark mode is turned on.
        if (isDarkMode) Debug.Log("Set Dark Mode");

        // The flag takes effect at the next Update, which then uses darkModeFogProfile. The
        // post-process volume is toggled right away, and its blend weight is never set here.
        _isInDarkMode = isDarkMode;
        darkModePostProcessVolume.enabled = _isInDarkMode;
    }
}
