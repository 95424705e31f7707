using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Cached top-left corner tile of a rounded rectangle: the border arc over the fill, with the
	/// outside of the arc transparent. It is mirrored for the other three corners.
	/// </summary>
	internal class CornerBitmapItem : BaseCaheItem
	{
		private int m_radius;
		private int m_thickness;
		private Color m_border;
		private Color m_backColor;
		private Bitmap m_bitmap;

		public CornerBitmapItem(int round, int thickness, Color border, Color backColor)
		{
			m_type = CacheItemType.CornerBitmap;
			m_radius = round;
			m_thickness = thickness < 0 ? 0 : thickness;
			m_border = border;
			m_backColor = backColor;
		}

		public bool Equal(int round, int thickness, Color border, Color backColor)
		{
			return m_radius == round && m_thickness == (thickness < 0 ? 0 : thickness) && m_border.ToArgb() == border.ToArgb() && m_backColor.ToArgb() == backColor.ToArgb();
		}

		public override bool Equal(BaseCaheItem item)
		{
			CornerBitmapItem c = item as CornerBitmapItem;
			return c != null && c.Equal(m_radius, m_thickness, m_border, m_backColor);
		}

		public override void Free()
		{
			if (m_bitmap != null)
			{
				m_bitmap.Dispose();
				m_bitmap = null;
			}
		}

		/// <summary>
		/// The tile, radius by radius pixels, drawn on first use.
		/// </summary>
		public Bitmap Bitmap
		{
			get
			{
				if (m_bitmap == null && m_radius > 0)
				{
					int r = m_radius;
					m_bitmap = new Bitmap(r, r, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					using (Graphics g = Graphics.FromImage(m_bitmap))
					{
						g.Clear(Color.Transparent);
						g.SmoothingMode = SmoothingMode.AntiAlias;
						g.PixelOffsetMode = PixelOffsetMode.HighQuality;
						// The circle is centred on the tile's inner corner, so only its top-left
						// quarter falls inside the tile; the border is the full circle, the fill
						// the circle inside it.
						int t = m_thickness;
						if (t > 0 && m_border.A > 0)
						{
							using (SolidBrush b = new SolidBrush(m_border))
								g.FillEllipse(b, 0, 0, 2 * r, 2 * r);
						}
						if (r - t > 0 && (m_backColor.A > 0 || (t > 0 && m_border.A > 0)))
						{
							// An opaque fill is painted over the border; any other fill replaces
							// the pixels, so the border does not show through it.
							if (m_backColor.A < 255)
								g.CompositingMode = CompositingMode.SourceCopy;
							using (SolidBrush b = new SolidBrush(m_backColor))
								g.FillEllipse(b, t, t, 2 * (r - t), 2 * (r - t));
						}
					}
				}
				return m_bitmap;
			}
		}
	}
}
