/*
 * Defines the serializable condition types that quest progression is built from, plus two marker
 * attributes. Each condition answers Evaluate (met or not) and Progress (a 0-to-1 fraction), and
 * both receive the whole condition list, so AndCondition, OrCondition and NotCondition can refer
 * to siblings by index and pass the same list down. Most leaf conditions read PlayerQuestSystem,
 * GameState, TechTreeState, MachineManager, UIManager or the player's toolbar. SimpleIfCondition
 * turns a plain bool check into progress of 0 or 1. Quest conditions also carry a lock flag set
 * through ChangeLockBecauseOfQuest, and OnStartQuest can latch into a dormant state until WakeUp
 * or Init clears it.
 */
using UnityEngine;

/// <summary>
/// Carries no data; as a Unity PropertyAttribute it only tags a serialized field so that a matching
/// property drawer can pick it out.
/// </summary>
public class QuestMarkerAttribute : PropertyAttribute
{
    public QuestMarkerAttribute()
    {
    }
}

/// <summary>
/// Base of every condition. Subclasses supply name, showProgressBar, Evaluate and Progress, and may
/// override progressMax and Init.
/// </summary>
[System.Serializable]
public abstract class ProgressionCondition
{
    /// <summary>
    /// Kept apart from the abstract name and showProgressBar properties below, which each subclass
    /// answers from code rather than from these fields.
    /// </summary>
    [SerializeField, HideInInspector] public string _name;
    [SerializeField, HideInInspector] public bool _showProgressBar;
    /// <summary>
    /// Latch that lets OnStartQuest skip its check after a false result; it starts false, and
    /// WakeUp or OnStartQuest.Init clears it again.
    /// </summary>
    protected bool dormant = false;
    /// <summary>
    /// Forwards straight to Evaluate with the same list, so both calls give the same result.
    /// </summary>
    public bool EvaluateWithProfiling(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return Evaluate(otherConditions);
    }

    public abstract bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions);

    /// <summary>
    /// Scale used by ProgressAmount: 1 for yes/no conditions, overridden with a goal count where a
    /// condition counts things.
    /// </summary>
    public virtual int progressMax { get { return 1; } }
    /// <summary>
    /// Turns the 0-to-1 fraction into a count. Example: HasResources with goalNumber 10 and 7
    /// resources counted gives Progress 0.7, times 10 is 7, which RoundToInt turns into 7.
    /// </summary>
    public int ProgressAmount(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return WELVEREL_Utils.RoundToInt(Progress(otherConditions) * progressMax);
    }

    public abstract float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions);

    public abstract string name { get; }
    public abstract bool showProgressBar { get; }

    /// <summary>
    /// Setup hook; the base does nothing, and OnStartQuest overrides it to register for wake-ups.
    /// </summary>
    public virtual void Init()
    { }

    /// <summary>
    /// Clears the dormant latch so the next Evaluate does its full check again.
    /// </summary>
    public void WakeUp()
    {
        dormant = false;
    }
}

/// <summary>
/// Base for pure yes/no checks: no progress bar, and progress is exactly 0 or 1, taken from
/// Evaluate.
/// </summary>
[System.Serializable]
public abstract class SimpleIfCondition : ProgressionCondition
{
    public override bool showProgressBar
    {
        get { return false; }
    }
    /// <summary>
    /// Calls Evaluate once, so whatever Evaluate reads or changes is read or changed here too.
    /// </summary>
    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Gives a condition class a category string such as "Quests" or "Archived"; the shown code only
/// stores it.
/// </summary>
public class ConditionCategoryAttribute : System.Attribute
{
    public string Category { get; private set; }
    public ConditionCategoryAttribute(string category)
    {
        Category = category;
    }
}

[System.Serializable]
[ConditionCategory("Belts")]
public class IfBeltRotated : SimpleIfCondition
{
    public override string name { get { return "If Belt Rotated"; } }
    /// <summary>
    /// Reads a flag held by PlayerQuestSystem; this condition keeps no state of its own.
    /// </summary>
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasRotatedBelt;
    }

}

