/*
 * Shows a tutorial tip when every enabled condition holds: player in the trigger zone, quest
 * active, and blocking quest completed. Each canvas group slides from an offset up to its resting
 * position while fading in, with the groups staggered in time. Every group keeps a 0 to 1 progress
 * value, and a change in visibility starts the new direction from the current progress. The tip
 * destroys itself once its destroy quest is completed.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using TMPro;
using Unity.Burst.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTip : MonoBehaviour
{
    [Header("Triggers")]
    [SerializeField]
    private bool useTriggerZone = true;
    [ShowIf(nameof(useTriggerZone))]
    [SerializeField]
    private PlayerTriggerZone triggerZone;

    [Space(10)]
    [SerializeField]
    private bool useQuestActive = true;
    [ShowIf(nameof(useQuestActive))]
    [SerializeField]
    private QuestData quest;

    [Space(10)]
    [SerializeField]
    private bool useBlockingQuest;
    [ShowIf(nameof(useBlockingQuest))]
    [SerializeField]
    private QuestData blockingQuest;

    [Space(10)]
    [SerializeField]
    private bool destroyOnQuestCompletion;
    [ShowIf(nameof(destroyOnQuestCompletion))]
    [SerializeField]
    private QuestData destroyQuest;

    [Header("Animation")]
    [SerializeField]
    List<CanvasGroup> groups;
    [SerializeField]
    private Vector3 fadeAnimOffset = new Vector3(0, -100f, 0);
    [SerializeField]
    private float fadeAnimDuration = 0.75f;
    [SerializeField]
    private float fadeAnimStaggerTime = 0.15f;

    /// <summary>
    /// These lists are filled in Start in the same order as groups, so they assume the groups list
    /// does not change afterwards.
    /// </summary>
    private List<Vector3> originalPositions = new List<Vector3>();
    private List<Vector3> offsetPositions = new List<Vector3>();
    List<float> currentProgresses = new List<float>();
    List<float> startProgresses = new List<float>();

    public bool shouldSetVisible
    {
        get
        {
            // A tip that requires an active quest but has none assigned stays hidden.
            if (Player.instance == null || (useQuestActive && quest == null))
            {
                return false;
            }

            if (SettingsMenu.disableTutorialUI)
            {
                return false;
            }

            var triggerPassed = true;
            if(useTriggerZone)
            {
                triggerPassed = triggerZone.playerInZone;
            }

            var questActivePassed = true;
            if(useQuestActive)
            {
                questActivePassed = PlayerQuestSystem.instance.IsQuestActive(quest);
            }

            var blockingQuestPassed = true;
            if(useBlockingQuest)
            {
                blockingQuestPassed = PlayerQuestSystem.instance.IsQuestCompleted(blockingQuest);
            }

            return triggerPassed && questActivePassed && blockingQuestPassed;
        }
    }

    protected void Start()
    {
        foreach (var group in groups)
        {
            originalPositions.Add(group.transform.localPosition);
            offsetPositions.Add(group.transform.localPosition + fadeAnimOffset);

            currentProgresses.Add(0);
            startProgresses.Add(0);
        }

        // Setting the start time far in the past makes the first update treat any animation as
        // long finished.
        startTime = -999f;
        // Every group starts fully transparent at its offset position.
        SetGroupValues(0f);
    }

    protected void LateUpdate()
    {
        // While a transition is running, the animation and the destroy check are frozen.
        if (FlowManager.isTransitioning)
        {
            return;
        }

        SetAnimState(shouldSetVisible);
        UpdateUI();

        // The destroy check runs after the UI update, so the tip disappears at once rather than
        // fading out.
        if(destroyOnQuestCompletion && PlayerQuestSystem.instance.IsQuestCompleted(destroyQuest))
        {
            Destroy(gameObject);
        }
    }

    private void SetAnimState(bool visible)
    {
        if (isVisible & !visible)
        {
            startTime = Time.time;
            isVisible = false;
            for (int i = 0; i < currentProgresses.Count; i++)
            {
                // Progress is snapshotted so a reversal continues from where the group is.
                // Example: a group at 0.4 when hidden fades down from 0.4 instead of jumping.
                startProgresses[i] = currentProgresses[i];
            }
            return;
        }

        if (!isVisible & visible)
        {
            startTime = Time.time;
            isVisible = true;
            for (int i = 0; i < currentProgresses.Count; i++)
            {
                startProgresses[i] = currentProgresses[i];
            }
        }
    }

    bool isVisible = false;
    float startTime;

    private void UpdateUI()
    {
        for (int i = 0; i < groups.Count; i++)
        {
            if (isVisible)
            {
                // Group i starts i × fadeAnimStaggerTime later. With the default 0.15, the third
                // group waits 0.3 seconds.
                currentProgresses[i] = Mathf.Clamp01(
                    startProgresses[i] + WELVEREL_Utils.TimeElapsed(startTime + (i * fadeAnimStaggerTime), fadeAnimDuration)
                    );
                SetGroupValue(currentProgresses[i], i);
            }
            else
            {
                // When hiding, the stagger offset is subtracted rather than added, so groups are
                // offset in the opposite direction to the showing animation.
                currentProgresses[i] = Mathf.Clamp01(
                    startProgresses[i] - WELVEREL_Utils.TimeElapsed(startTime - (i * fadeAnimStaggerTime), fadeAnimDuration)
                    );

                SetGroupValue(currentProgresses[i], i);
            }
        }
    }

    private void SetGroupValue(float progress, int index)
    {
        var group = groups[index];
        var startPos = originalPositions[index];
        var finalPos = offsetPositions[index];
        // Progress 0 puts the group at its offset position, fully transparent, and progress 1 puts
        // it at rest, fully opaque. Example: at 0.5, SmoothStep gives 0.5, so with the default
        // offset the group sits 50 units below rest at half alpha.
        group.transform.localPosition = Vector3.Lerp(finalPos, startPos, Mathf.SmoothStep(0, 1, progress));
        group.alpha = Mathf.SmoothStep(0, 1, progress);
    }

    private void SetGroupValues(float progress)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            SetGroupValue(progress, i);
        }
    }
}
