/// <summary>
/// Maps each EGameModeFieldName value to a string through a single switch, so callers can turn an
/// enum value into the name it stands for. The mapping is many-to-one: every PowerConsumption value
/// and also CrankGenerator_PowerGeneration return "kWPowerConsumption", both UsesFuel values return
/// "usesFuel", and the four SpeedMultiplier values share one constant. Because of this, a returned
/// string cannot be turned back into a unique enum value.
/// </summary>
public static class EGameModeFieldNames_Extensions
{
    /// <summary>
    /// Shared by the Smelter, Assembler, Planter and Thresher speed multiplier cases; the leading
    /// underscore is part of the returned value.
    /// </summary>
    public const string CRAFTING_EFFICIENY_MULTIPLIER = "_craftingEfficiencyMultiplier";

    public static string GetName(this EGameModeFieldName me)
    {
        switch (me)
        {
            // Empty and any value without its own case (the default branch) both yield an empty
            // string, so a caller cannot tell an unmapped value from Empty by the result alone.
            case EGameModeFieldName.Empty:
                return "";
            case EGameModeFieldName.Drill_UsesFuel:
                return "usesFuel";
            case EGameModeFieldName.Drill_DigsPerMinute:
                return "digsPerMinute";
            case EGameModeFieldName.Drill_OrePerDig:
                return "orePerDig";
            case EGameModeFieldName.Drill_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.Drill_ExplosionCooldown:
                return "timeBetweenExplosions";
            case EGameModeFieldName.Smelter_SpeedMultiplier:
                return CRAFTING_EFFICIENY_MULTIPLIER;
            case EGameModeFieldName.Smelter_UsesFuel:
                return "usesFuel";
            case EGameModeFieldName.Smelter_PowerConsumption:
                return "kWPowerConsumption";
            // Blast smelter cooldown maps to "cooldown", while the drill explosion cooldown above
            // maps to "timeBetweenExplosions".
            case EGameModeFieldName.BlastSmelter_ExplosionCooldown:
                return "cooldown";
            case EGameModeFieldName.Assembler_OutputEfficiency:
                return "outputEfficiency";
            case EGameModeFieldName.Assembler_SpeedMultiplier:
                return CRAFTING_EFFICIENY_MULTIPLIER;
            case EGameModeFieldName.Assembler_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.Planter_SpeedMultiplier:
                return CRAFTING_EFFICIENY_MULTIPLIER;
            case EGameModeFieldName.Planter_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.Thresher_SpeedMultiplier:
                return CRAFTING_EFFICIENY_MULTIPLIER;
            case EGameModeFieldName.Thresher_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.CrankGenerator_Duration:
                return "powerDuration";
            // Power generation maps to the same string as the power consumption cases, not to a
            // generation-specific name.
            case EGameModeFieldName.CrankGenerator_PowerGeneration:
                return "kWPowerConsumption";
            case EGameModeFieldName.CrankGenerator_TorqueDemand:
                return "torqueDemand";
            case EGameModeFieldName.Accumulator_EnergyCapacity:
                return "energyCapacity";
            case EGameModeFieldName.WaterWheel_TorqueProduction:
                return "torqueProduction";
            case EGameModeFieldName.CoreComposer_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.TransitDepot_EnergySpikeCost:
                return "packingEnergyCost";
            case EGameModeFieldName.TransitDepot_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.Conveyor_BeltSpeed:
                return "beltThroughputPerMinute";
            case EGameModeFieldName.Conveyor_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.Inserter_CyclesPerMinute:
                return "cyclesPerMinute";
            case EGameModeFieldName.Inserter_PowerConsumption:
                return "kWPowerConsumption";
            case EGameModeFieldName.Inserter_IsStack:
                return "isStack";
            case EGameModeFieldName.Container_InventorySize:
                return "numberOfSlots";
            default:
                return "";
        }
    }
}
