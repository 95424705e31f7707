namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the method that handles the UISpinButton.SpinChanged event.
	/// </summary>
	public delegate void UISpinChangedEventHandler(object sender, UISpinChangedEventArgs e);
}
