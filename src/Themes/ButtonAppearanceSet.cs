namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Border thicknesses of the button appearances a theme gives; the value is the thickness.
	/// </summary>
	internal enum ButtonAppearanceSet
	{
		/// <summary>
		/// A raised button draws a one pixel border.
		/// </summary>
		ButtonUpAppearance = 1,
	}
}
