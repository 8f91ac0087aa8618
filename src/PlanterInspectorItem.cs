/*
 * Shows a planter's growing slots: each UI slot pairs a plant sprite with a progress fill, and a
 * matching text shows the seconds left. PlanerInspectorSlot hides its sprite by setting alpha to 0
 * instead of disabling the object, and UpdateSlots walks the UI slots, using the planter's slot at
 * the same index.
 */
using System;
using System.Collections.Generic;
using static WELVEREL_Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils = WELVEREL_Utils.Utils;

[Serializable]
public class PlanerInspectorSlot
{
    [SerializeField] private Image plantSprite;
    [SerializeField] private Image percentImage;

    /// <summary>
    /// Sets the sprite fully opaque so that a slot hidden by ClearSlot becomes visible again.
    /// </summary>
    public void SetSlot(Sprite plantSpr, float percentage)
    {
        plantSprite.sprite = plantSpr;
        plantSprite.color = new Color(1f, 1f, 1f, 1f);
        percentImage.fillAmount = percentage;
    }

    public void ClearSlot()
    {
        plantSprite.sprite = null;
        plantSprite.color = new Color(1f, 1f, 1f, 0f);
        percentImage.fillAmount = 0f;
    }
}

public class PlanterInspectorItem : InspectorItem
{
  
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    [SerializeField] private List<PlanerInspectorSlot> planterSlots = new List<PlanerInspectorSlot>();
    [SerializeField] private List<TextMeshProUGUI> timeLeftSlots = new List<TextMeshProUGUI>();
    public MachineStats machineStats;

    public void UpdateSlots(ref PlanterInstance curPlanter)
    {
        for (int i = 0; i < planterSlots.Count; i++)
        {
            // UI slots beyond the planter's slot count are cleared, but their time text is left as
            // it was.
            if (i >= curPlanter.plantSlots.Length)
            {
                planterSlots[i].ClearSlot();
                continue;
            }

            PlanterInstance.PlantSlot curSlot = curPlanter.plantSlots[i];
            // A slot counts as growing only when it is not Empty and has a non-negative plant id,
            // and only then is the id looked up.
            if (curSlot.state != PlanterInstance.PlantState.Empty && curSlot.plantId >= 0)
            {
                ResourceInfo resInfo = SaveState.GetResInfoFromId(curSlot.plantId);
                planterSlots[i].SetSlot(resInfo.sprite, curSlot.progress);
                // Progress exactly 1.0 marks a finished plant with "[*]" instead of a time.
                if (curSlot.progress == 1.0f)
                {
                    Utils.SetTextIfChanged(timeLeftSlots[i], "[*]");
                }
                else
                {
                    // Seconds left are (1 − progress) × totalGrowthDuration ÷ craftingEfficiency,
                    // rounded, e.g. (1 − 0.25) × 40 ÷ 2 = 15, shown as "[15s]".
                    Utils.SetLocFormatString(timeLeftSlots[i], "[{0}s]",
                        Utils.RoundToInt((1.0f - curSlot.progress) *
                        (curSlot.totalGrowthDuration / curPlanter.myDef.runtimeSettings.craftingEfficiency)));
                }
            }
            else
            {
                planterSlots[i].ClearSlot();
                Utils.SetLocFormatString(timeLeftSlots[i], "[{0}s]", 0);
            }
        }
    }
}
