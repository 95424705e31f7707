using System;
using System.Collections.Generic;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the list of colors offered by the color form.
	/// </summary>
	public class ColorList : List<ColorObject>
	{
		/// <summary>
		/// Names of the colors offered by default, in display order.
		/// </summary>
		private static readonly string[] s_defaultColorNames = {
			"Black", "DimGray", "Gray", "DarkGray", "Silver", "LightGray", "Gainsboro", "White",
			"Maroon", "DarkRed", "Red", "OrangeRed", "Tomato", "Coral", "Salmon", "Pink",
			"SaddleBrown", "Chocolate", "DarkOrange", "Orange", "Goldenrod", "Gold", "Yellow", "LightYellow",
			"DarkGreen", "Green", "ForestGreen", "SeaGreen", "LimeGreen", "Lime", "YellowGreen", "PaleGreen",
			"Teal", "DarkCyan", "LightSeaGreen", "Turquoise", "Cyan", "Aquamarine", "PaleTurquoise", "LightCyan",
			"Navy", "DarkBlue", "MediumBlue", "Blue", "RoyalBlue", "DodgerBlue", "DeepSkyBlue", "LightSkyBlue",
			"Indigo", "Purple", "DarkMagenta", "DarkViolet", "BlueViolet", "MediumPurple", "Violet", "Lavender",
		};

		/// <summary>
		/// Gets a new list with the default colors.
		/// </summary>
		public static ColorList DefaultColors
		{
			get
			{
				ColorList list = new ColorList();
				foreach (string name in s_defaultColorNames)
					list.Add(new ColorObject(ColorHashtable.FromName(name)));
				return list;
			}
		}
	}
}
