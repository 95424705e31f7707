using System.Drawing;
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Rounded corners of a brush: radius, which corners, and the cached region and corner bitmap
	/// they are drawn with.
	/// </summary>
	internal class RoundCorner
	{
		internal short m_radius;
		internal RoundedCornerStyles m_style;
		private short m_regionID;
		private short m_bitmapID;

		public RoundCorner(short radius, RoundedCornerStyles style)
		{
			m_radius = radius;
			m_style = style;
		}

		/// <summary>
		/// Two null corners are equal; otherwise radius and style must match.
		/// </summary>
		public static bool Equals(RoundCorner a, RoundCorner b)
		{
			if (a == null || b == null)
				return (object)a == (object)b;
			return a.m_radius == b.m_radius && a.m_style == b.m_style;
		}

		/// <summary>
		/// Releases the cached region and bitmap references.
		/// </summary>
		internal void Free()
		{
			if (m_regionID != 0)
				RoundCornerCache.DelRef(ref m_regionID);
			if (m_bitmapID != 0)
				RoundCornerCache.DelRef(ref m_bitmapID);
		}

		/// <summary>
		/// The clip region of rect with its rounded corners cut off, or null when clip does not reach
		/// into any rounded corner.
		/// </summary>
		internal Region CornerRegion(Rectangle rect, Rectangle clip, int borderThickness)
		{
			return RoundCornerCache.CreateRoundClipRegion(rect, clip, ref m_regionID, borderThickness, m_radius, m_style);
		}

		/// <summary>
		/// The top-left corner tile with the border arc and the fill. A border thicker than the
		/// radius is reduced to the radius.
		/// </summary>
		internal Bitmap CornerBitmap(Color fillColor, Color borderColor, ref int innerBorder)
		{
			if (m_radius <= 0)
				return null;
			if (innerBorder > m_radius)
				innerBorder = m_radius;
			if (innerBorder < 0)
				innerBorder = 0;
			if (!RoundCornerCache.IsValidBitmap(m_bitmapID, m_radius, innerBorder, borderColor, fillColor) || m_bitmapID == 0)
			{
				if (m_bitmapID != 0)
					RoundCornerCache.DelRef(ref m_bitmapID);
				m_bitmapID = RoundCornerCache.BitmapAddRef(m_radius, innerBorder, borderColor, fillColor);
			}
			if (m_bitmapID <= 0)
				return null;
			return ((CornerBitmapItem)RoundCornerCache.Get(m_bitmapID)).Bitmap;
		}
	}
}
