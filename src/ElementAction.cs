namespace Renvaren.UIElements
{
	#region Element Enums

	/// <summary>
	/// The events supported by the animations.
	/// </summary>
	public enum ElementAction 
	{
		/// <summary>
		/// Click event
		/// </summary>
		Click = 1,
		/// <summary>
		/// Drag event
		/// </summary>
		MouseDrag,
		/// <summary>
		/// Key down event
		/// </summary>
		KeyDown,
		/// <summary>
		/// Key press event
		/// </summary>
		KeyPress,
		/// <summary>
		/// Key up event
		/// </summary>
		KeyUp,
	} 

	#endregion
}
