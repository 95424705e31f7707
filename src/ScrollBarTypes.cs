namespace Renvaren.UIElements
{
	/// <summary>
	/// Where the arrow buttons of a UIScrollBar are placed.
	/// </summary>
	public enum ScrollBarArrowButtonsLayout
	{
		/// <summary>One button at each end.</summary>
		Edges,
		/// <summary>Both buttons at the start.</summary>
		Beginning,
		/// <summary>Both buttons at the end.</summary>
		End,
		/// <summary>No arrow buttons.</summary>
		None
	}

	/// <summary>
	/// The grip drawn on a scroll thumb.
	/// </summary>
	public enum ScrollBarThumbGripStyle
	{
		None,
		Lines,
		Dots
	}

	/// <summary>
	/// What a click on the scroll bar track does.
	/// </summary>
	public enum ScrollBarTrackClickBehavior
	{
		/// <summary>Scrolls by a page towards the click.</summary>
		Scroll,
		/// <summary>Moves the thumb to the click.</summary>
		Jump
	}
}
