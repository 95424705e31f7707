/*
 * A button that raises SpinChanged repeatedly while the mouse is held down. A press raises one
 * event at once and arms a timer that first fires after RepeatDelay and then every RepeatRate.
 * Every RepeatIncreaseRate ticks, the step value carried in the event grows by one. Depending on
 * AdornmentType, it paints its text, a centered triangle, or a plus or minus sign. A triangle
 * comes from a RoundCornerCache entry whose index the button holds, releasing it when size, type
 * or color changes and on disposal.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements
{
    public class UISpinButton : UIButton
    {
        /// <summary>
        /// This public instance field has no initializer and is read by the constructor before any
        /// caller can set it, so every new instance starts with the enum's default value.
        /// ShouldSerializeAdornmentType compares against it.
        /// </summary>
        public AdornmentType DefaultAdornmentType;

        #region Constructor
        public UISpinButton()
        {
            m_adornmentType = DefaultAdornmentType;
            // The adornment size starts at 8 and is multiplied by the width factor in
            // ScaleElement.
            m_adornmentSize = 8;
            m_timer = new Timer();
            m_timer.Enabled = false;
            m_timer.Tick += OnTimerTick;
            // The Forms timer interval is in milliseconds, so by default the first repeat comes
            // after 500 ms and later ones every 100 ms. The step grows every 20 ticks.
            m_repeatDelay = 500;
            m_repeatRate = 100;
            m_repeatIncreaseRate = 20;
            m_repeatCount = 0;
            m_increaseRate = 1;
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }

            // The cache reference is released whether or not disposing is true. An index of 0
            // means no entry is held.
            if (m_triangelIndex > 0)
                RoundCornerCache.DelRef(ref m_triangelIndex);

            base.Dispose(disposing);
        }
        #endregion

        #region UISpinButton Scale&Properties
        protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
        {
            if (specified != BoundsSpecified.None)
            {
                // Scaling truncates: size 8 with factor 1.5 gives 12, and with 1.25 gives 10. The
                // cached triangle is released so that it is rebuilt at the new size.
                m_adornmentSize = (int)(m_adornmentSize * factor.Width);
                if (m_triangelIndex > 0)
                    RoundCornerCache.DelRef(ref m_triangelIndex);
            }
            base.ScaleElement(factor, specified);
        }
        
        [Category("Appearance")]
        [XmlAttribute]
        public AdornmentType AdornmentType
        {
            get { return m_adornmentType; }
            set
            {
                if (m_adornmentType != value)
                {
                    m_adornmentType = value;
                    if (m_triangelIndex > 0)
                        RoundCornerCache.DelRef(ref m_triangelIndex);
                    // Switching between text and a shape changes the desired content size, so the
                    // auto size is marked invalid.
                    if (AutoSize)
                        SetAutoSizeInvalid();
                    Invalidate();
                }
            }
        }
        protected virtual bool ShouldSerializeAdornmentType()
        {
            return m_adornmentType != DefaultAdornmentType;
        }
        [Category("Appearance")]
        [XmlAttribute]
        public int AdornmentSize
        {
            get { return m_adornmentSize; }
            set
            {
                if (m_adornmentSize != value)
                {
                    if (m_triangelIndex > 0)
                        RoundCornerCache.DelRef(ref m_triangelIndex);
                    m_adornmentSize = value;
                    Invalidate();
                }
            }
        }
        protected virtual bool ShouldSerializeAdornmentSize()
        {
            return m_adornmentSize != Constants.DPIScaleX(8);
        }
        [Category("Behavior"), DefaultValue(500)]
        [XmlAttribute]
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
        [Category("Behavior"), DefaultValue(100)]
        [XmlAttribute]
        public int RepeatRate
        {
            get { return m_repeatRate; }
            set
            {
                if (m_repeatRate != value)
                {
                    m_repeatRate = value;
                }
            }
        }
        [Category("Behavior"), DefaultValue(20)]
        [XmlAttribute]
        public int RepeatIncreaseRate
        {
            get { return m_repeatIncreaseRate; }
            set
            {
                if (m_repeatIncreaseRate != value)
                {
                    m_repeatIncreaseRate = value;
                }
            }
        }
        protected internal override Size DefaultSize
        {
            get { return new Size(23, 23); }
        }
        #endregion

        /// <summary>
        /// Only the Text adornment contributes a content size. Shapes report Size.Empty.
        /// </summary>
        protected override Size OnCalculateDesiredContentSize()
        {
            if(AdornmentType == AdornmentType.Text)
                return base.OnCalculateDesiredContentSize();
            return Size.Empty;
        }

        /// <summary>
        /// The counters are reset so that each press starts again at step 1. An event is raised
        /// immediately, so a click released before RepeatDelay gives exactly one change.
        /// </summary>
        public void Start()
        {
            m_repeatCount = 0;
            m_increaseRate = 1;
            m_timer.Interval = m_repeatDelay;
            m_timer.Enabled = true;
            OnSpinChanged(new UISpinChangedEventArgs(m_increaseRate));
        }

        public void Stop()
        {
            m_timer.Enabled = false;
        }

        public event UISpinChangedEventHandler SpinChanged;
        protected virtual void OnSpinChanged(UISpinChangedEventArgs e)
        {
            if (SpinChanged != null)
                SpinChanged(this, e);
        }

        private void OnTimerTick(object sender, System.EventArgs e)
        {
            // With the default rate of 20, ticks 1 to 19 raise step 1. Tick 20 raises step 2 and
            // resets the count, tick 40 raises step 3, and so on. After the first tick the
            // interval switches from RepeatDelay to RepeatRate.
            m_repeatCount++;
            if (m_repeatCount >= m_repeatIncreaseRate)
            {
                m_increaseRate++;
                m_repeatCount = 0;
            }
            OnSpinChanged(new UISpinChangedEventArgs(m_increaseRate));
            m_timer.Interval = m_repeatRate;
        }

        protected override void OnForeColorChanged()
        {
            if (m_triangelIndex > 0)
                RoundCornerCache.DelRef(ref m_triangelIndex);

            base.OnForeColorChanged();
        }

        protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
        {
            CacheItemType type = CacheItemType.Undefined;

            // Arrow cases only choose a cache type and jump to the default branch, which draws the
            // triangle. None leaves the type undefined and draws nothing.
            switch (m_adornmentType)
            {
                case AdornmentType.Text:
                    base.OnPaint(e, rect);
                    return;
                case AdornmentType.RightArrow:
                    type = CacheItemType.TriangleRight;
                    goto default;
                case AdornmentType.UpArrow:
                    type = CacheItemType.TriangleUp;
                    goto default;
                case AdornmentType.LeftArrow:
                    type = CacheItemType.TriangleLeft;
                    goto default;
                case AdornmentType.DownArrow:
                    type = CacheItemType.TriangleDown;
                    goto default;
                case AdornmentType.Plus:
                case AdornmentType.Minus:
                    // Plus and minus are drawn as "+" or "-" text, shifted by PressedContentOffset
                    // while pressed so the button looks pushed in.
                    if(IsPressed)
                    {
                        rect.X += PressedContentOffset;
                        rect.Y += PressedContentOffset;
                    }
                    OnDrawImageAndText(e, rect, m_adornmentType == AdornmentType.Plus ? "+" : "-", ImageToDraw);
                    return;
                case AdornmentType.None:
                default:
                    if (type != CacheItemType.Undefined)
                    {
                        Image img;
                        // The triangle color follows the state, with disabled taking precedence
                        // over pressed.
                        if (!Enabled)
                            img = TriangleImage(type, DisabledText.ForeColor, m_adornmentSize);
                        else if (IsPressed)
                            img = TriangleImage(type, PressedText.ForeColor, m_adornmentSize);
                        else
                            img = TriangleImage(type, ForeColor, m_adornmentSize);

                        Size size = rect.Size;
                        // A triangle is drawn only when it fits inside the rectangle. It is
                        // centered with integer division: a width of 23 and an image of 8 give an
                        // offset of 7.
                        if (img != null && img.Width > 0 && img.Width <= size.Width && img.Height <= size.Height)
                        {
                            int x = rect.Left + (size.Width - img.Width) / 2;
                            int y = rect.Top + (size.Height - img.Height) / 2;
                            e.Graphics.DrawImageEx(img, x, y);
                        }
                    }
                    return;
            }
        }

        private Bitmap TriangleImage(CacheItemType type, Color triangelColor, int width)
        {
            // One cache reference is kept per button. It is taken on first use and swapped
            // whenever width, color or type no longer match, for example when moving between
            // pressed and normal colors. The method returns null when the cache gives no positive
            // index.
            if (m_triangelIndex == 0)
            {
                m_triangelIndex = RoundCornerCache.TriangleAddRef(width, triangelColor, type);
            }
            else
            {
                if (!RoundCornerCache.IsValidTriangle(m_triangelIndex, width, triangelColor, type))
                {
                    RoundCornerCache.DelRef(ref m_triangelIndex);
                    m_triangelIndex = RoundCornerCache.TriangleAddRef(width, triangelColor, type);
                }
            }

            if (m_triangelIndex > 0)
                return ((BitmapItem)RoundCornerCache.Get(m_triangelIndex)).TriangleBmp;

            return null;
        }
        
        /// <summary>
        /// Pressing starts the repeat cycle before base handling, and releasing stops the timer.
        /// </summary>
        protected override void OnMouseDown(UIMouseEventArgs e)
        {
            Start();
            base.OnMouseDown(e);
        }

        protected internal override void OnMouseUp(UIMouseEventArgs e)
        {
            Stop();
            base.OnMouseUp(e);
        }

        internal override void SetDefaultAppearance(UIElementAppearance p, Renvaren.UIElements.Themes.UIStyle style)
        {
            // The normal button color scheme is applied and the text is centered.
            style.DefaultColors.DefaultButtonAppearance(p, ButtonElementType.Normal);
            TextAlignment = Alignment.Center;
        }

        #region Private members
        private AdornmentType m_adornmentType;
        private int m_adornmentSize;        
        /// <summary>
        /// A stored cache index of 0 means no triangle reference is held.
        /// </summary>
        private short m_triangelIndex;
        private Timer m_timer;
        private int m_repeatDelay;
        private int m_repeatRate;
        private int m_repeatIncreaseRate;
        private int m_repeatCount;
        private int m_increaseRate;
        #endregion
    }
}
