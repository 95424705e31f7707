// Stand-in for the outside library Renvaren.Drawing (class VirtualBitmap), written from its callers in src/.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.Drawing
{
	/// <summary>
	/// An off-screen bitmap with a Graphics on it, into which colours and bitmaps are alpha blended.
	/// A back buffer hands out one that shares the Graphics its elements paint with, so blends
	/// follow that Graphics' clip and transform.
	/// </summary>
	public class VirtualBitmap : IDisposable
	{
		/// <summary>
		/// How the source bitmap of BlendRect is mirrored before it is blended.
		/// </summary>
		public enum BlendMirroring
		{
			NONE = 0,
			FLIP_HORZ = 1,
			FLIP_VERT = 2,
			/// <summary>Mirrored both ways.</summary>
			FLIP_2 = 3,
		}

		private Bitmap m_bitmap;
		private Graphics m_graphics;
		private bool m_owner;

		/// <summary>
		/// A bitmap of the given format; where GDI+ can't draw into that format (16 bit ones under
		/// libgdiplus), 32 bit premultiplied ARGB is used.
		/// </summary>
		public VirtualBitmap(int width, int height, PixelFormat format)
		{
			m_bitmap = new Bitmap(width, height, format);
			m_owner = true;
			try
			{
				m_graphics = Graphics.FromImage(m_bitmap);
			}
			catch (Exception)
			{
				m_bitmap.Dispose();
				m_bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
				m_graphics = Graphics.FromImage(m_bitmap);
			}
		}

		/// <summary>
		/// Wraps a bitmap owned by someone else; graphics is the one drawing into it.
		/// </summary>
		internal VirtualBitmap(Bitmap bitmap, Graphics graphics)
		{
			m_bitmap = bitmap;
			m_graphics = graphics;
		}

		public int Width
		{
			get { return m_bitmap.Width; }
		}

		public int Height
		{
			get { return m_bitmap.Height; }
		}

		/// <summary>
		/// The bitmap holding the pixels.
		/// </summary>
		internal Bitmap Bitmap
		{
			get { return m_bitmap; }
		}

		/// <summary>
		/// Blends color (with its alpha) over the rectangle.
		/// </summary>
		public void BlendRect(Rectangle rect, Color color)
		{
			if (rect.Width <= 0 || rect.Height <= 0 || color.A == 0)
				return;
			using (SolidBrush brush = new SolidBrush(color))
			{
				m_graphics.FillRectangle(brush, rect);
			}
		}

		public void BlendRect(int x, int y, int width, int height, Color color)
		{
			BlendRect(new Rectangle(x, y, width, height), color);
		}

		/// <summary>
		/// Blends the part of source, mirrored as given, that starts at (srcX, srcY) into dest,
		/// using the source pixels' alpha.
		/// </summary>
		public void BlendRect(Rectangle dest, Bitmap source, int srcX, int srcY, BlendMirroring mirroring)
		{
			if (dest.Width <= 0 || dest.Height <= 0)
				return;
			Rectangle src = new Rectangle(srcX, srcY, dest.Width, dest.Height);
			if (mirroring == BlendMirroring.NONE)
			{
				m_graphics.DrawImage(source, dest, src, GraphicsUnit.Pixel);
				return;
			}
			using (Bitmap flipped = (Bitmap)source.Clone())
			{
				switch (mirroring)
				{
					case BlendMirroring.FLIP_HORZ:
						flipped.RotateFlip(RotateFlipType.RotateNoneFlipX);
						break;
					case BlendMirroring.FLIP_VERT:
						flipped.RotateFlip(RotateFlipType.RotateNoneFlipY);
						break;
					default:
						flipped.RotateFlip(RotateFlipType.RotateNoneFlipXY);
						break;
				}
				m_graphics.DrawImage(flipped, dest, src, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Copies the pixels under bounds (in g's coordinates) into this bitmap at (x, y). g must
		/// paint into a back buffer; other surfaces can't be read, and then nothing is copied.
		/// </summary>
		public void BlitFrom(Graphics g, Rectangle bounds, int x, int y)
		{
			Bitmap surface = VirtualBackBufferManager.GetSurface(g);
			if (surface == null)
				return;
			// g's translation gives the pixel position of bounds in the surface.
			Point[] pt = new Point[] { bounds.Location };
			VirtualBackBufferManager.ToSurface(g, pt);
			Rectangle src = new Rectangle(pt[0], bounds.Size);
			System.Drawing.Drawing2D.CompositingMode old = m_graphics.CompositingMode;
			m_graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
			m_graphics.DrawImage(surface, new Rectangle(x, y, bounds.Width, bounds.Height), src, GraphicsUnit.Pixel);
			m_graphics.CompositingMode = old;
		}

		public void Dispose()
		{
			if (m_owner && m_graphics != null)
			{
				m_graphics.Dispose();
				m_bitmap.Dispose();
			}
			m_graphics = null;
			m_bitmap = null;
		}
	}
}
