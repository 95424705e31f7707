/*
 * Tests the drawn views: the progress bar, panel and scroll bar scrolling, the option view, the
 * animated label, and scroll bars sharing a corner. Each test builds its elements, shows them in a
 * TestHost through Show, then checks either Bounds or a bitmap from Draw. In the bitmaps, the fill
 * is painted pure red and ColumnsOf counts the columns that hold that exact colour. Input goes
 * through TestHost's Click, Drag and Type, which call the host's mouse and key handlers directly
 * rather than going through the window system. Timer-driven motion is waited for with PumpUntil or
 * Pump, and the static import lets these helpers be called unqualified.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Binding;
using Renvaren.UIElements.Controls;
using Xunit;
using static Renvaren.UIElements.Tests.TestUtil;

namespace Renvaren.UIElements.Tests
{
	public class ViewTests
	{
		[Fact]
		public void ProgressBarFillGrowsWithTheValue()
		{
			TestHost host = new TestHost();
			// ShowText is off so no text is drawn over the fill, and the fill colour is set to
			// pure red so the fill is the only source of red pixels inside each bar's bounds.
			UIProgressBar bar = new UIProgressBar { Location = new Point(10, 10), Size = new Size(200, 24), ShowText = false };
			// A full bar with rounded corners: its ends may lose some red columns to the rounding,
			// so the check only asks for 150 to 200 of its 200 columns.
			UIProgressBar round = new UIProgressBar { Location = new Point(10, 50), Size = new Size(200, 24), ShowText = false, Value = 100, RoundedCornerRadius = 10 };
			bar.ProgressFill.BackColor = Color.Red;
			round.ProgressFill.BackColor = Color.Red;
			using (Form form = Show(host, new Size(300, 100), bar, round))
			{
				// Value runs over the default 0 to 100 range, so 25 is a quarter of the track.
				bar.Value = 25;
				int quarter;
				using (Bitmap bmp = Draw(host))
					quarter = ColumnsOf(bmp, bar.Bounds, Color.Red).Length;
				bar.Value = 75;
				int threeQuarters;
				using (Bitmap bmp = Draw(host))
				{
					threeQuarters = ColumnsOf(bmp, bar.Bounds, Color.Red).Length;
					Assert.InRange(ColumnsOf(bmp, round.Bounds, Color.Red).Length, 150, 200);
				}

				// About 50 columns of a 200-wide bar are red at 25; the range leaves room for the
				// track's inset. The 75 reading must then be three quarters of the 25 reading,
				// within 6 columns of rounding.
				Assert.InRange(quarter, 40, 55);
				Assert.InRange(threeQuarters, 3 * quarter - 6, 3 * quarter + 6);

				// Lowering the value repaints the fill that the bar leaves.
				Rectangle repainted = Rectangle.Empty;
				// Keeps the last rectangle invalidated on the bar. Dropping from 75 to 25 must
				// invalidate at least up to 140, which is past the end of the new fill, so the
				// columns the fill gives up are drawn again.
				bar.Invalidated += (s, e) => repainted = e.InvalidRect;
				bar.Value = 25;
				Assert.True(repainted.Right >= 140, "repainted " + repainted);
			}
		}

		[Fact]
		public void ProgressBarBlockStylesAndDirectionsPlaceTheFill()
		{
			TestHost host = new TestHost();
			// The bar at 100 marks out the whole track in red; the vertical bar at 25 should fill
			// a quarter of its height.
			UIProgressBar bar = new UIProgressBar { Location = new Point(10, 10), Size = new Size(200, 24), ShowText = false, Value = 100 };
			UIProgressBar tall = new UIProgressBar { Location = new Point(250, 10), Size = new Size(24, 200), ShowText = false,
				Orientation = Orientation.Vertical, Value = 25 };
			bar.ProgressFill.BackColor = Color.Red;
			tall.ProgressFill.BackColor = Color.Red;
			using (Form form = Show(host, new Size(300, 300), bar, tall))
			{
				int[] full;
				using (Bitmap bmp = Draw(host))
				{
					full = ColumnsOf(bmp, bar.Bounds, Color.Red);
					// A vertical bar grows upwards from the bottom of its track.
					Rectangle column = new Rectangle(tall.Bounds.X + 12, tall.Bounds.Y, 1, tall.Height);
					int rows = 0, lowest = 0;
					for (int y = column.Top; y < column.Bottom; y++)
						if (bmp.GetPixel(column.X, y).ToArgb() == Color.Red.ToArgb())
						{
							rows++;
							lowest = y;
						}
					// A quarter of 200 is 50 rows. The lowest red row lies 1 to 4 pixels above the
					// bar's bottom, which shows the fill starts at the bottom.
					Assert.InRange(rows, 45, 50);
					Assert.InRange(tall.Bounds.Bottom - lowest, 1, 4);
				}
				// track is the number of red columns at full value, and they must form one
				// unbroken run.
				int track = full.Length;
				Assert.Equal(track, full[track - 1] - full[0] + 1);

				// Blocks rounds the length up to whole 10 pixel blocks with 2 pixel gaps.
				bar.BarStyle = ProgressBarBarStyle.Blocks;
				bar.Value = 50;
				// Rounds half the track up to whole 12-pixel steps, each a 10-pixel block plus a
				// 2-pixel gap. For a 196-column track: (98 + 11) / 12 = 9 blocks, giving 90 red
				// columns that span 9 * 12 - 2 = 106 columns, the last gap not counted.
				int blocks = (track / 2 + 11) / 12;
				using (Bitmap bmp = Draw(host))
				{
					int[] cols = ColumnsOf(bmp, bar.Bounds, Color.Red);
					Assert.Equal(blocks * 10, cols.Length);
					Assert.Equal(full[0], cols[0]);
					Assert.Equal(blocks * 12 - 2, cols[cols.Length - 1] - cols[0] + 1);
				}

				// Right to left anchors the fill at the far end.
				bar.BarStyle = ProgressBarBarStyle.Continuous;
				// Right to left, a value of 25 must end on the track's last column and cover a
				// quarter of it, for example 49 of 196 columns.
				bar.RightToLeft = true;
				bar.Value = 25;
				using (Bitmap bmp = Draw(host))
				{
					int[] cols = ColumnsOf(bmp, bar.Bounds, Color.Red);
					Assert.Equal(full[track - 1], cols[cols.Length - 1]);
					Assert.Equal(track / 4, cols.Length);
				}
			}
		}

		[Fact]
		public void ProgressBarValueStaysWithinMinimumAndMaximum()
		{
			// The default range is 0 to 100, so 150 becomes 100. Lowering Maximum to 50 pulls
			// Value down with it, and a Minimum above Maximum is clamped to 50.
			UIProgressBar bar = new UIProgressBar();
			bar.Value = 150;
			Assert.Equal(100, bar.Value);
			bar.Maximum = 50;
			Assert.Equal(50, bar.Value);
			bar.Minimum = 80;
			Assert.Equal(50, bar.Minimum);
			bar.Minimum = 20;
			bar.Value = 0;
			Assert.Equal(20, bar.Value);

			// From 20, one step of 25 gives 45. The next step would give 70 and stops at Maximum
			// 50, and Increment(-100) stops at Minimum 20.
			bar.Step = 25;
			bar.PerformStep();
			Assert.Equal(45, bar.Value);
			bar.PerformStep();
			Assert.Equal(50, bar.Value);
			bar.Increment(-100);
			Assert.Equal(20, bar.Value);
			// 35 lies halfway between 20 and 50, so the text is 50 percent, formatted with the
			// current culture's percent format.
			bar.Value = 35;
			Assert.Equal(string.Format("{0:P0}", 0.5f), bar.DisplayText);
			Assert.Throws<ArgumentOutOfRangeException>(() => bar.MarqueeWidth = 0);
		}

		[Fact]
		public void ProgressBarMarqueeMovesWithEachStepAndBouncesInside()
		{
			TestHost host = new TestHost();
			UIProgressBar bar = new UIProgressBar { Location = new Point(10, 10), Size = new Size(200, 24), ShowText = false, Value = 100 };
			bar.ProgressFill.BackColor = Color.Red;
			using (Form form = Show(host, new Size(300, 100), bar))
			{
				// The red columns at full value give the track's extent, which the marquee must
				// stay within.
				int[] track;
				using (Bitmap bmp = Draw(host))
					track = ColumnsOf(bmp, bar.Bounds, Color.Red);

				// A 20-pixel marquee moving 30 pixels per step; before it has moved, it sits at
				// the start of the track.
				bar.BarStyle = ProgressBarBarStyle.MarqueeContinuous;
				bar.MarqueeWidth = 20;
				bar.Step = 30;
				int[] before;
				using (Bitmap bmp = Draw(host))
					before = ColumnsOf(bmp, bar.Bounds, Color.Red);
				// In marquee mode Increment leaves Value at 100, and the two PerformStep calls
				// move the marquee 2 * 30 = 60 pixels.
				bar.Increment(-50);
				Assert.Equal(100, bar.Value);
				bar.PerformStep();
				bar.PerformStep();
				int[] after;
				using (Bitmap bmp = Draw(host))
					after = ColumnsOf(bmp, bar.Bounds, Color.Red);
				Assert.Equal(track[0], before[0]);
				Assert.Equal(20, before.Length);
				Assert.Equal(20, after.Length);
				Assert.Equal(60, after[0] - before[0]);

				// BounceInside turns at the far end of the track and comes back, never leaving it.
				bar.MarqueeStyle = ProgressBarMarqueeStyle.BounceInside;
				// ResetMarquee puts the marquee back at the start of the track. Each of the ten
				// steps is then drawn, and every frame must show all 20 columns inside the track.
				bar.ResetMarquee();
				int furthest = 0, turnedAt = -1, last = track[0];
				for (int i = 0; i < 10; i++)
				{
					bar.PerformStep();
					using (Bitmap bmp = Draw(host))
					{
						int[] cols = ColumnsOf(bmp, bar.Bounds, Color.Red);
						Assert.Equal(20, cols.Length);
						Assert.InRange(cols[0], track[0], track[track.Length - 1] - 19);
						furthest = Math.Max(furthest, cols[19]);
						// turnedAt records the first step whose left edge lies left of the
						// previous one. With a 196-column track the travel is 176 pixels: steps 0
						// to 4 reach 150, step 5 is held at 176, and step 6 comes back, so
						// turnedAt is 6.
						if (turnedAt < 0 && cols[0] < last)
							turnedAt = i;
						last = cols[0];
					}
				}
				Assert.Equal(track[track.Length - 1], furthest);
				Assert.InRange(turnedAt, 5, 8);
			}
		}

		[Fact]
		public void PanelScrollPositionClampsToTheDocumentAndTheScrollBarFollows()
		{
			TestHost host = new TestHost();
			// InsideContent places the scroll bars inside the content area. The custom vertical
			// bar replaces the panel's scroller so that its Value and Thumb can be checked.
			UIPanel panel = new UIPanel { Location = new Point(10, 10), Size = new Size(200, 150), ScrollBarsMode = ScrollBarsMode.InsideContent };
			panel.Children.Add(new UIButton { Text = "Top", Location = new Point(10, 10), Size = new Size(100, 40) });
			panel.Children.Add(new UIButton { Text = "Bottom", Location = new Point(10, 460), Size = new Size(100, 40) });
			UIScrollBar bar = new UIScrollBar(Orientation.Vertical);
			panel.VerticalScroller = bar;
			using (Form form = Show(host, new Size(300, 300), panel))
			{
				int viewHeight = panel.ContentRectangle.Height;
				// The document ends at the bottom button, 460 + 40 = 500. The requested x of 50
				// falls to 0 because nothing reaches past the width, and y falls to 500 minus the
				// view height.
				Assert.Equal(500, panel.DocumentSize.Height);
				panel.ScrollPosition = new Point(50, 1000);
				Assert.Equal(new Point(0, 500 - viewHeight), panel.ScrollPosition);
				Assert.Equal(panel.ScrollPosition.Y, bar.Value);
				// Drawing lays the bar out, so the thumb bounds are current before they are
				// checked.
				Draw(host).Dispose();
				Assert.Equal(bar.ContentRectangle.Height, bar.Thumb.Bounds.Bottom);
				panel.ScrollPosition = new Point(0, -20);
				Assert.Equal(Point.Empty, panel.ScrollPosition);
				Draw(host).Dispose();
				Assert.Equal(0, bar.Thumb.Bounds.Top);

				// Moving the scroll bar scrolls the view.
				bar.Value = 100;
				Assert.Equal(new Point(0, 100), panel.ScrollPosition);
			}
		}

		[Fact]
		public void PanelScrollsWhenDraggedAndToShowARectangle()
		{
			TestHost host = new TestHost();
			UIPanel panel = new UIPanel { Location = new Point(10, 10), Size = new Size(200, 150) };
			panel.Children.Add(new UIButton { Text = "Top", Location = new Point(10, 10), Size = new Size(100, 40) });
			panel.Children.Add(new UIButton { Text = "Bottom", Location = new Point(10, 460), Size = new Size(100, 40) });
			using (Form form = Show(host, new Size(300, 300), panel))
			{
				string events = "";
				// Scroll events come on every move, so only the other event types are logged,
				// which leaves the start and end of the touch scroll.
				panel.TouchScroll += (s, e) => { if (e.Type != ScrollType.Scroll) events += e.Type + ";"; };

				// Dragging the content up by 80 pixels scrolls it down at least that much (a quick
				// drag runs on after the release) and never past the end.
				host.Drag(new Point(150, 140), new Point(150, 60));
				// Waits up to the default 2 seconds for the motion that continues after release to
				// report its end.
				PumpUntil(() => events.EndsWith("End;"));
				Assert.Equal("Start;End;", events);
				Assert.InRange(panel.ScrollPosition.Y, 60, 500 - panel.ContentRectangle.Height);
				Assert.Equal(0, panel.ScrollPosition.X);

				// EnsureVisible scrolls just enough: the bottom button ends at the bottom edge, the
				// top one at the top edge.
				Assert.True(panel.EnsureVisible(new Rectangle(10, 460, 100, 40)));
				Assert.Equal(new Point(0, 500 - panel.ContentRectangle.Height), panel.ScrollPosition);
				// This rectangle already lies within the view that ends at 500, so nothing scrolls
				// and false is returned.
				Assert.False(panel.EnsureVisible(new Rectangle(10, 400, 100, 40)));
				Assert.True(panel.EnsureVisible(new Rectangle(10, 10, 100, 40)));
				Assert.Equal(new Point(0, 10), panel.ScrollPosition);
			}
		}

		[Fact]
		public void ScrollBarTrackClickPagesOrJumpsAndValueStaysInRange()
		{
			TestHost host = new TestHost();
			// LargeChange 25 is the amount one track click pages by.
			UIScrollBar bar = new UIScrollBar(Orientation.Vertical) { LargeChange = 25 };
			using (Form form = Show(host, new Size(300, 300), bar))
			{
				// The location is set after the form is shown, and DoEvents lets the new layout
				// settle before the bounds are read.
				bar.Location = new Point(10, 10);
				Application.DoEvents();
				Point origin = bar.Bounds.Location;
				Rectangle track = bar.ContentRectangle;
				// The track inside the 20-wide bar leaves 18 pixels at each end.
				Assert.Equal(new Rectangle(0, 18, 20, bar.Height - 36), track);

				// At 0 the thumb fills the start of the track; clicking below it pages down,
				// clicking above it pages up.
				host.Click(new Point(origin.X + 10, origin.Y + track.Bottom - 5));
				host.Click(new Point(origin.X + 10, origin.Y + track.Bottom - 5));
				Assert.Equal(50, bar.Value);
				host.Click(new Point(origin.X + 10, origin.Y + track.Top + 2));
				Assert.Equal(25, bar.Value);

				// Jump centres the thumb on the clicked point.
				bar.TrackClickBehavior = ScrollBarTrackClickBehavior.Jump;
				bar.Value = 100;
				Draw(host).Dispose();
				// The thumb length is the track less 100, so the thumb travels one pixel per unit
				// of the 0 to 100 range. Centring it 10 pixels below its top-of-track position
				// gives value 10.
				int thumbLength = track.Height - 100;
				host.Click(new Point(origin.X + 10, origin.Y + track.Top + thumbLength / 2 + 10));
				Assert.Equal(10, bar.Value);

				// Dragging the thumb by 30 pixels moves the value by 30 of the 100 pixel travel.
				bar.TrackClickBehavior = ScrollBarTrackClickBehavior.Scroll;
				// Draw refreshes the thumb's bounds after the jump. The drag then grabs 20 pixels
				// into the thumb and moves 30 pixels, which adds 30 to the value of 10.
				Draw(host).Dispose();
				Point thumb = new Point(origin.X + 10, origin.Y + track.Top + bar.Thumb.Bounds.Top + 20);
				host.Drag(thumb, new Point(thumb.X, thumb.Y + 30));
				Assert.Equal(40, bar.Value);

				// Lowering Maximum below Value pulls Value down to it, and a negative value stops
				// at 0.
				bar.Value = 80;
				bar.Maximum = 60;
				Assert.Equal(60, bar.Value);
				bar.Value = -5;
				Assert.Equal(0, bar.Value);
			}
		}

		/// <summary>
		/// Point in the host at x (in the view's content) on the middle line of the row of item.
		/// </summary>
		static Point RowPoint(UIOptionView view, OptionItem item, int x)
		{
			// ItemBounds are in the view's document space. The point is shifted by the view's
			// location and content offset and by the scroll position to give host coordinates, on
			// the row's vertical middle.
			Rectangle r = view.ItemBounds(item);
			Rectangle c = view.ContentRectangle;
			return new Point(view.Bounds.X + c.X + x - view.ScrollPosition.X,
				view.Bounds.Y + c.Y + r.Y + r.Height / 2 - view.ScrollPosition.Y);
		}

		static Point RowCentre(UIOptionView view, OptionItem item)
		{
			return RowPoint(view, item, view.ItemBounds(item).Width / 2);
		}

		[Fact]
		public void OptionViewLaysOutRowsTogglesChecksAndOpensPages()
		{
			TestHost host = new TestHost();
			// A PageAnimationDelay of 0 makes page changes complete inside the click, with no
			// message pumping.
			UIOptionView view = new UIOptionView { Location = new Point(10, 10), Size = new Size(300, 400), PageAnimationDelay = 0 };
			OptionSection section = new OptionSection { Title = "General" };
			OptionCheckBox wifi = new OptionCheckBox { Title = "Wifi" };
			OptionSwitchButton sync = new OptionSwitchButton { Title = "Sync" };
			OptionTextBox name = new OptionTextBox { Title = "Name" };
			OptionPage more = new OptionPage("More");
			OptionSection inner = new OptionSection { Title = "Inner" };
			OptionCheckBox sub = new OptionCheckBox { Title = "Sub" };
			inner.Items.Add(sub);
			more.Sections.Add(inner);
			section.Items.Add(wifi);
			section.Items.Add(sync);
			section.Items.Add(name);
			section.Items.Add(more);
			view.Sections.Add(section);
			using (Form form = Show(host, new Size(320, 420), view))
			{
				// Drawing lays out the rows, so ItemBounds has sizes before it is read.
				Draw(host).Dispose();

				// Rows follow each other downwards; neighbours share one border line.
				OptionItem[] rows = { wifi, sync, name, more };
				for (int i = 1; i < rows.Length; i++)
				{
					Rectangle above = view.ItemBounds(rows[i - 1]), below = view.ItemBounds(rows[i]);
					Assert.True(above.Height > 0 && above.Width > 0, "row " + (i - 1) + " has a size");
					// Each row starts one pixel above the previous row's bottom, so neighbouring
					// rows overlap on a single border line.
					Assert.True(below.Top == above.Bottom - 1, "row " + i + " is below row " + (i - 1));
				}

				string events = "";
				view.ItemChanging += (s, e) => events += "changing " + e.Item.Title + ";";
				view.ItemChanged += (s, e) => events += "changed " + e.Item.Title + ";";
				view.OptionPageChanged += (s, e) => events += "page " + e.Item.Title + ";";
				host.Click(RowCentre(view, wifi));
				Assert.True(wifi.Checked);
				Assert.Same(wifi, view.SelectedItem);
				// A switch row toggles only when the switch itself is clicked.
				host.Click(RowCentre(view, sync));
				Assert.False(sync.Checked);
				Rectangle switchBounds = sync.RightControl.Bounds;
				// The switch's bounds are measured from inside the row's left padding, so the
				// padding is added to find the switch's centre in view content coordinates.
				Point onSwitch = RowPoint(view, sync, view.RowTemplate.Padding.Left + switchBounds.X + switchBounds.Width / 2);
				host.Click(onSwitch);
				Assert.True(sync.Checked);
				host.Click(onSwitch);
				Assert.False(sync.Checked);
				Assert.Equal("changing Wifi;changed Wifi;changing Sync;changed Sync;changing Sync;changed Sync;", events);

				events = "";
				// A page row opens its page instead of changing a value, and raises only
				// OptionPageChanged.
				host.Click(RowCentre(view, more));
				Assert.Same(more, view.CurrentPage);
				Assert.Equal("page More;", events);
				// Drawing lays out the new page's rows before sub's bounds are used.
				Draw(host).Dispose();
				Assert.True(view.ItemBounds(sub).Height > 0, "the page's rows are laid out");
				host.Click(RowCentre(view, sub));
				Assert.True(sub.Checked);
				Assert.True(view.BackToPreviousPage());
				Assert.True(view.HomePageSelected);
			}
		}

		[Fact]
		public void OptionViewHonoursCancelDisabledRowsRadioGroupsAndTextEdits()
		{
			TestHost host = new TestHost();
			UIOptionView view = new UIOptionView { Location = new Point(10, 10), Size = new Size(300, 400), PageAnimationDelay = 0 };
			OptionSection section = new OptionSection { Text = "General" };
			OptionCheckBox locked = new OptionCheckBox { Text = "Locked" };
			OptionCheckBox off = new OptionCheckBox { Text = "Off", Enabled = false };
			OptionTextBox name = new OptionTextBox();
			OptionPage size = new OptionPage("Size");
			OptionSection sizes = new OptionSection();
			OptionRadioBox small = new OptionRadioBox { Text = "Small" };
			OptionRadioBox large = new OptionRadioBox { Text = "Large", AutoBackOnPrevPage = true, ModifyParentsLabel = true };
			sizes.Items.Add(small);
			sizes.Items.Add(large);
			size.Sections.Add(sizes);
			section.Items.Add(locked);
			section.Items.Add(off);
			section.Items.Add(name);
			section.Items.Add(size);
			view.Sections.Add(section);
			name.Text = "Ann";
			Person ann = new Person { Name = "Ann" };
			// The text box is bound to ann.Name with OnValidation, so the source is updated only
			// when the edit is validated, not on each key.
			name.TextBoxElement.BindingContext = new BindingContext();
			name.TextBoxElement.DataContext = ann;
			name.TextBoxElement.DataBindings.Add(new ElementBinding("Text", "Name", DataSourceUpdateMode.OnValidation, false));
			using (Form form = Show(host, new Size(320, 420), view))
			{
				string changed = "";
				// Only changes to locked are cancelled; every other row changes as usual.
				view.ItemChanging += (s, e) => e.Cancel = e.Item == locked;
				view.ItemChanged += (s, e) => changed += e.Item.Text + ";";

				// A cancelled change and a disabled row leave the check boxes as they are.
				host.Click(RowCentre(view, locked));
				Assert.False(locked.Checked);
				host.Click(RowCentre(view, off));
				Assert.False(off.Checked);
				// The cancelled click still selected locked, and the click on the disabled row
				// left that selection as it was.
				Assert.Same(locked, view.SelectedItem);

				// Selecting a text row edits it; the typed text is kept and validated into its
				// data source when another row is chosen.
				host.Click(RowCentre(view, name));
				Assert.True(name.EditMode);
				// Typed characters are appended to "Ann". The next click on locked ends the edit
				// and validates "Annie" into ann.Name; that click's own change is cancelled again,
				// so only the name change is logged.
				host.Type("ie");
				host.Click(RowCentre(view, locked));
				Assert.False(name.EditMode);
				Assert.Equal("Annie", name.Text);
				Assert.Equal("Annie", ann.Name);
				Assert.Equal("Annie;", changed);

				// Radio rows of a page exclude each other; an auto-back row returns to the home
				// page and names the page row.
				host.Click(RowCentre(view, size));
				// Drawing lays out the opened page's rows before they are clicked.
				Draw(host).Dispose();
				host.Click(RowCentre(view, small));
				Assert.True(small.Checked);
				Assert.Same(size, view.CurrentPage);
				// Checking large unchecks small. Because of AutoBackOnPrevPage the view goes back
				// to the home page, and because of ModifyParentsLabel the page row's label becomes
				// "Large".
				host.Click(RowCentre(view, large));
				Assert.True(large.Checked);
				Assert.False(small.Checked);
				Assert.True(view.HomePageSelected);
				Assert.Equal("Large", size.Label);
			}
		}

		[Fact]
		public void AnimatedLabelMovesItsTextOnItsTimer()
		{
			TestHost host = new TestHost();
			UIAnimatedLabel label = new UIAnimatedLabel { Location = new Point(10, 10), Size = new Size(120, 30),
				Text = "A text far too long to fit into the label at once", AnimationSpeed = 6000 };
			using (Form form = Show(host, new Size(300, 100), label))
			{
				// The text scrolls from right to left, so the view moves right through the text.
				Assert.True(label.DocumentSize.Width > label.ContentRectangle.Width);
				Assert.True(label.DocumentSize.Height <= label.ContentRectangle.Height);
				// StartAnimation returns true when it starts and false when the animation is
				// already running.
				Assert.True(label.StartAnimation());
				Assert.False(label.StartAnimation());
				// The first reading past 10 must be at most 30, so the text advances in small
				// steps rather than jumping.
				PumpUntil(() => label.ScrollPosition.X >= 10);
				Assert.InRange(label.ScrollPosition.X, 10, 30);
				Assert.Equal(0, label.ScrollPosition.Y);

				// Once stopped, the position does not change while messages are pumped for 100 ms.
				Assert.True(label.StopAnimation());
				Point stopped = label.ScrollPosition;
				Pump(100);
				Assert.Equal(stopped, label.ScrollPosition);
				label.ResetTextPosition();
				Assert.Equal(Point.Empty, label.ScrollPosition);
			}
		}

		[Fact]
		public void AnimatedLabelBouncesScrollsUpwardsAndStopsWhenTheTextFits()
		{
			TestHost host = new TestHost();
			UIAnimatedLabel bounce = new UIAnimatedLabel { Location = new Point(10, 10), Size = new Size(120, 30),
				Text = "A long text that bounces", AnimationSpeed = 30000, AnimationType = AnimationType.FromRightToLeftToRight };
			UIAnimatedLabel upwards = new UIAnimatedLabel { Location = new Point(10, 50), Size = new Size(120, 30),
				Text = "A long text that wraps onto several lines and scrolls up", AnimationSpeed = 6000, AnimationType = AnimationType.FromDownToUp };
			UIAnimatedLabel fits = new UIAnimatedLabel { Location = new Point(10, 100), Size = new Size(120, 30), Text = "Hi" };
			using (Form form = Show(host, new Size(300, 200), bounce, upwards, fits))
			{
				// A speed of 0 is refused.
				Assert.Throws<ArgumentOutOfRangeException>(() => fits.AnimationSpeed = 0);

				// A bouncing text stops at the end of the text and comes back.
				int end = bounce.DocumentSize.Width - bounce.ContentRectangle.Width;
				Assert.True(end > 0);
				bounce.StartAnimation();
				PumpUntil(() => bounce.ScrollPosition.X == end);
				Assert.Equal(end, bounce.ScrollPosition.X);
				PumpUntil(() => bounce.ScrollPosition.X < end - 5);
				Assert.InRange(bounce.ScrollPosition.X, 0, end - 5);
				bounce.StopAnimation();

				// Text animated vertically wraps to the label's width and scrolls upwards.
				Assert.True(upwards.DocumentSize.Width <= upwards.ContentRectangle.Width);
				Assert.True(upwards.DocumentSize.Height > upwards.ContentRectangle.Height);
				upwards.StartAnimation();
				PumpUntil(() => upwards.ScrollPosition.Y >= 5);
				Assert.InRange(upwards.ScrollPosition.Y, 5, 20);
				Assert.Equal(0, upwards.ScrollPosition.X);
				upwards.StopAnimation();

				// Nothing to move: the animation ends on its first tick.
				Assert.True(fits.StartAnimation());
				PumpUntil(() => !fits.AnimationStarted);
				Assert.False(fits.AnimationStarted);
				Assert.Equal(Point.Empty, fits.ScrollPosition);
			}
		}

		[Fact]
		public void OptionSectionBuiltBeforeItJoinsTheViewEditsAndRaisesEvents()
		{
			TestHost host = new TestHost();
			UIOptionView view = new UIOptionView { Location = new Point(10, 10), Size = new Size(300, 400), PageAnimationDelay = 0 };
			OptionSection section = new OptionSection { Text = "General" };
			OptionTextBox name = new OptionTextBox { Text = "Ann", DefaultText = "Name" };
			OptionCheckBox wifi = new OptionCheckBox { Text = "Wifi" };
			OptionPage more = new OptionPage("More");
			OptionSection inner = new OptionSection();
			OptionCheckBox sub = new OptionCheckBox { Text = "Sub" };
			inner.Items.Add(sub);
			more.Sections.Add(inner);
			section.Items.Add(name);
			section.Items.Add(wifi);
			section.Items.Add(more);
			view.Sections.Add(section);
			using (Form form = Show(host, new Size(320, 420), view))
			{
				string changed = "";
				// ItemChanging sees the text before the edit and ItemChanged the text after it.
				// The name row therefore logs "changing Ann" when its edit starts and "Annie" when
				// the click on wifi ends it.
				view.ItemChanging += (s, e) => changed += "changing " + e.Item.Text + ";";
				view.ItemChanged += (s, e) => changed += e.Item.Text + ";";
				host.Click(RowCentre(view, name));
				Assert.True(name.EditMode);
				host.Type("ie");
				host.Click(RowCentre(view, wifi));
				Assert.Equal("Annie", name.Text);
				Assert.True(wifi.Checked);
				host.Click(RowCentre(view, more));
				Draw(host).Dispose();
				host.Click(RowCentre(view, sub));
				Assert.True(sub.Checked);
				Assert.Equal("changing Ann;Annie;changing Wifi;Wifi;changing Sub;Sub;", changed);
			}
		}

		[Fact]
		public void OptionDateTimeWithNoAnimationDelayShowsItsFormAtOnce()
		{
			TestHost host = new TestHost();
			UIOptionView view = new UIOptionView { Location = new Point(10, 10), Size = new Size(300, 400), PageAnimationDelay = 0 };
			OptionSection section = new OptionSection();
			OptionDateTime date = new OptionDateTime("Date");
			section.Items.Add(date);
			view.Sections.Add(section);
			using (Form form = Show(host, new Size(320, 420), view))
			{
				// Opening the date row makes it the current page and adds a calendar form to the
				// host after the view, as the host's second child.
				host.Click(RowCentre(view, date));
				Assert.Same(date, view.CurrentPage);
				// The calendar form fills the host at once, as the animated change puts it.
				UIDateTimeForm calendar = (UIDateTimeForm)host.Children[1];
				Assert.True(calendar.Visible);
				Assert.False(view.Visible);
				Assert.Equal(new Rectangle(Point.Empty, host.ClientSize), calendar.Bounds);
				// Going back hides the calendar, shows the view again and removes the form from
				// the host, leaving only the view.
				Assert.True(view.BackToPreviousPage());
				Assert.False(calendar.Visible);
				Assert.True(view.Visible);
				Assert.Equal(1, host.Children.Count);
			}
		}

		[Fact]
		public void BothScrollBarsLeaveTheCornerFreeInAPanelAndAListView()
		{
			TestHost host = new TestHost();
			UIPanel panel = new UIPanel { Size = new Size(200, 150), ScrollBarsMode = ScrollBarsMode.InsideContent };
			// The 400-wide button ending at 475 overflows the 200x150 panel in both directions, so
			// both bars are shown.
			panel.Children.Add(new UIButton { Text = "End", Location = new Point(0, 435), Size = new Size(400, 40) });
			UIScrollBar v = new UIScrollBar(Orientation.Vertical), h = new UIScrollBar(Orientation.Horizontal);
			UIBaseScroller replaced = panel.VerticalScroller;
			panel.VerticalScroller = v;
			panel.HorizontalScroller = h;
			// Disposing the replaced scroller leaves the new one in place.
			replaced.Dispose();
			Assert.Same(v, panel.VerticalScroller);
			// Eight 24-pixel rows (192) exceed the height and 400-pixel cells exceed the width, so
			// the list needs both bars too.
			UIListView list = new UIListView { Location = new Point(0, 160), Size = new Size(200, 150), CellSize = new Size(400, 24), ScrollBarsMode = ScrollBarsMode.InsideContent };
			list.DataSource = new System.Collections.Generic.List<string> { "A", "B", "C", "D", "E", "F", "G", "H" };
			UIScrollBar lv = new UIScrollBar(Orientation.Vertical), lh = new UIScrollBar(Orientation.Horizontal);
			list.VerticalScroller = lv;
			list.HorizontalScroller = lh;
			using (Form form = Show(host, new Size(300, 320), panel, list))
			{
				// The vertical bar runs down the right edge, the horizontal one along the bottom,
				// each stopping at the other.
				Draw(host).Dispose();
				// Each bar stops at the other: 180 = 200 - 20 and 130 = 150 - 20. The list's bars
				// sit 2 pixels in from each edge, for example 178 = 200 - 2 - 20 and 126 = 150 - 4
				// - 20.
				Assert.Equal(new Rectangle(180, 0, 20, 130), v.Bounds);
				Assert.Equal(new Rectangle(0, 130, 180, 20), h.Bounds);
				Assert.Equal(new Rectangle(178, 2, 20, 126), lv.Bounds);
				Assert.Equal(new Rectangle(2, 128, 176, 20), lh.Bounds);
				Assert.Equal(list.DocumentSize, list.DocumentSizeInPixels);
			}
		}
	}
}
