namespace Renvaren.UIElements
{
	/// <summary>
	/// How a UIToolBar scrolls its items.
	/// </summary>
	public enum ToolbarScrollMode
	{
		/// <summary>Items scroll freely.</summary>
		Default,
		/// <summary>Items scroll as a panorama that follows the selection.</summary>
		Panoramatic
	}
}
