/*
 * A text-editing element drawn inside a scroll view, in single-line or multiline form, with its
 * own selection, blinking caret, placeholder text and a row of side buttons. Every text change
 * goes through the Text setter. It applies casing rules, strips line breaks in single-line mode,
 * clamps the selection with EnsureSelection and then re-measures the scrollable document with
 * UpdateDocumentSize. Keyboard and mouse handlers turn input into Select, Paste and Delete calls
 * and then call ScrollToCaret to bring the caret into view. Painting reads the cached DisplayText,
 * which is rebuilt whenever m_displayText is cleared. Button layout is cached in m_buttonsMargins
 * and recomputed lazily whenever that field is reset to the InvalidMargin sentinel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;


using Renvaren.Drawing;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Design;
using Renvaren.UIElements.Themes;


namespace Renvaren.UIElements
{
    /// <summary>
    /// Represents a multiline text box control.
    /// </summary>
    [System.ComponentModel.DefaultEventAttribute("TextChanged")]
    [System.ComponentModel.Designer(typeof(UITextBoxDesigner), typeof(System.ComponentModel.Design.IDesigner))]
    public class UITextBox : UIScrollView
    {
        /// <summary>
        /// Sentinel meaning the cached button margins are stale. ContentRectangle,
        /// GetScrollerRectangle and OnCalculateDesiredContentSize call ComputeButtonsLayout when
        /// they find m_buttonsMargins equal to it, and every change that can move buttons resets
        /// the field to it.
        /// </summary>
        private static readonly Point InvalidMargin = new Point(-1, -1);

        /// <summary>
        /// Last factor given to ScaleElement. Keeping it lets a repeated call with the same factor
        /// skip rescaling the caret width and button spacings a second time.
        /// </summary>
        private SizeF m_scaleFactor;
        private string m_defaultText;
        /// <summary>
        /// Decides whether the placeholder stays visible while the control has focus; IsDefaultText
        /// reads it.
        /// </summary>
        private UITextBoxDefaultTextVisibleMode m_defaultTextVisibleMode;
        private Color m_defaultTextColor;
        private Font m_defaultTextFont;
        /// <summary>
        /// Brush for painting the placeholder; the DefaultTextColor setter recolours it in place,
        /// or creates it if it is gone.
        /// </summary>
        private SolidBrush m_defaultTextColorBrush;

        /// <summary>
        /// Drives caret blinking by toggling m_caretVisible every tick. ShowCaret enables it and
        /// HideCaret disables it.
        /// </summary>
        private System.Windows.Forms.Timer m_caretTimer;
        /// <summary>
        /// Current blink phase; OnPaint draws the caret only while this is true.
        /// </summary>
        private bool m_caretVisible;
        /// <summary>
        /// True while the control has focus (set by ShowCaret and cleared by HideCaret). Select and
        /// Delete read it to decide whether to force the caret back on after a move.
        /// </summary>
        private bool m_showCaret;
        private SolidBrush m_caretBrush;
        private int m_caretWidth;
        private char m_passwordChar;
        private bool m_readOnly;
        private int m_maxLength;
        private bool m_multiline;
        private bool m_wordWrap;
        private UITextBoxCharacterCasing m_characterCasing;
        private bool m_acceptsReturn;
        /// <summary>
        /// Selection anchor. The caret sits at m_selStart + m_selLength.
        /// </summary>
        private int m_selStart;
        /// <summary>
        /// Signed length: a negative value means the selection runs leftward from m_selStart. For
        /// example, start 5 with length -3 covers characters 2 to 4, and the caret sits at 2.
        /// </summary>
        private int m_selLength;
        private bool m_hideSelection;
        private Color m_selectedBackColor;
        private Color m_selectedForeColor;
        /// <summary>
        /// Environment.TickCount of the previous left press inside the content area. OnMouseDown
        /// compares against it to detect the double press that starts selection in DoubleClick
        /// mode.
        /// </summary>
        private int m_selectionMouseClickTime;
        /// <summary>
        /// While true, dragging with the left button extends the selection instead of scrolling;
        /// BeginTextSelection and EndTextSelection toggle it.
        /// </summary>
        private bool m_selectionEnabled;
        private UITextBoxSelectionMode m_selectionMode;
        /// <summary>
        /// Largest gap in milliseconds allowed between two presses for them to start a selection.
        /// </summary>
        private int m_selectionDoubleClickDelay;
        private UITextBoxButtonCollection m_buttons;
        private UIButton m_acceptButton;
        private int m_buttonSpace;
        private int m_buttonTextSpace;
        /// <summary>
        /// X is the width reserved on the left by left-aligned buttons and Y the width reserved on
        /// the right by right-aligned buttons. Both include the trailing gap to the text.
        /// </summary>
        private Point m_buttonsMargins;
        /// <summary>
        /// Height of the tallest visible button. OnCalculateDesiredContentSize adds it to the
        /// desired height.
        /// </summary>
        private int m_buttonsHeight;
        /// <summary>
        /// Height of one text line from the last successful MeasureContentSize. UpdateDocumentSize
        /// uses it as the row height and skips the update while it is 0.
        /// </summary>
        private int m_textHeight;

        /// <summary>
        /// Shared by every instance and created lazily by the first DrawSingleLine call, with
        /// wrapping and clipping turned off.
        /// </summary>
        private static StringFormat m_singleLineFormat = null;

        /// <summary>
        /// Initializes a UITextBox control.
        /// </summary>
        public UITextBox()
        {
            // Theme colours seed the caret, selection and placeholder colours. They are copied as
            // Color values here, so a later theme switch does not change them.
            Colors colors = UIThemeManager.CurrentTheme.DefaultColors;

            m_layoutRules = LayoutBehaviorRules.MoveableAndSizeable;

            SetFlags(ElementInternalFlags.ClipRoundedBounds,
                ElementInternalFlags.TransparentMouse | ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ClipRoundedBounds);
            BounceMode = BounceMode.None;

            // Starting at an identity factor means the first ScaleElement call with any other
            // factor rescales the pixel sizes below.
            m_scaleFactor = new SizeF(1, 1);
            m_buttonSpace = 5;
            m_buttonTextSpace = 5;

            // The caret timer starts disabled with a 500 ms period and only begins blinking once
            // focus arrives through ShowCaret.
            m_caretTimer = new System.Windows.Forms.Timer();
            m_caretTimer.Enabled = false;
            m_caretTimer.Interval = 500;
            m_caretTimer.Tick += CaretTimerTick;
            m_caretVisible = false;
            m_showCaret = false;
            m_caretBrush = new SolidBrush(colors.WindowText);
            m_caretWidth = 2;

            m_selStart = 0;
            m_selLength = 0;
            m_hideSelection = true;
            m_selectedBackColor = colors.Highlight;
            m_selectedForeColor = colors.HighlightText;
            m_selectionMouseClickTime = 0;
            m_selectionEnabled = false;
            m_selectionMode = UITextBoxSelectionMode.DoubleClick;
            m_selectionDoubleClickDelay = 500;

            Font f = this.Font;
            m_defaultText = null;
            m_defaultTextVisibleMode = UITextBoxDefaultTextVisibleMode.UnlessFocused;
            m_defaultTextColor = colors.DisabledText;
            // The placeholder font is an italic copy of the font the control has at construction
            // time; later Font changes do not reach it.
            m_defaultTextFont = new Font(f.Name, f.Size, FontStyle.Italic);
            m_defaultTextColorBrush = new SolidBrush(m_defaultTextColor);

            m_passwordChar = '\0';
            m_readOnly = false;
            // Paste also falls back to this same 32767 when MaxLength is 0 or negative.
            m_maxLength = 32767;
            m_multiline = false;
            m_wordWrap = true;
            m_characterCasing = UITextBoxCharacterCasing.Normal;
            m_acceptsReturn = true;

            // Every structural change to the button collection routes to ButtonsChanged, which
            // invalidates the layout. Invalidated only repaints the affected button, and Click is
            // forwarded to OnButtonClick.
            m_buttons = new UITextBoxButtonCollection(this);
            m_buttons.Inserted += ButtonsChanged;
            m_buttons.Removed += ButtonsChanged;
            m_buttons.Cleared += ButtonsChanged;
            m_buttons.Invalidated += ButtonsInvalidated;
            m_buttons.Changed += ButtonsChanged;
            m_buttons.Click += ButtonsClick;
            m_acceptButton = null;
            // Margins start stale so the first layout query computes them.
            m_buttonsMargins = InvalidMargin;


        }

        /// <summary>
        /// Adds focusability, so the element can receive keyboard input and the GotFocus and
        /// LostFocus calls that drive the caret.
        /// </summary>
        internal override ElementInternalFlags DefaultFlags()
        {
            return base.DefaultFlags() | ElementInternalFlags.IsFocusable | ElementInternalFlags.ClipRoundedBounds;
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources. </param>
        protected override void Dispose(bool disposing)
        {
            // The caret timer is stopped and its Tick handler detached before it is disposed, so
            // no tick reaches a control that is being torn down.
            if (disposing)
            {
                // dispose managed objects
                if (m_caretTimer != null)
                {
                    m_caretTimer.Enabled = false;
                    m_caretTimer.Tick -= CaretTimerTick;
                    m_caretTimer.Dispose();
                    m_caretTimer = null;
                }
                if (m_caretBrush != null)
                {
                    m_caretBrush.Dispose();
                    m_caretBrush = null;
                }
                if (m_buttons != null)
                {
                    // Handlers are detached before the buttons are disposed and the collection is
                    // cleared, so clearing does not call back into ButtonsChanged on this control.
                    m_buttons.Inserted -= ButtonsChanged;
                    m_buttons.Removed -= ButtonsChanged;
                    m_buttons.Cleared -= ButtonsChanged;
                    m_buttons.Invalidated -= ButtonsInvalidated;
                    m_buttons.Changed -= ButtonsChanged;
                    m_buttons.Click -= ButtonsClick;
                    // Buttons are copied to an array, each one is disposed, and only then is the
                    // collection emptied.
                    UITextBoxButton[] items = new UITextBoxButton[m_buttons.Count];
                    m_buttons.CopyTo(items, 0);
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i].Dispose();
                    }
                    m_buttons.Clear();
                }
                if (m_defaultTextColorBrush != null)
                {
                    m_defaultTextColorBrush.Dispose();
                }
            }

            // These fields are nulled on both disposal paths. Later null checks in code such as
            // ContentRectangle and HideCaret rely on this.
            m_buttons = null;
            m_defaultTextColorBrush = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies the size scaling factor to the variable that depends on the size of the element.
        /// </summary>
        /// <param name="factor">The scaling factor used to calculate the new size of the element.</param>
        /// <param name="specified">The control's boundaries being affected by the scaling.</param>
        protected override void ScaleElement(SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            // Pixel sizes are multiplied only when the factor differs from the previous call and
            // are truncated to int. For example, factor 1.5 turns a caret width of 2 into 3 and a
            // button space of 5 into 7.
            base.ScaleElement(factor, specified);
            // If you change font in designer, Scale() method is called. In ScaleElement, caretWidth is changed in each call. Save scaleFactor
            if (m_scaleFactor != factor)
            {
                m_caretWidth = (int)(this.CaretWidth * factor.Width);
                m_buttonSpace = (int)(ButtonSpace * factor.Width);
                m_buttonTextSpace = (int)(ButtonTextSpace * factor.Width);
                m_buttons.Scale(factor);
            }
            m_scaleFactor = factor;
        }

        /// <summary>
        /// Sets the controls default appearance
        /// </summary>
        /// <param name="a">The appearance</param>
        /// <param name="style">The style</param>
        internal override void SetDefaultAppearance(UIElementAppearance a, UIStyle style)
        {
            // The theme corner radius is applied only when it is zero or more. Alignment and
            // padding are set unconditionally to center-left text and a 5,2,5,2 inset.
            Renvaren.UIElements.Themes.UITheme theme = style.Theme;
            theme.DefaultColors.DefaultEditableAppearance(a);
            if (theme.DefaultCornerRadius >= 0)
            {
                m_roundedCornerRadius = (short)theme.DefaultCornerRadius;
            }
            m_textAlignment = Alignment.CenterLeft;
            m_padding = new Thickness(5, 2, 5, 2);
        }

        /// <summary>
        /// Calculates the minimum size needed to display content contained in the <see cref="UITextBox"/>.
        /// </summary>
        /// <returns>The desired size.</returns>
        protected override Size OnCalculateDesiredContentSize()
        {
            // Text is measured against DefaultSize (100 x 26), not the current size. When buttons
            // exist, the width grows by both side margins and the height by the tallest button.
            // For example, a 60 x 15 text with margins (0, 30) and 20-pixel buttons gives 90 x 35.
            Size desired = this.MeasureContentSize(null, this.DefaultSize);
            
            if (m_buttons != null && m_buttons.Count > 0)
            {
                if (m_buttonsMargins == InvalidMargin)
                {
                    ComputeButtonsLayout();
                }
                desired.Width += (m_buttonsMargins.X + m_buttonsMargins.Y);
                desired.Height += m_buttonsHeight;
            }
            return desired;
        }

        /// <summary>
        /// Returns size of rectangle which is need to draw text.
        /// </summary>
        /// <param name="gx">Graphics where text is drawn.</param>
        /// <param name="availableSize">The size available for the text.</param>
        /// <returns>Size of rectangle which is need to draw text.</returns>
        protected internal override Size MeasureContentSize(Graphics gx, Size availableSize)
        {
            // Returns Size.Empty when no Graphics can be obtained, and m_textHeight then keeps its
            // previous value. A Graphics created here is disposed before returning; one passed in
            // by the caller is left alone.
            Graphics measureGraphics = null;
            Size size = Size.Empty;
            string text = this.DisplayText;

            // Button visibility depends on whether Text is empty, so it is re-evaluated on every
            // measurement, and the margins are marked stale if any button changed.
            if (ComputeButtonsVisibility())
            {
                m_buttonsMargins = InvalidMargin;
            }
            if (gx == null)
            {
                Renvaren.UIElements.Controls.UIElementControl container = ElementContainer;
                if (container == null)
                {
                    // The loop has an empty body and walks up the Parent chain, starting at the
                    // direct parent, until some ancestor reports an element container.
                    for (UIElement p = Parent; container == null && p != null; container = p.ElementContainer, p = p.Parent)
                        ;
                }
                if (container != null && !container.IsDisposed)
                {
                    gx = measureGraphics = container.CreateGraphics();
                }
            }
            if (gx != null)
            {
                int lineCount = 0;
                int width = 0;
                m_textHeight = 0;
                if (Multiline)
                {
                    // A zero available width falls back to the default width of 100. With WordWrap
                    // off, the wrap width is int.MaxValue, so lines break only at the text's own
                    // line breaks.
                    int wrap = availableSize.Width;
                    if (wrap == 0)
                    {
                        wrap = DefaultSize.Width;
                    }
                    bool outStr = false;
                    DrawTextHelper.WrapTextData wrapText = DrawTextHelper.WrapText(gx, text, this.Font, this.WordWrap ? wrap : Int32.MaxValue, outStr);
                    width = wrapText.Width;
                    m_textHeight = wrapText.LineHeight;
                    lineCount = wrapText.Lines.Length;
                }
                else
                {
                    // Empty text is measured as "X" only to get a line height; its width is
                    // reported as 0.
                    Size s = DrawTextHelper.MeasureString(gx, string.IsNullOrEmpty(text) ? "X" : text, this.Font);
                    width = (string.IsNullOrEmpty(text)) ? 0 : s.Width;
                    m_textHeight = s.Height;
                    lineCount = 1;
                }
                // At least one line is counted, so an empty box still has one row. For example, 3
                // wrapped lines at a height of 16 give a height of 48.
                if (lineCount < 1)
                {
                    lineCount = 1;
                }
                size = new Size(width, lineCount * m_textHeight);
            }
            if (measureGraphics != null)
            {
                measureGraphics.Dispose();
            }
            return size;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal override Size DefaultSize
        {
            get
            {
                // This 100 x 26 size also serves as the measuring area in
                // OnCalculateDesiredContentSize and as the wrap-width fallback in
                // MeasureContentSize.
                return new Size(100, 26);
            }
        }

        #region Propreties

        /// <summary>
        /// Gets or sets indication if a multiline edit control accepts return characters as input.
        /// </summary>
        /// <value>True if multi-line edit control accepts return characters as input; False if it does not.</value>
        [Category("Behavior"), Description("Indicates if return characters are accepted as input for multiline edit controls."), DefaultValue(true), XmlAttribute()]
        public bool AcceptsReturn
        {
            get { return m_acceptsReturn; }
            set
            {
                // Used only by EnterKey in multiline mode, and only when an AcceptButton is set.
                if (m_acceptsReturn != value)
                {
                    m_acceptsReturn = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the start position of the text being selected in the edit control.
        /// </summary>
        /// <value>The zero-based index of the first character of the text being selected.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionStart
        {
            get { return m_selStart; }
            set
            {
                // Assigning a start collapses the selection to a caret at that position.
                if (m_selStart != value)
                {
                    Select(value, 0);
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of characters being selected in the edit control.
        /// </summary>
        /// <value>The number of characters being selected in the edit control.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionLength
        {
            get { return m_selLength; }
            set
            {
                // Keeps the anchor and changes only the length, which may be negative to select
                // leftward.
                if (m_selLength != value)
                {
                    Select(SelectionStart, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected text in the edit control.
        /// </summary>
        /// <value>The selected text.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SelectedText
        {
            get
            {
                // A negative length is turned into a left edge and a positive count. For example,
                // start 5 with length -3 returns Text.Substring(2, 3).
                int selLength = Math.Abs(this.SelectionLength);
                if (selLength > 0)
                {
                    int selStart = this.SelectionStart + ((this.SelectionLength < 0) ? this.SelectionLength : 0);
                    return Text.Substring(selStart, selLength);
                }
                return string.Empty;
            }
            set
            {
                // Replaces the current selection through Paste and leaves the inserted text
                // selected.
                this.Paste(value, true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating that the selection should be hidden when the control loses focus.
        /// </summary>
        [Category("Behavior"), Description("Indicates that the selection should be hidden when the edit control loses focus."), DefaultValue(true), XmlAttribute()]
        public bool HideSelection
        {
            get { return m_hideSelection; }
            set
            {
                if (m_hideSelection != value)
                {
                    m_hideSelection = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color used to display selected text in the control.
        /// </summary>
        [Category("Appearance"), Description("The background color used to display selected text in the control."), DefaultValue(typeof(Color), "Highlight"), XmlAttribute()]
        public Color SelectedBackColor
        {
            get { return m_selectedBackColor; }
            set
            {
                if (m_selectedBackColor != value)
                {
                    // An empty colour resets to the theme highlight instead of being stored.
                    if (value.IsEmpty)
                    {
                        value = UIThemeManager.CurrentTheme.DefaultColors.Highlight;
                    }
                    this.m_selectedBackColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the foreground color used to display selected text in the control.
        /// </summary>
        [Category("Appearance"), Description("The foreground color used to display selected text in the control."), DefaultValue(typeof(Color), "HighlightText"), XmlAttribute()]
        public Color SelectedForeColor
        {
            get { return m_selectedForeColor; }
            set
            {
                if (m_selectedForeColor != value)
                {
                    if (value.IsEmpty)
                    {
                        value = UIThemeManager.CurrentTheme.DefaultColors.HighlightText;
                    }
                    m_selectedForeColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the default text contained in the control when the Text is empty.
        /// </summary>
        [Category("Appearance"), Description("The default text contained in the control when the Text is empty."), DefaultValue(""), XmlAttribute()]
        public virtual string DefaultText
        {
            // Never returns null, even though the field holds null when no placeholder is set.
            get { return m_defaultText != null ? m_defaultText : string.Empty; }
            set
            {
                if (m_defaultText != value)
                {
                    // remove all new lines, so we get a single line semantic. this normalization is required so APIs like
                    // GetCharIndexFromPosition() work even with environments that use multiline text area.
                    value = string.IsNullOrEmpty(value) ? null : value.Replace("\r", "").Replace("\n", "");
                    m_defaultText = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that determines whether the default text is visible or hidden.
        /// </summary>
        [Category("Appearance"), Description("Determines whether the default text is visible or hidden.")]
        [XmlAttribute()]
        public UITextBoxDefaultTextVisibleMode DefaultTextVisibleMode
        {
            get { return m_defaultTextVisibleMode; }
            set
            {
                if (m_defaultTextVisibleMode != value)
                {
                    m_defaultTextVisibleMode = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// This member supports the control's infrastructure and should not be used directly in code.
        /// </summary>
        /// <returns>Whether to serialize the <see cref="DefaultTextVisibleMode"/>.</returns>
        protected virtual bool ShouldSerializeDefaultTextVisibleMode()
        {
            // Serialized only when the mode differs from UnlessFocused, which is the constructor
            // default.
            return this.DefaultTextVisibleMode != UITextBoxDefaultTextVisibleMode.UnlessFocused;
        }

        /// <summary>
        /// Resets the <see cref="DefaultTextVisibleMode"/> property to its default value of <see cref="UITextBoxDefaultTextVisibleMode"/>.
        /// </summary>
        public virtual void ResetDefaultTextVisibleMode()
        {
            this.DefaultTextVisibleMode = UITextBoxDefaultTextVisibleMode.UnlessFocused;
        }


        /// <summary>
        /// Gets or sets the color used to display default text in the control.
        /// </summary>
        [Category("Appearance"), Description("The color used to display default text in the control."), DefaultValue(typeof(Color), "GrayText"), XmlAttribute()]
        public Color DefaultTextColor
        {
            get { return m_defaultTextColor; }
            set
            {
                if (m_defaultTextColor != value)
                {
                    if (value.IsEmpty)
                    {
                        value = UIThemeManager.CurrentTheme.DefaultColors.DisabledText;
                    }
                    m_defaultTextColor = value;

                    // The existing brush is recoloured in place. A new brush is created only if
                    // none exists.
                    if (this.m_defaultTextColorBrush != null)
                    {
                        this.m_defaultTextColorBrush.Color = value;
                    }
                    else
                    {
                        this.m_defaultTextColorBrush = new SolidBrush(value);
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the font used to display default text in the control.
        /// </summary>
        [Category("Appearance"), Description("The font used to display default text in the control."), DefaultValue(typeof(Font), "Name=Tahoma, Size=9pt, Style=Italic"), XmlAttribute()]
        public Font DefaultTextFont
        {
            get { return m_defaultTextFont; }
            set
            {
                if (m_defaultTextFont != value)
                {
                    // Assigning null restores an italic copy of the current control font rather
                    // than storing null.
                    if (value == null)
                    {
                        Font f = this.Font;
                        value = new Font(f.Name, f.Size, FontStyle.Italic);
                    }
                    m_defaultTextFont = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the width, in pixels, of the caret in the edit control.
        /// </summary>
        /// <value>The width, in pixels, of the caret. The default width is 2 pixels.</value>
        [Category("Appearance"), Description("The width, in pixels, of the caret in the edit control."), XmlAttribute()]
        public int CaretWidth
        {
            get { return m_caretWidth; }
            // Stored without clamping or repainting, so the new width shows on the next paint.
            set { m_caretWidth = value; }
        }

        /// <summary>
        /// This member supports the control's infrastructure and should not be used directly in code.
        /// </summary>
        /// <returns>Whether to serialize the <see cref="CaretWidth"/>.</returns>
        protected virtual bool ShouldSerializeCaretWidth()
        {
            // The default compared against is 2 passed through Constants.DPIScaleX.
            return this.CaretWidth != Constants.DPIScaleX(2);
        }

        /// <summary>
        /// Gets or sets the color of the caret in the edit control.
        /// </summary>
        /// <value>The color of the caret. The default color is black.</value>
        [Category("Appearance"), Description("The color of the caret in the edit control."), DefaultValue(typeof(Color), "WindowText"), XmlAttribute()]
        public Color CaretColor
        {
            get
            {
                // After Dispose has released the brush, the getter reports the theme text colour.
                if (m_caretBrush == null)
                {
                    return UIThemeManager.CurrentTheme.DefaultColors.WindowText;
                }
                return m_caretBrush.Color;
            }
            set
            {
                // Ignored when the brush has been released. No repaint is requested, so the new
                // colour appears on the next blink.
                if (m_caretBrush != null && m_caretBrush.Color != value)
                {
                    m_caretBrush.Color = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the text of the edit control can span more than one line, if Enter key can be pressed.
        /// </summary>
        /// <value>True if the edit control is multi-line; False if it is single-line.</value>
        [Category("Behavior"), Description("Controls whether the text of the edit control can span more than one line."), DefaultValue(false), XmlAttribute()]
        public bool Multiline
        {
            get { return m_multiline; }
            set
            {
                if (m_multiline != value)
                {
                    // DisplayText masks line breaks differently in the two modes, so its cache is
                    // dropped. Text already stored keeps any line breaks until it is assigned
                    // again.
                    m_multiline = value;
                    m_displayText = null;
                    UpdateDocumentSize();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if automatic word wrap should be enabled in multiline mode.
        /// </summary>
        /// <value>True if the text wrapping is enabled; False if it is disabled. The default value is True.</value>
        [Category("Behavior"), Description("Indicates if lines are automatically word-wrapped for multiline edit controls."), DefaultValue(true), XmlAttribute()]
        public bool WordWrap
        {
            get { return m_wordWrap; }
            set
            {
                if (m_wordWrap != value)
                {
                    // Wrapping changes line count and widths, so the document is re-measured
                    // before ScrollToCaret brings the caret back into view.
                    m_wordWrap = value;
                    UpdateDocumentSize();
                    ScrollToCaret();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the text in the edit control is read-only.
        /// </summary>
        /// <value>True if the text in the edit control can't be edited; False if the text can be changed.</value>
        [Category("Behavior"), Description("Controls whether the text in the edit control can be changed or not."), DefaultValue(false), XmlAttribute()]
        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                if (m_readOnly != value)
                {
                    // Checked by OnKeyPress and by the Ctrl+V, Ctrl+X and Delete cases of
                    // OnKeyDown. The Text, SelectedText and Paste members do not check it.
                    m_readOnly = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of characters the user can type or paste into the edit control.
        /// </summary>
        /// <value>The maximum number of characters that can be entered into the control.</value>
        [Category("Behavior"), Description("Specifies the maximum number of characters that can be entered into the edit control."), DefaultValue(32767), XmlAttribute()]
        public int MaxLength
        {
            get { return m_maxLength; }
            set
            {
                if (m_maxLength != value)
                {
                    // Enforced only by Paste(string, bool), which truncates what it inserts.
                    // Assigning Text directly is not limited.
                    m_maxLength = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicating if all characters entered to text box should be left alone, converted to uppercase, lowercase or restricted to numeric.
        /// </summary>
        /// <value>One of the CharacterCasing values.</value>
        [Category("Behavior"), Description("Indicates if all characters should be left alone, converted to uppercase or lowercase, or restricted to numeric."), XmlAttribute()]
        public UITextBoxCharacterCasing CharacterCasing
        {
            get { return m_characterCasing; }
            set
            {
                if (m_characterCasing != value)
                {
                    // The new casing is applied to the existing text right away. Under Numeric,
                    // text containing any non-digit comes back as null and is cleared; for
                    // example, "ab12" becomes empty.
                    m_characterCasing = value;
                    Text = ApplyCharacterCasing(Text);
                }
            }
        }

        /// <summary>
        /// This member supports the control's infrastructure and should not be used directly in code.
        /// </summary>
        /// <returns>Whether to serialize the <see cref="CharacterCasing"/>.</returns>
        protected virtual bool ShouldSerializeCharacterCasing()
        {
            // Serialized only when the casing differs from Normal.
            return this.CharacterCasing != UITextBoxCharacterCasing.Normal;
        }

        /// <summary>
        /// Resets the <see cref="CharacterCasing"/> property to its default value of UITextBoxCharacterCasing.Normal.
        /// </summary>
        protected virtual void ResetCharacterCasing()
        {
            this.CharacterCasing = UITextBoxCharacterCasing.Normal;
        }

        /// <summary>
        /// Gets or sets the character to display for password input.
        /// </summary>
        /// <value>Character to display for password input. If this value is '\0' this feature is disabled and normal text is shown.</value>
        [Category("Behavior"), Description("Indicates the character to display for password input."), DefaultValue('\0'), XmlAttribute()]
        public char PasswordChar
        {
            get { return m_passwordChar; }
            set
            {
                if (m_passwordChar != value)
                {
                    // The masked text cache must be rebuilt for the new character.
                    m_passwordChar = value;
                    m_displayText = null;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets the client rectangle of the text box.
        /// </summary>
        /// <value>A Rectangle bounds the client area of the text box.</value>
        protected virtual Rectangle ClientRectangle
        {
            get
            {
                // The padding rectangle inside the thickest border. Buttons, hit testing and
                // button invalidation all use its location as their origin.
                Size s = this.Size;
                return this.Padding.ToRectangle(s, m_baseAppearance.MaxAvailableBorder);
            }
        }

        protected internal override Rectangle GetElementArea(UIElement element)
        {
            // Scroll bars keep the base area. Every other child, which means the buttons, is laid
            // out in a box the size of the client rectangle starting at 0,0, and DrawButtons and
            // GetButtonFromPoint add the client offset back.
            if (this.IsScroller(element))
            {
                return base.GetElementArea(element);
            }
            Size s = this.ClientRectangle.Size;
            return new Rectangle(0, 0, s.Width, s.Height);
        }

        /// <summary>
        /// Gets the inner rectangle used to display the list items.
        /// </summary>
        public override Rectangle ContentRectangle
        {
            get
            {
                // The client rectangle minus the button margins, then minus scroll bar space
                // depending on ScrollBarsMode. For example, a 90-wide client with margins (0, 25)
                // and an 8-wide vertical bar in OutOfContent mode leaves width 57.
                Rectangle rect = this.ClientRectangle;
                if (this.m_buttons != null && this.m_buttons.Count > 0)
                {
                    if (m_buttonsMargins == InvalidMargin)
                    {
                        ComputeButtonsLayout();
                    }
                    rect.X += this.m_buttonsMargins.X;
                    rect.Width -= (this.m_buttonsMargins.X + this.m_buttonsMargins.Y);
                    // Width is floored at 0 when buttons take more room than the client has.
                    if (rect.Width < 0)
                    {
                        rect.Width = 0;
                    }
                }
                if (this.ScrollBarsMode == ScrollBarsMode.OutOfContent)
                {
                    if (this.HasVerticalScroller)
                    {
                        rect.Width -= VerticalScroller.Width;
                    }
                    if (this.HasHorizontalScroller)
                    {
                        rect.Height -= HorizontalScroller.Height;
                    }
                }
                else if (this.ScrollBarsMode == ScrollBarsMode.Embeded)
                {
                    // In Embeded mode, space is taken only for scrollers that are UIScrollBar
                    // instances.
                    if (this.HasVerticalScroller && this.VerticalScroller is UIScrollBar)
                    {
                        rect.Width -= VerticalScroller.Width;
                    }
                    if (this.HasHorizontalScroller && this.HorizontalScroller is UIScrollBar)
                    {
                        rect.Height -= HorizontalScroller.Height;
                    }
                }
                return rect;
            }
        }

        public override Rectangle GetScrollerRectangle(Orientation scroller)
        {
            // drawOffset starts at the border and is shifted right past left-aligned buttons. The
            // width is reduced by both button margins before the scroller geometry is worked out.
            int borderOffset = this.BorderOffset;
            int drawOffset = borderOffset;
            ScrollBarsMode mode = this.ScrollBarsMode;
            Size size = this.Size;
            if (this.m_buttons != null && this.m_buttons.Count > 0)
            {
                if (m_buttonsMargins == InvalidMargin)
                {
                    ComputeButtonsLayout();
                }
                drawOffset += this.m_buttonsMargins.X;
                size.Width -= (this.m_buttonsMargins.X + this.m_buttonsMargins.Y);
                if (size.Width < 0)
                {
                    size.Width = 0;
                }
            }
            if (scroller == Orientation.Horizontal)
            {
                // When both scrollers show, the horizontal one stops short of the vertical one by
                // that bar's width.
                int w = HasBothScrollers ? this.VerticalScroller.Size.Width : 0;
                if (mode == ScrollBarsMode.OutOfContent ||
                    ((mode == ScrollBarsMode.Embeded && w > 0 && this.HorizontalScroller is UIScrollBar)))
                {
                    return new Rectangle(drawOffset, borderOffset, size.Width - 2 * borderOffset - w, size.Height - 2 * borderOffset);
                }

                // In overlay layouts the bar is inset by the padding, and the right inset is the
                // larger of the right padding and the vertical bar width. For example, size 100,
                // border 1, padding 5 and 5, bar 8 and no buttons give x 6 and width 85.
                int padRight = Padding.Right;
                return new Rectangle(drawOffset + Padding.Left, borderOffset, size.Width - 2 * borderOffset - Padding.Left - ((padRight < w) ? w : padRight), size.Height - 2 * borderOffset);
            }

            // The vertical bar mirrors the horizontal case, using the horizontal bar height and
            // the top and bottom padding.
            int h = HasBothScrollers ? this.HorizontalScroller.Size.Height : 0;
            if (mode == ScrollBarsMode.OutOfContent ||
                ((mode == ScrollBarsMode.Embeded && h > 0 && this.VerticalScroller is UIScrollBar)))
            {
                return new Rectangle(drawOffset, borderOffset, size.Width - 2 * borderOffset, size.Height - 2 * borderOffset - h);
            }

            int padBottom = Padding.Bottom;
            return new Rectangle(drawOffset, borderOffset + Padding.Top, size.Width - 2 * borderOffset, size.Height - 2 * borderOffset - Padding.Top - ((padBottom < h) ? h : padBottom));
        }

        /// <summary>
        /// Gets the collection of UIButtons that shown in edit control.
        /// </summary>
        /// <value>A UITextBoxButtonCollection representing the buttons located at the right of edit control.</value>
        [Category("Behavior"), Description("The collection of UIButons that are shown in edit control."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UITextBoxButtonCollection Buttons
        {
            get { return m_buttons; }
        }

        /// <summary>
        /// Gets or sets the space in pixels between buttons.
        /// </summary>
        /// <value>Space in pixels between buttons.</value>
        [Category("Behavior"), Description("The space between buttons."), XmlAttribute()]
        public int ButtonSpace
        {
            get { return m_buttonSpace; }
            set
            {
                if (m_buttonSpace != value)
                {
                    // Negative values become 0. Any change marks the margins stale, re-measures
                    // the document and repaints.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    m_buttonSpace = value;
                    m_buttonsMargins = InvalidMargin;
                    UpdateDocumentSize();
                    SetBackgroundDirty();
                }
            }
        }

        /// <summary>
        /// This member supports the control's infrastructure and should not be used directly in code.
        /// </summary>
        /// <returns>Whether to serialize the <see cref="ButtonSpace"/>.</returns>
        protected virtual bool ShouldSerializeButtonSpace()
        {
            // Serialized only when it differs from the DPI-scaled default of 5.
            return this.ButtonSpace != Constants.DPIScaleX(5);
        }

        /// <summary>
        /// Gets or sets space in pixels between buttons and text.
        /// </summary>
        /// <value>Space in pixels between buttons and text.</value>
        [Category("Behavior"), Description("The space between buttons and text."), XmlAttribute()]
        public int ButtonTextSpace
        {
            get { return m_buttonTextSpace; }
            set
            {
                if (m_buttonTextSpace != value)
                {
                    // Clamped and applied the same way as ButtonSpace. It replaces the last
                    // ButtonSpace on each side in ComputeButtonsLayout.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    m_buttonTextSpace = value;
                    m_buttonsMargins = InvalidMargin;
                    UpdateDocumentSize();
                    SetBackgroundDirty();
                }
            }
        }

        /// <summary>
        /// This member supports the control's infrastructure and should not be used directly in code.
        /// </summary>
        /// <returns>Whether to serialize the <see cref="ButtonTextSpace"/>.</returns>
        protected virtual bool ShouldSerializeButtonTextSpace()
        {
            return this.ButtonTextSpace != Constants.DPIScaleX(5);
        }

        /// <summary>
        /// Gets or sets the accept button of the edit control. If this is set the button is 'clicked' whenever the user presses the 'ENTER' key.
        /// </summary>
        /// <value>An UIButton used to perform action on 'ENTER' key press.</value>
        [Category("Behavior"), Description("The accept button of the edit control.If this is set, the button is 'clicked' whenever the user presses the 'ENTER' key.")]
        public UIButton AcceptButton
        {
            get { return m_acceptButton; }
            set
            {
                // EnterKey clicks this button instead of inserting text, subject to Multiline and
                // AcceptsReturn.
                if (m_acceptButton != value)
                {
                    m_acceptButton = value;
                }
            }
        }

        /// <summary>
        /// This member supports the control's infrastructure and should not be used directly in code.
        /// </summary>
        /// <returns>Whether to serialize the <see cref="AcceptButton"/>.</returns>
        protected virtual bool ShouldSerializeAcceptButton()
        {
            // Serialized only while a button is assigned.
            return this.AcceptButton != null;
        }

        /// <summary>
        /// Sets <see cref="AcceptButton"/> property value to <see langword="null"/>.
        /// </summary>
        public virtual void ResetAcceptButton()
        {
            this.AcceptButton = null;
        }


        /// <summary>
        /// Gets or sets the text in the edit control. If Text is empty or null, default text will be displayed.
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), XmlAttribute()]
        public override string Text
        {
            get
            {
                // Never returns null, even though an empty assignment stores null in the base.
                return base.Text != null ? base.Text : string.Empty;
            }
            set
            {
                // m_displayText is cleared first so every later reader rebuilds the masked text
                // from the new value.
                if (base.Text != value)
                {
                    m_displayText = null;
                    if (string.IsNullOrEmpty(value))
                    {
                        // The selection is clamped against the new text before the base text
                        // changes, so a paint triggered by the change never sees a selection past
                        // the end.
                        EnsureSelection(string.Empty, SelectionStart, SelectionLength);
                        base.Text = null;
                    }
                    else
                    {
                        // Casing may turn the value into null, for example "12a" under Numeric.
                        // Nothing is assigned then and the old text stays, but the document is
                        // still re-measured below.
                        value = ApplyCharacterCasing(value);
                        if (!String.IsNullOrEmpty(value))
                        {
                            // simulate one-line behavior, do not allow line endings if we are single line.
                            if (!Multiline)
                            {
                                // remove all new lines, so we get a single line semantic. this normalization is required so APIs like
                                // GetCharIndexFromPosition() work even with environments that use multiline text area.
                                value = value.Replace("\r", "").Replace("\n", "");
                            }
                            // Clamping runs against the normalized value, not the caller's string.
                            // For example, "ab\r\ncd" in single-line mode becomes "abcd" with a
                            // maximum end of 4.
                            EnsureSelection(value, SelectionStart, SelectionLength);
                            base.Text = value;
                        }
                        // Text could be changed in OnTextChanged() so base.Text != value here
                    }
                    // Re-measuring also re-evaluates button visibility, because MeasureContentSize
                    // calls ComputeButtonsVisibility.
                    UpdateDocumentSize();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets display text in edit control. DisplayText consists of password characters if password char is not \0.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string DisplayText
        {
            get
            {
                if (m_displayText == null)
                {
                    char passwdChar = PasswordChar;
                    // In multiline mode CR and LF characters are copied through unmasked so line
                    // breaks survive. For example, "ab\ncd" with '*' displays as "**\n**".
                    if (Multiline && passwdChar != '\0')
                    {
                        StringBuilder sb = new StringBuilder();
                        string text = Text;
                        for (int i = 0; i < text.Length; i++)
                        {
                            char c = text[i];
                            if (c == '\n' || c == '\r')
                            {
                                sb.Append(c);
                            }
                            else
                            {
                                sb.Append(passwdChar);
                            }
                        }
                        m_displayText = sb.ToString();
                    }
                    else
                    {
                        // In single-line mode every character is masked. For example, "abcd" with
                        // '*' becomes "****"; with '\0' the real text is shown.
                        m_displayText = passwdChar == '\0' ? Text : new string(passwdChar, Text.Length);
                    }
                }
                return m_displayText;
            }
        }

        /// <summary>
        /// Property indicating whether text selection is enabled
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsTextSelection
        {
            get
            {
                // Set by BeginTextSelection and cleared by EndTextSelection; it decides whether a
                // left-button drag selects or scrolls.
                return m_selectionEnabled;
            }
        }

        /// <summary>
        /// Gets or sets the text selection mode.
        /// </summary>
        [Category("Behavior"), XmlAttribute()]
        public UITextBoxSelectionMode TextSelectionMode
        {
            get { return this.m_selectionMode; }
            set
            {
                // No validation: any value is stored and read by the mouse and focus handlers.
                this.m_selectionMode = value;
            }
        }

        /// <summary>
        /// This member supports the control's infrastructure and should not be used directly in code.
        /// </summary>
        /// <returns>Whether.</returns>
        protected virtual bool ShouldSerializeTextSelectionMode()
        {
            return this.TextSelectionMode != UITextBoxSelectionMode.DoubleClick;
        }


        /// <summary>
        /// Resets the TextSelectionMode property to its default value of UITextBoxSelectionMode.DoubleClick;
        /// </summary>
        public virtual void ResetTextSelectionMode()
        {
            this.TextSelectionMode = UITextBoxSelectionMode.DoubleClick;
        }

        /// <summary>
        /// Gets or sets maximum interval between two mouse clicks needed to generate double click event.
        /// </summary>
        [Category("Behavior"), DefaultValue(500), XmlAttribute()]
        public int TextSelectionDoubleClickDelay
        {
            get { return this.m_selectionDoubleClickDelay; }
            set
            {
                // Stored as is and compared against the difference between two TickCount readings
                // in OnMouseDown.
                this.m_selectionDoubleClickDelay = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Selects all text in the edit control.
        /// </summary>
        public void SelectAll()
        {
            // The anchor goes to 0 and the caret to the end.
            Select(0, Text.Length);
        }

        /// <summary>
        /// Selects text in the edit control. Negative selLength means selection from selStart
        /// to selStart + selLength
        /// </summary>
        /// <param name="selStart">The character position of the first character in the current text selection within the text box.</param>
        /// <param name="selLength">The number of characters to select.</param>
        public void Select(int selStart, int selLength)
        {
            // Acts only when EnsureSelection reports a change. Turning the timer off and on again
            // restarts its period, so a moved caret shows a full 500 ms before its next blink.
            if (EnsureSelection(Text, selStart, selLength))
            {
                if (m_showCaret)
                {
                    m_caretVisible = true;
                    m_caretTimer.Enabled = false;
                    m_caretTimer.Enabled = true;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Pastes the contents of the data object to the Windows Clipboard over the current selection of text.
        /// </summary>
        public void Paste()
        {
            // Only the string clipboard format is taken; other formats are ignored.
            IDataObject clip = Clipboard.GetDataObject();
            if (clip != null)
            {
                if (clip.GetDataPresent(typeof(string)))
                {
                    Paste(System.Convert.ToString(clip.GetData(typeof(string))));
                }
            }
        }

        /// <summary>
        /// Pastes the specified text over the current selection of text.
        /// </summary>
        /// <param name="str">Text to be pasted.</param>
        /// <seealso cref="UITextBox.Paste(string,bool)"/>
        public void Paste(string str)
        {
            Paste(str, false);
        }


        /// <summary>
        /// Pastes the specified text over the current selection of text and select pasted text.
        /// </summary>
        /// <param name="str">Text to be pasted.</param>
        /// <param name="selectStr">Select pasted text.</param>
        /// <seealso cref="UITextBox.Paste(string)"/>
        public void Paste(string str, bool selectStr)
        {
            // The left edge of the selection becomes the insertion point, and Delete leaves the
            // caret there. Because the selection is removed before the casing check, text rejected
            // by Numeric casing still leaves the old selection deleted.
            int pos = this.SelectionStart + ((this.SelectionLength < 0) ? this.SelectionLength : 0);

            if (Math.Abs(SelectionLength) > 0)
            {
                Delete();
            }

            str = ApplyCharacterCasing(str);
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            // Only as many characters as the remaining room allows are inserted. For example,
            // MaxLength 10, an 8-character text and "hello" insert "he" and place the caret two
            // characters after the insertion point. Text already at the limit receives nothing.
            int maxLen = (MaxLength > 0) ? MaxLength : 32767;
            if (Text.Length < maxLen)
            {
                int newLen = maxLen - Text.Length;
                newLen = (newLen < str.Length) ? newLen : str.Length;
                Text = Text.Insert(pos, str.Substring(0, newLen));
                // With selectStr the inserted run becomes the selection; otherwise the caret lands
                // just after it.
                Select(pos + ((selectStr) ? 0 : newLen), (selectStr) ? newLen : 0);
            }
        }

        /// <summary>
        /// Begin text selection in control. Text from now on until <see cref="EndTextSelection"/> will be selected.
        /// </summary>
        /// <seealso cref="EndTextSelection"/>
        public void BeginTextSelection()
        {
            // Until EndTextSelection is called, OnMouseMove with the left button extends the
            // selection.
            m_selectionEnabled = true;
        }

        /// <summary>
        /// End text selection in control.
        /// </summary>
        /// <seealso cref="BeginTextSelection"/>
        public void EndTextSelection()
        {
            m_selectionEnabled = false;
        }

        /// <summary>
        /// Executes a predefined action on the text box. 
        /// </summary>
        /// <param name="action">The action to perform on the text box.</param>
        public bool DoAction(TextBoxAction action)
        {
            // Returns true for the five handled actions and false for any other value. Clear
            // empties the text through the Text setter.
            switch (action)
            {
                case TextBoxAction.Clear:
                    Text = null;
                    return true;
                case TextBoxAction.Select:
                    this.SelectAll();
                    return true;
                case TextBoxAction.Copy:
                    this.Copy();
                    return true;
                case TextBoxAction.Cut:
                    this.Cut();
                    return true;
                case TextBoxAction.Paste:
                    this.Paste();
                    return true;
            }
            return false;
        }

        #endregion

        #region Helpers

        private void UpdateDocumentSize()
        {
            // Skipped while layout is suspended; later layout callbacks call it again.
            if (this.IsLayoutSuspended)
            {
                return;
            }
            // The wrap width is the current content width, so multiline text is measured the way
            // it will be drawn.
            Size size = MeasureContentSize(null, ContentRectangle.Size);
            if (m_textHeight > 0)
            {
                // The line count is the measured height divided by the line height. For example, 5
                // lines at 16 pixels give 80 / 16 = 5 rows, passed with the text width and the row
                // height.
                SetDocument(size.Height / m_textHeight, size.Width, m_textHeight, 1);
                ScrollDirection sup = ScrollDirection.None;
                Size docSize = DocumentSize;
                Size ctrlSize = ContentSize;
                // Touch scrolling is enabled only on axes where the document exceeds the view. For
                // example, an 80-high document in a 40-high view enables Vertical only.
                if (docSize.Width > ctrlSize.Width)
                {
                    sup |= ScrollDirection.Horizontal;
                }
                if (docSize.Height > ctrlSize.Height)
                {
                    sup |= ScrollDirection.Vertical;
                }
                this.TouchScrollDirection = sup;
            }
        }

        private void SetBackgroundDirty()
        {
            SetBackgroundDirty(Rectangle.Empty);
        }

        private void SetBackgroundDirty(Rectangle r)
        {
            // An empty rectangle means the whole element is invalidated.
            if (r.IsEmpty)
            {
                Invalidate();
            }
            else
            {
                Invalidate(r);
            }
        }

        private bool IsDefaultText(string text)
        {
            // The placeholder shows only while the text is empty, and then either when the control
            // is unfocused or when the mode is UnlessEditing. Any other mode hides it while
            // focused.
            return (text == null || text.Length == 0) && (!Focused || (DefaultTextVisibleMode == UITextBoxDefaultTextVisibleMode.UnlessEditing));
        }

        /// <summary>
        /// Clamps a requested selection against the given text, stores it and returns true only if
        /// the stored start or length changed. The text is a parameter so the Text setter can check
        /// the new value before assigning it.
        /// </summary>
        private bool EnsureSelection(string text, int selStart, int selLength)
        {
            // A start outside 0 to text.Length is clamped, and the multiline adjustment below then
            // does not run.
            if (selStart < 0)
            {
                selStart = 0;
            }
            else if (selStart > text.Length)
            {
                selStart = text.Length;
            }
            else if (Multiline)
            {
                // Compares the old and new caret positions to tell the direction of motion when
                // the new caret lands in characters that no wrapped line covers.
                int oldEnd = m_selStart + m_selLength;
                int newEnd = selStart + selLength;

                using (UIGraphics gx = CreateGraphicsEx())
                {
                    bool outStr = false;
                    DrawTextHelper.WrapTextData wrapText = DrawTextHelper.WrapText(gx.Graphics, text, Font, WordWrap ? ContentRectangle.Width : Int32.MaxValue, outStr);
                    int lineCount = wrapText.Lines.Length;
                    int endLine = -1;
                    for (int i = 0; i < lineCount; i++)
                    {
                        DrawTextHelper.DrawLineData l = wrapText.Lines[(int)i];
                        // newEnd lies strictly between the previous line's end and this line's
                        // Index. It is pushed one step further in the direction of motion. For
                        // example, a line ending at 2 and the next starting at 4, with the caret
                        // moving right from 2 to 3, gives start 4.
                        if (endLine >= 0 && newEnd > endLine && newEnd < l.Index)
                        {
                            // A collapsed caret moves its start; a range moves its length, so the
                            // anchor stays put.
                            if (selLength == 0)
                            {
                                if (oldEnd < newEnd) selStart++; else selStart--;
                                break;
                            }
                            if (oldEnd < newEnd) selLength++; else selLength--;
                            break;
                        }
                        endLine = l.Index + l.Length;
                    }
                }
            }
            // Keeps the selection end within 0 to text.Length. For example, with length 5 and
            // start 3, a length of 4 becomes 2 and a length of -5 becomes -3.
            if (selStart + selLength > text.Length)
            {
                selLength = text.Length - selStart;
            }
            else if (selStart + selLength < 0)
            {
                selLength = -selStart;
            }
            if (m_selStart != selStart || m_selLength != selLength)
            {
                m_selStart = selStart;
                m_selLength = selLength;
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the base does not map the point, it is shifted by the scroll offset and by the gap
        /// between the content location and the client rectangle. The result is false so callers
        /// know the base did not handle it; TransformFromContainer applies the reverse offsets.
        /// </summary>
        internal override bool TransformToContainer(ref Point point, UIElement child)
        {
            if (!base.TransformToContainer(ref point, child))
            {
                // if the view has been scrolled we convert the point to the textbox coordinate system
                point.X -= (ViewOrigin.X - ScrollPosition.X);
                point.Y -= (ViewOrigin.Y - ScrollPosition.Y);
                Point location = ContentLocation;
                Point cl = ClientRectangle.Location;
                point.X -= (location.X - cl.X);
                point.Y -= (location.Y - cl.Y);

                return false;
            }
            return true;
        }

        internal override void TransformFromContainer(ref Point point, UIElement child)
        {
            base.TransformFromContainer(ref point, child);

            // Adds back exactly the offsets that TransformToContainer removes, so a point mapped
            // in both directions returns to where it started.
            point.X += (ViewOrigin.X - ScrollPosition.X);
            point.Y += (ViewOrigin.Y - ScrollPosition.Y);
            Point location = ContentLocation;
            Point cl = ClientRectangle.Location;

            point.X += (location.X - cl.X);
            point.Y += (location.Y - cl.Y);
        }

        private bool ComputeButtonsVisibility()
        {
            // Returns true if any button's visibility flipped, which tells MeasureContentSize to
            // mark the margins stale.
            bool isTextBoxChanged = false;
            if (m_buttons != null)
            {
                bool isTextEmpty = String.IsNullOrEmpty(Text);
                // Change events, which are wired to ButtonsChanged, are suspended while Visible is
                // set and resumed after the loop.
                this.m_buttons.SuspendChangeEvents = true;
                foreach (UITextBoxButton button in m_buttons)
                {
                    // Never always hides a button. WhileEditing shows it only when Text is
                    // non-empty, and UnlessEditing only when Text is empty. Any other mode shows
                    // it.
                    if (button.VisibleMode == UITextBoxButtonVisibleMode.Never || (button.VisibleMode == UITextBoxButtonVisibleMode.WhileEditing && isTextEmpty)
                        || (button.VisibleMode == UITextBoxButtonVisibleMode.UnlessEditing && !isTextEmpty))
                    {
                        isTextBoxChanged |= button.Visible;
                        button.Visible = false;
                        // Focus is returned to the text box if the button being hidden holds it.
                        if (button.Focused)
                        {
                            Focus();
                        }
                    }
                    else
                    {
                        isTextBoxChanged |= !button.Visible;
                        button.Visible = true;
                    }
                }
                this.m_buttons.SuspendChangeEvents = false;
            }
            return isTextBoxChanged;
        }

        /// <summary>
        /// Computes the width reserved on each side and the tallest button in a first pass, then
        /// sets each visible button's margin in a second pass. An absent collection gives zero
        /// margins.
        /// </summary>
        private void ComputeButtonsLayout()
        {
            if (this.m_buttons == null)
            {
                this.m_buttonsMargins = Point.Empty;
                return;
            }
            bool hasLeftAlignedButtons = false;
            bool hasRightAlignedButtons = false;
            Point buttonsSize = Point.Empty;
            int oldButtonsHeight = this.m_buttonsHeight;
            this.m_buttonsHeight = 0;
            this.m_buttons.SuspendChangeEvents = true;
            foreach (UIButton button in this.m_buttons)
            {
                if (!button.Visible)
                {
                    // Until a visible button sets a height, a hidden button keeps the previous
                    // height when the display text is empty, so the reserved height does not drop
                    // when a button hides on empty text.
                    if (m_buttonsHeight == 0 && oldButtonsHeight != 0 && string.IsNullOrEmpty(this.DisplayText))
                    {
                        m_buttonsHeight = oldButtonsHeight;
                    }
                    continue;
                }
                Size buttonSize = button.Size;
                // A button with no size of its own takes its default size.
                if (buttonSize.IsEmpty)
                {
                    button.Size = buttonSize = button.DefaultSize;
                }
                // Each button reserves its width plus ButtonSpace on its own side, and buttons
                // that are not right-aligned count as left.
                int computedButtonSpace = buttonSize.Width + this.m_buttonSpace;
                if (m_buttonsHeight < buttonSize.Height)
                {
                    this.m_buttonsHeight = buttonSize.Height;
                }
                if (button.HorizontalAlignment == HAlignment.Right)
                {
                    buttonsSize.Y += computedButtonSpace;
                    hasRightAlignedButtons = true;
                }
                else
                {
                    buttonsSize.X += computedButtonSpace;
                    hasLeftAlignedButtons = true;
                }
            }
            if (hasLeftAlignedButtons)
            {
                // On each side that has buttons, the last ButtonSpace is replaced by
                // ButtonTextSpace. For example, two 20-wide right buttons with both spaces set to
                // 5 give Y = 25 + 25 + 5 - 5 = 50.
                buttonsSize.X += this.m_buttonTextSpace - this.m_buttonSpace;
            }
            if (hasRightAlignedButtons)
            {
                buttonsSize.Y += this.m_buttonTextSpace - this.m_buttonSpace;
            }
            // The margins are stored before the second pass, which reuses buttonsSize as a running
            // offset starting from zero.
            this.m_buttonsMargins = buttonsSize;
            buttonsSize = Point.Empty;
            foreach (UIButton button in this.m_buttons)
            {
                if (!button.Visible)
                {
                    continue;
                }
                button.VerticalAlignment = VAlignment.Center;
                // Each button's margin on its side equals the widths plus spacing of the earlier
                // buttons on that side. With the example above, the first right button gets margin
                // 0 and the second 25.
                button.Margin = new Thickness(buttonsSize.X, 0, buttonsSize.Y, 0);

                ((UIRectangle)button).SetFlags(ElementInternalFlags.RecalculateBounds);

                // A zero width falls back to the default width, matching what the first pass
                // assumed.
                int width = button.Size.Width;
                if (width == 0)
                {
                    width = button.DefaultSize.Width;
                }
                width += this.m_buttonSpace;
                if (button.HorizontalAlignment == HAlignment.Right)
                {
                    buttonsSize.Y += width;
                }
                else
                {
                    buttonsSize.X += width;
                }
            }
            this.m_buttons.SuspendChangeEvents = false;
        }

        private UIButton GetButtonFromPoint(int x, int y)
        {
            // The point is converted to client-relative coordinates because button bounds are laid
            // out relative to the client rectangle. The first enabled, visible button that
            // contains it wins, and null means none.
            Point controlPoint = ClientRectangle.Location;
            x -= controlPoint.X;
            y -= controlPoint.Y;
            foreach (UIButton button in Buttons)
            {
                if (button.IsEnabledVisible)
                {
                    if (button.Bounds.Contains(x, y))
                    {
                        return button;
                    }
                }
            }
            return null;
        }

        private void DrawButtons(UIPaintEventArgs e)
        {
            // The clip is narrowed to the client rectangle in parent coordinates (offset by
            // Location) so buttons cannot paint over the border, and the original clip is restored
            // afterwards.
            UIClip clip = e.Clip;
            Rectangle r = ClientRectangle;
            Point p = Location;
            r.Offset(p.X, p.Y);
            using (Region c = new Region(r))
            {
                e.SetClip(c);
                if (m_buttons != null)
                {
                    m_buttons.SuspendChangeEvents = true;
                    foreach (UIButton button in m_buttons)
                    {
                        if (button.Visible)
                        {
                            Rectangle buttonRect = button.Bounds;
                            buttonRect.Offset(r.X, r.Y);
                            // Only buttons whose shifted bounds meet the current clip are drawn.
                            if (e.Clip.Rectangle.IntersectsWith(buttonRect))
                            {
                                button.DrawElement(e, buttonRect.Location);
                            }
                        }
                    }
                    m_buttons.SuspendChangeEvents = false;
                }
            }
            e.SetClip(clip);
        }

        /// <summary>
        /// This member overrides <see cref="UIElement.ShouldSerializeBounceMode"/>.
        /// </summary>
        /// <returns>Whether the <see cref="UIElement.BounceMode"/> should be serialized.</returns>
        protected override bool ShouldSerializeBounceMode()
        {
            // BounceMode is serialized only when it differs from None, which the constructor sets.
            return this.BounceMode != Renvaren.UIElements.BounceMode.None;
        }

        /// <summary>
        /// This member overrides <see cref="UIElement.ResetBounceMode"/>.
        /// </summary>
        public override void ResetBounceMode()
        {
            this.BounceMode = Renvaren.UIElements.BounceMode.None;
        }

        #endregion

        #region Paint methods

        /// <summary>
        /// Draws button background.
        /// </summary>
        /// <param name="e">A PaintEventArgs that contains the event data.</param>
        /// <param name="location">A Point structure that contains destination point to draw content.</param>
        protected internal override void OnPaintBackground(UIPaintEventArgs e, Point location)
        {
            // Buttons are painted with the background, so the text drawn later in OnPaint lies
            // above them.
            base.OnPaintBackground(e, location);
            DrawButtons(e);
        }

        /// <summary>
        /// Draws content to graphic.
        /// </summary>
        /// <param name="e">A PaintEventArgs that contains the event data.</param>
        /// <param name="r">Content rectangle where image is to be drawn.</param>
        protected override void OnPaint(UIPaintEventArgs e, Rectangle r)
        {
            Graphics gr = e.Graphics;
            string text = this.DisplayText;
            SolidBrush brush = DrawForeBrush;
            SolidBrush shadowBrush = ActualDrawObjects.ShadowForeBrush;
            Font font = DrawFont;

            // When the placeholder shows, its text replaces the display text and its font and
            // brush replace the normal ones, each only if it is set.
            bool defText = IsDefaultText(text);
            if (defText)
            {
                Font f = DefaultTextFont;
                text = DefaultText;
                if (f != null)
                {
                    font = f;
                }
                if (m_defaultTextColorBrush != null)
                {
                    brush = m_defaultTextColorBrush;
                }
            }
            // The caret index is the anchor plus the signed length.
            int selectionEnd = SelectionStart + SelectionLength;

            if (Multiline)
            {
                DrawMultiLine(e, text, font, brush, shadowBrush, r, defText);
            }
            else
            {
                DrawSingleLine(e, text, font, brush, shadowBrush, r, defText);
            }

            if (m_caretVisible)
            {
                // The caret is positioned against DisplayText even while the placeholder is
                // painted, using the font chosen above. An empty text places it at the start.
                DrawCaret(gr, this.DisplayText, font, r, selectionEnd);
            }
        }

        /// <summary>
        /// Skipped when the caret brush is gone or fully transparent.
        /// </summary>
        private void DrawCaret(Graphics gr, string text, Font font, Rectangle rect, int selectionEnd)
        {
            if (m_caretBrush == null || m_caretBrush.Color == Color.Transparent)
            {
                return;
            }
            // Right edge of the content, used to pull a caret that would overflow back inside.
            int r = rect.Right;

            if (Multiline)
            {
                // determine the line we are on
                bool outStr = false;
                DrawTextHelper.WrapTextData wrapText = DrawTextHelper.WrapText(gr, text, font, WordWrap ? rect.Width : Int32.MaxValue, outStr);

                int x = 0;
                int lineAlignOffset = 0;
                for (int i = 0, ic = wrapText.Lines.Length; i < ic; i++)
                {
                    DrawTextHelper.DrawLineData l = wrapText.Lines[i];
                    int i1 = selectionEnd - l.Index;
                    bool recompute = false;
                    // If the caret index falls before this line's start, it may belong to the end
                    // of a soft-wrapped previous line. It is then measured on that line and Y
                    // steps back one line.
                    if (i1 < 0)
                    {
                        if (i - 1 >= 0)
                        {
                            if (wrapText.Lines[i - 1].Wrap)
                            {
                                // our caret is on the previous line
                                l = wrapText.Lines[i - 1];
                                i1 = selectionEnd - l.Index;
                                rect.Y -= wrapText.LineHeight;
                                recompute = true;
                            }
                        }
                    }
                    // The caret is on this line if it is inside the line, or at the end of a line
                    // that does not wrap. Otherwise Y advances one line height, except after the
                    // last line.
                    if (i1 < l.Length || (!l.Wrap && i1 == l.Length) || recompute)
                    {
                        string lineText = text.Substring(l.Index, i1);
                        Size lineSize = DrawTextHelper.MeasureString(gr, lineText, font);
                        x = lineSize.Width;
                        lineAlignOffset = l.Width;
                        break;
                    }
                    else if (i < ic - 1)
                    {
                        rect.Y += wrapText.LineHeight;
                    }
                }

                {
                    // The alignment offset comes from the slack on the caret's line, so right and
                    // centre alignment match what DrawMultiLine paints.
                    rect.X += OddAlignOffset((int)(rect.Width - lineAlignOffset));
                }
                rect.X = rect.X + x - ScrollPosition.X;
                // A caret at or past the right edge is pulled back inside. For example, with r 100
                // and X 100, a 2-pixel caret moves to 98.
                if (rect.X >= r)
                {
                    rect.X -= CaretWidth - (rect.X - r);
                }
                rect.Y = rect.Y - ScrollPosition.Y;
                rect.Height = wrapText.LineHeight;
                rect.Width = CaretWidth;
                gr.FillRectangle(m_caretBrush, rect);
            }
            else
            {
                // Single-line positioning repeats DrawSingleLine's measuring, capping and
                // alignment steps so the caret lines up with the painted text.
                Size size = DrawTextHelper.MeasureString(gr, (string.IsNullOrEmpty(text)) ? "X" : text, font);
                int width = (string.IsNullOrEmpty(text)) ? 0 : size.Width;
                int height = size.Height;
                if (width > rect.Width)
                {
                    width = rect.Width;
                }

                {
                    rect.X += OddAlignOffset((int)(rect.Width - width));
                }
                rect.X = rect.X - ScrollPosition.X;
                rect.Width = CaretWidth;
                rect.Y += (rect.Height - height) / 2;
                rect.Height = height;

                // The caret index is clamped so Substring cannot run past the end.
                if (selectionEnd > text.Length)
                {
                    selectionEnd = text.Length;
                }

                string substr = text.Substring(0, selectionEnd);
                size = DrawTextHelper.MeasureString(gr, substr, font);
                int cellWidth = size.Width;

                rect.X += cellWidth;
                if (rect.X >= r)
                {
                    rect.X -= CaretWidth - (rect.X - r);
                }
                gr.FillRectangle(m_caretBrush, rect);
            }
        }

        /// <summary>
        /// Draws one line vertically centred in the rectangle, shifted left by the scroll offset
        /// and split into unselected, selected and unselected runs when a selection is visible.
        /// </summary>
        private void DrawSingleLine(UIPaintEventArgs e, string text, Font font, SolidBrush brush, SolidBrush shadowBrush, Rectangle rect, bool isDefaultText)
        {
            Graphics gr = e.Graphics;

            Size size = DrawTextHelper.MeasureString(gr, (string.IsNullOrEmpty(text)) ? "X" : text, font);
            int width = (string.IsNullOrEmpty(text)) ? 0 : size.Width;
            int height = size.Height;
            if (width > rect.Width)
            {
                width = rect.Width;
            }

            {
                // The slack left after capping the width is passed to OddAlignOffset. For example,
                // centred text 60 wide in 100 shifts right by 20.
                rect.X += OddAlignOffset((int)(rect.Width - width));
            }
            rect.X -= ScrollPosition.X;
            // The draw width grows by the scroll offset so text scrolled off the left still lays
            // out up to the visible right side.
            rect.Width = width + ScrollPosition.X;
            // Vertical centring: a 22-high rectangle and a 16-high line give Y + 3.
            rect.Y += (rect.Height - height) / 2;
            rect.Height = height;

            if (m_singleLineFormat == null)
            {
                m_singleLineFormat = new StringFormat();
                m_singleLineFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            }

            // if edit text box is not selected then HideSelection=False doesn't mean painting of selected interval
            if ((isDefaultText) || ((!Focused && HideSelection) || (SelectionLength == 0)))
            {
                DrawTextHelper.DrawString(e, text, font, brush, shadowBrush, rect, m_singleLineFormat);
                return;
            }
            // The signed selection is converted to a left edge and a count. A negative start is
            // then trimmed to 0 and its length reduced by the same amount.
            int selStart = this.SelectionStart + ((this.SelectionLength < 0) ? this.SelectionLength : 0);
            int selLength = Math.Abs(this.SelectionLength);
            Rectangle nextRect = rect;
            if (selStart < 0)
            {
                selLength += selStart;
                selStart = 0;
            }
            // The unselected prefix is drawn in the normal brush, capped to the rectangle width,
            // and the next run starts where it ends.
            if (selStart > 0)
            {
                string strSelStart = text.Substring(0, selStart);
                width = DrawTextHelper.MeasureString(gr, strSelStart, font).Width;
                if (width > rect.Width)
                {
                    width = rect.Width;
                }
                nextRect.Width = width;
                DrawTextHelper.DrawString(e, strSelStart, font, brush, shadowBrush, nextRect, m_singleLineFormat);
                nextRect.X += width;
            }
            // The brush made from SelectedBackColor fills the highlight and the one made from
            // SelectedForeColor draws the selected characters. Each run is drawn only while the
            // advance is still inside the rectangle.
            using (SolidBrush backColor = new SolidBrush(SelectedForeColor))
            using (SolidBrush foreColor = new SolidBrush(SelectedBackColor))
                if ((nextRect.X - rect.X) < rect.Width)
                {
                    string selected = text.Substring(selStart, selLength);
                    width = DrawTextHelper.MeasureString(gr, selected, font).Width;
                    nextRect.Width = width;
                    gr.FillRectangle(foreColor, nextRect);
                    DrawTextHelper.DrawString(e, selected, font, backColor, shadowBrush, nextRect, m_singleLineFormat);
                    nextRect.X += width;
                }

            // The tail after the selection is drawn only when text remains and there is horizontal
            // room left.
            if (text.Length > selStart + selLength && (nextRect.X - rect.X) < rect.Width)
            {
                string strSelEnd = text.Substring(selStart + selLength);
                width = DrawTextHelper.MeasureString(gr, strSelEnd, font).Width;
                nextRect.Width = width;
                DrawTextHelper.DrawString(e, strSelEnd, font, brush, shadowBrush, nextRect, m_singleLineFormat);
                nextRect.X += width;
            }
        }

        /// <summary>
        /// Multiline drawing is delegated to DrawTextHelper.DrawAlignedString with the selection
        /// packed into a TextSelection.
        /// </summary>
        private void DrawMultiLine(UIPaintEventArgs e, string text, Font font, SolidBrush brush,
            SolidBrush shadowBrush, Rectangle rect, bool isDefaultText)
        {
            int selStart = -1;
            int selLength = 0;

            // A start of -1 with length 0 means no highlight. It is used for the placeholder, and
            // when the control is unfocused with HideSelection on.
            if (!isDefaultText)
            {
                if (Focused || !HideSelection)
                {
                    if (SelectionLength != 0)
                    {
                        selStart = SelectionStart + ((SelectionLength < 0) ? SelectionLength : 0);
                        selLength = Math.Abs(SelectionLength);
                    }
                }
            }
            using (SolidBrush selForeColor = new SolidBrush(SelectedForeColor))
            using (SolidBrush selBackColor = new SolidBrush(SelectedBackColor))
            {
                // LayoutRightToLeft is always passed, and ForceNewLines is added only when
                // WordWrap is off.
                DrawStringOptions flags = DrawStringOptions.LayoutRightToLeft;
                if (!WordWrap)
                {
                    flags |= DrawStringOptions.ForceNewLines;
                }

                TextSelection selection = new TextSelection(selStart, selLength, selForeColor, selBackColor);
                Rectangle outRect = Rectangle.Empty;
                // The negated scroll position is passed as the origin shift, so scrolling moves
                // the text up and left within the rectangle.
                DrawTextHelper.DrawAlignedString(e, text, font, brush, shadowBrush, ref selection,
                    rect, TextAlignment, flags, null, new Point(-ScrollPosition.X, -ScrollPosition.Y), out outRect);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Called when control size changed.
        /// </summary>
        /// <param name="newCtrlSize">Size of new control parent size.</param>
        protected override void OnResize(Size newCtrlSize)
        {
            // The margins are marked stale and the document re-measured against the new content
            // width before the base handles the resize.
            m_buttonsMargins = InvalidMargin;
            UpdateDocumentSize();
            base.OnResize(newCtrlSize);
        }

        /// <summary>
        /// Called when layout changes.
        /// </summary>
        /// <param name="arg">EventArgs that contains the event data</param>
        protected override void OnLayoutChanged(EventArgs arg)
        {
            // Layout changes can change the content width, so the document is re-measured first.
            UpdateDocumentSize();
            base.OnLayoutChanged(arg);
        }

        /// <summary>
        /// Called when background changed.
        /// </summary>
        /// <param name="sender">The object that generates the event</param>
        /// <param name="e">EventArgs that contains the event data</param>
        protected override void OnBackgroundChanged(object sender, UIBrushEventArgs e)
        {
            // Only a border thickness change affects the client rectangle and button margins;
            // other brush changes go straight to the base.
            if ((e.Property & BrushProperty.BorderThickness) == BrushProperty.BorderThickness)
            {
                m_buttonsMargins = InvalidMargin;
                UpdateDocumentSize();
            }
            base.OnBackgroundChanged(sender, e);
        }

        /// <summary>
        /// Performs common work on <see cref="UIElement.LayoutUpdated"/> events.
        /// </summary>
        protected internal override void OnLayoutUpdated()
        {
            // Re-measures after every layout pass so the scroll document follows the final size.
            UpdateDocumentSize();
            base.OnLayoutUpdated();
        }

        /// <summary>
        /// Raises the MouseDown event.
        /// </summary>
        /// <param name="e">Mouse event arguments.</param>
        internal override bool ProcessMouseDown(UIMouseEventArgs e)
        {
            // A left press over a visible, enabled button stops any running scroll and is
            // re-targeted to that button, which then handles it; everything else goes to the base.
            if (e.Button == MouseButtons.Left)
            {
                Point location = e.Location;
                UIButton button = GetButtonFromPoint(location.X, location.Y);
                if (button != null)
                {
                    this.StopScroll();

                    e.Set(button, true);
                    return button.ProcessMouseDown(e);
                }
            }
            return base.ProcessMouseDown(e);
        }

        /// <summary>
        /// Occurs when the user presses the mouse button while the pointer is over the control.
        /// </summary>
        /// <param name="e">An EventArgs containing event data.</param>
        protected override void OnMouseDown(UIMouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Only left presses aimed at the text box itself, not at a button, move the caret.
            if (e.m_element != this || e.Button != MouseButtons.Left)
            {
                return;
            }

            // In DoubleClick mode every press first ends a selection in progress, so a single
            // press never keeps extending an earlier selection.
            if (TextSelectionMode == UITextBoxSelectionMode.DoubleClick)
            {
                EndTextSelection();
            }
            // Unless the mode is Always or selection is already active, a press inside the content
            // needs a second press within TextSelectionDoubleClickDelay, and no running scroll, to
            // start selecting. For example, presses at ticks 1000 and 1300 with a 500 ms delay
            // start selecting; 1000 and 1700 do not.
            if (TextSelectionMode != UITextBoxSelectionMode.Always && !IsTextSelection)
            {
                if (ContentRectangle.Contains(e.Location))
                {
                    int curTime = this.m_selectionMouseClickTime;
                    m_selectionMouseClickTime = Environment.TickCount;

                    // Never and AutoOff return here for presses inside the content, so a plain
                    // press there leaves the caret to OnClick.
                    if (TextSelectionMode == UITextBoxSelectionMode.Never || TextSelectionMode == UITextBoxSelectionMode.AutoOff || this.IsScrolling || (Math.Abs(this.m_selectionMouseClickTime - curTime) > TextSelectionDoubleClickDelay))
                    {
                        return;
                    }
                }
            }
            // The anchor and caret go to the pressed character, and dragging then extends from
            // there.
            BeginTextSelection();
            int selStart = GetCharIndexFromPoint(e.Location.X, e.Location.Y, false);
            Select(selStart, 0);
            ScrollToCaret();
        }

        /// <summary>
        /// Occurs when the user moves the mouse pointer while the pointer is over the control.
        /// </summary>
        /// <param name="e">An EventArgs containing event data.</param>
        protected internal override void OnMouseMove(UIMouseEventArgs e)
        {
            // While selecting, the caret follows the pointer and the anchor stays. selecting=true
            // makes points outside the content step one character or line past the caret, which
            // drives auto-scroll during a drag.
            if (e.Button == MouseButtons.Left && IsTextSelection)
            {
                Point location = e.Location;
                int curSelectionEnd = GetCharIndexFromPoint(location.X, location.Y, true);
                Select(SelectionStart, curSelectionEnd - SelectionStart);
                ScrollToCaret();
                // Refresh redraws at once instead of waiting, so the highlight keeps up with the
                // pointer.
                Refresh();
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        /// <summary>
        /// Occurs when the user releases the mouse button while the pointer is over the control.
        /// </summary>
        /// <param name="e">An EventArgs containing event data.</param>
        protected internal override void OnMouseUp(UIMouseEventArgs e)
        {
            // Always mode re-arms selection after each release, Never leaves the flag untouched,
            // and every other mode ends selection.
            if (TextSelectionMode == UITextBoxSelectionMode.Always)
            {
                BeginTextSelection();
            }
            else if (TextSelectionMode != UITextBoxSelectionMode.Never)
            {
                EndTextSelection();
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Occurs when the control is clicked.
        /// </summary>
        /// <param name="e">An EventArgs containing event data.</param>
        protected internal override void OnClick(UIMouseEventArgs e)
        {
            // A left click without any touch movement and outside a selection gesture places the
            // caret; a slide that scrolled does not.
            if (e.HasTouchMove == GestureDirection.None && !IsTextSelection && e.Button == MouseButtons.Left)
            {
                // do not select text after sliding
                int selStart = GetCharIndexFromPoint(e.Location.X, e.Location.Y, false);
                Select(selStart, 0);
                ScrollToCaret();
            }
            base.OnClick(e);
        }

        /// <summary>
        /// Occurs when the touch mghi gesture starts.
        /// </summary>
        /// <param name="e">The mouse event argument providing instant information about the mouse presence on the screen.</param>
        /// <param name="gesture">The gesture direction detected.</param>
        public override void OnMouseGestureStarted(UIMouseEventArgs e, GestureDirection gesture)
        {
            // do not select text while scrolling
            if (!IsTextSelection)
            {
                // The base gesture handling, scrolling included, runs only when no text selection
                // is in progress.
                base.OnMouseGestureStarted(e, gesture);
            }
        }

        /// <summary>
        /// Occurs when a key is pressed while the control has focus.
        /// </summary>
        /// <param name="e">A KeyEventArgs that contains the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys the base leaves unhandled are mapped here. e.Handled starts true and is reset
            // to false for unknown keys and for edits blocked by ReadOnly. KeyData includes
            // modifiers, so for example Ctrl+Shift+A does not match the Ctrl+A case.
            base.OnKeyDown(e);
            if (!e.Handled)
            {
                e.Handled = true;
                Keys keyCode = e.KeyData;
                switch (keyCode)
                {
                    case (Keys.A | Keys.Control):
                        SelectAll();
                        break;
                    case (Keys.C | Keys.Control):
                        Copy();
                        break;
                    case (Keys.V | Keys.Control):
                        if (!ReadOnly)
                        {
                            Paste();
                        }
                        else
                        {
                            e.Handled = false;
                        }
                        break;
                    case (Keys.X | Keys.Control):
                        if (!ReadOnly)
                        {
                            Cut();
                        }
                        else
                        {
                            e.Handled = false;
                        }
                        break;
                    case Keys.Delete:
                        if (!ReadOnly)
                        {
                            Delete();
                        }
                        else
                        {
                            e.Handled = false;
                        }
                        break;
                    case Keys.Up:
                    case (Keys.Up | Keys.Shift):
                        // Up and Down report handled only in multiline mode, so in a single line
                        // they pass on to other handlers.
                        e.Handled = UpKey(e.Shift);
                        break;
                    case Keys.Left:
                    case (Keys.Left | Keys.Shift):
                        LeftKey(e.Shift);
                        break;
                    case Keys.Down:
                    case (Keys.Down | Keys.Shift):
                        e.Handled = DownKey(e.Shift);
                        break;
                    case Keys.Right:
                    case (Keys.Right | Keys.Shift):
                        RightKey(e.Shift);
                        break;
                    case Keys.Home:
                    case (Keys.Home | Keys.Shift):
                        HomeKey(e.Shift);
                        break;
                    case Keys.End:
                    case (Keys.End | Keys.Shift):
                        EndKey(e.Shift);
                        break;
                    case Keys.Clear:
                        Clear();
                        break;
                    default:
                        e.Handled = false;
                        break;
                }
            }
            // The caret is scrolled into view after every key, handled or not.
            this.ScrollToCaret();
        }

        /// <summary>
        /// Occurs when a character key is pressed while the control has focus.
        /// </summary>
        /// <param name="e">A KeyPressEventArgs that contains the event data.</param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Character input is ignored when ReadOnly or already handled. A carriage return maps
            // to EnterKey(false), and a linefeed, which Windows sends for Ctrl+Enter, maps to
            // EnterKey(true).
            base.OnKeyPress(e);
            if ((!ReadOnly) && (!e.Handled))
            {
                char c = e.KeyChar;

                switch (c)
                {
                    case '\r': EnterKey(false); break;
                    case '\n': EnterKey(true); break;
                    case (char)(int)Keys.Escape: EscapeKey(); break;
                    case '\t': TabKey(); break;
                    case '\b': Backspace(); break;
                    default:
                        // Other control characters below space are swallowed: they insert nothing
                        // but are still marked handled.
                        if (c >= 0x20)
                        {
                            InsertChar(c);
                        }
                        e.Handled = true;
                        break;
                }
            }
            this.ScrollToCaret();
        }

        /// <summary>
        /// Occurs when the the control receives the focus.
        /// </summary>
        protected internal override void OnGotFocus()
        {
            // The repaint lets a placeholder in UnlessFocused mode disappear and a hidden
            // selection appear.
            base.OnGotFocus();
            ShowCaret();
            Invalidate();
        }

        /// <summary>
        /// Occurs when the control loeses focus.
        /// </summary>
        protected internal override void OnLostFocus()
        {
            // The caret stops blinking and the selection flag is handled as on mouse up before an
            // immediate Refresh repaints the unfocused look.
            HideCaret();
            if (TextSelectionMode == UITextBoxSelectionMode.Always)
            {
                BeginTextSelection();
            }
            else if (TextSelectionMode != UITextBoxSelectionMode.Never)
            {
                EndTextSelection();
            }
            Refresh();
            base.OnLostFocus();
        }

        /// <summary>
        /// Occurs when the <see cref="Control.Enabled"/> property value changes.
        /// </summary>
        protected internal override void OnEnabledChanged()
        {
            base.OnEnabledChanged();
            Invalidate();
        }

        /// <summary>
        /// Occurs when the button is clicked.
        /// </summary>
        [Category("Action"), Description("Occurs when the button is clicked.")]
        public event UITextBoxButtonEventHandler ButtonClick;

        /// <summary>
        /// Raises the ButtonClick event.
        /// </summary>
        /// <param name="e">The TextBoxButtonEventArgs.</param>
        protected virtual void OnButtonClick(UITextBoxButtonEventArgs e)
        {
            // A button with a non-zero Action runs it through DoAction before the ButtonClick
            // event is raised.
            if (e.Button.Action != 0)
            {
                this.DoAction(e.Button.Action);
            }
            if (this.ButtonClick != null)
            {
                this.ButtonClick(this, e);
            }
        }

        private void CaretTimerTick(object sender, EventArgs e)
        {
            // Blinking pauses while any touch scroller is active or the mouse is held down, so the
            // caret keeps its current phase during a drag.
            if (TouchScrollHelper.NoActiveScrollers && !UIElementControl.MouseGesture.IsMouseDown)
            {
                m_caretVisible = !m_caretVisible;
                Invalidate();
            }
        }
        private void ButtonsInvalidated(object sender, UITextBoxButtonEventArgs e)
        {
            // Button bounds are client-relative, so they are shifted by the client location and
            // only that area is repainted.
            Rectangle r = e.Button.Bounds;
            Point p = ClientRectangle.Location;
            r.Offset(p.X, p.Y);
            SetBackgroundDirty(r);
        }

        private void ButtonsChanged(object sender, UITextBoxButtonEventArgs e)
        {
            // Any structural change to the buttons makes the margins stale, re-measures the
            // document and repaints everything.
            m_buttonsMargins = InvalidMargin;
            UpdateDocumentSize();
            SetBackgroundDirty();
        }

        private void ButtonsClick(object sender, UITextBoxButtonEventArgs e)
        {
            OnButtonClick(e);
        }

        //---------- handle keys ----------
        private void EnterKey(bool ctrl)
        {
            if (Multiline)
            {
                // In multiline mode a CR LF pair is inserted unless an AcceptButton is set and
                // AcceptsReturn equals ctrl. With AcceptsReturn true, Enter adds a line and
                // Ctrl+Enter clicks; with it false, the two are swapped. In a single line only the
                // click can happen.
                if (AcceptButton == null || AcceptsReturn ^ ctrl)
                {
                    Paste("\r\n");
                }
                else
                {
                    AcceptButton.PerformClick();
                }
            }
            else
            {
                if (AcceptButton != null)
                {
                    AcceptButton.PerformClick();
                }
            }
        }

        /// <summary>
        /// Tab and Escape characters reach these handlers and insert nothing.
        /// </summary>
        private void TabKey()
        {

        }
        private void EscapeKey()
        {

        }

        private void EndKey(bool shift)
        {
            // In a single line, Shift+End extends from the anchor to the end; for example, start 3
            // in a 10-character text gives Select(3, 7). Plain End moves the caret to the end.
            // Multiline defers to HandleMultilineKey.
            if (!Multiline)
            {
                if (shift)
                    Select(SelectionStart, Text.Length - SelectionStart);
                else
                    Select(Text.Length, 0);
            }
            else
            {
                HandleMultilineKey(Keys.End, shift);
            }
        }

        private void HomeKey(bool shift)
        {
            if (!Multiline)
            {
                // Shift+Home uses a negative length reaching back to index 0 from the anchor;
                // plain Home collapses the caret at 0.
                if (shift)
                    Select(SelectionStart, -SelectionStart);
                else
                    Select(0, 0);
            }
            else
            {
                HandleMultilineKey(Keys.Home, shift);
            }
        }

        private void RightKey(bool shift)
        {
            // Shift grows the signed length by one. Without Shift the caret collapses one past the
            // current caret, so start 4 with length -2 gives Select(3, 0). EnsureSelection clamps
            // at the text end.
            if (shift)
                Select(SelectionStart, SelectionLength + 1);
            else
                Select(SelectionStart + SelectionLength + 1, 0);
        }

        private bool DownKey(bool shift)
        {
            // Returns false in single-line mode so OnKeyDown leaves Down unhandled.
            return (Multiline) ? HandleMultilineKey(Keys.Down, shift) : false;
        }

        private void LeftKey(bool shift)
        {
            // Mirrors RightKey; a caret at 0 asks for -1, which EnsureSelection clamps back to 0.
            if (shift)
                Select(SelectionStart, SelectionLength - 1);
            else
                Select(SelectionStart + SelectionLength - 1, 0);
        }

        private bool UpKey(bool shift)
        {
            return (Multiline) ? HandleMultilineKey(Keys.Up, shift) : false;
        }

        private void Clear()
        {
            Text = null;
        }

        private void Backspace()
        {
            // An existing selection is deleted instead of the character before the caret.
            if (Math.Abs(SelectionLength) > 0)
            {
                Delete();
                return;
            }
            if (SelectionStart > 0)
            {
                int count = 1;
                int idx = SelectionStart - 1;
                if (idx < Text.Length)
                {
                    // A CR LF or LF CR pair before the caret is removed as one unit. For example,
                    // "ab\r\ncd" with the caret at 4 becomes "abcd" with the caret at 2.
                    if ((Text[idx] == '\n' && idx - 1 >= 0 && Text[idx - 1] == '\r') ||
                        (Text[idx] == '\r' && idx - 1 >= 0 && Text[idx - 1] == '\n'))
                    {
                        idx--;
                        count++;
                    }
                    Text = Text.Remove(idx, count);
                    Select(idx, 0);
                }
            }
        }

        private void Delete()
        {
            String str = Text;
            // Deletes the selection starting at its left edge. With no selection it deletes the
            // character after the caret, or both characters of a CR LF or LF CR pair; "ab\r\ncd"
            // with the caret at 2 becomes "abcd".
            int selStart = this.SelectionStart + ((this.SelectionLength < 0) ? this.SelectionLength : 0);
            if (selStart < str.Length)
            {
                int selLength = Math.Abs(SelectionLength);
                if (selLength == 0)
                {
                    selLength++;
                    if (selStart + 1 < str.Length)
                    {
                        if ((str[selStart] == '\r' && str[selStart + 1] == '\n') ||
                            (str[selStart] == '\n' && str[selStart + 1] == '\r'))
                        {
                            selLength++;
                        }
                    }
                }
                Text = str.Remove(selStart, (selLength > 0) ? selLength : 1);
                Select(selStart, 0);
                // The caret is forced visible after the edit so it does not disappear in the
                // middle of a blink.
                if (m_showCaret)
                {
                    m_caretVisible = true;
                }
                Invalidate();
            }
        }

        private void InsertChar(char c)
        {
            Paste(c.ToString());
        }

        /// <summary>
        /// Copies the current selection in the text box to the Clipboard.
        /// </summary>
        public void Copy()
        {
            // Nothing is copied while a password character is set, so masked text never reaches
            // the clipboard.
            if (PasswordChar == '\0')
            {
                int sel = Math.Abs(SelectionLength);
                if (sel > 0)
                {
                    int selStart = this.SelectionStart + ((this.SelectionLength < 0) ? this.SelectionLength : 0);
                    Clipboard.SetDataObject(Text.Substring(selStart, sel));
                }
            }
        }

        /// <summary>
        /// Copies the current selection in the text box to the Clipboard, 
        /// and then deletes the current selection in the text box.
        /// </summary>
        public void Cut()
        {
            // Cut is likewise refused for password fields, and does nothing when the selection is
            // empty.
            if (PasswordChar == '\0' && Math.Abs(SelectionLength) > 0)
            {
                Copy();
                Delete();
            }
        }

        private string ApplyCharacterCasing(string str)
        {
            // Returns null for null or empty input, which callers treat as nothing to insert.
            if (str == null || str.Length < 1)
            {
                return null;
            }

            switch (CharacterCasing)
            {
                case UITextBoxCharacterCasing.Normal:
                    break;
                case UITextBoxCharacterCasing.Lower:
                    // ToLower and ToUpper without arguments use the current culture.
                    return str.ToLower();
                case UITextBoxCharacterCasing.Upper:
                    return str.ToUpper();
                case UITextBoxCharacterCasing.Numeric:
                    // Numeric rejects the whole string if any character fails Char.IsNumber, which
                    // also accepts numeric characters outside 0 to 9.
                    foreach (char c in str)
                    {
                        if (!Char.IsNumber(c))
                        {
                            return null;
                        }
                    }
                    break;
            }

            return str;
        }

        /// <summary>
        /// Turns the horizontal slack into a left shift. Right alignments take all of it and Top,
        /// Center and Bottom take half; for example, 40 pixels of slack centred gives 20. Every
        /// other alignment gives 0.
        /// </summary>
        private int OddAlignOffset(int alignOffset)
        {
            switch (TextAlignment)
            {
                case Alignment.TopRight:
                case Alignment.BottomRight:
                case Alignment.CenterRight:
                    {
                        return alignOffset;
                    }
                case Alignment.Bottom:
                case Alignment.Top:
                case Alignment.Center:
                    {
                        return (alignOffset / 2);
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Maps a point in element coordinates to a character index in DisplayText, returning 0
        /// while the placeholder is shown or the content area is empty.
        /// </summary>
        private int GetCharIndexFromPoint(int x, int y, bool selecting)
        {
            string text = DisplayText;
            if (IsDefaultText(text)) // should never happen, as the default text is not clickable
            {
                return 0;
            }

            Rectangle rect = ContentRectangle;
            if (rect.IsEmpty)
            {
                return 0;
            }
            if (!Multiline) // single line
            {
                int selectionEnd = SelectionStart + SelectionLength;
                // Outside the content, a drag steps one character past the caret so the view
                // scrolls. A plain press clamps to the start or the end instead.
                if (x < rect.Left)
                {
                    return selecting ? selectionEnd - 1 : 0;
                }
                if (x > rect.Right)
                {
                    return selecting ? selectionEnd + 1 : text.Length;
                }
                x += ScrollPosition.X;

                float pos = 0;

                using (UIGraphics gxc = CreateGraphicsEx())
                {
                    Size size = DrawTextHelper.MeasureString(gxc.Graphics, text, Font);
                    if (size.Width > rect.Width)
                    {
                        size.Width = rect.Width;
                    }
                    // The alignment shift used when painting is removed before hit testing, so
                    // centred and right-aligned text map the same way.
                    x -= OddAlignOffset((int)(rect.Width - size.Width));
                    for (int i = 0; i < text.Length; i++)
                    {
                        size = DrawTextHelper.MeasureString(gxc.Graphics, text[i].ToString(), Font);
                        // Returns the first character whose midpoint is at or after x. For
                        // example, 8-pixel characters with rect.X 5 and x 15 give index 1, because
                        // 15 <= 5 + 8 + 4.
                        if (x <= rect.X + pos + size.Width / 2)
                        {
                            return i;
                        }
                        pos += size.Width;
                    }
                    return text.Length;
                }
            }

            // multiline EDIT
            using (UIGraphics gxm = CreateGraphicsEx())
            {
                Rectangle r = rect;
                Font font = Font;

                bool outStr = false;
                DrawTextHelper.WrapTextData wrapText = DrawTextHelper.WrapText(gxm.Graphics, text, font, WordWrap ? r.Width : Int32.MaxValue, outStr);
                int lineCount = wrapText.Lines.Length;
                // The line under the pointer comes from y plus the vertical scroll, divided by the
                // line height.
                int realLine = (y - rect.Y + ScrollPosition.Y) / wrapText.LineHeight;
                if (y < rect.Top)
                {
                    // Above or below the content a drag steps one line further, while a press
                    // picks the first or last visible line. The result is then clamped to the
                    // lines that exist.
                    realLine = selecting ? realLine - 1 : ScrollPosition.Y / wrapText.LineHeight;
                }
                if (y > rect.Bottom)
                {
                    realLine = selecting ? realLine + 1 : ScrollPosition.Y / wrapText.LineHeight + (rect.Height / wrapText.LineHeight);
                }

                if (realLine < 0)
                {
                    realLine = 0;
                }
                else if (realLine >= lineCount)
                {
                    realLine = lineCount - 1;
                }

                DrawTextHelper.DrawLineData l = wrapText.Lines[(int)realLine];
                // An empty last line maps to the end of the text.
                if (realLine == lineCount - 1 && l.Length == 0)
                {
                    return text.Length;
                }
                x += ScrollPosition.X;
                int lineWidth = l.Width;
                if (lineWidth > rect.Width)
                {
                    lineWidth = rect.Width;
                }
                x -= OddAlignOffset((int)(rect.Width - lineWidth));
                float pos = 0;

                string lineText = text.Substring(l.Index, l.Length);
                for (int i = 0; i < lineText.Length; i++)
                {
                    Size size = DrawTextHelper.MeasureString(gxm.Graphics, lineText[i].ToString(), font);
                    if (x <= rect.X + pos + size.Width / 2)
                    {
                        return l.Index + i;
                    }
                    pos += size.Width;
                }
                // Past every midpoint on the line, the index is the line's end.
                return l.Index + l.Length;
            }
        }

        private void ShowCaret()
        {
            // Shows the caret immediately and starts the blink timer.
            m_caretVisible = true;
            m_showCaret = true;
            m_caretTimer.Enabled = true;
        }

        private void HideCaret()
        {
            // The null check covers calls after Dispose has released the timer.
            if (m_caretTimer != null)
            {
                m_caretTimer.Enabled = false;
            }
            m_caretVisible = false;
            m_showCaret = false;
        }

        /// <summary>
        /// Ensures that the caret is visible in the multiline edit control.
        /// </summary>
        public void ScrollToCaret()
        {
            // Does nothing while the content area is empty. When the placeholder shows, it is
            // scrolled into view with its own font and the caret at index 0.
            Rectangle rect = ContentRectangle;
            if (rect.IsEmpty)
            {
                return;
            }
            using (UIGraphics e = CreateGraphicsEx())
            {
                Rectangle trect = rect;
                string text = DisplayText;
                bool isDefaultText = IsDefaultText(text);
                if (isDefaultText)
                {
                    text = DefaultText;
                }
                Font font = isDefaultText ? DefaultTextFont : Font;
                int is1 = isDefaultText ? 0 : (SelectionStart + SelectionLength);
                ScrollToCaret(e.Graphics, text, font, is1, trect.Size);
            }
        }

        /// <summary>
        /// Adjusts a copy of ScrollPosition so the caret's line and column fit in the given size,
        /// and assigns it only if it changed.
        /// </summary>
        private void ScrollToCaret(Graphics gr, string text, Font font, int selectionEnd, Size size)
        {
            Point pt = ScrollPosition;
            if (Multiline)
            {
                // determine the line we are on
                bool outStr = false;
                DrawTextHelper.WrapTextData wrapText = DrawTextHelper.WrapText(gr, text, font, WordWrap ? size.Width : Int32.MaxValue, outStr);
                int lines = wrapText.Lines.Length;

                int y = 0;
                for (int i = 0; i < lines; i++)
                {
                    DrawTextHelper.DrawLineData l = wrapText.Lines[(int)i];
                    int i1 = selectionEnd - l.Index;
                    bool recompute = false;
                    // The caret's line is found with the same rule as DrawCaret, including placing
                    // an index in the gap after a soft wrap at the end of the previous line.
                    if (i1 < 0)
                    {
                        if (i - 1 >= 0)
                        {
                            if (wrapText.Lines[i - 1].Wrap)
                            {
                                // our caret is on the previous line
                                l = wrapText.Lines[i - 1];
                                i1 = selectionEnd - l.Index;
                                recompute = true;
                            }
                        }
                    }
                    if (i1 < l.Length || (!l.Wrap && i1 == l.Length) || recompute)
                    {
                        // With WordWrap on, nothing extends past the width, so horizontal scroll
                        // resets to 0.
                        if (WordWrap)
                        {
                            pt.X = 0;
                            break;
                        }
                        string lineText = text.Substring(l.Index, i1);
                        // The caret's x relative to the current scroll, moved just enough to bring
                        // it back between 0 and the width.
                        int x1 = DrawTextHelper.MeasureString(gr, lineText, font).Width - pt.X;
                        if (x1 > size.Width)
                        {
                            pt.X += x1 - size.Width;
                            break;
                        }
                        else if (x1 < 0)
                        {
                            pt.X += x1;
                            break;
                        }
                        break;
                    }
                    else if (i < lines - 1)
                    {
                        y += wrapText.LineHeight;
                    }
                }
                int y1 = y - pt.Y;
                if (wrapText.Height < size.Height)
                {
                    pt.Y = 0;
                }
                else if (y1 + wrapText.LineHeight > size.Height)
                {
                    pt.Y += y1 + wrapText.LineHeight - size.Height;
                }
                else if (y1 < 0)
                {
                    pt.Y += y1;
                }
                else if (wrapText.Height - size.Height < pt.Y && pt.Y > 0)
                {
                    pt.Y += wrapText.Height - size.Height - pt.Y;
                }
            }
            else
            {
                // Single line: when the text end is left of the view's right edge, the scroll is
                // pulled back to close the gap, floored at 0. For example, text 120 wide, view 100
                // and scroll 50 give scroll 20.
                int mw = DrawTextHelper.MeasureString(gr, text, font).Width - pt.X;
                if (mw < size.Width)
                {
                    pt.X -= size.Width - mw;
                }
                if (pt.X < 0)
                {
                    pt.X = 0;
                }

                // Then the caret prefix is measured and the scroll moved so that point lies
                // between 0 and the width.
                string lineText = text.Substring(0, selectionEnd);
                int x1 = DrawTextHelper.MeasureString(gr, lineText, font).Width - pt.X;
                if (x1 > size.Width)
                {
                    pt.X += x1 - size.Width;
                }
                else if (x1 < 0)
                {
                    pt.X += x1;
                }
            }
            if (pt != ScrollPosition)
            {
                ScrollPosition = pt;
            }
        }

        /// <summary>
        /// Moves the caret for Up, Down, Home and End in multiline text, keeping the column as a
        /// character offset. Returns false only when the content area is empty or the placeholder
        /// shows.
        /// </summary>
        private bool HandleMultilineKey(Keys key, bool shift)
        {
            Rectangle rect = ContentRectangle;
            if (rect.IsEmpty)
            {
                return false;
            }

            using (UIGraphics e = CreateGraphicsEx())
            {
                Rectangle trect = rect;
                string text = DisplayText;

                if (IsDefaultText(text))
                {
                    return false;
                }

                Font font = Font;
                int selectionEnd = SelectionStart + SelectionLength;

                bool outStr = false;
                DrawTextHelper.WrapTextData wrapText = DrawTextHelper.WrapText(e.Graphics, text, font, WordWrap ? trect.Width : Int32.MaxValue, outStr);
                int numLines = wrapText.Lines.Length;

                // determine the line we are on
                int x = 0;
                int line = 0;
                // Finds the caret's line. If the caret lies past every line, line ends at
                // numLines, so Up then lands on the last line.
                for (; line < numLines; line++)
                {
                    DrawTextHelper.DrawLineData l = wrapText.Lines[(int)line];
                    x = selectionEnd - l.Index;
                    if (x < l.Length || (!l.Wrap && x == l.Length))
                    {
                        break;
                    }
                }
                // what should our line be?
                if (key == Keys.Up)
                {
                    line--;
                }
                else if (key == Keys.Down)
                {
                    line++;
                }
                // A target outside the lines leaves the caret where it was, but the key still
                // counts as handled.
                if (line >= 0 && line < numLines)
                {
                    DrawTextHelper.DrawLineData l = wrapText.Lines[line];

                    if (key == Keys.Home)
                    {
                        x = 0;
                    }
                    else if (key == Keys.End)
                    {
                        // End stops one short on a soft-wrapped line so the caret stays on that
                        // line instead of jumping to the start of the next.
                        x = l.Length - (l.Wrap ? 1 : 0);
                    }
                    else if (key == Keys.Down && line == numLines - 1 && l.Length == 0)
                    {
                        x = text.Length - l.Index;
                    }
                    else if (x > l.Length)
                    {
                        x = l.Length;
                    }
                    selectionEnd = l.Index + x;
                }
                // With Shift the anchor stays and the selection extends to the new position;
                // without it the caret collapses there.
                if (shift)
                {
                    Select(SelectionStart, selectionEnd - SelectionStart);
                }
                else
                {
                    Select(selectionEnd, 0);
                }
            }
            return true;
        }
        #endregion
    }
}
