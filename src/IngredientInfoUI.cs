/*
 * Shows one recipe ingredient as an icon plus its translated name and amount. It hides itself when
 * the amount is zero or less, and dims the icon to 0.2 alpha when the player's inventory doesn't
 * have that amount.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IngredientInfoUI : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private TextMeshProUGUI text;

    public void Set(ResourceInfo info, int quantity)
    {
        gameObject.SetActive(quantity > 0);
        if (quantity > 0)
        {
            image.sprite = info.sprite;
            WELVEREL_Utils.SetLocFormatString(text, "{0} x{1}", LocsUtility.TranslateString(info.displayName), quantity);
            bool hasEnoughResources = Player.instance.inventory.HasResources(info.uniqueId, quantity);
            Color imageColor = image.color;
            imageColor.a = hasEnoughResources ? 1f : 0.2f;
            image.color = imageColor;
        }
    }
}
