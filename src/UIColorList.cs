using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the list of colors shown in a <see cref="UIColorForm"/>; its data items are <see cref="ColorObject"/>s.
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public class UIColorList : UIListView
	{
		private ColorPickerMode m_colorMode = ColorPickerMode.SimpleList;
		private Pen m_borderPen;

		/// <summary>
		/// Gets or sets how the colors are displayed.
		/// </summary>
		public ColorPickerMode ColorMode
		{
			get { return m_colorMode; }
			set
			{
				if (m_colorMode != value)
				{
					m_colorMode = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets the selected color, or <see cref="Color.Empty"/> when nothing is selected.
		/// </summary>
		[Browsable(false)]
		public Color SelectedColor
		{
			get
			{
				ColorObject col = GetDataItem(SelectedIndex) as ColorObject;
				return col != null ? col.Color : Color.Empty;
			}
		}

		/// <summary>
		/// Returns the listed color object with the given color value, or <see cref="ColorObject.Empty"/>.
		/// </summary>
		public ColorObject ColorToObject(Color value)
		{
			int index = IndexOfColor(value);
			if (index >= 0)
				return (ColorObject)GetDataItem(index);
			return ColorObject.Empty;
		}

		/// <summary>
		/// Selects the item with the given color.
		/// </summary>
		/// <param name="col">The color to select.</param>
		/// <param name="ensureVisible">true to scroll the item into view.</param>
		/// <param name="animationTimeout">The scroll animation time; 0 jumps without animation.</param>
		/// <returns>true if the color is listed.</returns>
		public bool SelectColor(Color col, bool ensureVisible, int animationTimeout)
		{
			int index = IndexOfColor(col);
			if (index < 0)
				return false;
			Select(index, ensureVisible, animationTimeout);
			return true;
		}

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			if (m_borderPen != null)
			{
				m_borderPen.Dispose();
				m_borderPen = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Paints a cell: in <see cref="ColorPickerMode.SimpleList"/> mode a color box left of the
		/// color name; in the other modes the color fills the cell, and
		/// <see cref="ColorPickerMode.UserDefined"/> writes the name on it in a contrasting color.
		/// </summary>
		protected override void OnPaintCell(UIPaintEventArgs e, int row, int col, UIControl template)
		{
			ColorObject item = GetDataItem(ToIndex(row, col)) as ColorObject;
			Rectangle cell = template.Bounds;
			if (m_borderPen == null)
				m_borderPen = new Pen(Color.FromArgb(60, 60, 60));
			if (item == null)
			{
				base.OnPaintCell(e, row, col, template);
				return;
			}
			Graphics g = e.Graphics;
			if (m_colorMode == ColorPickerMode.SimpleList)
			{
				// The name is written right of the color box.
				Thickness padding = template.Padding;
				int textLeft = BoxWidth + 2 * BoxMargin;
				if (padding.Left != textLeft)
					template.Padding = new Thickness(textLeft, padding.Top, padding.Right, padding.Bottom);
				base.OnPaintCell(e, row, col, template);
				int boxHeight = Math.Max(0, Math.Min(cell.Height - 2 * BoxMargin, BoxWidth));
				Rectangle box = new Rectangle(cell.Left + BoxMargin, cell.Top + (cell.Height - boxHeight) / 2, BoxWidth, boxHeight);
				FillColorBox(g, item.Color, box);
			}
			else
			{
				Rectangle box = cell;
				box.Inflate(-1, -1);
				if (ToIndex(row, col) == SelectedIndex)
				{
					// The selected color keeps a frame in the selection color around it.
					using (SolidBrush brush = new SolidBrush(SelectedBackColor))
						g.FillRectangle(brush, cell);
					box.Inflate(-BoxMargin / 2, -BoxMargin / 2);
				}
				FillColorBox(g, item.Color, box);
				if (m_colorMode == ColorPickerMode.UserDefined && !String.IsNullOrEmpty(item.Name))
				{
					Color textColor = item.Color.GetBrightness() < 0.5f ? Color.White : Color.Black;
					using (SolidBrush brush = new SolidBrush(textColor))
					using (StringFormat sf = new StringFormat())
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						sf.FormatFlags = StringFormatFlags.NoWrap;
						g.DrawString(item.Name, template.Font, brush, box, sf);
					}
				}
			}
		}

		private void FillColorBox(Graphics g, Color color, Rectangle box)
		{
			if (box.Width <= 0 || box.Height <= 0)
				return;
			using (SolidBrush brush = new SolidBrush(color))
				g.FillRectangle(brush, box);
			g.DrawRectangle(m_borderPen, box.X, box.Y, box.Width - 1, box.Height - 1);
		}

		private static int BoxWidth
		{
			get { return Constants.DPIScaleX(20); }
		}

		private static int BoxMargin
		{
			get { return Constants.DPIScaleX(4); }
		}

		private int IndexOfColor(Color value)
		{
			IList list = DataSource as IList;
			if (list == null)
				return -1;
			for (int i = 0; i < list.Count; i++)
			{
				ColorObject col = list[i] as ColorObject;
				if (col != null && col.Color.ToArgb() == value.ToArgb())
					return i;
			}
			return -1;
		}

		private object GetDataItem(int index)
		{
			IList list = DataSource as IList;
			return list != null && index >= 0 && index < list.Count ? list[index] : null;
		}
	}
}
