using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a radio button: a check box drawn as a round button that a click checks but
	/// never clears.
	/// </summary>
	public class UIRadioButton : UICheckBox
	{
		private Bitmap m_checkedImage;
		private Bitmap m_uncheckedImage;
		private static Pen m_circlePen;

		/// <summary>
		/// Get or set bitmap describing checked button state; null draws the button by hand.
		/// </summary>
		[Category("Appearance - State Images")]
		[Description("Get or set bitmap describing checked button state.")]
		[DefaultValue(null)]
		public Bitmap CheckedButtonImage
		{
			get { return m_checkedImage; }
			set
			{
				if (m_checkedImage != value)
				{
					m_checkedImage = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Get or set bitmap describing unchecked button state; null draws the button by hand.
		/// </summary>
		[Category("Appearance - State Images")]
		[Description("Get or set bitmap describing unchecked button state.")]
		[DefaultValue(null)]
		public Bitmap UncheckedButtonImage
		{
			get { return m_uncheckedImage; }
			set
			{
				if (m_uncheckedImage != value)
				{
					m_uncheckedImage = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// A click checks the button; a checked radio button stays checked.
		/// </summary>
		protected override bool PerformCheck()
		{
			if (!Checked)
				Checked = true;
			return IsPressed;
		}

		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			Rectangle r = rect;
			bool isChecked = Checked;
			Bitmap bmp = isChecked ? m_checkedImage : m_uncheckedImage;
			Size sz = bmp != null ? bmp.Size : new Size(Constants.DPIScaleX(15), Constants.DPIScaleX(15));
			// The button is placed by CheckAlign and the text gets the space left over.
			Point pos = AlignmentToLocation(m_boxAlignment, rect, sz, ref r);
			if (bmp != null)
				ImageBrushProperties.DrawImage(e, bmp, pos);
			else
				DrawRadioButton(e.Graphics, pos, sz, isChecked, Enabled);
			OnDrawImageAndText(e, r, DisplayText, ImageToDraw);
		}

		/// <summary>
		/// Draws a radio button in device independent way: a circle, with a dot when checked.
		/// </summary>
		public static void DrawRadioButton(Graphics g, Point pos, Size sz, bool isChecked, bool bEnabled)
		{
			if (m_circlePen == null)
				m_circlePen = new Pen(Color.Black);
			Color color = bEnabled ? Color.Black : SystemColors.GrayText;
			m_circlePen.Color = color;
			m_circlePen.Width = g.DpiX / 96f;
			int w = (int)m_circlePen.Width;

			SmoothingMode mode = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.DrawEllipse(m_circlePen, pos.X, pos.Y, sz.Width - w, sz.Height - w);
			if (isChecked)
			{
				// The dot takes the middle half of the circle.
				int dx = sz.Width / 4;
				int dy = sz.Height / 4;
				using (SolidBrush brush = new SolidBrush(color))
					g.FillEllipse(brush, pos.X + dx, pos.Y + dy, sz.Width - 2 * dx - w, sz.Height - 2 * dy - w);
			}
			g.SmoothingMode = mode;
		}
	}
}
