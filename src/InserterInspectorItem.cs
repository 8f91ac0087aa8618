/*
 * Fills an inserter's label/value rows: max speed always in row 0, then stack size and power only
 * when they apply, packed in that order with no gaps, and any leftover rows blanked.
 */
using static WELVEREL_Utils;
using TMPro;
using UnityEngine;

public class InserterInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    public InventoryResourceSlotUI transporting;
    public MachineStats machineStats;
    public TextMeshProUGUI[] labels;
    public TextMeshProUGUI[] values;

    public void Set(InserterInstance inserter)
    {
        Utils.SetTextIfChanged(labels[0], LocsUtility.TranslateString("Max speed") + ":");
        // Items per minute is maxStackSize × cyclesPerMinute, e.g. 4 × 30 = 120.
        Utils.SetTextIfChanged(values[0],
            string.Format(LocsUtility.TranslateString("{0:0.#} items/min"),
                inserter.maxStackSize * inserter.cyclesPerMinute));
        // extraTag is the next free row; each optional row advances it, so values must be at least
        // as long as labels for the index to stay in range.
        int extraTag = 1;
        if (inserter.isStack)
        {
            Utils.SetTextIfChanged(labels[extraTag], LocsUtility.TranslateString("Stack size") + ":");
            Utils.SetTextIfChanged(values[extraTag], inserter.maxStackSize.ToString());
            extraTag++;
        }

        if (inserter.powerInfo.usesPowerSystem)
        {
            Utils.SetTextIfChanged(labels[extraTag], LocsUtility.TranslateString("Power") + ":");
            Utils.SetTextIfChanged(values[extraTag], MachineStats.PowerValue(inserter.powerInfo));
            extraTag++;
        }

        // Blanking the rest clears text left over from an earlier inserter that filled more rows.
        for (; extraTag < labels.Length; extraTag++)
        {
            Utils.SetTextIfChanged(labels[extraTag], "");
            Utils.SetTextIfChanged(values[extraTag], "");
        }
    }
}
