namespace Renvaren.UIElements
{
	/// <summary>
	/// Defines the built-in icons an element can show instead of its own image.
	/// </summary>
	public enum StateIcon
	{
		/// <summary>
		/// No built-in icon; the element's image or image index is used.
		/// </summary>
		None = 0,
		/// <summary>
		/// A cross in a circle, as used by delete and clear buttons.
		/// </summary>
		Delete,
	}
}
