using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Draws over a scrolled frame; pos is the origin the scrolled element was drawn at.
	/// </summary>
	internal delegate void ScrollPostPaintDescriptorHandler(UIPaintEventArgs e, Point pos);
}
