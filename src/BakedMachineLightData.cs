using UnityEngine;

/// <summary>
/// One light of a machine, baked from its prefab: the transform it follows, whether its transform
/// or its parameters ever change, its shape, its scaling of the animated intensity and range, the
/// distance band of a fast light, its cookie (cookieID is assigned at load, shared by every light
/// with the same texture), and which light kinds show it.
/// </summary>
[System.Serializable]
public struct BakedMachineLightData
{
	public int matrixIndex;
	public bool isStatic;
	public bool isParamsStatic;
	public bool isSpotLight;
	public float angle;
	public float intensityMultiplier;
	public float rangeMultiplier;
	public float minRange;
	public float maxRange;
	public bool useCookie;
	public Texture cookie;
	public int cookieID;
	public bool useUnityLight;
	public bool useFastLight;
}
