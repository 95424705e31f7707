/*
 * Renders and caches a grayscale roller bitmap: rows are mirrored top to bottom and shaded along a
 * circle with darker side bands. When the style has glass, a glass image is laid over the middle
 * rows. RollerBmp renders on first access, using CalculareRollerR2 and ApplyGlass24. Dispose
 * releases the bitmap, so the next access renders it again.
 */
using System;
using System.Drawing;
using Renvaren.UIElements;
using Renvaren.UIElements.Resources;
using Renvaren.Drawing;

namespace Renvaren.UIElements.Themes
{
	internal class RollerBkgnd : UIRollerStyle
	{
		private int Height;
		private Bitmap m_rollerBmp;

		public RollerBkgnd(int h, UIRollerStyle style) : base(style)
		{
			// A non-positive h selects the style's default height, DPI-scaled.
			this.Height = h <= 0 ? Constants.DPIScaleY(style.DefaultHeight) : h;
		}

		/// <summary>
		/// Dispose will dispose the given bitmap, and its height becomes the roller height.
		/// </summary>
		public RollerBkgnd(Bitmap rollerBkgnd)	: base((Byte)0, (Byte)239)
		{
			this.m_rollerBmp = rollerBkgnd;
			this.Height = rollerBkgnd.Height;
		}
		public void Dispose()
		{
			if (m_rollerBmp != null)
			{
				m_rollerBmp.Dispose();
				m_rollerBmp = null;
			}
		}
		public System.Drawing.Image SetBrushImage(UIBrush brs, bool bShareBitmap)
		{
			// Renders on first use, then sets the brush to show the bitmap over a black back
			// color.
			Bitmap bmp = this.RollerBmp;
			if (bmp != null)
			{
				int width = bmp.Width;
				brs.ResetFill();
				brs.BackColor = Color.Black;
				brs.Image = bmp;
				brs.ImageLayout = ImageLayout.None;
				brs.SharedImage = bShareBitmap;
				brs.SetImageBrushPropertiesAsScaled(new ImageBrushProperties(width / 2, 0, width - Constants.DPIScaleX(5) * 2, 0));
			}

            return bmp;
		}
		public Bitmap RollerBmp
		{
			get
			{
				if (m_rollerBmp == null)
				{
					Bitmap glassBmp = null;
					if (this.HasGlass)
						glassBmp = UIThemeManager.ResourceImages.LoadImage(ResourceImagesName.RollerGlass);

					m_rollerBmp = CreateRollerBitmap24(this.Height, glassBmp);
				}
				return m_rollerBmp;
			}
		}

		public Size Size
		{
			get
			{
				return new Size(40, (int)(this.Height / Constants.Y_DPIScale));
			}
		}
		/// <summary>
		/// Creates a Roller bitmap of given height
		/// </summary>
		private Bitmap CreateRollerBitmap(int height, Bitmap glass)
		{
			return CreateRollerBitmap24(height, glass);
		}

		/// <summary>
		/// The shading uses a circle of radius height2 ≈ h·√2. minGray is its half-chord at
		/// distance h, so gray runs from StartGradientGray there to EndGradientGray at the centre.
		/// For h = 10: height2 = 14, r2 = 196, minGray ≈ 9.80.
		/// </summary>
		private int CalculareRollerR2(int h, out double cnst, out double minGray)
		{
            int h2 = h * h;
            int height2 = (int)Math.Sqrt(2*h2);
			int r2 = height2 * height2;
			minGray = Math.Sqrt(r2 - h2);
			cnst = (EndGradientGray - StartGradientGray)/(height2 - minGray);
			return r2;
		}

