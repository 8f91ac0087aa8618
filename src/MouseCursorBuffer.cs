/*
 * Tracks on the client which resource the mouse cursor holds, how many, and which machine or
 * player-inventory slot it came from, and turns clicks and scroll input into network actions. Each
 * public Try* method goes through CmdTransferResources and DoTransferResources to
 * DoTransferXResources, which picks the inventory and sends an ExchangeMachineAction for a machine
 * or a ModifyMouseBufferAction for the player inventory. The held count is written only by
 * InitStack, HandleCountChange and Clear. Scrolling builds up desiredCountChange, Update later
 * moves it into pendingCountChange and sends it, and HandleCountChange clears it when the new
 * count arrives.
 */
using System;
using UnityEngine;
using Mirror;

//Not networked, this is just how the client keeps track of what its holding+what it can do with that. 
//Note: this assumes the player can only hold one thing at a time, so its all server-authoritative 
[Serializable]
public class MouseCursorBuffer
{
    /// <summary>
    /// A type of -1 means nothing is held; Clear resets it to this value.
    /// </summary>
    public int type =-1;
    public int count;

    /// <summary>
    /// These start at -1 so the first Update after the buffer becomes active always pushes the
    /// stack to the cursor UI.
    /// </summary>
    private int prevCount = -1;
    private int prevType = -1;

	public bool isActive = false;
	/// <summary>
	/// pendingCountChange is a resize already sent and awaiting a new count; desiredCountChange is
	/// scroll input not yet sent.
	/// </summary>
	private int pendingCountChange = 0;
	private	int desiredCountChange = 0;

	public GenericMachineInstanceRef sourceMachine;
	public int sourceInventoryNum;
    public int sourceSlotNum;
    public ResourceStack uiStack { get { return ResourceStack.CreateSimpleStack(type, uiCount); } }
    /// <summary>
    /// The count shown before the reply arrives: count 10, pending +2 and desired -1 show 11.
    /// </summary>
    public int uiCount { get { return count + pendingCountChange + desiredCountChange; } }

	public static MouseCursorBuffer instance { get { return UIManager.instance.mouseCursor; } }

	/// <summary>
	/// Stops any toolbar drag first, then asks for the held stack to go back to its source slot.
	/// </summary>
	public void TryCancel()
	{
        if(Player.instance!=null)
            Player.instance.toolbar.CancelDrag();

        CmdCancel();
    }
    void CmdCancel()
    {
        DoCancel();
    }

    public void TryPickUpFromMachineSlot(GenericMachineInstanceRef targetMachine, int inventoryIndex, int slotNum, SlotTransferMode mode)
    {
        CmdTransferResources(mode, targetMachine,inventoryIndex, slotNum, true);
    }
    public void TryPickUpFromMyInventory(int slotNum, SlotTransferMode mode)
    {
		// The invalid machine reference makes CmdTransferResources treat the target as the player
		// inventory.
		CmdTransferResources(mode, GenericMachineInstanceRef.INVALID_REFERENCE,-1, slotNum, true);
    }

    public void TryTransferToSlot(GenericMachineInstanceRef targetMachine, int inventoryIndex, int slotNum, SlotTransferMode mode)
    {
        CmdTransferResources(mode, targetMachine,inventoryIndex, slotNum);
    }
    public void TryTransferToMachine(GenericMachineInstanceRef targetMachine, SlotTransferMode mode)
    { 
		// An inventory index of -1 reaches the deposit branch in DoTransferXResources, which sends
		// the exchange without a machine inventory.
		CmdTransferResources(mode, targetMachine,-1, -1);
    }
    public void TryTransferToMyInventorySlot(SlotTransferMode mode, int slotNum)
    {
		//Cancel orders by just putting it all back to same slot 
        CmdTransferResources(mode, GenericMachineInstanceRef.INVALID_REFERENCE,-1, slotNum);
    }
    public void TryTransferToMyInventory(SlotTransferMode mode)
    {
		//Cancel orders by just putting it all back to same slot 
		CmdTransferResources(mode,GenericMachineInstanceRef.INVALID_REFERENCE, -1, -1);
    }
    /// <summary>
    /// For drops, the amount follows the mode: count 7 gives 7 for All, 3 for Half and 1 for
    /// Single. Pickups, and any other mode, leave 0, so DoTransferXResources asks the source stack
    /// through GetTransferAmount.
    /// </summary>
    public void DoTransferResources(SlotTransferMode mode, uint machineId, int machineInventoryIndex, int targetSlotNum, bool isPickup, bool isPlayerInventory)
    {
        int numToTransfer = 0;

        if (!isPickup)
        {
            if (mode == SlotTransferMode.All || mode == SlotTransferMode.AllTypeForInventory)
                numToTransfer = count;
            else if (mode == SlotTransferMode.Half)
                numToTransfer = count / 2;
            else if (mode == SlotTransferMode.Single)
                numToTransfer = count > 0 ? 1 : 0;
        }
        DoTransferXResources(numToTransfer, mode, machineId, machineInventoryIndex,targetSlotNum, isPickup, isPlayerInventory);
    }

