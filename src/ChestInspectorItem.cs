/*
 * Shows up to a fixed number of resource stacks in serialized UI slots, one stack per call to
 * SetSlot. A slot is shown while its stack holds something and hidden when it is empty, so callers
 * refresh each index they want updated.
 */
using static WELVEREL_Utils;
using UnityEngine;

public class ChestInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    [SerializeField]
    private InventoryResourceSlotUI[] resourceSlots = default;

    public int numSlots { get { return resourceSlots.Length; } }

    public void SetSlot(int slotIndex, ResourceStack stack)
    {
        InventoryResourceSlotUI slot = null;
        // An index outside the slot array is ignored without error, so the method does nothing for
        // it.
        if (slotIndex >= 0 && slotIndex < numSlots)
        {
            slot = resourceSlots[slotIndex];
        }

        if (slot != null)
        {
            if (!stack.isEmpty)
            {
                slot.Set(stack.info, stack.count);
                // The activeSelf checks mean SetActive is only called when the visible state
                // actually has to change.
                if (!slot.gameObject.activeSelf)
                {
                    slot.gameObject.SetActive(true);
                }
            }
            else if (slot.gameObject.activeSelf)
            {
                slot.gameObject.SetActive(false);
            }
        }
    }
}
