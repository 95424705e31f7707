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
				UIRoller roller = new UIRoller();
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
	}
}
