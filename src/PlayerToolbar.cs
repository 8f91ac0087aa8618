/*
 * Manages the player's rows of hotbar slots that hold buildable or equippable resources. Two rows
 * are shown at once, a primary and a secondary, and one of them is active for slot selection. Each
 * LateUpdate reads scroll, hotbar-key and controller input and moves the selection or the shown
 * rows. It then fires select, deselect and per-frame calls on equippable items and rebuilds the
 * HUD prompts. Slot contents live in two parallel nested lists, items and variation indices, and
 * most item writes go through SetToolbarKey, which keeps the ToolbarUI, equipment flags and cursor
 * in step. Init allocates the rows and sets hasInit, and SaveToolbarData, IsDifferent and
 * LoadToolbarData convert this state to and from the save format.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerToolbar : MonoBehaviour
{
	/// <summary>
	/// The usable row count is the smaller of the allocated rows and the game state's row limit; 10
	/// allocated with a limit of 4 gives 4. Rows past it stay in the lists, but the range checks
	/// here reject them.
	/// </summary>
	public int numToolbars
	{
		get
		{
			return Mathf.Min(this._numToolbars, GameState.instance.numToolbarRows);
		}
	}

	public int toolbarCapacity
	{
		get
		{
			return this._toolbarCapacity;
		}
	}

	/// <summary>
	/// Returns the stored row list itself, so changes made by the caller alter the toolbar. An
	/// out-of-range row gives a fresh empty list.
	/// </summary>
	public List<ResourceInfo> currentEquippedInfos(int index)
	{
		if (index < 0 || index >= this.numToolbars)
		{
			return new List<ResourceInfo>();
		}
		return this.toolbars[index];
	}

	/// <summary>
	/// Works like currentEquippedInfos, but for the parallel variation list; entry j pairs with
	/// slot j of the item row.
	/// </summary>
	public List<int> CurrentEquippedInfoVariations(int index)
	{
		if (index < 0 || index >= this.numToolbars)
		{
			return new List<int>();
		}
		return this.toolbarVariationAssignments[index];
	}

	public int selectedToolbar
	{
		get
		{
			return this._selectedToolbar;
		}
		// Out-of-range values are ignored silently. Code inside this class writes _selectedToolbar
		// directly and so skips this check.
		set
		{
			if (value >= 0 && value < this.numToolbars)
			{
				this._selectedToolbar = value;
			}
		}
	}

	public int secondaryToolbar
	{
		get
		{
			return this._secondaryToolbar;
		}
		set
		{
			if (value >= 0 && value < this.numToolbars)
			{
				this._secondaryToolbar = value;
			}
		}
	}

	/// <summary>
	/// The active row is the one that slot selection and single-slot edits act on: the primary row
	/// when primaryToolbarSelected is true, otherwise the secondary row.
	/// </summary>
	public int activeToolbarIndex
	{
		get
		{
			if (!this.primaryToolbarSelected)
			{
				return this.secondaryToolbar;
			}
			return this.selectedToolbar;
		}
	}

	public bool primaryToolbarSelected
	{
		get
		{
			return this._primaryToolbarSelected;
		}
	}

	public bool primaryLocked
	{
		get
		{
			return this._primaryLocked;
		}
	}

	public bool secondaryLocked
	{
		get
		{
			return this._secondaryLocked;
		}
	}

	public int selectedIndex
	{
		get
		{
			return this._selectedIndex;
		}
	}

	public bool hotbarEditMode
	{
		get
		{
			return this._hotbarEditMode;
		}
	}

	/// <summary>
	/// Outside hotbar edit mode this reports null even when _buffer still holds an item. CancelDrag
	/// reads _buffer directly.
	/// </summary>
	public ResourceInfo buffer
	{
		get
		{
			if (!this.hotbarEditMode)
			{
				return null;
			}
			return this._buffer;
		}
	}

	/// <summary>
	/// Returns null before Init, while the toolbar is hidden, or for an out-of-range slot or row,
	/// which also logs an error. A temporary building held by the inventory page takes precedence
	/// over the slot's item.
	/// </summary>
	public ResourceInfo selectedInfo
	{
		get
		{
			if (!this.hasInit)
			{
				return null;
			}
			if (this.IsToolbarHidden)
			{
				return null;
			}
			if (this.selectedIndex < 0 || this.selectedIndex >= this.toolbarCapacity || this.activeToolbarIndex < 0 || this.activeToolbarIndex >= this.numToolbars)
			{
				Debug.LogErrorFormat("Invalid toolbar call index: toolbar {0}, index {1}", new object[]
				{
					this.activeToolbarIndex,
					this.selectedIndex
				});
				return null;
			}
			InventoryPageUI inventoryPage = UIManager.instance.inventoryCraftingMenu.inventoryPage;
			if (inventoryPage.tempSelectedBuilding)
			{
				return inventoryPage.tempSelectedBuilding;
			}
			return this.toolbars[this.activeToolbarIndex][this.selectedIndex];
		}
	}

	/// <summary>
	/// Uses the same guards as selectedInfo. A temporary building reports variation 0 rather than
	/// the slot's stored value.
	/// </summary>
	public int selectedInfoVariation
	{
		get
		{
			if (!this.hasInit)
			{
				return 0;
			}
			if (this.IsToolbarHidden)
			{
				return 0;
			}
			if (this.selectedIndex < 0 || this.selectedIndex >= this.toolbarCapacity || this.activeToolbarIndex < 0 || this.activeToolbarIndex >= this.numToolbars)
			{
				Debug.LogErrorFormat("Invalid toolbar call index: toolbar {0}, index {1}", new object[]
				{
					this.activeToolbarIndex,
					this.selectedIndex
				});
				return 0;
			}
			if (UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding)
			{
				return 0;
			}
			return this.toolbarVariationAssignments[this.activeToolbarIndex][this.selectedIndex];
		}
	}

	/// <summary>
	/// Reads selectedInfo, so it inherits that property's null cases and the temporary-building
	/// override. The flag is checked before the cast.
	/// </summary>
	public EquippableResourceInfo selectedEquippableResource
	{
		get
		{
			EquippableResourceInfo result = null;
			if (this.selectedInfo != null && this.selectedInfo.equippable)
			{
				result = (this.selectedInfo as EquippableResourceInfo);
			}
			return result;
		}
	}

	public BuilderInfo selectedBuildableInfo
	{
		get
		{
			BuilderInfo result = null;
			if (this.selectedInfo != null && this.selectedInfo.buildable)
			{
				result = (this.selectedInfo as BuilderInfo);
			}
			return result;
		}
	}

	public bool validBuildableSelected
	{
		get
		{
			return this.selectedInfo != null && this.selectedInfo.buildable;
		}
	}

	public ResourceInfo hoveredResource
	{
		get
		{
			return this._hoveredResource;
		}
	}

	/// <summary>
	/// Only resources flagged buildable or equippable belong on the toolbar. SetToolbarKey applies
	/// the same test and turns anything else into an empty slot.
	/// </summary>
	public bool ToolbarFilter(ResourceInfo info)
	{
		return info.buildable || info.equippable;
	}

	private void LateUpdate()
	{
		if (!this.hasInit)
		{
			return;
		}
		// The slot index is captured before input handling, so a change made by ProcessInput this
		// frame triggers Refresh.
		int num = this.selectedIndex;
		this.ProcessInput();
		if (num != this.selectedIndex || this.needsRefresh)
		{
			this.Refresh();
		}
		// Runs every frame, so select and deselect callbacks fire on the same frame the resolved
		// item changes.
		this.RefreshSelectedInfo();
		// Every equippable item in the active row gets OnUpdate each frame, with true only for the
		// selected slot, so unselected tools still tick.
		for (int i = 0; i < this.toolbarCapacity; i++)
		{
			if (this.toolbars[this.activeToolbarIndex][i] != null && this.toolbars[this.activeToolbarIndex][i].equippable)
			{
				EquippableResourceInfo equippableResourceInfo = this.toolbars[this.activeToolbarIndex][i] as EquippableResourceInfo;
				bool flag = i == this.selectedIndex;
				equippableResourceInfo.OnUpdate(flag);
			}
		}
		this.UpdateHUD();
	}

	public void Init()
	{
		// Without a ToolbarUI from the UI manager, Init returns early and hasInit stays false,
		// which leaves LateUpdate inert.
		if (UIManager.instance != null)
		{
			this.ui = UIManager.instance.toolbarUI;
		}
		if (this.ui == null)
		{
			return;
		}
		// Allocates _numToolbars rows of toolbarCapacity empty slots each (10 by 10 with the
		// defaults), each with variation 0.
		for (int i = 0; i < this._numToolbars; i++)
		{
			this.toolbars.Add(new List<ResourceInfo>());
			this.toolbarVariationAssignments.Add(new List<int>());
			for (int j = 0; j < this.toolbarCapacity; j++)
			{
				this.toolbars[i].Add(null);
				this.toolbarVariationAssignments[i].Add(0);
			}
		}
		this.ui.Init();
		this.RefreshToolbars();
		// Set last, so that LateUpdate and selectedInfo only run after the rows and UI exist.
		this.hasInit = true;
	}

	private void RefreshSelectedInfo()
	{
		bool flag = this.selectedBuildableInfo != null;
		bool flag2 = this.selectedEquippableResource != null;
		// Compares the resolved item with prevSelectedInfo from the last call. A newly resolved
		// equippable gets OnSelect, and the equippable it replaced gets OnDeselect.
		if (this.selectedInfo != null && this.selectedInfo.equippable && this.prevSelectedInfo != this.selectedInfo)
		{
			(this.selectedInfo as EquippableResourceInfo).OnSelect();
		}
		if (this.prevSelectedInfo != null && this.prevSelectedInfo.equippable && this.prevSelectedInfo != this.selectedInfo)
		{
			(this.prevSelectedInfo as EquippableResourceInfo).OnDeselect();
		}
		// Clears the temporary building when the selection no longer resolves to a buildable but
		// did on the previous call. This happens, for example, once the toolbar is hidden and
		// selectedInfo turns null.
		if (UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding && !flag && this.wasBuildMode)
		{
			UIManager.instance.inventoryCraftingMenu.inventoryPage.ClearTempSelectedBuilding();
		}
		// The snapshots are taken after the callbacks, so the next call compares against this
		// result.
		this.prevSelectedInfo = this.selectedInfo;
		this.wasToolMode = (this.selectedEquippableResource != null);
		this.wasBuildMode = (this.selectedBuildableInfo != null);
	}

	private void UpdateHUD()
	{
		// Every prompt listed here is hidden first, and the branches below switch on only those
		// that fit the current state, so none of them lingers from an earlier frame.
		UIManager.instance.hud.SetButtonSetVisible("RS_Press_Set Hotkey", false);
		UIManager.instance.hud.SetButtonSetVisible("Construction Mode", false);
		UIManager.instance.hud.SetButtonSetVisible("Construction Mode_Erase", false);
		UIManager.instance.hud.SetButtonSetVisible("Construction Mode_MassErase", false);
		UIManager.instance.hud.SetButtonSetVisible("Right Trigger_Use", false);
		UIManager.instance.hud.SetButtonSetVisible("Right Trigger_Turn On", false);
		UIManager.instance.hud.SetButtonSetVisible("Right Trigger_Turn Off", false);
		UIManager.instance.hud.SetButtonSetVisible("Rotate", false);
		UIManager.instance.hud.SetButtonSetVisible("Variations", false);
		UIManager.instance.hud.SetButtonSetVisible("Switch MOLE Modes", false);
		UIManager.instance.hud.SetButtonSetVisible("Unhide", false);
		UIManager.instance.hud.SetButtonSetVisible("Hide", false);
		UIManager.instance.hud.SetButtonSetVisible("Replace", false);
		UIManager.instance.hud.SetButtonSetVisible("Replace - Active", false);
		// Deconstruction mode shows only the erase prompts. The mass-erase prompt also needs a
		// positive massEraseSize.
		bool flag = Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction;
		if (flag)
		{
			UIManager.instance.hud.SetButtonSetVisible("Construction Mode_Erase", true);
			UIManager.instance.hud.SetButtonSetVisible("Construction Mode_MassErase", GameState.instance.massEraseSize > 0);
		}
		else
		{
			// Equippable items show the power and use prompts according to their flags. The MOLE
			// and replace prompts also depend on the state of their UI or tool instance.
			if (this.selectedInfo != null)
			{
				if (this.selectedInfo.equippable)
				{
					EquippableResourceInfo equippableResourceInfo = this.selectedInfo as EquippableResourceInfo;
					if (equippableResourceInfo.powered)
					{
						UIManager.instance.hud.SetButtonSetVisible("Right Trigger_Turn On", true);
						UIManager.instance.hud.SetButtonSetVisible("Right Trigger_Turn Off", true);
					}
					if (equippableResourceInfo.usable)
					{
						UIManager.instance.hud.SetButtonSetVisible("Right Trigger_Use", true);
					}
					if (equippableResourceInfo is TerrainManipulatorInfo && UIManager.instance.moleUI.WorthOpening())
					{
						UIManager.instance.hud.SetButtonSetVisible("Switch MOLE Modes", true);
					}
					if (equippableResourceInfo is ReplaceToolInfo && ReplaceTool.IsSelected)
					{
						ReplaceTool replaceTool = ReplaceTool.SelectedInstance;
						UIManager.instance.hud.SetButtonSetVisible("Replace", replaceTool.ShowButtonPrompts);
						UIManager.instance.hud.SetButtonSetVisible("Replace - Active", replaceTool.IsHoldActive);
					}
				}
				else if ((this.selectedInfo.buildable && !Player.instance.interaction.usingTakeResourcesBox && ((this.selectedIndex >= 0 && this.selectedIndex < this.toolbarCapacity) || UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding != null)) && Player.instance.inventory.HasResources(this.selectedInfo, 1))
				{
					// Reaching here needs a buildable selection, no take-resources box in use, a
					// valid slot or a temporary building, and at least one of the resource in the
					// inventory. The rotate and variation prompts then follow the current
					// builder's flags.
					UIManager.instance.hud.SetButtonSetVisible("Construction Mode", true);
					ProceduralBuilder currentBuilder = Player.instance.builder.CurrentBuilder;
					if (this.selectedInfo is BuilderInfo && currentBuilder != null)
					{
						if (currentBuilder.showRotatePrompt)
						{
							UIManager.instance.hud.SetButtonSetVisible("Rotate", true);
						}
						if (currentBuilder.showSwapVariationsPrompts)
						{
							UIManager.instance.hud.SetButtonSetVisible("Variations", true);
						}
					}
				}
			}
			else if (this.IsToolbarHidden && !Player.instance.builder.UsingEraserBox && !Player.instance.interaction.usingTakeResourcesBox && !Player.instance.builder.IsEyeDropping && !Player.instance.builder.IsEyedropperHidden)
			{
				// When nothing resolves because the toolbar is hidden, Unhide is offered unless an
				// eraser box, take-resources box or eyedropper is active.
				UIManager.instance.hud.SetButtonSetVisible("Unhide", true);
			}
			// Hide is decided apart from the branch above. It is shown when the toolbar is
			// visible, no box, frequency selection or hidden eyedropper is active, and the builder
			// allows hiding.
			if (!this.IsToolbarHidden && !Player.instance.builder.UsingEraserBox && !Player.instance.interaction.usingTakeResourcesBox && !UIManager.instance.omniseekerUI.frequencySelectMode && !Player.instance.builder.IsEyedropperHidden && Player.instance.builder.CanHideBuilder)
			{
				UIManager.instance.hud.SetButtonSetVisible("Hide", true);
			}
			// While the toolbar is hidden and eyedropping, the construction prompts follow the
			// eyedropped builder, again only if the player holds at least one of it.
			if (this.IsToolbarHidden && Player.instance.builder.IsEyeDropping && Player.instance.inventory.HasResources(Player.instance.builder.CurrentEyeDropContent.BuilderInfo, 1))
			{
				UIManager.instance.hud.SetButtonSetVisible("Construction Mode", true);
				if (Player.instance.builder.HasBuilder)
				{
					if (Player.instance.builder.CurrentBuilder.showRotatePrompt)
					{
						UIManager.instance.hud.SetButtonSetVisible("Rotate", true);
					}
					if (Player.instance.builder.CurrentBuilder.showSwapVariationsPrompts)
					{
						UIManager.instance.hud.SetButtonSetVisible("Variations", true);
					}
				}
			}
			if (Player.instance.builder.HasBuilder)
			{
				// The current builder can add its own prompts after the standard ones.
				Player.instance.builder.CurrentBuilder.ShowCustomHudPrompts();
			}
		}
		// Called last, so the button mapping reflects every change made above.
		UIManager.instance.hud.RefreshButtonMappingVisibility();
	}

	public void RefreshToolbars()
	{
		// RefreshSelectedInfo runs while the hidden flag still has its old value. The toolbar is
		// then revealed, both shown rows are pushed to the UI (true marks the primary row), and
		// the current slot is re-applied through Select.
		this.RefreshSelectedInfo();
		this.IsToolbarHidden = false;
		this.ui.SetBar(this.toolbars[this.selectedToolbar], this.toolbarVariationAssignments[this.selectedToolbar], this.selectedToolbar, true);
		this.ui.SetBar(this.toolbars[this.secondaryToolbar], this.toolbarVariationAssignments[this.secondaryToolbar], this.secondaryToolbar, false);
		this.Select(this.selectedIndex, false, -1);
	}

	public bool IsToolbarHidden { get; private set; }

	private void ProcessInput()
	{
		// Input is ignored during frequency selection, while player input is blocked, and while
		// the variants UI or the replace tool blocks scrolling.
		if (UIManager.instance.omniseekerUI.frequencySelectMode)
		{
			return;
		}
		if (InputHandler.instance.playerInputBlocked)
		{
			return;
		}
		if (!this.CanScrollToolbar())
		{
			return;
		}
		// The keyboard and mouse branch runs when no menu is open, or when edit mode came from the
		// crafting menu and the pointer is over the toolbar. Otherwise only the controller branch
		// below applies.
		if (!UIManager.instance.anyMenuOpen || (this._fromCraftingMenu && UIManager.instance.inventoryCraftingMenu.isOpen && UIManager.instance.inventoryCraftingMenu.isOverToolbar))
		{
			this.ProcessToolbarMovement();
			// Scrolling forward gives -1 and backward gives +1; both at once cancel to 0.
			int num = (InputHandler.instance.MouseScrollForward ? -1 : 0) + (InputHandler.instance.MouseScrollBackwards ? 1 : 0);
			if (num != 0)
			{
				// A scroll while the toolbar is hidden only reveals it and stamps _timePutAway, so
				// the scroll that revealed the toolbar does not also move the selection.
				if (this.IsToolbarHidden)
				{
					if (Player.instance.builder.IsEyeDropping)
					{
						Player.instance.builder.EnterTemporaryHiddenEyedropMode();
					}
					this._timePutAway = Time.unscaledTime;
					this.TogglePutAway();
				}
				else if (Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
				{
					this._timePutAway = Time.unscaledTime;
					Player.instance.builder.ExitEraseMode();
				}
				else if (Time.unscaledTime - this._timePutAway > 0.15f)
				{
					// The condition above ignores scroll ticks within 0.15 s of revealing the
					// toolbar or leaving erase mode.
					if (InputHandler.instance.ChangeBottomToolbar)
					{
						if (!this.primaryLocked)
						{
							// Cycles the primary row with wrap-around and steps past the secondary
							// row. With 10 rows, primary 0, secondary 9 and num -1, (0-1+10)%10 =
							// 9 equals the secondary, so a second step gives 8.
							this._selectedToolbar = (this.selectedToolbar + num + this.numToolbars) % this.numToolbars;
							if (this.selectedToolbar == this.secondaryToolbar)
							{
								this._selectedToolbar = (this.selectedToolbar + num + this.numToolbars) % this.numToolbars;
							}
							this.ui.UpdateSelection(false);
							this.RefreshToolbars();
						}
					}
					else if (InputHandler.instance.ChangeTopToolbar)
					{
						if (!this.secondaryLocked)
						{
							// Same cycling for the secondary row, stepping past the primary row.
							this._secondaryToolbar = (this.secondaryToolbar + num + this.numToolbars) % this.numToolbars;
							if (this.secondaryToolbar == this.selectedToolbar)
							{
								this._secondaryToolbar = (this.secondaryToolbar + num + this.numToolbars) % this.numToolbars;
							}
							this.ui.UpdateSelection(false);
							this.RefreshToolbars();
						}
					}
					else
					{
						// Moving past either end of the row switches focus between the primary and
						// secondary rows and wraps the slot. With capacity 10, slot 9 plus 1 gives
						// (10+10)%10 = 0 on the other row, and slot 0 minus 1 gives 9.
						int num2 = this.selectedIndex + num;
						if (num2 < 0 || num2 >= this.toolbarCapacity)
						{
							this._primaryToolbarSelected = !this.primaryToolbarSelected;
							num2 = (num2 + this.toolbarCapacity) % this.toolbarCapacity;
						}
						this.SelectHotBarSlot(num2);
					}
				}
			}
			// While a row-change modifier is held, number keys pick a row directly; the index is
			// clamped to the last usable row.
			if (InputHandler.instance.ChangeBottomToolbar || InputHandler.instance.ChangeTopToolbar)
			{
				bool changeBottomToolbar = InputHandler.instance.ChangeBottomToolbar;
				int num3 = changeBottomToolbar ? this.selectedToolbar : this.secondaryToolbar;
				for (int i = 0; i < 10; i++)
				{
					if (InputHandler.instance.IsHotbarPressed(i, true))
					{
						if (changeBottomToolbar)
						{
							this.selectedToolbar = Mathf.Clamp(i, 0, this.numToolbars - 1);
						}
						else
						{
							this.secondaryToolbar = Mathf.Clamp(i, 0, this.numToolbars - 1);
						}
						// If the pick equals the other shown row, that row takes the old value
						// num3, so the two rows swap instead of showing the same row twice.
						if (this.selectedToolbar == this.secondaryToolbar)
						{
							if (changeBottomToolbar)
							{
								this._secondaryToolbar = num3;
							}
							else
							{
								this._selectedToolbar = num3;
							}
						}
						this.ui.UpdateSelection(false);
						this.RefreshToolbars();
						break;
					}
				}
			}
			else
			{
				// Without a modifier, each of the 10 hotbar keys is tested for the primary row (k
				// = 0) and then for the secondary row (k = 1).
				for (int j = 0; j < 10; j++)
				{
					for (int k = 0; k < 2; k++)
					{
						bool flag = k == 0;
						if (InputHandler.instance.IsHotbarPressed(j, flag))
						{
							// While a visible eyedropper is active, a hotbar key hides it
							// temporarily and selects the slot.
							if (Player.instance.builder.IsEyeDropping && !Player.instance.builder.IsEyedropperHidden)
							{
								Player.instance.builder.EnterTemporaryHiddenEyedropMode();
								this._primaryToolbarSelected = flag;
								this.SelectHotBarSlot(j);
								break;
							}
							// Pressing the key of the slot that is already selected on the same
							// row exits erase mode if it is active, and otherwise hides or reveals
							// the toolbar.
							if (this._primaryToolbarSelected == flag && this._selectedIndex == j)
							{
								if (Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
								{
									Player.instance.builder.ExitEraseMode();
								}
								else
								{
									this.TogglePutAway();
								}
							}
							else
							{
								this._primaryToolbarSelected = flag;
								this.SelectHotBarSlot(j);
							}
							break;
						}
					}
				}
			}
		}
		else if (FlowManager.instance.useController)
		{
			// In hotbar edit mode, the inputs below edit the active row. Outside edit mode, only
			// the edit-mode toggle is read.
			if (this.hotbarEditMode)
			{
				if (InputHandler.instance.ExitHotbarEdit)
				{
					this.ToggleHotbarMode(false, this._fromCraftingMenu);
					return;
				}
				if (InputHandler.instance.ClearHotbarUp)
				{
					// A release clears the selected slot unless a long press has just cleared the
					// whole row; clearedRow swallows that one release.
					if (this.clearedRow)
					{
						this.clearedRow = false;
					}
					else
					{
						this.SetToolbarKey(this.selectedIndex, null, true);
					}
				}
				else if (InputHandler.instance.ClearHotbarLongDown)
				{
					this.clearedRow = true;
					// Clearing a whole row is refused with an error sound when the active row is
					// locked.
					if ((this.primaryToolbarSelected && !this.primaryLocked) || (!this.primaryToolbarSelected && !this.secondaryLocked))
					{
						this.ClearRow(this.primaryToolbarSelected);
					}
					else
					{
						Player.instance.audio.error.PlayRandomClip(true);
					}
				}
				if (InputHandler.instance.SwapBuffer)
				{
					// toggledLock swallows the next SwapBuffer signal after a lock toggle, in the
					// same way clearedRow does for clearing.
					if (this.toggledLock)
					{
						this.toggledLock = false;
					}
					else
					{
						// Exchanges the selected item with the buffer: the slot's item goes into
						// the buffer, and the previous buffer content is written into the slot.
						ResourceInfo info = this.SwapBuffer(this.selectedInfo, -1, -1);
						this.SetToolbarKey(this.selectedIndex, info, true);
					}
				}
				else if (InputHandler.instance.ToggleHotbarLock)
				{
					this.toggledLock = true;
					if (this.primaryToolbarSelected)
					{
						this.ToggleToolbarLock(true);
						// When the toggle leaves neither row locked, the secondary row is placed
						// directly after the primary; primary 9 of 10 rows gives (9+1)%10 = 0.
						if (!this.primaryLocked && !this.secondaryLocked)
						{
							this._secondaryToolbar = (this.selectedToolbar + 1) % this.numToolbars;
						}
					}
					else
					{
						this.ToggleToolbarLock(false);
						if (!this.secondaryLocked && !this.primaryLocked)
						{
							// The mirror case places the primary row just before the secondary;
							// secondary 0 of 10 rows gives (0-1+10)%10 = 9.
							this._selectedToolbar = (this.secondaryToolbar - 1 + this.numToolbars) % this.numToolbars;
						}
					}
				}
				this.ProcessToolbarMovement();
				return;
			}
			else if (InputHandler.instance.ToggleHotbarEdit)
			{
				this.ToggleHotbarMode(true, false);
			}
		}
	}

	private void ProcessToolbarMovement()
	{
		// Cycling down from the primary row shifts both shown rows down one with wrap-around and
		// leaves locked rows in place; when both rows are locked they swap. From the secondary row
		// it only moves focus to the primary.
		if (InputHandler.instance.CycleToolbarDownPressed)
		{
			if (this.primaryToolbarSelected)
			{
				int selectedToolbar = this.selectedToolbar;
				if (this.primaryLocked && this.secondaryLocked)
				{
					this._selectedToolbar = this.secondaryToolbar;
					this._secondaryToolbar = selectedToolbar;
				}
				else
				{
					if (!this.secondaryLocked)
					{
						// Example with 10 rows: primary 0 and secondary 1, both unlocked, become 9
						// and 0.
						this._secondaryToolbar = (this.secondaryToolbar + this.numToolbars - 1) % this.numToolbars;
					}
					if (!this.primaryLocked)
					{
						this._selectedToolbar = (selectedToolbar + this.numToolbars - 1) % this.numToolbars;
					}
				}
			}
			else
			{
				this._primaryToolbarSelected = true;
			}
			this.ui.UpdateSelection(false);
			this.RefreshToolbars();
		}
		else if (InputHandler.instance.CycleToolbarUpPressed)
		{
			// Cycling up is the mirror. From the primary row it only moves focus to the secondary;
			// from the secondary it shifts both rows up one, or swaps them when both are locked.
			if (this.primaryToolbarSelected)
			{
				this._primaryToolbarSelected = false;
			}
			else
			{
				int num = this.secondaryToolbar;
				if (this.primaryLocked && this.secondaryLocked)
				{
					this._secondaryToolbar = this.selectedToolbar;
					this._selectedToolbar = num;
				}
				else
				{
					if (!this.primaryLocked)
					{
						this._selectedToolbar = (this.selectedToolbar + 1) % this.numToolbars;
					}
					if (!this.secondaryLocked)
					{
						this._secondaryToolbar = (num + 1) % this.numToolbars;
					}
				}
			}
			this.ui.UpdateSelection(false);
			this.RefreshToolbars();
		}
		// Controller slot stepping wraps inside the active row without switching rows, unlike
		// mouse scrolling: (9+1+10)%10 = 0.
		if (this.CanScrollToolbar())
		{
			int num2 = (InputHandler.instance.CycleHotbarRightPressed ? 1 : 0) + (InputHandler.instance.CycleHotbarLeftPressed ? -1 : 0);
			if (num2 != 0)
			{
				// While the toolbar is hidden, a step only reveals it.
				if (this.IsToolbarHidden)
				{
					if (Player.instance.builder.IsEyeDropping)
					{
						Player.instance.builder.EnterTemporaryHiddenEyedropMode();
					}
					this.TogglePutAway();
					return;
				}
				this.SelectHotBarSlot((this.selectedIndex + num2 + this.toolbarCapacity) % this.toolbarCapacity);
			}
		}
	}

	private bool CanScrollToolbar()
	{
		// Scrolling is blocked while the variants UI is visible or while the selected replace tool
		// asks to block scroll input.
		return !UIManager.instance.variantsUI.IsVisible && ((!(ReplaceTool.SelectedInstance != null) || !ReplaceTool.SelectedInstance.DoesBlockScrollInput) && true);
	}

	public void TogglePutAway()
	{
		// A held temporary building is cleared instead of toggling. One press drops that building,
		// and a later press hides the toolbar.
		if (UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding)
		{
			UIManager.instance.inventoryCraftingMenu.inventoryPage.ClearTempSelectedBuilding();
			return;
		}
		// Runs before the flip, while selectedInfo still reflects the old hidden state.
		this.RefreshSelectedInfo();
		this.IsToolbarHidden = !this.IsToolbarHidden;
		if (this.IsToolbarHidden)
		{
			Player.instance.audio.exitBuildMode.PlayRandomClip(true);
			return;
		}
		// On reveal, the build cursor is reset to the item now resolved for the selected slot.
		Player.instance.builder.CursorUI.Set(Player.instance.toolbar.selectedInfo, false);
		UIManager.instance.hud.constructableCursor.Refresh(true);
		Player.instance.audio.enterBuildMode.PlayRandomClip(true);
	}

	public void CancelHidingShortcut()
	{
		// Only clears the hidden flag. Unlike TogglePutAway, it plays no sound and leaves the
		// cursor alone.
		this.IsToolbarHidden = false;
	}

	public void Select(int index, bool showArrow = false, int toolbar = -1)
	{
		// toolbar 0 focuses the primary row and 1 the secondary; any other value, including the
		// default -1, keeps the current focus.
		if (toolbar == 0)
		{
			this._primaryToolbarSelected = true;
		}
		if (toolbar == 1)
		{
			this._primaryToolbarSelected = false;
		}
		// Index -1 is accepted and stored, leaving no slot selected and an empty cursor. An index
		// below -1 or at capacity stops the call after clearing the cursor.
		if (index < 0)
		{
			Player.instance.builder.CursorUI.Set(null, false);
		}
		if (index >= this.toolbarCapacity || index < -1)
		{
			Player.instance.builder.CursorUI.Set(null, false);
			return;
		}
		// While a temporary building is held, the stored slot index stays unchanged and only the
		// UI selection updates.
		if (UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding == null)
		{
			int selectedIndex = this._selectedIndex;
			this._selectedIndex = index;
			if (selectedIndex != index)
			{
				// Reading selectedInfo runs its range checks, which log an error for an index such
				// as -1.
				_ = this.selectedInfo;
			}
		}
		this.ui.UpdateSelection(showArrow);
		// Selection callbacks fire here only when the resolved item actually changed.
		if (this.selectedInfo != this.prevSelectedInfo)
		{
			this.RefreshSelectedInfo();
		}
	}

	private void SelectHotBarSlot(int index)
	{
		// Every slot navigation notifies the quest system and plays a tick. A hidden toolbar is
		// first revealed, or a held temporary building cleared, with the enter-build sound.
		PlayerQuestSystem.instance.OnNavigateToolbarHorizontal();
		Player.instance.audio.navigateHotbarTick.PlayRandomClip(true);
		if (!this.IsToolbarHidden && UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding == null)
		{
			this.Select(index, false, -1);
			return;
		}
		Player.instance.audio.enterBuildMode.PlayRandomClip(true);
		this.IsToolbarHidden = false;
		UIManager.instance.inventoryCraftingMenu.inventoryPage.ClearTempSelectedBuilding();
		this.Select(index, false, -1);
	}

	public void MarkForRefresh()
	{
		// Defers Refresh to the next LateUpdate instead of running it immediately.
		this.needsRefresh = true;
	}

	public void Refresh()
	{
		this.needsRefresh = false;
		// For each empty slot in the two shown rows, the one under the selection is rewritten as
		// empty through SetToolbarKey. That resets its variation and clears the cursor, since the
		// slot is in the active row.
		for (int i = 0; i < this.toolbarCapacity; i++)
		{
			if (this.toolbars[this.selectedToolbar][i] == null)
			{
				if (this.primaryToolbarSelected && i == this.selectedIndex)
				{
					this.SetToolbarKey(i, this.selectedToolbar, null, true);
				}
				this.ui.Refresh();
			}
			if (this.toolbars[this.secondaryToolbar][i] == null)
			{
				if (!this.primaryToolbarSelected && i == this.selectedIndex)
				{
					this.SetToolbarKey(i, this.secondaryToolbar, null, true);
				}
				this.ui.Refresh();
			}
		}
	}

	public void RefreshSelectedSlot()
	{
		// Skipped while eyedropping. Otherwise the current builder's variation is copied into the
		// selected slot of the active row, so the slot keeps the last variation used.
		if (Player.instance.builder.IsEyeDropping)
		{
			return;
		}
		if (this.selectedBuildableInfo != null && this.selectedBuildableInfo.hasVariations)
		{
			ProceduralBuilder currentBuilder = Player.instance.builder.CurrentBuilder;
			if (currentBuilder != null)
			{
				this.toolbarVariationAssignments[this.activeToolbarIndex][this.selectedIndex] = currentBuilder.currentVariationIndex;
			}
		}
		this.ui.Set(true, this.selectedIndex, this.toolbars[this.selectedToolbar][this.selectedIndex], this.toolbarVariationAssignments[this.selectedToolbar][this.selectedIndex]);
		// The cursor is reset from selectedInfo, which honours any temporary building.
		Player.instance.builder.CursorUI.Set(this.selectedInfo, false);
	}

	public void SetToolbarVariationIndex(int toolbarIndex, int slotIndex, int variationIndex)
	{
		// No range checks here; callers must pass valid indices, because List<T> throws
		// ArgumentOutOfRangeException otherwise.
		this.toolbarVariationAssignments[toolbarIndex][slotIndex] = variationIndex;
	}

	public void SetResForCurrentToolbar(int index, int resId, bool isPrimary)
	{
		// Resolves a saved resource id and writes it into the shown primary or secondary row,
		// overriding locks.
		int toolbar = isPrimary ? this.selectedToolbar : this.secondaryToolbar;
		this.SetToolbarKey(index, toolbar, SaveState.GetResInfoFromId(resId), true);
	}

	public void SetToolbarKey(int index, ResourceInfo info, bool overrideLock = true)
	{
		this.SetToolbarKey(index, this.activeToolbarIndex, info, overrideLock);
	}

	public void SetToolbarKey(int index, int toolbarIndex, ResourceInfo info, bool overrideLock = true)
	{
		// Anything that is neither buildable nor equippable becomes null, so the call empties the
		// slot instead of storing that item.
		if (info != null && !info.buildable && !info.equippable)
		{
			info = null;
		}
		if (index < 0 || index >= this.toolbarCapacity || toolbarIndex < 0 || toolbarIndex >= this.numToolbars)
		{
			return;
		}
		// With overrideLock false, writes to a locked row that is currently shown are dropped.
		// Rows not shown are not checked against a lock here.
		if (!overrideLock)
		{
			if (toolbarIndex == this.selectedToolbar && this.primaryLocked)
			{
				return;
			}
			if (toolbarIndex == this.secondaryToolbar && this.secondaryLocked)
			{
				return;
			}
		}
		ResourceInfo resourceInfo = this.toolbars[toolbarIndex][index];
		this.toolbars[toolbarIndex][index] = info;
		// Any write resets the slot's variation to -1.
		this.toolbarVariationAssignments[toolbarIndex][index] = -1;
		// Only a shown row is pushed to the UI; true marks the primary row.
		if (toolbarIndex == this.selectedToolbar)
		{
			this.ui.Set(true, index, this.toolbars[this.selectedToolbar][index], this.toolbarVariationAssignments[this.selectedToolbar][index]);
		}
		else if (toolbarIndex == this.secondaryToolbar)
		{
			this.ui.Set(false, index, this.toolbars[this.secondaryToolbar][index], this.toolbarVariationAssignments[this.secondaryToolbar][index]);
		}
		// The old item is unequipped only if it no longer appears in any row. The slot was
		// overwritten above, so it no longer counts, and an item still placed elsewhere stays
		// equipped.
		if (resourceInfo != null && resourceInfo.equippable && this.GetInfoSetIndex(resourceInfo) < 0)
		{
			(resourceInfo as EquippableResourceInfo).OnUnequip();
			Equipment equipment = Player.instance.equipment.GetEquipment(resourceInfo);
			if (equipment != null)
			{
				equipment.equippedToToolbar = false;
			}
		}
		// The new item gets OnEquip and a quest notification even when it already sits in another
		// slot.
		if (info != null && info.equippable)
		{
			Equipment equipment2 = Player.instance.equipment.GetEquipment(info);
			if (equipment2 != null)
			{
				equipment2.equippedToToolbar = true;
			}
			(info as EquippableResourceInfo).OnEquip();
			PlayerQuestSystem.instance.OnEquipItem(info);
		}
		// The build cursor updates only when the written slot is the selected slot of the active
		// row.
		if (toolbarIndex == this.activeToolbarIndex && index == this._selectedIndex)
		{
			Player.instance.builder.CursorUI.Set(info, false);
		}
	}

	public EquippableResourceInfo GetEquippableResource(int index)
	{
		// Reads from the active row; an empty or non-equippable slot gives null.
		if (index < 0 || index >= this.toolbarCapacity)
		{
			return null;
		}
		if (this.toolbars[this.activeToolbarIndex][index] != null)
		{
			if (!this.toolbars[this.activeToolbarIndex][index].equippable)
			{
				return null;
			}
			return this.toolbars[this.activeToolbarIndex][index] as EquippableResourceInfo;
		}
		else
		{
			return null;
		}
	}

	public ResourceInfo GetResource(int index)
	{
		// Unlike GetEquippableResource, this reads the primary row whichever row is active.
		if (index < 0 || index >= this.toolbarCapacity)
		{
			return null;
		}
		return this.toolbars[this.selectedToolbar][index];
	}

	public void TryEquipResource(ResourceInfo info)
	{
		// Places the item in the first empty slot of the primary row, overriding locks. Nothing
		// happens when the item is not equippable, already sits in any row, or the primary row is
		// full.
		if (!info.equippable)
		{
			return;
		}
		if (this.HasResourceEquipped(info))
		{
			return;
		}
		for (int i = 0; i < this.toolbarCapacity; i++)
		{
			if (this.GetResource(i) == null)
			{
				this.SetToolbarKey(i, this.selectedToolbar, info as EquippableResourceInfo, true);
				return;
			}
		}
	}

	public bool HasResourceEquipped(ResourceInfo info)
	{
		// Compares references across every allocated row, including rows past numToolbars.
		foreach (List<ResourceInfo> list in this.toolbars)
		{
			foreach (ResourceInfo resourceInfo in list)
			{
				if (resourceInfo == info)
				{
					return true;
				}
			}
		}
		return false;
	}

	public int GetInfoSetIndex(ResourceInfo info)
	{
		if (info == null)
		{
			return -1;
		}
		// Returns only the slot index of the first match, scanning rows in order. The row is not
		// reported, so a match in row 3 slot 2 returns 2, the same as row 0 slot 2.
		foreach (List<ResourceInfo> list in this.toolbars)
		{
			for (int j = 0; j < this.toolbarCapacity; j++)
			{
				if (list[j] == info)
				{
					return j;
				}
			}
		}
		return -1;
	}

	public int GetInfoSetIndex(ResourceInfo info, int toolbarIndex)
	{
		// Searches a single row; toolbarIndex is not range-checked.
		if (info == null)
		{
			return -1;
		}
		for (int i = 0; i < this.toolbarCapacity; i++)
		{
			if (this.toolbars[toolbarIndex][i] == info)
			{
				return i;
			}
		}
		return -1;
	}

	public int GetFirstNullIndex()
	{
		// Returns the first empty slot of the active row, or -1 when the row is full.
		for (int i = 0; i < this.toolbarCapacity; i++)
		{
			if (this.toolbars[this.activeToolbarIndex][i] == null)
			{
				return i;
			}
		}
		return -1;
	}

	public Vector2Int GetFirstNullIndexInAllToolbars()
	{
		// Searches rows starting at the primary row and wrapping; with 10 rows and primary 8 the
		// order is 8, 9, 0, and so on up to 7. Returns (row, slot), or (-1, -1) when every usable
		// slot is filled.
		for (int i = 0; i < this.numToolbars; i++)
		{
			int num = (this.selectedToolbar + i) % this.numToolbars;
			for (int j = 0; j < this.toolbarCapacity; j++)
			{
				if (this.toolbars[num][j] == null)
				{
					return new Vector2Int(num, j);
				}
			}
		}
		return new Vector2Int(-1, -1);
	}

	public SaveState.ToolbarSettingsData SaveToolbarData()
	{
		// The row list is built by a delegate invoked inside the object initializer. Only usable
		// rows are saved, each slot as a resource id plus its variation index.
		return new SaveState.ToolbarSettingsData
		{
			selectedToolbar = this.selectedToolbar,
			secondaryToolbar = this.secondaryToolbar,
			primaryToolbarSelected = this.primaryToolbarSelected,
			selectedToolbarSlot = this.selectedIndex,
			toolbars = new Func<List<SaveState.ToolbarSaveInfo>>(delegate()
			{
				List<SaveState.ToolbarSaveInfo> list = new List<SaveState.ToolbarSaveInfo>();
				for (int i = 0; i < this.numToolbars && i < this.toolbars.Count; i++)
				{
					SaveState.ToolbarSaveInfo toolbarSaveInfo = new SaveState.ToolbarSaveInfo();
					List<ResourceInfo> list2 = this.toolbars[i];
					for (int j = 0; j < list2.Count; j++)
					{
						ResourceInfo info = list2[j];
						toolbarSaveInfo.assignments.Add(SaveState.GetIdForResInfo(info));
						toolbarSaveInfo.assignmentsVariations.Add(this.toolbarVariationAssignments[i][j]);
					}
					list.Add(toolbarSaveInfo);
				}
				return list;
			})(),
			stowedItem = this.IsToolbarHidden,
			primaryToolbarLocked = this.primaryLocked,
			secondaryToolbarLocked = this.secondaryLocked
		};
	}

	public bool IsDifferent(SaveState.ToolbarSettingsData saveData)
	{
		// Returns true on the first mismatch and logs which field differs. Variation indices, the
		// primary row index and the slot index are not compared here; the last two have
		// IsDifferentToolbar and IsDifferentSelection.
		if (saveData == null)
		{
			Debug.Log("Seeing if player toolbar is different from null (it is)");
			return true;
		}
		if (saveData.secondaryToolbar != this.secondaryToolbar)
		{
			Debug.Log("Secondary toolbar different from player vs save. Player:" + this.secondaryToolbar.ToString() + ", Save: " + saveData.secondaryToolbar.ToString());
			return true;
		}
		if (saveData.primaryToolbarSelected != this.primaryToolbarSelected)
		{
			Debug.Log("Primary toolbar different from player vs save. Player:" + this.primaryToolbarSelected.ToString() + ", Save: " + saveData.primaryToolbarSelected.ToString());
			return true;
		}
		if (saveData.stowedItem != this.IsToolbarHidden)
		{
			Debug.Log("Stowed item different from player vs save. Player:" + this.IsToolbarHidden.ToString() + ", Save: " + saveData.stowedItem.ToString());
			return true;
		}
		if (saveData.primaryToolbarLocked != this.primaryLocked)
		{
			Debug.Log("Primary toolbar locked different from player vs save. Player:" + this.primaryLocked.ToString() + ", Save: " + saveData.primaryToolbarLocked.ToString());
			return true;
		}
		if (saveData.secondaryToolbarLocked != this.secondaryLocked)
		{
			Debug.Log("Secondary toolbar locked different from player vs save. Player:" + this.secondaryLocked.ToString() + ", Save: " + saveData.secondaryToolbarLocked.ToString());
			return true;
		}
		// A save whose row count differs from numToolbars counts as different before any slot is
		// compared, so the loop below never indexes past saveData.toolbars.
		if (saveData.toolbars.Count != this.numToolbars)
		{
			Debug.Log("toolbar count different from player vs save. Player:" + this.numToolbars.ToString() + ", Save: " + saveData.toolbars.Count.ToString());
			return true;
		}
		for (int i = 0; i < this.numToolbars && i < this.toolbars.Count; i++)
		{
			List<int> assignments = saveData.toolbars[i].assignments;
			List<ResourceInfo> list = this.toolbars[i];
			if (assignments.Count != list.Count)
			{
				Debug.Log("toolbar length different from player vs save. Player:" + list.Count.ToString() + ", Save: " + assignments.Count.ToString());
				return true;
			}
			for (int j = 0; j < list.Count; j++)
			{
				// An empty local slot matches only a saved -1; a filled slot must equal the saved
				// value by uniqueId.
				if (list[j] == null)
				{
					if (assignments[j] != -1)
					{
						Debug.Log("Local toolbar is empty (null) but save is not empty (-1). save: " + assignments[j].ToString());
						return true;
					}
				}
				else if (assignments[j] != list[j].uniqueId)
				{
					Debug.Log("toolbar assgnment different from player vs save. Save:" + assignments[j].ToString() + ", Player: " + list[j].uniqueId.ToString());
					return true;
				}
			}
		}
		return false;
	}

	public bool IsDifferentSelection(int saveSelectedIndex)
	{
		return this.selectedIndex != saveSelectedIndex;
	}

	public bool IsDifferentToolbar(int saveSelectedToolbarIndex)
	{
		return this.selectedToolbar != saveSelectedToolbarIndex;
	}

	public void LoadToolbarData(SaveState.ToolbarSettingsData saveData)
	{
		// A missing row list is treated as empty, so only the selection, focus, hidden and lock
		// fields are applied.
		if (saveData.toolbars == null)
		{
			saveData.toolbars = new List<SaveState.ToolbarSaveInfo>();
		}
		for (int i = 0; i < saveData.toolbars.Count; i++)
		{
			// Saved rows past numToolbars are logged and dropped.
			if (i >= this.numToolbars)
			{
				Debug.LogErrorFormat("Loading a save with {0} toolbars, but number of toolbars is {1}", new object[]
				{
					saveData.toolbars.Count,
					this.numToolbars
				});
				break;
			}
			SaveState.ToolbarSaveInfo toolbarSaveInfo = saveData.toolbars[i];
			while (this.toolbars.Count < i)
			{
				this.toolbars.Add(new List<ResourceInfo>());
				this.toolbarVariationAssignments.Add(new List<int>());
				for (int j = 0; j < this.toolbarCapacity; j++)
				{
					this.toolbars[i].Add(null);
					this.toolbarVariationAssignments[i].Add(-1);
				}
			}
			List<ResourceInfo> list = this.toolbars[i];
			// Saved slots past toolbarCapacity are ignored, and slots past the saved count keep
			// their current contents. Slots are written directly rather than through
			// SetToolbarKey, so the UI updates only through the refreshes at the end.
			for (int k = 0; k < this.toolbarCapacity && k < toolbarSaveInfo.assignments.Count; k++)
			{
				ResourceInfo resInfoFromId = SaveState.GetResInfoFromId(toolbarSaveInfo.assignments[k]);
				list[k] = resInfoFromId;
				EquippableResourceInfo equippableResourceInfo = resInfoFromId as EquippableResourceInfo;
				// Each loaded equippable is marked as on the toolbar and gets OnEquip plus a quest
				// notification.
				if (equippableResourceInfo != null)
				{
					Equipment equipment = Player.instance.equipment.GetEquipment(equippableResourceInfo);
					if (equipment != null)
					{
						equipment.equippedToToolbar = true;
					}
					equippableResourceInfo.OnEquip();
					PlayerQuestSystem.instance.OnEquipItem(equippableResourceInfo);
				}
			}
			for (int l = 0; l < this.toolbarCapacity && l < toolbarSaveInfo.assignmentsVariations.Count; l++)
			{
				this.toolbarVariationAssignments[i][l] = toolbarSaveInfo.assignmentsVariations[l];
			}
		}
		// Row and slot indices are stored without range checks.
		this._selectedToolbar = saveData.selectedToolbar;
		this._secondaryToolbar = saveData.secondaryToolbar;
		this._primaryToolbarSelected = saveData.primaryToolbarSelected;
		this._selectedIndex = saveData.selectedToolbarSlot;
		// RefreshToolbars clears the hidden flag, so the saved hidden state is applied after it.
		// The locks follow, and Refresh then rewrites empty selected slots.
		this.RefreshToolbars();
		this.IsToolbarHidden = saveData.stowedItem;
		this._primaryLocked = saveData.primaryToolbarLocked;
		this._secondaryLocked = saveData.secondaryToolbarLocked;
		this.Refresh();
	}

	public void ClearRow(bool primary = true)
	{
		// Empties every slot of the chosen shown row with overrideLock true, so locks are not
		// checked here; the controller path checks them before calling.
		int toolbar = primary ? this.selectedToolbar : this.secondaryToolbar;
		for (int i = 0; i < this.toolbarCapacity; i++)
		{
			this.SetToolbarKey(i, toolbar, null, true);
		}
		this.Refresh();
	}

	public void ToggleToolbarLock(bool primary)
	{
		// Flips one row's lock and redraws both rows. Locks stop row cycling and SetToolbarKey
		// writes made without overrideLock.
		if (primary)
		{
			this._primaryLocked = !this.primaryLocked;
		}
		else
		{
			this._secondaryLocked = !this.secondaryLocked;
		}
		this.ui.UpdateSelection(false);
		this.RefreshToolbars();
	}

	public void CancelDrag()
	{
		// Returns a dragged item to the slot and row that SwapBuffer recorded. The buffer is
		// emptied first, and the write respects locks.
		if (this._prevSlot >= 0 && this._prevToolbar >= 0 && this._buffer != null)
		{
			int prevSlot = this._prevSlot;
			int prevToolbar = this._prevToolbar;
			ResourceInfo info = this.SwapBuffer(null, -1, -1);
			this.SetToolbarKey(prevSlot, prevToolbar, info, false);
		}
	}

	public ResourceInfo SwapBuffer(ResourceInfo newBuffer, int slotRef = -1, int toolbarRef = -1)
	{
		// Returns the previous buffer through the buffer property, so outside edit mode the result
		// is null. slotRef and toolbarRef record where the new buffer came from, for CancelDrag;
		// -1 means no origin.
		ResourceInfo result = this.buffer;
		this._buffer = newBuffer;
		this._prevSlot = slotRef;
		this._prevToolbar = toolbarRef;
		// The cursor's buffer display updates only while the cursor is shown.
		if (UIManager.instance.showCursor)
		{
			UIManager.instance.cursorUI.SetCursorToolbarBuffer(this.buffer);
		}
		return result;
	}

	public void ToggleHotbarMode(bool on, bool fromCraftingMenu = false)
	{
		// Entering edit mode reveals the toolbar unless eyedropping, and empties the buffer,
		// discarding any item it held. Leaving resets _fromCraftingMenu, which ProcessInput uses
		// to route mouse input while the crafting menu is open.
		this._hotbarEditMode = on;
		this.ui.ToggleHotbarEditMode(on);
		if (this.hotbarEditMode)
		{
			this._fromCraftingMenu = fromCraftingMenu;
			if (!Player.instance.builder.IsEyeDropping)
			{
				this.IsToolbarHidden = false;
			}
			this.SwapBuffer(null, -1, -1);
			return;
		}
		this._fromCraftingMenu = false;
	}

	public void SetHoveredResource(ResourceInfo info)
	{
		this._hoveredResource = info;
	}

	/// <summary>
	/// Number of rows that Init allocates; numToolbars may expose fewer.
	/// </summary>
	private int _numToolbars = 10;

	private int _toolbarCapacity = 10;

	private bool hasInit;

	/// <summary>
	/// Row-by-slot grid of items, parallel to toolbarVariationAssignments; null marks an empty
	/// slot.
	/// </summary>
	private List<List<ResourceInfo>> toolbars = new List<List<ResourceInfo>>();

	private List<List<int>> toolbarVariationAssignments = new List<List<int>>();

	private int _selectedToolbar;

	/// <summary>
	/// Starts true, so the first LateUpdate after Init runs Refresh.
	/// </summary>
	private bool needsRefresh = true;

	/// <summary>
	/// Starts at 1, so the two shown rows differ from the start.
	/// </summary>
	private int _secondaryToolbar = 1;

	private bool _primaryToolbarSelected = true;

	private bool _primaryLocked;

	private bool _secondaryLocked;

	private int _selectedIndex;

	private bool _hotbarEditMode;

	private bool _fromCraftingMenu;

	/// <summary>
	/// Item held during hotbar editing, read through buffer, which reports null for it outside edit
	/// mode.
	/// </summary>
	private ResourceInfo _buffer;

	/// <summary>
	/// clearedRow and toggledLock each swallow the next matching controller signal after their
	/// action.
	/// </summary>
	private bool clearedRow;

	private bool toggledLock;

	/// <summary>
	/// Whether the previous RefreshSelectedInfo call resolved to a buildable.
	/// </summary>
	private bool wasBuildMode;

	private ResourceInfo _hoveredResource;

	/// <summary>
	/// Unscaled time of the last reveal or erase-mode exit triggered by scrolling; scroll steps
	/// within 0.15 s of it are ignored.
	/// </summary>
	private float _timePutAway;

	/// <summary>
	/// Origin of the buffered item for CancelDrag, or -1 when there is none.
	/// </summary>
	private int _prevSlot = -1;

	private int _prevToolbar = -1;

	public ToolbarUI ui;

	/// <summary>
	/// Item resolved at the last RefreshSelectedInfo call, used to detect changes for the select
	/// and deselect callbacks.
	/// </summary>
	private ResourceInfo prevSelectedInfo;

	private bool wasToolMode = true;
}
