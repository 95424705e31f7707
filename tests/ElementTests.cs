using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Renvaren.Drawing;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;
using static Renvaren.UIElements.Tests.TestUtil;

namespace Renvaren.UIElements.Tests
{
	public class ElementTests
	{
		/// <summary>
		/// Returns the smallest rectangle inside area that holds every pixel close to the colour c
		/// (scaled images blend their edge pixels).
		/// </summary>
		static Rectangle BoxOf(Bitmap bmp, Rectangle area, Color c)
		{
			int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
			for (int y = area.Top; y < area.Bottom; y++)
				for (int x = area.Left; x < area.Right; x++)
					if (Near(bmp.GetPixel(x, y), c))
					{
						left = Math.Min(left, x);
						top = Math.Min(top, y);
						right = Math.Max(right, x + 1);
						bottom = Math.Max(bottom, y + 1);
					}
			return left == int.MaxValue ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right, bottom);
		}

		static bool Near(Color a, Color b)
		{
			return Math.Abs(a.R - b.R) < 100 && Math.Abs(a.G - b.G) < 100 && Math.Abs(a.B - b.B) < 100;
		}

		static Bitmap Solid(int width, int height, Color c)
		{
			Bitmap bmp = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bmp))
				g.Clear(c);
			return bmp;
		}

		/// <summary>
		/// Asserts that each edge of actual lies within one pixel of the same edge of expected.
		/// </summary>
		static void AssertBox(Rectangle expected, Rectangle actual)
		{
			Assert.True(Math.Abs(expected.Left - actual.Left) <= 1 && Math.Abs(expected.Top - actual.Top) <= 1
				&& Math.Abs(expected.Right - actual.Right) <= 1 && Math.Abs(expected.Bottom - actual.Bottom) <= 1,
				"expected " + expected + ", drawn " + actual);
		}

		static Rectangle Drawn(Control host, Rectangle area, Color c)
		{
			using (Bitmap bmp = Draw(host))
				return BoxOf(bmp, area, c);
		}

		[Fact]
		public void ImageIsDrawnWhereItsSizeModePutsIt()
		{
			TestHost host = new TestHost();
			UIImage image = new UIImage { Location = new Point(10, 10), Size = new Size(100, 60), Image = Solid(20, 10, Color.Red) };
			using (Form form = TestUtil.Show(host, image))
			{
				Rectangle area = image.Bounds;
				AssertBox(new Rectangle(50, 35, 20, 10), Drawn(host, area, Color.Red));
				image.ImageSizeMode = ImageSizeMode.Normal;
				AssertBox(new Rectangle(10, 10, 20, 10), Drawn(host, area, Color.Red));
				image.ImageSizeMode = ImageSizeMode.StretchImage;
				AssertBox(area, Drawn(host, area, Color.Red));
				// Fit scales by the smaller ratio (5) and centres: 100x50 at y 15.
				image.ImageSizeMode = ImageSizeMode.Fit;
				AssertBox(new Rectangle(10, 15, 100, 50), Drawn(host, area, Color.Red));

				// AutoSize sizes the element to the image; switching AutoSize off goes back to CenterImage.
				image.ImageSizeMode = ImageSizeMode.AutoSize;
				Application.DoEvents();
				Assert.Equal(new Size(20, 10), image.Size);
				image.Image = Solid(30, 15, Color.Red);
				Application.DoEvents();
				Assert.Equal(new Size(30, 15), image.Size);
				image.AutoSize = false;
				Assert.Equal(ImageSizeMode.CenterImage, image.ImageSizeMode);
			}
		}

		[Fact]
		public void ImageCropsZoomsDropsTheKeyColourAndFallsBackToTheDefaultImage()
		{
			// Three 100-wide bands: red, green, blue.
			Bitmap bands = new Bitmap(300, 20);
			using (Graphics g = Graphics.FromImage(bands))
			{
				g.FillRectangle(Brushes.Red, 0, 0, 100, 20);
				g.FillRectangle(Brushes.Lime, 100, 0, 100, 20);
				g.FillRectangle(Brushes.Blue, 200, 0, 100, 20);
			}
			TestHost host = new TestHost();
			UIImage image = new UIImage { Location = new Point(10, 10), Size = new Size(100, 60), Image = bands };
			using (Form form = TestUtil.Show(host, image))
			{
				Rectangle area = image.Bounds;
				// A larger image is cropped from its middle: only the green band shows.
				AssertBox(new Rectangle(10, 30, 100, 20), Drawn(host, area, Color.Lime));
				Assert.Equal(Rectangle.Empty, Drawn(host, area, Color.Red));

				// The key colour is not drawn.
				image.ImageTransparentColor = Color.Lime;
				Assert.Equal(Rectangle.Empty, Drawn(host, area, Color.Lime));
				image.ImageTransparentColor = Color.Empty;

				// Zoom scales by the smaller ratio and keeps the image at the top-left corner.
				image.ImageSizeMode = ImageSizeMode.Zoom;
				AssertBox(new Rectangle(43, 10, 34, 7), Drawn(host, area, Color.Lime));

				// Without an image the default image is drawn.
				image.DefaultImage = Solid(10, 10, Color.Blue);
				image.Image = null;
				image.ImageSizeMode = ImageSizeMode.Normal;
				AssertBox(new Rectangle(10, 10, 10, 10), Drawn(host, area, Color.Blue));
			}
		}

		[Fact]
		public void ImageSourceIsDecodedByItsSourceType()
		{
			byte[] png;
			using (Bitmap bmp = Solid(20, 10, Color.Red))
			using (MemoryStream ms = new MemoryStream())
			{
				bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				png = ms.ToArray();
			}
			string base64 = Convert.ToBase64String(png);
			UIImage image = new UIImage();

			image.ImageSourceType = ImageSourceType.Base64;
			image.ImageSource = base64;
			Assert.Equal(new Size(20, 10), image.Image.Size);
			Assert.Same(base64, image.ImageSource);
			image.ImageSource = base64.ToCharArray();
			Assert.Equal(new Size(20, 10), image.Image.Size);
			// An empty string leaves no image; text that is not base 64 is refused.
			image.ImageSource = "";
			Assert.Null(image.Image);
			Assert.Throws<FormatException>(() => image.ImageSource = "not base 64!");

			image.ImageSourceType = ImageSourceType.ByteArray;
			image.ImageSource = png;
			Assert.Equal(new Size(20, 10), image.Image.Size);
			// An image decoded by the element is disposed when the source is replaced.
			Image decoded = image.Image;
			image.ImageSourceType = ImageSourceType.Stream;
			image.ImageSource = new MemoryStream(png);
			Assert.Equal(new Size(20, 10), image.Image.Size);
			Assert.Throws<ArgumentException>(() => decoded.Width);
			string file = Path.Combine(Path.GetTempPath(), "trest_image.png");
			File.WriteAllBytes(file, png);
			image.ImageSourceType = ImageSourceType.FilePath;
			image.ImageSource = file;
			Assert.Equal(new Size(20, 10), image.Image.Size);
			File.Delete(file);

			// A missing file shows the default image; a value of the wrong type is refused.
			Bitmap fallback = Solid(5, 5, Color.Blue);
			image.DefaultImage = fallback;
			image.ImageSourceType = ImageSourceType.FilePath;
			image.ImageSource = "/no/such/file.png";
			Assert.Same(fallback, image.Image);
			image.ImageSourceType = ImageSourceType.Image;
			Assert.Throws<ArgumentException>(() => image.ImageSource = png);
			// The default image was not the control's own, so it is not disposed.
			Assert.Equal(5, fallback.Width);

			// An image given after a decoded one replaces and disposes that one, and stays its
			// giver's when the control is disposed.
			image.ImageSourceType = ImageSourceType.ByteArray;
			image.ImageSource = png;
			decoded = image.Image;
			Bitmap own = Solid(5, 5, Color.Green);
			image.Image = own;
			Assert.Throws<ArgumentException>(() => decoded.Width);
			image.Dispose();
			Assert.Equal(5, own.Width);
		}

		[Fact]
		public void LinkLabelClickOnTheTextRaisesClickAndColoursTheLink()
		{
			TestHost host = new TestHost();
			UILinkLabel link = new UILinkLabel { Text = "Link", AutoSize = false, Location = new Point(10, 10), Size = new Size(200, 30), TextAlignment = Alignment.MiddleCenter };
			int clicks = 0;
			link.Click += (s, e) => clicks++;
			using (Form form = TestUtil.Show(host, link))
			{
				Rectangle text = Drawn(host, link.Bounds, Color.Blue);
				Assert.False(text.IsEmpty);
				Point onText = new Point(text.X + text.Width / 2, text.Y + text.Height / 2);
				host.Click(onText);
				Assert.Equal(1, clicks);
				// A click beside the text, though inside the element, does nothing.
				host.Click(new Point(15, 25));
				Assert.Equal(1, clicks);

				// Held down the link shows the active colour; once visited, the visited colour.
				host.Down(onText);
				Assert.Equal(text, Drawn(host, link.Bounds, Color.Red));
				host.Up(onText);
				Assert.Equal(Rectangle.Empty, Drawn(host, link.Bounds, Color.Red));
				link.LinkVisited = true;
				Assert.Equal(text, Drawn(host, link.Bounds, Color.Purple));
			}
		}

		[Fact]
		public void LinkLabelDragOffTheTextCancelsTheClickAndTheAreaFollowsTheAlignment()
		{
			// The link sits in a scrolled panel, so its text is found in host coordinates.
			TestHost host = new TestHost();
			UIPanel panel = new UIPanel { Location = new Point(10, 20), Size = new Size(250, 150) };
			UILinkLabel link = new UILinkLabel { Text = "Link", AutoSize = false, Location = new Point(0, 100), Size = new Size(200, 30), TextAlignment = Alignment.MiddleRight };
			panel.Children.Add(link);
			UIButton other = new UIButton { Location = new Point(0, 400), Size = new Size(50, 20) };
			panel.Children.Add(other);
			int clicks = 0;
			link.Click += (s, e) => clicks++;
			using (Form form = TestUtil.Show(host, panel))
			{
				panel.ScrollPosition = new Point(0, 60);
				Rectangle area = new Rectangle(10, 50, 200, 30);
				Rectangle text = Drawn(host, area, Color.Blue);
				Assert.True(text.Right > 200, "right aligned text");
				Point onText = new Point(text.X + text.Width / 2, text.Y + text.Height / 2);
				Point middle = new Point(110, 65);

				// Dragging off the text drops the active colour and the click; back on restores both.
				host.Down(onText);
				host.Up(middle);
				Assert.Equal(0, clicks);
				host.Down(onText);
				host.Move(middle);
				Assert.Equal(Rectangle.Empty, Drawn(host, area, Color.Red));
				host.Move(onText);
				Assert.Equal(text, Drawn(host, area, Color.Red));
				host.Up(onText);
				Assert.Equal(1, clicks);
				// The middle of the element is not on the right-aligned text.
				host.Click(middle);
				Assert.Equal(1, clicks);
				// Losing the focus while held drops the active colour.
				host.Down(onText);
				Assert.True(link.Focused);
				other.Focus();
				Assert.Equal(Rectangle.Empty, Drawn(host, area, Color.Red));
			}
		}

		[Fact]
		public void SpinButtonRepeatsWhileHeldAndSpeedsUp()
		{
			TestHost host = new TestHost();
			UISpinButton spin = new UISpinButton { Location = new Point(10, 10), Size = new Size(30, 30), RepeatDelay = 50, RepeatRate = 20, RepeatIncreaseRate = 2 };
			List<int> rates = new List<int>();
			spin.SpinChanged += (s, e) => rates.Add(e.IncreaseRate);
			using (Form form = TestUtil.Show(host, spin))
			{
				host.Down(new Point(25, 25));
				Assert.Equal(new[] { 1 }, rates);
				Pump(250);
				host.Up(new Point(25, 25));
				// The step grows by one every RepeatIncreaseRate repeats.
				Assert.True(rates.Count >= 5, "repeats while held");
				Assert.Equal(new[] { 1, 1, 2, 2, 3 }, rates.GetRange(0, 5));
				int count = rates.Count;
				Pump(100);
				Assert.Equal(count, rates.Count);

				// A new press starts again from a step of 1.
				rates.Clear();
				host.Down(new Point(25, 25));
				host.Up(new Point(25, 25));
				Assert.Equal(new[] { 1 }, rates);
			}
		}

		[Fact]
		public void ScrollBarArrowButtonsStepTheValueWhileHeld()
		{
			TestHost host = new TestHost();
			UIScrollBar bar = new UIScrollBar(Orientation.Vertical) { Maximum = 100 };
			using (Form form = TestUtil.Show(host, bar))
			{
				// The arrow buttons are spin buttons at the ends of the bar.
				Rectangle b = bar.Bounds;
				Assert.Equal(AdornmentType.UpArrow, bar.UpButton.AdornmentType);
				Point down = new Point(b.X + b.Width / 2, b.Bottom - 5);
				host.Down(down);
				Assert.Equal(1, bar.Value);
				Pump(700);
				host.Up(down);
				int held = bar.Value;
				Assert.True(held > 2, "repeats while held: " + held);
				Pump(400);
				Assert.Equal(held, bar.Value);
				host.Click(new Point(b.X + b.Width / 2, b.Y + 5));
				Assert.Equal(held - 1, bar.Value);
			}
		}

		[Fact]
		public void SpinButtonDrawsItsAdornmentOnlyWhenItFits()
		{
			TestHost host = new TestHost();
			UISpinButton spin = new UISpinButton { Location = new Point(10, 10), Size = new Size(30, 30), AdornmentType = AdornmentType.UpArrow };
			using (Form form = TestUtil.Show(host, spin))
			{
				Color fore = spin.ForeColor;
				// The arrow is centred; it is wider than tall and points up (narrow top row).
				Rectangle arrow = Drawn(host, spin.Bounds, fore);
				Assert.False(arrow.IsEmpty);
				Assert.InRange(arrow.X + arrow.Width / 2, 23, 27);
				Assert.InRange(arrow.Y + arrow.Height / 2, 23, 27);
				using (Bitmap bmp = Draw(host))
					Assert.True(BoxOf(bmp, new Rectangle(arrow.X, arrow.Y, arrow.Width, 1), fore).Width < BoxOf(bmp, new Rectangle(arrow.X, arrow.Bottom - 1, arrow.Width, 1), fore).Width);
				spin.AdornmentType = AdornmentType.DownArrow;
				using (Bitmap bmp = Draw(host))
					Assert.True(BoxOf(bmp, new Rectangle(arrow.X, arrow.Y, arrow.Width, 1), fore).Width > BoxOf(bmp, new Rectangle(arrow.X, arrow.Bottom - 1, arrow.Width, 1), fore).Width);
				// Pressed and disabled arrows take the colours of those states.
				spin.PressedText.ForeColor = Color.Red;
				spin.DisabledText.ForeColor = Color.Lime;
				host.Down(new Point(25, 25));
				Assert.Equal(arrow, Drawn(host, spin.Bounds, Color.Red));
				host.Up(new Point(25, 25));
				Assert.Equal(Rectangle.Empty, Drawn(host, spin.Bounds, Color.Red));
				spin.Enabled = false;
				Assert.Equal(arrow, Drawn(host, spin.Bounds, Color.Lime));
				spin.Enabled = true;
				// An arrow larger than the content area is not drawn at all.
				spin.AdornmentSize = 40;
				Assert.Equal(Rectangle.Empty, Drawn(host, spin.Bounds, fore));
				spin.AdornmentType = AdornmentType.Plus;
				Assert.False(Drawn(host, spin.Bounds, fore).IsEmpty);
			}
		}

		/// <summary>
		/// A picker whose drop-down is prepared but kept closed.
		/// </summary>
		class ClosedPicker : UIRollerPicker
		{
			public int DropDowns;

			public void PrepareDropDown()
			{
				OnDroppingDown(new System.ComponentModel.CancelEventArgs());
			}

			protected override void OnDroppingDown(System.ComponentModel.CancelEventArgs args)
			{
				DropDowns++;
				args.Cancel = true;
				base.OnDroppingDown(args);
			}
		}

		[Fact]
		public void PickerTakesClicksAndSizesItsRollerBeforeDroppingDown()
		{
			TestHost host = new TestHost();
			ClosedPicker picker = new ClosedPicker { Location = new Point(10, 10), Size = new Size(120, 30) };
			UIComboBox combo = new UIComboBox { Location = new Point(10, 60), Size = new Size(120, 30) };
			int clicks = 0;
			picker.Click += (s, e) => clicks++;
			using (Form form = TestUtil.Show(host, picker, combo))
			{
				// The picker keeps its size and a click on it asks to drop down.
				Assert.Equal(new Rectangle(10, 10, 120, 30), picker.Bounds);
				host.Click(new Point(50, 25));
				Assert.Equal(1, clicks);
				Assert.Equal(1, picker.DropDowns);
				Assert.False(picker.DroppedDown);

				// The roller is made as wide as the picker, or as DropDownWidth when that is set.
				UIRoller roller = (UIRoller)picker.ListView;
				roller.DataSource = new List<string> { "A", "B" };
				picker.PrepareDropDown();
				Assert.Equal(120, roller.Width);
				picker.DropDownWidth = 400;
				picker.PrepareDropDown();
				Assert.Equal(400, roller.Width);

				// Disposing the combo disposes its drop-down content.
				UIControl list = combo.ListView;
				combo.Dispose();
				Assert.True(list.IsDisposed);
			}
		}

		[Fact]
		public void PickerAndComboShowTheSelectedItem()
		{
			TestHost host = new TestHost();
			UIRollerPicker picker = new UIRollerPicker { Location = new Point(10, 10), Size = new Size(120, 30) };
			UIComboBox combo = new UIComboBox { Location = new Point(10, 60), Size = new Size(120, 30) };
			using (Form form = TestUtil.Show(host, picker, combo))
			{
				UIRoller roller = (UIRoller)picker.ListView;
				roller.DataSource = new List<string> { "Alpha", "Beta", "Gamma" };
				roller.SelectedIndex = 2;
				Assert.Equal("Gamma", picker.Text);

				// The combo shows the DisplayMember of the selected item.
				UIListView list = (UIListView)combo.ListView;
				list.DisplayMember = "Name";
				list.DataSource = new List<Person> { new Person { Name = "Ann" }, new Person { Name = "Bob" } };
				list.SelectedIndex = 1;
				Assert.Equal("Bob", combo.Text);

				// An auto-sized combo makes room for its arrow beside the text.
				UILabel label = new UILabel { Text = "Bob", Location = new Point(10, 100) };
				host.Children.Add(label);
				combo.AutoSize = true;
				Application.DoEvents();
				Assert.Equal(label.Width + 12, combo.Width);
				list.SelectedIndex = -1;
				Assert.Equal("", combo.Text);

				// The picker draws its text and the arrow at its right edge.
				using (Bitmap bmp = Draw(host))
				{
					Rectangle b = picker.Bounds;
					Color background = bmp.GetPixel(b.X + 2, b.Bottom - 2);
					Assert.True(InkPixels(bmp, new Rectangle(b.X, b.Y, b.Width / 2, b.Height), background) > 0, "text");
					Assert.True(InkPixels(bmp, new Rectangle(b.Right - 14, b.Y, 14, b.Height), background) > 0, "arrow");
				}
			}
		}

		[Fact]
		public void ScrollIndicatorThumbFollowsTheValueAndDrags()
		{
			TestHost host = new TestHost();
			UIScrollIndicator indicator = new UIScrollIndicator { Maximum = 150, Value = 75 };
			using (Form form = TestUtil.Show(host, indicator))
			{
				indicator.Thumb.NormalBackground.BackColor = Color.Red;
				// Along the bottom edge; content 314 wide (padding 3), thumb 314 - 150 = 164 long at 75.
				Assert.Equal(new Rectangle(0, 223, 320, 17), indicator.Bounds);
				Rectangle thumb = Drawn(host, indicator.Bounds, Color.Red);
				AssertBox(new Rectangle(79, 227, 162, 9), thumb);

				// While dragged the thumb is drawn pressed; the value follows the pointer.
				indicator.Thumb.PressedBackground.BackColor = Color.Blue;
				List<string> types = new List<string>();
				indicator.ScrollPositionChanged += (s, e) => types.Add(e.ScrollType.ToString());
				Point p = new Point(thumb.X + thumb.Width / 2, thumb.Y + thumb.Height / 2);
				host.Down(p);
				Assert.Equal(thumb, Drawn(host, indicator.Bounds, Color.Blue));
				host.Up(new Point(p.X + 30, p.Y));
				Assert.Equal(105, indicator.Value);
				Assert.Equal(new[] { "Start", "None", "End" }, types);
				AssertBox(new Rectangle(109, 227, 162, 9), Drawn(host, indicator.Bounds, Color.Red));
			}
		}

		[Fact]
		public void VerticalScrollIndicatorRunsDownTheRightEdge()
		{
			TestHost host = new TestHost();
			UIScrollIndicator indicator = new UIScrollIndicator(Orientation.Vertical) { Maximum = 100, Value = 50 };
			using (Form form = TestUtil.Show(host, indicator))
			{
				indicator.Thumb.NormalBackground.BackColor = Color.Red;
				// Content 234 high, thumb 234 - 100 = 134 long at 50 * 100 / 100 = 50.
				Assert.Equal(new Rectangle(303, 0, 17, 240), indicator.Bounds);
				Rectangle thumb = Drawn(host, indicator.Bounds, Color.Red);
				AssertBox(new Rectangle(307, 54, 9, 132), thumb);
				Point p = new Point(thumb.X + thumb.Width / 2, thumb.Y + thumb.Height / 2);
				host.Drag(p, new Point(p.X, p.Y - 20));
				Assert.Equal(30, indicator.Value);
			}
		}

		[Fact]
		public void ScrollIndicatorThumbKeepsItsMinimumAndMaximumLength()
		{
			TestHost host = new TestHost();
			UIScrollIndicator indicator = new UIScrollIndicator { Maximum = 1000, Value = 1000 };
			using (Form form = TestUtil.Show(host, indicator))
			{
				indicator.Thumb.NormalBackground.BackColor = Color.Red;
				// A range longer than the track gives the minimal thumb, at the far end.
				AssertBox(new Rectangle(298, 227, 18, 9), Drawn(host, indicator.Bounds, Color.Red));
				indicator.MinimalThumbSize = 40;
				AssertBox(new Rectangle(278, 227, 38, 9), Drawn(host, indicator.Bounds, Color.Red));
				// A short range is capped at the maximal size.
				indicator.Maximum = 10;
				indicator.MaximalThumbSize = 100;
				AssertBox(new Rectangle(218, 227, 98, 9), Drawn(host, indicator.Bounds, Color.Red));
				// Without a range the thumb fills the track.
				indicator.Maximum = 0;
				AssertBox(new Rectangle(4, 227, 312, 9), Drawn(host, indicator.Bounds, Color.Red));
			}
		}

		[Fact]
		public void UserPanelScalesItsChildrenOnceInDpiMode()
		{
			TestHost host = new TestHost();
			UIUserPanel panel = new UIUserPanel { Location = new Point(0, 0), Size = new Size(300, 200) };
			UIButton child = new UIButton { Location = new Point(10, 10), Size = new Size(50, 20) };
			panel.Children.Add(child);
			using (Form form = TestUtil.Show(host, panel))
			{
				// Designed at half the screen's DPI: the layout is doubled when layout resumes.
				panel.AutoScaleMode = AutoScaleMode.Dpi;
				float dpi = panel.CurrentAutoScaleDimensions.Width;
				panel.AutoScaleDimensions = new SizeF(dpi / 2, dpi / 2);
				panel.SuspendLayout();
				panel.SuspendLayout();
				panel.ResumeLayout();
				Assert.Equal(new Rectangle(10, 10, 50, 20), child.Bounds);
				panel.ResumeLayout();
				Assert.Equal(new Rectangle(20, 20, 100, 40), child.Bounds);
				Assert.Equal(new SizeF(dpi, dpi), panel.AutoScaleDimensions);
				// The dimensions now match the screen, so a second resume scales by 1.
				panel.SuspendLayout();
				panel.ResumeLayout();
				Assert.Equal(new Rectangle(20, 20, 100, 40), child.Bounds);

				// Other modes do not scale; Font mode and negative dimensions are refused.
				panel.AutoScaleMode = AutoScaleMode.None;
				panel.AutoScaleDimensions = new SizeF(dpi / 2, dpi / 2);
				panel.SuspendLayout();
				panel.ResumeLayout();
				Assert.Equal(new Rectangle(20, 20, 100, 40), child.Bounds);
				Assert.Throws<ArgumentException>(() => panel.AutoScaleMode = AutoScaleMode.Font);
				Assert.Throws<ArgumentException>(() => panel.AutoScaleDimensions = new SizeF(-1, 96));
			}
		}

		[Fact]
		public void PanelChildrenReportAddsAndRemovesAndMoveBetweenPanels()
		{
			TestHost host = new TestHost();
			UIPanel first = new UIPanel { Location = new Point(0, 0), Size = new Size(150, 100) };
			UIPanel second = new UIPanel { Location = new Point(160, 0), Size = new Size(150, 100) };
			List<string> events = new List<string>();
			first.ControlAdded += (s, e) => events.Add("add1:" + ((UIElementIndexEventArgs)e).Index);
			first.ControlRemoved += (s, e) => events.Add("remove1:" + ((UIElementIndexEventArgs)e).Index);
			second.ControlAdded += (s, e) => events.Add("add2:" + ((UIElementIndexEventArgs)e).Index);
			first.ChildIndexChanged += (s, e) => events.Add("index1:" + ((UIElementIndexEventArgs)e).Index);
			using (Form form = TestUtil.Show(host, first, second))
			{
				UIButton a = new UIButton();
				UIButton b = new UIButton();
				first.Children.Add(a);
				first.Children.Add(b);
				Assert.Same(first, b.Parent);
				Assert.Same(host, b.ElementContainer);
				// Adding to another panel takes the element out of the first one.
				second.Children.Add(b);
				Assert.Same(second, b.Parent);
				Assert.Equal(1, first.Children.Count);
				first.Children.Remove(a);
				Assert.Null(a.Parent);
				Assert.Null(a.ElementContainer);
				Assert.Equal(new[] { "add1:0", "add1:1", "remove1:1", "add2:0", "remove1:0" }, events);

				// Moving a child slides the others along; the event carries its old index.
				UIButton c = new UIButton(), d = new UIButton();
				first.Children.Add(a);
				first.Children.Add(c);
				first.Children.Add(d);
				events.Clear();
				first.Children.SetChildIndex(d, 0);
				Assert.Equal(new UIElement[] { d, a, c }, new UIElement[] { first.Children[0], first.Children[1], first.Children[2] });
				first.Children.SetChildIndex(d, 5);
				Assert.Equal(new UIElement[] { a, c, d }, new UIElement[] { first.Children[0], first.Children[1], first.Children[2] });
				Assert.Equal(new[] { "index1:2", "index1:0" }, events);
			}
		}

		[Fact]
		public void DataTemplateSelectorChoosesTheTemplateOfEachRow()
		{
			TestHost host = new TestHost();
			UIListView list = new UIListView { Location = new Point(10, 10), Size = new Size(200, 200) };
			UILabel marked = new UILabel { AutoSize = false };
			marked.NormalBackground.BackColor = Color.Red;
			DataTemplateSelector selector = new DataTemplateSelector();
			List<string> asked = new List<string>();
			selector.SelectTamplate += (s, e) =>
			{
				asked.Add(e.ItemIndex + ":" + e.Item);
				// The default template is offered first; returning null keeps it too.
				Assert.Same(e.ItemIndex == list.SelectedIndex ? list.SelectedDataTemplate : list.DataTemplate, e.UIControl);
				e.UIControl = (string)e.Item == "B" ? marked : null;
			};
			list.DataTemplateSelector = selector;
			list.DataSource = new List<string> { "A", "B", "C" };
			using (Form form = TestUtil.Show(host, list))
			{
				asked.Clear();
				host.Refresh();
				Assert.Contains("1:B", asked);
				using (Bitmap bmp = Draw(host))
					for (int row = 0; row < 3; row++)
					{
						Rectangle cell = list.GetCellBounds(row);
						cell.Offset(list.Bounds.Location);
						cell.Inflate(0, -3);
						Rectangle red = BoxOf(bmp, cell, Color.Red);
						Assert.True(row == 1 ? red.Width >= 50 : red.IsEmpty, "row " + row);
					}
			}
		}

		[Fact]
		public void BrushFillsWithAGradientAndRoundsTheCorners()
		{
			TestHost host = new TestHost();
			UILabel label = new UILabel { Text = "", AutoSize = false, Location = new Point(10, 10), Size = new Size(100, 40) };
			using (Form form = TestUtil.Show(host, label))
			{
				label.NormalBackground.Gradient = new GradientColor(Color.Red, Color.Blue, FillDirection.LeftToRight);
				using (Bitmap bmp = Draw(host))
				{
					Assert.True(Near(bmp.GetPixel(12, 30), Color.Red) && Near(bmp.GetPixel(107, 30), Color.Blue), "red to blue");
					Assert.True(Near(bmp.GetPixel(60, 30), Color.FromArgb(128, 0, 128)), "purple between");
				}
				label.NormalBackground.Gradient = null;
				label.NormalBackground.BackColor = Color.Red;
				label.RoundedCornerRadius = 10;
				using (Bitmap bmp = Draw(host))
				{
					Color outside = bmp.GetPixel(10, 10);
					Assert.False(Near(outside, Color.Red), "corner left out");
					Assert.True(Near(bmp.GetPixel(60, 30), Color.Red) && Near(bmp.GetPixel(60, 10), Color.Red) && Near(bmp.GetPixel(10, 30), Color.Red), "edges filled");
				}
			}
		}

		[Fact]
		public void ImageBrushLaysOutItsImage()
		{
			TestHost host = new TestHost();
			UILabel label = new UILabel { Text = "", AutoSize = false, Location = new Point(10, 10), Size = new Size(100, 40) };
			using (Form form = TestUtil.Show(host, label))
			{
				Rectangle area = label.Bounds;
				UIBrush brush = label.NormalBackground;
				brush.BackColor = Color.Yellow;
				brush.Image = Solid(10, 10, Color.Lime);
				brush.ImageLayout = ImageLayout.Center;
				// Centred at its own size, the back colour around it.
				AssertBox(new Rectangle(55, 25, 10, 10), Drawn(host, area, Color.Lime));
				AssertBox(area, Drawn(host, area, Color.Yellow));
				brush.ImageLayout = ImageLayout.Tile;
				AssertBox(area, Drawn(host, area, Color.Lime));
				Assert.Equal(Rectangle.Empty, Drawn(host, area, Color.Yellow));
				brush.ImageLayout = ImageLayout.Fit;
				AssertBox(new Rectangle(40, 10, 40, 40), Drawn(host, area, Color.Lime));
				brush.ImageLayout = ImageLayout.Stretch;
				AssertBox(area, Drawn(host, area, Color.Lime));

				// A repeat block keeps the image's edges and repeats its middle.
				Bitmap framed = Solid(9, 9, Color.Blue);
				using (Graphics g = Graphics.FromImage(framed))
					g.FillRectangle(Brushes.Lime, 3, 3, 3, 3);
				brush.Image = framed;
				brush.ImageLayout = ImageLayout.None;
				brush.ImageBrushProperties = new ImageBrushProperties(4, 4, 3, 3);
				label.Invalidate();
				AssertBox(new Rectangle(13, 13, 94, 34), Drawn(host, area, Color.Lime));

				// A brush made from an image draws it when copied onto the element.
				brush.Copy(new UIBrush(Solid(10, 10, Color.Lime)));
				AssertBox(area, Drawn(host, area, Color.Lime));
			}
		}

		[Fact]
		public void BrushBordersBlendsAndClipsRoundedGradientsAndImages()
		{
			TestHost host = new TestHost();
			host.BackColor = Color.Red;
			UILabel label = new UILabel { Text = "", AutoSize = false, Location = new Point(10, 10), Size = new Size(100, 40) };
			using (Form form = TestUtil.Show(host, label))
			{
				Rectangle area = label.Bounds;
				UIBrush brush = label.NormalBackground;
				// A border of the given thickness around the fill.
				brush.BackColor = Color.Lime;
				brush.BorderColor = Color.Blue;
				brush.BorderThickness = 2;
				AssertBox(area, Drawn(host, area, Color.Blue));
				AssertBox(new Rectangle(12, 12, 96, 36), Drawn(host, area, Color.Lime));
				using (Bitmap bmp = Draw(host))
					Assert.True(Near(bmp.GetPixel(11, 30), Color.Blue) && Near(bmp.GetPixel(108, 30), Color.Blue) && Near(bmp.GetPixel(60, 48), Color.Blue));

				// A half transparent fill is blended with what lies behind it.
				brush.BorderThickness = 0;
				brush.BackColor = Color.FromArgb(128, 0, 0, 255);
				using (Bitmap bmp = Draw(host))
					Assert.True(Near(bmp.GetPixel(60, 30), Color.FromArgb(128, 0, 127)), "blended " + bmp.GetPixel(60, 30));

				// Rounded corners also clip a gradient and an image.
				label.RoundedCornerRadius = 10;
				brush.Gradient = new GradientColor(Color.Lime, Color.Lime, FillDirection.TopToBottom);
				using (Bitmap bmp = Draw(host))
					Assert.True(Near(bmp.GetPixel(10, 10), Color.Red) && Near(bmp.GetPixel(109, 49), Color.Red) && Near(bmp.GetPixel(60, 30), Color.Lime), "rounded gradient");
				brush.Gradient = null;
				brush.BackColor = Color.Transparent;
				brush.Image = Solid(10, 10, Color.Lime);
				using (Bitmap bmp = Draw(host))
					Assert.True(Near(bmp.GetPixel(10, 10), Color.Red) && Near(bmp.GetPixel(109, 10), Color.Red) && Near(bmp.GetPixel(60, 30), Color.Lime), "rounded image");
			}
		}

		[Fact]
		public void ResetBrushIsTransparentAgainForHitTests()
		{
			TestHost host = new TestHost();
			UIPanel panel = new UIPanel { Location = new Point(0, 0), Size = new Size(200, 100) };
			UILinkLabel label = new UILinkLabel { Text = "", AutoSize = false, Location = new Point(10, 10), Size = new Size(100, 40) };
			panel.Children.Add(label);
			using (Form form = TestUtil.Show(host, panel))
			{
				// An element without a fill is passed over when transparent ones are skipped.
				Point p = new Point(20, 20);
				Assert.Null(panel.GetChildAtPoint(p, GetElementAtPointSkip.Transparent));
				label.NormalBackground.BackColor = Color.Red;
				Assert.Same(label, panel.GetChildAtPoint(p, GetElementAtPointSkip.Transparent));
				label.NormalBackground.Reset();
				Assert.Null(panel.GetChildAtPoint(p, GetElementAtPointSkip.Transparent));
				Assert.Equal(Rectangle.Empty, Drawn(host, label.Bounds, Color.Red));
			}
		}

		[Fact]
		public void ImageBrushFillCoversAndTheKeyColourIsLeftOut()
		{
			TestHost host = new TestHost();
			UILabel label = new UILabel { Text = "", AutoSize = false, Location = new Point(10, 10), Size = new Size(100, 40) };
			using (Form form = TestUtil.Show(host, label))
			{
				Rectangle area = label.Bounds;
				UIBrush brush = label.NormalBackground;
				// Left half green, right half blue.
				Bitmap halves = Solid(10, 10, Color.Blue);
				using (Graphics g = Graphics.FromImage(halves))
					g.FillRectangle(Brushes.Lime, 0, 0, 5, 10);
				brush.BackColor = Color.Yellow;
				brush.Image = halves;
				// Fill scales by the larger ratio (10): 100x100 centred, cut to the element.
				brush.ImageLayout = ImageLayout.Fill;
				AssertBox(new Rectangle(10, 10, 50, 40), Drawn(host, area, Color.Lime));
				AssertBox(new Rectangle(60, 10, 50, 40), Drawn(host, area, Color.Blue));
				// The transparent colour lets the back colour show through.
				ImageBrushProperties properties = brush.ImageBrushProperties;
				properties.TransparentColor = Color.Blue;
				brush.ImageBrushProperties = properties;
				label.Invalidate();
				Assert.Equal(Rectangle.Empty, Drawn(host, area, Color.Blue));
				AssertBox(new Rectangle(60, 10, 50, 40), Drawn(host, area, Color.Yellow));
			}
		}

		[Fact]
		public void TiledBrushMovesWithTheScrolledContent()
		{
			TestHost host = new TestHost();
			UIPanel panel = new UIPanel { Location = new Point(10, 10), Size = new Size(200, 150) };
			panel.Children.Add(new UIButton { Location = new Point(0, 400), Size = new Size(50, 20) });
			Bitmap stripes = Solid(10, 10, Color.Blue);
			using (Graphics g = Graphics.FromImage(stripes))
				g.FillRectangle(Brushes.Lime, 0, 0, 10, 5);
			panel.NormalBackground.Image = stripes;
			using (Form form = TestUtil.Show(host, panel))
			{
				// Stripes of five rows from the top of the panel; scrolled by 3 they move up by 3.
				using (Bitmap bmp = Draw(host))
					Assert.True(Near(bmp.GetPixel(100, 14), Color.Lime) && Near(bmp.GetPixel(100, 15), Color.Blue) && Near(bmp.GetPixel(100, 20), Color.Lime));
				panel.ScrollPosition = new Point(0, 3);
				using (Bitmap bmp = Draw(host))
					Assert.True(Near(bmp.GetPixel(100, 11), Color.Lime) && Near(bmp.GetPixel(100, 12), Color.Blue) && Near(bmp.GetPixel(100, 17), Color.Lime));
			}
		}

		[Fact]
		public void ImageBrushIsSavedAndReadBackWithItsLayout()
		{
			UIElementPanelControl host = new UIElementPanelControl { Size = new Size(300, 160) };
			UILabel label = new UILabel { Text = "", AutoSize = false, Location = new Point(10, 10), Size = new Size(100, 40) };
			host.Children.Add(label);
			UIBrush brush = label.NormalBackground;
			brush.BackColor = Color.Yellow;
			brush.Image = Solid(10, 10, Color.Lime);
			brush.ImageLayout = ImageLayout.Center;
			ImageBrushProperties properties = new ImageBrushProperties(4, 4, 3, 3);
			properties.TransparentColor = Color.Blue;
			brush.ImageBrushProperties = properties;

			MemoryStream stream = new MemoryStream();
			using (UIWriter writer = new UIWriter(stream, System.Text.Encoding.UTF8))
			{
				writer.Save(host);
				stream.Position = 0;
				UIResources images;
				UIElementPanelControl loaded = (UIElementPanelControl)UIReader.Load(stream, out images);
				UIBrush read = loaded.Children[0].NormalBackground;
				Assert.Equal(Color.Lime.ToArgb(), ((Bitmap)read.Image).GetPixel(5, 5).ToArgb());
				Assert.Equal(ImageLayout.Center, read.ImageLayout);
				Assert.Equal(properties, read.ImageBrushProperties);
				Assert.Equal(Color.Yellow.ToArgb(), read.BackColor.ToArgb());
			}
		}

		/// <summary>
		/// Creates the internal RotatedFont (a chart helper that has no public caller).
		/// </summary>
		static IDisposable RotatedFont(Graphics g, Font font, int angle)
		{
			Type t = typeof(UIElement).Assembly.GetType("Renvaren.UICharts.RotatedFont", true);
			return (IDisposable)Activator.CreateInstance(t, new object[] { g, font, angle });
		}

		static object Call(object target, string name, params object[] args)
		{
			foreach (System.Reflection.MethodInfo m in target.GetType().GetMethods())
				if (m.Name == name && m.GetParameters().Length == args.Length)
					return m.Invoke(target, args);
			return target.GetType().GetProperty(name).GetValue(target, null);
		}

		[Fact]
		public void RotatedFontDrawsTextAlignedInARectangle()
		{
			using (Bitmap bmp = new Bitmap(200, 200))
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontFamily.GenericSansSerif, 12))
			using (IDisposable rotated = RotatedFont(g, font, 360))
			{
				// Whole turns come back to 0, which is horizontal.
				Assert.Equal(0, Call(rotated, "Angle"));
				Assert.Equal(true, Call(rotated, "IsHorizontal"));
				SizeF measured = g.MeasureString("Hello", font);
				Assert.Equal(new Size((int)Math.Ceiling(measured.Width), (int)Math.Ceiling(measured.Height)), Call(rotated, "MeasureString", g, "Hello"));

				Rectangle r = new Rectangle(20, 20, 160, 160);
				g.Clear(Color.White);
				Call(rotated, "Draw", g, "Hello", Brushes.Black, r, StringAlignment.Center, StringAlignment.Center);
				Rectangle text = BoxOf(bmp, r, Color.Black);
				Assert.InRange(text.X + text.Width / 2, 95, 105);
				Assert.InRange(text.Y + text.Height / 2, 95, 105);
				g.Clear(Color.White);
				Call(rotated, "Draw", g, "Hello", Brushes.Black, r, StringAlignment.Far, StringAlignment.Far);
				text = BoxOf(bmp, new Rectangle(0, 0, 200, 200), Color.Black);
				Assert.InRange(text.Right, 170, 180);
				Assert.InRange(text.Bottom, 170, 180);
			}
		}

		[Fact]
		public void ScrollBarArrowButtonsStepBySmallChange()
		{
			TestHost host = new TestHost();
			UIScrollBar bar = new UIScrollBar(Orientation.Horizontal) { Maximum = 100, SmallChange = 5 };
			using (Form form = TestUtil.Show(host, bar))
			{
				bar.Layout = new ElementLayout(new Rectangle(10, 10, 200, 20));
				bar.Value = 50;
				Application.DoEvents();
				host.Click(new Point(205, 20));
				host.Click(new Point(205, 20));
				Assert.Equal(60, bar.Value);
				host.Click(new Point(15, 20));
				Assert.Equal(55, bar.Value);
			}
		}

		[Fact]
		public void PickerWidensItsRollerToTheLongestItem()
		{
			TestHost host = new TestHost();
			ClosedPicker picker = new ClosedPicker { Location = new Point(10, 10), Size = new Size(60, 30) };
			using (Form form = Show(host, picker))
			{
				UIRoller roller = (UIRoller)picker.ListView;
				roller.DataSource = new List<string> { "Small" };
				picker.PrepareDropDown();
				int narrow = roller.Width;
				roller.DataSource = new List<string> { "Small", "Extra large" };
				picker.PrepareDropDown();
				Assert.True(roller.Width > narrow, roller.Width + " > " + narrow);
				// The rows are drawn across the roller.
				Draw(roller.ElementContainer).Dispose();
				Assert.Equal(roller.ContentRectangle.Width, roller.DataTemplate.Bounds.Width);
			}
		}

		[Fact]
		public void ComboAndPickerDropDownOnAClickAndCloseOnARowOrOutside()
		{
			TestHost host = new TestHost();
			UIComboBox combo = new UIComboBox { Location = new Point(10, 10), Size = new Size(120, 30) };
			UIRollerPicker picker = new UIRollerPicker { Location = new Point(180, 10), Size = new Size(120, 30) };
			using (Form form = TestUtil.Show(host, combo, picker))
			{
				UIListView list = (UIListView)combo.ListView;
				list.DataSource = new List<string> { "One", "Two", "Three" };
				UIRoller roller = (UIRoller)picker.ListView;
				roller.DataSource = new List<string> { "Small", "Medium", "Large" };
				// The picker shows the row its roller holds as soon as the data binds.
				Assert.Equal("Small", picker.Text);

				// A click opens the rows below the combo; a click on a row picks it and closes.
				ScreenClick(host.PointToScreen(new Point(50, 25)));
				Control drop = list.ElementContainer;
				Assert.True(combo.DroppedDown && drop.Visible);
				Assert.Equal(host.PointToScreen(new Point(10, 40)), drop.PointToScreen(Point.Empty));
				using (Bitmap bmp = Draw(drop))
					for (int row = 0; row < 3; row++)
						Assert.True(InkPixels(bmp, new Rectangle(0, row * list.CellSize.Height, drop.Width, list.CellSize.Height), Color.White) > 20, "row " + row);
				ScreenClick(drop.PointToScreen(new Point(20, list.CellSize.Height * 3 / 2)));
				Assert.Equal("Two", combo.Text);
				Assert.False(combo.DroppedDown || drop.Visible);
				// The focus goes back to the host and the element it had.
				Assert.True(host.Focused && form.ContainsFocus && !drop.Focused);
				Assert.Same(combo, host.FocusedElement);
				// A click outside closes it.
				ScreenClick(host.PointToScreen(new Point(50, 25)));
				Assert.True(combo.DroppedDown);
				ScreenClick(host.PointToScreen(new Point(150, 200)));
				Assert.False(combo.DroppedDown || drop.Visible);

				// The picker: the row below the centre of its roller is the next one.
				ScreenClick(host.PointToScreen(new Point(220, 25)));
				Assert.True(picker.DroppedDown);
				ScreenClick(roller.ElementContainer.PointToScreen(new Point(30, roller.Height / 2 + roller.CellSize.Height)));
				Assert.Equal("Medium", picker.Text);
				Assert.False(picker.DroppedDown);
				Assert.True(host.Focused && !roller.ElementContainer.Focused);
				Assert.Same(picker, host.FocusedElement);
				ScreenClick(host.PointToScreen(new Point(220, 25)));
				Assert.True(picker.DroppedDown);
				ScreenClick(host.PointToScreen(new Point(50, 200)));
				Assert.False(picker.DroppedDown || roller.ElementContainer.Visible);
			}
		}

		[Fact]
		public void ElementPlacedByItsLocationAloneKeepsItsDefaultSize()
		{
			TestHost host = new TestHost();
			UIButton button = new UIButton { Text = "OK", Location = new Point(10, 40) };
			using (Form form = Show(host, button))
				Assert.Equal(new Rectangle(10, 40, 75, 22), button.Bounds);
		}
	}
}
