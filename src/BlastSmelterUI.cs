/*
 * Runs the blast smelter's machine menu by joining the machine's output, input and fuel
 * inventories and the player inventory in one inventoryMenus navigator. Init caches the four
 * inventory views and links the fuel grid down to the player grid. Open links the player grid back
 * up to the fuel grid, binds the machine's inventories and opens the menu, and OnOpen then does a
 * hard Refresh. ProcessInput handles closing, take-all and controller slot transfers, and
 * SoftRefresh keeps the cooldown bar and the labels current while the menu is open.
 * BlastSmelterFilter is installed as the player-inventory filter and decides which player items
 * the machine accepts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using GameAnalyticsSDK;
using Mirror;
using NaughtyAttributes;
using Rewired;
using Techtonica.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlastSmelterUI : MachineMenuWithInventoryUI<BlastSmelterInstance>
{
	/// <summary>
	/// currentInventoryIndex casts the navigator's index straight to this enum, so Output 0, Input
	/// 1 and Fuel 2 must stay equal to the indices used in Init and Open.
	/// </summary>
	public enum BlastSmelterInventoryIndices
	{
		NONE = -2,
		Player = -1,
		Output = 0,
		Input = 1,
		Fuel = 2
	}

	private InventoryUI inputInventoryUI;

	private InventoryUI fuelInventoryUI;

	private InventoryUI outputInventoryUI;

	private InventoryUI playerInventoryUI;

	/// <summary>
	/// Placeholder slots for the input grid. Refresh fills them in order, starting after the
	/// occupied slots, with target-recipe ingredients the input does not hold yet.
	/// </summary>
	[SerializeField]
	private List<GrayedOutInventoryItem> inputGrayedOut = new List<GrayedOutInventoryItem>();

	[Space(10f)]
	[SerializeField]
	private UITransformFiller cooldownBarFill;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI selectedInfoText;

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI producingText;

	[Space(10f)]
	[SerializeField]
	private CanvasGroup fuelMask;

	[Space(10f)]
	[SerializeField]
	private GrayedOutInventoryItem fuelGrayedOut;

	[SerializeField]
	private GrayedOutInventoryItem outputGrayedOut;

	[Header("Button Prompts")]
	[SerializeField]
	private ControllerInventoryButtonPrompts controllerButtonPrompts;

	[SerializeField]
	private MKBInventoryButtonPrompts mkbButtonPrompts;

	/// <summary>
	/// Reused so that each BlastSmelterFilter call can pass a one-entry id list to the recipe
	/// lookup without allocating a new list.
	/// </summary>
	private List<int> _cachedSingleEntryList = new List<int>();

	private BlastSmelterInventoryIndices currentInventoryIndex => (BlastSmelterInventoryIndices)inventoryMenus.curInventoryIndex;

	/// <summary>
	/// Returns an empty stack when no view is focused, when the slot has no resource, or when it
	/// only shows a grayed-out placeholder. The transfer code relies on this to ignore
	/// placeholders.
	/// </summary>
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

	/// <summary>
	/// Null when no inventory view has focus. Callers check for null before reading slot state.
	/// </summary>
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
		return MachineTypeEnum.BlastSmelter;
	}

	/// <summary>
	/// Skipped when the machine reference is invalid. The machine's cooldown value is used directly
	/// as the bar's fill.
	/// </summary>
	private void UpdateProgressBars()
	{
		if (_myMachineRef.IsValid())
		{
			BlastSmelterInstance blastSmelterInstance = _myMachineRef.Get();
			cooldownBarFill.fillAmount = blastSmelterInstance.cooldown;
		}
	}

	private void ProcessJoystick()
	{
		if (isOpen)
		{
			inventoryMenus.UpdateJoystickInput();
		}
	}

	/// <summary>
	/// Each call handles at most one close, one take-all and one controller transfer, and nothing
	/// happens unless the menu is open and focused.
	/// </summary>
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
		BlastSmelterInstance blastSmelterInstance = _myMachineRef.Get();
		// Take-all is all or nothing. Every output stack must fit in the player inventory before a
		// TakeAllAction for this one machine is sent, and if any stack does not fit, only the
		// error sound plays.
		if (InputHandler.instance.InventoryTakeAll)
		{
			Inventory outputInventory = blastSmelterInstance.GetOutputInventory();
			List<int> allResourceTypeIds = outputInventory.GetAllResourceTypeIds();
			bool flag = true;
			foreach (int item in allResourceTypeIds)
			{
				// Negative ids are skipped and never count against the fit check.
				if (item >= 0)
				{
					int resourceCount = outputInventory.GetResourceCount(item);
					if (!playerInventoryUI.inventory.CanAddResources(item, resourceCount))
					{
						flag = false;
					}
				}
			}
			if (flag)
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
		// On mouse and keyboard the method stops here, so the slot transfers below are
		// controller-only.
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
		// By default the move goes from the focused machine inventory back to the player, using
		// the selected slot index.
		int num = selectedIndex;
		int num2 = (int)currentInventoryIndex;
		bool flag2 = num2 == INVENTORY_MENUS_PLAYER;
		bool flag3 = !flag2;
		// For a move out of the player inventory, the slot index is converted with
		// GetAdjustedIndex and the target inventory is picked by type. An explosive goes to fuel
		// (2), and any other item that passes BlastSmelterFilter goes to input (1). An item that
		// fails the filter leaves flag3 false, which logs an error.
		if (flag2)
		{
			resourceStack = selectedStack;
			ResourceInfo info = resourceStack.info;
			num = currentInventoryUI.GetAdjustedIndex(selectedIndex);
			if (BlastSmelterFilter(SaveState.GetIdForResInfo(info)))
			{
				num2 = ((info is ExplosiveDefinition) ? 2 : 1);
				flag3 = true;
			}
		}
		if (flag3)
		{
			resourceStack = selectedStack;
			// The return value is the amount moved, so zero means the move failed and only the
			// error sound plays.
			if (Inventory.TransferResourcesWithPlayer(_myMachineRef, flag2, num2, num, inventoryTransferAction, in resourceStack) > 0)
			{
				Player.instance.audio.transferItems.PlayRandomClip();
				if (flag2)
				{
					resourceStack = selectedStack;
					depositedResources.Add(resourceStack.info.uniqueId);
				}
			}
			else
			{
				Player.instance.audio.error.PlayRandomClip();
			}
		}
		else
		{
			Debug.LogError("Invalid transfer to blast smelter");
			Player.instance.audio.error.PlayRandomClip();
		}
		// A hard refresh happens only when a transfer was attempted.
		Refresh(flag3);
	}

	protected override void Init()
	{
		// The filter is assigned before base.Init runs. The views are then fetched by the enum's
		// indices: 0 output, 1 input, 2 fuel.
		_playerInvFilter = BlastSmelterFilter;
		base.Init();
		playerInventoryUI = inventoryMenus.GetUIForInventoryIndex(INVENTORY_MENUS_PLAYER).ui;
		outputInventoryUI = inventoryMenus.GetUIForInventoryIndex(0).ui;
		inputInventoryUI = inventoryMenus.GetUIForInventoryIndex(1).ui;
		fuelInventoryUI = inventoryMenus.GetUIForInventoryIndex(2).ui;
		fuelInventoryUI.gridComponent.downNavUI = playerInventoryUI.gridComponent;
		fuelInventoryUI.gridComponent.Init(inventoryMenus);
	}

	public override void Open(in MachineInstanceRef<BlastSmelterInstance> smelter)
	{
		base.Open(in smelter);
		// This is the reverse of the fuel-to-player link set in Init, so the controller can move
		// up from the player grid to the fuel grid.
		playerInventoryUI.gridComponent.upNavUI = fuelInventoryUI.gridComponent;
		playerInventoryUI.gridComponent.Init(inventoryMenus);
		GenericMachineInstanceRef genericMachineInstanceRef = _myMachineRef.AsGeneric();
		ref BlastSmelterInstance blastSmelterInstance = ref _myMachineRef.Get();
		inventoryMenus.SetInventoryRef(ref blastSmelterInstance, genericMachineInstanceRef, 1);
		inventoryMenus.SetInventoryRef(ref blastSmelterInstance, genericMachineInstanceRef, 0);
		inventoryMenus.SetPlayerInventoryRef(genericMachineInstanceRef);
		inventoryMenus.SetInventoryRef(ref blastSmelterInstance, genericMachineInstanceRef, 2);
		UIManager.instance.OpenMenu(this);
	}

	/// <summary>
	/// Redraws the inventory grids, the selected-item label, the placeholders, the producing label
	/// and the button prompts from the machine's current state.
	/// </summary>
	public void Refresh(bool hardRefresh = false)
	{
		BlastSmelterInstance blastSmelterInstance = _myMachineRef.Get();
		inventoryMenus.RefreshAll(hardRefresh);
		inventoryMenus.RefreshSelectionState();
		// selectedSlot is null when there is no current inventory view. That case shows as empty.
		if (selectedSlot != null && selectedSlot.hasResourceSet)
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
		// A grayed-out placeholder slot is drawn at 0.3 alpha, and any other slot at full alpha.
		selectedInfoText.alpha = ((selectedSlot != null && selectedSlot.grayedOut) ? 0.3f : 1f);
		fuelMask.ToggleEverything(true);
		// Placeholders are shown only when a target recipe is set and the input has room.
		if (inputInventoryUI.HasInventory() && inputInventoryUI.inventory.HasEmptySlot() && blastSmelterInstance.targetRecipe != null)
		{
			ResourceInfo[] ingTypes = blastSmelterInstance.targetRecipe.ingTypes;
			Inventory inventory = inputInventoryUI.inventory;
			int numSlots = inventory.numSlots;
			// num starts at the count of occupied slots, so placeholders go right after the filled
			// ones. Example: with 3 slots, 1 of them occupied, and three missing ingredients,
			// placeholders land in slots 1 and 2, and the third is dropped because num reaches
			// numSlots.
			int num = numSlots - inventory.GetNumberOfEmptySlots();
			for (int i = 0; i < ingTypes.Length; i++)
			{
				if (!inputInventoryUI.inventory.HasAnyOfResource(ingTypes[i].uniqueId) && num < numSlots && num < inputGrayedOut.Count)
				{
					inputGrayedOut[num++].Set(true, ingTypes[i]);
				}
			}
		}
		// An empty fuel inventory gets a placeholder with no resource.
		if (fuelInventoryUI.HasInventory() && fuelInventoryUI.inventory.isEmpty)
		{
			fuelGrayedOut.Set(false, null);
		}
		// An empty output shows the target recipe's first output as a grayed-out hint.
		if (outputInventoryUI.HasInventory() && outputInventoryUI.inventory.isEmpty && blastSmelterInstance.targetRecipe != null)
		{
			outputGrayedOut.Set(true, blastSmelterInstance.targetRecipe.outputTypes[0]);
		}
		if (currentInventoryUI != null)
		{
			controllerButtonPrompts.UpdateTransferAllText(currentInventoryUI.GetButtonText("Stack"));
			controllerButtonPrompts.UpdateTransferOneText(currentInventoryUI.GetButtonText(1));
			int transferAmount = selectedStack.GetTransferAmount(SlotTransferMode.Half);
			controllerButtonPrompts.UpdateTransferHalfText(currentInventoryUI.GetButtonText(transferAmount));
		}
		// With no target recipe, the producing label falls back to the default blast-smelting
		// recipe for the first resource type in the output.
		SchematicsRecipeData schematicsRecipeData = blastSmelterInstance.targetRecipe;
		if (schematicsRecipeData == null)
		{
			schematicsRecipeData = GameDefines.instance.GetDefaultBlastSmeltingRecipeForResource(outputInventoryUI.inventory.GetFirstResourceType());
		}
		if (schematicsRecipeData != null && schematicsRecipeData.outputTypes.Length != 0)
		{
			producingText.SetLocFormatString(schematicsRecipeData.outputTypes[0].displayName);
		}
		else
		{
			producingText.SetLocFormatString("(Empty)");
		}
		// The take-all prompt appears only when the output holds something, and it shows the icon
		// of the first resource type there.
		if (outputInventoryUI.HasInventory() && !outputInventoryUI.inventory.isEmpty)
		{
			controllerButtonPrompts.UpdateTakeAllResource(outputInventoryUI.inventory.GetAllResourceTypes()[0].sprite);
			controllerButtonPrompts.ToggleTakeAllPrompt(true);
			mkbButtonPrompts.UpdateTakeAllResource(outputInventoryUI.inventory.GetAllResourceTypes()[0].sprite);
			mkbButtonPrompts.ToggleTakeAllPrompt(true);
		}
		else
		{
			controllerButtonPrompts.ToggleTakeAllPrompt(false);
			mkbButtonPrompts.ToggleTakeAllPrompt(false);
		}
		mkbButtonPrompts.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);
		UpdateInventoryButtonPromptLayouts(controllerButtonPrompts, mkbButtonPrompts);
	}

	/// <summary>
	/// Returns false for an unknown id. Explosives are always accepted because the transfer code
	/// sends them to fuel. Any other resource is accepted only if at least one valid recipe uses
	/// it, given the machine's tier and its input slot count.
	/// </summary>
	public bool BlastSmelterFilter(int resId)
	{
		ResourceInfo resInfoFromId = SaveState.GetResInfoFromId(resId);
		if (resInfoFromId == null)
		{
			return false;
		}
		BlastSmelterInstance blastSmelterInstance = _myMachineRef.Get();
		if (resInfoFromId is ExplosiveDefinition)
		{
			return true;
		}
		_cachedSingleEntryList.Clear();
		_cachedSingleEntryList.Add(resInfoFromId.uniqueId);
		return GameDefines.instance.GetValidBlastSmelterRecipes(_cachedSingleEntryList, blastSmelterInstance.myDef.machineTier, blastSmelterInstance.GetInputInventory().numSlots, true).Count > 0;
	}

	public override void ProcessInput()
	{
		ProcessJoystick();
		ProcessButtonPresses();
	}

	/// <summary>
	/// Redraws only while the menu is open: first the cooldown bar, then a normal Refresh.
	/// </summary>
	public override void SoftRefresh()
	{
		_myMachineRef.Get();
		if (isOpen)
		{
			UpdateProgressBars();
			Refresh();
		}
	}

	/// <summary>
	/// Prompts and the cooldown bar are updated before the hard Refresh, and base.OnOpen runs last.
	/// </summary>
	public override void OnOpen()
	{
		_myMachineRef.Get();
		controllerButtonPrompts.UpdatePrompts();
		mkbButtonPrompts.UpdatePrompts();
		UpdateProgressBars();
		Refresh(hardRefresh: true);
		base.OnOpen();
	}

	public override void OnClose(bool closeCarouselUI = true)
	{
		base.OnClose(closeCarouselUI);
	}
}
