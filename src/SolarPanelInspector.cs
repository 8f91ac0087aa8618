/*
 * Shows a solar panel's current and maximum output as text and as a fill bar, or a "No Nearby
 * Entity" message in place of the numbers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static WELVEREL_Utils;

public class SolarPanelInspector : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 90f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    [SerializeField] private TextMeshProUGUI producingText;
    [SerializeField] private Image productionBar;

    public void Set(bool hasEntity, int curProduction, int maxProduction)
    {
        if (hasEntity)
        {
            // Both values are negated before display, so they appear with the opposite sign to the
            // stored values.
            Utils.SetLocFormatString(producingText, "producing {0}/{1} kW", curProduction * -1, maxProduction * -1);
        }
        else
        {
            Utils.SetLocFormatString(producingText, "No Nearby Entity");
        }

        // The bar is set even when no entity is near; dividing the raw values keeps the ratio
        // positive when both share a sign, e.g. −30 ÷ −60 = 0.5, and the result is clamped to
        // 0..1.
        productionBar.fillAmount = Mathf.Clamp01((float)curProduction / (float)maxProduction);
    }
}
