using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.UIElements
{
	/// <summary>
	/// How a brush image is drawn: an optional block around a centre point that is repeated to fill
	/// the extra space (so the edges of the image keep their size), and a transparent colour.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Editor(typeof(Renvaren.UIElements.Design.ImageBrushPropertiesEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public struct ImageBrushProperties
	{
		/// <summary>
		/// No repeat block and no transparent colour.
		/// </summary>
		public static readonly ImageBrushProperties Empty = new ImageBrushProperties();

		private Point m_repeatBlockCenter;
		private Size m_repeatBlockSize;
		private Color m_transparentColor;

		/// <summary>
		/// Creates the properties with a repeat block centred at (x, y) of the given size.
		/// </summary>
		public ImageBrushProperties(int x, int y, int width, int height)
		{
			m_repeatBlockCenter = new Point(x, y);
			m_repeatBlockSize = new Size(width, height);
			m_transparentColor = Color.Empty;
		}

		/// <summary>
		/// Gets or sets the centre, in image pixels, of the block that is repeated.
		/// </summary>
		public Point RepeatBlockCenter
		{
			get { return m_repeatBlockCenter; }
			set { m_repeatBlockCenter = value; }
		}

		/// <summary>
		/// Gets or sets the size of the repeated block; a zero dimension repeats nothing that way.
		/// </summary>
		public Size RepeatBlockSize
		{
			get { return m_repeatBlockSize; }
			set { m_repeatBlockSize = value; }
		}

		/// <summary>
		/// Gets or sets the colour of the image that is not drawn.
		/// </summary>
		public Color TransparentColor
		{
			get { return m_transparentColor; }
			set { m_transparentColor = value; }
		}

		/// <summary>
		/// Gets whether nothing is set.
		/// </summary>
		[Browsable(false)]
		public bool IsEmpty
		{
			get { return m_repeatBlockSize.IsEmpty && m_repeatBlockCenter.IsEmpty && m_transparentColor.A == 0; }
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ImageBrushProperties))
				return false;
			ImageBrushProperties p = (ImageBrushProperties)obj;
			return p.m_repeatBlockCenter == m_repeatBlockCenter && p.m_repeatBlockSize == m_repeatBlockSize && p.m_transparentColor.ToArgb() == m_transparentColor.ToArgb();
		}

		public override int GetHashCode()
		{
			return m_repeatBlockCenter.GetHashCode() ^ m_repeatBlockSize.GetHashCode() ^ m_transparentColor.ToArgb();
		}

		public override string ToString()
		{
			return IsEmpty ? string.Empty : string.Format("{0}, {1}", m_repeatBlockCenter, m_repeatBlockSize);
		}

		/// <summary>
		/// Draws an image at its own size at pos.
		/// </summary>
		public static void DrawImage(UIPaintEventArgs e, Image image, Point pos)
		{
			if (image != null)
				e.Graphics.DrawImage(image, new Rectangle(pos.X, pos.Y, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
		}

		private ImageAttributes CreateAttributes()
		{
			if (m_transparentColor.A == 0)
				return null;
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorKey(m_transparentColor, m_transparentColor);
			return ia;
		}

		/// <summary>
		/// Draws the image into rect with the layout; only the part inside clip is painted. origin is
		/// the scroll offset a tiled image is aligned with. A brush, when given, fills the part of rect
		/// that the image leaves uncovered.
		/// </summary>
		internal void DrawImage(UIPaintEventArgs e, Image image, ImageLayout layout, Rectangle rect, Rectangle clip, Point origin, SolidBrush brush)
		{
			if (image == null || rect.Width <= 0 || rect.Height <= 0)
				return;
			Graphics g = e.Graphics;
			Rectangle visible = clip.IsEmpty ? rect : Rectangle.Intersect(rect, clip);
			if (visible.IsEmpty)
				return;
			Size size = image.Size;
			Rectangle dst;
			switch (layout)
			{
				case ImageLayout.Tile:
					dst = rect;
					break;
				case ImageLayout.Stretch:
					dst = rect;
					break;
				case ImageLayout.Center:
					dst = new Rectangle(rect.X + (rect.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height);
					break;
				case ImageLayout.Fit:
				case ImageLayout.Fill:
					{
						float sx = rect.Width / (float)size.Width;
						float sy = rect.Height / (float)size.Height;
						// Fit keeps the whole image inside, Fill covers the whole rect.
						float s = layout == ImageLayout.Fit ? Math.Min(sx, sy) : Math.Max(sx, sy);
						int w = (int)(size.Width * s + 0.5f);
						int h = (int)(size.Height * s + 0.5f);
						dst = new Rectangle(rect.X + (rect.Width - w) / 2, rect.Y + (rect.Height - h) / 2, w, h);
					}
					break;
				default:
					dst = new Rectangle(rect.Location, size);
					// The repeat block stretches the image to the rect along the sides it is set for.
					if (m_repeatBlockSize.Width > 0)
						dst.Width = rect.Width;
					if (m_repeatBlockSize.Height > 0)
						dst.Height = rect.Height;
					break;
			}

			if (brush != null && layout != ImageLayout.Tile && layout != ImageLayout.Stretch && !dst.Contains(visible))
			{
				using (Region r = new Region(visible))
				{
					r.Exclude(dst);
					g.FillRegion(brush, r);
				}
			}

			Region oldClip = g.Clip;
			g.SetClip(visible, System.Drawing.Drawing2D.CombineMode.Intersect);
			using (ImageAttributes ia = CreateAttributes())
			{
				if (layout == ImageLayout.Tile)
				{
					// Tiles start at the rect origin moved by the scroll offset, so the pattern moves
					// with the content.
					int x0 = rect.X - origin.X % size.Width;
					int y0 = rect.Y - origin.Y % size.Height;
					if (x0 > rect.X) x0 -= size.Width;
					if (y0 > rect.Y) y0 -= size.Height;
					for (int y = y0; y < visible.Bottom; y += size.Height)
					{
						if (y + size.Height <= visible.Top)
							continue;
						for (int x = x0; x < visible.Right; x += size.Width)
						{
							if (x + size.Width <= visible.Left)
								continue;
							DrawPart(g, image, new Rectangle(x, y, size.Width, size.Height), new Rectangle(Point.Empty, size), ia);
						}
					}
				}
				else if (layout == ImageLayout.None && (m_repeatBlockSize.Width > 0 || m_repeatBlockSize.Height > 0))
					DrawRepeated(g, image, dst, ia);
				else
					DrawPart(g, image, dst, new Rectangle(Point.Empty, size), ia);
			}
			g.Clip = oldClip;
			oldClip.Dispose();
		}

		private static void DrawPart(Graphics g, Image image, Rectangle dst, Rectangle src, ImageAttributes ia)
		{
			if (dst.Width <= 0 || dst.Height <= 0 || src.Width <= 0 || src.Height <= 0)
				return;
			if (ia != null)
				g.DrawImage(image, dst, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, ia);
			else
				g.DrawImage(image, dst, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Splits the image into the parts before, inside and after the repeat block on each axis; the
		/// outer parts keep their size and the block is repeated over the space between them.
		/// </summary>
		private void DrawRepeated(Graphics g, Image image, Rectangle dst, ImageAttributes ia)
		{
			int[] sx, dx, sy, dy;
			Split(image.Width, dst.Width, m_repeatBlockCenter.X, m_repeatBlockSize.Width, out sx, out dx);
			Split(image.Height, dst.Height, m_repeatBlockCenter.Y, m_repeatBlockSize.Height, out sy, out dy);
			for (int j = 0; j < 3; j++)
			{
				int sh = sy[j + 1] - sy[j];
				int dh = dy[j + 1] - dy[j];
				if (sh <= 0 || dh <= 0)
					continue;
				for (int i = 0; i < 3; i++)
				{
					int sw = sx[i + 1] - sx[i];
					int dw = dx[i + 1] - dx[i];
					if (sw <= 0 || dw <= 0)
						continue;
					// The middle block is tiled; the edge parts are copied 1:1.
					for (int y = 0; y < dh; y += sh)
					{
						int h = Math.Min(sh, dh - y);
						for (int x = 0; x < dw; x += sw)
						{
							int w = Math.Min(sw, dw - x);
							DrawPart(g, image, new Rectangle(dst.X + dx[i] + x, dst.Y + dy[j] + y, w, h), new Rectangle(sx[i], sy[j], w, h), ia);
						}
					}
				}
			}
		}

		private static void Split(int imageSize, int dstSize, int center, int block, out int[] src, out int[] dst)
		{
			if (block <= 0 || block > imageSize)
			{
				// Nothing repeated along this axis: the whole image is one outer part.
				src = new int[] { 0, imageSize, imageSize, imageSize };
				dst = new int[] { 0, imageSize, imageSize, imageSize };
				return;
			}
			int b0 = center - block / 2;
			if (b0 < 0) b0 = 0;
			int b1 = b0 + block;
			if (b1 > imageSize)
			{
				b1 = imageSize;
				b0 = b1 - block;
			}
			int tail = imageSize - b1;
			int middle = dstSize - b0 - tail;
			if (middle < 0) middle = 0;
			src = new int[] { 0, b0, b1, imageSize };
			dst = new int[] { 0, b0, b0 + middle, b0 + middle + tail };
		}
	}
}
