/*
 * Holds references to a conveyor inspector's item slots, item name labels and machine stats, with
 * no update logic of its own.
 */
using TMPro;
using UnityEngine;

public class ConveyorInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    public InventoryResourceSlotUI[] items;
    public TextMeshProUGUI[] itemNames;
    public MachineStats machineStats;
}
