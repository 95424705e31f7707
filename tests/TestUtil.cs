using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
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
		/// Moves to p with the button held.
		/// </summary>
		public void Move(Point p)
		{
			OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0));
		}

		/// <summary>
		/// Releases the button at p, without a move there first.
		/// </summary>
		public void Release(Point p)
		{
			OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}

		/// <summary>
		/// Moves to p with the button held and releases it there.
		/// </summary>
		public void Up(Point p)
		{
			Move(p);
			Release(p);
		}

		/// <summary>
		/// Presses at from, moves in 5 pixel steps to to and releases there.
		/// </summary>
		public void Drag(Point from, Point to)
		{
			Down(from);
			int steps = Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y)) / 5;
			for (int i = 1; i < steps; i++)
			{
				Move(new Point(from.X + (to.X - from.X) * i / steps, from.Y + (to.Y - from.Y) * i / steps));
				System.Threading.Thread.Sleep(10);
			}
			Up(to);
		}

		public void Click(Point p)
		{
			Down(p);
			Up(p);
		}

		public void KeyDown(Keys key)
		{
			OnKeyDown(new KeyEventArgs(key));
		}

		public void KeyUp(Keys key)
		{
			OnKeyUp(new KeyEventArgs(key));
		}

		public void Key(Keys key)
		{
			KeyDown(key);
			KeyUp(key);
		}

		public void Type(string text)
		{
			foreach (char c in text)
				OnKeyPress(new KeyPressEventArgs(c));
		}
	}

	/// <summary>
	/// An item of the data bound tests.
	/// </summary>
	public class Person
	{
		public string Name { get; set; }
		public int Id { get; set; }
	}

	internal static class TestUtil
	{
		/// <summary>
		/// Shows a 320x240 form filled by host, which holds the elements.
		/// </summary>
		public static Form Show(UIElementPanelControl host, params UIElement[] elements)
		{
			return Show(host, new Size(320, 240), elements);
		}

		/// <summary>
		/// Shows a form of the given client size filled by host, which holds the elements.
		/// </summary>
		public static Form Show(UIElementPanelControl host, Size clientSize, params UIElement[] elements)
		{
			Form form = new Form { ClientSize = clientSize };
			host.Dock = DockStyle.Fill;
			foreach (UIElement element in elements)
				host.Children.Add(element);
			form.Controls.Add(host);
			form.Show();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// The control as it draws itself.
		/// </summary>
		public static Bitmap Draw(Control host)
		{
			Bitmap bmp = new Bitmap(host.Width, host.Height);
			host.DrawToBitmap(bmp, new Rectangle(Point.Empty, host.Size));
			return bmp;
		}

		/// <summary>
		/// Counts the pixels inside r whose colour differs from the background colour.
		/// </summary>
		public static int InkPixels(Bitmap bmp, Rectangle r, Color background)
		{
			int count = 0;
			r.Intersect(new Rectangle(Point.Empty, bmp.Size));
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++)
					if (bmp.GetPixel(x, y).ToArgb() != background.ToArgb())
						count++;
			return count;
		}

		/// <summary>
		/// Returns the columns of r holding at least one pixel of the colour c.
		/// </summary>
		public static int[] ColumnsOf(Bitmap bmp, Rectangle r, Color c)
		{
			List<int> cols = new List<int>();
			for (int x = r.Left; x < r.Right; x++)
				for (int y = r.Top; y < r.Bottom; y++)
					if (bmp.GetPixel(x, y).ToArgb() == c.ToArgb())
					{
						cols.Add(x);
						break;
					}
			return cols.ToArray();
		}

		/// <summary>
		/// Pumps the message loop until done returns true or the time (in milliseconds) is up.
		/// </summary>
		public static void PumpUntil(Func<bool> done, int milliseconds = 2000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Pumps the message loop for the given time.
		/// </summary>
		public static void Pump(int milliseconds)
		{
			PumpUntil(() => false, milliseconds);
		}

		[DllImport("libX11.so.6")]
		static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")]
		static extern int XFlush(IntPtr display);
		[DllImport("libXtst.so.6")]
		static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
		[DllImport("libXtst.so.6")]
		static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);
		static IntPtr display;

		/// <summary>
		/// Clicks the left button at the screen point p through the X server, as a user does, and
		/// pumps the message loop.
		/// </summary>
		public static void ScreenClick(Point p)
		{
			if (display == IntPtr.Zero)
				display = XOpenDisplay(IntPtr.Zero);
			XTestFakeMotionEvent(display, -1, p.X, p.Y, 0);
			XTestFakeButtonEvent(display, 1, true, 0);
			XTestFakeButtonEvent(display, 1, false, 0);
			XFlush(display);
			Pump(300);
		}
	}
}
