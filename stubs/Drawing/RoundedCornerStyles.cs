// Stand-in for the outside library Renvaren.Drawing (enum RoundedCornerStyles), written from its callers in src/.
using System;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Which corners of a rectangle are drawn rounded.
	/// </summary>
	[Flags]
	public enum RoundedCornerStyles
	{
		TopLeft = 0x01,
		TopRight = 0x02,
		BottomLeft = 0x04,
		BottomRight = 0x08,
		All = TopLeft | TopRight | BottomLeft | BottomRight,
		LeftUp = TopLeft,
		LeftDown = BottomLeft,
		RightUp = TopRight,
		RightDown = BottomRight,
	}
}
