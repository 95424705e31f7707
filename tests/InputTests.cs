/*
 * Runs UI elements inside a test host and drives them with mouse presses, keys and typed text,
 * then checks their state, raised events and drawn pixels. Each test builds a Host and its
 * elements, opens them with Show inside a using block, and acts only while that block is open. The
 * nested Host replaces release and click so no move is sent between press and release. Drawing
 * checks count pixels that differ from a background colour read near a corner, so each check
 * depends on where the elements are placed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;
using static Renvaren.UIElements.Tests.TestUtil;

namespace Renvaren.UIElements.Tests
{
	public class InputTests
	{
		/// <summary>
		/// The test host, but its button is released where the pointer is, without a move first,
		/// so a press and release make no drag.
		/// </summary>
		class Host : TestHost
		{
			/// <summary>
			/// Hides the base Up and releases at p straight away, so a press and release at
			/// different points only move the pointer if the test calls Move in between.
			/// </summary>
			public new void Up(Point p) { Release(p); }
			public new void Click(Point p) { Down(p); Release(p); }
			/// <summary>
			/// Sends Tab as the WM_KEYDOWN message the control handles in its window procedure.
			/// </summary>
			public void TabMessage()
			{
				// 0x0100 is WM_KEYDOWN, and the wParam carries the Tab key code. WndProc is
				// protected, so only a subclass like this can call it directly, which tests the
				// message path rather than the Key helper.
				Message m = Message.Create(Handle, 0x0100, (IntPtr)(int)Keys.Tab, IntPtr.Zero);
				WndProc(ref m);
			}
		}

		/// <summary>
		/// Uses integer division; bounds (10, 10, 100, 30) give (60, 25).
		/// </summary>
		static Point Center(UIElement e)
		{
			Rectangle r = e.Bounds;
			return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		/// <summary>
		/// Pixels inside r that differ from the host's background (taken at its bottom right corner).
		/// </summary>
		static int Ink(Control host, Rectangle r)
		{
			// The corner pixel is read from the same bitmap that is counted, so any element
			// covering the host's bottom right corner would make Ink count the wrong pixels.
			using (Bitmap bmp = Draw(host))
				return InkPixels(bmp, r, bmp.GetPixel(host.Width - 2, host.Height - 2));
		}

		[Fact]
		public void ButtonClickedThroughHostRaisesClickAndShowsPressed()
		{
			Host host = new Host();
			UIButton button = new UIButton { Text = "Press", Location = new Point(10, 10), Size = new Size(100, 30) };
			using (Show(host, button))
			{
				int clicks = 0;
				button.Click += delegate { clicks++; };
				Color normal, pressed;
				// Samples the pixel 5 pixels inside the top left of the button, (15, 15) here,
				// before and after the press to show the pressed look is drawn.
				using (Bitmap bmp = Draw(host))
					normal = bmp.GetPixel(button.Bounds.X + 5, button.Bounds.Y + 5);
				host.Down(Center(button));
				Assert.True(button.IsPressed);
				using (Bitmap bmp = Draw(host))
					pressed = bmp.GetPixel(button.Bounds.X + 5, button.Bounds.Y + 5);
				Assert.NotEqual(normal.ToArgb(), pressed.ToArgb());
				host.Up(Center(button));
				Assert.False(button.IsPressed);
				Assert.Equal(1, clicks);
				Assert.Same(button, host.FocusedElement);

				// Released outside the button: no click, and the button springs back.
				host.Down(Center(button));
				// (250, 150) lies outside the button's bounds of 10 to 110 by 10 to 40, so the
				// release cancels the press.
				host.Up(new Point(250, 150));
				Assert.Equal(1, clicks);
				Assert.False(button.IsPressed);

				// Space on the focused button shows it pressed while held and clicks on release.
				host.KeyDown(Keys.Space);
				Assert.True(button.IsPressed);
				Assert.Equal(1, clicks);
				host.KeyUp(Keys.Space);
				Assert.False(button.IsPressed);
				Assert.Equal(2, clicks);

				// A disabled button is neither pressed nor clicked.
				button.Enabled = false;
				host.Click(Center(button));
				// PerformClick is checked too, so the disabled state blocks the code call as well
				// as the pointer.
				button.PerformClick();
				Assert.Equal(2, clicks);
				Assert.False(button.IsPressed);
			}
		}

		[Fact]
		public void AutoCheckButtonStaysPressedUntilClickedAgain()
		{
			Host host = new Host();
			UIButton button = new UIButton { Text = "Toggle", Location = new Point(10, 10), Size = new Size(100, 30), AutoCheck = true };
			using (Show(host, button))
			{
				// The state changes on release, not on press.
				host.Down(Center(button));
				Assert.False(button.IsPressed);
				host.Up(Center(button));
				Assert.True(button.IsPressed);
				host.Click(Center(button));
				Assert.False(button.IsPressed);
				// Return toggles the auto-check state just as a click does.
				host.Key(Keys.Return);
				Assert.True(button.IsPressed);
			}
		}

		[Fact]
		public void CheckBoxClickTogglesAndThreeStateCycles()
		{
			Host host = new Host();
			UICheckBox box = new UICheckBox { Text = "Check me", Location = new Point(10, 10) };
			UISwitchButton sw = new UISwitchButton { Text = "Switch", Location = new Point(10, 60) };
			using (Show(host, box, sw))
			{
				int checkedChanged = 0, stateChanged = 0;
				box.CheckedChanged += delegate { checkedChanged++; };
				box.CheckStateChanged += delegate { stateChanged++; };
				// The 15 pixel box sits at the left, inside the 2 pixel padding.
				Rectangle inside = new Rectangle(box.Bounds.X + 5, Center(box).Y - 5, 9, 9);
				// The left 20 columns cover the 15 pixel box and its padding.
				Assert.True(Ink(host, new Rectangle(box.Bounds.X, box.Bounds.Y, 20, box.Bounds.Height)) > 0, "the box is drawn");
				Assert.Equal(0, Ink(host, inside));
				host.Click(Center(box));
				Assert.True(box.Checked);
				Assert.True(Ink(host, inside) > 5, "the check mark is drawn");
				host.Key(Keys.Space);
				Assert.False(box.Checked);
				// One click and one Space make two changes, and each raises both events once.
				Assert.Equal(2, checkedChanged);
				Assert.Equal(2, stateChanged);

				// Three states cycle Unchecked, Checked, Indeterminate, Unchecked.
				box.ThreeState = true;
				host.Click(Center(box));
				Assert.Equal(CheckState.Checked, box.CheckState);
				host.Click(Center(box));
				Assert.Equal(CheckState.Indeterminate, box.CheckState);
				// Indeterminate still counts as Checked.
				Assert.True(box.Checked);
				// Leaving three-state mode turns Indeterminate into Checked.
				box.ThreeState = false;
				Assert.Equal(CheckState.Checked, box.CheckState);
				// Setting the current state again raises nothing.
				int before = stateChanged;
				box.CheckState = CheckState.Checked;
				Assert.Equal(before, stateChanged);

				// The switch toggles on each click like the check box.
				host.Click(Center(sw));
				Assert.True(sw.Checked);
				host.Click(Center(sw));
				Assert.False(sw.Checked);
			}
		}

		[Fact]
		public void TextBoxTakesTypedKeysAtTheCaret()
		{
			Host host = new Host();
			UITextBox box = new UITextBox { Location = new Point(10, 10), Size = new Size(200, 24) };
			using (Show(host, box))
			{
				host.Click(Center(box));
				Assert.Same(box, host.FocusedElement);
				host.Type("abcd");
				Assert.Equal("abcd", box.Text);
				// The caret follows the typed text, so four characters leave it at 4.
				Assert.Equal(4, box.SelectionStart);

				host.Key(Keys.Left);
				// "\b" is typed as a backspace. With the caret at 3 it removes 'c' from "abcd" and
				// leaves the caret at 2.
				host.Type("\b");
				Assert.Equal("abd", box.Text);
				Assert.Equal(2, box.SelectionStart);
				host.Key(Keys.Home);
				// From Home, Delete removes 'a', the character after the caret.
				host.Key(Keys.Delete);
				Assert.Equal("bd", box.Text);

				// Shift+Left selects backwards from the caret; the next key replaces the selection.
				host.Key(Keys.End);
				host.Key(Keys.Left | Keys.Shift);
				host.Key(Keys.Left | Keys.Shift);
				// A negative length marks a selection that runs back from the caret. From the end
				// of "bd", two Shift+Left presses give -2, and the selected text is still read in
				// forward order.
				Assert.Equal(-2, box.SelectionLength);
				Assert.Equal("bd", box.SelectedText);
				host.Type("xy");
				Assert.Equal("xy", box.Text);
				// Ctrl+A selects all, so the typed "x" replaces the whole text.
				host.Key(Keys.A | Keys.Control);
				host.Type("x");
				Assert.Equal("x", box.Text);

				// Backspace at the start and Delete at the end change nothing.
				host.Key(Keys.End);
				host.Key(Keys.Delete);
				host.Key(Keys.Home);
				host.Type("\b");
				Assert.Equal("x", box.Text);

				// A long line scrolls so the caret stays in view.
				host.Key(Keys.End);
				host.Type(" and a line too long for the box to show at once");
				// The text is far wider than the 200 pixel box, so the horizontal scroll offset
				// must have moved off zero.
				Assert.True(box.ScrollPosition.X > 0);
			}
		}

		[Fact]
		public void TextBoxKeepsMaxLengthCasingAndReadOnly()
		{
			Host host = new Host();
			UITextBox box = new UITextBox { Location = new Point(10, 10), Size = new Size(200, 24), MaxLength = 3, CharacterCasing = UITextBoxCharacterCasing.Upper };
			using (Show(host, box))
			{
				host.Click(Center(box));
				host.Type("abcde");
				// MaxLength 3 cuts "abcde" to three characters, and Upper casing makes them
				// capitals.
				Assert.Equal("ABC", box.Text);

				box.Text = "";
				box.CharacterCasing = UITextBoxCharacterCasing.Numeric;
				// Numeric casing drops the letter, so "1a2" becomes "12".
				host.Type("1a2");
				Assert.Equal("12", box.Text);

				box.ReadOnly = true;
				// None of these edits gets through while ReadOnly is set.
				host.Type("3");
				host.Type("\b");
				host.Key(Keys.Home);
				host.Key(Keys.Delete);
				Assert.Equal("12", box.Text);
			}
		}

		[Fact]
		public void TextBoxMousePlacesCaretSelectsAndHidesDefaultText()
		{
			Host host = new Host();
			UITextBox box = new UITextBox { Text = "Typed text", Location = new Point(10, 10), Size = new Size(200, 24) };
			UITextBox empty = new UITextBox { DefaultText = "default text", Location = new Point(10, 50), Size = new Size(200, 24) };
			using (Show(host, box, empty))
			{
				int y = Center(box).Y;
				// "Typed text" has 10 characters; a click near the right edge puts the caret after
				// all of them, and one near the left edge puts it at 0.
				host.Click(new Point(box.Bounds.Right - 5, y));
				Assert.Equal(10, box.SelectionStart);
				host.Click(new Point(box.Bounds.X + 3, y));
				Assert.Equal(0, box.SelectionStart);
				// A single press drags nothing; a second press right after it starts a selection.
				host.Down(new Point(box.Bounds.X + 3, y));
				host.Move(new Point(box.Bounds.X + 40, y));
				host.Up(new Point(box.Bounds.X + 40, y));
				Assert.Equal(0, box.SelectionStart);
				// The release at X+40 must end somewhere inside the text, so the length is between
				// 1 and 9. The substring check proves the selection runs forward from 0.
				Assert.InRange(box.SelectionLength, 1, 9);
				Assert.Equal(box.Text.Substring(0, box.SelectionLength), box.SelectedText);

				// The default text shows in the empty box only while it has no focus, unless the
				// mode keeps it until something is typed.
				Rectangle text = new Rectangle(empty.Bounds.X + 12, empty.Bounds.Y + 4, 100, empty.Bounds.Height - 8);
				Assert.True(Ink(host, text) > 0);
				host.Click(Center(empty));
				Assert.Equal(0, Ink(host, text));
				// UnlessEditing shows the default text again while the box still has focus,
				// because nothing has been typed.
				empty.DefaultTextVisibleMode = UITextBoxDefaultTextVisibleMode.UnlessEditing;
				Assert.True(Ink(host, text) > 0);
			}
		}

		[Fact]
		public void TextBoxEnterClicksAcceptButtonOrBreaksTheLine()
		{
			Host host = new Host();
			UIButton ok = new UIButton { Text = "OK", Location = new Point(220, 10) };
			UITextBox line = new UITextBox { Text = "one", Location = new Point(10, 10), Size = new Size(200, 24), AcceptButton = ok };
			UITextBox lines = new UITextBox { Multiline = true, Location = new Point(10, 50), Size = new Size(200, 60) };
			using (Show(host, ok, line, lines))
			{
				int clicks = 0;
				ok.Click += delegate { clicks++; };
				line.Focus();
				// In a single-line box, "\r" clicks the accept button and adds nothing to the
				// text.
				host.Type("\r");
				Assert.Equal(1, clicks);
				Assert.Equal("one", line.Text);

				// Multiline: Enter breaks the line and Backspace removes the whole break.
				lines.Focus();
				host.Type("ab\rcd");
				// Enter puts a CRLF pair into the text, so "ab", Enter, "cd" gives six characters.
				Assert.Equal("ab\r\ncd", lines.Text);
				host.Key(Keys.Left);
				host.Key(Keys.Left);
				// After two Left presses the caret sits just after the break, and one Backspace
				// removes both \r and \n, leaving the caret at 2.
				host.Type("\b");
				Assert.Equal("abcd", lines.Text);
				Assert.Equal(2, lines.SelectionStart);

				// With an accept button, Ctrl+Enter clicks it and Enter still breaks the line.
				lines.AcceptButton = ok;
				// "\n" is what Ctrl+Enter types. With an accept button set it clicks the button
				// instead of breaking the line.
				host.Type("\n");
				Assert.Equal(2, clicks);
				// Plain Enter still puts the break back at the caret, 2, and does not click.
				host.Type("\r");
				Assert.Equal("ab\r\ncd", lines.Text);
				Assert.Equal(2, clicks);
			}
		}

		[Fact]
		public void TextBoxButtonRunsItsActionAndRaisesButtonClick()
		{
			Host host = new Host();
			UITextBox box = new UITextBox { Text = "some text", Location = new Point(10, 10), Size = new Size(200, 30) };
			UITextBoxButton clear = new UITextBoxButton { Action = TextBoxAction.Clear, HorizontalAlignment = HAlignment.Right, VisibleMode = UITextBoxButtonVisibleMode.WhileEditing };
			box.Buttons.Add(clear);
			using (Show(host, box))
			{
				int clicks = 0;
				UITextBoxButton clicked = null;
				box.ButtonClick += delegate(object s, UITextBoxButtonEventArgs e) { clicked = e.Button; clicks++; };
				// 12 pixels inside the right edge falls on the right-aligned button.
				Point onButton = new Point(box.Bounds.Right - 12, Center(box).Y);
				Assert.True(clear.Visible);
				host.Click(onButton);
				Assert.Same(clear, clicked);
				// The Clear action empties the text, and ButtonClick reports which button was
				// pressed.
				Assert.Equal("", box.Text);
				// The button keeps the focus in the text box.
				Assert.Same(box, host.FocusedElement);

				// Shown only while the box holds text: hidden, the press goes to the text box.
				Application.DoEvents();
				host.Click(onButton);
				Assert.Equal(1, clicks);
				Assert.False(clear.Visible);
				host.Type("a");
				// After typing, pending messages are processed again so the button shows once
				// more.
				Application.DoEvents();
				Assert.True(clear.Visible);
			}
		}

		[Fact]
		public void InkBoxStrokeDrawsAndRaisesContentsChanged()
		{
			Host host = new Host();
			UIInkBox ink = new UIInkBox { Location = new Point(20, 20), Size = new Size(200, 100), PenWidth = 3, PenColor = Color.Red };
			using (Show(host, ink))
			{
				UIInkBoxContentsChangedType? changedBy = null;
				int changes = 0;
				ink.ContentsChanged += delegate(object s, UIInkBoxContentsChangedEventArgs e) { changedBy = e.ChangedBy; changes++; };
				Rectangle inside = new Rectangle(ink.Bounds.X + 10, ink.Bounds.Y + 10, ink.Bounds.Width - 20, ink.Bounds.Height - 20);
				// Counts pixels in the empty box first, so after Clear the test can check it
				// matches the blank state rather than zero.
				int blank = Ink(host, inside);

				// A press without a move adds no stroke.
				host.Click(new Point(60, 50));
				Assert.Equal(0, changes);
				Assert.True(ink.IsEmpty);

				host.Down(new Point(40, 40));
				host.Move(new Point(100, 60));
				// Content coordinates are host coordinates minus the box location (20, 20):
				// (40,40), (100,60) and (160,80) become (20,20), (80,40) and (140,60). The release
				// point is stored even though no Move was sent to it.
				host.Up(new Point(160, 80));
				Assert.Equal(1, changes);
				Assert.Equal(UIInkBoxContentsChangedType.ByMouse, changedBy);
				Assert.False(ink.IsEmpty);
				// The stroke is kept in content coordinates and drawn where the mouse went.
				Assert.Equal(new[] { 20f, 20f, 80f, 40f, 140f, 60f }, new[] {
					ink.Segments[0].PathData[0].X, ink.Segments[0].PathData[0].Y,
					ink.Segments[0].PathData[1].X, ink.Segments[0].PathData[1].Y,
					ink.Segments[0].PathData[2].X, ink.Segments[0].PathData[2].Y });
				// (130, 70) lies on the segment from (100, 60) to (160, 80), one third of the way
				// down per pixel across, so it must be red.
				using (Bitmap bmp = Draw(host))
					Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(130, 70).ToArgb());

				ink.Clear();
				Assert.Equal(2, changes);
				Assert.Equal(UIInkBoxContentsChangedType.ByClear, changedBy);
				Assert.True(ink.IsEmpty);
				// After Clear there is nothing to undo.
				Assert.False(ink.CanUndo());
				Assert.Equal(blank, Ink(host, inside));
			}
		}

		[Fact]
		public void AutoSizedLabelFollowsItsTextAndAlignmentPlacesIt()
		{
			Host host = new Host();
			UILabel label = new UILabel { Text = "Hi", Location = new Point(10, 10) };
			UILabel right = new UILabel { Text = "Right", AutoSize = false, Location = new Point(10, 60), Size = new Size(200, 30), TextAlignment = Renvaren.Drawing.Alignment.MiddleRight };
			UILabel anchored = new UILabel { Text = "Right", HorizontalAlignment = HAlignment.Right, Margin = new Thickness(0, 120, 10, 0) };
			using (Show(host, label, right, anchored))
			{
				Size small = label.Size;
				label.Text = "A much longer label text";
				// The auto-sized label widens with its text but keeps its height.
				Assert.True(label.Width > small.Width * 3, "label grows with its text");
				Assert.Equal(small.Height, label.Height);
				// A label anchored on the right grows to the left.
				int width = anchored.Width;
				anchored.Text = "Right and longer";
				Assert.True(anchored.Width > width);
				// A right margin of 10 keeps the right edge fixed at the host's width minus 10
				// while the label widens.
				Assert.Equal(host.Width - 10, anchored.Bounds.Right);
				label.Font = new Font(label.Font.FontFamily, label.Font.Size * 2);
				Assert.True(label.Height > small.Height * 3 / 2, "label grows with its font");

				Rectangle r = right.Bounds;
				// With MiddleRight alignment, only the right half of the fixed 200 pixel label
				// holds ink. Switching to MiddleLeft swaps the halves.
				Assert.Equal(0, Ink(host, new Rectangle(r.X, r.Y, r.Width / 2, r.Height)));
				Assert.True(Ink(host, new Rectangle(r.X + r.Width / 2, r.Y, r.Width / 2, r.Height)) > 0);
				right.TextAlignment = Renvaren.Drawing.Alignment.MiddleLeft;
				Assert.True(Ink(host, new Rectangle(r.X, r.Y, r.Width / 2, r.Height)) > 0);
				Assert.Equal(0, Ink(host, new Rectangle(r.X + r.Width / 2, r.Y, r.Width / 2, r.Height)));
			}
		}

		[Fact]
		public void TabMovesFocusThroughTheTabStops()
		{
			Host host = new Host();
			UIButton first = new UIButton { Text = "1", Location = new Point(10, 10), TabIndex = 0 };
			UIButton skipped = new UIButton { Text = "off", Location = new Point(10, 40), TabIndex = 1, TabStop = false };
			UIPanel panel = new UIPanel { Location = new Point(100, 10), Size = new Size(150, 100), TabIndex = 2 };
			UITextBox inner1 = new UITextBox { Location = new Point(10, 10), Size = new Size(100, 24), TabIndex = 1 };
			UIButton inner0 = new UIButton { Text = "i0", Location = new Point(10, 50), TabIndex = 0 };
			panel.Children.Add(inner1);
			panel.Children.Add(inner0);
			UIButton disabled = new UIButton { Text = "x", Location = new Point(10, 100), TabIndex = 3, Enabled = false };
			UIButton last = new UIButton { Text = "4", Location = new Point(10, 130), TabIndex = 4 };
			// Elements are added in a different order from their TabIndex, so the focus order
			// below must come from TabIndex.
			using (Show(host, last, disabled, panel, skipped, first))
			{
				// The first tab stop takes focus with the control.
				Assert.Same(first, host.FocusedElement);
				host.TabMessage();
				// The skipped button has TabStop off and the panel is not focused itself, so Tab
				// goes to inner0, the panel child with TabIndex 0, before inner1.
				Assert.Same(inner0, host.FocusedElement);
				host.Key(Keys.Tab);
				Assert.Same(inner1, host.FocusedElement);
				host.TabMessage();
				// The disabled button with TabIndex 3 is passed over, so focus goes to last.
				Assert.Same(last, host.FocusedElement);
				host.Key(Keys.Tab | Keys.Shift);
				Assert.Same(inner1, host.FocusedElement);
				host.TabMessage();
				// Two Tabs from inner1 reach last and then wrap round to first.
				host.TabMessage();
				Assert.Same(first, host.FocusedElement);

				// Disabling or removing the focused element moves focus on to the next tab stop.
				first.Enabled = false;
				// Focus moves on from the disabled element to the next stop; then removing inner0
				// moves it to inner1.
				Assert.Same(inner0, host.FocusedElement);
				panel.Children.Remove(inner0);
				Assert.Same(inner1, host.FocusedElement);
			}
		}

		[Fact]
		public void SwitchDrawsItsOnAndOffImagesBesideItsFullText()
		{
			Host host = new Host();
			UISwitchButton sw = new UISwitchButton { Text = "Wi-Fi", Checked = true, Location = new Point(10, 10) };
			using (Show(host, sw))
			{
				// The theme's images: the track of the on image at its left, of the off image at its right.
				Bitmap on = sw.CheckedBoxImage, off = sw.UncheckedBoxImage;
				// Samples the on image half its height in from its left and the off image half its
				// height in from its right, which the comment above calls the track.
				Color onTrack = on.GetPixel(on.Height / 2, on.Height / 2), offTrack = off.GetPixel(off.Width - off.Height / 2, off.Height / 2);
				int textWidth;
				using (Graphics g = host.CreateGraphics())
					textWidth = (int)g.MeasureString(sw.Text, sw.Font, int.MaxValue, StringFormat.GenericTypographic).Width;
				using (Bitmap bmp = Draw(host))
				{
					int[] cols = ColumnsOf(bmp, sw.Bounds, onTrack);
					Assert.True(cols.Length > on.Width / 2, "the on image is drawn: " + cols.Length + " columns");
					// The first column holding the on colour must be at least the text width from
					// the switch's left edge, so the image starts after the text.
					Assert.True(cols[0] - sw.Bounds.X >= textWidth, "the image is right of the text: " + (cols[0] - sw.Bounds.X) + " < " + textWidth);
					Assert.True(Ink(host, new Rectangle(sw.Bounds.X, sw.Bounds.Y, textWidth, sw.Bounds.Height)) > 10, "the text is drawn");
				}
				host.Click(Center(sw));
				Assert.False(sw.Checked);
				using (Bitmap bmp = Draw(host))
				{
					// Once unchecked, no on colour shows and the off image takes its place.
					Assert.Empty(ColumnsOf(bmp, sw.Bounds, onTrack));
					Assert.True(ColumnsOf(bmp, sw.Bounds, offTrack).Length > off.Width / 2, "the off image is drawn");
				}
			}
		}

		[Fact]
		public void InkBoxSavesOneBitImagesAndLoadsThemBack()
		{
			Host host = new Host();
			UIInkBox ink = new UIInkBox { Location = new Point(10, 10), Size = new Size(140, 100), PenWidth = 3, PenColor = Color.Red };
			UIInkBox loaded = new UIInkBox { Location = new Point(160, 10), Size = new Size(140, 100) };
			using (Show(host, ink, loaded))
			{
				// Draws two crossing diagonals across the 140 by 100 box, from (10,10) to (130,90)
				// and from (10,90) to (130,10) in box coordinates.
				host.Down(new Point(20, 20));
				host.Move(new Point(140, 100));
				host.Up(new Point(140, 100));
				host.Down(new Point(20, 100));
				host.Move(new Point(140, 20));
				host.Up(new Point(140, 20));
				MemoryStream bmp1 = new MemoryStream(), binary = new MemoryStream();
				ink.Save(bmp1, UIInkBox.BitmapType.Bmp1);
				ink.Save(binary, UIInkBox.BitmapType.Binary);
				// Both hold the same 1-bit rows (20 bytes each) after their headers, strokes set.
				byte[] rows = bmp1.ToArray().Skip(62).ToArray();
				Assert.Equal(20 * 100, rows.Length);
				// The Binary format carries the same rows after a 16-byte header.
				Assert.Equal(rows, binary.ToArray().Skip(16).ToArray());
				Assert.Contains(rows, b => b != 0);

				bmp1.Position = 0;
				loaded.Load(bmp1, UIInkBox.BitmapType.Bmp1);
				// The second box never had a pen colour set, so the red comes from the loaded
				// file.
				Assert.Equal(Color.Red.ToArgb(), loaded.PenColor.ToArgb());
				using (Bitmap drawn = Draw(host))
				{
					int strokes = ColumnsOf(drawn, ink.Bounds, Color.Red).Length;
					Assert.True(strokes > 100);
					Assert.Equal(strokes, ColumnsOf(drawn, loaded.Bounds, Color.Red).Length);
				}
			}
		}

		[Fact]
		public void InkBoxRotatesALoadedTopDownImageClockwise()
		{
			Host host = new Host();
			UIInkBox ink = new UIInkBox { Location = new Point(10, 10), Size = new Size(120, 120), PenWidth = 3, PenColor = Color.Red };
			UIInkBox loaded = new UIInkBox { Location = new Point(160, 10), Size = new Size(120, 120) };
			using (Show(host, new Size(320, 160), ink, loaded))
			{
				// Draws a horizontal stroke at y 15 from x 10 to x 50 in the top left of the 120
				// by 120 box.
				host.Down(new Point(20, 25));
				host.Move(new Point(60, 25));
				host.Up(new Point(60, 25));
				MemoryStream strict = new MemoryStream();
				ink.Save(strict, UIInkBox.BitmapType.BinaryStrict);
				strict.Position = 0;
				loaded.Load(strict, UIInkBox.BitmapType.BinaryStrict);
				// Turning clockwise moves a point at (x, y) to about (width - y, x), so the stroke
				// stands upright near x 105, from y 10 to y 50, in the top right.
				loaded.RotateCW();
				using (Bitmap drawn = Draw(host))
				{
					// Turned clockwise, the stroke at the top left stands upright at the top right.
					Rectangle b = loaded.Bounds;
					Color background = drawn.GetPixel(b.Right - 3, b.Bottom - 3);
					int half = b.Width / 2;
					Assert.True(InkPixels(drawn, new Rectangle(b.X + half, b.Y + 2, half - 2, half - 2), background) > 0, "top right");
					// The left half and the bottom right quarter must be blank, so the stroke is
					// only in the top right.
					Assert.Equal(0, InkPixels(drawn, new Rectangle(b.X + 2, b.Y + 2, half - 2, b.Height - 4), background));
					Assert.Equal(0, InkPixels(drawn, new Rectangle(b.X + half, b.Y + half, half - 2, half - 2), background));
				}
			}
		}

		[Fact]
		public void TextBoxButtonIsScaledOnceWhenItsBoxJoinsAHost()
		{
			Host host = new Host();
			UITextBox box = new UITextBox { Location = new Point(10, 10), Size = new Size(200, 30) };
			box.Buttons.Add(new UITextBoxButton { Size = new Size(20, 20) });
			// Scales the button before the box has a host; the width after this is the expected
			// value.
			box.Scale(new SizeF(2, 2));
			int scaled = box.Buttons[0].Width;
			using (Show(host, box))
				Assert.Equal(scaled, box.Buttons[0].Width);
		}
	}
}
