using UnityEngine;

/// <summary>
/// The ids of the shader properties that the game sets on materials, property blocks and globals,
/// each the <see cref="Shader.PropertyToID"/> of its property name, looked up once.
/// </summary>
public static class ShaderIDManager
{
	/// <summary>
	/// Set only at the end of InitShaderIdsIfNeeded, once every id has been assigned.
	/// </summary>
	private static bool initialized;

	/// <summary>
	/// Each property has the name of its shader property minus the leading underscore. The setters
	/// are private, so only InitShaderIdsIfNeeded writes them. Adding a property also needs its
	/// line there.
	/// </summary>
	public static int AltModeOn { get; private set; }

	public static int AltModePerimeterHardness { get; private set; }

	public static int AltModeRange { get; private set; }

	public static int BoundsHeight { get; private set; }

	public static int BoundsRadius { get; private set; }

	public static int BuildEffectSubchainLength { get; private set; }

	public static int BuildEffectUVBackwards { get; private set; }

	public static int BuildEffectUVOffset { get; private set; }

	public static int BuildEffectUVRescale { get; private set; }

	public static int BumpMap { get; private set; }

	public static int BumpScale { get; private set; }

	public static int BumpStrength { get; private set; }

	public static int CameraDitherFade { get; private set; }

	public static int Cutoff { get; private set; }

	public static int DetailMask { get; private set; }

	public static int EndPoint { get; private set; }

	public static int FaceCulling { get; private set; }

	public static int GlobalDeconstructOn { get; private set; }

	public static int GlobalDeconstructPosition { get; private set; }

	public static int GlobalDeconstructRange { get; private set; }

	public static int GlobalFollowPosition { get; private set; }

	public static int GlobalGridVisibility { get; private set; }

	public static int GlobalObjectDimensions { get; private set; }

	public static int GlobalObjectPosition { get; private set; }

	public static int GlobalPlacementError { get; private set; }

	public static int GlobalTMIntensity { get; private set; }

	public static int GlobalTMLightPosition { get; private set; }

	public static int Intensity { get; private set; }

	public static int InteractionAmplitude { get; private set; }

	public static int IsErasing { get; private set; }

	public static int LayerReactValue { get; private set; }

	public static int MAP_PlayerPosition { get; private set; }

	public static int MAP_Range { get; private set; }

	public static int MainTex { get; private set; }

	public static int MotionAmplitude_20 { get; private set; }

	public static int MotionAmplitude_21 { get; private set; }

	public static int MotionAmplitude_32 { get; private set; }

	public static int MotionMask { get; private set; }

	public static int MotionScale_10 { get; private set; }

	public static int MotionScale_21 { get; private set; }

	public static int MotionScale_32 { get; private set; }

	public static int MotionSpeed_10 { get; private set; }

	public static int MotionSpeed_21 { get; private set; }

	public static int MotionSpeed_32 { get; private set; }

	public static int MotionVariation_10 { get; private set; }

	public static int MotionVariation_20 { get; private set; }

	public static int MotionVariation_32 { get; private set; }

	public static int PaladinVolume { get; private set; }

	public static int PerimeterBoost { get; private set; }

	public static int Progress { get; private set; }

	public static int SparksVolume { get; private set; }

	public static int StartPoint { get; private set; }

	public static int UseFlutter { get; private set; }

	public static int UseRolling { get; private set; }

	public static int UseSwaying { get; private set; }

	public static int VariationMask { get; private set; }

	public static int WindSwayStrength { get; private set; }

	/// <summary>
	/// The static constructor runs before any member of this class is first used, so the ids are
	/// filled before anyone reads them. Later explicit calls return at once.
	/// </summary>
	static ShaderIDManager()
	{
		InitShaderIdsIfNeeded();
	}

