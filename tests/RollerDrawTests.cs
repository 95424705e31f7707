using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class RollerDrawTests
	{
		[Fact]
		public void RollerDrawsItemTextsOverItsBackground()
		{
			using (Form form = new Form { ClientSize = new Size(200, 200) })
			{
				// Not autosized: the roller fills the host whatever the width of its texts.
				UIRoller roller = new UIRoller { AutoSize = false };
				UIElementControl host = new UIElementControl(roller) { Size = new Size(120, 200) };
				form.Controls.Add(host);
				form.Show();
				// Blank items give the same roller, background and all, without texts.
				roller.DataSource = new List<string> { "", "", "", "" };
				roller.SelectedIndex = 2;
				Application.DoEvents();
				using (Bitmap blank = TestUtil.Draw(host))
				{
					// The theme's roller font (17pt) is taller than a default 20 pixel row: the rows
					// must follow the font, or no text line fits in them.
					roller.DataSource = new List<string> { "one", "two", "three", "four" };
					roller.SelectedIndex = 2;
					Application.DoEvents();
					using (Bitmap items = TestUtil.Draw(host))
					{
						Assert.Equal(blank.Size, items.Size);
						Rectangle content = roller.ContentRectangle;
						int ink = 0;
						for (int y = content.Top; y < content.Bottom; y++)
							for (int x = content.Left; x < content.Right; x++)
								if (items.GetPixel(x, y).ToArgb() != blank.GetPixel(x, y).ToArgb())
									ink++;
						Assert.True(ink > 100, "item texts are drawn: " + ink + " pixels differ from the blank roller");
						Assert.True(roller.CellSize.Height >= roller.DataTemplate.FontHeight);
					}
				}
			}
		}

		[Fact]
		public void RollerDrawsItsTitleInTheThemesTitleStyle()
		{
			UIRoller roller = new UIRoller { ShowRollerTitles = true, Title = "Hours", Location = new Point(10, 10), StringData = new[] { "1", "2", "3" } };
			TestHost host = new TestHost();
			using (Form form = TestUtil.Show(host, roller))
			using (Bitmap bmp = TestUtil.Draw(host))
			{
				// A panel without rollers reports the theme's title look.
				UIRollerPanel theme = new UIRollerPanel();
				UILabel title = roller.TitleTemplate;
				Assert.Equal(theme.TitleFont, title.Font);
				Assert.Equal(theme.TitleForeColor, title.ForeColor);
				Assert.Equal(theme.TitleBackColor, title.BackColor);
				Rectangle band = new Rectangle(roller.Bounds.X, roller.Bounds.Y, roller.Bounds.Width, title.FontHeight);
				Assert.Equal(band.Width, TestUtil.ColumnsOf(bmp, band, theme.TitleBackColor).Length);
				Assert.True(TestUtil.InkPixels(bmp, band, theme.TitleBackColor) > 20, "the title text is drawn on the band");
			}
		}
	}
}
