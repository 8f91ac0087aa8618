// Stands in for TextMesh Pro's TMPro enums (font styles, horizontal alignment).
using System;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1,
		Strikethrough = 2
	}

	public enum HorizontalAlignmentOptions
	{
		Left,
		Right
	}
}
