/*
 * Builds a scrolling credits list from CSV text assets each time the menu opens, and lets a
 * controller scroll or exit it. Open sets focus, switches between the controller and
 * mouse-and-keyboard UI groups, and calls ReadCredits. ReadCredits destroys the previous elements,
 * parses each section's file into header-to-names groups, and spawns a section title, one entry
 * per header and a bottom bar, stacking them downward from y 0. While focused, Update passes
 * controller input to UpdateController, and SetControllerExitCallback supplies the action run on
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class CreditsMenu : MonoBehaviour
{
    /// <summary>
    /// One credits block set in the inspector: a display name, a CSV file whose first column is a
    /// header and whose second is a name, the entry font size, and whether per-header titles show.
    /// </summary>
    [Serializable]
    public class Section
    {
        public string name = "Section Name";
        public TextAsset file = null;
        public int fontSize = 24;
        /// <summary>
        /// Unity does not serialize dictionaries, so this exists only at runtime; ReadCredits
        /// clears and refills it on every open.
        /// </summary>
        public Dictionary<string, List<string>> headersToNames = new Dictionary<string, List<string>>();
        public bool showHeaders = true;

        /// <summary>
        /// Creates the list on a header's first use so repeated headers collect their names into
        /// one entry.
        /// </summary>
        public void AddToDict(string key, string value)
        {
            if (!headersToNames.ContainsKey(key))
            {
                headersToNames.Add(key, new List<string>());
            }

            headersToNames[key].Add(value);
        }
    }

    /// <summary>
    /// Matches commas followed by an even number of quote characters up to the line end, i.e.
    /// commas outside quoted fields; Art,"Smith, J",x splits into Art, "Smith, J" and x.
    /// </summary>
    private static string SPLIT = ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";
    private static float entryPadding = 5f;

    public CanvasGroup canvasGroup => _canvasGroup;

    [SerializeField] private CanvasGroup _canvasGroup=null;

    [Header("MKB and Controller Groups")]
    [SerializeField] private List<CanvasGroup> controllerCGs = new List<CanvasGroup>();
    [SerializeField] private List<CanvasGroup> mkbCGs = new List<CanvasGroup>();

    [Header("Sections")]
    [SerializeField] private List<Section> creditsSections = new List<Section>();
    
    [SerializeField] private ScrollRect scrollRect=null;
    [SerializeField] private RectTransform creditElementParent=null;

    [Space(10)]
    [SerializeField] private CreditsHeader sectionPrefab=null;
    [SerializeField] private CreditSectionHeader sectionHeaderPrefab=null;

    [Space(10)]
    [SerializeField] private RectTransform bottomBar=null;

    [Header("Controller")] 
    [SerializeField] float controllerScrollSpeed = .05f;

    private bool hasFocus;
    private bool firstFrameOpen;
    Action controllerExitCallback;

    private void ToggleMKBOrController(bool useController)
    {
        // Shows the controller groups and hides the mouse-and-keyboard groups, or the reverse.
        for (int i = 0; i < controllerCGs.Count; i++)
        {
            WELVEREL_Utils.ToggleEverything(controllerCGs[i], useController);
        }
        
        for (int i = 0; i < mkbCGs.Count; i++)
        {
            WELVEREL_Utils.ToggleEverything(mkbCGs[i], !useController);
        }
    }

    public void Open()
    {
        hasFocus = true;
        firstFrameOpen = true;
        ToggleMKBOrController(FlowManager.instance.useController);
        ReadCredits();
    }

    public void Close()
    {
        hasFocus = false;
    }

    private void ReadCredits()
    {
        //clear old generated elements
        while (creditElementParent.transform.childCount > 0)
        {
            // DestroyImmediate is needed because Destroy is deferred to frame end, so childCount
            // would not drop and this loop would never finish.
            DestroyImmediate(creditElementParent.transform.GetChild(0).gameObject);    
        }

        float currentHeight = 0;

        //go through and fill in the sections
        for (int fileIndex = 0; fileIndex < creditsSections.Count; fileIndex++)
        {
            Section currentSection = creditsSections[fileIndex];
            //clear out old dict
            currentSection.headersToNames.Clear();

            if (currentSection.file != null)
            {
                var splitLines = currentSection.file.text.Split('\n');

                // Starts at 1 to skip the CSV's column-title row; lines are split on '\n' only.
                for (int lineIndex = 1; lineIndex < splitLines.Length; lineIndex++)
                {
                    var splitText = Regex.Split(splitLines[lineIndex], SPLIT);

                    // Rows need at least three fields with non-empty first two; other rows are
                    // skipped, and only the first two fields are used.
                    if (splitText.Length > 2)
                    {
                        if (splitText[0] != "" && splitText[1] != "")
                        {
                            var header = splitText[0];
                            // Indexing [0] is in range because empty fields were rejected above;
                            // quotes are stripped only when both ends have one.
                            if (header[0] == '"' && header[header.Length- 1] == '"')
                            {
                                header = header.Trim('"');    
                            }
                    
                            var name = splitText[1];
                            if (name[0] == '"' && name[name.Length- 1] == '"')
                            {
                                name = name.Trim('"');
                                // Names also turn doubled quotes back into single ones, the CSV
                                // escape; headers skip this step.
                                name = name.Replace("\"\"", "\"");
                            }
                    
                            currentSection.AddToDict(header,name);    
                        }
                    }
                }
            }
            
            if (currentSection.name != "")
            {
                var spawnedSection = Instantiate(sectionHeaderPrefab, creditElementParent);
                spawnedSection.SetHeight(currentHeight);
                // Section titles use 1.5 times the entry font size, rounded up: 24 becomes 36.
                spawnedSection.Set(currentSection.name, Mathf.CeilToInt(currentSection.fontSize * 1.5f));
                // Each element is placed at currentHeight, which then drops by its height plus 5;
                // a 34-unit title puts the next element at -39.
                currentHeight -= spawnedSection.height + entryPadding;
            }

            // Entries are spawned in the dictionary's enumeration order.
            foreach (var entry in currentSection.headersToNames)
            {
                var spawnedEntry = Instantiate(sectionPrefab, creditElementParent);
                spawnedEntry.SetHeight(currentHeight);
                spawnedEntry.SetCreditInfo(entry.Key, entry.Value, currentSection.fontSize, currentSection.showHeaders);
                currentHeight -= spawnedEntry.height + entryPadding;
            }
        }

        var spawnedBottomBar = Instantiate(bottomBar, creditElementParent);
        spawnedBottomBar.anchoredPosition = new Vector2(spawnedBottomBar.anchoredPosition.x, currentHeight);
        currentHeight -= spawnedBottomBar.sizeDelta.y;

        // The content height is the total stacked distance, so the scroll range covers every
        // element.
        creditElementParent.sizeDelta = new Vector2(creditElementParent.sizeDelta.x, Mathf.Abs(currentHeight));
    }

    private void UpdateController()
    {
        if (!FlowManager.instance.useController)
            return;
        
        // Cancel runs the exit callback if one was set; with none, nothing happens.
        if (InputHandler.instance.UICancel)
        {
            controllerExitCallback?.Invoke();
        }
        
        if (JoystickHelper.stick1OverThreshold_y || JoystickHelper.stick2OverThreshold_y)
        {
            // Uses whichever stick has the larger vertical deflection, preferring the primary one
            // on a tie.
            float yValueToUse = (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) >= Mathf.Abs(InputHandler.instance.UISecondaryAxes.y))
                ? InputHandler.instance.UIPrimaryAxes.y
                : InputHandler.instance.UISecondaryAxes.y;

            // Scaled by deltaTime: full deflection at speed 0.05 moves the scrollbar 0.05 of its
            // range per second, clamped to 0..1.
            scrollRect.verticalScrollbar.value = Mathf.Clamp01(scrollRect.verticalScrollbar.value +
                (yValueToUse * controllerScrollSpeed * Time.deltaTime));
        }
    }
    
    public void SetControllerExitCallback(Action callback)
    {
        controllerExitCallback = callback;
    }

    private void Update()
    {
        if (!hasFocus)
            return;

        // The first Update after Open returns without reading input, so controller input is
        // handled from the next frame on.
        if (firstFrameOpen)
        {
            firstFrameOpen = false;
            return;
        }
        
        UpdateController();
    }
}
