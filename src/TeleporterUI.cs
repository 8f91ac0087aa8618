/*
 * Lists every other fully powered teleporter pad and teleports the player to the one picked with
 * the stick or the submit button. Open records the current pad and clears the caches. Each
 * SoftRefresh rebuilds the cached destinations when the machine list reports a change, then lays
 * out pooled rows and scrolls the selection into view. ProcessInput moves selectedIndex with
 * key-repeat timing, and on submit teleports to the pad and closes the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeleporterUI : UIMenu
{
    [SerializeField]
    private TMPro.TextMeshProUGUI statusText;
    [SerializeField]
    private CanvasGroup teleporterListCG;
    [SerializeField]
    private RectTransform teleporterListParent;

    [SerializeField]
    private RectTransform scrollbarContentBounds;
    [SerializeField]
    private RectTransform scrollbarViewportBounds;
    [SerializeField]
    private Scrollbar scrollbar;

    [SerializeField]
    private float scrollSpeed = 1000f;
    
    [Space(10f)]
    [SerializeField]
    private TeleporterOptionUI teleporterOptionPrefab;
    private List<TeleporterOptionUI> teleporterEntries = new List<TeleporterOptionUI>();

    /// <summary>
    /// The pad the menu was opened from; it is left out of the destination list and reset to
    /// invalid by Close.
    /// </summary>
    private MachineInstanceRef<TeleporterPadInstance> currentTeleporter = MachineInstanceRef<TeleporterPadInstance>.INVALID_REFERENCE;

    private List<MachineInstanceRef<TeleporterPadInstance>> lastActiveList =
        new List<MachineInstanceRef<TeleporterPadInstance>>();

    /// <summary>
    /// Works out a pad's voxel position and its biome once, when the row data is built. biome stays
    /// null when the point lies in no biome bounds.
    /// </summary>
    public class TeleporterLocationDisplayData
    {
        public MachineInstanceRef<TeleporterPadInstance> teleporterRef;
        public Vector3Int loc;
        public BiomeDefinition biome;
        
        public TeleporterLocationDisplayData(MachineInstanceRef<TeleporterPadInstance> newTeleporterRef)
        {
            teleporterRef = newTeleporterRef;
            ref TeleporterPadInstance teleporter = ref teleporterRef.Get();
            loc = WELVEREL_Utils.GetVoxel(teleporter.gridInfo.BottomCenter);
            if (VoxelManager.instance.GetBiomeForPoint(loc.x, loc.y, loc.z, out BiomeBounds b))
            {
                biome = b.biomeDef;
            }
            else
            {
                biome = null;
            }
        }
    }

    private List<TeleporterLocationDisplayData> cachedTeleportData = new List<TeleporterLocationDisplayData>();

    private int selectedIndex = 0;
    private bool joystickPushed;
    private float joystickStartTime;
    private bool joystickUseShortWait;
    
    /// <summary>
    /// The stick is read before the close check, so selection still moves on the frame the menu
    /// closes.
    /// </summary>
    public override void ProcessInput()
    {
        if (!hasFocus || !isOpen) return;
        
        ProcessJoystick();
        
        if (InputHandler.instance.CloseMachineMenu)
        {
            Close();
            return;
        }

        if (InputHandler.instance.UISubmit)
        {
            if (selectedIndex >= 0 && selectedIndex < cachedTeleportData.Count)
            {
                TeleporterLocationDisplayData info = cachedTeleportData[selectedIndex];
                TeleportTo(info.teleporterRef, info.loc);
                Close();
            }
            else
            {
                Player.instance.audio.error.PlayRandomClip(true);
            }
        }
    }

    public void RefreshTeleportersList()
    {
        MachineInstanceList<TeleporterPadInstance, TeleporterPadDefinition> teleporterList =
            MachineManager.instance.GetMachineList<TeleporterPadInstance, TeleporterPadDefinition>(MachineTypeEnum
                .TeleporterPad);
        // The cache is rebuilt only when the active list reports a change. It is first sorted by
        // instance id so the row order stays stable. The current pad and pads below 0.999 power
        // satisfaction are skipped, and lastActiveList is then left in index order for the next
        // comparison.
        if (teleporterList.GetChangesInActiveList(ref lastActiveList))
        {
            //sort by instance id just so it doesn't change if you tp somewhere
            lastActiveList.Sort((a, b) => a.instanceId.CompareTo(b.instanceId));
            
            cachedTeleportData.Clear();
            
            for (int i = 0; i < lastActiveList.Count; i++)
            {
                MachineInstanceRef<TeleporterPadInstance> teleporterRef = lastActiveList[i];
                
                if (currentTeleporter.Equals(teleporterRef))
                    continue;
                if (teleporterRef.Get().powerInfo.powerSatisfaction < 0.999f)
                    continue;

                cachedTeleportData.Add(new TeleporterLocationDisplayData(teleporterRef));
            }
            
            //sorted for indexing
            lastActiveList.Sort((a,b) => a.index.CompareTo(b.index));
        }
    }

    public override void SoftRefresh()
    {
        // A current pad that is missing or not fully powered hides the list and stops here without
        // rebuilding it.
        if (!currentTeleporter.IsValid() || currentTeleporter.PowerSatisfaction < .999f)
        {
            teleporterListCG.alpha = 0f;
            statusText.text = "This teleporter is not connected to a network.";
            return;
        }
        
        RefreshTeleportersList();

        // With no destinations, Mathf.Clamp(0, 0, -1) yields -1, which the range check in
        // ProcessInput turns into the error sound.
        selectedIndex = Mathf.Clamp(selectedIndex, 0, cachedTeleportData.Count - 1);
        
        if (cachedTeleportData.Count > 0)
        {
            teleporterListCG.alpha = 1f;
            
            // Rows are pooled. Existing rows are updated and shown, missing ones are instantiated,
            // and rows beyond the data count are hidden rather than destroyed.
            for (int i = 0; i < Mathf.Max(cachedTeleportData.Count, teleporterEntries.Count); i++)
            {
                bool selected = i == selectedIndex;
                if (i < teleporterEntries.Count && i < cachedTeleportData.Count)
                {
                    teleporterEntries[i].Set(cachedTeleportData[i].biome, cachedTeleportData[i].loc, selected);
                    if (!teleporterEntries[i].gameObject.activeInHierarchy)
                    {
                        teleporterEntries[i].gameObject.SetActive(true);
                    }
                }
                else if (i < cachedTeleportData.Count)
                {
                    TeleporterOptionUI newUI = Instantiate(teleporterOptionPrefab, teleporterListParent);
                    newUI.Set(cachedTeleportData[i].biome, cachedTeleportData[i].loc, selected);
                    teleporterEntries.Add(newUI);
                }
                else if (teleporterEntries[i].gameObject.activeInHierarchy)
                {
                    teleporterEntries[i].gameObject.SetActive(false);
                }
            }
            
            //scrollbar stuff
            float optionHt = teleporterOptionPrefab.xfm.sizeDelta.y;
            var sizeDelta = scrollbarContentBounds.sizeDelta;
            // Content height is rows times prefab row height, minus the list's anchored offset.
            // Example: 5 rows of 100 with an offset of -20 gives 520.
            sizeDelta.y = cachedTeleportData.Count * optionHt - teleporterListParent.anchoredPosition.y;
            scrollbarContentBounds.sizeDelta = sizeDelta;
            
            RectTransform selectedXfm = teleporterEntries[selectedIndex].xfm;
            // The selected row's edge is tested against the viewport with a margin of about 30
            // units. The scrollbar moves only when the row falls outside that margin.
            if (scrollbarViewportBounds.rect.yMin >
                scrollbarViewportBounds.InverseTransformPoint(selectedXfm.TransformPoint(Vector2.up * (selectedXfm.rect.yMin - 29.99f))).y)
            { //scroll up
                // The scroll distance is clamped to at least 0.001 so the division below cannot
                // hit zero. Example: content 1000 and viewport 400 give 600. A row bottom 650 down
                // plus 30 of margin, less 400, is 280 hidden, for a target of (600-280)/600, about
                // 0.53.
                float slideDist = Mathf.Clamp(scrollbarContentBounds.rect.height - scrollbarViewportBounds.rect.height, .001f, float.MaxValue);
                float hiddenAmt = Mathf.Abs(scrollbarContentBounds.InverseTransformPoint(selectedXfm.TransformPoint(Vector2.up * selectedXfm.rect.yMin)).y - 30f) - scrollbarViewportBounds.rect.height;
                // Mathf.Lerp clamps t to 1. With scrollSpeed at 1000, at 60 fps t is about 16.7,
                // so the scrollbar jumps straight to the target unless the speed is set much
                // lower.
                scrollbar.value = Mathf.Lerp(scrollbar.value, (slideDist - hiddenAmt) / slideDist, scrollSpeed * Time.unscaledDeltaTime);
            }
            else if (scrollbarViewportBounds.rect.yMax <
                     scrollbarViewportBounds.InverseTransformPoint(selectedXfm.TransformPoint(Vector2.up * (selectedXfm.rect.yMax + 29.99f))).y)
            { //scroll down
                float slideDist = scrollbarContentBounds.rect.height - scrollbarViewportBounds.rect.height;
                float hiddenAmt = Mathf.Abs(scrollbarContentBounds.InverseTransformPoint(selectedXfm.TransformPoint(Vector2.up * selectedXfm.rect.yMax)).y + 30f);
                scrollbar.value = Mathf.Lerp(scrollbar.value, (slideDist - hiddenAmt) / slideDist, scrollSpeed * Time.unscaledDeltaTime);
            }

            statusText.text = "Choose a teleporter:";
        }
        else
        {
            teleporterListCG.alpha = 0f;
            statusText.text = "There are no teleporters to connect to.";
        }
    }

    public void Open(MachineInstanceRef<TeleporterPadInstance> t)
    {
        if (!isOpen)
        {
            Player.instance.audio.inspectMachine.PlayRandomClip(true);
        }
        
        // Clearing both lists drops the rows built for the previously opened pad, whose own entry
        // was the one skipped.
        currentTeleporter = t;

        lastActiveList.Clear();
        cachedTeleportData.Clear();

        UIManager.instance.OpenMenu(this, true, true);
    }

    public void Close()
    {
        if (isOpen)
        {
            Player.instance.audio.exitInspectMachine.PlayRandomClip(true);
        }

        currentTeleporter = MachineInstanceRef<TeleporterPadInstance>.INVALID_REFERENCE;

        UIManager.instance.CloseMenu(this, true);
    }

    public void TeleportTo(MachineInstanceRef<TeleporterPadInstance> t, Vector3 teleporterPosn)
    {
        // The player lands 3 units above the pad's bottom-centre voxel.
        Vector3 telePos = teleporterPosn + (3f * Vector3.up);
        PlayerFirstPersonController.instance.TeleportTo(telePos);
    }
    
    /// <summary>
    /// The stronger vertical axis of the two sticks wins. The first push moves the selection at
    /// once, then after 0.24 s it repeats every 0.1/|axis| s: 0.1 s at full tilt, 0.2 s at half.
    /// </summary>
    private void ProcessJoystick()
    {
        Vector2 upAxis = InputHandler.instance.UIPrimaryAxes;
        Vector2 downAxis = InputHandler.instance.UISecondaryAxes;
        float axisPos = Mathf.Abs(upAxis.y) < Mathf.Abs(downAxis.y) ? downAxis.y : upAxis.y;

        if (Mathf.Abs(axisPos) > 0.1f)
        {
            bool triggeredInput = false;
            if (joystickPushed)
            {
                if (joystickUseShortWait)
                {
                    if (WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, 0.1f / Mathf.Abs(axisPos)) >= 1f)
                    {
                        // Overshoot is carried into the next wait. An elapsed ratio of 1.3 with a
                        // 0.1 s period backdates the start by 0.03 s, so the next step comes 0.07
                        // s later.
                        joystickStartTime = Time.unscaledTime - ((WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, 0.1f / Mathf.Abs(axisPos)) - 1f) * 0.1f / Mathf.Abs(axisPos));
                        triggeredInput = true;
                    }
                }
                else if (WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, 0.24f) >= 1f)
                {
                    joystickStartTime = Time.unscaledTime;
                    joystickUseShortWait = true;
                    triggeredInput = true;
                }
            }
            else
            {
                triggeredInput = true;
                joystickPushed = true;
                joystickStartTime = Time.unscaledTime;
                joystickUseShortWait = false;
            }

            if (triggeredInput)
            {
                // Pushing up moves toward earlier rows. The clamp uses the pooled row count, and
                // SoftRefresh later clamps again to the destination count.
                if (axisPos > 0.1f)
                {
                    selectedIndex--;
                }
                else if (axisPos < -0.1f)
                {
                    selectedIndex++;
                }

                selectedIndex = Mathf.Clamp(selectedIndex, 0, teleporterEntries.Count - 1);
            }
        }
        else
        {
            joystickPushed = false;
            joystickUseShortWait = false;
        }
    }
}
