/*
 * Holds the FMOD sources for the player's sounds, grouped by inspector headers, plus a lookup from
 * a player action and surface sound type to the source to play. Start builds that lookup once from
 * the inspector list, keeping the first entry for any repeated action and type pair.
 * GetActionSoundType then reads the lookup, treating Default as Metal. Two write-only properties
 * push a clamped progress parameter into the build and tech tree events while those events are
 * valid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Comparer for PlayerAction keys: equal when identical, hashed by integer value; the outer lookup
/// dictionary uses it.
/// </summary>
public struct EnumComparerPlayerAction : IEqualityComparer<PlayerAction>
{
    public bool Equals(PlayerAction x, PlayerAction y)
    {
        return x == y;
    }

    public int GetHashCode(PlayerAction obj)
    {
        return (int)obj;
    }
}

/// <summary>
/// One inspector row mapping an action and a sound type to the source to play.
/// </summary>
[System.Serializable]
public class ActionSoundTypeInfo
{
    public PlayerAction _action;
    public SoundType _soundType;
    public FMODAudioSource _event;
}

public class PlayerAudio : MonoBehaviour
{
    #region Machines
    [Header("Machines")]
    [System.Obsolete]
    public FMODAudioSource chestOpen;
    [System.Obsolete]
    public FMODAudioSource chestClose;
    #endregion

    #region Movement
    [Header("Movement")]
    [System.Obsolete]
    public FMODAudioSource footstep;
    [System.Obsolete]
    public FMODAudioSource landing;
    [System.Obsolete]
    public FMODAudioSource jumpTakeoff;
    #endregion

    #region Building UX
    [Header("Building UX")]
    public FMODAudioSource enterBuildMode;
    public FMODAudioSource exitBuildMode;
    public FMODAudioSource buildModeIdle;
    [Space(10)]
    public FMODAudioSource moveBuildingOnGrid;
    public FMODAudioSource rotateBuildingOnGrid;
    [Space(10)]
    public FMODAudioSource buildSmall;
    public FMODAudioSource buildLarge;
    public FMODAudioSource buildClick;
    public FMODAudioSource buildError;
    public FMODAudioSource secondaryBuildClick;
    public FMODAudioSource buildGoBack;
    [Space(10)]
    public FMODAudioSource enterEraseMode;
    public FMODAudioSource exitEraseMode;
    public FMODAudioSource eraseModeIdle;
    public FMODAudioSource eraseClick;
    public FMODAudioSource eraseObject;
    [Space(10)]
    public FMODAudioSource powerLost;
    #endregion

    #region UI/UX
    [Header("UI/UX")]
    public FMODAudioSource error;
    [Space(10)]
    public FMODAudioSource pauseMenuOpen;
    public FMODAudioSource pauseMenuClose;
    public FMODAudioSource pauseMenuConfirm;
    public FMODAudioSource pauseMenuLoadSave;
    public FMODAudioSource pauseMenuGoBack;
    [Space(10)]
    public FMODAudioSource cursorTickSlow;
    public FMODAudioSource cursorTickFast;
    public FMODAudioSource changeTabTick;
    public FMODAudioSource changeFilterTick;
    public FMODAudioSource menuFocusChange;
    [Space(10)]
    public FMODAudioSource craft;
    public FMODAudioSource hitClearCraftingQueue;
    public FMODAudioSource confirmClearCraftingQueue;
    public FMODAudioSource cancelClearCraftingQueue;
    public FMODAudioSource completeIntermediateCraftingQueueItem;
    public FMODAudioSource completeFinalCraftingQueueItem;
    [Space(10)]
    public FMODAudioSource inspectMachine;
    public FMODAudioSource exitInspectMachine;
    [Space(10)]
    public FMODAudioSource transferItems;
    public FMODAudioSource takeAllResources;
    [Space(10)]
    public FMODAudioSource navigateHotbarTick;
    public FMODAudioSource setHotbarEntry;
    [Space(10)]
    public FMODAudioSource selectResearch;
    [System.Obsolete]
    public FMODAudioSource researchUnlockAcquired;
    [System.Obsolete]
    public FMODAudioSource researchUnlockCompleted;
    [Space(10)]
    public FMODAudioSource newQuest;
    [System.Obsolete]
    public FMODAudioSource completeQuest;
    public FMODAudioSource gainQuestPip;
    public FMODAudioSource rewardPopup;
    public FMODAudioSource menuSnapshot;
    [Space(10)]
    public FMODAudioSource techTreeBuildUp;
    public FMODAudioSource techTreeActivated;
    public FMODAudioSource techTreeDeactivated;
    [Tooltip("Played when the player tries to activate a tech tree node but can't")]
    public FMODAudioSource techTreeActivateError;
    [Space(10)]
    public FMODAudioSource productionTerminalTierUpgrade;
    public FMODAudioSource allPlayersProductionTerminalUpgrade;
    public FMODAudioSource carouselMenuChangeTick;

    /// <summary>
    /// Write-only; the value is clamped, so 1.3 is sent as 1 and -0.2 as 0, and nothing is sent
    /// while the event instance is not valid.
    /// </summary>
    public float buildsmallProgress
    {
        set
        {
            if(buildSmall.eventInstance.isValid())
            {
                // The parameter name must match the event's parameter name exactly.
                buildSmall.eventInstance.setParameterByName("Build Progress", Mathf.Clamp01(value));
            }
        }
    }

    /// <summary>
    /// Same clamping and validity check as buildsmallProgress, applied to the tech tree build-up
    /// event.
    /// </summary>
    public float techTreeProgress
    {
        set
        {
            if(techTreeBuildUp.eventInstance.isValid())
            {
                techTreeBuildUp.eventInstance.setParameterByName("Tech Tree Unlock Progress", Mathf.Clamp01(value));
            }
        }
    }
    #endregion

    #region Tools
    [Header("Tools")]
    [System.Obsolete]
    public FMODAudioSource takeOutTool;
    [System.Obsolete]
    public FMODAudioSource putAwayTool;
    [Space(10)]
    public FMODAudioSource pickaxeSwing;
    [System.Obsolete]
    public FMODAudioSource pickaxeOreClang;
    public FMODAudioSource pickaxeUnbreakableClang;
    [Space(10)]
    [System.Obsolete]
    public FMODAudioSource resourceRadarPing;
    public FMODAudioSource radarResourceFound;

    #region Replacer Tool
    [Header("Replacer Tool")]
    [Tooltip("Played when the player starts using the replacer tool on a valid machine")]
    public FMODAudioSource replacerStart;
    [Tooltip("Plays while the player is drawing the replace box")]
    public FMODAudioSource replacerIdle;
    [Tooltip("Played when the player tries to use the replacer tool on an invalid valid machine")]
    public FMODAudioSource replacerError;
    [Tooltip("Played when the player holds the button and adds a machine to the drawn box")]
    public FMODAudioSource replacerIncreaseSelection;
    [Tooltip("Played when the player holds the button and removes a machine from the drawn box")]
    public FMODAudioSource replacerDecreaseSelection;
    [Tooltip("Played when the player lets go of the input and at least one machine has been replaced")]
    public FMODAudioSource replacerFinish;
    [Tooltip("Played when the player lets go of the input and no machines have been replaced")]
    public FMODAudioSource replacerFinishNoMachines;
    [Tooltip("Played when the player changes the selected replacement in the UI")]
    public FMODAudioSource replacerChangeSelection;
    #endregion

    #region Laser Gun
    [Header("Laser Gun")]
    [Tooltip("Played when the player shoots the laser gun")]
    public FMODAudioSource laserGunShoot;
    [Tooltip("Played when the player tries to shoot the laser gun when it's on cooldown")]
    public FMODAudioSource laserGunCooldownDryShot;
    [Tooltip("Played when the player tries to shoot the laser gun when it's locked")]
    public FMODAudioSource laserGunLockedDryShot;
    [Tooltip("Played when a laser hits something")]
    public FMODAudioSource laserGunHit;
    [Tooltip("Played when a laser hits a player")]
    public FMODAudioSource laserGunHitPlayer;
    [Tooltip("Played when a laser hits water")]
    public FMODAudioSource laserGunHitWater;
    #endregion

    /// <summary>
    /// Null until SetupActionSoundTypeInfo runs from Start; GetActionSoundType reads it without a
    /// null check, so lookups must come after Start.
    /// </summary>
    public Dictionary<PlayerAction, Dictionary<SoundType, FMODAudioSource>> actionSoundTypeLookup;
    [Header("Contextual SFX")]
    public List<ActionSoundTypeInfo> actionSoundTypeInfo = new List<ActionSoundTypeInfo>();
    #endregion

    #region Ambience
    [Header("Ambience")]
    [System.Obsolete]
    public AudioSource caveAmbience;
    #endregion

    private void Start()
    {
        // Builds the lookup when the component starts; later calls return early.
        SetupActionSoundTypeInfo();
    }

    private void SetupActionSoundTypeInfo()
    {
        // A lookup that already exists is kept as is, so the list is read only once.
        if(actionSoundTypeLookup != null)
        {
            return;
        }

        // The struct comparer compares and hashes the enum by its integer value.
        actionSoundTypeLookup = new Dictionary<PlayerAction, Dictionary<SoundType, FMODAudioSource>>(new EnumComparerPlayerAction());

        foreach (ActionSoundTypeInfo info in actionSoundTypeInfo)
        {
            Dictionary<SoundType, FMODAudioSource> dict;
            // Repeated action: its inner dictionary gains the sound type unless that type is
            // already present.
            if (actionSoundTypeLookup.TryGetValue(info._action, out dict))
            {
                if (!dict.ContainsKey(info._soundType))
                {
                    dict.Add(info._soundType, info._event);
                }
                else
                {
                    // Rows (a, Metal, X) then (a, Metal, Y) keep X and log this warning for Y.
                    Debug.LogWarning(string.Format("Duplicate ActionSoundType entry: {0}, {1}", info._action, info._soundType));
                }
            }
            else
            {
                // The first row for an action creates its inner dictionary, keyed with the
                // SoundType comparer.
                Dictionary<SoundType, FMODAudioSource> newDict = new Dictionary<SoundType, FMODAudioSource>(new EnumComparerSoundType());
                newDict.Add(info._soundType, info._event);
                actionSoundTypeLookup.Add(info._action, newDict);
            }
        }
    }

    #region Lerping Functions
    [System.Obsolete]
    IEnumerator FadeInAudioSource(AudioSource source, float duration, float originalVolume, bool pitchShift = false, float pitchBendAmount = 0.3f, float originalPitch = 1)
    {
        float startTime = Time.time;

        float startVolume = 0;
        float targetVolume = originalVolume;

        float startPitch = originalPitch - pitchBendAmount;
        float targetPitch = originalPitch;

        while(WELVEREL_Utils.TimeElapsed(startTime, duration) < 1)
        {
            float lerp = WELVEREL_Utils.TimeElapsed(startTime, duration);
            source.volume = Mathf.Lerp(startVolume, targetVolume, lerp);

            // Pitch is left alone when pitchShift is false.
            if (pitchShift)
            {
                source.pitch = Mathf.Lerp(startPitch, targetPitch, lerp);
            }

            yield return null;
        }

        // Sets the exact targets after the loop, since the last frame's progress may stop short of
        // 1.
        source.volume = targetVolume;

        if (pitchShift)
        {
            source.pitch = targetPitch;
        }

        source.mute = true;
    }
    #endregion

    public FMODAudioSource GetActionSoundType(PlayerAction action, SoundType soundType)
    {
        // Default is treated as Metal, so actions without a surface use the metal entry.
        if(soundType == SoundType.Default)
        {
            soundType = SoundType.Metal;
        }

        Dictionary<SoundType, FMODAudioSource> typeToSoundLookup;
        FMODAudioSource sound;

        // Two-level lookup: by action first, then by sound type.
        if (actionSoundTypeLookup.TryGetValue(action, out typeToSoundLookup))
        {
            if (typeToSoundLookup.TryGetValue(soundType, out sound))
            {
                return sound;
            }
        }

        // Returned when the action has no rows or has no row for this sound type, so callers must
        // handle the default value.
        return default;
    }
}
