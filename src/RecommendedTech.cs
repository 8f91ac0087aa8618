/*
 * Shows one unlock as a recommendation card. A null unlock hides the card; otherwise the card is
 * activated and filled with the unlock's sprite, localized name and category label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecommendedTech : MonoBehaviour
{
    [SerializeField] private Image unlockSprite;

    [SerializeField] private TextMeshProUGUI unlockName;

    [SerializeField] private TextMeshProUGUI unlockCategory;

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Set(Unlock u)
    {
        if (u == null)
        {
            Hide();
            return;
        }

        gameObject.SetActive(true);
        unlockSprite.sprite = u.sprite;
        WELVEREL_Utils.SetLocFormatStringFromHash(unlockName, u.displayNameHash);
        WELVEREL_Utils.SetLocFormatString(unlockCategory, u.category.ToString());
    }
}