	/// <summary>
	/// Looks every id up the first time it is called; later calls keep the ids already found.
	/// </summary>
	public static void InitShaderIdsIfNeeded()
	{
		// Repeat calls do nothing, so any caller can call this before using the ids.
		if (initialized)
		{
			return;
		}
		// Each string must match the shader's property name exactly. A misspelt name still gets an
		// id, but setting that id affects no property the shader reads. Unity can hand out
		// different ids in different runs of the game, so these ids should never be saved or sent
		// to other players.
		AltModeOn = Shader.PropertyToID("_AltModeOn");
		AltModePerimeterHardness = Shader.PropertyToID("_AltModePerimeterHardness");
		AltModeRange = Shader.PropertyToID("_AltModeRange");
		BoundsHeight = Shader.PropertyToID("_BoundsHeight");
		BoundsRadius = Shader.PropertyToID("_BoundsRadius");
		BuildEffectSubchainLength = Shader.PropertyToID("_BuildEffectSubchainLength");
		BuildEffectUVBackwards = Shader.PropertyToID("_BuildEffectUVBackwards");
		BuildEffectUVOffset = Shader.PropertyToID("_BuildEffectUVOffset");
		BuildEffectUVRescale = Shader.PropertyToID("_BuildEffectUVRescale");
		BumpMap = Shader.PropertyToID("_BumpMap");
		BumpScale = Shader.PropertyToID("_BumpScale");
		BumpStrength = Shader.PropertyToID("_BumpStrength");
		CameraDitherFade = Shader.PropertyToID("_CameraDitherFade");
		Cutoff = Shader.PropertyToID("_Cutoff");
		DetailMask = Shader.PropertyToID("_DetailMask");
		EndPoint = Shader.PropertyToID("_EndPoint");
		FaceCulling = Shader.PropertyToID("_FaceCulling");
		GlobalDeconstructOn = Shader.PropertyToID("_GlobalDeconstructOn");
		GlobalDeconstructPosition = Shader.PropertyToID("_GlobalDeconstructPosition");
		GlobalDeconstructRange = Shader.PropertyToID("_GlobalDeconstructRange");
		GlobalFollowPosition = Shader.PropertyToID("_GlobalFollowPosition");
		GlobalGridVisibility = Shader.PropertyToID("_GlobalGridVisibility");
		GlobalObjectDimensions = Shader.PropertyToID("_GlobalObjectDimensions");
		GlobalObjectPosition = Shader.PropertyToID("_GlobalObjectPosition");
		GlobalPlacementError = Shader.PropertyToID("_GlobalPlacementError");
		GlobalTMIntensity = Shader.PropertyToID("_GlobalTMIntensity");
		GlobalTMLightPosition = Shader.PropertyToID("_GlobalTMLightPosition");
		Intensity = Shader.PropertyToID("_Intensity");
		InteractionAmplitude = Shader.PropertyToID("_InteractionAmplitude");
		IsErasing = Shader.PropertyToID("_IsErasing");
		LayerReactValue = Shader.PropertyToID("_LayerReactValue");
		MAP_PlayerPosition = Shader.PropertyToID("_MAP_PlayerPosition");
		MAP_Range = Shader.PropertyToID("_MAP_Range");
		MainTex = Shader.PropertyToID("_MainTex");
		MotionAmplitude_20 = Shader.PropertyToID("_MotionAmplitude_20");
		MotionAmplitude_21 = Shader.PropertyToID("_MotionAmplitude_21");
		MotionAmplitude_32 = Shader.PropertyToID("_MotionAmplitude_32");
		MotionMask = Shader.PropertyToID("_MotionMask");
		MotionScale_10 = Shader.PropertyToID("_MotionScale_10");
		MotionScale_21 = Shader.PropertyToID("_MotionScale_21");
		MotionScale_32 = Shader.PropertyToID("_MotionScale_32");
		MotionSpeed_10 = Shader.PropertyToID("_MotionSpeed_10");
		MotionSpeed_21 = Shader.PropertyToID("_MotionSpeed_21");
		MotionSpeed_32 = Shader.PropertyToID("_MotionSpeed_32");
		MotionVariation_10 = Shader.PropertyToID("_MotionVariation_10");
		MotionVariation_20 = Shader.PropertyToID("_MotionVariation_20");
		MotionVariation_32 = Shader.PropertyToID("_MotionVariation_32");
		PaladinVolume = Shader.PropertyToID("_PaladinVolume");
		PerimeterBoost = Shader.PropertyToID("_PerimeterBoost");
		Progress = Shader.PropertyToID("_Progress");
		SparksVolume = Shader.PropertyToID("_SparksVolume");
		StartPoint = Shader.PropertyToID("_StartPoint");
		UseFlutter = Shader.PropertyToID("_UseFlutter");
		UseRolling = Shader.PropertyToID("_UseRolling");
		UseSwaying = Shader.PropertyToID("_UseSwaying");
		VariationMask = Shader.PropertyToID("_VariationMask");
		WindSwayStrength = Shader.PropertyToID("_WindSwayStrength");
		// Set last, so the flag is only true once every id above has been assigned.
		initialized = true;
	}
}
