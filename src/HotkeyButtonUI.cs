/*
 * Shows one hotkey slot: the assigned resource's icon, its name and, for consumable equippables,
 * how many the player carries. Set assigns or clears the resource and always drops the highlight.
 * Refresh only recounts the quantity, and Highlight and Unhighlight toggle the selected fill.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HotkeyButtonUI : MonoBehaviour
{
    public ResourceInfo setResource {
        get { return _setResource; }
    }

    [NaughtyAttributes.ReadOnly]
    [SerializeField]
    private ResourceInfo _setResource;
    [SerializeField]
    private Image setResourceImage;
    [SerializeField]
    private TextMeshProUGUI setResourceText;
    [SerializeField]
    private TextMeshProUGUI setResourceQuantity;

    [Space(10)]
    [SerializeField]
    private CanvasGroup buttonGroup;
    [SerializeField]
    private Image buttonSelectedFill;

    public void Highlight()
    {
        buttonSelectedFill.enabled = true;
    }

    public void Unhighlight()
    {
        buttonSelectedFill.enabled = false;
    }

    public void Set(ResourceInfo info)
    {
        _setResource = info;
        // isEmpty is true when a resource is assigned; with none assigned the whole button fades
        // to 0.1 alpha.
        var isEmpty = setResource != null;
        buttonGroup.alpha = isEmpty ? 1f : 0.1f;

        Unhighlight();

        if (isEmpty)
        {
            setResourceImage.enabled = true;
            setResourceImage.sprite = info.sprite;
            setResourceText.text = info.displayName;
            // Equippable resources are cast to EquippableResourceInfo, and only consumable ones
            // get a count, read from the player's inventory with the flag false.
            if (setResource.equippable && ((EquippableResourceInfo)setResource).consumable)
            {
                setResourceQuantity.text = $"x{Player.instance.inventory.GetResourceCount(setResource.uniqueId, false)}";
            }
            else
            {
                setResourceQuantity.text = "";
            } 
        }
        else
        {
            setResourceImage.enabled = false;
            setResourceImage.sprite = null;
            setResourceText.text = "";
            setResourceQuantity.text = "";
        }

    }

    /// <summary>
    /// Updates the count without reassigning the resource; an empty slot or a non-consumable just
    /// gets an empty quantity.
    /// </summary>
    public void Refresh(){
        if (setResource != null && setResource.equippable && ((EquippableResourceInfo)setResource).consumable)
        {
            setResourceQuantity.text = $"x{Player.instance.inventory.GetResourceCount(setResource.uniqueId, false)}";
        }
        else
        {
            setResourceQuantity.text = "";
        }    
    }
}
