/*
 * Registers developer console commands for the in-game terminal. Each public static method tagged
 * with RegisterCommand handles one command and receives CommandArg values, and the matching
 * *_Autocomplete methods fill suggestion lists for it. Most handlers look up their target in the
 * GameDefines databases or in live singletons such as GameState and Player: by unique id when the
 * text parses as an integer, otherwise by asset or display name ignoring case. Changes go either
 * straight into local state or through NetworkMessageRelay. Most successful commands end with
 * CloseTerminal, and the set and preset game mode commands finish with
 * ApplyChangesToGameModeSettings so cached settings pick up the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommandTerminal;
using FMOD.Studio;
using FMODUnity;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Mirror;
using Multiplayer.Actions.NetworkActions;

/// <summary>
/// Holds no instance state: every member is static, and the only shared static data are the
/// constants and the language alias table below.
/// </summary>
public class PlayerConsoleCheats
{
    /// <summary>
    /// Culture-insensitive, case-insensitive comparison shared by the name and search-term matches
    /// below.
    /// </summary>
    private const StringComparison IC_COMPARE = StringComparison.InvariantCultureIgnoreCase;

    /// <summary>
    /// Rich-text colours for the three category tags printed by TeleportList.
    /// </summary>
    private const string TELEPORT_COLOUR_TERMINAL = "#FBBE15";
    private const string TELEPORT_COLOUR_PLAYER = "#81C4DE";
    private const string TELEPORT_COLOUR_DEBUG = "#1DB01A";

    /// <summary>
    /// Label colours for FindTermInAssets output, one for each database that Search walks.
    /// </summary>
    private const string HELP_COLOUR_RESOURCE = "#FBBE15";
    private const string HELP_COLOUR_UNLOCK = "#81C4DE";
    private const string HELP_COLOUR_UPGRADE = "#1DB01A";
    private const string HELP_COLOUR_KEYITEM = "#4BAE15";
    private const string HELP_COLOUR_DATABANK = "#FB4EA5";
    private const string HELP_COLOUR_NARRATIVE = "#FB3E15";

    /// <summary>
    /// Preamble that Help prints above the command list when it is called with no argument.
    /// </summary>
    private const string HELP_TEXT =
@"Use Shift+~ to extend the console to full height.
Any cheat that accepts an 'id' (e.g. adding a resource) can handle both the object unique id (number) or the object name (e.g. ""BB_Floor_Concrete_1x1"").
You can run multiple commands delimited by semi-colon "";"". For example ""fill_inventory; tp lima; alltech""
Pressing Shift+Enter when running a command will prevent the Terminal from automatically closing.";


    /// <summary>
    /// Keywords recognised by SetGameModeSetting. Both are matched with ==, so only lower case is
    /// accepted, and both are offered as extra autocomplete entries.
    /// </summary>
    private const string GAME_MODE_SETTINGS_DEFAULT = "default";
    private const string GAME_MODE_SETTINGS_OVERRIDES = "overrides";

    /// <summary>
    /// Maps extra codes typed into setlang onto the codes passed to the localization manager; for
    /// example 'tc' becomes 'zh-TW' before any lookup. SetLanguage_Autocomplete reads the table in
    /// reverse to suggest these aliases.
    /// </summary>
    private static readonly Dictionary<string, string> _customLanguageCodes = new()
    {
        { "pt", "br" },
        { "sc", "zh" },
        { "tc", "zh-TW" }
    };

    /// <summary>
    /// Runs a command line through the shell first and then pushes the same text onto the terminal
    /// history, in that order.
    /// </summary>
    public static void RunCommand(string command)
    {
        Terminal.Shell.RunCommand(command);
        Terminal.History.Push(command);
	}

    #region General Game

    /// <summary>
    /// With no argument, prints HELP_TEXT and then one line per registered command: its name padded
    /// to 18, its help, and any aliases in grey. With one argument, looks up the upper-cased text
    /// as a command name and prints that command's help, aliases and hint. If no command has that
    /// name, the argument goes to Search, so 'help copper' searches the databases.
    /// </summary>
    [RegisterCommand("help|h|?",
                        Help = "Display all available commands, or help about a specific command, or find something in the game's content",
                        MaxArgCount = 1,
                        Hint = "\n" +
                        "help                     : List all available commands\n" +
                        "help add                 : Information about the \"help\" command\n" +
                        "help copper              : Search all the game databases for anything matching \"copper\" and display its information")]
    public static void Help(CommandArg[] args)
    {
        // Width of the name column. PadRight never truncates, so names of 18 characters or more
        // simply push the colon further right.
        int wordSpace = 18;

        if (args.Length == 0)
        {
            Terminal.Log(HELP_TEXT + "\n---------------");

            foreach (var (name, cmdInfo) in Terminal.Shell.Commands)
            {
                string line = $"{name.PadRight(wordSpace)}: {cmdInfo.help}";

                if (cmdInfo.aliases.Count > 0)
                {
                    line += " <color=grey>(aliases: " + string.Join(", ", cmdInfo.aliases) + ")</color>";
                }

                Terminal.Log(line);
            }

            return;
        }

        // Upper-cased only for the command lookup. Search below receives the original args, which
        // does not matter there because its matching ignores case.
        var search = args[0].String.ToUpper();
        if (Terminal.Shell.TryGetCommand(search, out var info))
        {
            var lines = new List<string>();

            if (!string.IsNullOrEmpty(info.help))
            {
                lines.Add($"{info.help}");
            }
            if (info.aliases.Count > 0)
            {
                // Lists the primary name first, then every alias.
                lines.Add("Aliases: " + info.name + ", " + string.Join(", ", info.aliases));
            }
            if (!string.IsNullOrEmpty(info.hint))
            {
                lines.Add("Usage: " + info.hint);
            }

            // A command with no help, aliases or hint prints nothing at all.
            if (lines.Count > 0)
            {
                Terminal.Log(string.Join("\n", lines));
            }
        }
        else
        {
            Search(args);
        }
    }

    /// <summary>
    /// Changes no tech state here. It sends a CheatAction carrying DiscoverAndUnlockAllTech through
    /// NetworkMessageRelay, and the receiving side carries out the unlock.
    /// </summary>
    [RegisterCommand("medieval_man|alltech|tech|at",
                        Help = "Unlock and activate all tech")]
    public static void UnlockAllTech(CommandArg[] _)
    {
        NetworkMessageRelay.instance.SendNetworkAction(new CheatAction
        {
            info = new CheatInfo { cheatCode = CheatInfo.ECheatCode.DiscoverAndUnlockAllTech }
        });
        CloseTerminal();
    }

    /// <summary>
    /// Same relay pattern as UnlockAllTech, but with the GiveAllScans cheat code.
    /// </summary>
    [RegisterCommand("scanall|st",
                        Help = "Gives all scans for all available Unlocks")]
    public static void GiveTechScans(CommandArg[] _)
    {
        NetworkMessageRelay.instance.SendNetworkAction(new CheatAction
        {
            info = new CheatInfo { cheatCode = CheatInfo.ECheatCode.GiveAllScans }
        });
        CloseTerminal();
    }

    /// <summary>
    /// Parses the first argument as an UpgradeType name, ignoring case, and writes the second
    /// argument into that upgrade's slot in GameState.upgradeStates, indexed by the enum's integer
    /// value. Int upgrades store the number as given. Float upgrades store it as a percentage, so
    /// 'upgrade AssemblerSpeed 150' stores 1.5f if that upgrade is a float one.
    /// </summary>
    [RegisterCommand("upgrade|up", 
                        Help = "Sets a specific upgrade value, overriding tech tree upgrades",
                        MinArgCount = 2, 
                        MaxArgCount = 2,
	                    AutocompleteMethod = nameof(SetUpgrade_Autocomplete),
                        Hint = "\n" +
                        "upgrade CrankDuration 200    : Sets the value of the Crank Duration upgrade to 200 (actual affect depends on implementation)\n" +
                        "upgrade AssemblerSpeed 150   : Sets the value of the Assembler Speed upgrade to 150 (actual affect depends on implementation)")]
    public static void SetUpgrade(CommandArg[] args)
    {
        var upgradeName = args[0].String;
        // Always read as an integer; for float upgrades the scaling below supplies the fraction.
        var upgradeValue = args[1].Int;

        if (Enum.TryParse(upgradeName, true, out UpgradeType spawnType))
        {
            if (GameState.instance.upgradeStates[(int)spawnType].isIntUpgrade)
            {
                GameState.instance.upgradeStates[(int)spawnType].intVal = upgradeValue;
            }
            else
            {
                // Percent to fraction: 200 becomes 2.0f and 5 becomes 0.05f.
                GameState.instance.upgradeStates[(int)spawnType].floatVal = (upgradeValue * 0.01f);
            }
            // The 0.2 second delay keeps the confirmation line on screen briefly before the
            // terminal closes.
            CloseTerminal($"Set <b>{spawnType}</b> to {upgradeValue}", 0.2f);
        }
        else
        {
            Terminal.Log(TerminalLogType.Error, "Invalid upgrade type: {0}", upgradeName);
        }
    }

	/// <summary>
	/// Suggests UpgradeType names that contain the typed text.
	/// </summary>
	public static void SetUpgrade_Autocomplete(string term, List<string> results)
	{
        AutocompleteFromEnum<UpgradeType>(term, results);
	}

    /// <summary>
    /// The argument count picks the mode. With no argument it lists every setting. With one,
    /// 'default' resets everything, 'overrides' prints the saved overrides, and any other text
    /// filters the listing. With two, it sets one setting, parsing the value by that setting's
    /// stored value type.
    /// </summary>
    [RegisterCommand("gamemodesetting|gms",
                        Help = "Sets a specific game mode setting value, overriding the current setting",
                        MinArgCount = 0,
                        MaxArgCount = 2,
                        AutocompleteMethod = nameof(SetGameModeSetting_Autocomplete),
                        Hint = "\n" +
                        "gamemodesetting General_CatSounds true       : Sets the value of the Cat Sounds setting to true (actual affect depends on implementation)\n" +
                        "gms General_SmelterRecipeCostMultiplier 0.5  : Sets the value of the Smelter Recipe Cost Multiplier to 0.5 (actual affect depends on implementation)\n" +
                        "gms Player_                                  : Lists the current value of all settings prefixed with 'Player_'\n" +
                        "gms                                          : Lists the current value of all settings\n" +
                        "gms overrides                                : Lists only the overriden values\n" +
                        "gms default                                  : Sets all values to their configured default values\n" +
                        "gms Machines_Drill1DigsPerMinute default     : Sets the value of the Drill Dig Rate value to the default configured value for the setting")]
    public static void SetGameModeSetting(CommandArg[] args)
    {
        // Every zero- and one-argument form ends in printed output rather than a change to a
        // single setting.
        if (args.Length < 2)
        {
            string arg = "";
            if (args.Length == 1)
            {
                arg = args[0].String;

                if (arg == GAME_MODE_SETTINGS_DEFAULT)
                {
                    // Read here only to reach each definition's MachineInfo.
                    var settingsList = GameDefines.instance.gameModeSettings.Settings;

                    // Restores every setting value in GameState to its default before the machine
                    // overrides below are reinitialised.
                    GameState.instance.gameModeSettings.InitWithDefaultValues();

                    // Also reset any overriden machine settings
                    for (int i = 0; i < settingsList.Count; i++)
                    {
                        BuilderInfo builder = settingsList[i].MachineInfo;
                        // Only definitions whose MachineInfo implements IMachineDefinition take
                        // part; settings without a machine are skipped.
                        if (builder != null && builder is IMachineDefinition definition)
                        {
                            definition.InitOverrideSettings();
                        }
                    }

                    // Clearing the keyword makes the code below skip the overrides branch and list
                    // every setting, so 'gms default' resets and then prints the full table.
                    arg = "";
                }

                // Prints SaveState's saved override entries, one 'Setting = value' line each. The
                // type is cast back from its stored int, and the value is always shown as the
                // stored float.
                if (arg == GAME_MODE_SETTINGS_OVERRIDES)
                {
                    string overridenSettings = string.Empty;

                    foreach (var saveInfo in SaveState.instance.gameModeSettings)
                    {
                        EGameModeSettingType settingIndex = (EGameModeSettingType)saveInfo.settingType;
                        float settingValue = saveInfo.settingValue;

                        overridenSettings += $"{settingIndex} = {settingValue}\n";
                    }

                    Terminal.Log(overridenSettings);
                    return;
                }
            }

            // Reached with no argument, with a search term, or after a reset; an empty string
            // lists everything.
            ListGameModeSettings(arg);
            return;
        }

        var setting = args[0].String;

        // Enum.TryParse ignores case here, so 'general_catsounds' and 'General_CatSounds' name the
        // same setting.
        if (Enum.TryParse(setting, true, out EGameModeSettingType spawnType))
        {
            // Bound by ref to GameState's Values; each write below goes through values[index] into
            // that array.
            ref var values = ref GameState.instance.gameModeSettings.Values;
            GameDefines gameDefines = GameDefines.instance;

            // 'default' as the value is checked before the type branches, so it is accepted for
            // every value type. The configured DefaultValue comes from GameDefines as a float and
            // is passed to SetFromFloat.
            if (args[1].String == GAME_MODE_SETTINGS_DEFAULT)
            {
                float value1 = gameDefines.GetGameModeSettingByType(spawnType).DefaultValue;
                var valRef = values[(int)spawnType];
                valRef.SetFromFloat(value1);
                CloseTerminal($"Set <b>{spawnType}</b> to {valRef}", 0.2f);
            }
            else if (values[(int)spawnType].ValueType == EGameModeSettingValueType.Int)
            {
                var newValue = args[1].Int;
                values[(int)spawnType].IntValue = newValue;
                CloseTerminal($"Set <b>{spawnType}</b> to {newValue}", 0.2f);
            }
            else if (values[(int)spawnType].ValueType == EGameModeSettingValueType.Float)
            {
                var newValue = args[1].Float;
                values[(int)spawnType].FloatValue = newValue;
                CloseTerminal($"Set <b>{spawnType}</b> to {newValue}", 0.2f);
            }
            else
            {
                var boolValue = args[1].Bool;
                values[(int)spawnType].BoolValue = boolValue;
                CloseTerminal($"Set <b>{spawnType}</b> to {boolValue}", 0.2f);
            }

            // Runs only after a value was set; an unknown setting name logs an error and changes
            // nothing. CloseTerminal above only schedules the close, so this still runs in the
            // same call.
            ApplyChangesToGameModeSettings();
        }
        else
        {
            Terminal.Log(TerminalLogType.Error, "Invalid game mode setting type: {0}", setting);
        }
    }

    /// <summary>
    /// Offers the enum names plus the two keywords, so 'def' suggests 'default' as well as any
    /// setting containing 'def'.
    /// </summary>
    public static void SetGameModeSetting_Autocomplete(string term, List<string> results)
    {
        AutocompleteFromEnum<EGameModeSettingType>(term, results, new List<string>
        {
            GAME_MODE_SETTINGS_DEFAULT,
            GAME_MODE_SETTINGS_OVERRIDES
        });
    }

    /// <summary>
    /// Takes the first preset whose asset name or display name equals the argument, ignoring case,
    /// and rebuilds the settings from it: every value is reset to default, the preset's entries are
    /// loaded as overrides, and the result is saved into SaveState. A listing of the preset's
    /// values goes to both the Unity log and the terminal. Unknown names change nothing and are
    /// reported only through Debug.LogWarning.
    /// </summary>
    [RegisterCommand("gamemodepreset|gmp",
                        Help = "Applies a game mode preset",
                        MinArgCount = 1,
                        MaxArgCount = 1,
                        AutocompleteMethod = nameof(SetGameModePreset_Autocomplete),
                        Hint = "\n" +
                        "Accepts under the name of the preset object or the display name\n" +
                        "gmp Standard                     : Applies the default preset using its display name\n" +
                        "gmp GamePreset_Easy              : Applies the Easy preset using its asset name")]
    public static void SetGameModePreset(CommandArg[] args)
    {
        var preset = args[0].String;
        var presetsList = FlowManager.instance.gameModeSettings.Presets;
        for (int i = 0; i < presetsList.Count; i++)
        {
            var p = presetsList[i];
            if (p.name.Equals(preset, IC_COMPARE) || p.DisplayName.Equals(preset, IC_COMPARE))
            {
                var message = $"Preset applied: {p.name} - {p.DisplayName}\n{p.DisplaySubTitle}\n---------- {p.Settings.Count} settings ----------\n";
               
                // Holds the preset's entries in SaveState's int-type, float-value form so they can
                // go through LoadModifiedSettings.
                List<SaveState.GameModeSettingSaveInfo> overrides = new(p.Settings.Count);
                for (int j = 0; j < p.Settings.Count; j++)
                {
                    var ps = p.Settings[j];
                    // The listing shows each value in the form its setting definition formats it,
                    // while the raw float is what goes into the overrides.
                    message += $"{ps.Setting}: {GameDefines.instance.GetGameModeSettingByType(ps.Setting).GetFormattedValue(ps.Value)}\n";
                    overrides.Add(new SaveState.GameModeSettingSaveInfo { settingType = (int)ps.Setting, settingValue = ps.Value });
                }

                // Order matters. Resetting first returns settings the preset does not mention to
                // their defaults instead of keeping earlier overrides. Saving afterwards writes
                // the combined result into SaveState.gameModeSettings, the list that 'gms
                // overrides' prints.
                GameState.instance.gameModeSettings.InitWithDefaultValues();
                GameState.instance.gameModeSettings.LoadModifiedSettings(overrides);
                GameState.instance.gameModeSettings.SaveModifiedSettings(ref SaveState.instance.gameModeSettings);

                // Passing the preset as context ties the Unity console entry to that asset.
                Debug.Log(message, p);
                Terminal.Log(message);
                ApplyChangesToGameModeSettings();
                return;
            }
        }

        Debug.LogWarning($"Couldn't find preset: {preset}. No changes made.");
    }

    /// <summary>
    /// Suggests the asset names of presets whose asset name or display name contains the term; an
    /// empty term lists them all.
    /// </summary>
    public static void SetGameModePreset_Autocomplete(string term, List<string> results)
    {
        var termIsEmpty = string.IsNullOrEmpty(term);
        var presetsList = FlowManager.instance.gameModeSettings.Presets;
        for (int i = 0; i < presetsList.Count; i++)
        {
            var info = presetsList[i];
            if (termIsEmpty || info.name.Contains(term, IC_COMPARE) || info.DisplayName.Contains(term, IC_COMPARE))
            {
                results.Add(info.name);
            }
        }
    }

    /// <summary>
    /// Prints one line per setting definition: the enum name in colour, then the current value
    /// formatted by its value type. A non-empty term keeps only settings whose enum name or display
    /// name contains it, ignoring case.
    /// </summary>
    private static void ListGameModeSettings(string searchTerm = "")
    {
        string settings = string.Empty;
        bool isSearch = !string.IsNullOrEmpty(searchTerm);

        var settingsList = GameDefines.instance.gameModeSettings.Settings;
        var settingsValues = GameState.instance.gameModeSettings.Values;
        for (int i = 0; i < settingsList.Count; i++)
        {
            EGameModeSettingType settingIndex = settingsList[i].Setting;
            if (isSearch && 
                !Enum.GetName(typeof(EGameModeSettingType), settingIndex).Contains(searchTerm, IC_COMPARE) &&
                !settingsList[i].DisplayName.Contains(searchTerm, IC_COMPARE))
            {
                continue;
            }

            // Values is indexed here by list position i but elsewhere by (int)setting, so the two
            // agree only while the definition list holds the settings in enum order.
            var value = settingsValues[i];
            string text = "";
            switch (value.ValueType)
            {
                case EGameModeSettingValueType.Bool:
                    text = $"{value.BoolValue}";
                    break;
                case EGameModeSettingValueType.Int:
                    text = $"{value.IntValue}";
                    break;
                // Any value type other than Bool or Int is printed as a float.
                default:
                    text = $"{value.FloatValue}";
                    break;
            }

            string line = $"<color=#94D4DE>{settingIndex}</color> {text}";
            settings += $"{line}\n";
        }

        Terminal.Log(settings);
    }

    /// <summary>
    /// Pushes changed setting values out to the systems that cache them: the runtime gameplay
    /// settings in GameState, the override settings of every buildable that is a machine
    /// definition, and the OverriddenGameModeSettingsUI list if one is found.
    /// </summary>
    private static void ApplyChangesToGameModeSettings()
    {
        // Trigger refresh of settings which have runtime overrides from decorator
        GameState.instance.ApplyInitialRuntimeGameplaySettings();

        // Re-run override settings for all machines
        foreach (BuilderInfo builder in GameDefines.instance.buildableResources)
        {
            if (builder is IMachineDefinition definition)
            {
                definition.InitOverrideSettings();
            }
        }

        // FindObjectOfType returns only an active object by default, so the list is rebuilt only
        // while that UI is present.
        OverriddenGameModeSettingsUI display = UnityEngine.Object.FindObjectOfType<OverriddenGameModeSettingsUI>();
        if (display != null)
        {
            display.RebuildList();
        }
    }

    /// <summary>
    /// With no argument, flips the fastAutoSave cheat flag; with one, sets it to the parsed bool.
    /// The save intervals in the hint are not set here.
    /// </summary>
    [RegisterCommand("autosave_speed",
                        Help = "Toggles autosave speed - normal or FAST",
                        MaxArgCount = 1,
                        Hint = "\n" +
                        "autosave_speed           : Toggles between normal autosave (every 60 seconds) and fast (every 3 seconds)\n" +
                        "autosave_speed true      : Turn on Fast Auto Save - rapidly save every 3 seconds\n" +
                        "autosave_speed false     : Turn off Fast Auto Save - save slowly every 60 seconds (or, how some might call it, a minute)")]
    public static void ChangeAutoSaveSpeed(CommandArg[] args)
    {
        // Starts as the opposite of the current flag so the bare command toggles.
        bool state = !Player.instance.cheats.fastAutoSave;

        if (args.Length != 0)
        {
            state = args[0].Bool;
        }
        
        Player.instance.cheats.fastAutoSave = state;

        Terminal.Log($"Set Fast Auto Save to: {state}");
        // Passes no message because the new state was already logged above; the close waits half a
        // second.
        CloseTerminal(null, 0.5f);
    }

    /// <summary>
    /// Flips HUD visibility, then copies the resulting visibility into SettingsMenu.hudEnabled so
    /// the settings value follows the actual HUD state.
    /// </summary>
    [RegisterCommand("hud",
                        Help = "Toggle the HUD on and off")]
    public static void ToggleHUD(CommandArg[] _)
    {
        var uiManager = UIManager.instance;
        uiManager.hud.ToggleHUD(!uiManager.hud.isVisible);
        SettingsMenu.hudEnabled = uiManager.hud.isVisible;
        CloseTerminal();
    }

    /// <summary>
    /// Finds the first key item that matches the argument by unique id (when it parses as an
    /// integer) or by asset or display name, ignoring case. With a second argument it adds or
    /// consumes that item; without one it toggles, using CheckForKeyItem. If nothing matches,
    /// nothing is changed or logged.
    /// </summary>
    [RegisterCommand("key_item|ki",
                        Help = "Toggle a Key Item on or off",
                        MinArgCount = 1,
                        MaxArgCount = 2,
                        AutocompleteMethod = nameof(KeyItem_Autocomplete),
                        Hint = "\n" +
                        "To see list of all available key items use command: <b>list_keyitems</b>\n" +
                        "key_item CNRY_Key true   : Will toggle CNRY_Key On\n" +
                        "key_item CNRY_Key false  : Will toggle CNRY_Key Off\n" +
                        "key_item CNRY_Key        : Will toggle CNRY_Key On if it's currently Off, and Off if it's currently On")]
    public static void KeyItem(CommandArg[] args)
    {
        var key = args[0].String;
        // Null means no explicit state was given; it is resolved to a toggle once the item is
        // found.
        var newState = args.Length > 1 ? args[1].Bool : (bool?)null;
        var isStateValid = int.TryParse(key, out int uniqueId);
        var items = GameDefines.instance.keyItemEntries;
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            // && binds tighter than ||, so the id test counts only when the key is numeric, while
            // the two name tests always apply.
            if (isStateValid && item.uniqueId == uniqueId ||
                item.name.Equals(key, IC_COMPARE) ||
                item.displayName.Equals(key, IC_COMPARE))
            {
                if (!newState.HasValue)
                {
                    // Toggle: an item the player holds is consumed, and one they lack is added.
                    newState = !GameState.instance.CheckForKeyItem(item);
                }

                if (newState.Value)
                {
                    GameState.instance.AddKeyItem(item);
                }
                else
                {
                    GameState.instance.ConsumeKeyItem(item);
                }

                CloseTerminal($"Set Key Item: {item.displayName} to: {newState.Value}", 0.3f);
                return;
            }
        }
    }

    /// <summary>
    /// Suggests asset names, matching the term against both asset and display names.
    /// </summary>
    public static void KeyItem_Autocomplete(string term, List<string> results)
    {
        var termIsEmpty = string.IsNullOrEmpty(term);
        var items = GameDefines.instance.keyItemEntries;
        for (int i = 0; i < items.Count; i++)
        {
            var info = items[i];
            if (termIsEmpty || info.name.Contains(term, IC_COMPARE) || info.displayName.Contains(term, IC_COMPARE))
            {
                results.Add(info.name);
            }
        }
    }

    /// <summary>
    /// Prints the build branch and changeset from GameDefines' source control data as 'branch @
    /// changeset'.
    /// </summary>
    [RegisterCommand("cs", 
                        Help = "Print the current build's changeset")]
    public static void PrintChangeset(CommandArg[] _)
    {
        Terminal.Log(GameDefines.instance.sourceControlData.BuildBranch + " @ " + GameDefines.instance.sourceControlData.BuildChangeset);
    }

    /// <summary>
    /// Resolves the argument ('en' when omitted) first through the alias table and then against the
    /// localization manager. It tries the text as a language code before trying it as a language
    /// name. The first form found among the manager's known codes or names, compared ordinally
    /// ignoring case, becomes current; otherwise only a warning is logged.
    /// </summary>
    [RegisterCommand("setlang|l",
                        Help = "Set the current game language",
                        MinArgCount = 0, 
                        MaxArgCount = 1,
                        AutocompleteMethod = nameof(SetLanguage_Autocomplete),
                        Hint = "\n" +
						"setlang                    : Will set the language to English (en)\n" +
                        "setlang english            : Will set the language to English (en)\n" +
                        "setlang fr                 : Will set the language to French (fr)\n" +
                        "setlang tc                 : Will set the language to Traditional Chinese (zh-TW)")]
	public static void SetLanguage(CommandArg[] args)
	{
        string language = args.Length == 0 ? "en" : args[0].String;
        if (_customLanguageCodes.TryGetValue(language, out var overrideLanguage))
        {
            language = overrideLanguage;
        }

        // The same text is resolved both ways: GetLanguageCode treats it as a language name and
        // GetLanguageFromCode treats it as a code, so either a name or a code can be typed.
        string languageCode = LocalizationManager.GetLanguageCode(language);
        string languageName = LocalizationManager.GetLanguageFromCode(language);

        // The code branch is checked first; the name branch is tried only if no known code came
        // back.
        if (!string.IsNullOrEmpty(languageCode) && 
             LocalizationManager.GetAllLanguagesCode().Contains(languageCode, StringComparer.OrdinalIgnoreCase))
        {
            LocalizationManager.CurrentLanguageCode = languageCode;
        }
        else if (!string.IsNullOrEmpty(languageName) && 
             LocalizationManager.GetAllLanguages().Contains(languageName, StringComparer.OrdinalIgnoreCase))
        {
            LocalizationManager.CurrentLanguage = languageName;
        }
        else
        {
            Debug.LogWarning($"Couldn't set language from: {language}");
        }
    }

    /// <summary>
    /// Suggests every known language code that contains the term, and after each one any custom
    /// alias that maps to it. Aliases appear only when their target code passes the filter: typing
    /// 'tc' does not match 'zh-TW', so 'tc' is not offered through it.
    /// </summary>
    public static void SetLanguage_Autocomplete(string term, List<string> results)
    {
        var isTerm = !string.IsNullOrEmpty(term);
        foreach (var code in LocalizationManager.GetAllLanguagesCode())
        {
            if (isTerm && !code.Contains(term, IC_COMPARE))
            {
                continue;
            }

            results.Add(code);

            // Hack to also expose our custom language codes, since these can override existing languages
            foreach (var (customCode, replacement) in _customLanguageCodes)
            {
                if (replacement == code)
                {
                    results.Add(customCode);
                }
            }
        }
    }

    #endregion

    #region Searching Databases

    /// <summary>
    /// Treats each shell argument as one term and lists objects whose text contains all of them, so
    /// 'find iron ore' needs both words. Runs FindTermInAssets over resources, unlocks, upgrades,
    /// key items, databank entries and narrative entries in that order, appending to one string
    /// that is logged once at the end.
    /// </summary>
    [RegisterCommand("search|find|/", 
                        Help = "Searches all the game databases for the given term", 
                        Hint = "\n" +
                        "find ore                 : Search the game for anything containing \"ore\" in its information\n" +
                        "find iron ore            : Search the game for anything containing BOTH \"iron\" and \"ore\" in its information")]
    public static void Search(CommandArg[] args)
    {
        // No terms means no output.
        if (args.Length <= 0)
        {
            return;
        }

        var _ = args[0].String.ToUpper();
        var gameDefines = GameDefines.instance;

        var searchTerms = new List<string>();
        foreach (var term in args)
        {
            searchTerms.Add(term.String);
        }

        // For example, 'find iron ore' gives the header 'Matches for <b>iron</b> AND <b>ore</b>:'.
        string matches = $"Matches for <b>{string.Join($"</b> AND <b>", searchTerms)}</b>:\n";

        // Each lambda supplies the text searched besides the asset name. Key items add only their
        // display name; narrative entries add both texts and their VO key.
        FindTermInAssets(gameDefines.resources, "RESOURCE", HELP_COLOUR_RESOURCE, ref matches, searchTerms, (res) => res.displayName + res.description);
        FindTermInAssets(gameDefines.unlocks, "UNLOCK", HELP_COLOUR_UNLOCK, ref matches, searchTerms, (res) => res.displayName + res.description);
        FindTermInAssets(gameDefines.upgrades, "UPGRADE", HELP_COLOUR_UPGRADE, ref matches, searchTerms, (res) => res.displayName + res.description);
        FindTermInAssets(gameDefines.keyItemEntries, "KEY_ITEM", HELP_COLOUR_KEYITEM, ref matches, searchTerms, (res) => res.displayName);
        FindTermInAssets(gameDefines.databankEntries, "DATA_BANK", HELP_COLOUR_DATABANK, ref matches, searchTerms, (res) => res.title + res.longDescription);
        FindTermInAssets(gameDefines.narrativeEntries, "NARRATIVE", HELP_COLOUR_NARRATIVE, ref matches, searchTerms, (res) => res.shortText + res.longText + res.shortTextVOKey);

        Terminal.Log(matches);
    }

    /// <summary>
    /// Appends one line per matching object to output: the coloured label padded to 15, the unique
    /// id padded to 5, then the asset name. For example, 'find 7' lists the object with id 7 in
    /// each database rather than names containing '7'. With text terms, every term must appear,
    /// ignoring case, in the asset name joined to the extra text.
    /// </summary>
    private static void FindTermInAssets<T>(
        IList<T> objects, 
        string label, 
        string colour, 
        ref string output, 
        List<string> searchTerms, 
        Func<T, string> additionalMatcher) where T : UniqueIdScriptableObject
    {
        // Implicit search criteria - if we're only searching for 1 thing and it's a number,
        // look for an object with a matching unique id instead of a name/description/context match
        int tryParseId = -1;
        // When TryParse fails, searchById is false and tryParseId is never read.
        bool searchById = searchTerms.Count == 1 && int.TryParse(searchTerms[0], out tryParseId);

        string labelColourTagOpen = $"<color={colour}>";
        string labelColourTagClose = "</color>";
        // Adding the label with padding statically here as opposed to on each loop for efficiency
        string labelKeywordName = $"{labelColourTagOpen}{label.PadRight(15)}{labelColourTagClose}";
        
        for (int i = 0; i < objects.Count; i++)
        {
            T gameObj = objects[i];
            bool matchesSearch = true;
            
            if (searchById)
            {
                matchesSearch = tryParseId == gameObj.uniqueId;
            }
            else
            {
                // The space keeps the end of the name from running into the start of the extra
                // text and forming a match that exists in neither.
                string searchObjectText = gameObj.name + " " + additionalMatcher(gameObj);
                for (int j = 0; j < searchTerms.Count; j++)
                {
                    string term = searchTerms[j];
                    // The first missing term ends the check for that object.
                    if (!searchObjectText.Contains(term, IC_COMPARE))
                    {
                        matchesSearch = false;
                        break;
                    }
                }
            }

            if (matchesSearch)
            {
                // Ids longer than five digits are not cut; they just push the name further right.
                output += $"{labelKeywordName}{gameObj.uniqueId.ToString().PadRight(5)}{gameObj.name}\n";
            }
        }
    }

    #endregion

    #region Player

    /// <summary>
    /// Tries the argument as, in order, coordinates, a debug spawn name, a production terminal and
    /// another player, and acts on the first kind that matches. An argument that matches none of
    /// them does nothing and logs nothing. With no argument it respawns like the menu option, and
    /// it refuses while a respawn is already running.
    /// </summary>
    [RegisterCommand("teleport|tp", 
                        Help = "Respawn or Teleport to a specific point", 
		                AutocompleteMethod = nameof(Teleport_Autocomplete),
                        Hint = "\n" +
                        "tp                 : Respawn to the closest respawn point in-world, like from the menu\n" +
                        "tp xray            : Teleport to a Production Terminal\n" +
                        "tp debug_name      : Teleport to a Debug position set by designers\n" +
                        "tp 10,5,25         : Teleport to specific coordinates\n" +
                        "tp player_name     : When in a Multiplayer game, teleport to the player by name\n" +
                        "tp host            : When in a Multiplayer game, teleport to the host player\n" +
                        "tp 1               : When in a Multiplayer game, teleport to the player by index")]
    public static void Teleport(CommandArg[] args)
    {
        var fpController = Player.instance.fpcontroller;
        if (fpController.respawning)
        {
            Terminal.Log(TerminalLogType.Warning, "Player is already respawning, your horses - please hold them.");
            return;
        }

        if (args.Length == 0)
        {
            fpController.Respawn();
            return;
        }

        var targetName = args[0].String;
        // Parsed up front for the player-index match at the end. A number that is also a debug
        // spawn or terminal name resolves to those first.
        var isTargetIdValid = int.TryParse(targetName, out int targetId);

        //User specifies a position
        string[] splitCoords = targetName.Split(",");
        // Needs exactly three comma-separated parts that each parse as floats, such as '10,5,25';
        // spaces around the parts are trimmed. Anything else falls through to the name lookups.
        if (splitCoords.Length == 3 &&
            float.TryParse(splitCoords[0].Trim(), out var x) &&
            float.TryParse(splitCoords[1].Trim(), out var y) &&
            float.TryParse(splitCoords[2].Trim(), out var z))
        {
            fpController.TeleportTo(new Vector3(x, y, z));

            CloseTerminal();
            return;
        }

        //Debug spawners
        if (GameState.instance.TryGetDebugSpawnInfo(targetName, out PlayerSpawnInfo debugSpawnInfo))
        {
            fpController.TeleportToSpawnInfo(debugSpawnInfo);

            CloseTerminal();
            return;
        }

        //Search for terminals
        for (int i = 0; i < GameDefines.instance.prodTerminalConfigs.Count; i++)
        {
            var terminal = GameDefines.instance.prodTerminalConfigs[i];
            // A single-character argument also matches the first terminal whose display name
            // starts with it, ignoring case, which is the alias TeleportList prints. Longer text
            // must equal the asset or display name.
            if (terminal.name.Equals(targetName, IC_COMPARE) || terminal.displayName.Equals(targetName, IC_COMPARE) || (targetName.Length == 1 && terminal.displayName.StartsWith(targetName, IC_COMPARE)))
            {
                if (GameState.instance.TryGetProductionTerminalSpawnInfo(terminal, out PlayerSpawnInfo terminalSpawnInfo))
                {
                    fpController.TeleportToSpawnInfo(terminalSpawnInfo);
                    CloseTerminal();
                }
                else
                {
                    Terminal.Log(TerminalLogType.Warning, $"No spawn point found associated with PT: {terminal.displayName}");
                }

                // A matched terminal ends the search even without a spawn point, so players are
                // not tried after it.
                return;
            }
        }

        //Search for other players
        int playerIdx = -1;
        // The index counts every entry in allPlayers, including the local player, because it is
        // incremented before the local player is skipped. TeleportList numbers players the same
        // way, so the index it prints is the one accepted here.
        foreach ((string key, NetworkedPlayer player) in GameState.instance.allPlayers)
        {
            playerIdx++;
            if (player.isLocalPlayer)
            {
                continue;
            }
            // Matches the player's dictionary key, the raw display name ignoring case, or the
            // index.
            if ((isTargetIdValid && playerIdx == targetId) || key.Equals(targetName, IC_COMPARE) || player.display.displayNameRaw.Equals(targetName, IC_COMPARE))
            {
                fpController.TeleportTo(player.transform.position);
                CloseTerminal();
                return;
            }
        }
    }

    /// <summary>
    /// Suggests terminal display names and debug spawn names. Only in a game with more than one
    /// player does it also suggest other players' shown names. Each is filtered by whether it
    /// contains the term.
    /// </summary>
    public static void Teleport_Autocomplete(string term, List<string> results)
    {
        var termIsEmpty = string.IsNullOrEmpty(term);
        var prodTerminals = GameDefines.instance.prodTerminalConfigs;
        for (int i = 0; i < prodTerminals.Count; i++)
        {
            var info = prodTerminals[i];
            if (termIsEmpty || info.name.Contains(term, IC_COMPARE) || info.displayName.Contains(term, IC_COMPARE))
            {
                results.Add(info.displayName);
            }
        }

        foreach ((string location, _) in GameState.instance.debugSpawnLocations)
        {
            if (termIsEmpty || location.Contains(term, IC_COMPARE))
            {
                results.Add(location);
            }
        }

        if (GameState.instance.allPlayers.Count > 1)
        {
            foreach ((_, NetworkedPlayer player) in GameState.instance.allPlayers)
            {
                if (player.isLocalPlayer)
                {
                    continue;
                }
                // Suggestions come from the name label's text, whereas Teleport matches against
                // the key or displayNameRaw.
                if (termIsEmpty || player.display.nameDisplay.text.Contains(term, IC_COMPARE))
                {
                    results.Add(player.display.nameDisplay.text);
                }
            }
        }
    }

    /// <summary>
    /// Prints every teleport target with a coloured category tag padded to 25 characters. Terminals
    /// appear with an alias, followed by each debug spawn; when more than one player is present,
    /// each other player gets three lines giving its key, its name display and its index.
    /// </summary>
    [RegisterCommand("tplist|list_teleport",
                        Help = "List all available teleport targets")]
    public static void TeleportList(CommandArg[] _)
    {
        string terminal = "<color=" + TELEPORT_COLOUR_TERMINAL + ">" + "[TERMINAL]".PadRight(25) + "</color>";
        string player = "<color=" + TELEPORT_COLOUR_PLAYER + ">" + "[PLAYER]".PadRight(25) + "</color>";
        string debug = "<color=" + TELEPORT_COLOUR_DEBUG + ">" + "[DEBUG]".PadRight(25) + "</color>";

        string targets = "";

        // Terminals
        for (int i = 0; i < GameDefines.instance.prodTerminalConfigs.Count; i++)
        {
            var info = GameDefines.instance.prodTerminalConfigs[i];
            // The alias is the first character of the display name, matching the single-letter
            // rule in Teleport.
            targets += $"{terminal}{info.displayName} (alias: {info.displayName[0]})\n";
        }

        // Debug spawns
        foreach ((string location, var _) in GameState.instance.debugSpawnLocations)
        {
            targets += $"{debug}{location}\n";
        }

        // Other players
        if (GameState.instance.allPlayers.Count > 1)
        {
            int index = -1;
            foreach ((string name, NetworkedPlayer p) in GameState.instance.allPlayers)
            {
                index++;
                if (p.isLocalPlayer)
                {
                    continue;
                }
                targets += $"{player}{name}\n";
                targets += $"{player}{p.display.nameDisplay}\n";
                targets += $"{player}{index}\n";
            }
        }

        Terminal.Log(targets);
    }

    #endregion

    #region Helper

    /// <summary>
    /// Copies the Unity player log beside itself, inserting a local-time stamp in
    /// yyyy_MM_dd_HH_mm_ss form before the extension. Every '.log' in the path is replaced, not
    /// just the last one, and File.Copy runs without overwrite, so it throws if a copy with that
    /// name already exists.
    /// </summary>
    [RegisterCommand("copylog|logcopy|lc",
                        Help = "Make a copy of the Player.log file")]
    public static void MakeLogCopy(CommandArg[] _)
    {
        string from = Application.consoleLogPath;
        string to = Application.consoleLogPath.Replace(".log", DateTime.Now.ToString("_yyyy_MM_dd_HH_mm_ss") + ".log");
        File.Copy(from, to, false);

        Terminal.Log("Saved log file copy to: " + to);
    }

    [RegisterCommand("openlog|logopen|lo",
                        Help = "Open the log folder")]
    public static void OpenLogFolder(CommandArg[] _)
    {
        // Passes the directory that holds the log to Application.OpenURL for the operating system
        // to open.
        string folder = Path.GetDirectoryName(Application.consoleLogPath);
        Application.OpenURL(folder);
    }

    [RegisterCommand("opensave|saveopen|os",
                        Help = "Open the save files folder")]
    public static void OpenSaveFolder(CommandArg[] _)
    {
        // Opens Unity's persistentDataPath the same way.
        string folder = Application.persistentDataPath;
        Application.OpenURL(folder);
    }

    /// <summary>
    /// Delegates entirely to DJManager; nothing is logged and the terminal stays open.
    /// </summary>
    [RegisterCommand("song_skip|ss",
                        Help = "Skip to the next random song in the current playlist")]
    public static void NextSong(CommandArg[] _)
    {
        DJManager.instance.PlayNextSongInCurrentPlaylist();
    }

    /// <summary>
    /// Creates an FMOD instance for the given event path and starts it. A 3D event is first placed
    /// three units in front of the player. Calling release right after start lets FMOD free the
    /// instance once playback ends. Paths containing spaces must be quoted to arrive as one
    /// argument, as the hint shows.
    /// </summary>
    [RegisterCommand("audio_event|ae",
                        Help = "Play an FMOD event path directly",
                        MinArgCount = 1,
                        MaxArgCount = 1,
                        Hint = "\n" +
                        "audio_event \"event:/SFX/Machine SFX/Power Loss\"         : Will play the fmod event")]
    public static void PlayAudioEvent(CommandArg[] args)
    {
        var eventPath = args[0].String;
        var eventInstance = RuntimeManager.CreateInstance(eventPath);
        if (eventInstance.isValid())
        {
            eventInstance.getDescription(out EventDescription description);
            description.is3D(out bool is3D);

            if (is3D)
            {
                eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(Player.instance.transform.position + Player.instance.transform.forward * 3f));
            }

            eventInstance.start();
            eventInstance.release();
        }
        else
        {
            Terminal.Log(TerminalLogType.Error, "Couldn't play FMOD audio: {0}", eventPath);
        }        
    }

    /// <summary>
    /// Finds the first narrative entry that matches by unique id, asset name or VO key, asks
    /// VOPlaybackManager for the dialogue event for its key and speaker, and starts it, placing 3D
    /// events at the player's transform. The log line is written whenever an entry matches, even if
    /// no valid event came back; no match logs nothing.
    /// </summary>
    [RegisterCommand("playback|vo",
                        Help = "Play a voice over line by ID (Narrative Entry Data or VO Key)",
                        MinArgCount = 1,
                        MaxArgCount = 1,
                        AutocompleteMethod = nameof(PlayVoiceOver_Autocomplete),
                        Hint = "\n" +
                        "To see list of all available resourves use command: <b>LIST_NARRATIVE</b>\n" +
                        "vo 02_Info_ActivateBlastDrill_1      : Will play the VO associated with 02_Info_ActivateBlastDrill_1")]
    public static void PlayVoiceOver(CommandArg[] args)
    {
        var vo = args[0].String;
        var isTargetIdValid = int.TryParse(vo, out int targetId);

        var narratives = GameDefines.instance.narrativeEntries;
        for (int i = 0; i < narratives.Count; i++)
        {
            var entry = narratives[i];
            if (isTargetIdValid && entry.uniqueId == targetId || 
                entry.name.Equals(vo, IC_COMPARE) || entry.shortTextVOKey.Equals(vo, IC_COMPARE))
            {
                var eventInstance = VOPlaybackManager.instance.GetDialogueEventInstance(entry.shortTextVOKey, entry.speaker, out float duration);
                if (eventInstance.isValid())
                {
                    eventInstance.getDescription(out EventDescription description);
                    description.is3D(out bool is3D);

                    if (is3D)
                    {
                        eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(Player.instance.transform));
                    }
                    eventInstance.start();
                }

                Terminal.Log($"Playing voice over for narrative entry: {entry.name}. VO={entry.shortTextVOKey}. Speaker={entry.speaker}.");
                return;
            }
        }
    }

    /// <summary>
    /// Suggests entry asset names whose name, VO key or short text contains the term.
    /// </summary>
    public static void PlayVoiceOver_Autocomplete(string term, List<string> results)
    {
        var termIsEmpty = string.IsNullOrEmpty(term);
        var narratives = GameDefines.instance.narrativeEntries;
        for (int i = 0; i < narratives.Count; i++)
        {
            var info = narratives[i];
            if (termIsEmpty || 
                info.name.Contains(term, IC_COMPARE) || 
                info.shortTextVOKey.Contains(term, IC_COMPARE) || 
                info.shortText.Contains(term, IC_COMPARE))
            {
                results.Add(info.name);
            }
        }
    }

    #endregion

    #region Resources

    /// <summary>
    /// Keyword for 'add all &lt;text&gt;'. It is compared with ==, so it must be typed in lower
    /// case.
    /// </summary>
    private const string ADD_ALL = "all";
    /// <summary>
    /// Checks the name first against the PlayerCheats bundles and adds every resource in the first
    /// bundle with that exact name. Otherwise it searches the resource database by unique id, or
    /// with CompareObjectName on asset and display name. Normal mode adds the first match only;
    /// 'all' mode matches substrings and adds every match. Amounts default to each resource's max
    /// stack, and every addition is sent through NetworkMessageRelay.
    /// </summary>
    [RegisterCommand("add|addres|add_resource",
                        Help = "Add resources by ID, Name, or Bundle Name ('bb' etc.). Pass 'true' to also add to toolbar.",
                        MinArgCount = 1,
                        MaxArgCount = 3,
	                    AutocompleteMethod = nameof(Add_AutoComplete),
                        Hint = "\n" +
                        "To see list of all available resources use command: <b>LIST_RESOURCES</b>\n" +
                        "add HCD_Cube                   : Will add the item HCD_Cube (Sparks) - to the player's inventory\n" +
                        "add BB_Floor_Concrete_1x1 50   : Will add 50 BB_Floor_Concrete_1x1 items to the player inventory\n" +
                        "add BB_Floor_Concrete_1x1      : Will add max stack amount of BB_Floor_Concrete_1x1 items to the player inventory\n" +
                        "add BB_Floor_Concrete_1x1 true : Will add BB_Floor_Concrete_1x1 items to the player inventory and assign to first free slot in toolbar\n" +
                        "add 7 1                        : Will add 1 item id 7 - Assembler - to the player inventory\n" +
                        "add all belt                   : Will add max stack amount of resources containing 'belt' in their name to the player inventory")]
    public static void Add(CommandArg[] args)
    {
        // -1 means no amount was given; each match then gets its own maxStackCount.
        int amount = -1;
        bool equip = false;
        bool addAll = false;
        string name = "";

        bool matchAny = false;

        if (args.Length == 0)
        {
            return;
        }

        // The second argument's meaning depends on the first. After 'all' it is the search text;
        // otherwise it is an integer amount or, failing that, the toolbar flag. So 'add X true'
        // equips without an amount, and 'all' mode cannot set an amount.
        if (args.Length > 1)
        {
            if (args[0].String == ADD_ALL)
            {
                addAll = true;
            }
            else if (int.TryParse(args[1].String, out var parsedAmount))
            {
                amount = parsedAmount;
            }
            else
            {
                equip = args[1].Bool;
            }
        }

        // A third argument is always read as the toolbar flag, as in 'add BB_Floor_Concrete_1x1 50
        // true'.
        if (args.Length > 2)
        {
            equip = args[2].Bool;
        }
        
        //"Add all belt"
        name = args[addAll ? 1 : 0].String;

        //"lasers"
        if (addAll)
        {
            // Drops trailing 's' characters so plurals still match as substrings. TrimEnd removes
            // every trailing 's', so 'glass' becomes 'gla'.
            name = name.TrimEnd('s');
        }

        // Bundle names are compared exactly and case-sensitively, and in 'all' mode against the
        // trimmed text.
        var cheats = UnityEngine.Object.FindObjectOfType<PlayerCheats>();
        foreach (var bundle in cheats.CheatBundles)
        {
            if (name == bundle.name)
            {
                string items = string.Empty;
                foreach (var res in bundle.resources)
                {
                    // Empty bundle slots and entries without a resource are skipped rather than
                    // stopping the whole bundle.
                    if (res == null || res.resourceInfo == null)
                    {
                        continue;
                    }

                    items += res.resourceInfo.displayName + $" x{res.numResources}, ";
                    // Each bundle entry is sent with its own configured count; the command's
                    // amount argument is not used for bundles.
                    NetworkMessageRelay.instance.ModifyPlayerInventoryCommand(res.resourceInfo.uniqueId, res.numResources, true);
                }

                // Removes the final ', ' separator; if nothing was added the string stays empty.
                if (items.Length >= 2)
                {
                    items = items.Remove(items.Length - 2);
                }
                CloseTerminal($"Added items bundle: " + items, 0.5f);
                return;
            }
        }

        var isNameValid = int.TryParse(name, out int uniqueId);
        var resources = GameDefines.instance.resources;
        for (int i = 0; i < resources.Count; i++)
        {
            var res = resources[i];
            // A numeric name matches by unique id, and in 'all' mode also matches any name
            // containing those digits.
            if ((isNameValid && res.uniqueId == uniqueId) ||
                (CompareObjectName(res.name, name, addAll) || CompareObjectName(res.displayName, name, addAll)))
            {
                var amountToAdd = amount == -1 ? res.maxStackCount : amount;
                NetworkMessageRelay.instance.ModifyPlayerInventoryCommand(res.uniqueId, amountToAdd, true);

                // Places the resource only if it is not already on the toolbar and a free slot
                // exists, using whichever hand's row is selected. Without a free slot the item is
                // still added, just not equipped.
                if (equip && Player.instance.toolbar.GetInfoSetIndex(res) == -1)
                {
                    bool isPrimaryHand = Player.instance.toolbar.primaryToolbarSelected;
                    int indexOfFirstFreeSlot = Player.instance.toolbar.GetFirstNullIndex();
                    if (indexOfFirstFreeSlot != -1)
                    {
                        Player.instance.toolbar.SetResForCurrentToolbar(indexOfFirstFreeSlot, res.uniqueId, isPrimaryHand);
                    }
                }

                // In 'all' mode this runs once per match, logging one line each and starting
                // another close coroutine each time.
                CloseTerminal($"Added item: {res.displayName} x{amountToAdd}", 0.3f);
                matchAny = true;

                if (!addAll)
                {
                    return;
                }
            }
        }

        // The warning shows the name after any trimming, and the amount, which is -1 when none was
        // given.
        if (!matchAny)
        {
            Terminal.Log(TerminalLogType.Warning, $"Couldn't find item: {name} ({amount})");
        }
    }

	/// <summary>
	/// Suggests resource asset names only; bundle names are not offered.
	/// </summary>
	public static void Add_AutoComplete(string term, List<string> results)
	{
        var termIsEmpty = string.IsNullOrEmpty(term);
        var resources = GameDefines.instance.resources;
        for (int i = 0; i < resources.Count; i++)
        {
            var info = resources[i];
            if (termIsEmpty || info.name.Contains(term, IC_COMPARE) || info.displayName.Contains(term, IC_COMPARE))
            {
                results.Add(info.name);
            }
        }
    }

    /// <summary>
    /// Strips underscores, hyphens and spaces from both strings and then compares ignoring case, so
    /// 'bb-floor concrete1x1' equals 'BB_Floor_Concrete_1x1'. When searchSubstring is set, the
    /// cleaned query only has to appear inside the cleaned name.
    /// </summary>
    private static bool CompareObjectName(string name, string searchQuery, bool searchSubstring = false)
    {
        name = name
            .Replace("_", "")
            .Replace("-", "")
            .Replace(" ", "");

        searchQuery = searchQuery
            .Replace("_", "")
            .Replace("-", "")
            .Replace(" ", "");

        if (searchSubstring)
        {
            return name.Contains(searchQuery, IC_COMPARE);
        }
        else
        {
            return name.Equals(searchQuery, IC_COMPARE);
        }
    }

    /// <summary>
    /// For each resource type the inventory reports, sends a modify request through
    /// NetworkMessageRelay for int.MaxValue with the add flag false, the reverse of the true used
    /// by the add commands.
    /// </summary>
    [RegisterCommand("clear_inventory|ic",
                        Help = "Clear the player inventory entirely")]
    public static void ClearInventory(CommandArg[] _)
    {
        var resourcesInInventory = Player.instance.inventory.GetAllResourceTypes();
        for (int i = 0; i < resourcesInInventory.Count; i++)
        {
            var res = resourcesInInventory[i];
            NetworkMessageRelay.instance.ModifyPlayerInventoryCommand(res.uniqueId, int.MaxValue, false);
        }

        CloseTerminal();
    }

    /// <summary>
    /// Requests a full max stack of every resource in the database. Then, if a PlayerCheats object
    /// is found, sets its disableEncumbrance flag.
    /// </summary>
    [RegisterCommand("fill_inventory|if",
                        Help = "Fill the player inventory with full stacks of everything. Also turns on the No Encumbrance cheat!")]
    public static void FillInventory(CommandArg[] _)
    {
        var resources = GameDefines.instance.resources;
        for (int i = 0; i < resources.Count; i++)
        {
            var info = resources[i];
            NetworkMessageRelay.instance.ModifyPlayerInventoryCommand(info.uniqueId, info.maxStackCount, true);
        }

        var cheats = UnityEngine.Object.FindObjectOfType<PlayerCheats>();
        if (cheats != null)
        {
            cheats.disableEncumbrance = true;
        }

        CloseTerminal();
    }

    #endregion

    #region Tech Tree

    /// <summary>
    /// Sets, rather than adds to, the debug core count for every ResearchCoreDefinition.CoreType
    /// value, using 1000 when no argument is given. Running it twice with 500 leaves 500 of each,
    /// not 1000.
    /// </summary>
    [RegisterCommand("givecores|cg",
                        Help = "Give debug cores of every type",
                        MinArgCount = 0,
                        MaxArgCount = 1,
                        Hint = "\n" +
                        "givecores                      : Give 1,000 debug cores of every type\n" +
                        "givecores 5103                 : Give 5,103 debug cores of every type")]
    public static void GiveCores(CommandArg[] args)
    {
        ResearchCoreDefinition.CoreType[] coreTypes = (ResearchCoreDefinition.CoreType[])Enum.GetValues(typeof(ResearchCoreDefinition.CoreType));
        int amount = 1000;
        if (args.Length != 0)
        {
            amount = args[0].Int;
        }

        for (int i = 0; i < coreTypes.Length; i++)
        {
            TechTreeState.instance.SetDebugCoresAmount(coreTypes[i], amount);
        }
    }

    /// <summary>
    /// Same loop with 0, so any debug cores given earlier are removed.
    /// </summary>
    [RegisterCommand("takecores|ct",
                        Help = "Reset debug cores of every type")]
    public static void TakeCores(CommandArg[] _)
    {
        ResearchCoreDefinition.CoreType[] coreTypes = (ResearchCoreDefinition.CoreType[])Enum.GetValues(typeof(ResearchCoreDefinition.CoreType));
        for (int i = 0; i < coreTypes.Length; i++)
        {
            TechTreeState.instance.SetDebugCoresAmount(coreTypes[i], 0);
        }
    }

    #endregion

    #region Player Toolbar

    /// <summary>
    /// Clears both toolbar rows, one call for each value of ClearRow's flag.
    /// </summary>
    [RegisterCommand("toolbars_clear|tc",
                        Help = "Reset debug cores of every type")]
    public static void ClearToolbars(CommandArg[] _)
    {
        Player.instance.toolbar.ClearRow(true);
        Player.instance.toolbar.ClearRow(false);
    }

    #endregion

    #region Quests

    /// <summary>
    /// Lists quest definitions whose ids are in the active set.
    /// </summary>
    [RegisterCommand("quests_active|qa",
                        Help = "Show all active quests")]
    public static void QuestsActive(CommandArg[] _)
    {
        LogQuestListInSet("Active Quests", PlayerQuestSystem.instance.activeQuestIds);
    }

    /// <summary>
    /// Lists quest definitions whose ids are in the completed set.
    /// </summary>
    [RegisterCommand("quests_complete|qc",
                        Help = "Show all completed quests")]
    public static void QuestsCompleted(CommandArg[] _)
    {
        LogQuestListInSet("Completed Quests", PlayerQuestSystem.instance.completedQuestIds);
    }

    /// <summary>
    /// Keeps the tutorial quest definitions whose unique ids are in the set, then logs a header and
    /// those quests in three columns with no extra text. The header count is the size of the set,
    /// so ids without a definition are counted there but not listed.
    /// </summary>
    private static void LogQuestListInSet(string listHeader, HashSet<int> questChecks)
    {
        List<QuestData> logQuests = new();
        var quests = PlayerQuestSystem.instance.tutorialDefines.questData;
        for (int i = 0; i < quests.Count; i++)
        {
            QuestData quest = quests[i];
            if (questChecks.Contains(quest.uniqueId))
            {
                logQuests.Add(quest);
            }
        }

        Terminal.Log($"{listHeader} ({questChecks.Count}):");
        ListObjects(logQuests, (quest) => string.Empty, 3);
    }

    #endregion

    #region QuestItems

    /// <summary>
    /// Fires the '02_SINECoil' quest marker once per requested scan, once by default. A count of
    /// zero or less fires nothing.
    /// </summary>
    [RegisterCommand("tapwire_scan|tws",
                        Help = "Scans X Number of Tap Wires",
                        MinArgCount = 0,
                        MaxArgCount = 1,
                        Hint = "\n" +
                        "tapwire_scan              : Simulates scanning 1 Tap Wire\n" +
                        "tws 4                     : Simulates scanning 4 Tap Wires" )]
    public static void TapWireScan(CommandArg[] args)
    {
        int numScans = 1;
        if (args.Length != 0)
        {
            numScans = args[0].Int;
        }

        for (int i = 0; i < numScans; i++)
        {
            PlayerQuestSystem.instance.OnTriggeredQuestMarker("02_SINECoil");
        }
    }

    /// <summary>
    /// Acts only when given an argument, firing the marker '02_PULSE_Tapwire_Inserted_' followed by
    /// the number, for example ending in '_4' for 'twi 4'. The bare command does nothing, and the
    /// number is not checked against any bay count.
    /// </summary>
    [RegisterCommand("tapwire_insert|twi",
                        Help = "Inserts a Tap Wire into a bay in the Pulse Room",
                        MinArgCount = 0, 
                        MaxArgCount = 1,
                        Hint = "\n" +
                        "tapwire_insert 1          : Inserts a Tap Wire into bay 1\n" +
                        "twi 4                     : Inserts a Tap Wire into bay 4" )]
    public static void TapWireInsert(CommandArg[] args)
    {
        int slotIndex = -1;
        if (args.Length != 0)
        {
            slotIndex = args[0].Int;
            PlayerQuestSystem.instance.OnTriggeredQuestMarker($"02_PULSE_Tapwire_Inserted_{slotIndex}");
        }
    }

    #endregion

    #region Networking

    /// <summary>
    /// Runs the disconnect as a coroutine on FlowManager, because this static class has no
    /// MonoBehaviour of its own to start one.
    /// </summary>
    [RegisterCommand("mp_disconnect|mpd",
                        Help = "Disconnect the client as if the host ended the game")]
    public static void NetworkDisconnectClient(CommandArg[] _)
    {
        FlowManager.instance.StartCoroutine(NetworkDisconnectClientDelayed());
    }

    /// <summary>
    /// Waits five seconds of scaled game time, then stops the Mirror client and opens the
    /// disconnect screen.
    /// </summary>
    private static IEnumerator NetworkDisconnectClientDelayed()
    {
        yield return new WaitForSeconds(5);

        NetworkManager.singleton.StopClient();
        UIManager.instance.OpenMenu(UIManager.instance.disconnectScreen, true, true);
    }

    /// <summary>
    /// Logs host status, the player count and how many have finished loading, then one line per
    /// player with its key, netId, raw name and loading flag, plus connection details when it has a
    /// connection.
    /// </summary>
    [RegisterCommand("mp_showplayers|mpp", 
                        Help = "Shows information about all network players")]
    public static void NetworkShowPlayers(CommandArg[] _)
    {
        string debugText = string.Empty;

        var players = GameState.instance.allPlayers;
        int numberOfLoadedPlayers = 0;
        foreach ((string _, NetworkedPlayer p) in players)
        {
            if (p.FinishedLoading)
            {
                numberOfLoadedPlayers++;
            }
        }

        debugText += $"Is Host: {GameState.instance.isHost}" +
                     $"\nPlayers: {players.Count} (finished loading: {numberOfLoadedPlayers})";

        foreach ((string key, NetworkedPlayer player) in players)
        {
            // Uses the player's connection if it is set and falls back to connectionToServer; with
            // neither, 'no connection.' is written.
            NetworkConnection conn = player.connection ?? player.connectionToServer;

            debugText += $"\n-- id={key}. netId={player.netId}. name={player.display.displayNameRaw}. FinishedLoading={player.FinishedLoading}. ";
            if (conn != null)
            {
                debugText += $"lastMessageTime={conn.lastMessageTime}. connectionId={conn.connectionId}.";
            }
            else
            {
                debugText += "no connection.";
            }
        }

        Terminal.Log(debugText);
    }

    /// <summary>
    /// Joins all arguments with single spaces so unquoted multi-word names work; 'mp_start Defend
    /// The Nexus' becomes 'Defend The Nexus'. The joined text matches by unique id when it is an
    /// integer, or by asset or display name ignoring case. The first match is started through
    /// Local_TryCreateGame, and no match produces a Unity warning.
    /// </summary>
    [RegisterCommand("mp_start", 
                        Help = "Starts a multiplayer game of the given type",
                        MinArgCount = 1,
	                    AutocompleteMethod = nameof(StartMultiplayerGame_Autocomplete),
                        Hint = "\n" +
                        "Accepts the ID, the name of the game object, or the display name\n" +
                        "mp_start 0                     : Starts the game mode with id 0\n" +
                        "mp_start Defend The Nexus      : Starts the game named \"Defend The Nexus\"")]
	public static void StartMultiplayerGame(CommandArg[] args)
	{
        var strParam = string.Join(' ', args.Select((arg) => arg.String));
        var isStrValid = int.TryParse(strParam, out int uniqueId);

        for (int i = 0; i < GameDefines.instance.multiplayerGames.Count; i++)
        {
            var info = GameDefines.instance.multiplayerGames[i];
            if (isStrValid && info.uniqueId == uniqueId ||
                info.name.Equals(strParam, IC_COMPARE) ||
                info.DisplayName.Equals(strParam, IC_COMPARE))
            {
                // The close is scheduled before the game is requested, with a 0.2 second real-time
                // delay.
                CloseTerminal($"Starting multiplayer game: {info.uniqueId} {info.DisplayName} ({info.name})", 0.2f);
                MultiplayerGameState.instance.Local_TryCreateGame(info.uniqueId);
                return;
            }
        }

        Debug.LogWarning($"Couldn't find game: {strParam}.");
    }

    /// <summary>
    /// Suggests the asset names of games whose asset or display name contains the term.
    /// </summary>
    public static void StartMultiplayerGame_Autocomplete(string term, List<string> results)
    {
        var termIsEmpty = string.IsNullOrEmpty(term);
        var multiplayerGames = GameDefines.instance.multiplayerGames;
        for (int i = 0; i < multiplayerGames.Count; i++)
        {
            var info = multiplayerGames[i];
            if (termIsEmpty || info.name.Contains(term, IC_COMPARE) || info.DisplayName.Contains(term, IC_COMPARE))
            {
                results.Add(info.name);
            }
        }
    }

    /// <summary>
    /// Logs the message and schedules the close before calling MultiplayerGameState's end-game
    /// method.
    /// </summary>
    [RegisterCommand("mp_end",
                        Help = "Ends the active multiplayer game")]
    public static void EndMultiplayerGame(CommandArg[] _)
    {
        CloseTerminal("Ending active multiplayer game!", 0.2f);
        MultiplayerGameState.instance.EDITOR_DEBUG_END_GAME();
    }

    #endregion

    #region GameDefine Lists

    /// <summary>
    /// Each list command passes a database and the text shown after 'id.name'; narrative entries
    /// repeat their name in that spot.
    /// </summary>
    [RegisterCommand("list_resources|lr",
                        Help = "List all Resources in the game")]
    public static void ListResources(CommandArg[] _)
    {
        ListObjects(GameDefines.instance.resources, (item) => item.displayName);
    }

    [RegisterCommand("list_unlocks|lun",
                        Help = "List all Unlocks in the game")]
    public static void ListUnlocks(CommandArg[] _)
    {
        ListObjects(GameDefines.instance.unlocks, (item) => item.displayName);
    }

    [RegisterCommand("list_upgrades|lup",
                        Help = "List all Upgrades in the game")]
    public static void ListUpgrades(CommandArg[] _)
    {
        ListObjects(GameDefines.instance.upgrades, (item) => item.displayName);
    }

    [RegisterCommand("list_databank|ld",
                        Help = "List all Data Bank Entries in the game")]
    public static void ListDataBankEntries(CommandArg[] _)
    {
        // Databank entries show their title as the extra text.
        ListObjects(GameDefines.instance.databankEntries, (item) => item.title);
    }

    [RegisterCommand("list_keyitems|lk",
                        Help = "List all Key Items in the game")]
    public static void ListKeyItems(CommandArg[] _)
    {
        ListObjects(GameDefines.instance.keyItemEntries, (item) => item.displayName);
    }

    [RegisterCommand("list_narrative|ln",
                        Help = "List all Narrative Entries in the game")]
    public static void ListNarrativeEntries(CommandArg[] _)
    {
        ListObjects(GameDefines.instance.narrativeEntries, (item) => item.name);
    }

    /// <summary>
    /// Sorts by asset name and lays the entries out row by row in the given number of columns,
    /// padding every entry except the last in each row and ending each row with a newline. The
    /// width is 100 for two columns and 80 for any other count, and the padding counts the colour
    /// tags. With three columns and five items, the output is one full line followed by two padded
    /// entries with no trailing newline.
    /// </summary>
    private static void ListObjects<T>(IList<T> objects, Func<T, string> getLogCallback, int columns = 2) where T : UniqueIdScriptableObject
    {
        string log = string.Empty;
        int column = 0;
        int columnSpacing = columns == 2 ? 100 : 80;
        foreach (var obj in objects.OrderBy(obj => obj.name))
        {
            string line = $"<color=#94D4DE>{obj.uniqueId}.{obj.name}</color> {getLogCallback(obj)}";
            if (column < columns - 1)
            {
                line = line.PadRight(columnSpacing);
            }

            log += line;
            
            column = (column + 1) % columns;
            if (column == 0)
            {
                log += "\n";
            }
        }
        Terminal.Log(log);
    }

    /// <summary>
    /// Prints each loaded addressable index on its own line.
    /// </summary>
    [RegisterCommand("list_addressables|la",
                        Help = "List all Currently loaded Addressable Groups in the game")]
    public static void ListAddresables(CommandArg[] _)
    {
        string log = string.Empty;
        var list = AddressablesManager.instance.GetLoadedIndices();
        foreach (var addressableIndex in list)
        {
            log += addressableIndex.ToString() + '\n';
        }
        Terminal.Log(log);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Collects the enum's names, appends any extra values after them by growing the array, and
    /// adds every entry that contains the term ignoring case, or every entry when the term is
    /// empty. Enum names come first in the results, followed by the extras in their given order.
    /// </summary>
    private static void AutocompleteFromEnum<T>(string searchTerm, List<string> results, List<string> additionalValues = null) where T : Enum
    {
        var termIsEmpty = string.IsNullOrEmpty(searchTerm);
        var names = Enum.GetNames(typeof(T));
        if (additionalValues != null)
        {
            var offset = names.Length;
            Array.Resize(ref names, names.Length + additionalValues.Count);
            for (int i = 0; i < additionalValues.Count; i++)
            {
                names[offset + i] = additionalValues[i];
            }
        }

        for (int i = 0; i < names.Length; i++)
        {
            if (termIsEmpty || names[i].Contains(searchTerm, IC_COMPARE))
            {
                results.Add(names[i]);
            }
        }
    }

    /// <summary>
    /// Logs the message, if there is one, and then closes the terminal after delay seconds, unless
    /// Shift is held in the current GUI event, which keeps it open. Nothing is closed when no
    /// Terminal object is found or it is already closed.
    /// </summary>
    private static void CloseTerminal(string message = null, float delay = 0)
    {
        if (!string.IsNullOrEmpty(message))
        {
            Terminal.Log(message);
        }

        // Event.current is set only during GUI event handling; when it is null the Shift check is
        // skipped and the terminal closes.
        if (Event.current != null && Event.current.shift)
        {
            return;
        }

        var terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
        if (terminal != null && terminal.IsClosed == false)
        {
            terminal.StartCoroutine(CloseTerminalDelayed());
        }

        // Local coroutine that captures terminal and delay from the enclosing call.
        IEnumerator CloseTerminalDelayed()
        {
            // Waits in real time, so the close still happens when the game's time scale is zero;
            // negative delays are clamped to 0.
            yield return new WaitForSecondsRealtime(Mathf.Max(delay, 0));
            terminal.SetState(TerminalState.Close);
        }
    }

    #endregion
}
