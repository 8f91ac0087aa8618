/*
 * Drives the smelter's machine menu, binding the player, output, input and fuel inventories to one
 * shared inventoryMenus controller and keeping bars, labels, ghost items and button prompts in
 * step with the SmelterInstance behind _myMachineRef. Open binds the inventories and asks
 * UIManager to show the menu, after which OnOpen draws the first frame with a hard refresh. Each
 * frame ProcessInput handles the stick and then button presses, while SoftRefresh redraws the
 * progress bars and calls Refresh while open. Transfers and take-all go through
 * Inventory.TransferResourcesWithPlayer or a network TakeAllAction, and each is followed by
 * Refresh so the slots match the new contents. SmelterFilter decides which player items count as
 * smelter input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SmelterUI : MachineMenuWithInventoryUI<SmelterInstance>
{
	public override MachineTypeEnum GetMachineEnumType()
	{
		return MachineTypeEnum.Smelter;
	}

	/// <summary>
	/// Progress is floored and fuel is ceiled: progress 0.999 reads 99% until it completes, and
	/// fuel 0.001 still reads 1% rather than 0% while any fuel remains.
	/// </summary>
	private void UpdateProgressBars()
	{
		if (!_myMachineRef.IsValid()) return;
		
		SmelterInstance curMachine = _myMachineRef.Get();
		
		progressBarFill.fillAmount = curMachine.progress;
		progressPercentText.text = $"{Mathf.FloorToInt(curMachine.progress * 100f)}%";
		
		fuelLeftBarFill.fillAmount = curMachine.fuelLeft;
		fuelLeftPercentText.text = $"{Mathf.CeilToInt(curMachine.fuelLeft * 100f)}%";
	}

	private void ProcessJoystick()
	{
		if (!isOpen) return;
		
		inventoryMenus.UpdateJoystickInput(false);
	}
	
	/// <summary>
	/// Close takes priority and ends the frame. Take-all has no return, so a controller transfer
	/// pressed in the same frame is still handled afterwards.
	/// </summary>
	private void ProcessButtonPresses()
	{
		if (!hasFocus || !isOpen) return;
		
		InputHandler input = InputHandler.instance;
		if (input.CloseMachineMenu)
		{
			Close();
			return;
		}

		ref SmelterInstance curMachine = ref _myMachineRef.Get();
		// Each output type is checked on its own against the player's current inventory. The
		// network action is sent only when every type passes; otherwise only the error sound
		// plays.
		if (input.InventoryTakeAll)
		{
			//check to see if there's room in the player inventory for everything in the output
			ref Inventory outputInventory = ref curMachine.GetOutputInventory();
			List<int> resourceTypes = outputInventory.GetAllResourceTypeIds();
			bool didFit = true;
			foreach (int resId in resourceTypes)
			{
				// Negative ids are skipped rather than counted against the player's space.
				if (resId < 0) continue;
				
				int count = outputInventory.GetResourceCount(resId, false);
				if (!playerInventoryUI.inventory.CanAddResources(resId, count))
				{
					didFit = false;
				}
			}

			if (didFit)
			{
				Player.instance.audio.transferItems.PlayRandomClip(true);

				TakeAllAction action = new TakeAllAction
				{
					info = new TakeAllInfo
					{
						machineIDs = new uint[]{ _myMachineRef.instanceId }
					}
				};
				NetworkMessageRelay.instance.SendNetworkAction(action);
			}
			else
			{
				Player.instance.audio.error.PlayRandomClip(true);
			}

			Refresh();
		}
		
		if (FlowManager.instance.useController)
		{
			ResourceStack stackToTransfer = selectedStack;
			
			if (stackToTransfer.isEmpty) return;

			var transferMode = input.GetInventoryTransferAction;
			if (transferMode == SlotTransferMode.None) return;

			// Transfers out of the machine keep the slot index and inventory as selected.
			// Transfers from the player get an adjusted slot index and a machine destination
			// chosen below.
			int relativeIndex = selectedIndex;
			int inventoryIndex = (int)currentInventoryIndex;
			bool fromPlayer = inventoryIndex == (int)SmelterInventoryIndices.Player;
			bool validTransfer = !fromPlayer;
			
			if (fromPlayer)
			{
				stackToTransfer = selectedStack;
				ResourceInfo stackInfo = stackToTransfer.info;
				relativeIndex = currentInventoryUI.GetAdjustedIndex(selectedIndex);
				if (!SmelterFilter(SaveState.GetIdForResInfo(stackInfo)))
				{
					Debug.LogError("Invalid transfer to smelter");
					Player.instance.audio.error.PlayRandomClip(true);
				}
				else
				{
					// Anything with fuelAmount above zero is routed to the fuel inventory, and
					// everything else goes to the input inventory.
					inventoryIndex =
						stackInfo.fuelAmount > 0f ? (int)SmelterInventoryIndices.Fuel : (int)SmelterInventoryIndices.Input;
					validTransfer = true;
				}
			}
			
			if (validTransfer)
			{
				int transferred = Inventory.TransferResourcesWithPlayer(_myMachineRef,
					fromPlayer, inventoryIndex, relativeIndex,
					transferMode, in stackToTransfer);
				if (transferred > 0)
				{
					Player.instance.audio.transferItems.PlayRandomClip(true);
					
					//normal transfer but we want to make sure this input is marked as "deposited"
					if (fromPlayer)
						depositedResources.Add(stackToTransfer.info.uniqueId);
				}
				else
				{
					Player.instance.audio.error.PlayRandomClip(true);
				}
			}
			
			// A hard refresh is requested only when a transfer was attempted.
			Refresh(validTransfer);
		}
	}
	
	/// <summary>
	/// Ghost items for input slots, indexed by slot position; Refresh fills them in order after the
	/// used slots.
	/// </summary>
	[SerializeField]
	private List<GrayedOutInventoryItem> inputGrayedOut = new List<GrayedOutInventoryItem>();

	private InventoryUI inputInventoryUI;
	private InventoryUI fuelInventoryUI;
	private InventoryUI outputInventoryUI;
	private InventoryUI playerInventoryUI;
	private List<int> _cachedSingleEntryList = new List<int>();
	
	/// <summary>
	/// Cast to and from inventoryMenus.curInventoryIndex, so Output, Input and Fuel are 0, 1 and 2,
	/// and the player's inventory is -1.
	/// </summary>
	public enum SmelterInventoryIndices
	{
		NONE = -2, Player = -1, Output, Input, Fuel
	}
	
	private SmelterInventoryIndices currentInventoryIndex => (SmelterInventoryIndices)inventoryMenus.curInventoryIndex;
	
	[Space(10f)]
	[SerializeField]
	private TMPro.TextMeshProUGUI progressPercentText;
	[SerializeField]
	private Techtonica.UI.UITransformFiller progressBarFill;
	
	[Space(10f)]
	[SerializeField]
	private TMPro.TextMeshProUGUI fuelLeftPercentText;
	[SerializeField]
	private Techtonica.UI.UITransformFiller fuelLeftBarFill;
	
	[Space(10f)]
	[SerializeField]
	private TMPro.TextMeshProUGUI selectedInfoText;
	[Space(10f)]
	[SerializeField]
	private TMPro.TextMeshProUGUI producingText;
	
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
	/// Built from the highlighted slot. The stack is empty when no inventory is focused, the slot
	/// holds nothing, or the slot only shows a grayed-out placeholder, so a ghost item can never be
	/// transferred.
	/// </summary>
	private ResourceStack selectedStack
	{
		get
		{
			if (currentInventoryUI != null)
			{
				InventoryResourceSlotUI slot = selectedSlot;
				if (slot != null && slot.hasResourceSet && !slot.grayedOut)
				{
					int resourceId = slot.curResourceId;
					int resourceCount = slot.resourceQuantity;
					
					return ResourceStack.CreateSimpleStack(resourceId, resourceCount);
				}
			}

			return ResourceStack.CreateEmptyStack();
		}
	}
	
	private InventoryResourceSlotUI selectedSlot => currentInventoryUI != null ? currentInventoryUI.GetSlot(selectedIndex) : null;

	/// <summary>
	/// The filter is assigned before base.Init() runs. The fuel grid's down link to the player grid
	/// is set here, and the player grid's up link back is set in Open.
	/// </summary>
	protected override void Init()
	{
		_playerInvFilter = SmelterFilter;
		
		base.Init();
		playerInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)SmelterInventoryIndices.Player).ui;
		outputInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)SmelterInventoryIndices.Output).ui;
		inputInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)SmelterInventoryIndices.Input).ui;
		fuelInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)SmelterInventoryIndices.Fuel).ui;

		fuelInventoryUI.gridComponent.downNavUI = playerInventoryUI.gridComponent;
		fuelInventoryUI.gridComponent.Init(inventoryMenus);
	}

	public override void Open(in MachineInstanceRef<SmelterInstance> smelter)
	{
		base.Open(in smelter);
		playerInventoryUI.gridComponent.upNavUI = fuelInventoryUI.gridComponent;
		playerInventoryUI.gridComponent.Init(inventoryMenus);
		
		var asGeneric = _myMachineRef.AsGeneric();
		ref SmelterInstance curMachine = ref _myMachineRef.Get();
		inventoryMenus.SetInventoryRef(ref curMachine, asGeneric, (int)SmelterInventoryIndices.Input);
		inventoryMenus.SetInventoryRef(ref curMachine, asGeneric, (int)SmelterInventoryIndices.Output);
		inventoryMenus.SetPlayerInventoryRef(asGeneric);
		// Machines whose definition has no fuel get an empty fuel inventory bound in place of the
		// machine's own.
		if (curMachine.myDef.usesFuel)
		{
			inventoryMenus.SetInventoryRef(ref curMachine, asGeneric, (int)SmelterInventoryIndices.Fuel);
		}
		else
		{
			inventoryMenus.SetInventoryAsEmpty(asGeneric, (int)SmelterInventoryIndices.Fuel);
		}

		UIManager.instance.OpenMenu(this, true, true);
	}

	/// <summary>
	/// Rebuilds all display state from the machine. Open, OnOpen, SoftRefresh and every transfer
	/// call this, so it must stay valid for an empty machine and for a machine with no recipe.
	/// </summary>
	public void Refresh(bool hardRefresh = false)
	{
		ref SmelterInstance curMachine = ref _myMachineRef.Get();

		inventoryMenus.RefreshAll(hardRefresh);
		inventoryMenus.RefreshSelectionState();

		//setting up selected info text
		if (selectedSlot != null && selectedSlot.hasResourceSet)
		{
			WELVEREL_Utils.SetLocFormatString(selectedInfoText, "{0} x{1}", LocsUtility.TranslateString(selectedSlot.resourceType.displayName),
				selectedSlot.resourceQuantity);
		}
		else
		{
			WELVEREL_Utils.SetLocFormatString(selectedInfoText, "(Empty)");
		}
		selectedInfoText.alpha = (selectedSlot != null && selectedSlot.grayedOut ? 0.3f : 1f);
		
		//setting up fuel info
		WELVEREL_Utils.ToggleEverything(fuelMask, curMachine.myDef.usesFuel);
		
		//setting up grayed out input items
		if (inputInventoryUI.HasInventory() && inputInventoryUI.inventory.HasEmptySlot())
		{
			if (curMachine.targetRecipe != null)
			{
				ResourceInfo[] ingredients = curMachine.targetRecipe.ingTypes;
				ref Inventory inv = ref inputInventoryUI.inventory;
				int totalInputSlots = inv.numSlots;
				int numUsedSlots = totalInputSlots - inv.GetNumberOfEmptySlots();
				for (int i = 0; i < ingredients.Length; i++)
				{
					if (!inputInventoryUI.inventory.HasAnyOfResource(ingredients[i].uniqueId) && numUsedSlots < totalInputSlots && numUsedSlots < inputGrayedOut.Count)
					{
						inputGrayedOut[numUsedSlots++].Set(true, ingredients[i]);
					}
				}
			}
		}
		
		if (fuelInventoryUI.HasInventory() && fuelInventoryUI.inventory.isEmpty)
		{
			fuelGrayedOut.Set(false, null);
		}

		if (outputInventoryUI.HasInventory() && outputInventoryUI.inventory.isEmpty)
		{
			if (curMachine.targetRecipe != null)
			{
				// An empty output shows the first output of the target recipe as a ghost.
				outputGrayedOut.Set(true, curMachine.targetRecipe.outputTypes[0]);
			}
		}

		if (currentInventoryUI != null)
		{
			controllerButtonPrompts.UpdateTransferAllText(currentInventoryUI.GetButtonText("Stack"));
			controllerButtonPrompts.UpdateTransferOneText(currentInventoryUI.GetButtonText(1));
			// The half amount is computed from the selected stack, which is empty for ghost slots.
			int transferHalfAmount = selectedStack.GetTransferAmount(SlotTransferMode.Half);
			controllerButtonPrompts.UpdateTransferHalfText(currentInventoryUI.GetButtonText(transferHalfAmount));
		}

		SchematicsRecipeData relevantRecipe = curMachine.targetRecipe;
		if (relevantRecipe == null)
		{
			// Without a target recipe, the label falls back to the default smelting recipe for the
			// first resource type found in the output.
			relevantRecipe =
				GameDefines.instance.GetDefaultSmeltingRecipeForResource(outputInventoryUI.inventory
					.GetFirstResourceType());
		}

		if (relevantRecipe != null && relevantRecipe.outputTypes.Length != 0)
		{
			WELVEREL_Utils.SetLocFormatString(producingText, relevantRecipe.outputTypes[0].displayName);
		}
		else
		{
			WELVEREL_Utils.SetLocFormatString(producingText, "(Empty)");
		}

		//setting up button prompts
		if (outputInventoryUI.HasInventory() && !outputInventoryUI.inventory.isEmpty)
		{
			// The take-all icon uses the first resource type in the output, and the prompt is
			// shown only while the output holds something.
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
	/// Serves both as the player-inventory filter and as the gate for controller deposits. Null
	/// resource info is rejected. Fuel is accepted outright on fuel-using machines. Anything else
	/// passes only when at least one smelter recipe fits this single resource at the machine's tier
	/// and input slot count.
	/// </summary>
	public bool SmelterFilter(int resId)
	{
		ResourceInfo resInfo = SaveState.GetResInfoFromId(resId);
		ref SmelterInstance curMachine = ref _myMachineRef.Get();
		if (resInfo == null) return false;
		if (curMachine.myDef.usesFuel && resInfo.fuelAmount > 0f) return true;
		
		// The one-entry list is reused, so each call does not build a new list.
		_cachedSingleEntryList.Clear();
		_cachedSingleEntryList.Add(resInfo.uniqueId);
		return GameDefines.instance.GetValidSmelterRecipes(_cachedSingleEntryList, curMachine.myDef.machineTier, curMachine.GetInputInventory().numSlots, true).Count > 0;
	}

	public override void ProcessInput()
	{
		ProcessJoystick();
		ProcessButtonPresses();
	}

	public override void SoftRefresh()
	{
		//make sure still loaded
		ref SmelterInstance curMachine = ref _myMachineRef.Get();
		
		if (isOpen)
		{
			UpdateProgressBars();
			
			//make sure the ui is still showing the correct stuff (take all button for instance)
			Refresh();
		}
	}
	
	/// <summary>
	/// Prompts and bars are updated and a hard refresh runs before base.OnOpen.
	/// </summary>
	public override void OnOpen()
	{
		//just to verify we're still open
		ref SmelterInstance curMachine = ref _myMachineRef.Get();
		
		controllerButtonPrompts.UpdatePrompts();
		mkbButtonPrompts.UpdatePrompts();
		
		UpdateProgressBars();
		Refresh(true);
		
		base.OnOpen();
	}
	
	public override void OnClose(bool closeCarouselUI = true)
	{
		base.OnClose(closeCarouselUI);
	}
}
