/// <summary>
/// An enum denoting each of the machines (and some other 'machine-like' objects) in the game
/// </summary>
public enum MachineTypeEnum
{
    /// <summary>
    /// NONE = 0 is the value of an unset field.
    /// </summary>
    NONE,
    Assembler,
    Beacon,
    Chest,
    Conveyor,
    Drill,
    Floor,
    Inserter,
    LightSticks,
    LightningRod,
    Planter,
    PowerGenerator,
    ResearchCore,
    ProductionTerminal,
    SolarPanel,
    SonarScanner,
    Smelter,
    Stairs,
    TeleporterPad,
    Thresher,
    TransitCable,
    TransitDepot,
    TransitPole,
    WaterWheel,
    Accumulator,
    HighVoltageCable,
    VoltageStepper,
    Explosive,
    ResourceGate,
    RepairableElevator,
    MemoryTree,
    Structure,
    BlastSmelter,
    Nexus,
    /// <summary>
    /// Equals 34, the number of values before it including NONE; keep it last.
    /// </summary>
    NUMBER_OF_TYPES,
}
