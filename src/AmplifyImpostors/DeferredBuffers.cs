/*
 * Bit flags for four deferred buffers that combine with bitwise OR; all four together equal 15.
 */
using System;

namespace AmplifyImpostors
{
	[Flags]
	public enum DeferredBuffers
	{
		AlbedoAlpha = 1,
		SpecularSmoothness = 2,
		NormalDepth = 4,
		EmissionOcclusion = 8,
	}
}
