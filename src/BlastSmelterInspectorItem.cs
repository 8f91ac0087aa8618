/*
 * Fills a blast smelter's three inspector rows from the smelter's last recorded cycle: the fuel
 * used, the cooldown in seconds, and the resource and amount last produced. An id of 0 in either
 * recorded field is treated as nothing recorded, and that row is cleared.
 */
using TMPro;
using UnityEngine;
using Utils = WELVEREL_Utils.Utils;

public class BlastSmelterInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    public ResourceRow cycleCost;
    public ResourceRow cycleTime;
    public ResourceRow lastCycle;

    public void Set(BlastSmelterInstance smelter)
    {
        // With no recorded fuel, the slot is emptied and the count text blanked; otherwise the
        // fuel's icon is shown with the fixed "1+" cost text.
        if (smelter.lastFuel == 0)
        {
            cycleCost.resource.Set(null, 0);
            Utils.SetTextIfChanged(cycleCost.count, "");
        }
        else
        {
            cycleCost.resource.Set(SaveState.GetResInfoFromId(smelter.lastFuel));
            Utils.SetLocFormatString(cycleCost.count, "1+");
        }

        // The cooldown from the definition's runtime settings is shown as is, e.g. 5 gives "5
        // sec.".
        Utils.SetLocFormatString(cycleTime.count, "{0} sec.", smelter.myDef.runtimeSettings.cooldown);
        if (smelter.lastOutputResource == 0)
        {
            lastCycle.resource.Clear();
        }
        else
        {
            lastCycle.resource.Set(SaveState.GetResInfoFromId(smelter.lastOutputResource),
                smelter.lastOutputAmount);
        }
    }
}
