/*
 * Plays, stops or adjusts FMOD audio when the player enters or leaves a trigger volume, gated by
 * conditions read from the player quest system. On each enter or exit, CanTrigger runs first, then
 * every configured AudioTrigger whose event and direction match is executed, and then the zone's
 * tag is recorded with the quest system. LateStart takes the quest system reference and registers
 * the zone under its tag, so enter and exit handling relies on LateStart having run first. A
 * serialized flag decides whether the zone is handled only locally or for all players.
 */
using System;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

public class AudioTriggerZone : TriggerZone
{
    public enum FmodEventParameter { Event, Parameter }
    public enum GameEventTrigger { None, TriggerEnter, TriggerExit }
    public enum AudioStartStop {  Start, Stop }
    
    public enum ZoneIgnoreCondition { None, PlayerZoneTag, QuestMarkerSet, AlwaysActive, QuestActiveOrComplete }

    /// <summary>
    /// Inspector visibility helpers: each is true only for the condition kind whose extra field
    /// (marker, tag or quest) should be shown.
    /// </summary>
    private bool IgnoreUseQuestMarker => ignoreCondition == ZoneIgnoreCondition.QuestMarkerSet;
    private bool IgnoreUseZoneTags => ignoreCondition == ZoneIgnoreCondition.PlayerZoneTag;
    private bool IgnoreUseQuestActiveOrComplete => ignoreCondition == ZoneIgnoreCondition.QuestActiveOrComplete;
    
    private bool ActiveUseQuestMarker => activeCondition == ZoneIgnoreCondition.QuestMarkerSet;
    private bool ActiveUseZoneTags => activeCondition == ZoneIgnoreCondition.PlayerZoneTag;
    private bool ActiveUseQuestActiveOrComplete => activeCondition == ZoneIgnoreCondition.QuestActiveOrComplete;

    // Serialized Variables
    [Header("Player Trigger Zone Settings")]
    [Tooltip("Will save this zone tag On Zone Enter")]
    [TriggerZoneTag]
    [SerializeField] protected string zoneTag;
    [SerializeField] private bool triggerForAllPlayers;

    [Header("Audio Conditions and Triggers")] 
    [Tooltip("PlayerZoneTag is set on zone Enter. Quest marker is set through interactions.")]
    public ZoneIgnoreCondition activeCondition = ZoneIgnoreCondition.AlwaysActive;
    [ShowIf(nameof(ActiveUseQuestMarker)), SerializeField, QuestMarker] private string activeConditionQuestMarker;
    [ShowIf(nameof(ActiveUseZoneTags)), SerializeField, TriggerZoneTag] private string activeConditionZoneTag;
    [ShowIf(nameof(ActiveUseQuestActiveOrComplete)), SerializeField] private QuestData activeConditionQuest;
    
    [Space(10)]
    [Tooltip("PlayerZoneTag is set on zone Enter. Quest marker is set through interactions.")]
    public ZoneIgnoreCondition ignoreCondition = ZoneIgnoreCondition.None;
    [ShowIf(nameof(IgnoreUseQuestMarker)), SerializeField, QuestMarker, FormerlySerializedAs("questMarker")] private string ignoreConditionQuestMarker;
    [ShowIf(nameof(IgnoreUseZoneTags)), SerializeField, TriggerZoneTag, FormerlySerializedAs("zoneTag")] private string ignoreConditionZoneTag;
    [ShowIf(nameof(IgnoreUseQuestActiveOrComplete)), SerializeField] private QuestData ignoreConditionQuest;

    [Space(10)]
    public AudioTrigger[] audioTriggers;

    // Variables
    private PlayerQuestSystem pqs;

    /// <summary>
    /// One configured audio action, fired on enter, on exit or never (None): it either starts or
    /// stops an FMOD event through DJManager, or sets a global FMOD parameter to a fixed value.
    /// </summary>
    [Serializable]
    public class AudioTrigger
    {
        [AllowNesting] public GameEventTrigger trigger = GameEventTrigger.TriggerEnter;
        [Tooltip("Whether this is an Event/Snapshot or Global Paramter")] public FmodEventParameter fmodType;
        [AllowNesting][HideIf(nameof(IsParameter))] public AudioStartStop soundAction;
        [AllowNesting][ShowIf(nameof(IsParameter))][ParamRef] public string parameter;
        [AllowNesting][ShowIf(nameof(IsParameter))] public float value;
        public EventReference eventReference;
        [AllowNesting][ShowIf(nameof(HasTrigger))] public Direction direction;

        private bool IsParameter => fmodType == FmodEventParameter.Parameter;
        private bool HasTrigger => trigger != GameEventTrigger.None;
        
