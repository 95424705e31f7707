using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a pop-up form that displays a date and time roller where you can select a date or time.
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public class UIDateTimeForm : UIBaseForm, IDateTimeElement
	{
		private bool m_bTodayChanged = false;
		private DateTime m_today = DateTime.Today;
		private bool m_IsNone = false;
		private bool m_enableMergedDayMonthRoller = false;

		private DateTimePickerFormat m_format = DateTimePickerFormat.Long;
		private string m_customFormat = String.Empty;
		private string m_noneValueText = "None";

		private DateTimeTitleMode m_dateTimeTitleMode = DateTimeTitleMode.Default;
		private DateTimeButtons m_btnType = DateTimeButtons.Default;
		private string m_dateTimeTitleFormat = "{1}";
		private bool m_bInitShowNone = false;
		private DateTime m_value = DateTime.Now;
		/// <summary>
		/// Initializes a new instance of the <see cref="UIDateTimeForm"/> class.
		/// </summary>
		public UIDateTimeForm()
			: base()
		{
		}

		/// <summary>
		/// Gets or sets the format that is used to display the date and/or time in the
		/// <see cref="T:DateTimeElement"/> control.
		/// </summary>
		[Description("Determines whether dates and times are displayed using standard or custom formatting."), Category("Appearance")]
		public DateTimePickerFormat Format
		{
			get { return this.m_format; }
			set
			{
				if (this.m_format != value)
				{
					this.m_format = value;
					if (DateTimeRoller != null)
						DateTimeRoller.Format = this.m_format;
				}
			}
		}
		/// <summary>
		/// Gets or sets the custom date/time format string.
		/// </summary>
		/// <remarks>
		/// To use the custom format string, you must set the <see cref="UIDateTimeForm.Format"/> property
		/// to <see cref="System.Windows.Forms.DateTimePickerFormat.Custom"/>. You can include any valid standard or custom
		/// date/time format strings in the <see cref="UIDateTimeForm.CustomFormat"/> property.
		/// </remarks>
		/// 
		/// <value>The custom format string.</value>
		[Localizable(true), Description("The custom format string used to format the date and/or time displayed in the control."), DefaultValue(""), Category("Behavior")]
		public string CustomFormat
		{
			get
			{
				return this.m_customFormat;
			}
			set
			{
				if (value != this.m_customFormat)
				{
					this.m_customFormat = value;
					// Clearing the format while in Custom falls back to Long. Any other change
					// switches to Custom.
					if (String.IsNullOrEmpty(this.m_customFormat) && this.m_format == DateTimePickerFormat.Custom)
					{
						this.Format = DateTimePickerFormat.Long;
					}
					else
					{
						this.Format = DateTimePickerFormat.Custom;
					}
					if (DateTimeRoller != null && this.Format == DateTimePickerFormat.Custom)
						DateTimeRoller.CustomFormat = this.m_customFormat;
				}
			}
		}
		/// <summary>
		/// If true and day and month are both displayed together, they are displayed in one roller
		/// </summary>
		public bool EnableMergedDayMonthRoller
		{
			get { return this.m_enableMergedDayMonthRoller; }
			set
			{
				if (value != this.m_enableMergedDayMonthRoller)
				{
					this.m_enableMergedDayMonthRoller = value;
					if (DateTimeRoller != null)
						DateTimeRoller.EnableMergedDayMonthRoller = value;
				}
			}
		}

        /// <summary>
        /// Gets or sets the Format Info for datetime value
        /// </summary>
        public DateTimeFormatInfo DateTimeFormatInfo
        {
            get
            {
                return DateTimeRoller.DateTimeFormatInfo;
            }
            set
            {
                DateTimeRoller.DateTimeFormatInfo = value;
            }
        }

		/// <summary>
		/// Gets or sets the string to be shown in case of no <see cref="DateTime"/> is selected.
		/// </summary>
		/// <value>The none value text.</value>
		public string NoneValueText
		{
			get { return this.m_noneValueText; }
			set { this.m_noneValueText = value; }
		}

		/// <summary>
		/// Gets or sets the title mode.
		/// </summary>
		/// <value>The title mode.</value>
		public DateTimeTitleMode TitleMode
		{
			get { return this.m_dateTimeTitleMode; }
			set
			{
				if (m_dateTimeTitleMode != value)
				{
					m_dateTimeTitleMode = value;
					if (this.IsInitialized)
					{
						if (TitleModeInternal != DateTimeTitleMode.None)
						{
							this.Title.Text = this.TitleText;
							this.ShowTitleBar(true);
						}
						else
							this.ShowTitleBar(false);
					}
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the buttons.
		/// </summary>
		/// <value>The buttons.</value>
		public DateTimeButtons FormButtons
		{
			get { return m_btnType; }
			set
			{
				if (m_btnType != value)
				{
					// An explicit button choice clears the pending ShowNone flag, so
					// OnInitializeComponent does not override it.
					m_bInitShowNone = false;
					m_btnType = value;
					if (IsInitialized)
					{
						ButtonBar.RemoveButtons();
						OnInitializeButtonBar(ButtonBar);
						Rearrange();
					}
				}
			}
		}

		private DateTimeTitleMode TitleModeInternal
		{
			get
			{
				// Default resolves to no title for time rollers and to the day name for date
				// rollers.
				if (m_dateTimeTitleMode == DateTimeTitleMode.Default)
					return DateTimeRoller.IsTimeControl ? DateTimeTitleMode.None : DateTimeTitleMode.DayName;
				return m_dateTimeTitleMode;
			}
		}

		/// <summary>
		/// Gets or sets the title format.
		/// </summary>
		/// <value>The title format.</value>
		/// <remarks>
		/// Custom format string contains format string like '{0}, {1}', where '{0}' means current date and '{1}' is dateTime this date. 
		/// </remarks>
		public string TitleFormat
		{
			get { return m_dateTimeTitleFormat; }
			set
			{
				if (m_dateTimeTitleFormat != value)
				{
					m_dateTimeTitleFormat = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets the title text.
		/// </summary>
		/// <value>The title text.</value>
		public string TitleText
		{
			get
			{
				switch (TitleModeInternal)
				{
					case DateTimeTitleMode.CurrentDate:
						return DateTime.Now.ToLocalTime().ToLongDateString();
					case DateTimeTitleMode.CurrentTime:
						return DateTime.Now.ToLocalTime().ToShortTimeString();
					case DateTimeTitleMode.DayName:
						return DateTimeRoller.Value.ToString("dddd");
					case DateTimeTitleMode.Custom:
						return String.Format(m_dateTimeTitleFormat, DateTime.Now, DateTimeRoller.Value);
					case DateTimeTitleMode.None:
					default:
						return String.Empty;

				}
			}
		}
		#region UIElement Members

		/// <summary>
		/// Called when this element is being resolved after loading from XML file.
		/// </summary>
		protected override void OnInitializeComponent()
		{
			DateTimeRoller.InitializeComponent();

			if (m_bInitShowNone)
			{
				m_btnType = ((DateTimeRoller.IsTimeControl) ? DateTimeButtons.Button_None : DateTimeButtons.Buttons_NoneToday);
			}

			if (TitleModeInternal != DateTimeTitleMode.None)
			{
				this.Title.Text = this.TitleText;
				this.ShowTitleBar(true);
			}
			else
				this.ShowTitleBar(false);
			DateTimeRoller.Value = m_value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the 'None' button will be shown
		/// </summary>
		/// <value><c>true</c> if show none; otherwise, <c>false</c>.</value>
		public bool ShowNone
		{
			get { return (m_btnType == DateTimeButtons.Button_None || m_btnType == DateTimeButtons.Buttons_NoneToday); }
			set
			{
				if (ShowNone != value)
				{
					// Remembered so that OnInitializeComponent can re-derive the None buttons once
					// the roller is initialized and IsTimeControl is settled.
					m_bInitShowNone = value;
					if (value)
						m_btnType = (DateTimeRoller.IsTimeControl) ? DateTimeButtons.Button_None : DateTimeButtons.Buttons_NoneToday;
					else
						m_btnType = DateTimeButtons.Default;
					if (IsInitialized)
					{
						ButtonBar.RemoveButtons();
						OnInitializeButtonBar(ButtonBar);
						Rearrange();
					}
				}
			}
		}
		/// <summary>
		/// Called to initializes the button bar.
		/// </summary>
		/// <param name="buttonBar">The button bar.</param>
		protected override void OnInitializeButtonBar(UIFormButtons buttonBar)
		{
			bool isTime = DateTimeRoller.IsTimeControl;
			if (m_btnType == DateTimeButtons.Default)
			{
				// In Default mode only date rollers get a Today button. Time rollers get no
				// buttons.
				if (!isTime)
					buttonBar.AddButton(FormButtonsType.ButtonCustom1, isTime ? "Now" : "Today", HAlignment.Center);
			}
			else if (m_btnType == DateTimeButtons.Button_None)
			{
				buttonBar.AddButton(FormButtonsType.ButtonCustom2, "None", HAlignment.Center);
			}
			else if (m_btnType == DateTimeButtons.Buttons_OKCancel)
			{
				buttonBar.AddButton(FormButtonsType.ButtonOK, "OK", HAlignment.Center);
				buttonBar.AddButton(FormButtonsType.ButtonCancel, "Cancel", HAlignment.Center);
			}
			else if (m_btnType == DateTimeButtons.Buttons_OKTodayCancel)
			{
				buttonBar.AddButton(FormButtonsType.ButtonOK, "OK", HAlignment.Left);
				buttonBar.AddButton(FormButtonsType.ButtonCustom1, isTime ? "Now" : "Today", HAlignment.Center);
				buttonBar.AddButton(FormButtonsType.ButtonCancel, "Cancel", HAlignment.Right);
			}
			else if (m_btnType == DateTimeButtons.Buttons_OKNoneCancel)
			{
				buttonBar.AddButton(FormButtonsType.ButtonOK, "OK", HAlignment.Left);
				buttonBar.AddButton(FormButtonsType.ButtonCustom2, "None", HAlignment.Center);
				buttonBar.AddButton(FormButtonsType.ButtonCancel, "Cancel", HAlignment.Right);
			}
			else if (m_btnType == DateTimeButtons.Buttons_NoneToday)
			{
				buttonBar.AddButton(FormButtonsType.ButtonCustom2, "None", HAlignment.Center);
				buttonBar.AddButton(FormButtonsType.ButtonCustom1, isTime ? "Now" : "Today", HAlignment.Center);
			}
		}

		/// <summary>
		/// Gets the UIDateTimeRoller element .
		/// </summary>
		/// <value>The UIDateTimeRoller element  .</value>
		public UIDateTimeRoller DateTimeRoller
		{
			get { return (UIDateTimeRoller)this.ContentElement; }
		}

		/// <summary>
		/// Called to create the content element.
		/// </summary>
		/// <returns>The newly created content element.</returns>
		protected override UIControl CreateContentElement()
		{
			UIDateTimeRoller dtc = new UIDateTimeRoller();
			// Copies settings that were made before the content element existed.
			dtc.EnableMergedDayMonthRoller = this.m_enableMergedDayMonthRoller;
			dtc.Name = "DateTimeContainer";
			dtc.Format = this.Format;
			dtc.SelectionChanged += new EventHandler(this.OnSelectionChanged);
			if (m_customFormat != null)
				dtc.CustomFormat = m_customFormat;
			return dtc;
		}

		#endregion

		/// <summary>
		/// Gets or sets the date set on the form.
		/// </summary>
		/// <value>The date set on the form.</value>
		public DateTime Value
		{
			get { return m_value; }
			set
			{
				m_value = value;
				// Before the content exists the value is only stored. OnInitializeComponent
				// applies it to the roller.
				if (this.Children.Count > 0)
					this.DateTimeRoller.Value = m_value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether date is none.
		/// </summary>
		/// <value><c>true</c> if this date is none; otherwise, <c>false</c>.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool IsNone
		{
			get { return m_IsNone; }
			set { m_IsNone = value; }
		}

		/// <summary>
		/// Gets or sets the date value for the Today button.
		/// </summary>
		/// <value>The date value for the Today button.</value>
		[Browsable(true)]
		[Description("The current day."),
		Category("Behavior")]
		public DateTime TodayDate
		{
			get
			{
				if (m_bTodayChanged)
					return m_today;
				return ((DateTimeRoller.m_rollerType & UIDateTimeRoller.RollerType.TimeRoller) == UIDateTimeRoller.RollerType.TimeRoller) ? DateTime.Now : DateTime.Today;
			}
			set
			{
				// Setting today's date clears the override. The getter then follows the clock
				// again, returning Now for time rollers and Today for date rollers.
				if (value != DateTime.Today)
					m_bTodayChanged = true;
				else
					m_bTodayChanged = false;
				if (m_today != value)
				{
					m_today = value;
					this.Invalidate();
				}
			}
		}
		/// <summary>
		/// Stops the scrolling of the date time roller.
		/// </summary>
		internal void CloseUp()
		{
			if (DateTimeRoller != null)
				DateTimeRoller.StopScroll();
		}
		#region UIElement Members

		/// <summary>
		/// Called when VisibleChanged.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected internal override void OnVisibleChanged(EventArgs e)
		{
			if (this.Visible)
			{
				// Reopening reloads the roller from m_value, which drops any scrolling that was
				// never committed.
				if (this.IsInitialized)
					DateTimeRoller.Value = m_value;
			}
			base.OnVisibleChanged(e);
		}

		#endregion

		/// <event cref="UIDateTimeForm.ValueChanged">Is raised when the selected value changed.</event>
		public event EventHandler ValueChanged;

		/// <summary>
		/// Called when the selection of the date time roller changes; raises the <see cref="UIDateTimeForm.ValueChanged">ValueChanged</see> event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			DateTimeTitleMode mode = TitleModeInternal;
			if (mode == DateTimeTitleMode.DayName || mode == DateTimeTitleMode.Custom)
				this.Title.Text = this.TitleText;
			// With OK/Cancel buttons, m_value is committed only when OK is pressed. With any other
			// buttons, every roller change commits it and clears IsNone.
			if (this.m_btnType != DateTimeButtons.Buttons_OKCancel && this.m_btnType != DateTimeButtons.Buttons_OKTodayCancel && this.m_btnType != DateTimeButtons.Buttons_OKNoneCancel)
			{
				m_IsNone = false;
				m_value = DateTimeRoller.Value;
			}
			if (this.ValueChanged != null)
				this.ValueChanged(this, e);
		}

		private DateTime ValidateValue(DateTime val)
		{
			if (this.DateTimeRoller.MinuteInterval > 1)
			{
				int i = val.Minute / DateTimeRoller.MinuteInterval;
				i *= DateTimeRoller.MinuteInterval;
				// Rounds down to the roller's minute step. With interval 15, 10:37 becomes 10:30,
				// because 37 / 15 = 2 and 2 * 15 = 30. Seconds are left unchanged.
				return val.AddMinutes(i - val.Minute);
			}
			return val;
		}

		/// <summary>
		/// Handles the pressed form button.</summary>
		/// <param name="e">arguments</param>
		protected override void OnButtonPressed(FormButtonPressedEventArgs e)
		{
			if (e.ButtonsType == FormButtonsType.ButtonCustom2)
			{ //None
				// None only sets the flag. m_value keeps the last date.
				m_IsNone = true;
			}
			else if (e.ButtonsType == FormButtonsType.ButtonCustom1) //Today
			{
				m_IsNone = false;
				// The roller is set to the rounded today value, and m_value is read back from the
				// roller.
				DateTimeRoller.Set(this.ValidateValue(TodayDate), 0);
				m_value = DateTimeRoller.Value;
			}
			else if (e.ButtonsType == FormButtonsType.ButtonOK) //OK
			{
				m_IsNone = false;
				m_value = ValidateValue(DateTimeRoller.Value);
			}
			base.OnButtonPressed(e);
		}

		/// <summary>
		/// Occurs when open date form was clicked.
		/// </summary>
		public event EventHandler ClickOuside = null;
		/// <summary>
		/// Occurs when some mouse element was clicked sheet.
		/// </summary>
		/// <param name="e">The <see cref="Renvaren.UIElements.UIMouseEventArgs"/> instance containing the event data.</param>
		protected internal override void OnClick(UIMouseEventArgs e)
		{
			// A click on a non-focusable element counts as a click outside. Without OK/Cancel
			// buttons, it commits the roller's current value.
			if (this.m_btnType != DateTimeButtons.Buttons_OKTodayCancel && this.m_btnType != DateTimeButtons.Buttons_OKCancel && this.m_btnType != DateTimeButtons.Buttons_OKNoneCancel && !e.m_element.IsFocusable)
			{
				this.OnClickOuside(EventArgs.Empty);
			}
			base.OnClick(e);
		}
		internal void OnClickOuside(EventArgs e)
		{
			if (this.m_btnType != DateTimeButtons.Buttons_OKTodayCancel && this.m_btnType != DateTimeButtons.Buttons_OKCancel && this.m_btnType != DateTimeButtons.Buttons_OKNoneCancel)
			{
				// Scrolling is stopped before reading, so the committed value is the one the
				// roller settles on.
				DateTimeRoller.StopScroll();
				this.m_value = DateTimeRoller.Value;
			}
			if (this.ClickOuside != null)
			{
				this.ClickOuside(this, e);
			}
		}
	}
}
