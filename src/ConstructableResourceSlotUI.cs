/*
 * Shows one ingredient row as an icon, a name and an owned/needed amount, and marks it short with
 * a warning icon and notEnoughTextColor. A null info clears the row instead. For example, 3 owned
 * of 5 needed shows "3/5" with the warning icon on, while 5 or more shows white text. Clear
 * empties every field, and SetVisible toggles the whole row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConstructableResourceSlotUI : MonoBehaviour
{
    [SerializeField] private Image resourceIcon;
    [SerializeField] private Image notEnoughResourcesIcon;
    [SerializeField] private TextMeshProUGUI resourceName;
    [SerializeField] private TextMeshProUGUI resourceAmount;
    [SerializeField] private Color notEnoughTextColor;

    private ResourceInfo resourceInfo;
    private int          numNeeded;

    public void Set(ResourceInfo info, int numNeeded)
    {
        if (info == null) {
            Clear();
            return;
        }

        this.resourceInfo   = info;
        this.numNeeded      = numNeeded;

        int resCount        = Player.instance.inventory.GetResourceCount(info.uniqueId);

        WELVEREL_Utils.SetLocFormatString(resourceName, info.displayName);

        resourceIcon.sprite  = info.sprite;
        resourceIcon.enabled = true;

        WELVEREL_Utils.SetLocFormatString(resourceAmount, "{0}/{1}", resCount, numNeeded);

        // Having exactly the needed amount counts as enough.
        if (resCount >= numNeeded) {
            notEnoughResourcesIcon.enabled = false;
            resourceAmount.color = Color.white;
        } else {
            notEnoughResourcesIcon.enabled = true;
            resourceAmount.color = notEnoughTextColor;
        }
    }
    public void Clear()
    {
        resourceInfo        = null;

        resourceIcon.sprite = null;
        resourceIcon.enabled = false;
        notEnoughResourcesIcon.enabled = false;

        resourceAmount.text = "";
        resourceName.text   = "";

        numNeeded = 0;
    }
    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
