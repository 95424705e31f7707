namespace Renvaren.UIElements
{
	/// <summary>
	/// Edge of a UITabPanel that holds the tab toolbar.
	/// </summary>
	public enum UITabPanelMode
	{
		Top,
		Bottom,
		Left,
		Right,
		/// <summary>Pages are laid out as for Bottom and swiped as for Top.</summary>
		None
	}

	/// <summary>
	/// How tab pages are shown and hidden when the selection changes.
	/// </summary>
	public enum UITabPagesShowMode
	{
		/// <summary>The new page is shown without animation.</summary>
		Show,
		/// <summary>The new page pushes the old one away.</summary>
		Push,
		/// <summary>The new page slides over the old one.</summary>
		Cover
	}
}
