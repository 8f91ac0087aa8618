using UnityEngine;

/// <summary>
/// This enum is used to denote the different types of ports;
/// </summary>
public enum PortType
{
    None = 0,
    Inserter = 1, //climbers, shoervels, stairs, platforms/floors
    Conveyor = 2, //belts
    HighVoltage = 3, //high voltage cables
    Axle = 4, //Axles
    /// <summary>
    /// NumTypes = 5 counts None, so arrays indexed by PortType need 5 slots.
    /// </summary>
    NumTypes = 5,
}