[System.Serializable]
[ConditionCategory("Belts")]
public class IfBeltVerticalized : SimpleIfCondition
{
    public override string name { get { return "If Belt Verticalized"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasUsedVerticalBelt;
    }

}

/// <summary>
/// Fixed condition: always met, with progress 1 and no progress bar.
/// </summary>
[System.Serializable]
public class AlwaysTrue : ProgressionCondition
{
    public override string name { get { return "Always True"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return true;
    }

    public override bool showProgressBar { get { return false; } }

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return 1f;
    }
}

/// <summary>
/// Fixed condition: never met, with progress 0 and no progress bar.
/// </summary>
[System.Serializable]
public class AlwaysFalse : ProgressionCondition
{
    public override string name { get { return "Always False"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return false;
    }

    public override bool showProgressBar { get { return false; } }

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return 0f;
    }
}

/// <summary>
/// Met when both siblings, at indices conditionA and conditionB in the shared list, are met.
/// </summary>
[System.Serializable]
public class AndCondition : ProgressionCondition
{
    /// <summary>
    /// Indices into the list passed to Evaluate and Progress, not into any list held by this class.
    /// </summary>
    [SerializeField] private int conditionA;
    [SerializeField] private int conditionB;

    public override string name { get { return "And Condition"; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // Both indices must lie below the list count and neither may point back at this same
        // instance; otherwise a warning is logged and the result is false. The same list is passed
        // on, so nested combinators resolve their indices in it too, and && means B is not
        // evaluated when A is false.
        if (otherConditions.Count > Mathf.Max(conditionA, conditionB) && otherConditions[conditionA] != this && otherConditions[conditionB] != this)
        {
            return otherConditions[conditionA].Evaluate(otherConditions) && otherConditions[conditionB].Evaluate(otherConditions);
        }
        else
        {
            Debug.LogWarningFormat("Cannot Evaluate And Condition with {0} Conditions at {1} and {2}!", otherConditions.Count, conditionA, conditionB);
            return false;
        }
    }

    public override bool showProgressBar { get { return true; } }

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // Same index guard as Evaluate; when it fails, progress is 0.
        if (otherConditions.Count > Mathf.Max(conditionA, conditionB) && otherConditions[conditionA] != this && otherConditions[conditionB] != this)
        {
            float sum = 0f;
            // Only children that show a progress bar add to the sum.
            if (otherConditions[conditionA].showProgressBar)
                sum += otherConditions[conditionA].Progress(otherConditions);
            if (otherConditions[conditionB].showProgressBar)
                sum += otherConditions[conditionB].Progress(otherConditions);
            // Divides by 2 only when both children show a bar, otherwise by 1. Example: A at 0.5
            // and B at 1.0, both showing, give 1.5 / 2 = 0.75; only A showing at 0.5 gives 0.5 / 1
            // = 0.5; neither showing gives 0.
            float num = otherConditions[conditionA].showProgressBar && otherConditions[conditionB].showProgressBar ? 2f : 1f;
            return Mathf.Clamp01(sum / num);
        }
        else
        {
            Debug.LogWarningFormat("Cannot evaluate progress And Condition with {0} Conditions at {1} and {2}!", otherConditions.Count, conditionA, conditionB);
            return 0f;
        }
    }
}

/// <summary>
/// Met when either sibling at conditionA or conditionB is met; it uses the same index guard as
/// AndCondition.
/// </summary>
[System.Serializable]
public class OrCondition : ProgressionCondition
{
    [SerializeField] private int conditionA;
    [SerializeField] private int conditionB;

    public override string name { get { return "Or Condition"; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (otherConditions.Count > Mathf.Max(conditionA, conditionB)  && otherConditions[conditionA] != this && otherConditions[conditionB] != this)
        {
            // || means B is not evaluated once A is met.
            return otherConditions[conditionA].Evaluate(otherConditions) || otherConditions[conditionB].Evaluate(otherConditions);
        }
        else
        {
            Debug.LogWarningFormat("Cannot Evaluate progress Or Condition with {0} Conditions at {1} and {2}!", otherConditions.Count, conditionA, conditionB);
            return false;
        }
    }

    public override bool showProgressBar { get { return true; } }

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (otherConditions.Count > Mathf.Max(conditionA, conditionB) && otherConditions[conditionA] != this && otherConditions[conditionB] != this)
        {
            // Takes the larger of the two children's progress, whether or not they show a progress
            // bar. Example: 0.3 and 0.8 give 0.8.
            return Mathf.Max(otherConditions[conditionA].Progress(otherConditions), otherConditions[conditionB].Progress(otherConditions));
        }
        else
        {
            Debug.LogWarningFormat("Cannot Evaluate Or Condition with {0} Conditions at {1} and {2}!", otherConditions.Count, conditionA, conditionB);
            return -1f;
        }
    }
}

/// <summary>
/// Inverts the sibling at index condition. As a SimpleIfCondition, its progress is 1 when that
/// sibling is not met and 0 when it is.
/// </summary>
[System.Serializable]
public class NotCondition : SimpleIfCondition
{
    [SerializeField] private int condition;

