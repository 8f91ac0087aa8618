/// <summary>
/// The type of a game-mode setting value.
/// </summary>
public enum EGameModeSettingValueType
{
	Bool,
	Int,
	Float
}
