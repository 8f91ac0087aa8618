/*
 * Runs the main menu: it builds the slot and save lists from SaveState, turns controller input and
 * mouse callbacks into selection state, opens and closes the submenus, and hands off to
 * FlowManager to load a save, start or join a game, or quit. Start must run first, because
 * HardRefreshSaves fills mostRecentSave before the menu items and the default selection read it.
 * Each frame, Update runs UpdateInput and then syncs each submenu's canvas with its focus flag.
 * The focus flags, the three selection indices and exitedSubmenuThisFrame are shared by the input,
 * open and close paths, so one press never both closes and reopens a menu.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class MainMenuUI : MonoBehaviour
{
	[SerializeField]
	private List<CanvasGroup> loadSaveButtons = new List<CanvasGroup>();

	[SerializeField]
	private SaveDescriptionUI saveEntryPrefab;

	[SerializeField]
	private RectTransform xfmSaveEntries;

	[SerializeField]
	private RectTransform saveEntriesContentBounds;

	[SerializeField]
	private RectTransform saveEntriesViewportBounds;

	[SerializeField]
	private Scrollbar saveEntriesScrollbar;

	[SerializeField]
	private ScrollRect saveEntriesScrollRect;

	[SerializeField]
	private SlotUI slotEntryPrefab;

	[SerializeField]
	private RectTransform xfmSlotEntries;

	[SerializeField]
	private RectTransform slotEntriesContentBounds;

	[SerializeField]
	private RectTransform slotEntriesViewportBounds;

	[SerializeField]
	private Scrollbar slotEntriesScrollbar;

	[SerializeField]
	private ScrollRect slotEntriesScrollRect;

	[SerializeField]
	private float scrollSpeed = 1000f;

	[SerializeField]
	private DeleteSavePopup deleteSavePopup;

	[SerializeField]
	private LoadReplayPopup loadReplayPopup;

	[Space(10f)]
	[SerializeField]
	private MainMenuItem[] menuSelections;

	[Space(10f)]
	[SerializeField]
	private CanvasGroup savesGroup;

	[Space(10f)]
	[SerializeField]
	private CanvasGroup settingsGroup;

	[SerializeField]
	private SettingsMenu settingsMenu;

	[SerializeField]
	private CreditsMenu creditsMenu;
	
	[SerializeField]
	private FriendsMenu friendsMenu;

	[SerializeField]
	private ConfirmPopupUI confirmSubmenu;

	[SerializeField]
	private NewGameUI newGameMenu;

	/// <summary>
	/// Index into menuSelections, cast to and from the enum, so the array order must follow the
	/// enum order. Moving the mouse off an item sets it to NONE (-1).
	/// </summary>
	private MainMenuOptions menuSelectionIndex;

	/// <summary>
	/// Index into both saveEntries and allSaves, which ListSavesFromSlot keeps the same length and
	/// order. A value of -1 means no save is selected.
	/// </summary>
	private int saveFileSelectionIndex;

	/// <summary>
	/// Index into slotEntries, or -1 for none. It is not the slot number itself.
	/// </summary>
	private int slotSelectionIndex;

	/// <summary>
	/// Slot number, not list index, whose saves are currently listed. It is -1 after a listed slot
	/// is collapsed.
	/// </summary>
	private int slotDisplayed;

	private List<SlotUI> slotEntries = new List<SlotUI>();

	private List<SaveDescriptionUI> saveEntries = new List<SaveDescriptionUI>();

	private List<SaveState.SaveMetadata> allSaves = new List<SaveState.SaveMetadata>();

	/// <summary>
	/// preDeleteSlot and preDeleteSave are captured before the delete popup opens, so that the
	/// selection can be restored after HardRefreshSaves resets every index.
	/// </summary>
	private int preDeleteSlot;

	private int preDeleteSave;

	private SaveState.SaveMetadata mostRecentSave;

	/// <summary>
	/// Menu indices that joystick navigation steps over. RefreshHiddenButtonState rebuilds this
	/// set.
	/// </summary>
	private HashSet<int> indicesToSkip = new HashSet<int>();

	/// <summary>
	/// Only meaningful while the saves browser has focus: true when the right-hand column of saves
	/// has focus, false when the slot column does.
	/// </summary>
	public bool inSaveColumn;

	private bool loading;

	private bool slotsHasFocus;

	private bool settingsHasFocus;

	private bool friendsHasFocus;

	private bool creditsHasFocus;

	/// <summary>
	/// joystickPushed, joystickStartTime and joystickUseShortWait together drive hold-to-repeat
	/// navigation in UpdateJoystick.
	/// </summary>
	private bool joystickPushed;

	private float joystickStartTime;

	private bool joystickUseShortWait;

	private bool _isLeavingMenu;

	/// <summary>
	/// Set whenever a press closes a layer. Update clears it only once ExitSubMenu is no longer
	/// reported, and while it is set, submit cannot trigger ConfirmMenuSelection.
	/// </summary>
	private bool exitedSubmenuThisFrame;

	private bool _isLeavingControllerRemapping;

	/// <summary>
	/// Lets the first submit press force a single refresh of the button glyphs.
	/// </summary>
	private bool refreshedButtonGlyphs;

	private bool showingLoadSaveButtons;

	private bool confirmQuitHasFocus => this.confirmSubmenu.isOpen;

	private bool newGameHasFocus => this.newGameMenu.IsOpen;

	/// <summary>
	/// Reports false while loading, whatever the focus flags say.
	/// </summary>
	public bool subMenuOpen => !this.loading && (this.slotsHasFocus || this.settingsHasFocus || this.friendsHasFocus || this.confirmQuitHasFocus || this.creditsHasFocus || this.newGameHasFocus);

	public ConfirmPopupUI ConfirmSubMenu => this.confirmSubmenu;

	[Space(10f)]
	[Obsolete]
	[SerializeField]
	private RectTransform discordButtonXFM;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI versionNum;

	[SerializeField]
	private CanvasGroup alphaWatermark;

	[Space(10f)]
	[SerializeField]
	private CanvasGroup communityUpdatesGroup;

	[SerializeField]
	private TextMeshProUGUI patchNotesTMPro;

	[SerializeField]
	private TextAsset patchNotes;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI copyrightText;

	private const int CURRENT_YEAR = 2024;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI localizationWarning;

	private const string LOC_FEEDBACK_URL = "https://feedback.example";

	private const string PTC_FEEDBACK_URL = "https://ptcfeedback.example";

	[Header("Mouse-Specific UI")]
	[SerializeField]
	private CanvasGroup mouseCanvasGroup;

	[SerializeField]
	private RectTransform mouseCursor;

	[SerializeField]
	private GraphicRaycaster raycaster;

	[SerializeField]
	private MouseUICanvas.CursorData cursorData;

	[SerializeField]
	private CanvasGroup backButtonCG;

	[Space(10f)]
	[SerializeField]
	private RectTransform topLevelRect;

	/// <summary>
	/// Initialises the menu and subscribes to setting, controller, localization and control-mapper
	/// events. OnDestroy removes those subscriptions.
	/// </summary>
	private void Start()
	{
		// Must come before the item Init calls, since the Continue entry and the default selection
		// both read mostRecentSave.
		HardRefreshSaves();
		newGameMenu.Init(this);
		if (creditsMenu != null)
		{
			creditsMenu.SetControllerExitCallback(() =>
			{
				CloseSubMenu();
			});
		}

		deleteSavePopup.Close();
		loadReplayPopup.Close();
		if (patchNotes != null)
		{
			patchNotesTMPro.text = patchNotes.text;
			communityUpdatesGroup.ToggleEverything(true);
		}
		else
		{
			patchNotesTMPro.text = "";
			communityUpdatesGroup.ToggleEverything(false);
		}
		
		RefreshHiddenButtonState();
		if (alphaWatermark != null)
		{
			alphaWatermark.ToggleAlpha(false);
		}
		// Array position i is wired to the enum value with the same number. For each item, the
		// first delegate selects it, the second sets NONE and the third performs the action. The
		// first argument uses the same conditions that OpenConfirmDeleteSave later writes to
		// grayOut. Any items past index 7 get no callbacks.
		for (int i = 0; i < this.menuSelections.Length; i++)
		{
			switch (i)
			{
			case 0:
				this.menuSelections[i].Init(this.mostRecentSave == null || !mostRecentSave.CheckVersion(), delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.Continue;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.LoadMostRecentSave();
				});
				continue;
			case 1:
				this.menuSelections[i].Init(false, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NewGame;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.NewGame();
				});
				continue;
			case 2:
				this.menuSelections[i].Init(SaveState.savesInSlot.Count == 0, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.LoadGame;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.CloseSubMenu();
					this.OpenSavesList();
				});
				continue;
			case 3:
				this.menuSelections[i].Init(false, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.JoinMultiplayer;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.JoinMultiplayerAsClient();
				});
				continue;
			case 4:
				this.menuSelections[i].Init(false, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.FriendsList;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.CloseSubMenu();
					this.OpenFriendsList();
				});
				continue;
			case 5:
				this.menuSelections[i].Init(false, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.Settings;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.CloseSubMenu();
					this.OpenSettingsList();
				});
				continue;
			case 6:
				this.menuSelections[i].Init(false, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.Credits;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.CloseSubMenu();
					this.OpenCredits();
				});
				continue;
			case 7:
				this.menuSelections[i].Init(false, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.ExitGame;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.menuSelectionIndex = MainMenuUI.MainMenuOptions.NONE;
					this.UpdateMenuSelection();
				}, delegate
				{
					this.Exit();
				});
				continue;
			}
			this.menuSelections[i].Init(false, null, null, null);
		}

		mouseCanvasGroup.ToggleEverything(!FlowManager.instance.useController);
		mouseCanvasGroup.ToggleAlpha(false);
		Cursor.SetCursor(this.cursorData.texture, this.cursorData.hotspot, CursorMode.Auto);
		Cursor.visible = false;
		backButtonCG.ToggleEverything(!FlowManager.instance.useController);
		RefreshVersionNumber();
		RefreshCopyrightText();
		// The default is Continue, which falls back to NewGame when there is no recent save or it
		// fails CheckVersion.
		this.menuSelectionIndex = 0;
		if (this.mostRecentSave == null || !this.mostRecentSave.CheckVersion())
		{
			this.menuSelectionIndex = MainMenuOptions.NewGame;
		}
		this.settingsMenu.exitCallback = new Action(this.CloseSubMenu);
		DismissWarningMessage();
		this.UpdateMenuSelection();
		OnScreenSizeChanged();
		SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeX, new SettingsMenu.SettingsChangedDelegate(OnScreenSizeChanged));
		SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeY, new SettingsMenu.SettingsChangedDelegate(OnScreenSizeChanged));
		HandleControllerChanged();
		InputHandler inputHandler = InputHandler.instance;
		inputHandler.ActiveControllerChanged = (UnityAction)Delegate.Combine(inputHandler.ActiveControllerChanged, new UnityAction(this.HandleControllerChanged));
		RefreshLocalization();
		LocalizationManager.OnLocalizeEvent += RefreshLocalization;
		InputHandler mapperRemoveHandler = InputHandler.instance;
		// The handler is removed before it is added, so repeated setup leaves at most one copy of
		// this instance's handler in the list. Delegates with the same target and method compare
		// equal.
		mapperRemoveHandler.ControlMapperClosed = (UnityAction)Delegate.Remove(mapperRemoveHandler.ControlMapperClosed, new UnityAction(this.OnControlMapperClosed));
		InputHandler mapperAddHandler = InputHandler.instance;
		mapperAddHandler.ControlMapperClosed = (UnityAction)Delegate.Combine(mapperAddHandler.ControlMapperClosed, new UnityAction(this.OnControlMapperClosed));
		Cursor.lockState = CursorLockMode.None;
		
		// LateUpdate also sets these groups every frame, so this only aligns them on the first
		// frame.
		if (this.showingLoadSaveButtons != FlowManager.instance.useController && this.inSaveColumn)
		{
			this.showingLoadSaveButtons = (FlowManager.instance.useController && this.inSaveColumn);
			foreach (CanvasGroup group in this.loadSaveButtons)
			{
				group.ToggleEverything(this.showingLoadSaveButtons);
			}
		}
	}

	private void OnDestroy()
	{
		// New delegate instances are built to unsubscribe. Delegate.Remove matches them by target
		// and method.
		SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeX, new SettingsMenu.SettingsChangedDelegate(OnScreenSizeChanged));
		SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeY, new SettingsMenu.SettingsChangedDelegate(OnScreenSizeChanged));
		if (InputHandler.instance != null)
		{
			InputHandler inputHandler = InputHandler.instance;
			inputHandler.ActiveControllerChanged = (UnityAction)Delegate.Remove(inputHandler.ActiveControllerChanged, new UnityAction(this.HandleControllerChanged));
			InputHandler mapperHandler = InputHandler.instance;
			mapperHandler.ControlMapperClosed = (UnityAction)Delegate.Remove(mapperHandler.ControlMapperClosed, new UnityAction(this.OnControlMapperClosed));
		}
		LocalizationManager.OnLocalizeEvent -= RefreshLocalization;
	}

	/// <summary>
	/// Shows or hides the join entry (index 3) and the friends entry (index 4) and records them in
	/// indicesToSkip. The skip set is only filled when multiplayer menus are shown. Otherwise
	/// UpdateJoystick remaps those indices directly.
	/// </summary>
	private void RefreshHiddenButtonState()
	{
		bool isClientOrHost = Platform.mgr.IsClientValid();
		bool showJoinGame = FlowManager.instance.showMultiplayerMenus && !isClientOrHost;
		bool showFriendsList = FlowManager.instance.showMultiplayerMenus && isClientOrHost;

		showJoinGame = false;
		
		this.menuSelections[3].gameObject.SetActive(showJoinGame);
		this.menuSelections[4].gameObject.SetActive(showFriendsList);

		this.indicesToSkip.Clear();
		if (FlowManager.instance.showMultiplayerMenus)
		{
			if (!showJoinGame)
			{
				this.indicesToSkip.Add(3);
			}

			if (!showFriendsList)
			{
				this.indicesToSkip.Add(4);
			}
		}
		if (this.discordButtonXFM != null)
		{
			this.discordButtonXFM.gameObject.ToggleActive(false);
		}

		// Moves the selection off a hidden multiplayer entry and onto LoadGame.
		if (this.menuSelectionIndex == MainMenuUI.MainMenuOptions.JoinMultiplayer || menuSelectionIndex == MainMenuOptions.FriendsList)
		{
			if (!FlowManager.instance.showMultiplayerMenus)
			{
				this.menuSelectionIndex = MainMenuUI.MainMenuOptions.LoadGame;
			}
		}


	}

	private void Update()
	{
		// Input and visibility syncing pause entirely during scene transitions.
		if (FlowManager.isTransitioning)
		{
			return;
		}
		this.UpdateInput();
		
		// Each submenu canvas follows its focus flag every frame, so the open and close methods
		// only need to flip the flags.
		savesGroup.ToggleEverything(slotsHasFocus);
		settingsGroup.ToggleEverything(settingsHasFocus);
		creditsMenu.canvasGroup.ToggleEverything(this.creditsHasFocus);
		friendsMenu.canvasGroup.ToggleEverything(this.friendsHasFocus);
		
		this.mouseCanvasGroup.ToggleAlpha(!FlowManager.instance.useController && this.subMenuOpen);
		Cursor.visible = !FlowManager.instance.useController;
		this.backButtonCG.ToggleEverything(!FlowManager.instance.useController && this.subMenuOpen);
		// With a controller, the view auto-scrolls to keep the selected row visible. Mouse users
		// scroll the ScrollRect themselves.
		if (FlowManager.instance.useController)
		{
			if (this.inSaveColumn)
			{
				RectTransform saveRect = null;
				// A negative index, meaning nothing is selected, gives no scroll target.
				if (this.saveEntries.Count > 0 && this.saveFileSelectionIndex >= 0)
				{
					saveRect = this.saveEntries[this.saveFileSelectionIndex].xfm;
				}
				if (saveRect != null)
				{
					LoadSaveUI.ScrollLerp(saveRect, this.saveEntriesViewportBounds, this.saveEntriesContentBounds, this.saveEntriesScrollbar, this.scrollSpeed);
				}
			}
			else
			{
				RectTransform slotRect = null;
				if (this.slotEntries.Count > 0 && this.slotSelectionIndex >= 0)
				{
					slotRect = this.slotEntries[this.slotSelectionIndex].xfm;
				}
				if (slotRect != null)
				{
					LoadSaveUI.ScrollLerp(slotRect, this.slotEntriesViewportBounds, this.slotEntriesContentBounds, this.slotEntriesScrollbar, this.scrollSpeed);
				}
			}
		}
		// The flag stays set for as long as the back input is reported, so holding back cannot
		// fall through into a submit on a later frame.
		if (!InputHandler.instance.ExitSubMenu) {
			exitedSubmenuThisFrame = false;
		}
	}

	private void LateUpdate()
	{
		// Maps screen pixels onto a 2560×1440 canvas space. For example, on a 1920×1080 screen the
		// mouse at (960, 540) becomes (1280, 720).
		Vector3 vector = Input.mousePosition;
		this.mouseCursor.anchoredPosition = new Vector2(vector.x * 2560f / (float)Screen.width, vector.y * 1440f / (float)Screen.height);
		
		foreach (CanvasGroup group in this.loadSaveButtons)
		{
			group.ToggleEverything(FlowManager.instance.useController && this.inSaveColumn);
		}
	}

	private void UpdateInput()
	{
		if (FlowManager.isTransitioning || _isLeavingMenu)
		{
			return;
		}
		// While the warning popup is up, navigation is frozen and only submit works, dismissing
		// the popup.
		if (!this.showingWarningPopup)
		{
			this.UpdateJoystick();
			this.UpdateButtons();
		}
		else if (InputHandler.instance.UISubmit)
		{
			this.DismissWarningMessage();
		}
		this.HandleMainMenuCheats();
	}

	/// <summary>
	/// Handles controller navigation. In the saves browser, horizontal input moves between the slot
	/// and save columns. Otherwise, vertical input moves the active list with hold-to-repeat.
	/// </summary>
	private void UpdateJoystick()
	{
		float x = InputHandler.instance.UIPrimaryAxes.x;
		float primaryY = InputHandler.instance.UIPrimaryAxes.y;
		
		float y = InputHandler.instance.UISecondaryAxes.y;
		// Vertical input comes from whichever stick's y has the larger magnitude.
		float verticalInput = primaryY;
		if (Mathf.Abs(y) > Mathf.Abs(primaryY))
		{
			verticalInput = y;
		}

		// A horizontal push past the 0.4 dead zone cancels vertical input, so a diagonal never
		// moves both ways at once.
		if (Mathf.Abs(x) > 0.4f)
			verticalInput = 0;
		// Left from the save column steps back to the slot column through CloseSubMenu. Right from
		// the slot column lists that slot's saves and focuses the first one. Other horizontal
		// pushes in the browser do nothing.
		if (this.slotsHasFocus && Mathf.Abs(x) > 0.4f)
		{
			if (x < 0f && this.inSaveColumn)
			{
				this.CloseSubMenu();
				return;
			}
			if (x > 0f && !this.inSaveColumn && this.slotSelectionIndex != -1)
			{
				this.ListSavesFromSlot(this.slotEntries[this.slotSelectionIndex].slot);
				this.SelectSaveColumn();
				return;
			}
		}
		else
		{
			bool wasShortWait = this.joystickUseShortWait;
			MainMenuUI.MainMenuOptions previousSelection = this.menuSelectionIndex;
			// Repeat timing: the first push moves at once, a hold moves again after 0.24 s, and
			// after that the interval is 0.1/|tilt|. For example, a full tilt repeats every 0.1 s
			// and a half tilt every 0.2 s.
			if (Mathf.Abs(verticalInput) > 0.4f)
			{
				bool shouldMove = false;
				if (this.joystickPushed)
				{
					if (this.joystickUseShortWait)
					{
						// After the first repeat, the interval shrinks as the stick tilts further:
						// 0.1 divided by the vertical tilt.
						if (WELVEREL_Utils.UnscaledTimeElapsed(this.joystickStartTime, 0.1f / Mathf.Abs(verticalInput)) >= 1f)
						{
							// The start time is pulled back by the excess beyond 1, scaled by the
							// interval, rather than set to now. This keeps the leftover time
							// toward the next repeat.
							this.joystickStartTime = Time.unscaledTime - (WELVEREL_Utils.UnscaledTimeElapsed(this.joystickStartTime, 0.1f / Mathf.Abs(verticalInput)) - 1f) * 0.1f / Mathf.Abs(verticalInput);
							shouldMove = true;
						}
					}
					else if (WELVEREL_Utils.UnscaledTimeElapsed(this.joystickStartTime, 0.24f) >= 1f)
					{
						this.joystickStartTime = Time.unscaledTime;
						this.joystickUseShortWait = true;
						shouldMove = true;
					}
				}
				else
				{
					shouldMove = true;
					this.joystickPushed = true;
					this.joystickStartTime = Time.unscaledTime;
					this.joystickUseShortWait = false;
				}
				if (shouldMove)
				{
					// Records the index of whichever list is active, so that sound and
					// highlighting only happen when the selection really moved.
					int previousIndex = (int)this.menuSelectionIndex;
					if (this.slotsHasFocus)
					{
						if (this.inSaveColumn)
						{
							previousIndex = this.saveFileSelectionIndex;
						}
						else
						{
							previousIndex = this.slotSelectionIndex;
						}
					}
					// A positive y moves up the list (index minus one). The top-level selection
					// only moves when no submenu is open.
					if (verticalInput > 0.4f)
					{
						if (this.slotsHasFocus)
						{
							if (this.inSaveColumn)
							{
								this.saveFileSelectionIndex--;
							}
							else
							{
								this.slotSelectionIndex--;
							}
						}
						else if (!this.subMenuOpen)
						{
							this.menuSelectionIndex--;
						}
						// With multiplayer menus hidden, moving up onto index 3 or 4 lands on
						// LoadGame. For example, pressing up from Settings goes from 5 to 4 and
						// then to LoadGame.
						if (!FlowManager.instance.showMultiplayerMenus && 
						    (menuSelectionIndex == MainMenuOptions.JoinMultiplayer || 
						     menuSelectionIndex == MainMenuOptions.FriendsList))
						{
							menuSelectionIndex = MainMenuOptions.LoadGame;
						}
						// Skip checks use the wrapped index. The loop ends as long as at least one
						// index is not skipped, and the set holds at most two.
						while (this.indicesToSkip.Contains(((int)this.menuSelectionIndex + this.menuSelections.Length) % this.menuSelections.Length))
						{
							this.menuSelectionIndex--;
						}
					}
					else if (verticalInput < -0.4f)
					{
						if (this.slotsHasFocus)
						{
							if (this.inSaveColumn)
							{
								this.saveFileSelectionIndex++;
							}
							else
							{
								this.slotSelectionIndex++;
							}
						}
						else if (!this.subMenuOpen)
						{
							this.menuSelectionIndex++;
						}
						// The downward mirror of the remap above: moving from LoadGame hits 3 and
						// jumps to Settings.
						if (!FlowManager.instance.showMultiplayerMenus && 
						    (menuSelectionIndex == MainMenuOptions.JoinMultiplayer || 
						     menuSelectionIndex == MainMenuOptions.FriendsList))
						{
							menuSelectionIndex = MainMenuOptions.Settings;
						}
						while (this.indicesToSkip.Contains(((int)this.menuSelectionIndex + this.menuSelections.Length) % this.menuSelections.Length))
						{
							this.menuSelectionIndex++;
						}
					}
					// The top-level menu wraps around. With 8 items, pressing up from Continue
					// gives (-1+8)%8 = 7 (ExitGame), and pressing down from NONE gives Continue.
					this.menuSelectionIndex = (MainMenuOptions)(((int)this.menuSelectionIndex + this.menuSelections.Length) % this.menuSelections.Length);
					// The save and slot lists are clamped rather than wrapped, so holding past
					// either end stays on the first or last row.
					this.saveFileSelectionIndex = Mathf.Clamp(this.saveFileSelectionIndex, 0, this.allSaves.Count - 1);
					this.slotSelectionIndex = Mathf.Clamp(this.slotSelectionIndex, 0, this.slotEntries.Count - 1);
					
					if (this.menuSelectionIndex != previousSelection)
					{
						this.UpdateMenuSelection();
					}
					
					int newIndex = (int)this.menuSelectionIndex;
					if (this.slotsHasFocus)
					{
						if (this.inSaveColumn)
						{
							newIndex = this.saveFileSelectionIndex;
						}
						else
						{
							newIndex = this.slotSelectionIndex;
						}
					}
					if (previousIndex != newIndex)
					{
						if (this.slotsHasFocus && this.inSaveColumn)
						{
							this.HighlightSaveFile(this.saveFileSelectionIndex);
						}
						if (this.slotsHasFocus && !this.inSaveColumn)
						{
							this.HighlightSlot(this.slotSelectionIndex, false);
						}
						// The faster tick sound marks moves made during short-wait repeats.
						if (wasShortWait)
						{
							RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_NavigateTickFast.eventReference, default(Vector3));
							return;
						}
						RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_NavigateTickSlow.eventReference, default(Vector3));
						return;
					}
				}
			}
			else
			{
				// Letting go resets the repeat, so the next push moves immediately.
				this.joystickPushed = false;
				this.joystickUseShortWait = false;
			}
		}
	}

	private void UpdateButtons()
	{
		// Back closes one layer per press through CloseSubMenu.
		if (this.subMenuOpen && InputHandler.instance.ExitSubMenu)
		{
			if (_isLeavingControllerRemapping) {
				_isLeavingControllerRemapping = false; // Remapping controller will consume the frame that it was closed on, so return here instead of closing settings menu if we just exited controller remmaping.
			} else {
				// While the control mapper is open or waiting for a binding, back belongs to it
				// and must not close settings.
				if (InputHandler.instance.controlMapper.isWaitingForInput || InputHandler.instance.controlMapper.isOpen) {
					return;
				}
				this.CloseSubMenu();
			}
		}
		if (InputHandler.instance.UISubmit)
		{
			// Clears the glyph cache and re-raises ActiveControllerChanged so that listeners
			// redraw button prompts. This happens only on the first submit.
			if (!refreshedButtonGlyphs)
			{
				refreshedButtonGlyphs = true;				
				InputHandler.instance.controlDefines.ClearCache();
				InputHandler.instance.ActiveControllerChanged?.Invoke();
			}
			// In the saves browser, submit enters the save column from a slot, confirms a pending
			// delete, or loads the selected save.
			if (this.slotsHasFocus)
			{
				if (!this.inSaveColumn)
				{
					if (this.slotSelectionIndex != -1)
					{
						this.ListSavesFromSlot(this.slotEntries[this.slotSelectionIndex].slot);
						this.SelectSaveColumn();
					}
				}
				else if (this.deleteSavePopup.open)
				{
					// Marks the press as consumed so that it does not also count as a menu
					// confirm.
					this.deleteSavePopup.DeleteSave();
					exitedSubmenuThisFrame = true;
				}
				else
				{
					this.ConfirmSaveSelection();
				}
			}
			else if (this.creditsHasFocus)
			{
				CloseSubMenu();
			}
			else if (!this.settingsHasFocus && !exitedSubmenuThisFrame && !this.newGameHasFocus)
			{
				this.ConfirmMenuSelection();
			}
		}
		// The delete shortcut records the current position for restoring after the delete, then
		// opens the popup on the selected save row.
		if (InputHandler.instance.UIShortcut2Pressed && this.slotsHasFocus && this.inSaveColumn && this.saveFileSelectionIndex >= 0)
		{
			this.preDeleteSave = this.saveFileSelectionIndex;
			this.preDeleteSlot = this.slotDisplayed;
			this.saveEntries[this.saveFileSelectionIndex].OpenDeleteSavePopup();
		}
	}

	/// <summary>
	/// Blocks all later input (UpdateInput checks _isLeavingMenu) and mouse raycasts while the
	/// scene hands off.
	/// </summary>
	private void SetLeavingMenu()
	{
		_isLeavingMenu = true;
		raycaster.enabled = false;
		loadReplayPopup.Close();
	}

	public void CloseSavesMenu()
	{
		CloseSubMenu();
		this.CloseSubMenu();
	}

	/// <summary>
	/// Peels off one layer for each submenu that has focus, setting exitedSubmenuThisFrame so the
	/// same press cannot reopen anything.
	/// </summary>
	public void CloseSubMenu()
	{
		if (this.creditsHasFocus)
		{
			this.creditsHasFocus = false;
			if (this.creditsMenu != null)
			{
				this.creditsMenu.Close();
			}
			exitedSubmenuThisFrame = true;
		}
		// New game only closes when the confirm popup is not consuming input. The flag is set only
		// if the menu actually closed.
		if (this.newGameHasFocus && !this.confirmSubmenu.doesConsumeInput)
		{
			this.newGameMenu.CloseFromControllerBackButton();
			if (!newGameHasFocus) {
				exitedSubmenuThisFrame = true;
			}
		}
		if (this.settingsHasFocus)
		{
			// If a settings dropdown is open, the first back press only hides the dropdown.
			// Setting the flag here stops the check below from also closing settings.
			if (this.settingsMenu.IsDropdownOpen())
			{
				SettingsMenu.HideAllDropdownLists();
				exitedSubmenuThisFrame = true;
			}
			if (!exitedSubmenuThisFrame)
			{
				this.settingsHasFocus = false;
				if (this.settingsMenu != null)
				{
					this.settingsMenu.Close();
				}
				RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_GoBack.eventReference, default(Vector3));
			}
			exitedSubmenuThisFrame = true;
		}
		// Layers inside the saves browser close innermost first: the delete popup, then the replay
		// popup, then the save column, and finally the whole browser.
		if (this.slotsHasFocus)
		{
			if (this.deleteSavePopup.open)
			{
				this.deleteSavePopup.Close();
			}
			else if (this.loadReplayPopup.open)
			{
				this.loadReplayPopup.Close();
			}
			else if (this.inSaveColumn)
			{
				this.inSaveColumn = false;
				this.saveFileSelectionIndex = -1;
				this.HighlightSaveFile(this.saveFileSelectionIndex);
			}
			else
			{
				this.saveEntriesScrollRect.enabled = false;
				this.slotEntriesScrollRect.enabled = false;
				this.slotsHasFocus = false;
				RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_GoBack.eventReference, default(Vector3));
			}
			exitedSubmenuThisFrame = true;
		}
		if (this.friendsHasFocus)
		{
			this.friendsHasFocus = false;
			if (this.friendsMenu != null)
			{
				this.friendsMenu.Close();
			}
			RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_GoBack.eventReference, default(Vector3));
			exitedSubmenuThisFrame = true;
		}
		// Restores the mouse overlay and back button to their top-level state.
		this.mouseCanvasGroup.ToggleEverything(!FlowManager.instance.useController);
		this.mouseCanvasGroup.ToggleAlpha(false);
		this.backButtonCG.ToggleEverything(!FlowManager.instance.useController);
	}

	private void OnControlMapperClosed() {
		_isLeavingControllerRemapping = true;
	}

	private void HandleMainMenuCheats()
	{
	}

	/// <summary>
	/// An index of -1 clears every save highlight and leaves inSaveColumn unchanged.
	/// </summary>
	private void HighlightSaveFile(int index)
	{
		if (index > -1)
		{
			this.inSaveColumn = true;
		}
		this.saveFileSelectionIndex = index;
		for (int i = 0; i < this.saveEntries.Count; i++)
		{
			SaveDescriptionUI saveDescriptionUI = this.saveEntries[i];
			bool isSelected = i == index;
			saveDescriptionUI.ToggleHighlight(isSelected);
		}
	}

	/// <summary>
	/// When justHighlight is true (mouse hover), this only repaints: the displayed slot and the
	/// save list stay as they are. The slot whose saves are listed stays highlighted alongside the
	/// hovered one.
	/// </summary>
	private void HighlightSlot(int index, bool justHighlight = false)
	{
		if (index != -1 && !justHighlight)
		{
			this.inSaveColumn = false;
		}
		this.slotSelectionIndex = index;
		if (index > -1 && !justHighlight)
		{
			this.slotDisplayed = this.slotEntries[index].slot;
		}
		for (int i = 0; i < this.slotEntries.Count; i++)
		{
			SlotUI slotUI = this.slotEntries[i];
			bool isSelected = i == index || this.slotEntries[i].slot == this.slotDisplayed;
			slotUI.ToggleHighlight(isSelected);
			if (isSelected && !justHighlight)
			{
				// Rebuilding the save list resets saveFileSelectionIndex to -1.
				this.ListSavesFromSlot(this.slotEntries[i].slot);
			}
		}
	}

	public void ConfirmSaveSelection()
	{
		// An index that is negative or past the end, including an empty list, starts a new game
		// instead of loading.
		if (this.saveFileSelectionIndex < 0 || this.saveFileSelectionIndex >= this.allSaves.Count)
		{
			this.StartNewGame();
			return;
		}
		this.LoadSave(this.allSaves[this.saveFileSelectionIndex], null);
	}

	/// <summary>
	/// Loading goes ahead only if the file data loads and the metadata passes CheckVersion.
	/// Otherwise an error sound plays and the menu stays open.
	/// </summary>
	private void LoadSave(SaveState.SaveMetadata saveMeta, string replay = null)
	{
		SaveState saveState = SaveState.LoadFileData(saveMeta, replay);
		if (saveState != null && saveMeta.CheckVersion())
		{
			this.LoadSave(saveState);
			return;
		}
		RuntimeManager.PlayOneShot(AudioDefines.instance.error.eventReference, default(Vector3));
	}

	private void LoadReplay(SaveState.SaveMetadata saveMeta, string replayToLoad)
	{
		LoadSave(saveMeta, replayToLoad);
	}

	private void LoadSave(SaveState save)
	{
		RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_StartGame.eventReference, default(Vector3));
		SetLeavingMenu();
		// Whether the save holds a valid client replay is passed on to the load.
		FlowManager.LoadSaveGame(save, null, save.HasValidClientReplay());
	}

	public void StartNewGame()
	{
		RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_StartGame.eventReference, default(Vector3));
		SetLeavingMenu();
		FlowManager.StartNewGame(null);
	}
	public void JoinMultiplayerAsClient()
	{
		RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_StartGame.eventReference, default(Vector3));
		SetLeavingMenu();
		FlowManager.JoinGameAsClient(null);
	}

	private void ConfirmMenuSelection()
	{
		switch (this.menuSelectionIndex)
		{
		case MainMenuOptions.Continue:
			this.LoadMostRecentSave();
			return;
		case MainMenuOptions.NewGame:
			this.NewGame();
			return;
		case MainMenuOptions.LoadGame:
			this.OpenSavesList();
			return;
		case MainMenuOptions.JoinMultiplayer:
			this.JoinMultiplayerAsClient();
			return;
		case MainMenuOptions.FriendsList:
			this.OpenFriendsList();
			return;
		case MainMenuOptions.Settings:
			this.OpenSettingsList();
			return;
		case MainMenuOptions.Credits:
			this.OpenCredits();
			return;
		case MainMenuOptions.ExitGame:
			this.Exit();
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Highlights only the item matching menuSelectionIndex, so NONE highlights nothing. The
	/// recent-save panel appears only for Continue with a loadable save.
	/// </summary>
	private void UpdateMenuSelection()
	{
		for (int i = 0; i < this.menuSelections.Length; i++)
		{
			this.menuSelections[i].Select(i == (int)this.menuSelectionIndex);
		}
		bool showContinueInfo = this.menuSelectionIndex == 0 && this.mostRecentSave != null && this.mostRecentSave.CheckVersion();
        continueSaveInformation.gameObject.SetActive(showContinueInfo);
	}

	[SerializeField]
	private MenuContinueSaveInformation continueSaveInformation;

	[Header("Alpha Save Warning")]
	[SerializeField]
	[TextArea]
	private string warningMessage;

	[SerializeField]
	private CanvasGroup messageCG;

	[SerializeField]
	private TextMeshProUGUI messageTMPro;

	private bool showingWarningPopup;


	/// <summary>
	/// Clears FlowManager.shouldShowWarningMessage, so the popup is marked as shown once it
	/// appears.
	/// </summary>
	private void SetWarningMessage()
	{
		this.showingWarningPopup = true;
		this.messageTMPro.text = this.warningMessage;
		WELVEREL_Utils.ToggleEverything(this.messageCG, true);
		FlowManager.shouldShowWarningMessage = false;
	}

	public void DismissWarningMessage()
	{
		WELVEREL_Utils.ToggleEverything(this.messageCG, false);
		this.showingWarningPopup = false;
	}

	/// <summary>
	/// A 32-bit process takes precedence over the other formats. Development builds append the
	/// build info after an underscore.
	/// </summary>
	public void RefreshVersionNumber()
	{
		if (this.versionNum != null)
		{
			if (!System.Environment.Is64BitProcess)
			{
				WELVEREL_Utils.SetTextIfChanged(this.versionNum, "32-BIT PROCESS! THIS WILL CRASH v" + FlowManager.instance.versionSetting.version);
				return;
			}
			if (FlowManager.instance.versionSetting.buildType == BuildVersionSetting.BuildType.Development)
			{
				WELVEREL_Utils.SetTextIfChanged(this.versionNum, "v" + FlowManager.instance.versionSetting.version + "_" + SaveState.GetBuildVersionInfo());
				return;
			}
			WELVEREL_Utils.SetTextIfChanged(this.versionNum, "v" + FlowManager.instance.versionSetting.version);
		}
	}

	public void RefreshCopyrightText()
	{
		WELVEREL_Utils.SetLocFormatString(this.copyrightText, "© Example Studio, {0}", 2024);
	}

	/// <summary>
	/// Runs once from Start and again on every localization change. The warning shows for any
	/// language other than "English".
	/// </summary>
	public void RefreshLocalization()
	{
		this.RefreshVersionNumber();
		this.RefreshCopyrightText();
		this.settingsMenu.RefreshLocsText();
		if (this.localizationWarning != null)
		{
			this.localizationWarning.gameObject.SetActive(LocalizationManager.CurrentLanguage != "English");
		}
	}

	/// <summary>
	/// Uses the same condition that grays out the Continue entry, so pressing a grayed Continue
	/// only plays the error sound.
	/// </summary>
	private void LoadMostRecentSave()
	{
		Debug.Log("LoadMostRecentSave");
		if (this.mostRecentSave != null && this.mostRecentSave.CheckVersion())
		{
			this.LoadSave(this.mostRecentSave, null);
			return;
		}
		RuntimeManager.PlayOneShot(AudioDefines.instance.error.eventReference, default(Vector3));
	}

	private void NewGame()
	{
		this.newGameMenu.Open();
	}

	/// <summary>
	/// With no saves, only the error sound plays. The scroll rects are enabled only while the
	/// browser is open. With the mouse, the current slot is only repainted. With a controller, its
	/// saves are listed.
	/// </summary>
	private void OpenSavesList()
	{
		if (SaveState.savesInSlot.Count == 0)
		{
			RuntimeManager.PlayOneShot(AudioDefines.instance.error.eventReference, default(Vector3));
			return;
		}
		if (!this.slotsHasFocus)
		{
			RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_ClickOption.eventReference, default(Vector3));
			this.saveEntriesScrollRect.enabled = true;
			this.slotEntriesScrollRect.enabled = true;
			this.slotsHasFocus = true;
			this.HighlightSlot(this.slotSelectionIndex, !FlowManager.instance.useController);
		}
	}

	private void OpenCredits()
	{
		if (!this.creditsHasFocus)
		{
			this.creditsHasFocus = true;
			if (this.creditsMenu != null)
			{
				this.creditsMenu.Open();
			}
		}
	}

	private void OpenSettingsList()
	{
		// Settings cannot open while the saves browser has focus.
		if (!this.slotsHasFocus)
		{
			this.settingsHasFocus = true;
			if (this.settingsMenu != null)
			{
				this.settingsMenu.Open();
			}
		}
	}

	private void OpenFriendsList()
	{
		if (!this.friendsHasFocus)
		{
			this.friendsHasFocus = true;
			if (this.friendsMenu != null)
			{
				this.friendsMenu.Open(true);
			}
		}
	}

	public void OpenDiscord()
	{
		Platform.mgr.OpenWebOverlay("https://community.example/invite");
	}

	public void OpenConfirmDeleteSave(SaveState.SaveMetadata md)
	{
		// After a delete, everything is rebuilt and the slot is found again by slot number. The
		// save index is clamped to the new count, so deleting the third of three saves reselects
		// the second. If the slot no longer exists, nothing is reselected. Both gray-out flags are
		// then recomputed.
		this.deleteSavePopup.Open(md, delegate
		{
			this.HardRefreshSaves();
			for (int i = 0; i < this.slotEntries.Count; i++)
			{
				if (this.slotEntries[i].slot == this.preDeleteSlot)
				{
					this.HighlightSlot(i, false);
					this.HighlightSaveFile(Mathf.Clamp(this.preDeleteSave, 0, this.saveEntries.Count - 1));
				}
			}
			this.menuSelections[2].grayOut = (SaveState.savesInSlot.Count == 0);
			this.menuSelections[0].grayOut = (this.mostRecentSave == null || !this.mostRecentSave.CheckVersion());
		});
	}

	public void OpenLoadReplayData(SaveState.SaveMetadata md)
	{
		this.loadReplayPopup.Open(md, new LoadReplayPopup.LoadReplayDelegate(this.LoadReplay));
	}

	/// <summary>
	/// Rebuilds the slot column from scratch and resets all selection to none. Destroy is deferred
	/// until the end of the frame, which is why the lists are cleared separately rather than
	/// relying on the child count.
	/// </summary>
	private void HardRefreshSaves()
	{
		this.saveFileSelectionIndex = -1;
		this.slotSelectionIndex = -1;
		this.inSaveColumn = false;
		this.slotEntries.Clear();
		this.saveEntries.Clear();

		foreach (object saveChild in this.xfmSaveEntries)
		{
			UnityEngine.Object.Destroy(((Transform)saveChild).gameObject);
		}
		foreach (object slotChild in this.xfmSlotEntries)
		{
			UnityEngine.Object.Destroy(((Transform)slotChild).gameObject);
		}
		SaveState.GetAllSaves(null);
		this.mostRecentSave = SaveState.GetMostRecentSave();
		if (this.mostRecentSave != null)
		{
			continueSaveInformation.SetSaveGame(mostRecentSave);
		}
		// Slot rows are stacked using the save-entry prefab's height. With an 80-unit height, the
		// third slot sits at y = -160.
		float y = this.saveEntryPrefab.xfm.sizeDelta.y;
		List<int> slotList = SaveState.GetSlotList();
		for (int i = 0; i < slotList.Count; i++)
		{
			// Each row's callbacks capture their own copy of the loop index.
			int slotIndex = i;
			int slot = slotList[slotIndex];
			SlotUI slotUI = global::UnityEngine.Object.Instantiate<SlotUI>(this.slotEntryPrefab, this.xfmSlotEntries);
			slotUI.xfm.anchoredPosition = new Vector2(0f, (float)(-(float)this.slotEntries.Count) * y);
			slotUI.slot = slot;
			slotUI.Setup(slot, !FlowManager.instance.useController, delegate
			{
				this.HighlightSlot(slotIndex, true);
			}, delegate
			{
				this.HighlightSlot(-1, true);
			}, delegate
			{
				// Clicking the slot whose saves are already shown collapses the save column.
				if (this.slotDisplayed == this.slotEntries[this.slotSelectionIndex].slot)
				{
					this.inSaveColumn = false;
					this.ClearSaveEntries();
					this.slotDisplayed = -1;
					return;
				}
				this.slotSelectionIndex = slotIndex;
				this.HighlightSlot(slotIndex, false);
				this.ListSavesFromSlot(this.slotEntries[this.slotSelectionIndex].slot);
			}, null, null);
			this.slotEntries.Add(slotUI);
		}
		Vector2 sizeDelta = this.slotEntriesContentBounds.sizeDelta;
		// The content height is the rows' total height minus the container's y offset, so the
		// scrollbar covers every row.
		sizeDelta.y = (float)this.slotEntries.Count * y - this.xfmSlotEntries.anchoredPosition.y;
		this.slotEntriesContentBounds.sizeDelta = sizeDelta;
		this.HighlightSlot(-1, false);
	}

	/// <summary>
	/// Selects the first save. With an empty list, index 0 highlights nothing.
	/// </summary>
	private void SelectSaveColumn()
	{
		this.inSaveColumn = true;
		this.saveFileSelectionIndex = 0;
		this.HighlightSaveFile(this.saveFileSelectionIndex);
	}

	private void ClearSaveEntries()
	{
		foreach (object child in this.xfmSaveEntries)
		{
			UnityEngine.Object.Destroy(((Transform)child).gameObject);
		}
		this.saveEntries.Clear();
	}

	/// <summary>
	/// Replaces allSaves and saveEntries together so their indices stay in step. Each row gets
	/// callbacks for hover, unhover, load, delete and replay.
	/// </summary>
	private void ListSavesFromSlot(int slot = -1)
	{
		this.slotDisplayed = slot;
		this.ClearSaveEntries();
		this.allSaves = SaveState.GetSavesInSlot(slot);
		float y = this.saveEntryPrefab.xfm.sizeDelta.y;
		for (int i = 0; i < this.allSaves.Count; i++)
		{
			SaveState.SaveMetadata saveData = this.allSaves[i];
			int saveIndex = i;
			SaveDescriptionUI saveDescriptionUI = UnityEngine.Object.Instantiate<SaveDescriptionUI>(this.saveEntryPrefab, this.xfmSaveEntries);
			saveDescriptionUI.xfm.anchoredPosition = new Vector2(0f, (float)(-(float)this.saveEntries.Count) * y);
			saveDescriptionUI.Setup(saveData, !FlowManager.instance.useController, delegate
			{
				this.HighlightSaveFile(saveIndex);
			}, delegate
			{
				this.HighlightSaveFile(-1);
			}, delegate
			{
				this.LoadSave(saveData, null);
			}, delegate
			{
				this.preDeleteSave = this.saveFileSelectionIndex;
				this.preDeleteSlot = this.slotDisplayed;
				this.OpenConfirmDeleteSave(saveData);
			}, delegate
			{
				this.OpenLoadReplayData(saveData);
			});
			this.saveEntries.Add(saveDescriptionUI);
		}
		Vector2 sizeDelta = this.saveEntriesContentBounds.sizeDelta;
		sizeDelta.y = (float)this.saveEntries.Count * y - this.xfmSaveEntries.anchoredPosition.y;
		this.saveEntriesContentBounds.sizeDelta = sizeDelta;
		this.saveFileSelectionIndex = -1;
		this.HighlightSaveFile(this.saveFileSelectionIndex);
		foreach (SaveDescriptionUI saveEntry in this.saveEntries)
		{
			saveEntry.RefreshLoc();
		}
	}

	/// <summary>
	/// SetLeavingMenu blocks input for any frames that run before the application quits. In the
	/// editor, Application.Quit does nothing.
	/// </summary>
	private void Exit()
	{
		RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_ClickOption.eventReference, default(Vector3));
		this.SetLeavingMenu();
		Application.Quit();
	}

	private void OnScreenSizeChanged()
	{
		SettingsMenu.AdjustRectForScreenSize(this.topLevelRect, true);
	}

	private void HandleControllerChanged()
	{
		// Mouse raycasts are turned off whenever a controller is in use, so cursor hover cannot
		// change the selection.
		this.raycaster.enabled = (!InputHandler.instance.forceController && !FlowManager.instance.useController);
	}

	public void OnLocalizationWarningClicked()
	{
		// The address is a translatable string, so each language can open its own page.
		Application.OpenURL(LocsUtility.TranslateString(LOC_FEEDBACK_URL, null));
	}

	public void OnPTCWarningClicked()
	{
		Application.OpenURL(LocsUtility.TranslateString(PTC_FEEDBACK_URL, null));
	}
	
	/// <summary>
	/// The order must match the menuSelections array, since values are cast directly to and from
	/// array indices. NONE (-1) stands for no item.
	/// </summary>
	public enum MainMenuOptions
	{
		Continue,
		NewGame,
		LoadGame,
		JoinMultiplayer,

		FriendsList,

		Settings,
		Credits,
		ExitGame,
		NONE = -1
	}
}
