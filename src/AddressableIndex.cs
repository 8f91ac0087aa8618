/// <summary>
/// The addressable groups that AddressablesManager loads, by index.
/// </summary>
public enum AddressableIndex
{
	BootMainMenu,
	CoreGameplay,
	TestLevels
}
