/*
 * Describes one game-mode setting as an asset: its display text, UI control, value range and
 * default, plus an optional machine whose name and icon fill in when the item's own subcategory or
 * icon is empty. The helper methods derive UI data from these fields. They choose a value type
 * from the control type and step size, and they turn a raw float into display text.
 */
using System;
using UnityEngine;
using NaughtyAttributes;

public class GameModeItem : UniqueIdScriptableObject
{
	[Header("Display Information")]
	[Tooltip("Localised then shown to player in the Settings menu")]
	[ReadOnly]
	public string DisplayName = string.Empty;
	[Tooltip("The main category for this setting - tab in the UI.\nLocalised and shown to players.")]
	[ReadOnly]
	public string Category = string.Empty;
	[Tooltip("Subcategory - a title within the category tab itself.\nLocalised and shown to players.")]
	[ReadOnly]
	public string SubCategory = string.Empty;
	[Tooltip("Localised then shown to player in the Settings menu")]
	[ReadOnly]
	[TextArea(minLines: 4, maxLines: 6)]
	public string TooltipInfo = string.Empty;
	[Tooltip("Shown next to the help text.\nIf there's a machine set it will use its icon (unless overridden here)")]
	public Sprite DisplayIcon;
	[Tooltip("How the value is displayed in the UI")]
	[ReadOnly]
	public EGameModeSettingValueFormat ValueFormat = EGameModeSettingValueFormat.Number;

	[Header("Gameplay")]
	[Tooltip("Determines what the setting actually does in code")]
	[ReadOnly]
	public EGameModeSettingType Setting;
	[Tooltip("The control type in the UI")]
	[ReadOnly]
	public EGameModeSettingControlType ControlType;
	[Tooltip("Default value for this setting.\nNOTE can be overridden for machine-specific settings")]
	[ReadOnly]
	public float DefaultValue;
	[Tooltip("Minimum value for the UI")]
	[ReadOnly]
	public float MinValue;
	[Tooltip("Maximum value for the UI")]
	[ReadOnly]
	public float MaxValue;
	[Tooltip("How much each slider \"step\" is")]
	[ReadOnly]
	public float ValueIncrements;

	[Header("Machine Info")]
	public BuilderInfo MachineInfo;
	public EGameModeFieldName DefaultValueFieldName;

	[Header("Status")]
	[Tooltip("Will be marked as true when the setting is implemented.")]
	public bool isImplemented;

	[HideInInspector]
	public int Priority;

    /// <summary>
    /// Falls back in order: the explicit SubCategory, then the machine's display name, then an
    /// empty string.
    /// </summary>
    public string GetUISubCategory()
    {
	    if (!string.IsNullOrEmpty(SubCategory))
	    {
		    return SubCategory;
	    }
	    
	    if (MachineInfo != default)
	    {
		    return MachineInfo.displayName;
	    }

	    return string.Empty;
    }

    /// <summary>
    /// Uses the same fallback order as the subcategory: the item's own icon, then the machine's
    /// icon, otherwise null.
    /// </summary>
    public Sprite GetUIIcon()
    {
	    if (DisplayIcon != default)
		    return DisplayIcon;
	    
	    if (MachineInfo != default)
	    {
		    return MachineInfo.GetIcon();
	    }

	    return default;
    }

    /// <summary>
    /// A Boolean control takes precedence over the step size. Otherwise a step with a fractional
    /// part makes the value a Float: ValueIncrements 0.5 gives Float, while 5 gives Int.
    /// </summary>
    public EGameModeSettingValueType GetValueType()
    {
	    if (ControlType == EGameModeSettingControlType.Boolean)
	    {
		    return EGameModeSettingValueType.Bool;
	    }

	    if (ValueIncrements % 1 != 0)
	    {
		    return EGameModeSettingValueType.Float;
	    }

	    return EGameModeSettingValueType.Int;
    }

    public string GetFormattedValue(float value)
    {
	    if (ControlType == EGameModeSettingControlType.Boolean)
	    {
		    // FloatToBool treats any value not approximately zero as on, so 1 and -1 both show On.
		    return GameModeSetting.FloatToBool(value) ? "On" : "Off";
	    }

	    switch (ValueFormat)
	    {
		    case EGameModeSettingValueFormat.Number:
			    // N0 rounds to a whole number with group separators (1500 becomes 1,500 under an
			    // English culture); N1 keeps one decimal, so 2.5 stays 2.5.
			    return GetValueType() == EGameModeSettingValueType.Int ? $"{value:N0}" : $"{value:N1}";
		    case EGameModeSettingValueFormat.Percent:
			    // The value is printed as given, not multiplied by 100: 50 shows as 50%.
			    return $"{value:N0}%";
		    case EGameModeSettingValueFormat.Seconds:
			    return $"{value:N0}s";
		    case EGameModeSettingValueFormat.Minutes:
			    return $"{value:N0}m";
		    case EGameModeSettingValueFormat.kW:
			    return $"{value:N0} kW";
		    case EGameModeSettingValueFormat.MJ:
			    return $"{value:N0} Mj";
		    case EGameModeSettingValueFormat.Nm:
			    return $"{value:N0} Nm";
		    default:
			    return value.ToString();
	    }
    }
}
