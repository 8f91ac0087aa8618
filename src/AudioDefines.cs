/*
 * Holds the game's sound definitions as a Unity asset: serialized PlayableAudioClip and FMOD
 * EventReference fields for building, erasing and menu UI, each exposed through a read-only
 * property of the same name without its leading underscore. The shared asset is reached through
 * AudioManager rather than a static of its own. Two reflection helpers list the instance fields,
 * one filtered to clip-typed fields and returned as plain names, so code elsewhere can enumerate
 * sounds without hard-coding them.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The asset is made from the Create menu under Defines; its field values are set in the Inspector,
/// and the header and space attributes only group them there.
/// </summary>
[CreateAssetMenu(fileName = "Audio Defines", menuName = "Defines/Audio Defines")]
public class AudioDefines : ScriptableObject
{
    // Building UX

    [Header("Building UX SFX")]
    [SerializeField] private PlayableAudioClip _enterBuildMode;
    [SerializeField] private PlayableAudioClip _exitBuildMode;
    [SerializeField] private PlayableAudioClip _buildModeIdle;

    [Space(10)]
    [SerializeField] private PlayableAudioClip _moveBuildingOnGrid;
    [SerializeField] private PlayableAudioClip _rotateBuildingOnGrid;

    [Space(10)]
    [SerializeField] private PlayableAudioClip _buildClick;
    [SerializeField] private PlayableAudioClip _buildError;
    [SerializeField] private PlayableAudioClip _secondaryBuildClick;
    [SerializeField] private PlayableAudioClip _buildGoBack;
    [SerializeField] private PlayableAudioClip _buildSmall;
    [SerializeField] private PlayableAudioClip _buildLarge;

    [Space(10)]
    [SerializeField] private PlayableAudioClip _enterEraseMode;
    [SerializeField] private PlayableAudioClip _exitEraseMode;
    [SerializeField] private PlayableAudioClip _eraseModeIdle;
    [SerializeField] private PlayableAudioClip _eraseClick;
    [SerializeField] private PlayableAudioClip _eraseObject;

    // UI

    [Header("UI SFX")]
    [SerializeField] private PlayableAudioClip _error;

    [Space(10)]
    [SerializeField] private PlayableAudioClip _mainMenu_NavigateTickFast;
    [SerializeField] private PlayableAudioClip _mainMenu_NavigateTickSlow;
    [SerializeField] private PlayableAudioClip _mainMenu_ClickOption;
    [SerializeField] private PlayableAudioClip _mainMenu_GoBack;
    [SerializeField] private PlayableAudioClip _mainMenu_StartGame;
    [SerializeField] private PlayableAudioClip _mainMenu_ToggleOn;
    [SerializeField] private PlayableAudioClip _mainMenu_ToggleOff;

    /// <summary>
    /// EventReference fields like this one and the four below are not PlayableAudioClip, so
    /// GetAllAudioClipFieldNames leaves them out.
    /// </summary>
    [SerializeField] private EventReference _newGame_PresetSelect;

    [Space]
    [SerializeField] private EventReference _ui_buttonHover;
    [SerializeField] private EventReference _ui_buttonExit;
    [SerializeField] private EventReference _ui_dropdownOpen;
    [SerializeField] private EventReference _ui_dropdownClose;

    public PlayableAudioClip enterBuildMode => _enterBuildMode;
    public PlayableAudioClip exitBuildMode => _exitBuildMode;
    public PlayableAudioClip buildModeIdle => _buildModeIdle;
    public PlayableAudioClip moveBuildingOnGrid => _moveBuildingOnGrid;
    public PlayableAudioClip rotateBuildingOnGrid => _rotateBuildingOnGrid;
    public PlayableAudioClip buildClick => _buildClick;
    public PlayableAudioClip buildError => _buildError;
    public PlayableAudioClip secondaryBuildClick => _secondaryBuildClick;
    public PlayableAudioClip buildGoBack => _buildGoBack;
    public PlayableAudioClip buildSmall => _buildSmall;
    public PlayableAudioClip buildLarge => _buildLarge;

    public PlayableAudioClip enterEraseMode => _enterEraseMode;
    public PlayableAudioClip exitEraseMode => _exitEraseMode;
    public PlayableAudioClip eraseModeIdle => _eraseModeIdle;
    public PlayableAudioClip eraseClick => _eraseClick;
    public PlayableAudioClip eraseObject => _eraseObject;

    public PlayableAudioClip error => _error;

    public PlayableAudioClip mainMenu_NavigateTickFast => _mainMenu_NavigateTickFast;
    public PlayableAudioClip mainMenu_NavigateTickSlow => _mainMenu_NavigateTickSlow;
    public PlayableAudioClip mainMenu_ClickOption => _mainMenu_ClickOption;
    public PlayableAudioClip mainMenu_GoBack => _mainMenu_GoBack;
    public PlayableAudioClip mainMenu_StartGame => _mainMenu_StartGame;
    public PlayableAudioClip mainMenu_ToggleOn => _mainMenu_ToggleOn;
    public PlayableAudioClip mainMenu_ToggleOff => _mainMenu_ToggleOff;

    public EventReference newGame_presetSelect => _newGame_PresetSelect;

    public EventReference ui_buttonHover => _ui_buttonHover;
    public EventReference ui_buttonExit => _ui_buttonExit;
    public EventReference ui_dropdownOpen => _ui_dropdownOpen;
    public EventReference ui_dropdownClose => _ui_dropdownClose;

    private static AudioDefines _instance;
    /// <summary>
    /// Resolves to whatever AudioDefines asset the current AudioManager holds, so it is only usable
    /// once AudioManager.instance exists.
    /// </summary>
    public static AudioDefines instance
    {
        get => AudioManager.instance.audioDefines;
    }

    /// <summary>
    /// Collects the names of instance fields whose declared type is exactly PlayableAudioClip or
    /// PlayableAudioClipVariants; for example "_enterBuildMode" becomes "enterBuildMode", which
    /// matches its public property name.
    /// </summary>
    public List<string> GetAllAudioClipFieldNames()
    {
        List<string> fieldNames = new List<string>();

        FieldInfo[] fields = this.GetType().GetFields(
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
        );

        foreach (FieldInfo field in fields)
        {
            // The check is for exact type equality, so a field declared with any other subclass of
            // PlayableAudioClip would not be listed.
            if (field.FieldType.Equals(typeof(PlayableAudioClip)) ||
                field.FieldType.Equals(typeof(PlayableAudioClipVariants)))
            {
                // TrimStart removes every leading underscore, not just one.
                fieldNames.Add(field.Name.TrimStart('_'));
            }
        }

        return fieldNames;
    }

    /// <summary>
    /// Returns the same field set as GetAllAudioClipFieldNames without filtering, so EventReference
    /// fields and any other instance fields are included.
    /// </summary>
    public FieldInfo[] GetAllFieldInfo()
    {
        return this.GetType().GetFields(
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
        );
    }
}
