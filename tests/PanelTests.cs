using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class PanelTests
	{
		private static UIButton[] Buttons(params int[] sizes)
		{
			UIButton[] buttons = new UIButton[sizes.Length / 2];
			for (int i = 0; i < buttons.Length; i++)
				buttons[i] = new UIButton { Text = "B" + i, Size = new Size(sizes[2 * i], sizes[2 * i + 1]) };
			return buttons;
		}

		private static Rectangle[] BoundsOf(UIElement[] elements)
		{
			return System.Array.ConvertAll(elements, e => e.Bounds);
		}

		[Fact]
		public void StackPanelStacksItsChildren()
		{
			TestHost host = new TestHost(PanelType.StackPanel);
			UIButton[] b = Buttons(80, 30, 120, 20, 60, 40);
			using (Form form = TestUtil.Show(host, b))
			{
				// Each child starts below the previous one, the spacing apart, at its own size.
				UIStackPanel stack = (UIStackPanel)host.Panel;
				stack.ChildrenSpacing = new Size(4, 5);
				Application.DoEvents();
				Assert.Equal(new[] { new Rectangle(0, 0, 80, 30), new Rectangle(0, 35, 120, 20), new Rectangle(0, 60, 60, 40) }, BoundsOf(b));

				// Across: side by side; a hidden child leaves no gap.
				stack.Orientation = Orientation.Horizontal;
				b[1].Visible = false;
				Application.DoEvents();
				Assert.Equal(0, b[0].Bounds.Left);
				Assert.Equal(b[0].Bounds.Right + 4, b[2].Bounds.Left);
				Assert.Equal(b[0].Bounds.Top, b[2].Bounds.Top);
			}
		}

		[Fact]
		public void WrapPanelWrapsChildrenIntoLines()
		{
			TestHost host = new TestHost(PanelType.WrapPanel);
			UIButton[] b = Buttons(90, 30, 90, 20, 90, 30, 90, 30);
			using (Form form = TestUtil.Show(host, b))
			{
				UIWrapPanel wrap = (UIWrapPanel)host.Panel;
				wrap.ChildrenSpacing = new Size(10, 5);
				Application.DoEvents();
				// Three children fit on the first line; the fourth starts the next line below the
				// tallest child of the first.
				Assert.Equal(new Point(100, 0), b[1].Bounds.Location);
				Assert.Equal(new Point(200, 0), b[2].Bounds.Location);
				Assert.Equal(new Point(0, 35), b[3].Bounds.Location);

				// Right alignment moves each line to the right edge.
				int right = wrap.ContentSize.Width;
				wrap.ChildrenHorizontalAlignment = HAlignment.Right;
				Application.DoEvents();
				Assert.Equal(right, b[2].Bounds.Right);
				Assert.Equal(right, b[3].Bounds.Right);

				// Top to bottom: children fill columns and wrap to the next column.
				wrap.ChildrenHorizontalAlignment = HAlignment.Left;
				wrap.Orientation = Orientation.Vertical;
				form.ClientSize = new Size(320, 80);
				Application.DoEvents();
				Assert.Equal(new Point(0, 35), b[1].Bounds.Location);
				Assert.Equal(new Point(100, 0), b[2].Bounds.Location);
				Assert.Equal(new Point(100, 35), b[3].Bounds.Location);
			}
		}

		[Fact]
		public void UniformGridPutsChildrenInEqualCells()
		{
			TestHost host = new TestHost(PanelType.UniformGrid);
			UIButton[] b = Buttons(40, 20, 40, 20, 40, 20);
			using (Form form = TestUtil.Show(host, b))
			{
				// Cells are a whole fraction of the panel, filled row by row from FirstColumn.
				UIUniformGrid grid = (UIUniformGrid)host.Panel;
				grid.Columns = 3;
				grid.FirstColumn = 1;
				Application.DoEvents();
				Size cell = grid.CellSize;
				Assert.Equal(grid.ContentSize.Width / 3, cell.Width);
				Assert.Equal(new Point(cell.Width, 0), b[0].Bounds.Location);
				Assert.Equal(new Point(2 * cell.Width, 0), b[1].Bounds.Location);
				Assert.Equal(new Point(0, cell.Height), b[2].Bounds.Location);
				// A hidden child keeps its cell, so the others stay where they are.
				b[1].Visible = false;
				Application.DoEvents();
				Assert.Equal(new Point(0, cell.Height), b[2].Bounds.Location);

				// Counts below one and a negative first column are refused.
				Assert.Throws<System.ArgumentException>(() => grid.Columns = 0);
				Assert.Throws<System.ArgumentException>(() => grid.Rows = 0);
				Assert.Throws<System.ArgumentException>(() => grid.FirstColumn = -1);
				Assert.Equal(3, grid.Columns);
				Assert.Equal(cell, grid.CellSize);
			}
		}

		[Fact]
		public void GridPanelPlacesChildrenInTheirCells()
		{
			TestHost host = new TestHost(PanelType.Grid);
			UIGridPanel grid = (UIGridPanel)host.Panel;
			grid.Columns.Add(new GridLinePosition(100, GridLineValueType.Absolute));
			grid.Columns.Add(new GridLinePosition(1, GridLineValueType.Percentage));
			grid.Columns.Add(new GridLinePosition(3, GridLineValueType.Percentage));
			grid.Rows.Add(new GridLinePosition(40, GridLineValueType.Absolute));
			grid.Rows.Add(new GridLinePosition());
			UIButton[] b = Buttons(10, 10, 10, 10, 10, 10);
			foreach (UIButton button in b)
				button.Layout = new ElementLayout(0);
			using (Form form = TestUtil.Show(host))
			{
				UIGridPanel.UIGridElementCollection cells = (UIGridPanel.UIGridElementCollection)grid.Children;
				cells.Add(b[0], 0, 0);
				cells.Add(b[1], 1, 1, 2, 1);
				cells.Add(b[2], 7, 0);
				Application.DoEvents();
				// An absolute line takes its value; percentage lines share the rest by their values.
				Size size = grid.ContentSize;
				int rest = size.Width - 100;
				Assert.Equal(new Rectangle(0, 0, 100, 40), b[0].Bounds);
				// A span covers its lines; a column past the last falls into the last.
				Assert.Equal(new Rectangle(100, 40, rest / 4 + rest * 3 / 4, size.Height - 40), b[1].Bounds);
				Assert.Equal(new Rectangle(100 + rest / 4, 0, rest * 3 / 4, 40), b[2].Bounds);

				// A hidden line takes no room, and moving a child moves it to its new cell.
				grid.Columns[0].Visible = false;
				grid.SetGridPosition(b[0], 2, 1);
				Application.DoEvents();
				Assert.Equal(new Rectangle(size.Width / 4, 40, size.Width * 3 / 4, size.Height - 40), b[0].Bounds);
				Assert.Equal(new Rectangle(0, 40, size.Width / 4 + size.Width * 3 / 4, size.Height - 40), b[1].Bounds);
			}
		}

		[Fact]
		public void TabPanelShowsTheSelectedPage()
		{
			TestHost host = new TestHost();
			UITabPanel tabs = new UITabPanel { Location = new Point(10, 10), Size = new Size(300, 200) };
			UITabPage[] pages = new UITabPage[3];
			for (int i = 0; i < pages.Length; i++)
			{
				pages[i] = new UITabPage { Text = "Tab " + i };
				pages[i].Children.Add(new UILabel { Text = "Page " + i, Location = new Point(10, 10) });
				tabs.TabPages.Add(pages[i]);
			}
			using (Form form = TestUtil.Show(host, tabs))
			{
				// The first page added is selected and shown below the tab strip.
				Assert.Equal(3, tabs.Tabs.Count);
				Assert.Same(pages[0], tabs.SelectedPage);
				Assert.True(pages[0].Visible && !pages[1].Visible && !pages[2].Visible);
				Assert.True(pages[0].Bounds.Top >= tabs.Toolbar.Bounds.Bottom);

				List<string> log = new List<string>();
				tabs.SelectedIndexChanging += (s, e) => { log.Add("changing " + e.OldIndex + ">" + e.NewIndex); e.Cancel = e.NewIndex == 2; };
				tabs.SelectedIndexChanged += (s, e) => log.Add("changed " + tabs.SelectedIndex);

				// A click on the second tab shows the second page.
				Rectangle strip = tabs.Toolbar.Bounds;
				strip.Offset(tabs.Bounds.Location);
				int y = strip.Top + strip.Height / 2;
				host.Click(new Point(strip.Left + strip.Width / 2, y));
				Assert.Equal(1, tabs.SelectedIndex);
				Assert.True(pages[1].Visible && !pages[0].Visible);
				Assert.Equal(1, tabs.Toolbar.SelectedIndex);

				// Cancelling the change keeps the page and the tab.
				host.Click(new Point(strip.Right - 5, y));
				Assert.Equal(1, tabs.SelectedIndex);
				Assert.Equal(1, tabs.Toolbar.SelectedIndex);
				Assert.False(pages[2].Visible);
				Assert.Equal(new[] { "changing 0>1", "changed 1", "changing 1>2" }, log);

				using (Bitmap bmp = TestUtil.Draw(host))
				{
					Rectangle page = pages[1].Bounds;
					page.Offset(tabs.Bounds.Location);
					Color background = bmp.GetPixel(page.Right - 5, page.Bottom - 5);
					Assert.True(TestUtil.InkPixels(bmp, page, background) > 0, "page content is drawn");
				}
			}
		}

		[Fact]
		public void TabPanelKeepsTheSelectionOnAVisiblePage()
		{
			UITabPanel tabs = new UITabPanel { Location = new Point(10, 10), Size = new Size(300, 200) };
			UITabPage[] pages = new UITabPage[4];
			for (int i = 0; i < pages.Length; i++)
				tabs.TabPages.Add(pages[i] = new UITabPage { Text = "Tab " + i });
			TestHost host = new TestHost();
			using (Form form = TestUtil.Show(host, tabs))
			{
				// Indexes out of range are clamped; a page can be added only once.
				tabs.SelectedIndex = 9;
				Assert.Equal(3, tabs.SelectedIndex);
				tabs.SelectedIndex = -5;
				Assert.Equal(0, tabs.SelectedIndex);
				Assert.Throws<System.ArgumentException>(() => tabs.TabPages.Add(pages[1]));

				// A page whose tab is hidden can't be selected; hiding the selected tab selects the
				// next visible one, else the previous one, else nothing.
				pages[1].ToolbarItem.Visible = false;
				tabs.SelectedIndex = 1;
				Assert.Equal(0, tabs.SelectedIndex);
				pages[0].ToolbarItem.Visible = false;
				Assert.Equal(2, tabs.SelectedIndex);
				Assert.True(pages[2].Visible && !pages[0].Visible);
				tabs.SelectedIndex = 3;
				pages[3].ToolbarItem.Visible = false;
				Assert.Equal(2, tabs.SelectedIndex);
				pages[2].ToolbarItem.Visible = false;
				Assert.Equal(-1, tabs.SelectedIndex);
				Assert.Null(tabs.SelectedPage);
				pages[3].ToolbarItem.Visible = true;
				Assert.Same(pages[3], tabs.SelectedPage);

				// Removing the selected last page selects the one before it; removing the selected
				// page in the middle selects the page that takes its place.
				foreach (UITabPage page in pages)
					page.ToolbarItem.Visible = true;
				tabs.SelectedIndex = 0;
				tabs.SelectedIndex = 3;
				tabs.TabPages.Remove(pages[3]);
				Assert.Same(pages[2], tabs.SelectedPage);
				tabs.SelectedIndex = 1;
				tabs.TabPages.RemoveAt(1);
				Assert.Same(pages[2], tabs.SelectedPage);
				Assert.True(pages[2].Visible);
				Assert.Equal(2, tabs.Tabs.Count);

				// Inserting or removing a page before the selected one keeps that page selected; a
				// page put in the selected one's place is shown; after Clear the first page added
				// is shown.
				UITabPage added = new UITabPage { Text = "Added" };
				tabs.TabPages.Insert(0, added);
				Assert.Same(pages[2], tabs.SelectedPage);
				Assert.Equal(2, tabs.Toolbar.SelectedIndex);
				tabs.SelectedPage = pages[0];
				tabs.TabPages.Remove(added);
				Assert.Same(pages[0], tabs.SelectedPage);
				tabs.TabPages[0] = added;
				Assert.Same(added, tabs.SelectedPage);
				Assert.True(added.Visible);
				tabs.TabPages.Clear();
				tabs.TabPages.Add(pages[0]);
				Assert.True(pages[0].Visible);
				tabs.TabPages.Add(pages[2]);
				tabs.SelectedIndex = 1;
				Assert.True(pages[2].Visible && !pages[0].Visible);

				// A swipe over the page past the middle shows the page on that side.
				host.Drag(new Point(60, 120), new Point(250, 120));
				Assert.Same(pages[0], tabs.SelectedPage);
				host.Drag(new Point(250, 120), new Point(200, 120));
				Assert.Same(pages[0], tabs.SelectedPage);
				host.Drag(new Point(250, 120), new Point(60, 120));
				Assert.Same(pages[2], tabs.SelectedPage);

				// Tabs on the left: a vertical strip and the pages beside it.
				tabs.TabPagesMode = UITabPanelMode.Left;
				Application.DoEvents();
				Assert.Equal(Orientation.Vertical, tabs.Toolbar.Orientation);
				Assert.True(tabs.SelectedPage.Bounds.Left >= tabs.Toolbar.Bounds.Right);
				Assert.Equal(tabs.Toolbar.Bounds.Top, tabs.SelectedPage.Bounds.Top);
			}
		}

		[Fact]
		public void PagePanelShowsOnePageAndItsIndicator()
		{
			TestHost host = new TestHost();
			UIPagePanel pages = new UIPagePanel { Location = new Point(10, 10), Size = new Size(300, 200) };
			for (int i = 0; i < 3; i++)
			{
				UIPanel page = new UIPanel();
				page.Children.Add(new UILabel { Text = "Page " + i, Location = new Point(10, 10) });
				pages.Children.Add(page);
			}
			using (Form form = TestUtil.Show(host, pages))
			{
				List<string> log = new List<string>();
				pages.SelectedPageIndexChanged += (s, e) => log.Add(e.OldIndex + ">" + e.NewIndex);

				// Pages lie side by side, one content width apart; the indicator has a dot per page.
				int width = pages.ContentRectangle.Width;
				Assert.Equal(width, pages.Children[1].Bounds.X - pages.Children[0].Bounds.X);
				UIPageIndicator dots = Assert.IsType<UIPageIndicator>(pages.HorizontalScroller);
				Assert.Equal(3, dots.Maximum);
				Assert.Equal(0, dots.Value);

				// The next page scrolls into view and the indicator follows; there is no page
				// before the first or past the last.
				Assert.False(pages.ShowPreviousPage(0));
				Assert.True(pages.ShowNextPage(0));
				Assert.Equal(1, pages.SelectedPageIndex);
				Assert.Same(pages.Children[1], pages.SelectedPage);
				Assert.Equal(width, pages.ScrollPosition.X);
				Assert.Equal(1, dots.Value);
				Assert.False(pages.ShowPage(3, 0));

				// A scroll that comes to rest on another page selects it; every change of page
				// is reported.
				pages.ScrollPosition = new Point(2 * width, 0);
				Assert.Equal(2, pages.SelectedPageIndex);
				Assert.Equal(2, dots.Value);
				Assert.Equal(new[] { "0>1", "1>2" }, log);

				// The dot of the shown page is drawn dark, the others light.
				using (Bitmap bmp = TestUtil.Draw(host))
				{
					Rectangle r = dots.Bounds;
					r.Offset(pages.Bounds.Location);
					int step = r.Height + dots.DotsPadding.Horizontal;
					int x0 = r.X + (r.Width - 3 * step + dots.DotsPadding.Horizontal) / 2 + r.Height / 2;
					int y = r.Y + r.Height / 2;
					Assert.True(bmp.GetPixel(x0 + 2 * step, y).GetBrightness() < bmp.GetPixel(x0, y).GetBrightness() - 0.2f);
					Assert.Equal(bmp.GetPixel(x0, y), bmp.GetPixel(x0 + step, y));
				}
				Assert.Throws<System.ArgumentException>(() => pages.SelectedPageIndex = 3);
			}
		}

		[Fact]
		public void PagePanelKeepsTheShownPageWhenPagesChange()
		{
			UIPagePanel pages = new UIPagePanel { Location = new Point(10, 10), Size = new Size(300, 200) };
			UIPanel[] p = new UIPanel[4];
			for (int i = 0; i < p.Length; i++)
				p[i] = new UIPanel();
			pages.Children.Add(p[0]);
			pages.Children.Add(p[1]);
			pages.Children.Add(p[2]);
			using (Form form = TestUtil.Show(new TestHost(), pages))
			{
				// A page inserted or removed before the shown one keeps that page shown.
				pages.SelectedPageIndex = 1;
				pages.Children.Insert(0, p[3]);
				Assert.Same(p[1], pages.SelectedPage);
				pages.Children.Remove(p[0]);
				Assert.Same(p[1], pages.SelectedPage);
				Assert.Equal(pages.ContentRectangle.Width, pages.ScrollPosition.X);

				// Removing the shown last page shows the one before it.
				pages.SelectedPageIndex = 2;
				pages.Children.Remove(p[2]);
				Assert.Same(p[1], pages.SelectedPage);

				// Upright pages lie one above the other, with an upright indicator; the view
				// starts again at the first page.
				pages.Orientation = Orientation.Vertical;
				Application.DoEvents();
				int height = pages.ContentRectangle.Height;
				Assert.Equal(height, p[1].Bounds.Y - p[3].Bounds.Y);
				Assert.Equal(0, pages.SelectedPageIndex);
				Assert.Equal(Point.Empty, pages.ScrollPosition);
				Assert.True(pages.ShowNextPage(0));
				Assert.Equal(height, pages.ScrollPosition.Y);
				Assert.IsType<UIPageIndicator>(pages.VerticalScroller);
			}
		}

		[Fact]
		public void HostKeepsThePanelTypeItWasMadeWith()
		{
			TestHost host = new TestHost(PanelType.StackPanel);
			UIPanel stack = host.Panel;

			// Setting the type it already has keeps the panel; going back to a plain panel
			// replaces it.
			host.PanelType = PanelType.StackPanel;
			Assert.Same(stack, host.Panel);
			host.PanelType = PanelType.Panel;
			Assert.IsType<UIPanel>(host.Panel);
		}
	}
}
