/// <summary>
/// A machine definition seen without its instance type: what MachineManager and the debug and
/// console code do with any machine type.
/// </summary>
public interface IMachineDefinition
{
	void Register(MachineManager machineManager);

	void InitOverrideSettings();

	IUntypedMachineInstance CreateGenericInstance();

	IMachineInstanceRef BuildGenericInstance(ref IUntypedMachineInstance newInstance, uint instanceId);

	void ConvertCopyToDebugInstance(ref IUntypedMachineInstance inst, ref DebugMachineInstance debugInstance);
}