    //Should only be called from above wrapper or actions 
    void DoTransferXResources(int numToTransfer, SlotTransferMode modeContext, uint machineId, int machineInventoryIndex, int targetSlotNum, bool isPickup, bool isPlayerInventory,bool clearBuffer=false)
    {
        // Stays invalid on the player-inventory path, so InitSlotAssociation then records an
        // invalid machine, which later marks the source as the player inventory.
        IMachineInstanceRef machineRef = MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE;
        Inventory[] invs;
        Inventory inv;


        if (isPlayerInventory)
        {
            inv = Player.instance.inventory.myInv;
        }
        else
        {

            if (!MachineManager.instance.GetRefFromId(machineId, out machineRef))
            {
                Debug.LogError($"Machine {machineId} no longer exists!");
                return;
            }
            // Without an inventory index a pickup is refused, but a deposit is still sent and the
            // receiving side places it.
            if (machineInventoryIndex < 0)
            {
                if (isPickup)
                {
                    Debug.LogError("Trying to pickup from inventory without a slot specified!");
                    return;
                }
                    
                Debug.Log("Trying to send deposit to machine without inventory index specified action");

                ExchangeMachineAction depositAction = new ExchangeMachineAction()
                {

                    directExchange = false,
                    info = new ExchangeMachineInfo
                    {
                        addingToMachine = true,
                        destInventorySlot = targetSlotNum,
                        inventoryIndex = machineInventoryIndex,
                        machineID = machineId,
                        quantity = numToTransfer,
                        resID = type
                    }
                };
                NetworkMessageRelay.instance.SendNetworkAction(depositAction);
                return;
            }

            invs = machineRef.GetInventoriesList();
            // Only the upper bound is checked here because negative indexes returned above.
            if (invs.Length > machineInventoryIndex)
                inv = invs[machineInventoryIndex];
            else
            {
                Debug.LogError($"Couldn't find inventory at {machineInventoryIndex}");
                return;
            }

        }

        ref ResourceStack[] ss = ref inv.myStacks; 
        // An out-of-range slot is turned into -1 rather than aborting, so a pickup falls to the
        // isActive check below and a drop is sent with slot -1.
        if (targetSlotNum >= ss.Length)
        {
            Debug.LogError($"Trying to interact with player slot#{targetSlotNum}/{ss.Length}");
            targetSlotNum = -1;
        }
        if (targetSlotNum != -1 && isPickup)
        {
        		// Picking up from a named slot that is empty sends nothing.
        		if(ss[targetSlotNum].isEmpty)
		        {
		            Debug.LogError($"Trying to pickup from an empty player slot#{targetSlotNum}/{ss.Length}");
		            return;
                }

            ref ResourceStack stack = ref ss[targetSlotNum];

            //Adjust interim values as necessary
            if (numToTransfer <= 0)
                numToTransfer = stack.GetTransferAmount(modeContext);

            // Only the first pickup fixes the type and source; later pickups into an active buffer
            // keep both, which scroll resizing and cancel depend on.
            if (!isActive)
            {
                type = stack.id;
                InitSlotAssociation(machineRef.AsGeneric(), machineInventoryIndex, targetSlotNum);

            }
        }
        else if(isPickup)
        {
		    // With no usable slot, a pickup is only sent when something is already held, since
		    // type then names the resource.
		    if(!isActive)
            {
                Debug.LogError($"Trying to pickup from inventory without a slot specified!");
                return;
            }
        }
        if (!isPlayerInventory)
        {
            // Both slot fields get the target slot, and addingToMachine is the reverse of
            // isPickup.
            ExchangeMachineAction exAction = new ExchangeMachineAction()
            {
                directExchange = false,
                mode = modeContext,
                clearBuffer = clearBuffer,
                info = new ExchangeMachineInfo
                {
                    addingToMachine = !isPickup,
                    destInventorySlot = targetSlotNum,
                    sourceInventorySlot = targetSlotNum,
                    inventoryIndex = machineInventoryIndex,
                    machineID = machineId,
                    quantity = numToTransfer,
                    resID = type
                }

            };

            NetworkMessageRelay.instance.SendNetworkAction(exAction);

        }
        else
        {

            ModifyMouseBufferAction action = new ModifyMouseBufferAction()
            {
                clearBuffer = clearBuffer,
                inventorySlot = targetSlotNum,
                isPickup = isPickup,
                quantity = numToTransfer,
                mode = modeContext,
                resID = type
            };
            NetworkMessageRelay.instance.SendNetworkAction(action);
        }

    }


