/*
 * Round-trips a panel holding a gradient-filled label, a button with two rounded corners and a
 * checked check box through UIWriter and UIReader on one memory stream. It then checks that the
 * loaded tree keeps names, sizes, child order and those styled properties.
 */
using System.Drawing;
using System.IO;
using System.Text;
using Renvaren.Drawing;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class XmlTests
	{
		[Fact]
		public void SavedControlLoadsBackWithItsElements()
		{
			UIElementPanelControl host = new UIElementPanelControl { Size = new Size(300, 160), Name = "host" };
			UILabel shaded = new UILabel { Text = "Label text", Location = new Point(10, 10) };
			shaded.NormalBackground.Gradient = new GradientColor(Color.Red, Color.Blue, FillDirection.LeftToRight);
			host.Children.Add(shaded);
			host.Children.Add(new UIButton { Text = "Press", Location = new Point(10, 60), Size = new Size(120, 40), RoundedCornerRadius = 7,
				RoundedCornerStyles = RoundedCornerStyles.TopLeft | RoundedCornerStyles.BottomRight });
			host.Children.Add(new UICheckBox { Text = "Check", Location = new Point(10, 110), Checked = true });

			MemoryStream stream = new MemoryStream();
			using (UIWriter writer = new UIWriter(stream, Encoding.UTF8))
			{
				writer.Save(host);
				// Rewinds the stream after saving, because Load reads from the current position,
				// which would otherwise be at the end of the written data.
				stream.Position = 0;
				UIResources images;
				// The as cast gives null if the root read back is not a panel, and the next
				// assertion catches that.
				UIElementPanelControl loaded = UIReader.Load(stream, out images) as UIElementPanelControl;

				Assert.NotNull(loaded);
				Assert.Equal("host", loaded.Name);
				Assert.Equal(new Size(300, 160), loaded.Size);
				Assert.Equal(3, loaded.Children.Count);
				// Children are checked by index, so saving and loading must keep the order of the
				// Add calls.
				UILabel label = Assert.IsType<UILabel>(loaded.Children[0]);
				Assert.Equal("Label text", label.Text);
				Assert.Equal(new Point(10, 10), label.Location);
				Assert.Equal(FillDirection.LeftToRight, label.NormalBackground.Gradient.FillDirection);
				UIButton button = Assert.IsType<UIButton>(loaded.Children[1]);
				Assert.Equal(new Rectangle(10, 60, 120, 40), button.Bounds);
				Assert.Equal(7, button.RoundedCornerRadius);
				Assert.Equal(RoundedCornerStyles.TopLeft | RoundedCornerStyles.BottomRight, button.RoundedCornerStyles);
				Assert.True(Assert.IsType<UICheckBox>(loaded.Children[2]).Checked);
			}
		}
	}
}
