using System;
using System.ComponentModel;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the bar of buttons at the bottom of a <see cref="UIBaseForm"/>. Buttons are
	/// grouped at the left, in the center and at the right, separated by the bottom padding.
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public class UIFormButtons : UIPanel
	{
		private UIBaseForm m_form;
		private readonly int m_buttonWidth = Constants.DPIScaleX(60);

		/// <summary>
		/// Initializes a new instance of the <see cref="UIFormButtons"/> class.
		/// </summary>
		/// <param name="form">The form whose buttons this bar holds.</param>
		public UIFormButtons(UIBaseForm form)
		{
			m_form = form;
			IsFocusable = false;
			int sep = Constants.DPIScaleX(5);
			Padding = new Thickness(sep, sep, sep, sep);
		}

		/// <summary>
		/// Gets the width of one button.
		/// </summary>
		public int ButtonWidth
		{
			get { return m_buttonWidth; }
		}

		/// <summary>
		/// Adds a form button.
		/// </summary>
		/// <param name="type">The button type reported when the button is pressed.</param>
		/// <param name="text">The button text.</param>
		/// <param name="alignment">The group of the button: left, center or right.</param>
		public void AddButton(FormButtonsType type, string text, HAlignment alignment)
		{
			FormButton button = new FormButton(type, alignment);
			button.Text = text;
			button.Name = type.ToString();
			button.Click += new UIMouseEventHandler(OnButtonClick);
			Children.Add(button);
		}

		/// <summary>
		/// Removes and disposes all buttons.
		/// </summary>
		public void RemoveButtons()
		{
			Children.DisposeAndClear();
		}

		private void OnButtonClick(object sender, UIMouseEventArgs e)
		{
			FormButton button = sender as FormButton;
			if (button != null && m_form != null)
				m_form.PressButton(button.ButtonType);
		}

		/// <summary>
		/// Places the left buttons from the left edge, the right buttons from the right edge and the
		/// center buttons side by side in the middle. Buttons narrow when the bar is too small.
		/// </summary>
		protected override Size OnRearrange(Size contentSize)
		{
			int count = Children.Count;
			if (count == 0)
				return contentSize;
			int sep = Padding.Bottom;
			int width = m_buttonWidth;
			if (width * count + sep * (count - 1) > contentSize.Width)
				width = Math.Max(0, (contentSize.Width - sep * (count - 1)) / count);

			int nLeft = 0, nCenter = 0, nRight = 0;
			foreach (UIElement child in Children)
			{
				FormButton b = child as FormButton;
				HAlignment align = b != null ? b.Alignment : HAlignment.Center;
				if (align == HAlignment.Left)
					nLeft++;
				else if (align == HAlignment.Right)
					nRight++;
				else
					nCenter++;
			}
			int left = 0;
			int right = contentSize.Width - nRight * width - Math.Max(0, nRight - 1) * sep;
			int center = (contentSize.Width - nCenter * width - Math.Max(0, nCenter - 1) * sep) / 2;
			foreach (UIElement child in Children)
			{
				FormButton b = child as FormButton;
				HAlignment align = b != null ? b.Alignment : HAlignment.Center;
				int x;
				if (align == HAlignment.Left)
				{
					x = left;
					left += width + sep;
				}
				else if (align == HAlignment.Right)
				{
					x = right;
					right += width + sep;
				}
				else
				{
					x = center;
					center += width + sep;
				}
				child.Layout = new ElementLayout(new Rectangle(x, 0, width, contentSize.Height));
				child.RecalculateBounds(new Rectangle(0, 0, contentSize.Width, contentSize.Height), false);
			}
			return contentSize;
		}

		/// <summary>
		/// A button of the bar, with the type it reports and its group.
		/// </summary>
		private class FormButton : UIButton
		{
			internal readonly FormButtonsType ButtonType;
			internal readonly HAlignment Alignment;

			public FormButton(FormButtonsType type, HAlignment alignment)
			{
				ButtonType = type;
				Alignment = alignment;
			}
		}
	}
}
