using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The image shown in one element state: an own image, an index into the owner's image list, or
	/// a built-in state icon, in that order.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIIcon
	{
		private Image m_image;
		private int m_imageIndex = -1;
		private StateIcon m_stateIcon = StateIcon.None;
		internal UIStateIcons m_owner;
		internal EventHandler m_changed;

		private static Bitmap[] m_builtIn = new Bitmap[2];

		internal UIIcon(UIStateIcons owner)
		{
			m_owner = owner;
		}

		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		[DefaultValue(null)]
		public Image Image
		{
			get { return m_image; }
			set
			{
				if (m_image != value)
				{
					m_image = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the index of the image in the owner's image list; -1 means none.
		/// </summary>
		[DefaultValue(-1)]
		public int ImageIndex
		{
			get { return m_imageIndex; }
			set
			{
				if (m_imageIndex != value)
				{
					m_imageIndex = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the built-in icon.
		/// </summary>
		[DefaultValue(StateIcon.None)]
		public StateIcon StateIcon
		{
			get { return m_stateIcon; }
			set
			{
				if (m_stateIcon != value)
				{
					m_stateIcon = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Gets whether nothing is set.
		/// </summary>
		[Browsable(false)]
		public bool IsEmpty
		{
			get { return m_image == null && m_imageIndex < 0 && m_stateIcon == StateIcon.None; }
		}

		/// <summary>
		/// The image to draw: the own image, else the image list entry, else the built-in icon.
		/// </summary>
		internal Image ImageToDraw
		{
			get
			{
				if (m_image != null)
					return m_image;
				if (m_imageIndex >= 0 && m_owner != null && m_owner.ImageList != null && m_imageIndex < m_owner.ImageList.Images.Count)
					return m_owner.ImageList.Images[m_imageIndex];
				if (m_stateIcon != StateIcon.None)
					return GetBuiltInIcon(m_stateIcon);
				return null;
			}
		}

		internal void Reset()
		{
			if (!IsEmpty)
			{
				m_image = null;
				m_imageIndex = -1;
				m_stateIcon = StateIcon.None;
				OnChanged();
			}
		}

		private void OnChanged()
		{
			if (m_changed != null)
				m_changed(this, EventArgs.Empty);
		}

		public override string ToString()
		{
			if (m_image != null)
				return m_image.GetType().Name;
			if (m_stateIcon != StateIcon.None)
				return m_stateIcon.ToString();
			return m_imageIndex >= 0 ? m_imageIndex.ToString() : string.Empty;
		}

		/// <summary>
		/// The built-in icons are drawn once at the screen scale and shared.
		/// </summary>
		internal static Bitmap GetBuiltInIcon(StateIcon icon)
		{
			int i = (int)icon;
			if (i <= 0 || i >= m_builtIn.Length)
				return null;
			if (m_builtIn[i] == null)
			{
				int size = Constants.DPIScaleX(16);
				Bitmap bmp = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.Transparent);
					g.SmoothingMode = SmoothingMode.AntiAlias;
					switch (icon)
					{
						case StateIcon.Delete:
							using (SolidBrush b = new SolidBrush(Color.FromArgb(160, 160, 160)))
								g.FillEllipse(b, 0, 0, size - 1, size - 1);
							using (Pen p = new Pen(Color.White, Math.Max(1.5f, size / 8f)))
							{
								float a = size * 0.3f, c = size * 0.7f - 1;
								g.DrawLine(p, a, a, c, c);
								g.DrawLine(p, a, c, c, a);
							}
							break;
					}
				}
				m_builtIn[i] = bmp;
			}
			return m_builtIn[i];
		}
	}
}
