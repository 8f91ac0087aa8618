/*
 * Keeps the runtime value of every game mode setting, indexed by the setting enum, and moves those
 * values between defaults, save data and typed getters. InitWithDefaultValues must run first: it
 * sizes Values, gives each listed setting its value type and default, and builds a per-machine
 * lookup from field name to setting. LoadModifiedSettings then overwrites values from save data,
 * and SaveModifiedSettings writes back only the values that differ from their defaults. Every
 * value crosses the save boundary as a float, which SettingsRuntimeValue converts to and from its
 * Bool, Int or Float field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Although this is a struct, Values and the lookup are references, so copies of it share the same
/// array and dictionaries.
/// </summary>
public struct GameInstanceSettings
{
    public SettingsRuntimeValue[] Values;

    //machine -> Field name -> setting type
    public Dictionary<int, Dictionary<EGameModeFieldName, EGameModeSettingType>> machineSettingsLookup;

    public bool GetBoolValue(EGameModeSettingType setting)
    {
        // A type mismatch is only logged. The field is still returned and holds its default,
        // because SetFromFloat only writes the field for the current type.
        if (Values[(int)setting].ValueType != EGameModeSettingValueType.Bool)
        {
            Debug.LogError(string.Format("Trying to get Bool value for setting {0} of type: {1}. Will return FALSE.",
                setting, Values[(int)setting].ValueType));
        }

        return Values[(int)setting].BoolValue;
    }

    public int GetIntValue(EGameModeSettingType setting)
    {
        if (Values[(int)setting].ValueType != EGameModeSettingValueType.Int)
        {
            Debug.LogError(string.Format("Trying to get Int value for setting {0} of type: {1}. Will return 0.",
                setting, Values[(int)setting].ValueType));
        }

        return Values[(int)setting].IntValue;
    }

    public float GetFloatValue(EGameModeSettingType setting)
    {
        if (Values[(int)setting].ValueType != EGameModeSettingValueType.Float)
        {
            Debug.LogError(string.Format("Trying to get Float value for setting {0} of type: {1}. Will return 0.0f.",
                setting, Values[(int)setting].ValueType));
        }

        return Values[(int)setting].FloatValue;
    }

    public float GetPercentageValue(EGameModeSettingType setting)
    {
        // Int percentages become fractions; for example, 150 gives 1.5. A non-Int setting logs its
        // error through GetIntValue.
        return (GetIntValue(setting) * 0.01f);
    }

    
    public void InitWithDefaultValues()
    {
        var valuesCount = Enum.GetValues(typeof(EGameModeSettingType)).Length;
        List<GameModeItem> gameModeSettingItems = GameDefines.instance.gameModeSettings.Settings;

        machineSettingsLookup = new Dictionary<int, Dictionary<EGameModeFieldName, EGameModeSettingType>>();

        // Sizes the array to the enum's value count so any setting can be indexed by its enum
        // value; settings missing from the list keep their existing entry, which is zeroed on the
        // first call.
        Array.Resize(ref Values, valuesCount);

        foreach (var gameModeItem in gameModeSettingItems)
        {
            var setting = gameModeItem.Setting;

            Values[(int) setting].ValueType = gameModeItem.GetValueType();
            Values[(int) setting].SetFromFloat(gameModeItem.DefaultValue);

            //fill out stuff so that game can look up easily without doing messy conversions
            if (gameModeItem.MachineInfo != null && gameModeItem.DefaultValueFieldName != EGameModeFieldName.Empty)
            {
                var id = gameModeItem.MachineInfo.uniqueId;
                if (!machineSettingsLookup.TryGetValue(id, out var d))
                {
                    d = new Dictionary<EGameModeFieldName, EGameModeSettingType>();
                    machineSettingsLookup.Add(id, d);
                }

                // Dictionary.Add throws if the same machine lists the same field twice.
                d.Add(gameModeItem.DefaultValueFieldName, setting);
            }
        }
    }

    public void LoadModifiedSettings(List<SaveState.GameModeSettingSaveInfo> gameModeSettingSaveInfos)
    {
        for (var i = 0; i < gameModeSettingSaveInfos.Count; i++)
        {
            int settingType = gameModeSettingSaveInfos[i].settingType;
            float settingValue = gameModeSettingSaveInfos[i].settingValue;

            // Writes through the array element in place and converts using the value type set
            // during initialisation.
            Values[settingType].SetFromFloat(settingValue);
        }
        
        // Runs once, after all saved values have been applied.
        GameState.instance.ApplyInitialRuntimeGameplaySettings();
    }

    public void SaveModifiedSettings(ref List<SaveState.GameModeSettingSaveInfo> gameModeSettings)
    {
        List<GameModeItem> gameModeSettingItems = GameDefines.instance.gameModeSettings.Settings;

        if (gameModeSettings == null)
        {
            gameModeSettings = new List<SaveState.GameModeSettingSaveInfo>();
        }
        else
        {
            gameModeSettings.Clear();
        }

        for (var i = 0; i < gameModeSettingItems.Count; i++)
        {
            var setting = gameModeSettingItems[i].Setting;
            float currentValue = Values[(int) setting].GetFloatValue();

            // Only changed settings are saved: with a default of 1 and a current value of 1.5, an
            // entry holding 1.5 is added; a current value of 1 adds nothing.
            if (!Mathf.Approximately(currentValue, gameModeSettingItems[i].DefaultValue))
            {
                gameModeSettings.Add(new SaveState.GameModeSettingSaveInfo()
                {
                    settingType = (int) setting,
                    settingValue = currentValue
                });
            }
        }
    }
}

/// <summary>
/// Only the field matching ValueType carries meaning; SetFromFloat leaves the other two untouched.
/// </summary>
public struct SettingsRuntimeValue
{
    public EGameModeSettingValueType ValueType;

    public bool BoolValue;
    public int IntValue;
    public float FloatValue;

    public void SetFromFloat(float value)
    {
        switch (ValueType)
        {
            case EGameModeSettingValueType.Bool:
                BoolValue = GameModeSetting.FloatToBool(value);
                break;
            case EGameModeSettingValueType.Int:
                // Mathf.RoundToInt rounds halves to the even integer, so 2.5 stores 2 and 3.5
                // stores 4.
                IntValue = Mathf.RoundToInt(value);
                break;
            case EGameModeSettingValueType.Float:
                FloatValue = value;
                break;
        }
    }

    public float GetFloatValue()
    {
        switch (ValueType)
        {
            case EGameModeSettingValueType.Bool:
                return GameModeSetting.BoolToFloat(BoolValue);
            case EGameModeSettingValueType.Int:
                return IntValue;
            case EGameModeSettingValueType.Float:
                return FloatValue;
        }

        // Reached only for a ValueType outside the three handled cases.
        return 0f;
    }

    public override string ToString()
    {
        string str;

        switch (ValueType)
        {
            case EGameModeSettingValueType.Bool:
                str = String.Format("{0}", BoolValue);
                break;
            case EGameModeSettingValueType.Int:
                str = String.Format("{0}", IntValue);
                break;
            case EGameModeSettingValueType.Float:
                str = String.Format("{0}", FloatValue);
                break;
            default:
                str = base.ToString();
                break;
        }

        return str;
    }
}
