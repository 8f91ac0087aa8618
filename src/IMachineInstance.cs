/// <summary>
/// A machine instance struct of type T: the shared parts every instance holds, reached by ref
/// through the instance itself, and the function container of its definition.
/// </summary>
public interface IMachineInstance<T> : IUntypedMachineInstance where T : struct, IMachineInstance<T>
{
	FunctionContainerForMachineInstance<T> funcStruct { get; }

	void CopyFrom(in T other);

	ref CommonMachineInfo GetCommonInfoRef(ref T inst);

	ref GridInfo GetGridInfoRef(ref T inst);

	ref PowerInfo GetPowerInfoRef(ref T inst);
}

/// <summary>
/// A machine instance struct of type T that belongs to the definition type V.
/// </summary>
public interface IMachineInstance<T, V> : IMachineInstance<T>
	where T : struct, IMachineInstance<T, V>
	where V : MachineDefinition<T, V>
{
	V myDef { get; set; }
}
