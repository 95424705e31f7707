using System;
using System.Drawing;
using Renvaren.Drawing;
using Renvaren.UIElements.Controls;

namespace Renvaren.UIElements
{
	/// <summary>
	/// A Graphics for measuring or drawing outside of a paint: the one of the control hosting the
	/// element (or of the nearest parent that is hosted), else a screen Graphics.
	/// </summary>
	internal class UIGraphics : IDisposable
	{
		private Graphics m_graphics;
		private ScreenGraphics m_screen;

		private UIGraphics(UIElementControl control)
		{
			if (control != null && !control.IsDisposed)
			{
				m_graphics = control.CreateGraphics();
			}
			else
			{
				m_screen = new ScreenGraphics();
				m_graphics = m_screen.Graphics;
			}
		}

		public static UIGraphics FromElement(UIElement element)
		{
			UIElementControl c = null;
			for (UIElement p = element; c == null && p != null; p = p.Parent)
				c = p.ElementContainer;
			return new UIGraphics(c);
		}

		public Graphics Graphics
		{
			get { return m_graphics; }
		}

		public void Dispose()
		{
			if (m_screen != null)
			{
				m_screen.Dispose();
				m_screen = null;
			}
			else if (m_graphics != null)
			{
				m_graphics.Dispose();
			}
			m_graphics = null;
		}
	}
}
