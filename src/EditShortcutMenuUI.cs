/*
 * Runs the shortcut editing menu: a tools panel and a buildings panel, only one shown at a time,
 * plus a row of toolbar slots that can take focus instead of the panels. A resource picked in a
 * panel arrives through ToggleToolbarFocus, which moves focus to the toolbar with that resource
 * pending in tryPlaceInfo; Submit then writes it into the cursor slot and hands focus back. On the
 * toolbar, Submit on a filled slot starts a move from tryMoveIndex and a second Submit swaps the
 * two slots. ProcessInput reads the stick and then the buttons, SoftRefresh redraws the HUD, and
 * RefreshToolbar previews any pending change before it is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditShortcutMenuUI : UIMenu
{
	[SerializeField] private EditShortcutToolsUI _toolsMenu;
	[SerializeField] private EditShortcutBuildingsUI _buildingsMenu;
	/// <summary>
	/// Title bar masks drop to 0.1 alpha for the panel without focus; the main masks are toggled
	/// with ToggleAlpha so only the shown panel's body is visible.
	/// </summary>
	[SerializeField] private CanvasGroup toolsTitleBarMask;
	[SerializeField] private CanvasGroup buildingsTitleBarMask;
	[SerializeField] private CanvasGroup toolsMainMask;
	[SerializeField] private CanvasGroup buildingsMainMask;

	[Header("Button Prompts")]
	[SerializeField] private ButtonPromptUI setShortcutPrompt;
	[SerializeField] private ButtonPromptUI swapShortcutPrompt;
	[SerializeField] private ButtonPromptUI moveShortcutPrompt;
	[SerializeField] private ButtonPromptUI eraseShortcutPrompt;
	[SerializeField] private ButtonPromptUI editShortcutBarPrompt;
	[SerializeField] private ButtonPromptUI shortcutMenuPrompt;
	[SerializeField] private ButtonPromptUI cancelPrompt;
	[SerializeField] private ButtonPromptUI exitMenuPrompt;

	[SerializeField] private List<ToolbarSlotUI> toolbarSlots;

	/// <summary>
	/// Stick repeat timing in seconds at full tilt: the first held step waits joystickLongWait and
	/// later steps joystickShortWait, each divided by the stick magnitude, so a half tilt waits
	/// twice as long. Below joystickThreshold magnitude the stick counts as released.
	/// </summary>
	float joystickLongWait = .3f;
	float joystickShortWait = .12f;
	float joystickThreshold = .30f;

	/// <summary>
	/// Which panel is shown; it keeps its value while the toolbar holds focus, so focus returns to
	/// the same panel.
	/// </summary>
	private bool toolsHasFocus = false;
	private bool toolbarHasFocus = false;
	/// <summary>
	/// Value of toolbarHasFocus when SoftRefresh last ran; toolbar buttons are handled only when
	/// both are true, so a press that has just moved focus onto the toolbar is not read again as a
	/// toolbar action before SoftRefresh runs.
	/// </summary>
	private bool toolbarHadFocus = false;

	private int selectedIndex = 0;
	
	/// <summary>
	/// Panel cursors saved by SwitchMenus when a panel loses focus and restored when it regains it
	/// with returnToLastCoord.
	/// </summary>
	Vector2Int lastBuildingCoords = Vector2Int.zero;
	Vector2Int lastToolCoords = Vector2Int.zero;

	/// <summary>
	/// Slot a move started from, or -1 with no move pending; a value from 0 to capacity minus 1
	/// means move mode.
	/// </summary>
	private int tryMoveIndex = -1;

	protected override void Start()
	{
		base.Start();

		UIManager.instance.editShortcutMenu = this;
	}

	/// <summary>
	/// Set when Cancel backs out of a pending place or move and cleared at the start of
	/// SoftRefresh, so it marks only a cancel handled since the last SoftRefresh.
	/// </summary>
	[NonSerialized] public bool hitCancelThisFrame = false;

	private float leftJoystickStartTime = 0f;
	private bool leftJoystickUseShortWait = false;
	private Direction_4Way lastLeftStickDirection = Direction_4Way.None;

	public EditShortcutToolsUI toolsMenu => _toolsMenu;
	public EditShortcutBuildingsUI buildingsMenu => _buildingsMenu;

	private int selectedToolbarCapacity => Player.instance.toolbar.toolbarCapacity;

	/// <summary>
	/// Resource waiting to be written into a slot, or null. Entering move mode also sets it, to the
	/// moved slot's resource.
	/// </summary>
	private ResourceInfo tryPlaceInfo = null;
	/// <summary>
	/// While a place or move is pending, Cancel backs out of it instead of closing the menu, and
	/// the HUD shows the cancel prompt in place of the exit prompt.
	/// </summary>
	public bool useCancelInsteadOfExit => (tryPlaceInfo != null || tryMoveIndex >= 0);
	public ResourceInfo selectedInfo
	{
		get
		{
			if (Player.instance != null)
			{
				return Player.instance.toolbar.GetResource(selectedIndex);
			}
			return null;
		}
	}

	/// <summary>
	/// Prompts follow three toolbar states: idle shows move, erase and shortcut menu; placing shows
	/// set; moving shows swap. With a panel focused only the edit bar prompt shows. Move and erase
	/// stay visible over an empty slot but drop to 0.1 alpha.
	/// </summary>
	private void UpdateHUD()
	{
		toolsTitleBarMask.alpha = toolsHasFocus ? 1f : .1f;
		buildingsTitleBarMask.alpha = !toolsHasFocus ? 1f : .1f;

		// SoftRefresh clears both panels' hasFocus while the toolbar has focus, so the tools panel
		// is the one updated then.
		if (buildingsMenu.hasFocus)
		{
			buildingsMenu.UpdateBuildingsMenu();
		}
		else
		{
			toolsMenu.UpdateToolsMenu();
		}

		setShortcutPrompt.gameObject.SetActive(toolbarHasFocus && tryPlaceInfo != null && tryMoveIndex < 0);
		swapShortcutPrompt.gameObject.SetActive(toolbarHasFocus && tryMoveIndex >= 0);
		moveShortcutPrompt.gameObject.SetActive(toolbarHasFocus && tryPlaceInfo == null && tryMoveIndex < 0);
		eraseShortcutPrompt.gameObject.SetActive(toolbarHasFocus && tryPlaceInfo == null && tryMoveIndex < 0);
		editShortcutBarPrompt.gameObject.SetActive(!toolbarHasFocus);
		shortcutMenuPrompt.gameObject.SetActive(toolbarHasFocus && tryPlaceInfo == null && tryMoveIndex < 0);

		cancelPrompt.gameObject.SetActive(useCancelInsteadOfExit);
		exitMenuPrompt.gameObject.SetActive(!useCancelInsteadOfExit);

		ResourceInfo tempInfo = selectedInfo;
		eraseShortcutPrompt.SetAlpha(tempInfo != null ? 1f : .1f);
		moveShortcutPrompt.SetAlpha(tempInfo != null ? 1f : .1f);
	}

	public void Open()
	{
		if (!isOpen)
		{
			Player.instance.audio.pauseMenuOpen.PlayRandomClip();
		}

		UIManager.instance.OpenMenu(this,false,true);
	}

	
	/// <summary>
	/// Starts on the tools panel when the player's selected toolbar entry is an equippable
	/// resource, else on buildings, with the cursor on the player's selected slot. Toolbar focus
	/// left on is toggled off and any pending place or move dropped before the panel focus flags
	/// are computed, since those flags depend on toolbarHasFocus.
	/// </summary>
	public override void OnOpen()
	{
		toolsHasFocus = Player.instance.toolbar.selectedEquippableResource != null;
		selectedIndex = Player.instance.toolbar.selectedIndex;

		if(toolbarHasFocus)
        {
			ToggleToolbarFocus();
		}

		tryMoveIndex = -1;
		tryPlaceInfo = null;

		_toolsMenu.hasFocus = toolsHasFocus && !toolbarHasFocus;
		_buildingsMenu.hasFocus = !toolsHasFocus && !toolbarHasFocus;
		
		_toolsMenu.Open();
		_buildingsMenu.Open();

		if (toolsHasFocus)
		{
			toolsMenu.gameObject.SetActive(true);
			buildingsMenu.gameObject.SetActive(false);
		}
		else
		{
			toolsMenu.gameObject.SetActive(false);
			buildingsMenu.gameObject.SetActive(true);
		}

		WELVEREL_Utils.ToggleAlpha(toolsMainMask, toolsHasFocus);
		WELVEREL_Utils.ToggleAlpha(buildingsMainMask, !toolsHasFocus);

		UpdateToolbarSelection();
		Refresh();

		base.OnOpen();
	}

	public void Close()
	{
		if (isOpen)
		{
			Player.instance.audio.pauseMenuClose.PlayRandomClip();
		}

		_toolsMenu.Close();
		_buildingsMenu.Close();

		// The slot last under the toolbar cursor becomes the player's toolbar selection once the
		// menu closes.
		Player.instance.toolbar.Select(selectedIndex);

		UIManager.instance.CloseMenu(this,true);
	}

	public override void OnClose(bool closeCarouselUI = true)
	{
		base.OnClose(closeCarouselUI);
	}
	public override void ProcessInput()
	{
		ProcessJoysticks();
		ProcessButtons();
	}

	private void ProcessButtons()
	{
		if (!isOpen) return;

		// Page left from buildings or page right from tools switches panels, so tools sits to the
		// left of buildings.
		if ((!toolsHasFocus && InputHandler.instance.UIPageLeft) || (toolsHasFocus && InputHandler.instance.UIPageRight))
		{
			SwitchMenus(true);
		}

		if (InputHandler.instance.OpenShortcutsMenu)
		{
			Close();
			return;
		}

		if (InputHandler.instance.UICancel && !useCancelInsteadOfExit)
		{
			Close();
			return;
		}

        // Submit acts as a three-way state machine on tryPlaceInfo and tryMoveIndex: idle,
        // placing, or moving.
        if (toolbarHasFocus && toolbarHadFocus)
        {
            if (InputHandler.instance.UISubmit)
            {
                // Idle: Submit on a filled slot enters move mode, with tryPlaceInfo set to its
                // resource and tryMoveIndex to the slot, e.g. cursor on filled slot 3 gives
                // tryMoveIndex 3. On an empty slot only the error sound plays.
                if (tryPlaceInfo == null && (tryMoveIndex < 0 || tryMoveIndex >= selectedToolbarCapacity))
                {
                    tryPlaceInfo = selectedInfo;

                    if (tryPlaceInfo != null)
                    {
                        tryMoveIndex = selectedIndex;
                        Player.instance.audio.pauseMenuConfirm.PlayRandomClip();
                    }
                    else
                    {
                        Player.instance.audio.error.PlayRandomClip();
                    }

                    UpdateToolbarSelection();
                    Refresh(false);
                }
                else if (tryPlaceInfo != null && (tryMoveIndex < 0 || tryMoveIndex >= selectedToolbarCapacity))
                {
                    Player.instance.toolbar.SetToolbarKey(selectedIndex, tryPlaceInfo);
                    Player.instance.toolbar.Refresh();
                    Player.instance.toolbar.RefreshToolbars();

                    tryPlaceInfo = null;

                    Player.instance.audio.setHotbarEntry.PlayRandomClip();

                    toolsMenu.ClearTempSelection();
                    buildingsMenu.ClearTempSelection();
                    tryMoveIndex = -1;
                    tryPlaceInfo = null;

                    ToggleToolbarFocus();

                    UpdateToolbarSelection();
                    Refresh(false);
                }
                else if(tryMoveIndex >= 0 && tryMoveIndex < selectedToolbarCapacity)
                {
                    ResourceInfo currentTemp = Player.instance.toolbar.GetResource(selectedIndex);

                    Player.instance.toolbar.SetToolbarKey(selectedIndex, Player.instance.toolbar.GetResource(tryMoveIndex));
                    Player.instance.toolbar.SetToolbarKey(tryMoveIndex, currentTemp);
                    Player.instance.toolbar.Refresh();
                    Player.instance.toolbar.RefreshToolbars();

                    tryMoveIndex = -1;
                    tryPlaceInfo = null;

                    Player.instance.audio.setHotbarEntry.PlayRandomClip();

                    UpdateToolbarSelection();
                    Refresh(false);
                }
            }

            // Erase clears the cursor slot only when idle; during a place or move it plays the
            // error sound.
            if (InputHandler.instance.UIShortcut1Pressed)
            {
                if (tryMoveIndex < 0 && tryPlaceInfo == null)
                {
                    Player.instance.toolbar.SetToolbarKey(selectedIndex, null);
                    Player.instance.audio.setHotbarEntry.PlayRandomClip();
                    Player.instance.toolbar.Refresh();
                    Player.instance.toolbar.RefreshToolbars();

                    UpdateToolbarSelection();
                    Refresh(false);
                }
                else
                {
                    Player.instance.audio.error.PlayRandomClip();
                }
            }

            if (InputHandler.instance.UICancel && useCancelInsteadOfExit)
            {
                // Cancel while placing drops the resource and returns focus to the shown panel;
                // cancel while moving drops the move but keeps toolbar focus.
                if (tryPlaceInfo != null && (tryMoveIndex < 0 || tryMoveIndex >= selectedToolbarCapacity))
                {
                    Player.instance.audio.cancelClearCraftingQueue.PlayRandomClip();

                    toolsMenu.ClearTempSelection();
                    buildingsMenu.ClearTempSelection();
                    tryMoveIndex = -1;
                    tryPlaceInfo = null;

                    ToggleToolbarFocus();

                    UpdateToolbarSelection();
                    RefreshToolbar();

                    hitCancelThisFrame = true;
                }
                else if(tryMoveIndex >= 0 && tryMoveIndex < selectedToolbarCapacity)
                {
                    tryMoveIndex = -1;
                    tryPlaceInfo = null;

                    Player.instance.audio.cancelClearCraftingQueue.PlayRandomClip();
                    UpdateToolbarSelection();
                    RefreshToolbar();

                    hitCancelThisFrame = true;
                }
            }

            // ToggleToolbarFocus also drops any pending place or move as it hands focus back.
            if (InputHandler.instance.AddToolbarShortcut)
            {
                ToggleToolbarFocus();

                return;
            }
        }
        else if(toolsHasFocus && !toolbarHasFocus)
        {
            toolsMenu.ProcessInput();
        }
        else if(!toolsHasFocus && !toolbarHasFocus)
        {
            buildingsMenu.ProcessInput();
        }
	}

    /// <summary>
    /// Only while the toolbar has focus; otherwise the repeat phase is reset. The dominant axis
    /// picks the direction, ties going horizontal, and only left and right move the cursor, though
    /// an up or down push still restarts the timer. A new direction steps at once; holding it steps
    /// after the long wait, then repeatedly after the short wait.
    /// </summary>
    private void ProcessJoysticks()
    {
        if (isOpen && toolbarHasFocus)
        {
            bool hadShortWait = leftJoystickUseShortWait;

            Direction_4Way currentDirection = Direction_4Way.None;
            if (InputHandler.instance.UIPrimaryAxes.magnitude > joystickThreshold)
			{   
				bool didMove = false;

                if(Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) > Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x))
                {
                    currentDirection = InputHandler.instance.UIPrimaryAxes.y > 0f ? Direction_4Way.Up : Direction_4Way.Down;
                }
                else if(Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x) >= Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y))
                {
                    currentDirection = InputHandler.instance.UIPrimaryAxes.x > 0f ? Direction_4Way.Right : Direction_4Way.Left;
                }

                if (currentDirection != Direction_4Way.None)
                {
                    if (currentDirection != lastLeftStickDirection)
                    {
                        didMove = true;
                        leftJoystickStartTime = Time.unscaledTime;
                        leftJoystickUseShortWait = false;
                    }
                    else
                    {
                        if (leftJoystickUseShortWait)
                        {
                            // The arithmetic treats totalTime as the fraction of the wait that has
                            // passed, and a step carries the overshoot into the new start. Example
                            // at full tilt: a 0.12 wait with 0.15 elapsed gives 1.25, the start
                            // moves to 0.03 seconds ago, and the next step comes 0.09 seconds
                            // later.
                            float totalTime = WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude);

                            if (totalTime >= 1f)
                            {
                                leftJoystickStartTime = Time.unscaledTime - ((totalTime - 1f) * joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude);
                                didMove = true;
                            }
                        }
                        else
                        {
                            float totalTime = WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, joystickLongWait / InputHandler.instance.UIPrimaryAxes.magnitude);

                            if (totalTime >= 1f)
                            {
                                leftJoystickStartTime = Time.unscaledTime;
                                leftJoystickUseShortWait = true;
                                didMove = true;
                            }
                        }
                    }
                }
                else
                {
                    leftJoystickUseShortWait = false;
                }


                int prevIndex = selectedIndex;

                if (didMove)
                {
                    if (currentDirection == Direction_4Way.Left)
                    {
                        selectedIndex--;
                    }
                    else if (currentDirection == Direction_4Way.Right)
                    {
                        selectedIndex++;
                    }
                }

                // Wraps around the ends, e.g. with capacity 10, -1 becomes 9 and 10 becomes 0.
                // Adding the capacity first keeps the result non-negative, since C# % takes the
                // sign of its left operand.
                selectedIndex = (selectedIndex + selectedToolbarCapacity) % selectedToolbarCapacity;

                UpdateToolbarSelection();

                if (tryMoveIndex >= 0 || tryPlaceInfo != null)
                {
                    RefreshToolbar();
                }

                if (prevIndex != selectedIndex)
                {
                    // hadShortWait was captured before this frame's update, so the step ending the
                    // long wait plays the slow tick and only later repeats play the fast one.
                    if (hadShortWait)
                    {
                        Player.instance.audio.cursorTickFast.PlayRandomClip();
                    }
                    else
                    {
                        Player.instance.audio.cursorTickSlow.PlayRandomClip();
                    }
                }
            }
            else
            {
                leftJoystickUseShortWait = false;
            }

            lastLeftStickDirection = currentDirection;
        }
        else
        {
            leftJoystickUseShortWait = false;
        }
	}

	/// <summary>
	/// Clamps the cursor, then sets highlights per state. Idle: only the cursor slot is
	/// highlighted, and only with toolbar focus. Placing: the cursor slot gets Unhighlight(true).
	/// Moving: the source slot is highlighted, passing whether the cursor is on it, and the cursor
	/// slot gets Unhighlight(true). Other slots get Unhighlight(false).
	/// </summary>
	void UpdateToolbarSelection()
	{
		selectedIndex = Mathf.Clamp(selectedIndex, 0, selectedToolbarCapacity - 1);

		for (int i = 0; i < toolbarSlots.Count; ++i)
		{
			if (tryPlaceInfo == null && (tryMoveIndex < 0 || tryMoveIndex >= selectedToolbarCapacity))
			{
				if (i == selectedIndex && toolbarHasFocus)
				{
					toolbarSlots[i].Highlight(false);
				}
				else
				{
					toolbarSlots[i].Unhighlight(false);
				}
			}
			else if (tryPlaceInfo != null && (tryMoveIndex < 0 || tryMoveIndex >= selectedToolbarCapacity))
			{
				if (i == selectedIndex && toolbarHasFocus)
				{
					toolbarSlots[i].Unhighlight(true);
				}
				else
				{
					toolbarSlots[i].Unhighlight(false);
				}
			}
			else if(tryMoveIndex >= 0 && tryMoveIndex < selectedToolbarCapacity)
			{
				if (i == tryMoveIndex && toolbarHasFocus)
				{
					toolbarSlots[i].Highlight(i == selectedIndex);
				}
				else if (i == selectedIndex && toolbarHasFocus)
				{
					toolbarSlots[i].Unhighlight(true);
				}
				else
				{
					toolbarSlots[i].Unhighlight(false);
				}
			}
			else
			{
				Debug.LogError("Move Index not cleaned up!");
			}
		}
	}

	/// <summary>
	/// A pending place is cancelled by clearing both panels' marks and toggling toolbar focus. The
	/// panel losing focus has its cursor saved; the gaining panel returns to its saved cursor with
	/// returnToLastCoord, else to (0, 0).
	/// </summary>
	public void SwitchMenus(bool returnToLastCoord = false)
	{
		toolsHasFocus = !toolsHasFocus;

		// These use toolbarHasFocus from before the toggle below; SoftRefresh recomputes them.
		_toolsMenu.hasFocus = isOpen && toolsHasFocus && !toolbarHasFocus;
		_buildingsMenu.hasFocus = isOpen && !toolsHasFocus && !toolbarHasFocus;

        if(tryPlaceInfo != null && tryMoveIndex < 0)
        {
			buildingsMenu.ClearTempSelection();
			toolsMenu.ClearTempSelection();

            ToggleToolbarFocus();
		}

		Player.instance.audio.menuFocusChange.PlayRandomClip();

		if (toolsHasFocus)
		{
			lastBuildingCoords = _buildingsMenu.selectedCoords;

			if (!returnToLastCoord)
				_toolsMenu.SetCoords(Vector2Int.zero);
			else
				_toolsMenu.SetCoords(lastToolCoords);

			toolsMenu.gameObject.SetActive(true);
			buildingsMenu.gameObject.SetActive(false);
		}
		else
		{
			lastToolCoords = _toolsMenu.selectedCoords;

			if (!returnToLastCoord)
				_buildingsMenu.SetCoords(Vector2Int.zero);
			else
				_buildingsMenu.SetCoords(lastBuildingCoords);

			toolsMenu.gameObject.SetActive(false);
			buildingsMenu.gameObject.SetActive(true);
		}

		WELVEREL_Utils.ToggleAlpha(toolsMainMask, toolsHasFocus);
		WELVEREL_Utils.ToggleAlpha(buildingsMainMask, !toolsHasFocus);

		UpdateToolbarSelection();
		Refresh();
	}

	/// <summary>
	/// When leaving the toolbar with a place pending, the resource is dropped; otherwise targetInfo
	/// becomes the pending resource and, when not null, the cursor jumps to GetFirstNullIndex. Any
	/// move is cleared either way.
	/// </summary>
	public void ToggleToolbarFocus(ResourceInfo targetInfo = null)
	{
		if(tryPlaceInfo != null && toolbarHasFocus)
        {
			tryPlaceInfo = null;
        }
        else
        {
			if (targetInfo != null)
            {
				selectedIndex = Player.instance.toolbar.GetFirstNullIndex();
			}

			tryPlaceInfo = targetInfo;
		}

		tryMoveIndex = -1;

		toolbarHasFocus = !toolbarHasFocus;

		UpdateToolbarSelection();
		RefreshToolbar();
	}

	public void Refresh(bool hardRefresh = false)
	{
		if (!isOpen)
		{
			return;
		}

		_toolsMenu.Refresh(hardRefresh);
		_buildingsMenu.Refresh(hardRefresh);

		setShortcutPrompt.UpdatePrompt();
		swapShortcutPrompt.UpdatePrompt();
		moveShortcutPrompt.UpdatePrompt();
		eraseShortcutPrompt.UpdatePrompt();
		editShortcutBarPrompt.UpdatePrompt();
		shortcutMenuPrompt.UpdatePrompt();
		cancelPrompt.UpdatePrompt();
		exitMenuPrompt.UpdatePrompt();

		RefreshToolbar();

	}

	/// <summary>
	/// Moving: the source slot shows the cursor slot's resource and the cursor slot shows the
	/// source's, e.g. source 2 with A and cursor 5 with B draws B in 2 and A in 5. Placing: the
	/// cursor slot shows the pending resource and the slot GetInfoSetIndex returns for it is drawn
	/// empty.
	/// </summary>
	private void RefreshToolbar()
	{
		int tempInfoIndex = Player.instance.toolbar.GetInfoSetIndex(tryPlaceInfo);

		for (int i = 0; i < toolbarSlots.Count; ++i)
		{
			if (i < toolbarSlots.Count)
			{
				toolbarSlots[i].gameObject.SetActive(true);

				if (tryMoveIndex == i)
				{
					toolbarSlots[i].Set(Player.instance.toolbar.GetResource(selectedIndex), i);
				}
				else if (selectedIndex == i && tryMoveIndex >= 0 && tryMoveIndex < toolbarSlots.Count)
				{
					toolbarSlots[i].Set(Player.instance.toolbar.GetResource(tryMoveIndex), i);
				}
				else if (selectedIndex == i && tryPlaceInfo != null && tryMoveIndex < 0)
				{
					toolbarSlots[i].Set(tryPlaceInfo, i);
				}
				else if (i == tempInfoIndex)
				{
					toolbarSlots[i].Set(null, i);
				}
				else
				{
					toolbarSlots[i].Set(Player.instance.toolbar.GetResource(i), i);
				}
			}
			else
			{
				toolbarSlots[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Clears hitCancelThisFrame, recomputes panel focus from the toolbar state, redraws the HUD,
	/// and records toolbarHadFocus last so later button handling compares against this state.
	/// </summary>
	public override void SoftRefresh()
	{
		hitCancelThisFrame = false;

		_toolsMenu.hasFocus = isOpen && toolsHasFocus && !toolbarHasFocus;
		_buildingsMenu.hasFocus = isOpen && !toolsHasFocus && !toolbarHasFocus;

		UpdateHUD();

		toolbarHadFocus = toolbarHasFocus;
	}
}
