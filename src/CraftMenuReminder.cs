/*
 * Fades and slides a list of UI canvas groups in and out as a staggered animation, and holds the
 * resource whose sprite the reminder shows. Start records each group's editor position as its
 * shown spot and adds an offset hidden spot. Each LateUpdate, SetAnimState restarts the clock when
 * showingReminder differs from isVisible, then UpdateUI advances each group's progress and
 * SetGroupValue turns it into position and alpha. ShowReminder only swaps the resource and image
 * and does not change visibility.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CraftMenuReminder : MonoBehaviour
{
    [Header("UI Variables")]
    [SerializeField] private Image resourceImage;

    [Header("Animation Variables")]
    [SerializeField] private List<CanvasGroup> groups = new List<CanvasGroup>();
    [SerializeField] private Vector3 fadeAnimOffset = new Vector3(0, -100, 0);
    [SerializeField] private float fadeAnimDuration = 0.75f;
    [SerializeField] private float fadeAnimStaggerTime = 0.15f;

    /// <summary>
    /// These lists are filled in Start in the same order as groups, so index i in each refers to
    /// the same group; groups added after Start have no entries.
    /// </summary>
    private List<Vector3> originalPositions = new List<Vector3>();
    private List<Vector3> offsetPositions = new List<Vector3>();
    private List<float> currentProgresses = new List<float>();
    private List<float> startProgresses = new List<float>();
    private ResourceInfo _selectedRes = null;
    public bool showingReminder => false;
    public ResourceInfo selectedRes => _selectedRes;

    private bool isVisible;
    private float startTime;

    private void Start()
    {
        foreach (var group in groups)
        {
            originalPositions.Add(group.transform.localPosition);
            offsetPositions.Add(group.transform.localPosition + fadeAnimOffset);
            currentProgresses.Add(0);
            startProgresses.Add(0);
        }

        startTime = -999;
        // Puts every group at its offset position with alpha 0 before the first frame.
        SetGroupValues(0);
    }

    public void ShowReminder(ResourceInfo newRes)
    {
        _selectedRes = newRes;

        if (newRes != null)
        {
            resourceImage.sprite = newRes.sprite;
        }
    }

    private void LateUpdate()
    {
        SetAnimState(showingReminder);
        UpdateUI();
    }

    private void SetAnimState(bool visible)
    {
        //start closing
        if (isVisible && !visible)
        {
            startTime = Time.time;
            isVisible = false;
            for (int i = 0; i < currentProgresses.Count; i++)
            {
                // Progress is snapshotted so a reversal partway through continues from where each
                // group is instead of jumping to an end.
                startProgresses[i] = currentProgresses[i];
            }
        }
        //start opening
        else if (!isVisible && visible)
        {
            startTime = Time.time;
            isVisible = true;
            for (int i = 0; i < currentProgresses.Count; i++)
            {
                startProgresses[i] = currentProgresses[i];
            }
        }
    }

    private void UpdateUI()
    {
        for (int i = 0; i < groups.Count; i++)
        {
            //opening
            if (isVisible)
            {
                // Group i's clock is shifted by i times the stagger, so with 0.15 s group 2 begins
                // opening 0.3 s after group 0; Clamp01 keeps progress within 0 to 1.
                currentProgresses[i] = Mathf.Clamp01(startProgresses[i] + WELVEREL_Utils.TimeElapsed(startTime + i * fadeAnimStaggerTime, fadeAnimDuration));
                SetGroupValue(currentProgresses[i], i);
            }
            //closing
            else
            {
                // Closing subtracts from the snapshot and shifts each group's clock the other way,
                // by minus i times the stagger.
                currentProgresses[i] = Mathf.Clamp01(startProgresses[i] - WELVEREL_Utils.TimeElapsed(startTime - i * fadeAnimStaggerTime, fadeAnimDuration));
                SetGroupValue(currentProgresses[i], i);
            }
        }
    }

    private void SetGroupValue(float progress, int index)
    {
        CanvasGroup currentGroup = groups[index];
        Vector3 originalPos = originalPositions[index];
        Vector3 offsetPos = offsetPositions[index];

        // SmoothStep eases the motion: progress 0.5 stays 0.5, so with the default (0, -100, 0)
        // offset the group sits 50 units below its shown spot at half alpha.
        currentGroup.transform.localPosition = Vector3.Lerp(offsetPos, originalPos, Mathf.SmoothStep(0f, 1f, progress));
        currentGroup.alpha = Mathf.SmoothStep(0f, 1f, progress);
    }

    private void SetGroupValues(float progress)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            SetGroupValue(progress, i);
        }
    }
}
