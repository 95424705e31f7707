using System;
using System.Collections.Generic;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Keeps the recently chosen colors, oldest first, up to a fixed number of colors.
	/// </summary>
	public class ColorHistory
	{
		private List<Color> m_colors;
		private int m_maxCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorHistory"/> class.
		/// </summary>
		/// <param name="maxCount">The maximum number of colors kept.</param>
		public ColorHistory(int maxCount)
		{
			m_maxCount = maxCount;
			m_colors = new List<Color>(maxCount);
		}

		/// <summary>
		/// Gets the number of colors in the history.
		/// </summary>
		public int Count
		{
			get { return m_colors.Count; }
		}

		/// <summary>
		/// Adds a color as the newest one. When the history is full the oldest color is dropped.
		/// </summary>
		/// <param name="col">The color to add.</param>
		/// <param name="removeDuplicate">If true, an equal color already in the history is moved to the newest place instead of being stored twice.</param>
		public void Add(Color col, bool removeDuplicate)
		{
			if (removeDuplicate)
			{
				int index = IndexOf(col);
				if (index >= 0)
					m_colors.RemoveAt(index);
			}
			m_colors.Add(col);
			if (m_colors.Count > m_maxCount)
				m_colors.RemoveAt(0);
		}

		/// <summary>
		/// Gets the color at the given index; index 0 is the oldest color.
		/// </summary>
		public Color Get(int index)
		{
			if (index >= 0 && index < m_colors.Count)
				return m_colors[index];
			return Color.Empty;
		}

		/// <summary>
		/// Returns the index of a color with the same ARGB value, or -1.
		/// </summary>
		private int IndexOf(Color col)
		{
			for (int i = 0; i < m_colors.Count; i++)
				if (m_colors[i].ToArgb() == col.ToArgb())
					return i;
			return -1;
		}
	}
}
