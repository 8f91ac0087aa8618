/*
 * Drives the inspection menu for a single power generator, showing its charge time, its own output
 * and the load on the power network it belongs to. Open stores the generator reference and asks
 * UIManager to show the menu. OnOpen then runs a hard Refresh, which also picks the crank or the
 * water-wheel panel. SoftRefresh repeats the value-only refresh while the menu is open. Input is
 * read only while the menu is open and focused: the close action exits, and a controller shortcut
 * or a button click starts the crank. OpenPowerNetworkMenu closes this menu and opens the network
 * menu.
 */
using Mirror;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GeneratorUI : MachineMenuUI<PowerGeneratorInstance>
{
    public enum GeneratorType
    {
        WATER_WHEEL,
        CRANK,
        NONE
    }

    [Space(10)]
    [SerializeField] private TextMeshProUGUI selectedInfoText;

    [Header("Button Prompts")]
    [SerializeField] private ButtonPromptUI controllerCrankButton;
    [SerializeField] private ButtonPromptUI controllerPowerMenuButton;
    [SerializeField] private ButtonPromptUI controllerExitMenuButton;
    [Header("Mouse Button Prompts")]
    [SerializeField] private ButtonPromptUI mousePowerMenuButton;
    [Header("Charge Info")]
    [SerializeField] private TextMeshProUGUI chargeTimeRemaining;
    [SerializeField] private Image chargeTimeFill;
    [Header("Crank Generator Info")]
    [SerializeField] private CanvasGroup crankGeneratorCG;
    [SerializeField] private TextMeshProUGUI crankProductionText;
    [SerializeField] private ButtonPromptUI controllerActivateCrankButton;
    [Header("Water Wheel Info")]
    [SerializeField] private CanvasGroup waterWheelCG;
    [SerializeField] private TextMeshProUGUI numWheelsText;
    [SerializeField] private TextMeshProUGUI numConvertersText;
    [SerializeField] private TextMeshProUGUI waterWheelProductionText;
    [SerializeField] private TextMeshProUGUI torqueText;
    [SerializeField] private TextMeshProUGUI torqueConsumptionText;
    [Header("Shared Power Info")]
    [Space(10)]
    [SerializeField] private Image productionFill;
    [SerializeField] private TextMeshProUGUI productionText;
    [Space(10)]
    [SerializeField] private Gradient fillGradient;

    public override MachineTypeEnum GetMachineEnumType() { return MachineTypeEnum.PowerGenerator; }
    /// <summary>
    /// Worked out again on every read from the current reference. It is NONE when the reference is
    /// invalid, so neither generator branch in Refresh runs; otherwise the water-wheel flag of the
    /// generator picks the type.
    /// </summary>
    private GeneratorType curMenuType { get {
                if (!_myMachineRef.IsValid())
                {
                    return GeneratorType.NONE;
                }
                else
                {
                    PowerGeneratorInstance generator = _myMachineRef.Get();
                    return generator.isWaterWheelDriven ? GeneratorType.WATER_WHEEL : GeneratorType.CRANK;
                }
            }
    }

    /// <summary>
    /// Input is ignored unless the menu is both open and focused, so a covered or closed menu does
    /// not react to the close or crank buttons.
    /// </summary>
    public override void ProcessInput()
    {
        if (!hasFocus || !isOpen)
        {
            return;
        }

        ProcessButtonPresses();
    }

    public override void SoftRefresh()
    {
        if (isOpen)
        {
            Refresh();
        }
    }

    /// <summary>
    /// The hard refresh runs before the base OnOpen, so panel visibility and prompt text are
    /// already set when the base class finishes opening.
    /// </summary>
    public override void OnOpen()
    {
        Refresh(true);
        base.OnOpen();
    }
    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
    }
    /// <summary>
    /// The base call stores the new reference (and runs Init once) before UIManager opens the menu,
    /// so later reads of _myMachineRef see this generator.
    /// </summary>
    public override void Open(in MachineInstanceRef<PowerGeneratorInstance> generator)
    {
        base.Open(in generator);
        UIManager.instance.OpenMenu(this, true, true);
    }

    /// <summary>
    /// Forwards to the base Close, which plays the exit sound if the menu is open and asks
    /// UIManager to close it.
    /// </summary>
    public void Close(bool closeCarousel)
    {
        Close();
    }

    /// <summary>
    /// Expects a valid generator reference, because it reads the generator without checking it; the
    /// callers are OnOpen and SoftRefresh, and SoftRefresh calls it only while the menu is open.
    /// </summary>
    void Refresh(bool hardRefresh = false)
    {
        ref PowerGeneratorInstance genRef = ref _myMachineRef.Get();

        // The remaining charge is rounded to whole seconds and split into minutes and seconds; for
        // example 125.4 s rounds to 125, giving 2 minutes and 5 seconds, shown as "02:05".
        int curDuration = Mathf.RoundToInt(genRef.curPowerDuration);
        int minutes = curDuration / 60;
        curDuration -= minutes * 60;
        chargeTimeRemaining.text = string.Format("{0:D2}:{1:D2}", minutes, curDuration);
        // The bar shows the remaining charge as a share of one player crank's duration, clamped to
        // 0..1; 30 s left of a 60 s crank fills half the bar.
        chargeTimeFill.fillAmount = Mathf.Clamp01(genRef.curPowerDuration / genRef.manualCrankPowerDurationForPlayer);


        if (curMenuType == GeneratorType.CRANK)
        {
            // Production is stored as a negative consumption value, so it is negated and then
            // scaled by the global output multiplier; a consumption of -40 with a multiplier of
            // 1.5 shows as 60 kW.
            crankProductionText.SetLocFormatString("Power Production: {0} kW", Mathf.RoundToInt(-genRef.powerInfo.curPowerConsumption * PowerState.instance.powerOutputMultiplier));
        }
        else if (curMenuType == GeneratorType.WATER_WHEEL)
        {
            // The wheel and converter counts come from the connection group of the generator's
            // axle connector, so they describe the whole connected axle group rather than this
            // generator alone.
            numWheelsText.SetLocFormatString("Water Wheels: {0}", genRef.axleConnector.connectionGroup.numberOfWaterWheels);
            numConvertersText.SetLocFormatString("Power Converters: {0}", genRef.axleConnector.connectionGroup.numberOfPowerConverters);
            waterWheelProductionText.SetLocFormatString("Maximum Charge: {0} kW", Mathf.RoundToInt(-genRef.powerInfo.maxPowerConsumption * PowerState.instance.powerOutputMultiplier));
            torqueText.text = "";
            torqueConsumptionText.text = "";
        }

        // A negative network id means the generator is not connected to any power network.
        if (genRef.powerInfo.powerNetwork >= 0)
        {
            PowerNetwork net = PowerNetwork.GetNetwork(genRef.powerInfo.powerNetwork);
            // The fill is usage divided by generation, clamped to 0..1, and is forced to 0 when
            // nothing is generated so there is no division by zero. For example, 30 kW used of 120
            // kW gives 0.25, and the gradient is sampled at 0.75, so heavier load moves the colour
            // toward the gradient's start.
            float powerNetFillPercent = net.totalGenerated > 0 ? Mathf.Clamp01((float)net.totalUsage / (float)net.totalGenerated) : 0.0f;
            productionFill.fillAmount = powerNetFillPercent;
            productionFill.color = fillGradient.Evaluate(1.0f - powerNetFillPercent);
            productionText.SetLocFormatString("{0} kW/{1} kW", net.totalUsage, net.totalGenerated);
        }
        else
        {
            productionFill.fillAmount = 0;
            // A disconnected generator samples the gradient at 1.0, the same colour as an idle
            // network with no load.
            productionFill.color = fillGradient.Evaluate(1.0f);
            productionText.SetLocFormatString("Disconnected");
        }

        // Panel switching and prompt updates happen only on a hard refresh, so the periodic soft
        // refreshes update just the numbers.
        if (hardRefresh)
        {
            bool showWaterWheelMenu = curMenuType == GeneratorType.WATER_WHEEL;
            crankGeneratorCG.ToggleEverything(!showWaterWheelMenu);
            waterWheelCG.ToggleEverything(showWaterWheelMenu);

            controllerCrankButton.UpdatePrompt();
            controllerExitMenuButton.UpdatePrompt();
            controllerActivateCrankButton.UpdatePrompt();
        }
    }
    /// <summary>
    /// Does nothing if the reference is invalid or the generator has no network. Otherwise it
    /// closes this menu without closing the carousel and opens the power menu for that network id.
    /// </summary>
    public void OpenPowerNetworkMenu()
    {
        if (!_myMachineRef.IsValid())
            return;

        int powerNetworkId = _myMachineRef.Get().powerInfo.powerNetwork;
        if (powerNetworkId >= 0)
        {
            Close(false);
            UIManager.instance.powerMenu.Open(powerNetworkId);
        }
    }

    void ProcessButtonPresses()
    {
        // Closing is checked first and returns at once, so a close and a crank in the same frame
        // never both take effect.
        if (InputHandler.instance.CloseMachineMenu)
        {
            Close(true);
            return;
        }

        // This shortcut works only when a controller is in use; mouse users reach the crank
        // through ActivateCrankOnClick.
        if (FlowManager.instance.useController && InputHandler.instance.UIShortcut1Pressed)
        {
            PowerGeneratorDefinition.ActivateCrank(_myMachineRef);
        }
    }

    public void ActivateCrankOnClick()
    {
        if (_myMachineRef.IsValid())
        {
            PowerGeneratorDefinition.ActivateCrank(_myMachineRef);
        }
    }
}
