/*
 * Renders one save slot row from SaveState metadata and reacts to hover, click and delete through
 * callbacks passed to Setup. Setup fills the text fields, marks the row valid or invalid by
 * version, shows a preset name for custom games and hooks the mouse callbacks into
 * MouseInteraction. ToggleHighlight chooses between custom and normal color sets, each with
 * highlighted and plain variants, for the name, details and both backgrounds. After Setup, Update
 * keeps the mouse-and-keyboard and controller hint groups in step with FlowManager's input mode,
 * and RefreshLoc rewrites the date through the localization helper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FHG_Utils = RFLib.Utilities;

public class SaveDescriptionUI : MouseInteraction
{
    /// <summary>
    /// Every graphic here receives the same detail color on each highlight change.
    /// </summary>
    [SerializeField] private Graphic[] detailGraphics = new Graphic[0];

    [Header( "Invalid Save Version Messaging" )]
    [SerializeField] private List<TextMeshProUGUI> tmpsToRecolor = new List<TextMeshProUGUI>();
    [SerializeField] private Color validSaveColor = Color.white;
    [SerializeField] private Color invalidSaveColor = Color.red;

    [Space( 10 )]
    [SerializeField] private List<CanvasGroup> mkbCanvasGroups = new List<CanvasGroup>();
    [SerializeField] private List<CanvasGroup> controllerCanvasGroups = new List<CanvasGroup>();

    [SerializeField] private CanvasGroup invalidSaveMask;


    float    defaultXPos;
    SaveState.SaveMetadata mySave;
    System.Action xButtonCallback;
    /// <summary>
    /// Update does nothing until Setup has run, since the hint groups depend on the input mode
    /// Setup applies.
    /// </summary>
    bool     hasSetup = false;
    /// <summary>
    /// Input mode last applied to the hint groups, compared each frame with FlowManager's.
    /// </summary>
    bool     useController;
    bool     isCustomGame;

    public RectTransform xfm;
    [SerializeField] private TextMeshProUGUI playtimeText;
    [SerializeField] private TextMeshProUGUI saveDateText;
    [SerializeField] private TextMeshProUGUI version;
    [SerializeField] private TextMeshProUGUI fileName;
    [SerializeField] private TextMeshProUGUI customIndicator;

    [SerializeField] private Image           labelBackground;
    [SerializeField] private Image           detailBackground;
    [SerializeField] private Color           labelColor;
    [SerializeField] private Color           detailColor;
    [SerializeField] private Color           labelBackgroundColor;
    [SerializeField] private Color           detailBackgroundColor;
    [SerializeField] private Color           labelHighlightColor;
    [SerializeField] private Color           detailHighlightColor;
    [SerializeField] private Color           labelHighlightBackgroundColor;
    [SerializeField] private Color           detailHighlightBackgroundColor;

    [Header( "Custom Game" )]
    [SerializeField]    private Color backgroundCustomHeader;
    [SerializeField]    private Color backgroundCustomHeaderHighlight;
    [SerializeField]    private Color backgroundCustomContent;
    [SerializeField]    private Color backgroundCustomContentHighlight;
    [SerializeField]    private Color detailCustomColor;
    [SerializeField]    private Color detailCustomHighlightColor;
    [SerializeField]    private Color filenameCustomColor;
    [SerializeField]    private Color filenameCustomColorHighlight;


    public void ToggleHighlight( bool isOn )
    {
        // Custom games use the custom colors and others the label and detail colors; isOn then
        // picks the highlighted or plain variant of each.
        fileName.color = isCustomGame
            ? (isOn ? filenameCustomColorHighlight : filenameCustomColor)
            : (isOn ? labelHighlightColor : labelColor);

        var detailColorToUse = isCustomGame
            ? (isOn ? detailCustomHighlightColor : detailCustomColor)
            : (isOn ? detailHighlightColor : detailColor);

        foreach( var detail in detailGraphics )
        {
            detail.color = detailColorToUse;
        }

        labelBackground.color = isCustomGame
            ? (isOn ? backgroundCustomHeaderHighlight : backgroundCustomHeader)
            : (isOn ? labelHighlightBackgroundColor : labelBackgroundColor);


        detailBackground.color = isCustomGame
            ? (isOn ? backgroundCustomContentHighlight : backgroundCustomContent)
            : (isOn ? detailHighlightBackgroundColor : detailBackgroundColor);


    }

    public void Setup( SaveState.SaveMetadata saveData, bool isMKB, System.Action mouseEnterCallback = null, System.Action mouseExitCallback = null, System.Action onClickCallback = null, System.Action deleteSaveCB = null, System.Action rightClickCB = null )
    {
        defaultXPos = xfm.anchoredPosition.x;
        ToggleHighlight( false );

        SaveState.GetSaveFileDateTime( saveData, out string dateString, out string playTimeString );
        version.text = "v" + saveData.version;
        fileName.text = SaveState.GetSaveFileDisplayName( saveData, false );
        saveDateText.text = dateString;
        playtimeText.text = playTimeString;

        // A save that fails CheckVersion shows the invalid mask and recolors the listed texts with
        // invalidSaveColor; a passing one hides the mask.
        if( saveData.CheckVersion() )
        {
            FHG_Utils.ToggleAlpha( invalidSaveMask, false );
            foreach( var otherTmp in tmpsToRecolor )
            {
                otherTmp.color = validSaveColor;
            }
        }
        else
        {
            FHG_Utils.ToggleAlpha( invalidSaveMask, true );
            foreach( var otherTmp in tmpsToRecolor )
            {
                otherTmp.color = invalidSaveColor;
            }
        }

        isCustomGame = saveData.IsCustomGame();
        // The preset name is written only for custom games; otherwise the indicator is simply
        // hidden.
        if( isCustomGame == true )
        {
            customIndicator.text = SaveState.GetPresetNameFromSaveMeta( saveData );
        }
        customIndicator.gameObject.SetActive( isCustomGame );

        // other setup
        mySave = saveData;
        xButtonCallback = deleteSaveCB;
        rightClickCB = null;

        // isMKB is inverted because the toggle takes whether controller hints are wanted.
        ToggleMKBController( !isMKB );
        SetCallbacks( mouseEnterCallback, mouseExitCallback, onClickCallback, rightClickCB );

        hasSetup = true;
    }


    public void RefreshLoc()
    {
        DateTime parsedTime;
        // mySave.time must look like year_month_day_hour_minute_second joined by underscores; on
        // failure the current time is used and an error is logged.
        if( DateTime.TryParseExact( mySave.time, "yyyy_MM_dd_HH_mm_ss", null, System.Globalization.DateTimeStyles.None, out parsedTime ) == false )
        {
            parsedTime = DateTime.Now;
            Debug.LogError( "Failed to parse date time from " + mySave.time );
        }

        // Arguments are Day, Month, Year but the pattern puts index 1 first, so day 5 of month 3
        // prints as 3/5/ followed by the year.
        FHG_Utils.SetLocFormatString( saveDateText, "{1}/{0}/{2}", parsedTime.Day, parsedTime.Month, parsedTime.Year );
    }

   

    public void OpenDeleteSavePopup()
    {
        // Runs the delete callback given to Setup; nothing happens if none was passed.
        xButtonCallback?.Invoke();
    }

    void ToggleMKBController( bool isController )
    {
        useController = isController;
        int i, cgsCount;

        cgsCount = mkbCanvasGroups.Count;
        for( i = 0; i < cgsCount; i++ )
        {
            // The two group lists are mutually exclusive: mouse-and-keyboard groups show when not
            // using a controller, and controller groups show when using one.
            FHG_Utils.ToggleEverything( mkbCanvasGroups[ i ], !isController );
        }

        cgsCount = controllerCanvasGroups.Count;
        for( i = 0; i < cgsCount; i++ )
        {
            FHG_Utils.ToggleEverything( controllerCanvasGroups[ i ], isController );
        }
    }

    void Update()
    {
        if( hasSetup == false )
            return;

        // Re-applies the hint groups only when the global input mode differs from the last one
        // applied.
        if( FlowManager.instance.useController != useController )
        {
            ToggleMKBController( FlowManager.instance.useController );
        }

    }
}
