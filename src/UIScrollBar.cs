using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Renvaren.UIElements.Design;

namespace Renvaren.UIElements
{
	/// <summary>
	/// This class represents visual ScrollBar element that can be used as child of some UIScrollView descendants.
	/// </summary>
	[Designer(typeof(UIScrollViewDesigner), typeof(System.ComponentModel.Design.IDesigner))]
	public class UIScrollBar : UIScrollIndicator
	{
		private ScrollBarArrowButtonsLayout m_ScrollBarArrowButtonsLayout = ScrollBarArrowButtonsLayout.Edges;
		private ScrollBarTrackClickBehavior m_ScrollBarTrackClickBehavior;
		private int m_largeChange = 10;
		private int m_smallChange = 1;
		private int m_buttonSize = 18;
		private Thickness m_buttonPadding = Thickness.Empty;
		private int m_repeatDelay = 20; 
		private HighlightTrackMode m_highLowHighlightMode = HighlightTrackMode.OnMouseEvent;
		private UIRoundedBrush m_HighTrackHighlight;
		private UIRoundedBrush m_LowTrackHighlight;

		#region Constructor & Initialization

		public UIScrollBar() : this(Orientation.Horizontal)
		{}


		public UIScrollBar(Orientation bOrientation) : base(bOrientation)
        {
            m_minTrackSize = 20;
			ResetFlags(ElementInternalFlags.TransparentMouse);	
		}

		protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
		{
			m_buttonSize = (int)(m_buttonSize * factor.Width);
			m_buttonPadding.Scale(factor.Width, factor.Height);
			base.ScaleElement(factor, specified);
		}

		#endregion

		internal override UIButton OnCreateButton(ButtonType type)
		{
			if (type == ButtonType.Thumb)
				return new UIScrollThumb(ScrollBarThumbGripStyle.Lines);
			else
                return new UISpinButton();
		}

		protected internal override Size DefaultSize
		{
            get { return new Size(200, 20); }
		}

		#region Public Properties

		#region Behavior

		[Category("Behavior"), Description("This property allows the user to set the layout of arrow buttons.")]
		[XmlAttribute, DefaultValue(ScrollBarArrowButtonsLayout.Edges)]
		public ScrollBarArrowButtonsLayout ArrowButtonsLayout
		{
			get	{ return m_ScrollBarArrowButtonsLayout; }
			set
			{
				if (m_ScrollBarArrowButtonsLayout != value)
				{
					m_ScrollBarArrowButtonsLayout = value;
					SetFlags(ElementInternalFlags.RecalculateBounds);
					UpdateLayout();
				}
			}
		}

		[Category("Behavior"), Description("This property allows the user to set the behavior when the track is clicked.")]
		[XmlAttribute, DefaultValue(ScrollBarTrackClickBehavior.Scroll)]
		public ScrollBarTrackClickBehavior TrackClickBehavior
		{
			get { return m_ScrollBarTrackClickBehavior; }
			set
			{
				if (m_ScrollBarTrackClickBehavior != value)
				{
					m_ScrollBarTrackClickBehavior = value;
				}
			}
		}

		[Category("Behavior"), XmlAttribute, DefaultValue(10)]
		public int LargeChange
		{
			get { return m_largeChange; }
			set 
			{ 
				if (m_largeChange != value && value > 0)
				{	
					m_largeChange = value;
					OnScrollPropertyChanged(ScrollerPropery.LargeChange);
				}
			}
		}

		[Category("Behavior"), XmlAttribute, DefaultValue(1)]
		public int SmallChange
		{
			get { return m_smallChange; }
			set 
			{ 
				if (m_smallChange != value && value > 0)
				{	
					m_smallChange = value;
					OnScrollPropertyChanged(ScrollerPropery.SmallChange);
				}
			}
		}
		#endregion
		#region Button
		[Category("Buttons"), XmlAttribute, DefaultValue(18)]
		public int ButtonSize
		{
			get { return m_buttonSize; }
			set
			{
				if (m_buttonSize != value)
				{
					m_buttonSize = value;
					UpdateLayout();
				}
			}
		}

