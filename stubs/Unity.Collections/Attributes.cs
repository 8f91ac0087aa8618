// Stands in for Unity's Unity.Collections (job field attributes: ReadOnly).
using System;

namespace Unity.Collections
{
	/// <summary>Marks a job's container field as only read. Jobs run synchronously here, so it is a marker only.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class ReadOnlyAttribute : Attribute
	{
	}
}
