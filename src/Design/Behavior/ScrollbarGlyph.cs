/*
 * Draws and operates a scrollbar glyph placed beside an element, either along its right edge or
 * below it. It keeps a value range with Minimum, Maximum, SmallChange, LargeChange and Value, and
 * the setters keep them consistent, with Value limited to Maximum - LargeChange.
 * GetElementRectangles is the single layout routine: painting, hit testing and thumb dragging each
 * recompute the arrows, track halves and thumb through it from HitTestBounds and the current
 * state. Mouse input arrives through OnMouseDown, OnMouseMove and OnMouseUp, and repaints are
 * requested through the behavior's Invalidate. SetBounds must run before use, because it sets the
 * bounds and creates the auto-repeat timer that keeps stepping while an arrow or track half is
 * held.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms.VisualStyles; 
using System.Windows.Forms;
using Renvaren.UIElements.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
    /// <summary>
    /// Implements IDisposable so the auto-repeat timer created in SetBounds can be stopped and
    /// released.
    /// </summary>
    public class ScrollbarGlyph : SelectionGlyph, IDisposable
	{
		/// <summary>
		/// Orientation fixed at construction; layout, drawing and dragging all branch on it.
		/// </summary>
		private ScrollbarGlyphType m_scrollbarGlyphType;
		/// <summary>
		/// Owner that receives Invalidate requests after value or state changes; every call site
		/// checks it for null.
		/// </summary>
		private ScrollbarBehavior m_scrollbarBehavior;
		/// <summary>
		/// Pointer position that drag deltas are measured from. It is set on mouse down on the
		/// thumb, moved forward on every drag move and reset to Point.Empty on mouse up.
		/// </summary>
		private Point m_thumbMousePos = Point.Empty; // mouse pos relative to scrollbar upon mouse down
		/// <summary>
		/// Hover flag fed by GetHitTest; it is read only through MouseOver, which also counts a
		/// pressed region.
		/// </summary>
		private bool m_mouseOver = false;

		/// <summary>
		/// Part pressed at mouse down, or None. It decides what the timer repeats, which part draws
		/// pressed, and whether layout uses the dragged m_thumbPos.
		/// </summary>
		private ScrollbarHitRegion m_scrollbarHitRegion;
		/// <summary>
		/// Thumb offset in pixels from the track start. The hit test sets it at mouse down and
		/// dragging moves it. Layout uses it in place of the value-derived position while the thumb
		/// is pressed.
		/// </summary>
		private int m_thumbPos; // relative to track

		/// <summary>
		/// The thumb is never drawn shorter than this, and no thumb is drawn in a track shorter
		/// than this.
		/// </summary>
		const int MinimumThumbSize = 16;
		/// <summary>
		/// Thickness of the clickable bar; arrows are squares of this side when the bar is long
		/// enough.
		/// </summary>
		const int ScrollbarSize = 16;
		/// <summary>
		/// Auto-repeat timer created by SetBounds; it is null until then, so every use is
		/// null-checked.
		/// </summary>
		private System.Windows.Forms.Timer m_mouseTimer;
		
		/// <summary>
		/// The behavior is handed to the base glyph and also kept here for invalidation; the
		/// hit-test cursor is set to the default cursor.
		/// </summary>
		public ScrollbarGlyph(ScrollbarGlyphType type, ScrollbarBehavior behavior)
            :base(behavior)
		{
			m_scrollbarGlyphType = type;
			m_scrollbarBehavior = behavior;
            m_hitTestCursor = System.Windows.Forms.Cursors.Default;
		}

        /// <summary>
        /// Finalizer path: it leaves the timer alone and only drops references.
        /// </summary>
        ~ScrollbarGlyph()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose stops and disposes the timer; both paths clear the timer field
        /// and detach every ValueChanged subscriber.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_mouseTimer != null)
                {
                    m_mouseTimer.Enabled = false;
                    m_mouseTimer.Dispose();
                }
            }
            m_mouseTimer = null;
            ValueChanged = null;
        }

		/// <summary>
		/// Places the glyph outside the element: to its right when Vertical, below it otherwise.
		/// Bounds cover the offset gap plus the bar. The hit bounds, which are the bar actually
		/// drawn and clicked, start handlestep pixels further out and are ScrollbarSize thick. Also
		/// creates the 100 ms repeat timer, left disabled until a mouse down.
		/// </summary>
		public void SetBounds(Rectangle elementBounds)
		{
			// Offset built from the Utils handle constants; the bar begins this far beyond the
			// element edge.
			int handlestep = 3 * Utils.HANDLESIZE - 2 * Utils.HANDLEOVERLAP;
			Rectangle bounds = elementBounds;
			Rectangle hitBounds = elementBounds;
			if (m_scrollbarGlyphType == ScrollbarGlyphType.Vertical)
			{
				bounds = new Rectangle(elementBounds.Right, elementBounds.Top, ScrollbarSize + handlestep, elementBounds.Height);
				hitBounds = new Rectangle(elementBounds.Right + handlestep, elementBounds.Top, ScrollbarSize, elementBounds.Height);
			}
			else
			{
				bounds = new Rectangle(elementBounds.Left, elementBounds.Bottom, elementBounds.Width, ScrollbarSize + handlestep);
				hitBounds = new Rectangle(elementBounds.Left, elementBounds.Bottom + handlestep, elementBounds.Width, ScrollbarSize);
			}
			m_bounds = bounds;
			m_hitBounds = hitBounds;
			m_mouseTimer = new System.Windows.Forms.Timer();
			m_mouseTimer.Tick += new EventHandler(MouseTimerTick);
			m_mouseTimer.Interval = 100;
			m_mouseTimer.Enabled = false;
		}

		/// <summary>
		/// Delegates the test to the base glyph and mirrors the outcome into MouseOver, which
		/// repaints when the hover look changes; returns the base cursor or null.
		/// </summary>
		public override Cursor GetHitTest(Point p)
		{
			Cursor hitTest = base.GetHitTest(p);
            if (hitTest != null)
            {
                MouseOver = true;
                return hitTest;
            }
            else
            {
                MouseOver = false;
                return null;
            }
		}

		/// <summary>
		/// Selects the horizontal or vertical renderer call in DrawThumb and DrawThumbGrip.
		/// </summary>
		private enum ScrollBarThumb
		{
			Horizontal,
			Vertical
		};

		/// <summary>
		/// Selects which half-track renderer DrawTrack uses: Upper and Lower for vertical bars,
		/// Left and Right for horizontal ones.
		/// </summary>
		private enum ScrollBarTrack
		{
			Upper,
            Lower,
            Left,
            Right
		};

        /// <summary>
        /// Rectangle of the drawn bar; all layout and hit testing is computed from it.
        /// </summary>
        public Rectangle HitTestBounds
        {
            get { return m_hitBounds; }
        }

		private int m_minimum;
		/// <summary>
		/// Raising Minimum drags Maximum and the stored value up with it. It writes the fields
		/// directly, so no ValueChanged fires and no repaint is requested.
		/// </summary>
		public int Minimum
		{
			get { return m_minimum; } 
            set 
			{
				if (value > m_maximum)
					m_maximum = value;
				if (value > m_value)
					m_value = value;
				m_minimum = value; 
			}
		}

		private int m_maximum = 100;
		/// <summary>
		/// Lowering Maximum pulls Minimum and the stored value down with it, again without
		/// ValueChanged or invalidation. The stored value is not re-clamped to Maximum -
		/// LargeChange here.
		/// </summary>
		public int Maximum
		{
            get { return m_maximum; }
            set
            {
                if (value < m_minimum)
                    m_minimum = value;
                if (value < m_value)
                    m_value = value;
                m_maximum = value;
            }
		}

        private int m_smallChange = 1;
		/// <summary>
		/// Reads never exceed LargeChange, and writes clamp negatives to 0. Example: a stored 20
		/// with LargeChange 16 reads as 16.
		/// </summary>
		public int SmallChange
		{
            get
            {
                if (m_smallChange >= LargeChange)
                    return LargeChange;
                return m_smallChange;
            }
            set
            {
                if (value < 0)
                    value = 0;
                m_smallChange = value;
            }
		}

        private int m_largeChange = 16;
		/// <summary>
		/// Reads are capped at the span Maximum - Minimum + 1, and writes clamp negatives to 0.
		/// Example: Minimum 0, Maximum 10 and a stored 16 read as 11.
		/// </summary>
		public int LargeChange
		{
            get
            {
                int max = m_maximum - m_minimum + 1;
                if (m_largeChange >= max)
                    return max;
                return m_largeChange;
            }
            set
            {
                if (value < 0)
                    value = 0;
                m_largeChange = value;
            }
		}

		private int m_value;
        /// <summary>
        /// Clamps to Maximum - LargeChange first and to Minimum second, so Minimum wins if the two
        /// cross. Example: Minimum 0, Maximum 100 and LargeChange 16 allow 0..84, so setting 90
        /// stores 84. Only an actual change raises ValueChanged and repaints the bar.
        /// </summary>
        public int Value
        {
            get { return m_value; }
            set
            {
                if (value > Maximum - LargeChange)
                    value = Maximum - LargeChange;
                if (value < Minimum)
                    value = Minimum;
                if (value != m_value)
                {
		            m_value = value;
		            OnValueChanged(EventArgs.Empty);
                    if (m_scrollbarBehavior != null)
                        m_scrollbarBehavior.Invalidate(HitTestBounds, this);
                }
            }
		}

        /// <summary>
        /// Uses the same clamping as the Value setter but stays silent: it neither raises
        /// ValueChanged nor invalidates, so the caller must request a repaint if one is needed.
        /// </summary>
        public void SetValue(int value)
        {
            if (value > Maximum - LargeChange)
                value = Maximum - LargeChange;
            if (value < Minimum)
                value = Minimum;
            m_value = value;
        }

        public event EventHandler ValueChanged;
        /// <summary>
        /// Raises ValueChanged with EventArgs.Empty whatever argument is passed in.
        /// </summary>
        protected virtual void OnValueChanged(EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws the glyph frame through Utils first, then the scrollbar parts on top of it.
        /// </summary>
        public override void Paint(PaintEventArgs pe)
        {
            Utils.DrawScrollbarGlyph(pe.Graphics, Bounds, HitTestBounds, m_scrollbarGlyphType);
            this.DrawScrollBar(pe.Graphics);
        }

        /// <summary>
        /// Lays out the parts once and draws each non-empty one in the state derived from the
        /// pressed region and hover. Track halves are drawn before the thumb. The grip is added
        /// only when the thumb is longer than 16 pixels along the bar.
        /// </summary>
        protected virtual void DrawScrollBar(Graphics gr)
        {
            Rectangle leftUpArrow;
            Rectangle rightDownArrow;
            Rectangle track;
            Rectangle lowTrack;
            Rectangle highTrack;
            Rectangle thumb;
            GetElementRectangles(out leftUpArrow, out rightDownArrow, out track, out lowTrack, out highTrack, out thumb);
            if (!leftUpArrow.IsEmpty)
            {
                DrawArrowButton(gr, leftUpArrow, LeftUpArrowState);
            }
            if (!rightDownArrow.IsEmpty)
            {
                DrawArrowButton(gr, rightDownArrow, RightDownArrowState);
            }
            if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
            {
                if (!lowTrack.IsEmpty)
                {
                    DrawTrack(gr, lowTrack, ScrollBarTrack.Left, LowTrackState);
                }
                if (!highTrack.IsEmpty)
                {
                    DrawTrack(gr, highTrack, ScrollBarTrack.Right, HighTrackState);
                }
                if (!thumb.IsEmpty)
                {
                    DrawThumb(gr, thumb, ScrollBarThumb.Horizontal, ThumbState);
                    if (thumb.Width > 16)
                    {
                        DrawThumbGrip(gr, thumb, ScrollBarThumb.Horizontal, ThumbState);
                    }
                }
            }
            else
            {
                if (!lowTrack.IsEmpty)
                {
                    DrawTrack(gr, lowTrack, ScrollBarTrack.Upper, LowTrackState);
                }
                if (!highTrack.IsEmpty)
                {
                    DrawTrack(gr, highTrack, ScrollBarTrack.Lower, HighTrackState);
                }
                if (!thumb.IsEmpty)
                {
                    DrawThumb(gr, thumb, ScrollBarThumb.Vertical, ThumbState);
                    if (thumb.Height > 16)
                    {
                        DrawThumbGrip(gr, thumb, ScrollBarThumb.Vertical, ThumbState);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the visual-styles renderer when it is available. Otherwise the state is mapped to a
        /// ControlPaint scroll button: first its direction, then Disabled to Inactive, Pressed to
        /// Pushed, and Hot or Normal to Normal.
        /// </summary>
        private void DrawArrowButton(Graphics g, Rectangle bounds, ScrollBarArrowButtonState state)
        {
            if (ScrollBarRenderer.IsSupported)
            {
                ScrollBarRenderer.DrawArrowButton(g, bounds, state); 
            }
            else
            {
                ScrollButton button = ScrollButton.Up;
                ButtonState buttonState = ButtonState.Normal;
                switch (state)
                {
                    case ScrollBarArrowButtonState.UpDisabled:
                    case ScrollBarArrowButtonState.UpHot:
                    case ScrollBarArrowButtonState.UpNormal:
                    case ScrollBarArrowButtonState.UpPressed:
                        button = ScrollButton.Up;
                        break;
                    case ScrollBarArrowButtonState.DownDisabled:
                    case ScrollBarArrowButtonState.DownHot:
                    case ScrollBarArrowButtonState.DownNormal:
                    case ScrollBarArrowButtonState.DownPressed:
                        button = ScrollButton.Down;
                        break;
                    case ScrollBarArrowButtonState.LeftDisabled:
                    case ScrollBarArrowButtonState.LeftHot:
                    case ScrollBarArrowButtonState.LeftNormal:
                    case ScrollBarArrowButtonState.LeftPressed:
                        button = ScrollButton.Left;
                        break;
                    case ScrollBarArrowButtonState.RightDisabled:
                    case ScrollBarArrowButtonState.RightHot:
                    case ScrollBarArrowButtonState.RightNormal:
                    case ScrollBarArrowButtonState.RightPressed:
                        button = ScrollButton.Right;
                        break;
                }
                switch (state)
                {
                    case ScrollBarArrowButtonState.LeftDisabled:
                    case ScrollBarArrowButtonState.RightDisabled:
                    case ScrollBarArrowButtonState.UpDisabled:
                    case ScrollBarArrowButtonState.DownDisabled:
                        buttonState = ButtonState.Inactive;
                        break;
                    case ScrollBarArrowButtonState.DownHot:
                    case ScrollBarArrowButtonState.DownNormal:
                    case ScrollBarArrowButtonState.UpHot:
                    case ScrollBarArrowButtonState.UpNormal:
                    case ScrollBarArrowButtonState.LeftHot:
                    case ScrollBarArrowButtonState.LeftNormal:
                    case ScrollBarArrowButtonState.RightHot:
                    case ScrollBarArrowButtonState.RightNormal:
                        buttonState = ButtonState.Normal;
                        break;
                    case ScrollBarArrowButtonState.DownPressed:
                    case ScrollBarArrowButtonState.UpPressed:
                    case ScrollBarArrowButtonState.LeftPressed:
                    case ScrollBarArrowButtonState.RightPressed:
                        buttonState = ButtonState.Pushed;
                        break;
                }
                ControlPaint.DrawScrollButton(g, bounds, button, buttonState);
            }
        }

        /// <summary>
        /// The themed path calls the matching half-track renderer. The classic path fills with a 50
        /// percent hatch, darker when pressed.
        /// </summary>
        private void DrawTrack(Graphics g, Rectangle bounds, ScrollBarTrack track, ScrollBarState state)
        {
            if (ScrollBarRenderer.IsSupported)
            {
                switch (track)
                {
                    case ScrollBarTrack.Upper:
                        ScrollBarRenderer.DrawUpperVerticalTrack(g, bounds, state);
                        break;
                    case ScrollBarTrack.Lower:
                        ScrollBarRenderer.DrawLowerVerticalTrack(g, bounds, state);
                        break;
                    case ScrollBarTrack.Left:
                        ScrollBarRenderer.DrawLeftHorizontalTrack(g, bounds, state);
                        break;
                    case ScrollBarTrack.Right:
                        ScrollBarRenderer.DrawRightHorizontalTrack(g, bounds, state);
                        break;
                }
            }
            else
            {
                Color foreColor = state == ScrollBarState.Pressed ? SystemColors.ControlDarkDark : SystemColors.ControlLightLight;
                Color backColor = state == ScrollBarState.Pressed ? SystemColors.ControlDark : SystemColors.ControlLight;
                using (Brush hatch = new HatchBrush(HatchStyle.Percent50, backColor, foreColor))
                {
                    g.FillRectangle(hatch, bounds);
                }
            }
        }

        /// <summary>
        /// The classic fallback draws the thumb as a plain button, pushed when pressed and inactive
        /// when disabled; hot looks the same as normal.
        /// </summary>
        private void DrawThumb(Graphics g, Rectangle bounds, ScrollBarThumb thumb, ScrollBarState state)
        {
            if (ScrollBarRenderer.IsSupported)
            {
                switch (thumb)
                {
                    case ScrollBarThumb.Horizontal:
                        ScrollBarRenderer.DrawHorizontalThumb(g, bounds, state);
                        break;
                    case ScrollBarThumb.Vertical:
                        ScrollBarRenderer.DrawVerticalThumb(g, bounds, state);
                        break;
                }
            }
            else
            {
                ButtonState buttonState = ButtonState.Normal;
                switch (state)
                {
                    case ScrollBarState.Pressed:
                        buttonState = ButtonState.Pushed;
                        break;
                    case ScrollBarState.Disabled:
                        buttonState = ButtonState.Inactive;
                        break;
                }
                ControlPaint.DrawButton(g, bounds, buttonState);
            }
        }

        /// <summary>
        /// The grip is drawn only with visual styles; the classic look has no grip.
        /// </summary>
        private void DrawThumbGrip(Graphics g, Rectangle bounds, ScrollBarThumb thumb, ScrollBarState state)
        {
            if (ScrollBarRenderer.IsSupported)
            {
                switch (thumb)
                {
                    case ScrollBarThumb.Horizontal:
                        ScrollBarRenderer.DrawHorizontalThumbGrip(g, bounds, state);
                        break;
                    case ScrollBarThumb.Vertical:
                        ScrollBarRenderer.DrawVerticalThumbGrip(g, bounds, state);
                        break;
                }
            }
        }

        /// <summary>
        /// Single layout routine for painting, hit testing and dragging. Arrows are squares as
        /// thick as the bar, and the track is the space between them. All outputs start empty. If
        /// the arrows do not fit, they split the length and the method returns with track, thumb
        /// and both halves still empty.
        /// </summary>
        protected virtual void GetElementRectangles(out Rectangle leftUpArrow, out Rectangle rightDownArrow, out Rectangle track, out Rectangle lowTrack, out Rectangle highTrack, out Rectangle thumb)
        {
            Rectangle rect = this.HitTestBounds;
            int remainingSpace = 0;

            leftUpArrow = Rectangle.Empty;
            rightDownArrow = Rectangle.Empty;
            track = Rectangle.Empty;
            lowTrack = Rectangle.Empty;
            highTrack = Rectangle.Empty;
            thumb = Rectangle.Empty;

            if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
            {
                // get coordinates of arrows
                int leftSize = rect.Height;
                int rightSize = rect.Height;

                // Length left for the track. Example: width 20 and height 16 give -12, so leftSize
                // becomes 16 - 6 = 10 and rightSize takes the remaining 10.
                remainingSpace = rect.Width - (leftSize + rightSize);
                if (remainingSpace < 0)
                {
                    leftSize += remainingSpace / 2;
                    rightSize = rect.Width - leftSize;
                }
                leftUpArrow = new Rectangle(rect.Left, rect.Top, leftSize, rect.Height);
                rightDownArrow = new Rectangle(rect.Right - rightSize, rect.Top, rightSize, rect.Height);


                if (remainingSpace < 0)
                    return;
                // get coordinates of track
                track = new Rectangle(leftUpArrow.Right, rect.Top, remainingSpace, rect.Height);
            }
            else
            {
                // get coordinates of arrows
                int topSize = rect.Width;
                int bottomSize = rect.Width;

                // Same arrow fitting, measured along the height.
                remainingSpace = rect.Height - (topSize + bottomSize);
                if (remainingSpace < 0)
                {
                    topSize = topSize + remainingSpace / 2;
                    bottomSize = rect.Height - topSize;
                }
                leftUpArrow = new Rectangle(rect.Left, rect.Top, rect.Width, topSize);
                rightDownArrow = new Rectangle(rect.Left, rect.Bottom - bottomSize, rect.Width, bottomSize);

                if (remainingSpace < 0)
                    return;
                // get coordinates of track
                track = new Rectangle(rect.Left, leftUpArrow.Bottom, rect.Width, remainingSpace);
            }

            // GET COORDINATES OF THE THUMB

            int thumbPos = remainingSpace / 2;
            // When no thumb is drawn, thumbPos stays at the middle of the track, so the two halves
            // below split it evenly. A thumb appears only when the track is at least
            // MinimumThumbSize long and LargeChange is positive.
            if (remainingSpace >= MinimumThumbSize && this.LargeChange > 0)
            {
                int range = this.Maximum - this.Minimum;
                // Thumb length is the page's share of the track. Example: Minimum 0, Maximum 100,
                // LargeChange 16 and a track of 200 give 16*200/100 = 32. A zero range fills the
                // whole track.
                int thumbSize = range > 0 ? (int)((this.LargeChange * remainingSpace) / range) : remainingSpace;

                if (thumbSize < MinimumThumbSize)
                    thumbSize = MinimumThumbSize;
                if (thumbSize > remainingSpace)
                    thumbSize = remainingSpace;


                // move to expected value
                thumbPos = 0;
                // The offset is scaled over the movable span. In the example, Value 42 gives
                // (200-32)*42/84 = 84. While the thumb is pressed, the dragged m_thumbPos is used
                // instead, so the thumb follows the pointer pixel by pixel. With no scrollable
                // range the thumb sits at 0.
                int trackRange = range - LargeChange;
                if (trackRange > 0)
                {
                    if (ScrollbarHitRegion == ScrollbarHitRegion.Thumb)
                        thumbPos = m_thumbPos;
                    else
                        thumbPos = (int)(((remainingSpace - thumbSize) * (Value - Minimum)) / trackRange);
                }
                // crop thumb to fit in scrollbar
                if (thumbPos + thumbSize > remainingSpace)
                {
                    // Dragging past the end is clamped here. The clamped offset is written back to
                    // m_thumbPos so the next drag delta starts from the visible thumb.
                    thumbPos = remainingSpace - thumbSize;
                    if (ScrollbarHitRegion == ScrollbarHitRegion.Thumb)
                        m_thumbPos = thumbPos; // make dragging work when cropped
                }

                // set thumb to current position
                if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
                {
                    thumb = new Rectangle(track.Left + thumbPos, track.Top, thumbSize, track.Height);
                }
                else
                {
                    thumb = new Rectangle(track.Left, track.Top + thumbPos, track.Width, thumbSize);
                }

                // thumbPos now marks the thumb centre, which the track split below relies on: 84 +
                // 16 = 100 in the example.
                thumbPos += thumbSize / 2;
            }

            // position of track
            if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
            {
                // The low half runs from the track start to the thumb, and the high half from the
                // thumb end to the track end. Example: the low width is 100 - 16 = 84, and the
                // high half starts 32 further on with width 200 - 84 - 32 = 84. With no thumb, the
                // thumb width is 0 and both widths come from the middle split.
                lowTrack = new Rectangle(track.Left, track.Top, thumbPos - thumb.Width / 2, track.Height);
                highTrack = new Rectangle(lowTrack.Right + thumb.Width, track.Top, remainingSpace - lowTrack.Width - thumb.Width, track.Height);
            }
            else
            {
                // Vertical counterpart of the split above, using heights.
                lowTrack = new Rectangle(track.Left, track.Top, track.Width, thumbPos - thumb.Height / 2);
                highTrack = new Rectangle(track.Left, lowTrack.Bottom + thumb.Height, track.Width, remainingSpace - lowTrack.Height - thumb.Height);
            }
        }

        /// <summary>
        /// Records the pressed region and thumb offset from a fresh layout, then acts on it. Arrows
        /// step by SmallChange and track halves by LargeChange, and both start the repeat timer.
        /// The thumb only stores the pointer as the drag origin. Any hit repaints the bar.
        /// </summary>
        public virtual void OnMouseDown(Point p)
        {
            m_scrollbarHitRegion = ScrollbarHitTest(p, out m_thumbPos);
            switch (ScrollbarHitRegion)
            {
                case ScrollbarHitRegion.LeftUpArrow:
                    Value -= SmallChange;
                    if (m_mouseTimer != null)
                        m_mouseTimer.Enabled = true;
                    break;
                case ScrollbarHitRegion.RightDownArrow:
                    Value += SmallChange;
                    if (m_mouseTimer != null)
                        m_mouseTimer.Enabled = true;
                    break;
                case ScrollbarHitRegion.TrackLow:
                    Value -= LargeChange;
                    if (m_mouseTimer != null)
                        m_mouseTimer.Enabled = true;
                    break;
                case ScrollbarHitRegion.TrackHigh:
                    Value += LargeChange;
                    if (m_mouseTimer != null)
                        m_mouseTimer.Enabled = true;
                    break;
                case ScrollbarHitRegion.Thumb:
                    m_thumbMousePos = p;
                    break;

            }
            if (ScrollbarHitRegion != ScrollbarHitRegion.None
                && m_scrollbarBehavior != null)
                m_scrollbarBehavior.Invalidate(HitTestBounds, this);
            
        }

        /// <summary>
        /// Only a pressed thumb reacts: it drags, then makes the current point the origin for the
        /// next delta.
        /// </summary>
        public virtual void OnMouseMove(Point p)
        {
            switch (ScrollbarHitRegion)
            {
                case ScrollbarHitRegion.Thumb:
                    ScrollToMousePosition(p.X, p.Y);
                    m_thumbMousePos = p;
                    if (m_scrollbarBehavior != null)
                        m_scrollbarBehavior.Invalidate(HitTestBounds, this);
                    break;
            }
        }

		/// <summary>
		/// Ends any press: it stops auto-repeat and clears the region, so layout returns to the
		/// value-derived thumb, then repaints.
		/// </summary>
		public virtual void OnMouseUp()
		{
			if (m_mouseTimer != null)
				m_mouseTimer.Enabled = false;
			m_scrollbarHitRegion = ScrollbarHitRegion.None;
			this.m_thumbMousePos = Point.Empty;
			if (this.m_scrollbarBehavior != null)
				m_scrollbarBehavior.Invalidate(HitTestBounds, this);
		}

		/// <summary>
		/// Every 100 ms while enabled, repeats the step of the region pressed at mouse down. The
		/// pointer's current position is not checked, so holding keeps stepping until mouse up or
		/// until Value reaches a limit.
		/// </summary>
		private void MouseTimerTick(object sender, System.EventArgs e)
		{
            switch (this.ScrollbarHitRegion)
            {
                case ScrollbarHitRegion.LeftUpArrow:
                    Value -= this.SmallChange;
                    break;
                case ScrollbarHitRegion.RightDownArrow:
                    Value += this.SmallChange;
                    break;
                case ScrollbarHitRegion.TrackLow:
                    Value -= this.LargeChange;
                    break;
                case ScrollbarHitRegion.TrackHigh:
                    Value += this.LargeChange;
                    break;
            }
		}

		/// <summary>
		/// Tests the arrows first, then the thumb, then the track halves, and returns None outside
		/// all of them. For a thumb hit, thumbPos receives the thumb's offset from the track start,
		/// which becomes the drag base.
		/// </summary>
		protected ScrollbarHitRegion ScrollbarHitTest(Point p, out int thumbPos)
		{
			thumbPos = 0;

			Rectangle leftUpArrow;
			Rectangle rightDownArrow;
			Rectangle track;
			Rectangle lowTrack;
			Rectangle highTrack;
			Rectangle thumb;
			GetElementRectangles(out leftUpArrow, out rightDownArrow, out track, out lowTrack, out highTrack, out thumb);

			if (leftUpArrow.Contains(p))
				return ScrollbarHitRegion.LeftUpArrow;
			if (rightDownArrow.Contains(p))
				return ScrollbarHitRegion.RightDownArrow;
			if (thumb.Contains(p))
			{
				if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
					thumbPos = thumb.Left - lowTrack.Left;
				else
					thumbPos = thumb.Top - lowTrack.Top;
				return ScrollbarHitRegion.Thumb;
			}
			if (lowTrack.Contains(p))
				return ScrollbarHitRegion.TrackLow;
			if (highTrack.Contains(p))
				return ScrollbarHitRegion.TrackHigh;
			return ScrollbarHitRegion.None;
		}

		/// <summary>
		/// Turns a drag point into a value. Containment here is checked along the bar axis only, so
		/// moving sideways off the bar keeps the drag going.
		/// </summary>
		private void ScrollToMousePosition(int x, int y)
		{
			Rectangle leftUpArrow;
			Rectangle rightDownArrow;
			Rectangle track;
			Rectangle lowTrack;
			Rectangle highTrack;
			Rectangle thumb;
			GetElementRectangles(out leftUpArrow, out rightDownArrow, out track, out lowTrack,
				out highTrack, out thumb);

			// keep thumb position within track bounds while it is being dragged
			if (RectangleContains(track, x, y))
			{
				// Advances the offset by the pointer motion since the last move; the far end is
				// clamped later by GetElementRectangles.
				if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
					m_thumbPos += x - m_thumbMousePos.X;
				else if (m_scrollbarGlyphType == ScrollbarGlyphType.Vertical)
					m_thumbPos += (y - m_thumbMousePos.Y);
				if (m_thumbPos < 0)
					m_thumbPos = 0;
			}
			// scroll value to its boundaries if the arrows are reached
			if (RectangleContains(leftUpArrow, x, y))
			{
				// Dragging onto an arrow snaps to that end of both the range and the track.
				Value = Minimum;
				m_thumbPos = 0;
			}
			else if (RectangleContains(rightDownArrow, x, y))
			{
				// The Value setter caps this at Maximum - LargeChange.
				Value = Maximum - LargeChange + 1;
				if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
					m_thumbPos = track.Width - thumb.Width;
				else if (m_scrollbarGlyphType == ScrollbarGlyphType.Vertical)
					m_thumbPos = track.Height - thumb.Height;
			}

			// directly set value according to thumb position
			if (RectangleContains(track, x, y))
			{
				// Converts the pixel offset back into a value over the movable span.
				int range = Maximum - Minimum;
				int largeChange = LargeChange;
				int maxValue = range - largeChange;
				int trackLength = 1;
				int thumbLength = 1;
				if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
				{
					trackLength = track.Width;
					thumbLength = thumb.Width;
				}
				else if (m_scrollbarGlyphType == ScrollbarGlyphType.Vertical)
				{
					trackLength = track.Height;
					thumbLength = thumb.Height;
				}

				// resync thumb position if mouse was pressed outside the track
				if (!RectangleContains(track, m_thumbMousePos.X, m_thumbMousePos.Y))
				{
					// When the drag origin lies outside the track, the offset is rebuilt so the
					// thumb centres on the pointer.
					if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
					{
						m_thumbPos = x - track.Left - thumb.Width / 2;
					}
					else
					{
						m_thumbPos = y - track.Top - thumb.Height / 2;
					}
					if (m_thumbPos < 0)
						m_thumbPos = 0;
				}

				int trackRange = trackLength - thumbLength;
				if (trackRange > 0)
				{
					// Half the pixels per value unit, added before scaling to round to the nearest
					// value. Example: track 200, thumb 32, Maximum 100 and LargeChange 16 give
					// 168/84/2 = 1, and offset 84 gives (84+1)*84/168 = 42.
					int availableRange = trackRange / maxValue / 2;
					Value = Minimum + (m_thumbPos + availableRange) * maxValue / trackRange;
				}
				else
				{
					// No free track length: the setter raises 0 to Minimum when Minimum is above
					// it.
					Value = 0;
				}
			}
		}

		/// <summary>
		/// Containment along the bar axis only, with both edges included: x for horizontal bars, y
		/// otherwise.
		/// </summary>
		private bool RectangleContains(Rectangle r, int x, int y)
		{
			if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
				return (x >= r.Left && x <= r.Right);
			else
				return (y >= r.Top && y <= r.Bottom);
		}

		/// <summary>
		/// True while any part is pressed or the pointer hovers. The setter repaints only when this
		/// combined result flips, so hover changes during a press cause no redraw.
		/// </summary>
		private bool MouseOver
		{
			get { return ScrollbarHitRegion != ScrollbarHitRegion.None || m_mouseOver; }
			set
			{
				bool prevVal = MouseOver;
				if (m_mouseOver != value)
				{
					m_mouseOver = value;
					if (MouseOver != prevVal && m_scrollbarBehavior != null)
						m_scrollbarBehavior.Invalidate(HitTestBounds, this);
				}
			}
		}
        /// <summary>
        /// Read-only view of the region pressed at mouse down.
        /// </summary>
        protected ScrollbarHitRegion ScrollbarHitRegion
        {
            get { return m_scrollbarHitRegion; }
        }

        /// <summary>
        /// Pressed takes precedence over hot, and hot over normal; the direction follows the
        /// orientation. Hover covers the whole glyph, so all parts turn hot together.
        /// </summary>
        protected ScrollBarArrowButtonState LeftUpArrowState
        {
            get
            {
                switch (ScrollbarHitRegion)
                {
                    case ScrollbarHitRegion.LeftUpArrow:
                        if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
                            return ScrollBarArrowButtonState.LeftPressed;
                        return ScrollBarArrowButtonState.UpPressed;
                }

                if (MouseOver)
                {
                    if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
                        return ScrollBarArrowButtonState.LeftHot;
                    return ScrollBarArrowButtonState.UpHot;
                }

                if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
                    return ScrollBarArrowButtonState.LeftNormal;
                return ScrollBarArrowButtonState.UpNormal;

            }
        }
        /// <summary>
        /// Same precedence as the left or up arrow, applied to the right or down arrow.
        /// </summary>
        protected ScrollBarArrowButtonState RightDownArrowState
        {
            get
            {
                switch (ScrollbarHitRegion)
                {
                    case ScrollbarHitRegion.RightDownArrow:
                        if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
                            return ScrollBarArrowButtonState.RightPressed;
                        return ScrollBarArrowButtonState.DownPressed;
                }
                if (MouseOver)
                {
                    if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
                        return ScrollBarArrowButtonState.RightHot;
                    return ScrollBarArrowButtonState.DownHot;
                }

                if (m_scrollbarGlyphType == ScrollbarGlyphType.Horizontal)
                    return ScrollBarArrowButtonState.RightNormal;
                return ScrollBarArrowButtonState.DownNormal;

            }
        }
        /// <summary>
        /// Pressed only while the low half is held; otherwise hot or normal, as for the arrows.
        /// </summary>
        protected ScrollBarState LowTrackState
        {
            get
            {
                switch (ScrollbarHitRegion)
                {
                    case ScrollbarHitRegion.TrackLow:
                        return ScrollBarState.Pressed;
                }
                if (MouseOver)
                    return ScrollBarState.Hot;
                return ScrollBarState.Normal;
            }
        }
        /// <summary>
        /// Pressed only while the high half is held; otherwise hot or normal.
        /// </summary>
        protected ScrollBarState HighTrackState
        {
            get
            {
                switch (ScrollbarHitRegion)
                {
                    case ScrollbarHitRegion.TrackHigh:
                        return ScrollBarState.Pressed;
                }
                if (MouseOver)
                    return ScrollBarState.Hot;
                return ScrollBarState.Normal;
            }
        }
        /// <summary>
        /// Pressed for the whole drag, from mouse down on the thumb until mouse up.
        /// </summary>
        protected ScrollBarState ThumbState
        {
            get
            {
                switch (ScrollbarHitRegion)
                {
                    case ScrollbarHitRegion.Thumb:
                        return ScrollBarState.Pressed;
                }
                if (MouseOver)
                    return ScrollBarState.Hot;
                return ScrollBarState.Normal;
            }
        }
    }
}
