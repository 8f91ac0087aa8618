/*
 * Runs the drill's machine menu by joining the drill's output inventory and, for drills that burn
 * fuel, a fuel inventory with the player inventory in one inventoryMenus navigator. Open reads the
 * drill's definition to decide whether it burns fuel or explosives, titles the menu to match, and
 * binds or blanks the fuel inventory. usesFuel and usesExplosives then steer the filter, the
 * transfers and the fuel bar, until Close clears usesFuel. ProcessInput handles closing, take-all
 * and controller transfers. SoftRefresh redraws prompts, bars and labels, plays a cursor tick when
 * the selection moves, and stores the selection for the next comparison.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using NaughtyAttributes;
using Rewired;
using Techtonica.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DrillUI : MachineMenuWithInventoryUI<DrillInstance>
{
	/// <summary>
	/// There is no input inventory, so the fuel inventory sits at index 1, and Init, Open and the
	/// transfer code all use that index.
	/// </summary>
	public enum DrillInventoryIndices
	{
		NONE = -2,
		Player = -1,
		Output = 0,
		Fuel = 1
	}

	private InventoryUI fuelInventoryUI;

	private InventoryUI outputInventoryUI;

	private InventoryUI playerInventoryUI;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI progressPercentText;

	[SerializeField]
	private Image progressBarFill;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI machineName;

	[SerializeField]
	private TextMeshProUGUI fuelLeftText;

	[SerializeField]
	private TextMeshProUGUI fuelLeftPercentText;

	[SerializeField]
	private UITransformFiller fuelLeftBarFill;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI selectedInfoText;

	[Space(10f)]
	[SerializeField]
	private CanvasGroup fuelMask;

	[SerializeField]
	private GameObject showWhenUsingExplosives;

	[Space(10f)]
	[SerializeField]
	private GrayedOutInventoryItem fuelGrayedOut;

	/// <summary>
	/// Set in Open from the definition's runtime settings and cleared in Close. While it is false,
	/// the fuel inventory is blank, the fuel bar is hidden and DrillFilter rejects everything.
	/// </summary>
	private bool usesFuel;

	/// <summary>
	/// Set in Open. When true, the fuel slot takes explosives only, and the bar shows the explosive
	/// cooldown in place of fuel.
	/// </summary>
	private bool usesExplosives;

	[Header("Button Prompts")]
	[SerializeField]
	private ControllerInventoryButtonPrompts controllerButtonPrompts;

	[SerializeField]
	private MKBInventoryButtonPrompts mkbButtonPrompts;

	/// <summary>
	/// prevInventoryUI and prevSelectedIndex hold the previous SoftRefresh's selection. Because
	/// prevInventoryUI starts as NONE, the first call sees a change unless the navigator reports
	/// -2.
	/// </summary>
	private DrillInventoryIndices prevInventoryUI = DrillInventoryIndices.NONE;

	private int prevSelectedIndex;

	/// <summary>
	/// At the end of each SoftRefresh, wasJoystickShortWait copies this flag, and on the next
	/// selection change it chooses the fast or the slow cursor tick.
	/// </summary>
	private bool joystickUseShortWait;

	private bool wasJoystickShortWait;

	private DrillInventoryIndices currentInventoryIndex => (DrillInventoryIndices)inventoryMenus.curInventoryIndex;

	private ResourceStack selectedStack
	{
		get
		{
			if (currentInventoryUI != null)
			{
				InventoryResourceSlotUI inventoryResourceSlotUI = selectedSlot;
				if (inventoryResourceSlotUI != null && inventoryResourceSlotUI.hasResourceSet && !inventoryResourceSlotUI.grayedOut)
				{
					return ResourceStack.CreateSimpleStack(inventoryResourceSlotUI.curResourceId, inventoryResourceSlotUI.resourceQuantity);
				}
			}
			return ResourceStack.CreateEmptyStack();
		}
	}

	private InventoryResourceSlotUI selectedSlot
	{
		get
		{
			if (currentInventoryUI != null)
			{
				return currentInventoryUI.GetSlot(selectedIndex);
			}
			return null;
		}
	}

	public override MachineTypeEnum GetMachineEnumType()
	{
		return MachineTypeEnum.Drill;
	}

	/// <summary>
	/// The percent text is floored, so progress 0.456 shows "45%". The fuel percent is always taken
	/// from fuelLeft and rounded up, even when the bar shows the explosive cooldown, so 0.012 shows
	/// "2%".
	/// </summary>
	private void UpdateProgressBars()
	{
		if (_myMachineRef.IsValid())
		{
			DrillInstance drillInstance = _myMachineRef.Get();
			progressBarFill.fillAmount = drillInstance.progress;
			progressPercentText.text = $"{Mathf.FloorToInt(drillInstance.progress * 100f)}%";
			if (usesFuel)
			{
				if (usesExplosives)
				{
					fuelLeftText.SetTextIfChanged("Cooldown".TranslateString());
					fuelLeftBarFill.fillAmount = drillInstance.explosiveCooldown;
				}
				else
				{
					fuelLeftText.SetTextIfChanged("Fuel".TranslateString());
					fuelLeftBarFill.fillAmount = drillInstance.fuelLeft;
				}
				fuelLeftPercentText.text = $"{Mathf.CeilToInt(drillInstance.fuelLeft * 100f)}%";
			}
			// The fuel area is hidden for drills that don't burn fuel.
			fuelMask.ToggleAlpha(usesFuel);
		}
	}

	private void ProcessJoystick()
	{
		if (isOpen)
		{
			inventoryMenus.UpdateJoystickInput();
		}
	}

	private void ProcessButtonPresses()
	{
		if (!hasFocus || !isOpen)
		{
			return;
		}
		if (InputHandler.instance.CloseMachineMenu)
		{
			Close();
			return;
		}
		// Take-all is all or nothing. Every output stack, with no id skipped, must fit in the
		// player inventory before the network action is sent.
		if (InputHandler.instance.InventoryTakeAll)
		{
			Inventory outputInventory = _myMachineRef.Get().GetOutputInventory();
			List<int> allResourceTypeIds = outputInventory.GetAllResourceTypeIds();
			bool allFit = true;
			foreach (int resourceId in allResourceTypeIds)
			{
				int resourceCount = outputInventory.GetResourceCount(resourceId);
				if (!playerInventoryUI.inventory.CanAddResources(resourceId, resourceCount))
				{
					allFit = false;
				}
			}
			if (allFit)
			{
				Player.instance.audio.transferItems.PlayRandomClip();
				NetworkMessageRelay.instance.SendNetworkAction(new TakeAllAction
				{
					info = new TakeAllInfo
					{
						machineIDs = new uint[1] { _myMachineRef.instanceId }
					}
				});
			}
			else
			{
				Player.instance.audio.error.PlayRandomClip();
			}
			Refresh();
		}
		// Slot transfers below are controller-only.
		if (!FlowManager.instance.useController)
		{
			return;
		}
		ResourceStack resourceStack = selectedStack;
		if (resourceStack.isEmpty)
		{
			return;
		}
		SlotTransferMode inventoryTransferAction = InputHandler.instance.GetInventoryTransferAction;
		if (inventoryTransferAction == SlotTransferMode.None)
		{
			return;
		}
		int slotIndex = selectedIndex;
		int inventoryIndex = (int)currentInventoryIndex;
		// fromPlayer means the source is the player inventory. Items in machine inventories can always
		// move back to the player.
		bool fromPlayer = inventoryIndex == INVENTORY_MENUS_PLAYER;
		bool canTransfer = !fromPlayer;
		// An explosive drill accepts only explosives from the player, and other drills accept only
		// fuel. An accepted item is sent to index 1, the fuel inventory, at the slot index given
		// by GetAdjustedIndex.
		if (fromPlayer)
		{
			int id = selectedStack.id;
			slotIndex = currentInventoryUI.GetAdjustedIndex(selectedIndex);
			if (usesExplosives)
			{
				resourceStack = selectedStack;
				if (resourceStack.info is ExplosiveDefinition)
				{
					canTransfer = true;
				}
			}
			else if (GameDefines.IsResIdFuel(id))
			{
				canTransfer = true;
			}
			if (canTransfer)
			{
				inventoryIndex = 1;
			}
		}
		if (canTransfer)
		{
			resourceStack = selectedStack;
			// A return of zero means nothing moved, so the error sound plays.
			if (Inventory.TransferResourcesWithPlayer(_myMachineRef, fromPlayer, inventoryIndex, slotIndex, inventoryTransferAction, in resourceStack) > 0)
			{
				Player.instance.audio.transferItems.PlayRandomClip();
				if (fromPlayer)
				{
					HashSet<int> deposited = depositedResources;
					resourceStack = selectedStack;
					deposited.Add(resourceStack.info.uniqueId);
				}
			}
			else
			{
				Player.instance.audio.error.PlayRandomClip();
			}
		}
		else
		{
			Debug.LogError("Invalid transfer to drill");
			Player.instance.audio.error.PlayRandomClip();
		}
		// A hard refresh happens only when a transfer was attempted.
		Refresh(canTransfer);
	}

	protected override void Init()
	{
		// The filter is assigned before base.Init. The views are then fetched as 0 output and 1
		// fuel, and pressing down on the fuel grid moves to the player grid.
		_playerInvFilter = DrillFilter;
		base.Init();
		playerInventoryUI = inventoryMenus.GetUIForInventoryIndex(INVENTORY_MENUS_PLAYER).ui;
		outputInventoryUI = inventoryMenus.GetUIForInventoryIndex(0).ui;
		fuelInventoryUI = inventoryMenus.GetUIForInventoryIndex(1).ui;
		fuelInventoryUI.gridComponent.downNavUI = playerInventoryUI.gridComponent;
		fuelInventoryUI.gridComponent.Init(inventoryMenus);
	}

	public override void Open(in MachineInstanceRef<DrillInstance> drill)
	{
		base.Open(in drill);
		// usesExplosives is read before the menu title and the explosive-only elements are set,
		// because both depend on it.
		usesExplosives = drill.Get()._myDef.usesExplosives;
		if (usesExplosives)
		{
			machineName.SetLocFormatString("Blast Drill");
		}
		else
		{
			machineName.SetLocFormatString("Mining Drill");
		}
		showWhenUsingExplosives.SetActive(usesExplosives);
		playerInventoryUI.gridComponent.upNavUI = fuelInventoryUI.gridComponent;
		playerInventoryUI.gridComponent.Init(inventoryMenus);
		GenericMachineInstanceRef genericMachineInstanceRef = _myMachineRef.AsGeneric();
		ref DrillInstance drillInstance = ref _myMachineRef.Get();
		inventoryMenus.SetInventoryRef(ref drillInstance, genericMachineInstanceRef, 0);
		inventoryMenus.SetPlayerInventoryRef(genericMachineInstanceRef);
		// When the drill burns no fuel, index 1 is bound as an empty inventory, so the navigator
		// still has a view at that index.
		usesFuel = drillInstance.myDef.runtimeSettings.usesFuel;
		if (usesFuel)
		{
			inventoryMenus.SetInventoryRef(ref drillInstance, genericMachineInstanceRef, 1);
		}
		else
		{
			inventoryMenus.SetInventoryAsEmpty(genericMachineInstanceRef, 1);
		}
		UIManager.instance.OpenMenu(this);
	}

	public override void Close()
	{
		base.Close();
		// Clearing this makes DrillFilter reject everything until the next Open sets it again.
		usesFuel = false;
	}

	/// <summary>
	/// Does not touch the selected-item label; Set handles that. The fuel placeholder is shown only
	/// for a drill that burns fuel and has an empty fuel inventory.
	/// </summary>
	public void Refresh(bool hardRefresh = false)
	{
		inventoryMenus.RefreshAll(hardRefresh);
		inventoryMenus.RefreshSelectionState();
		if (fuelInventoryUI.HasInventory() && usesFuel && fuelInventoryUI.inventory.isEmpty)
		{
			fuelGrayedOut.Set(false, null);
		}
		controllerButtonPrompts.UpdatePrompts();
		mkbButtonPrompts.UpdatePrompts();
		mkbButtonPrompts.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);
		if (currentInventoryUI != null)
		{
			controllerButtonPrompts.UpdateTransferAllText(currentInventoryUI.GetButtonText("Stack"));
			controllerButtonPrompts.UpdateTransferOneText(currentInventoryUI.GetButtonText(1));
			int transferAmount = selectedStack.GetTransferAmount(SlotTransferMode.Half);
			controllerButtonPrompts.UpdateTransferHalfText(currentInventoryUI.GetButtonText(transferAmount));
		}
		UpdateInventoryButtonPromptLayouts(controllerButtonPrompts, mkbButtonPrompts);
	}

	/// <summary>
	/// Returns false for every item when the drill burns no fuel. Otherwise an explosive drill
	/// accepts only ExplosiveDefinition items, and any other drill accepts only fuel ids.
	/// </summary>
	public bool DrillFilter(int resId)
	{
		ResourceInfo resInfoFromId = SaveState.GetResInfoFromId(resId);
		if (usesFuel)
		{
			if (usesExplosives)
			{
				if (!(resInfoFromId is ExplosiveDefinition))
				{
					return false;
				}
			}
			else if (!GameDefines.IsResIdFuel(resId))
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// A null slot shows "(Empty)" dimmed. A grayed-out slot shows its placeholder text at 0.3
	/// alpha.
	/// </summary>
	private void Set()
	{
		if (selectedSlot != null)
		{
			if (selectedSlot.hasResourceSet)
			{
				selectedInfoText.SetLocFormatString("{0} x{1}", new object[2]
				{
					selectedSlot.resourceType.displayName.TranslateString(),
					selectedSlot.resourceQuantity
				});
			}
			else
			{
				selectedInfoText.SetLocFormatString("(Empty)");
			}
			selectedInfoText.alpha = (selectedSlot.grayedOut ? 0.3f : 1f);
		}
		else
		{
			selectedInfoText.SetLocFormatString("(Empty)");
			selectedInfoText.alpha = 0.3f;
		}
	}

	public override void ProcessInput()
	{
		// Nothing runs unless the menu is open, the drill reference is valid and the menu can
		// receive input.
		if (isOpen && _myMachineRef.IsValid() && CanRecieveInput)
		{
			ProcessJoystick();
			ProcessButtonPresses();
		}
	}

	public override void SoftRefresh()
	{
		if (outputInventoryUI.HasInventory() && !outputInventoryUI.inventory.isEmpty)
		{
			controllerButtonPrompts.ToggleTakeAllPrompt(true);
			controllerButtonPrompts.UpdateTakeAllResource(outputInventoryUI.inventory.GetAllResourceTypes()[0].sprite);
			mkbButtonPrompts.ToggleTakeAllPrompt(true);
			mkbButtonPrompts.UpdateTakeAllResource(outputInventoryUI.inventory.GetAllResourceTypes()[0].sprite);
		}
		else
		{
			controllerButtonPrompts.ToggleTakeAllPrompt(false);
			mkbButtonPrompts.ToggleTakeAllPrompt(false);
		}
		// The label is rewritten only when the slot or the inventory changed since the previous
		// call, so the tick sound plays once per move.
		if (selectedIndex != prevSelectedIndex || currentInventoryIndex != prevInventoryUI)
		{
			if (wasJoystickShortWait)
			{
				Player.instance.audio.cursorTickFast.PlayRandomClip();
			}
			else
			{
				Player.instance.audio.cursorTickSlow.PlayRandomClip();
			}
			Set();
		}
		UpdateProgressBars();
		Refresh();
		// The selection is stored last so the next call compares against this frame's selection.
		prevSelectedIndex = selectedIndex;
		wasJoystickShortWait = joystickUseShortWait;
		prevInventoryUI = currentInventoryIndex;
	}

	public override void OnOpen()
	{
		UpdateProgressBars();
		Refresh(hardRefresh: true);
		// Set runs after the hard Refresh so it reads slot state that is already current.
		Set();
		base.OnOpen();
	}

	public override void OnClose(bool closeCarouselUI = true)
	{
		base.OnClose(closeCarouselUI);
	}
}
