/*
 * Coordinates the game's UI menus: menus, carousel menus, machine menus, HUD canvases and layout
 * rects register themselves, and Init later gives them the player's UI camera and closes them.
 * activeMenus holds the open menus in the order they were opened or raised; apart from Init's
 * clear, only OpenMenu and CloseMenu change it. Each LateUpdate reads menu hotkeys, passes input
 * to open menus, refreshes the focused one, blocks player input while menus are open and toggles
 * registered objects. Machine interaction reaches menus through OpenMachineMenu, which picks a
 * menu by machine type. A small shake system offsets rect positions or text margins over time
 * along a curve.
 */
using System;
using System.Collections.Generic;
using Techtonica.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Multiplayer.Actions.NetworkActions;

public class UIManager : MonoBehaviour
{
	public static UIManager instance
	{
		get
		{
			return _instance;
		}
	}
	/// <summary>
	/// Carousel slots are indexed by menuType, and RegisterCarouselMenu pads the list to nine
	/// entries, so the count check returns null only before any carousel menu has registered. An
	/// empty or differently typed slot also yields null through the as cast.
	/// </summary>
	public InventoryAndCraftingUI inventoryCraftingMenu
	{
		get
		{
			if (5 > this.carouselMenus.Count)
			{
				return null;
			}
			return this.carouselMenus[5] as InventoryAndCraftingUI;
		}
	}
	/// <summary>
	/// Machine menu slots are indexed by the int value of MachineTypeEnum and padded to 34 by
	/// RegisterMachineMenu. These getters have no count check, so they rely on a machine menu
	/// having registered first.
	/// </summary>
	public InventoryNavigator inventoryAndStorageMenu
	{
		get
		{
			return this.machineMenus[3] as InventoryNavigator;
		}
	}
	public AssemblerUI assemblerMenu
	{
		get
		{
			return this.machineMenus[1] as AssemblerUI;
		}
	}
	public PlanterUI planterUI
	{
		get
		{
			return this.machineMenus[10] as PlanterUI;
		}
	}
	public MapMenuUI mapMenu
	{
		get
		{
			if (8 > this.carouselMenus.Count)
			{
				return null;
			}
			return this.carouselMenus[8] as MapMenuUI;
		}
	}
	public PowerMenu powerMenu
	{
		get
		{
			if (7 > this.carouselMenus.Count)
			{
				return null;
			}
			return this.carouselMenus[7] as PowerMenu;
		}
	}
	public TeleporterUI teleporterMenu
	{
		get
		{
			return this.machineMenus[18] as TeleporterUI;
		}
	}
	public DatabankUI narrativeDatabase
	{
		get
		{
			if (2 > this.carouselMenus.Count)
			{
				return null;
			}
			return this.carouselMenus[2] as DatabankUI;
		}
	}
	public ProductionTerminalMenu productionTerminalMenu
	{
		get
		{
			return this.machineMenus[13] as ProductionTerminalMenu;
		}
	}
	public LogUI logMenu
	{
		get
		{
			if (3 > this.carouselMenus.Count)
			{
				return null;
			}
			return this.carouselMenus[3] as LogUI;
		}
	}
	public JournalUI journalMenu
	{
		get
		{
			if (4 > this.carouselMenus.Count)
			{
				return null;
			}
			return this.carouselMenus[4] as JournalUI;
		}
	}
	public TransitDepotUI transitDepotMenu
	{
		get
		{
			return this.machineMenus[21] as TransitDepotUI;
		}
	}
	public TechTreeUI techTreeMenu
	{
		get
		{
			return this.carouselMenus[1] as TechTreeUI;
		}
	}
	/// <summary>
	/// With a controller the cursor is never shown. With mouse input it shows while any menu is
	/// open, the hotbar is being edited or the cheat console is open. When Player.instance is null,
	/// only the menu check counts.
	/// </summary>
	public bool showCursor
	{
		get
		{
			return !FlowManager.instance.useController && (this.anyMenuOpen || (Player.instance != null && (Player.instance.toolbar.hotbarEditMode || Player.instance.cheats.IsCheatConsoleOpen)));
		}
	}
	public List<UIMenu> getUiMenus
	{
		get
		{
			return this.uiMenus;
		}
	}
	public List<Canvas> getNonMenucanvases
	{
		get
		{
			return this.nonMenuCanvases;
		}
	}
	public HUD hud
	{
		get
		{
			return this._hud;
		}
	}
	public bool pauseMenuOpen
	{
		get
		{
			return !(this.pauseMenu == null) && this.pauseMenu.paused;
		}
	}
	/// <summary>
	/// Counts only menus tracked in activeMenus; anyMenuOpen also checks the pause menu and the
	/// flag-based menu states.
	/// </summary>
	public bool hasOpenMenu
	{
		get
		{
			return this.activeMenus.Count > 0;
		}
	}
	/// <summary>
	/// OpenMenu appends new menus to the end of activeMenus and moves a re-raised menu there, so
	/// this reads the most recently opened or raised menu.
	/// </summary>
	public UIMenu focusedMenu
	{
		get
		{
			return WELVEREL_Utils.Last<UIMenu>(this.activeMenus);
		}
	}
	public bool inventoryCraftingMenuOpen
	{
		get
		{
			return this.inventoryCraftingMenu != null && this.inventoryCraftingMenu.isOpen && !this.pauseMenuOpen;
		}
	}
	/// <summary>
	/// Each per-machine flag reads as open only while neither the pause menu nor the inventory
	/// crafting menu is open, so those two hide the stored flag without clearing it.
	/// </summary>
	public bool assemblerMenuOpen
	{
		get
		{
			return this._assemblerMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen;
		}
	}
	public bool smelterMenuOpen
	{
		get
		{
			return this._smelterMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen;
		}
	}
	public bool drillMenuOpen
	{
		get
		{
			return this._drillMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen;
		}
	}
	public bool sapTapMenuOpen
	{
		get
		{
			return this._sapTapMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen;
		}
	}
	public bool researchLabMenuOpen
	{
		get
		{
			return this._researchLabMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen;
		}
	}
	public bool researchMenuOpen
	{
		get
		{
			return this._researchMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen;
		}
	}
	public bool craftingMenuOpen
	{
		get
		{
			return this._craftingMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen;
		}
	}
	/// <summary>
	/// The shortcut editor is also masked by the crafting, assembler, smelter, drill and research
	/// lab states, but not by sap tap or research.
	/// </summary>
	public bool editShortcutMenuOpen
	{
		get
		{
			return this._editShortcutMenuOpen && !this.pauseMenuOpen && !this.inventoryCraftingMenuOpen && !this.craftingMenuOpen && !this.assemblerMenuOpen && !this.smelterMenuOpen && !this.drillMenuOpen && !this.researchLabMenuOpen;
		}
	}
	/// <summary>
	/// This is evaluated on every read, so it reflects menus opened or closed earlier in the same
	/// frame; LateUpdate uses it for input blocking, the cursor and toggled objects.
	/// </summary>
	public bool anyMenuOpen
	{
		get
		{
			return this.hasOpenMenu || this.pauseMenuOpen || this.inventoryCraftingMenuOpen || this.craftingMenuOpen || this.assemblerMenuOpen || this.smelterMenuOpen || this.drillMenuOpen || this.researchLabMenuOpen || this.researchMenuOpen || this.editShortcutMenuOpen || this.sapTapMenuOpen;
		}
	}
	/// <summary>
	/// A UIManager that runs Awake later replaces the stored instance.
	/// </summary>
	private void Awake()
	{
		UIManager._instance = this;
		this.mouseCursor.type = MouseCursorType.None;
	}
	/// <summary>
	/// LateUpdate dereferences inputHandler, which is only assigned here. Both screen size axes
	/// share one handler, which refits every registered rect.
	/// </summary>
	private void Start()
	{
		this.inputHandler = InputHandler.instance;
		SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeX, new SettingsMenu.SettingsChangedDelegate(this.OnScreenSizeChanged));
		SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeY, new SettingsMenu.SettingsChangedDelegate(this.OnScreenSizeChanged));
	}
	private void OnDestroy()
	{
		SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeX, new SettingsMenu.SettingsChangedDelegate(this.OnScreenSizeChanged));
		SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.ScreenSizeY, new SettingsMenu.SettingsChangedDelegate(this.OnScreenSizeChanged));
	}
	/// <summary>
	/// Requires Player.instance and its uiCamera. Every registered menu is closed and activeMenus
	/// is then emptied, so no menu is open after Init. Carousel menus queued by
	/// RegisterCarouselMenu are handed to carouselUI here, so RegisterCarouselHeader must have run
	/// first.
	/// </summary>
	public void Init()
	{
		Camera uiCamera = Player.instance.uiCamera;
		foreach (UIMenu uimenu in this.uiMenus)
		{
			uimenu.InitCameraReference(uiCamera);
			uimenu.OnClose(true);
		}
		this.activeMenus.Clear();
		foreach (CarouselMenu carouselMenu in this.tempCarouselMenus)
		{
			this.carouselUI.RegisterMenuToList(carouselMenu, carouselMenu.carouselTitleHash);
		}
		foreach (Canvas canvas in this.nonMenuCanvases)
		{
			canvas.worldCamera = uiCamera;
		}
		this.carouselUI.InitCameraReference(uiCamera);
		this.hud.Init();
		Player.instance.toolbar.Init();
	}
	private void Update()
	{
		this.UpdateUIShakes();
	}
	/// <summary>
	/// During a scene transition the hotkeys and toggled objects are skipped, but the focus
	/// refresh, input blocking and cursor update still run.
	/// </summary>
	private void LateUpdate()
	{
		if (!FlowManager.isTransitioning)
		{
			// This runs once, on the first frame outside a transition; the flag then stays false
			// and LateUpdate no longer sets toolbar visibility.
			if (this.isFirstUpdatePostLoad)
			{
				this.toolbarUI.ToggleVisible(!this.anyMenuOpen);
				this.isFirstUpdatePostLoad = false;
			}
			this.ProcessInput();
		}
		this.EvaluatePriorities();
		this.UpdateFocusedMenu();
		// wasAnyMenuOpen still holds last frame's state here, so input stays blocked one extra
		// frame. For example, if a menu closes during this frame's ProcessInput, anyMenuOpen is
		// false but wasAnyMenuOpen is true, so input unblocks only next frame.
		this.inputHandler.playerInputBlockedOverride = (FlowManager.isTransitioning || this.anyMenuOpen || this.wasAnyMenuOpen || Player.instance.toolbar.hotbarEditMode || this.omniseekerUI.frequencySelectMode || GameState.instance.lockControls);
		this.UpdateToggledObjects();
		if (this.showCursor)
		{
			this.mouseCursor.Update();
		}
		this.wasAnyMenuOpen = this.anyMenuOpen;
	}
	/// <summary>
	/// There is no duplicate check here: RegisterMachineMenu guards against repeats, but
	/// RegisterCarouselMenu does not. Player.instance must exist for the camera, and the menu is
	/// closed right away.
	/// </summary>
	public void RegisterSimpleMenu(UIMenu menu)
	{
		this.uiMenus.Add(menu);
		this.RegisterTopLevelRect(menu.topLevelRect);
		Camera uiCamera = Player.instance.uiCamera;
		menu.InitCameraReference(uiCamera);
		menu.OnClose(true);
	}
	/// <summary>
	/// carouselMenus is padded with nulls to nine slots so menuType can index it directly; a
	/// menuType of 9 or more is out of range. The menu is also queued in tempCarouselMenus so Init
	/// can register it with the carousel header.
	/// </summary>
	public void RegisterCarouselMenu(CarouselMenu menu)
	{
		this.RegisterSimpleMenu(menu);
		while (this.carouselMenus.Count < 9)
		{
			this.carouselMenus.Add(null);
		}
		this.carouselMenus[(int)menu.menuType] = menu;
		this.tempCarouselMenus.Add(menu);
	}
	/// <summary>
	/// Canvases are deduplicated. Those flagged disableWhenNoMenuOpen are switched off by
	/// UpdateToggledObjects when no menu is open, and on again when one opens. The rect is
	/// registered even if the canvas already was.
	/// </summary>
	public void RegisterNonMenuCanvas(Canvas hudElement, RectTransform topLevelRect, bool disableWhenNoMenuOpen = false)
	{
		if (!this.nonMenuCanvases.Contains(hudElement))
		{
			this.nonMenuCanvases.Add(hudElement);
		}
		if (disableWhenNoMenuOpen && !this.canvasesToDisableWhenNoMenusOpen.Contains(hudElement))
		{
			this.canvasesToDisableWhenNoMenusOpen.Add(hudElement);
		}
		this.RegisterHudTopLevelRect(topLevelRect);
	}
	/// <summary>
	/// Stores the menu at its type's index. Registering another menu for the same type replaces the
	/// slot entry, while the earlier menu stays in uiMenus.
	/// </summary>
	public void RegisterMachineMenu<T>(MachineMenuUI<T> menu, MachineTypeEnum type) where T : struct, IMachineInstance<T>
	{
		if (!this.uiMenus.Contains(menu))
		{
			this.RegisterSimpleMenu(menu);
		}
		while (this.machineMenus.Count < 34)
		{
			this.machineMenus.Add(null);
		}
		this.machineMenus[(int)type] = menu;
	}
	/// <summary>
	/// Only the first header is kept. A second call logs an error but still registers its rect for
	/// screen-size fitting.
	/// </summary>
	public void RegisterCarouselHeader(CarouselUI header, RectTransform topLevelRect)
	{
		if (this.carouselUI == null)
		{
			this.carouselUI = header;
		}
		else
		{
			Debug.LogError("Already registered a carousel menu header");
		}
		this.RegisterTopLevelRect(topLevelRect);
	}
	/// <summary>
	/// Null rects are ignored. The rect is fitted to the current screen size now and again on each
	/// size change; false marks menu rects, while the HUD variant below passes true.
	/// </summary>
	public void RegisterTopLevelRect(RectTransform topLevelRect)
	{
		if (topLevelRect != null)
		{
			SettingsMenu.AdjustRectForScreenSize(topLevelRect, false);
			this.topLevelRects.Add(topLevelRect);
		}
	}
	public void RegisterHudTopLevelRect(RectTransform topLevelRect)
	{
		if (topLevelRect != null)
		{
			SettingsMenu.AdjustRectForScreenSize(topLevelRect, true);
			this.hudTopLevelRects.Add(topLevelRect);
		}
	}
	/// <summary>
	/// Matching menus are gathered first and closed afterwards, because CloseMenu removes from
	/// activeMenus and changing a List while enumerating it throws InvalidOperationException. Menus
	/// close with closeCarousel false.
	/// </summary>
	public void HandleMachineErase(uint machineInstanceId)
	{
		this._cachedMenuList.Clear();
		foreach (UIMenu uimenu in this.activeMenus)
		{
			if (uimenu.GetGenericMachineRef().instanceId == machineInstanceId)
			{
				this._cachedMenuList.Add(uimenu);
			}
		}
		foreach (UIMenu menu in this._cachedMenuList)
		{
			this.CloseMenu(menu, false);
		}
		this._cachedMenuList.Clear();
	}
	public void RegisterComponentDisabler(MonoBehaviour mb)
	{
		this._monoBehavioursToDisableWhenNoMenusOpen.Add(mb);
	}
	public void DeregisterComponentDisabler(MonoBehaviour mb)
	{
		this._monoBehavioursToDisableWhenNoMenusOpen.Remove(mb);
	}
	/// <summary>
	/// toggleObjectsOff records the last state applied, so the disable loops run only when that
	/// state changes. It starts false, so the first frame with no menu open and no hotbar editing
	/// disables everything registered.
	/// </summary>
	private void UpdateToggledObjects()
	{
		if (FlowManager.isTransitioning)
		{
			return;
		}
		// && binds tighter than ||, so in hotbar edit mode this enable branch runs on every frame,
		// whatever toggleObjectsOff holds.
		if (this.toggleObjectsOff && this.anyMenuOpen || Player.instance.toolbar.hotbarEditMode)
		{
			this.toggleObjectsOff = false;
			using (HashSet<MonoBehaviour>.Enumerator enumerator = this._monoBehavioursToDisableWhenNoMenusOpen.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MonoBehaviour monoBehaviour = enumerator.Current;
					monoBehaviour.enabled = true;
				}
			}
			using (List<Canvas>.Enumerator enumerator2 = this.canvasesToDisableWhenNoMenusOpen.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					Canvas canvas = enumerator2.Current;
					canvas.enabled = true;
				}
				return;
			}
		}
		if (!this.toggleObjectsOff && !this.anyMenuOpen && !Player.instance.toolbar.hotbarEditMode)
		{
			this.toggleObjectsOff = true;
			using (HashSet<MonoBehaviour>.Enumerator enumerator = this._monoBehavioursToDisableWhenNoMenusOpen.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MonoBehaviour monoBehaviour2 = enumerator.Current;
					monoBehaviour2.enabled = false;
				}
			}
			using (List<Canvas>.Enumerator enumerator2 = this.canvasesToDisableWhenNoMenusOpen.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					Canvas canvas2 = enumerator2.Current;
					canvas2.enabled = false;
				}
			}
		}
	}
	/// <summary>
	/// Invalid references are ignored. Types without a special case open the machineMenus slot for
	/// that type if one is registered, and do nothing otherwise.
	/// </summary>
	public void OpenMachineMenu(GenericMachineInstanceRef machineRef)
	{
		if (!machineRef.IsValid())
		{
			return;
		}
		switch (machineRef._typeIndex)
		{
		case MachineTypeEnum.TeleporterPad:
			this.teleporterMenu.Open(machineRef.Cast<TeleporterPadInstance>());
			return;
		case MachineTypeEnum.SolarPanel:
		case MachineTypeEnum.Accumulator:
			this.powerMenu.Open(machineRef.GetPowerInfo().powerNetwork);
			return;
		case MachineTypeEnum.ProductionTerminal:
			{
				MachineInstanceRef<ProductionTerminalInstance> primary = machineRef.Get<ProductionTerminalInstance>().primary;
				if (!primary.IsValid())
				{
					Debug.LogError(string.Format("Invalid ProductionTerminal Instance {0} for {1}", primary, machineRef));
					return;
				}
				// An undiscovered terminal is reported over the network with an
				// ActivateMachineAction; its menu opens either way.
				if (!primary.Get().beenDiscovered)
				{
					ActivateMachineAction action = new ActivateMachineAction
					{
						info = new ActivateMachineInfo
						{
							machineId = primary.instanceId
						}
					};
					NetworkMessageRelay.instance.SendNetworkAction(action);
				}
				this.productionTerminalMenu.Open(in primary);
				return;
			}
		// A transit pole opens the depot menu for its primary depot, or else its secondary one. If
		// neither is valid, nothing opens.
		case MachineTypeEnum.TransitPole:
			{
				TransitPoleInstance transitPoleInstance = machineRef.Get<TransitPoleInstance>();
				MachineInstanceRef<TransitDepotInstance> primaryDepot = transitPoleInstance.GetPrimaryDepot();
				if (primaryDepot.IsValid())
				{
					this.transitDepotMenu.Open(in primaryDepot, in machineRef);
					return;
				}
				MachineInstanceRef<TransitDepotInstance> secondaryDepot = transitPoleInstance.GetSecondaryDepot();
				if (secondaryDepot.IsValid())
				{
					this.transitDepotMenu.Open(in secondaryDepot, in machineRef);
					return;
				}
				break;
			}
		case MachineTypeEnum.Nexus:
			machineRef.Get<NexusInstance>().DEBUG_CycleThroughTeams();
			return;
		default:
			if (this.machineMenus[(int)machineRef._typeIndex] != null)
			{
				this.machineMenus[(int)machineRef._typeIndex].TryOpen(machineRef);
			}
			break;
		}
	}
	public bool IsMenuOpen(UIMenu menu)
	{
		return this.activeMenus.Contains(menu);
	}
	/// <summary>
	/// Pause is handled first: if the variants panel is visible, it is hidden and all other input
	/// is skipped this frame. Otherwise the pause menu opens only when no other menu is open.
	/// </summary>
	private void ProcessInput()
	{
		if (this.inputHandler.Pause)
		{
			if (this.variantsUI.IsVisible)
			{
				this.variantsUI.Hide();
				return;
			}
			if (!this.hasOpenMenu)
			{
				this.pauseMenu.Open();
			}
		}
		// canOpenCarouselMenu allows opening a carousel menu only when no menu is open or a carousel menu is
		// already among the open ones. Closing is always allowed.
		bool canOpenCarouselMenu = true;
		CarouselMenu carouselMenu = null;
		if (this.hasOpenMenu)
		{
			canOpenCarouselMenu = false;
			using (List<UIMenu>.Enumerator enumerator = this.activeMenus.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					UIMenu uimenu = enumerator.Current;
					if (uimenu.isCarouselMenu)
					{
						carouselMenu = (uimenu as CarouselMenu);
						canOpenCarouselMenu = true;
						break;
					}
				}
			}
		}
		// The hotkeys form an else-if chain, so at most one of these carousel menus toggles per
		// frame, tried in this order. Each key closes its menu if open, or otherwise opens it only
		// when canOpenCarouselMenu allows.
		if (!this.pauseMenuOpen)
		{
			if (this.inputHandler.OpenTechTreeMenu)
			{
				if (this.techTreeMenu.isOpen)
				{
					this.techTreeMenu.Close(true);
				}
				else if (canOpenCarouselMenu)
				{
					this.techTreeMenu.Open();
				}
			}
			else if (this.inputHandler.OpenDatabankMenu)
			{
				if (this.narrativeDatabase.isOpen)
				{
					this.narrativeDatabase.Close(true);
				}
				else if (canOpenCarouselMenu)
				{
					this.narrativeDatabase.Open();
				}
			}
			else if (this.inputHandler.OpenLogMenu)
			{
				if (this.logMenu.isOpen)
				{
					this.logMenu.Close(true);
				}
				else if (canOpenCarouselMenu)
				{
					this.logMenu.Open();
				}
			}
			else if (this.inputHandler.OpenJournalMenu)
			{
				if (this.journalMenu.isOpen)
				{
					this.journalMenu.Close(true);
				}
				else if (canOpenCarouselMenu)
				{
					this.journalMenu.Open();
				}
			}
			else if (this.inputHandler.OpenMap)
			{
				if (this.mapMenu.isOpen)
				{
					this.mapMenu.Close(true);
				}
				else if (canOpenCarouselMenu)
				{
					this.mapMenu.Open();
				}
			}
			else if (this.inputHandler.OpenPowerMenu)
			{
				if (this.powerMenu.isOpen)
				{
					this.powerMenu.Close(true);
				}
				else if (canOpenCarouselMenu)
				{
					this.powerMenu.Open();
				}
			}
			// With a controller, the first open carousel menu can veto the inventory shortcut
			// through CanPressControllerWestButton.
			bool canToggleInventory = true;
			if (FlowManager.instance.useController && this.inputHandler.OpenInventoryCraftingMenu && carouselMenu != null && !carouselMenu.CanPressControllerWestButton())
			{
				canToggleInventory = false;
			}
			// The inventory toggles only while the assembler and shortcut-editor states are off,
			// and, with a controller, not during hotbar editing.
			if (canToggleInventory && this.inputHandler.OpenInventoryCraftingMenu && !this.assemblerMenuOpen && !this.editShortcutMenuOpen && (!Player.instance.toolbar.hotbarEditMode || !FlowManager.instance.useController))
			{
				if (this.inventoryCraftingMenu.isOpen)
				{
					this.inventoryCraftingMenu.Close(true);
				}
				else if (canOpenCarouselMenu)
				{
					this.inventoryCraftingMenu.Open();
				}
			}
			if (this.inputHandler.UICancel && this._craftingMenuOpen)
			{
				this._craftingMenuOpen = false;
			}
		}
		// Quick access sits outside the pause check, so it still toggles while the pause menu is
		// open, as long as canOpenCarouselMenu allows.
		if (canOpenCarouselMenu && this.inputHandler.UIQuickAccess)
		{
			CarouselMenu quickAccessMenu = this.carouselUI.quickAccessMenu;
			if (quickAccessMenu != null)
			{
				if (quickAccessMenu.isOpen)
				{
					quickAccessMenu.Close(true);
				}
				else
				{
					quickAccessMenu.Open();
				}
			}
		}
		if (!this.anyMenuOpen)
		{
			return;
		}
		// Input is passed over a copy of activeMenus, because a menu's ProcessInput may open or
		// close menus and change the list. The carousel header processes input once for each
		// carousel menu that received input.
		this.menuIterationList.Clear();
		this.menuIterationList.AddRange(this.activeMenus);
		for (int i = 0; i < this.menuIterationList.Count; i++)
		{
			if (this.menuIterationList[i].CanRecieveInput)
			{
				this.menuIterationList[i].ProcessInput();
				if (this.menuIterationList[i].isCarouselMenu)
				{
					this.carouselUI.ProcessInput();
				}
			}
		}
	}
	private void EvaluatePriorities()
	{
	}
	/// <summary>
	/// With clearOthers, every other open menu is closed, iterating a HashSet copy because
	/// CloseMenu changes activeMenus. A new menu gets OnOpen and TransitionIn. An open menu that is
	/// not focused moves to the end and transitions in again without OnOpen. The focused menu is
	/// left as is.
	/// </summary>
	public void OpenMenu(UIMenu menu, bool clearOthers = true, bool closeCarousel = true)
	{
		if (clearOthers)
		{
			foreach (UIMenu uimenu in new HashSet<UIMenu>(this.activeMenus))
			{
				if (uimenu != menu)
				{
					this.CloseMenu(uimenu, closeCarousel);
				}
			}
		}
		if (!this.activeMenus.Contains(menu))
		{
			this.activeMenus.Add(menu);
			menu.OnOpen();
			menu.TransitionIn(false);
			return;
		}
		UIMenu focusedMenu = this.focusedMenu;
		if (focusedMenu != menu)
		{
			this.activeMenus.Remove(menu);
			this.activeMenus.Add(menu);
			menu.TransitionIn(false);
		}
	}
	public void CloseAllMenus(bool closeCarousel = true)
	{
		foreach (UIMenu uimenu in new HashSet<UIMenu>(this.activeMenus))
		{
			this.CloseMenu(uimenu, closeCarousel);
		}
	}
	/// <summary>
	/// Closing a menu that is not open does nothing; closeCarousel is passed on to the menu's
	/// transition out.
	/// </summary>
	public void CloseMenu(UIMenu menu, bool closeCarousel = true)
	{
		if (this.activeMenus.Contains(menu))
		{
			this.activeMenus.Remove(menu);
			menu.TransitionOut(closeCarousel, false);
		}
	}
	/// <summary>
	/// Only the focused menu is soft-refreshed each frame, and only when it accepts input.
	/// </summary>
	private void UpdateFocusedMenu()
	{
		UIMenu focusedMenu = this.focusedMenu;
		if (focusedMenu != null && focusedMenu.CanRecieveInput)
		{
			focusedMenu.SoftRefresh();
		}
	}
	public void OnUpdatePlayerInventory()
	{
		this.UpdatePlayerInventoryEvent.Invoke();
	}
	private void OnScreenSizeChanged()
	{
		for (int i = 0; i < this.topLevelRects.Count; i++)
		{
			SettingsMenu.AdjustRectForScreenSize(this.topLevelRects[i], false);
		}
		for (int j = 0; j < this.hudTopLevelRects.Count; j++)
		{
			SettingsMenu.AdjustRectForScreenSize(this.hudTopLevelRects[j], true);
		}
	}
	/// <summary>
	/// UpdateShake changes only the instance and never the dictionary, so enumerating it here does
	/// not throw. Finished entries stay in the dictionary for the next Shake on the same component.
	/// </summary>
	private void UpdateUIShakes()
	{
		foreach (KeyValuePair<int, UIManager.ShakeInstance> keyValuePair in this.shakeInstances)
		{
			UIManager.ShakeInstance shakeInstance;
			keyValuePair.Deconstruct(out _, out shakeInstance);
			UIManager.ShakeInstance shakeInstance2 = shakeInstance;
			if (shakeInstance2.IsActive)
			{
				shakeInstance2.UpdateShake();
			}
		}
	}
	/// <summary>
	/// Returns zero when the element has no entry or its entry shakes text. Otherwise it returns
	/// the last offset, which remains after the shake ends; only its x is ever set.
	/// </summary>
	public Vector2 GetShakeValueForElement(RectTransform rectTransform)
	{
		Vector2 result = default(Vector2);
		UIManager.ShakeInstance shakeInstance;
		if (this.shakeInstances.TryGetValue(rectTransform.GetInstanceID(), out shakeInstance))
		{
			UIManager.ShakeInstanceRectTransform shakeInstanceRectTransform = shakeInstance as UIManager.ShakeInstanceRectTransform;
			if (shakeInstanceRectTransform != null)
			{
				result = shakeInstanceRectTransform.CurrentOffset;
			}
		}
		return result;
	}
	public bool IsShaking(Component component)
	{
		UIManager.ShakeInstance shakeInstance;
		return this.shakeInstances.TryGetValue(component.GetInstanceID(), out shakeInstance) && shakeInstance.IsActive;
	}
	/// <summary>
	/// Entries are keyed by the component's instance ID. A call while the element is still shaking
	/// is ignored, so intensity never rises mid-shake. The resting position is recaptured from
	/// anchoredPosition on each new shake.
	/// </summary>
	public void Shake(RectTransform rectTransform, float intensity = 1f)
	{
		UIManager.ShakeInstance shakeInstance;
		if (this.TryGetInactiveInstance(rectTransform, out shakeInstance))
		{
			if (shakeInstance == null)
			{
				shakeInstance = new UIManager.ShakeInstanceRectTransform();
				((UIManager.ShakeInstanceRectTransform)shakeInstance).Target = rectTransform;
				this.shakeInstances.Add(rectTransform.GetInstanceID(), shakeInstance);
			}
			((UIManager.ShakeInstanceRectTransform)shakeInstance).DefaultPosition = rectTransform.anchoredPosition;
			this.SharedStartShake(shakeInstance, GameDefines.instance.UIElementsShakeIntensity * intensity);
		}
	}
	/// <summary>
	/// The resting margin is captured only when the entry is first created. Every later shake
	/// offsets from that first margin and writes over any margin change made since.
	/// </summary>
	public void Shake(TextMeshProUGUI textMeshPro, float intensity = 1f)
	{
		UIManager.ShakeInstance shakeInstance;
		if (this.TryGetInactiveInstance(textMeshPro, out shakeInstance))
		{
			if (shakeInstance == null)
			{
				shakeInstance = new UIManager.ShakeInstanceTMP();
				((UIManager.ShakeInstanceTMP)shakeInstance).Target = textMeshPro;
				((UIManager.ShakeInstanceTMP)shakeInstance).DefaultMargin = textMeshPro.margin;
				this.shakeInstances.Add(textMeshPro.GetInstanceID(), shakeInstance);
			}
			this.SharedStartShake(shakeInstance, GameDefines.instance.textShakeIntensity * intensity);
		}
	}
	/// <summary>
	/// True when no entry exists, with shakeInstance left null, or when the entry exists but has
	/// finished. Callers create the entry when it is null.
	/// </summary>
	private bool TryGetInactiveInstance(Component component, out UIManager.ShakeInstance shakeInstance)
	{
		return !this.shakeInstances.TryGetValue(component.GetInstanceID(), out shakeInstance) || !shakeInstance.IsActive;
	}
	/// <summary>
	/// Duration and curve come from the shared error-shake settings. Intensity is the caller's
	/// scale times the base value GameDefines holds for that kind of shake.
	/// </summary>
	private void SharedStartShake(UIManager.ShakeInstance shakeInstance, float intensity)
	{
		shakeInstance.StartTime = Time.time;
		shakeInstance.Intensity = intensity;
		shakeInstance.Duration = GameDefines.instance.errorShakeDuration;
		shakeInstance.Curve = GameDefines.instance.errorShakeCurve;
		shakeInstance.IsActive = true;
	}
	private static UIManager _instance;
	public MouseCursorBuffer mouseCursor = new MouseCursorBuffer();
	[Space(10f)]
	private List<UIMenu> uiMenus = new List<UIMenu>();
	/// <summary>
	/// Indexed by each menu's menuType; may hold null slots.
	/// </summary>
	private List<CarouselMenu> carouselMenus = new List<CarouselMenu>();
	[SerializeField]
	private List<UIMenu> machineMenus = new List<UIMenu>();
	[Space(10f)]
	[SerializeField]
	private List<Canvas> nonMenuCanvases = new List<Canvas>();
	/// <summary>
	/// Open menus in the order they were opened or raised; OpenMenu appends or moves menus to the
	/// end.
	/// </summary>
	[NonSerialized]
	private readonly List<UIMenu> activeMenus = new List<UIMenu>();
	[NonSerialized]
	private readonly List<UIMenu> menuIterationList = new List<UIMenu>();
	/// <summary>
	/// Carousel menus waiting for Init to register them with carouselUI; entries are not removed
	/// afterwards.
	/// </summary>
	private List<CarouselMenu> tempCarouselMenus = new List<CarouselMenu>();
	[Space(10f)]
	public List<RectTransform> topLevelRects = new List<RectTransform>();
	public List<RectTransform> hudTopLevelRects = new List<RectTransform>();
	/// <summary>
	/// Scratch set for HandleMachineErase, cleared before and after each use.
	/// </summary>
	private HashSet<UIMenu> _cachedMenuList = new HashSet<UIMenu>();
	private HashSet<MonoBehaviour> _monoBehavioursToDisableWhenNoMenusOpen = new HashSet<MonoBehaviour>();
	[NonSerialized]
	[Space(10f)]
	public PauseMenu pauseMenu;
	[NonSerialized]
	public EditShortcutMenuUI editShortcutMenu;
	[NonSerialized]
	public CompassUI compassUI;
	[SerializeField]
	public WaypointManager waypointManager;
	[NonSerialized]
	public InspectorUI inspectorUI;
	[NonSerialized]
	public DialogueEntryPopupUI dialoguePopup;
	[NonSerialized]
	public QuestUI questUI;
	[NonSerialized]
	public SaveNotification saveNotification;
	[NonSerialized]
	public MoleUI moleUI;
	[NonSerialized]
	public WaypointManagementMenu waypointManagementMenu;
	[NonSerialized]
	public OmniseekerUI omniseekerUI;
	[NonSerialized]
	public DisconnectScreen disconnectScreen;
	[NonSerialized]
	public SystemLogUI systemLog;
	[NonSerialized]
	public PlayerInventoryUI playerInventoryUI;
	[NonSerialized]
	public RecipePickerUI recipePickerUI;
	public Image fadeOverlay;
	public TextMeshProUGUI fadeOverlayMessage;
	[NonSerialized]
	public ToolbarUI toolbarUI;
	[NonSerialized]
	public VariantsUI variantsUI;
	[NonSerialized]
	public MouseUICanvas cursorUI;
	[NonSerialized]
	public CarouselUI carouselUI;
	[SerializeField]
	private List<Canvas> canvasesToDisableWhenNoMenusOpen;
	[Header("HUD")]
	[SerializeField]
	private HUD _hud;
	private bool isFirstUpdatePostLoad = true;
	private UnityEvent UpdatePlayerInventoryEvent = new UnityEvent();
	private bool _assemblerMenuOpen;
	private bool _smelterMenuOpen;
	private bool _drillMenuOpen;
	private bool _sapTapMenuOpen;
	private bool _researchLabMenuOpen;
	private bool _researchMenuOpen;
	private bool _craftingMenuOpen;
	private bool _editShortcutMenuOpen;
	private InputHandler inputHandler;
	/// <summary>
	/// Holds anyMenuOpen as of the end of the previous LateUpdate.
	/// </summary>
	private bool wasAnyMenuOpen;
	private bool toggleObjectsOff;
	/// <summary>
	/// Shake entries keyed by the Unity instance ID of the shaken component; they are created
	/// lazily and never removed.
	/// </summary>
	private Dictionary<int, UIManager.ShakeInstance> shakeInstances = new Dictionary<int, UIManager.ShakeInstance>(64);
	/// <summary>
	/// Each frame, UpdateShake samples Curve at the normalised time since StartTime over Duration
	/// and scales it by Intensity. Subclasses apply the value to their target.
	/// </summary>
	private abstract class ShakeInstance
	{
		public float CurrentNormalisedTime
		{
			get
			{
				return WELVEREL_Utils.TimeElapsed(this.StartTime, this.Duration);
			}
		}
		/// <summary>
		/// The value is applied before the end check, so the frame on which normalised time reaches
		/// 1 still writes its offset, and the entry then goes inactive.
		/// </summary>
		public void UpdateShake()
		{
			float currentNormalisedTime = this.CurrentNormalisedTime;
			this.Shake(this.Curve.Evaluate(this.CurrentNormalisedTime) * this.Intensity);
			if (currentNormalisedTime >= 1f)
			{
				this.IsActive = false;
			}
		}
		public abstract void Shake(float value);
		public bool IsActive;
		public float Intensity = 1f;
		public float Duration = 1f;
		public float StartTime;
		public AnimationCurve Curve;
	}
	private class ShakeInstanceRectTransform : UIManager.ShakeInstance
	{
		public override void Shake(float value)
		{
			this.CurrentOffset.x = value;
			this.Target.anchoredPosition = this.DefaultPosition + this.CurrentOffset;
		}
		public RectTransform Target;
		public Vector2 DefaultPosition;
		public Vector2 CurrentOffset;
	}
	private class ShakeInstanceTMP : UIManager.ShakeInstance
	{
		/// <summary>
		/// TMP margins are left, top, right and bottom. Adding value to left and taking it from
		/// right shifts the text sideways by value without changing its width.
		/// </summary>
		public override void Shake(float value)
		{
			this.Target.margin = new Vector4(this.DefaultMargin.x + value, this.DefaultMargin.y, this.DefaultMargin.z - value, this.DefaultMargin.w);
		}
		public TextMeshProUGUI Target;
		public Vector4 DefaultMargin;
	}
}