		 private unsafe Bitmap CreateRollerBitmap24(int height, Bitmap glass)
		 {
			// Takes the glass width, or 40 scaled pixels without glass, rounded down to a multiple
			// of four: 43 becomes 40.
			int width = ((glass != null? glass.Width: Constants.DPIScaleX(40)) / 4) * 4;
			Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

			if (bmp != null)
			{
				int bmpWidth = bmp.Width, bmpHeight = bmp.Height;
				int roll2 = bmpHeight / 2;
				System.Drawing.Imaging.BitmapData bd = bmp.LockBits(
						new Rectangle(0, 0, bmpWidth, bmpHeight),
						System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

				// Glass is applied only when it is at least as wide as the bitmap and at most half
				// its height.
				bool bApplyGlass = glass != null && bmpWidth <= glass.Width && bmpHeight >= 2 * glass.Height;

				int stride = bd.Stride/4;
				uint* lstart = (uint*)bd.Scan0.ToPointer();
				// l moves down from the top row and m moves up from the bottom row, writing the
				// same values, so the image is vertically mirrored; stride counts 32-bit pixels.
				uint* mstart = (uint*)bd.Scan0.ToPointer() + (bmpHeight - 1) * stride;
				uint* l = lstart;
				uint* m = mstart;

				int x;
				double cnst;
				int r2;
				double minGray;

				uint col = HFrames;
				uint colEnd = VFrames;
				uint gray = StartGradientGray;

				int w = bmpWidth;
				int roll2slim = Constants.DPIScaleX(1);

				colEnd = colEnd << 16 | colEnd << 8 | colEnd;
				col = col << 16 | col << 8 | col;

				//first line
				while(w-- > 0)
					*m++ = *l++ = col;
	
				lstart += stride;
				mstart -= stride;
				roll2--;
				bmpWidth -= roll2slim * 6;

				if (bApplyGlass)
				{
					int glassH = glass.Height;
					// Leaves the middle rows for the glass: height 100, glass 30 and roll2slim 1
					// give 49 - 12 = 37 shaded rows per half.
					roll2 -= glassH / 2 - roll2slim * 3;
				}

				r2 = CalculareRollerR2(roll2, out cnst, out minGray);

				while (roll2-- > 0)
				{
					l = lstart;
					m = mstart;
					// Side bands are 32 levels darker than the row gray, clamped at zero.
					uint g = (gray >= 32) ? (uint)(byte)(gray - 32) : 0;
					g = g << 16 | g << 8 | g;
				    x = 0;
					while (x < roll2slim)
					{
							*m++ = *l++ = colEnd;
							*m++ = *l++ = g;
							*m++ = *l++ = g;
						x++;
					}
	
					w = bmpWidth;
					while (w-- > 0)
						*m++ = *l++ = (gray << 16 | gray << 8 | gray);

	  				x = 0;
					while (x < roll2slim)
					{
						*m++ = *l++ = g;
						*m++ = *l++ = g;
						*m++ = *l++ = colEnd;
						x++;
					}

						//next line
					lstart += stride;
					mstart -= stride;
					double t = r2 - (roll2 * roll2);
					// The next row's gray is StartGradientGray when roll2 equals the shaded half,
					// rising to EndGradientGray as roll2 reaches zero.
					gray = (byte)((Math.Sqrt(t) - minGray) * cnst + StartGradientGray);
				}
   
				if (bApplyGlass)
				{
					System.Drawing.Imaging.BitmapData dstBD = glass.LockBits(
						new Rectangle(0, 0, glass.Width, glass.Height),
						System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

					ApplyGlass24(bd, bmp.Width, bmp.Height, dstBD, glass.Width, glass.Height);
					glass.UnlockBits(dstBD);
				}

				bmp.UnlockBits(bd);
			}

			return bmp;
		 }

		private unsafe void ApplyGlass24(System.Drawing.Imaging.BitmapData dstBD, int dstW, int dstH, System.Drawing.Imaging.BitmapData glassBD, int glassW, int glassH)
		{
			if (dstW >	glassW)
				return;
			
			uint *pDest =  (uint *)dstBD.Scan0.ToPointer();
			byte *pGlass = (byte *)glassBD.Scan0.ToPointer();

			int dstStride = dstBD.Stride/4;
			int glassStride = glassBD.Stride;

			// Keeps the glass's left half-width and its rightmost columns, dropping skipCols from
			// its middle: glass 48 and bitmap 40 give 20 + 20 columns, with 8 skipped.
			int beginWithX = dstW/2;
			int skipCols = glassW - dstW;
			int endWithX = glassW - (beginWithX + skipCols);

			// Centres the glass vertically, one scaled row lower.
			pDest += (((dstH - glassH)/2) + Constants.DPIScaleY(1)) * dstStride;

			while(glassH-- > 0)
			{
				uint *pDestLine = pDest;
				byte *pGlassLine = pGlass;

				int x = beginWithX;
				while(x-- > 0)
				{
					*pDestLine++ = ((uint)*pGlassLine << 16) + ((uint)pGlassLine[1] << 8) + (uint)pGlassLine[2];
					pGlassLine += 3;
				}

				pGlassLine += 3 * skipCols;

				x = endWithX;
				while(x-- > 0)
				{
					*pDestLine++ = ((uint)*pGlassLine << 16) + ((uint)pGlassLine[1] << 8) + (uint)pGlassLine[2];
					pGlassLine += 3;
				}
			
				pDest += dstStride;
				pGlass += glassStride;
			}

		}
	}

}
