/// <summary>
/// Who asks whether resources may be added to a machine, so each asker can be held to its own rules.
/// </summary>
public enum AddResourceValidationType
{
	InventoryTransfer,
	InserterReady,
	InserterResTypeCompatibility,
	UI_Command,
	Reflexive
}
