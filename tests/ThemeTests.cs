/*
 * Checks themes from the outside: a theme set on a host recolours the text of its elements,
 * including those nested in panels; a theme whose button style has been edited survives a write
 * with UIWriter and a read with UIReader; and the text colour is derived from the base colour.
 * Each test builds elements, applies a theme, and then compares colours by their ARGB values.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Renvaren.Drawing;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Themes;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class ThemeTests
	{
		[Fact]
		public void ThemeSetOnTheHostRecoloursItsElements()
		{
			UIElementPanelControl host = new UIElementPanelControl();
			UILabel label = new UILabel { Text = "Label text", Location = new Point(10, 10) };
			UIButton button = new UIButton { Text = "Press", Location = new Point(10, 10), Size = new Size(120, 40) };
			UIPanel panel = new UIPanel { Location = new Point(10, 50), Size = new Size(200, 80) };
			panel.Children.Add(button);
			using (Form form = TestUtil.Show(host, new Size(300, 160), label, panel))
			{
				// A base colour of average 150 gives text 128 darker than the base.
				Color text = Color.FromArgb(0, 22, 72);
				// Checking that the colour differs first shows that the later match comes from the
				// theme and not from a default.
				Assert.NotEqual(text.ToArgb(), label.ForeColor.ToArgb());
				host.SetTheme(new UITheme(Color.FromArgb(100, 150, 200), Color.Orange));

				// Worked example: the red channel 100 minus 128 falls below zero and ends at 0,
				// while 150 and 200 give 22 and 72.
				Assert.Equal(text.ToArgb(), label.ForeColor.ToArgb());
				Assert.Equal(text.ToArgb(), button.ForeColor.ToArgb());
				using (Bitmap bmp = TestUtil.Draw(host))
				{
					// The label is a direct child of the host, so its bounds are already in the
					// bitmap's coordinates.
					Assert.True(TestUtil.ColumnsOf(bmp, label.Bounds, text).Length > 0, "the label text is drawn in the theme colour");
					Rectangle inPanel = button.Bounds;
					// The button's bounds are relative to its panel, so they are shifted by the
					// panel's location to find it in the host's bitmap.
					inPanel.Offset(panel.Bounds.Location);
					Assert.True(TestUtil.ColumnsOf(bmp, inPanel, text).Length > 0, "the text of the button in the panel is drawn in the theme colour");
				}
			}
		}

		[Fact]
		public void ThemeWithAStyleSavedToXmlReadsBack()
		{
			UITheme theme = new UITheme(Color.FromArgb(100, 150, 200), Color.Empty) { DefaultCornerRadius = 5 };
			UIButton button = new UIButton();
			theme.ApplyStyle(button);
			UIStyle style = button.Style;
			Assert.Same(theme, style.Theme);
			style.AddBrushStyle("NormalBackground").Brush.BackColor = Color.Red;
			style.AddTextStyle("NormalText").Text.ForeColor = Color.Blue;
			// A value of the property's own enum type is taken as it is.
			UIStyle aligned = new UIStyle(theme);
			aligned.Set("ImageAlignment", Alignment.TopLeft);
			UIButton same = new UIButton();
			aligned.ApplyStyle(same);
			Assert.Equal(Alignment.TopLeft, same.ImageAlignment);
			// The array is stored so that a non-scalar value can be checked after the round trip.
			style.Set("Weights", new double[] { 1.5, 2.5 });

			// A decimal comma in the current culture does not change what is written or read.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The German culture formats 1.5 as "1,5", so writing or reading that depended on the
			// culture would change the weights and numbers.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			MemoryStream stream = new MemoryStream();
			try
			{
				using (UIWriter writer = new UIWriter(stream, Encoding.UTF8))
				{
					writer.Save(theme);
					// The writer has moved the stream to its end, so it is rewound before the
					// reader starts.
					stream.Position = 0;
					UIResources images;
					UITheme loaded = Assert.IsType<UITheme>(UIReader.Load(stream, out images));

					Assert.Equal(5, loaded.DefaultCornerRadius);
					UIButton other = new UIButton();
					loaded.ApplyStyle(other);
					Assert.Equal(Color.Red.ToArgb(), other.BackColor.ToArgb());
					Assert.Equal(Color.Blue.ToArgb(), other.ForeColor.ToArgb());
					Assert.Equal(5, other.RoundedCornerRadius);
					UILabel label = new UILabel();
					loaded.ApplyStyle(label);
					// A new label gets the derived text colour, which shows that the base colour
					// itself was read back.
					Assert.Equal(Color.FromArgb(0, 22, 72).ToArgb(), label.ForeColor.ToArgb());
					UITextBox original = new UITextBox(), box = new UITextBox();
					theme.ApplyStyle(original);
					loaded.ApplyStyle(box);
					// The expected border colour comes from the in-memory theme, so the test does
					// not depend on how the colour is derived.
					Assert.Equal(original.FocusedBackground.BorderColor.ToArgb(), box.FocusedBackground.BorderColor.ToArgb());
					// The colorized theme keeps its gradient button backgrounds.
					UIToolBar bar = new UIToolBar(), loadedBar = new UIToolBar();
					theme.ApplyStyle(bar);
					loaded.ApplyStyle(loadedBar);
					Assert.NotNull(loadedBar.BackgroundGradient);
					Assert.Equal(bar.BackgroundGradient.StartColor.ToArgb(), loadedBar.BackgroundGradient.StartColor.ToArgb());
					Assert.Equal(new double[] { 1.5, 2.5 }, other.Style.Get("Weights"));
				}
			}
			finally
			{
				// The culture is restored in the finally block even if an assertion fails, so
				// other tests on this thread keep their culture.
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ThemeTextColourIsDerivedFromTheBaseColour()
		{
			// A very dark base is lifted by 48 first and the text is 128 lighter; a very light base
			// is lowered by 48 and the text is 128 darker; an empty base keeps the system colours.
			Assert.Equal(Color.FromArgb(186, 196, 206).ToArgb(), ThemedLabel(Color.FromArgb(10, 20, 30)).ForeColor.ToArgb());
			// Worked example: 240,240,250 lowered by 48 gives 192,192,202, and 128 darker gives
			// 64,64,74.
			Assert.Equal(Color.FromArgb(64, 64, 74).ToArgb(), ThemedLabel(Color.FromArgb(240, 240, 250)).ForeColor.ToArgb());
			Assert.Equal(SystemColors.ControlText.ToArgb(), ThemedLabel(Color.Empty).ForeColor.ToArgb());
		}

		/// <summary>
		/// Applies a theme with the given base colour and no second colour to a new label, so only
		/// the derived text colour is tested.
		/// </summary>
		static UILabel ThemedLabel(Color baseColor)
		{
			UILabel label = new UILabel();
			new UITheme(baseColor, Color.Empty).ApplyStyle(label);
			return label;
		}
	}
}
