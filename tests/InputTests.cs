using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class InputTests
	{
		/// <summary>
		/// A host panel whose protected input methods the tests call as the window would.
		/// </summary>
		class Host : UIElementPanelControl
		{
			public void Down(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
			public void Move(Point p) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0)); }
			public void Up(Point p) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
			public void Click(Point p) { Down(p); Up(p); }
			public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); OnKeyUp(new KeyEventArgs(key)); }
			public void Type(string text)
			{
				foreach (char c in text)
					OnKeyPress(new KeyPressEventArgs(c));
			}
		}

		static Form Show(Host host, params UIElement[] elements)
		{
			Form form = new Form { ClientSize = new Size(300, 200) };
			host.Dock = DockStyle.Fill;
			foreach (UIElement e in elements)
				host.Children.Add(e);
			form.Controls.Add(host);
			form.Show();
			Application.DoEvents();
			return form;
		}

		static Point Center(UIElement e)
		{
			Rectangle r = e.Bounds;
			return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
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
				host.Down(Center(button));
				Assert.True(button.IsPressed);
				host.Up(Center(button));
				Assert.False(button.IsPressed);
				Assert.Equal(1, clicks);
				Assert.Same(button, host.FocusedElement);
			}
		}
	}
}
