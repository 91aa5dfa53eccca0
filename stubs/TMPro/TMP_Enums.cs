// Stands in for TextMeshPro (TMPro): the text option enums, with TextMeshPro's numeric values.
using System;

namespace TMPro {
	// The low byte is the horizontal, the next byte the vertical alignment.
	public enum TextAlignmentOptions {
		TopLeft = 257,
		Top = 258,
		TopJustified = 264,
		Left = 513,
		Center = 514,
		Right = 516,
		BottomLeft = 1025,
		Bottom = 1026,
		MidlineLeft = 4097,
		Midline = 4098,
		MidlineRight = 4100
	}

	[Flags]
	public enum FontStyles {
		Bold = 1,
		UpperCase = 16,
		SmallCaps = 32
	}

	public enum TextOverflowModes {
		Overflow = 0,
		Ellipsis = 1,
		Truncate = 3
	}

	[Flags]
	public enum TMP_VertexDataUpdateFlags {
		All = 255
	}
}
