/*
 * Equality comparer for MachineTypeEnum that compares values directly and uses the integer value
 * as the hash.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public struct EnumComparerMachineType : IEqualityComparer<MachineTypeEnum>
{
	public bool Equals(MachineTypeEnum x, MachineTypeEnum y)
	{
		return x == y;
	}

	public int GetHashCode(MachineTypeEnum obj)
	{
		return (int)obj;
	}
}
