namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Border thicknesses of the control appearances a theme gives; the value is the thickness.
	/// </summary>
	internal enum ControlAppearanceSet
	{
		/// <summary>
		/// A label draws no border.
		/// </summary>
		LabelAppearance = 0,
	}
}
