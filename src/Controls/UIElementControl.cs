/*
 * Hosts one root UIControl element tree inside a Windows Forms control and passes painting,
 * sizing, themes, mouse, keyboard, focus and text between the native control and that root
 * element. Painting goes through a shared back buffer looked up by the name "BackBuffer" when one
 * exists. Two static fields record which control last filled that buffer and over what area, so a
 * repaint can be skipped when the area is already covered. Mouse presses go to the captured
 * element or the root, and a shared gesture tracker decides whether a drag becomes a scroll on an
 * ancestor that accepts it. A layout-suspend counter and a paint-lock counter block painting,
 * invalidation and scrolling, and most appearance properties pass straight through to the hosted
 * element.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Renvaren.Drawing;
using Renvaren.UIElements.Controls.Design;
using Renvaren.UIElements.Themes;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements.Controls
{
    [Designer(typeof(UIElementControlDesigner), typeof(IDesigner))]
    [DesignerSerializer(typeof(UIElementControlCodeDomSerializer), typeof(CodeDomSerializer))]
    [Docking(DockingBehavior.Ask)]
    public class UIElementControl : Control, IUISerializable
    {
        /// <summary>
        /// Shared by all instances: the control whose drawing currently fills the shared back
        /// buffer. It is a weak reference, so this field alone does not keep a closed control
        /// alive.
        /// </summary>
        private static WeakReference m_lastBackBufferControl = null;
        /// <summary>
        /// Area of the shared back buffer last drawn for the control held in
        /// m_lastBackBufferControl. HasValidBackBuffer tests requested rectangles against it.
        /// </summary>
        private static Rectangle m_lastBackBufferUpdate = Rectangle.Empty;

        /// <summary>
        /// Root element hosted by this control. Properties and input are passed to it, and several
        /// members use it without a null check.
        /// </summary>
        internal UIControl m_elementCtrl;
        /// <summary>
        /// Drawing, scaling, mouse, key and capture bits. It starts with ScrollDCDisabled set, so
        /// CanScroll reports false until the first paint pass clears that bit through ResetFlags.
        /// </summary>
        private ControlInternalFlags m_privateFlags = ControlInternalFlags.ScrollDCDisabled;

        /// <summary>
        /// Guard for OnResize. It is set while an auto-sized element checks its bounds, so the
        /// nested OnResize raised by correcting Size does not run the auto-size step again.
        /// </summary>
        internal bool bSizeLocked;
        /// <summary>
        /// Nesting count for suspended layout. While it is above zero, OnPaint returns early, and
        /// CanInvalidate and CanScroll report false.
        /// </summary>
        internal int m_bSuspendLayout;

        /// <summary>
        /// The mouse press being tracked. It is created on mouse down when an element is hit,
        /// updated on each move, and cleared on mouse up or when focus is lost. Null means no press
        /// is tracked.
        /// </summary>
        internal UIMouseEventArgs m_mouseEvent;
        /// <summary>
        /// Element hit by the current press. It is replaced when ProcessMouseDown moves the event
        /// to another element.
        /// </summary>
        private UIElement m_mouseDownElement;
        /// <summary>
        /// One-shot timer started on mouse down while a touch scroller is running. Its tick stops
        /// that scroll, but any mouse move or release disposes it before it fires.
        /// </summary>
        private Timer m_mouseTimer;
        /// <summary>
        /// One gesture tracker shared by every instance. It collects press, move and release points
        /// and reports a touch-move direction through HasTouchMove.
        /// </summary>
        internal static TouchScrollGesture MouseGesture = new TouchScrollGesture(20);

        /// <summary>
        /// Event args reused for hover calls while no button is pressed. Null means hover tracking
        /// has not started.
        /// </summary>
        private UIMouseEventArgs m_mouseOverEvent;
        /// <summary>
        /// Element currently under the pointer during hover tracking. It receives the enter, move,
        /// leave, wheel and hover calls.
        /// </summary>
        private UIElement m_mouseOverElement;

        /// <summary>
        /// Element holding mouse capture, kept as a weak reference. MouseTarget falls back to the
        /// root element once this element has been collected.
        /// </summary>
        private WeakReference m_captureElement;
        /// <summary>
        /// Element that receives key input and focus notifications. OnLostFocus keeps it, so
        /// OnGotFocus can give focus back to it.
        /// </summary>
        private UIElement m_focusedElement;
        /// <summary>
        /// True between the native GotFocus and LostFocus. Element GotFocus notifications are
        /// raised only while this is set.
        /// </summary>
        private bool m_focused;
        /// <summary>
        /// The Tab key as a WPARAM value, compared with WM_KEYDOWN messages in NativeWndProc.
        /// </summary>
        private static IntPtr KeyTab = new IntPtr((int)Keys.Tab);

        /// <summary>
        /// Nesting count behind PaintLocked. Any nonzero value stops OnPaint, CanInvalidate and
        /// CanScroll.
        /// </summary>
        private int m_paintLockCounter;
        /// <summary>
        /// Font used when the element has no font of its own. The Font getter fills it from the
        /// current theme on first read.
        /// </summary>
        private Font m_defaultFont;
        private Brush m_foreBrush;

        /// <summary>
        /// Set while Text is copied between this control and the element. A Text read during that
        /// time returns base.Text instead of the element's text, and that read clears the flag.
        /// </summary>
        private bool m_onSetText;
        /// <summary>
        /// When true, OnMouseDown creates no tracked press, so no element gets press, drag or click
        /// handling from that press.
        /// </summary>
        private bool m_touchScrollPostpone;
        /// <summary>
        /// Guard that makes a nested binding-context change, raised while one is already being
        /// handled, do nothing.
        /// </summary>
        private bool m_bBindingContextChanging;

        #region Serialization

        /// <summary>
        /// Applies the theme colours to the base control first. ReadXml then sets dock, bounds and
        /// name, and creates and attaches the hosted element found in the reader.
        /// </summary>
        internal UIElementControl(UIReader reader)
        {
            base.BackColor = UIThemeManager.ThemeStyle.Window;
            base.ForeColor = UIThemeManager.ThemeStyle.Text;
            ReadXml(reader);
        }

        /// <summary>
        /// Raises the layout counter directly, without calling base.SuspendLayout. Attaching the
        /// element and applying its DefaultSize then cannot paint, and the resize from setting Size
        /// does its element work while layout counts as suspended.
        /// </summary>
        public UIElementControl(UIControl ctrl)
        {
            base.BackColor = UIThemeManager.ThemeStyle.Window;
            base.ForeColor = UIThemeManager.ThemeStyle.Text;
            m_bSuspendLayout++;
            UIControl = ctrl;
            Size = ctrl.DefaultSize;
            m_bSuspendLayout--;
        }

        /// <summary>
        /// Clears the element reference before disposing. Dispose(bool) then leaves the element
        /// undisposed, so it stays usable by the caller.
        /// </summary>
        internal void DisposeInternal()
        {
            m_elementCtrl = null;
            Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // Puts the layout counter far above any normal nesting. IsLayoutSuspended and
            // CanInvalidate then block painting and invalidation during teardown and afterwards.
            m_bSuspendLayout = 1000;
            if (disposing)
            {
                UnhookNativeWndProc();
                if (m_mouseTimer != null)
                {
                    m_mouseTimer.Dispose();
                    m_mouseTimer = null;
                }
                if (m_elementCtrl != null)
                {
                    m_elementCtrl.Dispose();
                    m_elementCtrl = null;
                }
                if (m_foreBrush != null)
                {
                    m_foreBrush.Dispose();
                    m_foreBrush = null;
                }

                // if the back buffer is allocated for us we need to release it
                if (m_lastBackBufferControl != null && m_lastBackBufferControl.IsAlive &&
                    m_lastBackBufferControl.Target == this)
                {
                    // Clears only the target. The shared weak reference object stays in place, and
                    // GetBackBufferGraphics reuses it for the next control that draws.
                    m_lastBackBufferControl.Target = null;
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The native hook is installed once the handle exists, and OnHandleDestroyed removes
            // it before the base tears the handle down.
            HookNativeWndProc();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            UnhookNativeWndProc();
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// The setter first removes its TextChanged handler from the previous element, which it
        /// does not dispose. The new element gets rounded-bounds clipping, this control as
        /// container, the current binding context and the control's enabled state. If the control
        /// already has focus, the new element is asked to take element focus.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual UIControl UIControl
        {
            get
            {
                return m_elementCtrl;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.TextChanged -= new EventHandler(OnUIControlTextChanged);
                m_elementCtrl = value;
                if (m_elementCtrl != null)
                {
                    m_elementCtrl.TextChanged += new EventHandler(OnUIControlTextChanged);
                    m_elementCtrl.SetFlags(ElementInternalFlags.ClipRoundedBounds);
                    m_elementCtrl.SetContainer(this, null);
                    m_elementCtrl.OnParentBindingContextChanged(EventArgs.Empty);
                    if (m_elementCtrl.Enabled != Enabled)
                        m_elementCtrl.Enabled = Enabled;
                    if (Focused)
                        SetFocusedElement(m_elementCtrl);
                }
            }
        }

        /// <summary>
        /// Passes through to the element, so it needs an element to be set. Turning it on makes the
        /// control take the element's current size at once.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AutoSize
        {
            get
            {
                return m_elementCtrl.AutoSize;
            }
            set
            {
                m_elementCtrl.AutoSize = value;
                if (value && Size != m_elementCtrl.Size)
                    Size = m_elementCtrl.Size;
            }
        }

        /// <summary>
        /// Reads as empty when there is no element. Setting it needs an element.
        /// </summary>
        [Category("Layout")]
        public Thickness Padding
        {
            get
            {
                if (m_elementCtrl == null) return Thickness.Empty;
                return m_elementCtrl.Padding;
            }
            set
            {
                m_elementCtrl.Padding = value;
            }
        }

        /// <summary>
        /// The designer writes Padding only when it is not empty. ResetPadding sets it back to
        /// empty.
        /// </summary>
        protected virtual bool ShouldSerializePadding()
        {
            return Padding != Thickness.Empty;
        }

        public void ResetPadding()
        {
            Padding = Thickness.Empty;
        }
        #endregion

        #region Paint

        /// <summary>
        /// Erasing is skipped because OnBackBufferPaint draws the whole area through the element.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing.
        }

        /// <summary>
        /// Walks up from the parent and returns the BackColor of the first fully opaque ancestor
        /// (alpha 255). For example, a chain of semi-transparent panels under a form with an opaque
        /// colour yields the form's colour. It returns white when no ancestor qualifies or there is
        /// no parent.
        /// </summary>
        internal Color ParentBackColor
        {
            get
            {
                Control parent;
                // look up the hierarchy
                for (parent = Parent; parent != null; parent = parent.Parent)
                    if (parent.BackColor.A == 255)
                        return parent.BackColor;
                return Color.White;
            }

        }

        /// <summary>
        /// Draws the root element at the origin into the given paint args. Subclasses can override
        /// this to change what fills the control.
        /// </summary>
        protected internal virtual void OnBackBufferPaint(UIPaintEventArgs e)
        {
            // do not check clip so we can handle resizing and other problems
            // we need to draw the background of this control
            m_elementCtrl.DrawElement(e, Point.Empty);
        }

        /// <summary>
        /// True only when this control last filled the shared buffer and the recorded area contains
        /// rect. For example, a recorded (0,0,200,100) contains (10,10,50,50) but not
        /// (150,50,100,100).
        /// </summary>
        internal bool HasValidBackBuffer(Rectangle rect)
        {
            return m_lastBackBufferControl != null && m_lastBackBufferControl.IsAlive &&
                m_lastBackBufferControl.Target == this && m_lastBackBufferUpdate.Contains(rect);
        }

        /// <summary>
        /// Records what the shared buffer will hold after this draw, then returns the buffer's
        /// Graphics for this control.
        /// </summary>
        internal Graphics GetBackBufferGraphics(VirtualBackBuffer backBuffer, Rectangle rect)
        {
            // we are now coming from internal update, so we must have a valid backBuffer.
            if (m_lastBackBufferControl != null && m_lastBackBufferControl.IsAlive &&
                m_lastBackBufferControl.Target == this)
            {
                // When this control already owns the buffer, a rect inside the recorded area
                // leaves the record alone. A rect outside it replaces the record rather than being
                // merged with it, so (0,0,200,100) followed by (150,50,100,100) records only the
                // second rectangle.
                if (!m_lastBackBufferUpdate.Contains(rect))
                    m_lastBackBufferUpdate = rect;
            }
            else
            {
                // update all....
                if (m_lastBackBufferControl == null || !m_lastBackBufferControl.IsAlive)
                    m_lastBackBufferControl = new WeakReference(this, false);
                else
                    m_lastBackBufferControl.Target = this;
                // Taking over from another control: a live weak reference is retargeted and a dead
                // one is replaced. The recorded area starts as just this rect.
                m_lastBackBufferUpdate = rect;
            }
            return backBuffer.GetGraphics(this);
        }

        /// <summary>
        /// Repaints r only when the buffer does not already hold it for this control. The result is
        /// null both when no shared buffer is registered and when the existing contents already
        /// cover r, so callers cannot tell these two cases apart.
        /// </summary>
        internal Graphics UpdateInvalidBackBuffer(Rectangle r)
        {
            VirtualBackBuffer backBuffer = VirtualBackBufferManager.GetBackBuffer("BackBuffer");
            if (backBuffer != null && !HasValidBackBuffer(r))
            {
                return UpdateBackBuffer(backBuffer, ref r, null);
            }
            return null;
        }

        /// <summary>
        /// Repaints r into the shared buffer whether or not it is already valid. The result is null
        /// only when no buffer is registered.
        /// </summary>
        internal Graphics UpdateBackBuffer(Rectangle r)
        {
            VirtualBackBuffer backBuffer = VirtualBackBufferManager.GetBackBuffer("BackBuffer");
            if (backBuffer != null)
            {
                return UpdateBackBuffer(backBuffer, ref r, null);
            }
            return null;
        }

        /// <summary>
        /// Repaints the area one element covers, converted to control coordinates. The returned
        /// Graphics is not used.
        /// </summary>
        internal void UpdateBackBuffer(UIElement element)
        {
            VirtualBackBuffer backBuffer = VirtualBackBufferManager.GetBackBuffer("BackBuffer");
            if (backBuffer != null)
            {
                Rectangle rect = element.ElementToContainer();
                UpdateBackBuffer(backBuffer, ref rect, null);
            }
        }

        /// <summary>
        /// Blends black at the given alpha over r, darkening that area of gx.
        /// </summary>
        internal void ApplyAlpha(Graphics gx, Rectangle r, int alpha)
        {
            GraphicsEx.BlendRectangle(gx, r, ColorEx.FromColor(alpha, Color.Black));
        }

        /// <summary>
        /// Core repaint. It clips clipRect to the client size, marks the control as drawing, takes
        /// buffer graphics for that area and lets the element paint into it. clipRect is passed by
        /// reference so OnPaint copies exactly the area painted last. flushOutput is handed to the
        /// paint args.
        /// </summary>
        internal Graphics UpdateBackBuffer(VirtualBackBuffer backBuffer, ref Rectangle clipRect, Graphics flushOutput)
        {
            UIPaintEventArgs paintEvent;
            Size size = Size;

            // Keeps the area inside the control. For example, (-10,-10,50,50) on a 100x80 control
            // becomes (0,0,40,40).
            clipRect.Intersect(new Rectangle(0, 0, size.Width, size.Height));

            // While IsDrawing is set, CanInvalidate and CanScroll are false, so invalidations
            // raised by the element during painting do not queue further paints.
            SetFlags(ControlInternalFlags.IsDrawing | ControlInternalFlags.ScrollDCDisabled);
            Graphics backBufferGraphics = GetBackBufferGraphics(backBuffer, clipRect);
            paintEvent = UIPaintEventArgs.Create(backBufferGraphics, flushOutput);
            paintEvent.IntersectClip(clipRect);
            OnBackBufferPaint(paintEvent);

            // If painting changed the control's size, for example through auto-size, the first
            // pass was drawn at a stale size. The whole new client area is then painted again and
            // becomes the reported area.
            if (size != Size)
            {
                clipRect = new Rectangle(0, 0, Size.Width, Size.Height);
                paintEvent.Dispose();
                backBufferGraphics = GetBackBufferGraphics(backBuffer, clipRect);
                paintEvent = UIPaintEventArgs.Create(backBufferGraphics, flushOutput);
                paintEvent.IntersectClip(clipRect);
                OnBackBufferPaint(paintEvent);
            }
            paintEvent.Dispose();
            // Clearing ScrollDCDisabled here also removes its initial value set in the field
            // declaration, so CanScroll can become true after the first paint.
            ResetFlags(ControlInternalFlags.IsDrawing | ControlInternalFlags.ScrollDCDisabled);

            return backBufferGraphics;
        }

        /// <summary>
        /// Does nothing while painting is locked or layout is suspended. With no shared buffer, the
        /// element draws straight onto e.Graphics. Otherwise the clip area is repainted into the
        /// buffer and the buffer image is copied to the same position on screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (PaintLocked || IsLayoutSuspended)
                return;

            VirtualBackBuffer backBuffer = VirtualBackBufferManager.GetBackBuffer("BackBuffer");
            if (backBuffer == null)
            {
                UIPaintEventArgs paintEvent = UIPaintEventArgs.Create(e.Graphics, null);
                SetFlags(ControlInternalFlags.IsDrawing | ControlInternalFlags.ScrollDCDisabled);
                OnBackBufferPaint(paintEvent);
                ResetFlags(ControlInternalFlags.IsDrawing | ControlInternalFlags.ScrollDCDisabled);
                paintEvent.Dispose();
            }
            else
            {
                Rectangle clipRect = e.ClipRectangle;
                UpdateBackBuffer(backBuffer, ref clipRect, e.Graphics);
                // clipRect may have been clipped or, after a size change, widened to the full
                // client area. Both the source area and the destination point come from it.
                GraphicsEx.DrawImageEx(e.Graphics, backBuffer.GetImage(this), clipRect.X, clipRect.Y, clipRect);
            }
        }

        #endregion

        #region Theme

        /// <summary>
        /// A null theme is ignored, and nothing happens without an element. The layout counter is
        /// raised while the element applies the theme, so that work causes no repaints, and a
        /// single Invalidate follows.
        /// </summary>
        public void SetTheme(UITheme theme)
        {
            if (theme == null) return;
            if (m_elementCtrl != null)
            {
                m_bSuspendLayout++;
                m_elementCtrl.OnSetTheme(theme);
                m_bSuspendLayout--;
                Invalidate();
            }
        }

        #endregion

        #region Scale

        /// <summary>
        /// Reads and writes the IsScaled bit in m_privateFlags.
        /// </summary>
        internal bool IsScaled
        {
            get
            {
                return (m_privateFlags & ControlInternalFlags.IsScaled) != 0;
            }
            set
            {
                if (value)
                    m_privateFlags |= ControlInternalFlags.IsScaled;
                else
                    m_privateFlags &= ~ControlInternalFlags.IsScaled;
            }
        }

        /// <summary>
        /// Applies the current scale to an element or brush only if this control has already been
        /// scaled and the display is not QVGA, so later additions match the scaled control. It
        /// returns true whenever those two conditions hold, even if obj is neither type and nothing
        /// was scaled. The brush also learns whether the control is in design mode.
        /// </summary>
        internal bool ScaleIfNotScaled(object obj)
        {
            if ((m_privateFlags & ControlInternalFlags.IsScaled) != 0 && !Constants.IsQVGA)
            {
                if (obj is UIElement)
                    ((UIElement)obj).Scale(Constants.ScaleFactor);
                else if (obj is UIBrush)
                    ((UIBrush)obj).Scale(Constants.X_DPIScale, Constants.Y_DPIScale, Site != null && Site.DesignMode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scales once by the global factor. The IsScaled flag stops a second call from scaling
        /// again, and no scaling happens on QVGA.
        /// </summary>
        internal void ScaleControl()
        {
            if ((m_privateFlags & ControlInternalFlags.IsScaled) == 0 && !Constants.IsQVGA)
            {
                ScaleControl(Constants.ScaleFactor, BoundsSpecified.All);
                m_privateFlags |= ControlInternalFlags.IsScaled;
            }
        }

        internal void ScaleControl(SizeF factor)
        {
            ScaleControl(factor, BoundsSpecified.All);
        }

        /// <summary>
        /// The base class scales the control's bounds. The element is scaled under a paint lock,
        /// then invalidated once, for any factor other than 1 in either direction. The IsScaled
        /// flag is set even when there is no element or the factor is 1.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            if (m_elementCtrl != null)
            {
                if (factor.Width != 1 || factor.Height != 1)
                {
                    PaintLocked = true;
                    m_elementCtrl.Scale(factor);
                    PaintLocked = false;
                    m_elementCtrl.Invalidate();
                }
            }
            m_privateFlags |= ControlInternalFlags.IsScaled;
        }

        #endregion

        #region Layout

        /// <summary>
        /// A root element (no parent) reports its own bounds. Any nested element is converted to
        /// control coordinates. ElementContent below does the same for the content area.
        /// </summary>
        public Rectangle ElementBounds(UIElement element)
        {
            if (element.Parent == null)
                return element.Bounds;
            else
                return element.ElementToContainer();
        }

        public Rectangle ElementContent(UIElement element)
        {
            if (element.Parent == null)
                return element.ContentRectangle;
            else
                return element.ContentToContainer();
        }

        /// <summary>
        /// For an auto-sized element, a resize is corrected back to the element's size. For
        /// example, if the element validates at 120x40 and the control was resized to 200x40, Size
        /// is set to 120x40. The nested OnResize skips the auto-size step because of bSizeLocked
        /// and calls OnContainerResized, and the outer call then returns without calling it again.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (m_elementCtrl != null)
            {
                // Despite its name, this holds the size after the resize, and that size is what
                // OnContainerResized receives.
                Size oldSize = Size;
                if (!bSizeLocked && m_elementCtrl.AutoSize)
                {
                    bSizeLocked = true;
                    m_elementCtrl.ValidateBounds();
                    Size newSize = m_elementCtrl.Size;
                    if (oldSize != newSize)
                    {
                        Size = newSize;
                        bSizeLocked = false;
                        return;
                    }
                    bSizeLocked = false;
                }
                m_elementCtrl.OnContainerResized(oldSize);
            }
        }

        /// <summary>
        /// True only when no drawing or NoInvalidation bit is set, layout is not suspended and the
        /// paint lock is zero.
        /// </summary>
        internal bool CanInvalidate
        {
            get
            {
                return (m_privateFlags & (ControlInternalFlags.IsDrawing | ControlInternalFlags.NoInvalidation)) == 0 &&
                    m_bSuspendLayout <= 0 && m_paintLockCounter == 0;
            }
        }

        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsLayoutSuspended
        {
            get
            {
                return m_bSuspendLayout > 0;
            }
        }

        /// <summary>
        /// Only the first level calls base.SuspendLayout, so the base class sees a single
        /// suspension however deep the nesting goes.
        /// </summary>
        public void SuspendElementLayout()
        {
            if (m_bSuspendLayout == 0)
                base.SuspendLayout();
            m_bSuspendLayout++;
        }

        /// <summary>
        /// The counter is never taken below zero. At zero, the base layout resumes, and a parented
        /// control tells the element and re-applies auto-size before invalidating. Calls made when
        /// the counter is already zero repeat those steps each time.
        /// </summary>
        public void ResumeElementLayout(bool performLayout)
        {
            if (m_bSuspendLayout > 0)
                m_bSuspendLayout--;
            if (m_bSuspendLayout == 0)
            {
                base.ResumeLayout(performLayout);
                if (Parent != null)
                {
                    m_elementCtrl.OnLayoutResumed();
                    if (m_elementCtrl.AutoSize && Size != m_elementCtrl.Size)
                        Size = m_elementCtrl.Size;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// These public methods have the same signatures as Control's non-virtual ones and hide
        /// them. A call through a Control-typed reference reaches the base versions and skips the
        /// element counter.
        /// </summary>
        public void SuspendLayout()
        {
            SuspendElementLayout();
        }

        public void ResumeLayout()
        {
            ResumeElementLayout(false);
        }

        public void ResumeLayout(bool performLayout)
        {
            ResumeElementLayout(performLayout);
        }
        #endregion

        #region Mouse

        /// <summary>
        /// Raised with the element involved on drag start, click, key down, key press and key up.
        /// Handlers can re-enter this control, for example by clearing the tracked press.
        /// </summary>
        internal event UITemplateActionEventHandler ElementActionEvent;

        /// <summary>
        /// Clears any earlier press and hover state, records the press point in the shared tracker
        /// and sets TouchMoveTested. If the control is enabled and touch scroll is not postponed,
        /// it builds an event aimed at MouseTarget and hands it to the element it hits. If nothing
        /// is hit, no press is tracked.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            m_mouseOverEvent = null;
            m_mouseEvent = null;
            m_mouseDownElement = null;

            MouseGesture.MouseDown(e.X, e.Y);
            SetFlags(ControlInternalFlags.MouseIsDown);
            SetFlags(ControlInternalFlags.TouchMoveTested);

            if (!m_touchScrollPostpone && Enabled)
            {
                m_mouseEvent = new UIMouseEventArgs(MouseTarget, e);
                m_mouseDownElement = m_mouseEvent.m_element;
                if (m_mouseDownElement == null)
                {
                    m_mouseEvent = null;
                }
                else if (m_mouseEvent != null)
                {
                    // TouchMoveTested is cleared only when the element reports that it handled the
                    // press. Only such presses are later checked for a drag gesture in
                    // OnMouseMove.
                    if (m_mouseEvent.m_element.ProcessMouseDown(m_mouseEvent))
                    {
                        // The tracked press can be cleared during ProcessMouseDown, for example by
                        // OnLostFocus. The element is re-read only while the press is still there,
                        // because ProcessMouseDown may have moved it to another element.
                        if (m_mouseEvent != null)
                            m_mouseDownElement = m_mouseEvent.m_element;
                        ResetFlags(ControlInternalFlags.TouchMoveTested);
                    }
                }
            }
            base.OnMouseDown(e);

            // If a touch scroller is running, a 50 ms timer is started. Unless a move or release
            // cancels it first, OnMouseDownTimer then stops that scroll. With no scroller running,
            // any leftover timer is disposed.
            if (!TouchScrollHelper.NoActiveScrollers)
            {
                // check if there was a scroll in progress, try to stop it here
                if (m_mouseTimer == null)
                    m_mouseTimer = new Timer();
                m_mouseTimer.Tick += new EventHandler(OnMouseDownTimer);
                m_mouseTimer.Interval = 50;
                m_mouseTimer.Enabled = true;
            }
            else
            {
                if (m_mouseTimer != null)
                {
                    m_mouseTimer.Dispose();
                    m_mouseTimer = null;
                }
            }
        }

        /// <summary>
        /// Walks from parent up the element tree and returns the first ITouchGestures element that
        /// accepts the gesture for e. It returns null on reaching a UIBaseForm that implements
        /// ITouchGestures, or on running out of parents.
        /// </summary>
        static internal UIElement FindTouchEnabledElement(UIElement parent, UIMouseEventArgs e, GestureDirection gesture, int step)
        {
            while (parent != null)
            {
                ITouchGestures gestures = parent as ITouchGestures;
                if (gestures != null)
                {
                    if (parent is UIBaseForm)
                        return null;
                    if (gestures.IsTouchGestureEnabled(e, gesture))
                        return parent;
                }
                parent = parent.Parent;
            }
            return null;
        }

        /// <summary>
        /// Any pending scroll-stop timer is cancelled. With a tracked press, the point is recorded
        /// and the args are updated. The first time the tracker sees a direction (unless the
        /// element has touch capture), TouchMoveTested is set so detection runs once per press.
        /// With no press, an enabled control does hover tracking instead.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_mouseTimer != null)
            {
                m_mouseTimer.Dispose();
                m_mouseTimer = null;
            }

            if (m_mouseEvent != null)
            {
                MouseGesture.Add(e.X, e.Y, true);
                m_mouseEvent.Set(e);

                if (!m_mouseEvent.TouchCapture && !HasFlags(ControlInternalFlags.TouchMoveTested))
                {
                    GestureDirection gesture = MouseGesture.HasTouchMove;
                    if (gesture != GestureDirection.None)
                    {
                        UIElement element = null;
                        SetFlags(ControlInternalFlags.TouchMoveTested);

                        if (ElementActionEvent != null)
                        {
                            // A MouseDrag handler can end the press by clearing m_mouseEvent. In
                            // that case the move is not passed on.
                            ElementActionEvent(m_mouseDownElement,
                                new UITemplateActionEventArgs(ElementAction.MouseDrag, m_mouseEvent));
                            if (m_mouseEvent == null)
                                return;
                        }

                        // start up to the root for the BaseScrollView control
                        if ((element = FindTouchEnabledElement(m_mouseDownElement, m_mouseEvent, gesture, 0)) != null)
                        {
                            // The nearest ancestor that accepts the gesture becomes the event
                            // target and is told the gesture started. The click is cancelled, so
                            // releasing after a scroll does not click.
                            if (element != m_mouseDownElement)
                                m_mouseEvent.SetNewActiveElement(element, gesture);

                            ITouchGestures gestures = m_mouseEvent.m_element as ITouchGestures;
                            if (gestures != null)
                                gestures.OnMouseGestureStarted(m_mouseEvent, gesture);

                            m_mouseEvent.ClickCanceled = true;
                        }
                    }
                }
                // The move goes to whatever element the event targets now, which may be the scroll
                // ancestor chosen above.
                m_mouseEvent.m_element.OnMouseMove(m_mouseEvent);
            }
            else if (Enabled)
            {
                OnMouseMoveOver(e);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Hover args with no element mark tracking as started, so OnMouseMoveOver compares hit
            // elements from the first move onwards.
            m_mouseOverEvent = new UIMouseEventArgs(null);
            m_mouseOverElement = null;
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Hit-tests while skipping disabled elements. Moving from A to B calls A.OnMouseLeave,
        /// retargets the args, then calls B.OnMouseEnter and B.OnMouseMove. Moving from A to empty
        /// space only calls A's leave. Staying on the same element only moves.
        /// </summary>
        private void OnMouseMoveOver(MouseEventArgs e)
        {
            UIElement element = m_elementCtrl.GetElementAtPoint(new Point(e.X, e.Y), GetElementAtPointSkip.Disabled);
            // Hover args are missing after a mouse down cleared them. The first element hit then
            // gets fresh args with an enter and a move.
            if (m_mouseOverEvent == null)
            {
                if (element != null)
                {
                    m_mouseOverElement = element;
                    m_mouseOverEvent = new UIMouseEventArgs(m_mouseOverElement);
                    m_mouseOverEvent.Set(m_mouseOverElement, e);
                    m_mouseOverElement.OnMouseEnter(m_mouseOverEvent);
                    m_mouseOverElement.OnMouseMove(m_mouseOverEvent);
                }
            }
            else if (m_mouseOverEvent != null)
            {
                m_mouseOverEvent.Set(m_mouseOverElement, e);
                if (element != m_mouseOverElement)
                {
                    if (m_mouseOverElement != null)
                        m_mouseOverElement.OnMouseLeave(m_mouseOverEvent);

                    m_mouseOverElement = element;

                    m_mouseOverEvent.Set(m_mouseOverElement, e);

                    if (m_mouseOverElement != null)
                    {
                        m_mouseOverElement.OnMouseEnter(m_mouseOverEvent);
                        m_mouseOverElement.OnMouseMove(m_mouseOverEvent);
                    }
                }
                else if (m_mouseOverElement != null)
                {
                    m_mouseOverElement.OnMouseMove(m_mouseOverEvent);
                }
            }
        }

        /// <summary>
        /// Acts only when an element is both hovered and focused. The hovered element processes the
        /// wheel with args aimed at the focused element.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (m_mouseOverElement != null && m_focusedElement != null)
                m_mouseOverElement.ProcessMouseWheel(new UIMouseEventArgs(m_focusedElement, e));
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Like the wheel, hover is passed on only when an element is both hovered and focused. It
        /// reuses the hover args.
        /// </summary>
        protected override void OnMouseHover(EventArgs e)
        {
            if (m_mouseOverElement != null && m_focusedElement != null)
                m_mouseOverElement.ProcessMouseHover(m_mouseOverEvent);

            base.OnMouseHover(e);
        }

        /// <summary>
        /// The hovered element gets its leave, and all hover state is cleared. The next
        /// OnMouseEnter starts tracking again.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (m_mouseOverElement != null)
            {
                m_mouseOverElement.OnMouseLeave(m_mouseOverEvent);
            }
            m_mouseOverEvent = null;
            m_mouseOverElement = null;

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The timer fires once because it is disposed on the first tick. Then, from the pressed
        /// element upwards, the nearest ancestor that is a UIScrollView accepting TouchMove has its
        /// running auto-scroll stopped.
        /// </summary>
        private void OnMouseDownTimer(object sender, EventArgs e)
        {
            if (m_mouseTimer != null)
            {
                m_mouseTimer.Dispose();
                m_mouseTimer = null;
            }
            if (m_mouseEvent != null && m_mouseEvent.m_element != null)
            {
                UIScrollView scroll = FindTouchEnabledElement(m_mouseEvent.m_element, m_mouseEvent,
                    GestureDirection.TouchMove, 0) as UIScrollView;

                if (scroll != null && scroll.m_autoScrolling != null)
                {
                    scroll.m_autoScrolling.StopCurrentScroll();
                }
            }
        }

        /// <summary>
        /// Closes every running scroller on the path from element to the root. It returns false if
        /// any scroller was running and true otherwise, so a tap that stops a scroll does not also
        /// count as a click.
        /// </summary>
        internal bool StopScroll(UIElement element)
        {
            bool allow = true;
            while (element != null)
            {
                UIScrollView scroll = element as UIScrollView;
                if (scroll != null)
                {
                    TouchScrollHelper scroller = scroll.m_autoScrolling;
                    if (scroller != null)
                    {
                        scroller.Close(false);
                        allow = false;
                    }
                }
                element = element.Parent;
            }
            return allow;
        }

        /// <summary>
        /// The press is cleared before any element call, so re-entrant code sees no active press.
        /// Unless the release was cancelled, a focusable element takes focus. A click needs an
        /// uncancelled click, the pointer still inside the element, and the focus checks below. The
        /// element's OnMouseUp follows unless the click disposed it.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            UIElement oldControl = null;
            MouseGesture.IsMouseDown = false;
            if (m_mouseTimer != null)
            {
                m_mouseTimer.Dispose();
                m_mouseTimer = null;
            }

            if (m_mouseEvent != null)
            {
                UIMouseEventArgs mouseEvent = m_mouseEvent;
                MouseGesture.Add(e.X, e.Y, false);
                m_mouseEvent = null;
                mouseEvent.Set(e);
                if (!mouseEvent.UpEventCanceled)
                {
                    UIElement element = oldControl = mouseEvent.m_element;
                    if (element != null)
                    {
                        if (element.IsFocusable)
                        {
                            SetFocusedElement(element);
                        }

                        // calls OnClick. If element is disposed, then do not call OnMouseUp().
                        if (!mouseEvent.ClickCanceled && mouseEvent.MouseInElement(element))
                        {
                            // With no drag direction, the click depends on no scroll having been
                            // running. With a direction the click proceeds, although drag
                            // detection has usually cancelled it already.
                            bool performClick = MouseGesture.HasTouchMove == GestureDirection.None ? StopScroll(element) : true;
                            if (performClick)
                            {
                                performClick = false;
                                // A focusable element clicks only if it really became focused,
                                // since SetFocusedElement can refuse. Any other element clicks
                                // only if the focused element is not a UIControl or its
                                // DoValidation passes.
                                if (element.IsFocusable)
                                {
                                    if (m_focusedElement == element) performClick = true;
                                }
                                else if (!(m_focusedElement is UIControl) || ((UIControl)m_focusedElement).DoValidation())
                                {
                                    performClick = true;
                                }

                                if (performClick)
                                {
                                    element.OnClick(mouseEvent);
                                    if (ElementActionEvent != null)
                                        ElementActionEvent(element, new UITemplateActionEventArgs(ElementAction.Click, mouseEvent));
                                }
                            }
                        }
                        if (!element.IsDisposed)
                            element.OnMouseUp(mouseEvent);
                    }
                }
            }
            base.OnMouseUp(e);
            ResetFlags(ControlInternalFlags.MouseIsDown);
        }

        /// <summary>
        /// Does nothing if element already holds capture. HasCapture records whether native capture
        /// was held before this call, and the tracked press is retargeted. Native capture is taken
        /// only when it was not already held, so ReleaseCapture gives up only capture that this
        /// method took.
        /// </summary>
        internal void SetCapture(UIElement element)
        {
            UIElement prev = MouseCapture;
            if (element != prev)
            {
                m_captureElement = new WeakReference(element);
                if (Capture)
                    SetFlags(ControlInternalFlags.HasCapture);
                else
                    ResetFlags(ControlInternalFlags.HasCapture);

                if (m_mouseEvent != null)
                    m_mouseEvent.Set(MouseTarget, false);

                if (!HasFlags(ControlInternalFlags.HasCapture))
                    Capture = true;

            }
        }

        /// <summary>
        /// Only the element holding capture can release it. Native capture is released only when
        /// HasCapture shows it was taken by SetCapture.
        /// </summary>
        internal void ReleaseCapture(UIElement element)
        {
            UIElement prev = MouseCapture;
            if (element == prev)
            {
                m_captureElement = null;

                if (!HasFlags(ControlInternalFlags.HasCapture))
                    Capture = false;
            }
        }

        /// <summary>
        /// False if this control or any ancestor control is hidden.
        /// </summary>
        private bool ContainerIsVisible
        {
            get
            {
                for (Control c = this; c != null; c = c.Parent)
                    if (!c.Visible)
                        return false;
                return true;
            }
        }

        /// <summary>
        /// Stricter than CanInvalidate. It tests ScrollDCDisabled instead of NoInvalidation, treats
        /// any nonzero layout counter as blocking (even a negative one), and needs the whole
        /// control chain to be visible.
        /// </summary>
        internal bool CanScroll
        {
            get
            {
                // don't invalidate if we doing our own drawing
                if ((m_privateFlags & (ControlInternalFlags.IsDrawing | ControlInternalFlags.ScrollDCDisabled)) != 0)
                    return false;
                if (m_paintLockCounter != 0 || m_bSuspendLayout != 0 || !ContainerIsVisible)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Returns the capture element while it is alive, without checking native capture, and
        /// otherwise the root element.
        /// </summary>
        internal UIElement MouseTarget
        {
            get
            {
                if (m_captureElement == null || !m_captureElement.IsAlive)
                    return m_elementCtrl;
                return (UIElement)m_captureElement.Target;
            }
        }

        /// <summary>
        /// Returns the capture element only while it is alive and the control still holds native
        /// capture. Otherwise the stored reference is dropped, so losing native capture ends
        /// element capture on the next read.
        /// </summary>
        internal UIElement MouseCapture
        {
            get
            {
                if (m_captureElement != null)
                {
                    if (m_captureElement.IsAlive && Capture)
                        return (UIElement)m_captureElement.Target;
                    m_captureElement = null;
                }
                return null;
            }
        }
        #endregion

        #region Key

        /// <summary>
        /// The base runs first, so KeyDown subscribers can set Handled and keep the key from the
        /// element. The KeyDown bit stays set until OnKeyUp.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            SetFlags(ControlInternalFlags.KeyDown);

            base.OnKeyDown(e);
            if (!e.Handled)
            {
                if (m_focusedElement != null)
                {
                    m_focusedElement.ProcessKeyDown(e);
                    if (ElementActionEvent != null)
                        ElementActionEvent(m_focusedElement, new UITemplateActionEventArgs(ElementAction.KeyDown, e));
                }
            }
        }

        /// <summary>
        /// Same order as OnKeyDown: subscribers of the control event see the character first and
        /// can stop it reaching the focused element.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!e.Handled)
            {
                if (m_focusedElement != null)
                {
                    m_focusedElement.ProcessKeyPress(e);
                    if (ElementActionEvent != null)
                        ElementActionEvent(m_focusedElement, new UITemplateActionEventArgs(ElementAction.KeyPress, e));
                }
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (!e.Handled)
            {
                if (m_focusedElement != null)
                {
                    m_focusedElement.ProcessKeyUp(e);
                    if (ElementActionEvent != null)
                        ElementActionEvent(m_focusedElement, new UITemplateActionEventArgs(ElementAction.KeyUp, e));
                }
            }
            // Cleared whether or not the key was handled, which ends the KeyDown state begun in
            // OnKeyDown.
            ResetFlags(ControlInternalFlags.KeyDown);
        }
        #endregion

        #region Focus

        /// <summary>
        /// Keeps the element's enabled state in step with the control's.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            if (m_elementCtrl != null)
                m_elementCtrl.Enabled = Enabled;
        }

        /// <summary>
        /// First tries to give focus back to the remembered element if it does not cancel
        /// GettingFocus and is enabled and visible. Otherwise that element is forgotten. A UIPanel
        /// root then selects its first tab stop, and any other focusable root is focused directly.
        /// base.OnGotFocus runs on both paths.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            m_focused = true;
            if (m_focusedElement != null)
            {
                CancelEventArgs evArgs = new CancelEventArgs();
                m_focusedElement.OnGettingFocus(evArgs);
                if (!evArgs.Cancel && m_focusedElement.IsEnabledVisible)
                {
                    m_focusedElement.OnGotFocus();
                    if (this.GotElementFocus != null)
                    {
                        this.GotElementFocus(m_focusedElement, EventArgs.Empty);
                    }
                    base.OnGotFocus(e);
                    return;
                }
                m_focusedElement = null;
            }
            if (m_elementCtrl != null)
            {
                if (m_elementCtrl is UIPanel)
                    m_elementCtrl.SelectNextControl(null, true, true, true, false, false);
                else if (m_elementCtrl.IsFocusable)
                    m_elementCtrl.Focus();

            }
            base.OnGotFocus(e);
        }

        /// <summary>
        /// A press in progress is ended by sending the element a mouse up without a click.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            if (m_mouseEvent != null)
            {
                m_mouseEvent.m_element.OnMouseUp(m_mouseEvent);
                ResetFlags(ControlInternalFlags.MouseIsDown);
                m_mouseEvent = null;
                MouseGesture.IsMouseDown = false;
            }

            // Clearing through SetFocusedElement raises the element's lost-focus notifications,
            // and restoring the field lets OnGotFocus revive the element later. m_focused is
            // cleared only afterwards: SetFocusedElement(null) with m_focused still true returns
            // without calling Focus(), which would otherwise give focus back to the control.
            UIElement prevFocused = m_focusedElement;
            SetFocusedElement(null);
            m_focusedElement = prevFocused;
            m_focused = false;
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Null while the control itself lacks focus, even though the element is still remembered.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UIElement FocusedElement
        {
            get
            {
                if (!m_focused)
                    return null;
                return m_focusedElement;
            }
        }

        /// <summary>
        /// Acts only for an element other than the root, and only when the root is a UIPanel, which
        /// does the scrolling.
        /// </summary>
        public virtual void EnsureVisible(UIElement element)
        {
            if (element != null)
            {
                if (m_elementCtrl != null && m_elementCtrl != element)
                {
                    if (m_elementCtrl is UIPanel)
                        ((UIPanel)m_elementCtrl).EnsureVisible(element);
                }
            }
        }

        public virtual void EnsureVisibleFocusedElement()
        {
            EnsureVisible(m_focusedElement);
        }

        internal void ElementAdded(UIElement e)
        {
        }

        /// <summary>
        /// Acts when the removed element or any of its descendants has focus. With a disposed
        /// parent, focus is dropped without notifications. Otherwise focus moves to the next tab
        /// stop in the parent, forced and without wrapping, and if none exists it is cleared with
        /// notifications.
        /// </summary>
        internal void ElementRemoved(UIPanel parent, UIElement e)
        {
            if (parent != null && IsChildFocused(e))
            {
                if (parent.IsDisposed)
                {
                    m_focusedElement = null;
                }

                else
                {
                    if (!parent.SelectNextControl(null, /*forward*/ true, /*tabStop*/ true, /*nested*/ true, /*wrap*/ false, /*force*/ true))
                    {
                        SetFocusedElement(null);
                    }

                }
            }
        }

        /// <summary>
        /// Searches e and, for panels, all nested children recursively for the focused element.
        /// </summary>
        private bool IsChildFocused(UIElement e)
        {
            if (m_focusedElement == e)
                return true;

            UIPanel panel = e as UIPanel;
            if (panel != null)
            {
                foreach (UIElement child in panel.Children)
                    if (IsChildFocused(child))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Clears focus only when element is the one holding it.
        /// </summary>
        internal void ResetFocus(UIElement element)
        {
            if (m_focusedElement == element)
            {
                SetFocusedElement(null);
            }
        }

        /// <summary>
        /// Both events pass the element as sender, not this control.
        /// </summary>
        public event EventHandler GotElementFocus;
        public event EventHandler LostElementFocus;

        /// <summary>
        /// Returns false in design mode. If element is already focused, it returns true when the
        /// control has focus or Focus() succeeds. Disabled, hidden, non-focusable or cancelling
        /// elements are refused. After the swap, the previous element gets its lost-focus calls. If
        /// the control has focus, the new element gets GotFocus and true is returned; clearing to
        /// null returns false.
        /// </summary>
        internal bool SetFocusedElement(UIElement element)
        {
            if (this.Site != null && this.Site.DesignMode)
                return false;
            if (m_focusedElement == element)
                return m_focused || this.Focus();

            if (element != null && (!element.IsEnabledVisible || !element.IsFocusable))
                return false;

            if (element != null)
            {
                CancelEventArgs evArgs = new CancelEventArgs();
                element.OnGettingFocus(evArgs);
                if (evArgs.Cancel)
                    return false;
            }

            UIElement prevFocus = m_focusedElement;
            m_focusedElement = element;

            if (prevFocus != null)
            {
                prevFocus.OnLostFocus();
                if (this.LostElementFocus != null)
                {
                    this.LostElementFocus(prevFocus, EventArgs.Empty);
                }
            }

            if (m_focused)
            {
                if (m_focusedElement != null)
                {
                    m_focusedElement.OnGotFocus();
                    if (this.GotElementFocus != null)
                    {
                        this.GotElementFocus(m_focusedElement, EventArgs.Empty);
                    }
                    return true;
                }
                return false;
            }
            else
                return this.Focus();
        }
        #endregion

        #region Native Window Proc
        // native window messages
        private void HookNativeWndProc()
        {
        }

        private void UnhookNativeWndProc()
        {
        }
        /// <summary>
        /// NativeWndProc returns -1 for messages it leaves alone, and the base handles those. Any
        /// other value means handled: the result is set to zero and the base is skipped. Only a Tab
        /// key-down moved by a successful SelectNextControl is handled this way.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (NativeWndProc(m.HWnd, ((Internals.NativeMethods.WM)m.Msg), m.WParam, m.LParam) == (IntPtr)(-1))
            {
                base.WndProc(ref m);
            }
            else
            {
                m.Result = IntPtr.Zero;
            }
        }

        /// <summary>
        /// On WM_SETFOCUS with a UIPanel root, a pending key picks the first or last tab stop. Up
        /// or Left goes backward, Down or Right goes forward, and Tab goes forward unless Shift is
        /// down. Keys above F12 up to F24 cause a key-state check among the arrows and Tab.
        /// </summary>
        private IntPtr NativeWndProc(IntPtr hWnd, NativeMethods.WM msg, IntPtr wParam, IntPtr lParam)
        {
            // we process the WM_SETFOCUS for the panel container here
            if (msg == NativeMethods.WM.WM_SETFOCUS)
            {
                if (m_elementCtrl is UIPanel)
                {
                    bool? moveForward = null;
                    Keys key = NativeMethods.PeekKeyMsg(hWnd);
                    if (key > Keys.F12 && key <= Keys.F24)
                        key = NativeMethods.CheckKeyState(new Keys[] {
							Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Tab });
                    switch (key)
                    {
                        case Keys.Up:
                        case Keys.Left:
                            moveForward = false;
                            break;
                        case Keys.Down:
                        case Keys.Right:
                            moveForward = true;
                            break;
                        case Keys.Tab:
                            moveForward = !NativeMethods.ShiftState;
                            break;
                    }
                    if (moveForward.HasValue)
                    {
                        // The field is set directly without notifications. The message is still
                        // passed to the base, whose OnGotFocus then runs GettingFocus and GotFocus
                        // on this element.
                        m_focusedElement = ((UIPanel)m_elementCtrl).Children.GetNextByTabIndex(null, moveForward.Value, true, true);
                    }
                }
            }
            else if (msg == NativeMethods.WM.WM_KEYDOWN && wParam == KeyTab)
            {
                // Tab moves within the focused element's parent with wrapping. Success consumes
                // the message, so WinForms does not move focus to another control.
                if (m_focusedElement != null && m_focusedElement.Parent != null)
                {
                    if (m_focusedElement.Parent.SelectNextControl(m_focusedElement, !NativeMethods.ShiftState, true, true, true, false))
                        return IntPtr.Zero;
                }
                else if (Focused && m_elementCtrl != null)
                    m_elementCtrl.SelectNextControl(null, !NativeMethods.ShiftState, true, true, false, true);
            }
            // Every other message, including a Tab selected from the root, is left to the base
            // handler.
            return (IntPtr)(-1);
        }
        #endregion

        #region Properties

        /// <summary>
        /// A counter, not a plain flag. Setting true increments it and false decrements it, so
        /// calls must pair. An unmatched false makes the count negative, which still reads as
        /// locked.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool PaintLocked
        {
            get
            {
                return m_paintLockCounter != 0;
            }
            set
            {
                if (value)
                    m_paintLockCounter++;
                else
                    m_paintLockCounter--;
            }
        }

        /// <summary>
        /// Returns the element's live brush, or null without an element. The designer writes it
        /// only when it is non-empty, and reset is passed to the element. The focused, disabled and
        /// text properties below follow the same pattern.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UIBrush NormalBackground
        {
            get
            {
                if (m_elementCtrl == null) return null;
                else return m_elementCtrl.NormalBackground;
            }
        }

        protected virtual bool ShouldSerializeNormalBackground()
        {
            return NormalBackground != null && !NormalBackground.IsEmpty;
        }

        public virtual void ResetNormalBackground()
        {
            if (m_elementCtrl != null)
                m_elementCtrl.ResetNormalBackground();
        }

        /// <summary>
        /// Content serialization makes the designer write the brush's own properties in place
        /// rather than assign a new brush.
        /// </summary>
        [Category("Appearance - Focused/Disabled/Pressed"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIBrush DisabledBackground
        {
            get
            {
                if (m_elementCtrl == null) return null;
                else return m_elementCtrl.DisabledBackground;
            }
        }

        protected virtual bool ShouldSerializeDisabledBackground()
        {
            return DisabledBackground != null && !DisabledBackground.IsEmpty;
        }

        public virtual void ResetDisabledBackground()
        {
            if (m_elementCtrl != null)
                m_elementCtrl.ResetDisabledBackground();
        }

        [Category("Appearance - Focused/Disabled/Pressed"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIBrush FocusedBackground
        {
            get
            {
                if (m_elementCtrl == null) return null;
                else return m_elementCtrl.FocusedBackground;
            }
        }

        protected virtual bool ShouldSerializeFocusedBackground()
        {
            return FocusedBackground != null && !FocusedBackground.IsEmpty;
        }

        public virtual void ResetFocusedBackground()
        {
            if (m_elementCtrl != null)
                m_elementCtrl.ResetFocusedBackground();
        }

        [Category("Appearance - Focused/Disabled/Pressed"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIText DisabledText
        {
            get
            {
                if (m_elementCtrl == null) return null;
                else return m_elementCtrl.DisabledText;
            }
        }

        protected virtual bool ShouldSerializeDisabledText()
        {
            return DisabledText != null && !DisabledText.IsEmpty;
        }

        public virtual void ResetDisabledText()
        {
            if (m_elementCtrl != null)
                m_elementCtrl.ResetDisabledText();
        }

        [Category("Appearance - Focused/Disabled/Pressed"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIText FocusedText
        {
            get
            {
                if (m_elementCtrl == null) return null;
                else return m_elementCtrl.FocusedText;
            }
        }

        protected virtual bool ShouldSerializeFocusedText()
        {
            return FocusedText != null && !FocusedText.IsEmpty;
        }

        public virtual void ResetFocusedText()
        {
            if (m_elementCtrl != null)
                m_elementCtrl.ResetFocusedText();
        }

        /// <summary>
        /// Without an element, reads give the theme window colour and writes are ignored. The
        /// constructors set base.BackColor directly, so they bypass this override.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                if (m_elementCtrl == null) return UIThemeManager.ThemeStyle.Window;
                else return m_elementCtrl.BackColor;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.BackColor = value;
            }
        }

        /// <summary>
        /// Writes need an element. Reset assigns null, and the designer writes the gradient only
        /// when CanDraw reports true.
        /// </summary>
        [Category("Appearance")]
        public GradientColor BackgroundGradient
        {
            get
            {
                if (m_elementCtrl == null) return null;
                else return m_elementCtrl.BackgroundGradient;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.BackgroundGradient = value;
            }
        }

        protected virtual bool ShouldSerializeBackgroundGradient()
        {
            return BackgroundGradient != null && BackgroundGradient.CanDraw;
        }

        public virtual void ResetBackgroundGradient()
        {
            BackgroundGradient = null;
        }

        /// <summary>
        /// Passes through to the element. Without one, reads give null and writes are dropped.
        /// </summary>
        [Category("Appearance")]
        public override Image BackgroundImage
        {
            get
            {
                if (m_elementCtrl == null) return null;
                else return m_elementCtrl.BackgroundImage;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.BackgroundImage = value;
            }
        }

        protected virtual bool ShouldSerializeBackgroundImage()
        {
            return BackgroundImage != null;
        }

        public virtual void ResetBackgroundImage()
        {
            BackgroundImage = null;
        }
        
        /// <summary>
        /// Tile is the default both without an element and for designer serialization.
        /// </summary>
        [Category("Appearance")]
        public ImageLayout BackgroundImageLayout
        {
            get
            {
                if (m_elementCtrl == null) return ImageLayout.Tile;
                else return m_elementCtrl.BackgroundImageLayout;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.BackgroundImageLayout = value;
            }
        }

        protected virtual bool ShouldSerializeBackgroundImageLayout()
        {
            return BackgroundImageLayout != ImageLayout.Tile;
        }

        public virtual void ResetBackgroundImageLayout()
        {
            BackgroundImageLayout = ImageLayout.Tile;
        }

        /// <summary>
        /// Reads give Empty without an element, and the designer writes the value only when it is
        /// not empty.
        /// </summary>
        [Category("Appearance")]
        public ImageBrushProperties BackgroundImageProperties
        {
            get
            {
                if (m_elementCtrl == null) return ImageBrushProperties.Empty;
                else return m_elementCtrl.BackgroundImageProperties;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.BackgroundImageProperties = value;
            }
        }

        protected virtual bool ShouldSerializeBackgroundImageProperties()
        {
            return !BackgroundImageProperties.IsEmpty;
        }

        public virtual void ResetBackgroundImageProperties()
        {
            BackgroundImageProperties = ImageBrushProperties.Empty;
        }

        /// <summary>
        /// Reads give 1 without an element, and writes need one.
        /// </summary>
        [Category("Appearance")]
        public int BorderThickness
        {
            get
            {
                if (m_elementCtrl == null) return 1;
                else return m_elementCtrl.BorderThickness;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.BorderThickness = value;
            }
        }

        /// <summary>
        /// Transparent is reported when there is no element.
        /// </summary>
        [Category("Appearance")]
        public Color BorderColor
        {
            get
            {
                if (m_elementCtrl == null) return Color.Transparent;
                else return m_elementCtrl.BorderColor;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.BorderColor = value;
            }
        }

        [Category("Appearance")]
        public int RoundedCornerRadius
        {
            get
            {
                if (m_elementCtrl == null) return 0;
                else return m_elementCtrl.RoundedCornerRadius;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.RoundedCornerRadius = value;
            }
        }

        /// <summary>
        /// All is the default both without an element and for serialization.
        /// </summary>
        [Category("Appearance")]
        public RoundedCornerStyles RoundedCornerStyles
        {
            get
            {
                if (m_elementCtrl == null) return RoundedCornerStyles.All;
                else return m_elementCtrl.RoundedCornerStyles;
            }
            set
            {
                if (m_elementCtrl != null)
                    m_elementCtrl.RoundedCornerStyles = value;
            }
        }

        protected virtual bool ShouldSerializeRoundedCornerStyles()
        {
            return RoundedCornerStyles != RoundedCornerStyles.All;
        }

        public virtual void ResetRoundedCornerStyles()
        {
            RoundedCornerStyles = RoundedCornerStyles.All;
        }

        /// <summary>
        /// The getter uses the base colour unless the element has its own. The setter compares
        /// against that effective colour and updates the base. It discards the cached brush so
        /// ForeBrush rebuilds it, and passes the value to the element when there is one.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                if (m_elementCtrl == null || !m_elementCtrl.HasOwnForeColor)
                    return base.ForeColor;
                else
                    return m_elementCtrl.ForeColor;
            }
            set
            {
                if (ForeColor != value)
                {
                    base.ForeColor = value;
                    if (m_foreBrush != null)
                    {
                        m_foreBrush.Dispose();
                        m_foreBrush = null;
                    }
                    if (m_elementCtrl != null)
                        m_elementCtrl.ForeColor = value;
                    else
                        base.ForeColor = value;
                }
            }
        }

        [Category("Appearance")]
        public Alignment TextAlignment
        {
            get
            {
                if (m_elementCtrl == null) return Alignment.MiddleLeft;
                else return m_elementCtrl.TextAlignment;
            }
            set
            {
                if (TextAlignment != value && m_elementCtrl != null)
                    m_elementCtrl.TextAlignment = value;
            }
        }

        /// <summary>
        /// The getter uses the element's font only when it has its own; otherwise it uses the
        /// cached theme font. The setter compares with UIControl.EqualFonts and changes the font
        /// under a paint lock, followed by a single Invalidate.
        /// </summary>
        public override Font Font
        {
            get
            {
                if (m_elementCtrl == null || !m_elementCtrl.HasOwnFont)
                {
                    if (m_defaultFont == null)
                        m_defaultFont = UIThemeManager.CurrentTheme.DefaultFonts.Control;
                    return m_defaultFont;
                }
                else
                    return m_elementCtrl.Font;
            }
            set
            {
                if (!UIControl.EqualFonts(Font, value))
                {
                    PaintLocked = true;
                    if (m_elementCtrl != null)
                        m_elementCtrl.Font = value;
                    else
                        m_defaultFont = value;
                    PaintLocked = false;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Built on first use from the effective ForeColor. It is null when that colour is
        /// transparent or empty, and it is cached until ForeColor changes.
        /// </summary>
        internal Brush ForeBrush
        {
            get
            {
                if (m_foreBrush == null)
                {
                    Color foreColor = ForeColor;
                    if (foreColor != Color.Transparent && !foreColor.IsEmpty)
                        m_foreBrush = new SolidBrush(foreColor);
                }
                return m_foreBrush;
            }
        }

        /// <summary>
        /// Hidden from designer serialization. When there is an element, the getter returns the
        /// element's text, except for one read while m_onSetText is set, which returns base.Text
        /// and clears the flag.
        /// </summary>
        [Browsable(false),
        Localizable(true),
        Category("Appearance"),
        Bindable(true),
        Editor(typeof(MultilineStringEditor), typeof(UITypeEditor)),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        DefaultValue("")]
        public override string Text
        {
            get
            {
                string text = (m_onSetText == false && m_elementCtrl != null) ? m_elementCtrl.Text : base.Text;
                m_onSetText = false;
                return text;
            }
            set
            {
                // The element's TextChanged runs OnUIControlTextChanged while base.Text is being
                // set, so the flag makes any Text read during that time use the base value.
                m_onSetText = true;
                if (m_elementCtrl != null)
                    m_elementCtrl.Text = value;
                base.Text = value;
                m_onSetText = false;
            }
        }

        /// <summary>
        /// Copies the element's text into base.Text, keeping the native text and the control's
        /// TextChanged in step. The flag makes any nested Text read use the base value.
        /// </summary>
        internal void OnUIControlTextChanged(object sender, EventArgs e)
        {
            m_onSetText = true;
            if (m_elementCtrl != null)
                base.Text = m_elementCtrl.Text;
            m_onSetText = false;
        }
        #endregion

        #region TouchScroll

        /// <summary>
        /// Read by OnMouseDown. While true, presses are not tracked.
        /// </summary>
        [Category("Scrollbars")]
        [Description("Enable/Disable touch scroll.")]
        public bool TouchScrollPostpone
        {
            get { return m_touchScrollPostpone; }
            set { m_touchScrollPostpone = value; }
        }
        #endregion
        #region Serialization
        /// <summary>
        /// The name argument is replaced by the control's Name. A type name in the library
        /// namespace loses its first 20 characters, the length of "Renvaren.UIElements.".
        /// </summary>
        public void WriteXml(UIWriter writer, string name)
        {
            // Nothing is written without an element. Otherwise position, size and dock become
            // attributes, and the element is nested as an "Element" child. For example, a control
            // at (10,20), 100x50, docked Top writes X="10" Y="20" Width="100" Height="50"
            // Dock="Top".
            if (m_elementCtrl == null)
                return;
            string ctrlName = this.GetType().ToString();
            name = Name;
            writer.WriteStartElement("ElementControl");
            if (ctrlName.StartsWith("Renvaren.UIElements."))
            {
                ctrlName = ctrlName.Substring(20);
            }
            writer.WriteAttributeString("Type", ctrlName);
            if (!string.IsNullOrEmpty(name))
                writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("X", Location.X.ToString());
            writer.WriteAttributeString("Y", Location.Y.ToString());
            writer.WriteAttributeString("Width", Size.Width.ToString());
            writer.WriteAttributeString("Height", Size.Height.ToString());
            writer.WriteAttributeString("Dock", Dock.ToString());

            m_elementCtrl.WriteXml(writer, "Element");

            writer.WriteEndElement();
        }

        /// <summary>
        /// Layout is suspended while reading and resumed both on success and on failure, where the
        /// exception is rethrown. Attributes are read first, with Dock defaulting to None. Children
        /// are then read up to the closing tag, and each "Element" child creates an object from its
        /// Type; only a UIControl result is attached and reads its own content.
        /// </summary>
        public void ReadXml(UIReader reader)
        {
            try
            {
                SuspendElementLayout();
                Rectangle bounds = Rectangle.Empty;

                DockStyle ds = (DockStyle)reader.AttributeToEnum(typeof(DockStyle), "Dock", DockStyle.None);
                bounds.X = reader.AttributeToInt("X");
                bounds.Y = reader.AttributeToInt("Y");
                bounds.Width = reader.AttributeToInt("Width");
                bounds.Height = reader.AttributeToInt("Height");

                Name = reader["Name"];
                if (!reader.IsEmptyElement)
                {
                    while (reader.Read() && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                    {
                        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Element")
                        {
                            if (reader.CreateObject(reader["Type"]) is UIControl ctrl)
                            {
                                UIControl = ctrl;
                                UIControl.ReadXml(reader);
                            }
                        }
                    }
                }

                // Dock, position and size are applied after the element is attached, so the stored
                // bounds are what remain in effect.
                Dock = ds;
                Location = bounds.Location;
                Size = bounds.Size;
                ResumeElementLayout(false);
            }
            catch (Exception e)
            {
                ResumeElementLayout(false);
                throw e;
            }
        }
        #endregion
        #region Flags
        /// <summary>
        /// True only when every bit in flag is set. With just IsDrawing set, HasFlags(IsDrawing |
        /// ScrollDCDisabled) is false.
        /// </summary>
        internal bool HasFlags(ControlInternalFlags flag)
        {
            return (m_privateFlags & flag) == flag;
        }

        /// <summary>
        /// Returns true if any requested bit was missing and is now set. Combining bits that are
        /// already fully set returns false.
        /// </summary>
        internal bool SetFlags(ControlInternalFlags flag)
        {
            if ((m_privateFlags & flag) != flag)
            {
                m_privateFlags |= flag;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if any requested bit was set and is now cleared, so a partial match also
        /// counts.
        /// </summary>
        internal bool ResetFlags(ControlInternalFlags flag)
        {
            if ((m_privateFlags & flag) != 0)
            {
                m_privateFlags &= ~flag;
                return true;
            }
            return false;
        }
        #endregion
        /// <summary>
        /// The element learns of the new context before the base raises the event.
        /// </summary>
        protected override void OnBindingContextChanged(EventArgs e)
        {
            if (!m_bBindingContextChanging)
            {
                m_bBindingContextChanging = true;
                BindingContext bc = BindingContext;
                
                if(m_elementCtrl!=null)m_elementCtrl.OnParentBindingContextChanged(EventArgs.Empty);

                base.OnBindingContextChanged(e);
                m_bBindingContextChanging = false;
            }

        }

        /// <summary>
        /// Marks the bare arrow keys as input keys so they reach OnKeyDown and the focused element
        /// instead of being used for dialog navigation. This check does not cover arrows combined
        /// with modifiers.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return base.IsInputKey(keyData) || keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right;
        }
    }

}
