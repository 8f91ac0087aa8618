/*
 * Fills one resource requirement row with its icon, translated name, received/needed count, a fill
 * bar and a percentage. The row's colors switch to fulfilledColor once the received amount reaches
 * the amount needed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ProductionTerminalResourceInfo : MonoBehaviour
{
    private RectTransform _xfm;

    [SerializeField]
    private Image resImage;

    [Space(10f)]
    [SerializeField]
    private TextMeshProUGUI resourceName;

    [SerializeField]
    private TextMeshProUGUI resourceCount;

    [SerializeField]
    private TextMeshProUGUI resourcePercentText;

    [SerializeField]
    private Image resourceFill;

    [Space(10f)]
    [SerializeField]
    private Color unfulfilledPrimaryColor;

    [SerializeField]
    private Color unfulfilledSecondaryColor;

    [SerializeField]
    private Color fulfilledColor;

    public RectTransform xfm => _xfm;

    public void Set(ResourceInfo res, int amountReceived, int amountNeeded)
    {
        resImage.sprite = res.sprite;
        WELVEREL_Utils.SetLocFormatString(resourceName, res.displayName);
        WELVEREL_Utils.SetLocFormatString(resourceCount, "{0}/{1}", amountReceived, amountNeeded);
        // The fraction is clamped to 0..1: 30 of 120 gives 0.25, a quarter-filled bar and 25%, and
        // deliveries above the need still show as 100%.
        float num = Mathf.Clamp01((float)amountReceived / (float)amountNeeded);
        resourceFill.fillAmount = num;
        WELVEREL_Utils.SetLocFormatString(resourcePercentText, "{0}%", 100f * num);
        SetColors(amountReceived >= amountNeeded);
    }

    private void SetColors(bool fulfilled)
    {
        // While unfulfilled, the name and percent share the primary color and the count uses the
        // secondary color.
        resourceName.color = (fulfilled ? fulfilledColor : unfulfilledPrimaryColor);
        resourceCount.color = (fulfilled ? fulfilledColor : unfulfilledSecondaryColor);
        resourcePercentText.color = (fulfilled ? fulfilledColor : unfulfilledPrimaryColor);
    }
}
