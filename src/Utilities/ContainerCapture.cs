using System;
using System.Drawing;
using Renvaren.Drawing;
using Renvaren.UIElements.Controls;

namespace Renvaren.UIElements.Utilities
{
	/// <summary>
	/// Takes pictures of what a host control shows.
	/// </summary>
	internal static class ContainerCapture
	{
		/// <summary>
		/// Paints rect of the control into the shared back buffer, as a paint of the control does,
		/// and returns a copy of it; null when nothing can be painted.
		/// </summary>
		internal static Bitmap Capture(UIElementControl container, Rectangle rect)
		{
			if (container == null || container.Width <= 0 || container.Height <= 0)
				return null;
			rect.Intersect(new Rectangle(0, 0, container.Width, container.Height));
			if (rect.Width <= 0 || rect.Height <= 0)
				return null;
			VirtualBackBuffer backBuffer = VirtualBackBufferManager.GetBackBuffer("BackBuffer");
			if (backBuffer == null)
				return null;
			Rectangle painted = rect;
			container.UpdateBackBuffer(backBuffer, ref painted, null);
			Image image = backBuffer.GetImage(container);
			if (image == null)
				return null;
			Bitmap bmp = new Bitmap(rect.Width, rect.Height);
			using (Graphics g = Graphics.FromImage(bmp))
				g.DrawImage(image, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
			return bmp;
		}
	}
}
