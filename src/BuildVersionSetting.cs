/*
 * Build version asset holding the version string, build type and minimum supported version, with
 * static checks that classify a version string by which tag substring it contains.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BuildVersionSetting", menuName = "Defines/Build Version Setting", order = 2)]
public class BuildVersionSetting : ScriptableObject
{
	public enum BuildType
	{
		Development,
		Production,
		Experimental
	}

	private const string EXPERIMENTAL_TAG = "Exp";

	private const string DEVELOPMENT_TAG = "Dev";

	private const string PRODUCTION_TAG = "Prod";

	public string version;

	public BuildType buildType;

	public string minSupportedVersion;

	public static bool IsVersionExperimental(string version)
	{
		return version.Contains("Exp");
	}

	public static bool IsVersionPTC(string version)
	{
		return version.Contains("Exp");
	}

	public static bool IsVersionDevelopmental(string version)
	{
		return version.Contains("Dev");
	}

	public static bool IsVersionProduction(string version)
	{
		// Production means the string holds neither tag, so both "1.2-Dev" and "1.2-Exp" give
		// false here.
		if (!version.Contains("Dev"))
		{
			return !version.Contains("Exp");
		}
		return false;
	}
}
