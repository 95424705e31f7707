using System;
using System.Drawing;
using System.Xml;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The image part of a brush: the image, its layout and its drawing properties.
	/// </summary>
	internal class UIImageBrush
	{
		internal Image m_image;
		internal ImageLayout m_imageLyout = ImageLayout.Tile;
		internal ImageBrushProperties m_imageBrushProperties;

		public UIImageBrush()
		{
		}

		/// <summary>
		/// The image; public so the reader can assign an image whose data comes later in the stream.
		/// </summary>
		public Image Image
		{
			get { return m_image; }
			set { m_image = value; }
		}

		/// <summary>
		/// True when the image covers the whole area with opaque pixels, so nothing behind it shows.
		/// </summary>
		internal bool HasSolidFill
		{
			get
			{
				if (m_image == null || m_imageBrushProperties.TransparentColor.A != 0)
					return false;
				if (m_imageLyout != ImageLayout.Tile && m_imageLyout != ImageLayout.Stretch && m_imageLyout != ImageLayout.Fill)
					return false;
				return !Image.IsAlphaPixelFormat(m_image.PixelFormat);
			}
		}

		/// <summary>
		/// Sets the image, disposing the old one when the brush owns it; returns true on change.
		/// </summary>
		internal bool SetImage(Image image, ref BrushFlags flags)
		{
			if (m_image == image)
				return false;
			FreeImage(flags);
			m_image = image;
			// An image given from outside is not created by the brush.
			flags &= ~BrushFlags.ImageCreated;
			if (image != null)
				flags |= BrushFlags.HasImage;
			else
				flags &= ~BrushFlags.HasImage;
			return true;
		}

		private void FreeImage(BrushFlags flags)
		{
			if (m_image != null && (flags & BrushFlags.ImageShared) == 0)
				m_image.Dispose();
			m_image = null;
		}

		/// <summary>
		/// Removes the image; returns true when there was one.
		/// </summary>
		internal bool ResetImage(ref BrushFlags flags)
		{
			bool changed = m_image != null;
			FreeImage(flags);
			flags &= ~(BrushFlags.HasImage | BrushFlags.ImageCreated);
			return changed;
		}

		/// <summary>
		/// Removes the image, layout and properties; returns true when something visible changed.
		/// </summary>
		internal bool ResetAll(ref BrushFlags flags)
		{
			bool changed = ResetImage(ref flags);
			m_imageLyout = ImageLayout.Tile;
			m_imageBrushProperties = ImageBrushProperties.Empty;
			return changed;
		}

		/// <summary>
		/// Takes the source's values; the image is shared, so this brush never disposes it.
		/// </summary>
		internal void Copy(UIImageBrush src, ref BrushFlags flags)
		{
			if (m_image != src.m_image)
				FreeImage(flags);
			m_image = src.m_image;
			m_imageLyout = src.m_imageLyout;
			m_imageBrushProperties = src.m_imageBrushProperties;
			flags |= BrushFlags.ImageShared;
			flags &= ~BrushFlags.ImageCreated;
			if (m_image != null)
				flags |= BrushFlags.HasImage;
		}

		public override bool Equals(object obj)
		{
			UIImageBrush b = obj as UIImageBrush;
			if (b == null)
				return m_image == null;
			return b.m_image == m_image && b.m_imageLyout == m_imageLyout && b.m_imageBrushProperties.Equals(m_imageBrushProperties);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Writes the Image element. An image the brush created itself is not written, only its layout.
		/// </summary>
		internal void WriteImage(UIWriter writer, bool imageCreated)
		{
			writer.WriteStartElement("Image");
			if (!imageCreated && m_image != null)
				writer.Write(m_image);
			if (m_imageLyout != ImageLayout.Tile)
				writer.WriteAttributeString("Layout", m_imageLyout.ToString());
			ImageBrushProperties p = m_imageBrushProperties;
			if (!p.RepeatBlockCenter.IsEmpty || !p.RepeatBlockSize.IsEmpty)
			{
				writer.WriteAttributeString("RepeatBlock", string.Format("{0},{1},{2},{3}", p.RepeatBlockCenter.X, p.RepeatBlockCenter.Y, p.RepeatBlockSize.Width, p.RepeatBlockSize.Height));
			}
			if (p.TransparentColor.A != 0)
				writer.WriteAttributeString("TransparentColor", System.ComponentModel.TypeConverterEx.ColorToString(p.TransparentColor));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the Image element written by WriteImage; the image itself is assigned when the
		/// reader reaches the image data.
		/// </summary>
		internal static UIImageBrush Create(UIReader reader)
		{
			UIImageBrush b = new UIImageBrush();
			bool empty = reader.IsEmptyElement;
			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name)
				{
					case "Source":
						reader.RegisterImageLoad(b, "Image", reader.Value);
						break;
					case "Layout":
						b.m_imageLyout = (ImageLayout)Enum.Parse(typeof(ImageLayout), reader.Value, false);
						break;
					case "RepeatBlock":
						string[] v = reader.Value.Split(',');
						if (v.Length == 4)
							b.m_imageBrushProperties = new ImageBrushProperties(Convert.ToInt32(v[0]), Convert.ToInt32(v[1]), Convert.ToInt32(v[2]), Convert.ToInt32(v[3]));
						break;
					case "TransparentColor":
						b.m_imageBrushProperties.TransparentColor = reader.ToColor(reader.Value);
						break;
				}
			}
			if (!empty)
			{
				int depth = reader.Depth;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Depth <= depth)
						break;
				}
			}
			return b;
		}
	}
}
