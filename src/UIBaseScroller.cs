/*
 * Provides a scroll bar element that holds a position kept between Minimum and Maximum and reports
 * changes through ScrollPositionChanged and ScrollPropertyChanged. It caches the tracker rectangle
 * in m_trackerRect, clears it whenever the position, layout, size, background or a scroll property
 * changes, and measures it again when the element is next drawn. Before drawing, it copies the
 * pixels under the tracker into a 16-bit bitmap, or under the whole element if the base appearance
 * has a brush, and paints them back when restoring. Mouse input goes to an optional IMouseHandler:
 * a press raises a Start event and captures the mouse, and a release lets the handler finish,
 * drops it and raises an End event. IMouseHandler turns a tracker pixel offset into a position
 * value.
 */
namespace Renvaren.UIElements
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Xml.Serialization;
    using Renvaren.Drawing;
    using Renvaren.UIElements.Internals;
    using System.Windows.Forms;
    using Renvaren.UIElements.Themes;

    /// <summary>
    /// Base scroller implementation for autohide scroller and page indicator
    /// Intended fo parenting directly to UIContainer
    /// </summary>
    public class UIBaseScroller : UIControl
    {
        /// <summary>
        /// Thickness of the scroller across its axis: the height when horizontal and the width when
        /// vertical. OnLayoutChanged and ScrollSize keep it in step with the layout.
        /// </summary>
        private int _Size;
        /// <summary>
        /// Cached tracker bounds, relative to the content rectangle. An empty size means the bounds
        /// must be measured again, which DrawElement and MeasureRestorArea do on demand.
        /// </summary>
        internal Rectangle m_trackerRect = Rectangle.Empty;
        /// <summary>
        /// Both track size limits are scaled with the element's width factor in ScaleElement.
        /// </summary>
        internal int m_minTrackSize;
        internal int m_maxTrackSize;
        internal int m_maximum = 100;
        private Orientation m_bOrientation;
        private int m_value;
        private int m_minimum;
        /// <summary>
        /// Area captured by SaveBackground, in element coordinates. RestoreBackground paints back
        /// exactly this area, so both calls use the same rectangle.
        /// </summary>
        private Rectangle m_restoreArea = Rectangle.Empty;
        /// <summary>
        /// Drag handler for the current press. While it is set, drawing uses the focused state, and
        /// OnMouseUp clears it after passing on the release.
        /// </summary>
        internal IMouseHandler m_mouseHandler;

        /// <summary>
        /// Inits a new horizontal or vertical scroller
        /// </summary>
        public UIBaseScroller() : this(Orientation.Vertical) {   }
        /// <summary>
        /// Inits a new horizontal or vertical scroller
        /// </summary>
        /// <param name="bOrientation">Specifies scroller orientation</param>
		public UIBaseScroller(Orientation bOrientation)
        {
            ElementInternalFlags flags = ElementInternalFlags.TransparentMouse
                | ElementInternalFlags.SaveBackground | ElementInternalFlags.ClipRoundedBounds
                | ElementInternalFlags.CanInvalidateTemplate;
            // The thickness always comes from DefaultSize.Height, whatever the orientation. For
            // example, a default size of 200x8 gives a thickness of 8 on either axis.
            this._Size = this.DefaultSize.Height;
            this.m_bOrientation = bOrientation;
            this.SetFlags(flags, flags);
            // Only the cross-axis size and the docking edge are set: bottom for horizontal, right
            // for vertical.
            ElementLayout layout = ElementLayout.Empty;
            if(this.m_bOrientation == Orientation.Horizontal)
            {
                layout.Height = this._Size;
                layout.VerticalAlignment = VAlignment.Bottom;
            }
            else
            {
                layout.Width = this._Size;
                layout.HorizontalAlignment = HAlignment.Right;
            }
            this.Layout = layout;
        }
        internal override ElementInternalFlags DefaultFlags()
        {
            return 0;
        }

        /// <summary>
        /// The thickness and both track limits scale by the width factor only, even when the
        /// thickness is a height. For example, a factor of 1.5 turns a thickness of 8 into 12.
        /// </summary>
        protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
        {
            this._Size = (int)(this._Size * factor.Width);
            this.m_minTrackSize = (int)(this.m_minTrackSize * factor.Width);
            this.m_maxTrackSize = (int)(this.m_maxTrackSize * factor.Width);
            base.ScaleElement(factor, specified);
        }
        /// <summary>
        /// Moves this scroller into a scroll view as a hidden template element stretched along the
        /// view's bottom or right edge. A non-positive size falls back to the default thickness.
        /// </summary>
        internal void AttachScroller(UIScrollView view, Orientation orientation, int scrollerSize)
        {
            if(scrollerSize <= 0)
                scrollerSize = this.DefaultSize.Height;
            this.Parent = null;
            this.Visible = false;
            this.SetFlags(ElementInternalFlags.Template | ElementInternalFlags.SaveBackground | ElementInternalFlags.CanInvalidateTemplate);
            this._Size = scrollerSize;
            if(orientation == Orientation.Horizontal)
            {
                // Maximum is taken from the view's own maximum scroll position, so scroller values
                // map directly to view scroll offsets.
                this.Maximum = view.CalculateHorizontalMaxScrollPos();
                this.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Bottom, 0, 0, 0, 0, 0, this._Size);
            }
            else
            {
                this.Maximum = view.CalculateVerticalMaxScrollPos();
                this.Layout = new ElementLayout(HAlignment.Right, VAlignment.Stretch, 0, 0, 0, 0, this._Size, 0);
            }
            // Maximum and layout are set before the scroller is attached to the view, and the
            // view's layout is updated last so the scroller is sized inside it.
            this.Orientation = orientation;
            this.SetContainer(null, view);
            this.ScaleIfNotScaled();
            view.UpdateLayout();
        }
        internal int ScrollSize
        {
            get{return this._Size;}
            // Only the cross-axis dimension of Size changes. For example, a horizontal 200x8
            // scroller set to 12 becomes 200x12.
            set{
                if(this._Size!=value)
                {
                    this._Size = value;
                    if(this.m_bOrientation == Orientation.Horizontal)
                        this.Size = new Size(this.Size.Width, this._Size);
                    else 
                        this.Size = new Size(this._Size, this.Size.Height);
                }
            }
        }

        /// <summary>
        /// Scroller orientation
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(Orientation.Horizontal)]
        [XmlAttribute]
        public Orientation Orientation
        {
            get{ return this.m_bOrientation;}
            set{
                // The change triggers a new layout pass and a property event, and that event also
                // clears the cached tracker.
                if(this.m_bOrientation!=value)
                {
                    this.m_bOrientation = value;
                    this.UpdateLayout();
                    this.OnScrollPropertyChanged(ScrollerPropery.Orientation);
                }
            }
        }

        /// <summary>
        /// Scroller position
        /// </summary>
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(0)]
        [XmlAttribute]
        public int Value
        {
            get{return this.m_value;}
            set{
                // Clamps into the range Minimum to Maximum inclusive. For example, with a range of
                // 0 to 100, setting 150 stores 100. Only a real change raises
                // ScrollPositionChanged with ScrollType.None and causes a repaint.
                if(value > this.m_maximum)
                    value = this.m_maximum;
                else if(value < this.m_minimum)
                    value = this.m_minimum;
                if(this.m_value != value)
                {
                    this.m_value = value;
                    this.m_trackerRect = Rectangle.Empty;
                    this.OnScrollPositionChanged(ScrollType.None, this.m_value);
                    this.InvalidateContent();
                }
            }
        }

        /// <summary>
        /// Maximum value of a scroller position
        /// </summary> 
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(100)]
        [XmlAttribute]
        public int Maximum
        {
            get{return this.m_maximum;}
            set{
                // Maximum is never allowed below Minimum. If the current position now lies above
                // the new maximum, it is pulled down through Value, so ScrollPositionChanged fires
                // before the property event.
                if(value < this.m_minimum)
                    value = this.m_minimum;
                if(this.m_maximum!=value)
                {
                    this.m_maximum = value;
                    if(this.m_value > this.m_maximum)
                        this.Value = this.m_maximum;
                    this.OnScrollPropertyChanged(ScrollerPropery.Maximal);
                    this.InvalidateContent();
                }
            }
        }

        /// <summary>
        /// Minimum value of a scroller position
        /// </summary> 
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(0)]
        [XmlAttribute]
        public int Minimum
        {
            get{return this.m_minimum;}
            set{
                // Mirrors Maximum: Minimum is never allowed above Maximum, and a position below
                // the new minimum is raised through Value first.
                if(value > this.m_maximum)
                    value = this.m_maximum;
                if(this.m_minimum!=value)
                {
                    this.m_minimum = value;
                    if(this.m_value < this.m_minimum)
                        this.Value = this.m_minimum;
                    this.OnScrollPropertyChanged(ScrollerPropery.Minimal);
                    this.InvalidateContent();
                }
            }
        }

        /// <summary>
        /// Flips a layout to the other axis: Left becomes Top, Right becomes Bottom, and the
        /// reverse, while Center and Stretch stay as they are; width and height are exchanged. For
        /// example, Right/Stretch with width 8 becomes Stretch/Bottom with height 8.
        /// </summary>
        private ElementLayout Reverse(ElementLayout layout)
        {
            ElementLayout l1 = layout;
            switch(layout.HorizontalAlignment)
            {
                case HAlignment.Left:
                    l1.VerticalAlignment = VAlignment.Top;
                    break;
                case HAlignment.Right:
                    l1.VerticalAlignment = VAlignment.Bottom;
                    break;
                case HAlignment.Center:
                    l1.VerticalAlignment = VAlignment.Center;
                    break;
                case HAlignment.Stretch:
                    l1.VerticalAlignment = VAlignment.Stretch;
                    break;
            }
            switch(layout.VerticalAlignment)
            {
                case VAlignment.Top:
                    l1.HorizontalAlignment = HAlignment.Left;
                    break;
                case VAlignment.Bottom:
                    l1.HorizontalAlignment = HAlignment.Right;
                    break;
                case VAlignment.Center:
                    l1.HorizontalAlignment = HAlignment.Center;
                    break;
                case VAlignment.Stretch:
                    l1.HorizontalAlignment = HAlignment.Stretch;
                    break;
            }
            l1.Size = new Size(layout.Height, layout.Width);
            return l1;
        }
        protected internal override void OnLayoutUpdated()
        {
            base.OnLayoutUpdated ();
            this.m_trackerRect = Rectangle.Empty;
        }
        protected override void OnLayoutChanged(EventArgs e)
        {
            // Reads the thickness back from the layout, so ScrollSize reflects edits made directly
            // to Layout.
            this._Size = this.m_bOrientation == Orientation.Horizontal ? this.m_layout.Height : this.m_layout.Width;
            this.m_trackerRect = Rectangle.Empty;
            base.OnLayoutChanged (e);
        }
        protected override void OnResize(Size newCtrlSize)
        {
            this.m_trackerRect = Rectangle.Empty;
            base.OnResize (newCtrlSize);
        }
        protected override void OnBackgroundChanged(object sender, UIBrushEventArgs e)
        {
            // Clears the tracker so the tracker and the restore area are measured again on the
            // next draw.
            this.m_trackerRect = Rectangle.Empty;
            base.OnBackgroundChanged(sender, e);
        }
        /// <summary>
        /// Returns scroller tracker position and size
        /// </summary>
        protected virtual Rectangle MeasureTracker()
        {
            return this.m_trackerRect;
        }
        /// <summary>
        /// Returns measured scroller tracker restore area
        /// </summary>
		protected virtual Rectangle MeasureRestorArea()
        {
            // A brushed appearance paints the whole element, so the whole element is saved instead
            // of just the tracker.
            if(UIAppearance.HasBrush(this.m_baseAppearance))
            {
                return new Rectangle(0, 0, this.Width, this.Height);
            }
            Point ptLoc = this.ContentRectangle.Location;
            if(this.m_trackerRect.Size.IsEmpty)
                this.m_trackerRect = this.MeasureTracker();
            // Shifts the tracker from content to element coordinates. For example, content at
            // (2,2) and a tracker at (50,0,100,8) give (52,2,100,8).
            return new Rectangle( ptLoc.X + this.m_trackerRect.X, ptLoc.Y + this.m_trackerRect.Y, this.m_trackerRect.Width, this.m_trackerRect.Height);
        }

        internal override void SaveBackground(UIPaintEventArgs e, Point pos)
        {
            this.m_restoreArea = this.MeasureRestorArea();
            Size size = this.m_restoreArea.Size;
            // The bitmap is reallocated only when the area grows in either dimension, so a smaller
            // area reuses it. A zero-sized area leaves no bitmap.
            if(this._SavedBackground==null)
            {
                if(size.Width > 0 && size.Height > 0)
                    this._SavedBackground = new VirtualBitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
            }
            else if(size.Width > this._SavedBackground.Width || size.Height > this._SavedBackground.Height)
            {
                this._SavedBackground.Dispose();
                this._SavedBackground = null;
                if(size.Width > 0 && size.Height > 0)
                    this._SavedBackground = new VirtualBitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
            }
            if(this._SavedBackground!=null)
            {
                Rectangle rect = this.m_restoreArea;
                // Copies the screen pixels under the area, offset by the draw position, into the
                // bitmap's origin.
                rect.Offset(pos.X, pos.Y);
                this._SavedBackground.BlitFrom(e.Graphics, rect, 0, 0);
            }
        }
        internal override bool RestoreBackground(UIPaintEventArgs e, Point pos)
        {
            if(this._SavedBackground!=null)
            {
                Rectangle dest = this.m_restoreArea;
                dest.Offset(pos);
                // Only the part of the saved area inside the clip is painted back.
                Rectangle paintArea = Rectangle.Intersect(dest, e.Clip.Rectangle);
                if(!paintArea.IsEmpty)
                {
                    // The source rectangle is offset by the clip's distance into the saved area.
                    // For example, a destination at x=10 clipped from x=40 reads the bitmap from
                    // x=30.
                    Rectangle src = new Rectangle(paintArea.X - dest.X, paintArea.Y - dest.Y, paintArea.Width, paintArea.Height);
                    GraphicsEx.DrawImageEx(e.Graphics, _SavedBackground, paintArea.X, paintArea.Y, src);
                    return true;
                }        
            }
            // Returns false when nothing was saved or the clip misses the saved area.
            return false;
        }

        internal override void DrawElement(UIPaintEventArgs e, Point pos)
        {
            // A pending layout is processed first, so the tracker is measured against the current
            // content rectangle.
            if(this.LayoutRecalculationNeeded)
                this.ProcessLayoutUpdate();
            if(this.m_trackerRect.Size.IsEmpty)
                this.m_trackerRect = this.MeasureTracker();
            if(this.m_mouseHandler != null)
                this.CreateActualDrawObjects(ElementState.Focused);
            base.DrawElement(e, pos);
        }
        // events
        /// <summary>
        /// Occurs when a scroller position changed. 
        /// </summary>
        [Category("Scroll")]		
        [Description("Occurs when a scroller position changed.")]
        public event UIScrollPositionChangedEventHandler ScrollPositionChanged;
        internal virtual void OnScrollPositionChanged(ScrollType type, int newPos)
        {
            // The event carries the scroller's current orientation together with the scroll type
            // and position.
            if(this.ScrollPositionChanged != null)
                this.ScrollPositionChanged(this, new UIScrollPositionChangedEvent(type, this.m_bOrientation, newPos));
        }

        /// <summary>
        /// Occurs when a scroller property changed.
        /// </summary>
        [Category("Scroll")]		
        [Description("Occurs when a scroller property changed.")]
        public event UIScrollPropertyChangedEventHandler ScrollPropertyChanged;
        protected virtual void OnScrollPropertyChanged(ScrollerPropery propertyName)
        {
            // Every property change clears the tracker before listeners are notified.
            this.m_trackerRect = Rectangle.Empty;
            if(this.ScrollPropertyChanged != null)
                this.ScrollPropertyChanged(this, new UIScrollPropertyChangedEvent(propertyName));
        }
        // mouse handling
        internal virtual bool DoMouseHandle(UIMouseEventArgs e)
        {
            // The base scroller handles no mouse input here.
            return false;
        }

        protected override void OnMouseDown(UIMouseEventArgs e){
            if(this.Enabled)
            {
                // The Start event is raised on every enabled press, even when no drag handler is
                // set.
                this.OnScrollPositionChanged(ScrollType.Start, this.Value);
                if(this.m_mouseHandler != null)
                {
                    if(!UIBrushBase.IsNull(this.FocusedBackground))
                    {
                        this.ResetActualDrawObjects(Renvaren.UIElements.Internals.DrawObjects.Flags.BkgndChanged);
                        this.Invalidate();
                    }
                    // Capture is taken only when a handler exists, so moves and the release reach
                    // this element.
                    this.Capture = true;
                    e.TouchCapture = true;
                    this.m_mouseHandler.ProcessMouseDown(e);
                }
                base.OnMouseDown(e);
            }
        }

        protected internal override void OnMouseMove(UIMouseEventArgs e){
            if(this.Enabled)
            {
                if(this.m_mouseHandler != null)
                    this.m_mouseHandler.ProcessMouseMove(e);
                base.OnMouseMove(e);
            }
        }

        protected internal override void OnMouseUp(UIMouseEventArgs e){
            if(this.Enabled)
            {
                if(this.m_mouseHandler != null)
                {
                    this.m_mouseHandler.ProcessMouseUp(e);
                    // The handler is dropped once it has seen the release, so the next press needs
                    // a new handler.
                    this.m_mouseHandler = null;
                    if(!UIBrushBase.IsNull(this.FocusedBackground))
                    {
                        this.ResetActualDrawObjects(Renvaren.UIElements.Internals.DrawObjects.Flags.BkgndChanged);
                        this.Invalidate();
                    }
                    this.Capture = false;
                    e.TouchCapture = false;
                }
                base.OnMouseUp(e);
                // The End event follows base processing and is raised on every enabled release.
                this.OnScrollPositionChanged(ScrollType.End, this.Value);
            }
        }

        /// <summary>
        /// Stores the position directly, with no clamping, no events and no repaint; only the
        /// tracker cache is cleared.
        /// </summary>
        internal void SetScrollPos(int value)
        {
            this.m_value = value;
            this.m_trackerRect = Rectangle.Empty;
        }
        /// <summary>
        /// Replaces the range and clamps the value into it without raising any events or
        /// repainting.
        /// </summary>
        internal void SetScrollPos(int value, int min, int max)
        {
            this.m_minimum = min;
            this.m_maximum = max;
            if(value < this.m_minimum)
                value = this.m_minimum;
            else if(value > this.m_maximum)
                value = this.m_maximum;
            this.m_value = value;
            this.m_trackerRect = Rectangle.Empty;
        }
        internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
        {
            // The base scroller starts with a null background brush.
            p.m_brush.MakeNULL();
        }
        /// <summary>
        /// Base class for drag handlers. It takes its range and travel once, at construction, so
        /// range or size changes during a drag are not seen.
        /// </summary>
        internal abstract class IMouseHandler
        {
            protected UIBaseScroller m_scroller;
            protected double m_pointsPerPixel;
            protected int m_scrollerRange;
            protected int m_scrollerSize;
            public IMouseHandler(UIBaseScroller scroller, Size trackerSize)
            {
                this.m_scroller = scroller;
                this.m_scrollerRange = scroller.Maximum - scroller.Minimum;
                if(this.m_scroller.Orientation == Orientation.Vertical)
                    this.m_scrollerSize = this.m_scroller.ContentRectangle.Height - trackerSize.Height;
                else
                    this.m_scrollerSize = this.m_scroller.ContentRectangle.Width - trackerSize.Width;
                // With a range of 100 over 200 pixels of travel, each pixel is worth 0.5. When
                // there is no travel, the rate stays 0.
                if(this.m_scrollerSize > 0)
                    this.m_pointsPerPixel = (double)this.m_scrollerRange / (double)this.m_scrollerSize;
            }
            public abstract void ProcessMouseDown(UIMouseEventArgs e);
            public abstract void ProcessMouseMove(UIMouseEventArgs e);
            public abstract void ProcessMouseUp(UIMouseEventArgs e);
            protected int CalculatePosition(int trackerPos)
            {
                // An offset at or before 0 maps to Minimum and one past the travel maps to
                // Maximum. Otherwise the result is Minimum plus the truncated product; for
                // example, offset 51 at 0.5 per pixel gives Minimum + 25.
                if(trackerPos <= 0)
                    return this.m_scroller.Minimum;
                else if(trackerPos > this.m_scrollerSize)
                    return this.m_scroller.Maximum;
                else
                    return this.m_scroller.Minimum + (int)(this.m_pointsPerPixel * trackerPos);
            }
        }
    }
}
