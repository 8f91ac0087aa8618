/*
 * Fills three label/value rows for a power generator. Row 0 and row 1 show either burn time left
 * or, for water-wheel-driven generators, torque used and system torque; row 2 shows output in kW,
 * or a red "Disconnected" when there is no power connection. The labels and values arrays need at
 * least three entries each.
 */
using static WELVEREL_Utils;
using TMPro;
using UnityEngine;
using Utils = WELVEREL_Utils.Utils;

public class GeneratorInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(300f, 250f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    public TextMeshProUGUI[] labels;
    public TextMeshProUGUI[] values;

    public void Set(PowerGeneratorInstance generator)
    {
        // Fuel generators show remaining duration rounded to whole seconds and blank row 1, which
        // the water-wheel branch uses.
        if (!generator.isWaterWheelDriven)
        {
            Utils.SetTextIfChanged(labels[0], LocsUtility.TranslateString("Time Left"));
            Utils.SetTextIfChanged(values[0],
                string.Format("{0}s",
                    WELVEREL_Utils.Utils.RoundToInt(generator.curPowerDuration)));
            Utils.SetTextIfChanged(labels[1], "");
            Utils.SetTextIfChanged(values[1], "");
        }
        else
        {
            var connectionGroup = generator.axleConnector.connectionGroup;
            var def = generator._myDef;

            Utils.SetTextIfChanged(labels[0], LocsUtility.TranslateString("Torque Used") + ":");
            // Torque used scales the negated definition demand by production ÷ demand capped at 1,
            // e.g. production 50 and demand 100 give half of it, while 150 and 100 give all of it.
            Utils.SetTextIfChanged(values[0], string.Format(LocsUtility.TranslateString("{0:0} Nm / {1:0} Nm"),
                -WELVEREL_Utils.Utils.Min(connectionGroup.torqueProduction / connectionGroup.torqueDemand, 1.0f) *
                def.runtimeSettings.torqueDemand, -def.runtimeSettings.torqueDemand));
            string colorPre = "";
            string colorPost = "</color>";
            // The system torque text is red while the axle group produces less torque than it
            // demands, green otherwise.
            if (connectionGroup.torqueProduction < connectionGroup.torqueDemand)
            {
                colorPre = "<color=#D30545>"; //Red
            }
            else
            {
                colorPre = "<color=#B9EA45>"; //Green(ish)
            }

            Utils.SetTextIfChanged(labels[1], LocsUtility.TranslateString("System Torque") + ":");
            Utils.SetTextIfChanged(values[1], string.Format(colorPre +
                                                            LocsUtility.TranslateString("{0:0} Nm / {1:0} Nm") +
                                                            colorPost, connectionGroup.torqueProduction,
                connectionGroup.torqueDemand));
        }

        Utils.SetTextIfChanged(labels[2], LocsUtility.TranslateString("Generating") + ":");
        // Without a connection the method returns here, so the kW text below is never built.
        if (!generator.powerInfo.hasPowerConnection)
        {
            Utils.SetTextIfChanged(values[2], "<color=#D30545>" + LocsUtility.TranslateString("Disconnected")+ "</color>");
            return;
        }

        // This is an exact float comparison, so any shortfall, however small, shows the kW text in
        // red.
        bool idealPower = generator.powerInfo.curPowerConsumption == generator.powerInfo.maxPowerConsumption;

        string preColor = "";
        string postColor = "</color>";

        if (!idealPower)
        {
            preColor = "<color=#D30545>"; //Red
        }
        else
        {
            preColor = "<color=#B9EA45>"; //Green(ish)
        }

        // Both kW values are negated before display, so they appear with the opposite sign to the
        // stored consumption values.
        Utils.SetTextIfChanged(values[2],
            string.Format(preColor + LocsUtility.TranslateString("{0:0} kW / {1:0} kW") + postColor,
                -generator.powerInfo.curPowerConsumption, -generator.powerInfo.maxPowerConsumption));
    }
}
