/*
 * Six single-bit override flags from 1 to 0x20 that combine with bitwise OR.
 */
using System;

namespace AmplifyImpostors
{
	[Flags]
	public enum OverrideMask
	{
		OutputToggle = 1,
		NameSuffix = 2,
		RelativeScale = 4,
		ColorSpace = 8,
		QualityCompression = 0x10,
		FileFormat = 0x20,
	}
}
