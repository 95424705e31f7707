/*
 * Paints a scroll thumb as a button with an optional grip drawn on top of it. OnPaint lets the
 * base button draw first. It then draws the grip only when the style is not None, there is at
 * least one line and the colour is not fully transparent. In that case it sizes a centred band
 * from the line count, thickness and spacing, and hands it to DrawLineGrip or DrawDotsGrip. Line
 * grips use a brush cached per instance. Dot grips and DrawPixel share one static bitmap, which is
 * rebuilt only when its size or colour no longer matches.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Renvaren.UIElements 
{
	/// <summary>
	/// Represent a thumb used by UIScrollIndicator (UIBar)
	/// </summary>
	public class UIScrollThumb : UIButton
	{
		/// <summary>
		/// Shared by every instance and by DrawPixel; DrawDotsGrip recreates it when its size
		/// differs from the line thickness and refills it when the colour differs.
		/// </summary>
		internal static Bitmap _fakePixel = null;
		internal static System.Drawing.Color _fakePixelColor = Color.Transparent;

		/// <summary>
		/// Grip style given to the constructor; GripStyle is serialized only while it differs from
		/// this value.
		/// </summary>
		internal ScrollBarThumbGripStyle DefaultGripStyle;
		
		/// <summary>
		/// Default UIScrollThumb.
		/// </summary>
		public UIScrollThumb() : this(ScrollBarThumbGripStyle.None) { }

		/// <summary>
		/// UIScrollThumb with specified GripStyle.
		/// </summary>
		/// <param name="gripStyle">Style of a grip.</param>
		public UIScrollThumb(ScrollBarThumbGripStyle gripStyle) 
		{
			DefaultGripStyle = gripStyle;
			_gripStyle = DefaultGripStyle;
		}

		private ScrollBarThumbGripStyle		_gripStyle;
		private int							_gripLines = 3;
		private int							_gripSpacing = Constants.DPIScaleX(2);
		private int							_gripLineThickness = Constants.DPIScaleX(1);
		private Color						_gripColor = Color.Transparent;
		/// <summary>
		/// Created lazily by DrawLineGrip and disposed when GripColor changes, so the next paint
		/// builds a brush with the new colour.
		/// </summary>
		private SolidBrush					_gripBrush;
		/// <summary>
		/// Gets or sets the style of the thumb's grip.
		/// </summary>
		[XmlAttribute]
		[Category("Grip")]
		[Description("This property allows the user to set the style of the thumb's grip.")]
		public ScrollBarThumbGripStyle GripStyle
		{
			get {return  _gripStyle;}
			set 
			{
				if (_gripStyle != value) 
				{
					_gripStyle = value;
					this.Invalidate();
				}
			}
		}
		/// <summary>
		/// Synchronizes the GripStyle property with Designer and XmlSerialization.
		/// </summary>
		/// <returns>True if GripStyle needs serializing</returns>
		protected bool ShouldSerializeGripStyle()
		{
			return !(this._gripStyle == this.DefaultGripStyle);
		}

		/// <summary>
		/// This property can set the color of the thumb grip.
		/// </summary>
		[XmlAttribute]
		[Category("Grip")]
		[DefaultValue(typeof(Color),"Transparent")]
		[Description("This property allows the user to set the color of the thumb's grip.")]
		public Color GripColor
		{
			get {return  _gripColor;}
			set 
			{
				if (_gripColor != value) 
				{
					_gripColor = value;
					if (_gripBrush != null)
					{
						_gripBrush.Dispose();
						_gripBrush = null;
					}
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets/sets the number of lines.
		/// </summary>
		[XmlAttribute]
		[Category("Grip")]
		[Description("Number of lines in thumb's grip.")]
		[DefaultValue(3)]
		public int GripLines {
			get { return _gripLines; }
			set 
			{ 
				// Negative counts clamp to 0, which turns the grip off in OnPaint.
				if (value < 0)
					value = 0;
				if (_gripLines != value) 
				{
					_gripLines = value;
					this.Invalidate();
				} 
			}
		}

		/// <summary>
		/// Paint proc
		/// </summary>
		/// <param name="e">Event args</param>
		/// <param name="rect">Painting area</param>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			base.OnPaint (e, rect);
			if (_gripStyle != ScrollBarThumbGripStyle.None &&  _gripLines > 0 && _gripColor.A > 0)
			{
				Rectangle r = rect;
				// Orientation comes from a UIBaseScroller parent; with any other parent, or none,
				// the grip is laid out as horizontal.
				Orientation orientation = ((this.m_parent as UIBaseScroller) != null)
					? (this.m_parent as UIBaseScroller).Orientation
					: Orientation.Horizontal;
				int margin = Constants.DPIScaleX(3);
				// Total extent of the grip along the scroll axis; for example, 3 lines of
				// thickness 1 with spacing 2 give 3*1 + 2*2 = 7.
				int sum = _gripLines * _gripLineThickness + (_gripLines - 1) *_gripSpacing;
				
				r.Inflate(-margin, -margin);
				if (orientation == Orientation.Vertical)
				{
					// Centres the band: an inner height of 20 gives Y += (20-7)/2 = 6 and Height
					// 7. When the grip is larger than the space, the offset is negative; if Y then
					// falls above the outer top, it is pinned there and the inflated height is
					// kept.
					r.Y += (r.Height-sum)/2;
					if (r.Y < rect.Y)
						r.Y = rect.Y;
					else
						r.Height = sum;
				}
				else
				{
					r.X += (r.Width-sum)/2;
					if (r.X < rect.X)
						r.X = rect.X;
					else
						r.Width = sum;
				}

				if (r.Width > 0 && r.Height > 0)
				{
					if (_gripStyle == ScrollBarThumbGripStyle.Lines)
						this.DrawLineGrip(e.Graphics, r, orientation);
					else
						this.DrawDotsGrip(e.Graphics, r, orientation);
				}
			}
		}

		private void DrawLineGrip(Graphics gr, Rectangle rect, Orientation _orientation)
		{
			if (_gripBrush == null)
				_gripBrush = new SolidBrush(_gripColor);
			if (_orientation == Orientation.Vertical)
			{
				// A vertical thumb gets bars spanning its width, stacked downward. The loop stops
				// early once the next bar would pass the band's bottom, so fewer than GripLines
				// bars may be drawn.
				int bottom = rect.Bottom;
				rect.Height = _gripLineThickness;
				for (int i=0; i<_gripLines;i++)
				{
					gr.FillRectangle(_gripBrush, rect);
					rect.Y += _gripLineThickness + _gripSpacing;
					if (rect.Y + _gripLineThickness > bottom)
						break;
				}
			}
			else
			{
				int right = rect.Right;
				rect.Width = _gripLineThickness;
				for (int i=0; i<_gripLines;i++)
				{
					gr.FillRectangle(_gripBrush, rect);
					rect.X += _gripLineThickness + _gripSpacing;
					if (rect.X + _gripLineThickness > right)
						break;
				}
			}
		}

		private void DrawDotsGrip(Graphics gr, Rectangle rect, Orientation _orientation)
		{
			int step = _gripLineThickness + _gripSpacing;
			// Guards the division below when thickness and spacing add up to zero or less.
			if (step <= 0)
				return;

			if (_fakePixel == null || _fakePixel.Width != _gripLineThickness || _fakePixel.Height != _gripLineThickness)
			{
				if (_fakePixel != null)
					_fakePixel.Dispose();
				_fakePixel = new Bitmap(_gripLineThickness, _gripLineThickness);
				// Color.Empty has zero alpha, and OnPaint draws grips only with alpha above zero,
				// so this makes the colour check below refill the new bitmap.
				_fakePixelColor = Color.Empty;
			}
			if (_fakePixelColor != _gripColor)
			{
				_fakePixelColor = _gripColor;
				for (int i=0; i<_gripLineThickness;i++)
					for (int j=0; j<_gripLineThickness;j++)
						_fakePixel.SetPixel(i, j, _fakePixelColor);
			}

			if (_orientation == Orientation.Vertical)
			{
				int bottom = rect.Bottom;
				int x = rect.X;
				// Number of dots that fit across the width: for width 10, spacing 2 and step 3,
				// (10+2)/3 = 4 dots, which occupy 4*1 + 3*2 = 10 pixels, giving a centring offset
				// of 0.
				int nLines = (rect.Width + _gripSpacing) / step;
				rect.Height = _gripLineThickness;
				x += (rect.Width - (nLines * _gripLineThickness + (nLines-1) * _gripSpacing))/2;
				for (int i=0; i<_gripLines;i++)
				{
					int y = rect.Y;
					for (int j=0; j<nLines;j++)
						gr.DrawImage(_fakePixel, x + j * step, y);
					rect.Y += step;
					if (rect.Y + _gripLineThickness > bottom)
						break;
				}
			}
			else
			{
				int right = rect.Right;
				int y = rect.Y;
				int nLines = (rect.Height + _gripSpacing) / step;
				rect.Width = _gripLineThickness;
				y += (rect.Height - (nLines * _gripLineThickness + (nLines-1) * _gripSpacing))/2;
				for (int i=0; i<_gripLines;i++)
				{
					int x = rect.X;
					for (int j=0; j<nLines;j++)
						gr.DrawImage(_fakePixel, x, y + j * step);
					rect.X += step;
					if (rect.X + _gripLineThickness > right)
						break;
				}
			}
		}

		/// <summary>
		/// Draws a single pixel of colour c through the shared bitmap, creating a 1x1 bitmap only
		/// if none exists yet.
		/// </summary>
		internal static void DrawPixel(Graphics gr, Color c, int x, int y)
		{
			if (_fakePixel == null)
				_fakePixel = new Bitmap(1, 1);
			
			_fakePixel.SetPixel(0, 0, c);
			gr.DrawImage(_fakePixel, x, y);
		}
    }
}
