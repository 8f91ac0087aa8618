using UnityEngine;

/// <summary>
/// The ids of the shader properties that the game sets on materials, property blocks and globals,
/// each the <see cref="Shader.PropertyToID"/> of its property name, looked up once.
/// </summary>
public static class ShaderIDManager
{
	private static bool initialized;

	public static int AltModeOn;

	public static int AltModePerimeterHardness;

	public static int AltModeRange;

	public static int BoundsHeight;

	public static int BoundsRadius;

	public static int BuildEffectSubchainLength;

	public static int BuildEffectUVBackwards;

	public static int BuildEffectUVOffset;

	public static int BuildEffectUVRescale;

	public static int BumpMap;

	public static int BumpScale;

	public static int BumpStrength;

	public static int CameraDitherFade;

	public static int Cutoff;

	public static int DetailMask;

	public static int EndPoint;

	public static int FaceCulling;

	public static int GlobalDeconstructOn;

	public static int GlobalDeconstructPosition;

	public static int GlobalDeconstructRange;

	public static int GlobalFollowPosition;

	public static int GlobalGridVisibility;

	public static int GlobalObjectDimensions;

	public static int GlobalObjectPosition;

	public static int GlobalPlacementError;

	public static int GlobalTMIntensity;

	public static int GlobalTMLightPosition;

	public static int Intensity;

	public static int InteractionAmplitude;

	public static int IsErasing;

	public static int LayerReactValue;

	public static int MAP_PlayerPosition;

	public static int MAP_Range;

	public static int MainTex;

	public static int MotionAmplitude_20;

	public static int MotionAmplitude_21;

	public static int MotionAmplitude_32;

	public static int MotionMask;

	public static int MotionScale_10;

	public static int MotionScale_21;

	public static int MotionScale_32;

	public static int MotionSpeed_10;

	public static int MotionSpeed_21;

	public static int MotionSpeed_32;

	public static int MotionVariation_10;

	public static int MotionVariation_20;

	public static int MotionVariation_32;

	public static int PaladinVolume;

	public static int PerimeterBoost;

	public static int Progress;

	public static int SparksVolume;

	public static int StartPoint;

	public static int UseFlutter;

	public static int UseRolling;

	public static int UseSwaying;

	public static int VariationMask;

	public static int WindSwayStrength;

	static ShaderIDManager()
	{
		InitShaderIdsIfNeeded();
	}

	/// <summary>
	/// Looks every id up the first time it is called; later calls keep the ids already found.
	/// </summary>
	public static void InitShaderIdsIfNeeded()
	{
		if (initialized)
		{
			return;
		}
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
		initialized = true;
	}
}
