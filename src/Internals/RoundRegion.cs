using System.Drawing;
using System.Drawing.Drawing2D;
using Renvaren.Drawing;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Cached quarter-circle outline of one radius, used to build rounded clip regions.
	/// </summary>
	internal class RoundRegion : BaseCaheItem
	{
		private int m_radius;
		private Point[] m_arc;

		public RoundRegion(int round)
		{
			m_type = CacheItemType.CornerRegion;
			m_radius = round < 0 ? 0 : round;
		}

		public int RoundRadius
		{
			get { return m_radius; }
		}

		/// <summary>
		/// Points of the top-left arc, relative to the corner, from the left edge up to the top edge.
		/// </summary>
		private Point[] Arc
		{
			get
			{
				if (m_arc == null)
				{
					int r = m_radius;
					m_arc = new Point[r + 1];
					for (int i = 0; i <= r; i++)
					{
						// y runs from r down to 0; x is where the circle of radius r centred at
						// (r, r) meets that row.
						int y = r - i;
						double dy = r - y;
						int dx = (int)(System.Math.Sqrt((double)r * r - dy * dy) + 0.5);
						m_arc[i] = new Point(r - dx, y);
					}
				}
				return m_arc;
			}
		}

		public override void Free()
		{
			m_arc = null;
		}

		public override bool Equal(BaseCaheItem item)
		{
			RoundRegion r = item as RoundRegion;
			return r != null && r.m_radius == m_radius;
		}

		/// <summary>
		/// Builds the region of rect with the given corners rounded by this radius.
		/// </summary>
		public Region Calculate(Rectangle rect, RoundedCornerStyles style)
		{
			Point[] arc = Arc;
			int r = m_radius;
			if (r <= 0 || style == 0)
				return new Region(rect);
			using (GraphicsPath path = new GraphicsPath())
			{
				int n = arc.Length;
				Point[] pts = new Point[4 * n];
				int k = 0;
				// top-left, from the left edge to the top edge
				for (int i = 0; i < n; i++)
					pts[k++] = (style & RoundedCornerStyles.TopLeft) != 0 ? new Point(rect.Left + arc[i].X, rect.Top + arc[i].Y) : new Point(rect.Left, rect.Top);
				// top-right, mirrored horizontally, from the top edge to the right edge
				for (int i = n - 1; i >= 0; i--)
					pts[k++] = (style & RoundedCornerStyles.TopRight) != 0 ? new Point(rect.Right - arc[i].X, rect.Top + arc[i].Y) : new Point(rect.Right, rect.Top);
				// bottom-right, mirrored both ways
				for (int i = 0; i < n; i++)
					pts[k++] = (style & RoundedCornerStyles.BottomRight) != 0 ? new Point(rect.Right - arc[i].X, rect.Bottom - arc[i].Y) : new Point(rect.Right, rect.Bottom);
				// bottom-left, mirrored vertically
				for (int i = n - 1; i >= 0; i--)
					pts[k++] = (style & RoundedCornerStyles.BottomLeft) != 0 ? new Point(rect.Left + arc[i].X, rect.Bottom - arc[i].Y) : new Point(rect.Left, rect.Bottom);
				path.AddPolygon(pts);
				return new Region(path);
			}
		}
	}
}
