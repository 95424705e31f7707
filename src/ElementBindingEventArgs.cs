using Renvaren.UIElements.Binding;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the method that will handle the element binding complete event.
	/// </summary>
	public delegate void ElementBindingCompleteEventHandler(object sender, ElementBindingCompleteEventArgs e);
}
