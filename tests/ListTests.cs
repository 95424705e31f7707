using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class ListTests
	{
		/// <summary>
		/// Counts the dark (text) pixels of the host's drawing inside r.
		/// </summary>
		private static int DarkPixels(Control host, Rectangle r)
		{
			using (Bitmap bmp = TestUtil.Draw(host))
			{
				int count = 0;
				for (int y = r.Top; y < r.Bottom; y++)
					for (int x = r.Left; x < r.Right; x++)
						if (bmp.GetPixel(x, y).GetBrightness() < 0.4f)
							count++;
				return count;
			}
		}

		private static Point Center(UIElement element, Rectangle r)
		{
			Rectangle b = element.Bounds;
			return new Point(b.X + r.X + r.Width / 2, b.Y + r.Y + r.Height / 2);
		}

		[Fact]
		public void ListViewShowsOneRowPerItemAndClickSelects()
		{
			TestHost host = new TestHost();
			UIListView list = new UIListView { Location = new Point(10, 10), Size = new Size(200, 200) };
			list.DataSource = new List<string> { "Alpha", "Beta", "Gamma" };
			using (Form form = TestUtil.Show(host, list))
			{
				// One row per item, stacked from the top without overlap.
				Rectangle[] cells = { list.GetCellBounds(0), list.GetCellBounds(1), list.GetCellBounds(2) };
				Assert.True(cells[0].Height > 0);
				Assert.Equal(cells[0].Bottom, cells[1].Top);
				Assert.Equal(cells[1].Bottom, cells[2].Top);
				using (Bitmap bmp = TestUtil.Draw(host))
				{
					Color background = bmp.GetPixel(list.Bounds.Right - 6, list.Bounds.Bottom - 6);
					foreach (Rectangle cell in cells)
					{
						Rectangle r = cell;
						r.Offset(list.Bounds.Location);
						Assert.True(TestUtil.InkPixels(bmp, r, background) > 0, "row text is drawn");
					}
					Rectangle below = new Rectangle(list.Bounds.X + 5, list.Bounds.Y + cells[2].Bottom + 5, list.Width - 10, list.Height - cells[2].Bottom - 10);
					Assert.Equal(0, TestUtil.InkPixels(bmp, below, background));
				}

				List<string> log = new List<string>();
				list.SelectedIndexChanging += (s, e) => { log.Add("changing " + e.OldIndex + ">" + e.NewIndex); e.Cancel = e.NewIndex == 2; };
				list.SelectedIndexChanged += (s, e) => log.Add("changed " + e.OldIndex + ">" + e.NewIndex + " " + e.ChangeAction);

				host.Click(Center(list, cells[1]));
				Assert.Equal(1, list.SelectedIndex);
				Assert.Equal("Beta", list.SelectedItem);
				// Cancelling in SelectedIndexChanging keeps the old row.
				host.Click(Center(list, cells[2]));
				Assert.Equal(1, list.SelectedIndex);
				Assert.Equal(new[] { "changing -1>1", "changed -1>1 Mouse", "changing 1>2" }, log);
			}
		}

		[Fact]
		public void HorizontalListViewShowsAndSelectsTheItemsOfItsLastPartColumn()
		{
			TestHost host = new TestHost();
			UIListView list = new UIListView { Location = new Point(10, 10), Size = new Size(200, 100), Orientation = Orientation.Horizontal, CellSize = new Size(60, 30) };
			list.DataSource = new List<string> { "Alpha", "Beta", "Gamma", "Delta", "Eps" };
			using (Form form = TestUtil.Show(host, list))
			{
				// Three rows fit, so five items take two columns; the last cell stays empty.
				Rectangle last = list.GetCellBounds(4), empty = last;
				empty.Offset(0, last.Height);
				Assert.Equal(last.Right, list.DocumentSize.Width);
				using (Bitmap bmp = TestUtil.Draw(host))
				{
					Color background = bmp.GetPixel(list.Bounds.Right - 6, list.Bounds.Bottom - 6);
					Rectangle r = last;
					r.Offset(list.Bounds.Location);
					Assert.True(TestUtil.InkPixels(bmp, r, background) > 0, "item 4 is drawn");
					r.Offset(0, last.Height);
					Assert.Equal(0, TestUtil.InkPixels(bmp, r, background));
				}
				host.Click(Center(list, empty));
				Assert.Equal(-1, list.SelectedIndex);
				host.Click(Center(list, last));
				Assert.Equal(4, list.SelectedIndex);
			}
		}

		[Fact]
		public void ListViewSelectionFollowsKeysDataAndModes()
		{
			TestHost host = new TestHost();
			UIListView list = new UIListView { Location = new Point(10, 10), Size = new Size(200, 200) };
			System.ComponentModel.BindingList<string> data = new System.ComponentModel.BindingList<string> { "Alpha", "Beta", "Gamma" };
			list.DataSource = data;
			using (Form form = TestUtil.Show(host, list))
			{
				List<string> log = new List<string>();
				list.SelectedIndexChanged += (s, e) => log.Add(e.OldIndex + ">" + e.NewIndex + " " + e.ChangeAction);

				// An index past the end selects the last row; SelectedItem finds an item by value,
				// an unknown item leaves the selection, null clears it.
				list.SelectedIndex = 10;
				Assert.Equal(2, list.SelectedIndex);
				list.SelectedItem = "Alpha";
				Assert.Equal(0, list.SelectedIndex);
				list.SelectedItem = "Delta";
				Assert.Equal(0, list.SelectedIndex);
				list.SelectedItem = null;
				Assert.Equal(-1, list.SelectedIndex);

				// Keys go to the focused list: Down moves on and stops at the last row, Up stops at
				// the first, Return repeats the event for the current row.
				host.Click(Center(list, list.GetCellBounds(1)));
				log.Clear();
				host.Key(Keys.Down);
				host.Key(Keys.Down);
				host.Key(Keys.Up);
				host.Key(Keys.Up);
				host.Key(Keys.Up);
				host.Key(Keys.Return);
				Assert.Equal(new[] { "1>2 Key", "2>1 Key", "1>0 Key", "0>0 Return" }, log);

				// The currency manager position is followed, and rows added to the source appear.
				form.BindingContext[data].Position = 2;
				Assert.Equal(2, list.SelectedIndex);
				data.Add("Delta");
				Application.DoEvents();
				Assert.Equal(list.GetCellBounds(2).Bottom, list.GetCellBounds(3).Top);
				list.SelectedIndex = 3;
				Assert.Equal(3, list.SelectedIndex);

				// SimpleCheck: a click on the selected row clears it; None: clicks select nothing.
				list.SelectionMode = SelectionMode.SimpleCheck;
				host.Click(Center(list, list.GetCellBounds(3)));
				Assert.Equal(-1, list.SelectedIndex);
				list.SelectionMode = SelectionMode.None;
				host.Click(Center(list, list.GetCellBounds(0)));
				Assert.Equal(-1, list.SelectedIndex);
			}
		}

		[Fact]
		public void ListViewRowsShowTheDisplayMember()
		{
			TestHost host = new TestHost();
			UIListView list = new UIListView { Location = new Point(10, 10), Size = new Size(200, 200), DisplayMember = "Name", ValueMember = "Id" };
			list.DataSource = new List<Person> { new Person { Name = "Ann", Id = 1 }, new Person { Name = "Bob", Id = 2 }, new Person { Name = "Cid", Id = 3 } };
			List<string> texts = new List<string>();
			list.PaintCell += (s, e, row, col, bounds) =>
				texts.Add(row + ":" + (row == list.SelectedIndex ? list.SelectedDataTemplate : list.DataTemplate).Text);
			using (Form form = TestUtil.Show(host, list))
			{
				// Each row is painted once with the member named by DisplayMember.
				texts.Clear();
				host.Refresh();
				Assert.Equal(new[] { "0:Ann", "1:Bob", "2:Cid" }, texts);

				// SelectedValue finds the row by ValueMember; an unknown value clears the selection.
				list.SelectedValue = 2;
				Assert.Equal(1, list.SelectedIndex);
				Assert.Equal(2, list.SelectedValue);
				list.SelectedValue = 9;
				Assert.Equal(-1, list.SelectedIndex);

				// Another DisplayMember is shown from the next paint on.
				list.DisplayMember = "Id";
				texts.Clear();
				host.Refresh();
				Assert.Equal(new[] { "0:1", "1:2", "2:3" }, texts);
			}
		}

		[Fact]
		public void RollerPanelSelectsByClickAndScroll()
		{
			TestHost host = new TestHost();
			UIRollerPanel panel = new UIRollerPanel { Location = new Point(10, 10) };
			UIRoller hours = new UIRoller { StringData = new[] { "1", "2", "3", "4", "5", "6" } };
			UIRoller minutes = new UIRoller { StringData = new[] { "00", "15", "30", "45" } };
			panel.Rollers.Add(hours);
			panel.Rollers.Add(minutes);
			using (Form form = TestUtil.Show(host, panel))
			{
				// The rollers stand side by side; each starts on its first item.
				Assert.True(minutes.Bounds.Left >= hours.Bounds.Right);
				Assert.Equal(0, hours.SelectedIndex);
				Assert.Equal(0, minutes.SelectedIndex);
				Rectangle r = minutes.Bounds;
				r.Offset(panel.Bounds.Location);
				Point middle = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
				Assert.True(DarkPixels(host, new Rectangle(r.X + 8, middle.Y - minutes.CellSize.Height / 2 + 2, r.Width - 16, minutes.CellSize.Height - 4)) > 0, "selected item is drawn");

				List<string> log = new List<string>();
				panel.SelectedIndexChanged += (s, e) => log.Add((s == hours ? "h " : "m ") + ((SelectedIndexChangedEventArgs)e).NewIndex);
				panel.SelectionChanged += (s, e) => log.Add("selection");

				// The selected item stands in the middle of the roller; a click one row lower
				// selects the next item.
				host.Click(new Point(middle.X, middle.Y + minutes.CellSize.Height));
				Assert.Equal(1, minutes.SelectedIndex);
				Assert.Equal(new[] { "m 1", "selection" }, log);

				// Scrolling a roller selects the item that comes to rest in its middle.
				hours.ScrollPosition = new Point(0, hours.CellSize.Height * 3);
				Assert.Equal(3, hours.SelectedIndex);
				Assert.Equal(hours.CellSize.Height * 3, hours.ScrollPosition.Y);
			}
		}

		[Fact]
		public void RollerSelectionWrapsOrClampsAndFollowsKeys()
		{
			TestHost host = new TestHost();
			UIRollerPanel panel = new UIRollerPanel { Location = new Point(10, 10) };
			UIRoller hours = new UIRoller { EnableLoopScroll = true, StringData = new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" } };
			UIRoller minutes = new UIRoller { StringData = new[] { "00", "15", "30", "45" } };
			panel.Rollers.Add(hours);
			panel.Rollers.Add(minutes);
			using (Form form = TestUtil.Show(host, panel))
			{
				List<string> log = new List<string>();
				panel.SelectedIndexChanged += (s, e) => log.Add((s == hours ? "h " : "m ") + ((SelectedIndexChangedEventArgs)e).NewIndex);

				// A looping roller wraps indexes past either end; a plain one clamps to its last item.
				hours.SelectedIndex = -1;
				Assert.Equal(11, hours.SelectedIndex);
				hours.SelectedIndex = 13;
				Assert.Equal(1, hours.SelectedIndex);
				minutes.SelectedIndex = 10;
				Assert.Equal(3, minutes.SelectedIndex);
				Assert.Equal(new[] { "h 11", "h 1", "m 3" }, log);
				log.Clear();

				// Up and Down move the focused roller's selection, Right and Left move the focus to
				// the neighbouring roller; a change cancelled in SelectedIndexChanging is not made.
				panel.SelectedIndexChanging += (s, e) => e.Cancel = e.NewIndex == 0;
				hours.Focus();
				host.Key(Keys.Down);
				host.Key(Keys.Right);
				Assert.True(minutes.Focused);
				host.Key(Keys.Up);
				host.Key(Keys.Left);
				host.Key(Keys.Up);
				Assert.Equal(new[] { "h 2", "m 2", "h 1" }, log);
				minutes.SelectedIndex = 0;
				Assert.Equal(2, minutes.SelectedIndex);
			}
		}

		/// <summary>
		/// Host point of the middle of item index in a horizontal bar of count equal items.
		/// </summary>
		private static Point ItemPoint(UIElement bar, int index, int count)
		{
			Rectangle b = bar.Bounds;
			return new Point(b.X + b.Width * (2 * index + 1) / (2 * count), b.Y + b.Height / 2);
		}

		[Fact]
		public void ToolBarClickSelectsTheItem()
		{
			TestHost host = new TestHost();
			UIToolBar bar = new UIToolBar { Layout = new ElementLayout(new Rectangle(10, 10, 300, 40)) };
			foreach (string text in new[] { "Home", "Mail", "Help" })
				bar.Items.Add(new UIBarItem { Text = text });
			using (Form form = TestUtil.Show(host, bar))
			{
				List<string> log = new List<string>();
				bar.SelectedIndexChanging += (s, e) => { log.Add("changing " + e.OldIndex + ">" + e.NewIndex); e.Cancel = e.NewIndex == 0; };
				bar.SelectedIndexChanged += (s, e) => log.Add("changed " + bar.SelectedIndex);

				// Items share the width equally; a click selects the item under the pointer.
				Assert.Equal(1, bar.GetItemAtPoint(new Point(150, 20)));
				host.Click(ItemPoint(bar, 2, 3));
				Assert.Equal(2, bar.SelectedIndex);

				// A cancelled change keeps the selection; a press released over another item
				// selects nothing.
				host.Click(ItemPoint(bar, 0, 3));
				Assert.Equal(2, bar.SelectedIndex);
				Point p1 = ItemPoint(bar, 1, 3);
				host.Down(p1);
				host.Up(ItemPoint(bar, 2, 3));
				Assert.Equal(2, bar.SelectedIndex);
				Assert.Equal(new[] { "changing -1>2", "changed 2", "changing 2>0" }, log);

				// A disabled item can't be selected, and a hidden one takes no room.
				bar.Items[1].Enabled = false;
				host.Click(p1);
				Assert.Equal(2, bar.SelectedIndex);
				bar.Items[1].Enabled = true;
				bar.Items[0].Visible = false;
				Application.DoEvents();
				log.Clear();
				host.Click(ItemPoint(bar, 0, 2));
				Assert.Equal(1, bar.SelectedIndex);
				Assert.Equal(new[] { "changing 2>1", "changed 1" }, log);

				// Without ShowSelection the click is reported but nothing stays selected.
				bar.ShowSelection = false;
				host.Click(ItemPoint(bar, 1, 2));
				Assert.Equal(-1, bar.SelectedIndex);
				Assert.Equal("changed 2", log[log.Count - 1]);
			}
		}

		private static bool[] Checks(UIBaseButtonBar bar)
		{
			bool[] checks = new bool[bar.Items.Count];
			for (int i = 0; i < checks.Length; i++)
				checks[i] = bar.Items[i].Check;
			return checks;
		}

		[Fact]
		public void SegmentedButtonsCheckAsRadioOrCheckBoxes()
		{
			TestHost host = new TestHost();
			UISegmentedButtons bar = new UISegmentedButtons { Layout = new ElementLayout(new Rectangle(10, 10, 300, 40)) };
			foreach (string text in new[] { "Day", "Week", "Month" })
				bar.Items.Add(new UIBarItem { Text = text });
			using (Form form = TestUtil.Show(host, bar))
			{
				List<string> log = new List<string>();
				bar.ItemCheckChanged += (s, e) => log.Add(bar.Items.IndexOf(e.Item) + (e.Item.Check ? "+" : "-"));

				// Radio buttons: a click checks one item and unchecks the other; a press released
				// outside its item puts the old check back.
				host.Click(ItemPoint(bar, 0, 3));
				host.Click(ItemPoint(bar, 1, 3));
				Assert.Equal(new[] { false, true, false }, Checks(bar));
				host.Down(ItemPoint(bar, 2, 3));
				Assert.True(bar.Items[2].Check);
				host.Up(new Point(5, 100));
				Assert.Equal(new[] { false, true, false }, Checks(bar));
				Assert.Equal(new[] { "0+", "0-", "1+", "1-", "2+", "1+", "2-" }, log);

				// Check boxes: a click toggles only its item, a press released over another item
				// changes nothing; going back to radio buttons clears the checks.
				bar.ButtonMode = ButtonMode.SegmentedCheckBox;
				host.Click(ItemPoint(bar, 0, 3));
				host.Click(ItemPoint(bar, 2, 3));
				Assert.Equal(new[] { true, true, true }, Checks(bar));
				host.Click(ItemPoint(bar, 0, 3));
				Assert.Equal(new[] { false, true, true }, Checks(bar));
				host.Down(ItemPoint(bar, 0, 3));
				host.Up(ItemPoint(bar, 1, 3));
				Assert.Equal(new[] { false, true, true }, Checks(bar));
				bar.ButtonMode = ButtonMode.SegmentedRadioButton;
				Assert.Equal(new[] { false, false, false }, Checks(bar));
			}
		}

		[Fact]
		public void RollerDragReachesTheLastItem()
		{
			TestHost host = new TestHost();
			UIRollerPanel panel = new UIRollerPanel { Location = new Point(10, 10) };
			UIRoller roller = new UIRoller { StringData = new[] { "0", "1", "2", "3", "4", "5", "6" } };
			panel.Rollers.Add(roller);
			using (Form form = TestUtil.Show(host, panel))
			{
				roller.SelectedIndex = 4;
				string events = "";
				roller.TouchScroll += (s, e) => { if (e.Type == ScrollType.End) events += "End;"; };
				Rectangle r = roller.Bounds;
				r.Offset(panel.Bounds.Location);
				Point middle = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);

				// Dragged up by two rows from item 4, the roller rests on item 6, its last.
				host.Drag(middle, new Point(middle.X, middle.Y - 2 * roller.CellSize.Height));
				TestUtil.PumpUntil(() => events == "End;");
				Assert.Equal(6, roller.SelectedIndex);
				Assert.Equal(6 * roller.CellSize.Height, roller.ScrollPosition.Y);
			}
		}

		[Fact]
		public void PlainSegmentedButtonsAreCheckedOnlyWhileHeld()
		{
			TestHost host = new TestHost();
			UISegmentedButtons bar = new UISegmentedButtons { Layout = new ElementLayout(new Rectangle(10, 10, 300, 40)), ButtonMode = ButtonMode.Default };
			foreach (string text in new[] { "Day", "Week", "Month" })
				bar.Items.Add(new UIBarItem { Text = text });
			using (Form form = TestUtil.Show(host, bar))
			{
				host.Click(ItemPoint(bar, 0, 3));
				host.Down(ItemPoint(bar, 2, 3));
				Assert.Equal(new[] { false, false, true }, Checks(bar));
				host.Up(ItemPoint(bar, 2, 3));
				Assert.Equal(new[] { false, false, false }, Checks(bar));
			}
		}

		[Fact]
		public void ListViewHighlightSpansTheWholeRow()
		{
			TestHost host = new TestHost();
			UIListView list = new UIListView { Location = new Point(10, 10), Size = new Size(200, 200) };
			list.DataSource = new List<string> { "Alpha", "Beta", "Gamma", "Delta" };
			using (Form form = TestUtil.Show(host, list))
			{
				list.SelectedIndex = 1;
				Rectangle cell = list.GetCellBounds(1);
				Rectangle row = new Rectangle(list.Bounds.X, list.Bounds.Y + list.ContentLocation.Y + cell.Y + 1, list.Width, 1);
				using (Bitmap bmp = TestUtil.Draw(host))
					Assert.Equal(cell.Width, TestUtil.ColumnsOf(bmp, row, list.SelectedBackColor).Length);
			}
		}

		[Fact]
		public void ToolBarDrawsTheSelectedItemOverItsWholeSlot()
		{
			TestHost host = new TestHost();
			UIToolBar bar = new UIToolBar { Layout = new ElementLayout(new Rectangle(10, 10, 300, 44)) };
			for (int i = 0; i < 6; i++)
				bar.Items.Add(new UIBarItem { Text = "It" + i });
			using (Form form = TestUtil.Show(host, bar))
			{
				bar.SelectedIndex = 2;
				using (Bitmap bmp = TestUtil.Draw(host))
				{
					// Near the bottom of the bar, the selected background fills slot 2 (50 pixels) in one piece.
					Rectangle line = new Rectangle(bar.Bounds.X, bar.Bounds.Bottom - 4, bar.Width, 1);
					int[] cols = TestUtil.ColumnsOf(bmp, line, bmp.GetPixel(bar.Bounds.X + 125, line.Y));
					Assert.InRange(cols.Length, 45, 55);
					Assert.Equal(cols.Length, cols[cols.Length - 1] - cols[0] + 1);
				}
			}
		}
	}
}