    /// <summary>
    /// Called only from HandleCountChange once the held count has dropped to zero; it also empties
    /// the cursor graphic.
    /// </summary>
    void Clear()
    {
        isActive = false;
		pendingCountChange=0;
		desiredCountChange=0;
        count = 0;
        type = -1;

        UIManager.instance.cursorUI.SetCursorToNull();
    }


   	void CmdTransferResources(SlotTransferMode mode, GenericMachineInstanceRef machine, int machineInventoryIndex, int targetSlotNum, bool isPickup = false)
	{
        // An invalid machine reference stands for the player's own inventory.
        bool isPlayerInventory= machine.IsValid() == false;
        
		DoTransferResources(mode,machine.instanceId,machineInventoryIndex, targetSlotNum, isPickup,isPlayerInventory);

	}
	public void InitSlotAssociation(GenericMachineInstanceRef newSourceMachine, int newSourceInventoryNum, int newSourceSlotNum)
	{
		isActive = true;

		sourceMachine = newSourceMachine;
		sourceInventoryNum = newSourceInventoryNum;
        sourceSlotNum = newSourceSlotNum;
    }
	/// <summary>
	/// Sets type and count from a slot but leaves the source association unchanged.
	/// </summary>
	public void InitStack(NetworkInventorySlot slot)
	{
		type = slot.resID;
		count = slot.quantity;

		isActive = true;
	}
	/// <summary>
	/// Must run every frame. Scroll input changes desiredCountChange, and once more than 0.5 s has
	/// passed since the last change with nothing pending, the change is sent. While a resize is
	/// pending the timer keeps running, so the next change goes out as soon as the reply clears it.
	/// </summary>
	public void Update()
	{
		if(isActive)
		{

        if(InputHandler.instance.MouseScrollBackwards)
            TryAdjustStackCount(-1);
        else if(InputHandler.instance.MouseScrollForward)
            TryAdjustStackCount(1);

			if(desiredCountChange!= 0)
			{
				_timeSinceLastIncrementChange+=Time.deltaTime;

				if(_timeSinceLastIncrementChange>.5f)
				{
					if(pendingCountChange==0)
						CmdChangeHeldStackSize();
				}
			}
		

			// The cursor UI is only refreshed when the shown count or type changes.
			if(uiCount!=prevCount || type !=prevType)
			    UIManager.instance.cursorUI.SetCursorResourceStack(uiStack);
            

            prevType = type;
            prevCount = uiCount;

		}
	}
    /// <summary>
    /// Example: count 5, nothing pending, 3 more in the source, scroll +1 gives cur 5, clampedNum
    /// 6, limit 8, so desired becomes +1. Results are clamped to at least 0, and above count to
    /// count plus what the source holds, minus pending.
    /// </summary>
    public void TryAdjustStackCount(int numChanged)
    { 
        int cur = count + desiredCountChange + pendingCountChange; 
        int clampedNum = cur + numChanged;


        if(clampedNum<0)
            clampedNum = 0;

        if(clampedNum>count)
        {
            int possibleAmount = count  + GetNumAvailableToPickUp() - pendingCountChange;
            if(clampedNum > possibleAmount)
                clampedNum = possibleAmount;
        }

        if(clampedNum!=cur)
        { 
            
            // Stored relative to count plus pending so that uiCount equals clampedNum.
            desiredCountChange = (clampedNum-(count+pendingCountChange));
            
            // Restarting the timer delays sending until scrolling pauses for half a second.
            _timeSinceLastIncrementChange = 0;
        }

    }
    /// <summary>
    /// Moving desired into pending before sending keeps Update from sending again until
    /// HandleCountChange clears pending.
    /// </summary>
    void CmdChangeHeldStackSize()
    {
        pendingCountChange = desiredCountChange;
        desiredCountChange =0;

        DoChangeHeldStackSize( pendingCountChange);
    }

