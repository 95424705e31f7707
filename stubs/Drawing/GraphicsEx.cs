// Stand-in for the outside library Renvaren.Drawing (class GraphicsEx), written from its callers in src/.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Renvaren.Drawing
{
	/// <summary>
	/// GDI+ drawing helpers: aligned text, image parts, alpha blends, and the screen DPI.
	/// </summary>
	public static class GraphicsEx
	{
		/// <summary>
		/// Options of DrawAlignedString beyond DrawStringOptions; cast to DrawStringOptions to pass them.
		/// </summary>
		[Flags]
		public enum DrawStringCustomOptions
		{
			/// <summary>Cut the last visible line with an ellipsis when the text does not fit.</summary>
			EllipsisEnd = 0x100,
		}

		private static Size s_currentDpi;

		/// <summary>
		/// Dots per inch of the screen, horizontal and vertical.
		/// </summary>
		public static Size CurrentDpi
		{
			get
			{
				if (s_currentDpi.IsEmpty)
				{
					using (ScreenGraphics sg = new ScreenGraphics())
					{
						s_currentDpi = new Size((int)sg.Graphics.DpiX, (int)sg.Graphics.DpiY);
					}
				}
				return s_currentDpi;
			}
		}

		/// <summary>
		/// Draws the srcRect part of image at (x, y), unscaled.
		/// </summary>
		public static void DrawImageEx(this Graphics g, Image image, int x, int y, Rectangle srcRect)
		{
			if (image == null || srcRect.Width <= 0 || srcRect.Height <= 0)
				return;
			g.DrawImage(image, new Rectangle(x, y, srcRect.Width, srcRect.Height), srcRect, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Draws the srcRect part of a virtual bitmap at (x, y), unscaled.
		/// </summary>
		public static void DrawImageEx(this Graphics g, VirtualBitmap image, int x, int y, Rectangle srcRect)
		{
			if (image == null)
				return;
			DrawImageEx(g, image.Bitmap, x, y, srcRect);
		}

		/// <summary>
		/// Draws the srcRect part of image scaled into destRect, with the image attributes when given.
		/// </summary>
		public static void DrawImageEx(this Graphics g, Image image, Rectangle destRect, Rectangle srcRect, ImageAttributes imageAttributes)
		{
			if (image == null || destRect.Width <= 0 || destRect.Height <= 0)
				return;
			if (imageAttributes == null)
				g.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
			else
				g.DrawImage(image, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, imageAttributes);
		}

		/// <summary>
		/// Draws the part (srcX, srcY, srcWidth, srcHeight) of image scaled into destRect, with the
		/// image attributes when given.
		/// </summary>
		public static void DrawImageEx(this Graphics g, Image image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight, ImageAttributes imageAttributes)
		{
			DrawImageEx(g, image, destRect, new Rectangle(srcX, srcY, srcWidth, srcHeight), imageAttributes);
		}

		/// <summary>
		/// Draws image at (x, y), unscaled.
		/// </summary>
		public static void DrawImageEx(this Graphics g, Image image, int x, int y)
		{
			if (image == null)
				return;
			DrawImageEx(g, image, x, y, new Rectangle(Point.Empty, image.Size));
		}

		/// <summary>
		/// Blends color, with its alpha, over rect.
		/// </summary>
		public static void BlendRectangle(Graphics g, Rectangle rect, Color color)
		{
			if (rect.Width <= 0 || rect.Height <= 0 || color.A == 0)
				return;
			using (SolidBrush brush = new SolidBrush(color))
			{
				g.FillRectangle(brush, rect);
			}
		}

		/// <summary>
		/// Size of text laid out on one line, or as lines broken at the line feeds when singleLine is false.
		/// </summary>
		public static Size MeasureString(Graphics g, string text, Font font, bool singleLine)
		{
			return MeasureString(g, text, font, 0, singleLine);
		}

		/// <summary>
		/// Size of text wrapped at width (no wrap when width is 0 or less or singleLine is true).
		/// </summary>
		public static Size MeasureString(Graphics g, string text, Font font, int width, bool singleLine)
		{
			if (string.IsNullOrEmpty(text))
				return Size.Empty;
			bool wrap = width > 0 && !singleLine;
			using (StringFormat sf = CreateFormat(Alignment.TopLeft, wrap ? DrawStringOptions.WordWrap : DrawStringOptions.NoWrap))
			{
				if (singleLine)
					sf.FormatFlags |= StringFormatFlags.NoWrap;
				SizeF sz = wrap ? g.MeasureString(text, font, width, sf) : g.MeasureString(text, font, new PointF(0, 0), sf);
				return new Size((int)Math.Ceiling(sz.Width), (int)Math.Ceiling(sz.Height));
			}
		}

		/// <summary>
		/// Draws text in rect at the given alignment: wrapped at the width unless NoWrap, cut with
		/// an ellipsis for Ellipsis / WordEllipsis / EllipsisEnd, clipped to rect unless NoClip;
		/// NoOffsetV keeps it at the top. A shadow brush, when given, draws the text once more one
		/// pixel down and right, under it.
		/// </summary>
		public static void DrawAlignedString(Graphics g, string text, Font font, Brush brush, SolidBrush shadowBrush,
			Rectangle rect, Alignment alignment, DrawStringOptions options)
		{
			if (string.IsNullOrEmpty(text) || font == null || brush == null || rect.Width <= 0 || rect.Height <= 0)
				return;
			using (StringFormat sf = CreateFormat(alignment, options))
			{
				bool noWrap = (sf.FormatFlags & StringFormatFlags.NoWrap) != 0;
				if (noWrap && sf.Trimming != StringTrimming.None && sf.Trimming != StringTrimming.Character)
				{
					// GDI+ of some platforms does not trim lines that don't wrap; cut them here.
					text = CutLines(g, text, font, rect.Width, sf);
				}
				Region oldClip = null;
				if ((options & DrawStringOptions.NoClip) != 0)
				{
					sf.FormatFlags |= StringFormatFlags.NoClip;
				}
				else
				{
					oldClip = g.Clip;
					g.IntersectClip(rect);
				}
				try
				{
					RectangleF layout = rect;
					if (shadowBrush != null && shadowBrush.Color.A != 0)
					{
						RectangleF shadow = layout;
						shadow.Offset(1, 1);
						g.DrawString(text, font, shadowBrush, shadow, sf);
					}
					g.DrawString(text, font, brush, layout, sf);
				}
				finally
				{
					if (oldClip != null)
					{
						g.Clip = oldClip;
						oldClip.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Cuts every line of text wider than width and ends it with "...", at a word end for
		/// EllipsisWord trimming.
		/// </summary>
		private static string CutLines(Graphics g, string text, Font font, int width, StringFormat sf)
		{
			string[] lines = text.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				if (g.MeasureString(line, font, new PointF(0, 0), sf).Width <= width)
					continue;
				while (line.Length > 0 && g.MeasureString(line + "...", font, new PointF(0, 0), sf).Width > width)
				{
					int cut = line.Length - 1;
					if (sf.Trimming == StringTrimming.EllipsisWord)
					{
						int space = line.LastIndexOf(' ', cut > 0 ? cut - 1 : 0);
						if (space > 0)
							cut = space;
					}
					line = line.Substring(0, cut);
				}
				lines[i] = line + "...";
			}
			return string.Join("\n", lines);
		}

		/// <summary>
		/// The StringFormat matching an alignment and the options.
		/// </summary>
		private static StringFormat CreateFormat(Alignment alignment, DrawStringOptions options)
		{
			StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
			// Without LineLimit: libgdiplus drops a line in a box exactly as tall as the line.
			sf.FormatFlags = (sf.FormatFlags & ~StringFormatFlags.LineLimit) | StringFormatFlags.MeasureTrailingSpaces;
			sf.HotkeyPrefix = HotkeyPrefix.None;

			if ((alignment & Alignment.Left) != 0)
				sf.Alignment = StringAlignment.Near;
			else if ((alignment & Alignment.Right) != 0)
				sf.Alignment = StringAlignment.Far;
			else
				sf.Alignment = StringAlignment.Center;

			if ((options & DrawStringOptions.NoOffsetV) != 0 || (alignment & Alignment.Top) != 0)
				sf.LineAlignment = StringAlignment.Near;
			else if ((alignment & Alignment.Bottom) != 0)
				sf.LineAlignment = StringAlignment.Far;
			else
				sf.LineAlignment = StringAlignment.Center;

			bool noWrap = (options & DrawStringOptions.NoWrap) != 0;
			if (alignment == Alignment.LtW)
			{
				// left to width: one line, cut at the width
				noWrap = true;
				sf.Trimming = StringTrimming.EllipsisCharacter;
			}
			if (noWrap)
				sf.FormatFlags |= StringFormatFlags.NoWrap;

			if ((options & DrawStringOptions.WordEllipsis) != 0)
				sf.Trimming = StringTrimming.EllipsisWord;
			else if ((options & (DrawStringOptions.Ellipsis | (DrawStringOptions)DrawStringCustomOptions.EllipsisEnd)) != 0)
				sf.Trimming = StringTrimming.EllipsisCharacter;
			else if (sf.Trimming == StringTrimming.None && alignment != Alignment.TopStretch)
				sf.Trimming = StringTrimming.Character;

			if ((options & DrawStringOptions.LayoutRightToLeft) != 0)
				sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
			return sf;
		}
	}
}
