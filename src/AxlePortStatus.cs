/// <summary>
/// Whether an axle port is joined to another axle.
/// </summary>
public enum AxlePortStatus
{
	Closed,
	Connected
}