    public override string name { get { return "Not Condition"; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // An index at or past the list end, or one pointing at this instance, logs a warning and
        // yields false.
        if (otherConditions.Count > condition && otherConditions[condition] != this)
        {
            return !otherConditions[condition].Evaluate(otherConditions);
        }
        else
        {
            Debug.LogWarningFormat("Cannot Evaluate Not Condition with {0} Conditions at {1}!", otherConditions.Count, condition);
            return false;
        }
    }
}

/// <summary>
/// Base for conditions tied to one QuestData. On its own it is never met and reports 0 progress;
/// subclasses override Evaluate and choose the quest status that unlocks them.
/// </summary>
[System.Serializable]
[ConditionCategory("Quests")]
public class QuestProgressionCondition : ProgressionCondition
{
    /// <summary>
    /// Each value is a distinct bit (1, 2, 4), so statuses can be combined with |, as
    /// OnQuestNotCompletedTimer does with Unstarted | Active, which is 3.
    /// </summary>
    public enum QuestStatus
    {
        Unstarted = 1,
        Active = 2,
        Completed = 4
    }

    [SerializeField] protected QuestData quest;

    public QuestData Quest { get { return quest; } }

    protected virtual QuestStatus unlockWhenQuestIsStatus { get { return QuestStatus.Unstarted; } }
    /// <summary>
    /// The quest subclasses check this first in Evaluate and return false while it is set; only
    /// ChangeLockBecauseOfQuest writes it.
    /// </summary>
    protected bool lockedBecauseOfQuest;
    public void ChangeLockBecauseOfQuest(QuestStatus currentStatus)
    {
        // ORs the given status with this condition's unlock status, and sets the lock only when
        // the result is zero or less.
        lockedBecauseOfQuest = (currentStatus | unlockWhenQuestIsStatus) <= 0;
    }

    public override string name { get { return ""; } }
    public override bool showProgressBar { get { return false; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return false;
    }

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return 0f;
    }
}

/// <summary>
/// Met while the quest is active and more than timerDuration of play time has passed since the
/// quest started.
/// </summary>
[System.Serializable]
[ConditionCategory("Quests")]
public class OnQuestNotCompletedTimer : QuestProgressionCondition
{
    [SerializeField] private int timerDuration;

