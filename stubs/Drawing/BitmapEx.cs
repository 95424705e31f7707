// Stand-in for the outside library Renvaren.Drawing (class BitmapEx), written from its callers in src/.
using System;
using System.Drawing;
using System.IO;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Bitmap helpers.
	/// </summary>
	public static class BitmapEx
	{
		/// <summary>
		/// Reads a bitmap from stream into memory, so the stream may be closed afterwards.
		/// </summary>
		public static Bitmap FromStream(Stream stream)
		{
			using (Image img = Image.FromStream(stream))
			{
				return new Bitmap(img);
			}
		}
	}
}
