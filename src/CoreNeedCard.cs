/*
 * Displays one research core type by showing its matching canvas group out of six, with an amount
 * label and an optional total label. SetXAmount and SetAvailableOutOfTotal both pick the core
 * first, then format counts with the current localization culture.
 */
using TMPro;
using UnityEngine;

public class CoreNeedCard : MonoBehaviour
{
    [SerializeField] protected CanvasGroup redCore;
    [SerializeField] protected CanvasGroup blueCore;
    [SerializeField] protected CanvasGroup greenCore;
    [SerializeField] protected CanvasGroup magentaCore;
    [SerializeField] protected CanvasGroup lemonCore;
    [SerializeField] protected CanvasGroup ultravioletCore;

    [Space(10)]
    [SerializeField] protected TextMeshProUGUI amountText;

    [Space(10)]
    [SerializeField] protected TextMeshProUGUI totalText;

    [Header("Colors")]
    [SerializeField] private Color defaultTextColor  = new Color(255.0f / 255.0f, 255.0f / 255.0f, 22.0f / 255.0f);
    [SerializeField] private Color negativeTextColor = new Color(211.0f, 5.0f, 69.0f);

    public void SetXAmount(ResearchCoreDefinition.CoreType type, int availableCores)
    {
        SetCoreColor(type);
        // N0 adds group separators without decimals, so 12345 reads "x12,345" under an English
        // culture.
        WELVEREL_Utils.SetLocFormatString(amountText, "x{0}", availableCores.ToString("N0", I2.Loc.LocalizationManager.CurrentCulture));
    }
    public void SetAvailableOutOfTotal(ResearchCoreDefinition.CoreType type, int availableCores, int totalCores, bool redNegativeColor = false)
    {
        SetCoreColor(type);

        WELVEREL_Utils.SetLocFormatString(amountText, "{0}", availableCores.ToString("N0", I2.Loc.LocalizationManager.CurrentCulture));

        // totalText is optional; without it, only the amount is written.
        if (totalText != null) {
            WELVEREL_Utils.SetLocFormatString(totalText, "{0}", totalCores.ToString("N0", I2.Loc.LocalizationManager.CurrentCulture));
        }

        // The negative colour is used only when requested and the count is below zero. Otherwise
        // the default colour is restored.
        amountText.color = redNegativeColor && availableCores < 0 ? negativeTextColor : defaultTextColor;
    }
    protected void SetCoreColor(ResearchCoreDefinition.CoreType type)
    {
        // ReferenceEquals skips unassigned slots by plain reference. Each assigned group is shown
        // only for its own type, so one card can carry fewer than six cores.
        if (!ReferenceEquals(redCore, null))         { WELVEREL_Utils.ToggleAlpha(redCore,          type == ResearchCoreDefinition.CoreType.Red); }
        if (!ReferenceEquals(blueCore, null))        { WELVEREL_Utils.ToggleAlpha(blueCore,         type == ResearchCoreDefinition.CoreType.Blue); }
        if (!ReferenceEquals(greenCore, null))       { WELVEREL_Utils.ToggleAlpha(greenCore,        type == ResearchCoreDefinition.CoreType.Green); }
        if (!ReferenceEquals(magentaCore, null))     { WELVEREL_Utils.ToggleAlpha(magentaCore,      type == ResearchCoreDefinition.CoreType.Magenta); }
        if (!ReferenceEquals(lemonCore, null))       { WELVEREL_Utils.ToggleAlpha(lemonCore,        type == ResearchCoreDefinition.CoreType.Lemon); }
        if (!ReferenceEquals(ultravioletCore, null)) { WELVEREL_Utils.ToggleAlpha(ultravioletCore,  type == ResearchCoreDefinition.CoreType.Ultraviolet); }
    }
}
