/*
 * A grid cell, column and row with their spans, that round-trips through an invariant-culture
 * "column,row,columnSpan,rowSpan" string and compares equal only when all four fields match.
 */
using System;
using System.Globalization;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Cell of an element in a grid panel: column, row and the number of columns and rows it spans.
	/// </summary>
	public struct GridLocation
	{
		/// <summary>
		/// All four fields are zero, so Empty equals default(GridLocation).
		/// </summary>
		public static readonly GridLocation Empty = new GridLocation(0, 0, 0, 0);

		private int m_column;
		private int m_row;
		private int m_columnSpan;
		private int m_rowSpan;

		public GridLocation(int column, int row, int columnSpan, int rowSpan)
		{
			m_column = column;
			m_row = row;
			m_columnSpan = columnSpan;
			m_rowSpan = rowSpan;
		}

		public int Column
		{
			get { return m_column; }
			set { m_column = value; }
		}

		public int Row
		{
			get { return m_row; }
			set { m_row = value; }
		}

		public int ColumnSpan
		{
			get { return m_columnSpan; }
			set { m_columnSpan = value; }
		}

		public int RowSpan
		{
			get { return m_rowSpan; }
			set { m_rowSpan = value; }
		}

		/// <summary>
		/// Reads the "column,row,columnSpan,rowSpan" form written by ToString.
		/// </summary>
		public static GridLocation Parse(string value)
		{
			// The value needs at least four comma-separated parts, so "2,3" throws
			// IndexOutOfRangeException; parts after the fourth are ignored.
			string[] parts = value.Split(',');
			return new GridLocation(Int32.Parse(parts[0], CultureInfo.InvariantCulture), Int32.Parse(parts[1], CultureInfo.InvariantCulture),
				Int32.Parse(parts[2], CultureInfo.InvariantCulture), Int32.Parse(parts[3], CultureInfo.InvariantCulture));
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", m_column, m_row, m_columnSpan, m_rowSpan);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is GridLocation))
				return false;
			GridLocation g = (GridLocation)obj;
			return g.m_column == m_column && g.m_row == m_row && g.m_columnSpan == m_columnSpan && g.m_rowSpan == m_rowSpan;
		}

		public override int GetHashCode()
		{
			// Fields are spaced 8 bits apart, so values above 255 overlap: (256,0,0,0) and
			// (0,1,0,0) both hash to 256, and Equals tells them apart.
			return m_column ^ (m_row << 8) ^ (m_columnSpan << 16) ^ (m_rowSpan << 24);
		}

		public static bool operator ==(GridLocation a, GridLocation b)
		{
			// Goes through Equals(object), so each comparison boxes b.
			return a.Equals(b);
		}

		public static bool operator !=(GridLocation a, GridLocation b)
		{
			return !a.Equals(b);
		}
	}
}
