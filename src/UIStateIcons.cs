/*
 * Holds up to one icon per element state together with the settings they share: an image list, a
 * transparent colour, the text-image spacing and relation, and the image alignment. Icons are
 * created on demand by GetValidStateIcon or when ReadXml reads them. Each icon reports its changes
 * to the last handler handed in. GetImageToDraw picks the image for a state and falls back to the
 * Normal icon, and DrawImage paints it clipped and colour-keyed. WriteXml and ReadXml round-trip
 * the same Icons element, writing only values that differ from the field initialisers below.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using Renvaren.Controls;
using Renvaren.Drawing;
using TextImageRelation = System.Windows.Forms.TextImageRelation;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The images of an element per state, with the image list, transparent colour and the
	/// placement of the image relative to the text that they share.
	/// </summary>
	internal class UIStateIcons : IDisposable
	{
		// indexed by ElementState
		private UIIcon[] m_icons = new UIIcon[4];
		private ImageListEx m_imageList;
		private Color m_transparentColor = Color.Transparent;
		private int m_textImageSpacing;
		private TextImageRelation m_textImageRelation = TextImageRelation.ImageBeforeText;
		private Alignment m_imageAlignment = Alignment.MiddleCenter;
		/// <summary>
		/// Built lazily by DrawImage for the current transparent colour and cached; it must be
		/// dropped whenever that colour changes.
		/// </summary>
		private ImageAttributes m_imageAttributes;

		public UIStateIcons()
		{
		}

		/// <summary>
		/// Reads the Icons element written by <see cref="WriteXml"/>.
		/// </summary>
		public UIStateIcons(UIReader reader)
		{
			ReadXml(reader);
		}

		/// <summary>
		/// Detaches every icon's change handler so no further changes are reported, then frees the
		/// cached attributes. The image list reference is only released, not disposed.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < m_icons.Length; i++)
			{
				if (m_icons[i] != null)
				{
					m_icons[i].m_changed = null;
					m_icons[i] = null;
				}
			}
			if (m_imageAttributes != null)
			{
				m_imageAttributes.Dispose();
				m_imageAttributes = null;
			}
			m_imageList = null;
		}

		#region shared settings

		public ImageListEx ImageList
		{
			get { return m_imageList; }
			set { m_imageList = value; }
		}

		public Color ImageTransparentColor
		{
			get { return m_transparentColor; }
			set
			{
				if (m_transparentColor != value)
				{
					m_transparentColor = value;
					// Discarding the cache makes the next DrawImage build a new colour key for the
					// new colour.
					if (m_imageAttributes != null)
					{
						m_imageAttributes.Dispose();
						m_imageAttributes = null;
					}
				}
			}
		}

		public int TextImageSpacing
		{
			get { return m_textImageSpacing; }
			set { m_textImageSpacing = value; }
		}

		public TextImageRelation TextImageRelation
		{
			get { return m_textImageRelation; }
			set { m_textImageRelation = value; }
		}

		public Alignment ImageAlignment
		{
			get { return m_imageAlignment; }
			set { m_imageAlignment = value; }
		}

		#endregion

		#region per state

		/// <summary>
		/// Returns the icon of the state, creating it when needed; changes to it are reported to
		/// onChanged.
		/// </summary>
		public UIIcon GetValidStateIcon(ElementState state, EventHandler onChanged)
		{
			// The slot is found by casting the state to int, so the state's value must fall within
			// the four slots.
			UIIcon icon = m_icons[(int)state];
			if (icon == null)
				m_icons[(int)state] = icon = new UIIcon(this);
			// Only one handler is kept, and each call replaces the previous one, so changes go to
			// the most recent caller.
			icon.m_changed = onChanged;
			return icon;
		}

		/// <summary>
		/// The image of the state: its own image, else its built-in state icon.
		/// </summary>
		public Image GetStateImage(ElementState state)
		{
			UIIcon icon = m_icons[(int)state];
			if (icon == null)
				return null;
			// An icon with no image of its own shows the built-in picture for its StateIcon value.
			return icon.Image != null ? icon.Image : UIIcon.GetBuiltInIcon(icon.StateIcon);
		}

		public int GetImageIndex(ElementState state)
		{
			UIIcon icon = m_icons[(int)state];
			return icon == null ? -1 : icon.ImageIndex;
		}

		public StateIcon GetStateIcon(ElementState state)
		{
			UIIcon icon = m_icons[(int)state];
			return icon == null ? StateIcon.None : icon.StateIcon;
		}

		public bool ShouldSerializeImage(ElementState state)
		{
			UIIcon icon = m_icons[(int)state];
			return icon != null && icon.Image != null;
		}

		public void ResetImage(ElementState state)
		{
			UIIcon icon = m_icons[(int)state];
			if (icon != null)
				icon.Image = null;
		}

		public bool ShouldSerializeIcon(ElementState state)
		{
			UIIcon icon = m_icons[(int)state];
			return icon != null && !icon.IsEmpty;
		}

		/// <summary>
		/// Clears the icon of the state; onChanged is told about it.
		/// </summary>
		public void ResetIcon(ElementState state, EventHandler onChanged)
		{
			// A missing icon is not created here, so resetting a state that was never set does
			// nothing and raises nothing.
			UIIcon icon = m_icons[(int)state];
			if (icon != null)
			{
				// The handler is set before Reset so that the change Reset reports reaches this
				// caller.
				icon.m_changed = onChanged;
				icon.Reset();
			}
		}

		/// <summary>
		/// The image for the state; a state without its own image shows the normal one.
		/// </summary>
		public Image GetImageToDraw(ElementState state)
		{
			Image img = null;
			UIIcon icon = m_icons[(int)state];
			if (icon != null)
				img = icon.ImageToDraw;
			// For example, Pressed with nothing to draw falls back to the Normal icon's image.
			// Normal itself has no fallback and can return null.
			if (img == null && state != ElementState.Normal && (icon = m_icons[(int)ElementState.Normal]) != null)
				img = icon.ImageToDraw;
			return img;
		}

		#endregion

		/// <summary>
		/// Draws the image at x, y inside rect, leaving out the transparent colour.
		/// </summary>
		public void DrawImage(UIPaintEventArgs e, Image image, Rectangle rect, int x, int y)
		{
			if (image == null)
				return;
			// The image is placed at x, y at its own size and then clipped to rect. For a 32x32
			// image at (10,5) and rect (20,0,100,100), the visible part is (20,5,22,32).
			Rectangle dst = new Rectangle(x, y, image.Width, image.Height);
			Rectangle visible = Rectangle.Intersect(dst, rect);
			if (visible.IsEmpty)
				return;
			// Colour keying applies only when the transparent colour has a non-zero alpha. The
			// default Color.Transparent therefore draws the image unchanged.
			if (m_transparentColor.A != 0 && m_imageAttributes == null)
			{
				m_imageAttributes = new ImageAttributes();
				m_imageAttributes.SetColorKey(m_transparentColor, m_transparentColor);
			}
			// Converts the clipped area back into image coordinates. In the example above the
			// source area is (10,0,22,32), so the left 10 pixels are skipped.
			Rectangle src = new Rectangle(visible.X - x, visible.Y - y, visible.Width, visible.Height);
			if (m_transparentColor.A != 0)
				e.Graphics.DrawImage(image, visible, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, m_imageAttributes);
			else
				e.Graphics.DrawImage(image, visible, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel);
		}

		#region serialization

		/// <summary>
		/// Names are matched to icon slots by position, both when writing and when reading.
		/// </summary>
		private static readonly string[] m_stateNames = { "Normal", "Pressed", "Disabled", "Focused" };

		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement("Icons");
			if (m_imageList != null)
				writer.Write(m_imageList);
			if (m_transparentColor != Color.Transparent)
				writer.WriteAttributeString("TransparentColor", System.ComponentModel.TypeConverterEx.ColorToString(m_transparentColor));
			if (m_textImageSpacing != 0)
				writer.WriteAttributeString("TextImageSpacing", m_textImageSpacing.ToString());
			if (m_textImageRelation != TextImageRelation.ImageBeforeText)
				writer.WriteAttributeString("TextImageRelation", m_textImageRelation.ToString());
			if (m_imageAlignment != Alignment.MiddleCenter)
				writer.WriteAttributeString("ImageAlignment", m_imageAlignment.ToString());
			for (int i = 0; i < m_icons.Length; i++)
			{
				UIIcon icon = m_icons[i];
				// Null or empty icons are left out, so a state that was never set does not appear
				// in the XML.
				if (icon == null || icon.IsEmpty)
					continue;
				writer.WriteStartElement("Icon");
				writer.WriteAttributeString("State", m_stateNames[i]);
				if (icon.Image != null)
					writer.Write(icon.Image);
				if (icon.ImageIndex >= 0)
					writer.WriteAttributeString("ImageIndex", icon.ImageIndex.ToString());
				if (icon.StateIcon != StateIcon.None)
					writer.WriteAttributeString("StateIcon", icon.StateIcon.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private void ReadXml(UIReader reader)
		{
			// This is taken before moving onto the attributes, because once the reader is on an
			// attribute node IsEmptyElement no longer describes the element.
			bool empty = reader.IsEmptyElement;
			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name)
				{
					case "ImageList":
						m_imageList = reader.GetImageList(reader.Value, null) as ImageListEx;
						break;
					case "TransparentColor":
						m_transparentColor = reader.ToColor(reader.Value);
						break;
					case "TextImageSpacing":
						m_textImageSpacing = Convert.ToInt32(reader.Value);
						break;
					case "TextImageRelation":
						// Enum.Parse is case-sensitive here and throws on an unknown name, as
						// Convert.ToInt32 does on a non-number.
						m_textImageRelation = (TextImageRelation)Enum.Parse(typeof(TextImageRelation), reader.Value, false);
						break;
					case "ImageAlignment":
						m_imageAlignment = (Alignment)Enum.Parse(typeof(Alignment), reader.Value, false);
						break;
				}
			}
			if (empty)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Icon")
				{
					int state = Array.IndexOf(m_stateNames, reader.GetAttribute("State"));
					if (state < 0)
						continue;
					// Each Icon element gets a fresh icon, so a repeated State replaces the one
					// read before it.
					UIIcon icon = m_icons[state] = new UIIcon(this);
					bool iconEmpty = reader.IsEmptyElement;
					while (reader.MoveToNextAttribute())
					{
						switch (reader.Name)
						{
							case "Source":
								reader.RegisterImageLoad(icon, "Image", reader.Value);
								break;
							case "ImageIndex":
								icon.ImageIndex = Convert.ToInt32(reader.Value);
								break;
							case "StateIcon":
								icon.StateIcon = (StateIcon)Enum.Parse(typeof(StateIcon), reader.Value, false);
								break;
						}
					}
					if (!iconEmpty)
					{
						// Skips whatever content the Icon element has, up to the first end tag.
						while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
						{
						}
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		#endregion
	}
}
