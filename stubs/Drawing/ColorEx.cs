// Stand-in for the outside library Renvaren.Drawing (class ColorEx), written from its callers in src/.
using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Colour helpers that clamp their components to 0..255 instead of throwing.
	/// </summary>
	public static class ColorEx
	{
		public static Color FromArgb(int alpha, int red, int green, int blue)
		{
			return Color.FromArgb(Clamp(alpha), Clamp(red), Clamp(green), Clamp(blue));
		}

		/// <summary>
		/// color with the given alpha.
		/// </summary>
		public static Color FromColor(int alpha, Color color)
		{
			return Color.FromArgb(Clamp(alpha), color.R, color.G, color.B);
		}

		private static int Clamp(int v)
		{
			return v < 0 ? 0 : (v > 255 ? 255 : v);
		}
	}
}
