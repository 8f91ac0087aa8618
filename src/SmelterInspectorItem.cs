/*
 * Fills a smelter's input, output and fuel rows, each a ResourceRow that bundles a label, count
 * text, resource slot and speed text. Input and output fall back to the target recipe's first
 * ingredient and first product with a zero count when their inventories are empty. Per-minute
 * rates come from the recipe's first quantities and the smelter's speed, and the fuel rate from
 * the fuel's energy and the consumption rate.
 */
using TMPro;
using UnityEngine;
using Utils = WELVEREL_Utils.Utils;

/// <summary>
/// Plain holder of the four UI parts of one inspector row, used here and by the drill and blast
/// smelter inspectors.
/// </summary>
public class ResourceRow : MonoBehaviour
{
    public TextMeshProUGUI label;
    public TextMeshProUGUI count;
    public InventoryResourceSlotUI resource;
    public TextMeshProUGUI speed;
}

public class SmelterInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    public ResourceRow input;
    public ResourceRow output;
    public ResourceRow fuel;

    public void Set(SmelterInstance smelter)
    {
        var inputInv = smelter.GetInputInventory().GetFirstResource();
        var outputInv = smelter.GetOutputInventory().GetFirstResource();
        var fuelInv = smelter.GetFuelInventory().GetFirstResource();
        var targetRecipe = smelter.targetRecipe;
        // Every recipe array must be non-empty, because only index 0 of each is read below; an
        // incomplete recipe blanks the count and speed texts.
        bool recipeIsComplete = targetRecipe != null && targetRecipe.ingTypes.Length > 0 &&
            targetRecipe.outputTypes.Length > 0 && targetRecipe.runtimeIngQuantities.Length > 0 &&
            targetRecipe.outputQuantities.Length > 0;

        if (inputInv.isEmpty)
        {
            if (recipeIsComplete)
            {
                input.resource.Set(targetRecipe.ingTypes[0], 0);
            }
            else
            {
                input.resource.Set(null, 0);
            }
        }
        else
        {
            input.resource.Set(inputInv.info, inputInv.count);
        }

        if (recipeIsComplete)
        {
            Utils.SetLocFormatString(input.count, "[x{0}]",
                targetRecipe.runtimeIngQuantities[0]);
            // Rate per minute is quantity × smelterSpeedMultiplier × craftingEfficiency ÷ duration
            // × 60, e.g. 2 × 1 × 1 ÷ 4 × 60 = 30/min. The output rate uses the same formula with
            // the output quantity.
            Utils.SetLocFormatString(input.speed, "{0:0}/min",
                targetRecipe.runtimeIngQuantities[0] *
                SmelterInstance.smelterSpeedMultiplier * smelter._myDef.runtimeSettings.craftingEfficiency /
                (targetRecipe.duration) * 60.0f);
            Utils.SetLocFormatString(output.count, "[x{0}]",
                targetRecipe.outputQuantities[0]);
            Utils.SetLocFormatString(output.speed, "{0:0}/min",
                targetRecipe.outputQuantities[0] *
                SmelterInstance.smelterSpeedMultiplier * smelter._myDef.runtimeSettings.craftingEfficiency /
                (targetRecipe.duration) * 60.0f);
        }
        else
        {
            Utils.SetTextIfChanged(input.count, "");
            Utils.SetTextIfChanged(input.speed, "");
            Utils.SetTextIfChanged(output.count, "");
            Utils.SetTextIfChanged(output.speed, "");
        }
                
                // An empty output shows the recipe's product at 0; with no complete recipe, the
                // empty first stack is passed to the slot as it is.
                if (outputInv.isEmpty && recipeIsComplete)
        {
            output.resource.Set(targetRecipe.outputTypes[0], 0);
        }
        else
        {
            output.resource.Set(outputInv.info, outputInv.count);
        }

                
                ResourceInfo fuelInfo = smelter.currentFuelInfo;

        // When nothing is burning, the first fuel stack decides the rate, which unlike the drill
        // inspector is computed after this fallback.
        if (fuelInfo == null && !fuelInv.isEmpty)
            fuelInfo = fuelInv.info;
        if (fuelInv.isEmpty)
        {
            fuel.resource.Set(null, 0);
            Utils.SetTextIfChanged(fuel.count, "");
        }
        else
        {
            fuel.resource.Set(fuelInv.info, fuelInv.count);
            Utils.SetTextIfChanged(fuel.count, "");
        }

        if (fuelInfo != null)
        {
            // Burn rate is 60 ÷ (fuel multiplier × fuelAmount ÷ consumption rate), e.g. 60 ÷ (2 ×
            // 30 ÷ 1) = 1/min.
            Utils.SetLocFormatString(fuel.speed, "{0:0}/min", 60.0f / (GameState.instance.fuelMultipliers[fuelInfo.uniqueId] * fuelInfo.fuelAmount / smelter._myDef.runtimeSettings.fuelConsumptionRate));
        }
        else
        {
            Utils.SetTextIfChanged(fuel.speed, "");
        }
    }
}
