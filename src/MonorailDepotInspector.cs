/*
 * Builds a transit depot's inspector: two resource grids for the outbound and received
 * inventories, an energy meter, one error or energy line, and a power row. Set is the entry point;
 * it fills both grids through SetTopInventory, then reads the top-level power network for stored
 * energy and compares it with the packing cost. Errors are checked in a fixed order and the first
 * one that applies replaces the energy text.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static WELVEREL_Utils;

public class MonorailDepotInspector : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    public TextMeshProUGUI errorObject;
    public TextMeshProUGUI[] labels;
    public TextMeshProUGUI[] values;
    public GameObject[] meters;
    public Image[] meterFills;
    public InventoryResourceSlotUI[] toSend;
    public InventoryResourceSlotUI[] received;

    /// <summary>
    /// Shared by both SetTopInventory calls; each call clears them first, so the second grid never
    /// sees the first grid's totals.
    /// </summary>
    private readonly List<int> _cachedResList = new List<int>();
    private readonly Dictionary<int, int> _cachedResCount = new Dictionary<int, int>();
    /// <summary>
    /// Sums the stacks per resource id, orders ids by ascending total, fills the slots in that
    /// order and clears the rest; e.g. (A,5), (B,3), (A,4) show B with 3 and then A with 9.
    /// </summary>
    private void SetTopInventory(Inventory inv, InventoryResourceSlotUI[] slots)
    {
        _cachedResList.Clear();
        _cachedResCount.Clear();
        foreach (var resStack in inv.myStacks)
        {
            if (!resStack.isEmpty)
            {
                if (_cachedResCount.ContainsKey(resStack.id))
                {
                    _cachedResCount[resStack.id] += resStack.count;
                }
                else
                {
                    _cachedResCount[resStack.id] = resStack.count;
                    _cachedResList.Add(resStack.id);
                }
            }
        }

        _cachedResList.Sort((int a, int b) => _cachedResCount[a].CompareTo(_cachedResCount[b]));
        for (int i = 0; i < slots.Length; i++)
        {
            if (i >= _cachedResList.Count)
            {
                slots[i].Clear();
            }
            else
            {
                slots[i].Set(SaveState.GetResInfoFromId(_cachedResList[i]), _cachedResCount[_cachedResList[i]]);
            }
        }
    }

    public void Set(Inventory toSend, Inventory received, TransitDepotInstance depot)
    {
        SetTopInventory(toSend, this.toSend);
        SetTopInventory(received, this.received);
        // Energy is read from the top-level parent network, and a missing network counts as 0
        // available.
        PowerNetwork network = PowerNetwork.GetTopLevelParentNetwork(depot.powerInfo.powerNetwork);
        bool hasNetwork = network != null;
        float availableEnergy = network != null ? network._totalAccumEnergy : 0;
        int spikeNeeded = WELVEREL_Utils.Utils.RoundToInt(Mathf.Abs(depot.powerInfo.spikeRequest));
        // The packing cost is the definition's cost scaled by the game-wide spike usage
        // multiplier.
        float energyForCurrentPackages = depot._myDef.runtimeSettings.packingEnergyCost * GameState.instance.railRunSpikeUsageMultiplier;

        // The meter only appears with a network and a positive cost, which also keeps the fill
        // division off a zero cost. Available energy is rounded to whole units only in this
        // branch, after the fill is set.
        if (hasNetwork && energyForCurrentPackages > 0)
        {
            Utils.ToggleActive(meters[0], true);
            meterFills[0].fillAmount = availableEnergy / energyForCurrentPackages;
            availableEnergy = WELVEREL_Utils.Utils.RoundToInt(availableEnergy);
        }
        else
        {
            Utils.ToggleActive(meters[0], false);
        }

        string errorText = null;
        string needText = null;
        // Checks run in this order: the depot's own power, then whether a paired depot exists,
        // then the pair's power. A depot attached to a terminal skips its own power check, and a
        // paired depot attached to one skips the pair check.
        if (!depot.AttachedToTerminal() && (depot.powerInfo.powerSatisfaction != 1.0f || !depot.powerInfo.hasPowerConnection))
        {
            errorText = LocsUtility.TranslateString("Unpowered");
        }
        else if (!depot.pairedDepot.IsValid())
        {
            errorText = LocsUtility.TranslateString("No paired depot");
        }
        else if (!depot.pairedDepot.Get().AttachedToTerminal() && (!depot.pairedDepot.HasPowerConnection  || depot.pairedDepot.PowerSatisfaction != 1.0f))
        {
            errorText = LocsUtility.TranslateString("Paired depot unpowered");
        }
        else
        {
            // This is true when the rounded spike request exceeds available energy, which turns
            // the text red. It must be computed before the next line, because
            // GetTranslatedEnergyUnits rescales availableEnergy in place by ref.
            bool isEnergyEnough = spikeNeeded > availableEnergy;
            PowerMenu.GetTranslatedEnergyUnits(ref availableEnergy, out var curUnit);
            PowerMenu.GetTranslatedEnergyUnits(ref energyForCurrentPackages, out var unit);
            needText = string.Format(LocsUtility.TranslateString("{0:0.0} {1} / {2:0.0} {3}"), availableEnergy, curUnit,
                energyForCurrentPackages, unit);
            if (isEnergyEnough)
            {
                needText = string.Format("<color=#D30545>{0}</color>", needText);
            }


        }

        // An error blanks row 0 and shows the message instead; otherwise the error object is
        // blanked and row 0 shows the energy needed.
        if (errorText != null)
        {
            Utils.SetTextIfChanged(errorObject, errorText);
            Utils.SetTextIfChanged(labels[0], "");
            Utils.SetTextIfChanged(values[0], "");
        }
        else
        {
            Utils.SetTextIfChanged(errorObject, "");
            Utils.SetTextIfChanged(labels[0], LocsUtility.TranslateString("Energy needed") + ":");
            Utils.SetTextIfChanged(values[0], needText);
        }

        // The power row is hidden when attached to a terminal, but its text is still written
        // below, and it is blanked for depots with no max power consumption.
        labels[1].gameObject.SetActive(!depot.AttachedToTerminal());
        values[1].gameObject.SetActive(!depot.AttachedToTerminal());
        if (depot.powerInfo.maxPowerConsumption > 0)
        {
            Utils.SetTextIfChanged(labels[1], LocsUtility.TranslateString("Power") + ":");
            Utils.SetTextIfChanged(values[1], MachineStats.PowerValue(depot.powerInfo));
        }
        else
        {
            Utils.SetTextIfChanged(labels[1], "");
            Utils.SetTextIfChanged(values[1], "");
        }
    }
}
