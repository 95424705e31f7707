namespace Renvaren.UIElements
{
	/// <summary>
	/// Border thicknesses of the button kinds a theme gives.
	/// </summary>
	internal static class ButtonElementType
	{
		/// <summary>
		/// A normal button has a one pixel border.
		/// </summary>
		internal const int Normal = 1;
	}
}
