/*
 * Shows one core type's icon with its available count as a plain number.
 */
using UnityEngine;

public class CoreInfoSquare : CoreNeedCard
{
    public void Set(ResearchCoreDefinition.CoreType type, int availableCores)
    {
        SetCoreColor(type);

        WELVEREL_Utils.SetLocFormatString(amountText, "{0}", availableCores);
    }
}
