namespace Renvaren.UIElements
{
	/// <summary>
	/// An enumerated value that specifies the ways for converting the coordinates.
	/// </summary>
	public enum CoordinateSystem
	{
		/// <summary>
		/// Use absolute coordinates as if the element were a screen.
		/// </summary>
		Screen,
		/// <summary>
		/// Relative to parent, but the element borders are included.
		/// </summary>
		Container,
		/// <summary>
		/// Relative to parent with the element borders excluded.
		/// </summary>
		Content,
		/// <summary>
		/// Relative to the (0,0) coordinate.
		/// </summary>
		Element,
	};

}
