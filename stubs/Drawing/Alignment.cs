// Stand-in for the outside library Renvaren.Drawing (enum Alignment), written from its callers in src/.
using System;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Text and image alignment in a rectangle. Left/Right/Top/Bottom/VCenter are bits; a value without
	/// a horizontal bit is centred horizontally, one without a vertical bit is centred vertically.
	/// </summary>
	[Flags]
	public enum Alignment
	{
		None = 0,
		Left = 0x01,
		Right = 0x02,
		Top = 0x04,
		Bottom = 0x08,
		VCenter = 0x10,
		/// <summary>Centred in both directions.</summary>
		Center = 0x20,

		TopLeft = Top | Left,
		TopCenter = Top,
		TopRight = Top | Right,
		MiddleLeft = VCenter | Left,
		MiddleCenter = Center,
		MiddleRight = VCenter | Right,
		BottomLeft = Bottom | Left,
		BottomCenter = Bottom,
		BottomRight = Bottom | Right,
		/// <summary>The alignment a control starts with.</summary>
		Default = TopLeft,
		CenterLeft = MiddleLeft,
		CenterRight = MiddleRight,

		/// <summary>Top, the text laid out over the whole width (centred, no ellipsis narrowing).</summary>
		TopStretch = Top | 0x40,
		/// <summary>Left to width: vertically centred, left aligned, cut with an ellipsis at the width.</summary>
		LtW = VCenter | Left | 0x80,

		// Aliases used by the line wrapper: the Near ones indent each line fully (right side),
		// the Far ones by half (centre).
		Near = TopRight,
		NearVCenter = MiddleRight,
		NearBelow = BottomRight,
		FarAbove = TopCenter,
		FarVCenter = MiddleCenter,
		Far = BottomCenter,
	}
}
