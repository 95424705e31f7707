// Stand-in for the outside library Renvaren.Drawing (enum DrawStringOptions), written from its callers in src/.
using System;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Options for drawing a string in a rectangle.
	/// </summary>
	[Flags]
	public enum DrawStringOptions
	{
		NoWrap = 0x01,
		NoClip = 0x02,
		Ellipsis = 0x04,
		WordEllipsis = 0x08,
		WordWrap = 0x10,
		ForceNewLines = 0x20,
		LayoutRightToLeft = 0x40,
		NoOffsetV = 0x80,
	}
}
