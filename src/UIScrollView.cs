#pragma warning disable 1591

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Renvaren.UIElements.Themes;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Internals;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
#if SCROLLVIEW_BOUNCEMODE // BounceMode.cs holds the copy that is built
	/// <summary>
	/// Defines the available options for the bounce style of a scroll view.
	/// </summary>
	public enum BounceMode
	{
		/// <summary>
		/// Scroll view doesn't bounce on any scroll edge.
		/// </summary>
		None = 0,
		/// <summary>
		/// Scroll view bounces on both left and right edge or top and bottom edge.
		/// </summary>
		BothSides = 0x04,
		/// <summary>
		/// Scroll view always bounces on top edge. It's possible to scroll up when is scroll position on the top edge of scroll view.
		/// </summary>
		AlwaysVertical = 0x01,
		/// <summary>
		/// Scroll view always bounces on left edge. It's possible to scroll to right when is scroll position on the left edge of scroll view.
		/// </summary>
		AlwaysHorizontal = 0x02,
		/// <summary>
		/// Scroll view always bounces on both edges. It's possible to scroll up or down or right-left when is scroll position on opposite edge of scroll view.
		/// </summary>
		Always = 0x03
	}
#endif
	/// <summary>
	/// Defines the modes of the scrollbars.
	/// </summary>
	public enum ScrollBarsMode
	{
		/// <summary>
		/// Scrollbars are always visible, if is content higher than scrollview.
		/// </summary>
		InsideContent = 0,
		/// <summary>
		/// Scrollbars are visible only if scrollview is scrolling.
		/// </summary>
		Autohide = 1,
		/// <summary>
		/// Scrollbars are always visible, if is content higher than scrollview. Scrolling part size of content is changed.
		/// </summary>
		OutOfContent = 2,
		Default = InsideContent, Visible = InsideContent, Embeded = InsideContent
	}
	/// <summary>
	/// Defines the subject that is scrolling.
	/// </summary>
	public enum ScrollDirection
	{
		/// <summary>
		/// Nothing is scrolling.
		/// </summary>
		Disabled = 0, None = Disabled,
		/// <summary>
		/// Only vertical scrolling is enabled.
		/// </summary>
		Vertical = 1,
		/// <summary>
		/// Only horizontal scrolling is enabled.
		/// </summary>
		Horizontal = 2,
		/// <summary>
		/// Vertical and horizontal scrolling are enabled.
		/// </summary>
		Both = 0x03,

		/// <summary>
		/// Single horizontal or vertical scrolling is enabled; both scrolling is disabled.
		/// </summary>
		BothSingle = (0x08 | 0x03)
	}

	/// <summary>
	/// Represents the type of snapping applied to the scrolled view.
	/// </summary>
	public enum ScrollSnapMode
	{
		/// <summary>
		/// Elements are not snapped.
		/// </summary>
		None = 0,
		/// <summary>
		/// Elements are snapped to the grid.
		/// </summary>
		SnapToGrid,
		/// <summary>
		/// Elements are snapped to the page.
		/// </summary>
		SnapToPage
	}

	/// <summary>
	/// Represents a scroll view that can be scrolled.
	/// </summary>
	[Designer(typeof(Design.UIScrollViewDesigner), typeof(IDesigner))]
	public class UIScrollView : UIControl, ITouchGestures
	{
		internal System.Drawing.Point m_lastDrawPosition = System.Drawing.Point.Empty; // drawPosition of my primary UIElement

		private ScrollBarsMode m_scrollBarsMode = ScrollBarsMode.Autohide;
		private BounceMode m_bounceMode = BounceMode.BothSides;
		private ScrollDirection m_touchScrollDirection = ScrollDirection.Both;
		internal ScrollDirection m_allowedScrollDirection = ScrollDirection.Both;
		private System.Drawing.Point m_scrollPosition = System.Drawing.Point.Empty;
		private System.Drawing.Point m_viewOrigin = System.Drawing.Point.Empty;
		internal Size m_gridSize = new Size(1, 1);
		private Size m_docMinSize = Size.Empty;
		private Size m_documentSize = Size.Empty;
		private int m_touchScrollSensitivity = 10;
		private int m_touchScrollFriction = 10;
		internal Object m_lockDraw = new Object();
		private object m_autoScrollingSync = new object();
		private System.Windows.Forms.ScrollBars m_scrollBars = System.Windows.Forms.ScrollBars.Both;
		private Size m_scrollDocSize = Size.Empty;
		internal ScrollViewFlags m_scrollViewFlags = ScrollViewFlags.DrawScrollers | ScrollViewFlags.EnableScroll;
		private UIElement m_scrollBarBox;
		private bool m_backgroundWasRestored;

		UIElement ScrollBarBox
		{
			get
			{
				if (m_scrollBarBox == null)
				{
					// Taken from the horizontal scroller when present. A transparent color falls
					// back to the theme's control color.
					System.Drawing.Color color = m_horizontalScroller != null ? 
						m_horizontalScroller.BackColor :
						UIThemeManager.CurrentTheme.DefaultColors.Control;

					m_scrollBarBox = new UIElement() { IsHitTestVisible = true };

					if (color.A == 0) color = UIThemeManager.CurrentTheme.DefaultColors.Control;

					m_scrollBarBox.BackColor = color;
				}
				return m_scrollBarBox;
			}
		}
		internal override bool RestoreBackground(UIPaintEventArgs e, System.Drawing.Point pos) 
		{
			Rectangle vertRect = Rectangle.Empty;
			Rectangle horzRect = Rectangle.Empty;

			bool bdRestored = base.RestoreBackground(e, pos);

			if (this.HasHorizontalScroller)
			{			
				horzRect = m_horizontalScroller.Bounds;
				horzRect.Offset(pos.X, pos.Y);
				bdRestored |= m_horizontalScroller.RestoreBackground(e, horzRect.Location);
			}

			if (this.HasVerticalScroller)
			{
				vertRect = m_verticalScroller.Bounds;
				vertRect.Offset(pos.X, pos.Y);
				bdRestored |= m_verticalScroller.RestoreBackground(e, vertRect.Location);
			}

			if (this.ScrollBarsMode == ScrollBarsMode.OutOfContent || this.ScrollBarsMode == ScrollBarsMode.InsideContent)
			{
				if (m_horizontalScroller is UIScrollBar && m_verticalScroller is UIScrollBar)
				{
					// Same corner square as in DrawScrollers, so restoring and drawing cover the
					// same pixels.
					var horzBox = new System.Drawing.Rectangle(horzRect.Right, vertRect.Bottom, vertRect.Width, horzRect.Height);
					ScrollBarBox.SetFixedBounds(horzBox);
					bdRestored |= m_scrollBarBox.RestoreBackground(e, horzBox.Location);
				}
			}

			return bdRestored;
		}

		internal UIScrollView.ScrollHelper m_scrollHelper = null;
		internal bool DisableScrollDC
		{
			get { return (m_scrollViewFlags & ScrollViewFlags.DisableScrollDC) != 0; }
			set { if (value) this.SetFlags(ScrollViewFlags.DisableScrollDC); else this.ResetFlags(ScrollViewFlags.DisableScrollDC); }
		}
		internal bool ForceRedrawScrollDC
		{
			get { return (m_scrollViewFlags & ScrollViewFlags.ForceRedrawScrollDC) != 0; }
			set { if (value) this.SetFlags(ScrollViewFlags.ForceRedrawScrollDC); else this.ResetFlags(ScrollViewFlags.ForceRedrawScrollDC); }
		}
		private void ScrollDC()
		{
			// Delta is the on-screen position minus the new scroll position. Last drawn Y 100 and
			// new Y 130 give delta.Y = -30, so the content moves up 30 pixels. A zero delta means
			// the screen already matches and nothing is done.
			System.Drawing.Point delta = m_lastDrawPosition;
			delta.X -= m_scrollPosition.X;
			delta.Y -= m_scrollPosition.Y;
			if (delta.X == 0 && delta.Y == 0)
				return;


			UIElementControl uc = ElementContainer;
			if (uc == null || uc.IsDisposed || !IsEnabledVisible)
				return;
			if(IsTemplate || !uc.CanScroll)
				return;

			if (m_scrollHelper == null)
			{
				// Without a helper, one is built only while a scroll or an animation runs.
				// Otherwise the element is invalidated and the container is repainted
				// synchronously, bypassing the back-buffer path.
				if (HasFlags(ElementInternalFlags.IsAnimating) || HasFlags(ElementInternalFlags.IsScrolling))
				{
					GetScrollHelper(DoInvalidate);
				}
				else
				{
					if (DoInvalidate)
					{
						Invalidate();
						uc.Update();
					}
					return;
				}
			}

			ScrollHelper helper = m_scrollHelper;
			Rectangle rScrollRect = helper.m_elementClip;
			// ScrollDC shifts pixels along one axis only, so a diagonal move (both deltas
			// non-zero) always takes the full redraw path. ForceRedrawScrollDC is one-shot: it is
			// read here and cleared on the next line, so it affects a single frame.
			bool bUseScrollDC = !ForceRedrawScrollDC && helper.m_bUseScrollDC && (delta.X == 0 || delta.Y == 0);
			ForceRedrawScrollDC = false;
			// The shifted area is limited to the client rectangle, so borders and scrollers
			// outside it never move with the content.
			rScrollRect.Intersect(helper.m_clientRectInContainer);
			Rectangle drawRect = rScrollRect;

			// prepare back buffer and antialising fill buffer
			using (Graphics g = uc.CreateGraphics())
			{
				VirtualBackBuffer myBackBuffer = helper.m_backBuffer;
				// If ScrollDC would be used but the container's back buffer does not hold this
				// clip, the frame only refreshes the back buffer. The blit below then copies it to
				// the screen.
				if (bUseScrollDC && !uc.HasValidBackBuffer(helper.m_elementClip))
				{
					Rectangle clip = helper.m_elementClip;
					uc.UpdateBackBuffer(myBackBuffer, ref clip, g);					
				}
				else
				{
					// Without a back buffer, painting goes straight to the window graphics.
					Graphics gx = (myBackBuffer != null) ? uc.GetBackBufferGraphics(myBackBuffer, helper.m_elementClip) : g;
					bool bShowScrollers = HasFlags(ScrollViewFlags.HasScrollers);
					UIPaintEventArgs e = UIPaintEventArgs.Create(gx, helper.m_elementClip, g);

					e.IntersectClip(helper.m_roundedClipRegion);
					if (!bUseScrollDC)
					{
						// Scrollers overlap the content and a panorama background moves at its own
						// speed, so in those cases the whole element clip is repainted, not just
						// the client area.
						if (bShowScrollers || PanoramaView)
							drawRect = rScrollRect = helper.m_elementClip;

						if (helper.m_fillColor.A != 0)
						{
							using (Brush brush = new SolidBrush(helper.m_fillColor))
							{
								gx.FillRectangle(brush, rScrollRect);
							}
						}
						e.IntersectClip(rScrollRect);
						helper.m_drawElement.DrawElement(e, helper.m_drawElementOrigin);
						e.Dispose();
					}
					else
					{
						//scroll view with scroller cannot hang on ScrollDC too
						if (bShowScrollers)
						{
							drawRect = helper.m_elementClip;
							// Restoring the scroller backgrounds sets m_backgroundWasRestored,
							// which makes DrawScrollers paint them even outside the clip.
							// DrawScrollers clears that flag again.
							m_backgroundWasRestored = RestoreBackground(e, helper.m_elementRectInContainer.Location);
						}

						Rectangle updateRect = rScrollRect;
						// On success ScrollDC reports the strip the shift left uncovered, and only
						// that strip is refilled and redrawn. On failure the whole scroll
						// rectangle is redrawn.
						if (ScrollDCApi.ScrollDC(gx, delta.X, delta.Y, rScrollRect, rScrollRect, out updateRect))
							rScrollRect = updateRect;

						if (helper.m_fillColor.A != 0)
						{
							using (Brush brush = new SolidBrush(helper.m_fillColor))
							{
								gx.FillRectangle(brush, rScrollRect);
							}
						}
						UIClip origClip = e.Clip;
						UIClip tmpClip = new UIClip(e, rScrollRect);
						e.SetClip(tmpClip);

						if (bShowScrollers)
						{
							// Scrollers are drawn separately after the content, outside of the scrolled clip
							ResetFlags(ScrollViewFlags.DrawScrollers);
							helper.m_drawElement.DrawElement(e, helper.m_drawElementOrigin);
							SetFlags(ScrollViewFlags.DrawScrollers);
							e.SetClip(origClip);
							DrawScrollers(e, helper.m_elementRectInContainer.Location);
						}
						else
						{
							helper.m_drawElement.DrawElement(e, helper.m_drawElementOrigin);
							e.SetClip(origClip);
						}

						if (helper.PostPaint != null) helper.PostPaint(e, helper.m_drawElementOrigin);

						e.Dispose();

						// Dispose Region created in UIClip constructor
						if (tmpClip.Region != null) tmpClip.Region.Dispose();
					}
				}

				// draw back buffer
				if (g != null && myBackBuffer != null)
					Renvaren.Drawing.GraphicsEx.DrawImageEx(g, myBackBuffer.GetImage(uc), drawRect.X, drawRect.Y, drawRect);
			}
		}
		internal ScrollHelper GetScrollHelper(bool bNeedRefresh)
		{
			if (m_scrollHelper == null)
			{
				// bNeedRefresh is used only when the helper is first created.
				m_scrollHelper = new ScrollHelper(this, bNeedRefresh);
			}
			return m_scrollHelper;
		}
		internal void CloseScrollHelper()
		{
			if (m_scrollHelper != null)
			{
				m_scrollHelper.Close();
				m_scrollHelper = null;
			}
			// IsScrolling is cleared even when no helper exists.
			ResetFlags(ElementInternalFlags.IsScrolling);
		}

		/// <summary>
		/// Initialized a new instance of the <see cref="UIScrollView"/> class.
		/// </summary>
		public UIScrollView() : this((UIStyle)null, (String)null) { }

		internal UIScrollView(UIStyle style, String name) : base(style, name)
		{
			// X = -1 makes the last drawn position differ from any non-negative scroll position,
			// so Moved() reports true until the first DrawElement.
			m_lastDrawPosition.X = -1;
		}
		internal override ElementInternalFlags DefaultFlags()
		{
			return ElementInternalFlags.IsFocusable | ElementInternalFlags.ClipContent | ElementInternalFlags.IsTabStop;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="UIScrollView"/> class.
		/// </summary>
		/// <param name="src">Existing <see cref="UIScrollView"/> instance.</param>
		public UIScrollView(UIScrollView src)
		{
			m_lastDrawPosition.X = -1;
			Copy(src);
			if (src != null)
			{
				UIScrollView vSrc = ((UIScrollView)src);
				this.m_touchScrollSensitivity = vSrc.m_touchScrollSensitivity;
				this.m_allowedScrollDirection = vSrc.m_allowedScrollDirection;
				this.m_touchScrollDirection = vSrc.m_touchScrollDirection;
				this.m_scrollPosition = vSrc.m_scrollPosition;
				this.m_touchScrollFriction = vSrc.m_touchScrollFriction;
				this.m_scrollViewFlags = vSrc.m_scrollViewFlags;
				this.m_viewOrigin = vSrc.m_viewOrigin;
				this.m_snapMode = vSrc.m_snapMode;
				this.m_gridSize = vSrc.m_gridSize;
				this.m_documentSize = vSrc.m_documentSize;
				this.m_docMinSize = vSrc.m_docMinSize;
				// The copy takes the source's flags but never starts out scrolling.
				this.m_scrollViewFlags &= ~(ScrollViewFlags.IsScrolling);
			}
		}


		/// <summary>
		/// Releases the managed and unmanaged resources used by the <see cref="UIScrollView"/>.
		/// </summary>
		/// <param name="disposing">Specifies whether this method is being called inside of <see cref="Component.Dispose()"/> or by the garbage collector.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_autoScrolling != null)
				{
					// The handler is removed before disposing, so finishing does not call back
					// into this view.
					m_autoScrolling.ScrollFinished -= new System.EventHandler(this.OnScrollFinished);
					m_autoScrolling.Dispose();
					m_autoScrolling = null;
					m_scrollHelper = null;
					ResetFlags(ElementInternalFlags.IsScrolling);
				}
				CloseScrollHelper();

				if (m_horizontalScroller != null)
				{
					m_horizontalScroller.ScrollPositionChanged -= new UIScrollPositionChangedEventHandler(OnScrollPositionChanged);
					m_horizontalScroller.Dispose();
				}
				if (m_verticalScroller != null)
				{
					m_verticalScroller.ScrollPositionChanged -= new UIScrollPositionChangedEventHandler(OnScrollPositionChanged);
					m_verticalScroller.Dispose();
				}
				if (m_autoHideTimer != null)
					m_autoHideTimer.Dispose();
			}
			// These references are dropped even when called from the finalizer.
			m_scrollEvent = null;
			m_autoScrolling = null;
			m_horizontalScroller = null;
			m_verticalScroller = null;
			m_autoHideTimer = null;
			base.Dispose(disposing);
		}

		internal override void Scale(System.Drawing.SizeF includedFactor, System.Drawing.SizeF excludedFactor)
		{
			base.Scale(includedFactor, excludedFactor);
			if (m_verticalScroller != null)
				m_verticalScroller.Scale(includedFactor, excludedFactor);
			if (m_horizontalScroller != null)
				m_horizontalScroller.Scale(includedFactor, excludedFactor);
		}
		protected override void ScaleElement(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			// Sensitivity scales with the width factor only and is truncated. The minimum size
			// goes through the property, so the document may grow.
			m_touchScrollSensitivity = (int)(m_touchScrollSensitivity * factor.Width);
			DocumentMinSize = new Size((int)(m_docMinSize.Width * factor.Width), (int)(m_docMinSize.Height * factor.Height));
			base.ScaleElement(factor, specified);
		}

		/// <summary>
		/// Gets or sets the bounce mode for the scroll view.
		/// </summary>
		[Category("Scrollbars"), Description("Specifies the bounce mode on document edges.")]
		[XmlAttribute]
		public BounceMode BounceMode
		{
			get { return m_bounceMode; }
			set { m_bounceMode = value; }
		}

		/// <summary>
		/// Determines whether to serialize the <see cref="BounceMode"/> property.
		/// </summary>
		/// <returns>True, if <see cref="BounceMode"/> property will be serialized, otherwise false.</returns>
		protected virtual bool ShouldSerializeBounceMode()
		{
			return (m_bounceMode != BounceMode.BothSides);
		}
		/// <summary>
		/// Resets the <see cref="BounceMode"/> property.
		/// </summary>
		public virtual void ResetBounceMode()
		{
			BounceMode = BounceMode.BothSides;
		}

		/// <summary>
		/// Gets or sets the mode of the scrollbars.
		/// </summary>
		[Category("Scrollbars")]
		[Description("Specifies the scrollbars mode on document edges.")]
		[XmlAttribute()]
		public ScrollBarsMode ScrollBarsMode
		{
			get { return m_scrollBarsMode; }
			set
			{
				if (m_scrollBarsMode != value)
				{
					m_scrollBarsMode = value;
					// The mode changes ContentRectangle, so bounds and layout are recalculated.
					SetFlags(ElementInternalFlags.RecalculateBounds);
					ProcessLayoutUpdate();
				}
			}
		}

		/// <summary>
		/// Determines whether to serialize the <see cref="ScrollBarsMode"/> property.
		/// </summary>
		/// <returns>True, if <see cref="ScrollBarsMode"/> property will be serialized, otherwise false.</returns>
		protected virtual bool ShouldSerializeScrollBarsMode()
		{
			return (m_scrollBarsMode != ScrollBarsMode.Autohide);
		}

		/// <summary>
		/// Gets value indicating whether this control is actually scrolling.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsScrolling
		{
			get { return HasFlags(ElementInternalFlags.IsScrolling); }
		}

		/// <summary>
		/// Gets value indicating whether this control is actually animating.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected bool IsAnimating
		{
			get { return HasFlags(ElementInternalFlags.IsAnimating); }
		}

		/// <summary>
		/// Gets or sets the scroll position of content of the scroll view.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public System.Drawing.Point ScrollPosition
		{
			get { return m_scrollPosition; }
			// Stops any running scroll and applies pending layout before validating, so the clamp
			// uses the current content size.
			set { StopScroll();	if (HasFlags(ElementInternalFlags.LayoutUpdated)) ProcessLayoutUpdate(); SetScrollPosition(value, ScrollType.None); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether scrolling is enabled.
		/// </summary>
		[Category("Scrollbars"), Description("Enable/Disable touch scroll."), DefaultValue(true), XmlAttribute]
		public bool EnableScroll
		{
			// Spinning mode disables scrolling even while the EnableScroll flag is set.
			get { return (m_scrollViewFlags & (ScrollViewFlags.EnableScroll | ScrollViewFlags.SpinningMode)) == ScrollViewFlags.EnableScroll; }
			set { if (value) SetFlags(ScrollViewFlags.EnableScroll); else ResetFlags(ScrollViewFlags.EnableScroll); }
		}

		/// <summary>
		/// Gets a value indicating whether the scrolling is enabled.
		/// </summary>
		protected virtual bool CanScroll
		{
			get { return EnableScroll && IsEnabledVisible; }
		}

		/// <summary>
		/// Gets or sets the direction of the scrolling.
		/// </summary>
		protected internal ScrollDirection TouchScrollDirection
		{
			get { return m_touchScrollDirection; }
			set
			{
				// Keeps only allowed directions. Allowed Vertical with requested Both gives
				// Vertical. Allowed BothSingle with requested Both gives BothSingle.
				value = ValidateScrollDirection(value);
				if (m_touchScrollDirection != value)
				{
					StopScroll();
					m_touchScrollDirection = value;
					OnScrollPropertyChanged();
					UpdateScrollIndicators();
				}
			}
		}

		/// <summary>
		/// Defines allowed scroll directions.
		/// </summary>
		[Category("Scrollbars"), Description("Define allowed scroll directions."), XmlAttribute]
		public ScrollDirection AllowedScrollDirection
		{
			get { return m_allowedScrollDirection; }
			set
			{
				if (m_allowedScrollDirection != value)
				{
					m_allowedScrollDirection = value;
					// Re-validates the current direction against the new allowed set. The AND only
					// removes axes, so an axis dropped earlier is not restored.
					this.TouchScrollDirection = m_touchScrollDirection;
				}
			}
		}
		/// <summary>
		/// Determines whether to serialize the <see cref="AllowedScrollDirection"/> property.
		/// </summary>
		/// <returns>True, if <see cref="AllowedScrollDirection"/> property will be serialized, otherwise false.</returns>
		protected virtual bool ShouldSerializeAllowedScrollDirection()
		{
			return m_allowedScrollDirection != ScrollDirection.Both;
		}
		/// <summary>
		/// Resets the scroll direction to <see cref="ScrollDirection.Both"/>.
		/// </summary>

		public virtual void ResetAllowedScrollDirection()
		{
			this.AllowedScrollDirection = ScrollDirection.Both;
		}

		private ScrollDirection ValidateScrollDirection(ScrollDirection direction)
		{
			direction &= m_allowedScrollDirection;
			if ((direction & ScrollDirection.Both) == ScrollDirection.Both && m_allowedScrollDirection == ScrollDirection.BothSingle)
				direction = ScrollDirection.BothSingle;
			return direction;
		}

		/// <summary>
		/// Gets the document size in pixels.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size DocumentSize
		{
			get { return m_documentSize; }
		}

		/// <summary>
		/// Gets the document size in pixel.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size DocumentSizeInPixels
		{
			get
			{
				return m_documentSize;
			}
		}

		/// <summary>
		/// Gets the view origin in pixels. View origin determines on which place the internal document should start. View origin is added to <see cref="ScrollPosition"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public System.Drawing.Point ViewOrigin
		{
			get { return m_viewOrigin; }
		}
		/// <summary>
		/// Gets the grid size in pixels.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size GridSize
		{
			get { return m_gridSize; }
		}

		/// <summary>
		/// Gets or sets the smallest size of content area, implicitly 0,0.
		/// </summary>
		[Category("Layout")]
		[Description("Get or set the smallest size of content area.")]
		[DefaultValue(typeof(Size), "0,0")]
		[XmlAttribute()]
		public Size DocumentMinSize
		{
			get { return m_docMinSize; }
			set
			{
				if (m_docMinSize != value)
				{
					m_docMinSize = value;
					// A new minimum changes nothing if the document already has exactly that size.
					if (m_documentSize.Width != m_docMinSize.Width || m_documentSize.Height != m_docMinSize.Height)
						OnDocumentMinSizeChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="DocumentMinSize"/> changes.
		/// </summary>
		protected virtual void OnDocumentMinSizeChanged()
		{
			// Only enlarges the document. A smaller minimum never shrinks it.
			Size docSize = m_documentSize;
			if (docSize.Width < m_docMinSize.Width)
				docSize.Width = m_docMinSize.Width;
			if (docSize.Height < m_docMinSize.Height)
				docSize.Height = m_docMinSize.Height;
			if (docSize != m_documentSize)
				SetDocument(docSize);
		}

		private ScrollSnapMode m_snapMode = ScrollSnapMode.None;

		/// <summary>
		/// Gets or sets snap mode for scroll content.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ScrollSnapMode SnapMode
		{
			get { return m_snapMode; }
			set
			{
				if (m_snapMode != value)
				{
					StopScroll();
					m_snapMode = value;
					OnScrollPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the physical friction that influences the speed of scrolling.
		/// </summary>
		[Category("Scrollbars"), Description("Specifies the physical friction that influences the speed of scrolling."), DefaultValue(10), XmlAttribute]
		public int TouchScrollFriction
		{
			get { return m_touchScrollFriction; }
			set
			{
				if (value <= 0)
					throw new ArgumentException("Value must be a positive number.");
				if (m_touchScrollFriction != value)
				{
					m_touchScrollFriction = value;
				}
			}
		}

		/// <summary>
		/// Represents the parametric value for touch scroll.
		/// </summary>
		[Category("Scrollbars"), Description("Parametric value for touch scroll."), XmlIgnore]
		public int TouchScrollSensitivity
		{
			get { return m_touchScrollSensitivity; }
			set
			{
				if (value < 0)
					throw new ArgumentException("Value must be a positive number.");
				m_touchScrollSensitivity = value;
			}
		}
		private bool ShouldSerializeTouchScrollSensitivity()
		{
			return (m_touchScrollSensitivity != 10);
		}
		/// <summary>
		/// Gets or sets the PanoramaView mode.
		/// </summary>
		[Category("Appearance"), Description("Panorama view is a special image mode in which image is scrolling in a different speed than content."), DefaultValue(false), XmlAttribute]
		public bool PanoramaView
		{
			get { return (m_scrollViewFlags & ScrollViewFlags.PanoramaView) == ScrollViewFlags.PanoramaView; }
			set
			{
				UIBrush brush = null;
				if (value)
				{
					brush = m_baseAppearance.Brush;
					if (brush == null || brush.Image == null)
						throw new ArgumentException("Background.Image must be defined for PanoramaView.");
					if (!SetFlags(ScrollViewFlags.PanoramaView)) return;
					brush.ImageLayout = ImageLayout.None;

				}
				else if (!ResetFlags(ScrollViewFlags.PanoramaView)) return;
				Invalidate();
			}
		}


		/// <summary>
		/// Calculates the new scrollable area in control.
		/// </summary>
		/// <param name="rows">The number of rows.</param>
		/// <param name="cols">The number of columns.</param>
		/// <param name="rowHeight">The height of row in pixels.</param>
		/// <param name="colWidth">The width of column in pixels.</param>
		/// <param name="viewOrigin">The view origin point.</param>
		protected bool SetDocument(int rows, int cols, int rowHeight, int colWidth, System.Drawing.Point viewOrigin)
		{
			m_viewOrigin = viewOrigin;
			return SetDocument(rows, cols, rowHeight, colWidth);
		}
		/// <summary>
		/// Calculates the new scrollable area in control.
		/// </summary>
		/// <param name="rows">The number of rows.</param>
		/// <param name="cols">The number of columns.</param>
		protected bool SetDocument(int rows, int cols)
		{
			// Keeps the current grid, so rows and cols are counted in existing cells.
			return SetDocument(rows, cols, m_gridSize.Height, m_gridSize.Width);
		}

		/// <summary>
		/// Calculates the new scrollable area in control.
		/// </summary>
		/// <param name="docSize">The size of document.</param>
		protected internal bool SetDocument(Size docSize)
		{
			// Uses a 1x1 grid with rows = height and cols = width, so the grid size resets to one
			// pixel and any running scroll is stopped.
			return SetDocument(docSize.Height, docSize.Width, 1, 1);
		}

		/// <summary>
		/// Occurs when the <see cref="Control.Visible"/> property value changes.
		/// </summary>
		/// <param name="e">An <see cref="System.EventArgs"/> that contains the event data.</param>
		protected internal override void OnVisibleChanged(System.EventArgs e)
		{
			if (!IsEnabledVisible)
			{
				// Stopping is skipped when no scroller is active.
				if (!TouchScrollHelper.NoActiveScrollers) StopScroll();
			}
			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// Changes only the height. Grid size and any running touch scroll are kept, and the
		/// scroller is told about the new size. The result never drops below DocumentMinSize.
		/// </summary>
		internal virtual void CorrectDocumentHeight(int docHeight)
		{
			if (docHeight < m_docMinSize.Height)
				docHeight = m_docMinSize.Height;

			if (docHeight != m_documentSize.Height && !bSetDocumentLocked)
			{
				// Re-entry guard: a document change triggered from inside OnDocumentSizeChanged is
				// ignored.
				bSetDocumentLocked = true;
				m_documentSize.Height = docHeight;
				if (m_autoScrolling != null)
					m_autoScrolling.OnDocumentSizeChanged();
				OnScrollPropertyChanged();
				m_scrollPosition = ValidateScrollPosition(m_scrollPosition);

				// Only clears LockLayoutUpdate if this call set it, so an outer holder keeps its
				// lock.
				bool bWasLocked = (m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) != 0;
				m_scrollViewFlags |= ScrollViewFlags.LockLayoutUpdate;
				OnDocumentSizeChanged(m_documentSize);
				if (!bWasLocked)
					m_scrollViewFlags &= ~(ScrollViewFlags.LockLayoutUpdate);


				bSetDocumentLocked = false;
			}
		}

		/// <summary>
		/// Calculates the new scrollable area in control.
		/// </summary>
		/// <param name="rows">The number of rows.</param>
		/// <param name="cols">The number of columns.</param>
		/// <param name="rowHeight">The height of row in pixels.</param>
		/// <param name="colWidth">The width of column in pixels.</param>
		internal bool SetDocument(int rows, int cols, int rowHeight, int colWidth)
		{
			return SetDocument(true, rows, cols, rowHeight, colWidth);
		}

		/// <summary>
		/// Zero or negative cell sizes throw. Rows 10, cols 1, row 40, col 300 give 300x400; with
		/// DocumentMinSize 0x500 this becomes 300x500.
		/// </summary>
		internal bool SetDocument(bool resetScroll, int rows, int cols, int rowHeight, int colWidth)
		{
			if (colWidth <= 0)
				throw new ArgumentException("Column width must be a positive number.");
			if (rowHeight <= 0)
				throw new ArgumentException("Row height must be a positive number.");

			Size newDocSize = new Size(cols * colWidth,rows * rowHeight);
			if (newDocSize.Width < m_docMinSize.Width)
				newDocSize.Width = m_docMinSize.Width;
			if (newDocSize.Height < m_docMinSize.Height)
				newDocSize.Height = m_docMinSize.Height;

			// Returns false only when neither size nor grid changed. During a nested call it
			// returns true without applying anything.
			if (newDocSize == m_documentSize && m_gridSize.Width == colWidth && m_gridSize.Height == rowHeight)
				return false;

			// Clearing the cached scroller document size makes UpdateScrollIndicators recompute
			// the scroller maxima.
			m_scrollDocSize = Size.Empty;

			if (!bSetDocumentLocked)
			{
				bSetDocumentLocked = true;
				m_gridSize.Width = colWidth;
				m_gridSize.Height = rowHeight;
				m_documentSize = newDocSize;
				if (m_horizontalScroller != null)
					m_horizontalScroller.SetFlags(ElementInternalFlags.RecalculateBounds);
				if (m_verticalScroller != null)
					m_verticalScroller.SetFlags(ElementInternalFlags.RecalculateBounds);
				// HasScrollers is cleared so indicator visibility is evaluated again for the new
				// size.
				ResetFlags(ScrollViewFlags.HasScrollers);
				// resetScroll drops the helper and stops any touch scroll. Otherwise a running
				// scroll continues and is told the size changed.
				if (resetScroll)
				{
					CloseScrollHelper();
					StopScroll();
				}
				else if (m_autoScrolling != null)
				{
					m_autoScrolling.OnDocumentSizeChanged();
				}
				OnScrollPropertyChanged();
				// The old position is clamped to the new document after negative values have been
				// cleared.
				m_scrollPosition = ValidateScrollPosition(m_scrollPosition);

				bool bWasLocked = (m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) != 0;
				m_scrollViewFlags |= ScrollViewFlags.LockLayoutUpdate;
				OnDocumentSizeChanged(m_documentSize);
				if (!bWasLocked)
					m_scrollViewFlags &= ~(ScrollViewFlags.LockLayoutUpdate);


				bSetDocumentLocked = false;
			}
			return true;
		}

		/// <summary>
		/// Occurs when the document size has been changed.
		/// </summary>
		/// <param name="nowDocSize">The new size of document.</param>
		protected virtual void OnDocumentSizeChanged(System.Drawing.Size nowDocSize)
		{
			UpdateScrollIndicators();
		}

		/// <summary>
		/// Gets the value indicating whether spinning mode has been started.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool SpinningStarted
		{
			get
			{
				return ((m_scrollViewFlags & ScrollViewFlags.SpinningMode) != 0);
			}
		}

		/// <summary>
		/// Starts the spinning mode.
		/// </summary>
		public void StartSpinning()
		{
			if ((m_scrollViewFlags & ScrollViewFlags.SpinningMode) == 0)
			{
				m_scrollViewFlags |= ScrollViewFlags.SpinningMode;
				Invalidate();
			}
		}
		/// <summary>
		/// Stops the spinning mode.
		/// </summary>
		public void StopSpinning()
		{
			if ((m_scrollViewFlags & ScrollViewFlags.SpinningMode) != 0)
			{
				m_scrollViewFlags &= ~ScrollViewFlags.SpinningMode;
				Invalidate();
			}
		}

		internal virtual bool CanScrollInLoop()
		{
			return (m_scrollViewFlags & ScrollViewFlags.LoopScrollEnabled) == ScrollViewFlags.LoopScrollEnabled;
		}

		internal void EnableScrollInLoop(bool enable)
		{
			if (enable)
			{
				if (this.SetFlags(ScrollViewFlags.LoopScrollEnabled))
					Invalidate();
			}
			else
			{
				if (this.ResetFlags(ScrollViewFlags.LoopScrollEnabled))
					Invalidate();
			}
		}

		internal void ValidateLoopScroll()
		{
			if (CanScrollInLoop())
			{
				if ((this.TouchScrollDirection & ScrollDirection.Vertical) != ScrollDirection.Vertical)
				{
					m_scrollPosition.Y = 0;
				}
				else
				{
					// Wraps into the document. With height 1000, -30 becomes 970 and 2300 becomes
					// 300. A zero height leaves a non-negative value untouched instead of dividing
					// by zero.
					if (m_scrollPosition.Y < 0)
						m_scrollPosition.Y = m_scrollPosition.Y + m_documentSize.Height;
					else if (m_scrollPosition.Y >= m_documentSize.Height && m_documentSize.Height > 0)
						m_scrollPosition.Y = m_scrollPosition.Y % m_documentSize.Height;
				}
				if ((this.TouchScrollDirection & ScrollDirection.Horizontal) != ScrollDirection.Horizontal)
				{
					m_scrollPosition.X = 0;
				}
				else
				{
					if (m_scrollPosition.X < 0)
						m_scrollPosition.X = m_scrollPosition.X + m_documentSize.Width;
					else if (m_scrollPosition.X >= m_documentSize.Width && m_documentSize.Width > 0)
						m_scrollPosition.X = m_scrollPosition.X % m_documentSize.Width;
				}
			}
		}

		internal int CalculateVerticalMaxScrollPos()
		{
			int maxScrollPos = m_documentSize.Height;
			if (maxScrollPos > 0)
			{
				int contentHeight = this.ContentRectangle.Height - m_viewOrigin.Y;
				// Maximum position is the document height minus the visible height after the
				// origin offset. Doc 1000, content 400, origin 0 give 600.
				maxScrollPos = maxScrollPos > contentHeight ? maxScrollPos - contentHeight : 0;
				if (this.m_snapMode == ScrollSnapMode.SnapToGrid)
				{
					int gridHeight = m_gridSize.Height;
					// Rounds the maximum up to whole grid rows: grid 70 turns 600 into (600 + 69)
					// / 70 * 70 = 630. Grid height is at least 1, because SetDocument rejects
					// non-positive sizes.
					maxScrollPos += gridHeight - 1;
					maxScrollPos /= gridHeight;
					maxScrollPos *= gridHeight;
				}
				if (m_verticalScroller != null)
				{
					int maxPos = maxScrollPos;
					if (m_verticalScroller is UIPageIndicator)
					{
						int verticalPageHeight = ContentSize.Height;
						if (verticalPageHeight > 0)
						{
							// The page indicator's maximum is the page count rounded to nearest:
							// doc 1000, page 400 give (1000 + 200) / 400 = 3.
							maxPos = (m_documentSize.Height + verticalPageHeight / 2) / verticalPageHeight;
						}
					}
					// Besides returning the pixel maximum, this keeps the scroller's Maximum in
					// sync. The two can be in different units (pixels or pages).
					m_verticalScroller.Maximum = maxPos;
				}
			}
			return maxScrollPos;
		}

		internal int CalculateHorizontalMaxScrollPos()
		{
			int maxScrollPos = m_documentSize.Width;
			if (maxScrollPos > 0)
			{
				int contentWidth = this.ContentRectangle.Size.Width - m_viewOrigin.X;
				maxScrollPos = maxScrollPos > contentWidth ? maxScrollPos - contentWidth : 0;
				if (this.m_snapMode == ScrollSnapMode.SnapToGrid)
				{
					int gridWidth = m_gridSize.Width;
					maxScrollPos += gridWidth - 1;
					maxScrollPos /= gridWidth;
					maxScrollPos *= gridWidth;
				}
				if (m_horizontalScroller != null)
				{
					int maxPos = maxScrollPos;
					if (m_horizontalScroller is UIPageIndicator)
					{
						if (this.m_snapMode == ScrollSnapMode.SnapToPage)
						{
							int horizontalPageWidth = ContentSize.Width;
							if (horizontalPageWidth > 0)
							{
								// Page count rounded to nearest, as for the vertical indicator.
								maxPos = (m_documentSize.Width + horizontalPageWidth / 2) / horizontalPageWidth;
							}
						}
						else
						{
							int gridWidth = m_gridSize.Width;
							if (gridWidth > 0)
							{
								// Index of the last grid column: doc 1000, grid 300 give (1000 +
								// 299) / 300 - 1 = 3, i.e. four columns.
								maxPos = (m_documentSize.Width + (gridWidth - 1)) / gridWidth - 1;
							}
						}
					}
					m_horizontalScroller.Maximum = maxPos;
				}
			}
			return maxScrollPos;
		}

		internal virtual System.Drawing.Point ValidateScrollPosition(System.Drawing.Point scrollPosition)
		{
			// Loop scrolling has no bounds, so the position is returned unchanged.
			if (!CanScrollInLoop())
			{
				Size viewPort = ContentRectangle.Size;
				int maxScrollPos = 0;

				// A disabled axis or a negative value becomes 0. Only positive values are checked
				// against the computed maximum.
				if ((this.TouchScrollDirection & ScrollDirection.Vertical) != ScrollDirection.Vertical || scrollPosition.Y < 0)
				{
					scrollPosition.Y = 0;
				}
				else
				{
					maxScrollPos = CalculateVerticalMaxScrollPos();
					if (scrollPosition.Y > maxScrollPos)
						scrollPosition.Y = maxScrollPos;
				}
				maxScrollPos = 0;
				if ((this.TouchScrollDirection & ScrollDirection.Horizontal) != ScrollDirection.Horizontal || scrollPosition.X < 0)
				{
					scrollPosition.X = 0;
				}
				else
				{
					maxScrollPos = CalculateHorizontalMaxScrollPos();
					if (scrollPosition.X > maxScrollPos)
						scrollPosition.X = maxScrollPos;
				}
			}
			return scrollPosition;
		}

		internal override void DrawElement(UIPaintEventArgs e, System.Drawing.Point pos)
		{
			// m_lockDraw serializes drawing and the update of the last drawn position.
			lock (m_lockDraw)
			{
				base.DrawElement(e,pos);

				// Scrollers are drawn only while both DrawScrollers and HasScrollers are set.
				// ScrollDC clears DrawScrollers to paint them separately.
				if (HasFlags(ScrollViewFlags.DrawScrollers | ScrollViewFlags.HasScrollers))
					DrawScrollers(e, pos);

				if (SpinningStarted)
				{
					Rectangle rClip = e.Clip.Rectangle;
					rClip.Intersect(Bounds);
					// Spinning mode dims the visible part of the view to half alpha.
					this.ElementContainer.ApplyAlpha(e.Graphics, rClip, 128);
				}
				// Records what is now on screen. The next ScrollDC measures its pixel delta from
				// this value, so it must be set after drawing.
				m_lastDrawPosition = m_scrollPosition;
			}
		}

		internal void DrawScrollers(UIPaintEventArgs e, System.Drawing.Point pos)
		{
			if (HasFlags(ScrollViewFlags.HasScrollers))
			{
				Rectangle hRect = Rectangle.Empty;
				Rectangle vRect = Rectangle.Empty;
				var drawnScrollers = 0;

				if (HasHorizontalScroller)
				{
					hRect = m_horizontalScroller.Bounds;
					hRect.Offset(pos.X, pos.Y);
					
					drawnScrollers++;

					if (m_backgroundWasRestored || e.Clip.Rectangle.IntersectsWith(hRect))
						m_horizontalScroller.DrawElement(e, hRect.Location);
				}

				if (HasVerticalScroller)
				{
					vRect = m_verticalScroller.Bounds;
					vRect.Offset(pos.X, pos.Y);
					
					drawnScrollers++;

					if (m_backgroundWasRestored || e.Clip.Rectangle.IntersectsWith(vRect))
						m_verticalScroller.DrawElement(e, vRect.Location);
				}

				if (drawnScrollers == 2 && this.m_horizontalScroller is UIScrollBar && this.m_verticalScroller is UIScrollBar)
				{
					//draw ScrollBarBox, if content will cover this area too
					if (this.ScrollBarsMode == ScrollBarsMode.OutOfContent || this.ScrollBarsMode == ScrollBarsMode.InsideContent)
					{
						// The corner square between the two scroll bars: left at the horizontal
						// bar's right, top at the vertical bar's bottom.
						Rectangle horzBox = new Rectangle(hRect.Right, vRect.Bottom, vRect.Width, hRect.Height);

						if (m_backgroundWasRestored || e.Clip.Rectangle.IntersectsWith(horzBox))
						{
							// DrawFixedTemplate takes element-relative bounds, so the container
							// offset is removed.
							horzBox.Offset(-pos.X, -pos.Y);
							DrawFixedTemplate(e, ScrollBarBox, horzBox, pos);
						}
					}
				}
				// The forced redraw after a background restore applies to one frame only.
				m_backgroundWasRestored = false;
			}
		}
		/// <summary>
		/// Occurs when the element is asked to draw its background.
		/// </summary>
		/// <param name="e">An UIPaintEventArgs that contains the event data.</param>
		/// <param name="p">The new origin of the element.</param>
		protected internal override void OnPaintBackground(UIPaintEventArgs e, System.Drawing.Point p) 
		{

			if (m_actualDrawObjects.HasFill)
			{
				UIBrushBase bg = m_actualDrawObjects;
				e.ScrollPosition = this.m_scrollPosition;
				if (this.PanoramaView && bg != null)
				{
					Image bgImage;
					if ((bgImage = bg.GetImage()) != null)
					{
						if (m_scrollPosition.X > 0)
						{
							int iwidth = Bounds.Width;
							double xDiff = bgImage.Width - iwidth;
							double docDiff = m_documentSize.Width - iwidth;
							if (xDiff > 0 && docDiff > 0)
							{
								// The background moves in proportion to the content. Image 1600
								// wide, bounds 400, doc 2400 give xDiff 1200 and docDiff 2000, so
								// scroll X 1000 moves it 600. It is capped at the image's slack.
								p.X = (int)(m_scrollPosition.X * (xDiff / docDiff));
								if (p.X > xDiff)
									p.X = (int)xDiff;
							}
						}
						if (m_scrollPosition.Y > 0)
						{
							int iheight = Bounds.Height;
							double yDiff = bgImage.Height - iheight;
							double docDiff = m_documentSize.Height - iheight;
							if (yDiff > 0 && docDiff > 0)
							{
								p.Y = (int)(m_scrollPosition.Y * (yDiff / docDiff));
								if (p.Y > yDiff)
									p.Y = (int)yDiff;
							}
						}
						e.ScrollPosition = p;
					}
				}

				m_actualDrawObjects.FillRectangle(e, Bounds, p);
				// Reset so later painting with the same args does not inherit the background
				// offset.
				e.ScrollPosition = System.Drawing.Point.Empty;
			}
		}

		/// <summary>
		/// A repaint that was not invalidated makes the next ScrollDC redraw fully, not shift stale
		/// pixels.
		/// </summary>
		internal override void OnNotInvalidated()
		{
			if (IsScrolling)
				ForceRedrawScrollDC = true;
		}

		/// <summary>
		/// Occurs when the element is resized.
		/// </summary>
		/// <param name="newCtrlSize">Specifies the new size of the element.</param>
		protected override void OnResize(Size newCtrlSize)
		{
			// The helper caches size-dependent rectangles, so it is closed and rebuilt after
			// resizing. The rebuild skips the back-buffer refresh.
			bool isScrolling = m_scrollHelper != null;
			CloseScrollHelper();
			base.OnResize(newCtrlSize);
			System.Drawing.Point vertPos = this.ValidateScrollPosition(m_scrollPosition);
			if (vertPos != m_scrollPosition)
				SetScrollPosition(vertPos, ScrollType.None, true, false);
			if (HasVerticalScroller)
				SetScrollerPosition(m_verticalScroller, false);
			if (this.HasHorizontalScroller)
				SetScrollerPosition(m_horizontalScroller, false);
			if (isScrolling)
				GetScrollHelper(false);
			// LayoutUpdated makes the next ScrollPosition assignment process layout first.
			base.SetFlags(ElementInternalFlags.LayoutUpdated);
		}

		/// <summary>
		/// Occurs when the layout of the element changes.
		/// </summary>
		protected override void OnLayoutChanged(EventArgs arg)
		{
			// Scroller bounds depend on layout, so they are recalculated and visibility
			// re-evaluated after the base layout.
			if (this.m_horizontalScroller != null)
				this.m_horizontalScroller.SetFlags(ElementInternalFlags.RecalculateBounds);
			if (this.m_verticalScroller != null)
				this.m_verticalScroller.SetFlags(ElementInternalFlags.RecalculateBounds);
			ResetFlags(ScrollViewFlags.HasScrollers);
			CloseScrollHelper();
			base.OnLayoutChanged(arg);
			this.UpdateScrollIndicators();
		}

		/// <summary>
		/// Occurs when the size of content is required; content could be bigger or smaller than element size.
		/// </summary>
		/// <param name="gx">A <see cref="Graphics"/> object that is the container in which to measure the element.</param>
		/// <param name="availableSize">The maximum size of element.</param>
		/// <returns></returns>
		protected internal override System.Drawing.Size MeasureContentSize(System.Drawing.Graphics gx, System.Drawing.Size availableSize)
		{
			return this.m_documentSize;
		}

		internal bool Moved()
		{
			return (m_lastDrawPosition.X != m_scrollPosition.X || m_lastDrawPosition.Y != m_scrollPosition.Y);
		}

		/// <summary>
		/// Occurs when a view is scrolling.
		/// </summary>
		[Category("Scroll"), Description("Occurs when a view is scrolling.")]
		public event UIScrollEventHandler TouchScroll;

		/// <summary>
		/// Called when a view is scrolling.
		/// </summary>
		/// <param name="e">An <see cref="UIScrollEventArgs"/> that contains the event.</param>
		protected internal virtual void OnTouchScroll(UIScrollEventArgs e)
		{
			// Events and drawing wait until styles are initialized.
			if (HasFlags(ElementInternalFlags.StyleInitialized))
			{
				if (TouchScroll != null)
					TouchScroll(this, e);

				// Visibility only changes when the scrolling axes differ from the shown scrollers.
				if (e.Type == ScrollType.Start	|| e.Type == ScrollType.Scroll)
				{
					if (this.ScrollBarsMode == ScrollBarsMode.Autohide && this.ScrollBarsVisibility != System.Windows.Forms.ScrollBars.None && m_autoScrolling != null)
					{
						if (this.HasVerticalScroller != m_autoScrolling.IsScrollingVertically ||
							this.HasHorizontalScroller != m_autoScrolling.IsScrollingHorizontally)
						{
							// No immediate repaint on Start: the helper created just below
							// refreshes the back buffer itself.
							if (UpdateScrollIndicators() && e.Type != ScrollType.Start)
								this.ElementContainer.Update();
						}
					}
				}
				// The helper must exist before ScrollDC runs on the first frame.
				if (e.Type == ScrollType.Start)
				{
					GetScrollHelper(true);
					SetFlags(ElementInternalFlags.IsScrolling);
				}
				if (e.Type == ScrollType.End)
					ResetFlags(ElementInternalFlags.IsScrolling);

				if (m_lastDrawPosition.X != m_scrollPosition.X || m_lastDrawPosition.Y != m_scrollPosition.Y) //Scroll only if neded
					ScrollDC();

				// Closed after the last ScrollDC, so the final frame still uses the helper.
				if (e.Type == ScrollType.End)
					CloseScrollHelper();
			}
		}

		/// <summary>
		/// Occurs when a scroll property changes.
		/// </summary>
		protected virtual void OnScrollPropertyChanged()
		{
			// BothSingle matches neither single-axis branch, so both coordinates are kept, with
			// negatives raised to 0.
			if (m_touchScrollDirection == ScrollDirection.Disabled)
				m_scrollPosition.X = m_scrollPosition.Y = 0;
			else
			{
				if (m_touchScrollDirection == ScrollDirection.Vertical)
					m_scrollPosition.X = 0;
				else if (m_scrollPosition.X < 0)
					m_scrollPosition.X = 0;
				if (m_touchScrollDirection == ScrollDirection.Horizontal)
					m_scrollPosition.Y = 0;
				else if (m_scrollPosition.Y < 0)
					m_scrollPosition.Y = 0;
			}
		}

		/// <summary>
		/// Stops the current scroll.
		/// </summary>
		public virtual void StopScroll()
		{
			lock(m_autoScrollingSync)
			{
				if (m_autoScrolling != null)
				{
					// The field is cleared before Close, so a callback that reaches StopScroll
					// again sees no active scroll. The handler is removed first for the same
					// reason.
					var autosc = m_autoScrolling;
					m_autoScrolling = null;
					autosc.ScrollFinished -= this.OnScrollFinished;
					autosc.Close(false);
					autosc.Dispose();
					if (this.ScrollBarsMode == ScrollBarsMode.Autohide)
						this.StartAutohideScrollerTimer();
				}

				// The helper and IsScrolling are cleared even when no touch scroll was running.
				m_scrollHelper = null;
				ResetFlags(ElementInternalFlags.IsScrolling);
			}

		}

		internal void OnTouchScrollDirectionChanged()
		{
			if (m_autoScrolling != null && UpdateScrollIndicators())
			{
				if (m_scrollHelper != null)
					m_scrollHelper.UpdateBackBuffer();
				else
					ElementContainer.Update();
			}
		}
		private void OnScrollFinished(object sender, EventArgs e)
		{
			this.StopScroll();
			if (this.ScrollBarsMode == ScrollBarsMode.Autohide)
				this.StartAutohideScrollerTimer();
		}

		private bool bSetDocumentLocked = false;
		internal TouchScrollHelper m_autoScrolling = null;
		internal UIScrollEventArgs m_scrollEvent = null;

		/// <summary>
		/// Occurs when the <see cref="UIControl.RoundedCornerRadius"/> property value of the control changes.
		/// </summary>
		/// <param name="padding">A new padding of the content.</param>
		protected override void OnRoundedCornerRadiusChanged(ref Thickness padding)
		{
			if (m_roundedCornerRadius > 0 && !HasFlags(ScrollViewFlags.DoNotOptimizePadding))
			{
				int correction = m_roundedCornerRadius - (m_baseAppearance != null ? BorderOffset : 0);
				// The corner arc's 45-degree point lies r - r/√2 inside each edge, and padding is
				// raised to at least that. Radius 10 with no border gives 10 - 7 = 3.
				correction -= (int)(Math.Sqrt(correction * correction / 2) + 0.5);
				if (padding.Left < correction)
					padding.Left = correction;
				if (padding.Top < correction)
					padding.Top = correction;
				if (padding.Right < correction)
					padding.Right = correction;
				if (padding.Bottom < correction)
					padding.Bottom = correction;
			}
		}

		internal System.Drawing.Point ContentPointToDocumentPoint(System.Drawing.Point point)
		{
			System.Drawing.Point sp = this.m_scrollPosition;
			if (this.m_documentSize.Width > 0)
			{
				// Adding 20 document widths makes the remainder non-negative for positions down to
				// twenty documents below zero. Width 500 and X -120 give 9880 % 500 = 380.
				if (sp.X < 0) sp.X += 20 * this.m_documentSize.Width;
				sp.X = sp.X % this.m_documentSize.Width;
			}
			if (this.m_documentSize.Height > 0)
			{
				if (sp.Y < 0) sp.Y += 20 * this.m_documentSize.Height;
				sp.Y = sp.Y % this.m_documentSize.Height;
			}
			// Converts from view space to document space by adding the wrapped scroll offset and
			// removing the view origin.
			point.Offset(sp.X - this.ViewOrigin.X, sp.Y - this.ViewOrigin.Y);
			return point;
		}

		internal void TransformToParent(ref Rectangle r)
		{
			Rectangle r1 = this.ContentRectangle;
			Point p = this.Bounds.Location;
			int xContent = p.X + r1.X;
			int yContent = p.Y + r1.Y;

			// moved scrolled pane
			xContent += m_viewOrigin.X - m_scrollPosition.X;
			yContent += m_viewOrigin.Y - m_scrollPosition.Y;

			r.X += xContent;
			r.Y += yContent;
		}

		internal override bool TransformToContainer(ref System.Drawing.Point point, UIElement child)
		{
			System.Drawing.Point p = Bounds.Location;
			// Scrollers are laid out in the element's own coordinates and do not scroll with the
			// content. True tells the caller the point is a scroller point.
			if (child == m_horizontalScroller)
			{
				point.Offset(p.X, p.Y);
				return true;
			}
			if (child == m_verticalScroller)
			{
				point.Offset(p.X, p.Y);
				return true;
			}

			System.Drawing.Point ptContent = ContentLocation;
			// Bounds X 10, content X 2, origin 0, scroll 150: content point 200 maps to 200 + 10 +
			// 2 - 150 = 62.
			int xContent = p.X + ptContent.X + (m_viewOrigin.X - m_scrollPosition.X);
			int yContent = p.Y + ptContent.Y + (m_viewOrigin.Y - m_scrollPosition.Y);

			point.Offset(xContent, yContent);
			return false;
		}
		internal override void TransformFromContainer(ref System.Drawing.Point point, UIElement child)
		{
			base.TransformFromContainer(ref point, child);
			// Reverses the scroll and origin offset that TransformToContainer adds.
			point.X -= m_viewOrigin.X - m_scrollPosition.X;
			point.Y -= m_viewOrigin.Y - m_scrollPosition.Y;
		}

		internal override void ProcessLayoutUpdate()
		{
			// Returns early on re-entry and while a document change holds LockLayoutUpdate. With
			// layout suspended, the update is only marked as pending.
			if ((this.m_privateFlags & ElementInternalFlags.IsUpdatingLayout) != 0 ||
				(this.m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) != 0)
				return;
			if (!this.IsLayoutSuspended)
			{
				SetFlags(ElementInternalFlags.IsUpdatingLayout, ElementInternalFlags.LayoutUpdated | ElementInternalFlags.IsUpdatingLayout);
				// LockLayoutUpdate stops UpdateScrollIndicators from calling back into this
				// method.
				m_scrollViewFlags |= ScrollViewFlags.LockLayoutUpdate;
				this.OnLayoutUpdated();
				this.UpdateScrollIndicators();
				m_scrollViewFlags &= ~(ScrollViewFlags.LockLayoutUpdate);
				ResetFlags(ElementInternalFlags.LayoutUpdated | ElementInternalFlags.IsUpdatingLayout);
			}
			else
			{
				if ((this.m_privateFlags & ElementInternalFlags.LayoutUpdated) == 0)
					SetFlags(ElementInternalFlags.LayoutUpdated);
			}
		}


		internal UIBaseScroller GetScrollerAtPoint(System.Drawing.Point pt)
		{
			if (m_horizontalScroller != null)
			{
				if (m_horizontalScroller.Visible && !m_horizontalScroller.HasFlags(ElementInternalFlags.TransparentMouse))
				{
					if (m_horizontalScroller.Bounds.Contains(pt))
						return m_horizontalScroller;
				}
			}

			if (m_verticalScroller != null)
			{
				if (m_verticalScroller.Visible && !m_verticalScroller.HasFlags(ElementInternalFlags.TransparentMouse))
				{
					if (m_verticalScroller.Bounds.Contains(pt))
						return m_verticalScroller;
				}
			}
			return null;
		}

		internal UIBaseScroller GetActiveScrollerAtPoint(System.Drawing.Point pt)
		{
			if (m_horizontalScroller != null)
			{
				if (m_horizontalScroller.IsEnabledVisible && !m_horizontalScroller.HasFlags(ElementInternalFlags.TransparentMouse))
				{
					if (m_horizontalScroller.Bounds.Contains(pt))
						return m_horizontalScroller;
				}
			}

			if (m_verticalScroller != null)
			{
				if (m_verticalScroller.IsEnabledVisible && !m_verticalScroller.HasFlags(ElementInternalFlags.TransparentMouse))
				{
					if (m_verticalScroller.Bounds.Contains(pt))
						return m_verticalScroller;
				}
			}
			return null;
		}


		/// <summary>
		/// Occurs when the mouse button is pressed over a element.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that contains the event data.</param>
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
			// A press during a running touch scroll is marked as canceled, so it is not treated as
			// a click.
			if (m_autoScrolling != null)
			{
				e.ClickCanceled = true;
				base.OnMouseDown(e);
				return;
			}

			UIBaseScroller scroller = GetActiveScrollerAtPoint(e.Location);
			// A scroller that accepts the press captures touch and gets the mouse-down itself.
			if (scroller != null && scroller.DoMouseHandle(e))
			{
				e.Set(scroller, true);
				e.TouchCapture = true;
				scroller.ProcessMouseDown(e);
			}
			else
			{
				base.OnMouseDown(e);
			}
		}

		/// <summary>
		/// Occurs when the drag gesture has been recognized.
		/// </summary>
		[Category("Mouse"), Description("Occurs when the mouse drag started.")]
		public event UIMouseEventHandler MouseGestureStarted;
		/// <summary>
		/// Gets a rectangle inside which touch gesture has to ocuur.
		/// </summary>
		/// <param name="gesture">The gesture.</param>
		/// <returns></returns>
		public virtual System.Drawing.Rectangle TouchGestureArea(GestureDirection gesture)
		{
			return new System.Drawing.Rectangle(0, 0, this.Width, this.Height);
		}
		/// <summary>
		/// Determines whether the suggested gesture can be handled by the element at the location of the mouse.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that defines mouse state and location.</param>
		/// <param name="gesture">The gesture to be tested. Multiple gestures can be ORed together.</param>
		/// <returns>True if the gesture can be handled, otherwise false.</returns>
		public virtual bool IsTouchGestureEnabled(UIMouseEventArgs e, GestureDirection gesture)
		{
			if (CanScroll)
			{
				if ((m_touchScrollDirection != ScrollDirection.Disabled))
				{
					if ((gesture & GestureDirection.VerticalTouch) != 0)
					{
						if (!HasVerticalScroller || m_verticalScroller.Enabled)
						{
							// Always-bounce accepts the gesture on that axis even at the document
							// edge.
							if ((m_bounceMode & BounceMode.AlwaysVertical) == BounceMode.AlwaysVertical && (m_touchScrollDirection & ScrollDirection.Vertical) != 0)								
								return true;
							{
								// Otherwise a gesture is accepted only if the document is larger
								// and the move has room. Doc 1000, content 400 give offset 600, so
								// a negative move needs Y > 0 and a positive move needs Y < 600.
								int offset = DocumentSize.Height - ContentSize.Height;
								if (offset > 0)
								{
									// A vertical answer is returned before the horizontal axis is
									// checked.
									int side = Renvaren.UIElements.Controls.UIElementControl.MouseGesture.MoveVector.Y;
									if (side < 0)
									{
										//up
										return (m_scrollPosition.Y > 0);
									}
									else if (side > 0)
									{
										//down
										return (m_scrollPosition.Y < offset);
									}
								}
							}
						}
					}
					if ((gesture & GestureDirection.HorizontalTouch) != 0)
					{
						if (!HasHorizontalScroller || m_horizontalScroller.Enabled)
						{
							if ((m_bounceMode & BounceMode.AlwaysHorizontal) == BounceMode.AlwaysHorizontal && (m_touchScrollDirection & ScrollDirection.Horizontal) != 0)
								return true;
							{
								int offset = DocumentSize.Width - ContentSize.Width;
								if (offset > 0)
								{
									int side = Renvaren.UIElements.Controls.UIElementControl.MouseGesture.MoveVector.X;
									if (side < 0)
									{
										//left
										return (m_scrollPosition.X > 0);
									}
									else if (side > 0)
									{
										//right
										return (m_scrollPosition.X < offset);
									}
								}
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Occurs after a successful drag-gesture.
		/// </summary>
		/// <param name="gesture">The gesture that was successful.</param>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that defines mouse state and location.</param>
		public virtual void OnMouseGestureStarted(UIMouseEventArgs e, GestureDirection gesture)
		{
			if (TouchGestureArea(gesture).Contains(e.MouseDownLocation))
			{
				UIBaseScroller hScroller = HorizontalScroller;
				UIBaseScroller vScroller = VerticalScroller;
				if (hScroller != null || vScroller != null)
					UpdateScrollIndicators();

				// Update layout of scroller, becasue after Orientation change layout could to be recalculated.
				if ((this.m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) == 0 && LayoutRecalculationNeeded)
				{
					SetFlags(ElementInternalFlags.IsUpdatingLayout, ElementInternalFlags.LayoutUpdated | ElementInternalFlags.IsUpdatingLayout);
					ProcessLayoutUpdate();
					ResetFlags(ElementInternalFlags.LayoutUpdated | ElementInternalFlags.IsUpdatingLayout);
				}

				this.Capture = true;
				if (m_autoScrolling != null)
				{
					// A gesture during a running scroll continues the existing helper instead of
					// creating a new one.
					m_autoScrolling.OnContinueScroll(e,gesture);
				}
				else
				{
					m_autoScrolling = new TouchScrollHelper(this, this.TouchScrollDirection, this.m_touchScrollFriction);
					m_autoScrolling.ScrollFinished += new EventHandler(OnScrollFinished);
					m_autoScrolling.OnGestureStarted(e, gesture);
				}
				if (MouseGestureStarted != null)
					MouseGestureStarted(this, e);
			}
		}

		/// <summary>
		/// Occurs when the mouse pointer moves.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that contains the event data.</param>
		protected internal override void OnMouseMove(UIMouseEventArgs e)
		{
			if (m_autoScrolling != null)
				m_autoScrolling.OnMouseMove(e);
			base.OnMouseMove(e);
		}
		/// <summary>
		/// Occurs when the mouse button is released while the mouse pointer is over an element.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that contains the event data.</param>
		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			this.Capture = false;
			if (m_autoScrolling != null)
				m_autoScrolling.OnMouseUp(e);
			base.OnMouseUp(e);
		}


		/// <summary>
		/// Occurs when the wheel is moved.
		/// </summary>
		/// <param name="e">A <see cref="UIMouseEventArgs"/> that contains the event data.</param>
		protected internal override void OnMouseWheel(UIMouseEventArgs e)
		{
			System.Drawing.Point p = m_scrollPosition;

			// Integer math runs before the float conversion. Delta 120 with 3 lines gives 3 lines,
			// times grid height 20 is 60 pixels up. Deltas under one line's share round to 0.
			float scrollLines = (e.Delta * SystemInformation.MouseWheelScrollLines / 120);
			p.Y -= (int)(scrollLines * this.m_gridSize.Height);
			// Only the top edge is clamped here. SetScrollPosition with None clamps the bottom.
			if (p.Y < 0)
				p.Y = 0;
			SetScrollPosition(p, ScrollType.None);
		}

		/// <summary>
		/// Scrolls the client area of UIScrollView as much as necessary
		/// </summary>
		/// <param name="r">The rectangle in content of UIScrollView (not ContentRectangle)</param>
		/// <returns>true if the scroll position has changed</returns>
		public bool EnsureVisible(Rectangle r)
		{
			if (this.TouchScrollDirection != ScrollDirection.Disabled && this.CanScroll)
			{
				Size viewPort = ContentRectangle.Size;
				Size docSize = DocumentSize;
				if (docSize.Width > viewPort.Width || docSize.Height > viewPort.Height)
				{
					Point newPos = ScrollPosition;
					// The near edge wins when r is larger than the viewport. Viewport 400,
					// position 0, r from 500 to 600 give a new X of 200.
					if (r.X < newPos.X)
						newPos.X = r.X;
					else if (r.Right > newPos.X + viewPort.Width)
						newPos.X = r.Right - viewPort.Width;

					if (r.Y < newPos.Y)
						newPos.Y = r.Y;
					else if (r.Bottom > newPos.Y + viewPort.Height)
						newPos.Y = r.Bottom - viewPort.Height;

					// Assigning via ScrollPosition stops any running scroll and validates the
					// target.
					if (newPos != ScrollPosition)
					{
						ScrollPosition = newPos;
						this.Invalidate();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Prepares the scroll view for new use. The scroll position is reset.
		/// </summary>
		public virtual void ResetScrollPosition()
		{
			if (m_scrollPosition.X != 0 || m_scrollPosition.Y != 0)
			{
				SetScrollPosition(System.Drawing.Point.Empty, ScrollType.None);
			}

			// remove scroller
			HideAutoScrollers();
		}

		internal void SilentScrollPositionChange(Point value)
		{
			if (m_scrollPosition != value)
			{
				StopScroll();
				// SelectionNtfLocked marks this change as silent for the duration of the set.
				m_scrollViewFlags |= ScrollViewFlags.SelectionNtfLocked;
				SetScrollPosition(value, ScrollType.None);
				m_scrollViewFlags &= ~ScrollViewFlags.SelectionNtfLocked;
			}
		}

		internal bool SetScrollPosition(System.Drawing.Point value, bool bValidate)
		{
			if (m_scrollPosition != value || bValidate)
			{
				if (bValidate) 
				{
					value = this.ValidateScrollPosition(value);
				}
				else
				{
					// This unvalidated path clamps to the document only when bouncing is off. With
					// any bounce mode the position may leave the document range. Example: doc
					// 1000, content 400, so the clamp range is 0..600.
					if (this.BounceMode == BounceMode.None)
					{
						Size contSize = ContentSize;
						int docXOffset = m_documentSize.Width - contSize.Width;
						if (value.X > docXOffset)
							value.X = docXOffset;
						if (value.X < 0)
							value.X = 0;
						int docYOffset = m_documentSize.Height - contSize.Height;
						if (value.Y > docYOffset)
							value.Y = docYOffset;
						if (value.Y < 0)
							value.Y = 0;
					}
					// A disabled axis is always pinned to 0, whatever the bounce mode.
					if ((TouchScrollDirection & ScrollDirection.Vertical) != ScrollDirection.Vertical)
						value.Y = 0;
					if ((TouchScrollDirection & ScrollDirection.Horizontal) != ScrollDirection.Horizontal)
						value.X = 0;
				}

				// to use invalidated region
				if (HasFlags(ElementInternalFlags.StyleInitialized))
				{
					
					// Moving the scrollers invalidates them. PaintLocked keeps the container from
					// repainting in the middle of the update.
					if (ElementContainer != null)
					{
						this.ElementContainer.PaintLocked = true;
						this.SetScrollersPos(value);	
						this.ElementContainer.PaintLocked = false;
					}
					else
						SetScrollersPos(value);
					
				}

				int diffX = m_scrollPosition.X - value.X;
				int diffY = m_scrollPosition.Y - value.Y;

				// Returns true only when the stored position really changes. Scrollers are
				// repositioned even when it does not.
				if (diffX != 0 || diffY != 0)
				{
					m_scrollPosition = value;

					return true;
				}
			}
			return false;
		}

		private void SetScrollersPos(Point value)
		{
			if (m_horizontalScroller != null)
			{
				if (this.m_horizontalScroller is UIPageIndicator)
				{
					if (this.m_snapMode == ScrollSnapMode.SnapToPage)
					{
						int horizontalPageWidth = this.ContentRectangle.Width;
						// A page indicator shows a page index rounded to the nearest page. Page
						// width 400 and X 650 give (650 + 200) / 400 = 2.
						value.X = horizontalPageWidth > 0 ? (value.X + (horizontalPageWidth / 2)) / horizontalPageWidth : 0;
					}
					else
					{
						int gridWidth = m_gridSize.Width;
						// Grid 300 and X 450 give (450 + 150) / 300 = 2.
						value.X = gridWidth > 0 ? (value.X + (gridWidth / 2)) / gridWidth : 0;
					}
				}
				m_horizontalScroller.SetScrollPos(value.X);
			}
			if (m_verticalScroller != null)
			{
				if (this.m_verticalScroller is UIPageIndicator)
				{
					int verticalPageHeight = this.ContentRectangle.Height;
					// The vertical page indicator always counts pages, whatever the snap mode.
					value.Y = verticalPageHeight > 0 ? (value.Y + (verticalPageHeight / 2)) / verticalPageHeight : 0;
				}
				m_verticalScroller.SetScrollPos(value.Y);
			}
		}
		

		internal bool SetScrollPosition(Point value, ScrollType type, bool notify, bool validate)
		{
			Point oldPos = this.m_scrollPosition;

			// Validation runs only for End and None. Start and Scroll pass the raw value, so
			// overscroll used for bouncing survives while the gesture runs.
			bool res = SetScrollPosition(value, validate && (type == ScrollType.End || type == ScrollType.None));
			if (notify)
			{
				// Start and End are always reported, even without movement, so listeners see every
				// gesture begin and end.
				if (res || type == ScrollType.Start || type == ScrollType.End)
				{

					// One event args object is reused and refilled on every notification.
					if (m_scrollEvent == null)
						m_scrollEvent = new UIScrollEventArgs(type, oldPos, m_scrollPosition);
					else
						m_scrollEvent.Set(type, oldPos, this.m_scrollPosition);
					OnTouchScroll(m_scrollEvent);
				}
			}
			return res;
		}
		internal bool SetScrollPosition(Point value, ScrollType type)
		{
			return SetScrollPosition(value, type, true, true);
		}
		/// <summary>
		/// Sets the scroll position with an animation.
		/// </summary>
		/// <param name="value">The target scroll position.</param>
		/// <param name="animationTime">The animation time in milliseconds.</param>
		public virtual void SetScrollPosition(Point value, int animationTime)
		{
			if (m_scrollPosition == value)
				return;

			// Without a visible container, or with a zero or negative time, the position is set at
			// once.
			if (animationTime <= 0 || ElementContainer == null || !ElementContainer.Visible)
			{
				SetScrollPosition(value, ScrollType.None);
				return;
			}

			// The target is validated first. No animation runs if it clamps to the current
			// position.
			value = ValidateScrollPosition(value);
			if (m_scrollPosition != value)
			{
				ScrollAnimationHelper anim = new ScrollAnimationHelper((uint)animationTime);
				anim.AnimateElement(this, value);
				anim.DoAnimation();
				return;
			}
		}
		/// <summary>
		/// Occurs when the element loses focus.
		/// </summary>
		protected internal override void OnLostFocus()
		{
			// Read before base.OnLostFocus. The scroll stops only if the container or its parent
			// is hidden.
			Control oldParent = this.ElementContainer;
			base.OnLostFocus();
			if (m_autoScrolling != null && oldParent != null)
			{
				if (!oldParent.Visible || (oldParent.Parent != null && !oldParent.Parent.Visible))
					StopScroll();
			}
		}

		#region Scroller


		/// <summary>
		/// Gets or sets a value indicating whether scrolling bars are automaticly hide.
		/// </summary>
		[Category("Scrollbars"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Obsolete("Use property \"ScrollBarsMode=ScrollBarsMode.AutoHide\" instead of \"AutoHideScrollers\" ", false)]
		[XmlIgnore]
		public bool AutoHideScrollers
		{
			get { return this.m_scrollBarsMode == ScrollBarsMode.Autohide; }
			set { this.ScrollBarsMode = value ? ScrollBarsMode.Autohide : ScrollBarsMode.InsideContent; }
		}

		/// <summary>
		/// Gets or sets the visibility of the scrolling bars.
		/// </summary>
		[Category("Scrollbars"), XmlAttribute()]
		public System.Windows.Forms.ScrollBars ScrollBarsVisibility
		{
			get { return m_scrollBars; }
			set
			{
				if (m_scrollBars != value)
				{
					m_scrollBars = value;
					// Indicators are hidden first; only then is a scroller that is no longer
					// allowed disposed.
					UpdateScrollIndicators();
					if ((m_scrollBars & System.Windows.Forms.ScrollBars.Horizontal) == 0 && m_horizontalScroller != null)
					{
						m_horizontalScroller.Dispose();
						m_horizontalScroller = null;
					}
					if ((m_scrollBars & System.Windows.Forms.ScrollBars.Vertical) == 0 && m_verticalScroller != null)
					{
						m_verticalScroller.Dispose();
						m_verticalScroller = null;
					}
				}
			}
		}
		/// <summary>
		/// Determines whether to serialize the <see cref="ScrollBarsVisibility"/> property.
		/// </summary>
		/// <returns>True, if <see cref="ScrollBarsVisibility"/> property will be serialized, otherwise false.</returns>
		protected virtual bool ShouldSerializeScrollBarsVisibility()
		{
			return m_scrollBars != System.Windows.Forms.ScrollBars.Both;
		}

		private UIBaseScroller m_horizontalScroller;
		private UIBaseScroller m_verticalScroller;
		private short m_vScrollerSize = 0;
		private short m_hScrollerSize = 0;
		private Timer m_autoHideTimer;

		/// <summary>
		/// Gets or sets the size of the the horizontal scroller.
		/// </summary>
		[Category("Scrollbars"), XmlAttribute()]
		public int HorizontalScrollBarSize
		{
			get { return m_horizontalScroller != null ? m_horizontalScroller.ScrollSize : m_hScrollerSize; }
			set
			{
				m_hScrollerSize = (short)value;
				if (m_horizontalScroller != null)
				{
					if (m_horizontalScroller.ScrollSize != value)
					{
						// Size 0 means use the scroller's current height. Values are stored as
						// short.
						m_horizontalScroller.ScrollSize = (m_hScrollerSize > 0) ? m_hScrollerSize : m_horizontalScroller.Height;
						Invalidate();
						UpdateScrollIndicators();
					}
				}
			}
		}
		/// <summary>
		/// Determines whether to serialize the <see cref="HorizontalScrollBarSize"/> property.
		/// </summary>
		/// <returns>True, if <see cref="HorizontalScrollBarSize"/> property will be serialized, otherwise false.</returns>
		protected internal virtual bool ShouldSerializeHorizontalScrollBarSize()
		{
			if ((m_scrollBars & System.Windows.Forms.ScrollBars.Horizontal) != System.Windows.Forms.ScrollBars.Horizontal)
				return false;
			return m_hScrollerSize != 0;
		}

		//vertical scroller
		/// <summary>
		/// Gets or sets the size of the vertical scroller.
		/// </summary>
		[Category("Scrollbars"), XmlAttribute()]
		public int VerticalScrollBarSize
		{
			get { return m_verticalScroller != null ? m_verticalScroller.ScrollSize : m_vScrollerSize; }
			set
			{
				m_vScrollerSize = (short)value;
				if (m_verticalScroller != null)
				{
					if (m_verticalScroller.ScrollSize != value)
					{
						m_verticalScroller.ScrollSize = (m_vScrollerSize > 0) ? m_vScrollerSize : m_verticalScroller.Width;
						Invalidate();
						UpdateScrollIndicators();
					}
				}
			}
		}

		/// <summary>
		/// Determines whether to serialize the <see cref="VerticalScrollBarSize"/> property.
		/// </summary>
		/// <returns>True, if <see cref="VerticalScrollBarSize"/> property will be serialized, otherwise false.</returns>
		
		protected internal virtual bool ShouldSerializeVerticalScrollBarSize()
		{
			if ((m_scrollBars & System.Windows.Forms.ScrollBars.Vertical) != System.Windows.Forms.ScrollBars.Vertical)
				return false;
			return m_vScrollerSize != 0;
		}

		/// <summary>
		/// Gets value indicating whether scroll view has both vertical and horizontal scrollers.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HasBothScrollers
		{
			get { return (m_horizontalScroller != null && m_horizontalScroller.ElementIsVisible) && (m_verticalScroller != null && m_verticalScroller.ElementIsVisible); }
		}
		/// <summary>
		/// Gets value indicating whether scroll view has some horizontal scroller.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HasHorizontalScroller
		{
			get { return m_horizontalScroller != null && (m_horizontalScroller.m_privateFlags & ElementInternalFlags.Hidden) == 0; }
		}
		/// <summary>
		/// Gets value indicating whether scroll view has some vertical scroller.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HasVerticalScroller
		{
			get { return m_verticalScroller != null && (m_verticalScroller.m_privateFlags & ElementInternalFlags.Hidden) == 0; }
		}
		/// <summary>
		/// Gets or sets the horizontal scroller of this scroll view.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UIBaseScroller HorizontalScroller
		{
			get
			{
				// Created lazily when the visibility allows it. Reading this property can
				// therefore create a scroller.
				if (m_horizontalScroller == null && (m_scrollBars & System.Windows.Forms.ScrollBars.Horizontal) != 0)
					HorizontalScroller = CreateScroller(System.Windows.Forms.Orientation.Horizontal);
				return m_horizontalScroller;
			}
			set
			{
				if (m_horizontalScroller != value)
				{
					if (m_horizontalScroller != null)
					{
						m_horizontalScroller.ScrollPositionChanged -= new UIScrollPositionChangedEventHandler(OnScrollPositionChanged);
						m_horizontalScroller.Disposed -= new EventHandler(OnHorizontalScrollerDisposed);
					}
					m_horizontalScroller = value;
					if (m_horizontalScroller != null)
					{
						m_horizontalScroller.AttachScroller(this, System.Windows.Forms.Orientation.Horizontal, this.m_hScrollerSize);
						m_horizontalScroller.ScrollPositionChanged += new UIScrollPositionChangedEventHandler(OnScrollPositionChanged);
						m_horizontalScroller.Disposed += new EventHandler(OnHorizontalScrollerDisposed);
					}
					UpdateScrollIndicators();
				}
			}
		}


		/// <summary>
		/// Gets or sets the vertical scroller of the scroll view.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UIBaseScroller VerticalScroller
		{
			get
			{
				if (m_verticalScroller == null && (m_scrollBars & System.Windows.Forms.ScrollBars.Vertical) != 0)
					VerticalScroller = CreateScroller(System.Windows.Forms.Orientation.Vertical);
				return m_verticalScroller;
			}
			set
			{
				if (m_verticalScroller != value)
				{
					if (m_verticalScroller != null)
					{
						m_verticalScroller.ScrollPositionChanged -= new UIScrollPositionChangedEventHandler(OnScrollPositionChanged);
						m_verticalScroller.Disposed -= new EventHandler(OnVerticalScrollerDisposed);
					}
					m_verticalScroller = value;
					if (m_verticalScroller != null)
					{
						m_verticalScroller.AttachScroller(this, System.Windows.Forms.Orientation.Vertical, this.m_vScrollerSize);
						m_verticalScroller.ScrollPositionChanged += new UIScrollPositionChangedEventHandler(OnScrollPositionChanged);
						m_verticalScroller.Disposed += new EventHandler(OnVerticalScrollerDisposed);
					}
					UpdateScrollIndicators();
				}
			}
		}


		
		private void OnHorizontalScrollerDisposed(object sender, EventArgs e)
		{
			HorizontalScroller = null;
		}
		private void OnVerticalScrollerDisposed(object sender, EventArgs e)
		{
			VerticalScroller = null;
		}
		/// <summary>
		/// Adds a new scroller to the scroll view with the given orientation and size. This method is called automatically.
		/// </summary>
		/// <param name="orientation">The <see cref="UIBaseScroller.Orientation"/> property value for the scroller - horizontal or vertical.</param>
		/// <returns>The constructed scroller.</returns>
		protected virtual UIBaseScroller CreateScroller(System.Windows.Forms.Orientation orientation)
		{
			if (orientation == System.Windows.Forms.Orientation.Horizontal)
			{
				// Page indicators are used only in SnapToPage, and vertically only for
				// UIPagePanel.
				if (m_snapMode == ScrollSnapMode.SnapToPage)
				{
					return new UIPageIndicator(orientation);
				}
				else
				{
					return new UIScrollIndicator(orientation);
				}
			}
			else if ((orientation == System.Windows.Forms.Orientation.Vertical) && this is UIPagePanel)
			{
				if (m_snapMode == ScrollSnapMode.SnapToPage)
				{
					return new UIPageIndicator(orientation);
				}
				else
				{
					return new UIScrollIndicator(orientation);
				}
			}
			else
			{
				return new UIScrollIndicator(orientation);
			}
		}

		internal bool IsScroller(UIElement element)
		{
			return (element == this.m_horizontalScroller || element == this.m_verticalScroller);
		}

		/// <summary>
		/// Gets the rectangle in a control where the given contained UIElement is located.
		/// </summary>
		/// <param name="element">The <see cref="UIElement"/> for which to determine the visible rectangle.</param>
		/// <returns>The rectangle that the element occupies in screen coordinates.</returns>
		protected internal override System.Drawing.Rectangle GetElementArea(UIElement element)
		{
			if (element == this.m_horizontalScroller)
				return this.GetScrollerRectangle(System.Windows.Forms.Orientation.Horizontal);
			if (element == this.m_verticalScroller)
				return this.GetScrollerRectangle(System.Windows.Forms.Orientation.Vertical);
			return base.GetElementArea(element);
		}

		/// <summary>
		/// Gets the rectangle (in pixels) that represents the visible client area of the UIScrollView.
		/// </summary>
		public override System.Drawing.Rectangle ContentRectangle
		{
			get
			{
				System.Drawing.Rectangle r = base.ContentRectangle;
				// OutOfContent reserves room for every visible scroller. InsideContent reserves it
				// only for scroll bars, and indicators overlay the content. Autohide reserves
				// none.
				if (this.m_scrollBarsMode == ScrollBarsMode.OutOfContent)
				{
					if (HasVerticalScroller)
						r.Width -= m_verticalScroller.Width;
					if (HasHorizontalScroller)
						r.Height -= m_horizontalScroller.Height;
				}
				else if (this.m_scrollBarsMode == ScrollBarsMode.InsideContent)
				{
					if (m_verticalScroller is UIScrollBar && (m_verticalScroller.m_privateFlags & ElementInternalFlags.Hidden) == 0)
						r.Width -= m_verticalScroller.Width;
					if (m_horizontalScroller is UIScrollBar && (m_horizontalScroller.m_privateFlags & ElementInternalFlags.Hidden) == 0)
						r.Height -= m_horizontalScroller.Height;
				}
				return r;
			}
		}

		/// <summary>
		/// Gets the area that the scroller of a scroll view occupes.
		/// </summary>
		/// <param name="scroller">Specifies which scroller rectangle should be return to.</param>
		/// <returns>The scroller rectangle relative to the borders of the scroll view.</returns>
		public virtual Rectangle GetScrollerRectangle(System.Windows.Forms.Orientation scroller)
		{
			int o = this.BorderOffset;
			Size size = this.Size;
			if (scroller == System.Windows.Forms.Orientation.Horizontal)
			{
				int vScrollerSize = 0;
				// With both scrollers visible, each track stops short of the other to leave the
				// corner free.
				if (this.HasBothScrollers)
					vScrollerSize = m_verticalScroller.Size.Width;
				
				// ScrollBars
				if (this.m_scrollBarsMode == ScrollBarsMode.OutOfContent || (this.m_scrollBarsMode == ScrollBarsMode.InsideContent && this.m_horizontalScroller is UIScrollBar))
					return new Rectangle(o, o, size.Width - 2 * o - vScrollerSize,size.Height - 2 * o);

				Thickness padding = this.Padding;
				int vRightPadding = padding.Right;

				int vscrWith = vScrollerSize;
				// The right padding reserves the vertical scroller's width when it is larger.
				return new Rectangle(o + padding.Left, o, size.Width - 2 * o - padding.Left - (vRightPadding < vscrWith ? vscrWith : vRightPadding), size.Height - 2 * o);
			}
			else
			{
				int hScrollerSize = 0;
				if (this.HasBothScrollers)
					hScrollerSize = m_horizontalScroller.Size.Height;

				// ScrollBars
				if (this.m_scrollBarsMode == ScrollBarsMode.OutOfContent || (this.m_scrollBarsMode == ScrollBarsMode.InsideContent && this.m_verticalScroller is UIScrollBar))
					return new Rectangle(o, o, size.Width - 2 * o, size.Height - 2 * o - hScrollerSize);

				Thickness padding = this.Padding;
				int hBottomPadding = padding.Bottom;

				int hscrHeight = hScrollerSize;
				return new Rectangle(o, o + padding.Top, size.Width - 2 * o, size.Height - 2 * o - padding.Top - (hBottomPadding < hscrHeight ? hscrHeight : hBottomPadding));
			}
		}
		/// <summary>
		/// Occurs when the scroll position changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">An UIScrollPositionChangedEvent that contains the event data.</param>
		protected virtual void OnScrollPositionChanged(object sender, UIScrollPositionChangedEvent e)
		{
			// Page indicator positions are page indexes, not pixels, so they never drive the
			// scroll position.
			if (!(sender is UIPageIndicator))
			{
				if (e.Orientation == System.Windows.Forms.Orientation.Vertical)
					SetScrollPosition(new Point(m_scrollPosition.X, e.CurrentPosition), e.ScrollType);
				else
					SetScrollPosition(new Point(e.CurrentPosition, m_scrollPosition.Y), e.ScrollType);
			}
		}
		internal bool UpdateScrollIndicators()
		{
			// With scrollbars turned off and none shown, there is nothing to hide.
			if (this.m_scrollBars == System.Windows.Forms.ScrollBars.None &&
				!HasFlags(ScrollViewFlags.HasScrollers))
				return false;
			// Nothing is done before styles are initialized or while layout is suspended.
			if (IsLayoutSuspended || !HasFlags(ElementInternalFlags.StyleInitialized))
				return false;
			if ((this.m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) == 0 // fix this is needed because ValidateLayout doesn't work properly
				&& LayoutRecalculationNeeded) 
			{
				ProcessLayoutUpdate();
			}

			UIElementControl ctrl = ElementContainer;
			bool showHScroller = false;
			bool showVScroller = false;
			bool hideVScroller = false;
			bool hideHScroller = false;
			// Scroller areas are invalidated only when not scrolling. During a scroll the ScrollDC
			// path repaints them.
			bool dontAnimScroller = !IsScrolling;

			if (m_autoHideTimer != null && m_autoHideTimer.Enabled)
				m_autoHideTimer.Enabled = false;


			if (this.m_scrollBars != System.Windows.Forms.ScrollBars.None)
			{
				Size contentSize = base.ContentRectangle.Size;
				bool horizontalScrollRequired;
				if ((m_scrollBars & System.Windows.Forms.ScrollBars.Horizontal) == System.Windows.Forms.ScrollBars.Horizontal)
				{
					if (m_snapMode == ScrollSnapMode.SnapToPage)
						horizontalScrollRequired = true;
					else
						horizontalScrollRequired = m_documentSize.Width > contentSize.Width;
					showHScroller = horizontalScrollRequired;
				}
				bool verticalScrollRequired;
				if ((m_scrollBars & System.Windows.Forms.ScrollBars.Vertical) == System.Windows.Forms.ScrollBars.Vertical)
				{
					if (m_snapMode == ScrollSnapMode.SnapToPage)
						verticalScrollRequired = true;
					else
						verticalScrollRequired = m_documentSize.Height > contentSize.Height;
					showVScroller = verticalScrollRequired;
				}

				// In autohide mode, scrollers are shown only while a touch scroll runs and no
				// animation is active. With restricted directions, only the axis actually
				// scrolling shows.
				if (m_scrollBarsMode == ScrollBarsMode.Autohide)
				{
					if (IsAnimating || this.m_autoScrolling == null)
					{
						// hide scrollers
						showHScroller = showVScroller = false;
					}
					else if (m_autoScrolling != null)
					{
						// scrollbars are disabled, so is don't scrolling
						if (this.m_allowedScrollDirection != ScrollDirection.Both)
						{
							if (!m_autoScrolling.IsScrollingHorizontally)
								showHScroller = false;
							if (!m_autoScrolling.IsScrollingVertically)
								showVScroller = false;
						}
					}
					else if (IsAnimating || this.m_autoScrolling == null || !this.m_autoScrolling.IsScrolling)
					{
						// hide scrollers
						showHScroller = showVScroller = false;
					}
				}
			}

			if (ctrl != null)
			{
				// PaintLocked keeps visibility changes from painting until all scrollers are
				// updated.
				ctrl.PaintLocked = true;
			}

			if (!showHScroller && HasHorizontalScroller)
			{
				// The getter is used on purpose: it can create the scroller lazily.
				this.HorizontalScroller.Visible = false;
				hideHScroller = true;
			}

			if (!showVScroller && this.HasVerticalScroller)
			{
				this.VerticalScroller.Visible = false;
				hideVScroller = true;
			}

			// In the designer, a scroller sited there stays visible so it can be edited.
			if (Site != null && Site.DesignMode)
			{
				//scroller was enabled  in designer
				if (m_verticalScroller != null && m_verticalScroller.Site != null && m_verticalScroller.Site.DesignMode)
					showVScroller = true;
				if (m_horizontalScroller != null && m_horizontalScroller.Site != null && m_horizontalScroller.Site.DesignMode)
					showHScroller = true;
			}
			if (showVScroller | showHScroller)
				SetFlags(ScrollViewFlags.HasScrollers);
			else
				ResetFlags(ScrollViewFlags.HasScrollers);

			if (HasFlags(ScrollViewFlags.HasScrollers))
			{
				if (showHScroller)
				{
					UIBaseScroller h = this.HorizontalScroller;
					h.SetFlags(ElementInternalFlags.RecalculateBounds);
					h.Visible = true;
					this.CalculateHorizontalMaxScrollPos();
					// Reused as "needs repositioning": a shown scroller is also repositioned
					// below.
					hideHScroller = true;
					m_scrollDocSize.Width = m_documentSize.Width;
				}

				if (showVScroller)
				{
					UIBaseScroller v = this.VerticalScroller;
					v.SetFlags(ElementInternalFlags.RecalculateBounds);
					v.Visible = true;
					this.CalculateVerticalMaxScrollPos();
					hideVScroller = true;
					m_scrollDocSize.Height = m_documentSize.Height;
				}

				SetScrollersPos(ScrollPosition);
			}


			// m_scrollDocSize caches the document size last used for the scroller Maximum. A
			// mismatch recomputes it even when visibility is unchanged.
			if (m_scrollDocSize.Width != m_documentSize.Width)
			{
				UIBaseScroller horizontalScroller = HorizontalScroller;
				if (horizontalScroller != null)
				{
					horizontalScroller.SetFlags(ElementInternalFlags.RecalculateBounds);
					this.CalculateHorizontalMaxScrollPos();
				}
				m_scrollDocSize.Width = m_documentSize.Width;
			}

			if (m_scrollDocSize.Height != m_documentSize.Height)
			{
				UIBaseScroller verticalScroller = VerticalScroller;
				if (verticalScroller != null)
				{
					verticalScroller.SetFlags(ElementInternalFlags.RecalculateBounds);
					this.CalculateVerticalMaxScrollPos();
				}
				m_scrollDocSize.Height = m_documentSize.Height;
			}

			if (ctrl != null)
			{
				bool invalidated = false;
				ctrl.PaintLocked = false;
				if (hideVScroller && m_verticalScroller != null)
				{
					SetScrollerPosition(m_verticalScroller, dontAnimScroller);
					invalidated = true;
				}
				if (hideHScroller && m_horizontalScroller != null)
				{
					SetScrollerPosition(m_horizontalScroller, dontAnimScroller);
					invalidated = true;
				}
				// True means some scroller rectangle was repositioned, and callers then force a
				// repaint.
				return invalidated;
			}
			return false;
		}

		private void SetScrollerPosition(UIBaseScroller scroller, bool bInvalidate)
		{
			scroller.SetFlags(ElementInternalFlags.RecalculateBounds);
			scroller.m_trackerRect = Rectangle.Empty;
			if (bInvalidate && Visible)
			{
				Rectangle lm = ElementToContainer();
				Rectangle r = scroller.Bounds;
				r.Offset(lm.X, lm.Y);
				ElementContainer.Invalidate(r);
			}
		}

		private void StartAutohideScrollerTimer()
		{
			// The timer starts only when a scroller is shown.
			if (this.HasVerticalScroller || this.HasHorizontalScroller)
			{
				if (this.m_autoHideTimer == null)
				{
					this.m_autoHideTimer = new Timer();
					// Scrollers hide one second after the scroll stops.
					this.m_autoHideTimer.Interval = 1000;
					this.m_autoHideTimer.Tick += new EventHandler(OnAutoHideTimer);
				}
				this.m_autoHideTimer.Enabled = true;
			}
		}
		private void OnAutoHideTimer(Object sender, EventArgs e)
		{
			// While the user holds a scroller, hiding waits. The timer stays on and retries on the
			// next tick.
			if ((m_horizontalScroller != null && m_horizontalScroller.Capture) || (m_verticalScroller != null && m_verticalScroller.Capture))
				return;
			HideAutoScrollers();
		}
		internal void HideAutoScrollers()
		{
			if (m_autoHideTimer != null)
				m_autoHideTimer.Enabled = false;
			// Repaints synchronously when a scroller area changed.
			if (this.UpdateScrollIndicators())
				this.ElementContainer.Update();
		}
		#endregion



		internal bool SetFlags(ScrollViewFlags flag)
		{
			// Returns true only when a bit was missing. HasFlags requires every given bit.
			if ((m_scrollViewFlags & flag) != flag)
			{
				m_scrollViewFlags |= flag;
				return true;
			}
			return false;
		}
		internal bool ResetFlags(ScrollViewFlags flag)
		{
			if ((m_scrollViewFlags & flag) != 0)
			{
				m_scrollViewFlags &= ~flag;
				return true;
			}
			return false;
		}
		internal bool HasFlags(ScrollViewFlags flag)
		{
			return (m_scrollViewFlags & flag) == flag;
		}

		/// <summary>
		/// Hidden from the property grid and from designer serialization.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}
		/// <summary>
		/// A snapshot of geometry and drawing choices taken when a scroll starts. It must be closed
		/// and rebuilt when size or layout change.
		/// </summary>
		internal class ScrollHelper
		{
			public VirtualBackBuffer m_backBuffer;
			public UIScrollView m_element;
			public UIElement m_drawElement;
			public System.Drawing.Rectangle m_elementRectInContainer;
			public System.Drawing.Rectangle m_clientRectInContainer;
			public System.Drawing.Rectangle m_elementClip;
			public System.Drawing.Region m_roundedClipRegion;
			public System.Drawing.Point m_drawElementOrigin;
			public System.Drawing.Color m_fillColor = System.Drawing.Color.Transparent;
			public bool m_bUseScrollDC;

			public ScrollPostPaintDescriptorHandler PostPaint;
			public ScrollHelper(UIScrollView element, bool bNeedRefresh)
			{
				UIElementControl ctrl = element.ElementContainer;

				m_bUseScrollDC = !element.DisableScrollDC;

				m_element = element;

				// If another scroller is still active, any scrolling ancestors are stopped and the
				// back buffer is rebuilt, because its cached content may be stale.
				if (!TouchScrollHelper.NoActiveScrollers)
				{
					bNeedRefresh = true;
					StopParentScrolls();
				}

				StopChildScrolls(m_element);

				// calculate bounds in container including margins
				m_elementRectInContainer = ElementToContainer(m_element, ref m_elementClip);
				m_drawElement = FindDrawElement(element);
				// If an ancestor's scrollers narrow the shiftable rectangle, the ancestor becomes
				// the draw element and pixel shifting is abandoned.
				if (m_bUseScrollDC)
				{
					Rectangle scrollRect = m_elementClip;
					m_drawElement = OptimizeScrollRect(m_drawElement, ref scrollRect);
					if (scrollRect != m_elementClip)
						m_bUseScrollDC = false;
				}
				if (m_drawElement == m_element)
					m_drawElementOrigin = m_elementRectInContainer.Location; // already calculated
				else
					m_drawElementOrigin = m_drawElement.ElementToContainer().Location; // calculate new pos


				// get client bounds in container
				System.Drawing.Point elementPos = m_elementRectInContainer.Location;
				Rectangle clientRect = m_element.ContentRectangle;
				elementPos.Offset(clientRect.Left, clientRect.Top);
				m_clientRectInContainer = new Rectangle(elementPos.X, elementPos.Y, clientRect.Width, clientRect.Height);

				// Rounded corners inside the client rectangle would be moved along with the
				// content, so ScrollDC is disabled for them.
				if (m_bUseScrollDC)
					m_bUseScrollDC = !m_element.ActualDrawObjects.RectContainRoundedCorners(m_element.Size, clientRect);

				Rectangle visibleVisual = ctrl.RectangleToScreen(m_elementClip);
				Rectangle screenRect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
				// ScrollDC is used only while the visible area lies entirely within the primary
				// screen bounds.
				if (!screenRect.Contains(visibleVisual))
					m_bUseScrollDC = false;


				// lock element's back buffer
				if (ctrl != null && !ctrl.IsDisposed)
					m_backBuffer = Renvaren.Drawing.VirtualBackBufferManager.GetBackBuffer("BackBuffer");			
				// A back buffer that does not cover the element forces a refresh even when the
				// caller asked for none.
				if (m_bUseScrollDC && !ctrl.HasValidBackBuffer(m_elementRectInContainer))
					bNeedRefresh = true;
				// prepare back buffer and antialising fill buffer
				if (bNeedRefresh)
					UpdateBackBuffer();
			}
			#region Prepare scroll helper
			void StopParentScrolls()
			{
				for (UIElement p = m_element.Parent; p != null; p = p.Parent)
				{
					if (p is UIScrollView && ((UIScrollView)p).IsScrolling)
						((UIScrollView)p).StopScroll();
				}
			}
			/// <summary>
			/// Walks up the parents, adding each scroll view's origin minus scroll and each content
			/// offset. The visible clip is cut to every parent's content area. The walk stops at a
			/// parent with absolute bounds.
			/// </summary>
			internal Rectangle ElementToContainer(UIElement e, ref Rectangle visibleClip)
			{
				Rectangle rect = e.Bounds;
				visibleClip = rect;
				if ((e.m_privateFlags & ElementInternalFlags.AbsoluteBounds) == 0)
				{
					for (UIElement parent = e.Parent; parent != null; parent = parent.Parent)
					{
						Rectangle contentRect = parent.ContentRectangle;
						Point location = parent.Bounds.Location;

						int xParent = 0, yParent = 0;
						if (parent is UIScrollView)
						{
							UIScrollView scroller = ((UIScrollView)parent);
							xParent = scroller.ViewOrigin.X - scroller.ScrollPosition.X;
							yParent = scroller.ViewOrigin.Y - scroller.ScrollPosition.Y;
							rect.X += xParent;
							rect.Y += yParent;

							visibleClip.X += xParent;
							visibleClip.Y += yParent;
						}

						// clip
						visibleClip.Intersect(new Rectangle(0, 0, contentRect.Width, contentRect.Height));
						xParent = location.X + contentRect.Left;
						yParent = location.Y + contentRect.Top;
						rect.X += xParent;
						rect.Y += yParent;

						visibleClip.X += xParent;
						visibleClip.Y += yParent;

						if ((parent.m_privateFlags & ElementInternalFlags.AbsoluteBounds) != 0)
							break;
					}
				}
				return rect;
			}

			private bool IsCoveredByElement(UIPanel parent, UIElement ctrl)
			{
				Size s = ctrl.ContentSize;
				Rectangle vCont = new Rectangle(0, 0, s.Width, s.Height);

				foreach (UIElement child in parent.Children)
				{
					if (child == ctrl) continue;
					if (!child.ElementIsVisible) continue;

					if (child.Bounds.IntersectsWith(vCont))
						return true;
				}
				return false;
			}

			private void StopChildScrolls(UIElement e)
			{
				if (e is UIPanel)
				{
					UIPanel panel = (UIPanel)e;
					if (panel.HasChildren)
					{
						// Only direct children are stopped, and the loop ends once no scroller is
						// active.
						for (int i = 0; i < panel.Children.Count && !TouchScrollHelper.NoActiveScrollers; i++)
						{
							UIElement child = panel.Children[i];
							if (child is UIRollerPanel)
								((UIRollerPanel)child).StopScroll();
							else if (child is UIScrollView)
								((UIScrollView)child).StopScroll();
						}
					}
				}
			}

			/// <summary>
			/// Returns the outermost ancestor scroll view whose scrollers narrowed the rectangle.
			/// </summary>
			private UIElement OptimizeScrollRect(UIElement element, ref Rectangle scrollRect)
			{
				// cannot optimize if some scroller changes position
				for (UIElement child = element.Parent; child != null; child = child.Parent)
				{
					if (child is UIScrollView && RecalculateScrollRect((UIScrollView)child, ref scrollRect))
						element = child;
				}
				return element;
			}

			private bool RecalculateScrollRect(UIScrollView ctrl, ref Rectangle scrollRect)
			{
				bool hScr = ctrl.HasHorizontalScroller, vScr = ctrl.HasVerticalScroller;
				if (hScr || vScr)
				{
					Size parentSize = ctrl.Bounds.Size;
					int o = ctrl.BorderOffset;
					Rectangle vRect = ctrl.ContentRectangle;
					Rectangle pRect = new Rectangle(o, o, parentSize.Width - 2 * o, parentSize.Height - 2 * o);

					if (vScr)
					{
						Rectangle vsRect = ctrl.VerticalScroller.Bounds;
						int trunkWidth = pRect.Width;
						// A vertical scroller in the right half trims the right side, otherwise
						// the left. Width 300 and scroller X 290 give 10 < 150, so the width
						// becomes 290.
						if (trunkWidth - vsRect.X < trunkWidth / 2)
						{
							pRect.Width = vsRect.X;
						}
						else
						{
							pRect.X += vsRect.Right;
							pRect.Width -= vsRect.Right;
						}
					}
					if (hScr)
					{
						Rectangle hsRect = ctrl.HorizontalScroller.Bounds;
						int trunkHeight = pRect.Height;
						if (trunkHeight - hsRect.Y < trunkHeight / 2)
						{
							pRect.Height = hsRect.Y;
						}
						else
						{
							pRect.Y += hsRect.Bottom;
							pRect.Height -= hsRect.Bottom;
						}
					}

					vRect.Intersect(pRect);

					Rectangle origScrollRect = scrollRect;

					Point pos = ctrl.ElementToContainer().Location;
					vRect.Offset(pos.X, pos.Y);

					scrollRect.Intersect(vRect);
					// True means this view's scrollers narrowed the shiftable rectangle.
					if (scrollRect != origScrollRect)
						return true;
				}
				return false;
			}

			/// <summary>
			/// Walks up to the first element with an opaque background, which becomes the draw
			/// element. Gradients and images disable ScrollDC. A tiled image is the exception when
			/// it belongs to this view and padding is zero.
			/// </summary>
			private UIElement FindDrawElement(UIElement element)
			{
				Rectangle scrollRect = m_elementClip;
				while (element != null)
				{
					UIBrushBase bk = element.ActualDrawObjects;
					if (bk != null)
					{
						if (UIBrushBase.IsGradientBrush(bk))
						{
							//must be fullscreen scroll
							m_bUseScrollDC = false;
							break;
						}
						if (bk.GetImage() != null)
						{
							if (bk.m_imageBrush.m_imageLyout == ImageLayout.Tile)
							{
								//tile background can be helped by native ScrollDC, if element<->scroll view has padding 0
								if (element.Padding == Thickness.Empty && m_element == element)
									break;

								m_bUseScrollDC = false;
								break;
							}
							//image background must be restored on every scroll
							m_bUseScrollDC = false;
							break;
						}
						else if (element.ActualDrawObjects.BackColor.A == 255)
						{
							break;
						}
					}

					// At the top with nothing opaque found, the container's parent background
					// color fills the uncovered area.
					if (element.Parent == null)
					{
						//nothing was found in hierarchy - stick with parent color (FormBackColor)
						m_fillColor = m_element.ElementContainer.ParentBackColor;
						break;
					}

					if (m_bUseScrollDC && element is UIScrollView && RecalculateScrollRect((UIScrollView)element, ref scrollRect))
						m_bUseScrollDC = false;

					element = element.Parent;
				}
				return element;
			}
			#endregion Prepare scroll helper

			public void Close()
			{
				// Releases only the rounded clip region. The back buffer reference stays with the
				// helper.
				if (m_roundedClipRegion != null)
				{
					m_roundedClipRegion.Dispose();
					m_roundedClipRegion = null;
				}
			}

			internal void UpdateBackBuffer()
			{
				UIElementControl ctrl = m_element.ElementContainer;
				if (m_backBuffer != null)
				{
					Rectangle r = m_elementRectInContainer;
					ctrl.UpdateBackBuffer(m_backBuffer, ref r, null);
				}
				else
				{
					// Without a back buffer, repaints the element directly.
					ctrl.Invalidate(m_elementRectInContainer);
					ctrl.Update();
				}
			}
		}


	}
}
#pragma warning restore 1591
