/*
 * Draws one crafting-queue entry: it sets the icon sprite, prints the count as text, and gives
 * every progress mask image the same fill amount.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CraftingQueueIcon : MonoBehaviour
{
    [SerializeField] private Image[] progressMasks;
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI quantityText;

    public void UpdateIcon(Sprite sprite, int numToCraft, float fillAmt)
    {
        icon.sprite = sprite;
        quantityText.text = $"{numToCraft}";
        
        foreach (var progressMask in progressMasks)
        {
            progressMask.fillAmount = fillAmt;
        }
    }
}
