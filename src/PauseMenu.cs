/*
 * Runs the in-game pause menu: a vertical list of options, a two-column load browser (save slots
 * on the left, the saves inside the chosen slot on the right), and sub-panels for settings,
 * controls, friends and quitting. Each frame while the menu is open, ProcessInput handles back and
 * pause first, then UpdateJoystick for stick navigation and UpdateButtons for submit and shortcut
 * buttons. SoftRefresh then applies the resulting focus flags to canvas groups and scrolls the
 * selected row into view. The focus booleans, the three selection indices and inSaveColumn are
 * shared by input handlers, mouse callbacks and popup callbacks. submenuJustClosed is set whenever
 * the player backs out and is cleared only at the end of SoftRefresh, so one back press can't also
 * close the whole menu or submit in the same pass.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Menu entries are addressed by casting their array index to PauseMenuOptions, both in Start and
/// in ConfirmMenuSelection, so the inspector order of menuSelections must match the enum order.
/// </summary>
public class PauseMenu : UIMenu
{
    /// <summary>
    /// Its height is used as the row spacing for both the save column and the slot column.
    /// </summary>
    [SerializeField] private SaveDescriptionUI saveEntryPrefab = null;
    /// <summary>
    /// Parent of the instantiated save rows; all of its children are destroyed on every rebuild.
    /// </summary>
    [SerializeField] private RectTransform xfmSaveEntries = null;
    /// <summary>
    /// Content and viewport rects are passed to LoadSaveUI.ScrollLerp, and the content height is
    /// resized to the row count times the row height.
    /// </summary>
    [SerializeField] private RectTransform saveEntriesContentBounds = null;
    [SerializeField] private RectTransform saveEntriesViewportBounds = null;
    [SerializeField] private Scrollbar saveEntriesScrollbar = null;
    /// <summary>
    /// Enabled only while the load browser has focus, and disabled again when the browser is left.
    /// </summary>
    [SerializeField] private ScrollRect saveEntriesScrollRect = null;

    [SerializeField] private SlotUI slotEntryPrefab = null;
    [SerializeField] private RectTransform xfmSlotEntries = null;
    [SerializeField] private RectTransform slotEntriesContentBounds = null;
    [SerializeField] private RectTransform slotEntriesViewportBounds = null;
    [SerializeField] private Scrollbar slotEntriesScrollbar = null;
    [SerializeField] private ScrollRect slotEntriesScrollRect = null;

    /// <summary>
    /// While this popup is open it is the deepest level, and the first back press closes it.
    /// </summary>
    [SerializeField] private DeleteSavePopup deleteSavePopup = null;
    /// <summary>
    /// Shown only when there is at most one player.
    /// </summary>
    [SerializeField] private CanvasGroup pauseReminder;

    [Space(10)] [SerializeField] private CanvasGroup savesGroup = null;
    [SerializeField] private CanvasGroup settingsGroup = null;
    [SerializeField] private SettingsMenu _settingsMenu;
    [SerializeField] private FriendsMenu _friendsMenu;

    [Space(10)] [SerializeField] private CanvasGroup controlsGroup = null;
    [SerializeField] private CanvasGroup mkbControlsCG = null;
    [SerializeField] private CanvasGroup controllerControlsCG = null;

    [Space(10)] [SerializeField] private CanvasGroup sidebarGroup = null;

    /// <summary>
    /// Input hint buttons that are hidden in Start and then follow the controller flag while the
    /// save column is active.
    /// </summary>
    [SerializeField] private List<CanvasGroup> loadSaveButtons = new List<CanvasGroup>();

    /// <summary>
    /// Indices 1 and 2 (SaveGame and LoadGame) are hidden for network clients, and 8 (ExitGame) is
    /// where the cursor moves when it sat on one of them.
    /// </summary>
    public enum PauseMenuOptions
    {
        Resume,
        SaveGame,
        LoadGame,
        Controls,
        Settings,
        Respawn,
        FriendsList,
        MainMenu,
        ExitGame
    }

    [Space(10)] [SerializeField] private MainMenuItem[] menuSelections = null;
    [Space(10)] [SerializeField] private TextMeshProUGUI versionNum = null;
    /// <summary>
    /// Passed to LoadSaveUI.ScrollLerp when keeping the selected row visible.
    /// </summary>
    [SerializeField] private float scrollSpeed = 1000f;

    /// <summary>
    /// Banner shown by ConfirmSaveAnim after a quick save; it is kept at alpha 0 otherwise.
    /// </summary>
    [SerializeField, Header("Save Game Confirmation")] private CanvasGroup saveConformCanvasGroup = null;
    [SerializeField] private TextMeshProUGUI saveConfirmText = null;

    #region Fields

    [NonSerialized] private bool _isOpen = false;

    public SettingsMenu settingsMenu => _settingsMenu;

    public bool paused => _isOpen;

    /// <summary>
    /// Set while a chosen save is being loaded. It blocks stick and button input and the scroll
    /// updates in SoftRefresh, and it is cleared only when the load fails.
    /// </summary>
    private bool loading = false;
    private int menuSelectionIndex = 0;
    /// <summary>
    /// For these two indices, -1 means nothing is selected; UpdateSaves resets both to -1.
    /// </summary>
    private int saveFileSelectionIndex = 0;
    private int slotSelectionIndex = 0;
    /// <summary>
    /// A slot number taken from SlotUI.slot, not a row index. This slot's saves are the ones listed
    /// in the save column, and -1 means the column was collapsed by a click.
    /// </summary>
    private int slotDisplayed = 0;
    /// <summary>
    /// Captured just before the delete popup opens, so its callback can reselect the same slot and
    /// row after the rebuild.
    /// </summary>
    private int preDeleteSlot = 0;
    private int preDeleteSave = 0;
    private SaveState.SaveMetadata mostRecentSave;
    /// <summary>
    /// True when vertical navigation and submit act on the save column instead of the slot column.
    /// </summary>
    public bool inSaveColumn = false;
    private List<SlotUI> slotEntries = new List<SlotUI>();
    private List<SaveDescriptionUI> saveEntries = new List<SaveDescriptionUI>();
    /// <summary>
    /// Parallel to saveEntries: ConfirmSaveSelection uses saveFileSelectionIndex to index into this
    /// list.
    /// </summary>
    private List<SaveState.SaveMetadata> allSaves = new List<SaveState.SaveMetadata>();
    private float targetScrollPos = 0;

    [NonSerialized] private bool slotsHasFocus = false;
    [NonSerialized] private bool settingsHasFocus = false;
    [NonSerialized] private bool controlsHasFocus = false;
    [NonSerialized] private bool codeEntryHasFocus = false;
    [NonSerialized] private bool friendsHasFocus = false;

    [Space(10)] [SerializeField] private ConfirmPopupUI confirmQuitSubmenu;

    /// <summary>
    /// While loading this always reports false, so Close skips its sub-menu step and shuts the
    /// whole menu.
    /// </summary>
    public bool subMenuOpen => (slotsHasFocus || settingsHasFocus || controlsHasFocus || codeEntryHasFocus || friendsHasFocus || confirmQuitSubmenu.isOpen) && !loading;

    /// <summary>
    /// Millisecond tick count wrapped into uint range, compared with SaveState's last serialization
    /// time so that UpdateSaves can skip a rebuild.
    /// </summary>
    [NonSerialized] private uint lastSaveUpdateTime = 0;

    [SerializeField] private OverriddenGameModeSettingsUI gameModeSettingsUI;

    [SerializeField, Header("Mouse-Specific UI")] private CanvasGroup mouseCanvasGroup;
    [SerializeField] private CanvasGroup backButtonCG;

    /// <summary>
    /// Remembers the last state pushed to loadSaveButtons, so they are toggled only on a change.
    /// </summary>
    private bool showingLoadSaveButtons = false;

    #endregion Fields

    /// <summary>
    /// Registers with UIManager, wires every menu entry's hover, unhover and click callbacks, and
    /// builds the slot list once.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        UIManager.instance.pauseMenu = this;

        if (saveConformCanvasGroup != null)
        {
            saveConformCanvasGroup.alpha = 0;
        }

        // Removing the handler before adding it leaves a single subscription even if it was
        // already attached.
        InputHandler.instance.ControlMapperClosed -= OnControlMapperClosed;
        InputHandler.instance.ControlMapperClosed += OnControlMapperClosed;

        // Starts with the popup closed and all focus flags cleared; CloseSubMenu also sets
        // submenuJustClosed here.
        deleteSavePopup.Close();
        CloseSubMenu();

        // Forced, so the timestamp check can't skip the first build.
        UpdateSaves(true);

        for (var i = 0; i < menuSelections.Length; i++)
        {
            // Copies the loop variable so that each hover closure captures its own entry index.
            var curIndex = i;
            void hover() => UpdateMouseEnter(curIndex);
            void unhover() => UpdateMouseExit(curIndex);

            switch ((PauseMenuOptions)i)
            {
                case PauseMenuOptions.Resume:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            Close();
                        });
                    }
                    break;
                case PauseMenuOptions.SaveGame:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            // Mouse path for a quick save. The banner text is built from the
                            // timestamp string that SaveState reports.
                            SaveState.QuickSave();
                            StartCoroutine(ConfirmSaveAnim(SaveState.GetTimestamp()));
                        });
                    }
                    break;
                case PauseMenuOptions.LoadGame:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            // Rebuilds the lists only if saves changed, clears any other panel,
                            // then enters the browser. The controller path in ConfirmMenuSelection
                            // does not call CloseSubMenu first.
                            UpdateSaves();
                            CloseSubMenu();
                            OpenSavesList();
                        });
                    }
                    break;
                case PauseMenuOptions.Controls:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            CloseSubMenu();
                            // SoftRefresh shows the controls panel from this flag.
                            controlsHasFocus = true;
                        });
                    }
                    break;
                case PauseMenuOptions.Settings:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            CloseSubMenu();
                            settingsHasFocus = true;

                            //why is this still a thing
                            if (_settingsMenu != null)
                            {
                                _settingsMenu.Open();
                            }
                        });
                    }
                    break;
                case PauseMenuOptions.Respawn:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            // Respawns the player and then closes the menu, which restores the
                            // time scale.
                            Player.instance.fpcontroller.Respawn();
                            Close();
                        });
                    }
                    break;
                case PauseMenuOptions.MainMenu:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            // Stops the menu audio snapshot before leaving for the main menu.
                            Player.instance.audio.menuSnapshot.Stop();
                            FlowManager.QuitToMainMenu();
                        });
                    }
                    break;
                case PauseMenuOptions.ExitGame:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            // The confirm dialog's isOpen counts toward subMenuOpen while it is
                            // shown.
                            confirmQuitSubmenu.ShowConfirmQuit();
                        });
                    }
                    break;
                case PauseMenuOptions.FriendsList:
                    {
                        menuSelections[i].Init(false, hover, unhover, delegate
                        {
                            friendsHasFocus = true;
                            _friendsMenu.Open();
                        });
                    }
                    break;
                default:
                    {
                        // Entries beyond the enum's values get no callbacks.
                        menuSelections[i].Init(false);
                    }
                    break;
            }

            // Every entry starts unselected.
            menuSelections[i].Select(false);
        }

        RefreshHiddenButtons();

        if (controlsGroup != null)
        {
            controlsGroup.ToggleEverything(false);
        }

        if (versionNum != null)
        {
            // Development builds append the build version info after an underscore.
            if (FlowManager.instance.versionSetting.buildType == BuildVersionSetting.BuildType.Development)
            {
                versionNum.SetTextIfChanged("v" + FlowManager.instance.versionSetting.version + "_" + SaveState.GetBuildVersionInfo());
            }
            else
            {
                versionNum.SetTextIfChanged("v" + FlowManager.instance.versionSetting.version);
            }
        }

        // The settings menu's own exit goes through CloseSubMenu, so it unwinds the same way a
        // back press does.
        _settingsMenu.exitCallback = CloseSubMenu;

        InputHandler.instance.ActiveControllerChanged += HandleControllerChanged;
        // Called once to apply the current input mode, but it only acts while the menu is open.
        HandleControllerChanged();

        foreach (var btn in loadSaveButtons)
        {
            btn.ToggleEverything(false);
        }
    }

    /// <summary>
    /// Removes both handlers that Start registered on InputHandler.
    /// </summary>
    private void OnDestroy()
    {
        InputHandler.instance.ActiveControllerChanged -= HandleControllerChanged;
        InputHandler.instance.ControlMapperClosed -= OnControlMapperClosed;
    }

    /// <summary>
    /// When a controller is in use (or forced), SetBlocksRaycasts receives false so the mouse can't
    /// hit entries; with mouse input it receives true.
    /// </summary>
    private void HandleControllerChanged()
    {
        if (isOpen) {
            bool active = FlowManager.instance.useController || InputHandler.instance.forceController;
            SetBlocksRaycasts(!active);
        }
    }

    /// <summary>
    /// Hides SaveGame and LoadGame for network clients and records indices 1 and 2 in
    /// indecesToskip, so stick navigation jumps over them.
    /// </summary>
    private void RefreshHiddenButtons()
    {
        menuSelections[1].gameObject.SetActive(!NetworkConnector.IsClient);
        menuSelections[2].gameObject.SetActive(!NetworkConnector.IsClient);
        indecesToskip.Clear();

        if (NetworkConnector.IsClient)
        {
            indecesToskip.Add(1);
            indecesToskip.Add(2);
        }

        if (menuSelectionIndex == 1 || menuSelectionIndex == 2)
        {
            if (NetworkConnector.IsClient)
            {
                // A client whose cursor was on a hidden entry is moved to ExitGame.
                menuSelectionIndex = 8;
            }
        }
    }

    #region Populate Saves

    /// <summary>
    /// Rebuilds the slot column from SaveState. The save column is only emptied here and is filled
    /// later by ListSavesFromSlot. Ticks divided by 10000 gives milliseconds, and taking the
    /// remainder by uint.MaxValue keeps the value in range for the cast.
    /// </summary>
    private void UpdateSaves(bool force = false)
    {
        uint updateTs = (uint)((DateTime.UtcNow.Ticks / 10000L) % uint.MaxValue);
        // Without force, the rebuild is skipped when this menu last rebuilt after SaveState last
        // serialized, meaning nothing was written since.
        if (!force && lastSaveUpdateTime > SaveState.instance.lastSerializedTs)
        {
            return;
        }

        // The old rows are about to be destroyed, so every selection is reset and the browser
        // returns to the slot column.
        saveFileSelectionIndex = -1;
        slotSelectionIndex = -1;
        inSaveColumn = false;
        // Destroy takes effect at the end of the frame, so the lists are cleared first; that way
        // indices only ever refer to the new rows.
        slotEntries.Clear();
        saveEntries.Clear();
        foreach (Transform child in xfmSaveEntries)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in xfmSlotEntries)
        {
            Destroy(child.gameObject);
        }

        SaveState.GetAllSaves();
        mostRecentSave = SaveState.GetMostRecentSave();

        var height = saveEntryPrefab.xfm.sizeDelta.y;

        var slotList = SaveState.GetSlotList();
        for (int i = 0; i < slotList.Count; i++)
        {
            var slotIndex = i;
            var slot = slotList[slotIndex];

            var newEntry = Instantiate(slotEntryPrefab, xfmSlotEntries);
            // Rows stack downward at -n times the height. With a height of 60, the third row (n =
            // 2) sits at y = -120.
            newEntry.xfm.anchoredPosition = new Vector2(0, -slotEntries.Count * height);
            newEntry.slot = slot;
            // Hover only previews a highlight. Click either collapses the shown slot or selects
            // and lists another one.
            newEntry.Setup(slot, !FlowManager.instance.useController,
                mouseEnterCallback: () => HighlightSlot(slotIndex, justHighlight: true),
                mouseExitCallback: () => HighlightSlot(-1, justHighlight: true),
                onClickCallback: () =>
                {
                    // Clicking the slot whose saves are already shown collapses the save column,
                    // and slotDisplayed -1 lights no row by slot.
                    if (slotDisplayed == slotEntries[slotSelectionIndex].slot)
                    {
                        inSaveColumn = false;
                        ClearSaveEntries();
                        slotDisplayed = -1;
                    }
                    else
                    {
                        slotSelectionIndex = slotIndex;
                        HighlightSlot(slotIndex);
                        ListSavesFromSlot(slotEntries[slotSelectionIndex].slot);
                    }
                }, deleteSaveCB:null, rightClickCB:null);
            slotEntries.Add(newEntry);
        }

        var newSlotBoundsSize = slotEntriesContentBounds.sizeDelta;
        // The content height is the rows times the height, minus the container's y offset. For
        // example, 5 rows of 60 with the container at -20 gives 320.
        newSlotBoundsSize.y = slotEntries.Count * height - xfmSlotEntries.anchoredPosition.y;
        slotEntriesContentBounds.sizeDelta = newSlotBoundsSize;

        // With -1, the only rows left lit are those matching slotDisplayed.
        HighlightSlot(-1);
        // The stored time is the one taken before the rebuild started.
        lastSaveUpdateTime = updateTs;
    }

    /// <summary>
    /// A non-negative index enters the save column. -1 clears every highlight but leaves
    /// inSaveColumn unchanged.
    /// </summary>
    private void HighlightSaveFile(int index)
    {
        if (index > -1)
        {
            inSaveColumn = true;
        }
        saveFileSelectionIndex = index;

        for (var i = 0; i < saveEntries.Count; i++)
        {
            var entry = saveEntries[i];
            var should = i == index;

            entry.ToggleHighlight(should);
        }
    }

    /// <summary>
    /// With justHighlight (mouse hover), only slotSelectionIndex and the highlights change.
    /// Otherwise it also leaves the save column, sets slotDisplayed and relists that slot's saves.
    /// </summary>
    private void HighlightSlot(int index, bool justHighlight = false)
    {
        if (index != -1 && !justHighlight)
        {
            inSaveColumn = false;
        }
        slotSelectionIndex = index;
        if (index > -1 && !justHighlight)
        {
            slotDisplayed = slotEntries[index].slot;
        }

        for (var i = 0; i < slotEntries.Count; i++)
        {
            var entry = slotEntries[i];
            // A row stays lit if it is the selected index or holds the displayed slot, so two rows
            // can be lit at once during hover.
            var should = i == index || slotEntries[i].slot == slotDisplayed;

            entry.ToggleHighlight(should);

            if (should && !justHighlight)
            {
                // Relists the saves each time a lit row is found, so the save column always ends
                // up showing the displayed slot.
                ListSavesFromSlot(slotEntries[i].slot);
            }
        }
    }

    /// <summary>
    /// This is targeted to the separate save column to the right of the slots buttons
    /// </summary>
    private void SelectSaveColumn()
    {
        inSaveColumn = true;

        // Always starts on the first save; in an empty slot no row is lit.
        saveFileSelectionIndex = 0;

        HighlightSaveFile(saveFileSelectionIndex);
    }

    /// <summary>
    /// Empties only the save column; slot rows are left in place.
    /// </summary>
    private void ClearSaveEntries()
    {
        foreach (Transform child in xfmSaveEntries)
        {
            Destroy(child.gameObject);
        }

        saveEntries.Clear();
    }

    /// <summary>
    /// Fills the save column from SaveState.GetSavesInSlot. Each row's callbacks highlight on
    /// hover, clear on exit, load on click, and record the position before opening the delete
    /// popup.
    /// </summary>
    private void ListSavesFromSlot(int slot = -1)
    {
        slotDisplayed = slot;
        ClearSaveEntries();

        allSaves = SaveState.GetSavesInSlot(slot);

        var height = saveEntryPrefab.xfm.sizeDelta.y;
        for (var i = 0; i < allSaves.Count; i++)
        {
            var saveData = allSaves[i];
            var saveIndex = i;
            var newEntry = Instantiate(saveEntryPrefab, xfmSaveEntries);
            newEntry.xfm.anchoredPosition = new Vector2(0, -saveEntries.Count * height);
            newEntry.Setup(saveData, !FlowManager.instance.useController,
                () => HighlightSaveFile(saveIndex),
                () => HighlightSaveFile(-1),
                () => ConfirmSaveSelection(),
                () =>
                {
                    // Recorded from the current selection, which the row's hover callback has
                    // already set to this row.
                    preDeleteSave = saveFileSelectionIndex;
                    preDeleteSlot = slotDisplayed;
                    OpenConfirmDeleteSave(saveData);
                }, null);
            saveEntries.Add(newEntry);
        }

        var newSaveBoundsSize = saveEntriesContentBounds.sizeDelta;
        newSaveBoundsSize.y = saveEntries.Count * height - xfmSaveEntries.anchoredPosition.y;
        saveEntriesContentBounds.sizeDelta = newSaveBoundsSize;

        // No save is selected after listing. The save column is entered by SelectSaveColumn or by
        // hovering a row.
        saveFileSelectionIndex = -1;
        HighlightSaveFile(saveFileSelectionIndex);

        foreach (var entry in saveEntries)
        {
            // Each new row refreshes its localized text once it has been set up.
            entry.RefreshLoc();
        }
    }

    #endregion Populate Saves

    #region Input

    /// <summary>
    /// The first repeat comes after 0.3 s and later repeats come every 0.12 s (scaled by
    /// deflection). Deflections below 0.3 are ignored.
    /// </summary>
    private float joystickLongWait = 0.3f;
    private float joystickShortWait = 0.12f;
    private float joystickThreshold = 0.3f;
    private bool joystickPushed = false;
    private float secondaryJoystickStartTime = 0f;
    private float joystickStartTime = 0f;
    private bool joystickUseShortWait = false;
    /// <summary>
    /// Main-menu indices that vertical navigation passes over; RefreshHiddenButtons rebuilds this
    /// set.
    /// </summary>
    private HashSet<int> indecesToskip = new HashSet<int>();

    /// <summary>
    /// Set when the mouse leaves the selected entry so nothing shows as selected; any stick move
    /// clears it again.
    /// </summary>
    private bool hideSelectionForMouse = false;
    private bool submenuJustClosed = false;
    /// <summary>
    /// Set by the ControlMapperClosed event. The next CloseSubMenu call consumes it and does
    /// nothing else, so the press that closed the mapper doesn't also close the controls panel.
    /// </summary>
    private bool _controlRemappingJustClosed = false;
    /// <summary>
    /// Set by Open and cleared on the first ProcessInput pass with no back press.
    /// </summary>
    private bool pauseJustOpened = false;

    /// <summary>
    /// Normalized scroll target, where 1 is the top of the content.
    /// </summary>
    private float _targetGameModeSettingsScroll = 1f;

    private void UpdateJoystick()
    {
        if (loading) return;

        var x = InputHandler.instance.UIPrimaryAxes.x;
        // Horizontal input only matters in the browser. Left backs out of the save column through
        // CloseSubMenu, and right lists the selected slot's saves and enters that column. Neither
        // keeps firing once the column has changed.
        if (slotsHasFocus && Mathf.Abs(x) > 0.1f)
        {
            if (x < 0)
            {
                if (inSaveColumn)
                {
                    CloseSubMenu();
                }
            }
            else if (x > 0)
            {
                if (!inSaveColumn)
                {
                    if(slotSelectionIndex != -1)
                    {
                        ListSavesFromSlot(slotEntries[slotSelectionIndex].slot);
                        SelectSaveColumn();
                    }
                }
            }
        }

        // The secondary stick scrolls the custom game settings panel when a controller is used and
        // no sub-panel is open.
        if (FlowManager.instance.useController && !subMenuOpen && gameModeSettingsUI != null && SaveState.instance.HasCustomGameSettings)
        {
            if (InputHandler.instance.GetSecondaryRepeatingUINavigationInput(out var dir, withAcceleration: true))
            {
                // Each step is 80 units of content height, so content 800 high moves 0.1 per step.
                // The sign of y picks the direction.
                _targetGameModeSettingsScroll += Mathf.Sign(dir.y) * (80f / gameModeSettingsUI.SettingsScrollRect.content.rect.height);
                _targetGameModeSettingsScroll = Mathf.Clamp01(_targetGameModeSettingsScroll);
            }
            // Eased toward the target with unscaled time, so it still moves while timeScale is 0.
            gameModeSettingsUI.SettingsScrollRect.verticalNormalizedPosition = Mathf.Lerp(gameModeSettingsUI.SettingsScrollRect.verticalNormalizedPosition, _targetGameModeSettingsScroll,15 * Time.unscaledDeltaTime);
        }

        // Read before this frame's update. It stays false for both the first push and the first
        // repeat, so those play the slow tick and later repeats play the fast one.
        var wasShortWaitUsed = joystickUseShortWait;
        var y = InputHandler.instance.UIPrimaryAxes.y;
        // Inside the dead zone, the else branch resets the repeat state.
        if (Mathf.Abs(y) > joystickThreshold)
        {
            bool fireMenuAction = false;

            // A held stick fires once after the long wait and then switches to short waits. Each
            // short wait is divided by the deflection, so full deflection repeats every 0.12 s and
            // half deflection every 0.24 s.
            if (joystickPushed)
            {
                //if already pushing, keep track of number of seconds to see if need to move more
                if (joystickUseShortWait)
                {
                    if (WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1f)
                    {
                        //compensate for overflow
                        //basically extrapolate how long it would've taken for that last sub-shortWait-frame to happen
                        joystickStartTime = Time.unscaledTime - ((WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, joystickShortWait / Mathf.Abs(y)) - 1f) * joystickShortWait / Mathf.Abs(y));
                        fireMenuAction = true;
                    }
                }
                else if (WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, joystickLongWait) >= 1f)
                {
                    joystickStartTime = Time.unscaledTime;
                    joystickUseShortWait = true;
                    fireMenuAction = true;
                }
            }
            else
            {
                // A fresh push fires at once and starts the long-wait timer.
                fireMenuAction = true;
                joystickPushed = true;
                joystickStartTime = Time.unscaledTime;
                joystickUseShortWait = false;
            }

            if (fireMenuAction)
            {
                if ((slotsHasFocus || !subMenuOpen))  // if slots menu is open, or no submenu is open
                {
                    hideSelectionForMouse = false;
                    // Remembers the index in whichever list is active, so a tick plays only when
                    // that index actually moved.
                    var prevIndex = slotsHasFocus ? (inSaveColumn ? saveFileSelectionIndex : slotSelectionIndex) : menuSelectionIndex;
                    if (y > joystickThreshold) //if pushing UP
                    {
                        if (slotsHasFocus)
                        {
                            if (inSaveColumn)
                            {
                                saveFileSelectionIndex--;
                            }
                            else
                            {
                                slotSelectionIndex--;
                            }
                        }
                        else
                        {
                            menuSelectionIndex--;
                        }

                        // Keeps stepping in the same direction past hidden entries; a client at
                        // index 3 pushing up lands on 0.
                        while (indecesToskip.Contains(menuSelectionIndex))
                        {
                            menuSelectionIndex--;
                        }
                    }
                    else if (y < -joystickThreshold) //if pushing DOWN
                    {
                        if (slotsHasFocus)
                        {
                            if (inSaveColumn)
                            {
                                saveFileSelectionIndex++;
                            }
                            else
                            {
                                slotSelectionIndex++;
                            }
                        }
                        else
                        {
                            menuSelectionIndex++;
                        }

                        while (indecesToskip.Contains(menuSelectionIndex))
                        {
                            menuSelectionIndex++;
                        }
                    }
                    // The top limit is lowered past trailing hidden entries. Clamping stops the
                    // cursor at the ends instead of wrapping.
                    var maxIndex = menuSelections.Length - 1;
                    while (indecesToskip.Contains(maxIndex)) { maxIndex--; }
                    menuSelectionIndex = Mathf.Clamp(menuSelectionIndex, 0, maxIndex);
                    // All three indices are clamped on every action. A -1 (nothing selected)
                    // becomes 0 after a push in either direction, so the first push lands on the
                    // first row.
                    slotSelectionIndex = Mathf.Clamp(slotSelectionIndex, 0, slotEntries.Count - 1);
                    saveFileSelectionIndex = Mathf.Clamp(saveFileSelectionIndex, 0, saveEntries.Count - 1);

                    // When the slots list has focus, the index of the active column is compared, so
                    // a move in either column plays a tick and updates its highlight.
                    var nextIndex = slotsHasFocus ? (inSaveColumn ? saveFileSelectionIndex : slotSelectionIndex) : menuSelectionIndex;
                    if (prevIndex != nextIndex)
                    {
                        // Highlighting a slot here also relists its saves, because justHighlight
                        // is false.
                        if (slotsHasFocus && inSaveColumn)
                        {
                            HighlightSaveFile(saveFileSelectionIndex);
                        }
                        if (slotsHasFocus && !inSaveColumn)
                        {
                            HighlightSlot(slotSelectionIndex);
                        }
                        if (!wasShortWaitUsed)
                        {
                            Player.instance.audio.cursorTickSlow.PlayRandomClip();
                        }
                        else
                        {
                            Player.instance.audio.cursorTickFast.PlayRandomClip();
                        }
                    }
                }
            }
        }
        else
        {
            // Releasing the stick means the next push fires immediately.
            joystickPushed = false;
            joystickUseShortWait = false;
        }
    }

    /// <summary>
    /// Submit and shortcut buttons, all ignored while a save is loading.
    /// </summary>
    private void UpdateButtons()
    {
        if (!loading)
        {
            if (InputHandler.instance.UISubmit)
            {
                if (confirmQuitSubmenu.isOpen)
                {
                    //don't submit when confirm quit menu is open
                    return;
                }

                // In the browser, submit on the slot column enters the save column. In the save
                // column it confirms a pending delete, or otherwise loads the highlighted save.
                if (slotsHasFocus)
                {
                    if (!inSaveColumn)
                    {
                        if (slotSelectionIndex != -1)
                        {
                            ListSavesFromSlot(slotEntries[slotSelectionIndex].slot);
                            SelectSaveColumn();
                        }
                    }
                    else
                    {
                        if(deleteSavePopup.open)
                        {
                            deleteSavePopup.DeleteSave();
                            // Blocks a main-menu submit and a pause-close until SoftRefresh clears
                            // the flag.
                            submenuJustClosed = true;
                        }
                        else
                        {
                            Player.instance.audio.pauseMenuLoadSave.PlayRandomClip();
                            ConfirmSaveSelection();
                        }
                    }
                }
                else if (!settingsHasFocus && !submenuJustClosed && !codeEntryHasFocus)
                {
                    if (Player.instance != null)
                    {
                        Player.instance.audio.pauseMenuConfirm.PlayRandomClip();
                    }
                    ConfirmMenuSelection();
                }
            }

            // Shortcut 2 opens the delete popup for the highlighted save and records its position
            // for reselection.
            if (InputHandler.instance.UIShortcut2Pressed)
            {
                if (slotsHasFocus && inSaveColumn)
                {
                    preDeleteSave = saveFileSelectionIndex;
                    preDeleteSlot = slotDisplayed;
                    saveEntries[saveFileSelectionIndex].OpenDeleteSavePopup();
                }
            }
            // Shortcut 1 opens the control mapper, but only from the controls panel.
            if (InputHandler.instance.UIShortcut1Pressed)
            {
                if (controlsHasFocus)
                {
                    OpenControlMapper();
                }
            }
        }
    }

    #endregion Input

    #region Open / Close

    /// <summary>
    /// Does nothing while controls are locked or a sub-panel has focus; otherwise it shows the menu
    /// and pauses when there is a single local player.
    /// </summary>
    public void Open()
    {
        if (GameState.instance.lockControls)
            return;

        if (subMenuOpen)
            return;

        // Sound and snapshot play only when the menu goes from closed to open.
        if (!_isOpen)
        {
            Player.instance.audio.pauseMenuOpen.PlayRandomClip();
            Player.instance.audio.menuSnapshot.Play();
        }

        RefreshHiddenButtons();
        _isOpen = true;
        pauseJustOpened = true;
        _controlRemappingJustClosed = false;
        // Controller users start on the first entry; mouse users keep the previous index.
        if (FlowManager.instance.useController)
        {
            menuSelectionIndex = 0;
        }

        // if single player, pause physics
        if (GameState.instance.allPlayers.Count <= 1 && !NetworkConnector.IsClient)
        {
            // Network clients never freeze time. Update undoes a freeze once more than one player
            // is present.
            Time.timeScale = 0f;
        }

        if (pauseReminder != null)
        {
            pauseReminder.ToggleAlpha(GameState.instance.allPlayers.Count <= 1);
        }

        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;

        // The mouse group is interactive for mouse users but stays transparent until a sub-panel
        // opens, when SoftRefresh shows it.
        mouseCanvasGroup.ToggleEverything(!FlowManager.instance.useController);
        mouseCanvasGroup.ToggleAlpha(false);
        backButtonCG.ToggleEverything(!FlowManager.instance.useController);

        gameModeSettingsUI.Refresh();

        UIManager.instance.OpenMenu(this);
    }

    /// <summary>
    /// With a sub-panel focused, a call only backs out one level and keeps the menu open.
    /// </summary>
    public void Close()
    {
        if(subMenuOpen)
        {
            CloseSubMenu();
            return;
        }

        if (_isOpen && Player.instance != null)
        {
            Player.instance.audio.pauseMenuClose.PlayRandomClip();
            Player.instance.audio.menuSnapshot.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        // Stops the save-banner fade partway and hides the banner right away.
        StopAllCoroutines();
        if (saveConformCanvasGroup != null)
        {
            saveConformCanvasGroup.alpha = 0f;
        }
        _isOpen = false;

        // The time scale is restored whether or not Open froze it.
        Time.timeScale = 1f;

        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        mouseCanvasGroup.ToggleEverything(false);
        backButtonCG.ToggleEverything(false);

        UIManager.instance.CloseMenu(this);
    }
    #endregion Open / Close

    #region Confirm Save

    /// <summary>
    /// Loads the save under saveFileSelectionIndex. Nothing happens during a scene transition or
    /// with no valid selection.
    /// </summary>
    private void ConfirmSaveSelection()
    {
        if (FlowManager.isTransitioning)
            return;

        // The index can be -1 or beyond allSaves after a rebuild, so it is range-checked against
        // the list.
        if (saveFileSelectionIndex >= 0 && saveFileSelectionIndex < allSaves.Count)
        {
            // The loading flag blocks joystick and button input. It is cleared again if the save
            // can't be loaded.
            loading = true;
            Player.instance.audio.menuSnapshot.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            var save = SaveState.LoadFileData(allSaves[saveFileSelectionIndex], null);

            if (save != null)
            {
                // A version mismatch plays the error sound and re-enables input without loading.
                if (save.metadata.CheckVersion())
                {
                    // Stops every event on the master bus before the new game loads.
                    FMODUnity.RuntimeManager.GetBus("bus:/").stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

                    FlowManager.LoadSaveGame(save, null, false);
                    // On success loading stays set, and the menu closes only if a player instance
                    // still exists after the load call.
                    if (Player.instance != null)
                    {
                        Close();
                    }
                }
                else
                {
                    FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.error.eventReference);
                    loading = false;
                    return;
                }
            }
            else
            {
                Debug.LogError("Failed to load save file `" + allSaves[saveFileSelectionIndex].fileName + "`");
                loading = false;
            }
        }
    }

    #endregion Confirm Save

    /// <summary>
    /// Controller and keyboard counterpart of the click callbacks set up in Start.
    /// </summary>
    private void ConfirmMenuSelection()
    {
        switch ((PauseMenuOptions)menuSelectionIndex)
        {
            case PauseMenuOptions.Resume:
                Close();
                break;
            case PauseMenuOptions.SaveGame:
                SaveState.QuickSave();
                StartCoroutine(ConfirmSaveAnim(SaveState.GetTimestamp()));
                break;
            case PauseMenuOptions.LoadGame:
                UpdateSaves();
                OpenSavesList();
                break;
            case PauseMenuOptions.Controls:
                controlsHasFocus = true;
                break;
            case PauseMenuOptions.Settings:
                settingsHasFocus = true;
                if (_settingsMenu != null)
                {
                    _settingsMenu.Open();
                }

                break;
            case PauseMenuOptions.Respawn:
                Player.instance.fpcontroller.Respawn();
                Close();
                break;
            case PauseMenuOptions.MainMenu:
                Player.instance.audio.menuSnapshot.Stop();
                FlowManager.QuitToMainMenu();
                break;
            case PauseMenuOptions.ExitGame:
                confirmQuitSubmenu.ShowConfirmQuit();
                break;
            case PauseMenuOptions.FriendsList:
                friendsHasFocus = true;
                _friendsMenu.Open();
                break;
        }
    }

    /// <summary>
    /// Each CloseSubMenu call backs out one browser level. From the save column, two calls leave
    /// the browser; with the delete popup open, they only get back to the slot column.
    /// </summary>
    public void CloseSavesMenu()
    {
        CloseSubMenu();
        CloseSubMenu();
    }

    /// <summary>
    /// Unwinds one level: first the delete popup, then the save column, then the browser, and then
    /// an open settings dropdown. Only when none of these was unwound since the last SoftRefresh
    /// does it clear every panel.
    /// </summary>
    public void CloseSubMenu()
    {
        if (_controlRemappingJustClosed)
        {
            _controlRemappingJustClosed = false;
            return;
        }

        // The browser levels are checked deepest first, and only one level closes per call.
        if (slotsHasFocus)
        {
            //2 depth
            if (deleteSavePopup.open)
            {
                deleteSavePopup.Close();
            }
            //1st depth
            else if (inSaveColumn)
            {
                inSaveColumn = false;
                saveFileSelectionIndex = -1;
                HighlightSaveFile(saveFileSelectionIndex);
            }
            //0 depth
            else
            {
                saveEntriesScrollRect.enabled = false;
                slotEntriesScrollRect.enabled = false;
                slotsHasFocus = false;
            }

            submenuJustClosed = true;
        }

        // An open settings dropdown closes on its own before the settings panel itself.
        if (settingsHasFocus
            && settingsMenu.IsDropdownOpen())
        {
            SettingsMenu.HideAllDropdownLists();
            submenuJustClosed = true;
        }

        // Two calls in one frame therefore do at most the browser step, because the first call's
        // flag stops the full reset.
        if (!submenuJustClosed)
        {
            slotsHasFocus = false;
            if (saveEntriesScrollRect != null)
            {
                saveEntriesScrollRect.enabled = false;
            }
            if (_settingsMenu != null)
            {
                _settingsMenu.Close();
            }
            controlsHasFocus = false;
            settingsHasFocus = false;
            codeEntryHasFocus = false;
            friendsHasFocus = false;
            if (_friendsMenu != null)
            {
                _friendsMenu.Close();
            }

            if (confirmQuitSubmenu != null)
            {
                confirmQuitSubmenu.CloseMenu();
            }

            // Restores the mouse aids to the state Open sets.
            mouseCanvasGroup.ToggleEverything(!FlowManager.instance.useController);
            mouseCanvasGroup.ToggleAlpha(false);
            backButtonCG.ToggleEverything(!FlowManager.instance.useController);
        }

        // Always set, so ProcessInput's pause or cancel check and UpdateButtons skip closing or
        // submitting until SoftRefresh.
        submenuJustClosed = true;
    }

    /// <summary>
    /// Parses the timestamp in its underscore-separated year-to-second pattern; if parsing fails, a
    /// message without a time is shown. The banner shows for 2 s of real time and then fades out
    /// linearly over 1 s, so 0.5 s into the fade its alpha is 0.5.
    /// </summary>
    private System.Collections.IEnumerator ConfirmSaveAnim(string timestamp)
    {
        if (DateTime.TryParseExact(timestamp, "yyyy_MM_dd_HH_mm_ss", null, System.Globalization.DateTimeStyles.None, out DateTime dt))
        {
            saveConfirmText.SetLocFormatString("Progress saved at {0}!", dt.ToString("F"));
        }
        else
        {
            saveConfirmText.SetLocFormatString("Progress saved!");
        }

        if (saveConformCanvasGroup != null)
        {
            saveConformCanvasGroup.alpha = 1;
        }
        // Real time is used because the game may be paused at timeScale 0.
        yield return new WaitForSecondsRealtime(2);
        var startTime = Time.unscaledTime;
        var confirmAnimDur = 1f;
        while (Time.unscaledTime - startTime < confirmAnimDur)
        {
            if (saveConformCanvasGroup != null)
            {
                saveConformCanvasGroup.alpha = Mathf.Lerp(1, 0, (Time.unscaledTime - startTime) / confirmAnimDur);
            }
            yield return null;
        }
        if (saveConformCanvasGroup != null)
        {
            saveConformCanvasGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Consumed by the next CloseSubMenu call.
    /// </summary>
    private void OnControlMapperClosed()
    {
        _controlRemappingJustClosed = true;
    }

    /// <summary>
    /// Hovering moves the main cursor to the entry and shows the selection again.
    /// </summary>
    private void UpdateMouseEnter(int index)
    {
        menuSelectionIndex = index;
        hideSelectionForMouse = false;
        UpdateMenuSelection();
    }

    /// <summary>
    /// Hides the selection only when leaving the selected entry, so moving across entries doesn't
    /// blank it.
    /// </summary>
    private void UpdateMouseExit(int index)
    {
        if (menuSelectionIndex == index)
        {
            hideSelectionForMouse = true;
            UpdateMenuSelection();
        }
    }

    /// <summary>
    /// Exactly one entry shows as selected, or none while hideSelectionForMouse is set.
    /// </summary>
    private void UpdateMenuSelection()
    {
        for (int i = 0; i < menuSelections.Length; i++)
        {
            menuSelections[i].Select(i == menuSelectionIndex && !hideSelectionForMouse);
        }
    }

    public void OpenControlMapper()
    {
        InputHandler.instance.controlMapper.Open();
    }

    /// <summary>
    /// Does nothing when the browser already has focus. The click sound falls back to the player's
    /// load-save clip when no event reference is set.
    /// </summary>
    private void OpenSavesList()
    {
        if (!slotsHasFocus)
        {
            if (AudioDefines.instance.mainMenu_ClickOption.eventReference.Guid.IsNull)
            {
                Player.instance.audio.pauseMenuLoadSave.PlayRandomClip();
            }
            else
            {
                FMODUnity.RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_ClickOption.eventReference);
            }
            saveEntriesScrollRect.enabled = true;
            slotEntriesScrollRect.enabled = true;
            slotsHasFocus = true;
            // Mouse users get a highlight only, while controller users also list the selected
            // slot's saves. After a rebuild the index is -1, so nothing is chosen.
            HighlightSlot(slotSelectionIndex, justHighlight: !FlowManager.instance.useController);
        }
    }

    /// <summary>
    /// Runs only while open and not transitioning. Back is handled first, then pause or cancel,
    /// then navigation and buttons.
    /// </summary>
    public override void ProcessInput()
    {
        if (!paused)
        {
            return;
        }

        if (FlowManager.isTransitioning)
            return;

        if (InputHandler.instance.ExitSubMenuDown)
        {
            // Back is left to the control mapper while it is open.
            if (InputHandler.instance.controlMapper.isOpen) {
                return;
            }
            if (subMenuOpen)
            {
                CloseSubMenu();
                Player.instance.audio.pauseMenuGoBack.PlayRandomClip();
            }
        }
        else
        {
            pauseJustOpened = false;
        }


        // Pause, or cancel on a controller, closes the menu only from the top level and not right
        // after backing out.
        if (InputHandler.instance.Pause || (FlowManager.instance.useController && InputHandler.instance.UICancel))
        {
            if (!subMenuOpen && !submenuJustClosed)
            {
                Close();
                return;
            }
        }

        UpdateJoystick();
        UpdateButtons();
    }

    /// <summary>
    /// Applies the focus flags to the panels, keeps the selected row scrolled into view, refreshes
    /// the main highlight and then clears submenuJustClosed.
    /// </summary>
    public override void SoftRefresh()
    {
        if (!_isOpen) return;

        if (savesGroup != null)
        {
            savesGroup.ToggleEverything(slotsHasFocus);
        }
        if (settingsGroup != null)
        {
            settingsGroup.ToggleEverything(settingsHasFocus);
        }
        if (controlsGroup != null)
        {
            controlsGroup.ToggleEverything(controlsHasFocus);
        }
        if (_friendsMenu != null)
        {
            _friendsMenu.canvasGroup.ToggleEverything(friendsHasFocus);
        }
        // The controls panel shows the keyboard or controller layout to match the current input
        // mode.
        if (controlsHasFocus)
        {
            var isController = FlowManager.instance.useController;
            ToggleMouseOrControllerGroups(isController);
            if (mkbControlsCG != null)
            {
                mkbControlsCG.ToggleEverything(!isController);
            }
            if (controllerControlsCG != null)
            {
                controllerControlsCG.ToggleEverything(isController);
            }
        }
        // The sidebar goes transparent while controls are shown.
        if (sidebarGroup != null)
        {
            sidebarGroup.ToggleAlpha(!controlsHasFocus);
        }
        // Mouse aids are shown only to mouse users with a sub-panel open.
        if (mouseCanvasGroup != null)
        {
            mouseCanvasGroup.ToggleAlpha(!FlowManager.instance.useController && subMenuOpen);
        }
        if (backButtonCG != null)
        {
            backButtonCG.ToggleEverything(!FlowManager.instance.useController && subMenuOpen);
        }

        if (!loading)
        {
            // Scrolls the active column so the selected row stays visible; a -1 selection skips
            // the scrolling.
            if (inSaveColumn) // save column
            {
                RectTransform selectedRT = null;
                if (saveEntries.Count > 0 && saveFileSelectionIndex >= 0)
                {
                    selectedRT = saveEntries[saveFileSelectionIndex].xfm;
                }
                if(selectedRT != null) {
                    LoadSaveUI.ScrollLerp(selectedRT, saveEntriesViewportBounds, saveEntriesContentBounds, saveEntriesScrollbar, scrollSpeed);
                }
            }
            else
            {
                // slot column
                RectTransform selectedRT = null;
                if (slotEntries.Count > 0 && slotSelectionIndex >= 0)
                {
                    selectedRT = slotEntries[slotSelectionIndex].xfm;
                }
                if(selectedRT != null) {
                    LoadSaveUI.ScrollLerp(selectedRT, slotEntriesViewportBounds, slotEntriesContentBounds, slotEntriesScrollbar, scrollSpeed);
                }
            }

            UpdateMenuSelection();
        }

        // Ends the window in which input ignores submit and close after a back press.
        submenuJustClosed = false;
    }

    /// <summary>
    /// Clears the other panels and gives code entry focus, which counts toward subMenuOpen.
    /// </summary>
    public void OpenCodeEntry()
    {
        CloseSubMenu();
        codeEntryHasFocus = true;
    }

    public void OpenConfirmDeleteSave(SaveState.SaveMetadata md)
    {
        // After a deletion the list is rebuilt, the row holding preDeleteSlot is reselected, and
        // the old save position is restored clamped to what remains. Deleting the last of 3 saves
        // at index 2 leaves 2 rows and selects index 1.
        deleteSavePopup.Open(md, delegate
        {
            HardRefreshSaves();
            for (int i = 0; i < slotEntries.Count; i++)
            {
                if (slotEntries[i].slot == preDeleteSlot)
                {
                    HighlightSlot(i);
                    HighlightSaveFile(Mathf.Clamp(preDeleteSave, 0, saveEntries.Count - 1));
                }
            }
        });
    }

    /// <summary>
    /// Rebuilds even when no newer serialization is recorded.
    /// </summary>
    private void HardRefreshSaves()
    {
        UpdateSaves(true);
    }

    public void Update()
    {
        // Evaluated only while the save column is active; the hint buttons then take the
        // controller flag's value.
        if (showingLoadSaveButtons != FlowManager.instance.useController && inSaveColumn)
        {
            showingLoadSaveButtons = FlowManager.instance.useController && inSaveColumn;

            foreach (var btn in loadSaveButtons)
            {
                btn.ToggleEverything(showingLoadSaveButtons);
            }
        }

        // Resumes time when it is frozen and more than one player is present, as when a second
        // player joins during a pause.
        if(Time.timeScale == 0 && GameState.instance != null && GameState.instance.allPlayers.Count > 1) {
            Time.timeScale = 1;
        }
    }
}
