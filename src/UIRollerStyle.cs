/*
 * Holds the display settings of a roller element and reads and writes them as XML attributes:
 * gradient gray levels, default height, frame counts and size, padding, title colours, a glass
 * flag and two fonts. The two-byte constructor sets the gradient and assigns static fonts that are
 * created once, on the first construction, from the default control font's name. The copy
 * constructor copies every setting and shares the font objects. WriteXml writes all settings
 * except HasGlass, and ReadXml overwrites only the attributes that are present.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

using Renvaren.Drawing;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	internal class UIRollerStyle : IUISerializable
	{
		public bool HasGlass = true;

		protected Font m_Text;
		protected Font m_Title;

		public byte StartGradientGray;
		public byte EndGradientGray;

		public int DefaultHeight = 140;
        public Font Text { get { return m_Text; } }
        public Font Title { get { return m_Title; } }

		public byte VFrames;
		public byte HFrames = 82;
		public byte HFrameSize = 1;
		public byte HPadding = 4;
		public byte VPadding = 10;

		public Color TitleColor = Color.FromArgb(220, 220, 220);
		public Color TitleBackColor = Color.Black;
		/// <summary>
		/// A single shared instance with a gradient from 0 to 239. Its fields are public and
		/// writable, so a change made through Empty is seen by every user of it.
		/// </summary>
		static public UIRollerStyle Empty = new UIRollerStyle(0, 239);

		/// <summary>
		/// Created on the first constructor call, at sizes 7 and 17, and then reused by every
		/// instance built with the two-byte constructor.
		/// </summary>
		static private Font _RollerTitle;
		static private Font _RollerText;

		public UIRollerStyle(byte start, byte end)
		{
			this.StartGradientGray = start;
			this.EndGradientGray = end;

			if (_RollerTitle == null)
				_RollerTitle = new Font(Fonts.Default.Control.Name, 7, FontStyle.Regular);
			if (_RollerText == null)
				_RollerText = new Font(Fonts.Default.Control.Name, 17, FontStyle.Regular);

			this.m_Title = _RollerTitle;
			this.m_Text = _RollerText;
		}

		/// <summary>
		/// Copies the gradient, frame, height, padding, title colour, glass and font settings. The
		/// font objects are shared with the source, not cloned.
		/// </summary>
		public UIRollerStyle(UIRollerStyle src)
		{
			this.StartGradientGray = src.StartGradientGray;
			this.EndGradientGray = src.EndGradientGray;

			this.VFrames = src.VFrames;
			this.HFrames = src.HFrames;
			this.HFrameSize = src.HFrameSize;

			this.DefaultHeight = src.DefaultHeight;
			this.HPadding = src.HPadding;
			this.VPadding = src.VPadding;
			this.TitleColor = src.TitleColor;
			this.TitleBackColor = src.TitleBackColor;

			this.HasGlass = src.HasGlass;

			this.m_Title = src.m_Title;
			this.m_Text = src.m_Text;

		}
		/// <summary>
		/// Every setting is written unconditionally. Colours go through ColorToString and fonts
		/// through FontToString; these are the counterparts of ToColor and ToFont in ReadXml.
		/// </summary>
		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement(name);

			writer.WriteAttributeString("StartGray", this.StartGradientGray.ToString());
			writer.WriteAttributeString("EndGray", this.EndGradientGray.ToString());

			writer.WriteAttributeString("DefaultHeight", this.DefaultHeight.ToString());

			writer.WriteAttributeString("VFrames", this.VFrames.ToString());

			writer.WriteAttributeString("HFrames", this.HFrames.ToString());
			writer.WriteAttributeString("HFrameSize", this.HFrameSize.ToString());

			writer.WriteAttributeString("HPadding", this.HPadding.ToString());
			writer.WriteAttributeString("VPadding", this.VPadding.ToString());

			writer.WriteAttributeString("TitleColor", TypeConverterEx.ColorToString(TitleColor));
			writer.WriteAttributeString("TitleBackColor", TypeConverterEx.ColorToString(TitleBackColor));

			writer.WriteAttributeString("Text", TypeConverterEx.FontToString(this.Text));
			writer.WriteAttributeString("Title", TypeConverterEx.FontToString(this.Title));
			writer.WriteEndElement();
		}

		public void ReadXml(UIReader reader)
		{
			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name)
				{
					case "StartGray":
						// The parsed integer is cast to byte. Outside a checked context an
						// out-of-range value wraps, so 300 becomes 44.
						StartGradientGray = (byte) Convert.ToInt32(reader.Value);
						break;
					case "EndGray":
						EndGradientGray = (byte) Convert.ToInt32(reader.Value);
						break;
					case "DefaultHeight":
						DefaultHeight = Convert.ToInt32(reader.Value);
						break;

					case "VFrames":
						VFrames = (byte) Convert.ToInt32(reader.Value);
						break;

					case "HFrames":
						HFrames = (byte) Convert.ToInt32(reader.Value);
						break;

					case "HFrameSize":
						HFrameSize = (byte) Convert.ToInt32(reader.Value);
						break;

					case "HPadding":
						HPadding = (byte) Convert.ToInt32(reader.Value);
						break;

					case "VPadding":
						VPadding = (byte) Convert.ToInt32(reader.Value);
						break;

					case "TitleColor":
						TitleColor= reader.ToColor(reader.Value);
						break;

					case "TitleBackColor":
						TitleBackColor= reader.ToColor(reader.Value);
						break;

					case "Text":
						// A font read from XML replaces the shared static font reference for this
						// instance only.
						m_Text = TypeConverterEx.ToFont(reader.Value);
						break;

					case "Title":
						m_Title = TypeConverterEx.ToFont(reader.Value);
						break;
				}
			}			
		}
	}
}
