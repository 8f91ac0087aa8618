/*
 * Fills a drill's inspector in one of two layouts, chosen by whether the drill's definition uses
 * explosives. Normal drills show an output row with a per-minute ore rate and, when the drill uses
 * fuel, a fuel row with a per-minute burn rate; the blast layout shows the last cycle's fuel, the
 * time between explosions and the last output. Each layout switches on its own rows and switches
 * off the other's, so calling SetInspector every refresh keeps the panel consistent when the drill
 * changes.
 */
using TMPro;
using UnityEngine;
using Utils = WELVEREL_Utils.Utils;

public class DrillInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(300f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }

    public ResourceRow output;
    public ResourceRow fuel;
    public GameObject statsSeparator;
    public ResourceRow cycleCost;
    public ResourceRow cycleTime;
    public ResourceRow lastCycle;
    public MachineStats machineStats;

    public void SetInspector(DrillInstance drill)
    {
        // Blast drills take the other layout and skip everything below.
        if (drill.myDef.usesExplosives)
        {
            SetBlastDrillInspector(drill);
            return;
        }

        output.gameObject.SetActive(true);
        fuel.gameObject.SetActive(true);

        cycleCost.gameObject.SetActive(false);
        cycleTime.gameObject.SetActive(false);
        lastCycle.gameObject.SetActive(false);

        var inv = drill.GetOutputInventory();
        var firstStack = inv.GetFirstResource();
        var oreInfo = drill.TargetOre();
        // The ore rate per minute is digRate × miningSpeedMultiplier × 60 × orePerDig, e.g. 0.5 ×
        // 1 × 60 × 2 = 60/min.
        var oreTime = (drill.digRate * DrillInstance.miningSpeedMultiplier * 60.0f) *
                      drill.myDef.runtimeSettings.orePerDig;
        // An empty inventory still shows the targeted ore with a zero count and the rate, so the
        // player sees what will be mined; with no target the row is blanked.
        if (inv.isEmpty)
        {
            if (oreInfo != null)
            {
                output.resource.Set(oreInfo, 0);
                Utils.SetTextIfChanged(output.count, "");
                Utils.SetLocFormatString(output.speed, "{0:0}/min", oreTime);
            }
            else
            {
                output.resource.Set(null, 0);
                Utils.SetTextIfChanged(output.count, "");
                Utils.SetTextIfChanged(output.speed, "");
            }
        }
        else
        {
            // A non-empty inventory shows only its first stack; the count text is blanked because
            // the slot itself carries the count.
            output.resource.Set(firstStack.info, firstStack.count);
            Utils.SetTextIfChanged(output.count, "");
            Utils.SetLocFormatString(output.speed, "{0:0}/min", oreTime);
        }

        // The machine stats panel and its separator appear only when the drill is on the power
        // system.
        Utils.ToggleActive(machineStats.gameObject, drill.powerInfo.usesPowerSystem);
        Utils.ToggleActive(statsSeparator.gameObject, drill.powerInfo.usesPowerSystem);

        // Drills that burn no fuel hide the fuel row and stop here, leaving its old text
        // untouched.
        bool returnNow = !drill.myDef.runtimeSettings.usesFuel;
        Utils.ToggleActive(fuel.gameObject, !returnNow);
        if (returnNow)
        {
            return;
        }

        var fuelInv = drill.GetFuelInventory();
        var fuelInvFirstStack = fuelInv.GetFirstResource();
        var fuelInfo = drill.currentFuelInfo;

        float fuelTime = 0;
        // The burn rate is 60 ÷ (fuel multiplier × fuelAmount ÷ consumption rate), e.g. 60 ÷ (1 ×
        // 30 ÷ 1) = 2/min. It is computed only from the fuel currently burning, so when the
        // fallback below picks the inventory's fuel instead, the shown rate stays 0.
        if (fuelInfo != null)
            fuelTime = 60.0f / (GameState.instance.fuelMultipliers[fuelInfo.uniqueId] * fuelInfo.fuelAmount /
                                drill._myDef.runtimeSettings.fuelConsumptionRate);
        // When nothing is burning, the first stack in the fuel inventory decides whether a rate is
        // shown.
        if (fuelInfo == null && !fuelInvFirstStack.isEmpty) fuelInfo = fuelInvFirstStack.info;

        if (fuelInvFirstStack.isEmpty)
        {
            fuel.resource.Set(null, 0);
            Utils.SetTextIfChanged(fuel.count, "");
        }
        else
        {
            fuel.resource.Set(fuelInvFirstStack.info, fuelInvFirstStack.count);
            Utils.SetTextIfChanged(fuel.count, "");
        }

        if (fuelInfo != null)
        {
            Utils.SetLocFormatString(fuel.speed, "{0:0}/min", fuelTime);
        }
        else
        {
            Utils.SetTextIfChanged(fuel.speed, "");
        }
    }

    /// <summary>
    /// Also called on its own; it turns on the blast rows and turns off the output, fuel, separator
    /// and machine stats objects before filling them.
    /// </summary>
    public void SetBlastDrillInspector(DrillInstance drill)
    {
        cycleCost.gameObject.SetActive(true);
        cycleTime.gameObject.SetActive(true);
        lastCycle.gameObject.SetActive(true);

        output.gameObject.SetActive(false);
        fuel.gameObject.SetActive(false);
        statsSeparator.SetActive(false);
        machineStats.gameObject.SetActive(false);
        // A lastFuel of 0 means no cycle fuel was recorded, so the slot is cleared; otherwise the
        // fuel's icon shows with the "1+" text.
        if (drill.lastFuel == 0)
        {
            cycleCost.resource.Clear();
            Utils.SetTextIfChanged(cycleCost.count, "");
        }
        else
        {
            cycleCost.resource.Set(SaveState.GetResInfoFromId(drill.lastFuel));
            Utils.SetLocFormatString(cycleCost.count, "1+");
        }

        // The interval shown is timeBetweenExplosions from the definition, in seconds.
        Utils.SetLocFormatString(cycleTime.count, "{0} sec.", drill.myDef.runtimeSettings.timeBetweenExplosions);
        if (drill.lastOutputResource == 0)
        {
            lastCycle.resource.Clear();
        }
        else
        {
            lastCycle.resource.Set(SaveState.GetResInfoFromId(drill.lastOutputResource),
                drill.lastOutputAmount);
        }
    }
}
