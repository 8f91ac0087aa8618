using UnityEngine;

/// <summary>
/// Placeholder for an empty machine slot: while the slot holds nothing it shows the resource the
/// machine expects there (an ingredient, the fuel, the output), grayed out, so menus read it as
/// empty.
/// </summary>
public class GrayedOutInventoryItem : MonoBehaviour
{
    [Tooltip("The slot the placeholder is shown in; a slot on this object is used when empty.")]
    [SerializeField] private InventoryResourceSlotUI slot;

    [Tooltip("Resource shown; Set replaces it when given state true, e.g. with a recipe's ingredient.")]
    public ResourceInfo intendedResource;

    private void Awake()
    {
        if (slot == null)
        {
            slot = GetComponent<InventoryResourceSlotUI>();
        }
    }

    /// <summary>
    /// With state true, info becomes the intended resource (null for none); with state false the
    /// intended resource stays. The slot then shows it grayed out, unless it holds a real stack.
    /// </summary>
    public void Set(bool state, ResourceInfo info)
    {
        if (state)
        {
            intendedResource = info;
        }

        if (slot == null || (slot.hasResourceSet && !slot.grayedOut))
        {
            return;
        }

        if (intendedResource != null)
        {
            slot.Set(intendedResource, 0, true);
        }
        else if (slot.hasResourceSet)
        {
            slot.Clear();
        }
    }
}
