using System;

namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Holds the current theme, which elements take their defaults from, and the shared resource
	/// images.
	/// </summary>
	public static class UIThemeManager
	{
		private static UITheme m_currentTheme;
		private static ResourceImages m_resourceImages;

		/// <summary>
		/// Gets or sets the current theme; a default theme is created on first use, and null sets
		/// it back to the default.
		/// </summary>
		public static UITheme CurrentTheme
		{
			get
			{
				if (m_currentTheme == null)
					m_currentTheme = new UITheme();
				return m_currentTheme;
			}
			set
			{
				m_currentTheme = value;
			}
		}

		/// <summary>
		/// Gets the colours of the current theme.
		/// </summary>
		internal static Colors ThemeStyle
		{
			get { return CurrentTheme.m_colors; }
		}

		internal static ResourceImages ResourceImages
		{
			get
			{
				if (m_resourceImages == null)
					m_resourceImages = new ResourceImages();
				return m_resourceImages;
			}
		}
	}
}
