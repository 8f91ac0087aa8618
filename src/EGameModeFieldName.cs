/// <summary>
/// The machine definition field that a game-mode setting tunes; EGameModeFieldNames_Extensions.GetName gives the field's name.
/// </summary>
public enum EGameModeFieldName
{
	/// <summary>
	/// Members are numbered implicitly from 0 in declaration order. Inserting, removing or
	/// reordering one renumbers every member after it, so any stored numeric values would then
	/// point at different fields.
	/// </summary>
	Empty,
	Drill_UsesFuel,
	Drill_DigsPerMinute,
	Drill_OrePerDig,
	Drill_PowerConsumption,
	Drill_ExplosionCooldown,
	Smelter_SpeedMultiplier,
	Smelter_UsesFuel,
	Smelter_PowerConsumption,
	BlastSmelter_ExplosionCooldown,
	Assembler_OutputEfficiency,
	Assembler_SpeedMultiplier,
	Assembler_PowerConsumption,
	Planter_SpeedMultiplier,
	Planter_PowerConsumption,
	Thresher_SpeedMultiplier,
	Thresher_PowerConsumption,
	CrankGenerator_Duration,
	CrankGenerator_PowerGeneration,
	CrankGenerator_TorqueDemand,
	Accumulator_EnergyCapacity,
	WaterWheel_TorqueProduction,
	CoreComposer_PowerConsumption,
	TransitDepot_EnergySpikeCost,
	TransitDepot_PowerConsumption,
	Conveyor_BeltSpeed,
	Conveyor_PowerConsumption,
	Inserter_CyclesPerMinute,
	Inserter_PowerConsumption,
	Inserter_IsStack,
	Container_InventorySize
}
