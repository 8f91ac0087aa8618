/// <summary>
/// The control that shows a game-mode setting in the settings list.
/// </summary>
public enum EGameModeSettingControlType
{
	Boolean,
	Checkbox,
	Slider,
	Dropdown
}
