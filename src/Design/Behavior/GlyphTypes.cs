namespace Renvaren.UIElements.Design.Behavior
{
	/// <summary>
	/// Position of a grab handle around the selected element.
	/// </summary>
	public enum GrabHandlePosition
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}

	/// <summary>
	/// Side of the selected element a selection border glyph lies on.
	/// </summary>
	public enum SelectionBorderGlyphType
	{
		Top,
		Bottom,
		Left,
		Right
	}

	/// <summary>
	/// Orientation of a designer scrollbar glyph.
	/// </summary>
	public enum ScrollbarGlyphType
	{
		Horizontal,
		Vertical
	}

	/// <summary>
	/// Part of a designer scrollbar glyph under the pointer.
	/// </summary>
	public enum ScrollbarHitRegion
	{
		None,
		LeftUpArrow,
		RightDownArrow,
		TrackLow,
		TrackHigh,
		Thumb
	}
}
