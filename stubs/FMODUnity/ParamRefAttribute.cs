// Stands in for FMOD for Unity's ParamRef attribute (FMODUnity): marks a string field as naming a Studio parameter (inspector only).
using System;

namespace FMODUnity
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ParamRefAttribute : Attribute
	{
	}
}