    /// <summary>
    /// Sends the whole held count back to the source slot with clearBuffer set; the local count is
    /// left unchanged until a reply arrives.
    /// </summary>
    public void DoCancel()
    {
        if (isActive)
        {
            DoTransferXResources(count, SlotTransferMode.None, sourceMachine.instanceId, sourceInventoryNum, sourceSlotNum, false, !sourceMachine.IsValid(),true);
        }

    }

	//deltaCount is positive if expected to increase stack size
    bool DoChangeHeldStackSize(int deltaCount)
    {
        // The pending change stays until the server replies with a new count, so only one resize
        // is in flight at a time.

        bool isActionValid = deltaCount != 0;
        bool isPlayerInventory = !sourceMachine.IsValid();
        if(deltaCount>0)//pick up from same as initial 
        {


            // This local shadows the field; this.count is the held amount.
            int count =  GetNumAvailableToPickUp();
            deltaCount = Math.Min(deltaCount, count);
            // Also capped by room in the stack: max 50, held 48, wanted 5 with 10 available gives
            // 2.
            deltaCount = Math.Min(deltaCount, SaveState.GetResInfoFromId(type).maxStackCount - this.count);
            isActionValid = deltaCount > 0;

            if(isActionValid)
                DoTransferXResources(deltaCount, SlotTransferMode.None, sourceMachine.instanceId, sourceInventoryNum,sourceSlotNum, true, isPlayerInventory);


        }
        else if (deltaCount<0)//put back where it came from 
        {
            // Cannot put back more than is held: -8 with 5 held becomes -5, sent as a deposit of
            // 5.
            deltaCount = -Math.Min(-deltaCount, this.count);
            isActionValid=deltaCount<0;
            if (isActionValid)
            { 
                deltaCount = WELVEREL_Utils.Abs(deltaCount);
                DoTransferXResources(deltaCount, SlotTransferMode.None, sourceMachine.instanceId, sourceInventoryNum, sourceSlotNum, false, isPlayerInventory);
            }

        }
        // Clearing pending when nothing was sent lets Update send the next desired change.
        if(!isActionValid)
            pendingCountChange = 0;
        return isActionValid;


    }
    /// <summary>
    /// Counts the held type in the source inventory; a machine that fails Verify counts as 0.
    /// </summary>
    public int GetNumAvailableToPickUp()
    {

        if (sourceMachine.IsValid() == false)
        {
            return Player.instance.inventory.GetResourceCount(type, false);
        }
        else if (sourceMachine.Verify())
        {
            return sourceMachine.GetInventory(sourceInventoryNum).GetResourceCount(type, false);
        }

        return 0;
    }
   
	/// <summary>
	/// Seconds since the last scroll changed desiredCountChange; read by Update.
	/// </summary>
	float _timeSinceLastIncrementChange = 0;
	
	

   
    /// <summary>
    /// Applies a new held count and clears the pending resize. A player-initiated change that
    /// leaves 0 or fewer and did not increase the count empties the buffer.
    /// </summary>
    public void HandleCountChange(int newCount, bool playerInitiated)
    {
        int delta = newCount - count;

        count = newCount;
        pendingCountChange = 0;
        if( playerInitiated )
        {
            if(count <= 0 && delta<=0)
            {
                Clear();
                return;
            }
        }
    }


}
