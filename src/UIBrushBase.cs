/*
 * Paints an element's background and border from a fill colour, an optional gradient, an optional
 * image and optional rounded corners. SetDelegates turns the current brushes into BrushFlags bits
 * and points the public Fill and Draw delegates at one of the private painters. SetPen and
 * SetBackBrush change brushes without touching the flags, so SetDelegates has to run afterwards
 * before painting follows the change. Painters limit their work to the event's clip rectangle, use
 * Graphics for opaque colours and blend semi-transparent colours into the event's VirtualBuffer.
 * Rounded solid and alpha fills are built from a corner bitmap, while rounded gradients and images
 * are clipped to a corner region; m_tmpFlags carries per-paint state such as whether the border
 * was already drawn.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Renvaren.ComponentModel;
using Renvaren.Drawing;
using Renvaren.Serialization;

namespace Renvaren.UIElements
{
	public class UIBrushBase
	{
		/// <summary>
		/// Signature shared by every painter; the rectangle is the element's outer bounds with the
		/// border included, since the fill painters inset it by the border thickness themselves.
		/// </summary>
		public delegate void DrawDelegate(UIPaintEventArgs e, Rectangle r);

		/// <summary>
		/// Shared by all instances and used until a different colour is set. SetPen and
		/// SetBackBrush compare by reference against these objects and never dispose them.
		/// </summary>
		internal static Color m_defaultBorderColor = SystemColors.WindowFrame;
		internal static SolidBrush m_defaultBorderBrush = new SolidBrush(m_defaultBorderColor);
		internal static SolidBrush m_emptyBrush = new SolidBrush(Color.Transparent);

		/// <summary>
		/// Each instance starts on the shared objects. A private SolidBrush is created only for a
		/// non-default colour, and it is disposed when the colour goes back to the default.
		/// </summary>
		internal SolidBrush m_brush = m_emptyBrush;
		internal SolidBrush m_borderBrush = m_defaultBorderBrush;
		/// <summary>
		/// Each stays null until set. SetDelegates treats the gradient as present only when CanDraw
		/// is true, and the image only when the image brush holds an image.
		/// </summary>
		internal RoundCorner m_corner;
		internal GradientColor m_gradient;
		internal UIImageBrush m_imageBrush;

		/// <summary>
		/// Describes what the brush paints and is rebuilt by SetDelegates; the painters read these
		/// bits instead of inspecting the brushes again.
		/// </summary>
		internal BrushFlags m_flags = BrushFlags.IsTransparent | BrushFlags.ImageShared;

		/// <summary>
		/// Starts at -1. The fill painters inset only when it is above 0, and HasBorder also needs
		/// it above 0, so -1 and 0 both mean no border.
		/// </summary>
		internal short m_borderThickness = -1;

		/// <summary>
		/// Per-paint state such as border done or round clip active, kept apart from m_flags so
		/// SetDelegates does not wipe it.
		/// </summary>
		internal BrushFlagsEx m_tmpFlags;

		/// <summary>
		/// Fill paints only the background, while Draw also paints the border when HasBorder is
		/// set. With no border, SetDelegates makes Draw the same delegate as Fill.
		/// </summary>
		public DrawDelegate Fill;
		public DrawDelegate Draw;

		public UIBrushBase()
		{
			// Until SetDelegates runs, both delegates paint nothing.
			Fill = Draw = new DrawDelegate(NoDraw);
		}

		public static bool IsNull(UIBrushBase b)
		{
			// A null reference is treated like an empty brush; otherwise the NotEmpty bit decides.
			return b == null || (b.m_flags & BrushFlags.NotEmpty) == 0;
		}

		public static bool IsTransparentBrush(UIBrushBase b)
		{
			// A null brush counts as transparent. SetDelegates sets this bit for alpha fills, for
			// no fill, for images without a solid fill and for rounded corners, because each of
			// these leaves what lies beneath partly visible.
			return b == null || (b.m_flags & BrushFlags.IsTransparent) != 0;
		}

		public static bool IsGradientBrush(UIBrushBase b)
		{
			// Compares the masked bits with the whole Gradient value. Elsewhere the same mask also
			// yields the solid and alpha cases, so a non-zero test would not be enough.
			return b != null && (b.m_flags & BrushFlags.Gradient) == BrushFlags.Gradient;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool IsTransparent
		{
			get { return (m_flags & BrushFlags.IsTransparent) != 0; ; }
		}

		/// <summary>
		/// Null gives 0, but an instance whose thickness was never set gives -1, so callers should
		/// treat any negative result as no border.
		/// </summary>
		public static int GetBorderThickness(UIBrushBase b)
		{
			if (b == null)
				return 0;
			return (int)b.m_borderThickness;
		}

		/// <summary>
		/// Creates the image brush on first access. GetImage reads the field directly, so asking
		/// for the image never allocates one.
		/// </summary>
		internal UIImageBrush ImageBrush
		{
			get
			{
				if (m_imageBrush == null)
					m_imageBrush = new UIImageBrush();
				return m_imageBrush;
			}
		}

		/// <summary>
		/// DrawRounded paints rounded gradients and images as full rectangles, so they need a
		/// corner-region clip such as the one DrawRoundedFrame sets up.
		/// </summary>
		internal bool NeedRoundClip
		{
			get
			{
				return (m_flags & BrushFlags.HasRound) != 0 &&
					((m_flags & BrushFlags.BrushMask) == BrushFlags.Gradient || (m_flags & BrushFlags.HasImage) != 0);
			}
		}

		internal Image GetImage()
		{
			return m_imageBrush == null ? null : m_imageBrush.m_image;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public SolidBrush FillBrush
		{
			get { return m_brush; }
		}
		internal SolidBrush BorderBrush
		{
			get { return m_borderBrush; }
		}

		internal bool HasFill
		{
			// Any of the solid, alpha or image bits counts as a fill.
			get { return (m_flags & (BrushFlags.SolidBrush | BrushFlags.AlphaBrush | BrushFlags.HasImage)) != 0; }
		}

		internal bool HasSolidFill
		{
			// Needs an opaque colour and no image: the masked kind must be exactly SolidBrush, so
			// gradient and alpha fills fail.
			get { return (m_flags & BrushFlags.Gradient) == BrushFlags.SolidBrush && (m_flags & BrushFlags.HasImage) == 0; ; }
		}

		internal bool HasDefaultBorderBrush
		{
			// Reference comparison: a private brush with the same colour as the default still
			// counts as non-default.
			get { return (object)m_borderBrush == (object)m_defaultBorderBrush; }
		}

		internal bool NeedClipRoundedArea
		{
			get { return (m_tmpFlags & BrushFlagsEx.NeedClipRoundedArea) != 0; }
		}
		internal bool ExternBorderDraw
		{
			// Needs both a positive thickness and the ExternBorderDraw bit; this class only reads
			// that bit and never sets it.
			get { return m_borderThickness > 0 && (m_tmpFlags & BrushFlagsEx.ExternBorderDraw) != 0; }
		}

		internal bool ObjectIsShared
		{
			get { return (m_flags & BrushFlags.ObjectShared) != 0; }
			set
			{
				// Clears the bit first so that assigning false really removes it.
				m_flags &= ~BrushFlags.ObjectShared;
				if (value)
					m_flags |= BrushFlags.ObjectShared;
			}
		}
		/// <summary>
		/// Returns true only when the border brush object or its colour actually changed. The
		/// default colour switches back to the shared brush and disposes the private one; any other
		/// colour creates a private brush once and recolours it on later calls. Color.Equals also
		/// compares the known-colour identity, so the same ARGB built from numbers is not treated
		/// as the default.
		/// </summary>
		internal bool SetPen(Color col)
		{
			if (col.Equals(m_defaultBorderColor))
			{
				if ((object)m_borderBrush != (object)m_defaultBorderBrush)
				{
					m_borderBrush.Dispose();
					m_borderBrush = m_defaultBorderBrush;
					return true;
				}
			}
			else
			{
				if ((object)m_borderBrush == (object)m_defaultBorderBrush)
				{
					m_borderBrush = new SolidBrush(col);
					return true;
				}
				if (!m_borderBrush.Color.Equals(col))
				{
					m_borderBrush.Color = col;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Any colour with alpha 0 selects the shared transparent brush, whatever its RGB;
		/// otherwise it uses the same create-or-recolour scheme as SetPen and reports whether
		/// anything changed. SetDelegates must run afterwards for the choice between solid and
		/// alpha to follow the new alpha.
		/// </summary>
		internal bool SetBackBrush(Color backColor)
		{
			if (backColor.A == 0)
			{
				if ((object)m_brush != (object)m_emptyBrush)
				{
					m_brush.Dispose();
					m_brush = m_emptyBrush;
					return true;
				}
			}
			else
			{
				if ((object)m_brush == (object)m_emptyBrush)
				{
					m_brush = new SolidBrush(backColor);
					return true;
				}
				if (m_brush.Color != backColor)
				{
					m_brush.Color = backColor;
					return true;
				}
			}
			return false;
		}

		private void NoDraw(UIPaintEventArgs e, Rectangle rect)
		{
		}

		/// <summary>
		/// Fills inside the border: rect (0,0,100,40) with thickness 2 becomes (2,2,96,36).
		/// </summary>
		private void DrawSolidFill(UIPaintEventArgs e, Rectangle rect)
		{
			if (m_borderThickness > 0)
				rect.Inflate(-m_borderThickness, -m_borderThickness);
			e.Graphics.FillRectangle(m_brush, rect);
		}

		/// <summary>
		/// Only chosen when HasBorder is set, so the thickness is positive and this inset matches
		/// the one DrawSolidFill makes; the border is painted after the fill.
		/// </summary>
		private void DrawSolidFrame(UIPaintEventArgs e, Rectangle rect)
		{
			Rectangle r = rect;
			r.Inflate(-m_borderThickness, -m_borderThickness);
			e.Graphics.FillRectangle(m_brush, r);
			SolidFrame(e, rect);
		}

		/// <summary>
		/// Semi-transparent colours are blended into the VirtualBuffer instead of filled through
		/// Graphics, with the area first limited to the clip rectangle.
		/// </summary>
		private void DrawAlphaFill(UIPaintEventArgs e, Rectangle rect)
		{
			if (m_borderThickness > 0)
				rect.Inflate(-m_borderThickness, -m_borderThickness);
			e.VirtualBuffer.BlendRect(Rectangle.Intersect(e.Clip.Rectangle, rect), m_brush.Color);
		}

		private void DrawAlphaFrame(UIPaintEventArgs e, Rectangle rect)
		{
			Rectangle r = rect;
			r.Inflate(-m_borderThickness, -m_borderThickness);
			e.VirtualBuffer.BlendRect(Rectangle.Intersect(e.Clip.Rectangle, r), m_brush.Color);
			SolidFrame(e, rect);
		}

		private void DrawGradientFill(UIPaintEventArgs e, Rectangle rect)
		{
			if (m_borderThickness > 0)
				rect.Inflate(-m_borderThickness, -m_borderThickness);
			m_gradient.Draw(e.Graphics, rect);
		}

		private void DrawGradientFrame(UIPaintEventArgs e, Rectangle rect)
		{
			Rectangle r = rect;
			r.Inflate(-m_borderThickness, -m_borderThickness);
			m_gradient.Draw(e.Graphics, r);
			SolidFrame(e, rect);
		}

		/// <summary>
		/// Paints the background kind first, then the image over the same inset rectangle, using
		/// the scroll position as origin. When the masked kind is zero, the colour brush is handed
		/// to DrawImage instead, but only if its alpha is non-zero.
		/// </summary>
		private void DrawImageFill(UIPaintEventArgs e, Rectangle rect)
		{
			BrushFlags bf = m_flags & BrushFlags.Gradient;
			SolidBrush brush = null;
			if (m_borderThickness > 0)
				rect.Inflate(-m_borderThickness, -m_borderThickness);
			if (bf == BrushFlags.SolidBrush)
				e.Graphics.FillRectangle(m_brush, rect);
			else if (bf == BrushFlags.Gradient)
				m_gradient.Draw(e.Graphics, rect);
			else if (bf == BrushFlags.AlphaBrush)
				e.VirtualBuffer.BlendRect(Rectangle.Intersect(e.Clip.Rectangle, rect), m_brush.Color);
			else brush = m_brush;
			if (m_imageBrush != null && m_imageBrush.m_image != null)
				m_imageBrush.m_imageBrushProperties.DrawImage(e, m_imageBrush.m_image, m_imageBrush.m_imageLyout, rect, e.Clip.Rectangle, e.ScrollPosition, (brush != null && brush.Color.A != 0) ? brush : null);
		}

		/// <summary>
		/// The border goes last so the image cannot cover it.
		/// </summary>
		private void DrawImageFrame(UIPaintEventArgs e, Rectangle rect)
		{
			DrawImageFill(e, rect);
			SolidFrame(e, rect);
		}

		/// <summary>
		/// Gradients and images are painted as rectangles, so for them the clip is narrowed to the
		/// rounded region and the interior is drawn without a border. The old clip is restored
		/// before the region is disposed. If DrawRounded then reports no border done, the rounded
		/// border is drawn under the restored clip. For solid or alpha fills, or when CornerRegion
		/// returns null, DrawRounded paints fill and border in one pass.
		/// </summary>
		private void DrawRoundedFrame(UIPaintEventArgs e, Rectangle rect)
		{
			if ((m_flags & BrushFlags.Gradient) == BrushFlags.Gradient || (m_flags & BrushFlags.HasImage) != 0)
			{
				Rectangle clipRect = e.Clip.Rectangle;
				Region clipRoundCorners = null;
				if ((clipRoundCorners = m_corner.CornerRegion(rect, clipRect, m_borderThickness)) != null)
				{
					UIClip clip = e.Clip;
					e.SetClip(clipRoundCorners);
					bool redone = DrawRounded(e, rect, Point.Empty, false);
					e.SetClip(clip);
					clipRoundCorners.Dispose();
					if (!redone)
						DrawRoundedRect(e, rect, false, true);
					return;
				}
			}
			DrawRounded(e, rect, Point.Empty, true);
		}

		/// <summary>
		/// Uses the same clipping scheme as DrawRoundedFrame, but never asks for a border.
		/// </summary>
		private void FillRoundedFrame(UIPaintEventArgs e, Rectangle rect)
		{
			if ((m_flags & BrushFlags.Gradient) == BrushFlags.Gradient || (m_flags & BrushFlags.HasImage) != 0)
			{
				Rectangle clipRect = e.Clip.Rectangle;
				Region clipRoundCorners = null;
				if ((clipRoundCorners = m_corner.CornerRegion(rect, clipRect, m_borderThickness)) != null)
				{
					UIClip clip = e.Clip;
					e.SetClip(clipRoundCorners);
					DrawRounded(e, rect, Point.Empty, false);
					e.SetClip(clip);
					clipRoundCorners.Dispose();
					return;
				}
			}
			DrawRounded(e, rect, Point.Empty, false);
		}

		/// <summary>
		/// Paints the border only. The rounded variant draws the edge lines and corner bitmaps with
		/// a fill colour whose alpha is 0.
		/// </summary>
		internal void DrawFrame(UIPaintEventArgs e, Rectangle rect)
		{
			if ((m_flags & BrushFlags.HasBorder) != 0)
			{
				if ((m_flags & BrushFlags.HasRound) != 0)
					DrawRoundedRect(e, rect, false, true);
				else
					SolidFrame(e, rect);
			}
		}
		/// <summary>
		/// Creates a corner only when a radius or style is given, and changes an existing one only
		/// when a value differs, so SetDelegates runs only on a real change. The radius is cast to
		/// short and wraps above 32767. Unlike SetCornerRound, it keeps the corner object when both
		/// values drop to zero and never calls Free.
		/// </summary>
		internal void SetCorners(int radius, RoundedCornerStyles style)
		{
			if (m_corner != null)
			{
				if (m_corner.m_radius != radius || m_corner.m_style != style)
				{
					m_corner.m_radius = (short)radius;
					m_corner.m_style = style;
					SetDelegates();
				}
			}
			else
				if (radius > 0 || style != 0)
			{
				m_corner = new RoundCorner((short)radius, style);
				SetDelegates();
			}
		}

		internal void SetDelegates()
		{
			// First the fill kind is chosen. A drawable gradient wins; otherwise the brush alpha
			// decides: 255 gives solid, 1 to 254 gives alpha plus IsTransparent, and 0 gives
			// nothing.
			m_flags &= ~BrushFlags.BrushMask;
			if (m_gradient != null && m_gradient.CanDraw)
				m_flags |= BrushFlags.Gradient;
			else
                if (m_brush != null)
                    if (m_brush.Color.A == 255)
                        m_flags |= BrushFlags.SolidBrush;
                    else
                        if (m_brush.Color.A > 0)
                            m_flags |= BrushFlags.AlphaBrush | BrushFlags.IsTransparent;
			// An image adds HasImage. If the image brush has no solid fill, what lies beneath
			// stays visible, so the bit IsTransparent is set; a solid-filled image clears the
			// FillMask bits instead.
			if (m_imageBrush != null && m_imageBrush.m_image != null)
			{
				m_flags |= BrushFlags.HasImage;
				if (!m_imageBrush.HasSolidFill)
					m_flags |= BrushFlags.IsTransparent;
				else
					m_flags &= ~BrushFlags.FillMask;
			}
			// With no fill kind at all, nothing opaque is painted.
			if ((m_flags & BrushFlags.BrushMask) == 0)
				m_flags |= BrushFlags.IsTransparent;
			// A border needs a positive thickness and a colour with some alpha, so the default
			// thickness of -1 never yields one.
			if (m_borderThickness > 0 && m_borderBrush != null)
				if (m_borderBrush.Color.A != 0)
					m_flags |= BrushFlags.HasBorder;

			// Rounded corners leave the area outside each arc unpainted, hence IsTransparent.
			if (m_corner != null && m_corner.m_radius > 0 && m_corner.m_style != (RoundedCornerStyles)0)
				m_flags |= BrushFlags.HasRound | BrushFlags.IsTransparent;


			// Delegates are chosen in this order: rounded, then image, then solid, gradient or
			// alpha by the masked kind, else nothing. Example: an alpha-128 fill with thickness 1,
			// an opaque border and no corners gives AlphaBrush, IsTransparent and HasBorder, so
			// Fill is DrawAlphaFill and Draw is DrawAlphaFrame.
			bool bBorder = (m_flags & BrushFlags.HasBorder) != 0;
			if ((m_flags & BrushFlags.HasRound) != 0)
			{
				Draw = new DrawDelegate(DrawRoundedFrame);
				Fill = new DrawDelegate(FillRoundedFrame);
			}
			else if ((m_flags & BrushFlags.HasImage) == BrushFlags.HasImage)
			{
				Fill = new DrawDelegate(DrawImageFill);
				Draw = bBorder ? new DrawDelegate(DrawImageFrame) : Fill;
			}
			else if ((m_flags & BrushFlags.Gradient) != 0)
			{
				if ((m_flags & BrushFlags.Gradient) == BrushFlags.SolidBrush)
				{
					Fill = new DrawDelegate(DrawSolidFill);
					Draw = bBorder ? new DrawDelegate(DrawSolidFrame) : Fill;
				}
				else if ((m_flags & BrushFlags.Gradient) == BrushFlags.Gradient)
				{
					Fill = new DrawDelegate(DrawGradientFill);
					Draw = bBorder ? new DrawDelegate(DrawGradientFrame) : Fill;
				}
				else
				{
					Fill = new DrawDelegate(DrawAlphaFill);
					Draw = bBorder ? new DrawDelegate(DrawAlphaFrame) : Fill;
				}
			}
			else
			{
				// With no fill, Draw is either the bare border or nothing.
				Fill = new DrawDelegate(NoDraw);
				Draw = bBorder ? new DrawDelegate(SolidFrame) : Fill;
			}
		}

		/// <summary>
		/// Draws the four straight border strips, each only when the clip reaches into it and only
		/// over the visible span. Example: rect (0,0,100,40), thickness 2, clip (50,0,60,10) clamp
		/// to left 50, top 0, right 100, bottom 10. The top strip is then (50,0,50,2), the right
		/// strip is (98,0,2,10), and the bottom and left strips are skipped. Borders with alpha 1
		/// to 254 are blended when a VirtualBuffer exists; otherwise Graphics fills them.
		/// </summary>
		internal void SolidFrame(UIPaintEventArgs e, Rectangle rect)
		{
			Rectangle a = e.Clip.Rectangle;
			int argb = m_borderBrush.Color.A;
			int x0 = rect.X;
			int y0 = rect.Y;
			int x1 = rect.Right;
			int y1 = rect.Bottom;
			int left = a.X;
			int top = a.Y;
			int right = a.Right;
			int bottom = a.Bottom;
			if (left < x0) left = x0;
			if (top < y0) top = y0;
			if (right > x1) right = x1;
			if (bottom > y1) bottom = y1;
			int w = right - left;
			int h = bottom - top;
			// Marks the border as done so DrawRounded can report it to DrawRoundedFrame.
			m_tmpFlags |= BrushFlagsEx.BorderDone;
			VirtualBitmap vBmp;
			if (argb > 0 && argb < 255 && (vBmp = e.VirtualBuffer) != null)
			{
				Color blendColor = m_borderBrush.Color;
				if (top < y0 + m_borderThickness)
					vBmp.BlendRect(left, y0, w, m_borderThickness, blendColor);
				int y = y1 - m_borderThickness;
				if (bottom > y)
					vBmp.BlendRect(left, y, w, m_borderThickness, blendColor);
				if (left < x0 + m_borderThickness)
					vBmp.BlendRect(x0, top, m_borderThickness, h, blendColor);
				int x = x1 - m_borderThickness;
				if (right > x)
					vBmp.BlendRect(x, top, m_borderThickness, h, blendColor);
			}
			else
			{
				Graphics g = e.Graphics;
				if (top < y0 + m_borderThickness)
					g.FillRectangle(m_borderBrush, left, y0, w, m_borderThickness);
				int y = y1 - m_borderThickness;
				if (bottom > y)
					g.FillRectangle(m_borderBrush, left, y, w, m_borderThickness);
				if (left < x0 + m_borderThickness)
					g.FillRectangle(m_borderBrush, x0, top, m_borderThickness, h);
				int x = x1 - m_borderThickness;
				if (right > x)
					g.FillRectangle(m_borderBrush, x, top, m_borderThickness, h);
			}
		}

		/// <summary>
		/// Draws the straight parts of a rounded border; m_cornerRadius is the length left free at
		/// each rounded corner, which is the corner bitmap's width when DrawRoundedRect calls this.
		/// Horizontal strips reach the end at square corners, and vertical strips then start and
		/// stop one thickness away so those corners are not painted twice. Example: rect
		/// (0,0,100,40), thickness 2, radius 8, only TopLeft rounded gives a top strip of
		/// (8,0,92,2) and a left strip of (0,8,2,30). Each strip is intersected with the clip.
		/// </summary>
		private void RoundedFrameLines(UIPaintEventArgs e, Rectangle rect, RoundedCornerStyles m_cornerStyle, int m_cornerRadius)
		{
			Rectangle a = e.Clip.Rectangle;
			int argb = m_borderBrush.Color.A;
			int x0 = rect.X;
			int x1 = rect.Right;
			int y0 = rect.Y;
			int y1 = rect.Bottom;
			int left = a.X;
			int top = a.Y;
			int right = a.Right;
			int bottom = a.Bottom;
			if (left < x0) left = x0;
			if (top < y0) top = y0;
			if (right > x1) right = x1;
			if (bottom > y1) bottom = y1;
			int x, x2, y, yt;
			VirtualBitmap vBmp;
			if (argb > 0 && argb < 255 && (vBmp = e.VirtualBuffer) != null)
			{
				Color blendColor = m_borderBrush.Color;
				if (top < y0 + m_borderThickness)
				{
					x = x0 + ((m_cornerStyle & RoundedCornerStyles.TopLeft) == 0 ? 0 : m_cornerRadius);
					x2 = x1 - ((m_cornerStyle & RoundedCornerStyles.TopRight) == 0 ? 0 : m_cornerRadius);
					vBmp.BlendRect(Rectangle.Intersect(new Rectangle(x, y0, x2 - x, m_borderThickness), a), blendColor);
				}
				y = y1 - m_borderThickness;
				if (bottom > y)
				{
					x = x0 + ((m_cornerStyle & RoundedCornerStyles.BottomLeft) == 0 ? 0 : m_cornerRadius);
					x2 = x1 - ((m_cornerStyle & RoundedCornerStyles.BottomRight) == 0 ? 0 : m_cornerRadius);
					vBmp.BlendRect(Rectangle.Intersect(new Rectangle(x, y, x2 - x, m_borderThickness), a), blendColor);
				}
				if (left < x0 + m_borderThickness)
				{
					yt = y0 + ((m_cornerStyle & RoundedCornerStyles.TopLeft) == 0 ? m_borderThickness : m_cornerRadius);
					y = y1 - ((m_cornerStyle & RoundedCornerStyles.BottomLeft) == 0 ? m_borderThickness : m_cornerRadius);
					vBmp.BlendRect(Rectangle.Intersect(new Rectangle(rect.X, yt, m_borderThickness, y - yt), a), blendColor);
				}
				x = x1 - m_borderThickness;
				if (right > x)
				{
					yt = y0 + ((m_cornerStyle & RoundedCornerStyles.TopRight) == 0 ? m_borderThickness : m_cornerRadius);
					y = y1 - ((m_cornerStyle & RoundedCornerStyles.BottomRight) == 0 ? m_borderThickness : m_cornerRadius);
					vBmp.BlendRect(Rectangle.Intersect(new Rectangle(x, yt, m_borderThickness, y - yt), a), blendColor);
				}
			}
			else
			{
				Graphics g = e.Graphics;
				if (top < y0 + m_borderThickness)
				{
					x = x0 + ((m_cornerStyle & RoundedCornerStyles.TopLeft) == 0 ? 0 : m_cornerRadius);
					x2 = x1 - ((m_cornerStyle & RoundedCornerStyles.TopRight) == 0 ? 0 : m_cornerRadius);
					g.FillRectangle(m_borderBrush, Rectangle.Intersect(new Rectangle(x, rect.Y, x2 - x, m_borderThickness), a));
				}
				y = y1 - m_borderThickness;
				if (bottom > y)
				{
					x = x0 + ((m_cornerStyle & RoundedCornerStyles.BottomLeft) == 0 ? 0 : m_cornerRadius);
					x2 = x1 - ((m_cornerStyle & RoundedCornerStyles.BottomRight) == 0 ? 0 : m_cornerRadius);
					g.FillRectangle(m_borderBrush, Rectangle.Intersect(new Rectangle(x, y, x2 - x, m_borderThickness), a));
				}
				if (left < x0 + m_borderThickness)
				{
					yt = y0 + ((m_cornerStyle & RoundedCornerStyles.TopLeft) == 0 ? m_borderThickness : m_cornerRadius);
					y = y1 - ((m_cornerStyle & RoundedCornerStyles.BottomLeft) == 0 ? m_borderThickness : m_cornerRadius);
					g.FillRectangle(m_borderBrush, Rectangle.Intersect(new Rectangle(rect.X, yt, m_borderThickness, y - yt), a));
				}
				x = x1 - m_borderThickness;
				if (right > x)
				{
					yt = y0 + ((m_cornerStyle & RoundedCornerStyles.TopRight) == 0 ? m_borderThickness : m_cornerRadius);
					y = y1 - ((m_cornerStyle & RoundedCornerStyles.BottomRight) == 0 ? m_borderThickness : m_cornerRadius);
					g.FillRectangle(m_borderBrush, Rectangle.Intersect(new Rectangle(x, yt, m_borderThickness, y - yt), a));
				}
			}
		}

		/// <summary>
		/// Paints the interior of r inset by the border, then the image, then the border when asked
		/// and HasBorder is set. It returns the BorderDone bit so callers know whether a border is
		/// already on screen. origin shifts gradients and is the image's origin.
		/// </summary>
		internal bool DrawRounded(UIPaintEventArgs e, Rectangle r, Point origin, bool bDrawBorder)
		{
			BrushFlags bf = m_flags & BrushFlags.Gradient;
			Rectangle r0 = r;
			SolidBrush brush = null;
			// A border request is dropped when no border is visible.
			if ((m_flags & BrushFlags.HasBorder) == 0)
				bDrawBorder = false;

			if (m_borderThickness > 0)
				r0.Inflate(-m_borderThickness, -m_borderThickness);
			if ((m_flags & BrushFlags.HasRound) == 0)
			{
				if (bf == BrushFlags.SolidBrush)
					e.Graphics.FillRectangle(m_brush, Rectangle.Intersect(e.Clip.Rectangle, r0));
				else if (bf == BrushFlags.Gradient)
				{
					r0.Offset(-origin.X, -origin.Y);
					m_gradient.Draw(e.Graphics, r0);
				}
				else if (bf == BrushFlags.AlphaBrush)
					e.VirtualBuffer.BlendRect(Rectangle.Intersect(e.Clip.Rectangle, r0), m_brush.Color);
				else
					brush = m_brush;
			}
			else if (bf == BrushFlags.Gradient)
			{
				r0.Offset(-origin.X, -origin.Y);
				m_gradient.Draw(e.Graphics, r0);
			}
			else if (bf != 0)
			{
				DrawRoundedRect(e, r, true, bDrawBorder);
				bDrawBorder = false;
			}
			else
				brush = m_brush;
			// A brush with masked kind zero reaches the image painter as its background, but only
			// if it is not fully transparent.
			if (m_imageBrush != null && m_imageBrush.m_image != null)
				m_imageBrush.m_imageBrushProperties.DrawImage(e, m_imageBrush.m_image, m_imageBrush.m_imageLyout, r0, e.Clip.Rectangle, origin, (brush != null && brush.Color.A != 0) ? brush : null);
			if (bDrawBorder)
			{
				m_tmpFlags |= BrushFlagsEx.BorderDone;
				if ((m_flags & BrushFlags.HasRound) != 0)
					DrawRoundedRect(e, r, false, true);
				else
					SolidFrame(e, r);
			}
			return (m_tmpFlags & BrushFlagsEx.BorderDone) != 0;
		}

		/// <summary>
		/// Builds a rounded rectangle from one cached corner bitmap plus plain rectangles. These
		/// are a band between the top corners, a band between the bottom corners and a middle slab,
		/// followed by the four corners blended from the bitmap with mirroring. Gradients turn the
		/// fill off here because DrawRounded paints them.
		/// </summary>
		internal void DrawRoundedRect(UIPaintEventArgs e, Rectangle m_rect, bool bDrawFill, bool bDrawBorder)
		{
			RoundedCornerStyles m_cornerStyle = 0;
			Color fillColor = m_brush.Color;
			Bitmap b = null;
			int offset = 0;
			int innerBorder = m_borderThickness;
			if (m_gradient != null && m_gradient.CanDraw)
			{
				fillColor = Color.Transparent;
				bDrawFill = false;
			}
			else if (innerBorder < 0)
				innerBorder = 0;
			// A transparent colour cancels the fill. When the fill is off, the colour keeps its
			// RGB but gets alpha 0, so the inside of the corner bitmap stays see-through.
			if (fillColor.A == 0)
				bDrawFill = false;
			else if (!bDrawFill)
				fillColor = ColorEx.FromArgb(0, fillColor.R, fillColor.G, fillColor.B);
			if (m_corner != null)
			{
				Color borderColor = m_borderBrush.Color;
				int i = 0;
				m_cornerStyle = m_corner.m_style;
				// Without a border, a bitmap is needed only if the radius exceeds the border. The
				// fill colour is passed in the border's place when the border has alpha, and
				// transparent otherwise.
				if (!bDrawBorder)
				{
					if (m_corner.m_radius > innerBorder)
					{
						if ((b = m_corner.CornerBitmap(fillColor, borderColor.A > 0 ? fillColor : Color.Transparent, ref innerBorder)) != null)
							offset = b.Width;
					}
					else
						innerBorder = 0;
				}
				else if ((b = m_corner.CornerBitmap(fillColor, borderColor, ref innerBorder)) != null)
					offset = b.Width;
				// CornerBitmap may lower innerBorder through the ref argument; the rectangle then
				// shrinks by the difference on each side.
				if ((i = m_borderThickness - innerBorder) > 0)
					m_rect.Inflate(-i, -i);
			}

			// Example: m_rect (0,0,100,40), offset 10, innerBorder 2, all corners and a full clip
			// give w = 8. The top band is (10,2,80,8) and fillY0 becomes 10; the bottom band is
			// (10,30,80,8) with fillY1 at 30. The middle slab is (2,10,96,20), and each corner is
			// a 10-wide bitmap blit.
			if (offset > 0)
			{
				VirtualBitmap vBmp = e.VirtualBuffer;
				Rectangle clipRect = e.Clip.Rectangle;
				Graphics g = e.Graphics;
				bool transparentFill = bDrawFill && fillColor.A < 255;
				int w, width = m_rect.Width;
				int fillY0 = 0;
				int fillY1 = 0;

				w = offset - innerBorder;
				if ((m_cornerStyle & (RoundedCornerStyles.TopLeft | RoundedCornerStyles.TopRight)) != 0)
				{
					int xt0 = (m_cornerStyle & RoundedCornerStyles.TopLeft) != 0 ? offset : 0;
					int xt1 = (m_cornerStyle & RoundedCornerStyles.TopRight) != 0 ? offset : 0;
					// Corner bits are dropped when the clip misses their band or column, so the
					// final blits skip hidden corners. When a whole band is skipped, fillY0 or
					// fillY1 stays 0 and the middle slab reaches that border instead, trimmed by
					// the clip.
					if (clipRect.Top >= m_rect.Top + offset)
						m_cornerStyle &= ~(RoundedCornerStyles.TopLeft | RoundedCornerStyles.TopRight);
					else
					{
						if (clipRect.Left >= m_rect.Left + xt0)
							m_cornerStyle &= ~RoundedCornerStyles.TopLeft;
						if (clipRect.Right <= m_rect.Right - xt1)
							m_cornerStyle &= ~RoundedCornerStyles.TopRight;
						// w is the band height below the border. fillY0 then moves past the band
						// so the middle slab does not paint it again.
						if (w > 0)
						{
							fillY0 = m_rect.Top + innerBorder;
							// The band is filled only when the two corners leave room between
							// them.
							if (bDrawFill && xt0 + xt1 < width)
							{
								int l = m_rect.Left + (xt0 > 0 ? xt0 : innerBorder);
								int l1 = m_rect.Right - (xt1 > 0 ? xt1 : innerBorder);
								int wx = l1 - l;
								if (wx > 0)
								{
									Rectangle r1 = new Rectangle(l, fillY0, wx, w);
									r1.Intersect(clipRect);
									if (transparentFill)
										vBmp.BlendRect(r1, fillColor);
									else
										g.FillRectangle(m_brush, r1);
								}
							}
							fillY0 += w;
						}
					}
				}
				if ((m_cornerStyle & (RoundedCornerStyles.BottomLeft | RoundedCornerStyles.BottomRight)) != 0)
				{
					int xb0 = (m_cornerStyle & RoundedCornerStyles.BottomLeft) != 0 ? offset : 0;
					int xb1 = (m_cornerStyle & RoundedCornerStyles.BottomRight) != 0 ? offset : 0;
					if (clipRect.Bottom <= m_rect.Bottom - offset)
						m_cornerStyle &= ~(RoundedCornerStyles.BottomLeft | RoundedCornerStyles.BottomRight);
					else
					{
						if (clipRect.Left >= m_rect.Left + xb0)
							m_cornerStyle &= ~RoundedCornerStyles.BottomLeft;
						if (clipRect.Right <= m_rect.Right - xb1)
							m_cornerStyle &= ~RoundedCornerStyles.BottomRight;

						if (w > 0)
						{
							int y1 = m_rect.Bottom - innerBorder;
							fillY1 = m_rect.Bottom - offset;
							if (bDrawFill && xb0 + xb1 < width)
							{
								int l = m_rect.Left + (xb0 > 0 ? xb0 : innerBorder);
								int l1 = m_rect.Right - (xb1 > 0 ? xb1 : innerBorder);
								int wx = l1 - l;
								if (wx > 0)
								{
									Rectangle r1 = new Rectangle(l, fillY1, wx, y1 - fillY1);
									r1.Intersect(clipRect);
									if (transparentFill)
										vBmp.BlendRect(r1, fillColor);
									else
										g.FillRectangle(m_brush, r1);
								}
							}
						}
					}
				}
				if (bDrawFill)
				{
					// A zero fillY0 or fillY1 means that band was not handled, so the slab runs to
					// the border on that side.
					int wx0 = fillY0 == 0 ? m_rect.Top + innerBorder : fillY0;
					int wx1 = fillY1 == 0 ? m_rect.Bottom - innerBorder : fillY1;
					int t = wx1 - wx0;
					if (t > 0)
					{
						Rectangle r1 = new Rectangle(m_rect.Left + innerBorder, wx0, width - 2 * innerBorder, t);
						r1.Intersect(clipRect);
						if (transparentFill)
							vBmp.BlendRect(r1, fillColor);
						else
							g.FillRectangle(m_brush, r1);
					}

				}

				// Each corner is blitted from the same bitmap, flipped to face its own corner,
				// with the source offset by how far the clip cuts into the corner rectangle.
				// Corner blits always go through the VirtualBuffer, even for opaque fills.
				if (m_cornerStyle != 0)
				{
					int height = b.Height;
					Rectangle cornerRect, visibleRect;
					if ((m_cornerStyle & RoundedCornerStyles.TopLeft) != 0)
					{
						cornerRect = new Rectangle(m_rect.X, m_rect.Y, offset, height);
						visibleRect = Rectangle.Intersect(cornerRect, clipRect);
						if (!visibleRect.IsEmpty)
							vBmp.BlendRect(visibleRect, b, visibleRect.Left - cornerRect.Left, visibleRect.Top - cornerRect.Top, VirtualBitmap.BlendMirroring.NONE);
					}
					if ((m_cornerStyle & RoundedCornerStyles.TopRight) != 0)
					{
						cornerRect = new Rectangle(m_rect.Right - offset, m_rect.Top, offset, height);
						visibleRect = Rectangle.Intersect(cornerRect, clipRect);
						if (!visibleRect.IsEmpty)
							vBmp.BlendRect(visibleRect, b, visibleRect.Left - cornerRect.Left, visibleRect.Top - cornerRect.Top, VirtualBitmap.BlendMirroring.FLIP_HORZ);
					}
					if ((m_cornerStyle & RoundedCornerStyles.BottomLeft) != 0)
					{
						cornerRect = new Rectangle(m_rect.Left, m_rect.Bottom - height, offset, height);
						visibleRect = Rectangle.Intersect(cornerRect, clipRect);
						if (!visibleRect.IsEmpty)
							vBmp.BlendRect(visibleRect, b, visibleRect.Left - cornerRect.Left, visibleRect.Top - cornerRect.Top, VirtualBitmap.BlendMirroring.FLIP_VERT);
					}
					if ((m_cornerStyle & RoundedCornerStyles.BottomRight) != 0)
					{
						cornerRect = new Rectangle(m_rect.Right - offset, m_rect.Bottom - height, offset, height);
						visibleRect = Rectangle.Intersect(cornerRect, clipRect);
						if (!visibleRect.IsEmpty)
							vBmp.BlendRect(visibleRect, b, visibleRect.Left - cornerRect.Left, visibleRect.Top - cornerRect.Top, VirtualBitmap.BlendMirroring.FLIP_2);
					}
				}
			}
			else if (bDrawFill)
			{
				Rectangle clipRect = m_rect;
				clipRect.Intersect(e.Clip.Rectangle);
				if (fillColor.A < 255)
					e.VirtualBuffer.BlendRect(clipRect, fillColor);
				else
					e.Graphics.FillRectangle(m_brush, clipRect);
			}

			// Straight border pieces are drawn only if some border is left after CornerBitmap; the
			// corner length passed is the bitmap width.
			if (bDrawBorder)
			{
				m_tmpFlags |= BrushFlagsEx.BorderDone;
				if (innerBorder > 0)
					RoundedFrameLines(e, m_rect, m_cornerStyle, offset);
			}
		}

		internal UIClip SetClip(UIPaintEventArgs e, Rectangle rect, bool bClipContent)
		{
			return SetClip(e, rect, e.Clip.Rectangle, bClipContent);
		}
		/// <summary>
		/// An empty clip means the element rectangle alone. A rounded clip is built when content
		/// clipping is requested or NeedClipRoundedArea is set; nothing in this class clears that
		/// bit, so after one region is built, later calls keep clipping. A non-null region sets
		/// both flags, increments the event's RoundClipCounter and is wrapped in a UIClip;
		/// otherwise UIClip.Empty is returned.
		/// </summary>
		internal UIClip SetClip(UIPaintEventArgs e, Rectangle rect, Rectangle clip, bool bClipContent)
		{
			Rectangle clipRect = clip.IsEmpty ? rect : Rectangle.Intersect(rect, clip);
			// Clears HasRoundClip before the corner check.
			m_tmpFlags &= ~BrushFlagsEx.HasRoundClip;
			if (m_corner != null)
			{
				if (bClipContent || NeedClipRoundedArea)
				{
					Region clipRgn = m_corner.CornerRegion(rect, clipRect, m_borderThickness);
					if (clipRgn != null)
					{
						m_tmpFlags |= BrushFlagsEx.NeedClipRoundedArea | BrushFlagsEx.HasRoundClip;
						e.RoundClipCounter++;
						return new UIClip(e, clipRgn);
					}
				}
			}
			return UIClip.Empty;
		}

		/// <summary>
		/// A positive radius together with a style creates the corner, or updates it on change
		/// after calling Free on the old one. A radius or style of 0 removes the corner entirely,
		/// freeing it and setting m_corner to null. HasRound is set or cleared here before
		/// SetDelegates rebuilds the rest.
		/// </summary>
		internal void SetCornerRound(int radius, RoundedCornerStyles style)
		{
			if (radius > 0 && style != (RoundedCornerStyles)0)
			{
				if (m_corner == null)
				{
					m_flags |= BrushFlags.HasRound;
					m_corner = new RoundCorner((short)radius, style);
					SetDelegates();
				}
				else if (m_corner.m_radius != (short)radius || m_corner.m_style != style)
				{
					m_corner.Free();
					m_corner.m_radius = (short)radius;
					m_corner.m_style = style;
					m_flags |= BrushFlags.HasRound;
					SetDelegates();
				}
			}
			else
				if (m_corner != null)
			{
				m_flags &= ~BrushFlags.HasRound;
				m_corner.Free();
				m_corner = null;
				SetDelegates();
			}
		}

		/// <summary>
		/// Computes border + d - round(d/sqrt 2) with d = radius - border; d - d/sqrt 2 is how far
		/// a quarter circle of radius d lies from its square corner, along each axis, on the
		/// diagonal. d*d/2 uses integer division before the square root. Example: radius 10 and
		/// border 2 give d = 8, sqrt(32) of 5.66 rounds to 6, and the result is 4. The result is 0
		/// when the border is at least the radius.
		/// </summary>
		internal static int CornerRoundOffset(int radius, int border)
		{
			int d = radius - border;
			return d <= 0 ? 0 : border + (d - (int)(Math.Sqrt(d * d / 2) + 0.5));
		}

		/// <summary>
		/// Uses the same formula with this brush's radius and thickness; with no corner it returns
		/// 0.
		/// </summary>
		internal int CornerRoundOffset()
		{
			if (m_corner == null)
				return 0;
			int d = m_corner.m_radius - m_borderThickness;
			return d <= 0 ? 0 : m_borderThickness + (d - (int)(Math.Sqrt(d * d / 2) + 0.5));
		}

		/// <summary>
		/// Returns true when r comes within the corner inset of any edge of an element of the given
		/// size. Example: size 100x40, radius 10 and border 2 give an inset of 4; r (4,4,92,32)
		/// ends at 96 and 36 and returns false, while r (3,4,10,10) returns true. Only edges are
		/// tested, not the style or the corners themselves, so a rectangle hugging an edge away
		/// from any rounded corner still counts.
		/// </summary>
		internal bool RectContainRoundedCorners(Size elementRect, Rectangle r)
		{
			if (m_corner == null)
				return false;
			if (m_corner.m_radius > 0)
			{
				int inner = m_corner.m_radius - m_borderThickness;
				if (inner > 0)
				{
					inner = m_borderThickness + (inner - (int)(Math.Sqrt(inner * inner / 2) + 0.5));
					if (inner > 0)
					{
						if (r.X < inner || r.Y < inner || r.Right > elementRect.Width - inner || r.Bottom > elementRect.Height - inner)
							return true;
					}
				}
			}
			return false;
		}
	}
}
