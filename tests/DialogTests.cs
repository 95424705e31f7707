/*
 * Tests two dialog forms by clicking at host coordinates through a TestHost. ToHost maps a point
 * from an element's parent content up to the host, Centre uses it to find an element's middle, and
 * Button looks a button up in the form's button bar. The colour test picks a cell and then presses
 * OK. The date test rolls the day and month, then checks that only OK, and not a title click or
 * Cancel, commits the rolled date to the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class DialogTests
	{
		/// <summary>
		/// Converts a point in the content of parent to a point in the host control.
		/// </summary>
		static Point ToHost(UIControl parent, Point p)
		{
			// Each ancestor adds its bounds offset and content offset and takes away its scroll,
			// until the parent chain ends. For example, (5, 5) in a panel at (10, 20) with no
			// content offset, scrolled by (0, 60), becomes (15, -35).
			for (; parent != null; parent = parent.Parent)
			{
				Point content = parent.ContentLocation;
				Point scroll = parent is UIScrollView ? ((UIScrollView)parent).ScrollPosition : Point.Empty;
				p.Offset(parent.Bounds.X + content.X - scroll.X, parent.Bounds.Y + content.Y - scroll.Y);
			}
			return p;
		}

		static Point Centre(UIElement element)
		{
			Rectangle b = element.Bounds;
			// Bounds are in the parent's content coordinates, so the conversion starts from Parent
			// and not from the element itself.
			return ToHost(element.Parent, new Point(b.X + b.Width / 2, b.Y + b.Height / 2));
		}

		static UIElement Button(UIBaseForm form, FormButtonsType type)
		{
			// The button is matched by its Name against the enum name, and the method gives null
			// when nothing matches.
			foreach (UIElement b in form.ButtonBar.Children)
				if (b.Name == type.ToString())
					return b;
			return null;
		}

		[Fact]
		public void ColorFormPicksAColourFromItsListAndClosesWithOK()
		{
			TestHost host = new TestHost();
			UIColorForm form = new UIColorForm { CloseAction = ColorFormClose.CloseByOKCancel };
			host.Children.Add(form);
			form.InitializeComponent(new Size(240, 340));
			ColorList colors = ColorList.DefaultColors;
			form.InitColorPicker(colors, ColorPickerMode.SimpleList);
			// Cancel is the start value, so the later check for OK shows that ButtonPressed really
			// fired.
			FormButtonsType pressed = FormButtonsType.ButtonCancel;
			form.ButtonPressed += (s, e) => pressed = e.ButtonsType;
			using (Form window = TestUtil.Show(host, new Size(260, 360)))
			{
				UIColorList list = form.ColorListElement;
				Rectangle cell = list.GetCellBounds(2);
				Assert.False(cell.IsEmpty);
				// The cell bounds are local to the list, so the centre of cell 2 goes through
				// ToHost before the click.
				host.Click(ToHost(list, new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2)));
				Assert.Equal(colors[2].Color.ToArgb(), list.SelectedColor.ToArgb());
				Assert.True(form.Visible, "a pick does not close an OK / Cancel form");
				Assert.True(form.ShowColorHistory, "the picked colour goes into the history");

				// Picking a colour left the form open, so this OK click is what closes it and
				// reports ButtonOK.
				host.Click(Centre(Button(form, FormButtonsType.ButtonOK)));
				Assert.Equal(FormButtonsType.ButtonOK, pressed);
				Assert.False(form.Visible);
				Assert.Equal(colors[2].Color.ToArgb(), form.ColorListElement.SelectedColor.ToArgb());
			}
		}

		[Theory]
		[InlineData(DateTimeButtons.Buttons_OKCancel)]
		[InlineData(DateTimeButtons.Buttons_OKNoneCancel)]
		public void DateTimeFormTakesTheRolledDateOnOKOnly(DateTimeButtons buttons)
		{
			TestHost host = new TestHost();
			DateTime start = new DateTime(2020, 1, 15);
			UIDateTimeForm form = new UIDateTimeForm { Format = DateTimePickerFormat.Custom, CustomFormat = "dd MM yyyy",
				FormButtons = buttons, Value = start };
			host.Children.Add(form);
			form.InitializeComponent(new Size(240, 280));
			using (Form window = TestUtil.Show(host, new Size(260, 300)))
			{
				UIDateTimeRoller rollers = form.DateTimeRoller;
				Assert.Equal(start, rollers.Value);
				UIRoller day = null, month = null;
				foreach (UIRoller r in rollers.Rollers)
				{
					if (r.Name == "Day") day = r;
					if (r.Name == "Month") month = r;
				}
				Assert.NotNull(day);
				Assert.NotNull(month);

				// Rolling the day and the month changes the rollers' date, but the form keeps its
				// value until OK is pressed, also through a click on its title.
				day.Select(day.SelectedIndex + 5, false, 0);
				month.Select(month.SelectedIndex + 2, false, 0);
				// 15 January plus five day rows gives the 20th, and two month rows from January
				// gives March, which is 2020-03-20.
				DateTime rolled = new DateTime(2020, 3, 20);
				Assert.Equal(rolled, rollers.Value);
				// The form is still open after this title click, and its Value must keep the start
				// date.
				host.Click(Centre(form.Title));
				Assert.Equal(start, form.Value);
				host.Click(Centre(Button(form, FormButtonsType.ButtonOK)));
				Assert.False(form.Visible);
				Assert.Equal(rolled, form.Value);

				// Cancel drops a new roll.
				form.Visible = true;
				// Opening the form again shows the rollers still at the committed date.
				Assert.Equal(rolled, rollers.Value);
				// One more day row makes the 21st, and Cancel drops it, so the form keeps the
				// 20th.
				day.Select(day.SelectedIndex + 1, false, 0);
				host.Click(Centre(Button(form, FormButtonsType.ButtonCancel)));
				Assert.False(form.Visible);
				Assert.Equal(rolled, form.Value);
			}
		}
	}
}
