// Stand-in for the outside library Renvaren.Drawing (class ScreenGraphics), written from its callers in src/.
using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// A Graphics of the screen, for measuring when no control is at hand. Where the screen
	/// can't be had, a Graphics on a one pixel bitmap is used.
	/// </summary>
	public class ScreenGraphics : IDisposable
	{
		private Graphics m_graphics;
		private Bitmap m_bitmap;

		public ScreenGraphics()
		{
			try
			{
				m_graphics = Graphics.FromHwnd(IntPtr.Zero);
			}
			catch (Exception)
			{
				m_graphics = null;
			}
			if (m_graphics == null)
			{
				m_bitmap = new Bitmap(1, 1);
				m_graphics = Graphics.FromImage(m_bitmap);
			}
		}

		public Graphics Graphics
		{
			get { return m_graphics; }
		}

		public void Dispose()
		{
			if (m_graphics != null)
				m_graphics.Dispose();
			if (m_bitmap != null)
				m_bitmap.Dispose();
			m_graphics = null;
			m_bitmap = null;
		}
	}
}
