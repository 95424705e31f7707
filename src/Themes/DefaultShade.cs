namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Border thicknesses of the control shades a theme gives.
	/// </summary>
	internal static class DefaultShade
	{
		/// <summary>
		/// The normal shade has a one pixel border.
		/// </summary>
		internal const int Normal = 1;
	}
}
