/// <summary>
/// Whether a high-voltage port is free, holds a cable, or cannot take one.
/// </summary>
public enum HVCPortStatus
{
	Available,
	InUse,
	Disabled
}
