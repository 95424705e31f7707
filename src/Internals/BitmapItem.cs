using System.Drawing;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Cached arrow triangle of one width and colour, pointing the way its type names.
	/// </summary>
	internal class BitmapItem : BaseCaheItem
	{
		private int m_width;
		private Color m_color;
		private Bitmap m_bitmap;

		public BitmapItem(int width, Color backColor, CacheItemType type)
		{
			m_type = type;
			m_width = width;
			m_color = backColor;
		}

		public bool Equal(int width, Color backColor)
		{
			return m_width == width && m_color.ToArgb() == backColor.ToArgb();
		}

		public override bool Equal(BaseCaheItem item)
		{
			BitmapItem b = item as BitmapItem;
			return b != null && b.m_type == m_type && b.Equal(m_width, m_color);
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
		/// The triangle: its base is the width and its height half of it (plus one), drawn on first
		/// use on a transparent background.
		/// </summary>
		public Bitmap TriangleBmp
		{
			get
			{
				if (m_bitmap == null && m_width > 0)
				{
					int w = m_width;
					int h = (w + 1) / 2;
					bool horizontal = m_type == CacheItemType.TriangleLeft || m_type == CacheItemType.TriangleRight;
					m_bitmap = horizontal ? new Bitmap(h, w, System.Drawing.Imaging.PixelFormat.Format32bppArgb) : new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					using (Graphics g = Graphics.FromImage(m_bitmap))
					{
						g.Clear(Color.Transparent);
						using (SolidBrush b = new SolidBrush(m_color))
						{
							// Filled line by line so the edges stay crisp at small sizes.
							for (int i = 0; i < h; i++)
							{
								int len = w - 2 * i;
								if (len <= 0)
									break;
								switch (m_type)
								{
									case CacheItemType.TriangleDown:
										g.FillRectangle(b, i, i, len, 1);
										break;
									case CacheItemType.TriangleUp:
										g.FillRectangle(b, i, h - 1 - i, len, 1);
										break;
									case CacheItemType.TriangleRight:
										g.FillRectangle(b, i, i, 1, len);
										break;
									case CacheItemType.TriangleLeft:
										g.FillRectangle(b, h - 1 - i, i, 1, len);
										break;
								}
							}
						}
					}
				}
				return m_bitmap;
			}
		}
	}
}
