// Stand-in for the outside library Renvaren.Controls (class ImageListEx), written from its callers in src/.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Renvaren.Drawing;

namespace Renvaren.Controls
{
	/// <summary>
	/// A list of images handed out at one common ImageSize. The size is given for the DPI in
	/// AutoScaleDimensions and scaled to the screen DPI when initialisation ends.
	/// </summary>
	public class ImageListEx : Component, ISupportInitialize
	{
		/// <summary>
		/// The images of an ImageListEx; the indexer returns them at the list's ImageSize.
		/// </summary>
		public class ImageCollection
		{
			private readonly ImageListEx m_owner;
			private readonly List<Image> m_images = new List<Image>();
			private readonly Dictionary<int, Image> m_sized = new Dictionary<int, Image>();

			internal ImageCollection(ImageListEx owner)
			{
				m_owner = owner;
			}

			public int Count
			{
				get { return m_images.Count; }
			}

			/// <summary>
			/// The image at index, scaled to ImageSize when its own size differs.
			/// </summary>
			public Image this[int index]
			{
				get
				{
					Image img = m_images[index];
					Size size = m_owner.ImageSize;
					if (img.Size == size || size.Width <= 0 || size.Height <= 0)
						return img;
					Image sized;
					if (!m_sized.TryGetValue(index, out sized))
					{
						Bitmap bmp = new Bitmap(size.Width, size.Height);
						using (Graphics g = Graphics.FromImage(bmp))
						{
							g.InterpolationMode = InterpolationMode.HighQualityBicubic;
							g.DrawImage(img, new Rectangle(0, 0, size.Width, size.Height));
						}
						sized = bmp;
						m_sized[index] = sized;
					}
					return sized;
				}
			}

			public void Add(Image image)
			{
				m_images.Add(image);
			}

			/// <summary>
			/// Drops the copies made at the old ImageSize.
			/// </summary>
			internal void ClearSized()
			{
				foreach (Image img in m_sized.Values)
					img.Dispose();
				m_sized.Clear();
			}
		}

		private Size m_imageSize = new Size(16, 16);
		private SizeF m_autoScaleDimensions;
		private readonly ImageCollection m_images;
		private bool m_initializing;

		public ImageListEx()
		{
			m_images = new ImageCollection(this);
		}

		public ImageCollection Images
		{
			get { return m_images; }
		}

		/// <summary>
		/// Size of the images handed out.
		/// </summary>
		public Size ImageSize
		{
			get { return m_imageSize; }
			set
			{
				if (m_imageSize != value)
				{
					m_imageSize = value;
					m_images.ClearSized();
				}
			}
		}

		/// <summary>
		/// The DPI ImageSize was given for; empty for no scaling.
		/// </summary>
		public SizeF AutoScaleDimensions
		{
			get { return m_autoScaleDimensions; }
			set
			{
				m_autoScaleDimensions = value;
				if (!m_initializing)
					ScaleToScreen();
			}
		}

		public void BeginInit()
		{
			m_initializing = true;
		}

		public void EndInit()
		{
			m_initializing = false;
			ScaleToScreen();
		}

		/// <summary>
		/// Scales ImageSize from AutoScaleDimensions to the screen DPI, once.
		/// </summary>
		private void ScaleToScreen()
		{
			if (m_autoScaleDimensions.Width <= 0 || m_autoScaleDimensions.Height <= 0)
				return;
			Size dpi = GraphicsEx.CurrentDpi;
			if (dpi.Width != m_autoScaleDimensions.Width || dpi.Height != m_autoScaleDimensions.Height)
			{
				ImageSize = new Size((int)Math.Round(m_imageSize.Width * dpi.Width / m_autoScaleDimensions.Width),
					(int)Math.Round(m_imageSize.Height * dpi.Height / m_autoScaleDimensions.Height));
			}
			m_autoScaleDimensions = new SizeF(dpi.Width, dpi.Height);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_images.ClearSized();
			base.Dispose(disposing);
		}
	}
}
