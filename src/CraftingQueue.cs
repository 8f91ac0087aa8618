/*
 * Holds a player's queue of hand-crafting jobs and advances the front job each frame. It keeps two
 * ledgers keyed by resource id: expectedReturns, the output that queued jobs will hand to the
 * inventory, and returnablesOnCancel, the ingredients refunded if the queue is cleared. Init must
 * run first, or UpdateQueue does nothing. Enqueue books each job's consumed and output counts into
 * the ledgers, UpdateQueue settles them on the server as jobs finish, and ClearQueue refunds the
 * cancel ledger. SetInfo and SetClientQueue flatten and rebuild the queue for clients, and
 * ReadFromSaveData restores it from a save.
 */
using System.Collections.Generic;
using UnityEngine;

public class CraftingQueue
{
    private List<QueuedCraftable> craftQueue     = new List<QueuedCraftable>();
    private float                 _curTimer;
    /// <summary>
    /// Maps a resource id to the count that queued jobs will still output; CompleteCrafting moves
    /// this count into the inventory.
    /// </summary>
    public Dictionary<int, int>   expectedReturns= new Dictionary<int, int>();
    private PlayerCrafting        crafting;
    private InventoryWrapper      inventory;
    private bool                  init;


    /// <summary>
    /// Scratch buffer reused by SetInfo to flatten the queue; it is emptied at the end of each
    /// call.
    /// </summary>
    [System.NonSerialized]
    private List<QueuedCraftable.ResCount> _cachedQueueList = new List<QueuedCraftable.ResCount>();
    
    public float curTimer => _curTimer;

    public bool isEmpty => craftQueue.Count == 0;

    /// <summary>
    /// Counts pending craft steps: every queued job's toCraft entries, minus the steps the front
    /// job is already past. E.g. jobs with 3 and 2 entries and curIndex 1 on the front give 5 - 1 =
    /// 4.
    /// </summary>
    public int GetNumCraftSteps()
    {
        int num = 0;
        for (int i = craftQueue.Count - 1; i >= 0; i--)
        {
            num += craftQueue[i].toCraft.Count;
        }

        // Guarding on num > 0 keeps craftQueue[0] from being read on an empty queue.
        if (num > 0)
        {
            num -= craftQueue[0].curIndex;
        }

        return num;
    }
    
    public List<QueuedCraftable> GetQueue() => craftQueue;

    /// <summary>
    /// Replaces the cancel ledger with a fresh dictionary and stores the crafting owner and the
    /// inventory; the init flag lets UpdateQueue start.
    /// </summary>
    public void Init(PlayerCrafting crafting, InventoryWrapper playerInventory)
    {
        returnablesOnCancel = new Dictionary<int, int>();
        this.crafting = crafting;
        
        inventory = playerInventory;
        
        init = true;
    }

    /// <summary>
    /// Flattens every job's toCraft list into info.newCraftingQueue and writes each job's end
    /// offset into mainIngIndices. E.g. jobs with 2 and 3 entries give indices [2, 5] over a
    /// 5-entry array. An empty queue sends a zero timer and empty arrays.
    /// </summary>
    public void SetInfo(ref CraftInfo info)
    {
        if (craftQueue.Count == 0)
        {
            info._curTimer      = 0f;
            info.mainIngIndices = new int[0];
            info.newCraftingQueue = new QueuedCraftable.ResCount[0];
            return;
        }

        info._curTimer      = _curTimer;
        info.mainIngIndices = new int[craftQueue.Count];
        for (int i = 0; i < craftQueue.Count; i++)
        {
            QueuedCraftable r = craftQueue[i];
            // The offset is taken before this job's entries are added, so count plus current list
            // size is the job's exclusive end index.
            info.mainIngIndices[i] = r.toCraft.Count + _cachedQueueList.Count;
        
            for (int j = 0; j < r.toCraft.Count; j++)
            {
                _cachedQueueList.Add(r.toCraft[j]);
            }
        }

        info.newCraftingQueue = _cachedQueueList.ToArray();
        _cachedQueueList.Clear();
    }

    /// <summary>
    /// Rebuilds the queue from SetInfo's flattened form: each mainIngIndices value is an exclusive
    /// end, so the entries from the previous end up to it form one job. The rebuilt jobs carry only
    /// toCraft, and both ledgers are emptied.
    /// </summary>
    public void SetClientQueue(in QueuedCraftable.ResCount[] newQueue, in int[] mainIngIndices, float newTimer)
    {
        craftQueue.Clear();
        expectedReturns.Clear();
        returnablesOnCancel.Clear();
        _curTimer      = newTimer;
        int i0 = 0;
        for (int i = 0; i < mainIngIndices.Length; i++)
        {
            QueuedCraftable queuedCraftable = new QueuedCraftable();
            
            int end = mainIngIndices[i];
            while (i0 < end)
            {
                queuedCraftable.toCraft.Add(newQueue[i0++]);
            }
            
            craftQueue.Add(queuedCraftable);
        }
    }

