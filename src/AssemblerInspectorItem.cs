/*
 * Fills an assembler's inspector panel from its current recipe. Each input row shows an
 * ingredient, how many of it the input inventory holds, the amount per craft and a per-minute
 * rate. The output row shows the recipe's first output with the same figures scaled by output
 * efficiency. With no recipe every row is blanked, and Set has to be called again to refresh the
 * figures.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class AssemblerInspectorItem : InspectorItem
{
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }

    [SerializeField]
    private Vector2 _inspectorSize = new Vector2(250,80);

    public ResourceRow[] input;
    public ResourceRow output;
    public MachineStats machineStats;

    public void Set(AssemblerInstance assembler)
    {
        SchematicsRecipeData data = assembler.targetRecipe;
        ResourceStack outputStack = assembler.GetOutputInventory().GetFirstResource();
        Inventory inputInventory = assembler.GetInputInventory();

        if (data == null)
        {
            for (int i = 0; i < input.Length; i++)
            {
                input[i].resource.Clear();
                WELVEREL_Utils.SetTextIfChanged(input[i].count, "");
                WELVEREL_Utils.SetTextIfChanged(input[i].speed, "");
            }

            output.resource.Clear();
            WELVEREL_Utils.SetTextIfChanged(output.count, "");
            WELVEREL_Utils.SetTextIfChanged(output.speed, "");
        }
        else
        {
            for (int i = 0; i < input.Length; i++)
            {
                // Rows past the recipe's ingredient count are blanked, so a two-ingredient recipe
                // in a three-row panel leaves the third row empty.
                if (i >= data.runtimeIngQuantities.Length)
                {
                    input[i].resource.Clear();
                    WELVEREL_Utils.SetTextIfChanged(input[i].count, "");
                    WELVEREL_Utils.SetTextIfChanged(input[i].speed, "");
                }
                else
                {
                    ResourceRow ir = input[i];
                    ir.resource.Set(data.ingTypes[i], inputInventory.GetResourceCount(data.ingTypes[i]));
                    WELVEREL_Utils.SetLocFormatString(ir.count, "[x{0}]", data.runtimeIngQuantities[i]);
                    // Rate per minute is the quantity times the global assembler speed multiplier
                    // times this machine's crafting efficiency, divided by the recipe duration,
                    // times 60. For example, 2 per craft with multiplier and efficiency 1 and a
                    // duration of 10 gives 2 / 10 * 60 = 12/min.
                    WELVEREL_Utils.SetLocFormatString(ir.speed, "{0}/min", (data.runtimeIngQuantities[i] * AssemblerInstance.assemblerSpeedMultiplier * assembler.myDef.runtimeSettings.craftingEfficiency / data.duration * 60f));
                }

                // The stack count comes from the output inventory's first stack, while the type
                // shown is the recipe's first output.
                output.resource.Set(data.outputTypes[0], outputStack.count);
                WELVEREL_Utils.SetLocFormatString(output.count, "[x{0}]", data.outputQuantities[0] * assembler.myDef.runtimeSettings.outputEfficiency);
                // This is the input rate further multiplied by output efficiency. With 1 output
                // per craft, duration 10, output efficiency 2 and the other factors 1, it reads
                // 24/min, and the count line above reads x2.
                WELVEREL_Utils.SetLocFormatString(output.speed, "{0}/min", (data.outputQuantities[0] * AssemblerInstance.assemblerSpeedMultiplier * assembler.myDef.runtimeSettings.craftingEfficiency / data.duration * assembler.myDef.runtimeSettings.outputEfficiency * 60f));
            }
        }

    }
}
