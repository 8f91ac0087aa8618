/*
 * Runs the main-menu new-game screen, which has two parts: an entry screen with preset buttons and
 * dropdowns, and a settings screen where per-category override items sit under tabs. Init must run
 * once before Open, because it builds the dropdowns, the preset buttons and every tab and panel
 * from FlowManager's game mode settings. The current choice is held in SelectedPreset,
 * _selectedMap and the two dropdowns; SetPreset and SetMap keep the labels, the map preview and
 * the linked override items in step with it. Starting a game gathers the overrides, asks for
 * confirmation when achievements would be off, and then passes everything to FlowManager and
 * MainMenuUI.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using FHG_Utils = RFLib.Utilities;

public class NewGameUI : MonoBehaviour
{
    public bool IsOpen { get; private set; }
    /// <summary>
    /// Reads the settings screen's activeInHierarchy, so it is also false while this whole object
    /// is inactive.
    /// </summary>
    public bool IsInSettingsScreen => m_screenSettings.activeInHierarchy;
    public GameModePreset SelectedPreset { get; private set; }
    /// <summary>
    /// True for a preset that has no button on the entry screen and can only be reached through the
    /// preset dropdown.
    /// </summary>
    public bool IsInExperimentalPreset => SelectedPreset != null && SelectedPreset.ShowOnMainScreen == false;
    /// <summary>
    /// The custom button is the one created with a null preset, so this depends on a button having
    /// been selected, which Init does.
    /// </summary>
    public bool IsInCustomMode => _selectedPresetButton != -1 && _uiPresetButtons[_selectedPresetButton].IsCustom;
    public List<GameModePreset> AllPresets => FlowManager.instance.gameModeSettings.Presets;
    public List<LevelDefinition> AllMaps => FlowManager.instance.gameModeSettings.MapsToSelectFrom;

    // Active overrides
    private const string ACTIVE_OVERRIDES_COUNT = "[{0} settings active]";

    // Header buttons
    private const string RESET_POPUP_TEXT = "All settings will be reset to default according to selected preset";
    private const string RESET_POPUP_CONFIRM = "Reset All";
    private const string CHANGE_PRESET_POPUP_TEXT = "Change preset?<br>Your overrides will be lost.";

    // Start game button
    private const string NO_ACHIEVEMENTS_POPUP_TITLE = "Start Custom Game";
    private const string NO_ACHIEVEMENTS_POPUP_TEXT = "Achievements are disabled in custom game modes. Continue?";
    private const string NO_ACHIEVEMENTS_POPUP_CONFIRM = "Start Game";

    [SerializeField]
    private RectTransform m_screenContentArea;
    [SerializeField]
    private GameObject[] m_showOnController;

    [Header("Screen 1 - NEW")]
    [SerializeField]
    private Transform m_presetButtonsParent;
    [SerializeField]
    private GameObject m_presetButtonPrefab;
    [SerializeField]
    private GameObject m_standardModeSection;
    [SerializeField]
    private TextMeshProUGUI m_selectedPresetSubtitle;
    [SerializeField]
    private TextMeshProUGUI m_selectedModeDescription;
    [Header("Screen 1 - Custom Mode")]
    [SerializeField]
    private GameObject[] m_customModeGameObjects;
    [SerializeField]
    private TextMeshProUGUI m_customModeActiveOverrides;
    [SerializeField]
    private TextMeshProUGUI m_activePresetHelpText;
    [SerializeField]
    private Image m_mainAreaBackgroundImage;
    [SerializeField]
    private Color m_mainAreaColorWhenCustom = Color.white;

    [Header("Screen 1")]
    [SerializeField]
    private GameObject m_screenEntry;
    [SerializeField]
    private Button m_closeScreenButton;
    [SerializeField]
    private Button m_startGameButton;
    [SerializeField]
    private Button m_settingsButton;
    [SerializeField]
    private DropdownUI m_presetDropdown;
    [SerializeField]
    private DropdownUI m_mapDropdown;
    [SerializeField]
    private UIRow[] m_rows;
    private MainMenuUI _mainMenuUI;

    [Header("Screen 2")]
    [SerializeField]
    private GameObject m_screenSettings;
    [SerializeField]
    private Button m_closeSettingsButton;
    [SerializeField]
    private Button m_resetAllButton;
    [SerializeField]
    private TextMeshProUGUI m_selectedPresetName;
    [SerializeField]
    private TextMeshProUGUI m_selectedMapName;
    [SerializeField]
    private Image m_selectedMapImage;
    [SerializeField]
    private Button m_backToEntryButton;

    [Header("UI Settings")]
    [SerializeField]
    private Transform m_tabsParent;
    [SerializeField]
    private GameObject m_tabPrefab;
    [SerializeField]
    private Transform m_panelsParent;
    [SerializeField]
    private GameObject m_panelPrefab;
    [SerializeField]
    private TextMeshProUGUI m_helpTextTitle;
    [SerializeField]
    private TextMeshProUGUI m_helpTextLabel;
    [SerializeField]
    private Image m_helpTextIcon;
    [SerializeField]
    private TextMeshProUGUI m_activeOptionsLabel;

    /// <summary>
    /// Pairs a tab header with its content panel; an entry's position in _uiTabs is the tab order
    /// that NavigateSettingsTab steps through.
    /// </summary>
    private struct TabItem
    {
        public GameSettingsUITab Tab;
        public GameSettingsUIContent Content;
    }

    [Serializable]
    private struct UIRow
    {
        public GameObject SelectionIndicator;
        public Selectable Selectable;
    }

    private List<TabItem> _uiTabs = new List<TabItem>();
    /// <summary>
    /// -1 means no row has focus, which is the state while the controller is on the preset buttons.
    /// </summary>
    private int _selectedRow = -1;

    private List<NewGameUIPresetButton> _uiPresetButtons = new List<NewGameUIPresetButton>();
    /// <summary>
    /// Stays -1 until Init's SelectPresetButton(0), and IsInCustomMode treats -1 as not custom.
    /// </summary>
    private int _selectedPresetButton = -1;
    /// <summary>
    /// Tells whether vertical controller input on the entry screen is on the preset button strip or
    /// on the rows below it.
    /// </summary>
    private bool _isNavigatingPresetButtons = true;
    private Color _mainAreaDefaultColor = Color.white;
    private LevelDefinition _selectedMap;
    /// <summary>
    /// Dropdown indices remembered for custom mode; the map starts at -1, meaning no map restore,
    /// while the preset starts at 0, so entering custom mode first applies the first preset.
    /// </summary>
    private int _lastCustomModeMap = -1;
    private int _lastCustomModePreset;
    /// <summary>
    /// Frame on which a screen was swapped; Update skips input handling on that frame, so the press
    /// that switched screens is not read again by the new screen.
    /// </summary>
    private int _frameChangedScreens = 0;

    private GameSettingsUIItem _selectedUIItem = null;

    // Some of the settings are linked together (e.g. checking "show on map" would equal "show on quests") so we need to keep track
    // of the items that are linked, for quick access.
    private GameSettingsUIItem _scansItem = null;
    private GameSettingsUIItem _questsItems = null;
    /// <summary>
    /// Also linked: clearing the no-quests override clears this one as well.
    /// </summary>
    private GameSettingsUIItem _techAllAccess = null;

    #region Entry Point

    /// <summary>
    /// Expects at least one map, one preset and one implemented setting, because index 0 of each
    /// list is used right away.
    /// </summary>
    public void Init(MainMenuUI mainMenuUI)
    {
        _mainMenuUI = mainMenuUI;
        // Cached before SelectPresetButton can tint the background, so leaving custom mode can
        // restore the original color.
        _mainAreaDefaultColor = m_mainAreaBackgroundImage.color;
        gameObject.SetActive(false);
        m_closeScreenButton.onClick.AddListener(OnClickCloseMenu);
        m_startGameButton.onClick.AddListener(OnClickStartGameButton);
        m_settingsButton.onClick.AddListener(OnClickSettingsButton);

        // Map
        m_mapDropdown.OnSelection += OnMapDropdownValueChanged;
        var allMapNames = new List<string>();
        foreach (var map in AllMaps)
        {
            allMapNames.Add(map.DisplayName);
        }
        m_mapDropdown.InitList(allMapNames, "NewGameMap:");
        m_mapDropdown.Set(allMapNames[0]);

        // New game settings
        m_presetDropdown.OnSelection += OnPresetDropdownValueChanged;
        var allPresetNames = new List<string>();
        foreach (var preset in AllPresets)
        {
            // Only main-screen presets get a button, but every preset goes into the dropdown, so a
            // dropdown index is also an AllPresets index.
            if (preset.ShowOnMainScreen)
                CreatePresetUIButton(preset);
            allPresetNames.Add(preset.DisplayName);
        }
        m_presetDropdown.InitList(allPresetNames, "NewGamePreset:");
        m_presetDropdown.SetWithoutNotify(allPresetNames[0]);
        // The custom button is added after all preset buttons, so it is always the last entry,
        // which UpdateSelectedSettingsMapPreview relies on.
        CreatePresetUIButton(null); // Custom mode
        // Button 0 is the first main-screen preset, or the custom button if no preset is shown on
        // the main screen. The tabs do not exist yet, so the override count shown here is 0.
        SelectPresetButton(0);

        m_resetAllButton.onClick.AddListener(OnClickResetAllSettings);
        m_backToEntryButton.onClick.AddListener(OnClickBackToEntryScreen);
        m_closeSettingsButton.onClick.AddListener(OnClickBackToEntryScreen);
        SetupSettingsUI(FlowManager.instance.gameModeSettings.Settings);
        // Starts with the first category tab selected and the other panels hidden.
        SelectTab(0);
    }

    public void Open()
    {
        if (IsOpen)
        {
            Debug.LogWarning("Trying to open New Game menu when already open!");
            return;
        }

        // Every reopen lands on the entry screen, even if the menu was last closed from settings.
        ShowEntryScreen();
        gameObject.SetActive(true);
        enabled = true;
        IsOpen = true;
    }

    /// <summary>
    /// When a dropdown list is open, the back button only collapses it and leaves the menu open.
    /// </summary>
    public void CloseFromControllerBackButton()
    {
        if (DropdownUI.OpenDropdown != null)
        {
            DropdownUI.OpenDropdown.ToggleList(false);
            return;
        }

        Close();
    }

    public void Close()
    {
        // From the settings screen, Close only goes back to the entry screen, so a second call is
        // needed to hide the menu.
        if (IsInSettingsScreen)
        {
            ShowEntryScreen();
            return;
        }

        gameObject.SetActive(false);
        enabled = false;
        IsOpen = false;
    }

    public void SelectTab(int tabIndex)
    {
        SelectTab(_uiTabs[tabIndex].Tab);
    }

    /// <summary>
    /// Tabs are compared by reference, so an unknown tab leaves every panel hidden.
    /// </summary>
    public void SelectTab(GameSettingsUITab gameSettingsUITab)
    {
        RemoveHelpText();
        foreach (var tab in _uiTabs)
        {
            var shouldSelect = tab.Tab == gameSettingsUITab;
            tab.Tab.SetIsSelected(shouldSelect);
            tab.Content.SetIsVisible(shouldSelect);
        }
    }

    #endregion

    #region Update

    private void Update()
    {
        // Updated every frame so the controller-only objects follow switches between mouse and
        // controller.
        foreach (var go in m_showOnController)
            go.SetActive(FlowManager.instance.useController);

        // Input is ignored on the frame a screen changed and while the confirmation popup is
        // taking input.
        if (Time.frameCount == _frameChangedScreens || _mainMenuUI.ConfirmSubMenu.doesConsumeInput)
            return;

        if (IsInSettingsScreen)
            UpdateSettingsScreen();
        else
            UpdateEntryScreen();
    }

    private void UpdateEntryScreen()
    {
        if (FlowManager.instance.useController && InputHandler.instance.GetRepeatingUINavigationInput(out var input, false))
        {
            if (DropdownUI.OpenDropdown != null)
            {
                // An open dropdown takes all navigation; y is negated, so pushing up (y = 1) steps
                // the list by -1.
                DropdownUI.OpenDropdown.StepSelection(-input.y);
                return;
            }

            if (_isNavigatingPresetButtons)
            {
                if (input.y < 0)
                {
                    // Go to buttons below
                    _isNavigatingPresetButtons = false;
                    // With the row reset to -1, NavigateRow(1) computes (-1 + 1 + n) % n = 0, so
                    // the search starts at the first row and lands on the first active one.
                    _selectedRow = -1;
                    NavigateRow(1);
                }
                else
                {
                    NavigatePresetButton(input.x);
                }
            }
            else
            {
                // Moving up returns to the preset buttons only when no active row lies above: the
                // upward search wraps to an index at or past the current one. With 4 active rows
                // and row 0 selected, it returns 3, which is >= 0, so focus goes back.
                if (input.y > 0 && GetNextSelectableRow(-1) >= _selectedRow)
                {
                    _isNavigatingPresetButtons = true;
                    // The current preset button replays its selection sound because focus goes
                    // back to it; SelectRow(-1) clears the event-system selection and every
                    // indicator.
                    _uiPresetButtons[_selectedPresetButton].PlaySelectionAudio();
                    SelectRow(-1);
                }
                else if (input.y != 0)
                {
                    // Negated so that up (y = 1) moves toward lower row indices.
                    NavigateRow(-input.y);
                }
            }
        }
    }

    private void UpdateSettingsScreen()
    {
        // Page left and right work with any input device; everything below them needs the
        // controller.
        if (InputHandler.instance.UIPageRight)
            NavigateSettingsTab(1);
        if (InputHandler.instance.UIPageLeft)
            NavigateSettingsTab(-1);

        if (FlowManager.instance.useController)
        {
            if (InputHandler.instance.GetRepeatingUINavigationInput(out var input, true))
            {
                // Horizontal input changes the focused item's value; vertical input moves the
                // focus inside the visible page only when there is no horizontal input.
                if (input.x != 0 && _selectedUIItem != null)
                    _selectedUIItem.ControllerNavigationHorizontal(input.x);
                else if (input.y != 0)
                    GetSelectedContentPage().NavigateSelection(-input.y);
            }

            // Opens the reset confirmation rather than resetting at once.
            if (InputHandler.instance.UIShortcut2Pressed)
                OnClickResetAllSettings();

            if (InputHandler.instance.UISubmit && _selectedUIItem != null)
                _selectedUIItem.TryToggleOverrideByPlayer();
        }
    }

    #endregion

    #region Screen Navigation

    private void ShowEntryScreen()
    {
        _frameChangedScreens = Time.frameCount;

        // In controller mode the indicators are left as they are, because SelectRow manages them.
        if (!FlowManager.instance.useController)
        {
            // We need to disable the selection indicators so they don't capture the mouse hovering
            for (int i = 0; i < m_rows.Length; i++)
            {
                m_rows[i].SelectionIndicator.SetActive(false);
            }
        }

        // Refreshes the map preview so the entry screen shows any map or preset chosen on the
        // settings screen.
        UpdateSelectedSettingsMapPreview();

        m_screenEntry.SetActive(true);
        m_screenSettings.SetActive(false);
    }

    private void ShowSettingsScreen()
    {
        _frameChangedScreens = Time.frameCount;
        m_screenEntry.SetActive(false);
        m_screenSettings.SetActive(true);

        // Every tab refreshes its visuals, but only the visible panel is told the menu opened on
        // it.
        foreach (var tab in _uiTabs)
        {
            tab.Tab.UpdateVisualState();
            if (tab.Content.IsVisible)
                tab.Content.OnMenuOpenOnThisTab();
        }
    }

    #endregion

    #region Audio

    private void OnClickCloseMenu()
    {
        FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_GoBack.eventReference, default);
        Close();
    }

    #endregion

    #region UI Entry Screen

    private void CreatePresetUIButton(GameModePreset preset)
    {
        // A null preset makes this the custom button; OnSelect maps the button back to its index
        // with IndexOf.
        var button = Instantiate(m_presetButtonPrefab, m_presetButtonsParent).GetComponent<NewGameUIPresetButton>();
        button.Init(preset);
        button.OnSelect += OnPresetButtonSelected;
        _uiPresetButtons.Add(button);
    }

    private void NavigateRow(int direction)
    {
        FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_NavigateTickSlow.eventReference, default);
        SelectRow(GetNextSelectableRow(direction));
    }

    /// <summary>
    /// Scans the other rows in wrap-around order and finally the current row itself (i = n),
    /// returning the first active one. With 4 rows, row 1 selected and direction -1, it checks 0,
    /// then 3. If no row is active it keeps _selectedRow.
    /// </summary>
    private int GetNextSelectableRow(int direction)
    {
        for (int i = 1; i <= m_rows.Length; i++)
        {
            var rowIndex = (_selectedRow + (i * direction) + m_rows.Length) % m_rows.Length;
            if (m_rows[rowIndex].Selectable.isActiveAndEnabled)
                return rowIndex;
        }

        return _selectedRow;
    }

    /// <summary>
    /// -1 clears the EventSystem selection instead of selecting a row; indicators appear only in
    /// controller mode.
    /// </summary>
    private void SelectRow(int rowIndex)
    {
        _selectedRow = rowIndex;
        if (_selectedRow != -1)
            m_rows[_selectedRow].Selectable.Select();
        else
            EventSystem.current.SetSelectedGameObject(null);

        for (int i = 0; i < m_rows.Length; i++)
        {
            m_rows[i].SelectionIndicator.SetActive(i == _selectedRow && FlowManager.instance.useController);
        }
    }

    private void OnClickSettingsButton()
    {
        FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_ClickOption.eventReference, default);
        ShowSettingsScreen();
    }

    private void NavigatePresetButton(int direction)
    {
        // Wraps in both directions: with 4 buttons at index 0 and direction -1, (0 - 1 + 4) % 4 =
        // 3, the custom button. The change itself goes through the button's SelectPreset.
        var newSelectedButtonIndex = (_selectedPresetButton + direction + _uiPresetButtons.Count) % _uiPresetButtons.Count;
        _uiPresetButtons[newSelectedButtonIndex].SelectPreset();
    }

    private void OnPresetButtonSelected(NewGameUIPresetButton presetButton)
    {
        SelectPresetButton(_uiPresetButtons.IndexOf(presetButton));
    }

    private void SelectPresetButton(int buttonIndex)
    {
        // Selecting the button that is already current does nothing, so the custom-mode restore
        // below does not run again.
        if (buttonIndex == _selectedPresetButton)
            return;

        var newButton = _uiPresetButtons[buttonIndex];
        var isNewCustom = newButton.IsCustom;
        m_mainAreaBackgroundImage.color = isNewCustom ? m_mainAreaColorWhenCustom : _mainAreaDefaultColor;
        foreach (var go in m_customModeGameObjects)
            go.SetActive(isNewCustom);
        m_standardModeSection.SetActive(!isNewCustom);

        if (_selectedPresetButton != -1)
            _uiPresetButtons[_selectedPresetButton].SetSelected(false);

        // Entering custom mode reapplies the last preset and map chosen from the dropdowns without
        // resetting the overrides, so earlier custom edits are kept.
        if (isNewCustom)
        {
            if (_lastCustomModePreset != -1)
            {
                m_presetDropdown.SetWithoutNotify(_lastCustomModePreset);
                SetPreset(AllPresets[_lastCustomModePreset], false, false);
            }

            if (_lastCustomModeMap != -1)
            {
                m_mapDropdown.SetWithoutNotify(_lastCustomModeMap);
                SetMap(AllMaps[_lastCustomModeMap]);
            }
        }
        else
        {
            // The button's preset is applied only if its uniqueId matches a listed preset; if none
            // matches, the previous SelectedPreset stays and its texts are shown.
            foreach (var preset in AllPresets)
            {
                if (newButton.Preset.uniqueId == preset.uniqueId)
                {
                    SetPreset(newButton.Preset, false, false);
                    break;
                }
            }

            // Show preset description
            FHG_Utils.SetLocFormatString(m_selectedPresetSubtitle, SelectedPreset.DisplaySubTitle);
            FHG_Utils.SetLocFormatString(m_selectedModeDescription, SelectedPreset.HelpText);

            // Clearing the map override makes GetCurrentMap fall back to the preset's map, or to
            // the default level.
            _selectedMap = null;
        }

        _selectedPresetButton = buttonIndex;

        // Refreshes every button instead of only the old and new ones, so exactly one button shows
        // as selected.
        for (int i = 0; i < _uiPresetButtons.Count; i++)
        {
            _uiPresetButtons[i].SetSelected(i == _selectedPresetButton);

            // Manually unhighlight the other presets for controller users.
            // It looked strange to mouse users if buttons became highlighted
            // by moving the mouse after using the controller.

            if (FlowManager.instance.useController)
                _uiPresetButtons[i].SetHighlighted(false);
        }
    }

    private void OnPresetDropdownValueChanged(int dropdownIndex, string _)
    {
        // When any interactable override differs from the preset, switching needs confirmation;
        // cancelling puts the dropdown back on the last confirmed preset index.
        if (IsPresetModified())
            _mainMenuUI.ConfirmSubMenu.Show(CHANGE_PRESET_POPUP_TEXT, "Confirm", "Cancel", () =>
            {
                _lastCustomModePreset = dropdownIndex;
                // Changing the preset from the dropdown moves the map dropdown to the preset's map
                // and resets every override to the new preset.
                SetPreset(AllPresets[dropdownIndex], true, true);
            }, () =>
            {
                m_presetDropdown.SetWithoutNotify(_lastCustomModePreset);
            });
        else
        {
            _lastCustomModePreset = dropdownIndex;
            SetPreset(AllPresets[dropdownIndex], true, true);
        }
    }

    private void OnMapDropdownValueChanged(int mapIndex, string _)
    {
        // Remembered so a later return to custom mode can restore this map.
        _lastCustomModeMap = mapIndex;
        SetMap(AllMaps[mapIndex]);
    }

    private void OnClickStartGameButton()
    {
        FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_NavigateTickSlow.eventReference, default);
        TryStartNewGameWithSelectedSettings();
    }

    private void TryStartNewGameWithSelectedSettings()
    {
        // The overrides are collected before any popup, so the confirm callback starts the game
        // with the values as they were when Start was pressed.
        var settingsOverride = new List<SaveState.GameModeSettingSaveInfo>();
        GetOverridesFromSelectedSettings(settingsOverride, out int presetId, out var mapToUse, out bool isPresetModified);
        // Experimental presets and modified presets both disable achievements, so either one needs
        // confirmation first.
        if (SelectedPreset.ShowOnMainScreen == false || isPresetModified)
        {
            _mainMenuUI.ConfirmSubMenu.Show(NO_ACHIEVEMENTS_POPUP_TITLE, NO_ACHIEVEMENTS_POPUP_TEXT, NO_ACHIEVEMENTS_POPUP_CONFIRM, "Cancel", () =>
            {
                StartNewGameWithSelectedSettings(settingsOverride, presetId, mapToUse, isPresetModified);
            }, null);
        }
        else
        {
            StartNewGameWithSelectedSettings(settingsOverride, presetId, mapToUse, isPresetModified);
        }
    }

    private void StartNewGameWithSelectedSettings(List<SaveState.GameModeSettingSaveInfo> settingsOverride, int presetId, LevelDefinition mapToUse, bool isPresetModified)
    {
        Debug.Log($"[GameModeSettings] Preset={presetId}-{SelectedPreset.name}. Map={mapToUse.uniqueId}-{mapToUse.name}");
        foreach (var setting in settingsOverride)
        {
            Debug.Log($"[GameModeSettings] --Override: {(EGameModeSettingType)setting.settingType}={setting.settingValue}");
        }

        // The override list is handed over first; the level is set only when a map was resolved,
        // and then MainMenuUI starts the game.
        FlowManager.instance.SetNewGameCustomSettings(settingsOverride, presetId, isPresetModified);
        if (mapToUse != null)
            FlowManager.instance.SetCurrentLevel(mapToUse);
        _mainMenuUI.StartNewGame();
    }

    /// <summary>
    /// Locked (non-interactable) items are skipped, so settings forced by a non-default map do not
    /// count as edits.
    /// </summary>
    private bool IsPresetModified()
    {
        foreach (var tab in _uiTabs)
        {
            foreach (var item in tab.Content.UIItems)
            {
                if (item.IsInteractable && item.IsDifferentFromPreset)
                    return true;
            }
        }
        return false;
    }

    #endregion

    #region UI Settings Screen

    /// <summary>
    /// Builds one tab and one panel per category, in the order each category first appears.
    /// World_Map is left out because the map comes from the map dropdown, and unimplemented
    /// settings are skipped.
    /// </summary>
    private void SetupSettingsUI(List<GameModeItem> settings)
    {
        var uiContents = new Dictionary<string, GameSettingsUIContent>();

        foreach (var setting in settings)
        {
            if (setting.Setting == EGameModeSettingType.World_Map)
                continue;
            if (!setting.isImplemented)
                continue;

            GameSettingsUIContent uiContent;
            var category = setting.Category;

            if (!uiContents.TryGetValue(category, out uiContent))
            {
                uiContent = Instantiate(m_panelPrefab, m_panelsParent).GetComponent<GameSettingsUIContent>();
                uiContent.OnItemDeselected += OnSettingsItemDeselected;
                uiContent.OnItemSelected += OnSettingsItemSelected;
                uiContent.OnItemOverridden += OnSettingsItemOverridden;
                uiContent.Init(this, category);

                var uiTab = Instantiate(m_tabPrefab, m_tabsParent).GetComponent<GameSettingsUITab>();
                uiTab.Init(this, category);

                _uiTabs.Add(new TabItem { Tab = uiTab, Content = uiContent });
                uiContents.Add(category, uiContent);
            }

            // The three linked items are kept here so OnSettingsItemOverridden and SetMap can
            // change them directly.
            var item = uiContent.AddItem(setting);
            if (setting.Setting == EGameModeSettingType.General_NoScanRequirements)
                _scansItem = item;
            if (setting.Setting == EGameModeSettingType.General_NoQuests)
                _questsItems = item;
            if (setting.Setting == EGameModeSettingType.General_AllResourcesNoRecipe)
                _techAllAccess = item;
        }
    }

    private void NavigateSettingsTab(int direction)
    {
        var tabIndex = GetSelectedTabIndex();
        // Wraps around: with 3 tabs at index 2 and direction 1, (2 + 1 + 3) % 3 = 0. If no tab is
        // selected, the index is -1 and stepping right goes to tab 0.
        var newTabIndex = (tabIndex + direction + _uiTabs.Count) % _uiTabs.Count;

        FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_ClickOption.eventReference, default);
        SelectTab(newTabIndex);
        // Horizontal controller input then acts on the item remembered by the newly shown page.
        _selectedUIItem = _uiTabs[newTabIndex].Content.SelectedItem;
    }

    private int GetSelectedTabIndex()
    {
        for (int i = 0; i < _uiTabs.Count; i++)
        {
            if (_uiTabs[i].Tab.IsSelected)
                return i;
        }
        return -1;
    }

    private GameSettingsUIContent GetSelectedContentPage()
    {
        for (int i = 0; i < _uiTabs.Count; i++)
        {
            if (_uiTabs[i].Tab.IsSelected)
                return _uiTabs[i].Content;
        }
        return null;
    }

    private void OnSettingsItemDeselected(GameSettingsUIItem uiItem)
    {
        AudioManager.TryPlayOneShot(AudioManager.instance.audioDefines.ui_buttonExit);
        RemoveHelpText();
    }

    private void OnSettingsItemSelected(GameSettingsUIItem uiItem)
    {
        AudioManager.TryPlayOneShot(AudioManager.instance.audioDefines.ui_buttonHover);
        // Remembered so controller horizontal and submit input act on this item.
        _selectedUIItem = uiItem;
        SetHelpText(uiItem.SettingsItem);
    }

    /// <summary>
    /// Expects the no-scans, no-quests and all-resources items to exist, since they are
    /// dereferenced without checks. Turning on no-scans or all-resources forces no-quests on, and
    /// turning no-quests off clears both of the others.
    /// </summary>
    private void OnSettingsItemOverridden(GameSettingsUIItem uiItem)
    {
        ShowPresetOverrideState();
        if (uiItem.IsOverrideOn)
        {
            // NO SCANS
            if (uiItem.SettingsItem.Setting == EGameModeSettingType.General_NoScanRequirements ||
                uiItem.SettingsItem.Setting == EGameModeSettingType.General_AllResourcesNoRecipe)
            {
                _questsItems.SetIsOverrideOn(true);
            }
        }

        // NO QUESTS
        if (uiItem.SettingsItem.Setting == EGameModeSettingType.General_NoQuests && uiItem.IsOverrideOn == false)
        {
            _scansItem.SetIsOverrideOn(false);
            _techAllAccess.SetIsOverrideOn(false);
        }
    }

    private void RemoveHelpText()
    {
        m_helpTextIcon.enabled = false;
        m_helpTextLabel.text = string.Empty;
        m_helpTextTitle.text = string.Empty;
    }

    private void SetHelpText(GameModeItem item)
    {
        // The tooltip is translated only when it is non-empty; the title always gets a "> " prefix
        // in front of the translated name.
        string helpText = item.TooltipInfo;
        string title = "> " + LocsUtility.TranslateString(item.DisplayName);
        Sprite icon = item.GetUIIcon();
        if (!string.IsNullOrEmpty(helpText))
            helpText = LocsUtility.TranslateString(helpText);

        m_helpTextIcon.sprite = icon;
        m_helpTextIcon.enabled = true;
        FHG_Utils.SetTextIfChanged(m_helpTextLabel, helpText.Trim());
        FHG_Utils.SetTextIfChanged(m_helpTextTitle, title);
    }

    #endregion

    #region Screen 2 - SETTINGS

    private void OnClickResetAllSettings()
    {
        _mainMenuUI.ConfirmSubMenu.Show(RESET_POPUP_TEXT, RESET_POPUP_CONFIRM, "Cancel", ResetAllSettingsToDefault);
    }

    /// <summary>
    /// Resets each page's items to their defaults, then recounts the active overrides.
    /// </summary>
    private void ResetAllSettingsToDefault()
    {
        foreach (var tab in _uiTabs)
            tab.Content.ResetAllSettingsToDefault();

        ShowPresetOverrideState();
    }

    private void OnClickBackToEntryScreen()
    {
        FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_GoBack.eventReference, default);
        ShowEntryScreen();
    }

    #endregion

    #region Screen 2 - Shared Code

    /// <summary>
    /// Counts IsOverrideActive across every page and writes the total to both the settings-screen
    /// label and the custom-mode label on the entry screen.
    /// </summary>
    private void ShowPresetOverrideState()
    {
        int overridesActive = 0;
        foreach (var tab in _uiTabs)
        {
            foreach (var item in tab.Content.UIItems)
            {
                if (item.IsOverrideActive)
                    overridesActive++;
            }
        }
        FHG_Utils.SetLocFormatString(m_activeOptionsLabel, ACTIVE_OVERRIDES_COUNT, overridesActive.ToString("N0"));
        FHG_Utils.SetLocFormatString(m_customModeActiveOverrides, ACTIVE_OVERRIDES_COUNT, overridesActive.ToString("N0"));
    }


    /// <summary>
    /// The map dropdown is moved only when asked. A preset map missing from the list falls back to
    /// index 0 with a warning. The override count is refreshed in every case.
    /// </summary>
    public void SetPreset(GameModePreset preset, bool updateMapDropdown, bool resetOverrideControls)
    {
        SelectedPreset = preset;
        if (updateMapDropdown)
        {
            var mapIndex = AllMaps.IndexOf(SelectedPreset.GetMapToUse());
            if (mapIndex == -1)
            {
                Debug.LogWarning("[GameModeSettings] Preset (" + SelectedPreset.name + ") map (" + SelectedPreset.GetMapToUse().name + ") doesn't exist in the list of maps to select from! Please add it to the Game Mode Settings object.", SelectedPreset);
                mapIndex = 0;
            }
            m_mapDropdown.Set(mapIndex);
        }

        FHG_Utils.SetLocFormatString(m_selectedPresetName, SelectedPreset.DisplayName);
        if (!string.IsNullOrEmpty(SelectedPreset.HelpText))
        {
            FHG_Utils.SetLocFormatString(m_activePresetHelpText, SelectedPreset.HelpText);
            m_activePresetHelpText.gameObject.SetActive(true);
        }
        else
            m_activePresetHelpText.gameObject.SetActive(false);

        UpdateSelectedSettingsMapPreview();

        // Resetting here clears every override so the controls match the newly chosen preset.
        if (resetOverrideControls)
            ResetAllSettingsToDefault();

        ShowPresetOverrideState();
    }

    /// <summary>
    /// Stores the map override and applies the map rule to the linked items: on the default level,
    /// scans and quests are unlocked with the override off; on any other map, both are locked with
    /// the override on. Returning to the default level therefore clears those two overrides.
    /// </summary>
    private void SetMap(LevelDefinition overrideMap)
    {
        _selectedMap = overrideMap;

        FHG_Utils.SetLocFormatString(m_selectedMapName, GetCurrentMap().DisplayName);

        UpdateSelectedSettingsMapPreview();

        var isStandardMap = (GetCurrentMap() == FlowManager.instance.defaultLevel);
        void ForceSettingIfNonStandardMap(GameSettingsUIItem uiItem)
        {
            if (isStandardMap)
            {
                uiItem.SetIsInteractable(true);
                uiItem.SetIsOverrideOn(false);
            }
            else
            {
                uiItem.SetIsInteractable(false);
                uiItem.SetIsOverrideOn(true);
            }
        }

        if (_scansItem != null)
            ForceSettingIfNonStandardMap(_scansItem);
        if (_questsItems != null)
            ForceSettingIfNonStandardMap(_questsItems);
    }

    private void UpdateSelectedSettingsMapPreview()
    {
        // Reads the dropdown selections rather than SelectedPreset, so the preview shows the
        // custom-mode choice even while a standard preset is active.
        var preset = GetCustomModePreset();
        var map = GetCustomModeMap();
        if (preset == null || map == null)
            return;

        GameModeSetting.GetPresetMapDisplayInfo(preset, map, out var mapImage, out var buttonImage, out var _);
        m_selectedMapImage.sprite = mapImage;
        // Only the custom button, the last one, shows a capsule image taken from the chosen preset
        // and map.
        if (IsInCustomMode)
        {
            if (buttonImage != null)
                _uiPresetButtons[_uiPresetButtons.Count - 1].SetCapsuleImage(buttonImage);
            else
                _uiPresetButtons[_uiPresetButtons.Count - 1].SetDefaultCustomCapsuleImage();
        }
    }

    private GameModePreset GetCustomModePreset()
    {
        // -1 means nothing has been picked yet, and falls back to the first entry;
        // GetCustomModeMap does the same for maps.
        if (m_presetDropdown.SelectedOption == -1)
            return AllPresets[0];
        return AllPresets[m_presetDropdown.SelectedOption];
    }

    private LevelDefinition GetCustomModeMap()
    {
        if (m_mapDropdown.SelectedOption == -1)
            return AllMaps[0];
        return AllMaps[m_mapDropdown.SelectedOption];
    }

    private void GetOverridesFromSelectedSettings(List<SaveState.GameModeSettingSaveInfo> settingsOverride, out int presetId, out LevelDefinition levelToUse, out bool isPresetModified)
    {
        var preset = SelectedPreset;
        // A preset with no map counts as using the default level, so picking the default level
        // adds no map override.
        var presetMap = preset.Map != null ? preset.Map : FlowManager.instance.defaultLevel;

        settingsOverride.Clear();
        presetId = preset.uniqueId;
        isPresetModified = false;

        levelToUse = GetCurrentMap();
        // A map other than the preset's becomes a World_Map override and marks the preset as
        // modified.
        if (levelToUse != null && levelToUse != presetMap)
        {
            isPresetModified = true;
            settingsOverride.Add(new SaveState.GameModeSettingSaveInfo()
            {
                settingType = (int)EGameModeSettingType.World_Map,
                settingValue = levelToUse.uniqueId
            });
        }

        // Custom mode saves every active override and marks the preset modified only if one of
        // them differs from it; standard mode copies the preset's own settings as they are, with
        // no further modified check.
        if (IsInCustomMode)
        {
            foreach (var tab in _uiTabs)
            {
                foreach (var item in tab.Content.UIItems)
                {
                    if (item.IsOverrideActive)
                    {
                        settingsOverride.Add(new SaveState.GameModeSettingSaveInfo()
                        {
                            settingType = (int)item.SettingsItem.Setting,
                            settingValue = item.GetValue()
                        });
                        if (!isPresetModified && item.IsDifferentFromPreset)
                            isPresetModified = true;
                    }
                }
            }
        }
        else
        {
            foreach (var option in preset.Settings)
            {
                settingsOverride.Add(new SaveState.GameModeSettingSaveInfo()
                {
                    settingType = (int)option.Setting,
                    settingValue = option.Value
                });
            }
        }
    }

    /// <summary>
    /// Picks the explicit map override first, then the preset's map, then the default level.
    /// </summary>
    private LevelDefinition GetCurrentMap()
    {
        if (_selectedMap != null)
            return _selectedMap;

        if (SelectedPreset != null && SelectedPreset.Map != null)
            return SelectedPreset.Map;

        return FlowManager.instance.defaultLevel;
    }

    #endregion
}
