using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class ViewTests
	{
		/// <summary>
		/// A host control whose mouse input the tests can send.
		/// </summary>
		class InputHost : UIElementPanelControl
		{
			public void Click(Point p)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			}
		}

		static Bitmap Draw(Control host)
		{
			Bitmap bmp = new Bitmap(host.Width, host.Height);
			host.DrawToBitmap(bmp, new Rectangle(Point.Empty, host.Size));
			return bmp;
		}

		/// <summary>
		/// Returns the columns of r holding at least one pixel of the colour c.
		/// </summary>
		static int[] ColumnsOf(Bitmap bmp, Rectangle r, Color c)
		{
			System.Collections.Generic.List<int> cols = new System.Collections.Generic.List<int>();
			for (int x = r.Left; x < r.Right; x++)
				for (int y = r.Top; y < r.Bottom; y++)
					if (bmp.GetPixel(x, y).ToArgb() == c.ToArgb())
					{
						cols.Add(x);
						break;
					}
			return cols.ToArray();
		}

		[Fact]
		public void ProgressBarFillGrowsWithTheValue()
		{
			using (Form form = new Form { ClientSize = new Size(300, 100) })
			{
				InputHost host = new InputHost { Dock = DockStyle.Fill };
				UIProgressBar bar = new UIProgressBar { Location = new Point(10, 10), Size = new Size(200, 24), ShowText = false };
				bar.ProgressFill.BackColor = Color.Red;
				host.Children.Add(bar);
				form.Controls.Add(host);
				form.Show();
				Application.DoEvents();

				bar.Value = 25;
				int quarter;
				using (Bitmap bmp = Draw(host))
					quarter = ColumnsOf(bmp, bar.Bounds, Color.Red).Length;
				bar.Value = 75;
				int threeQuarters;
				using (Bitmap bmp = Draw(host))
					threeQuarters = ColumnsOf(bmp, bar.Bounds, Color.Red).Length;

				Assert.InRange(quarter, 40, 55);
				Assert.InRange(threeQuarters, 3 * quarter - 6, 3 * quarter + 6);
			}
		}

		[Fact]
		public void ProgressBarValueStaysWithinMinimumAndMaximum()
		{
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

			bar.Step = 25;
			bar.PerformStep();
			Assert.Equal(45, bar.Value);
			bar.PerformStep();
			Assert.Equal(50, bar.Value);
			bar.Increment(-100);
			Assert.Equal(20, bar.Value);
			bar.Value = 35;
			Assert.Equal(string.Format("{0:P0}", 0.5f), bar.DisplayText);
			Assert.Throws<ArgumentOutOfRangeException>(() => bar.MarqueeWidth = 0);
		}

		[Fact]
		public void ProgressBarMarqueeMovesWithEachStepAndIgnoresIncrement()
		{
			using (Form form = new Form { ClientSize = new Size(300, 100) })
			{
				InputHost host = new InputHost { Dock = DockStyle.Fill };
				UIProgressBar bar = new UIProgressBar { Location = new Point(10, 10), Size = new Size(200, 24), ShowText = false,
					BarStyle = ProgressBarBarStyle.MarqueeContinuous, MarqueeWidth = 20, Step = 30 };
				bar.ProgressFill.BackColor = Color.Red;
				host.Children.Add(bar);
				form.Controls.Add(host);
				form.Show();
				Application.DoEvents();

				int[] before;
				using (Bitmap bmp = Draw(host))
					before = ColumnsOf(bmp, bar.Bounds, Color.Red);
				bar.Increment(50);
				Assert.Equal(0, bar.Value);
				bar.PerformStep();
				bar.PerformStep();
				int[] after;
				using (Bitmap bmp = Draw(host))
					after = ColumnsOf(bmp, bar.Bounds, Color.Red);

				Assert.InRange(before.Length, 18, 20);
				Assert.Equal(before.Length, after.Length);
				Assert.Equal(60, after[0] - before[0]);
			}
		}
	}
}
