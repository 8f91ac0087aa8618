/*
 * Builds the label and value text shown for a selected machine. Each Set…Stats method reads one
 * machine instance and writes parallel lines into the labels and values text fields, so line N of
 * one lines up with line N of the other. Power lines come from the shared PowerValue formatter.
 * Several methods also toggle the canvas group by whether the machine uses the power system, and
 * the accumulator method also drives the first meter.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MachineStats : MonoBehaviour{
	public TextMeshProUGUI labels;
	public TextMeshProUGUI values;
	public GameObject[] meters;
	public Image[] meterFills;
	public CanvasGroup canvasGroup;

	/// <summary>
	/// The text is wrapped in a colour tag unless the machine is connected and powerSatisfaction is
	/// exactly 1f. For example, max 10 and satisfaction 0.5 give used 5 and "5 kW / 10 kW",
	/// coloured. Both numbers are rounded to ints before formatting, so the "0.#" pattern never
	/// shows a decimal. With the -1 defaults, used is 1 and max is -1.
	/// </summary>
	public static string PowerValue(bool hasPowerConnection, int maxPowerConsumption = -1, float powerSatisfaction = -1){
		int usedPower = WELVEREL_Utils.RoundToInt(maxPowerConsumption * powerSatisfaction);
		int maxPower = WELVEREL_Utils.RoundToInt(maxPowerConsumption);

		string s = "";
		// This is an exact float comparison, so a satisfaction of 0.999f still gets the colour
		// tag.
		bool grayText = powerSatisfaction != 1f || !hasPowerConnection;
		if(grayText){ s += "<color=#D30545>"; }//en

		if(!hasPowerConnection){
			s += LocsUtility.TranslateString("Disconnected");
		} else {
			s += string.Format(LocsUtility.TranslateString("{0:0.#} kW / {1:0.#} kW"), usedPower, maxPower);
		}

		// The closing tag uses the same flag as the opening tag, so tags always pair.
		if(grayText){ s += "</color>"; }

		return s;
	}

	public static string PowerValue(PowerInfo powerInfo){
		return PowerValue(powerInfo.hasPowerConnection, powerInfo.maxPowerConsumption, powerInfo.powerSatisfaction);
	}

	public void SetAssemblerStats(AssemblerInstance assembler){
		WELVEREL_Utils.ToggleAlpha(canvasGroup, assembler.powerInfo.usesPowerSystem);
		if(assembler.powerInfo.usesPowerSystem){
			WELVEREL_Utils.SetTextIfChanged(labels, LocsUtility.TranslateString("Power") + ":");
			WELVEREL_Utils.SetTextIfChanged(values, PowerValue(assembler.powerInfo));
		}
	}
	public void SetThresherStats(ThresherInstance thresher){
		WELVEREL_Utils.ToggleAlpha(canvasGroup, thresher.powerInfo.usesPowerSystem);
		if(thresher.powerInfo.usesPowerSystem){
			WELVEREL_Utils.SetTextIfChanged(labels, LocsUtility.TranslateString("Power") + ":");
			WELVEREL_Utils.SetTextIfChanged(values, PowerValue(thresher.powerInfo));
		}
	}


	public void SetConveyorStats(ConveyorInstance conveyor){
		WELVEREL_Utils.SetTextIfChanged(labels, LocsUtility.TranslateString("Max speed") + ":");
		// The rate is beltSpeed divided by 0.42, times 60. For example, beltSpeed 0.84 gives 2 ×
		// 60 = 120 items/min.
		WELVEREL_Utils.SetLocFormatString(values, LocsUtility.TranslateString("{0:0.#} items/min"), conveyor.beltSpeed / 0.42f * 60f);
	}
	public void SetInserterStats(InserterInstance inserter){
		string lab = LocsUtility.TranslateString("Max speed") + ":";
		// Throughput is items per cycle times cycles. For example, maxStackSize 3 at 20 cycles per
		// minute shows 60 items/min.
		string vals = string.Format(LocsUtility.TranslateString("{0:0.#} items/min"), inserter.maxStackSize * inserter.cyclesPerMinute);

		// Each optional row appends "\n" to both strings together, which keeps label and value
		// rows aligned.
		if(inserter.isStack){
			lab += "\n" + LocsUtility.TranslateString("Stack size") + ":";
			vals += "\n" + inserter.maxStackSize.ToString();
		}

		if(inserter.powerInfo.usesPowerSystem){
			lab += "\n" + LocsUtility.TranslateString("Power") + ":";
			vals += "\n" + PowerValue(inserter.powerInfo);
		}

		WELVEREL_Utils.SetTextIfChanged(labels, lab);
		WELVEREL_Utils.SetTextIfChanged(values, vals);
	}
	public void SetDrillStats(DrillInstance drill){
		if(drill.powerInfo.usesPowerSystem){
			WELVEREL_Utils.SetTextIfChanged(labels, LocsUtility.TranslateString("Power") + ":");
			WELVEREL_Utils.SetTextIfChanged(values, PowerValue(drill.powerInfo));
		}
	}
	public void SetAccumulatorStats(AccumulatorInstance accum){
		// Here labels.text is assigned directly, not through SetTextIfChanged.
		labels.text = LocsUtility.TranslateString("Charge") + ":";//en
		if(!accum.powerInfo.hasPowerConnection){
			WELVEREL_Utils.SetTextIfChanged(values, "<color=#D30545>" + LocsUtility.TranslateString("Disconnected") + "</color>");//en
		} else {
			WELVEREL_Utils.SetLocFormatString(values, "{0:0} kJ / {1:0} kJ", accum.storedEnergy, accum.maxCapacity);
		}
		
		// The meter is shown and filled even when the accumulator is disconnected. For example,
		// 250 of 1000 kJ fills it to 0.25.
		WELVEREL_Utils.ToggleActive(meters[0], true);
		meterFills[0].fillAmount = accum.storedEnergy / accum.maxCapacity;
	}
	public void SetWaterWheelStats(WaterWheelInstance wheel){
	}
	public void SetGeneratorStats(PowerGeneratorInstance generator){
	}
	public void SetPlanterStats(PlanterInstance planter){
		WELVEREL_Utils.ToggleAlpha(canvasGroup, planter.powerInfo.usesPowerSystem);
		if(planter.powerInfo.usesPowerSystem){
			WELVEREL_Utils.SetTextIfChanged(labels, LocsUtility.TranslateString("Power") + ":");
			// Planters pass their adjusted consumption and satisfaction instead of the raw
			// powerInfo values.
			WELVEREL_Utils.SetTextIfChanged(values, PowerValue(planter.powerInfo.hasPowerConnection, planter.adjustedMaxPowerConsumption, planter.adjustedPowerSatisfaction));
		}
	}
	public void SetMemoryTreeStats(MemoryTreeInstance tree){
		string lab = "";
		string vals = "";
		if(tree.powerInfo.usesPowerSystem){
			// The power row carries its trailing newline here, so the Clusters row always ends up
			// last.
			lab = LocsUtility.TranslateString("Power") + ":\n";
			vals = PowerValue(tree.powerInfo) + "\n";
		}

		lab  += LocsUtility.TranslateString("Clusters") + ":";
		// The cluster count comes from the global TechTreeState instance, not from the tree. "N0"
		// adds digit grouping with no decimals.
		vals += TechTreeState.instance.freeCores.ToString("N0");

		WELVEREL_Utils.SetTextIfChanged(labels, lab);
		WELVEREL_Utils.SetTextIfChanged(values, vals);
	}
}