        protected bool ShouldSerializeButtonSize()
        {
            return m_buttonSize != Constants.DPIScaleX(18); 
        }

		[Category("Buttons"), XmlAttribute]
		public Thickness ButtonPadding
		{
			get { return m_buttonPadding; }
			set
			{
				if (m_buttonPadding != value)
				{
					m_buttonPadding = value;
					UpdateLayout();
				}
			}
		}

        protected bool ShouldSerializeButtonPadding()
        {
            return m_buttonPadding != Thickness.Empty;
        }


		[Category("Behavior"), XmlAttribute, DefaultValue(20)]
		public int RepeatDelay
		{
			get { return m_repeatDelay; }
			set
			{
				if (m_repeatDelay != value)
				{					
					m_repeatDelay = value;
				}
			}
		}

		[Category("Buttons"), TypeConverter(typeof (UIScrollBarSpinButtonConverter)), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UISpinButton UpButton
		{
			get 
			{ 
				if (this.m_templates[(int)ButtonType.UpButton] == null)
					CreateButton(ButtonType.UpButton);
				return ((UISpinButton)m_templates[(int)ButtonType.UpButton]); 
			}
		}

		
		[Category("Buttons"), TypeConverter(typeof (UIScrollBarSpinButtonConverter)), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UISpinButton DownButton
		{
			get 
			{
				if (this.m_templates[(int)ButtonType.DownButton] == null)
					CreateButton(ButtonType.DownButton);
				return ((UISpinButton)m_templates[(int)ButtonType.DownButton]); }
		}


		#endregion
		#region TrackHighLightning
		
		[Category("Behavior"), XmlAttribute, DefaultValue(HighlightTrackMode.OnMouseEvent)]
		public HighlightTrackMode HighLowTrackHighlightMode
		{
			get { return m_highLowHighlightMode; }
			set
			{
				if (m_highLowHighlightMode != value)
				{
					m_highLowHighlightMode = value;
					Invalidate();
				}
			}
		}


		[Category("Buttons"), Description("This property allows the user to set the appearance of the high track in highlighted state."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIRoundedBrush HighTrackHighlight
		{
			get
			{ 
				if (m_HighTrackHighlight == null)
					m_HighTrackHighlight = new UIRoundedBrush();
				return m_HighTrackHighlight;
			}
		}

        protected bool ShouldSerializeHighTrackHighlight()
        {
            return m_HighTrackHighlight != null && !m_HighTrackHighlight.IsEmpty;
        }

		[Category("Buttons"), Description("This property allows the user to set the appearance of the low track in highlighted state."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIRoundedBrush LowTrackHighlight
		{
			get
			{ 
				if (m_LowTrackHighlight == null)
					m_LowTrackHighlight = new UIRoundedBrush();
				return m_LowTrackHighlight;
			}
		}

        protected bool ShouldSerializeLowTrackHighlight()
        {
            return m_LowTrackHighlight != null && !m_LowTrackHighlight.IsEmpty;
        }

        #endregion
        #region Appearance
        
        [Category("Buttons"), Description("The color of the up and down button arrows."), AmbientValue(typeof(Color), "Empty"), XmlAttribute]
		public Color ArrowsColor
		{
			get { return base.ForeColor; }
			set
			{
				base.ForeColor = value;
				UpButton.ForeColor = Color.Transparent; 
				DownButton.ForeColor = Color.Transparent; 
            }
        }

        protected bool ShouldSerializeArrowsColor()
        {
            return ShouldSerializeForeColor();
        }

        #endregion

        #endregion
        #region UIControl Implementation

        protected internal override void OnLayoutUpdated()
		{
			base.OnLayoutUpdated ();

			UISpinButton	btn = UpButton;
                
			if (btn != null)
			{
				if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.None)
				{
					btn.Visible = false;
				}
				else 
				{
					btn.Visible = true;
					if (this.Orientation == Orientation.Vertical)
					{
						if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Edges || m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Beginning)
							btn.m_layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, m_buttonPadding.Left, m_buttonPadding.Top, m_buttonPadding.Right, 0, 0, m_buttonSize);
						else if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.End)
							btn.m_layout = new ElementLayout(HAlignment.Stretch, VAlignment.Bottom, m_buttonPadding.Left, 0, m_buttonPadding.Right, m_buttonPadding.Bottom + m_buttonSize, 0, m_buttonSize);
						btn.AdornmentType = AdornmentType.UpArrow;					}
					else // Horizontal
					{
						if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Edges || m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Beginning)
							btn.m_layout = new ElementLayout(HAlignment.Left, VAlignment.Stretch, m_buttonPadding.Left, m_buttonPadding.Top, 0, m_buttonPadding.Bottom, m_buttonSize, 0);
						else if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.End)
							btn.m_layout = new ElementLayout(HAlignment.Right, VAlignment.Stretch, 0, m_buttonPadding.Top, m_buttonPadding.Right + m_buttonSize, m_buttonPadding.Bottom, m_buttonSize, 0);
						btn.AdornmentType = AdornmentType.LeftArrow;
					}
					btn.DefaultAdornmentType = btn.AdornmentType;
				}
			}
			btn = DownButton;
			if (btn != null)
			{
				if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.None)
				{
					btn.Visible = false;
				}
				else 
				{
					btn.Visible = true;
					if (this.Orientation == Orientation.Vertical)
					{
						if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Edges || m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.End)
							btn.m_layout = new ElementLayout(HAlignment.Stretch, VAlignment.Bottom, m_buttonPadding, new Size(0, m_buttonSize));
						else if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Beginning)
							btn.m_layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, m_buttonPadding.Left, m_buttonPadding.Top + m_buttonSize, m_buttonPadding.Right, 0, 0, m_buttonSize);
						btn.AdornmentType = AdornmentType.DownArrow;
					}
					else // Horizontal
					{
						if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Edges || m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.End)
							btn.m_layout = new ElementLayout(HAlignment.Right, VAlignment.Stretch, m_buttonPadding, new Size(m_buttonSize, 0));
						else if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Beginning)
							btn.m_layout = new ElementLayout(HAlignment.Left, VAlignment.Stretch, m_buttonPadding.Left + m_buttonSize, m_buttonPadding.Top, 0, m_buttonPadding.Bottom, m_buttonSize, 0);
						btn.AdornmentType = AdornmentType.RightArrow;
					}
					btn.DefaultAdornmentType = btn.AdornmentType;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Rectangle ContentRectangle
		{
			get
			{
				Size size = Size;
				int border = BorderOffset;
				int x = border + Padding.Left;
				int y = border + Padding.Top;
				if (m_ScrollBarArrowButtonsLayout != ScrollBarArrowButtonsLayout.None)
				{
					if (Orientation == Orientation.Horizontal)
					{
						if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Beginning)
						{
							int adj = m_buttonPadding.Left + m_buttonSize * 2;
							x += adj;
							size.Width -= adj;
						}	
						else if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.End)
						{
							size.Width -= m_buttonPadding.Right + m_buttonSize * 2;
						}
						else 
						{
							x += m_buttonPadding.Left + m_buttonSize;
							size.Width -= (2*m_buttonSize) + m_buttonPadding.Horizontal;
						}
					}
					else // Vertical
					{
						if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.Beginning)
						{
							int adj = m_buttonPadding.Top + m_buttonSize * 2;
							y += adj;
							size.Height -= adj;
						}
						else if (m_ScrollBarArrowButtonsLayout == ScrollBarArrowButtonsLayout.End)
						{
							size.Height -= m_buttonPadding.Bottom + m_buttonSize * 2;
						}
						else 
						{
							y += m_buttonPadding.Top + m_buttonSize;
							size.Height -= (2*m_buttonSize) + m_buttonPadding.Vertical;
						}
					}
				}
				border *= 2;
                return new Rectangle(x, y, size.Width - (border + Padding.Horizontal), size.Height - (border + Padding.Vertical));
			}
		}

		#endregion

        private void IsInvalidated(UIPaintEventArgs e, out UIButton upBtn, out UIButton downBtn, Rectangle parentArea)
        {
            // check if invalidated part of the control is in the buttons
            Point ptOffset = m_Bounds.Location;
            upBtn = UpButton;
            if (upBtn != null && !upBtn.ElementIsVisible)
                upBtn = null;
            downBtn = DownButton;
            if (downBtn != null && !downBtn.ElementIsVisible)
                downBtn = null;

            Graphics g = e.Graphics;
#if COMPACTFX35
            if (g != null)
            {
                IntPtr hDC = g.GetHdc();
                try
                {
                    if (upBtn != null)
                    {
                        upBtn.SetBounds(parentArea);

                        Rectangle rect = upBtn.Bounds;
                        rect.Offset(ptOffset.X, ptOffset.Y);
                        HDCApi.RECT hrect = new HDCApi.RECT(rect);
                        if (HDCApi.RectVisible(hDC, ref hrect) == 0)
                            upBtn = null;
                    }
                    if (downBtn != null)
                    {
                        downBtn.SetBounds(parentArea);

                        Rectangle rect = downBtn.Bounds;
                        rect.Offset(ptOffset.X, ptOffset.Y);
                        HDCApi.RECT hrect = new HDCApi.RECT(rect);
                        if (HDCApi.RectVisible(hDC, ref hrect) == 0)
                            downBtn = null;
                    }
                }
                finally
                {
                    g.ReleaseHdc(hDC);
                }
            }
            else
#endif
            {
                Rectangle e_ClipRectangle = e.ClipRectangle;
                if (upBtn != null)
                {
                    upBtn.SetBounds(parentArea);

                    Rectangle rect = upBtn.Bounds;
                    rect.Offset(ptOffset.X, ptOffset.Y);
                    if (!e_ClipRectangle.IntersectsWith(rect))
                        upBtn = null;
                }
                if (downBtn != null)
                {
                    downBtn.SetBounds(parentArea);

                    Rectangle rect = downBtn.Bounds;
                    rect.Offset(ptOffset.X, ptOffset.Y);
                    if (!e_ClipRectangle.IntersectsWith(rect))
                        downBtn = null;
                }
            }
        }

		protected internal override void OnPaintBackground(UIPaintEventArgs e, Point p)
		{
			int borderThickness = BorderThickness;
			UIClip newClip = UIClip.Empty;
			UIClip oldClip = e.Clip;
			Rectangle clientRect = new Rectangle(borderThickness, borderThickness, m_Bounds.Width - 2 * borderThickness, m_Bounds.Height - 2 * borderThickness);

            // paint background in rectangle behind control
			if (m_actualDrawObjects.HasFill)
                m_actualDrawObjects.FillRectangle(e, m_Bounds, p);

			if (!m_actualDrawObjects.HasRoundClip && m_buttonPadding.Left < -borderThickness || (m_buttonPadding.Top < -borderThickness || m_buttonPadding.Right < -borderThickness || m_buttonPadding.Bottom < -borderThickness))
			{
				// set clipping
				newClip = new UIClip(e, m_Bounds);
                e.SetClip(newClip);
			}

            UIButton upBtn, downBtn;
            IsInvalidated(e, out upBtn, out downBtn, clientRect);
            if (upBtn != null)
                DrawTemplate(e, upBtn, clientRect, m_Bounds.Location);            
            if (downBtn != null)
                DrawTemplate(e, downBtn, clientRect, m_Bounds.Location);            

			if (newClip.Region != null)
			{
                e.SetClip(oldClip);
				newClip.Region.Dispose();
			}
		}
		
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{	
			if(m_trackerRect.Right == 0)
				m_trackerRect = MeasureTracker();

			if(m_highLowHighlightMode == HighlightTrackMode.Always)
			{
				// draw track rectangles
				Rectangle r = rect;
				if(!UIBrushBase.IsNull(m_HighTrackHighlight))
				{
					if (Orientation == Orientation.Horizontal)
						r.Width = m_trackerRect.X;
					else
						r.Height = m_trackerRect.Y;
					if(r.Width>0 && r.Height>0)
                        if (e.ClipRectangle.IntersectsWith(r))
						    m_HighTrackHighlight.Draw(e, r);
				}
				
				if(!UIBrushBase.IsNull(m_LowTrackHighlight))
				{
					if (Orientation == Orientation.Horizontal)
					{
						r.X += m_trackerRect.Right;
						r.Width = rect.Width - m_trackerRect.Right;
					}
					else 
					{
						r.Y += m_trackerRect.Bottom;
						r.Height = rect.Height - m_trackerRect.Bottom;
					}
					if(r.Width>0 && r.Height>0)
                        if (e.ClipRectangle.IntersectsWith(r))
						    m_LowTrackHighlight.Draw(e, r);
				}
			}
			else if(m_mouseHandler is MouseHandler && ((MouseHandler)m_mouseHandler).IsPageScroll)
			{
				UIRoundedBrush b = null;
				Rectangle r = rect;
				if(!UIBrushBase.IsNull(m_HighTrackHighlight) && ((MouseHandler)m_mouseHandler).ScrollUnits <0)
				{
					b = m_HighTrackHighlight;
					if (Orientation == Orientation.Horizontal)
						r.Width = m_trackerRect.X;
					else 
						r.Height = m_trackerRect.Y;
				}
				if(!UIBrushBase.IsNull(m_LowTrackHighlight) && ((MouseHandler)m_mouseHandler).ScrollUnits >0)
				{
					b = m_LowTrackHighlight;
					if (Orientation == Orientation.Horizontal)
					{
						r.X += m_trackerRect.Right;
						r.Width = rect.Width - m_trackerRect.Right;
					}
					else 
					{
						r.Y += m_trackerRect.Bottom;
						r.Height = rect.Height - m_trackerRect.Bottom;
					}
				}
				if(b != null)
                    if (e.ClipRectangle.IntersectsWith(r))
					    b.Draw(e, r);
			}
			base.OnPaint (e, rect);
		}
		#region Mouse Handling
		
		internal override bool DoMouseHandle(UIMouseEventArgs e)
		{
			if (m_trackerRect.Size.IsEmpty)
				m_trackerRect = MeasureTracker();
			return true;
		}


		private UIElement ButtonIsUnderPoint(Point p, ButtonType button)
		{
			UIElement buttonElement = m_templates[(int)button];
			if(buttonElement != null && buttonElement.IsEnabledVisible)
			{
				if(buttonElement.Bounds.Contains(p))
				{
					return buttonElement;
				}
			}
			return null;
		}
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
			if (!this.Enabled)
				return;

			UIElement buttonDown = null;
			Point p = e.Location;
			int direction = 0;
			m_mouseHandler = null;            

			if ((buttonDown = ButtonIsUnderPoint(p, ButtonType.DownButton))!= null)
			{
				// down button down
				m_mouseHandler = new MouseHandler(this, m_trackerRect.Size, (UIButton)buttonDown, ButtonType.DownButton);
			}
			else if ((buttonDown = ButtonIsUnderPoint(p, ButtonType.UpButton))!= null)
			{
				// up button down
				m_mouseHandler = new MouseHandler(this, m_trackerRect.Size, (UIButton)buttonDown, ButtonType.UpButton);
			}
			else if((buttonDown = m_templates[(int)ButtonType.Thumb])!= null && buttonDown.IsEnabledVisible)
			{
				Rectangle clientRect = ContentRectangle;
                Rectangle thumbRect = buttonDown.Bounds;

                p.Offset(-clientRect.X, -clientRect.Y);

				if (Orientation == Orientation.Vertical)
				{
					if(p.Y < thumbRect.Top)
						direction = -m_largeChange;
					else if(p.Y < thumbRect.Bottom)
						m_mouseHandler = new ThumbMouseHandler(this, m_trackerRect);
					else
						direction = m_largeChange;
				}
				else // Horizontal
				{
					if(p.X < thumbRect.Left)
						direction = -m_largeChange;
					else if(p.X < thumbRect.Right)
						m_mouseHandler = new ThumbMouseHandler(this, m_trackerRect);
					else
						direction = m_largeChange;
				}
				if(m_mouseHandler == null)
				{
					if(m_ScrollBarTrackClickBehavior == ScrollBarTrackClickBehavior.Jump)
					{
                        m_mouseHandler = new JumpMouseHandler(this, m_trackerRect);
					}
					else
						m_mouseHandler = new MouseHandler(this, m_trackerRect.Size, direction);
				}
			}
			base.OnMouseDown (e);
		}
		
        #region class JumpMouseHandler
        private class JumpMouseHandler : ThumbMouseHandler
        {
            private Rectangle m_trackerRect;
            public JumpMouseHandler(UIScrollBar ctrl, Rectangle trackerRect) : base(ctrl, trackerRect)
            {
                m_trackerRect = trackerRect;
            }

            public override void ProcessMouseDown(UIMouseEventArgs e)
            {
                int newpos;
                // scroll thumb to the point
                if (m_scroller.Orientation == Orientation.Vertical)
                    newpos = e.Location.Y - m_scroller.ContentRectangle.Top - m_trackerRect.Height / 2;
                else
                    newpos = e.Location.X - m_scroller.ContentRectangle.Left - m_trackerRect.Width / 2;

                m_scroller.Value = CalculatePosition(newpos);
                base.ProcessMouseDown(e);
                m_scroller.Update();
                m_trackerRect = m_scroller.m_trackerRect;
                downPosition = (m_scroller.Orientation == Orientation.Vertical) ? m_trackerRect.Y : m_trackerRect.X;
            }
        }
        #endregion
        #region class MouseHandler
        private class MouseHandler : IMouseHandler
        {
            private UIButton m_activeTmp = null;
            private ButtonType m_buttonType = ButtonType.Thumb;
            private System.Windows.Forms.Timer m_timer;
            private Point m_mousePos;
            private int m_thumbOffset;
            private int m_scrollUnits;
            private int m_timerState = 0;

            #region Constructor
            public MouseHandler(UIScrollBar ctrl, Size trackerSize, int scrollUnits) : base(ctrl, trackerSize)
            {
                m_activeTmp = null;
                m_scrollUnits = scrollUnits;
                m_buttonType = ButtonType.Thumb;
            }
            public MouseHandler(UIScrollBar ctrl, Size trackerSize, UIButton activeTmp, ButtonType type) : base(ctrl, trackerSize)
            {
                m_activeTmp = activeTmp;
                m_buttonType = type;
                m_scrollUnits = 0;
            }
            public bool IsPageScroll
            {
                get { return m_activeTmp == null; }
            }
            public int ScrollUnits
            {
                get { return m_scrollUnits; }
            }
            public override void ProcessMouseUp(UIMouseEventArgs e)
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
                if (m_activeTmp != null)
                {
                    m_activeTmp.Check = false;
                }
                m_scroller.Invalidate();
            }

            public override void ProcessMouseDown(UIMouseEventArgs e)
            {
                m_mousePos = e.Location;
                
                if (m_activeTmp != null)
                {
                    if (m_activeTmp != null)
                    {
                        m_activeTmp.Check = true;
                        m_scroller.Invalidate(m_activeTmp.Bounds);
                    }
                    if (m_buttonType == ButtonType.UpButton)
                    {
                        m_scrollUnits = -((UIScrollBar)m_scroller).SmallChange;
                        m_timer = new System.Windows.Forms.Timer();
                    }
                    else if (m_buttonType == ButtonType.DownButton)
                    {
                        m_scrollUnits = ((UIScrollBar)m_scroller).SmallChange;
                        m_timer = new System.Windows.Forms.Timer();
                    }
                    else 
                    {
                        Point m_oldPos = m_activeTmp.Location;
                        m_thumbOffset = m_scroller.Orientation == Orientation.Vertical ? m_mousePos.Y - m_oldPos.Y : m_mousePos.X - m_oldPos.X;
                    }
                }
                else if (m_scrollUnits != 0)
                {
                    m_timer = new System.Windows.Forms.Timer();
                }
                if (m_timer != null)
                {
                    m_scroller.Value += m_scrollUnits;
                    m_timer.Interval = 300;
                    m_timer.Tick += OnTimerTick;
                    m_timer.Enabled = true;
                }
                m_scroller.Update();
            }

            private void OnTimerTick(Object sender, EventArgs e)
            {
                if (m_activeTmp != null)
                {
                    if (!m_activeTmp.Bounds.Contains(m_mousePos))
                        return;
                }
                else if(m_buttonType == ButtonType.Thumb)
                {
                    Rectangle rect = m_scroller.ContentRectangle;
                    Rectangle thumbRect = ((UIScrollBar)m_scroller).Thumb.Bounds;

                    Point p = m_mousePos;
                    p.Offset(-rect.X, -rect.Y);

                    if (m_scroller.Orientation == Orientation.Vertical)
                    {
                        if (m_scrollUnits < 0 && p.Y > thumbRect.Top)
                            return;
                        if (m_scrollUnits > 0 && p.Y < thumbRect.Bottom)
                            return;
                    }
                    else
                    {
                        if (m_scrollUnits < 0 && p.X > thumbRect.Left)
                            return;
                        if (m_scrollUnits > 0 && p.X < thumbRect.Right)
                            return;
                    }
                }

                m_scroller.Value += m_scrollUnits;
                
                if (m_timerState == 0)
                {
                    m_timerState = 1;
                    m_timer.Interval = ((UIScrollBar)m_scroller).RepeatDelay;
                }
            }

            public override void ProcessMouseMove(UIMouseEventArgs e)
            {
                m_mousePos = e.Location;
                if (m_activeTmp != null && m_buttonType == ButtonType.Thumb)
                {
                    Rectangle m_actualBounds = m_activeTmp.Bounds;
                    if (m_scroller.Orientation == Orientation.Vertical)
                    {
                        m_actualBounds.Y = m_mousePos.Y - m_thumbOffset;
                        m_scroller.Value = CalculatePosition(m_actualBounds.Y);
                    }
                    else
                    {
                        m_actualBounds.X = m_mousePos.X - m_thumbOffset;
                        m_scroller.Value = CalculatePosition(m_actualBounds.X);
                    }
                }
            }
	        #endregion
        }
        #endregion

        #endregion

        #region Appearance
		internal override void SetDefaultAppearance(UIElementAppearance p, Themes.UIStyle style)
		{
			Themes.Colors c = style.DefaultColors;
			/* disable the default padding - by default padding is defined by appaerence.Margin
			 * if we wont disable the padding, it will be defined twice and bigger for default (set by default appearance)
			 * designer will see the difference between two appearances and will save the bigger value to serialization */ 
			this.Padding = Thickness.Empty;
			p.Set(c.Control, c.Border, Color.Transparent);

			Renvaren.UIElements.Themes.UIStyle ds = style.AddElementStyle("UpButton");
			if (ds != null)
			{
				p = ds.UIBaseAppearance;
				p.ResetBrush();
				p.Text.ForeColor = c.ControlDarkDark;
                UIAppearance.SetForeColor(ref p.Disabled, Color.Gray);
                UIAppearance.Set(ref p.Pressed, c.ControlDarkDark, Color.DarkGray, Color.White);
            }
			ds = style.AddElementStyle("DownButton");
			if (ds != null)
			{
				p = ds.UIBaseAppearance;
				p.ResetBrush();
				p.Text.ForeColor = c.ControlDarkDark;
                UIAppearance.SetForeColor(ref p.Disabled, Color.Gray);
                UIAppearance.Set(ref p.Pressed, c.ControlDarkDark, Color.DarkGray, Color.White);
            }
			
			ds = style.AddElementStyle("Thumb");
			if (ds != null)
			{
				p = ds.UIBaseAppearance;
				p.Set(c.ControlLight, Color.Gray, c.ControlDarkDark);
				UIAppearance.Set(ref p.Pressed, c.ControlDarkDark, Color.Gray, Color.Transparent);
                UIAppearance.Set(ref p.Disabled, Color.LightGray, Color.Gray, Color.Transparent);
			}
		}
		#endregion
	}
}
