using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;

namespace Renvaren.UIElements.Example
{
	/// <summary>
	/// Opens a window whose UIElementPanelControl holds a label, a button, a check box and a text
	/// box; the button copies the text box's text into the label.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Form form = new Form { Text = "UI Elements example", ClientSize = new Size(320, 200) };
			UIElementPanelControl host = new UIElementPanelControl { Dock = DockStyle.Fill };

			UILabel label = new UILabel { Text = "Hello from UI Elements", Location = new Point(10, 10), Size = new Size(280, 24) };
			UITextBox textBox = new UITextBox { Text = "Type here", Location = new Point(10, 44), Size = new Size(280, 28) };
			UICheckBox checkBox = new UICheckBox { Text = "Check me", Location = new Point(10, 84), Size = new Size(200, 28) };
			UIButton button = new UIButton { Text = "Copy", Location = new Point(10, 124), Size = new Size(100, 32) };
			button.Click += delegate { label.Text = textBox.Text + (checkBox.Checked ? " (checked)" : ""); };

			host.Children.Add(label);
			host.Children.Add(textBox);
			host.Children.Add(checkBox);
			host.Children.Add(button);
			form.Controls.Add(host);

			// "--snapshot file.png" draws the host control into a PNG and closes it, for a look without a screen.
			if (args.Length == 2 && args[0] == "--snapshot")
			{
				form.Shown += delegate
				{
					using (Bitmap bmp = new Bitmap(host.Width, host.Height))
					{
						host.DrawToBitmap(bmp, new Rectangle(Point.Empty, host.Size));
						bmp.Save(args[1]);
					}
					form.Close();
				};
			}
			Application.Run(form);
		}
	}
}
