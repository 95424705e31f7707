using System.ComponentModel;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Data of the ContextMenuPopup event; setting Cancel keeps the menu from showing.
	/// </summary>
	public class UIContextMenuPopupEventArgs : CancelEventArgs
	{
		private Point m_location;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIContextMenuPopupEventArgs"/> class.
		/// </summary>
		/// <param name="location">The mouse location the menu is requested at.</param>
		public UIContextMenuPopupEventArgs(Point location)
		{
			m_location = location;
		}

		/// <summary>
		/// Gets the mouse location the menu is requested at.
		/// </summary>
		public Point Location
		{
			get { return m_location; }
		}
	}
}
