using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Renvaren.Drawing;
using Renvaren.UIElements.Themes;
using System.Xml.Serialization;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The <see cref="UIProgressBar"/> class is a user interface control that displays the progress of an operation.
	/// </summary>
	/// <remarks>
	/// <para>
	/// To indicate the progress, the control shows a rectangle-shaped bar from left to right. The display type of bar can be 
	/// either continuous (<see cref="BarStyle"/> = <b>Continuous</b>, <b>MarqueeContinuous</b>) or segmented (<see cref="BarStyle"/> = <b>Blocks</b>, 
	/// <b>MarqueeBlocks</b>). 
	/// </para>
	/// <para>
	/// Moreover the display type (see <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/>) is defined by the values of properties that
	/// define the appearance of the control: <see cref="P:Renvaren.UIElements.UIProgressBar.BarPadding"/>, <see cref="P:Renvaren.UIElements.UIProgressBar.BarMargins"/>.
	/// Further more, the meaning of <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/>, <see cref="P:Renvaren.UIElements.UIProgressBar.Minimum"/>, <see cref="P:Renvaren.UIElements.UIProgressBar.Maximum"/>,
	/// <see cref="P:Renvaren.UIElements.UIProgressBar.Step"/> also depends on the display type regarding to the control's bar style.
	/// </para> 
	/// <para>
	/// Some experiences for the user:
	/// </para>
	/// <para>
	/// - If <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/> = <b>Continuous</b>, the progress is shown on bar of one continuous color. 
	/// The user can increse or decrese the value of the bar using <see cref="M:Renvaren.UIElements.UIProgressBar.Increment"/> and <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> respectively.
	/// The <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> property value is changed.
	/// </para>
	/// <para>
	/// - If <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/> = <b>ContinuousBlocks</b>, the progress is shown on bar consisting of small blocks of one color. 
	/// The user can increse or decrese the value of the bar using <see cref="M:Renvaren.UIElements.UIProgressBar.Increment"/> and <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> respectively.
	/// The <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> property value is changed. 
	/// The width of the blocks and the space between them are defined by the values of the control properties <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockWidth"/>, <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockSpace"/>.
	/// </para>
	/// <para>
	/// - If <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/> = <b>Blocks</b>, the progress is shown on bar consisting of equal-width blocks of one color. 
	/// The user can increse or decrese the value of the bar using <see cref="M:Renvaren.UIElements.UIProgressBar.Increment"/> and <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> respectively.
	/// The <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> property value is changed. 
	/// The width of the blocks and the space between them are defined by the values of the control properties <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockWidth"/>, <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockSpace"/>.
	/// </para>
	/// <para>
	/// - If <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/> = <b>MarqueeBlocks</b>, a small bar of blocks run back and forth accross the control. 
	/// The user can call <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> to cause movement of the marquee bar.
	/// The width of the blocks and the space between them are defined by the values of the control properties <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockWidth"/>, <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockSpace"/>.
	/// Number of the blocks is given by <see cref="P:Renvaren.UIElements.UIProgressBar.MarqueeBlockCount"/>. Movement of the marquee bar depends on the marquee style
	/// (see <see cref="P:Renvaren.UIElements.UIProgressBar.MarqueeStyle"/>).
	/// </para>
	/// <para>
	/// - If <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/> = <b>MarqueeContinuous</b>, a small continuous block of one color run back and forth accross the control. 
	/// The user can call <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> to cause movement of the marquee bar.
	/// The width of the block is defined by the value of the control property <see cref="P:Renvaren.UIElements.UIProgressBar.MarqueeWidth"/>. 
	/// Movement of the marquee bar depends on the marquee style (see <see cref="P:Renvaren.UIElements.UIProgressBar.MarqueeStyle"/>).
	/// </para>
	/// <para>
	/// Moreover, the user can associate the progress bar with some operation which has extent measured by numerical value. The bar then
	/// graphically tells the progress of the operation.Use these properties to set the progress bar's minimum and maximum values:
	/// </para>
	/// <para>
	/// <see cref="P:Renvaren.UIElements.UIProgressBar.Minimum"/> and <see cref="P:Renvaren.UIElements.UIProgressBar.Maximum"/>.
	/// </para>
	/// <para>
	/// The length of control's bar corresponds to the difference of the values <see cref="P:Renvaren.UIElements.UIProgressBar.Minimum"/> and <see cref="P:Renvaren.UIElements.UIProgressBar.Maximum"/>.
	/// </para>
	/// <para>
	/// Further, to set the progress bar value, use:
	/// </para>
	/// <para>
	/// <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/>, <see cref="M:Renvaren.UIElements.UIProgressBar.Increment"/>, <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/>, <see cref="P:Renvaren.UIElements.UIProgressBar.Step"/>.
	/// </para>
	/// <para>
	/// This way <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> of the control reflect <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> of the
	/// operation underway.
	/// For example, a typical operation might have 150 steps to completion. You would set <see cref="P:Renvaren.UIElements.UIProgressBar.Minimum"/> and <see cref="P:Renvaren.UIElements.UIProgressBar.Maximum"/>
	/// of the control to 0 and 150. As the operation progresses, you use <see cref="M:Renvaren.UIElements.UIProgressBar.Increment"/> and <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> to
	/// increment <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> to <b>150</b>. At any point you could observe the progress bar to know where the operation is.
	/// The <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> property of the control is:
	/// </para>
	/// <para>
	/// PB01.Value = PB01.Minimum + (PB01.Maximum - PB01.Minimum) * (number of steps done) / (total number of steps).
	/// </para>
	/// <para> 
	/// Setting the value of the bar's <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> property will move the bar immediately to that stage.
	/// The <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> property represents the length of the bar in units of <see cref="P:Renvaren.UIElements.UIProgressBar.Minimum"/> and 
	/// <see cref="P:Renvaren.UIElements.UIProgressBar.Maximum"/>.
	/// </para>
	/// <para> 
	/// The <see cref="P:Renvaren.UIElements.UIProgressBar.Step"/> property of the control specifies the amount of bar displaying progress for 
	/// each call to the <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> method.
	/// </para>
	/// <para> 
	/// However, setting the <see cref="P:Renvaren.UIElements.UIProgressBar.Step"/> property does not change
	/// how much the progress bar grows since <see cref="P:Renvaren.UIElements.UIProgressBar.Step"/> is the value, not the rate of change. 
	/// You must increase and decrease the <see cref="P:Renvaren.UIElements.UIProgressBar.Value"/> manually, or in a timer event handling, or elsewhere.
	/// </para>
	/// <para>
	/// For example, if your code does the following:
	/// </para>
	/// <para>
	/// UIProgressBar1.Step = 10;
	/// </para>
	/// <para>
	/// UIProgressBar1.PerformStep();
	/// </para>
	/// <para>
	/// UIProgressBar1.PerformStep();
	/// </para>
	/// <para>
	/// The progress bar moves forward by 20 - <see cref="P:Renvaren.UIElements.UIProgressBar.Step"/> times the 
	/// number of times the <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> method is called.
	/// </para>
	/// <para>
	/// However, if you set the <see cref="P:Renvaren.UIElements.UIProgressBar.Step"/> property to <b>0</b> (indicating
	/// no change in progress) and then for example call the <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> method, 
	/// the method has no effect. This occurs because your code is effectively requesting no change.
	/// </para>
	/// </remarks>
	public class UIProgressBar : UILabel
	{
		#region Construction & Destruction
		/// <summary>
		/// Initializes a new instance of the <see cref="UIProgressBar"/> class.
		/// </summary>
		public UIProgressBar()
		{
			SetFlags(ElementInternalFlags.TransparentMouse | ElementInternalFlags.ClipRoundedBounds, ElementInternalFlags.IsFocusable | ElementInternalFlags.ClipContent | ElementInternalFlags.TransparentMouse | ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ClipRoundedBounds);
            TextFormat = "{0:P0}";
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="UIProgressBar"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><b>True</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_progressBackground != null)
				{
					m_progressBackground.Dispose();
					m_progressBackground = null;
				}
				if (m_progressFill != null) 
				{
					m_progressFill.Dispose();
					m_progressFill = null;
				}
				if (_marqueeTimer != null)
				{
					// The timer is stopped before it is disposed, so that no tick calls
					// PerformStep on a disposed control.
					_marqueeTimer.Enabled = false;   
					_marqueeTimer.Dispose();
					_marqueeTimer = null;
				}
				if (_usefulRegion != null)
				{
					_usefulRegion.Dispose();
					_usefulRegion = null;
				}
			}
			base.Dispose (disposing);
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets or sets the orientation of progress bar.
		/// </summary>
		/// <value>One of the <see cref="T:System.Windows.Forms.Orientation"/> values. 
		/// The default is <see cref="F:System.Windows.Forms.Orientation.Horizontal"/>.</value>
		/// <remarks>
		/// The progress bar grows horizontally or vertically regarding to the 
		/// given value of <b>Orientation</b> property.
		/// </remarks>
		[Category("Bar"), DefaultValue(Orientation.Horizontal), XmlAttribute]
		public Orientation Orientation 
		{
			get { return m_orientation; }
			set 
			{
				if (m_orientation != value) 
				{
					m_orientation = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets the display text of the element.
		/// </summary>
		/// <value>The display text of the element.</value>
		/// <remarks>
		/// If a control displays text, the <see cref="P:Renvaren.UIElements.UIProgressBar.DisplayText"/> property indicates the text to display. If the control
		/// also has a Text property, the characters specified by the format in the <see cref="P:Renvaren.UIElements.UIProgressBar.TextFormat"/>
		/// property will be applied when the value is formatted and displayed. 
		/// </remarks>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string DisplayText 
		{
			get 
			{
				// The text is cached. The Value, Minimum, Maximum and Increment paths set it back
				// to null whenever any of those change.
				if (m_displayText == null) 
				{
					float s = 1.0F;
					// An empty range (minimum equal to maximum) is shown as 100 percent.
					if (m_minimum != m_maximum) 
						s = (float) (m_value - m_minimum) / (float) (m_maximum - m_minimum);
					if (this.TextFormat != null) 
						m_displayText = String.Format(TextFormat, s, m_value, m_minimum, m_maximum);
					else
						m_displayText = String.Format("{0:P0}", s, m_value, m_minimum, m_maximum);
				}
				return m_displayText; 
			}
		}

		/// <summary>
		/// Gets or sets the text of the element.
		/// </summary>
		/// <remarks>
        /// This property is non functional in this version.
        /// </remarks>
		[Category("Text"), Description("Text displayed in the control."), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), XmlAttribute]
		public override string Text 
		{
			get { return this.DisplayText; }
			// Text is always derived from DisplayText. Values that are set are ignored.
			set{}
		}

		/// <summary>
		/// Gets or sets the format of the displayed text.
		/// </summary>
		[Category("Text"), Description("The format of the text in the control."), DefaultValue("{0:P0}"), XmlAttribute]
		public override string TextFormat 
		{
			get{return base.TextFormat;}
			set{base.TextFormat = value;}
		}

        /// <summary>
        /// Gets or sets the margins for the bar.
        /// </summary>
        /// <value>Size of the margin. The default is Thickness.Empty.</value>
        [Category("Bar"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), XmlAttribute]
        public Thickness BarMargins
        {
            get { return m_BarMargins; }
            set
            {
                if (m_BarMargins != value)
                {
                    m_BarMargins = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.BarMargins"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
		protected virtual bool ShouldSerializeBarMargins()
		{
			return m_BarMargins != Thickness.Empty;
		}

		/// <summary>
		/// Resets <see cref="P:Renvaren.UIElements.UIProgressBar.BarMargins"/> to default.
		/// </summary>
		public virtual void ResetBarMargins()
		{
			BarMargins = Thickness.Empty;
		}

        /// <summary>
        /// Gets or sets the padding of the bar.
        /// </summary>
        /// <value>The padding of the bar. The default is 1.</value>
        [Category("Bar"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), XmlAttribute]
        public Thickness BarPadding
        {
            get { return m_BarPadding; }
            set
            {
                if (m_BarPadding != value)
                {
                    m_BarPadding = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.BarPadding"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
		protected virtual bool ShouldSerializeBarPadding()
		{
			// The default padding is 1 pixel scaled for the current DPI, so it serializes only
			// when it differs from that value.
			return m_BarPadding.All != Constants.DPIScaleX(1);
		}

		/// <summary>
		/// Resets <see cref="P:Renvaren.UIElements.UIProgressBar.BarPadding"/> to default.
		/// </summary>
		public virtual void ResetBarPadding()
		{
			BarPadding = new Thickness(Constants.DPIScaleX(1));
		}

        /// <summary>
        /// Gets or sets a value indicating whether progress bar should grow from left to right or from right to left 
        /// (for progress bar orientation = horizontal)/from bottom to top or from top to bottom 
        /// (for progress bar orientation = vertical).
        /// </summary>
        /// <value><b>true</b> if progress bar grows from right to left/from top to bottom, 
        /// <b>false</b> if it grows from left to right/from bottom to top.
        /// The default is <b>false</b>.
        /// </value>
        /// <remarks>
        /// If <see cref="P:Renvaren.UIElements.UIProgressBar.Orientation"/> = <b>Horizontal</b> then 
        /// the progress bar grows from right to left if <b>RightToLeft</b> = <b>true</b>, from left to right 
        /// if <b>RightToLeft</b> = <b>false</b>.
        /// If <see cref="P:Renvaren.UIElements.UIProgressBar.Orientation"/> = <b>Vertical</b> then 
        /// the progress bar grows from top to bottom if <b>RightToLeft</b> = <b>true</b>, from bottom to top 
        /// if <b>RightToLeft</b> = <b>false</b>.
        /// </remarks>
        [Category("Bar"), DefaultValue(false), XmlAttribute]
        public bool RightToLeft
        {
            get { return _rightToLeft; }
            set
            {
                if (_rightToLeft != value)
                {
                    _rightToLeft = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets the progress background.
        /// </summary>
        /// <value>
        /// The <see cref="UIBrush"/> of the progress background.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIBrush ProgressBackground
        {
            get
            {
                if (m_progressBackground == null)
                {
                    m_progressBackground = new UIBrush();
                    // The brush is created on first use and subscribed so that any change to it
                    // repaints the control.
                    m_progressBackground.PropertyChanged += OnBrushPropertyChanged;
                }
                return m_progressBackground;
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.ProgressBackground"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
        protected bool ShouldSerializeProgressBackground()
        {
            return m_baseAppearance.ShouldSerialize(m_progressBackground, "ProgressBackground");
        }

		/// <summary>
		/// Resets <see cref="P:Renvaren.UIElements.UIProgressBar.ProgressBackground"/> to default.
		/// </summary>
        public virtual void ResetProgressBackground()
        {
            m_baseAppearance.Reset(m_progressBackground, "ProgressBackground");
        }

        /// <summary>
        /// Gets the progress fill.
        /// </summary>
        /// <value>
        /// The <see cref="UIBrush"/> of the progress fill.
        /// </value>
        [Category("Bar"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIBrush ProgressFill
        {
            get
            {
                if (m_progressFill == null)
                {
                    m_progressFill = new UIBrush();
                    m_progressFill.PropertyChanged += OnBrushPropertyChanged;
                }
                return m_progressFill;
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.ProgressFill"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
        protected bool ShouldSerializeProgressFill()
        {
            return m_baseAppearance.ShouldSerialize(m_progressFill, "ProgressFill");
        }

		/// <summary>
		/// Resets <see cref="P:Renvaren.UIElements.UIProgressBar.ProgressFill"/> to default.
		/// </summary>
        public virtual void ResetProgressFill()
        {
            m_baseAppearance.Reset(m_progressFill, "ProgressFill");
        }

        /// <summary>
        /// Gets or sets the radius of the progress background's corners.
        /// </summary>
        /// <value>Rounded radius. 0 means plain corners. The default is 0.</value>
        [Category("Appearance"), DefaultValue(0), XmlAttribute]
        public int ProgressCornerRadius
        {
            get
            {
                // These properties return defaults without creating the background brush, so
                // reading them has no side effects.
                if (m_progressBackground != null && m_progressBackground.m_corner != null)
                {
                    return m_progressBackground.m_corner.m_radius;
                }
                return 0;
            }
            set
            {
                if (this.ProgressCornerRadius != value)
                {
                    // This goes through the ProgressBackground property, which creates the brush
                    // if needed.
                    ProgressBackground.SetCornerRound(value, this.ProgressCornerStyles);
                    Invalidate();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the styles of rounded corners of the progress background. </summary>                           
        ///     
        /// <value>
        ///     The rounded corner style. The default value is (<see cref="F:Renvaren.Drawing.RoundedCornerStyles.BottomLeft"/> |
        ///     <see cref="F:Renvaren.Drawing.RoundedCornerStyles.BottomRight"/> |
        ///     <see cref="F:Renvaren.Drawing.RoundedCornerStyles.TopLeft"/> |
        ///     <see cref="F:Renvaren.Drawing.RoundedCornerStyles.TopRight"/>). 
        /// </value>                                         
        [Category("Appearance"), DefaultValue(RoundedCornerStyles.BottomLeft | RoundedCornerStyles.BottomRight | RoundedCornerStyles.TopLeft | RoundedCornerStyles.TopRight), XmlAttribute]
        public RoundedCornerStyles ProgressCornerStyles
        {
            get
            {
                if (m_progressBackground != null && m_progressBackground.m_corner != null)
                {
                    return m_progressBackground.m_corner.m_style;
                }
                return RoundedCornerStyles.BottomLeft | RoundedCornerStyles.BottomRight | RoundedCornerStyles.TopLeft | RoundedCornerStyles.TopRight;
            }
            set
            {
                if (this.ProgressCornerStyles != value)
                {
                    ProgressBackground.SetCornerRound(this.ProgressCornerRadius, value);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the text in this <see cref="T:Renvaren.UIElements.UIProgressBar"/>.
        /// </summary>
        /// <value><c>true</c> if show text; otherwise, <c>false</c>.</value>
        [Category("Text"), Description("This property determines if to display the text in the control."), DefaultValue(true), XmlAttribute]
        public bool ShowText
        {
            get { return m_showText; }
            set
            {
                if (m_showText != value)
                {
                    m_showText = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the style of bar for this <see cref="T:Renvaren.UIElements.UIProgressBar"/>.
        /// </summary>
        /// <value>The bar style.</value>
        [Category("Bar"), Description("Specifies the style that is used to indicate the progress of an operation."), XmlAttribute]
        public ProgressBarBarStyle BarStyle
        {
            get { return _barStyle; }
            set
            {
                if (this._barStyle != value)
                {
                    _barStyle = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
        protected virtual bool ShouldSerializeBarStyle()
        {
            return _barStyle != ProgressBarBarStyle.Continuous;
        }

        /// <summary>
        /// Gets or sets the value of the progress bar.
        /// </summary>
        [Category("Data"), DefaultValue(0), XmlAttribute]
        public int Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // The value is clamped into the range Minimum to Maximum and never throws. Setting
                // 150 with a maximum of 100 gives 100.
                if (value < m_minimum)
                {
                    value = m_minimum;
                }
                if (value > m_maximum)
                {
                    value = m_maximum;
                }

                if (m_value != value)
                {
                    int oldVal = m_value;

                    // The cached text is cleared before InvalidateChange, so a repaint shows the
                    // new text.
                    m_displayText = null;
                    m_value = value;

                    InvalidateChange(oldVal);
                }
            }
        }

        /// <summary>
        /// Gets or sets the upper bound for the progress bar.
        /// </summary>
        [Category("Data"), DefaultValue(100), XmlAttribute]
        public int Maximum
        {
            get
            {
                return m_maximum;
            }
            set
            {
                // Maximum is never allowed below Minimum. A smaller value is raised to Minimum.
                if (value < m_minimum)
                {
                    value = m_minimum;
                }
                if (m_maximum != value)
                {
                    m_maximum = value;
                    m_displayText = null;
                    // Setting Value again clamps the current value into the new range.
                    this.Value = m_value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the lower bound for the progress bar.
        /// </summary>
        [Category("Data"), DefaultValue(0), XmlAttribute]
        public int Minimum
        {
            get
            {
                return m_minimum;
            }
            set
            {
                // Minimum is never allowed above Maximum. A larger value is lowered to Maximum.
                if (value > m_maximum)
                {
                    value = m_maximum;
                }
                if (this.m_minimum != value)
                {
                    this.m_minimum = value;
                    this.m_displayText = null;
                    // Setting Value again clamps the current value into the new range.
                    this.Value = this.m_value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the amount by which a call to the <see cref="M:Renvaren.UIElements.UIProgressBar.PerformStep"/> method 
        /// increases the current position of the progress bar.
        /// </summary>
        [Category("Data"), Description("The amount to increment the current value of the control by when the PerformStep() method is called."), DefaultValue(10), XmlAttribute]
        public int Step
        {
            get
            {
                return this.m_step;
            }
            set
            {
                // Step is not validated. A negative step makes PerformStep move the value back
                // toward Minimum, and in marquee styles it moves the bar the other way. Zero makes
                // PerformStep have no effect.
                this.m_step = value;
            }
        }

        // Marquee
        /// <summary>
        /// Gets or sets the style for the marquee in this <see cref="T:Renvaren.UIElements.UIProgressBar"/>.
        /// </summary>
        /// <value>The marquee style.</value>
        [Category("Marquee"), Description("Style of the marquee."), XmlAttribute]
        public ProgressBarMarqueeStyle MarqueeStyle
        {
            get { return _marqueeStyle; }
            set
            {
                if (_marqueeStyle != value)
                {
                    _marqueeStyle = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.MarqueeStyle"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
        protected virtual bool ShouldSerializeMarqueeStyle()
        {
            return _marqueeStyle != ProgressBarMarqueeStyle.Move;
        }

        /// <summary>
        /// Gets or sets the width of the marquee in this <see cref="T:Renvaren.UIElements.UIProgressBar"/>.
        /// </summary>
        /// <value>The width of the marquee. Must greater than 0.</value>
        /// <exception cref="T:System.ArgumentOutOfRangeException">Width must greater than 0.</exception>
        [Category("Marquee"), Description("Width of the marquee."), XmlAttribute]
        public int MarqueeWidth
        {
            get { return _marqueeWidth; }
            set
            {
                // A width of zero or less would leave no marquee to draw, so this setter throws
                // instead of clamping.
                if (value < 1)
                    throw new System.ArgumentOutOfRangeException("MarqueeWidth", "Value of '" + value.ToString() + "' is not valid for 'MarqueeWidth'. 'MarqueeWidth' must be greater than or equal to 1.");

                if (_marqueeWidth != value)
                {
                    _marqueeWidth = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.MarqueeWidth"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
        protected virtual bool ShouldSerializeMarqueeWidth()
        {
            return _marqueeWidth != Constants.DPIScaleX(20);
        }

        /// <summary>
        /// Gets or sets the block width for the bar.
        /// </summary>
        /// <value>The width of the block. Must greater than 1.</value>
        [Category("Bar"), Description("This property allows the user to set the width of the block."), XmlAttribute]
        public int BarBlockWidth
        {
            get { return _barBlockWidth; }
            set
            {
                // Block widths below 2 are raised to 2, not rejected.
                if (value < 2)
                    value = 2;

                if (_barBlockWidth != value)
                {
                    _barBlockWidth = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockWidth"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
        protected virtual bool ShouldSerializeBarBlockWidth()
        {
            return _barBlockWidth != Constants.DPIScaleX(10);
        }

        /// <summary>
        /// Gets or sets the block space, between blocks in the bar.
        /// </summary>
        /// <value>The width of the block space. Must greater than 0.</value>
        [Category("Bar"), Description("This property allows the user to set the space width between blocks."), XmlAttribute]
        public int BarBlockSpace
        {
            get { return _barBlockSpace; }
            set
            {
                // The space between blocks is at least 1 pixel.
                if (value < 1)
                    value = 1;

                if (_barBlockSpace != value)
                {
                    _barBlockSpace = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// Determines if <see cref="P:Renvaren.UIElements.UIProgressBar.BarBlockSpace"/> should be serialized
		/// </summary>
		/// <returns>True if it should be serialized, false othwerwise.</returns>
        protected virtual bool ShouldSerializeBarBlockSpace()
        {
            return _barBlockSpace != Constants.DPIScaleX(2);
        }

        /// <summary>
        /// Gets or sets the marquee block count in this <see cref="T:Renvaren.UIElements.UIProgressBar"/>.
        /// </summary>
        /// <value>The count of the marquee blocks. Must greater than 0.</value>
        /// <exception cref="T:System.ArgumentOutOfRangeException">Block count must greater than 0.</exception>
        [Category("Marquee"), Description("Number of blocks of marquee."), DefaultValue(3), XmlAttribute]
        public int MarqueeBlockCount
        {
            get { return _marqueeBlockCount; }
            set
            {
                // A count below 1 throws, because the block-group width formula needs at least one
                // block.
                if (value < 1)
                    throw new System.ArgumentOutOfRangeException("MarqueeBlockCount", "Value of '" + value.ToString() + "' is not valid for 'MarqueeBlockCount'. 'MarqueeBlockCount' must be greater than or equal to 1.");

                if (_marqueeBlockCount != value)
                {
                    _marqueeBlockCount = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the time in ms between updates of the progress bar if the progress bar is displaying a 
        /// start position.
        /// </summary>
        /// <value>The speed of the marquee animation.</value>
        [Category("Marquee"), Description("The speed of the marquee animation in milliseconds."), DefaultValue(100), XmlAttribute]
        public int MarqueeAnimationSpeed
        {
            // Reading this property creates the timer if it does not exist yet, with a default
            // interval of 100 ms.
            get { return MarqueeTimer.Interval; }
            set
            {
                if (MarqueeTimer.Interval != value)
                {
                    // The getter call just above ensures the timer exists before the field is
                    // used.
                    _marqueeTimer.Interval = value;
                }
            }
        }
        /// <summary>
        /// Increments the value of the progress bar by the amount specified.
        /// </summary>
        /// <param name="value">The amount by which to increment the progress bars current value.        </param>
        public void Increment(int value)
        {
            // In marquee styles Increment has no effect. Only PerformStep moves the marquee.
            if (_barStyle == ProgressBarBarStyle.MarqueeBlocks || _barStyle == ProgressBarBarStyle.MarqueeContinuous)
                return;

            int oldPos = m_value;
            this.m_value += value;
            // The value is clamped after it is added, so overshooting either end leaves it at that
            // end.
            if (m_value < m_minimum)
            {
                m_value = m_minimum;
            }
            if (m_value > m_maximum)
            {
                m_value = m_maximum;
            }
            
            m_displayText = null;
            InvalidateChange(oldPos);
        }

        /// <summary>
        /// Advances the current position of the progress bar by the amount of the <b>Step</b> property.
        /// </summary>
        /// <remarks>
        /// When the calling of this method causes the value of the control to exceed the maximum
        /// value for the element, the value is set equal to the maximum. 
        /// If the <see cref="P:Renvaren.UIElements.UIProgressBar.BarStyle"/> property is set to <b>Marquee</b> then this method moves the marquee forward one step.
        /// </remarks>
        public void PerformStep()
        {
            int oldPos = m_value;
            if (_barStyle == ProgressBarBarStyle.MarqueeBlocks || _barStyle == ProgressBarBarStyle.MarqueeContinuous)
            {
                System.Drawing.Rectangle barRect = this.GetBarRectangle();
                System.Drawing.Rectangle oldRect = Rectangle.Empty;
                System.Drawing.Rectangle newRect = Rectangle.Empty;
                int barWidth = this._marqueeWidth;
                int barMax = (this.m_orientation == Orientation.Horizontal ? barRect.Width : barRect.Height);
                // When text is shown, the whole bar is repainted, because the text is drawn over
                // the bar. Otherwise only the area the marquee left and the area it moved into are
                // repainted.
                bool invalidateAll = this.m_showText;
                // The old rectangle must be taken before the position changes. A false result
                // means the bar was split by a wrap, so a partial repaint cannot cover it.
                if (!invalidateAll && !this.GetMarqueeBarRectangle(barRect, ref oldRect))
                    invalidateAll = true;

                if (_barStyle == ProgressBarBarStyle.MarqueeBlocks)
                    barWidth = ((_marqueeBlockCount - 1) * (_barBlockWidth + _barBlockSpace)) + _barBlockWidth;

                // _marqueeDirection is always +1 or -1, so Step sets both the speed and which way
                // the bar moves. Only the Bounce styles flip the direction.
                _marqueePosition += m_step * _marqueeDirection;

                switch (_marqueeStyle)
                {
                    case ProgressBarMarqueeStyle.Move:
                        if (_marqueePosition >= barMax) _marqueePosition -= barMax + barWidth;
                        else if (_marqueePosition <= -barWidth) _marqueePosition += barMax + barWidth;
                        break;
                    case ProgressBarMarqueeStyle.MoveInside:
                        // MoveInside wraps the position modulo barMax, so it stays in 0 to barMax
                        // - 1. The part that runs past the end is drawn again at the start (see
                        // DoDrawMarquee).
                        if (_marqueePosition >= barMax) _marqueePosition -= barMax;
                        else if (_marqueePosition < 0) _marqueePosition += barMax;
                        break;
                    case ProgressBarMarqueeStyle.Bounce:
                        if (_marqueePosition < -barWidth) // apply this check first because it has higher priority
                        {
                            _marqueeDirection *= -1;
                            // This sets the position to exactly -barWidth, so the bar is just
                            // hidden at the start when it turns round. With barWidth 34 and
                            // position -40, the result is -40 - (34 - 40) = -34.
                            _marqueePosition -= barWidth + _marqueePosition;
                        }
                        else if (_marqueePosition >= barMax)
                        {
                            _marqueeDirection *= -1;
                            // This sets the position to exactly barMax, so the bar is just hidden
                            // past the end when it turns round.
                            _marqueePosition -= _marqueePosition - barMax;
                        }
                        break;
                    case ProgressBarMarqueeStyle.BounceInside:
                        if (_marqueePosition < 0)
                        {
                            _marqueeDirection *= -1;
                            // BounceInside mirrors the position at the start edge, so -5 becomes 5
                            // and the bar stays fully inside.
                            _marqueePosition *= -1;
                        }
                        else if (_marqueePosition + barWidth >= barMax)
                        {
                            _marqueeDirection *= -1;
                            // This sets the position to barMax - barWidth, so the far edge of the
                            // bar touches the end of the track. With barMax 200 and barWidth 34,
                            // the position becomes 166.
                            _marqueePosition -= _marqueePosition + barWidth - barMax;
                        }
                        break;
                }
                if (!invalidateAll && !this.GetMarqueeBarRectangle(barRect, ref newRect))
                    invalidateAll = true;

                // The union of the old and new marquee rectangles covers both the area that has to
                // be erased and the area that has to be drawn.
                if (!invalidateAll) // union of the old and the new rectangle
                {
                    barRect.X = (newRect.X < oldRect.X ? newRect.X : oldRect.X);
                    barRect.Y = (newRect.Y < oldRect.Y ? newRect.Y : oldRect.Y);
                    barRect.Width = (newRect.Right > oldRect.Right ? newRect.Right : oldRect.Right) - barRect.X;
                    barRect.Height = (newRect.Bottom > oldRect.Bottom ? newRect.Bottom : oldRect.Bottom) - barRect.Y;
                }
                // When invalidateAll is set, barRect is still the full bar area, so the whole
                // track is repainted.
                this.Invalidate(barRect);
            }
            else
            {
                // The value may go below Minimum when Step is negative, so both ends are clamped.
                m_value += m_step;
                if (m_value < m_minimum)
                {
                    m_value = m_minimum;
                }
                if (m_value > m_maximum)
                {
                    m_value = m_maximum;
                }
                m_displayText = null;
                InvalidateChange(oldPos);
            }
        }

        private System.Windows.Forms.Timer MarqueeTimer
        {
            get
            {
                if (_marqueeTimer == null)
                {
                    _marqueeTimer = new System.Windows.Forms.Timer();
                    // The timer stays disabled until StartMarquee is called. Each tick performs
                    // one step.
                    _marqueeTimer.Tick += new EventHandler(MarqueeTimerTick);

                    _marqueeTimer.Interval = 100;
                    _marqueeTimer.Enabled = false;
                }
                return _marqueeTimer;
            }

        }
        /// <summary>
        /// Starts the marquee. Works just for style = <b>Marquee</b>.
        /// </summary>
        /// <remarks>
        /// This method starts the animation of marquee bar as the bar runs.
        /// Marquee is the progress bar running on moving behavior.
        /// </remarks>
        public void StartMarquee()
        {
            // The timer is started only in marquee styles. In other styles this call does nothing.
            if (_barStyle == ProgressBarBarStyle.MarqueeBlocks || _barStyle == ProgressBarBarStyle.MarqueeContinuous)
                MarqueeTimer.Enabled = true;
        }

        /// <summary>
        /// Stops the display animation of marquee. Works just for style  = <b>Marquee</b>.
        /// </summary>
        /// <remarks>
        /// This method stops the automatic displaying of running marquee bar.
        /// Marquee is the progress bar running the moving behavior.
        /// </remarks>
        public void StopMarquee()
        {
            // This does not create the timer if it was never used.
            if (_marqueeTimer != null) _marqueeTimer.Enabled = false;
        }

        /// <summary>
        /// Resets the marquee.
        /// </summary>
        /// <remarks>
        /// The ResetMarquee method resets the progress bar progression position back to the initial position.
        /// This method stops progress bar running.
        /// </remarks>
        public void ResetMarquee()
        {
            StopMarquee();
            // The position goes back to the start of the track. The direction is kept, so a Bounce
            // marquee that was moving backward keeps moving backward.
            _marqueePosition = 0;
            this.Invalidate(GetBarRectangle());
        }

        private void MarqueeTimerTick(object sender, EventArgs e)
        {
            // Each tick moves the marquee by Step, so the speed is Step pixels per
            // MarqueeAnimationSpeed milliseconds.
            PerformStep();
        }

        #endregion
        #region Protected overrides
        /// <summary>
        /// Raises the Paint event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <param name="rect">The rectangle.</param>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			Rectangle progressRect = m_BarMargins.ToRectangle(rect);
			// A bar area with zero or negative size after the margins is not drawn. The text is
			// still drawn.
			if (progressRect.Width * progressRect.Height > 0)
			{
                Region maskRegion = null;
				UIClip oldClip = e.Clip;
                int borderSize = 0;
                // When the background brush draws nothing, its rounded corners are still used as a
                // clip mask so the fill is rounded.
                if (!UIBrushBase.IsNull(m_progressBackground))
                {
                    borderSize = m_progressBackground.BorderThickness;
                    m_progressBackground.Draw(e, progressRect);
                }
                else if (m_progressBackground != null && m_progressBackground.m_corner != null)
                {
                    maskRegion = m_progressBackground.m_corner.CornerRegion(progressRect, oldClip.Rectangle, borderSize);
                    if (maskRegion != null)
                    {
                        e.SetClip(new UIClip(e, maskRegion));
                        // This raise of RoundClipCounter is matched by the decrement in the
                        // cleanup below.
                        e.RoundClipCounter++;
                    }
                }

                // The padding is applied inside the background border, so the fill does not cover
                // the border.
                progressRect = this.m_BarPadding.ToRectangle(progressRect, borderSize);
                if (progressRect.Width * progressRect.Height > 0)
                    this.OnDrawBar(e, progressRect);

                if (maskRegion != null)
                {
                    maskRegion.Dispose();
                    e.SetClip(oldClip);
                    e.RoundClipCounter--;
                }
			}

            // Text is drawn after the bar so that it appears on top.
            if (m_showText) 
                this.OnDrawImageAndText(e, rect, this.DisplayText, ImageToDraw);
		}

        //Get rectangle for the currnet value of the progress bar is going to be painted in
        private bool CalculateBarRectangle(ref System.Drawing.Rectangle clientRect, bool bBlocks)
        {
            if (bBlocks)
            {
                int blockWidth = this._barBlockWidth;
                int space = this._barBlockSpace;
                int blockInterval = blockWidth + space;
                if (this.m_orientation == Orientation.Horizontal)
                {
                    int rightAligned = clientRect.Right;
                    int fullWidth = clientRect.Width;
                    int width = fullWidth;
                    if (m_value < m_maximum)
                    {
                        // The length is proportional to the value. With a length of 200 and a
                        // range of 0 to 100, a value of 37 gives 200 * 37 / 100 = 74. The integer
                        // division rounds down. An empty range (maximum not above minimum) gives
                        // 0.
                        width = ((m_maximum - m_minimum) <= 0) ? 0 : width * (m_value - m_minimum) / (m_maximum - m_minimum);
                        // Any value above the minimum shows at least one pixel, so a small amount
                        // of progress is never invisible.
                        if (width == 0 && m_value > m_minimum) width = 1;
                    }
                    // This is the block count rounded up. A length of 74 with an interval of 12
                    // gives (74 + 11) / 12 = 7 blocks. A result of 0 means there is nothing to
                    // draw, and the caller skips the bar.
                    int blocks = (width + blockInterval - 1) / blockInterval;
                    if (blocks <= 0) return false;

                    // ContinuousBlocks keeps the exact proportional length, so its last block may
                    // be cut short. The other styles round the length up to whole blocks.
                    if (this._barStyle == ProgressBarBarStyle.ContinuousBlocks)
                        clientRect.Width = width;
                    else
                    {
                        // This is the end of the last whole block: 7 blocks of 10 with space 2
                        // give 6 * 12 + 10 = 82 pixels. It is clamped so it never runs past the
                        // track.
                        clientRect.Width = (blocks - 1) * (blockWidth + space) + blockWidth;
                        if (clientRect.Width > fullWidth) clientRect.Width = fullWidth;
                    }

                    // In right-to-left mode the bar keeps its computed length but is anchored to
                    // the right edge.
                    if (_rightToLeft)
                        clientRect.X = rightAligned - clientRect.Width;
                }
                else
                {
                    int bottomAligned = clientRect.Bottom;
                    int fullHeight = clientRect.Height;
                    int height = fullHeight;
                    if (m_value < m_maximum)
                    {
                        height = ((m_maximum - m_minimum) <= 0) ? 0 : height * (m_value - m_minimum) / (m_maximum - m_minimum);
                        if (height == 0 && m_value > m_minimum) height = 1;
                    }
                    int blocks = (height + blockInterval - 1) / blockInterval;
                    if (blocks <= 0) return false;

                    if (this._barStyle == ProgressBarBarStyle.ContinuousBlocks) clientRect.Height = height;
                    else
                    {
                        clientRect.Height = (blocks - 1) * (blockWidth + space) + blockWidth;
                        if (clientRect.Height > fullHeight) clientRect.Height = fullHeight;
                    }

                    // For vertical bars the default direction is upward, so the bar is anchored to
                    // the bottom. Right-to-left means the bar grows from the top down.
                    if (!_rightToLeft)
                        clientRect.Y = bottomAligned - clientRect.Height;
                }
            }
            else if (this.m_orientation == Orientation.Horizontal)
            {
                int width = clientRect.Width;
                if (m_value < m_maximum)
                {
                    width = ((m_maximum - m_minimum) <= 0) ? 0 : width * (m_value - m_minimum) / (m_maximum - m_minimum);
                    if (width == 0 && m_value > m_minimum) width = 1;
                }

                if (_rightToLeft)
                    clientRect = new System.Drawing.Rectangle(clientRect.Right - width, clientRect.Top,
                                                          width, clientRect.Height);
                else
                    clientRect = new System.Drawing.Rectangle(clientRect.Left, clientRect.Top,
                                                          width, clientRect.Height);
            }
            else
            {
                int height = clientRect.Height;
                if (m_value < m_maximum)
                {
                    height = ((m_maximum - m_minimum) <= 0) ? 0 : height * (m_value - m_minimum) / (m_maximum - m_minimum);
                    if (height == 0 && m_value > m_minimum) height = 1;
                }

                // For vertical bars, right-to-left keeps the bar at the top. Otherwise the bar is
                // anchored to the bottom and grows upward.
                if (_rightToLeft)
                    clientRect = new System.Drawing.Rectangle(clientRect.Left, clientRect.Top,
                                                          clientRect.Width, height);
                else
                    clientRect = new System.Drawing.Rectangle(clientRect.Left, clientRect.Bottom - height,
                                                          clientRect.Width, height);
            }
            return true;
        }

        private void OnDrawBar(UIPaintEventArgs e, System.Drawing.Rectangle clientRect)
        {
            RoundedCornerStyles style = 0;

            UIClip clipRegion = UIClip.Empty;
            UIClip oldClip = e.Clip;
            int oldRoundClipCounter = e.RoundClipCounter;
            int radius = 0;
            int restoreRoundClipCounter = oldRoundClipCounter;

            if (m_progressBackground != null && m_progressBackground.m_corner != null)
            {
                radius = m_progressBackground.m_corner.m_radius;
                style = m_progressBackground.m_corner.m_style;
                if (style == 0)
                    style = this.RoundedCornerStyles;
                if (style == 0 || radius <= 0)
                {
                    radius = 0;
                    style = 0;
                }
            }
            // The fill sits inside the background's border and padding, so its corner radius is
            // reduced by those amounts to follow the outer curve. A radius of 8 with border 1 and
            // padding 1 gives 6.
            if (radius > 0)
                radius -= m_progressBackground.BorderThickness + this.m_BarPadding.All;
            else
            {
                // If the progress background has no rounding, the control's own corner radius is
                // used, reduced by the border, margins and padding that lie between them.
                radius = this.GetCornerRoundRadius - (this.BorderOffset + m_BarMargins.All + this.m_BarPadding.All);
                style = this.RoundedCornerStyles;
            }
            if (radius > 0)
            {
                // While the bar is not full, the corners on its leading edge are kept square. Only
                // the corners that touch the start of the track are rounded.
                if (m_value < m_maximum)
                {
                        if(_rightToLeft)
                        {
                            if (this.m_orientation == Orientation.Horizontal)
                                style &= ~(RoundedCornerStyles.TopLeft | RoundedCornerStyles.BottomLeft);
                            else
                                style &= ~(RoundedCornerStyles.BottomLeft | RoundedCornerStyles.BottomRight);
                        }
                        else
                        {
                            if (this.m_orientation == Orientation.Horizontal)
                                style &= ~(RoundedCornerStyles.TopRight | RoundedCornerStyles.BottomRight);
                            else
                                style &= ~(RoundedCornerStyles.TopLeft | RoundedCornerStyles.TopRight);
                        }
                }
            }
            else if (radius < 0)
            {
                radius = 0;
            }
            m_progressFill.SetCornerRound(radius, style);

            if (this._barStyle == ProgressBarBarStyle.Blocks || this._barStyle == ProgressBarBarStyle.ContinuousBlocks)
            {
                System.Drawing.Rectangle barRect = clientRect;
                // Both Blocks and ContinuousBlocks go through the block layout. If there is no
                // progress to show, nothing is drawn.
                if (this.CalculateBarRectangle(ref barRect, true))
                {
                    if (radius > 0)
                    {
                        // The rounded clip is limited to the part of the bar that is visible and
                        // that lies inside the current clip.
                        System.Drawing.Rectangle intersect = e.Clip.Rectangle;
                        intersect.Intersect(barRect);
                        clipRegion = m_progressFill.SetClip(e, clientRect, intersect, true);
                        if (clipRegion.Region != null)
                            e.SetClip(clipRegion);
                        // This records the counter after SetClip may have raised it, so the code
                        // at the end can tell whether one decrement is needed to restore it.
                        oldRoundClipCounter = e.RoundClipCounter;
                    }
                    this.DoDrawBlocks(e, clientRect, barRect, _rightToLeft, clipRegion);
                }
            }
            else if (_barStyle == ProgressBarBarStyle.MarqueeBlocks || _barStyle == ProgressBarBarStyle.MarqueeContinuous)
            {
                if (radius > 0)
                {
                    clipRegion = m_progressFill.SetClip(e, clientRect, true);
                    if (clipRegion.Region != null)
                        e.SetClip(clipRegion);
                    oldRoundClipCounter = e.RoundClipCounter;
                }
                this.DoDrawMarquee(e, clientRect, clipRegion);
            }
            else
            {
                System.Drawing.Rectangle barRect = clientRect;
                this.CalculateBarRectangle(ref barRect, false);
                this.DoDrawContinuous(e, clientRect, barRect, clipRegion);
            }

            // The rounded clip region is created for this paint only. It is released here, and the
            // previous clip is restored before returning.
            if (clipRegion.Region != null)
            {
                clipRegion.Region.Dispose();
            }
            e.SetClip(oldClip);
            // The counter is decremented at most once, and only if one of the SetClip calls above
            // raised it.
            if (restoreRoundClipCounter != oldRoundClipCounter)
                e.RoundClipCounter--;
        }

        private void DoDrawBlocks(UIPaintEventArgs e, System.Drawing.Rectangle clientRect, System.Drawing.Rectangle drawRect, bool rtl, UIClip clipRegion)
        {
            int blockWidth = this._barBlockWidth;
            int space = this._barBlockSpace;
            int blockInterval = blockWidth + space;
            int barMax = (this.m_orientation == Orientation.Horizontal ? drawRect.Width : drawRect.Height);
            // This is the number of block slots in the draw rectangle, rounded up so that a
            // trailing partial block is counted. A length of 50 with an interval of 12 gives 5.
            int blocks = (barMax + blockInterval - 1) / blockInterval;
            if (blocks == 0) return;

            int startX = 0;
            int startSpace = 0;
            if (rtl)
            {
                // In right-to-left mode the partial block goes at the start, so the whole blocks
                // end flush with the far edge. With a length of 50, 5 blocks and an interval of
                // 12, startX is 50 - 48 = 2, which gives a 2-pixel stub.
                startX = barMax - (blocks - 1) * blockInterval;
                // If the leftover is wider than one block (for example 11 when the block width is
                // 10), the extra 1 pixel becomes a leading gap, and the first block is drawn full
                // width.
                if (startX > blockWidth)
                {
                    startSpace = startX - blockWidth;
                    startX = blockWidth;
                }
            }

            Graphics g = e.Graphics;
            int pos = 0, block = 0;
            // A solid fill is drawn as separate rectangles. Any other brush is drawn once through
            // a region with the gaps cut out, so a gradient or pattern runs continuously across
            // all the blocks.
            if (m_progressFill.HasSolidFill)
            {
                // The fill's corner rounding is cleared here so that plain rectangles are drawn.
                // OnDrawBar sets the rounding again before every paint.
                m_progressFill.SetCornerRound(0, 0);
                SolidBrush brush = m_progressFill.FillBrush;
                if (this.m_orientation == Orientation.Horizontal)
                {
                    System.Drawing.Rectangle r = new System.Drawing.Rectangle(drawRect.Left, drawRect.Top, blockWidth, drawRect.Height);
                    if (rtl)
                    {
                        if (startSpace > 0)
                        {
                            pos += startSpace;
                            r.X = drawRect.Left + pos;
                        }
                        if (startX > 0)
                        {
                            r.Width = startX;
                            g.FillRectangle(brush, r);
                        }
                        r.Width = blockWidth;
                        // The stub has been drawn, so the loop starts from the next whole block
                        // after one gap.
                        pos += startX + space;
                        block++;
                    }
                    int width = drawRect.Width;
                    for (; block < blocks; ++block)
                    {
                        r.X = drawRect.Left + pos;
                        // A block that would reach the end of the track is cut to the space that
                        // remains.
                        if (width - pos > blockWidth)
                        {
                            g.FillRectangle(brush, r);
                            pos += blockWidth;
                            if (Width - pos > space) pos += space;
                            else pos = width;
                        }
                        else
                        {
                            r.Width = width - pos;
                            g.FillRectangle(brush, r);
                            pos = width;
                        }
                    }
                }
                else
                {
                    System.Drawing.Rectangle r = new System.Drawing.Rectangle(drawRect.Left, drawRect.Top, drawRect.Width, blockWidth);
                    if (rtl)
                    {
                        if (startSpace > 0)
                        {
                            pos += startSpace;
                            r.Y = drawRect.Top + pos;
                        }
                        if (startX > 0)
                        {
                            r.Height = startX;
                            g.FillRectangle(brush, r);
                        }
                        r.Height = blockWidth;
                        pos += startX + space;
                        block++;
                    }
                    int height = drawRect.Height;
                    for (; block < blocks; ++block)
                    {
                        r.Y = drawRect.Top + pos;
                        if (height - pos > blockWidth)
                        {
                            g.FillRectangle(brush, r);
                            pos += blockWidth;
                            if (Height - pos > space) pos += space;
                            else pos = height;
                        }
                        else
                        {
                            r.Height = height - pos;
                            g.FillRectangle(brush, r);
                            pos = height;
                        }
                    }
                }
            }
            else
            {
                if (_usefulRegion == null) _usefulRegion = new Region();
                _usefulRegion.MakeEmpty();
                // The region starts as the whole bar rectangle. Each gap between blocks is then
                // removed, so only the block areas are left to paint.
                _usefulRegion.Union(drawRect);
                if (this.m_orientation == Orientation.Horizontal)
                {
                    System.Drawing.Rectangle r = new System.Drawing.Rectangle(drawRect.Left, drawRect.Top, space, drawRect.Height);
                    if (rtl)
                    {
                        if (startSpace > 0)
                        {
                            r.Width = startSpace;
                            _usefulRegion.Exclude(r);
                            r.Width = space;
                            pos += startSpace;
                        }
                        // In right-to-left mode the first gap comes after the partial stub, not
                        // after a full block.
                        pos += startX;
                        r.X = drawRect.Left + pos;
                        _usefulRegion.Exclude(r);
                        pos += space;
                        block++;
                    }
                    int width = drawRect.Width;
                    for (; block < blocks; ++block)
                    {
                        if (pos + blockWidth < width)
                        {
                            pos += blockWidth;
                            r.X = drawRect.Left + pos;
                            _usefulRegion.Exclude(r);
                            if (pos + space < width) pos += space;
                            else pos = width;
                        }
                        else pos = width;
                    }
                    // Any part of the track past the last block is removed too, so the fill does
                    // not spread beyond the computed blocks.
                    if (width > pos)
                    {
                        r.X = drawRect.X + pos;
                        r.Width = width - pos;
                        _usefulRegion.Exclude(r);
                    }
                }
                else
                {
                    System.Drawing.Rectangle r = new System.Drawing.Rectangle(drawRect.Left, drawRect.Top, drawRect.Width, space);
                    if (rtl)
                    {
                        if (startSpace > 0)
                        {
                            r.Height = startSpace;
                            _usefulRegion.Exclude(r);
                            r.Height = space;
                            pos += startSpace;
                        }
                        pos += startX;
                        r.Y = drawRect.Top + pos;
                        _usefulRegion.Exclude(r);
                        pos += space;
                        block++;
                    }
                    int height = drawRect.Height;
                    for (; block < blocks; ++block)
                    {
                        if (pos + blockWidth < height)
                        {
                            pos += blockWidth;
                            r.Y = drawRect.Top + pos;
                            _usefulRegion.Exclude(r);
                            if (pos + space < height) pos += space;
                            else pos = height;
                        }
                        else pos = height;
                    }
                    if (height > pos)
                    {
                        r.Y = drawRect.Y + pos;
                        r.Height = height - pos;
                        _usefulRegion.Exclude(r);
                    }
                }
                UIClip oldClip = e.Clip;
                e.SetClip(_usefulRegion);
                // The brush is laid out over the whole client rectangle but clipped to the blocks.
                // Because of this, a gradient keeps the same position no matter how much of the
                // bar is shown.
                m_progressFill.Draw(e, clientRect);
                e.SetClip(oldClip);
            }
        }

        private void DoDrawContinuous(UIPaintEventArgs e, System.Drawing.Rectangle clientArea, System.Drawing.Rectangle barRect, UIClip clipRegion)
        {
            Graphics g = e.Graphics;
            UIClip newClip = UIClip.Empty;
            UIClip maskRegion = clipRegion;
            if (UIBrushBase.IsGradientBrush(m_progressFill))
            {
                // When the gradient runs along the bar's direction, the fill is drawn over the
                // whole track and clipped to the bar. The bar then shows a fixed gradient instead
                // of squeezing the whole gradient into its current length.
                bool gradLikeBlocks = false;
                if (this.m_orientation == Orientation.Horizontal)
                    gradLikeBlocks = (m_progressFill.Gradient.FillDirection == FillDirection.LeftToRight);
                else
                    gradLikeBlocks = (m_progressFill.Gradient.FillDirection == FillDirection.TopToBottom);

                if (gradLikeBlocks)
                {
                    if (maskRegion.Region == null)
                    {
                        newClip = new UIClip(barRect);
                        maskRegion = newClip;
                    }
                    barRect = clientArea;
                }
            }

            if (maskRegion.Region != null)
            {
                UIClip oldClip = e.Clip;
                e.SetClip(maskRegion);
                m_progressFill.Draw(e, barRect);
                e.SetClip(oldClip);
                // The temporary clip is released only if it was created here. A region passed in
                // by the caller belongs to the caller.
                if (newClip.Region != null)
                    newClip.Region.Dispose();
            }
            else
            {
                m_progressFill.Draw(e, barRect);
            }
        }

        private void CalculateMarqueeBar1(ref System.Drawing.Rectangle clientRect, ref bool rtl)
        {
            int width = clientRect.Width;
            int height = clientRect.Height;
            int x = 0, y = 0;
            int barWidth = this._marqueeWidth;
            rtl = false;

            if (this._barStyle == ProgressBarBarStyle.MarqueeBlocks)
                barWidth = ((this._marqueeBlockCount - 1) * (this._barBlockWidth + this._barBlockSpace)) + this._barBlockWidth;

            if (this.m_orientation == Orientation.Horizontal)
            {
                x = this._marqueePosition;
                width = barWidth;
                // When the marquee is partly past the start, it is cut at 0 and shortened. A
                // position of -8 with a width of 34 gives x = 0 and width 26. The rtl flag tells
                // DoDrawBlocks to put the partial block at the leading side.
                if (this._marqueePosition < 0)
                {
                    x = 0;
                    width += this._marqueePosition;
                    rtl = true;
                }
                else if (this._marqueePosition + barWidth >= clientRect.Width)
                    width = clientRect.Width - this._marqueePosition;
            }
            else
            {
                y = this._marqueePosition;
                height = barWidth;
                if (this._marqueePosition < 0)
                {
                    y = 0;
                    height += this._marqueePosition;
                    rtl = true;
                }
                else if (this._marqueePosition + barWidth >= clientRect.Height)
                    height = clientRect.Height - this._marqueePosition;
            }
            clientRect = new System.Drawing.Rectangle(clientRect.Left + x, clientRect.Top + y, width, height);
        }

        private void DoDrawMarquee(UIPaintEventArgs e, System.Drawing.Rectangle clientRect, UIClip clipRegion)
        {
            switch (this._marqueeStyle)
            {
                case ProgressBarMarqueeStyle.Move:
                case ProgressBarMarqueeStyle.Bounce:
                case ProgressBarMarqueeStyle.BounceInside:
                    bool rtl = false;
                    System.Drawing.Rectangle drawRect = clientRect;
                    this.CalculateMarqueeBar1(ref drawRect, ref rtl);
                    if (this._barStyle == ProgressBarBarStyle.MarqueeContinuous)
                        this.DoDrawContinuous(e, clientRect, drawRect, clipRegion);
                    else if (this._barStyle == ProgressBarBarStyle.MarqueeBlocks)
                        this.DoDrawBlocks(e, clientRect, drawRect, rtl, clipRegion);
                    break;
                case ProgressBarMarqueeStyle.MoveInside:
                    int width = clientRect.Width;
                    int height = clientRect.Height;
                    int clientSize;
                    int x = 0, y = 0;
                    int bound = this._marqueeWidth;

                    if (this._barStyle == ProgressBarBarStyle.MarqueeBlocks)
                        bound = ((this._marqueeBlockCount - 1) * (this._barBlockWidth + this._barBlockSpace)) + this._barBlockWidth;

                    if (this.m_orientation == Orientation.Horizontal)
                    {
                        clientSize = width;
                        x = this._marqueePosition;
                        width = bound;
                    }
                    else
                    {
                        clientSize = height;
                        y = this._marqueePosition;
                        height = bound;
                    }
                    // The marquee fits without wrapping only if its far edge stays inside the
                    // track.
                    if (this._marqueePosition + bound < clientSize)
                    {
                        System.Drawing.Rectangle insideRect = new System.Drawing.Rectangle(clientRect.Left + x, clientRect.Top + y, width, height);
                        if (this._barStyle == ProgressBarBarStyle.MarqueeContinuous)
                            this.DoDrawContinuous(e, clientRect, insideRect, clipRegion);
                        else if (this._barStyle == ProgressBarBarStyle.MarqueeBlocks)
                            this.DoDrawBlocks(e, clientRect, insideRect, false, clipRegion);
                    }
                    else
                    {
                        // When the marquee wraps, it is drawn in two pieces. With a track of 200,
                        // a position of 190 and a bound of 34, there is a 24-pixel piece at the
                        // start and a 10-pixel piece from position 190 to the end.
                        int wrapBound1 = clientRect.Width;
                        int wrapBound2 = clientRect.Height;
                        if (this.m_orientation == Orientation.Horizontal)
                            wrapBound1 = this._marqueePosition + bound - clientSize;
                        else
                            wrapBound2 = this._marqueePosition + bound - clientSize;

                        if (this._barStyle == ProgressBarBarStyle.MarqueeContinuous)
                        {
                            this.DoDrawContinuous(e, clientRect,
                                new Rectangle(clientRect.Left, clientRect.Top, wrapBound1, wrapBound2),
                                clipRegion);
                            this.DoDrawContinuous(e, clientRect,
                                new Rectangle(clientRect.Left + x, clientRect.Top + y, clientRect.Width - x, clientRect.Height - y),
                                clipRegion);
                        }
                        else if (this._barStyle == ProgressBarBarStyle.MarqueeBlocks)
                        {
                            // The wrapped piece at the start uses right-to-left block layout, so
                            // its partial block lines up with the piece at the end.
                            this.DoDrawBlocks(e, clientRect,
                                new Rectangle(clientRect.Left, clientRect.Top, wrapBound1, wrapBound2),
                                true,
                                clipRegion);
                            this.DoDrawBlocks(e, clientRect,
                                new Rectangle(clientRect.Left + x, clientRect.Top + y, clientRect.Width - x, clientRect.Height - y),
                                false,
                                clipRegion);
                        }
                    }
                    break;
            }
        }

        private System.Drawing.Rectangle GetBarRectangle()
        {
            // This follows the same inset steps as OnPaint (margins, border, then padding), so the
            // repaint areas match what is painted.
            System.Drawing.Rectangle barRect = m_BarMargins.ToRectangle(this.ContentRectangle, this.m_progressFill != null ? this.m_progressFill.BorderThickness : 0);
            return m_BarPadding.ToRectangle(barRect);
        }

        private bool GetBarRectangle(int pos, System.Drawing.Rectangle barRect, ref System.Drawing.Rectangle bar)
        {
            if (this._barStyle == ProgressBarBarStyle.Blocks || this._barStyle == ProgressBarBarStyle.ContinuousBlocks)
            {
                bar = barRect;
                int curValue = m_value;
                m_value = pos;
                bool hasBar = CalculateBarRectangle(ref bar, true);
                m_value = curValue;
                if (!hasBar) return false;
            }
            else if (this._barStyle == ProgressBarBarStyle.MarqueeBlocks || this._barStyle == ProgressBarBarStyle.MarqueeContinuous)
                return this.GetMarqueeBarRectangle(barRect, ref bar);
            else
            {
                bar = barRect;
                int curValue = m_value;
                m_value = pos;
                CalculateBarRectangle(ref bar, false);
                m_value = curValue;
            }
            return true;
        }

        private bool GetMarqueeBarRectangle(System.Drawing.Rectangle barRect, ref System.Drawing.Rectangle bar)
        {
            // In MoveInside mode a wrapped marquee has two pieces, and a single rectangle cannot
            // describe them. The method then returns false, and callers repaint the whole bar.
            if (_marqueeStyle == ProgressBarMarqueeStyle.MoveInside)
            {
                int width = barRect.Width;
                int height = barRect.Height;
                int clientSize, x = 0, y = 0, bound = this._marqueeWidth;
                if (this._barStyle == ProgressBarBarStyle.MarqueeBlocks)
                    bound = ((this._marqueeBlockCount - 1) * (this._barBlockWidth + this._barBlockSpace)) + this._barBlockWidth;

                if (this.m_orientation == Orientation.Horizontal)
                {
                    clientSize = width;
                    x = this._marqueePosition;
                    width = bound;
                }
                else
                {
                    clientSize = height;
                    y = this._marqueePosition;
                    height = bound;
                }
                if (this._marqueePosition + bound < clientSize)
                {
                    bar = new System.Drawing.Rectangle(barRect.Left + x, barRect.Top + y, width, height);
                    return true;
                }
                return false;
            }
            bool rtl = false;
            bar = barRect;
            CalculateMarqueeBar1(ref bar, ref rtl);
            return true;
        }

        private void InvalidateChange(int oldPos)
        {
            // If the value did not change, nothing is repainted.
            if (oldPos == this.m_value) return;
            // With text shown, the percentage text may change as well, so the whole control is
            // repainted.
            if (m_showText)
            {
                this.Invalidate();
            }
            else
            {
                System.Drawing.Rectangle barRect = GetBarRectangle();
                System.Drawing.Rectangle oldRect = System.Drawing.Rectangle.Empty;
                System.Drawing.Rectangle newRect = System.Drawing.Rectangle.Empty;
                // Only the area between the old and new bar ends is repainted. If either rectangle
                // cannot be computed, the whole bar area is repainted.
                if (this.GetBarRectangle(oldPos, barRect, ref oldRect) && this.GetBarRectangle(m_value, barRect, ref newRect))
                {
                    // This is the union of the old and new bar rectangles.
                    barRect.X = newRect.X < oldRect.X ? newRect.X : oldRect.X;
                    barRect.Y = newRect.Y < oldRect.Y ? newRect.Y : oldRect.Y;
                    barRect.Width = (newRect.Right > oldRect.Right ? newRect.Right : oldRect.Right) - barRect.X;
                    barRect.Height = (newRect.Bottom > oldRect.Bottom ? newRect.Bottom : oldRect.Bottom) - barRect.Y;
                }
                this.Invalidate(barRect);
            }
        }

        void OnBrushPropertyChanged(object obj, UIBrushEventArgs e)
        {
            Invalidate();
        }

        internal protected override Size DefaultSize
        {
            // The default size is 164 by 20 pixels.
            get { return new Size(164, 20); }
        }

        protected override Size OnCalculateDesiredContentSize()
        {
            // The height is the font height plus 2 pixels above and below, scaled for the current
            // DPI.
            return new Size(DefaultSize.Width - (Padding.Horizontal + this.BorderOffset), FontHeight + 2 * Constants.DPIScaleY(2));
        }

        protected override void ScaleElement(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            bool isDesignMode = this.Site != null && this.Site.DesignMode;
            m_BarMargins.Scale(factor.Width, factor.Height);
            m_BarPadding.Scale(factor.Width, factor.Height);

            this.ProgressBackground.Scale(factor.Width, factor.Height, isDesignMode);
            this.ProgressFill.Scale(factor.Width, factor.Height, isDesignMode);

            // Scaled sizes are cut to whole pixels, not rounded. A width of 10 at factor 1.25
            // becomes 12.
            this._marqueeWidth = (int)(this._marqueeWidth * factor.Width);
            this._barBlockWidth = (int)(this._barBlockWidth * factor.Width);
            this._barBlockSpace = (int)(this._barBlockSpace * factor.Width);

            base.ScaleElement(factor, specified);
        }

        internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
        {
            this.Size = DefaultSize;
            this.m_textAlignment = Alignment.MiddleCenter;
            style.DefaultColors.DefaultControlAppearance(p, DefaultShade.Normal, false);
            // A negative theme radius leaves the control's current corner radius as it is.
            if (style.Theme.DefaultCornerRadius >= 0)
                this.m_roundedCornerRadius = (short)style.Theme.DefaultCornerRadius;

            UIBrushStyle brs;
            // The theme defaults are a forest-green fill and a null background brush. With a null
            // background, only the corner mask applies.
            if((brs = style.AddBrushStyle("ProgressFill")) != null)
                brs.Brush.SetBrush(Color.ForestGreen, Color.Black, 0, false);
            if ((brs = style.AddBrushStyle("ProgressBackground")) != null)
                brs.Brush.MakeNULL();
        }

        #endregion

        #region Private properties


        private Orientation m_orientation = Orientation.Horizontal;
        private bool _rightToLeft = false;
        Thickness m_BarMargins = Thickness.Empty;
        Thickness m_BarPadding =  new Thickness(1);

        // Bar appearance
        [Category("Bar")]
        private UIBrush m_progressBackground;
        private UIBrush m_progressFill;
        bool m_showText = true;
        ProgressBarBarStyle _barStyle = ProgressBarBarStyle.Continuous;

        // Progress properties
        int m_minimum = 0;
        int m_maximum = 100;
        int m_value = 0;
        int m_step = 10;


        // Marquee
        ProgressBarMarqueeStyle _marqueeStyle = ProgressBarMarqueeStyle.Move;
        int _marqueeWidth = 20;
        /// <summary>
        /// This is the position in pixels of the marquee's leading edge, measured from the start of
        /// the track along the bar axis. It can be negative in the Move and Bounce styles.
        /// </summary>
        int _marqueePosition = 0;
        System.Windows.Forms.Timer _marqueeTimer = null;
        int _barBlockWidth = 10;
        int _barBlockSpace = 2;
        int _marqueeBlockCount = 3;
        int _marqueeDirection = 1;
        /// <summary>
        /// The region is reused by every block paint to avoid allocating a new one each time. It is
        /// released in Dispose.
        /// </summary>
        private Region _usefulRegion = null; // reusable region

        #endregion
    }
}
