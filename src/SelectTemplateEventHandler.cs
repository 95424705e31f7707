namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the method that handles the DataTemplateSelector.SelectTamplate event.
	/// </summary>
	public delegate void SelectTemplateEventHandler(object sender, SelectTemplateEventArgs e);
}
