/*
 * Runs the two-pane chest menu, with the player inventory on one side and the chest's output
 * inventory on the other, sharing one selection through inventoryMenus. Each frame ProcessInput
 * handles joystick navigation first and then button actions. Transfers go through
 * Inventory.TransferResourcesWithPlayer, while take-all and limit changes are sent as network
 * actions, and Refresh then redraws slots, limit masks, prompts and the selection graphic. Limit
 * editing is a mode: StartSettingStorageLimit saves the machine's limit in oldSlotLimit, hovering
 * or navigating moves curLimit and the masks, and StopSettingLimit either sends the new limit or
 * drops it. Init caches the two InventoryUI references that the other methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class InventoryNavigator : MachineMenuWithInventoryUI<ChestInstance> {
	/// <summary>
	/// Values are the inventory indices given to inventoryMenus; a negative index marks the player
	/// side, which Set and ProcessButtonPresses test with "&lt; 0".
	/// </summary>
	public enum StorageInventoryIndices {
		NONE = -2,
		Player = -1,
		Output = 0,
	}
	//UI refs
	InventoryUI playerInventoryUI;
	InventoryUI otherInventoryUI;
	[SerializeField] MouseInteraction playerBackdrop;
	[SerializeField] MouseInteraction storageBackdrop;

	public override MachineTypeEnum GetMachineEnumType() {
		return MachineTypeEnum.Chest;
	}
	[SerializeField] Button playerSortButton;

	//Storage limit stuff
	[SerializeField] Button storageLimitClearButton;
	[SerializeField] Button storageLimitSetButton;
	[SerializeField] Button storageLimitSetButtonHilit;
	[SerializeField] Button storageLimitCancelButton;
	[SerializeField] MouseInteraction storageLimitClickReceiver;

	[Space(10)]
	[SerializeField]
	InventoryAndCraftingUI pauseMenuUI;

	[Header("UI Refs")]
	[SerializeField] TextMeshProUGUI selectedInfoText;
	[SerializeField] TextMeshProUGUI limitText;
	[SerializeField] CanvasGroup resSelectedCG;
	[SerializeField] CanvasGroup emptySelectionCG;
	[Space(10)]
	[SerializeField] List<GameObject> turnOffWhenJustPlayerInventory;

	[Space(10)]
	[SerializeField] CanvasGroup hotkeyAssignGroup;
	[SerializeField] CanvasGroup moveAssignGroup;
	[SerializeField] CanvasGroup exitMenuGroup;
    [SerializeField] CanvasGroup cancelGroup;

	[Header("Button Prompts")]
	[SerializeField] ControllerInventoryButtonPrompts controllerButtonPrompts;
	[SerializeField] MKBInventoryButtonPrompts mkbButtonPrompts;

	[Space(10)]
	[SerializeField] ButtonPromptUI sortInventoryBP;
	[SerializeField] ButtonPromptUI sortChestBP;
	[SerializeField] ButtonPromptUI limitStorageBP;
	[SerializeField] ButtonPromptUI clearLimitBP;
	[Space(10)]
	[SerializeField] ButtonPromptUI grabDropStackBP;
	[SerializeField] ButtonPromptUI grabDrop1BP;

	#region Logic
	/// <summary>
	/// Rebuilt from the slot at selectedIndex on every read, so a read after a transfer sees the
	/// new contents; returns an empty stack if there is no current UI, or the slot is empty or
	/// grayed out.
	/// </summary>
	ResourceStack selectedStack {
		get {
			if(currentInventoryUI != null) {
				InventoryResourceSlotUI slot = currentInventoryUI.GetSlot(selectedIndex);
				if(slot != null && slot.hasResourceSet && !slot.grayedOut) return ResourceStack.CreateSimpleStack(slot.curResourceId, slot.resourceQuantity);
			}
			return ResourceStack.CreateEmptyStack();
		}
	}
	/// <summary>
	/// Limit to restore on cancel; curLimit holds the candidate while settingLimit is true, and 0
	/// means no limit.
	/// </summary>
	int oldSlotLimit = 0;
	bool settingLimit = false;
	bool canUseSlotLimits = false;
	int curLimit;

	/// <summary>
	/// If the selection moves while a limit is being set, the new slot index becomes the limit,
	/// e.g. moving to slot 5 masks slots 5 and up.
	/// </summary>
	void ProcessJoystick() {
		if(!hasFocus || !isOpen) return;

		Vector2Int before = inventoryMenus.selectedCoords;


		inventoryMenus.UpdateJoystickInput(settingLimit);

		if(settingLimit && before != inventoryMenus.selectedCoords) {
			UpdateLimitedSlots(inventoryMenus.curSlotIndex);
		}
	}

	/// <summary>
	/// A limit of 0 unmasks every chest slot; otherwise slots with index &gt;= limit are masked, so
	/// a limit of 3 on ten slots leaves 0 to 2 open and masks 3 to 9. Then shows the limit buttons
	/// and prompts for the current mode.
	/// </summary>
	void UpdateLimitedSlots(int limit) {
		curLimit = limit;

		if(limit == 0) {
			for(int i =0; i<otherInventoryUI.activeSlots.Count; i++) 
				otherInventoryUI.activeSlots[i].SetSlotLimitMask(false);
		} else {
			//At under the limit, set the mask to false
			for(int i =0; i<otherInventoryUI.activeSlots.Count; i++) 
				otherInventoryUI.activeSlots[i].SetSlotLimitMask(i >= limit);
		}

		bool hasLimit = limit != 0;

		if(canUseSlotLimits) {
			if(settingLimit) {
				WELVEREL_Utils.ToggleActive(storageLimitClearButton.gameObject, false);
				WELVEREL_Utils.ToggleActive(storageLimitSetButtonHilit.gameObject, true);
				WELVEREL_Utils.ToggleActive(storageLimitSetButton.gameObject, false);
				WELVEREL_Utils.ToggleActive(storageLimitCancelButton.gameObject, true);

				otherInventoryUI.Set(-1);

				WELVEREL_Utils.ToggleActive(limitStorageBP.gameObject, true);
				WELVEREL_Utils.ToggleActive(clearLimitBP.gameObject, hasLimit);

			} else {
				WELVEREL_Utils.ToggleActive(storageLimitClearButton.gameObject, true);
				// In normal mode the clear button stays visible but can only be pressed when a
				// limit exists.
				storageLimitClearButton.interactable = hasLimit;
				WELVEREL_Utils.ToggleActive(storageLimitSetButton.gameObject, true);
				WELVEREL_Utils.ToggleActive(storageLimitSetButtonHilit.gameObject, false);
				WELVEREL_Utils.ToggleActive(storageLimitCancelButton.gameObject, false);

				WELVEREL_Utils.ToggleActive(limitStorageBP.gameObject, true);
				WELVEREL_Utils.ToggleActive(clearLimitBP.gameObject, hasLimit);

			}
		} else {
			// Chests whose definition lacks canLimit hide every limit control.
			WELVEREL_Utils.ToggleActive(storageLimitClearButton.gameObject, false);
			WELVEREL_Utils.ToggleActive(storageLimitSetButtonHilit.gameObject, false);
			WELVEREL_Utils.ToggleActive(storageLimitSetButton.gameObject, false);
			WELVEREL_Utils.ToggleActive(storageLimitCancelButton.gameObject, false);
			WELVEREL_Utils.ToggleActive(limitStorageBP.gameObject, false);
			WELVEREL_Utils.ToggleActive(clearLimitBP.gameObject, false);
		}
	}

	void ProcessButtonPresses() {
		if(!hasFocus || !isOpen) return;

		// Close does not return early, so the checks below still run in this frame.
		if(InputHandler.instance.CloseMachineMenu) {
			Close();
		}

		if(canUseSlotLimits && InputHandler.instance.InventoryClearSlotLimit) {
			StorageLimitClearCommand();
		}
		// A second press applies the candidate limit, unlike StorageLimitSetCommand, which drops
		// it.
		if(canUseSlotLimits && InputHandler.instance.InventorySetLimit) {
			if(settingLimit) StopSettingLimit(true);
			else {
				int useSlotLimit = _myMachineRef.Get().restrictInputToSlots;
				StartSettingStorageLimit(useSlotLimit);
			}
		}

		// Checks each resource type in the chest against the player inventory. If any full count
		// does not fit, only the error sound plays and nothing is sent; e.g. two types where one
		// fits and one does not still gives the error. Refresh runs either way.
		if(InputHandler.instance.InventoryTakeAll && otherInventoryUI.HasInventory()) {
			//Avoid creating extra work for computing output count here by just sending the TakeAllAction to the server
			ref Inventory otherInv = ref otherInventoryUI.inventory;
			ref Inventory myInv = ref playerInventoryUI.inventory;
			List<int> allResources = otherInv.GetAllResourceTypeIds();
			bool somethingTakeable = false;
			bool somethingBlocked = false;

			foreach(int allRes in allResources) {
				// Negative type ids are skipped.
				if(allRes < 0) continue;
					

				int resCount = otherInv.GetResourceCount(allRes);
				if(myInv.CanAddResources(allRes, resCount)) {
					somethingTakeable = true;
				} else {
					somethingBlocked = true;
				}

			}
			if(somethingBlocked) {
				Player.instance.audio.error.PlayRandomClip(true);
			} else if(somethingTakeable) {
				Player.instance.audio.transferItems.PlayRandomClip(true);
				NetworkMessageRelay.instance.SendNetworkAction(new TakeAllAction() {info = new TakeAllInfo() { machineIDs = new uint[] { _myMachineRef.instanceId } } });
			}

			Refresh();
		}

		// Sorts whichever inventory holds the selection.
		if(InputHandler.instance.input.GetButtonDown(133)) currentInventoryUI.SortCommand();
		// Controller-only transfer of the selected stack; isOtherInv is true when the selection is
		// on the player side, i.e. a negative index.
		if(FlowManager.instance.useController && otherInventoryUI.HasInventory()) {
			ResourceStack stack = selectedStack;
			if(!stack.isEmpty) {
				int invIndex = currentInventoryUI.inventoryIndex;
				bool isOtherInv = invIndex < 0;
				SlotTransferMode actionMode = InputHandler.instance.GetInventoryTransferAction;
				if(actionMode != SlotTransferMode.None) {
					stack = selectedStack;
					Inventory.TransferResourcesWithPlayer(_myMachineRef, isOtherInv, invIndex, selectedIndex, actionMode, in stack, -1);
					Refresh();
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// menuBackdrop is assigned before base.Init so base initialisation gets the storage backdrop.
	/// Looks up both UIs by enum index, installs the slot callback overrides, and links the chest
	/// grid's left navigation to the player grid.
	/// </summary>
	protected override void Init() {
		menuBackdrop = storageBackdrop;
		base.Init();
		playerInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)StorageInventoryIndices.Player).ui;
		otherInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)StorageInventoryIndices.Output).ui;

		playerInventoryUI.overrideCallbacks = OverridePlayerSlotCallbacks;
		otherInventoryUI.overrideCallbacks = OverrideInventorySlotCallbacks;

		playerBackdrop.SetCallbacks(null, null, InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, true), InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, false), null);
		otherInventoryUI.gridComponent.leftNavUI = playerInventoryUI.gridComponent;
		otherInventoryUI.gridComponent.Init(inventoryMenus);

		// Bound to the global player inventory UI's grid, not to playerInventoryUI.
		playerSortButton.onClick.AddListener(UIManager.instance.playerInventoryUI.inventoryUI.gridComponent.SortCommand);
	}

	/// <summary>
	/// Links the player grid's right navigation to the chest grid and re-inits it on every open.
	/// Limits are allowed only for a valid reference whose definition has canLimit.
	/// </summary>
	public override void Open(in MachineInstanceRef<ChestInstance> machineRef) {
		base.Open(machineRef);
		playerInventoryUI.gridComponent.rightNavUI = otherInventoryUI.gridComponent;
		playerInventoryUI.gridComponent.Init(inventoryMenus);
		canUseSlotLimits = _myMachineRef.IsValid() && _myMachineRef.Get()._myDef.canLimit;
		UIManager.instance.OpenMenu(this, true);
	}

	/// <summary>
	/// Does nothing while closed. Inventories are refreshed before the limit is read; while a limit
	/// is being set, the pending curLimit is drawn so the machine's stored value does not overwrite
	/// it.
	/// </summary>
	public void Refresh(bool hardRefresh = false) {
		if(!isOpen) return;

		inventoryMenus.RefreshAll(hardRefresh);
		inventoryMenus.RefreshSelectionState();

		oldSlotLimit = _myMachineRef.Get().restrictInputToSlots;
		UpdateLimitedSlots(settingLimit ? curLimit : oldSlotLimit);

		controllerButtonPrompts.UpdatePrompts();
		mkbButtonPrompts.UpdatePrompts();

		mkbButtonPrompts.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);

		if(currentInventoryUI != null) {
			// Only the sort prompt for the side holding the selection is shown.
			bool onPlayerSide = currentInventoryUI.ui == playerInventoryUI;
			sortChestBP.gameObject.SetActive(!onPlayerSide);
			sortInventoryBP.gameObject.SetActive(onPlayerSide);

			controllerButtonPrompts.UpdateTransferAllText(currentInventoryUI.GetButtonText("Stack"));
			controllerButtonPrompts.UpdateTransferOneText(currentInventoryUI.GetButtonText("1"));
			// Half prompt text is computed from the selected stack's Half transfer amount.
			int half = selectedStack.GetTransferAmount(SlotTransferMode.Half);
			controllerButtonPrompts.UpdateTransferHalfText(currentInventoryUI.GetButtonText(half));
		}

		UpdateInventoryButtonPromptLayouts(controllerButtonPrompts, mkbButtonPrompts);

		Set();
	}

	//This sets the "selected slot" UI graphic
	void Set() {
		//if the left nav meun is NULL we aren't using the pause menu so use that "no machine selected" selection lookalike
		if(pauseMenuUI == null) {
			// Without a pause menu, highlights selectedIndex on the side holding the selection and
			// clears the other side's highlight. With a pause menu, only the player-side case is
			// handled here and the transfer prompts are left as they are.
			if(currentInventoryUI.inventoryIndex < 0) {
				playerInventoryUI.Set(selectedIndex);
				if(otherInventoryUI.HasInventory()) {
					otherInventoryUI.Set();
				}
				
			} else {
				playerInventoryUI.Set();
				if(otherInventoryUI.HasInventory()) {
					otherInventoryUI.Set(selectedIndex);
				}
			}
			UpdateSelectedText();
			controllerButtonPrompts.ToggleAllTransferPrompts(!selectedStack.isEmpty);
		} else {
			if(currentInventoryUI.inventoryIndex < 0) {
				playerInventoryUI.Set(selectedIndex);
				if(otherInventoryUI.HasInventory()) {
					otherInventoryUI.Set();
				}
			}
			UpdateSelectedText();
		}
	}

	#region IMenu implementation
	public override void ProcessInput() {
		ProcessJoystick();
		ProcessButtonPresses();
	}
	public override void SoftRefresh() {
		Refresh();
	}
	/// <summary>
	/// A pending limit edit is cancelled first, so the masks revert and the click receiver is
	/// hidden before the chest UI is emptied with an invalid reference.
	/// </summary>
	public override void OnClose(bool closeCarouselUI = true) {
		if(settingLimit) StorageLimitCancelCommand();
		base.OnClose(closeCarouselUI);
		otherInventoryUI?.SetAsEmpty(GenericMachineInstanceRef.INVALID_REFERENCE, 0, true);
		MouseCursorBuffer.instance.TryCancel();
	}
	/// <summary>
	/// A non-chest reference logs an error and returns before any inventory is bound.
	/// </summary>
	public override void OnOpen() {
		base.OnOpen();

		GenericMachineInstanceRef thisRef = GetGenericMachineRef();

		//Other inventory stuff that's different from ProcessingInputUI:
		if(_myMachineRef.typeIndex != MachineTypeEnum.Chest) {
			Debug.LogError($"Can't open {_myMachineRef} because it's not a storage type!");
			return;
		}

		// Binds the chest's inventory to the Output index, then the player inventory.
		inventoryMenus.SetInventoryRef(ref _myMachineRef.Cast<ChestInstance>().Get(), thisRef, (int)StorageInventoryIndices.Output);
		inventoryMenus.SetPlayerInventoryRef(thisRef);

		// These objects are shown only when the chest side has an inventory.
		foreach(GameObject go in turnOffWhenJustPlayerInventory) go.SetActive(otherInventoryUI.HasInventory());


		// A hard refresh is done on open.
		Refresh(true);
		Set();
	}
	#endregion
	/// <summary>
	/// Shows "name xN" for the selected stack, or the empty-selection group.
	/// </summary>
	void UpdateSelectedText() {
		if(!selectedStack.isEmpty) {
			WELVEREL_Utils.SetLocFormatString(selectedInfoText, "{0} x{1}", LocsUtility.TranslateString(selectedStack.info.displayName), selectedStack.count);
			WELVEREL_Utils.ToggleAlpha(emptySelectionCG, false);
			WELVEREL_Utils.ToggleAlpha(resSelectedCG, true);
		} else {
			WELVEREL_Utils.ToggleAlpha(emptySelectionCG, true);
			WELVEREL_Utils.ToggleAlpha(resSelectedCG, false);
		}
	}

	#region Storage limit commands
	/// <summary>
	/// Sets curLimit to 0 and then applies it, so a resize to 0 is sent whenever the machine has a
	/// limit, even when not in limit mode.
	/// </summary>
	public void StorageLimitClearCommand() {
		UpdateLimitedSlots(0);
		StopSettingLimit(true);
	}
	/// <summary>
	/// For the on-screen button, a second press leaves limit mode without applying.
	/// </summary>
	public void StorageLimitSetCommand() {
		if(settingLimit) {
			StopSettingLimit(false);
		} else {
			int useSlotLimit = _myMachineRef.Get().restrictInputToSlots;
			StartSettingStorageLimit(useSlotLimit);
		}
	}
	/// <summary>
	/// Moves the selection to the chest slot at the current limit and masks from there. The
	/// full-screen click receiver cancels when clicked, and settingLimit is set only after these
	/// steps.
	/// </summary>
	void StartSettingStorageLimit(int currentMachineSettingLimit) {
		oldSlotLimit = currentMachineSettingLimit;
		inventoryMenus.SetToInventoryIndex((int)StorageInventoryIndices.Output, otherInventoryUI.gridComponent.GetCoords(oldSlotLimit));
		UpdateLimitedSlots(oldSlotLimit);

		storageLimitClickReceiver.gameObject.SetActive(true);
		storageLimitClickReceiver.SetCallbacks(null, null, StorageLimitCancelCommand, null, null);

		settingLimit = true;
	}
	/// <summary>
	/// Sends a resize only if applyChanges is true, the reference is valid and curLimit differs
	/// from the machine's limit; in every case it hides the click receiver and leaves limit mode.
	/// </summary>
	void StopSettingLimit(bool applyChanges) {
		if(applyChanges && _myMachineRef.IsValid() && _myMachineRef.Get().restrictInputToSlots != curLimit) {
			ResizeStorageLimitAction resAction = new ResizeStorageLimitAction() {
				info = new ResizeStorageLimitInfo() { 
					machineID = _myMachineRef._instanceId,
					targetLimit = curLimit
				}
			};
			NetworkMessageRelay.instance.SendNetworkAction(resAction);
		}
		storageLimitClickReceiver.gameObject.SetActive(false);
		settingLimit = false;
	}
	/// <summary>
	/// Restores the masks to the limit saved at start. The null check covers calls made before Init
	/// has cached the UIs.
	/// </summary>
	public void StorageLimitCancelCommand() {
		if(otherInventoryUI != null) {
			UpdateLimitedSlots(oldSlotLimit);
			if(settingLimit) {
				StopSettingLimit(false);
			}
		}
	}
	#endregion

	#region Inventory control stuff

	/// <summary>
	/// A left click on a player slot first cancels any pending limit edit and then does the normal
	/// click.
	/// </summary>
	public void OverridePlayerSlotCallbacks(InventoryResourceSlotUI slot, int index) {
		InventoryGridUI gc = playerInventoryUI.gridComponent;
		slot.SetCallbacks(() => gc.MouseOverCallback(index, true), () => gc.MouseOverCallback(index, false), () => {
			if(settingLimit) StorageLimitCancelCommand();
			gc.HandleClickSlot(index, true);
		}, () => gc.HandleClickSlot(index, false), null);
	}
	/// <summary>
	/// While a limit is being set, hovering a chest slot makes its index the limit and a left click
	/// applies it; right click always does the normal slot action.
	/// </summary>
	public void OverrideInventorySlotCallbacks(InventoryResourceSlotUI slot, int index) {
		InventoryGridUI gc = otherInventoryUI.gridComponent;
		slot.SetCallbacks(() => {
			if(settingLimit) UpdateLimitedSlots(index);
			else gc.MouseOverCallback(index, true);
		}, () => gc.MouseOverCallback(index, false), () => {
			if(settingLimit) StopSettingLimit(true);
			else gc.HandleClickSlot(index, true);
		}, () => gc.HandleClickSlot(index, false), null);
	}

	#endregion
}
