// Stand-in for the outside library Renvaren.Drawing (class GradientColor), written from its callers in src/.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Renvaren.Drawing
{
	/// <summary>
	/// A linear gradient of a start colour, up to two middle colours (at percent offsets) and an end
	/// colour; or a single "vista" colour, drawn as a glassy two-part gradient made from that colour.
	/// </summary>
	public class GradientColor
	{
		private Color m_startColor = Color.Transparent;
		private Color m_middleColor1 = Color.Transparent;
		private Color m_middleColor2 = Color.Transparent;
		private Color m_endColor = Color.Transparent;
		private Color m_vistaColor = Color.Transparent;
		private int m_middleColor1Offset = 50;
		private int m_middleColor2Offset = 50;
		private FillDirection m_fillDirection;

		/// <summary>
		/// Raised when a colour, an offset or the direction changes.
		/// </summary>
		public event EventHandler PropertyChanged;

		public GradientColor(FillDirection fillDirection)
		{
			m_fillDirection = fillDirection;
		}

		public GradientColor(GradientColor src)
		{
			m_startColor = src.m_startColor;
			m_middleColor1 = src.m_middleColor1;
			m_middleColor2 = src.m_middleColor2;
			m_endColor = src.m_endColor;
			m_vistaColor = src.m_vistaColor;
			m_middleColor1Offset = src.m_middleColor1Offset;
			m_middleColor2Offset = src.m_middleColor2Offset;
			m_fillDirection = src.m_fillDirection;
		}

		/// <summary>
		/// A vista gradient made from one colour.
		/// </summary>
		public GradientColor(Color vistaColor, FillDirection fillDirection)
		{
			m_vistaColor = vistaColor;
			m_fillDirection = fillDirection;
		}

		public GradientColor(Color startColor, Color endColor, FillDirection fillDirection)
		{
			m_startColor = startColor;
			m_endColor = endColor;
			m_fillDirection = fillDirection;
		}

		public GradientColor(Color startColor, Color middleColor1, Color middleColor2, Color endColor, FillDirection fillDirection)
			: this(startColor, middleColor1, middleColor2, endColor, 50, 50, fillDirection)
		{
		}

		public GradientColor(Color startColor, Color middleColor1, Color middleColor2, Color endColor,
			int middleColor1Offset, int middleColor2Offset, FillDirection fillDirection)
		{
			m_startColor = startColor;
			m_middleColor1 = middleColor1;
			m_middleColor2 = middleColor2;
			m_endColor = endColor;
			m_middleColor1Offset = middleColor1Offset;
			m_middleColor2Offset = middleColor2Offset;
			m_fillDirection = fillDirection;
		}

		public Color StartColor
		{
			get { return m_startColor; }
			set { m_startColor = value; OnPropertyChanged(); }
		}

		public Color MiddleColor1
		{
			get { return m_middleColor1; }
			set { m_middleColor1 = value; OnPropertyChanged(); }
		}

		public Color MiddleColor2
		{
			get { return m_middleColor2; }
			set { m_middleColor2 = value; OnPropertyChanged(); }
		}

		public Color EndColor
		{
			get { return m_endColor; }
			set { m_endColor = value; OnPropertyChanged(); }
		}

		public Color VistaColor
		{
			get { return m_vistaColor; }
		}

		/// <summary>
		/// Position of MiddleColor1, in percent of the gradient length.
		/// </summary>
		public int MiddleColor1Offset
		{
			get { return m_middleColor1Offset; }
			set { m_middleColor1Offset = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// Position of MiddleColor2, in percent of the gradient length.
		/// </summary>
		public int MiddleColor2Offset
		{
			get { return m_middleColor2Offset; }
			set { m_middleColor2Offset = value; OnPropertyChanged(); }
		}

		public FillDirection FillDirection
		{
			get { return m_fillDirection; }
			set { m_fillDirection = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// True when any of the colours is visible.
		/// </summary>
		public bool CanDraw
		{
			get
			{
				return m_vistaColor.A != 0 || m_startColor.A != 0 || m_middleColor1.A != 0 ||
					m_middleColor2.A != 0 || m_endColor.A != 0;
			}
		}

		/// <summary>
		/// Makes all colours transparent and the offsets 50, so nothing is drawn.
		/// </summary>
		public void Reset()
		{
			m_startColor = m_middleColor1 = m_middleColor2 = m_endColor = m_vistaColor = Color.Transparent;
			m_middleColor1Offset = m_middleColor2Offset = 50;
			OnPropertyChanged();
		}

		/// <summary>
		/// Fills rect with the gradient.
		/// </summary>
		public void Draw(Graphics g, Rectangle rect)
		{
			if (rect.Width <= 0 || rect.Height <= 0 || !CanDraw)
				return;
			using (LinearGradientBrush brush = new LinearGradientBrush(rect, Color.Black, Color.Black, Angle))
			{
				ColorBlend blend = new ColorBlend();
				if (m_vistaColor.A != 0)
				{
					// Light upper half, the colour itself from the middle, a bit lighter at the end.
					Color light = Blend(m_vistaColor, Color.White, 0.55f);
					Color mid = Blend(m_vistaColor, Color.White, 0.25f);
					blend.Colors = new Color[] { light, mid, m_vistaColor, Blend(m_vistaColor, Color.White, 0.15f) };
					blend.Positions = new float[] { 0f, 0.5f, 0.501f, 1f };
				}
				else if (m_middleColor1.A != 0 || m_middleColor2.A != 0)
				{
					float p1 = Clamp(m_middleColor1Offset / 100f);
					float p2 = Math.Max(p1, Clamp(m_middleColor2Offset / 100f));
					blend.Colors = new Color[] { m_startColor, m_middleColor1, m_middleColor2, m_endColor };
					blend.Positions = new float[] { 0f, p1, p2, 1f };
				}
				else
				{
					blend.Colors = new Color[] { m_startColor, m_endColor };
					blend.Positions = new float[] { 0f, 1f };
				}
				brush.InterpolationColors = blend;
				// The rectangle is filled exactly; without this the brush tiles a 1 pixel seam.
				brush.WrapMode = WrapMode.TileFlipXY;
				g.FillRectangle(brush, rect);
			}
		}

		public override bool Equals(object obj)
		{
			GradientColor g = obj as GradientColor;
			if (g == null)
				return false;
			return m_startColor == g.m_startColor && m_middleColor1 == g.m_middleColor1 &&
				m_middleColor2 == g.m_middleColor2 && m_endColor == g.m_endColor &&
				m_vistaColor == g.m_vistaColor && m_middleColor1Offset == g.m_middleColor1Offset &&
				m_middleColor2Offset == g.m_middleColor2Offset && m_fillDirection == g.m_fillDirection;
		}

		public override int GetHashCode()
		{
			return m_startColor.ToArgb() ^ (m_endColor.ToArgb() * 31) ^ m_vistaColor.ToArgb() ^ (int)m_fillDirection;
		}

		private float Angle
		{
			get
			{
				switch (m_fillDirection)
				{
					case FillDirection.TopToBottom:
						return 90f;
					case FillDirection.LeftBottom:
						return -45f;
					default:
						return 0f;
				}
			}
		}

		private void OnPropertyChanged()
		{
			if (PropertyChanged != null)
				PropertyChanged(this, EventArgs.Empty);
		}

		private static float Clamp(float v)
		{
			return v < 0f ? 0f : (v > 1f ? 1f : v);
		}

		private static Color Blend(Color c, Color with, float amount)
		{
			return Color.FromArgb(c.A,
				(int)(c.R + (with.R - c.R) * amount),
				(int)(c.G + (with.G - c.G) * amount),
				(int)(c.B + (with.B - c.B) * amount));
		}
	}
}
