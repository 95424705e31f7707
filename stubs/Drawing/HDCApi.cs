// Stand-in for the outside library Renvaren.Drawing (class HDCApi), written from its callers in
// src/ (Constants.cs); managed, through GDI+ instead of gdi32.
using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Device context queries.
	/// </summary>
	public static class HDCApi
	{
		/// <summary>
		/// A rectangle by its edges.
		/// </summary>
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			public RECT(Rectangle rect)
			{
				Left = rect.Left;
				Top = rect.Top;
				Right = rect.Right;
				Bottom = rect.Bottom;
			}
		}

		/// <summary>
		/// Nonzero when some part of rect lies in the clip of the device context hDC (one taken
		/// with Graphics.GetHdc), 0 when none does.
		/// </summary>
		public static int RectVisible(IntPtr hDC, ref RECT rect)
		{
			using (Graphics g = Graphics.FromHdc(hDC))
			{
				return g.IsVisible(Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom)) ? 1 : 0;
			}
		}
	}
}
