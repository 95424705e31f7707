using System;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a color offered by the color list, with its display name.
	/// </summary>
	public class ColorObject
	{
		/// <summary>
		/// The color object that stands for no color.
		/// </summary>
		public static readonly ColorObject Empty = new ColorObject(Color.Empty);

		private Color m_color;
		private string m_name;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorObject"/> class named after the color.
		/// </summary>
		public ColorObject(Color color)
		{
			m_color = color;
			m_name = color.IsNamedColor ? color.Name : String.Empty;
		}

		/// <summary>
		/// Gets the color.
		/// </summary>
		public Color Color
		{
			get { return m_color; }
		}

		/// <summary>
		/// Gets the display name of the color.
		/// </summary>
		public string Name
		{
			get
			{
				// Unnamed colors show their RGB components.
				if (String.IsNullOrEmpty(m_name) && !m_color.IsEmpty)
					return String.Format("{0}, {1}, {2}", m_color.R, m_color.G, m_color.B);
				return m_name;
			}
		}

		/// <summary>
		/// Returns the display name of the color.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