        public void Execute()
        {
            switch (fmodType)
            {
                case FmodEventParameter.Event:
                    if(soundAction == AudioStartStop.Start)
                        DJManager.instance.PlayAudio(eventReference);
                    else if (soundAction == AudioStartStop.Stop)
                        DJManager.instance.StopAudio(eventReference, true);
                    break;
                case FmodEventParameter.Parameter:
                {
                    if (!string.IsNullOrEmpty(parameter))
                    {
                        PARAMETER_DESCRIPTION desc;
                        // A parameter name that FMOD cannot resolve is skipped without logging;
                        // only a failed set after a successful lookup reports an error.
                        if (RuntimeManager.StudioSystem.getParameterDescriptionByName(parameter, out desc) == RESULT.OK)
                        {
                             RESULT result = RuntimeManager.StudioSystem.setParameterByID(desc.id, this.value);
                             if (result != RESULT.OK)
                             {
                                 Debug.LogError($"[FMOD] AudioTriggerZone:AudioTrigger: failed to set parameter {parameter} : result = {result}");
                             }
                         }
                     }

                    break;
                }
            }
        }
    }

    public override void LateStart()
    {
        pqs = PlayerQuestSystem.instance;
        
        if (!string.IsNullOrEmpty(zoneTag) && zoneTag != "None")
        {
            pqs.RegisterTriggerZone(zoneTag, this);
        }

        // With the QuestActiveOrComplete active condition, CanTrigger passes this quest to the
        // quest system, so a missing quest is flagged here at setup.
        if (ActiveUseQuestActiveOrComplete && activeConditionQuest == default)
        {
            Debug.LogError($"No quest set for audio trigger zone {name} ({activeCondition})", gameObject);
        }
    }

    /// <summary>
    /// Returns true only when the active condition is met and the ignore condition is not. With the
    /// defaults (active AlwaysActive, ignore None) it always passes, ignore set to AlwaysActive
    /// blocks the zone entirely, and active set to None never passes. A zone with an empty
    /// audioTriggers array returns early without querying the quest system.
    /// </summary>
    private bool CanTrigger()
    {
        // Note: Using this condition lets me avoid complex mixer "and / or" conditions
        // Because offering so many options for conditions can be confusing
        if (audioTriggers.Length == 0) return false;

        // Each clause tests only the condition kind that is selected, so the quest system is asked
        // about at most one marker, tag or quest per condition.
        bool conditionMet = (ActiveUseQuestMarker && pqs.HasQuestMarkerBeenTriggered(activeConditionQuestMarker)) ||
                            (ActiveUseZoneTags && pqs.HasEnteredTriggerZone(activeConditionZoneTag)) ||
                            (ActiveUseQuestActiveOrComplete && (pqs.IsQuestActive(activeConditionQuest) || pqs.IsQuestCompleted(activeConditionQuest))) ||
                            activeCondition == ZoneIgnoreCondition.AlwaysActive;
        
        bool shouldIgnore = (IgnoreUseQuestMarker && pqs.HasQuestMarkerBeenTriggered(ignoreConditionQuestMarker)) ||
                      (IgnoreUseZoneTags && pqs.HasEnteredTriggerZone(ignoreConditionZoneTag)) ||
                      (IgnoreUseQuestActiveOrComplete && (pqs.IsQuestActive(ignoreConditionQuest) || pqs.IsQuestCompleted(ignoreConditionQuest))) ||
                      ignoreCondition == ZoneIgnoreCondition.AlwaysActive;

        if (!conditionMet || shouldIgnore)
        {
            return false;
        }

        return true;
    }

    public override void OnPlayerEnter()
    {
        if (CanTrigger())
        {
            foreach (var trigger in audioTriggers)
            {
                // Only TriggerEnter entries match here and only TriggerExit entries match on exit,
                // so a trigger set to None never executes.
                if (trigger.trigger == GameEventTrigger.TriggerEnter && DirectionMatch(trigger.direction))
                {
                    trigger.Execute();
                }
            }
        }

        // The tag is recorded after CanTrigger has run, so a condition on this zone's own tag sees
        // the state from before this entry; it is recorded even when no audio fired.
        if (!string.IsNullOrEmpty(zoneTag) && zoneTag != "None")
        {
            pqs.OnEnterTriggerZone(zoneTag);
        }
    }

    public override void OnPlayerExit()
    {
        if (CanTrigger())
        {
            foreach (var trigger in audioTriggers)
            {
                if (trigger.trigger == GameEventTrigger.TriggerExit && DirectionMatch(trigger.direction))
                {
                    trigger.Execute();
                }
            }
        }

        // Like enter, exit is recorded even when the triggers were blocked.
        if (!string.IsNullOrEmpty(zoneTag) && zoneTag != "None")
        {
            pqs.OnExitTriggerZone(zoneTag);
        }
    }

    /// <summary>
    /// A zone with triggerForAllPlayers set reports false here, so it is not limited to local
    /// processing.
    /// </summary>
    public override bool processLocally => !triggerForAllPlayers;
}
