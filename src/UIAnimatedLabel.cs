/*
 * Scrolls one text string inside a clipped view, either as a repeating marquee or bouncing between
 * its ends, moved by a Windows Forms timer. OnLayoutUpdated measures the formatted text, sizes the
 * scroll document to the text plus a margin along the animated axis, and picks a scroll direction
 * only when the text overflows. Each timer tick calls MoveToNextPos, which takes the next offset
 * from GetNextPosition; OnPaint then draws the text at the current offset, plus a second copy in
 * loop mode. The timer's existence and the IsAnimating flag together tell whether the animation is
 * stopped, paused or running, and Pause brackets every change to layout or animation settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Renvaren.UIElements.Themes;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Controls;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	public class UIAnimatedLabel : UIScrollView
	{
        #region Constructor
		/// <SDKDoc hide="true"/>
        public UIAnimatedLabel() : this(null, null)
		{
		}
		
		/// <SDKDoc hide="true"/>
        internal UIAnimatedLabel(UIStyle style, string name) : base(style, name) 
		{
            // ScrollBars are not drawn but proper values need to be set until new scrolling implementation is done
            SetFlags(ScrollViewFlags.LoopScrollEnabled);
            ScrollBarsVisibility = ScrollBars.None;
        }

		/// <SDKDoc hide="true"/>
        internal override ElementInternalFlags DefaultFlags()
        {
            // Content outside the element is clipped, which OnPaint relies on when it draws text
            // copies that extend past the visible rectangle.
            return ElementInternalFlags.ClipContent | ElementInternalFlags.TransparentMouse;
        }

        #endregion constructor

        /// <SDKDoc hide="true"/>
        protected override void Dispose(bool disposing)
        {
            // Only the managed path stops the animation. StopAnimation disposes the timer and
            // clears the IsAnimating flag.
            if (disposing)
                StopAnimation(); // stops timer and disposes it
            else if (m_animationTimer != null)
                m_animationTimer = null; // the timer may already be finalized, do not touch it
            base.Dispose(disposing);
        }

        /// <SDKDoc hide="true"/>
        protected override bool ShouldSerializeScrollBarsVisibility()
        {
            // The constructor sets ScrollBars.None, so the designer writes the value only when it
            // differs from that.
            return ScrollBarsVisibility != ScrollBars.None;
        }

        #region Text properties
        string m_formatString = "{0}";
		Size m_textSize = Size.Empty;
		
		/// <SDKDoc hide="true"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string DisplayText
		{
			get
			{
				// Text goes into the {0} slot of TextFormat; for example, format "Temp: {0}" and
				// Text "21" give "Temp: 21". TextFormat must be a valid composite format string,
				// or string.Format throws FormatException.
				return string.Format(m_formatString, this.Text);
			}
		}

		/// <SDKDoc hide="true"/>
		[Localizable(true)]
		[Category("Appearance")]
		[Description("The string of format specifier characters that indicate how a text is to be displayed.")]
		[DefaultValue("{0}")]
		public string TextFormat
		{
			get
			{
				return m_formatString;
			}
			set
			{
				// Clearing the cached size makes the next OnLayoutUpdated measure the new display
				// text instead of reusing the old size.
				if (this.m_formatString != value)
				{
					m_textSize = Size.Empty;
					m_formatString = value;
					UpdateLayout();
				}
			}
		}

		/// <SDKDoc hide="true"/>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[System.Xml.Serialization.XmlAttribute]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				// The size cache is cleared even when the value is unchanged, so any assignment
				// forces a fresh measurement.
				m_textSize = Size.Empty;
				base.Text = value;
				this.UpdateLayout();
			}
		}
		#endregion

		#region Animation logic
		/// <summary>
		/// At the default of 3000 pixels per minute, CalculateTimerInterval gives a step of 2
		/// pixels every 40 ms.
		/// </summary>
		private const int DefaultAnimationSpeed = 3000;
		AnimationType m_animationType = AnimationType.FromRightToLeft;
		int m_animationSpeed = DefaultAnimationSpeed;

		[Category("Behavior")]
		[Description("Direction in which label will be animated.")]
		[DefaultValue(AnimationType.FromRightToLeft)]
		public AnimationType AnimationType
		{
			get
			{
				return m_animationType;
			}
			set
			{
				if (this.m_animationType != value)
				{
					// Pause(true) returns true only if the animation was actually running, so it
					// is resumed at the end only in that case; the type changes while the timer is
					// disabled.
					bool running = Pause(true);
					m_animationType = value;
					// This is recomputed because the sign of m_moveOffset depends on whether the
					// new type has any ForwardFlags bit.
					CalculateTimerInterval();
					// Loop scrolling is enabled when the type has any bit outside ReverseFlags,
					// and disabled otherwise.
					EnableScrollInLoop((m_animationType & ~AnimationType.ReverseFlags) != 0);
					UpdateLayout();
					if (running)
						Pause(false);
				}
			}
		}

		[Category("Behavior")]
		[Description("Speed of animation defined as number of pixels per minute.")]
		[DefaultValue(DefaultAnimationSpeed)]
		public int AnimationSpeed
		{
			get
			{
				return m_animationSpeed;
			}
			set
			{
				if (m_animationSpeed != value)
				{
                    // Zero or negative speeds are rejected before the animation is paused, so a
                    // failed assignment leaves the label untouched.
                    if (value < 1)
                        throw new ArgumentOutOfRangeException("AnimationSpeed", 
                            String.Format("Value of '{0}' is not valid for 'AnimationSpeed'. 'AnimationSpeed' must be greater than 0.", value));
					bool running = Pause(true);
					m_animationSpeed = value;
					if (running)
					{
						// The interval is recomputed only when the animation was running;
						// otherwise m_timerInterval keeps its previous value until
						// CalculateTimerInterval runs again.
						CalculateTimerInterval();
						Pause(false);
					}
				}
			}
		}
		
		/// <summary>
		/// Converts AnimationSpeed into a whole-pixel step per tick and a tick interval that
		/// together give that speed. At 3000 px/min the speed is 0.05 px/ms, 30 ms × 0.05 = 1.5
		/// rounds to a 2-pixel step, and 2 / 0.05 gives 40 ms. At 600 px/min the raw step of 0.3 is
		/// raised to 1 pixel and the interval becomes 100 ms. Intervals below 20 ms are raised to
		/// 20 ms and the step is scaled to match.
		/// </summary>
		private int CalculateTimerInterval()
		{
			double moveSpeed = (double)m_animationSpeed/60000; // pixels per ms
			double moveOffsetExtended = AnimationMoveTimerInterval * moveSpeed;
			// calculate move offset per tick
			if (moveOffsetExtended < 1)
				m_moveOffset = 1;
			else
				m_moveOffset = (int) (moveOffsetExtended + 0.5);
			// calculate timer interval to satisfy move speed
			m_timerInterval = (int) (m_moveOffset/moveSpeed);
			if (m_timerInterval < 20)
			{
				m_timerInterval = 20;
				m_moveOffset = (int)(m_moveOffset*moveSpeed);
			}
			// Types without any ForwardFlags bit move backwards, so the step becomes negative;
			// GetNextPosition adds it directly to the scroll position.
			if ((m_animationType & AnimationType.ForwardFlags) == 0)
				m_moveOffset *= -1;
			m_currentTimerInterval = m_timerInterval;
			return m_timerInterval;
		}
		/// <summary>
		/// The sign of this value gives the direction, and GetNextPosition flips it at each bounce.
		/// </summary>
		private int  m_moveOffset = 1;		// number of pixels to move in each move timer tick
		private int m_timerInterval = AnimationMoveTimerInterval; // move timer interval calculated from animation speed
		/// <summary>
		/// CalculateTimerInterval and MoveToNextPos write this field. In this class, the timer's
		/// Interval is set only from m_timerInterval.
		/// </summary>
		private int m_currentTimerInterval = AnimationMoveTimerInterval;
		private const int AnimationMoveTimerInterval = 30; // default move timer interval

		/// <SDKDoc hide="true"/>
		public void ResetTextPosition()
		{
            // Disposing the timer means StartAnimation must be called again to move the text.
            StopAnimation();
            ResetScrollPosition();
            InvalidateContent();
		}

		/// <SDKDoc hide="true"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AnimationStarted
		{
			get
			{
				// This is true whenever a timer exists, including while it is paused. It becomes
				// false only through StopAnimation or finalization.
				return m_animationTimer != null;
			}
		}

		/// <SDKDoc hide="true"/>
		public bool StartAnimation()
		{
			// The timer is created once and left disabled, and Pause(false) then enables it.
			// StartAnimation therefore returns false when the animation was already running.
			if (m_animationTimer == null)
			{
				// create and setup timer
				m_animationTimer = new Timer();
				m_animationTimer.Tick += this.AnimationTimerTick;
				CalculateTimerInterval();
				m_animationTimer.Interval = m_timerInterval;
				m_animationTimer.Enabled = false;
			}
			return Pause(false);
		}
		
		/// <SDKDoc hide="true"/>
		public bool StopAnimation()
		{
			if (m_animationTimer != null)
			{
				m_animationTimer.Dispose();
				m_animationTimer = null;
				ResetFlags(ElementInternalFlags.IsAnimating);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Switches the timer between running and paused, and returns true only when the state
		/// actually changed. With no timer, or when the animation is already in the requested
		/// state, it does nothing and returns false; callers keep the result to decide whether to
		/// resume later.
		/// </summary>
		private bool Pause(bool bPause)
		{
			if (m_animationTimer != null)
			{
				// The IsAnimating flag, not the timer's Enabled property, records whether the
				// animation runs.
				bool running = HasFlags(ElementInternalFlags.IsAnimating);
				if (bPause & running)
				{
					ResetFlags(ElementInternalFlags.IsAnimating);
					// The scroll helper is released while paused and requested again on resume.
					CloseScrollHelper();
					m_animationTimer.Enabled = false;
					return true;
				}
				else if (!bPause && !running)
				{
					SetFlags(ElementInternalFlags.IsAnimating);
					// m_timerInterval is reapplied here, so an interval computed during the pause
					// takes effect.
					GetScrollHelper(true);
					m_animationTimer.Interval = m_timerInterval;
					m_animationTimer.Enabled = true;
					return true;
				}
			}
			return false;
		}

		/// <SDKDoc hide="true"/>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// Draws one DocumentSize block at the scroll offset. When loop scrolling is on and the
			// text is longer than the view, it also draws one extra copy to cover the part of the
			// view the first copy leaves empty.
			string s = this.DisplayText;
			if (!string.IsNullOrEmpty(s))
			{
                ScrollDirection direction = TouchScrollDirection;
                DrawStringOptions drawOptions=0;
                Rectangle textRect;
                Rectangle initialRect = rect;
                var size = this.DocumentSize;
                // determine drawing rectangle
                if (direction == ScrollDirection.None)
                    textRect = rect;
                else
                {
                    if (direction == ScrollDirection.Horizontal)
                    {
                        Alignment align = TextAlignment;
                        // clip rect to one block
                        drawOptions = DrawStringOptions.NoOffsetV;
                        // For middle alignments the block, which is one document high, is centred
                        // in the view; for bottom alignments it is pushed to the bottom edge. For
                        // example, a view 40 high with a document 20 high gives Y + 10 for centred
                        // text.
                        if (align == Alignment.Center || align == Alignment.MiddleLeft || align == Alignment.MiddleRight)
                            rect.Y += (rect.Height - size.Height)/2;
                        if (align == Alignment.BottomCenter || align == Alignment.BottomLeft || align == Alignment.BottomRight)
                            rect.Y = rect.Bottom - size.Height;
                    }
                    textRect = new Rectangle(rect.X, rect.Y, size.Width, size.Height);
                }
                // move rect to position and clip to content rect
                var pos = ScrollPosition;
                var vorg = ViewOrigin;
                // Normalizes the scroll offset into one document block. A negative offset is first
                // lifted by 20 blocks, so with width 200 an offset of -30 becomes 3970 and then
                // 170.
                if(size.Width > 0)
                {
                    if (pos.X < 0)
                        pos.X += size.Width * 20;
                    pos.X = pos.X % size.Width;
                }
                if (size.Height > 0)
                {
                    if (pos.Y < 0)
                        pos.Y += size.Height * 20;
                    pos.Y = pos.Y % size.Height;
                }
                // Shifts the block so the part at the scroll offset lines up with the view origin.
                textRect.Offset(vorg.X - pos.X, vorg.Y - pos.Y);
                DrawString(e.Graphics, s, textRect, drawOptions);
                // if scrolling in loop is enabled fill area after the text
                if (HasFlags(ScrollViewFlags.LoopScrollEnabled))
                {
                    // Horizontal example: a view at X 0 and width 100, document width 250, offset
                    // 200 and origin 0 put the block at -200..50. After the intersection it is
                    // 0..50, and its right edge lies inside the view, so a copy is drawn from X
                    // 50.
                    textRect.Intersect(rect);
                    if (direction == ScrollDirection.Horizontal)
                    {
                        // No copy is needed when the view is at least as wide as one block.
                        if (initialRect.Width < size.Width)
                        {
                            if (textRect.Right < rect.Right)
                            {
                                textRect.X = textRect.Right;
                                textRect.Width = rect.Width;
                                DrawString(e.Graphics, s, textRect, drawOptions);
                            }
                            else if (textRect.Left > rect.Left)
                            {
                                // If the first copy starts inside the view, the extra copy is
                                // placed one block width to its left.
                                textRect.X = textRect.Left - size.Width;
                                textRect.Width = size.Width;
                                DrawString(e.Graphics, s, textRect, drawOptions);
                            }
                        }
                    }
                    else
                    {
                        // The same fill is done along Y for every direction other than Horizontal.
                        if (initialRect.Height < size.Height)
                        {
                            if (textRect.Bottom < rect.Bottom)
                            {
                                textRect.Y = textRect.Bottom;
                                textRect.Height = rect.Height;
                                DrawString(e.Graphics, s, textRect, drawOptions);
                            }
                            else if (textRect.Top > rect.Top)
                            {
                                textRect.Y = textRect.Top - size.Height;
                                textRect.Height = size.Height;
                                DrawString(e.Graphics, s, textRect, drawOptions);
                            }
                        }
                    }
                }
			}
		}

		#endregion

		#region TextRenderer methods and structure implementations
		struct BlockInfo
		{
			// implementation limit: text can not be longer than 65535 characters
			public BlockInfo(int index)
			{
				textIndex = (ushort)index;
				textSize = 0;
				size = Size.Empty;
			}
			public ushort textIndex;
			public ushort textSize;
			public Size size;
		}

		class TextBlocks : System.Collections.Generic.List<BlockInfo>
		{
			public void AnalyzeText(string txt)
			{
				Clear();
			}
		}

		#endregion

		// animation variables
		Timer m_animationTimer;
		/// <summary>
		/// Holds the content width recorded when the text was last measured; OnResize compares it
		/// with the current width.
		/// </summary>
		int m_contentWidth;
		/// <summary>
		/// A DPI-scaled gap is added after the text along the scroll axis, which separates the
		/// repeating copies. It is computed once for the type.
		/// </summary>
		private static int m_textMargin = Constants.DPIScaleX(20);

		/// <SDKDoc hide="true"/>
		protected internal override void OnFontChanged(UIElement fontOwner, Font font)
		{
			// A new font changes the measured text, so the cached size is discarded before layout.
			m_textSize = Size.Empty;
			base.OnFontChanged(fontOwner, font);
			UpdateLayout();
		}

		/// <SDKDoc hide="true"/>
		protected override void OnResize(Size newCtrlSize)
		{
			// The local holds whether the type has any horizontal bit. Only in that case does a
			// change of content width since the last measurement clear the cache and trigger a new
			// layout.
			bool animationSpeed = (m_animationType & AnimationType.HorizontalAll) != 0;
            base.OnResize(newCtrlSize);
            // update layout if animating horizontal and content width changed
            if (animationSpeed && m_contentWidth != ContentSize.Width)
            {
                m_textSize = Size.Empty;
                UpdateLayout();
            }
		}

		/// <SDKDoc hide="true"/>
		protected internal override void OnLayoutUpdated()
		{
			// Rebuilds the scroll document from the display text while the animation is paused.
			// Empty text gives a minimal document and stops the animation. Otherwise the text is
			// measured once and cached, and the document becomes the text size plus m_textMargin
			// along the scroll axis. A direction is chosen only when the text is longer than the
			// content on that axis: 400-pixel text in a 150-pixel area scrolls horizontally, while
			// 100-pixel text gets None and the next tick stops the animation.
			string text = this.DisplayText;
            ScrollDirection direction = ScrollDirection.None;
            Pause(true);
            // determine content size
            if (string.IsNullOrEmpty(text))
            {
                SetDocument(0, 0, 1, 1);
                StopAnimation();
            }
            else
            {
                Size outer = ContentSize;
                bool scrollHorizontally = (m_animationType & AnimationType.HorizontalAll) != 0;
                if (m_textSize.IsEmpty)
                {
                    // measure text
                    int maxSize = !scrollHorizontally ? this.ContentSize.Width : int.MaxValue;
					// The hosting control's graphics is used when there is one, and a screen
					// graphics otherwise; both are disposed right after measuring.
					if (ElementContainer != null)
					{
						using (System.Drawing.Graphics gr = ElementContainer.CreateGraphics())
						{
							m_textSize = MeasureString(gr, text, maxSize);
						}
					}
					else
					{
						using (ScreenGraphics g = new ScreenGraphics())
						{
							m_textSize = MeasureString(g.Graphics, text, maxSize);
						}
					}
					m_contentWidth = outer.Width;
                }
                Size inner = m_textSize;
                if(!scrollHorizontally)
                {
                    inner.Height += m_textMargin;
                    direction = outer.Height < m_textSize.Height ? ScrollDirection.Vertical : ScrollDirection.None;
                }
                else
                {
                    inner.Width += m_textMargin;
                    direction = outer.Width < m_textSize.Width ? ScrollDirection.Horizontal : ScrollDirection.None;
                }
                SetDocument(inner.Height, inner.Width, 1, 1);
                TouchScrollDirection = direction;
            }
            // This resumes the timer whenever one exists. After empty text the timer was just
            // disposed, so nothing restarts.
            Pause(false);
		}

        /// <summary>
        /// Advances the offset by m_moveOffset along the active axis and keeps it within one
        /// document block. For bouncing types (HorizontalAny or VerticalAny), the offset is clamped
        /// so the content area stays inside the document, and the step changes sign. With document
        /// width 420, content 150 and step 2, offset 269 becomes 271, which is clamped to 270, and
        /// the step becomes -2. The final wrap adds three blocks to a negative offset, so -2 with
        /// width 420 becomes 418.
        /// </summary>
        private Point GetNextPosition()
        {
            Point pos = ScrollPosition;
            var size = DocumentSize;
            if (TouchScrollDirection == ScrollDirection.Horizontal && size.Width > 0)
            {
                pos.X += m_moveOffset;
                if((m_animationType & AnimationType.HorizontalAny) != 0)
                {
                    // apply direction change
                    int contentWidth = ContentSize.Width;
                    if (pos.X > size.Width - contentWidth)
                    {
                        pos.X = size.Width - contentWidth;
                        m_moveOffset *= -1;
                    }
                    else if (pos.X < 0)
                    {
                        pos.X = 0;
                        m_moveOffset *= -1;
                    }
                }
                if(pos.X < 0)
                    pos.X += 3 * size.Width;
                pos.X = pos.X % size.Width;
            }
            else if (size.Height > 0)
            {
                // Any direction other than Horizontal ends up here. MoveToNextPos stops the
                // animation before calling this method when the direction is None.
                pos.Y += m_moveOffset;
                if((m_animationType & AnimationType.VerticalAny) != 0)
                {
                    // apply direction change
                    int contentHeight = ContentSize.Height;
                    if (pos.Y > size.Height - contentHeight)
                    {
                        pos.Y = size.Height - contentHeight;
                        m_moveOffset *= -1;
                    }
                    else if (pos.Y < 0)
                    {
                        pos.Y = 0;
                        m_moveOffset *= -1;
                    }
                }
                if(pos.Y < 0)
                    pos.Y += 3 * size.Height;
                pos.Y = pos.Y % size.Height;
            }
            return pos;
        }

        #region Event handlers
        /// <summary>
        /// Movement is skipped while the control is missing or disposed, or while TouchScrollHelper
        /// reports an active scroller; the timer keeps ticking meanwhile.
        /// </summary>
        void AnimationTimerTick(object sender, EventArgs e)
		{
            if (ElementContainer != null && !ElementContainer.IsDisposed && TouchScrollHelper.NoActiveScrollers)
                MoveToNextPos();
		}
        
        private void MoveToNextPos()
        {
            UIElementControl container = ElementContainer;
            if(container == null || container.IsDisposed)
                return;
            // While a scroll is in progress, the tick does nothing.
            if (!IsScrolling)
            {
                // The text fits, so there is nothing to animate and the timer is disposed.
                if (TouchScrollDirection == Renvaren.UIElements.ScrollDirection.None)
                {
                    StopAnimation();
                    return;
                }
                if (Visible)
                {
                    m_currentTimerInterval = m_timerInterval;
                    Point originalPos = ScrollPosition;
                    Point pos = GetNextPosition();
                    // The scroll position is set only when it changed. m_currentTimerInterval
                    // records 5 ms when it did not change, and 200 ms while the label is hidden.
                    if (pos.X != originalPos.X || pos.Y != originalPos.Y)
                        SetScrollPosition(pos, ScrollType.Scroll);
                    else
                        m_currentTimerInterval = 5;
                }
                else
                    m_currentTimerInterval = 200;
            }
        }
        #endregion

	}
}
