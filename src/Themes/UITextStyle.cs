using System;
using System.Drawing;
using Microsoft.Win32;

namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Represents a text style.
	/// </summary>
	
	public class UITextStyle : StyleValues
	{
        private UIText m_text = new UIText();

		public override void Dispose()
		{
			m_text = null;
		}

		/// <summary>
		/// Gets the <see cref="UIText"/> object family that represents the instance of the appropriate style.
		/// </summary>
		public UIText Text	
		{
			// Reading decodes any entries added since the last read, so later entries override
			// earlier ones.
			get 
			{
				if (m_lastDecodedIndex < m_styleValues.Count)
					DecodeTextStyle();
				return m_text;
			}
		}

		private void DecodeTextStyle()
		{
			// Only ForeColor, ForeShadow and Font are recognized; any other entry marks the style
			// as having unknown styles.
			for (int i = m_lastDecodedIndex; i < m_styleValues.Count; i++)
			{
				StyleValue sv = (StyleValue)m_styleValues[i];

				switch (sv.Name)
				{
				case "ForeColor":
					m_text.ForeColor = (Color)sv.Value;
					sv.KnownProperty = true;
					break;

				case "ForeShadow":
					m_text.ForeShadow = (Color)sv.Value;
					sv.KnownProperty = true;
					break;

				case "Font":
					m_text.Font = sv.Value as Font;
					sv.KnownProperty = true;
					break;
				}
				if (!sv.KnownProperty)
					m_flags |= InternalStyleFlags.HasUnknownStyles;
			}
			m_lastDecodedIndex = m_styleValues.Count;
		}
		/// <summary>
		/// Writes itself into UIWriter object in XML format.
		/// </summary>
		/// <param name="writer">An instance of UIWriter object.</param>
		/// <param name="name">Name of the appropriate sttyle instance.</param>
		/// <seealso cref="UIText"/>	
		public override void WriteXml(UIWriter writer, string name)
		{
			// Empty text is not written at all.
			UIText text = Text;
			if (text != null && !text.IsEmpty)
				text.WriteXml(writer, name);
		}
		///<summary>
		///Reads the xml node and fills its text with the values read.
		/// </summary>
		/// <param name="reader">An UIReader object.</param>
		/// <remarks>
		/// On enter, the node should be an opening Text tag
		/// </remarks>
		public override void ReadXml(UIReader reader)
		{
			// Reads straight into the text, without going through the stored entries.
			m_text.ReadXml(reader);
		}
	}
}
