/*
 * Drives an upgrade or repair button. Callers pass in whether an upgrade is possible through
 * UpdateButtonForResourceGate or UpdateButton, and the value is kept in canUpgrade. Those methods
 * recolor the background and switch between the insufficient-funds and upgrade-available
 * indicators. SetClickCallback installs hover callbacks that call ToggleHighlight, which shows the
 * highlight only while canUpgrade is true, so the highlight stays hidden until an update has set
 * eligibility. DisableButton clears all callbacks and hides the group until SetClickCallback runs
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ProductionTerminalUpgradeButton : MouseInteraction
{
    /// <summary>
    /// UpdateButton fills {0} and {1} with the current and next tier numbers.
    /// </summary>
    public const string UPGRADE_LOC_STRING = "Upgrade Terminal T{0} -> T{1}";
    public const string REPAIR_LOC_STRING = "Repair Terminal";

    [SerializeField] CanvasGroup buttonGroup;
    [SerializeField] CanvasGroup highlight; 
    [Header("Button Background")]
    [SerializeField] Image buttonBG;
    [Header("Status Indicators")]
    [SerializeField] TextMeshProUGUI buttonStatusText;
    [SerializeField] CanvasGroup insufficientFundsCG;
    [SerializeField] CanvasGroup upgradeAvailableCG;
    [Header("Colors")]
    [SerializeField] Color validButtonColor;
    [SerializeField] Color invalidButtonColor;

    /// <summary>
    /// Written by both update methods and read by ToggleHighlight, so hover feedback follows the
    /// most recent update.
    /// </summary>
    bool canUpgrade;

    /// <summary>
    /// Hides the highlight and both indicators until the first update call sets them.
    /// </summary>
    void Start()
    {
        WELVEREL_Utils.ToggleEverything(highlight, false);
        WELVEREL_Utils.ToggleEverything(insufficientFundsCG, false);
        WELVEREL_Utils.ToggleEverything(upgradeAvailableCG, false);
    }

    public void ToggleHighlight(bool on)
    {
        // ANDed with canUpgrade so that hovering or controller focus never lights up a button that
        // cannot be used.
        WELVEREL_Utils.ToggleAlpha(highlight, on && canUpgrade);
    }

    /// <summary>
    /// Sets only the color and indicators and leaves the status text alone, for callers that have
    /// no tier data.
    /// </summary>
    public void UpdateButtonForResourceGate(bool upgradeable)
    {
        canUpgrade = upgradeable;
        buttonBG.color = canUpgrade ? validButtonColor : invalidButtonColor;
        WELVEREL_Utils.ToggleAlpha(insufficientFundsCG, !canUpgrade);
        WELVEREL_Utils.ToggleAlpha(upgradeAvailableCG, canUpgrade);
    }

    public void UpdateButton(bool upgradeable, int repairLevel, ProdTerminalConfig prodTerminalConfig)
    {
        // Example: repairLevel 2 with a discovery-granted tier other than Tier0 gives 2 + 1 + 1 =
        // 4, shown as "T3 -> T4". With Tier0 the result is 3, shown as "T2 -> T3".
        int pTerminalTierLevel = repairLevel + 1;

        if (prodTerminalConfig.discoveryGrantedTier != TechTreeState.ResearchTier.Tier0)
        {
            pTerminalTierLevel += 1;
        }

        canUpgrade = upgradeable;
        buttonBG.color = canUpgrade ? validButtonColor : invalidButtonColor;
        // A repairLevel of 0 picks the repair string. The tier arguments are passed either way.
        WELVEREL_Utils.SetLocFormatString(buttonStatusText, repairLevel > 0 ? UPGRADE_LOC_STRING : REPAIR_LOC_STRING, pTerminalTierLevel - 1, pTerminalTierLevel);
        WELVEREL_Utils.ToggleAlpha(insufficientFundsCG, !canUpgrade);
        WELVEREL_Utils.ToggleAlpha(upgradeAvailableCG, canUpgrade);
    }

    public void SetClickCallback(Action clickCallback = null)
    {
        // The same clickCallback is passed to both click parameters. Hover enter and exit toggle
        // the highlight, which stays gated by canUpgrade.
        SetCallbacks(() => ToggleHighlight(true), () => ToggleHighlight(false), clickCallback, clickCallback, null, null);
        WELVEREL_Utils.ToggleEverything(buttonGroup, true);
    }

    public void DisableButton()
    {
        // Passing null for every callback removes all hover and click responses before the group
        // is hidden.
        SetCallbacks(null, null, null, null, null, null);
        WELVEREL_Utils.ToggleEverything(buttonGroup, false);
    }

    public void ToggleInteraction(bool interactionOn)
    {
        WELVEREL_Utils.ToggleInteractable(buttonGroup, interactionOn);
        // Turning raycastTarget off as well stops the background image from catching pointer
        // events while interaction is off.
        buttonBG.raycastTarget = interactionOn;
    }
}
