/*
 * A selectable game-mode preset asset holding display and loading-screen text and images, an
 * optional map, and a list of per-setting value overrides that are looked up by setting type.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(menuName = "Defines/Game Modes/Preset")]
public class GameModePreset : UniqueIdScriptableObject
{
	[Serializable]
	public struct PresetOverride
	{
		/// <summary>
		/// Pairs a setting type with the value this preset gives it.
		/// </summary>
		public EGameModeSettingType Setting;
		public float Value;
	}

	public const int ID_STANDARD = 0;

	[Header("Display Information")]
	[ReadOnly]
	public string DisplayName;
	[ReadOnly]
	public string DisplaySubTitle;
	public Sprite CapsuleImage;
	[Tooltip("Only used for presets displayed on the main screen")]
	public Sprite CapsuleImageWhenCustom;
	[ReadOnly]
	[TextArea(minLines: 3, maxLines: 7)]
	public string HelpText;
	[Tooltip("Whether this preset shows up on the main New Game screen.\nShould only be used if it's verified and tested!")]
	[ReadOnly]
	public bool ShowOnMainScreen;
	[Header("Loading Screen")]
	[Tooltip("If left empty will use the map's background image")]
	public Sprite LoadingScreenBackground;
	[Tooltip("If left empty will use the map's text")]
	[ReadOnly]
	[TextArea(minLines: 3, maxLines: 6)]
	public string LoadingScreenText;
	
	[Header("Overrides")]
	[ReadOnly]
	public List<PresetOverride> Settings = new List<PresetOverride>();
	public LevelDefinition Map;
	
	[HideInInspector]
	public int Priority;

	/// <summary>
	/// A preset with no map uses FlowManager's default level.
	/// </summary>
	public LevelDefinition GetMapToUse()
	{
		if (Map != default)
		{
			return Map;
		}
		return FlowManager.instance.defaultLevel;
	}

	/// <summary>
	/// A linear scan that returns the first override for the type, so a later duplicate entry is
	/// never read; with no match, value is 0 and the result is false.
	/// </summary>
	public bool TryGetOverrideForType(EGameModeSettingType type, out float value)
	{
		for (int i = 0; i < Settings.Count; i++)
		{
			if (Settings[i].Setting == type)
			{
				value = Settings[i].Value;
				return true;
			}
		}

		value = 0;
		return false;
	}
}
