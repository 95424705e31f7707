using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class ElementControlTests
	{
		/// <summary>
		/// Counts the pixels inside r whose colour differs from the background colour.
		/// </summary>
		internal static int InkPixels(Bitmap bmp, Rectangle r, Color background)
		{
			int count = 0;
			r.Intersect(new Rectangle(Point.Empty, bmp.Size));
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++)
					if (bmp.GetPixel(x, y).ToArgb() != background.ToArgb())
						count++;
			return count;
		}

		[Fact]
		public void HostedLabelAndButtonAreLaidOutAndDrawn()
		{
			using (Form form = new Form { ClientSize = new Size(300, 160) })
			{
				UIElementPanelControl host = new UIElementPanelControl { Dock = DockStyle.Fill };
				UILabel label = new UILabel { Text = "Label text", Location = new Point(10, 10) };
				UIButton button = new UIButton { Text = "Press", Location = new Point(10, 60), Size = new Size(120, 40) };
				host.Children.Add(label);
				host.Children.Add(button);
				form.Controls.Add(host);
				form.Show();
				Application.DoEvents();

				// The auto-sized label gets its size from its text; the button keeps the size it was given.
				Assert.Equal(new Point(10, 10), label.Bounds.Location);
				Assert.True(label.Width > 0 && label.Height > 0);
				Assert.Equal(new Rectangle(10, 60, 120, 40), button.Bounds);

				using (Bitmap bmp = new Bitmap(host.Width, host.Height))
				{
					host.DrawToBitmap(bmp, new Rectangle(Point.Empty, host.Size));
					Color background = bmp.GetPixel(host.Width - 2, host.Height - 2);
					Assert.True(InkPixels(bmp, label.Bounds, background) > 0, "label text is drawn");
					Rectangle inside = button.Bounds;
					inside.Inflate(-10, -10);
					Assert.True(InkPixels(bmp, inside, bmp.GetPixel(inside.Left, inside.Top)) > 0, "button text is drawn");
				}
			}
		}
	}
}
