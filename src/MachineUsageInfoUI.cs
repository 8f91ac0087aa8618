/*
 * Fills one row of a power-usage breakdown: the machine's resource slot with its count, and its
 * kilowatt usage as localized formatted text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MachineUsageInfoUI : MonoBehaviour{
    [SerializeField] private InventoryResourceSlotUI machineInfoUI;
    [SerializeField] private TextMeshProUGUI powerUseInfo;

    public void Set(PowerNetwork.UsageBreakdownEntry entry){
        machineInfoUI.Set(SaveState.GetResInfoFromId(entry.resId), entry.count, false, false);
        WELVEREL_Utils.SetLocFormatString(powerUseInfo, "{0} kW", entry.usageInKilowatts);//en
    }
}
