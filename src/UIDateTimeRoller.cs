using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a roller panel with one roller per date or time part of its format, in the order
	/// the format shows them.
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public class UIDateTimeRoller : UIRollerPanel
	{
		/// <summary>
		/// The kinds of parts shown by the rollers.
		/// </summary>
		[Flags]
		internal enum RollerType
		{
			None = 0,
			DateRoller = 1,
			TimeRoller = 2,
		}

		/// <summary>
		/// A roller of one date or time part.
		/// </summary>
		private struct PartRoller
		{
			public DateTimeValueType Type;
			public string Pattern;
			public UIRoller Roller;
		}

		internal RollerType m_rollerType = RollerType.DateRoller;
		private DateTimePickerFormat m_format = DateTimePickerFormat.Long;
		private string m_customFormat = String.Empty;
		private bool m_enableMergedDayMonthRoller;
		private DateTimeFormatInfo m_formatInfo = DateTimeFormatInfo.CurrentInfo;
		private DateTime m_value = DateTime.Now;
		private int m_minuteInterval = 1;
		private bool m_hour12;
		private List<PartRoller> m_parts = new List<PartRoller>();
		private bool m_initialized;
		/// <summary>
		/// Set while the rollers are selected from code, so their selection events do not read
		/// the value back from half-updated rollers.
		/// </summary>
		private bool m_updating;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIDateTimeRoller"/> class.
		/// </summary>
		public UIDateTimeRoller()
		{
			// The rollers share the width they are given instead of growing to their measured sizes.
			AutoSize = false;
			HorizontalAlignment = HAlignment.Stretch;
			VerticalAlignment = VAlignment.Center;
			ParseFormat(null);
		}

		#region Properties

		/// <summary>
		/// Gets or sets the format of the date and time shown by the rollers.
		/// </summary>
		public DateTimePickerFormat Format
		{
			get { return m_format; }
			set
			{
				if (m_format != value)
				{
					m_format = value;
					OnFormatChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the custom format string used when <see cref="Format"/> is Custom.
		/// </summary>
		public string CustomFormat
		{
			get { return m_customFormat; }
			set
			{
				if (value == null)
					value = String.Empty;
				if (m_customFormat != value)
				{
					m_customFormat = value;
					if (m_format == DateTimePickerFormat.Custom)
						OnFormatChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether day and month, when both shown, share one roller.
		/// </summary>
		public bool EnableMergedDayMonthRoller
		{
			get { return m_enableMergedDayMonthRoller; }
			set
			{
				if (m_enableMergedDayMonthRoller != value)
				{
					m_enableMergedDayMonthRoller = value;
					OnFormatChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the culture format information used for the patterns and names.
		/// </summary>
		public DateTimeFormatInfo DateTimeFormatInfo
		{
			get { return m_formatInfo; }
			set
			{
				if (value == null)
					value = DateTimeFormatInfo.CurrentInfo;
				if (m_formatInfo != value)
				{
					m_formatInfo = value;
					OnFormatChanged();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the rollers show only time parts.
		/// </summary>
		public bool IsTimeControl
		{
			get { return m_rollerType == RollerType.TimeRoller; }
		}

		/// <summary>
		/// Gets or sets the minute step of the minute roller.
		/// </summary>
		public int MinuteInterval
		{
			get { return m_minuteInterval; }
			set
			{
				if (value < 1 || value > 30)
					throw new ArgumentOutOfRangeException("value");
				if (m_minuteInterval != value)
				{
					m_minuteInterval = value;
					OnFormatChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the date and time selected by the rollers.
		/// </summary>
		public DateTime Value
		{
			get { return m_value; }
			set { Set(value, 0); }
		}

		#endregion

		#region Rollers

		/// <summary>
		/// Creates the rollers for the parts of the current format and selects the current value.
		/// </summary>
		public void InitializeComponent()
		{
			SuspendLayout();
			m_updating = true;
			try
			{
				Rollers.DisposeAndClear();
				ParseFormat(m_parts);
				for (int i = 0; i < m_parts.Count; i++)
				{
					PartRoller part = m_parts[i];
					part.Roller = new UIRoller();
					part.Roller.Name = part.Type.ToString();
					// Everything but the year wraps around.
					part.Roller.EnableLoopScroll = part.Type != DateTimeValueType.Year && part.Type != DateTimeValueType.AMPM;
					m_parts[i] = part;
					// The items are bound after the roller joined the panel, so it binds them with
					// the panel's binding context.
					Rollers.Add(part.Roller);
					part.Roller.DataSource = CreateItems(part, m_value);
				}
				m_initialized = true;
			}
			finally
			{
				m_updating = false;
				ResumeLayout();
			}
			SelectRollers(m_value, 0);
		}

		/// <summary>
		/// Selects the given value on the rollers.
		/// </summary>
		/// <param name="value">The value to select.</param>
		/// <param name="animationTimeout">The time of the roll animation; 0 selects at once.</param>
		public void Set(DateTime value, int animationTimeout)
		{
			bool changed = m_value != value;
			m_value = value;
			if (m_initialized)
				SelectRollers(value, animationTimeout);
			if (changed)
				OnSelectionChanged(EventArgs.Empty);
		}

		private void OnFormatChanged()
		{
			if (m_initialized)
				InitializeComponent();
			else
				ParseFormat(null);
		}

		/// <summary>
		/// Reads the pattern of the current format: fills the parts in display order (when a list
		/// is given) and sets the roller type and the 12-hour flag.
		/// </summary>
		private void ParseFormat(List<PartRoller> parts)
		{
			string pattern;
			switch (m_format)
			{
				case DateTimePickerFormat.Short:
					pattern = m_formatInfo.ShortDatePattern;
					break;
				case DateTimePickerFormat.Time:
					pattern = m_formatInfo.ShortTimePattern;
					break;
				case DateTimePickerFormat.Custom:
					pattern = String.IsNullOrEmpty(m_customFormat) ? m_formatInfo.LongDatePattern : m_customFormat;
					break;
				default:
					pattern = m_formatInfo.LongDatePattern;
					break;
			}
			if (parts != null)
				parts.Clear();
			RollerType type = RollerType.None;
			bool hour12 = false;
			int monthIndex = -1, dayIndex = -1;
			List<PartRoller> found = new List<PartRoller>();
			for (int i = 0; i < pattern.Length; )
			{
				char c = pattern[i];
				if (c == '\'' || c == '"')
				{
					// Quoted text is shown as it is.
					int end = pattern.IndexOf(c, i + 1);
					i = end < 0 ? pattern.Length : end + 1;
					continue;
				}
				if (c == '\\')
				{
					i += 2;
					continue;
				}
				int run = 1;
				while (i + run < pattern.Length && pattern[i + run] == c)
					run++;
				string token = pattern.Substring(i, run);
				i += run;

				DateTimeValueType part = DateTimeValueType.None;
				switch (c)
				{
					case 'y': part = DateTimeValueType.Year; break;
					case 'M': part = DateTimeValueType.Month; break;
					// "ddd" and "dddd" are day names, which follow from the date.
					case 'd': part = run <= 2 ? DateTimeValueType.Day : DateTimeValueType.None; break;
					case 'h': part = DateTimeValueType.Hour; hour12 = true; break;
					case 'H': part = DateTimeValueType.Hour; break;
					case 'm': part = DateTimeValueType.Minute; break;
					case 's': part = DateTimeValueType.Second; break;
					case 't': part = DateTimeValueType.AMPM; break;
				}
				if (part == DateTimeValueType.None || Contains(found, part))
					continue;
				if (part == DateTimeValueType.Month)
					monthIndex = found.Count;
				else if (part == DateTimeValueType.Day)
					dayIndex = found.Count;
				PartRoller pr = new PartRoller();
				pr.Type = part;
				pr.Pattern = token;
				found.Add(pr);
				type |= (part >= DateTimeValueType.Hour) ? RollerType.TimeRoller : RollerType.DateRoller;
			}
			// A 12-hour clock needs the AM/PM roller to tell the halves of the day apart.
			if (hour12 && !Contains(found, DateTimeValueType.AMPM))
			{
				PartRoller pr = new PartRoller();
				pr.Type = DateTimeValueType.AMPM;
				pr.Pattern = "tt";
				found.Add(pr);
			}
			if (m_enableMergedDayMonthRoller && monthIndex >= 0 && dayIndex >= 0)
			{
				int first = Math.Min(monthIndex, dayIndex);
				PartRoller pr = new PartRoller();
				pr.Type = DateTimeValueType.MonthDay;
				pr.Pattern = m_formatInfo.MonthDayPattern;
				found[first] = pr;
				found.RemoveAt(Math.Max(monthIndex, dayIndex));
			}
			if (type == RollerType.None)
				type = RollerType.DateRoller;
			m_rollerType = type;
			m_hour12 = hour12;
			if (parts != null)
				parts.AddRange(found);
		}

		private static bool Contains(List<PartRoller> parts, DateTimeValueType type)
		{
			foreach (PartRoller p in parts)
				if (p.Type == type)
					return true;
			return false;
		}

		/// <summary>
		/// Returns the texts of a roller; the day rollers depend on the month and year of the value.
		/// </summary>
		private List<string> CreateItems(PartRoller part, DateTime value)
		{
			List<string> items = new List<string>();
			string fmt = part.Pattern.Length == 1 ? "%" + part.Pattern : part.Pattern;
			switch (part.Type)
			{
				case DateTimeValueType.Year:
					for (int y = MinYear; y <= MaxYear; y++)
						items.Add(new DateTime(y, 1, 1).ToString(fmt, m_formatInfo));
					break;
				case DateTimeValueType.Month:
					for (int m = 1; m <= 12; m++)
						items.Add(new DateTime(2000, m, 1).ToString(fmt, m_formatInfo));
					break;
				case DateTimeValueType.Day:
					for (int d = 1, n = DateTime.DaysInMonth(value.Year, value.Month); d <= n; d++)
						items.Add(d.ToString(IsTwoDigits(fmt) ? "00" : "0", m_formatInfo));
					break;
				case DateTimeValueType.MonthDay:
					for (DateTime d = new DateTime(value.Year, 1, 1); d.Year == value.Year; d = d.AddDays(1))
						items.Add(d.ToString(fmt, m_formatInfo));
					break;
				case DateTimeValueType.Hour:
					for (int h = 0; h < (m_hour12 ? 12 : 24); h++)
						items.Add(new DateTime(2000, 1, 1, m_hour12 && h == 0 ? 12 : h, 0, 0).ToString(fmt, m_formatInfo));
					break;
				case DateTimeValueType.Minute:
					for (int m = 0; m < 60; m += m_minuteInterval)
						items.Add(m.ToString(IsTwoDigits(fmt) ? "00" : "0", m_formatInfo));
					break;
				case DateTimeValueType.Second:
					for (int s = 0; s < 60; s++)
						items.Add(s.ToString(IsTwoDigits(fmt) ? "00" : "0", m_formatInfo));
					break;
				case DateTimeValueType.AMPM:
					items.Add(m_formatInfo.AMDesignator);
					items.Add(m_formatInfo.PMDesignator);
					break;
			}
			return items;
		}

		private static bool IsTwoDigits(string fmt)
		{
			return fmt.Length >= 2 && fmt[0] != '%';
		}

		private static int MinYear
		{
			get { return DateTimePicker.MinimumDateTime.Year; }
		}

		private static int MaxYear
		{
			get { return DateTimePicker.MaximumDateTime.Year; }
		}

		/// <summary>
		/// Returns the roller index that shows the given part of a value.
		/// </summary>
		private int IndexOf(DateTimeValueType type, DateTime value)
		{
			switch (type)
			{
				case DateTimeValueType.Year: return value.Year - MinYear;
				case DateTimeValueType.Month: return value.Month - 1;
				case DateTimeValueType.Day: return value.Day - 1;
				case DateTimeValueType.MonthDay: return value.DayOfYear - 1;
				case DateTimeValueType.Hour: return m_hour12 ? value.Hour % 12 : value.Hour;
				case DateTimeValueType.Minute: return value.Minute / m_minuteInterval;
				case DateTimeValueType.Second: return value.Second;
				case DateTimeValueType.AMPM: return value.Hour < 12 ? 0 : 1;
			}
			return -1;
		}

		/// <summary>
		/// The rollers bind their items again with a new binding context, which resets their
		/// selection; the value is kept and selected on them again.
		/// </summary>
		protected internal override void OnBindingContextChanged(EventArgs e)
		{
			bool updating = m_updating;
			m_updating = true;
			base.OnBindingContextChanged(e);
			m_updating = updating;
			if (m_initialized)
				SelectRollers(m_value, 0);
		}

		private void SelectRollers(DateTime value, int animationTimeout)
		{
			bool updating = m_updating;
			m_updating = true;
			try
			{
				UpdateDayItems(value);
				foreach (PartRoller part in m_parts)
					part.Roller.Select(IndexOf(part.Type, value), true, animationTimeout);
			}
			finally
			{
				m_updating = updating;
			}
		}

		/// <summary>
		/// Refills the day rollers when the month or year gives them another number of days.
		/// </summary>
		private void UpdateDayItems(DateTime value)
		{
			for (int i = 0; i < m_parts.Count; i++)
			{
				PartRoller part = m_parts[i];
				if (part.Type != DateTimeValueType.Day && part.Type != DateTimeValueType.MonthDay)
					continue;
				List<string> items = part.Roller.DataSource as List<string>;
				int count = part.Type == DateTimeValueType.Day ? DateTime.DaysInMonth(value.Year, value.Month) : (DateTime.IsLeapYear(value.Year) ? 366 : 365);
				if (items == null || items.Count != count)
				{
					bool updating = m_updating;
					m_updating = true;
					part.Roller.DataSource = CreateItems(part, value);
					part.Roller.Select(IndexOf(part.Type, value), true, 0);
					m_updating = updating;
				}
			}
		}

		/// <summary>
		/// Returns the value the rollers show, keeping the parts no roller shows from the current value.
		/// </summary>
		private DateTime ReadRollers()
		{
			DateTime v = m_value;
			int year = v.Year, month = v.Month, day = v.Day, hour = v.Hour, minute = v.Minute, second = v.Second;
			int dayOfYear = -1;
			bool pm = hour >= 12;
			int hourIndex = -1;
			foreach (PartRoller part in m_parts)
			{
				int index = part.Roller.SelectedIndex;
				if (index < 0)
					continue;
				switch (part.Type)
				{
					case DateTimeValueType.Year: year = MinYear + index; break;
					case DateTimeValueType.Month: month = index + 1; break;
					case DateTimeValueType.Day: day = index + 1; break;
					case DateTimeValueType.MonthDay: dayOfYear = index; break;
					case DateTimeValueType.Hour: hourIndex = index; break;
					case DateTimeValueType.Minute: minute = index * m_minuteInterval; break;
					case DateTimeValueType.Second: second = index; break;
					case DateTimeValueType.AMPM: pm = index == 1; break;
				}
			}
			if (hourIndex >= 0)
				hour = m_hour12 ? hourIndex + (pm ? 12 : 0) : hourIndex;
			else if (m_hour12 || Contains(m_parts, DateTimeValueType.AMPM))
				hour = hour % 12 + (pm ? 12 : 0);
			if (dayOfYear >= 0)
			{
				// The merged items were made for the year of the current value, so a new year
				// keeps the month and day, e.g. Feb 29 becomes Feb 28.
				DateTime d = new DateTime(v.Year, 1, 1).AddDays(Math.Min(dayOfYear, DateTime.IsLeapYear(v.Year) ? 365 : 364));
				month = d.Month;
				day = d.Day;
			}
			// A day past the end of the month, e.g. 31 after switching to April, becomes its last day.
			day = Math.Min(day, DateTime.DaysInMonth(year, month));
			return new DateTime(year, month, day, hour, minute, second, v.Millisecond, v.Kind);
		}

		/// <summary>
		/// Reads the value back from the rollers when the user rolls one of them.
		/// </summary>
		protected override void OnSelectedIndexChanged(object sender, SelectedIndexChangedEventArgs e)
		{
			if (m_updating)
				return;
			if (m_initialized)
			{
				m_value = ReadRollers();
				UpdateDayItems(m_value);
			}
			base.OnSelectedIndexChanged(sender, e);
		}

		#endregion
	}
}
