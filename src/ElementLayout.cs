using System;
using System.ComponentModel;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Placement of an element in its parent area: horizontal and vertical alignment, the margins
	/// to the parent's edges and the size used on the axes that are not stretched.
	/// </summary>
	[TypeConverter(typeof(Renvaren.UIElements.Design.ElementLayoutConverter))]
	public struct ElementLayout
	{
		/// <summary>
		/// Fills the whole parent area.
		/// </summary>
		public static readonly ElementLayout Empty = new ElementLayout(0);

		private HAlignment m_hAlignment;
		private VAlignment m_vAlignment;
		private Thickness m_margin;
		private Size m_size;

		public ElementLayout(HAlignment hAlignment, VAlignment vAlignment, Thickness margin, Size size)
		{
			m_hAlignment = hAlignment;
			m_vAlignment = vAlignment;
			m_margin = margin;
			m_size = size;
		}

		public ElementLayout(HAlignment hAlignment, VAlignment vAlignment, int leftMargin, int topMargin, int rightMargin, int bottomMargin, int width, int height)
			: this(hAlignment, vAlignment, new Thickness(leftMargin, topMargin, rightMargin, bottomMargin), new Size(width, height))
		{
		}

		/// <summary>
		/// Fixed bounds: aligned left and top at the rectangle's location.
		/// </summary>
		public ElementLayout(Rectangle bounds)
			: this(HAlignment.Left, VAlignment.Top, new Thickness(bounds.X, bounds.Y, 0, 0), bounds.Size)
		{
		}

		public ElementLayout(Point location, Size size)
			: this(new Rectangle(location, size))
		{
		}

		/// <summary>
		/// Stretched on both axes with the given margins.
		/// </summary>
		public ElementLayout(int leftMargin, int topMargin, int rightMargin, int bottomMargin)
			: this(HAlignment.Stretch, VAlignment.Stretch, new Thickness(leftMargin, topMargin, rightMargin, bottomMargin), Size.Empty)
		{
		}

		/// <summary>
		/// Stretched on both axes with the same margin on every side.
		/// </summary>
		public ElementLayout(int margin)
			: this(margin, margin, margin, margin)
		{
		}

		public HAlignment HorizontalAlignment
		{
			get { return m_hAlignment; }
			set { m_hAlignment = value; }
		}

		public VAlignment VerticalAlignment
		{
			get { return m_vAlignment; }
			set { m_vAlignment = value; }
		}

		public Thickness Margin
		{
			get { return m_margin; }
			set { m_margin = value; }
		}

		public Size Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		public int Width
		{
			get { return m_size.Width; }
			set { m_size.Width = value; }
		}

		public int Height
		{
			get { return m_size.Height; }
			set { m_size.Height = value; }
		}

		public int LeftMargin
		{
			get { return m_margin.Left; }
			set { m_margin.Left = value; }
		}

		public int TopMargin
		{
			get { return m_margin.Top; }
			set { m_margin.Top = value; }
		}

		public int RightMargin
		{
			get { return m_margin.Right; }
			set { m_margin.Right = value; }
		}

		public int BottomMargin
		{
			get { return m_margin.Bottom; }
			set { m_margin.Bottom = value; }
		}

		/// <summary>
		/// The left and top margins, the location of an element aligned left and top.
		/// </summary>
		public Point Location
		{
			get { return new Point(m_margin.Left, m_margin.Top); }
		}

		/// <summary>
		/// True when either axis is stretched, so the size alone does not fix the bounds.
		/// </summary>
		public bool ContainStretch
		{
			get { return m_hAlignment == HAlignment.Stretch || m_vAlignment == VAlignment.Stretch; }
		}

		/// <summary>
		/// Sets the size; returns false when it was already that size.
		/// </summary>
		public bool SetSize(Size size)
		{
			if (m_size == size)
				return false;
			m_size = size;
			return true;
		}

		public Rectangle GetBounds(Size parentSize)
		{
			return GetBounds(new Rectangle(Point.Empty, parentSize));
		}

		/// <summary>
		/// Places the element in the parent area. Example: Right with area width 100, right margin
		/// 10 and width 30 gives x = 60; Center with margins 10 and 10 gives x = 10 + (100 - 20 - 30) / 2 = 35.
		/// </summary>
		public Rectangle GetBounds(Rectangle parentArea)
		{
			int x, y, width, height;
			switch (m_hAlignment)
			{
				case HAlignment.Right:
					width = m_size.Width;
					x = parentArea.Right - m_margin.Right - width;
					break;
				case HAlignment.Center:
					width = m_size.Width;
					x = parentArea.X + m_margin.Left + (parentArea.Width - m_margin.Horizontal - width) / 2;
					break;
				case HAlignment.Stretch:
					width = Math.Max(0, parentArea.Width - m_margin.Horizontal);
					x = parentArea.X + m_margin.Left;
					break;
				default:
					width = m_size.Width;
					x = parentArea.X + m_margin.Left;
					break;
			}
			switch (m_vAlignment)
			{
				case VAlignment.Bottom:
					height = m_size.Height;
					y = parentArea.Bottom - m_margin.Bottom - height;
					break;
				case VAlignment.Center:
					height = m_size.Height;
					y = parentArea.Y + m_margin.Top + (parentArea.Height - m_margin.Vertical - height) / 2;
					break;
				case VAlignment.Stretch:
					height = Math.Max(0, parentArea.Height - m_margin.Vertical);
					y = parentArea.Y + m_margin.Top;
					break;
				default:
					height = m_size.Height;
					y = parentArea.Y + m_margin.Top;
					break;
			}
			return new Rectangle(x, y, width, height);
		}

		/// <summary>
		/// Grows total to the parent size the element needs to show desiredSize with its margins.
		/// </summary>
		public void EstimateSize(Size desiredSize, ref Size total)
		{
			int width = desiredSize.Width;
			switch (m_hAlignment)
			{
				case HAlignment.Left: width += m_margin.Left; break;
				case HAlignment.Right: width += m_margin.Right; break;
				default: width += m_margin.Horizontal; break;
			}
			int height = desiredSize.Height;
			switch (m_vAlignment)
			{
				case VAlignment.Top: height += m_margin.Top; break;
				case VAlignment.Bottom: height += m_margin.Bottom; break;
				default: height += m_margin.Vertical; break;
			}
			if (total.Width < width)
				total.Width = width;
			if (total.Height < height)
				total.Height = height;
		}

		/// <summary>
		/// Writes the layout as the element's HorizontalAlignment, VerticalAlignment, Margin and
		/// Size attributes, unscaled to 96 DPI.
		/// </summary>
		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteAttributeString("HorizontalAlignment", m_hAlignment.ToString());
			writer.WriteAttributeString("VerticalAlignment", m_vAlignment.ToString());
			writer.WriteAttributeString("Margin", m_margin.ToShortString(writer.X_DPIUnscale, writer.Y_DPIUnscale));
			writer.WriteAttributeString("Size", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}",
				(int)Math.Round(m_size.Width * writer.X_DPIUnscale), (int)Math.Round(m_size.Height * writer.Y_DPIUnscale)));
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ElementLayout))
				return false;
			ElementLayout l = (ElementLayout)obj;
			return l.m_hAlignment == m_hAlignment && l.m_vAlignment == m_vAlignment && l.m_size == m_size && l.m_margin == m_margin;
		}

		public static bool operator ==(ElementLayout a, ElementLayout b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(ElementLayout a, ElementLayout b)
		{
			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			return ((int)m_hAlignment | ((int)m_vAlignment << 2)) ^ m_size.GetHashCode() ^ m_margin.GetHashCode();
		}
	}
}