    public override string name { get { return "Quest Not Completed Timer"; } }
    protected override QuestStatus unlockWhenQuestIsStatus { get { return QuestStatus.Unstarted | QuestStatus.Active; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        //Cancel the evaluation if this quest was locked out by having different quest completed at the start.
        if (lockedBecauseOfQuest) return false;

        //Get time duration.
        if (PlayerQuestSystem.instance.IsQuestActive(quest))
        {
            // The comparison is strictly greater than: with a start time of 100 and timerDuration
            // 60, it is false at 160 and true at 161.
            return (SaveState.currentPlayTime - PlayerQuestSystem.instance.GetQuestStartTime(quest)) > timerDuration;
        }
        else
            return false;
    }

    public override bool showProgressBar
    {
        get { return false; }
    }
    /// <summary>
    /// Same 0-or-1 mapping as SimpleIfCondition, written out here because this class derives from
    /// QuestProgressionCondition.
    /// </summary>
    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Like OnQuestNotCompletedTimer, but it needs the quest completed and counts from the quest's
/// finish time.
/// </summary>
[System.Serializable]
[ConditionCategory("Quests")]
public class OnQuestAfterCompletedTimer : QuestProgressionCondition
{
    [SerializeField] private int timerDuration;

    public override string name { get { return "Quest After Completed Timer"; } }
    protected override QuestStatus unlockWhenQuestIsStatus { get { return QuestStatus.Completed; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        //Cancel the evaluation if this quest was locked out by having different quest completed at the start.
        if (lockedBecauseOfQuest) return false;

        //Get time duration.
        if (PlayerQuestSystem.instance.IsQuestCompleted(quest))
        {
            // Example: a quest finished at 200 with timerDuration 30 gives false at 230 and true
            // at 231.
            return (SaveState.currentPlayTime - PlayerQuestSystem.instance.GetQuestFinishTime(quest)) > timerDuration;
        }
        else
            return false;
    }

    public override bool showProgressBar
    {
        get { return false; }
    }
    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Met once the quest is completed, provided the lock is not set.
/// </summary>
[System.Serializable]
[ConditionCategory("Quests")]
public class OnFinishQuest : QuestProgressionCondition
{
    public override string name { get { return "Finish Quest"; } }
    protected override QuestStatus unlockWhenQuestIsStatus { get { return QuestStatus.Completed; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        //Cancel the evaluation if this quest was locked out by having different quest completed at the start.
        if (lockedBecauseOfQuest) return false;

        // Check if the required quest is completed.
        return PlayerQuestSystem.instance.IsQuestCompleted(quest);
    }

    public override bool showProgressBar
    {
        get { return false; }
    }
    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Met once the quest has left the Unstarted status, so both an active quest and a completed one
/// count.
/// </summary>
[System.Serializable]
[ConditionCategory("Quests")]
public class OnStartQuest : QuestProgressionCondition
{
    public override string name { get { return "Start Quest"; } }
    protected override QuestStatus unlockWhenQuestIsStatus { get { return QuestStatus.Active; } }

    /// <summary>
    /// Adds itself to PlayerQuestSystem's wakeOnQuestsChanged list and clears dormant, so the first
    /// check after setup is a full one.
    /// </summary>
    public override void Init()
    {
        PlayerQuestSystem.instance.wakeOnQuestsChanged.Add(this);
        dormant = false;
    }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        //While dormant, skip evaluation until a quest change wakes this condition up.
        if (dormant)
            return false;

        // Check if the required quest is active and not locked out.
        bool val = !lockedBecauseOfQuest && !PlayerQuestSystem.instance.IsQuestUnstarted(quest);
        // A false result latches dormant, so later calls return false without asking
        // PlayerQuestSystem until WakeUp or Init clears it. Progress calls Evaluate, so it can set
        // the latch too.
        if (!val)
            dormant = true;
        return val;
    }

    public override bool showProgressBar
    {
        get { return false; }
    }
    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Met once TechTreeState reports the configured research tier.
/// </summary>
[System.Serializable]
[ConditionCategory("FADs")]
public class OnReachingTier : ProgressionCondition
{
    public override string name { get { return "Reach Tier"; } }

    [SerializeField]
    private TechTreeState.ResearchTier tier;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return TechTreeState.instance.HasTier(tier);
    }

    public override bool showProgressBar => false;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Met when an active production terminal whose definition's uniqueId matches productionTerminal
/// has an interactionState of at least unlockLevel.
/// </summary>
[System.Serializable]
[ConditionCategory("FADs")]
public class OnReachingUnlockLevel : ProgressionCondition
{
    public override string name { get { return "Reach Unlock Level"; } }

    [SerializeField]
    private ProductionTerminalDefinition productionTerminal;
    [SerializeField]
    private int unlockLevel;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        bool hasReachedUnlockLevel = false;

        // A null list, no active terminals or no matching terminal all leave the result false.
        var machineList = MachineManager.instance.GetMachineList<ProductionTerminalInstance, ProductionTerminalDefinition>(MachineTypeEnum.ProductionTerminal);

        if (machineList != null)
        {
            // The callback writes the captured local hasReachedUnlockLevel and sets earlyOut only
            // on a match; terminals that don't match leave both untouched. Example: unlockLevel 2
            // and a match with interactionState 3 gives true.
            machineList.RunFunctionOnAllActive((ref ProductionTerminalInstance activeInstance, out bool earlyOut) => 
            {
                earlyOut = false;

                if (activeInstance.myDef.uniqueId == productionTerminal.uniqueId)
                {
                    hasReachedUnlockLevel = activeInstance.interactionState >= unlockLevel;
                    earlyOut = true;
                }
            });
        }

        return hasReachedUnlockLevel;
    }

    public override bool showProgressBar => false;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Met once PlayerQuestSystem reports the configured dialogue entry as played.
/// </summary>
[System.Serializable]
[ConditionCategory("Dialogue")]
public class OnDialoguePlaybackEnded : ProgressionCondition
{
    public override string name { get { return "Dialogue Playback Ended"; } }

    [SerializeField]
    private NarrativeEntryData entry;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasDialoguePlayed(entry);
    }

    public override bool showProgressBar => false;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Compares the count of GameState.pinnedQuestTasks with amount; it is met at amount or more, so an
/// amount of 0 or less is always met.
/// </summary>
[System.Serializable]
[ConditionCategory("Quests")]
public class OnNumberOfActiveQuests : ProgressionCondition
{
    public override string name { get { return "On Number of Active Quests"; } }

    [SerializeField]
    private int amount;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return GameState.instance.pinnedQuestTasks.Count >= amount;
    }

    public override bool showProgressBar => false;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// Met once PlayerQuestSystem reports that alternate dialogue was triggered; it takes no settings.
/// </summary>
[System.Serializable]
[ConditionCategory("Dialogue")]
public class OnAlternateDialogueTriggered : ProgressionCondition
{
    public override string name { get { return "On Alternate Dialogue Triggered"; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasAlternateDialogueTriggered();
    }

    public override bool showProgressBar => false;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        if (!Evaluate(otherConditions))
            return 0f;
        else return 1f;
    }
}

/// <summary>
/// This and the next three archived conditions (OnWalk, OnSprint, OnJump) each read one movement
/// flag from PlayerQuestSystem.
/// </summary>
[System.Serializable]
[ConditionCategory("Archived")]
public class OnLookAround : SimpleIfCondition
{
    public override string name { get { return "Look Around"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasLookedAround();
    }
}

[System.Serializable]
[ConditionCategory("Archived")]
public class OnWalk : SimpleIfCondition
{
    public override string name { get { return "Walk"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasWalked();
    }
}

[System.Serializable]
[ConditionCategory("Archived")]
public class OnSprint : SimpleIfCondition
{
    public override string name { get { return "Sprint"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasSprinted();
    }
}

[System.Serializable]
[ConditionCategory("Archived")]
public class OnJump : SimpleIfCondition
{
    public override string name { get { return "Jump"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasJumped();
    }
}

/// <summary>
/// This and the next condition each read one toolbar navigation flag from PlayerQuestSystem.
/// </summary>
[System.Serializable]
[ConditionCategory("Toolbar")]
public class OnNavigateVerticalInToolbar : SimpleIfCondition
{
    public override string name { get { return "Navigate Vertical In Toolbar"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasNavigatedToolbarVertical();
    }
}

[System.Serializable]
[ConditionCategory("Toolbar")]
public class OnNavigateHorizontalInToolbar : SimpleIfCondition
{
    public override string name { get { return "Navigate Vertical In Toolbar"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasNavigatedToolbarHorizontal();
    }
}

/// <summary>
/// Met only while the toolbar's selectedInfo equals info, so it turns false again when the
/// selection changes.
/// </summary>
[System.Serializable]
[ConditionCategory("Toolbar")]
public class OnSelectInfoInToolbar : SimpleIfCondition
{
    [SerializeField] ResourceInfo info;
    public override string name { get { return "Select Info In Toolbar"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return Player.instance.toolbar.selectedInfo == info;
    }
}

/// <summary>
/// Passes the configured BuilderInfo to PlayerQuestSystem and returns its answer.
/// </summary>
[System.Serializable]
[ConditionCategory("Archived")]
public class OnInspectMachine : SimpleIfCondition
{
    [SerializeField] BuilderInfo info;
    public override string name { get { return "Inspect Machine"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasInspectedMachineType(info);
    }
}

/// <summary>
/// Shared Evaluate for the menu conditions; each subclass only picks which QuestMenus value to ask
/// PlayerQuestSystem about.
/// </summary>
[System.Serializable]
[ConditionCategory("Menus")]
public abstract class OnOpenMenuCondition : SimpleIfCondition
{
    /// <summary>
    /// Built from the menu value, so Research gives "Open Research Menu".
    /// </summary>
    public override string name { get { return $"Open {menu} Menu"; } }
    public abstract QuestStatusAction.QuestMenus menu { get; }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasOpenedMenu(menu);
    }

}

/// <summary>
/// Each subclass from here on fixes one QuestMenus value and inherits the rest.
/// </summary>
[System.Serializable]
[ConditionCategory("Menus")]
public class OnOpenInventoryCraftingMenu : OnOpenMenuCondition
{
    public override QuestStatusAction.QuestMenus menu { get { return QuestStatusAction.QuestMenus.Crafting; } }
}

[System.Serializable]
[ConditionCategory("Menus")]
public class OnOpenResearchMenu : OnOpenMenuCondition
{
    public override QuestStatusAction.QuestMenus menu { get { return QuestStatusAction.QuestMenus.Research; } }
}

[System.Serializable]
[ConditionCategory("Menus")]
public class OnOpenJournalMenu : OnOpenMenuCondition
{
    public override QuestStatusAction.QuestMenus menu { get { return QuestStatusAction.QuestMenus.Journal; } }
}

[System.Serializable]
[ConditionCategory("Menus")]
public class OnOpenLogMenu : OnOpenMenuCondition
{
    public override QuestStatusAction.QuestMenus menu { get { return QuestStatusAction.QuestMenus.Log; } }
}

[System.Serializable]
[ConditionCategory("Menus")]
public class OnOpenDataBankMenu : OnOpenMenuCondition
{
    public override QuestStatusAction.QuestMenus menu { get { return QuestStatusAction.QuestMenus.DataBank; } }
}

[System.Serializable]
[ConditionCategory("Menus")]
public class OnOpenMapMenu : OnOpenMenuCondition
{
    public override QuestStatusAction.QuestMenus menu { get { return QuestStatusAction.QuestMenus.Map; } }
}

[System.Serializable]
[ConditionCategory("Menus")]
public class OnOpenPowerMenu : OnOpenMenuCondition
{
    public override QuestStatusAction.QuestMenus menu { get { return QuestStatusAction.QuestMenus.Power; } }
}

/// <summary>
/// Reads UIManager's current anyMenuOpen, so it reflects the present state and can go back to
/// false.
/// </summary>
[System.Serializable]
[ConditionCategory("Menus")]
public class OnIsAnyMenuOpen : SimpleIfCondition
{
    public override string name { get { return "On Is Any Menu Open"; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return UIManager.instance.anyMenuOpen;
    }
}

[System.Serializable]
[ConditionCategory("Archived")]
public class OnInteractWithReserachPedestal : SimpleIfCondition
{
    public override string name { get { return "Interact with Research Pedestal"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasInteractedWithResearchPedestal();
    }
}

/// <summary>
/// Passes the configured EquippableResourceInfo to PlayerQuestSystem.
/// </summary>
[System.Serializable]
[ConditionCategory("Archived")]
public class OnUseTool : SimpleIfCondition
{
    [SerializeField] EquippableResourceInfo info;
    public override string name { get { return "Use Tool"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasUsedTool(info);
    }
}

[System.Serializable]
[ConditionCategory("Mining")]
public class OnMineOreWithPickaxe : SimpleIfCondition
{
    public override string name { get { return "Mine Ore With Pickaxe"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasMinedOreWithPickaxe();
    }
}

/// <summary>
/// Passes the configured VoxelMaterial to PlayerQuestSystem.
/// </summary>
[System.Serializable]
[ConditionCategory("Mining")]
public class OnBreakMaterialWithPickaxe : SimpleIfCondition
{
    [SerializeField] private VoxelMaterial materialType;

    public override string name { get { return "Pickaxe Material"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasMinedMaterialWithPickaxe(materialType);
    }
}



/// <summary>
/// Met when either the selected equippable resource or the selected buildable info equals info.
/// </summary>
[System.Serializable]
[ConditionCategory("Toolbar")]
public class HasSelectedInToolbar : SimpleIfCondition
{
    [SerializeField] ResourceInfo info;
    public override string name { get { return "Has Selected In Toolbar"; } }
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return Player.instance.toolbar.selectedEquippableResource == info || Player.instance.toolbar.selectedBuildableInfo == info;
    }
}

/// <summary>
/// Met when the total count of goalResources held by all players who have finished loading reaches
/// goalNumber.
/// </summary>
[System.Serializable]
[ConditionCategory("Inventory")]
public class HasResources : ProgressionCondition
{
    public override string name { get { return "Has Resources"; } }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        int resourceCount = 0;
        // Sums over every player in GameState.allPlayers, and players still loading add nothing.
        // For the entry whose key is "host", true is passed as the second argument to
        // GetInventoryForPlayer.
        foreach (System.Collections.Generic.KeyValuePair<string, NetworkedPlayer> uuidPlayerPair in GameState.instance.allPlayers)
        {
            if (uuidPlayerPair.Value.FinishedLoading)
            {
                InventoryWrapper inventory = NetworkMessageRelay.GetInventoryForPlayer(uuidPlayerPair.Value, uuidPlayerPair.Key.Equals("host"));
                // Each listed resource adds its count, so a resource listed twice is counted
                // twice.
                for (int i = 0; i < goalResources.Count; i++)
                {
                    resourceCount += inventory.GetResourceCount(goalResources[i], false);
                }
            }
        }
        // Example: goalNumber 10, with one player holding 4 and another holding 3, gives 7, so the
        // result is false. A goalNumber of 0 or less is met even with nothing held.
        return resourceCount >= goalNumber;
    }

    public override bool showProgressBar => true;

    /// <summary>
    /// goalNumber also serves as progressMax, so ProgressAmount reports a count against it.
    /// </summary>
    [SerializeField] int goalNumber;
    [SerializeField] System.Collections.Generic.List<ResourceInfo> goalResources = new System.Collections.Generic.List<ResourceInfo>();

    public override int progressMax => goalNumber;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        int resourceCount = 0;
        // Counts the same way as Evaluate, repeated here so Progress does not depend on Evaluate.
        foreach (System.Collections.Generic.KeyValuePair<string, NetworkedPlayer> uuidPlayerPair in GameState.instance.allPlayers)
        {
            if (uuidPlayerPair.Value.FinishedLoading)
            {
                InventoryWrapper inventory = NetworkMessageRelay.GetInventoryForPlayer(uuidPlayerPair.Value, uuidPlayerPair.Key.Equals("host"));
                for (int i = 0; i < goalResources.Count; i++)
                {
                    resourceCount += inventory.GetResourceCount(goalResources[i], false);
                }
            }
        }
        // Example: 7 of 10 gives 0.7, and 15 of 10 clamps to 1.
        return Mathf.Clamp01((float)resourceCount / (float)goalNumber);
    }
}

/// <summary>
/// Hands the check of info and amount to PlayerQuestSystem.
/// </summary>
[System.Serializable]
[ConditionCategory("Crafting")]
public class HasInitiatedCraftingResourceXTimes : SimpleIfCondition
{
    public override string name { get { return "Has Initiated Crafting Resource X Times"; } }

    [SerializeField]
    private ResourceInfo info;
    [SerializeField]
    private int amount;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasInitiatedCraftingResource(info, amount);
    }
}

/// <summary>
/// Counts finished crafts of info through PlayerQuestSystem, and is met when the clamped fraction
/// is exactly 1, which happens once the count is at least amount.
/// </summary>
[System.Serializable]
[ConditionCategory("Crafting")]
public class HasCraftedResourceXTimes : ProgressionCondition
{
    public override string name { get { return "Has Crafted Resource X Times"; } }

    [SerializeField]
    private ResourceInfo info;
    [SerializeField]
    private int amount;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // Example: amount 5 with 7 crafted gives 1.4, clamped to 1, so the result is true; 4
        // crafted gives 0.8, so false.
        return Progress(otherConditions) == 1f;
    }

    public override bool showProgressBar { get { return false; } }

    /// <summary>
    /// Lets ProgressAmount report the crafted count against amount, for example 4 of 5.
    /// </summary>
    public override int progressMax => amount;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return Mathf.Clamp01((float)PlayerQuestSystem.instance.CraftedResourceCount(info) / (float)amount);
    }
}

/// <summary>
/// Like HasInitiatedCraftingResourceXTimes, but it asks PlayerQuestSystem for the from-raw count.
/// </summary>
[System.Serializable]
[ConditionCategory("Crafting")]
public class HasCraftedResourceFromRawXTimes : SimpleIfCondition
{
    public override string name { get { return "Has Crafted Resource From Raw X Times"; } }

    [SerializeField]
    private ResourceInfo info;
    [SerializeField]
    private int amount;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasInitiatedCraftingResourceFromRaw(info, amount);
    }
}
