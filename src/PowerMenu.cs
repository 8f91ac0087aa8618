/*
 * Shows the status of one power network on a carousel menu page: satisfaction, load against
 * generation, accumulator charge, the biggest consumers and a usage-history chart. Open chooses
 * the network through ValidatePowerNetwork, and SoftRefresh redraws every widget from that
 * network. Close remembers the shown index so the next validation can fall back to it.
 * powerNetworkIndex is the shared state, and -1 means no network is chosen. When the index does
 * not resolve, SoftRefresh hides the network panel and shows the no-network message instead.
 */
using System;
using System.Collections.Generic;
using AwesomeCharts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PowerMenu : CarouselMenu
{
	/// <summary>
	/// Index of the shown network, or -1 after Close. It may point at a child network, which
	/// SoftRefresh replaces with its parent.
	/// </summary>
	private int powerNetworkIndex = -1;
	/// <summary>
	/// Index shown before the last Close, used by ValidatePowerNetwork as a fallback.
	/// </summary>
	private int _lastPowerNetworkIndex = -1;

	[SerializeField]
	private TextMeshProUGUI title;

	[Space(10)]
	[SerializeField]
	private Image satisfactionFill;
	[SerializeField]
	private TextMeshProUGUI satisfactionText;

	[Space(10)]
	[SerializeField]
	private Image productionFill;
	[SerializeField]
	private TextMeshProUGUI productionText;

	[Space(10)]
	[SerializeField]
	private Image accumulatorFill;
	[SerializeField]
	private TextMeshProUGUI accumulatorText;

	[Space(10)]
	[SerializeField]
	private Gradient fillGradient;

	[Space(10)]
	[SerializeField]
	private MachineUsageInfoUI[] powerUsageInfos;

	[Space(10)]
	[SerializeField]
	private CanvasGroup networkSpecificInfoCG;

	[SerializeField]
	private CanvasGroup noNetworkMessage;

	[SerializeField]
	private LineChart usageChart;

	/// <summary>
	/// Weight given to the newest peak when UpdateUsageChart smooths the chart's vertical maximum.
	/// </summary>
	[SerializeField]
	[Range(-0f, 0.5f)]
	private float smoothingRate = 0.1f;

	private int numMachinesToShow
	{
		get
		{
			return powerUsageInfos.Length;
		}
	}

	public override void OnOpen()
	{
		if (!isOpen)
		{
			Player.instance.audio.inspectMachine.PlayRandomClip();
		}

		PlayerQuestSystem.instance.OnOpenMenu(QuestStatusAction.QuestMenus.Power);

		// Both panels start hidden, and the next SoftRefresh reveals whichever one fits the
		// current network.
		WELVEREL_Utils.ToggleEverything(networkSpecificInfoCG, false);
		WELVEREL_Utils.ToggleEverything(noNetworkMessage, false);

		base.OnOpen();
	}

	public override void ProcessInput()
	{
		if (!hasFocus || !isOpen)
		{
			return;
		}

		if (InputHandler.instance.ExitPowerMenu)
		{
			Close(true);
			return;
		}
	}

	/// <summary>
	/// Scales an amount in kJ to the largest unit it reaches and changes the value in place. For
	/// example, 2,500,000 becomes 2.5 GJ, 1,500 becomes 1.5 MJ, and 999 stays 999 kJ. The
	/// thresholds are inclusive, so exactly 1000 gives 1 MJ.
	/// </summary>
	public static void GetTranslatedEnergyUnits(ref float energyAmount, out string unitType)
    { 
        if( energyAmount >= 1000000)
		{
			energyAmount = energyAmount / 1000000;
			unitType = LocsUtility.TranslateString("GJ");
		}
		else if (energyAmount >= 1000)
		{
			energyAmount = energyAmount / 1000;
			unitType = LocsUtility.TranslateString("MJ");
		}
		else
        {
			unitType = LocsUtility.TranslateString("kJ");
		}
    }

	public List<int> biggestPowerTypes = new List<int>();

	public int testVal = -1;

	public override void SoftRefresh()
	{
		PowerNetwork network = PowerNetwork.GetNetwork(powerNetworkIndex);
		// A network whose parentNetwork differs from the requested index is resolved to that
		// parent once; the parent's own parent is not followed.
		if (network != null && network.parentNetwork != powerNetworkIndex)
		{
			network = PowerNetwork.GetNetwork(network.parentNetwork);
		}

		if (network != null)
		{
			WELVEREL_Utils.SetLocFormatString(title, "Power Network # {0}", network.id + 1);

			float satisfaction = network.satisfactionLevel;
			satisfactionFill.fillAmount = satisfaction;
			satisfactionFill.color = fillGradient.Evaluate(satisfaction);

			WELVEREL_Utils.SetLocFormatString(satisfactionText, "{0}%", Mathf.FloorToInt(satisfaction * 100));

			// Share of generated power in use, clamped to 0..1; for example, 30 used of 60
			// generated gives 0.5. With nothing generated it shows 0 rather than dividing by zero.
			float production = network.totalGenerated > 0 ? Mathf.Clamp01((float)network.totalUsage / (float)network.totalGenerated) : 0;
			productionFill.fillAmount = production;
			// The gradient is read from the opposite end here, so a heavily loaded network gets
			// the same colour as a poorly satisfied one.
			productionFill.color = fillGradient.Evaluate(1f - production);

 			WELVEREL_Utils.SetLocFormatString(productionText, "{0:0.#} kW/{1:0.#} kW", network.totalUsage, network.totalGenerated);


            float useRate = network._totalAccumEnergy > 0 ? Mathf.Clamp01(network._totalAccumEnergy / network._maxAccumEnergyPossible) : 0;
			accumulatorFill.fillAmount = useRate;
			accumulatorFill.color = fillGradient.Evaluate(1);

			// Local copies are scaled so the network's fields keep their raw values. Each side
			// picks its own unit, so 500 of 2000 reads as 500 kJ/2 MJ.
			float TotalAccumEnergy = network._totalAccumEnergy;
			float MaxAccumEnergy = network._maxAccumEnergyPossible;
			string unitTypeTwo ;
			GetTranslatedEnergyUnits(ref TotalAccumEnergy, out unitTypeTwo);

			string unitTypeThree;
			GetTranslatedEnergyUnits(ref MaxAccumEnergy, out unitTypeThree);

			WELVEREL_Utils.SetLocFormatString(accumulatorText, "{0:0.#} {1}/{2:0.#} {3}", TotalAccumEnergy,unitTypeTwo, MaxAccumEnergy, unitTypeThree);
						   
 			// biggestPowerTypes is then read as keys into usageBreakdown, one per slot. Slots
 			// beyond its count are hidden, and SetActive is only called when a slot's state
 			// actually changes.
 			testVal = network.GetHighestUsageResIds(biggestPowerTypes);
			for(int i = 0; i < numMachinesToShow; i++) {
				MachineUsageInfoUI info = powerUsageInfos[i];
				if (i < biggestPowerTypes.Count) {
					info.Set(network.usageBreakdown[biggestPowerTypes[i]]);

					if (!info.gameObject.activeInHierarchy) {
						info.gameObject.SetActive(true);
					}
				} else {
					if (info.gameObject.activeInHierarchy) {
						info.gameObject.SetActive(false);
					}
				}
			}

			UpdateUsageChart(network);

			WELVEREL_Utils.ToggleEverything(networkSpecificInfoCG, true);
			WELVEREL_Utils.ToggleAlpha(noNetworkMessage, false);
		}
		else
		{
			WELVEREL_Utils.ToggleEverything(networkSpecificInfoCG, false);
			WELVEREL_Utils.ToggleAlpha(noNetworkMessage, true);
		}
	}

	/// <summary>
	/// Sets the wanted network before Open, so validation keeps it if it still exists.
	/// </summary>
	public void Open(int networkIndex)
	{
		this.powerNetworkIndex = networkIndex;
		Open();
	}

	public override void Open()
	{
		ValidatePowerNetwork();

		base.Open();
	}

	public override void Close(bool closeCarousel = false)
	{
		if (isOpen && closeCarousel)
        {
			Player.instance.audio.exitInspectMachine.PlayRandomClip();
		}

		// The index is remembered and then cleared, so a later Open without an index goes through
		// the machine lookup in ValidatePowerNetwork first.
		this._lastPowerNetworkIndex = this.powerNetworkIndex;
		this.powerNetworkIndex = -1;
		base.Close(closeCarousel);
	}

	public override bool ShouldGrayOut()
	{
		return PowerNetwork.HasNoPowerNetworks();
	}

	/// <summary>
	/// Chooses the network in this order: the current index if it still exists, then the network of
	/// the last inspected powerable machine, then the last shown network, and finally whatever
	/// FindPopulatedNetwork returns. Each step stops as soon as HasNetwork accepts the index.
	/// </summary>
	public void ValidatePowerNetwork()
	{
		if (PowerNetwork.HasNetwork(this.powerNetworkIndex))
		{
			//NO Change
			return;
		}

		GenericMachineInstanceRef lastMachine = Player.instance.interaction.GetLastInspectedPowerableMachine();
		if (lastMachine.Verify())
		{
			// Production terminals are resolved through their primary terminal, and that
			// terminal's connected network is used.
			if (lastMachine.typeIndex == MachineTypeEnum.ProductionTerminal)
			{
				// Get the primary machine and look up that machine
				GenericMachineInstanceRef primaryPack = lastMachine.Get<ProductionTerminalInstance>().primary.AsGeneric();
				ref ProductionTerminalInstance terminal = ref primaryPack.Get<ProductionTerminalInstance>();
				this.powerNetworkIndex = terminal.GetConnectedPowerNetwork();
			}
			else
			{
				// A direct power connection takes precedence. The high-voltage parent network is
				// used only while powerNetworkIndex is still negative.
				ref PowerInfo info = ref lastMachine.GetPowerInfo();
				if (info.hasPowerConnection)
				{
					this.powerNetworkIndex = info.powerNetwork;
				}

				// Connect to the high voltage outlet parent network, if there is no direct connection
				if (info.hvNetwork >= 0 && this.powerNetworkIndex < 0)
				{
					this.powerNetworkIndex = PowerState.instance.GetParentPowerNetworkForHighVoltage(info.hvNetwork);
				}
			}

			if (PowerNetwork.HasNetwork(this.powerNetworkIndex))
			{
				return;
			}
		}

		// No usable machine network was found, so fall back to the last shown network and, failing
		// that, to any populated network.
		this.powerNetworkIndex = this._lastPowerNetworkIndex;
		if (!PowerNetwork.HasNetwork(this.powerNetworkIndex))
		{
			this.powerNetworkIndex = PowerNetwork.FindPopulatedNetwork();
		}
	}

	private void UpdateUsageChart(PowerNetwork network)
	{
		// The previous vertical maximum is the starting point for smoothing, so the axis eases
		// toward new peaks instead of jumping.
		float curSmoothedMax = this.usageChart.AxisConfig.VerticalAxisConfig.Bounds.Max;
		float totalElapsedTime = 0f;
		float maxUsage = 0f;

		LineDataSet entryDataSet = new LineDataSet();
		foreach (PowerNetwork.PowerHistoryEntry entry in network.usageHistory)
        {
			// X values are running totals of each entry's deltaTime, so the first point sits at
			// its own deltaTime rather than at 0.
			totalElapsedTime += entry.deltaTime;
			maxUsage = Mathf.Max(maxUsage, entry.totalUsage);

			entryDataSet.AddEntry(new LineEntry(totalElapsedTime, entry.totalUsage));
		}

		// Headroom of 5 and a floor of 15 keep the line off the chart's top edge and stop a
		// near-idle line from filling the chart. A peak of 4 gives 15, and a peak of 100 gives
		// 105.
		maxUsage += 5;
		maxUsage = Mathf.Max(maxUsage, 15);

		this.usageChart.AxisConfig.HorizontalAxisConfig.Bounds.Min = 0;
		this.usageChart.AxisConfig.HorizontalAxisConfig.Bounds.Max = Mathf.CeilToInt(network.totalEntriesTime);
		this.usageChart.AxisConfig.VerticalAxisConfig.Bounds.Min = 0;
		// Exponential smoothing: with an old maximum of 100, a new target of 205 and a rate of
		// 0.1, the axis becomes 0.9*100 + 0.1*205 = 110.5.
		this.usageChart.AxisConfig.VerticalAxisConfig.Bounds.Max =
			((1 - smoothingRate) * curSmoothedMax) + (smoothingRate * maxUsage);

		// Old chart data is cleared before the new set is added, so only the new line is drawn.
		// SetDirty makes the chart redraw.
		this.usageChart.GetChartData().Clear();
		this.usageChart.GetChartData().DataSets.Add(entryDataSet);
		this.usageChart.SetDirty();
	}
}
