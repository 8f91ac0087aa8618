using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Defines/Game Modes/Game Mode Settings")]
public class GameModeSetting : ScriptableObject
{
	public List<GameModeItem> Settings = new List<GameModeItem>();
	public List<GameModePreset> Presets = new List<GameModePreset>();

	[Header("Maps / Levels")]
	public List<LevelDefinition> MapsToSelectFrom = new List<LevelDefinition>();

	public bool TryGetLevelDefinitionById(int uniqueId, out LevelDefinition levelDefinition)
	{
		foreach (var level in MapsToSelectFrom)
		{
			if (level.uniqueId == uniqueId)
			{
				levelDefinition = level;
				return true;
			}
		}

		levelDefinition = default;
		return false;
	}

	public bool TryGetPresetById(int uniqueId, out GameModePreset result)
	{
		foreach (var preset in Presets)
		{
			if (preset.uniqueId == uniqueId)
			{
				result = preset;
				return true;
			}
		}

		result = default;
		return false;
	}

	/// <summary>
	/// An unknown id falls back to the first preset, so Presets must not be empty.
	/// </summary>
	public GameModePreset GetPresetById(int uniqueId)
	{
		if (TryGetPresetById(uniqueId, out GameModePreset preset))
		{
			return preset;
		}

		return Presets[0];
	}

	/// <summary>
	/// Picks loading-screen art and text, using the preset's values and falling back to the
	/// level's.
	/// </summary>
	public static void GetPresetMapDisplayInfo(GameModePreset preset, LevelDefinition levelDefinition, out Sprite loadingScreenBackground, out Sprite capsuleImage, out string loadingScreenText)
	{
		// A null level is replaced with the default level before any lookup.
		if (levelDefinition == default)
		{
			levelDefinition = FlowManager.instance.defaultLevel;
		}

		// Handle the case where we have a null preset
		if (preset == default)
		{
			loadingScreenBackground = levelDefinition.LoadingScreenBackground;
			loadingScreenText = levelDefinition.LoadingScreenText;
			capsuleImage = levelDefinition.CapsuleImage;
			return;
		}

		// True when the preset's own map, or the default level if it has none, differs from the
		// level passed in; the level's art is then used for all three outputs.
		bool presetUsingDefaultMap = (preset.Map != null ? preset.Map : FlowManager.instance.defaultLevel) != levelDefinition;
		// Note: We should NEVER use a preset to override the capsule background in save systems, so make sure to only grab the preset
		// if it's "display on main screen" flag is true
		loadingScreenBackground = preset.LoadingScreenBackground;
		loadingScreenText = preset.LoadingScreenText;
		capsuleImage = preset.ShowOnMainScreen ? preset.CapsuleImageWhenCustom : preset.CapsuleImage;

		// If the icon/logo is null, use the default
		// Or if the preset used a different map
		// Use the default definition
		if (presetUsingDefaultMap || loadingScreenBackground == default)
		{
			loadingScreenBackground = levelDefinition.LoadingScreenBackground;
		}
		
		if (presetUsingDefaultMap || string.IsNullOrEmpty(loadingScreenText))
		{
			loadingScreenText = levelDefinition.LoadingScreenText;
		}
		
		if (presetUsingDefaultMap || capsuleImage == default)
		{
			capsuleImage = levelDefinition.CapsuleImage;
		}
	}

	/// <summary>
	/// Any value not approximately zero counts as true, so 0.5 and -1 are both On.
	/// </summary>
	public static bool FloatToBool(float value)
	{
		return Mathf.Approximately(value, 0) == false;
	}

	public static float BoolToFloat(bool value)
	{
		return value == false ? 0f : 1f;
	}
}
