/*
 * Crafting queue that records resource types and target quantities to make, then advances through
 * them as time passes. AddCraftingStep fills toCraft, and IncrementTimer uses curIndex and
 * curCount to track progress. IncrementTimer asks GetCurRecipe for the recipe at curIndex, which
 * caches the lookup until the index changes. MessagePack serializes the public lists and counters
 * by member name, while the cached lookup fields are ignored and rebuilt after loading.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MessagePack;

[Serializable]
[MessagePackObject(true)]
public class QueuedCraftable {

    [System.Serializable]
    [MessagePackObject(false)]
    public struct ResCount {
        [Key(0)] public int resType;
        [Key(1)] public int quantity;    
    }

    public List<ResCount> consumed;
    public List<ResCount> toCraft;
    public List<ResCount> output;
    public List<ResCount> processedOutput;

    public int curIndex;
    public int curCount;

    [NonSerialized]
    [IgnoreMember] public int _prevIndex = -1;
    [NonSerialized]
    [IgnoreMember] private ResourceInfo _curResourceToCraft;
    [NonSerialized]
    [IgnoreMember] private SchematicsRecipeData _curRecipeToCraft;

    public QueuedCraftable() {
        toCraft = new List<ResCount>();
        output = new List<ResCount>();
        processedOutput = new List<ResCount>();
        consumed = new List<ResCount>();
    }

    public override string ToString() {
        string outputString = "Output:\n";
        string toCraftString = "\nToCraft:\n";
        string consumedString = "\nConsumed:\n";
        string processedString = "\nProcessed:\n";
        foreach(ResCount entry in output) {
            outputString += string.Format("  {0}x{1}, ", SaveState.GetResInfoFromId(entry.resType), entry.quantity);
        }
        foreach(ResCount entry in toCraft) {
            toCraftString += string.Format("  {0}x{1}, ", SaveState.GetResInfoFromId(entry.resType), entry.quantity);
        }
        foreach(ResCount entry in consumed) {
            consumedString += string.Format("  {0}x{1}, ", SaveState.GetResInfoFromId(entry.resType), entry.quantity);
        }
        foreach (ResCount entry in processedOutput) {
            processedString += string.Format("  {0}x{1}, ", SaveState.GetResInfoFromId(entry.resType), entry.quantity);
        }

        return outputString + toCraftString + consumedString + processedString;
    }

    public void AddCraftingStep(int resId, int quantity) {

        // try to find the res and add to existing quantity

        for (int i = 0; i < this.toCraft.Count; i++) {
            if (this.toCraft[i].resType == resId) {
                // ResCount is a struct, so the entry is copied, changed and written back; editing
                // the list element directly would not change it.
                ResCount rc = this.toCraft[i];
                rc.quantity += quantity;
                this.toCraft[i] = rc;
                return;
            }               

        }
        this.toCraft.Add(new ResCount {resType = resId, quantity = quantity });
    }

    /// <summary>
    /// Increments the crafting timer and returns: 0=do nothing, 1=crafting new item, 2=finished crafting
    /// </summary>
    public int IncrementTimer(ref float timer, float dt, float smeltingMultiplier) {

        // Refreshes the cached recipe before the null check below, in case curIndex changed since
        // the last call.
        GetCurRecipe();

        int oldIndex = this.curIndex;

        if (this._curRecipeToCraft != null) {
            bool smelting = this._curRecipeToCraft.craftingMethod == CraftingMethod.Smelter;
            // The timer carries leftover time between calls, and smelter recipes advance faster by
            // the multiplier.
            timer += smelting ? dt * smeltingMultiplier : dt;
            // Loops so that a large dt can finish several crafts in one call; calling GetCurRecipe
            // here keeps the cached recipe in step after curIndex moves.
            while (this.GetCurRecipe() != null && timer > this._curRecipeToCraft.duration) {
                int quantityMade = this._curRecipeToCraft.outputQuantities[0];
                PlayerQuestSystem.instance.OnCraftResource(this._curResourceToCraft.uniqueId, 1);
                timer -= this._curRecipeToCraft.duration;
                curCount += quantityMade;

                // Reaching the entry's target quantity moves on to the next entry, and passing the
                // last entry reports completion with 2.
                if (this.curCount >= this.toCraft[this.curIndex].quantity) {
                    this.curIndex++;
                    if (this.curIndex >= this.toCraft.Count) {
                        return 2;
                    } else {
                        GetCurRecipe();
                        this.curCount = 0;
                        // Leftover time is rescaled when the method changes, e.g. with multiplier
                        // 2, a leftover of 0.5 becomes 1.0 when moving into smelting.
                        if (this._curRecipeToCraft != null && smelting != (this._curRecipeToCraft.craftingMethod == CraftingMethod.Smelter)) {
                            smelting = !smelting;
                            if (smelting) { // we need to speed this up
                                timer *= smeltingMultiplier;
                            } else { // we need to slow it down
                                timer /= smeltingMultiplier;
                            }
                        }
                    }
                }
            }
        }
        if (oldIndex != this.curIndex)
            return 1;
        return 0;
    }

    public SchematicsRecipeData GetCurRecipe() {
        // Lookup happens only on an index change; past the end of toCraft the resource is null.
        if (_prevIndex != curIndex) {
            _curResourceToCraft = curIndex < toCraft.Count ? SaveState.GetResInfoFromId(toCraft[curIndex].resType) : null;
            PlayerCrafting.GetHandcraftingRecipe(_curResourceToCraft, out _curRecipeToCraft);
            _prevIndex = curIndex;
        }
        return _curRecipeToCraft;
    }

}