    /// <summary>
    /// Consumed ingredients first cancel against output already expected from earlier jobs, and the
    /// rest goes to the cancel ledger; this job's outputs are then added as expected returns.
    /// </summary>
    public void Enqueue(QueuedCraftable newQueuedCraftable)
    {
        craftQueue.Add(newQueuedCraftable);
        for (int i = 0; i < newQueuedCraftable.consumed.Count; i++)
        {
            QueuedCraftable.ResCount c = newQueuedCraftable.consumed[i];
            AdjustCancelOrReturnsCount(c.resType, c.quantity);
        }
        
        for (int i = 0; i < newQueuedCraftable.output.Count; i++)
        {
            QueuedCraftable.ResCount c = newQueuedCraftable.output[i];
            AdjustReturnsCount(c.resType, c.quantity);
        }
    }

    /// <summary>
    /// Restores the queue and ledgers. Each ledger is saved as a flat key, value list: [7, 3, 9, 1]
    /// becomes {7: 3, 9: 1}, and an odd trailing element is skipped.
    /// </summary>
    public void ReadFromSaveData(ref SaveState.CraftingSaveData craftingSave)
    {
        craftQueue.Clear();
        expectedReturns.Clear();
        returnablesOnCancel.Clear();
        // With no saved craft data, the save's three lists are created empty and the queue stays
        // empty.
        if (craftingSave.craftData == null)
        {
            craftingSave.craftData     = new List<QueuedCraftable>();
            craftingSave.onCancel      = new List<int>();
            craftingSave.expectedReturns = new List<int>();
            return;
        }
        
        craftQueue.AddRange(craftingSave.craftData);
        for (int i = 0; i < craftQueue.Count; i++)
        {
            craftQueue[i]._prevIndex = -1;
        }

        for (int i = 1; i < craftingSave.onCancel.Count; i += 2)
        {
            returnablesOnCancel[craftingSave.onCancel[i - 1]] = craftingSave.onCancel[i];
        }
        for (int i = 1; i < craftingSave.expectedReturns.Count; i += 2)
        {
            expectedReturns[craftingSave.expectedReturns[i - 1]] = craftingSave.expectedReturns[i];
        }
    }
    
    /// <summary>
    /// Removes and returns the front job, or null when the queue is empty; neither ledger is
    /// touched.
    /// </summary>
    public QueuedCraftable Dequeue()
    {
        QueuedCraftable result = null;

        if (craftQueue.Count > 0)
        {
            result = craftQueue[0];
            craftQueue.RemoveAt(0);
        }

        return result;
    }

