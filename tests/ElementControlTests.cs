/*
 * Checks that elements hosted in Windows Forms controls are laid out and drawn. It also checks
 * that extra text padding widens an auto-sized label. It then checks that a host raises
 * TextChanged when the text of its current element changes, including after the element is
 * swapped.
 */
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class ElementControlTests
	{
		[Fact]
		public void HostedLabelAndButtonAreLaidOutAndDrawn()
		{
			UIElementPanelControl host = new UIElementPanelControl();
			UILabel label = new UILabel { Text = "Label text", Location = new Point(10, 10) };
			UIButton button = new UIButton { Text = "Press", Location = new Point(10, 60), Size = new Size(120, 40) };
			using (Form form = TestUtil.Show(host, new Size(300, 160), label, button))
			{
				// The auto-sized label gets its size from its text; the button keeps the size it was given.
				Assert.Equal(new Point(10, 10), label.Bounds.Location);
				Assert.True(label.Width > 0 && label.Height > 0);
				Assert.Equal(new Rectangle(10, 60, 120, 40), button.Bounds);

				using (Bitmap bmp = TestUtil.Draw(host))
				{
					// The pixel two in from the bottom-right corner lies outside both elements, so
					// it serves as the background colour for the ink count.
					Color background = bmp.GetPixel(host.Width - 2, host.Height - 2);
					Assert.True(TestUtil.InkPixels(bmp, label.Bounds, background) > 0, "label text is drawn");
					Rectangle inside = button.Bounds;
					inside.Inflate(-10, -10);
					// The reference colour is the inset top-left pixel, so only pixels that differ
					// from the button's own fill count as text.
					Assert.True(TestUtil.InkPixels(bmp, inside, bmp.GetPixel(inside.Left, inside.Top)) > 0, "button text is drawn");
				}

				// Text padding widens the auto-sized label.
				int width = label.Width;
				label.TextPadding = new Thickness(10);
				// A draw pass runs before the width is read. Padding of 10 on each side then adds
				// 20 to the auto-sized width.
				TestUtil.Draw(host).Dispose();
				Assert.Equal(width + 20, label.Width);
			}
		}

		[Fact]
		public void HostTextFollowsItsElementAlsoAfterTheElementIsReplaced()
		{
			UIElementControl host = new UIElementControl(new UITextBox());
			UITextBox box = new UITextBox();
			// The text box given to the constructor is replaced here, so the count below comes
			// from the replacement box only.
			host.UIControl = box;
			UIElementPanelControl panelHost = new UIElementPanelControl();
			int changed = 0, panelChanged = 0;
			host.TextChanged += delegate { changed++; };
			panelHost.TextChanged += delegate { panelChanged++; };
			box.Text = "two";
			panelHost.Panel.Text = "three";
			// The one text change on the box gives exactly one TextChanged on the host.
			Assert.Equal(1, changed);
			Assert.Equal(1, panelChanged);
		}
	}
}
