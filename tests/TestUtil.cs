using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;

namespace Renvaren.UIElements.Tests
{
	/// <summary>
	/// A host control whose mouse and key input can be sent from a test.
	/// </summary>
	internal class TestHost : UIElementPanelControl
	{
		public TestHost()
		{
		}

		public TestHost(PanelType type)
			: base(type)
		{
		}

		public void Down(Point p)
		{
			OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}

		/// <summary>
		/// Moves to p with the button held and releases it there.
		/// </summary>
		public void Up(Point p)
		{
			OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}

		/// <summary>
		/// Presses at from, moves in 5 pixel steps to to and releases there.
		/// </summary>
		public void Drag(Point from, Point to)
		{
			Down(from);
			int steps = System.Math.Max(System.Math.Abs(to.X - from.X), System.Math.Abs(to.Y - from.Y)) / 5;
			for (int i = 1; i < steps; i++)
			{
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, from.X + (to.X - from.X) * i / steps, from.Y + (to.Y - from.Y) * i / steps, 0));
				System.Threading.Thread.Sleep(10);
			}
			Up(to);
		}

		public void Click(Point p)
		{
			Down(p);
			Up(p);
		}

		public void Key(Keys key)
		{
			OnKeyDown(new KeyEventArgs(key));
			OnKeyUp(new KeyEventArgs(key));
		}
	}

	internal static class TestUtil
	{
		/// <summary>
		/// Shows a 320x240 form filled by host, which holds the elements.
		/// </summary>
		public static Form Show(UIElementPanelControl host, params UIElement[] elements)
		{
			Form form = new Form { ClientSize = new Size(320, 240) };
			host.Dock = DockStyle.Fill;
			foreach (UIElement element in elements)
				host.Children.Add(element);
			form.Controls.Add(host);
			form.Show();
			Application.DoEvents();
			return form;
		}
	}
}
