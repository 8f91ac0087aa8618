// Stands in for Unity's Unity.Burst (BurstCompile): the marked jobs run as plain C# here.
using System;

namespace Unity.Burst
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
	public sealed class BurstCompileAttribute : Attribute
	{
	}
}
