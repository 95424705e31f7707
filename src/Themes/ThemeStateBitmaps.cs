using System;
using System.Drawing;
using Renvaren.UIElements.Resources;

namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// The images a theme gives check boxes (or switch buttons), one per <see cref="CheckBoxType"/>.
	/// The array is shared by every button until one changes an image and clones it. An image is
	/// loaded from its source name the first time it is asked for; without one the button draws
	/// its box itself.
	/// </summary>
	internal class ThemeStateBitmaps : IDisposable
	{
		private Bitmap[] m_stateIcons = new Bitmap[4];
		private string[] m_sources = new string[4];

		/// <summary>
		/// The shared array, indexed by <see cref="CheckBoxType"/>.
		/// </summary>
		public Bitmap[] StateIcons
		{
			get { return m_stateIcons; }
		}

		/// <summary>
		/// The image of a type, loaded from its source when needed.
		/// </summary>
		public Bitmap StateIcon(CheckBoxType type)
		{
			Load(type);
			return m_stateIcons[(int)type];
		}

		/// <summary>
		/// Sets the image resource name of a type; the image is loaded on first use.
		/// </summary>
		internal void SetSource(CheckBoxType type, string source)
		{
			m_sources[(int)type] = source;
			m_stateIcons[(int)type] = null;
		}

		internal string GetSource(CheckBoxType type)
		{
			return m_sources[(int)type];
		}

		internal bool Load(CheckBoxType type)
		{
			int i = (int)type;
			if (m_stateIcons[i] == null && !string.IsNullOrEmpty(m_sources[i]))
				m_stateIcons[i] = ElementImageManager.GetImage(m_sources[i]);
			return m_stateIcons[i] != null;
		}

		public void Dispose()
		{
			// The images belong to the image manager, which disposes them.
			for (int i = 0; i < m_stateIcons.Length; i++)
				m_stateIcons[i] = null;
		}
	}
}
