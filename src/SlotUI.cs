/*
 * Shows one save slot in a load or save list, filled in by `Setup` from the first metadata entry
 * of `SaveState.savesInSlot[slot]`. It formats the save time and playtime, tints the row with
 * normal or custom-game colours, and registers mouse callbacks through the `MouseInteraction` base
 * class. After setup, `Update` keeps polling `FlowManager` so the mouse-and-keyboard or controller
 * prompt groups follow the current input device.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.Collections.Generic;
using System.Globalization;

public class SlotUI : MouseInteraction
{
    public RectTransform xfm;
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI slotLabel;
    [SerializeField] private TextMeshProUGUI playtimeText;
    [SerializeField] private TextMeshProUGUI saveDateText;
    [SerializeField] private TextMeshProUGUI customIndicator;
    [SerializeField] private GameObject rightArrow;
    
    [Space(10f)]
    [SerializeField] private List<CanvasGroup> mkbCanvasGroups = new List<CanvasGroup>();
    [SerializeField] private List<CanvasGroup> controllerCanvasGroups = new List<CanvasGroup>();
    
    [SerializeField] private Color labelColor;
    [SerializeField] private Color detailColor;
    [SerializeField] private Color backgroundColor;
    [SerializeField] private Color labelHighlightColor;
    [SerializeField] private Color detailHighlightColor;
    [SerializeField] private Color backgroundHighlightColor;

    [Header("Custom Game Mode")]
    [SerializeField] private Color backgroundCustomGameColor;
    [SerializeField] private Color backgroundCustomGameHighlightColor;
    [SerializeField] private Color detailCustomColor;
    [SerializeField] private Color detailCustomHighlightColor;

    [HideInInspector] 
    public int slot;

    /// <summary>
    /// Read from the row's anchored position during `Setup`.
    /// </summary>
    float defaultXPos;
    /// <summary>
    /// Becomes true only at the end of `Setup`; until then the label and input polling are left
    /// alone.
    /// </summary>
    bool hasSetup = false;
    bool useController = false;
    bool isCustomGame = false;
    
    public void ToggleHighlight(bool isOn)
    {
        // The arrow is shown only while highlighted, and every text colour is picked again so
        // custom-game rows keep their own palette.
        rightArrow.SetActive(isOn);
        if(isOn)
        {
            background.color = isCustomGame ? backgroundCustomGameHighlightColor : backgroundHighlightColor;
            slotLabel.color = labelHighlightColor;
            playtimeText.color = isCustomGame ? detailCustomHighlightColor : detailHighlightColor;
            saveDateText.color = isCustomGame ? detailCustomHighlightColor : detailHighlightColor;
            customIndicator.color = isCustomGame ? detailCustomHighlightColor : detailHighlightColor;
            slotLabel.horizontalAlignment = HorizontalAlignmentOptions.Right;
        }
        else
        {
            background.color = isCustomGame ? backgroundCustomGameColor : backgroundColor;
            slotLabel.color = labelColor;
            playtimeText.color = isCustomGame ? detailCustomColor : detailColor;
            saveDateText.color = isCustomGame ? detailCustomColor : detailColor;
            customIndicator.color = isCustomGame ? detailCustomColor : detailColor;
            slotLabel.horizontalAlignment = HorizontalAlignmentOptions.Left;
        }
        // The label depends on `slot` and `isCustomGame`, so it is rebuilt only once `Setup` has
        // set them. `Setup` calls this method before that point and sets the label itself.
        if(hasSetup) {
            slotLabel.text = GetDisplayName();
        }
    }

    public void Setup(int slot, bool isMKB, Action mouseEnterCallback = null, Action mouseExitCallback = null, Action onClickCallback = null, Action deleteSaveCB = null, Action rightClickCB = null)
    {
        var saveMeta = SaveState.savesInSlot[slot][0];
        this.slot = slot;

        isCustomGame = SaveState.IsSaveSlotForCustomMode(slot);

        ToggleHighlight(false);
        
        // If the stored time does not match the exact pattern, the row shows the current time and
        // an error is logged, so one bad entry does not stop the list from being built.
        if (!DateTime.TryParseExact(saveMeta.time, "yyyy_MM_dd_HH_mm_ss", null, DateTimeStyles.None, out var dateTime))
        {
            dateTime = DateTime.Now;
            Debug.LogError("Failed to parse save time string: " + saveMeta.time);
        }    
        
        var playTime = saveMeta.playTime;
        // With the arguments passed as day, month, year, the default pattern "{1}/{0}/{2}" puts
        // the month first; for example, day 7 of month 3 shows as "3/7/" followed by the year.
        WELVEREL_Utils.SetLocFormatString(saveDateText, "{1}/{0}/{2}", dateTime.Day, dateTime.Month, dateTime.Year);
        // Splits playtime in seconds into hours, minutes and seconds; for example, 3725 becomes
        // 01:02:05.
        playtimeText.text = string.Format( "{0:00}:{1:00}:{2:00}", playTime / 3600, playTime / 60 % 60, playTime % 60 );
        defaultXPos = xfm.anchoredPosition.x;

        slotLabel.text = GetDisplayName();

        if(isCustomGame)
        {
            customIndicator.text = SaveState.GetPresetNameFromSaveMeta(saveMeta);
        }

        customIndicator.gameObject.SetActive(isCustomGame);

        rightClickCB = null;

        // `isMKB` is inverted because the helper takes a controller flag.
        ToggleMKBController(!isMKB);

        SetCallbacks(mouseEnterCallback, mouseExitCallback, onClickCallback, rightClickCB, null, null);
        hasSetup = true;
    }

    private void ToggleMKBController(bool isController)
    {
        // Remembered so `Update` can tell when the input device has changed.
        useController = isController;

        int countMKB = mkbCanvasGroups.Count;
        for (int i = 0; i < countMKB; ++i)
        {
            WELVEREL_Utils.ToggleEverything(mkbCanvasGroups[i], !isController);
        }
        int countCont = controllerCanvasGroups.Count;
        for (int i = 0; i < countCont; ++i)
        {
            WELVEREL_Utils.ToggleEverything(controllerCanvasGroups[i], isController);
        }
    }

    string GetDisplayName()
    {
        // Custom-game slots get an inline TextMeshPro sprite tag in front of the bracketed,
        // translated "Save slot" text and the slot number.
        return string.Format("{0}[{1} {2}]", isCustomGame ? "<sprite=0 tint>" : string.Empty, LocsUtility.TranslateString("Save slot", null), slot);
    }

    private void Update()
    {
        if(!hasSetup) return;
        
        // Flips the prompt groups only when the global input mode differs from the one last
        // applied.
        if(FlowManager.instance.useController != useController) ToggleMKBController(FlowManager.instance.useController);
    }
}
