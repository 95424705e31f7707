namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the method that handles the option view and section item events.
	/// </summary>
	public delegate void UIOptionActionEventArgsHandler(object sender, UIOptionActionEventArgs e);

	/// <summary>
	/// Represents the method that handles the UIOptionView.ItemChanging event.
	/// </summary>
	public delegate void UIOptionItemChangingEventHandler(object sender, UIOptionItemChangingEventArgs e);

	/// <summary>
	/// Represents the method that handles the UIOptionView.SelectionChanging event.
	/// </summary>
	public delegate void UIOptionViewSelectionEventHandler(object sender, UIOptionViewSelectionEventArgs e);
}
