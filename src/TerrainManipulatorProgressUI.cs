/*
 * Each late frame, shows a HUD panel for the player's terrain manipulator: the current mode's
 * progress bar, a heat percentage with an overheat warning, and the coolant level with its type
 * icon and inventory count. The equipment reference is looked up from the player's equipment
 * through the serialized resource info and cached once found. Nothing is updated while an area
 * transition is running, so the panel keeps its last state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TerrainManipulatorProgressUI : MonoBehaviour
{
    [SerializeField] private Image fillImage;
    [SerializeField] private CanvasGroup fillMask;
    [SerializeField] private CanvasGroup mask;
    [SerializeField] private CanvasGroup heatMask;
    [SerializeField] private TextMeshProUGUI heatPct;
    [SerializeField] private CanvasGroup overheatWarning;
    [SerializeField] private CanvasGroup coolantUI;
    [SerializeField] private Image coolantType;
    [SerializeField] private Image coolantFillBar;
    [SerializeField] private TextMeshProUGUI coolantCount;
    [SerializeField] private ResourceInfo terrainManipulatorInfo;
    private TerrainManipulator terrainManipulator;

    private void Awake()
    {
        // Starts hidden; LateUpdate reveals it only once an active manipulator is found.
        WELVEREL_Utils.ToggleAlpha(mask, false);
    }

    private void LateUpdate()
    {
        // If currently transitioning to other area (to prevent flashing to player starterinfo)
        if (FlowManager.isTransitioning) return;

        if (terrainManipulator == null)
        {
            // Retried every frame while null; once found, the reference is never looked up again.
            terrainManipulator = Player.instance.equipment.GetEquipment<TerrainManipulator>(terrainManipulatorInfo);
        }

        bool show = terrainManipulator != null && terrainManipulator.isActive;
        WELVEREL_Utils.ToggleAlpha(mask, show);

        if (show)
        {
            // The small threshold treats near-zero float progress as none, so the bar hides
            // instead of showing a sliver.
            bool fillBar = terrainManipulator.currentManipulatorMode.currentProgress > 0.0001f;
            bool overHeated = terrainManipulator.isOverheated;
            int heatPctUsed = terrainManipulator.pctHeatUsed;
            bool usingCoolant = terrainManipulator.coolantType >= 0;
            // A negative coolantType means no coolant is loaded. The heat readout replaces the
            // coolant panel only when there is no coolant; e.g. 40% heat with coolantType -1 shows
            // "40%", while the same heat with coolantType 3 shows the coolant panel instead.
            bool heatWarning = (overHeated || heatPctUsed > 0) && !usingCoolant;

            WELVEREL_Utils.ToggleAlpha(heatMask, heatWarning);
            WELVEREL_Utils.ToggleAlpha(fillMask, fillBar);
            WELVEREL_Utils.ToggleAlpha(overheatWarning, overHeated);
            WELVEREL_Utils.ToggleAlpha(coolantUI, usingCoolant);

            if (fillBar)
            {
                fillImage.fillAmount = terrainManipulator.currentManipulatorMode.currentProgress;
            }

            if (usingCoolant)
            {
                coolantFillBar.fillAmount = terrainManipulator.fractionCoolantRemaining;
                ResourceInfo resInfo = SaveState.GetResInfoFromId(terrainManipulator.coolantType);
                // If the id has no resource info, the icon and count keep whatever they last
                // showed.
                if (resInfo != null)
                {
                    coolantType.sprite = SaveState.GetResInfoFromId(terrainManipulator.coolantType).sprite;
                    WELVEREL_Utils.SetLocFormatString(coolantCount, "{0}", Player.instance.inventory.GetResourceCount(resInfo.uniqueId, false));
                }
            }

            if (heatWarning)
            {
                WELVEREL_Utils.SetLocFormatString(heatPct, "{0}%", heatPctUsed);
            }
        }
    }
}
