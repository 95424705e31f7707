using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a row or column line of a grid layout: its size value and where it was placed.
	/// </summary>
	public class GridLinePosition
	{
		private float m_value;
		private GridLineValueType m_valueType;
		private bool m_visible = true;
		private int m_location;

		/// <summary>
		/// Initializes a new instance of the <see cref="GridLinePosition"/> class that takes all of the remaining size.
		/// </summary>
		public GridLinePosition()
			: this(100, GridLineValueType.Percentage)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GridLinePosition"/> class.
		/// </summary>
		/// <param name="value">The size value.</param>
		/// <param name="valueType">Tells whether the value is absolute or a percentage of the remaining size.</param>
		public GridLinePosition(float value, GridLineValueType valueType)
		{
			m_value = value;
			m_valueType = valueType;
		}

		/// <summary>
		/// Gets or sets the size value of the line.
		/// </summary>
		public float Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		/// <summary>
		/// Gets or sets whether <see cref="Value"/> is absolute or a percentage of the remaining size.
		/// </summary>
		public GridLineValueType ValueType
		{
			get { return m_valueType; }
			set { m_valueType = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the line takes any size; a hidden line is 0 wide.
		/// </summary>
		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; }
		}

		/// <summary>
		/// Gets the position where the line starts, as placed by the last layout.
		/// </summary>
		public int Location
		{
			get { return m_location; }
		}

		/// <summary>
		/// Places the lines one after another within the given length; absolute lines take their
		/// value, percentage lines share the rest by their values. Returns the size of each line.
		/// </summary>
		internal static int[] Arrange(System.Collections.Generic.IList<GridLinePosition> lines, int length)
		{
			int[] sizes = new int[lines.Count];
			int rest = length;
			float percentSum = 0;
			for (int i = 0; i < lines.Count; i++)
			{
				GridLinePosition line = lines[i];
				if (!line.m_visible)
					continue;
				if (line.m_valueType == GridLineValueType.Absolute)
				{
					sizes[i] = (int)line.m_value;
					rest -= sizes[i];
				}
				else
					percentSum += line.m_value;
			}
			if (rest < 0)
				rest = 0;
			int pos = 0;
			for (int i = 0; i < lines.Count; i++)
			{
				GridLinePosition line = lines[i];
				if (line.m_visible && line.m_valueType == GridLineValueType.Percentage && percentSum > 0)
					sizes[i] = (int)(rest * line.m_value / percentSum);
				line.m_location = pos;
				pos += sizes[i];
			}
			return sizes;
		}
	}
}
