namespace Renvaren.UIElements
{

	#region Element Enums

	/// <summary>
	/// Defines when the <see cref="ScrollBar"></see> is shown and when hidden.
	/// </summary>
	public enum HighlightTrackMode
	{
		/// <summary>
		/// Specifies that the scroll bar is always shown
		/// </summary>
		Always,

		/// <summary>
		/// Specifies that the scroll bar is shown upon mouse (or pen) events only and hidden after the mouse (pen) events have finished.
		/// </summary>
		OnMouseEvent,
	} 

	#endregion

}
