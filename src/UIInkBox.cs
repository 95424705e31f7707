/*
 * Implements an ink control that records pointer strokes as point lists with undo and redo stacks
 * and paints them over an optional loaded bitmap. A press inside the content area starts a list,
 * each move draws only the new segment to the screen, and the release commits the stroke and
 * clears the redo stack. Zoom and quarter turns rewrite the stored points in place; the bitmap
 * lives in InkBoxImage, a GDI DIB section on Windows or unmanaged bits with a palette under Unix,
 * and is rotated pixel by pixel. Saving renders into a 1-bit InkBoxImage for BMP or binary output,
 * or writes strokes through the SVG parser; loading clears first and resets zoom.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Text;
using System.Collections;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the Control that allows use of space for user input as a handwriting or drawing application.
	/// </summary>
	public class UIInkBox : UIScrollView
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the UIInkBox class.
		/// </summary>
		public UIInkBox() : base()
		{
			// Starts at DefaultSize (200×80); OnResize overwrites it with ContentSize on every
			// resize unless ImageSizeCustom is set, so the stored value only persists for a custom
			// size.
			m_imageSize = DefaultSize;
		}
		#endregion

		#region PRIVATE VARIABLES

		//to be able to save image, we need a copy of buffer 
		class InkBoxImage : IDisposable
		{
			#region PRIVATE VARIABLES
			/// <summary>
			/// Set only by the Image constructor; in that mode there are no DIB handles or raw
			/// bits, so CreateGraphics and Draw go straight through GDI+ on this object.
			/// </summary>
			private Image m_image = null;
			/// <summary>
			/// Kept so RotateFlip can rebuild the buffer through Init with width and height swapped
			/// but the same bit depth and palette.
			/// </summary>
			private BITMAPINFO m_bmpInfo;
			private int m_bitCount;
			/// <summary>
			/// Number of pixel bytes reachable through m_pBits, the smaller of stride × |height|
			/// and the header's biSizeImage. SetBits, GetBits and Invert never touch more than
			/// this, so a header with biSizeImage 0 gives a buffer that copies nothing; LoadBmp and
			/// SaveBmp set biSizeImage before constructing one.
			/// </summary>
			private int m_sizeImage;
			/// <summary>
			/// Swaps which palette entry receives the back colour and which the fore colour in
			/// SetPalette(Color, Color); it does not change the bits.
			/// </summary>
			private bool m_inverted;

			/// <summary>
			/// Windows only: a memory DC with the DIB section selected into it. A nonzero value
			/// selects the GDI path in CreateGraphics, Draw and Dispose.
			/// </summary>
			private IntPtr m_hDC = IntPtr.Zero;
			private IntPtr m_hBitmap = IntPtr.Zero;
			/// <summary>
			/// Start of the pixel rows. On Windows the DIB section owns this memory; under Unix it
			/// comes from AllocHGlobal and Dispose frees it.
			/// </summary>
			private IntPtr m_pBits = IntPtr.Zero;
			/// <summary>
			/// Keeps the header's signed height, where a negative height means rows are stored
			/// top-down; the Size property returns absolute values.
			/// </summary>
			private Size m_size = Size.Empty;
			/// <summary>
			/// The bitmap the DC held before the DIB was selected; it is reselected before the DIB
			/// is deleted.
			/// </summary>
			private IntPtr m_hOldObj = IntPtr.Zero;
			// Under Unix the bits are memory of their own with this palette, drawn on through m_surface.
			private NativeMethods.RGBQUAD[] m_palette;
			/// <summary>
			/// Under Unix, a lazily created managed copy of the bits that Graphics can draw on.
			/// CopyBits copies it back into the bits before any raw read and refreshes it after any
			/// raw write, so the two stay in step.
			/// </summary>
			private Bitmap m_surface;
			#endregion

			#region Constructors

			/// <summary>
			/// Allocates an empty buffer described by info; the inverted flag only matters for
			/// later SetPalette(Color, Color) calls.
			/// </summary>
			public InkBoxImage(BITMAPINFO info, bool inverted)
			{
				m_inverted = inverted;
				Init(info);
			}

			/// <summary>
			/// Holds the caller's image by reference; Dispose only drops the reference and never
			/// disposes the image, so the caller keeps ownership.
			/// </summary>
			public InkBoxImage(Image image)
			{
				m_image = image;
				m_size = image.Size;
			}

			#endregion

			#region Destructor

			/// <summary>
			/// Releases the DC, DIB or unmanaged bits if Dispose was never called; with disposing
			/// false the managed surface bitmap is left alone.
			/// </summary>
			~InkBoxImage()
			{
				this.Dispose(false);
			}

			#endregion

			#region IMPLEMENTATION

			/// <summary>
			/// Allocates the pixel store for the header and records its geometry. Under Unix the
			/// store is zeroed unmanaged memory of stride × |height| bytes; on Windows
			/// CreateDIBSection returns the bits pointer for a DIB selected into a fresh memory DC.
			/// The header palette is applied last, so it must already be filled in by the caller.
			/// </summary>
			private void Init(BITMAPINFO info)
			{
				m_bmpInfo = info;
				if (NativeMethods.UnderUnix)
				{
					// For a 1-bit image 201 pixels wide: 201 / 8 rounds up to 26 bytes, padded to
					// 28; with height 80 that is 2240 bytes.
					int size = GetStride(Math.Abs(info.bmiHeader.biWidth), info.bmiHeader.biBitCount) * Math.Abs(info.bmiHeader.biHeight);
					m_pBits = Marshal.AllocHGlobal(size);
					// AllocHGlobal leaves the memory uninitialised, so a zero array is copied over
					// it to start with every pixel at palette index 0.
					Marshal.Copy(new byte[size], 0, m_pBits, size);
				}
				else
				{
					m_hDC = NativeMethods.CreateCompatibleDC(IntPtr.Zero);
					m_pBits = IntPtr.Zero;
					// CreateDIBSection takes a pointer to the header and palette, so the struct is
					// marshalled into a temporary block that is freed once the call returns.
					IntPtr pBmpInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
					Marshal.StructureToPtr(info, pBmpInfo, false);
					m_hBitmap = NativeMethods.CreateDIBSection(m_hDC, pBmpInfo, 0, ref m_pBits, IntPtr.Zero, 0);
					// Selecting the DIB into the DC lets Graphics.FromHdc and TransparentImage
					// reach the same bits that m_pBits points at.
					m_hOldObj = NativeMethods.SelectObject(m_hDC, m_hBitmap);

					Marshal.FreeHGlobal(pBmpInfo);
				}
				m_size = new Size(info.bmiHeader.biWidth, info.bmiHeader.biHeight);
				m_bitCount = info.bmiHeader.biBitCount;
				m_sizeImage = 0;
				if (m_pBits != IntPtr.Zero && m_bitCount > 0)
				{
					long bufferSize = (long)GetStride(Math.Abs(m_size.Width), m_bitCount) * Math.Abs(m_size.Height);
					// With width 200, 1 bit, height 80 the computed buffer is 2240 bytes; a
					// biSizeImage of 2240 keeps that, a smaller biSizeImage caps it.
					m_sizeImage = (int)Math.Min(bufferSize, (long)info.bmiHeader.biSizeImage);
				}

				// Calls the private bit-count overload, which stores the palette under Unix or
				// writes the DIB colour table on Windows.
				SetPalette(info.bmiHeader.biBitCount, info.bmiColors);
			}

			/// <summary>
			/// On Windows the old bitmap is reselected before the DIB and DC are deleted; under
			/// Unix the unmanaged bits are freed. Every field is then reset, which lets RotateFlip
			/// and RotateFlipImage call Dispose and then Init on the same object to reallocate it.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (m_hDC != IntPtr.Zero)
				{
					NativeMethods.SelectObject(m_hDC, m_hOldObj);
					if (m_hBitmap != IntPtr.Zero)
					{
						NativeMethods.DeleteObject(m_hBitmap);
					}
					NativeMethods.DeleteDC(m_hDC);
				}
				else if (NativeMethods.UnderUnix && m_pBits != IntPtr.Zero)
					Marshal.FreeHGlobal(m_pBits);
				// The surface is a managed object, so it is only disposed on the explicit path and
				// not from the finalizer.
				if (disposing && m_surface != null)
					m_surface.Dispose();
				m_surface = null;
				m_image = null;
				m_hDC = IntPtr.Zero;
				m_hBitmap = IntPtr.Zero;
				m_hOldObj = IntPtr.Zero;
				m_pBits = IntPtr.Zero;
				m_size = Size.Empty;
			}

			/// <summary>
			/// Also called internally by RotateFlip and RotateFlipImage just before Init
			/// reallocates the buffer.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Returns a Graphics for whichever store exists: the DC, the wrapped image, or under
			/// Unix the surface, created and filled from the bits on first use. Returns null when
			/// nothing is allocated, such as after Dispose. The caller disposes the Graphics; under
			/// Unix what is drawn reaches the raw bits only when GetBits, Invert or RotateFlip
			/// copies the surface back.
			/// </summary>
			public Graphics CreateGraphics()
			{
				if (m_hDC != IntPtr.Zero)
					return Graphics.FromHdc(m_hDC);
				else if (m_image != null)
					return Graphics.FromImage(m_image);
				else if (m_pBits != IntPtr.Zero)
				{
					if (m_surface == null)
						CopyBits(m_surface = new Bitmap(Size.Width, Size.Height), false);
					return Graphics.FromImage(m_surface);
				}
				return null;
			}

			/// <summary>
			/// Stretches the whole image into the target rectangle, treating pixels of
			/// transparentColor as transparent. Does nothing for a null Graphics or an object with
			/// no store.
			/// </summary>
			public void Draw(Graphics gr, int x, int y, int width, int height, Color transparentColor)
			{
				if (gr == null)
					return;

				if (m_hDC != IntPtr.Zero)
				{
					// GetHdc locks the Graphics for GDI use; ReleaseHdc must follow before any
					// further GDI+ call on gr.
					IntPtr hDC = gr.GetHdc();
					// GDI colour values hold red in the low byte, then green, then blue: pure red
					// (255, 0, 0) packs to 0x0000FF.
					uint col = ((uint)transparentColor.B) << 16 | (uint)transparentColor.G << 8 | (uint)transparentColor.R;
					Size size = this.Size;
					NativeMethods.TransparentImage(hDC, x, y, width, height, m_hDC, 0, 0, size.Width, size.Height, col);
					gr.ReleaseHdc(hDC);
				
				}
				else if (m_image != null || m_pBits != IntPtr.Zero)
				{
					Image image = m_image;
					// Under Unix a temporary bitmap is filled from the bits for this one draw and
					// disposed after it, leaving the raw buffer as the source.
					if (image == null)
						CopyBits((Bitmap)(image = new Bitmap(Size.Width, Size.Height)), false);
					using (ImageAttributes imageAttributes = new ImageAttributes())
					{
						// Equal low and high keys make exactly that one colour transparent.
						imageAttributes.SetColorKey(transparentColor, transparentColor);
						gr.DrawImage(image, new Rectangle(x, y, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
					}
					if (image != m_image)
						image.Dispose();
				}
			}

			/// <summary>
			/// Flips every bit of the pixel bytes, but only when backColor is light: the integer
			/// average of R, G and B must be at least 128. White gives 255 and inverts; black gives
			/// 0 and returns at once. The surface is copied in before and refreshed after, so both
			/// copies change together.
			/// </summary>
			public void Invert(Color backColor)
			{
				if ((backColor.R + backColor.G + backColor.B) / 3 < 128)
					return;

				if (m_surface != null)
					CopyBits(m_surface, true);
				// Works byte by byte over m_sizeImage bytes, padding bytes at row ends included.
				for (int i = 0; i < m_sizeImage; i++)
				{
					byte val = Marshal.ReadByte(m_pBits, i);
					Marshal.WriteByte(m_pBits, i, unchecked((byte)~val));
				}
				if (m_surface != null)
					CopyBits(m_surface, false);
			}

			/// <summary>
			/// Under Unix the array is kept for CopyBits to read; on Windows up to 2^bitCount
			/// entries go into the DIB colour table, and only for 8 bits or fewer. A 1-bit DIB with
			/// a 256-entry array writes min(2, 256) = 2 entries.
			/// </summary>
			private void SetPalette(ushort bitCount, NativeMethods.RGBQUAD[] palette)
			{
				if (NativeMethods.UnderUnix)
					m_palette = palette;
				else if (m_hDC != IntPtr.Zero && bitCount <= 8 && palette != null)
				{
					NativeMethods.SetDIBColorTable(m_hDC, 0, (uint)Math.Min(1 << bitCount, palette.Length), palette);
				}
			}

			/// <summary>
			/// Only for 1-bit buffers: entry 0 becomes the back colour and entry 1 the fore colour,
			/// swapped when inverted. Draw and SaveBmp call this before each draw, so a monochrome
			/// image follows the current colours without its bits changing.
			/// </summary>
			public void SetPalette(Color backColor, Color foreColor)
			{
				if (m_bitCount == 1 && (m_hDC != IntPtr.Zero || NativeMethods.UnderUnix))
				{
					NativeMethods.RGBQUAD[] bmiColors = new NativeMethods.RGBQUAD[2];
					bmiColors[0] = new NativeMethods.RGBQUAD(m_inverted ? foreColor : backColor);
					bmiColors[1] = new NativeMethods.RGBQUAD(m_inverted ? backColor : foreColor);

					if (NativeMethods.UnderUnix)
						m_palette = bmiColors;
					else
						NativeMethods.SetDIBColorTable(m_hDC, 0, 2, bmiColors);
				}
			}

			/// <summary>
			/// Copies up to m_sizeImage bytes from bits starting at startIndex into the buffer,
			/// then refreshes the Unix surface; with no raw buffer, as for a wrapped image, it does
			/// nothing.
			/// </summary>
			public void SetBits(byte[] bits, int startIndex, int length)
			{
				if (m_pBits != IntPtr.Zero)
				{
					Marshal.Copy(bits, startIndex, m_pBits, Math.Min(length, m_sizeImage));
					if (m_surface != null)
						CopyBits(m_surface, false);
				}
			}

			/// <summary>
			/// Returns a new array of length bytes with at most m_sizeImage of them filled and the
			/// rest zero, or null when there is no raw buffer. The surface is copied into the bits
			/// first so drawing done under Unix is included.
			/// </summary>
			public byte[] GetBits(int startIndex, int length)
			{
				byte[] pBits = null;
				if (m_pBits != IntPtr.Zero)
				{
					if (m_surface != null)
						CopyBits(m_surface, true);
					pBits = new byte[length];
					Marshal.Copy(m_pBits, pBits, startIndex, Math.Min(length, m_sizeImage));
				}
				return pBits;
			}

			/// <summary>
			/// Turns the pixels by quarter turns. A wrapped image is first converted to a 24-bit
			/// DIB by RotateFlipImage. Otherwise a zeroed destination of the rotated size is filled
			/// by the routine for the bit depth, and for 90 or 270 degrees the buffer is
			/// reallocated with swapped dimensions before the result is copied back.
			/// </summary>
			public void RotateFlip(RotateAngle angle)
			{
				if (angle == RotateAngle.Angle0)
					return;
				if (m_image != null)
					RotateFlipImage(angle);
				else
				{
					if (m_pBits == IntPtr.Zero)
						return;
					if (m_surface != null)
						CopyBits(m_surface, true);
					Size origSize = m_size;
					int origWidth = Math.Abs(origSize.Width);
					int origHeight = Math.Abs(origSize.Height);
					int origStride = InkBoxImage.GetStride(origWidth, m_bitCount);
					// For a 1-bit 200×80 image turned 90 degrees the new row is 80 pixels: 10
					// bytes, padded to 12, giving 12 × 200 = 2400 bytes; for 180 degrees it stays
					// 28 × 80 = 2240.
					int destStride = InkBoxImage.GetStride(angle == RotateAngle.Angle0 || angle == RotateAngle.Angle180 ? origWidth : origHeight, m_bitCount);
					int sizeImage = destStride * (angle == RotateAngle.Angle0 || angle == RotateAngle.Angle180 ? origHeight : origWidth); 
					IntPtr srcBits = m_pBits;
					// The array starts zeroed, which the 1- to 8-bit routines need because they OR
					// each pixel into its byte.
					byte[] destBits = new byte[sizeImage];
					if (destBits == null)
						return;

					// The routines turn bottom-up rows; the rows of a top-down image turn the other way.
					if (origSize.Height < 0 && angle != RotateAngle.Angle180)
						angle = angle == RotateAngle.Angle90 ? RotateAngle.Angle270 : RotateAngle.Angle90;
					if (angle == RotateAngle.Angle180)
					{
						// Depths not listed fall through the switch and leave the destination all
						// zero.
						switch (m_bitCount)
						{
							case 1:
							case 2:
							case 4:
							case 8:
								RotateFlip1To8Bit(srcBits, destBits, origWidth, origHeight, origStride, destStride, m_bitCount);
								break;
							case 16:
							case 24:
							case 32:
								RotateFlip16To32Bit(srcBits, destBits, origWidth, origHeight, origStride, destStride, m_bitCount);
								break;
						}
					}
					else if (angle == RotateAngle.Angle90)
					{
						switch (m_bitCount)
						{
							case 1:
							case 2:
							case 4:
							case 8:
								RotateCW1To8Bit(srcBits, destBits, origWidth, origHeight, origStride, destStride, m_bitCount);
								break;
							case 16:
							case 24:
							case 32:
								RotateCW16To32Bit(srcBits, destBits, origWidth, origHeight, origStride, destStride, m_bitCount);
								break;
						}
					}
					else
					{
						switch (m_bitCount)
						{
							case 1:
							case 2:
							case 4:
							case 8:
								RotateCCW1To8Bit(srcBits, destBits, origWidth, origHeight, origStride, destStride, m_bitCount);
								break;
							case 16:
							case 24:
							case 32:
								RotateCCW16To32Bit(srcBits, destBits, origWidth, origHeight, origStride, destStride, m_bitCount);
								break;
						}
					}

					// A 180-degree turn keeps the same dimensions and buffer; quarter turns need a
					// buffer of the new shape.
					if (angle != RotateAngle.Angle180)
					{
						this.Dispose();
						BITMAPINFO info = m_bmpInfo;

						// The old height becomes the width, and the height keeps its sign so row
						// order stays the same: a top-down 200×-80 becomes 80×-200.
						info.bmiHeader.biWidth = origHeight;
						info.bmiHeader.biHeight = origSize.Height < 0 ? -origWidth : origWidth;
						info.bmiHeader.biSizeImage = (uint)sizeImage;
						this.Init(info);
					}

					// SetBits copies at most the new m_sizeImage, which Init derived from
					// biSizeImage set to sizeImage.
					SetBits(destBits, 0, sizeImage);
				}
			}

			/// <summary>
			/// Replaces the wrapped image with a 24-bit bottom-up DIB of the same size, draws the
			/// image into it at the origin, then rotates the raw bits. The wrapped image is not
			/// disposed, only released.
			/// </summary>
			public void RotateFlipImage(RotateAngle angle)
			{
				if (angle == RotateAngle.Angle0)
					return;
				if (m_image == null)
					return;
				Image image = this.m_image;
				this.Dispose();
				BITMAPINFO info = new BITMAPINFO();
				info.Init();
				info.bmiHeader.biBitCount = 24;
				info.bmiHeader.biWidth = image.Width;
				info.bmiHeader.biHeight = image.Height;
				// A 100-pixel-wide image needs 300 bytes per row, already a multiple of 4, so the
				// size is 300 × height.
				info.bmiHeader.biSizeImage = (uint)(GetStride(image.Width, 24) * image.Height);
				this.Init(info);
				using (Graphics gr = this.CreateGraphics())
				{
					gr.DrawImage(image, 0, 0);
				}
				// After Init, m_image is null, so this call takes the raw-bits branch and cannot
				// recurse back here.
				RotateFlip(angle);
			}

			#endregion

			#region Properties

			public Size Size { get { return new Size(Math.Abs(m_size.Width), Math.Abs(m_size.Height)); } }
			public bool IsMonochrome { get { return m_bitCount == 1; } }

			#endregion

			#region Private

			/// <summary>
			/// Bytes per row, padded to a multiple of 4 as DIB rows require. 8, 16, 24 and 32 bits
			/// multiply the width by bytes per pixel; smaller depths round pixels per byte up.
			/// Width 10 at 24 bits gives 30, padded to 32; at 4 bits, two pixels per byte give 5,
			/// padded to 8.
			/// </summary>
			public static int GetStride(int width, int bitCount)
			{
				int stride = width;
				switch (bitCount)
				{
					case 8:
						break;
					case 16:
						stride *= 2;
						break;
					case 24:
						stride *= 3;
						break;
					case 32:
						stride *= 4;
						break;
					default:
						int pixPerByte = 8 / bitCount;
						if (stride % pixPerByte == 0) stride /= pixPerByte; else stride = stride / pixPerByte + 1;
						break;
				}

				if (stride % 4 != 0)
					stride += (4 - stride % 4);

				return stride;
			}

			/// <summary>
			/// Under Unix: copies the bits into bmp in the palette's colours or, with toBits, bmp into
			/// the bits, a pixel of 8 bits or fewer as the nearest palette colour, as GDI does.
			/// </summary>
			private unsafe void CopyBits(Bitmap bmp, bool toBits)
			{
				Size size = this.Size;
				int stride = GetStride(size.Width, m_bitCount);
				// Selects one pixel's palette index: 1 for 1 bit, 15 for 4 bits.
				int mask = (1 << m_bitCount) - 1;
				// Locking as 32bpp ARGB gives four bytes per pixel in blue, green, red, alpha
				// order whatever the bitmap's own format is.
				BitmapData data = bmp.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				for (int y = 0; y < size.Height; y++)
				{
					// A positive height keeps the rows bottom-up.
					byte* row = (byte*)m_pBits + (m_size.Height > 0 ? size.Height - 1 - y : y) * stride;
					byte* pix = (byte*)data.Scan0 + y * data.Stride;
					for (int x = 0; x < size.Width; x++, pix += 4)
					{
						// The byte holding pixel x: at 1 bit x = 13 is byte 1; at 24 bits it is
						// byte 39.
						byte* p = row + x * m_bitCount / 8;
						if (m_bitCount > 8)
						{
							// Blue, green and red, in the same order as the bitmap's pixel.
							for (int k = 0; k < 3; k++)
							{
								if (toBits)
									p[k] = pix[k];
								else
									pix[k] = p[k];
							}
						}
						else
						{
							// Pixels fill each byte from the high bit down. At 1 bit, x = 13 gives
							// 8 − 1 − 5 = 2, bit 2 of byte 1; at 4 bits, x = 3 gives 8 − 4 − 4 =
							// 0, the low nibble.
							int shift = 8 - m_bitCount - x * m_bitCount % 8;
							if (toBits)
								*p = (byte)(*p & ~(mask << shift) | NearestPaletteIndex(pix, mask) << shift);
							else
							{
								NativeMethods.RGBQUAD c = m_palette[(*p >> shift) & mask];
								pix[0] = c.rgbBlue;
								pix[1] = c.rgbGreen;
								pix[2] = c.rgbRed;
							}
						}
						// Pixels copied out of the bits are made fully opaque.
						if (!toBits)
							pix[3] = 255;
					}
				}
				// Unlocking writes the locked pixels back into the bitmap.
				bmp.UnlockBits(data);
			}

			/// <summary>
			/// Picks the palette entry with the smallest squared distance over blue, green and red;
			/// on ties the lower index wins. With a black and white palette, pixel (200, 200, 200)
			/// is 3 × 55² = 9075 from white and 120000 from black, so white's index is chosen.
			/// Reads mask + 1 entries of m_palette.
			/// </summary>
			private unsafe int NearestPaletteIndex(byte* pix, int mask)
			{
				int best = 0;
				int bestDistance = int.MaxValue;
				for (int i = 0; i <= mask; i++)
				{
					int b = m_palette[i].rgbBlue - pix[0], g = m_palette[i].rgbGreen - pix[1], r = m_palette[i].rgbRed - pix[2];
					int distance = b * b + g * g + r * r;
					if (distance < bestDistance)
					{
						bestDistance = distance;
						best = i;
					}
				}
				return best;
			}


			/// <summary>
			/// Moves source row i, column j to destination row j, column height − 1 − i, working on
			/// rows in memory order; RotateFlip swaps the angle for top-down images.
			/// </summary>
			private unsafe void RotateCCW1To8Bit(IntPtr srcBits, byte[] dstBits, int width, int height, int srcStride, int dstStride, int bitCount)
			{
				int pixPerByte = 8 / bitCount;
				int mask = (1 << bitCount) - 1;
				int shift = bitCount - 1;

				byte* pSrcBits = (byte*)srcBits.ToPointer();
				fixed (byte* pDstBits = dstBits)
				{
					for (int i = 0, r = height - 1; i < height; i++, r--)
					{
						byte* pSrc = pSrcBits + i * srcStride;

						for (int j = 0, q = 0; j < width; j++, q++)
						{
							byte* pDst = pDstBits + q * dstStride;
							// Reads pixel j the same way CopyBits does: byte j / pixPerByte,
							// shifted right by 8 − bitCount − (j mod pixPerByte) × bitCount. At 1
							// bit, j = 13 reads bit 2 of byte 1.
							byte pix = (byte)(((*(pSrc + j / pixPerByte)) >> (7 - ((j % pixPerByte) * bitCount + shift))) & mask);
							byte* pRes = pDst + r / pixPerByte;
							(*pRes) |= (byte)(pix << (7 - ((r % pixPerByte) * bitCount + shift)));
						}
					}
				}
			}

			/// <summary>
			/// Same mapping as the 1- to 8-bit version, copying each pixel as a whole run of
			/// bitCount / 8 bytes.
			/// </summary>
			private unsafe void RotateCCW16To32Bit(IntPtr srcBits, byte[] dstBits, int width, int height, int srcStride, int dstStride, int bitCount)
			{
				int pixBytes = bitCount / 8;

				byte* pSrcBits = (byte*)srcBits.ToPointer();
				fixed (byte* pDstBits = dstBits)
				{
					for (int i = 0, r = height - 1; i < height; i++, r--)
					{
						byte* pSrc = pSrcBits + i * srcStride;

						for (int j = 0, q = 0; j < width; j++, q++)
						{
							byte* pDst = pDstBits + q * dstStride;
							unsafe
							{
								for (int k = 0; k < pixBytes; k++)
								{
									byte pix = *(pSrc + j * pixBytes + k);
									*(pDst + r * pixBytes + k) = pix;
								}
							}
						}
					}
				}
			}
			
			/// <summary>
			/// Moves source row i, column j to destination row width − 1 − j, column i.
			/// </summary>
			private unsafe void RotateCW1To8Bit(IntPtr srcBits, byte[] dstBits, int width, int height, int srcStride, int dstStride, int bitCount)
			{
				int pixPerByte = 8 / bitCount;
				int mask = (1 << bitCount) - 1;
				int shift = bitCount - 1;

				byte* pSrcBits = (byte*)srcBits.ToPointer();
				fixed (byte* pDstBits = dstBits)
				{
					for (int i = 0, r = 0; i < height; i++, r++)
					{
						byte* pSrc = pSrcBits + i * srcStride;

						for (int j = 0, q = width - 1; j < width; j++, q--)
						{
							byte* pDst = pDstBits + q * dstStride;
							byte pix = (byte)(((*(pSrc + j / pixPerByte)) >> (7 - ((j % pixPerByte) * bitCount + shift))) & mask);
							byte* pRes = pDst + r / pixPerByte;
							(*pRes) |= (byte)(pix << (7 - ((r % pixPerByte) * bitCount + shift)));
						}
					}
				}
			}

			/// <summary>
			/// Same mapping as RotateCW1To8Bit, copying bitCount / 8 bytes per pixel.
			/// </summary>
			private unsafe void RotateCW16To32Bit(IntPtr srcBits, byte[] dstBits, int width, int height, int srcStride, int dstStride, int bitCount)
			{
				int pixBytes = bitCount / 8;
				
				byte* pSrcBits = (byte*)srcBits.ToPointer();
				fixed (byte* pDstBits = dstBits)
				{
					for (int i = 0, r = 0; i < height; i++, r++)
					{
						byte* pSrc = pSrcBits + i * srcStride;

						for (int j = 0, q = width - 1; j < width; j++, q--)
						{
							byte* pDst = pDstBits + q * dstStride;
							unsafe
							{
								for (int k = 0; k < pixBytes; k++)
								{
									byte pix = *(pSrc + j * pixBytes + k);
									*(pDst + r * pixBytes + k) = pix;
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Moves source row i, column j to destination row height − 1 − i, column width − 1 −
			/// j, which is a half turn with unchanged dimensions.
			/// </summary>
			private unsafe void RotateFlip1To8Bit(IntPtr srcBits, byte[] dstBits, int width, int height, int srcStride, int dstStride, int bitCount)
			{
				int pixPerByte = 8 / bitCount;
				int mask = (1 << bitCount) - 1;
				int shift = bitCount - 1;

				byte* pSrcBits = (byte*)srcBits.ToPointer();
				fixed (byte* pDstBits = dstBits)
				{
					for (int i = 0; i < height; i++)
					{
						byte* pSrc = pSrcBits + i * srcStride;
						byte* pDst = pDstBits + (height - i - 1) * dstStride;

						for (int j = 0, q = width - 1; j < width; j++, q--)
						{
							byte pix = (byte)(((*(pSrc + j / pixPerByte)) >> (7 - ((j % pixPerByte) * bitCount + shift))) & mask);
							byte* pRes = pDst + q / pixPerByte;
							(*pRes) |= (byte)(pix << (7 - ((q % pixPerByte) * bitCount + shift)));
						}
					}
				}
			}

			/// <summary>
			/// Same half turn as RotateFlip1To8Bit, copying bitCount / 8 bytes per pixel.
			/// </summary>
			private unsafe void RotateFlip16To32Bit(IntPtr srcBits, byte[] dstBits, int width, int height, int srcStride, int dstStride, int bitCount)
			{
				int pixBytes = bitCount / 8;
			
				byte* pSrcBits = (byte*)srcBits.ToPointer();
				fixed (byte* pDstBits = dstBits)
				{
					for (int i = 0; i < height; i++)
					{
						byte* pSrc = pSrcBits + i * srcStride;
						byte* pDst = pDstBits + (height - i - 1) * dstStride;

						for (int j = 0, q = width - 1; j < width; j++, q--)
						{
							unsafe
							{
								for (int k = 0; k < pixBytes; k++)
								{
									byte pix = *(pSrc + j * pixBytes + k);
									*(pDst + q * pixBytes + k) = pix;
								}
							}
						}
					}
				}
			}
			#endregion
		}
		#endregion

		#region internal structures

		/// <summary>
		/// Specifies the rotation angle.
		/// </summary>
		public enum RotateAngle
		{
			/// <summary>
			/// The values count quarter turns; RotateCW and RotateCCW step through them modulo 4,
			/// and Rotate casts a step count back to this type.
			/// </summary>
			Angle0 = 0,
			Angle90 = 1,
			Angle180 = 2,
			Angle270 = 3
		}

		/// <summary>
		/// Specifies the zoom level.
		/// </summary>
		public enum ZoomPercent
		{
			/// <summary>
			/// Value n stands for a factor of (n + 1) × 0.25, so Zoom25 is 0.25, Zoom100 is 1.0 and
			/// Zoom200 is 2.0.
			/// </summary>
			Zoom25 = 0,
			Zoom50 = 1,
			Zoom75 = 2,
			Zoom100 = 3,
			Zoom125 = 4,
			Zoom150 = 5,
			Zoom175 = 6,
			Zoom200 = 7
		}

		/// <summary>
		/// Specifies the format used to save or load the contents.
		/// </summary>
		public enum BitmapType
		{
			/// <summary>
			/// Bmp1 and Bmp1Inverted write a BMP file with a two-colour palette, Binary writes
			/// BINARYHEADER before bottom-up 1-bit rows, BinaryStrict stores a negative height so
			/// its rows are top-down, and SVG writes the strokes as text.
			/// </summary>
			Bmp1 = 0,
			Bmp1Inverted = 1,
			Binary = 2,
			BinaryStrict = 3,
			SVG = 4
		}

		#region BITMAPFILEHEADER (14bytes)
		/// <summary>
		/// Read and written field by field with BinaryReader and BinaryWriter, which are
		/// little-endian, so the struct's memory layout plays no part.
		/// </summary>
		struct BITMAPFILEHEADER
		{
			public ushort bfType;												//0x4d42 = 'BM'
			public uint bfSize; 
			public ushort bfReserved1;
			public ushort bfReserved2;
			public uint bfOffBits;

			public void Init()
			{
				// 'B' sits in the low byte, so the little-endian write puts "BM" first in the
				// file.
				bfType = (ushort)('B' | ('M' << 8));
				bfSize = 0;
				bfReserved1 = 0;
				bfReserved2 = 0;
				// 14 bytes of file header plus 40 of info header plus two 4-byte palette entries
				// put the pixels at offset 62.
				bfOffBits = 62;
			}
			public void Write(BinaryWriter stream)
			{
				stream.Write(bfType);
				stream.Write(bfSize);
				stream.Write(bfReserved1);
				stream.Write(bfReserved2);
				stream.Write(bfOffBits);
			}
			/// <summary>
			/// Throws NotSupportedException unless the signature matches, and returns 14, the bytes
			/// consumed, so BMPHEADER.Read can find the gap before the pixels.
			/// </summary>
			public int Read(BinaryReader stream)
			{
				bfType = stream.ReadUInt16();
				if (bfType != ('B' | ('M' << 8))) 
					throw new NotSupportedException("Passed image format not supported!");
				bfSize = stream.ReadUInt32();
				bfReserved1 = stream.ReadUInt16();
				bfReserved2 = stream.ReadUInt16();
				bfOffBits = stream.ReadUInt32();
				return 14;
			}
		}
		#endregion

		#region BITMAPINFOHEADER (40bytes)

		struct BITMAPINFOHEADER
		{
			public int biSize;
			public int biWidth;
			public int biHeight;
			public ushort biPlanes;
			public ushort biBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
			/// <summary>
			/// The defaults describe an uncompressed 1-bit image with two palette entries; width,
			/// height and biSizeImage are filled in by the caller.
			/// </summary>
			public void Init()
			{
				biSize = 40;
				biWidth = 0;
				biHeight = 0;
				biPlanes = 1;
				biBitCount = 1;
				biCompression = 0;
				biSizeImage = 0;
				biXPelsPerMeter = 3780;
				biYPelsPerMeter = 3780;
				biClrUsed = 2;
				biClrImportant = 0;
			}
			public void Write(BinaryWriter stream)
			{
				stream.Write(biSize);
				stream.Write(biWidth);
				stream.Write(biHeight);
				stream.Write(biPlanes);
				stream.Write(biBitCount);
				stream.Write(biCompression);
				stream.Write(biSizeImage);
				stream.Write(biXPelsPerMeter);
				stream.Write(biYPelsPerMeter);
				stream.Write(biClrUsed);
				stream.Write(biClrImportant);
			}
			/// <summary>
			/// Returns 40, the bytes it consumed, for BMPHEADER.Read's count.
			/// </summary>
			public int Read(BinaryReader stream)
			{
				biSize			  = stream.ReadInt32();
				biWidth			  = stream.ReadInt32();
				biHeight		  = stream.ReadInt32();
				biPlanes		  = stream.ReadUInt16();
				biBitCount		  = stream.ReadUInt16();
                biCompression	  = stream.ReadUInt32();
				biSizeImage		  = stream.ReadUInt32();
				biXPelsPerMeter	  = stream.ReadInt32();
                biYPelsPerMeter	  = stream.ReadInt32();
				biClrUsed		  = stream.ReadUInt32();
				biClrImportant	  = stream.ReadUInt32();                
				return 40;
			}
		}
		#endregion

		#region BITMAPINFO (40 + 2048 + 14 bytes)
		/// <summary>
		/// The palette is marshalled as a fixed 256-entry array so StructureToPtr produces the
		/// header-plus-colour-table block that CreateDIBSection reads.
		/// </summary>
		struct BITMAPINFO
		{
			public BITMAPINFOHEADER bmiHeader;		// Information about the dimensions and color format of a DIB.
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			public Renvaren.UIElements.Internals.NativeMethods.RGBQUAD[] bmiColors;	// Information about colors in a bitmap.
			/// <summary>
			/// Entry 0 is white and entry 1 black; the remaining 254 stay zero.
			/// </summary>
			public void Init()
			{
				bmiHeader.Init();
				bmiColors = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD[256];
				bmiColors[0] = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD((byte)255, (byte)255, (byte)255);
				bmiColors[1] = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD((byte)0,	(byte)0,	(byte)0);
			}
			/// <summary>
			/// Only the first two palette entries are written, matching the 1-bit format and the
			/// 62-byte pixel offset.
			/// </summary>
			public void Write(BinaryWriter stream)
			{
				bmiHeader.Write(stream);
				bmiColors[0].Write(stream);
				bmiColors[1].Write(stream);
			}
			/// <summary>
			/// Works out how many colour entries follow the header: for 8 bits or fewer biClrUsed,
			/// or 2^bitCount when that is 0; compression 3 gives three entries and compression 6
			/// four. A 1-bit file with biClrUsed 0 reads two. The count is capped at 256, and each
			/// entry's reported size is added to the total.
			/// </summary>
			public int Read(BinaryReader stream)
			{
				int pos = bmiHeader.Read(stream);
				int num = 0;
				if (bmiHeader.biBitCount <= 8)
				{
					num = (int)bmiHeader.biClrUsed;
					if (num == 0)
					{
						num = 1 << bmiHeader.biBitCount;
					}
				}
				else if (bmiHeader.biCompression == 3)
				{
					num = 3;
				}
				else if (bmiHeader.biCompression == 6)
				{
					num = 4;
				}
				if (num > bmiColors.Length)
				{
					num = bmiColors.Length;
				}
				if (num > 0)
				{
					for (int i = 0; i < num; i++)
					{
						pos += bmiColors[i].Read(stream);
					}
				}
				return pos;
			}
		}
		#endregion

		#region HEADEROFBMP (14 + 40 + 2048 bytes)
		struct BMPHEADER
		{
			public BITMAPFILEHEADER header;			// Information about the dimensions and color format of a DIB.
			public BITMAPINFO info;			// Information about colors in a bitmap.
			public void Init()
			{
				header.Init();
				info.Init();
			}
			public void Write(BinaryWriter stream)
			{
				header.Write(stream);
				info.Write(stream);
			}
			/// <summary>
			/// After both headers and the colour entries, any bytes left before bfOffBits are read
			/// and discarded so the stream stands at the first pixel byte; a smaller offset skips
			/// nothing.
			/// </summary>
			public void Read(BinaryReader stream)
			{
				int nRead = header.Read(stream) + info.Read(stream);
				int rdBytes = (int)(header.bfOffBits - nRead);
				if (rdBytes > 0) stream.ReadBytes(rdBytes);
			}
		}		
		#endregion

		#region Binary Headers
		/// <summary>
		/// The Binary formats' header: width, height, then background and foreground colours, in
		/// that order for both Write and Read.
		/// </summary>
		struct BINARYHEADER
		{
			public int	iWidth;
			public int	iHeight;
			public Renvaren.UIElements.Internals.NativeMethods.RGBQUAD cBackground;
			public Renvaren.UIElements.Internals.NativeMethods.RGBQUAD cForeground;
			public void Init()
			{
				iWidth		= 0;
				iHeight		= 0;
				cBackground = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD((byte)255, (byte)255, (byte)255);
				cForeground = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD((byte)0, (byte)0, (byte)0);
			}
			public void Write(BinaryWriter stream)
			{
				stream.Write(iWidth);
				stream.Write(iHeight);

				cBackground.Write(stream);
				cForeground.Write(stream);
				
			}
			public void Read(BinaryReader stream)
			{
				iWidth = stream.ReadInt32();
				iHeight = stream.ReadInt32();

				cBackground.Read(stream);
				cForeground.Read(stream);
			}
		}
		#endregion
		#endregion

		#region START OF EVENTS

		/// <summary>
		/// Occurs when the contents of the UIInkBox element change.
		/// </summary>
		[
			Category("Action"),
			Description("Occurs when the contents changed.")
		]
		public event UIInkBoxContentsChangedEventHandler ContentsChanged;

		/// <summary>
		/// Raises the <see cref="E:InkBoxContentsChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="UIInkBoxContentsChangedEventArgs"/> that contains the event data.</param>
		protected virtual void OnContentsChanged(UIInkBoxContentsChangedEventArgs e)
		{
			// Raised by a committed mouse stroke, Clear, Undo and Redo; loading, zooming and
			// rotating do not raise it.
			if (ContentsChanged != null)
			{
				ContentsChanged(this, e);
			}
		}

		#endregion end of EVENTS

		#region START OF PROPERTY METHODS

		/// <summary>
		/// Gets the default size of the element.
		/// </summary>
		protected internal override Size DefaultSize
		{
			get { return new Size(200, 80); }
		}

		/// <summary>
		/// Gets the rectangle that represents the bounds of the scroll view excluding area occupied by scroll bars.
		/// </summary>
		public override Rectangle ContentRectangle
		{
			// With a custom image size, space is taken off only for a scroller whose axis is in
			// TouchScrollDirection, which UpdateDocumentSize turns on when the image is larger
			// than the content on that axis.
			get 
			{
				Rectangle rect = base.ContentRectangle;
				if (this.ImageSizeCustom)
				{
					if (VerticalScroller != null && (TouchScrollDirection & ScrollDirection.Vertical) == ScrollDirection.Vertical)
						rect.Width -= VerticalScroller.Width; 
					if (HorizontalScroller != null && (TouchScrollDirection & ScrollDirection.Horizontal) == ScrollDirection.Horizontal)
						rect.Height -= HorizontalScroller.Height; 
				}

				return rect;
			}
		}
		#endregion end of property methods

		#region START OF BINDABLE PROPERTIES

		/// <summary>
		/// Gets or sets the text displayed within the element.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), XmlAttribute]
		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
			}
		}

		/// <summary>
		/// The image's size.
		/// </summary>
		[
				Browsable(true),
				Category("Appearance"),
				Description("The image's size."),
				XmlAttribute
		]
		public System.Drawing.Size ImageSize
		{
			get
			{
				// Without a custom size this follows the element's content size, so setting it has
				// no visible effect until ImageSizeCustom is turned on.
				return m_imageSizeCustom ? m_imageSize : this.ContentSize;
			}
			set
			{
				// The stored size changes and the document is updated even when the custom size is
				// off; zoom and rotation also read m_imageSize.
				if (m_imageSize != value)
				{
					m_imageSize = value;
					OnImageSizeChanged();
				}
			}
		}

		/// <summary>
		/// Specify whether to automatically rotate drawn strokes when orientation of control changes.
		/// </summary>
		[
				Category("Behavior"),
				Description("Specify whether to automatically rotate drawn strokes when orientation of control changes."),
				DefaultValue(false),
				XmlAttribute
		]
		public bool AutoRotate
		{
			// Read by HandleAutoResizeAndScale on each resize to decide whether an orientation
			// change turns the strokes and the image.
			get { return m_autoRotate; }
			set { m_autoRotate = value; }
		}

		/// <summary>
		/// Enables or disables the custom <see cref="ImageSize"/> property to specify the size of internal image.
		/// </summary>
		[
				Category("Appearance"),
				Description("Enables or disables the custom ImageSize property to specify the size of internal image."),
				DefaultValue(false),
				XmlAttribute
		]
		public bool ImageSizeCustom
		{
			get { return m_imageSizeCustom; }
			set
			{
				if (m_imageSizeCustom != value)
				{
					m_imageSizeCustom = value;
					OnImageSizeChanged();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the control has no content.
		/// </summary>
		[
				Browsable(false),
				DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public bool IsEmpty
		{
			// True only with no loaded bitmap and no strokes; undoing every stroke counts as empty
			// again, and strokes waiting on the redo stack do not count.
			get { return m_isEmpty && m_segments.Count == 0; }
		}

		/// <summary>
		/// The color used to display pen strokes within the element.
		/// </summary>
		[
				Category("Appearance"),
				Description("The color used to display pen strokes within the element."),
				DefaultValue(typeof(Color), "Black"),
				XmlAttribute
		]
		public Color PenColor
		{
			get { return m_penColor; }
			set
			{
				if (m_penColor != value)
				{
					// Empty is replaced by Black after the inequality test, so setting Empty while
					// the colour is Black still runs the update.
					if (value.IsEmpty)
						value = Color.Black;

					// Every existing stroke takes the new colour, so this repaints old ink too,
					// not only future strokes.
					if (m_segments != null)
						m_segments.ForEach(delegate(SVG.SVGPathInfo pi) { pi.Color = value; });

					m_penColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets a bitmap representation of the control.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Bitmap Image
		{
			get
			{
				// The caller owns the returned bitmap; it holds the background, the loaded image
				// and the strokes drawn from the top-left corner.
				Bitmap pBmp = new Bitmap(this.ImageSize.Width, this.ImageSize.Height);
				using (Graphics gr = Graphics.FromImage(pBmp))
				{
					Draw(gr, true, Point.Empty);
				}
				return pBmp;
			}
		}

		/// <summary>
		/// Pen width.
		/// </summary>
		[
				Browsable(true),
				Category("Appearance"),
				Description("Pen width."),
				DefaultValue(0.0F),
				XmlAttribute
		]
		public float PenWidth
		{
			get { return m_penWidth; }
			set
			{
				if (m_penWidth != value)
				{
					m_penWidth = value;
					Refresh();
				}
			}
		}

		private float EffectivePenWidth
		{
			get 
			{
				// A zero or negative width falls back to the DPI-based default, which is 1 at 96
				// DPI.
				if (m_penWidth > 0.0f)
					return m_penWidth;
				return m_defaultPenWidth;
			}
		}

		/// <summary>
		/// Gets the zoom level used while drawing the contents of this control.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ZoomPercent ZoomLevel
		{
			get { return m_zoomLevel; }
		}

		/// <summary>
		/// Gets the rotation angle used while drawing the contents of this control.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RotateAngle RotateLevel
		{
			// Starts at Angle270 from the field initializer, and each RotateCW or RotateCCW moves
			// it one step.
			get { return m_rotateLevel; }
		}

		/// <summary>
		/// Gets the segments of this control used while drawing the contents of this control.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<SVG.SVGPathInfo> Segments
		{
			// Returns the live list, so changes made through it affect drawing, Undo and IsEmpty
			// directly.
			get { return m_segments; }
		}
		#endregion end of PROPERTIES

		#region START OF DEFAULT PROPERTY METHODS

		/// <summary>
		/// Resets the <see cref="ImageSize"/> property to its default value.
		/// </summary>
		public virtual void ResetImageSize()
		{
			// Without a custom size the property already follows ContentSize, so there is nothing
			// to reset.
			if (m_imageSizeCustom)
			{
				this.ImageSize = ContentSize;
			}
		}

		/// <summary>
		/// Determines if the property has to be serialized.
		/// </summary>
		/// <returns>True if the <see cref="ImageSizeCustom"/> is set to true.</returns>
		protected virtual bool ShouldSerializeImageSize()
		{
			return m_imageSizeCustom;
		}
		#endregion end of default property methods

		#region START OF METHODS

		/// <summary>
		/// Clear the control.
		/// </summary>
		public void Clear()
		{
			// Clears with a refresh first, so handlers of ContentsChanged see the emptied control.
			Clear(true);

			OnContentsChanged(new UIInkBoxContentsChangedEventArgs(UIInkBoxContentsChangedType.ByClear));
		}

		/// <summary>
		/// Gets a value indicating whether the control can undo the last operation.
		/// </summary>
		public bool CanUndo()
		{
			// Any stroke can be undone, including strokes loaded from SVG; a loaded bitmap is not
			// on the stack.
			return m_segments.Count > 0;
		}

		/// <summary>
		/// Gets a value indicating whether the control can redo the last undone operation.
		/// </summary>
		public bool CanRedo()
		{
			return m_redoSegments.Count > 0;
		}

		/// <summary>
		/// Undo the last operation.
		/// </summary>
		public void Undo()
		{
			if (!CanUndo())
				return;

			// Undo moves the newest stroke onto the redo stack and Redo moves it back; a new mouse
			// stroke empties the redo stack.
			SVG.SVGPathInfo pi = m_segments[m_segments.Count - 1];
			m_redoSegments.Add(pi);
			m_segments.RemoveAt(m_segments.Count - 1);

			Refresh();

			OnContentsChanged(new UIInkBoxContentsChangedEventArgs(UIInkBoxContentsChangedType.ByUndo));
		}

		/// <summary>
		/// Redo the last undone operation.
		/// </summary>
		public void Redo()
		{
			if (!CanRedo())
				return;

			SVG.SVGPathInfo pi = m_redoSegments[m_redoSegments.Count - 1];
			m_segments.Add(pi);
			m_redoSegments.RemoveAt(m_redoSegments.Count - 1);

			Refresh();

			OnContentsChanged(new UIInkBoxContentsChangedEventArgs(UIInkBoxContentsChangedType.ByRedo));
		}

		/// <summary>
		/// Zoom the control.
		/// </summary>
		/// <param name="zoom">Zoom level.</param>
		public void Zoom(ZoomPercent zoom)
		{
			Zoom(zoom, true);
		}

		/// <summary>
		/// Rotate the control.
		/// </summary>
		/// <param name="angle">Angle to rotate.</param>
		public void Rotate(RotateAngle angle)
		{
			// Steps is the turn count from the current level to the target. Strokes are turned
			// counterclockwise one quarter at a time until the level matches, while the bitmap
			// turns once by steps taken modulo 4. From Angle0 to Angle90 the strokes take three
			// counterclockwise turns and the bitmap one Angle90 turn, which agree.
			int steps = angle - m_rotateLevel;

			while (m_rotateLevel != angle)
			{
				int rl = (int)m_rotateLevel;
				if (rl < 0)
				{
					// Maps a negative level into 0..3: −1 becomes 3 and −2 becomes 2.
					rl = 3 - (Math.Abs(rl + 1) % 4);
				}
				// Odd levels use the stored width as the pivot extent and even levels the stored
				// height.
				int height = (rl % 2) == 1 ? m_imageSize.Width : m_imageSize.Height;
				RotateCCW(height);
			}
			if (m_loadedImage != null)
			{
				if (steps < 0)
				{
					// Normalises a negative difference modulo 4: from Angle270 to Angle90 steps is
					// −2, which becomes 3 − 1 = 2, an Angle180 turn.
					steps = 3 - (Math.Abs(steps + 1) % 4);
				}
				m_loadedImage.RotateFlip((RotateAngle)steps);
			}
			m_rotateLevel = angle;

			Refresh();
		}

		/// <summary>
		/// Scale all strokes.
		/// </summary>
		/// <param name="factor">Factor used for scaling.</param>
		public void ScaleStrokes(float factor)
		{
			// scale paths
			ApplyPointOperation(delegate(SVG.PointF p) { return new SVG.PointF(p.X * factor, p.Y * factor); });

			// scale width
			m_segments.ForEach(delegate(SVG.SVGPathInfo pi) { pi.Width *= factor; });
		}

		/// <summary>
		/// Rotate clockwise.
		/// </summary>
		public void RotateCW()
		{
			// Turns the strokes a quarter clockwise and the bitmap by Angle90, then repaints;
			// ContentsChanged is not raised and m_imageSize keeps its values.
			int rl = (int)m_rotateLevel;
			if (rl < 0)
			{
				rl = 3 - (Math.Abs(rl + 1) % 4);
			}
			// The pivot is the extent that the turned points are subtracted from in RotateCW(int);
			// the parity of the level picks width or height.
			int height = (rl % 2) == 1 ? m_imageSize.Height : m_imageSize.Width;
			RotateCW(height);
			if (m_loadedImage != null)
			{
				m_loadedImage.RotateFlip(RotateAngle.Angle90);
			}

			Refresh();
		}

		/// <summary>
		/// Rotate counterclockwise.
		/// </summary>
		public void RotateCCW()
		{
			// The counterclockwise counterpart of RotateCW, turning the bitmap by Angle270.
			int rl = (int)m_rotateLevel;
			if (rl < 0)
			{
				rl = 3 - (Math.Abs(rl + 1) % 4);
			}
			int width = (rl % 2) == 1 ? m_imageSize.Width : m_imageSize.Height;
			RotateCCW(width);
			if (m_loadedImage != null)
			{
				m_loadedImage.RotateFlip(RotateAngle.Angle270);
			}

			Refresh();
		}
		#endregion

		#region MORE PROTECTED METHODS

		internal override ElementInternalFlags DefaultFlags()
		{
			// Adds clipping so painting stays inside the content area.
			return base.DefaultFlags() | ElementInternalFlags.ClipContent;
		}

		/// <summary>
		/// Scales the element and its custom image size by the specified factor.
		/// </summary>
		/// <param name="factor">The scaling factor.</param>
		/// <param name="specified">The bounds to scale.</param>
		protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
		{
			if (ImageSizeCustom)
			{
				// A custom 400×300 image scaled by 1.5 becomes 600×450, with fractions truncated.
				ImageSize = new Size((int)(m_imageSize.Width * factor.Width), (int)(m_imageSize.Height * factor.Height));
			}
			base.ScaleElement(factor, specified);
		}

		/// <summary>
		/// Raises the <see cref="E:Paint"/> event.
		/// </summary>
		/// <param name="e">A <see cref="UIPaintEventArgs"/> that contains the event data.</param>
		/// <param name="rect">The rectangle representing the drawing bounds of the <see cref="T:UIInkBox"/>.</param>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// Text is drawn before the ink, so the loaded image and strokes paint over it.
			DrawString(e.Graphics, Text, rect);

			Point pointOrigin = rect.Location;
			// With a custom size, the origin moves back by the scroll position on each scrolling
			// axis so the ink scrolls with the view.
			if (this.ImageSizeCustom)
			{
				if (VerticalScroller != null && (TouchScrollDirection & ScrollDirection.Vertical) == ScrollDirection.Vertical)
					pointOrigin.Y = pointOrigin.Y - this.ScrollPosition.Y; 
				if (HorizontalScroller != null && (TouchScrollDirection & ScrollDirection.Horizontal) == ScrollDirection.Horizontal)
					pointOrigin.X = pointOrigin.X - this.ScrollPosition.X; 
			}
			Draw(e.Graphics, false, pointOrigin);

			base.OnPaint(e, rect);
		}

		/// <summary>
		/// Raises the <see cref="E:MouseDown"/> event.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that contains the event data.</param>
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
			base.OnMouseDown(e);

			// A stroke starts only if the element already has focus or can take it.
			if (!Focused && !Focus())
				return;

			if (e.Button == MouseButtons.Left)
			{
				// Make sure we are inside
				if (!this.ContentRectangle.Contains(e.Location))
					return;

				// Capturing keeps move and up events coming to this element when the pointer
				// leaves it mid-stroke.
				e.TouchCapture = true;
				m_mouseDown = true;

				// Points are stored in content coordinates; DrawLine adds ContentLocation and
				// scrolling only when drawing to the screen.
				Point pos = e.ContentLocation;
				m_lastPositon.X = pos.X;
				m_lastPositon.Y = pos.Y;
				int tx = pos.X;
				int ty = pos.Y;

				// The same list is reused for every stroke; OnMouseUp stores a copy of it.
				m_currentLine.Clear();
				m_currentLine.Add(new SVG.PointF(tx, ty));
			}
		}

		/// <summary>
		/// Raises the <see cref="E:MouseMove"/> event.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that contains the event data.</param>
		protected internal override void OnMouseMove(UIMouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (!Focused)
				return;

			// Each move draws only the newest segment straight onto the screen without
			// invalidating, which keeps drawing responsive; the full repaint happens on release.
			if (m_mouseDown && e.Button == MouseButtons.Left)
			{
				Point pos = e.ContentLocation;
				int tx = pos.X;
				int ty = pos.Y;

				DrawLine(m_lastPositon, new Point(tx, ty));

				m_lastPositon.X = tx;
				m_lastPositon.Y = ty;

				m_currentLine.Add(new SVG.PointF(tx, ty));
			}
		}

		/// <summary>
		/// Raises the <see cref="E:MouseUp"/> event.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that contains the event data.</param>
		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			base.OnMouseUp(e);

			// The release adds a final point when it differs from the last one, then commits the
			// stroke if it has at least two points, so a click without movement leaves no ink.
			// m_mouseDown is cleared in every case.
			if (Focused && m_mouseDown && e.Button == MouseButtons.Left)
			{
				Point pos = e.ContentLocation;
				int tx = pos.X;
				int ty = pos.Y;

				// add stroke endpoint
				if ((m_lastPositon.X != tx) || (m_lastPositon.Y != ty))
				{
					DrawLine(m_lastPositon, new Point(tx, ty));
					m_currentLine.Add(new SVG.PointF(tx, ty));
				}

				// add stroke
				if (m_currentLine != null && m_currentLine.Count > 1)
				{
					SVG.SVGPathInfo pi = new SVG.SVGPathInfo()
					{
						Width = this.EffectivePenWidth,
						Color = this.PenColor,
						// Needs copy of list
						PathData = new List<SVG.PointF>(m_currentLine)
					};

					m_segments.Add(pi);
					// Drawing new ink empties the redo stack, so Redo cannot bring back strokes
					// from before this one.
					m_redoSegments.Clear();

					OnContentsChanged(new UIInkBoxContentsChangedEventArgs(UIInkBoxContentsChangedType.ByMouse));

					// The repaint replaces the incremental segments with DrawLines at each
					// stroke's stored width and colour.
					Invalidate();
				}
			}

			m_mouseDown = false;
		}

		/// <summary>
		/// Raises the <see cref="E:LayoutUpdated"/> event.
		/// </summary>
		protected internal override void OnLayoutUpdated()
		{
			// The document size is refreshed before the base class lays out.
			UpdateDocumentSize();
			base.OnLayoutUpdated();
		}

		/// <summary>
		/// Raises the <see cref="E:Resize"/> event.
		/// </summary>
		/// <param name="newCtrlSize">The new control size.</param>
		protected override void OnResize(Size newCtrlSize)
		{
			// Runs before m_imageSize is overwritten, because it compares the old image
			// orientation with the new content size.
			HandleAutoResizeAndScale();

			if (!this.ImageSizeCustom)
			{
				m_imageSize = ContentSize;
			}

			UpdateDocumentSize();

			base.OnResize(newCtrlSize);
		}

		/// <summary>
		/// Gets the rectangle that represents area of this <see cref="T:UIControl"/> which should receive the native touch events.
		/// </summary>
		/// <param name="gesture">Direction of entered gesture.</param>
		public override Rectangle TouchGestureArea(GestureDirection gesture)
		{
			//Since the InkBox can not be scrolled via native touches, return full content rectangle.
			return base.ContentRectangle;
		}


		#endregion

		#region Save/Load

		/// <summary>
		/// Export to bitmap.
		/// </summary>
		/// <param name="filename">Filename of the bitmap.</param>
		/// <param name="type">Type of bitmap image.</param>
		public void Save(string filename, BitmapType type)
		{
			// FileMode.Create truncates an existing file of that name.
			using (FileStream stream = new FileStream(filename, FileMode.Create))
				Save(stream, type, false);
		}

		/// <summary>
		/// Export to bitmap.
		/// </summary>
		/// <param name="filename">Filename of the bitmap.</param>
		/// <param name="type">Type of bitmap image.</param>
		/// <param name="withBorder">Value indicating whether the drawing is to have border.</param>
		public void Save(string filename, BitmapType type, bool withBorder)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Create))
				Save(stream, type, withBorder);
		}

		/// <summary>
		/// Export to bitmap.
		/// </summary>
		/// <param name="stream">Output stream.</param>
		/// <param name="type">Type of bitmap image.</param>
		public void Save(Stream stream, BitmapType type)
		{
			Save(stream, type, false);
		}

		/// <summary>
		/// Export to bitmap.
		/// </summary>
		/// <param name="stream">Output stream.</param>
		/// <param name="type">Type of bitmap image.</param>
		/// <param name="withBorder">Value indicating whether the drawing is to have border.</param>
		public void Save(Stream stream, BitmapType type, bool withBorder)
		{
			// Every BitmapType except SVG goes through the 1-bit renderer.
			if (type != BitmapType.SVG)
				SaveBmp(stream, withBorder, type);
			else
				SaveSVG(stream, withBorder);
		}

		/// <summary>
		/// Export to bitmap.
		/// </summary>
		/// <param name="filename">Filename of the bitmap.</param>
		/// <param name="imageFormat">Format of bitmap image.</param>
		/// <param name="withBorder">Value indicating whether the drawing is to have border.</param>
		public void Save(string filename, ImageFormat imageFormat, bool withBorder)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Create))
				Save(stream, imageFormat, withBorder);
		}

		/// <summary>
		/// Export to bitmap.
		/// </summary>
		/// <param name="stream">Output stream.</param>
		/// <param name="imageFormat">Format of bitmap image.</param>
		/// <param name="withBorder">Value indicating whether the drawing is to have border.</param>
		public void Save(Stream stream, ImageFormat imageFormat, bool withBorder)
		{
			// Renders through the Image property, so the background is included; the caller's
			// stream is left open.
			using (Bitmap screenShot = this.Image)
			{
				if (withBorder)
				{
					using (Graphics gr = Graphics.FromImage(screenShot))
					using (Pen pen = CreatePen(PenColor, EffectivePenWidth))
					{
						// With no inset the border runs along the outermost pixel rows and
						// columns, from 0 to width − 1 and height − 1.
						int offs = 0;
						gr.DrawLine(pen, 0 + offs, 0 + offs, screenShot.Width - 1 - offs, 0 + offs);
						gr.DrawLine(pen, screenShot.Width - 1 - offs, 0 + offs, screenShot.Width - 1 - offs, screenShot.Height - 1 - offs);
						gr.DrawLine(pen, screenShot.Width - 1 - offs, screenShot.Height - 1 - offs, 0 + offs, screenShot.Height - 1 - offs);
						gr.DrawLine(pen, 0 + offs, screenShot.Height - 1 - offs, 0 + offs, 0 + offs);
					}
				}
				screenShot.Save(stream, imageFormat);
			}
		}

		private void SaveSVG(Stream stream, bool withBorder)
		{
			// The SVG viewBox is the image size, and the strokes are written in the same
			// coordinates.
			SVG.PointF viewport = new SVG.PointF(ImageSize.Width, ImageSize.Height);

			// This refers to the same list as m_segments, so the border added next is written
			// along with the strokes.
			List<SVG.SVGPathInfo> pathData = m_segments;
			if (withBorder)
			{
				// A closed rectangle: for a 200×80 image the points are (0,0), (200,0), (200,80),
				// (0,80) and back to (0,0).
				List<SVG.PointF> borderPoints = new List<SVG.PointF>(5);
				borderPoints.Add(new SVG.PointF(0, 0));
				borderPoints.Add(new SVG.PointF(viewport.X, 0));
				borderPoints.Add(new SVG.PointF(viewport.X, viewport.Y));
				borderPoints.Add(new SVG.PointF(0, viewport.Y));
				borderPoints.Add(new SVG.PointF(0, 0));
				SVG.SVGPathInfo pi = new SVG.SVGPathInfo()
				{
					Width = this.EffectivePenWidth,
					Color = this.PenColor,
					PathData = new List<SVG.PointF>(borderPoints),
				};
				m_segments.Add(pi);
			}

			SVG.Parser.Save(stream, pathData, viewport);

			// The temporary border stroke is the last entry, so removing it restores the stroke
			// list.
			if (withBorder && m_segments.Count > 0)
				m_segments.RemoveAt(m_segments.Count - 1);
		}

		/// <summary>
		/// Renders the loaded image and strokes in two colours into a 1-bit InkBoxImage, reads its
		/// raw rows, then writes either a BMP header with the control's real colours or a
		/// BINARYHEADER, followed by the rows.
		/// </summary>
		private void SaveBmp(Stream stream, bool withBorder, BitmapType type)
		{
			byte[] pImgData = null;
			bool inverted = type == BitmapType.Bmp1Inverted;
			BinaryWriter iostream = new BinaryWriter(stream);

			Size ptImage = ImageSize;
			// Row bytes for 1 bit: width 200 gives 25, padded to 28; width 201 gives 26, also
			// padded to 28.
			int stride = ptImage.Width;
			if (ptImage.Width % 8 == 0)
				stride /= 8;
			else
				stride = (ptImage.Width / 8) + 1;

			if (stride % 4 != 0)
				stride += (4 - (stride % 4));

			BMPHEADER header = new BMPHEADER();
			header.Init();
			header.header.bfSize = header.header.bfOffBits + (uint)(stride * ptImage.Height);

			header.info.bmiHeader.biWidth = ptImage.Width;
			// A negative height stores rows top-down, so the bytes come out top row first.
			header.info.bmiHeader.biHeight = type == BitmapType.BinaryStrict ? -ptImage.Height : ptImage.Height;
			header.info.bmiHeader.biSizeImage = (uint)(stride * ptImage.Height);
			// The scratch buffer palette is black at index 0 and white at index 1; the file's own
			// palette is set after drawing.
			header.info.bmiColors[0] = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(Color.Black);
			header.info.bmiColors[1] = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(Color.White);

			using (InkBoxImage isDIB = new InkBoxImage(header.info, inverted))
			{
				// Drawing the background in black and the ink in white puts the background at
				// index 0 and the ink at index 1; inverted swaps both.
				Color backColor = inverted ? Color.White : Color.Black;
				Color foreColor = inverted ? Color.Black : Color.White;

				using (Graphics gr = isDIB.CreateGraphics())
				{
					gr.Clear(backColor);
					if (m_loadedImage != null)
					{
						// The same zoom scaling as Draw, so the saved image matches the screen.
						float translatedFactor = ((int)m_zoomLevel + 1) * 0.25F;
						int translatedWidth = (int)(m_loadedImage.Size.Width * translatedFactor);
						int translatedHeight = (int)(m_loadedImage.Size.Height * translatedFactor);
						// Affects only a monochrome loaded image, whose palette is set to the two
						// drawing colours.
						m_loadedImage.SetPalette(backColor, foreColor);
						m_loadedImage.Draw(gr, 0, 0, translatedWidth, translatedHeight, backColor);
						// A colour image drawn into the 1-bit buffer has every bit flipped when
						// the control's BackColor is light.
						if (!m_loadedImage.IsMonochrome)
							isDIB.Invert(this.BackColor);
					}
					// Strokes are forced to the foreground colour whatever their own colours are.
					DrawLines(gr, foreColor, Point.Empty);
					if (withBorder)
					{
						using (Pen pen = CreatePen(foreColor, EffectivePenWidth))
						{
							int offs = 0;
							gr.DrawLine(pen, 0 + offs, 0 + offs, ptImage.Width - 1 - offs, 0 + offs);
							gr.DrawLine(pen, ptImage.Width - 1 - offs, 0 + offs, ptImage.Width - 1 - offs, ptImage.Height - 1 - offs);
							gr.DrawLine(pen, ptImage.Width - 1 - offs, ptImage.Height - 1 - offs, 0 + offs, ptImage.Height - 1 - offs);
							gr.DrawLine(pen, 0 + offs, ptImage.Height - 1 - offs, 0 + offs, 0 + offs);
						}
					}
				}
				// Under Unix GetBits first copies the drawing surface back into the raw bits.
				pImgData = isDIB.GetBits(0, (int)header.info.bmiHeader.biSizeImage);
			}

			// Index 0 shows as BackColor and index 1 as PenColor, or swapped for the inverted
			// type, so the file shows the control's colours.
			header.info.bmiColors[0] = inverted ? new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(PenColor) : new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(BackColor);
			header.info.bmiColors[1] = inverted ? new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(BackColor) : new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(PenColor);

			// The BMP types write file header, info header and two colours; the Binary types write
			// BINARYHEADER only. The pixel rows follow in both.
			if (type == BitmapType.Bmp1 || type == BitmapType.Bmp1Inverted)
			{
				header.Write(iostream);
			}
			else if (type == BitmapType.Binary || type == BitmapType.BinaryStrict)
			{
				BINARYHEADER header1 = new BINARYHEADER();
				header1.Init();
				header1.iWidth = ptImage.Width;
				header1.iHeight = ptImage.Height;
				header1.cBackground = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(BackColor);
				header1.cForeground = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(PenColor);
				header1.Write(iostream);
			}

			if (pImgData != null)
				iostream.Write(pImgData);

			// The writer is flushed but not disposed, so the caller's stream stays open.
			iostream.Flush();
		}

		/// <summary>
		/// Import from bitmap.
		/// </summary>
		/// <param name="image">An <see cref="Image"/> object to load.</param>
		/// <param name="setSize">Value indicating whether the element size is to be adjusted to the size of loaded image; otherwise, only bitmap is loaded and control size won't change.</param>
		public void Load(Image image, bool setSize)
		{
			// Clears without repaint or event and resets zoom to 100%, so the image is drawn at
			// its own size.
			this.Clear(false);
			Zoom(ZoomPercent.Zoom100, false);

			LoadImage(image, setSize);

			Refresh();
		}

		/// <summary>
		/// Import from bitmap.
		/// </summary>
		/// <param name="filename">Filename of the bitmap.</param>
		/// <param name="type">Type of bitmap image.</param>
		/// <param name="setSize">Value indicating whether the element size is to be adjusted to the size of loaded image; otherwise, only bitmap is loaded and control size won't change.</param>
		public void Load(string filename, BitmapType type, bool setSize)
		{
			// FileMode.Open throws when the file does not exist.
			using (FileStream stream = new FileStream(filename, FileMode.Open))
				Load(stream, type, setSize);
		}

		/// <summary>
		/// Import from bitmap.
		/// </summary>
		/// <param name="stream">Input stream.</param>
		/// <param name="type">Type of bitmap image.</param>
		public void Load(Stream stream, BitmapType type)
		{
			Load(stream, type, false);
		}

		/// <summary>
		/// Import from bitmap.
		/// </summary>
		/// <param name="stream">Input stream.</param>
		/// <param name="type">Type of bitmap image.</param>
		/// <param name="setSize">Value indicating whether the element size is to be adjusted to the size of loaded image; otherwise, only bitmap is loaded and control size won't change.</param>
		public void Load(Stream stream, BitmapType type, bool setSize)
		{
			Clear(false);
			Zoom(ZoomPercent.Zoom100, false);

			if (type != BitmapType.SVG)
				LoadBmp(stream, setSize, type);
			else
				LoadSVG(stream, setSize);

			Refresh();
		}

		private void LoadSVG(Stream stream, bool setSize)
		{
			// Paths are appended to the stroke list, already emptied by Load.
			SVG.PointF? viewport = SVG.Parser.Load(stream, m_segments);

			if (setSize && viewport.HasValue)
			{
				// Viewport sizes are truncated, so 200.7 becomes 200.
				Size imageSize = new Size((int)viewport.Value.X, (int)viewport.Value.Y);

				if (!this.ImageSizeCustom)
					this.SetContentSize(imageSize);
				else
					this.ImageSize = imageSize;
			}
		}

		private void LoadBmp(Stream stream, bool setSize, BitmapType type)
		{
			BinaryReader iostream = new BinaryReader(stream);

			bool inverted = type == BitmapType.Bmp1Inverted;

			Color pcrBack = BackColor;
			Color pcrFore = PenColor;

			BMPHEADER header = new BMPHEADER();
			header.Init();

			byte[] pImgData = null;
			int width = 0, height = 0;

			switch (type)
			{
				case BitmapType.Bmp1:
				case BitmapType.Bmp1Inverted:
					header.Read(iostream);
					width = header.info.bmiHeader.biWidth;
					// The signed height stays in header.info, so InkBoxImage keeps the file's row
					// order.
					height = Math.Abs(header.info.bmiHeader.biHeight);
					if (header.info.bmiHeader.biSizeImage == 0)
					{
						// BMP files may store 0 here for uncompressed data; a 1-bit 200×80 image
						// computes to 28 × 80 = 2240 bytes.
						header.info.bmiHeader.biSizeImage = (uint)InkBoxImage.GetStride(width, header.info.bmiHeader.biBitCount) * (uint)height;
					}
					pImgData = iostream.ReadBytes((int)header.info.bmiHeader.biSizeImage);
					// With at least two palette colours in use the file sets the control's
					// colours; otherwise the current BackColor and PenColor stay.
					if (header.info.bmiHeader.biClrUsed >= 2)
					{
						pcrBack = inverted ? header.info.bmiColors[1].ToColor() : header.info.bmiColors[0].ToColor();
						pcrFore = inverted ? header.info.bmiColors[0].ToColor() : header.info.bmiColors[1].ToColor();
					}
					break;
				case BitmapType.Binary:
				case BitmapType.BinaryStrict:
					BINARYHEADER header1 = new BINARYHEADER();
					header1.Read(iostream);

					int origWidth = header1.iWidth;
					width = header1.iWidth;
					height = header1.iHeight;
					// The same 1-bit row size rule as SaveBmp.
					if (origWidth % 8 == 0)
						origWidth /= 8;
					else
						origWidth = (origWidth / 8) + 1;

					if (origWidth % 4 != 0)
						origWidth += (4 - (origWidth % 4));

					header.header.bfSize = header.header.bfOffBits + (uint)(origWidth * height);
					header.info.bmiHeader.biWidth = width;
					// Mirrors SaveBmp so a BinaryStrict file loads with the same top-down row
					// order.
					header.info.bmiHeader.biHeight = type == BitmapType.BinaryStrict ? -height : height;
					header.info.bmiHeader.biSizeImage = (uint)(origWidth * height);
					header.info.bmiColors[0] = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(Color.Black);
					header.info.bmiColors[1] = new Renvaren.UIElements.Internals.NativeMethods.RGBQUAD(Color.White);

					// Everything left in the stream is pixel data; SetBits copies no more than the
					// buffer holds.
					pImgData = iostream.ReadBytes((int)(iostream.BaseStream.Length - iostream.BaseStream.Position));

					pcrFore = header1.cForeground.ToColor();
					pcrBack = header1.cBackground.ToColor();
					break;
				default:
					break;
			}

			m_loadedImage = new InkBoxImage(header.info, inverted);
			if (m_loadedImage != null)
			{
				// From here on the control counts as not empty, even before any stroke exists.
				m_loadedImage.SetBits(pImgData, 0, (int)header.info.bmiHeader.biSizeImage);
				m_isEmpty = false;
			}
			Size imageSize = new Size(width, height);
			if (setSize)
			{
				if (!this.ImageSizeCustom)
					this.SetContentSize(imageSize);
				else
					this.ImageSize = imageSize;
			}
			// Colours are set last; PenColor also recolours strokes, of which none remain after
			// Clear.
			BackColor = pcrBack;
			PenColor = pcrFore;
		}

		private void LoadImage(Image image, bool setSize)
		{
			// Wraps the caller's image by reference, so it must stay alive and undisposed while
			// loaded.
			m_loadedImage = new InkBoxImage(image);
			if (m_loadedImage != null)
			{
                m_isEmpty = false;
				Size imageSize = m_loadedImage.Size;
				if (setSize)
				{
					if (!this.ImageSizeCustom)
						this.SetContentSize(imageSize);
					else
						this.ImageSize = imageSize;
				}
			}
		}

		#region SetDefaultAppearance

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			// Defaults to a white background with top-left text.
			p.m_brush.BackColor = Color.White;
			UIAppearance.SetForeColor(ref p.Disabled, style.DefaultColors.DisabledText);
			m_textAlignment = Drawing.Alignment.TopLeft;
		}
		#endregion
		#endregion

		#region PRIVATE METHODS
		#region DRAW (PUBLIC METHODS)
		private void Clear(bool refresh)
		{
			// The loaded image is owned by the control and disposed here.
			if (m_loadedImage != null)
				m_loadedImage.Dispose();
			m_loadedImage = null;

			m_isEmpty = true;
			m_segments.Clear();
			m_redoSegments.Clear();

			if (refresh)
				Refresh();
		}

		/// <summary>
		/// Optionally clears to BackColor, then draws the loaded image scaled by the zoom factor at
		/// offset, then every stroke at offset.
		/// </summary>
		private void Draw(Graphics gr, bool drawBackground, Point offset)
		{
			Rectangle rectangle = this.ContentRectangle;
			Size imageSize = ImageSize;
			if (imageSize.Width < rectangle.Width) imageSize.Width = rectangle.Width;
			if (imageSize.Height < rectangle.Height) imageSize.Height = rectangle.Height;

			if (drawBackground)
				gr.Clear(BackColor);

			if (m_loadedImage != null)
			{
				// At Zoom50, (1 + 1) × 0.25 = 0.5, so a 200×80 image is drawn at 100×40.
				float translatedFactor = ((int)m_zoomLevel + 1) * 0.25F;
				int translatedWidth = (int)(m_loadedImage.Size.Width * translatedFactor);
				int translatedHeight = (int)(m_loadedImage.Size.Height * translatedFactor);
				// The palette is refreshed on each draw so a monochrome image follows the current
				// colours.
				m_loadedImage.SetPalette(BackColor, PenColor);
				// BackColor is drawn as transparent, so text painted earlier by OnPaint shows
				// through background pixels.
				m_loadedImage.Draw(gr, offset.X, offset.Y, translatedWidth, translatedHeight, BackColor);
			}

			this.DrawLines(gr, null, offset);
		}

		/// <summary>
		/// Draws one live segment straight onto the element, converting content coordinates to
		/// element coordinates by adding ContentLocation and, with a custom size, subtracting the
		/// scroll position.
		/// </summary>
		private void DrawLine(Point p1, Point p2)
		{
			using (UIGraphics uig = this.CreateGraphicsEx())
			{
				Point location = this.ContentLocation;
				if (this.ImageSizeCustom)
					location.Offset(-this.ScrollPosition.X, -this.ScrollPosition.Y); 

				Point scrl1P1 = new Point(p1.X + location.X, p1.Y + location.Y);
				Point scrl1P2 = new Point(p2.X + location.X, p2.Y + location.Y);

				DrawLine(uig.Graphics, scrl1P1.X, scrl1P1.Y, scrl1P2.X, scrl1P2.Y);
			}
		}

		/// <summary>
		/// Uses PenColor and the effective width, clipped to the content rectangle, which is
		/// converted to container coordinates on CE.
		/// </summary>
		private void DrawLine(Graphics gr, int x1, int y1, int x2, int y2)
		{
			using (Pen pen = CreatePen(null, EffectivePenWidth))
			using (Region contentDrawRgn = new Region(NativeMethods.UnderCE ? ElementToContainer(ContentRectangle) : ContentRectangle))
			{
				gr.Clip = contentDrawRgn;
				gr.DrawLine(pen, x1, y1, x2, y2);
				gr.ResetClip();
			}
		}

		/// <summary>
		/// With no forced colour each stroke keeps its own colour; the width always comes from the
		/// stroke. Points are truncated to whole pixels and shifted by offset.
		/// </summary>
		private void DrawLines(Graphics dest, Color? forceColor, Point offset)
		{
			using (Pen pen = CreatePen(forceColor, EffectivePenWidth))
			{
				for (int i = 0; i < m_segments.Count; ++i)
				{
					IList<SVG.PointF> points = m_segments[i].PathData;

					if (points.Count > 0)
					{
						if (!forceColor.HasValue)
							pen.Color = m_segments[i].Color;
						pen.Width = m_segments[i].Width;

						Point[] tempPoints = new Point[points.Count];

						for (int j = 0; j < tempPoints.Length; ++j)
							tempPoints[j] = new Point((int)points[j].X + offset.X, (int)points[j].Y + offset.Y);

						dest.DrawLines(pen, tempPoints);
					}
				}
			}
		}
		#endregion

		private delegate SVG.PointF PointOpFunction(SVG.PointF p);

		/// <summary>
		/// A null colour means PenColor. Round caps make single segments look like pen strokes. If
		/// setting the caps fails, the pen is disposed before the exception goes on; the caller
		/// owns a returned pen.
		/// </summary>
		private Pen CreatePen(Color? forceColor, float width)
		{
			Pen pen = new Pen(forceColor ?? PenColor, width);
			try
			{
				pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
				pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
				return pen;
			}
			catch
			{
				pen.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Replaces every point of every stroke in place; nothing is repainted here.
		/// </summary>
		private void ApplyPointOperation(PointOpFunction pointOp)
		{
			foreach (SVG.SVGPathInfo pi in m_segments)
				for (int i = 0; i < pi.PathData.Count; ++i)
					pi.PathData[i] = pointOp(pi.PathData[i]);
		}

		private void Zoom(ZoomPercent zoom, bool refresh)
		{
			// The factor is relative to the current level: from Zoom100 (1.0) to Zoom200 (2.0) it
			// is 2, and back again 0.5.
			float prevZoomFactor = ((int)m_zoomLevel + 1) * 0.25F;
			float zoomFactor = ((int)zoom + 1) * 0.25F;

			m_zoomLevel = zoom;

			float factor = zoomFactor / prevZoomFactor;
			ScaleStrokes(factor);
			// Strokes and the stored image size scale by the same factor; the loaded bitmap is not
			// rescaled here but drawn at the absolute zoom factor.
			ImageSize = new Size((int)(m_imageSize.Width * factor), (int)(m_imageSize.Height * factor));

			if (refresh)
				Refresh();
		}

		private void RotateCW(int height)
		{
			// Steps the level up modulo 4, so Angle270 wraps to Angle0.
			int step = ((int)m_rotateLevel) + 1;
			if (step < 0)
			{
				step = 3 - (Math.Abs(step + 1) % 4);
			}
			m_rotateLevel = (RotateAngle)(step % 4);

			ApplyPointOperation(delegate(SVG.PointF p) 
			{
				// Turns (x, y) into (height − y, x); with height 80, (10, 5) becomes (75, 10).
				return new SVG.PointF(height - p.Y, p.X);
			});
		}

		private void RotateCCW(int width)
		{
			// Steps the level down, with −1 wrapping to 3, so Angle0 goes to Angle270.
			int step = ((int)m_rotateLevel) - 1;
			if (step < 0)
			{
				step = 3 - (Math.Abs(step + 1) % 4);
			}
			m_rotateLevel = (RotateAngle)(step % 4);

			ApplyPointOperation(delegate(SVG.PointF p) 
			{
				// Turns (x, y) into (y, width − x); with width 200, (10, 5) becomes (5, 190).
				return new SVG.PointF(p.Y, width - p.X);
			});
		}

		/// <summary>
		/// With AutoRotate on, compares whether the stored image and the new content are taller
		/// than wide. A change turns strokes and bitmap a quarter, counterclockwise going from tall
		/// to wide and clockwise the other way, then stores the new size: the swapped custom size
		/// or the content size. A 200×80 image in 80×200 content turns clockwise about 80 and
		/// becomes 80×200.
		/// </summary>
		private void HandleAutoResizeAndScale()
		{
			SizeF factor = new SizeF(m_imageSize.Width, m_imageSize.Height);

			if (AutoRotate)
			{
				Size currentSize = ContentSize;

				// True when taller than wide; a square counts as wide.
				bool initialWidth = m_imageSize.Width < m_imageSize.Height;
				bool currentWidth = currentSize.Width < currentSize.Height;

				if (initialWidth ^ currentWidth)
				{
					factor.Width = m_imageSize.Height;
					factor.Height = m_imageSize.Width;
				}

				if (initialWidth && !currentWidth)
				{
					RotateCCW(m_imageSize.Width);
					if (m_loadedImage != null)
					{
						m_loadedImage.RotateFlip(RotateAngle.Angle270);
					}
				}
				else if (!initialWidth & currentWidth)
				{
					RotateCW(ImageSizeCustom ? (int)factor.Width : currentSize.Width);
					if (m_loadedImage != null)
					{
						m_loadedImage.RotateFlip(RotateAngle.Angle90);
					}
				}

				m_imageSize.Width = ImageSizeCustom ? (int)factor.Width : currentSize.Width;
				m_imageSize.Height = ImageSizeCustom ? (int)factor.Height : currentSize.Height;
			}
		}

		private void UpdateDocumentSize()
		{
			// Scrolling is off unless a custom image is larger than the content on some axis: a
			// 400×300 image in 200×300 content scrolls horizontally only.
			TouchScrollDirection = ScrollDirection.None;
			if (this.ImageSizeCustom)
			{
				ScrollDirection scrollDirection = ScrollDirection.None;
				Size size = this.ContentSize;
				Size imageSize = this.ImageSize;
				
				if (imageSize.Width > size.Width)
					scrollDirection |= ScrollDirection.Horizontal;
				
				if (imageSize.Height > size.Height)
					scrollDirection |= ScrollDirection.Vertical;

				TouchScrollDirection = scrollDirection;
				//Disable direct connection if scrolling is applied (more than one scroll direction active) and text is exists.
				DisableScrollDC = (TouchScrollDirection != ScrollDirection.None) && !String.IsNullOrEmpty(this.Text);
			}

			// The document always takes the image size, custom or not.
			SetDocument(this.ImageSize);
		}

		private void SetContentSize(Size size)
		{
			// The size given is for the content, so border and padding are added to get the
			// element size.
			AddBorderAndPadding(ref size);
			Size = size;
		}

		private void OnImageSizeChanged()
		{
			this.UpdateDocumentSize();
			Invalidate();
		}
		#endregion

		/// <summary>
		/// Zero means EffectivePenWidth uses the DPI-based default.
		/// </summary>
		private float m_penWidth;
		private bool m_imageSizeCustom;
		private Size m_imageSize;
		private bool m_autoRotate;
		/// <summary>
		/// The last point drawn during a stroke, the start of the next live segment.
		/// </summary>
		private Point m_lastPositon = new Point(0, 0);
		/// <summary>
		/// Cleared by loading a bitmap and set again by Clear(bool); strokes are counted separately
		/// through m_segments.
		/// </summary>
		private bool m_isEmpty = true;
		private bool m_mouseDown;
		private InkBoxImage m_loadedImage;

		/// <summary>
		/// Computed once for the process from the DPI width relative to 96.
		/// </summary>
		private static float m_defaultPenWidth = (Renvaren.Drawing.GraphicsEx.CurrentDpi.Width / 96);

		private List<SVG.PointF> m_currentLine = new List<SVG.PointF>();

		/// <summary>
		/// Committed strokes in drawing order; the last entry is the one Undo removes, and
		/// m_redoSegments holds undone strokes with the newest last.
		/// </summary>
		private List<SVG.SVGPathInfo> m_segments = new List<SVG.SVGPathInfo>();
		private List<SVG.SVGPathInfo> m_redoSegments = new List<SVG.SVGPathInfo>();

		private Color m_penColor = Color.Black;

		private ZoomPercent m_zoomLevel = ZoomPercent.Zoom100;
		/// <summary>
		/// Starts at Angle270, so the first RotateCW turns the level to Angle0.
		/// </summary>
		private RotateAngle m_rotateLevel = RotateAngle.Angle270;

		#region SVG PARSER
		/// <summary>
		/// The specification of the collection of segments is according to the SVG specification, with the following additional restrictions:
		/// 1. The format is SVG 1.1, version for mobile devices (basic/tiny)
		/// 2. The file contains one or more path elements, optionally within group elements.
		/// 3. The path element's d attribute is made up of one MoveTo command followed by one or more explicit LineTo commands.
		/// For example: <path fill="none" stroke-width="3" stroke-linecap="round" stroke-linejoin="round" stroke="#000000" d="M29,240l193-133 ... "/>
		/// </summary>
		public class SVG
		{
			#region CLASSES
			/// <summary>
			/// A lightweight point of floats used for stored strokes, independent of the drawing
			/// library's PointF.
			/// </summary>
			public struct PointF
			{
				private float m_x;
				private float m_y;

				public float X { get { return m_x; } set { m_x = value; } }
				public float Y { get { return m_y; } set { m_y = value; } }

				public static readonly SVG.PointF Empty;
				/// <summary>
				/// True only when both coordinates are exactly zero.
				/// </summary>
				public bool IsEmpty { get { return ((this.m_x == 0.0f) && (this.m_y == 0.0f)); } }

				public PointF(float x, float y)
				{
					m_x = x;
					m_y = y;
				}

				#region Overrides
				public override int GetHashCode()
				{
					return base.GetHashCode();
				}

				/// <summary>
				/// Compares both coordinates exactly, with no tolerance for rounding.
				/// </summary>
				public override bool Equals(object obj)
				{
					if (!(obj is SVG.PointF))
						return false;
					SVG.PointF p = (SVG.PointF)obj;
					return (p.X == this.X) && (p.Y == this.Y);
				}

				public static bool operator ==(SVG.PointF p1, SVG.PointF p2)
				{
					return p1.X == p2.X && p1.Y == p2.Y;
				}

				public static bool operator !=(SVG.PointF p1, SVG.PointF p2)
				{
					return !(p1 == p2);
				}
				#endregion
			}

			/// <summary>
			/// One stroke: its colour, its width and the points drawn as a connected polyline; new
			/// instances start with width 1 and an empty point list.
			/// </summary>
			public class SVGPathInfo
			{
				public Color Color { get; set; }
				public float Width { get; set; }
				public IList<SVG.PointF> PathData { get; set; }

				public SVGPathInfo()
				{
					PathData = new List<SVG.PointF>();
					Width = 1f;
				}
			}
			#endregion

			#region PARSER
			internal class Parser
			{

				#region Basic file format
				private static string cPathElementName = "path";
				private static string cSvgElementName = "svg";

				private static string cStrokeWidthAttribute = "stroke-width";
				private static string cViewBoxAttribute = "viewBox";
				private static string cPathDataAttribute = "d";
				private static string cStrokeColorAttribute = "stroke";

				private static string cPathDataBegin = "M";

				/// <summary>
				/// Init expects the opening MoveTo, the coordinate states read numbers,
				/// ExecuteCommand appends the point, and ReadNextCommandOrCoordinates chooses what
				/// to read next.
				/// </summary>
				private enum PathDataParserStates
				{
					Init = 0,
					ReadCoordinatePair = 1,
					ReadSingleCoordinate = 2,
					ReadWhiteSpace = 3,
					ReadNextCommandOrCoordinates = 4,
					ExecuteCommand = 5
				};

				/// <summary>
				/// Named colours are matched without regard to case and hold RGB values without
				/// alpha.
				/// </summary>
				private static Dictionary<string, int> sColorNameValues = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) 
					{
						{ "aqua",    65535},	{ "black",  	 0},	{ "blue",    255},	{ "fuchsia", 16711935},	{ "gray",    8421504}, 
						{ "green",   32768},	{ "lime",    65280},	{ "maroon", 8388608},	{ "navy", 		 128},	{ "olive",   7048739},
						{ "purple",8388736},	{ "red",   16711680},	{ "silver",12632256},	{ "teal",		32896},	{ "white",  16777215},
						{ "yellow",16776960}
					};

				#endregion
				#region Load and save
				/* Loads paths from the input stream that should provide the SVG content in UTF8 format.
				 * Returns the viewport size, or null if none was found.
				 */
				public static PointF? Load(Stream input, IList<SVG.SVGPathInfo> paths)
				{
					// Reads element by element: each path element anywhere in the tree, groups
					// included, is appended, and each svg element's viewBox replaces the viewport,
					// so the last one wins.
					using (XmlReader reader = XmlReader.Create(input))
					{
						PointF? viewport = null;

						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.Element)
							{
								if (reader.LocalName == cPathElementName)
								{
									LoadPathElement(reader, paths);
								}
								else if (reader.LocalName == cSvgElementName)
								{
									viewport = ReadViewPort(reader);
								}
							}
						}

						return viewport;
					}
				}

				/* Saves points of a signature to the output stream in SVG format */
				private static string cSVGHeaderFmt = "<?xml version=\"1.0\" standalone=\"no\"?>\r\n" +
													  "<svg xmlns=\"http://www.w3.org/2000/svg\" baseProfile=\"tiny\" viewBox=\"0, 0, {0}, {1}\">\r\n";

				private static string cSVGPathFmt = "\t\t<path d=\"{0}\" fill=\"none\" stroke-width=\"{1}\" stroke=\"{2}\" />\r\n";

				private static string cSVGFooter = "</svg>";

				/// <summary>
				/// A null list writes nothing; paths without points are skipped, and colours lose
				/// their alpha.
				/// </summary>
				public static void Save(Stream output, IList<SVG.SVGPathInfo> paths, PointF viewport)
				{
					if (paths == null)
						return;

					// Invariant culture keeps '.' as the decimal point in sizes and widths
					// whatever the machine's culture is.
					StringBuilder builder = new StringBuilder(String.Format(CultureInfo.InvariantCulture, cSVGHeaderFmt, viewport.X, viewport.Y));

					foreach (SVG.SVGPathInfo pi in paths)
					{
						string pathData = ConstructPathData(pi.PathData);

						if (pathData != null)
						{
							string sColor = GetColorStringValue(pi.Color.ToArgb());
							builder.AppendFormat(CultureInfo.InvariantCulture, cSVGPathFmt,
								pathData, pi.Width, sColor);
						}
					}

					builder.Append(cSVGFooter);
					byte[] utf8Content = new UTF8Encoding().GetBytes(builder.ToString());
					// A null output stream is skipped after the text has been built.
					if (output != null)
						output.Write(utf8Content, 0, utf8Content.Length);
				}

				/// <summary>
				/// Reads four numbers from viewBox, skipping empty tokens left by adjacent
				/// separators, and returns (third − first, fourth − second): "0, 0, 200, 80" gives
				/// 200×80. A parse failure or a non-positive size leaves null.
				/// </summary>
				private static PointF? ReadViewPort(XmlReader reader)
				{
					PointF? viewport = null;

					string viewBox = reader.GetAttribute(cViewBoxAttribute);
					if (viewBox != null)
					{
						string[] coords = viewBox.Split(new char[] { ' ', ',' });
						float[] values = new float[4];

						for (int i = 0, j = 0; i < coords.Length; ++i)
						{
							if (String.IsNullOrEmpty(coords[i]))
								continue;

							if (!TryParseFloat(coords[i], out values[j]))
								break;

							if (++j == 4)
							{
								PointF pVP = new PointF(values[2] - values[0], values[3] - values[1]);
								if ((pVP.X > 0.0) && (pVP.Y > 0.0))
									viewport = pVP;
								break;
							}
						}
					}

					return viewport;
				}

				/// <summary>
				/// A path with no d attribute or unparsable data is skipped. Width defaults to 1
				/// and colour to black, and alpha is forced opaque.
				/// </summary>
				private static void LoadPathElement(XmlReader reader, IList<SVG.SVGPathInfo> paths)
				{
					int color = 0;
					float width = 1.0f;

					string atrib = reader.GetAttribute(cPathDataAttribute);
					if (atrib == null)
						return;

					IList<PointF> points = ParsePathData(atrib);
					if (points == null)
						return;

					atrib = reader.GetAttribute(cStrokeWidthAttribute);
					if ((atrib != null) && !TryParseFloat(atrib, out width))
						width = 1.0f;

					atrib = reader.GetAttribute(cStrokeColorAttribute);
					if (atrib != null)
						color = TryParseColor(atrib);

					paths.Add(new SVG.SVGPathInfo()
					{
						Width = width,
						Color = Color.FromArgb(unchecked((int)0xFF000000) | color),
						PathData = points,
					});
				}

				/// <summary>
				/// Parses a single MoveTo followed by line commands into absolute points. For
				/// "M29,240l193-133": M reads (29, 240) and adds it, l reads 193 then −133 after no
				/// separator, and the relative command adds (222, 107). Returns null for data not
				/// starting with M or containing a second M.
				/// </summary>
				private static IList<PointF> ParsePathData(string data)
				{
					IList<PointF> points = new List<PointF>();

					PointF newPoint = new PointF{ X = 0.0f, Y = 0.0f };
					PointF currentPosition = new PointF{ X = 0.0f, Y = 0.0f };
					char currentCommand = '-';
					int p = 0, length = data.Length;
					int prevP = -1;
					float singleCoord = 0.0f;

					PathDataParserStates state = PathDataParserStates.Init;

					p = SkipWhitespace(data, p);
					while (p < length)
					{
						char c = data[p];

						switch (state)
						{
							case PathDataParserStates.Init:
								switch (c)
								{
									case 'M':
									case 'm':
										// Even a lower-case m is treated as absolute here, which
										// gives the same point because the position starts at the
										// origin.
										p = SkipWhitespace(data, p + 1);
										state = PathDataParserStates.ReadCoordinatePair;
										currentPosition.X = 0.0f; currentPosition.Y = 0.0f; singleCoord = 0.0f;
										currentCommand = 'M';
										break;
									default:
										return null;
								}
								break;
							case PathDataParserStates.ReadCoordinatePair:
								{
									float value;
									p = ReadNumber(data, p, out value);
									newPoint.X = value;
									if (p < length)
										p = SkipWhitespace(data, p);
									if (p < length)
										if (data[p] == ',')
											p = SkipWhitespace(data, p + 1);
									// If the data ends after the X value, Y stays 0.
									if (p < length)
									{
										p = ReadNumber(data, p, out value);
										newPoint.Y = value;
									}
									state = PathDataParserStates.ExecuteCommand;
								}
								break;
							case PathDataParserStates.ReadSingleCoordinate:
								{
									p = ReadNumber(data, p, out singleCoord);
									state = PathDataParserStates.ExecuteCommand;
								}
								break;
							case PathDataParserStates.ExecuteCommand:
								{
									currentPosition = ExecuteCommand(currentCommand, newPoint, currentPosition, singleCoord, points);
									state = PathDataParserStates.ReadNextCommandOrCoordinates;
									newPoint.X = 0.0f; newPoint.Y = 0.0f; singleCoord = 0.0f;
									break;
								}
							case PathDataParserStates.ReadNextCommandOrCoordinates:
								p = SkipWhitespace(data, p);
								if (p < length)
								{
									c = data[p];

									if ((c == 'L') || (c == 'l'))
									{
										currentCommand = c;
										state = PathDataParserStates.ReadCoordinatePair;
										++p;
									}
									else if ((c == 'H') || (c == 'h') || (c == 'V') || (c == 'v'))
									{
										currentCommand = c;
										state = PathDataParserStates.ReadSingleCoordinate;
										++p;
									}
									else if ((c == 'z') || (c == 'Z'))
									{
										// A close command ends parsing; no closing point back to
										// the start is added.
										p = length;
									}
									else if ((c == 'M') || (c == 'm'))
									{
										// Failure - path data may have only 1 MoveTo command, which is in the beginning
										// If an additional MoveTo command is required, create a new path object
										return null;
									}
									else if ((c == 'A') || (c == 'a') || (c == 'Q') || (c == 'q') || (c == 'T') || (c == 't') 
											 || (c == 'C') || (c == 'c') || (c == 'S') || (c == 's'))
									{
										// Path commands we don't support, so we'll produce a decent approximation
										// by replacing them with explicit line-drawing commands
										currentCommand = (c > 'Z') ? 'l' : 'L';
										state = PathDataParserStates.ReadCoordinatePair;
										++p;
									}
									else
									{
										// Syntax error
										if (prevP == p)
											return null;
										// A bare number after a command repeats it, as in "M10,10
										// 20,20", where the second pair becomes an absolute line.
										// prevP remembers the position so that returning here
										// twice without progress ends with null instead of
										// looping; a comma is stepped over.
										if (c != ',')
											prevP = p;
										else
											++p;

										if ((currentCommand == 'M') || (currentCommand == 'm'))
										{
											currentCommand = 'L';
											state = PathDataParserStates.ReadCoordinatePair;
										}
										else
										{
											switch (currentCommand)
											{
												case 'L':
												case 'l':
													state = PathDataParserStates.ReadCoordinatePair;
													break;
												default:
													state = PathDataParserStates.ReadSingleCoordinate;
													break;
											}
										}
									}

									p = SkipWhitespace(data, p);
								}
								break;
						}
					}

					// The loop exits before the ExecuteCommand state runs when the data ends right
					// after the last number, so the pending point is added here.
					if (state == PathDataParserStates.ExecuteCommand)
						ExecuteCommand(currentCommand, newPoint, currentPosition, singleCoord, points);

					return points;
				}

				/// <summary>
				/// H and V take one coordinate and keep the other from the current point; other
				/// lower-case commands are relative to the current point, and upper-case ones are
				/// absolute. The returned point becomes the new current position.
				/// </summary>
				private static PointF ExecuteCommand(char command, PointF newPoint, PointF currentPoint, float singleCoord, IList<PointF> points)
				{
					if ((command == 'V') || (command == 'v'))
					{
						newPoint.X = currentPoint.X;
						newPoint.Y = (command == 'V') ? singleCoord : (currentPoint.Y + singleCoord);
					}
					else if ((command == 'H') || (command == 'h'))
					{
						newPoint.X = (command == 'H') ? singleCoord : (currentPoint.X + singleCoord);
						newPoint.Y = currentPoint.Y;
					}
					else if (command > 'Z')
					{
						newPoint.X += currentPoint.X;
						newPoint.Y += currentPoint.Y;
					}

					points.Add(newPoint);
					return newPoint;
				}

				private static int SkipWhitespace(string data, int pos)
				{
					for (int l = data.Length; pos < l; ++pos)
					{
						char c = data[pos];
						if ((c != ' ') && (c != '\t') && (c != '\r') && (c != '\n'))
							break;
					}

					return pos;
				}

				/// <summary>
				/// Scans an optional sign, digits, one decimal point and an exponent with its own
				/// sign, then parses the scanned text. Returns the position after the number, so
				/// "-133,5" yields −133 and stops at the comma; with nothing scanned the position
				/// does not move and the number is 0.
				/// </summary>
				private static int ReadNumber(string data, int pos, out float number)
				{
					number = 0.0f;

					try
					{
						int iStart = pos;
						int l = data.Length;
						int iSubStart = pos;

						int seenDecimal = 0;
						int seenDigits = 0;

						for (; pos < l; ++pos)
						{
							char c = data[pos];
							if ((pos == iSubStart) && ((c == '-') || (c == '+')))
								continue;
							else if ((c >= '0') && (c <= '9'))
								++seenDigits;
							else if ((c == '.') && (seenDecimal == 0))
								seenDecimal = 1;
							else if (((c == 'e') || (c == 'E')) && ((seenDecimal != 2) && (seenDigits > 1)))
							{
								seenDecimal = 2;
								iSubStart = pos + 1;
							}
							else
								break;
						}

						TryParseFloat(data.Substring(iStart, pos - iStart), out number);
					}
					catch { }

					return pos;
				}

				/// <summary>
				/// Writes "M" and then every point as x,y separated by spaces, so every pair after
				/// the first reads back as an implicit absolute line: (29,240),(222,107) gives "M
				/// 29,240 222,107". No points gives null.
				/// </summary>
				private static string ConstructPathData(IList<PointF> points)
				{
					if (points.Count > 0)
					{
						StringBuilder pathData = new StringBuilder(cPathDataBegin);

						foreach (PointF point in points)
						{
							pathData.Append(' ');
							pathData.Append(point.X.ToString(CultureInfo.InvariantCulture));
							pathData.Append(',');
							pathData.Append(point.Y.ToString(CultureInfo.InvariantCulture));
						}

						return pathData.ToString();
					}

					return null;
				}

				/// <summary>
				/// Three-digit hex is doubled, so "#f00" becomes "#ff0000". Bad hex, "rgb(" forms
				/// and unknown names all give 0, which LoadPathElement turns into opaque black.
				/// </summary>
				private static int TryParseColor(string strColor)
				{
					int retValue = 0;

					if ((strColor.Length > 0) && (strColor[0] == '#'))
					{ 
						if (strColor.Length == 4)
							strColor = "#" + strColor[1] + strColor[1] + strColor[2] + strColor[2] + strColor[3] + strColor[3];

						if (strColor.Length == 7)
						{
							try {
								retValue = Convert.ToInt32(strColor.Substring(1), 16);
							}
							catch { retValue = 0; }
						}
					}
					else if (!strColor.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase))
						if (!sColorNameValues.TryGetValue(strColor, out retValue))
							retValue = 0;

					return retValue;
				}

				private static string GetColorStringValue(int color)
				{
					// Drops the alpha and writes six lower-case hex digits, so opaque red gives
					// "#ff0000".
					return String.Format(CultureInfo.InvariantCulture, "#{0:x6}", color & 0xFFFFFF);
				}

				/// <summary>
				/// Parses with the invariant culture, so "1.5" works on any machine; on failure it
				/// returns false with value 0.
				/// </summary>
				private static bool TryParseFloat(string strFloat, out float value)
				{
					bool success = true;

					value = 0.0f;

					try
					{
						value = float.Parse(strFloat, CultureInfo.InvariantCulture);
					}
					catch
					{
						success = false;
					}

					return success;
				}
				#endregion
			}
			#endregion
		}
		#endregion
	}
}
