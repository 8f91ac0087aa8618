// Stands in for FMOD for Unity's EventReference (FMODUnity): names an event by its guid.
using System;

namespace FMODUnity
{
	[Serializable]
	public struct EventReference
	{
		public FMOD.GUID Guid;

		public bool IsNull => Guid.IsNull;

		public override string ToString() => Guid.ToString();
	}
}
