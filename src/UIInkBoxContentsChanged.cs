namespace Renvaren.UIElements
{
	/// <summary>
	/// What changed the contents of a UIInkBox.
	/// </summary>
	public enum UIInkBoxContentsChangedType
	{
		ByMouse,
		ByClear,
		ByUndo,
		ByRedo
	}

	/// <summary>
	/// Represents the method that handles the UIInkBox.ContentsChanged event.
	/// </summary>
	public delegate void UIInkBoxContentsChangedEventHandler(object sender, UIInkBoxContentsChangedEventArgs e);
}
