// Stand-in for the outside library Renvaren.Drawing (class VirtualBackBuffer), written from its callers in src/.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Renvaren.Drawing
{
	/// <summary>
	/// An off-screen bitmap shared by the controls that paint through it: a control paints into
	/// GetGraphics and copies GetImage to the screen. The bitmap grows to the largest control.
	/// </summary>
	public class VirtualBackBuffer
	{
		private Bitmap m_bitmap;
		private Graphics m_graphics;
		private VirtualBitmap m_virtualBitmap;

		/// <summary>
		/// Returns the Graphics that paints into the buffer, made large enough for control, with
		/// no clip and no transform.
		/// </summary>
		public Graphics GetGraphics(Control control)
		{
			EnsureSize(control.ClientSize);
			m_graphics.ResetClip();
			m_graphics.ResetTransform();
			return m_graphics;
		}

		/// <summary>
		/// The buffer bitmap, made large enough for control.
		/// </summary>
		public Image GetImage(Control control)
		{
			EnsureSize(control.ClientSize);
			return m_bitmap;
		}

		/// <summary>
		/// The buffer as a VirtualBitmap that blends through graphics (which paints into it).
		/// </summary>
		public VirtualBitmap GetImage(Graphics graphics)
		{
			EnsureSize(new Size(1, 1));
			if (!ReferenceEquals(graphics, m_graphics))
				return new VirtualBitmap(m_bitmap, graphics);
			return m_virtualBitmap;
		}

		/// <summary>
		/// The bitmap graphics paints into when it is this buffer's Graphics, otherwise null.
		/// </summary>
		internal Bitmap GetSurface(Graphics graphics)
		{
			return (m_graphics != null && ReferenceEquals(graphics, m_graphics)) ? m_bitmap : null;
		}

		private void EnsureSize(Size size)
		{
			int w = Math.Max(size.Width, 1);
			int h = Math.Max(size.Height, 1);
			if (m_bitmap != null && m_bitmap.Width >= w && m_bitmap.Height >= h)
				return;
			if (m_bitmap != null)
			{
				w = Math.Max(w, m_bitmap.Width);
				h = Math.Max(h, m_bitmap.Height);
			}
			Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppPArgb);
			Graphics g = Graphics.FromImage(bmp);
			if (m_bitmap != null)
			{
				// Keep what was painted so far; the controls track which part is valid.
				g.DrawImageUnscaled(m_bitmap, 0, 0);
				m_graphics.Dispose();
				m_bitmap.Dispose();
			}
			m_bitmap = bmp;
			m_graphics = g;
			m_virtualBitmap = new VirtualBitmap(m_bitmap, m_graphics);
		}
	}
}
