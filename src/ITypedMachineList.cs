/// <summary>
/// Generic IMachineList that adds by-ref Add, which returns a typed reference, and ref element
/// access.
/// </summary>
public interface ITypedMachineList<T> : IMachineList where T : struct, IMachineInstance<T>
{
    public MachineInstanceRef<T> Add(ref T newObj);
    public ref T GetIndex(int i);
}
