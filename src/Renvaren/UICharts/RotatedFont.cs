/*
 * Draws chart text at any angle using a rotated GDI font built from a LOGFONT, kept alongside a
 * no-wrap, no-clip StringFormat. The constructor normalizes the angle, creates the font and caches
 * its cosine and sine. MeasureString and Bounding use those to turn the unrotated text size into
 * the extents of the rotated text's box, and Bounding also places that box in a rectangle by
 * alignment. Each instance owns its font and format, so it must be disposed.
 */
namespace Renvaren.UICharts 
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;

	internal class RotatedFont :IDisposable
	{
		#region fields

		#region public struct LOGFONT
		/// <summary>
		/// Sequential layout with Auto charset lets Font.FromLogFont read this as a Win32 LOGFONT,
		/// with the face name marshaled inline as a fixed 32-character buffer.
		/// </summary>
		[
		StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)
		]
		public struct LOGFONT
		{
			public int lfHeight; 
			public int lfWidth; 
			public int lfEscapement; 
			public int lfOrientation; 
			public int lfWeight; 
			public byte lfItalic; 
			public byte lfUnderline; 
			public byte lfStrikeOut; 
			public byte lfCharSet; 
			public byte lfOutPrecision; 
			public byte lfClipPrecision; 
			public byte lfQuality; 
			public byte lfPitchAndFamily; 
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
			public string lfFaceName; 
		}
		#endregion //struct LOGFONT

		#endregion //fields

		#region public members

		#region constructor & destructor

		public RotatedFont(Graphics g, Font font, int angleInDegrees)
		{				
			#region STEP 1: Represent all angles in between 0-360
			// Maps -90 to 270 and 450 to 90, so for inputs of -360 or more the quadrant checks
			// below see 0 to 359.
			angleInDegrees = (angleInDegrees + 360) % 360;
			#endregion //STEP 1: Represent all angles in between 0-360

			#region STEP 2: Create rotated font

			m_font	= CreateRotatedCopy(g, font, angleInDegrees);
			// The angle is kept only when a font came back; otherwise m_angleInDegrees stays 0 and
			// the cosine and sine describe unrotated text.
			if (m_font != null)
				m_angleInDegrees = angleInDegrees;

			#endregion //STEP 2: Create rotated font

			#region STEP 3: Create string format
			m_strFormat	= new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
			#endregion //STEP 3: Create string format

			#region STEP 4: Allocate & cache member data
			// Uses the stored angle, not the parameter; at 90 degrees this gives cos near 0 and
			// sin 1.
			double rad		= m_angleInDegrees / 180.0 * Math.PI;

			m_cos			= Math.Cos(rad);
			m_sin			= Math.Sin(rad);
			#endregion //STEP 4: Allocate & cache member data
		}

		public void Dispose()
		{
			if (m_font!=null) m_font.Dispose();
			if (m_strFormat!=null) m_strFormat.Dispose();

		}
		#endregion

		#region public properties
		public Font Font
		{
			get { return m_font; }
		}

		public int	Angle
		{
			get { return m_angleInDegrees; }
		}

		public bool	IsHorizontal
		{
			// True for 0-44, 135-224 and 315-359, text running left-right or upside down; 45-134
			// and 225-314 count as vertical.
			get
			{
				if (   (m_angleInDegrees < 45)
					|| (m_angleInDegrees >= 315))
					return true;
				if (   (m_angleInDegrees >= 135)
					&& (m_angleInDegrees < 225)) 
					return true;					

				return false;
			}
		}
		#endregion //public properties

		#region public methods
		public Size MeasureString(Graphics g, string txt)
		{
			SizeF		sf	= g.MeasureString(txt, m_font);

			double		w	= sf.Width;
			double		h	= sf.Height;

			int xCorr1;
			int yCorr1;
			int xCorr2;
			int yCorr2;

			// Projects height and width onto the axes; adding 0.999 before the int cast rounds
			// positive values up. At 0 degrees with a 50.2 x 12.0 measure, xCorr1 is 12, yCorr1 is
			// 51 and the sine terms are 0, so the first branch returns 51 x 12; at 90 degrees the
			// same text gives 12 x 51.
			xCorr1			= (int)(h * m_cos + 0.999);
			yCorr1			= (int)(w * m_cos + 0.999);

			xCorr2			= (int)(h * m_sin + 0.999);
			yCorr2			= (int)(w * m_sin + 0.999);

			#region covert to int
			// In later quadrants some cos or sin terms are negative, so each branch flips signs to
			// add them as positive extents of the axis-aligned box around the rotated text.
			if (m_angleInDegrees <= 90)
				return new Size(	xCorr2 + yCorr1	, xCorr1 + yCorr2);
			if (m_angleInDegrees <= 180)
				return new Size(	xCorr2 - yCorr1	, -xCorr1 + yCorr2);
			if (m_angleInDegrees <= 270)
				return new Size(	-xCorr2 - yCorr1, -xCorr1 - yCorr2);

			return new Size(	-xCorr2 + yCorr1, xCorr1 - yCorr2);
			#endregion			
		}

		public void Draw(Graphics g, string str, Brush b, int cX, int cY)
		{
			g.DrawString(	str, m_font, b, cX, cY, m_strFormat);
		}

		public Rectangle Bounding(Graphics g, string txt, Rectangle r, StringAlignment align, StringAlignment lineAlign)
		{
			SizeF	sf	= g.MeasureString(txt, m_font);
			double	w	= sf.Width;
			double	h	= sf.Height;

			// cX1, cY1 is the offset from the drawing origin to the top-left of the rotated text's
			// box; xC2, yC2 is that box's width and height.
			int		cX1 = 0;
			int		cY1 = 0;

			// corners
			int		xC2;
			int		yC2;

			#region calculate corners of bounding box
			int xCorr1	= (int)(h * m_cos + 0.999);
			int yCorr1	= (int)(w * m_cos + 0.999);

			int xCorr2	= (int)(h * m_sin + 0.999);
			int yCorr2	= (int)(w * m_sin + 0.999);

			// start point
			if (m_angleInDegrees <= 90)	
			{
				// From 0 to 90 degrees the text rises from its origin, so the box top lies w*sin
				// above it.
				cY1			= -yCorr2;

				xC2			= yCorr1 + xCorr2;
				yC2			= xCorr1 + yCorr2;
			}
			else if (m_angleInDegrees <= 180)
			{
				cX1			= yCorr1;
				cY1			= xCorr1 - yCorr2;

				xC2			= xCorr2 - yCorr1;
				yC2			= yCorr2 - xCorr1;
			}
			else if (m_angleInDegrees <= 270)	
			{
				cX1			= yCorr1 + xCorr2;
				cY1			= xCorr1;

				xC2			= -yCorr1 - xCorr2;
				yC2			= -xCorr1 - yCorr2;
			}
			else
			{
				cX1			= xCorr2;

				xC2			= yCorr1 - xCorr2;
				yC2			= xCorr1 - yCorr2;
			}
			#endregion
			
			//==================================================================
			// New X, Y coordinates.
			int newX;
			int newY;

			// HORIZONTAL
			if (   (m_angleInDegrees < 45)
				|| (m_angleInDegrees >= 315))
			{
				// Subtracting cX1 turns the wanted box edge into the origin to draw from.
				// Centering uses integer division: with r.X 10, r.Width 100, cX1 0 and xC2 51,
				// newX is 10 + 49/2 = 34.
				if (align == StringAlignment.Near)
				{
					newX	= r.X  - cX1;
				}
				else if (align == StringAlignment.Center)
				{
					newX	= r.X - cX1 + ((r.Width - xC2) / 2);
				}
				else 
				{
					newX	= (r.X + r.Width)  - cX1 - xC2;
				}
				if (lineAlign== StringAlignment.Near)
				{
					newY	= r.Y  - cY1;
				}
				else if (lineAlign== StringAlignment.Center)
				{
					newY	= r.Y - cY1 + (r.Height - yC2) / 2;
				}
				else
				{
					newY	= (r.Y + r.Height)  - cY1 - yC2;
				}
			}
			else if (m_angleInDegrees < 135)
			{
				// For steep angles the text runs vertically, so align, the along-text alignment,
				// moves Y and lineAlign moves X.
				if (align == StringAlignment.Near)
				{
					newY	= r.Y-cY1;
				}
				else if (align== StringAlignment.Center)
				{
					newY	= r.Y - cY1 + (r.Height - yC2) / 2;
				}
				else
				{
					newY	= r.Y + r.Height - cY1 - yC2;
				}
				if (lineAlign== StringAlignment.Near)
				{
					newX	= r.X  - cX1;
				}
				else if (lineAlign== StringAlignment.Center)
				{
					newX	= r.X - cX1 + (r.Width - xC2) / 2;
				}
				else
				{
					newX	= (r.X + r.Width)  - cX1 - xC2;
				}
			}
			else if (m_angleInDegrees < 225)
			{
				// Near 180 degrees the text reads right to left, so Far puts the box at the left
				// and top edges and Near at the right and bottom.
				if (align == StringAlignment.Far)
				{
					newX	= r.X  - cX1;
				}
				else if (align== StringAlignment.Center)
				{
					newX	= r.X - cX1 + (r.Width - xC2) / 2;
				}
				else
				{
					newX	= (r.X + r.Width)  - cX1 - xC2;
				}
				if (lineAlign== StringAlignment.Far)
				{
					newY	= r.Y  - cY1;
				}
				else if (lineAlign== StringAlignment.Center)
				{
					newY	= r.Y - cY1 + (r.Height - yC2) / 2;
				}
				else
				{
					newY	= (r.Y + r.Height) - cY1 - yC2;
				}
			}
			else 
			{
				if (align == StringAlignment.Near)
				{
					newY	= r.Y  - cY1;
				}
				else if (align== StringAlignment.Center)
				{
					newY	= r.Y - cY1 + (r.Height - yC2) / 2;
				}
				else
				{
					newY	= (r.Y + r.Height)  - cY1 - yC2;
				}
				if (lineAlign== StringAlignment.Near)
				{
					newX	= r.X  - cX1;
				}
				else if (lineAlign== StringAlignment.Center)
				{
					newX	= r.X - cX1 + (r.Width - xC2) / 2;
				}
				else
				{
					newX	= (r.X + r.Width)  - cX1 - xC2;
				}
			}
			// The location is the origin to pass to DrawString, not the box corner; the size is
			// the box extent from the quadrant branch.
			return new Rectangle(newX,newY,xC2, yC2);
		}


		public void Draw(Graphics g, string txt, Brush b, Rectangle r, StringAlignment align, StringAlignment lineAlign)
		{
			// NoWrap and NoClip in m_strFormat stop DrawString from wrapping or clipping the
			// rotated text to this rectangle.
			g.DrawString(	txt, m_font, b, Bounding(g, txt, r, align,lineAlign),m_strFormat);	
		}
		public void Draw(Graphics g, string txt, Brush b, Rectangle r)
		{
			// Both alignments Near, which puts the box at r's top-left only for angles 0-44 and
			// 315-359.
			g.DrawString(	txt, m_font, b, Bounding(g, txt, r, StringAlignment.Near,StringAlignment.Near),m_strFormat);	
		}
	
		#endregion public methods

		#region private methods

		private Font CreateRotatedCopy(Graphics g, Font font, int angleInDegrees)
		{
			// A clone gives this instance its own font to dispose, leaving the caller's font
			// untouched.
			if (angleInDegrees==0) return font.Clone() as Font;

			// Rotation angle is in tenths of degrees
			int	angle	=	(angleInDegrees % 360) * 10;			

			FontStyle style = font.Style;
			LOGFONT lf		= new LOGFONT();

			lf.lfHeight = font.Height;
			// Escapement and orientation both take the angle in tenths, so 90 degrees becomes 900.
			lf.lfEscapement = angle;
			lf.lfOrientation = angle;
			lf.lfFaceName = font.Name;

			lf.lfCharSet			= 1;
			lf.lfOutPrecision		= 0;
			lf.lfClipPrecision		= 0 ;
			lf.lfQuality			= 5;
			lf.lfPitchAndFamily		= 0;

			// Each style flag becomes a 0 or 1 byte, and bold selects weight 700 instead of 400.
			lf.lfItalic				= (byte)((style & FontStyle.Italic) != 0 ? 1: 0);
			lf.lfStrikeOut			= (byte)((style & FontStyle.Strikeout) != 0 ? 1: 0);
			lf.lfUnderline			= (byte)((style & FontStyle.Underline) != 0 ? 1: 0);

			lf.lfWeight				= (style & FontStyle.Bold) == 0 ? 400 : 700; 

			return Font.FromLogFont(lf);
		}
		#endregion //private methods

		#region fields

		Font			m_font=null;

		// Created in constructor
		StringFormat	m_strFormat;
		/// <summary>
		/// Cosine and sine of the stored angle, computed once and shared by MeasureString and
		/// Bounding.
		/// </summary>
		double			m_cos;
		double			m_sin;
		int				m_angleInDegrees;
		#endregion

		#region only for test method
		// test method
		internal static void TestDraw(Graphics g, string txt, Font font, Brush b, Rectangle rect, StringAlignment a, StringAlignment line)
		{
			// Draws the text at eight angles, 0 to 315 in 45-degree steps, disposing each font
			// before the next.
			for (int i=0; i<360; i+=45)
			{
				// Rotated class
				using (RotatedFont	rp = new RotatedFont(g, font, i))
				{
					rp.Draw(g, txt, b, rect, a, line);
				}
			}

		}
		// test method
		internal static void TestDraw(Graphics g, Font font, Brush b, Rectangle rect)
		{
			
			int cX	= rect.Left + rect.Width/2;
			int cY	= rect.Top + rect.Height/2;

			// Marks the rectangle's centre with a 6 x 6 square, then runs all nine combinations of
			// align and lineAlign.
			g.FillRectangle(new SolidBrush(Color.Coral), new Rectangle(cX-3, cY-3, 6, 6)); 
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Near,StringAlignment.Near);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Center,StringAlignment.Near);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Far,StringAlignment.Near);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Near,StringAlignment.Center);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Center,StringAlignment.Center);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Far,StringAlignment.Center);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Near,StringAlignment.Far);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Center,StringAlignment.Far);
			TestDraw(g, "-----------",font, b, rect, StringAlignment.Far,StringAlignment.Far);
		}
		#endregion
		#endregion
	}
}
