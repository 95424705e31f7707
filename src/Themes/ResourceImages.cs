/*
 * Caches one roller background created on first request and loads control bitmaps by enum name;
 * Dispose releases the cached background.
 */
using System;
using System.Drawing;
using Renvaren.UIElements.Themes;
using Renvaren.UIElements.Resources;

namespace Renvaren.UIElements.Themes
{
	public class ResourceImages : IDisposable
	{
		private RollerBkgnd m_rollerBkgnd;

		public ResourceImages()
		{
		}
		public virtual void Dispose()
		{
			if (m_rollerBkgnd != null)
			{
				m_rollerBkgnd.Dispose();
				m_rollerBkgnd = null;
			}
		}
		/// <summary>
		/// The style is used only on the first call; later calls return the cached instance.
		/// </summary>
		internal RollerBkgnd GetRollerBkgnd(UIRollerStyle style)
		{
			if (m_rollerBkgnd == null)
				m_rollerBkgnd = new RollerBkgnd(0, style);
			return m_rollerBkgnd;
		}

		internal Bitmap LoadImage(ResourceImagesName name)
		{
			return ElementImageManager.GetImage("Controls." + name.ToString());
		}
	}
}