    /// <summary>
    /// True if the resource is still to be crafted in any job, scanning each job only from its
    /// curIndex onward.
    /// </summary>
    public bool DoesContain(ResourceInfo resourceInfo)
    {
        for (int i = 0, iEnd=craftQueue.Count; i < iEnd; i++)
        {
            QueuedCraftable queuedCraftable = craftQueue[i];
            for (int j = queuedCraftable.curIndex; j < queuedCraftable.toCraft.Count; j++)
            {
                if (queuedCraftable.toCraft[j].resType == resourceInfo.uniqueId)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Remove as much from returns as available, give that to inventory, remove the rest from 'onCancel' and don't give.
    /// </summary>
    private void CompleteCrafting(int resId, int quantity)
    {
        // A missing key reads as 0, so nothing goes to the inventory. Example: expected 2 and
        // quantity 5 give 2 to the inventory, expected drops to 0, and 3 is added to the cancel
        // ledger.
        expectedReturns.TryGetValue(resId, out int returnOffset);
        int reduceReturns = Mathf.Min(returnOffset, quantity);
        
        if (reduceReturns > 0)
        {
            AdjustReturnsCount(resId, -reduceReturns);
            inventory.AddResources(resId, reduceReturns);
            if (quantity == reduceReturns)
            {
                return;
            }

            quantity -= reduceReturns;
        }
        
        AdjustCancelCount(resId, quantity);
    }

    /// <summary>
    /// Increment the 'expected return' for a resource. This should never be negative.
    /// (AdjustCancelOrReturnsCount for more details) 
    /// </summary>
    /// <param name="resId">Resource template</param>
    /// <param name="quantity">Increment/decrement count for adjustment</param>
    /// <param name="convertToCancel">If this counter happens to underflow when decreasing, adjust that to the cancel counter instead.</param>
    private void AdjustReturnsCount(int resId, int quantity, bool convertToCancel=false)
    {
        // A missing key reads as 0. With convertToCancel and a result below zero, the key is
        // dropped and the shortfall goes to the cancel ledger: returnOffset 2 and quantity -5 move
        // 3 there.
        expectedReturns.TryGetValue(resId, out int returnOffset);

        if (quantity + returnOffset < 0 && convertToCancel)
        {
            Debug.LogError($"Reducing returns count to zero for {SaveState.GetResInfoFromId(resId)} from {returnOffset}=>0");
            expectedReturns.Remove(resId);
            AdjustCancelCount(resId, -quantity - returnOffset);
            return;
        }

        expectedReturns[resId] = returnOffset+quantity;
    }

    /// <summary>
    /// Moves toReduceReturns units of resId out of queued jobs' outputs, newest job first,
    /// recording each amount taken in that job's processedOutput. Example: outputs of 2 and then 4
    /// with 3 to take: the 2 entry is removed and 2 recorded, then 1 is taken from the 4, leaving
    /// 3, and the loop ends.
    /// </summary>
    private void StripReturnsFromOutput(int resId, int toReduceReturns)
    {
        for (int i = craftQueue.Count - 1; i >= 0; i--)
        {
            QueuedCraftable queuedCraftable = craftQueue[i];
            for (int j = 0; j < queuedCraftable.output.Count; j++)
            {
                QueuedCraftable.ResCount resCount = queuedCraftable.output[j];
                if (resCount.resType == resId)
                {
                    int toCompleteCrafting = resCount.quantity;
                    if (resCount.quantity < toReduceReturns)
                    {
                        // j-- keeps the index on the element that shifted into this slot.
                        queuedCraftable.output.RemoveAt(j--);
                    }
                    else
                    {
                        resCount.quantity -= toReduceReturns;
                        queuedCraftable.output[j] = resCount;
                    }
                    
                    queuedCraftable.processedOutput.Add(new QueuedCraftable.ResCount
                    {
                        resType  = resId,
                        quantity = Mathf.Min(toCompleteCrafting, toReduceReturns),
                    });
                    
                    // The full entry quantity is subtracted, so the count can go negative, which
                    // ends the loop at the next check.
                    toReduceReturns -= toCompleteCrafting;
                    if (toReduceReturns <= 0)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For a consumed ingredient, output that an earlier job was going to return is claimed first.
    /// Example: expected 3, consume 5: expected drops to 0, 3 is stripped from outputs, and 2 goes
    /// to the cancel ledger. Zero or negative quantities go straight to the cancel ledger.
    /// </summary>
    private void AdjustCancelOrReturnsCount(int resId, int quantity)
    {
        if (quantity > 0)
        {
            expectedReturns.TryGetValue(resId, out int returnOffset);
            if (returnOffset > 0)
            {
                int toReduceReturns = returnOffset > quantity ? quantity : returnOffset;
                quantity -= toReduceReturns;

                expectedReturns[resId] = returnOffset - toReduceReturns;
                
                StripReturnsFromOutput(resId, toReduceReturns);
                if (quantity == 0)
                {
                    return;
                }
            }
        }

        AdjustCancelCount(resId, quantity);
    }

    /// <summary>
    /// Adds quantity, which may be negative, to the cancel ledger, treating a missing key as 0.
    /// </summary>
    private void AdjustCancelCount(int resId, int quantity)
    {
        returnablesOnCancel.TryGetValue(resId, out int returnOffset);
        returnablesOnCancel[resId] = returnOffset + quantity;
    }
    
    /// <summary>
    /// Advances the front job's timer by IncrementTimer. A positive stepType resets the timer; 2
    /// finishes the job, and other positive values only play the intermediate sound.
    /// </summary>
    public void UpdateQueue(float dt)
    {
        if (!init)
        {
            return;
        }

        if (craftQueue.Count > 0)
        {
            QueuedCraftable currentCrafting = craftQueue[0];

            // adjTime is the smelting-to-crafting speed ratio, scaled by the owner's two
            // slowdowns.
            float adjTime = GameState.instance.playerSmeltingSpeed * crafting.playerSlowDown /
                            (crafting.playerSmeltingSlowDown * GameState.instance.playerCraftingSpeed);

            // A higher crafting speed or a lower slowdown makes the timer advance faster.
            float increment = dt * GameState.instance.playerCraftingSpeed / crafting.playerSlowDown;
            
            if (Player.instance.cheats.infiniteCrafting)
            {
                increment *= 1000f;
            }
            
            int stepType = currentCrafting.IncrementTimer(ref _curTimer, increment, adjTime);
            if (stepType > 0)
            {
                _curTimer = 0f;
                if (stepType == 2)
                {
                    // Ledger settlement and inventory changes happen only on the server; the sound
                    // and the removal below run either way.
                    if (Mirror.NetworkServer.active)
                    {
                        // Every output but the last is settled here; the last is settled after the
                        // raw-resource check, so the quest hook can report it.
                        for (int i = 0; i < currentCrafting.output.Count - 1; i++)
                        {
                            CompleteCrafting(currentCrafting.output[i].resType, currentCrafting.output[i].quantity);
                        }

                        // Output that later jobs claimed as ingredients is added to the cancel
                        // ledger, and this job's consumed ingredients are taken off it in the next
                        // loop.
                        for (int i = 0; i < currentCrafting.processedOutput.Count; i++)
                        {
                            AdjustCancelCount(currentCrafting.processedOutput[i].resType,
                                              currentCrafting.processedOutput[i].quantity);
                        }
                        
                        bool fromRawResources = false;
                        for (int i = 0; i < currentCrafting.consumed.Count; i++)
                        {
                            AdjustCancelCount(currentCrafting.consumed[i].resType, -currentCrafting.consumed[i].quantity);
                            
                            ResourceInfo resInfo = SaveState.GetResInfoFromId(currentCrafting.consumed[i].resType);

                            SchematicsRecipeData recipeData;
                            PlayerCrafting.GetHandcraftingRecipe(resInfo, out recipeData);
                            // The craft counts as made from raw resources when any consumed
                            // resource has no handcrafting recipe.
                            fromRawResources |= recipeData == null;
                        }
                        
                        if (currentCrafting.output.Count > 0)
                        {
                            QueuedCraftable.ResCount lastOut =
                                currentCrafting.output[currentCrafting.output.Count - 1];
                            CompleteCrafting(lastOut.resType, lastOut.quantity);
                        
                            if (fromRawResources)
                            {
                                PlayerQuestSystem.instance.OnCraftResourceFromRaw(lastOut.resType);
                            }
                        }

                        // The finished job is still at index 0, so a count of 1 means the queue is
                        // about to empty; any remaining expected returns are then paid out and
                        // both ledgers reset.
                        if (craftQueue.Count <= 1)
                        {
                            // Iterates a copy because CompleteCrafting writes to expectedReturns,
                            // and changing a dictionary during enumeration throws.
                            foreach (KeyValuePair<int,int> ret in new List<KeyValuePair<int,int>>(expectedReturns))
                            {
                                if (ret.Value > 0)
                                {
                                    CompleteCrafting(ret.Key, ret.Value);
                                }
                                else if (ret.Value < 0)
                                {
                                    Debug.LogError($"Trying to return {ret.Value} of #{ret.Key}, '{SaveState.GetResInfoFromId(ret.Key)}'");
                                }
                            }
                            
                            // Leftover positive cancel entries are only logged, not refunded,
                            // before the clear.
                            foreach (KeyValuePair<int,int> ret in returnablesOnCancel)
                            {
                                if (ret.Value > 0)
                                {
                                    
                                    Debug.LogError($"Still had cancellable #{ret.Key}, '{SaveState.GetResInfoFromId(ret.Key)}'x{ret.Value}");
                                }
                            }

                            returnablesOnCancel.Clear();
                            expectedReturns.Clear();
                        }
                    }

                    if (crafting.IsActivePlayer)
                    {
                        Player.instance.audio.completeFinalCraftingQueueItem.PlayRandomClip(true);
                    }
                    
                    // The finished job is removed whether or not NetworkServer is active.
                    craftQueue.RemoveAt(0);
                }
                else
                {
                    if (crafting.IsActivePlayer)
                    {
                        Player.instance.audio.completeIntermediateCraftingQueueItem.PlayRandomClip(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refunds every positive cancel entry to the inventory and logs negative ones, then empties
    /// the queue and ledgers and resets the timer. Relies on Init having set the inventory.
    /// </summary>
    public void ClearQueue()
    {
        foreach (KeyValuePair<int,int> ret in returnablesOnCancel)
        {
            if (ret.Value > 0)
            {
                inventory.AddResources(ret.Key, ret.Value);
            }
            else if (ret.Value < 0)
            {
                Debug.LogError($"Trying to return {ret.Value} of #{ret.Key}, '{SaveState.GetResInfoFromId(ret.Key)}'");
            }
        }

        returnablesOnCancel.Clear();
        expectedReturns.Clear();
        craftQueue.Clear();
        _curTimer = 0f;
    }

    /// <summary>
    /// Maps a resource id to the count refunded by ClearQueue; Init replaces this dictionary.
    /// </summary>
    public Dictionary<int, int> returnablesOnCancel = new Dictionary<int, int>();
}
