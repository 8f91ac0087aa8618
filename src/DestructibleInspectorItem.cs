/*
 * Shows a destructible object's health as "current / max" text plus a fill bar, and can hide the
 * bar behind a mask object.
 */
using static WELVEREL_Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DestructibleInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(300f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    [SerializeField] private Image destructibleHealthBar;
    [SerializeField] private TextMeshProUGUI destructibleHealthText;
    [SerializeField] private GameObject healthBarMask;

    public void SetHealthBar(bool showHealthBar, int curHealth, int maxHealth)
    {
        Utils.SetLocFormatString(destructibleHealthText, "{0} / {1}", curHealth, maxHealth);
        // The fill is the health ratio clamped to 0..1, e.g. 150 of 200 gives 0.75, and health
        // above max still fills fully.
        destructibleHealthBar.fillAmount = Mathf.Clamp01((float)curHealth / (float)maxHealth);

        // The text and fill are updated even when the bar is hidden; only the mask's active state
        // follows showHealthBar, and it is switched only when it differs.
        if (!showHealthBar && healthBarMask.activeSelf)
        {
            healthBarMask.gameObject.SetActive(false);
        }
        else if (showHealthBar && !healthBarMask.activeSelf)
        {
            healthBarMask.gameObject.SetActive(true);
        }
    }
}
