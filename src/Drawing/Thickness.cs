using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Widths of the four sides of a frame (padding, margin), in pixels.
	/// </summary>
	[TypeConverter(typeof(Renvaren.UIElements.Design.ThicknessConverter))]
	public struct Thickness
	{
		public static readonly Thickness Empty = new Thickness(0);

		private int m_left;
		private int m_top;
		private int m_right;
		private int m_bottom;

		public Thickness(int all)
			: this(all, all, all, all)
		{
		}

		public Thickness(int horizontal, int vertical)
			: this(horizontal, vertical, horizontal, vertical)
		{
		}

		public Thickness(int left, int top, int right, int bottom)
		{
			m_left = left;
			m_top = top;
			m_right = right;
			m_bottom = bottom;
		}

		/// <summary>
		/// Parses the form written by ToShortString: "all", "horizontal,vertical" or "left,top,right,bottom".
		/// </summary>
		public Thickness(string value)
		{
			m_left = m_top = m_right = m_bottom = 0;
			FromShortString(value);
		}

		public int Left
		{
			get { return m_left; }
			set { m_left = value; }
		}

		public int Top
		{
			get { return m_top; }
			set { m_top = value; }
		}

		public int Right
		{
			get { return m_right; }
			set { m_right = value; }
		}

		public int Bottom
		{
			get { return m_bottom; }
			set { m_bottom = value; }
		}

		/// <summary>
		/// Left plus right.
		/// </summary>
		public int Horizontal
		{
			get { return m_left + m_right; }
		}

		/// <summary>
		/// Top plus bottom.
		/// </summary>
		public int Vertical
		{
			get { return m_top + m_bottom; }
		}

		/// <summary>
		/// The width of the sides when all four are equal, otherwise -1.
		/// </summary>
		public int All
		{
			get { return (m_left == m_top && m_left == m_right && m_left == m_bottom) ? m_left : -1; }
		}

		/// <summary>
		/// True when all four sides are 0.
		/// </summary>
		public bool IsEmpty
		{
			get { return m_left == 0 && m_top == 0 && m_right == 0 && m_bottom == 0; }
		}

		/// <summary>
		/// Scales left and right by dx, top and bottom by dy.
		/// </summary>
		public void Scale(float dx, float dy)
		{
			m_left = (int)(m_left * dx);
			m_right = (int)(m_right * dx);
			m_top = (int)(m_top * dy);
			m_bottom = (int)(m_bottom * dy);
		}

		/// <summary>
		/// Grows size by the sides plus border on every side.
		/// </summary>
		public void Inflate(ref Size size, int border)
		{
			size.Width += Horizontal + 2 * border;
			size.Height += Vertical + 2 * border;
		}

		/// <summary>
		/// Returns rect shrunk by the four sides.
		/// </summary>
		public Rectangle ToRectangle(Rectangle rect)
		{
			return ToRectangle(rect, 0);
		}

		/// <summary>
		/// Returns rect shrunk by the four sides plus border on every side.
		/// </summary>
		public Rectangle ToRectangle(Rectangle rect, int border)
		{
			return new Rectangle(rect.X + m_left + border, rect.Y + m_top + border,
				rect.Width - (m_left + m_right + 2 * border), rect.Height - (m_top + m_bottom + 2 * border));
		}

		/// <summary>
		/// Returns the rectangle of size at (0, 0) shrunk by the four sides plus border on every side.
		/// </summary>
		public Rectangle ToRectangle(Size size, int border)
		{
			return ToRectangle(new Rectangle(Point.Empty, size), border);
		}

		public string ToShortString()
		{
			return ToShortString(1f, 1f);
		}

		/// <summary>
		/// Writes the sides scaled by xScale / yScale in the shortest form FromShortString reads.
		/// </summary>
		public string ToShortString(float xScale, float yScale)
		{
			int l = (int)Math.Round(m_left * xScale);
			int t = (int)Math.Round(m_top * yScale);
			int r = (int)Math.Round(m_right * xScale);
			int b = (int)Math.Round(m_bottom * yScale);
			if (l == r && t == b)
			{
				if (l == t)
					return l.ToString(CultureInfo.InvariantCulture);
				return String.Format(CultureInfo.InvariantCulture, "{0},{1}", l, t);
			}
			return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", l, t, r, b);
		}

		/// <summary>
		/// Sets the sides from "all", "horizontal,vertical" or "left,top,right,bottom".
		/// </summary>
		public void FromShortString(string value)
		{
			string[] parts = value.Split(',');
			int[] v = new int[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				v[i] = Int32.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
			switch (v.Length)
			{
				case 1:
					m_left = m_top = m_right = m_bottom = v[0];
					break;
				case 2:
					m_left = m_right = v[0];
					m_top = m_bottom = v[1];
					break;
				case 4:
					m_left = v[0];
					m_top = v[1];
					m_right = v[2];
					m_bottom = v[3];
					break;
				default:
					throw new FormatException("Thickness: expected 1, 2 or 4 numbers: " + value);
			}
		}

		public static bool operator ==(Thickness a, Thickness b)
		{
			return a.m_left == b.m_left && a.m_top == b.m_top && a.m_right == b.m_right && a.m_bottom == b.m_bottom;
		}

		public static bool operator !=(Thickness a, Thickness b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Thickness && this == (Thickness)obj;
		}

		public override int GetHashCode()
		{
			return m_left ^ (m_top << 8) ^ (m_right << 16) ^ (m_bottom << 24);
		}
	}
}
