using System;
using System.Windows.Forms;
using System.Drawing;
using Renvaren.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents an option item which allows user to select a date using calendar.
	/// </summary>
	[System.ComponentModel.Designer(typeof(Renvaren.UIElements.Design.OptionPageDesigner), typeof(System.ComponentModel.Design.IDesigner))]
    public class OptionDateTime : OptionBasePage
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="OptionDateTime"/> class.
		/// </summary>
		public OptionDateTime()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionDateTime"/> class.
		/// </summary>
		/// <param name="title">The title of first (bold) option item text line.</param>
		public OptionDateTime(string title)
			:
			base(title)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="OptionDateTime"/> class.
		/// </summary>
		/// <param name="type">Determines component behavior   option item text.</param>
		/// <param name="title">The title of first (bold) option item text line.</param>
		/// <param name="subtitle">The subtitle of the second (normal) option item text line. Only valid with OptionLabelType equal to OptionLabelType.Description.</param>
		public OptionDateTime(OptionLabelType type, string title, string subtitle)
			: base(type, title, subtitle)
		{
		}
		#endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // The calendar form is created lazily by GetForm and owned by this item.
            if(disposing && _DateTimeForm != null)
            {
                _DateTimeForm.Dispose();
                _DateTimeForm = null;
            }
            base.Dispose(disposing);
        }
        #endregion

		#region OptionDateTime Properties
        /// <summary>
        /// Gets or sets the text associated with this control.
        /// </summary>
        /// <remarks> Text is   read-only property.</remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get
            {
                // The text always comes from the formatted date; values assigned to Text are
                // stored but never shown.
                return ToString();
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Gets the displayed text.
        /// </summary>
        internal override string DisplayText
        {
            get { return ToString(); }
        }


		/// <summary>
		/// Gets or sets system date. If 'Value' is not set, the system date is used. 		
		/// </summary>
		[Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets system date. If 'Value' is not set, the system date is used.")]
        [XmlIgnore]
		public DateTime Value
		{
			get { return _DateTime; }
			set
			{ 
				if (_DateTime != value)
				{
					// Handlers may cancel the change or substitute another date through NewValue.
					UIOptionItemChangingEventArgs args = new UIOptionItemChangingEventArgs(this, _DateTime, value);
					OnItemChanging(args);
					if (args.Cancel)
						return;

					value = (DateTime)args.NewValue;

					_DateTime = value;

					Invalidate();

					OnItemChanged(new UIOptionActionEventArgs(this));
				}
			}

		}
		
		/// <summary>
		/// Gets or sets information about the culture dependent format of a DateTime object.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public DateTimeFormatInfo DateTimeFormatInfo 		
		{ 
			get
			{
				return _DateTimeFormat;
			}
			set
			{
				_DateTimeFormat = value;
				// Keeps an existing calendar form in step; a form created later does not receive
				// this value.
				UIDateTimeForm form = DateTimeForm;
				if (form != null)
					form.DateTimeFormatInfo = value;
			}
		}

		/// <summary>
		/// Gets or sets the format of the date and time displayed in the control.
		/// </summary>
		[Category("Appearance")]
        [System.ComponentModel.Description("Determines whether dates and times are displayed using standard or custom formatting.")]
        [DefaultValue(DateTimePickerFormat.Long)]
        [XmlAttribute]
		public DateTimePickerFormat Format
		{
			get { return m_format; }
			set
			{
				if (m_format != value)
				{
					DateTimePickerFormat oldValue = m_format;

					m_format = value;
					Invalidate();

					UIDateTimeForm form = DateTimeForm;
					// The form is updated only while it still shows the old format, so a format
					// the user picked on the form is kept.
					if (form != null && oldValue == form.Format)
						form.Format = m_format;					
				}
			}
		}

		/// <summary>
		/// Gets or sets the custom format string.
		/// </summary>
		[Localizable(true)]
		[Category("Appearance")]
        [System.ComponentModel.Description("The custom format string used to format the date and/or time displayed in the option item.")]
        [DefaultValue("")]
        [XmlAttribute]
		public string CustomFormat
		{
			get { return m_customFormat; }
			set
			{
				// Setting any custom format while the format is not Custom runs this branch even
				// when the string is unchanged.
				if (value != m_customFormat || m_format != DateTimePickerFormat.Custom)
				{
					string oldValue = m_customFormat;

					m_customFormat = value;
					// Clearing the string while in Custom mode falls back to Long; any other
					// assignment, including an empty one from a non-Custom format, switches the
					// format to Custom.
					if (string.IsNullOrEmpty(m_customFormat) && m_format == DateTimePickerFormat.Custom)
					{
						m_format = DateTimePickerFormat.Long;
					}
					else
					{
						m_format = DateTimePickerFormat.Custom;		
					}

					Invalidate();

					if (m_format == DateTimePickerFormat.Custom)
					{
						UIDateTimeForm form = DateTimeForm;
						// The form's custom format is replaced only if it still matched the old
						// one.
						if (form != null && string.Compare(oldValue, form.CustomFormat) == 0)
							form.CustomFormat = m_customFormat;
					}
				}
			}
		}
		#endregion

		#region ToString

		/// <summary>
		/// Returns a string that represents the value of this instance of OptionDateTime and its DateTime entry.
		/// </summary>
		/// <returns>The string from the active entry.</returns>
		public override string ToString()
		{
			switch (Format)
			{
				case DateTimePickerFormat.Long:
					return _DateTime.ToLongDateString();
				case DateTimePickerFormat.Short:
					return _DateTime.ToShortDateString();
				case DateTimePickerFormat.Time:
					return _DateTime.ToShortTimeString();
				case DateTimePickerFormat.Custom:
					// Only the Custom format uses DateTimeFormatInfo; the other formats use the
					// current culture.
					return _DateTime.ToString(m_customFormat, DateTimeFormatInfo);
			}
			return string.Empty;
		}
		#endregion

		#region DateTimeForm
		private UIDateTimeForm DateTimeForm
		{
			get { return _DateTimeForm; }
		}
		#endregion

		#region GetForm
		/// <summary>
		/// Reuses a single hidden calendar form, reloads the current value on each call, and
		/// re-parents the form only when the view changes.
		/// </summary>
		protected internal override UIBaseForm GetForm(UIOptionView view)
			{
			if (_DateTimeForm == null)
			{
				_DateTimeForm = new UIDateTimeForm();
				_DateTimeForm.Visible = false;
				_DateTimeForm.Format = Format;
				_DateTimeForm.CustomFormat = CustomFormat;
				_DateTimeForm.FormButtons = DateTimeButtons.Buttons_OKTodayCancel;
				_DateTimeForm.ButtonPressed += OnButtonPressed;
			}

			_DateTimeForm.Value = Value;
			if (m_optionView != view)
			{
				m_optionView = view;
				_DateTimeForm.SetContainer(view.ElementContainer, null);
			}
			// Layout is redone on every call to match the view's current size.
			_DateTimeForm.InitializeComponent(view.Size);
			return _DateTimeForm;
			}
		#endregion

		#region OnButtonPressed
		private void OnButtonPressed(object sender, FormButtonPressedEventArgs e)
		{
			switch (e.ButtonsType)
			{
				case FormButtonsType.ButtonCancel:
					// Cancel returns without changing Value.
					m_optionView.BackToPreviousPage();
					break;
				case FormButtonsType.ButtonOK:
				case FormButtonsType.ButtonCustom1:
				case FormButtonsType.ButtonCustom2:
					// OK and both custom buttons commit the form's date through Value, so the
					// changing and changed events fire.
					Value = _DateTimeForm.Value;
					m_optionView.BackToPreviousPage();
					break;
			}
		}
		#endregion

		#region Private members
        private UIDateTimeForm _DateTimeForm;
        private UIOptionView m_optionView;
		/// <summary>
		/// Defaults to the time the item was created.
		/// </summary>
		private DateTime _DateTime = DateTime.Now;		
		private DateTimeFormatInfo _DateTimeFormat = DateTimeFormatInfo.CurrentInfo;
		private string m_customFormat = string.Empty;
		private DateTimePickerFormat m_format = DateTimePickerFormat.Long;
		#endregion
	}
}
