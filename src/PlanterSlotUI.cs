/*
 * Shows one planter slot: a fill bar from the growth progress, plus a label and a slot icon chosen
 * by the plant state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlanterSlotUI : MouseInteraction
{
    [SerializeField] InventoryResourceSlotUI planterSlot;

    [Space(10)]
    [SerializeField] TextMeshProUGUI percentGrownText;
    [SerializeField] Image fillImage;

    /// <summary>
    /// The percentage is truncated, so a progress of 0.456 shows 45%. Empty slots show no resource
    /// with count 0, while growing and harvestable slots show the plant with count 1. A state
    /// outside these three changes only the fill.
    /// </summary>
    public void Set(PlanterInstance.PlantSlot slotInfo)
    {
        float percent = slotInfo.progress;
        fillImage.fillAmount = percent;
        switch (slotInfo.state)
        {
            case PlanterInstance.PlantState.Empty:
                percentGrownText.SetLocFormatString("Ready for Seeds");
                planterSlot.Set(null, 0, false, false);
                break;
            case PlanterInstance.PlantState.Growing:
                percentGrownText.SetLocFormatString("{0}%", (int)(percent * 100));
                planterSlot.Set(SaveState.GetResInfoFromId(slotInfo.plantId), 1, false, false);
                break;
            case PlanterInstance.PlantState.Harvestable:
                percentGrownText.SetLocFormatString("Ready to Harvest");
                planterSlot.Set(SaveState.GetResInfoFromId(slotInfo.plantId), 1, false, false);
                break;
        }
    }

    public void SetSelected(bool selected)
    {
        planterSlot.SetSelected(selected, false);
    }
}
