using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Handles the mouse events of an element.
	/// </summary>
	public delegate void UIMouseEventHandler(object sender, UIMouseEventArgs e);

	/// <summary>
	/// Handles the Paint event of an element; contentRectangle is the element's content area.
	/// </summary>
	public delegate void UIPaintEventHandler(object sender, UIPaintEventArgs e, Rectangle contentRectangle);

	/// <summary>
	/// Handles the Invalidated event of an element.
	/// </summary>
	public delegate void UIInvalidateEventHandler(object sender, UIInvalidateEventArgs e);

	/// <summary>
	/// Handles events raised for a child element of a panel.
	/// </summary>
	public delegate void UIElementEventHandler(object sender, UIElementEventArgs e);

	/// <summary>
	/// Handles the ContextMenuPopup event of an element.
	/// </summary>
	public delegate void UIContextMenuPopupEventHandler(object sender, UIContextMenuPopupEventArgs e);

	/// <summary>
	/// Handles an action raised by an element of a template.
	/// </summary>
	public delegate void UITemplateActionEventHandler(object sender, UITemplateActionEventArgs e);

	/// <summary>
	/// Handles the PropertyChanged event of a brush.
	/// </summary>
	public delegate void UIBrushEventHandler(object sender, UIBrushEventArgs e);

	/// <summary>
	/// Handles the TouchScroll event of a scroll view.
	/// </summary>
	public delegate void UIScrollEventHandler(object sender, UIScrollEventArgs e);

	/// <summary>
	/// Handles the ScrollPositionChanged event of a scroller.
	/// </summary>
	public delegate void UIScrollPositionChangedEventHandler(object sender, UIScrollPositionChangedEvent e);

	/// <summary>
	/// Handles the ScrollPropertyChanged event of a scroller.
	/// </summary>
	public delegate void UIScrollPropertyChangedEventHandler(object sender, UIScrollPropertyChangedEvent e);

	/// <summary>
	/// Handles the SelectedIndexChanged event.
	/// </summary>
	public delegate void SelectedIndexChangedEventHandler(object sender, SelectedIndexChangedEventArgs e);

	/// <summary>
	/// Handles the SelectedIndexChanging event.
	/// </summary>
	public delegate void SelectedIndexChangingEventHandler(object sender, SelectedIndexChangingEventArgs e);
}
