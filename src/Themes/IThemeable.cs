namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// A component that is not an element but takes its look from a theme object held in a style.
	/// </summary>
	public interface IThemeable
	{
		/// <summary>
		/// Copies the look of the given theme object into this component.
		/// </summary>
		void Copy(object themeObject);
	}
}
