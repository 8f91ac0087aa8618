/// <summary>
/// How a game-mode setting value is shown.
/// </summary>
public enum EGameModeSettingValueFormat
{
	Number,
	Percent,
	Seconds,
	Minutes,
	kW,
	MJ,
	Nm
}
