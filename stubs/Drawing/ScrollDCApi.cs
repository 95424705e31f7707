// Stand-in for the outside library Renvaren.Drawing (class ScrollDCApi), written from its callers in
// src/ (UIScrollView.cs); managed, through GDI+ instead of gdi32.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Scrolling the pixels of a drawing surface.
	/// </summary>
	public static class ScrollDCApi
	{
		/// <summary>
		/// Moves the pixels of scrollRect by (dx, dy), keeping them inside clipRect, and gives in
		/// updateRect the part that the move left uncovered (to be painted again). Works on
		/// Graphics of the back buffers; for others it returns false and updateRect is scrollRect.
		/// </summary>
		public static bool ScrollDC(Graphics g, int dx, int dy, Rectangle scrollRect, Rectangle clipRect, out Rectangle updateRect)
		{
			updateRect = scrollRect;
			Bitmap surface = VirtualBackBufferManager.GetSurface(g);
			if (surface == null || (dx != 0 && dy != 0))
				return false;

			// scrollRect is in g's coordinates, the surface in pixels.
			Point[] pt = new Point[] { scrollRect.Location, clipRect.Location };
			VirtualBackBufferManager.ToSurface(g, pt);
			Rectangle src = new Rectangle(pt[0], scrollRect.Size);
			Rectangle clip = new Rectangle(pt[1], clipRect.Size);
			src.Intersect(new Rectangle(Point.Empty, surface.Size));
			Rectangle dst = src;
			dst.Offset(dx, dy);
			dst.Intersect(clip);
			if (dst.IsEmpty)
				return false;
			Rectangle from = dst;
			from.Offset(-dx, -dy);

			using (Bitmap part = surface.Clone(from, surface.PixelFormat))
			using (Graphics sg = Graphics.FromImage(surface))
			{
				sg.CompositingMode = CompositingMode.SourceCopy;
				sg.DrawImage(part, dst, new Rectangle(Point.Empty, part.Size), GraphicsUnit.Pixel);
			}

			// the uncovered strip, back in g's coordinates
			Rectangle strip;
			if (dx > 0)
				strip = new Rectangle(scrollRect.Left, scrollRect.Top, dx, scrollRect.Height);
			else if (dx < 0)
				strip = new Rectangle(scrollRect.Right + dx, scrollRect.Top, -dx, scrollRect.Height);
			else if (dy > 0)
				strip = new Rectangle(scrollRect.Left, scrollRect.Top, scrollRect.Width, dy);
			else if (dy < 0)
				strip = new Rectangle(scrollRect.Left, scrollRect.Bottom + dy, scrollRect.Width, -dy);
			else
				strip = Rectangle.Empty;
			strip.Intersect(clipRect);
			updateRect = strip;
			return true;
		}
	}
}
