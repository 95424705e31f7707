using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Template that measures and draws the rows of a UIOptionView: icon area, title (the item's
	/// text), label (the item's Label) placed by OptionLabelType, and the item's right control.
	/// </summary>
	public class UIOptionRow : UILabel
	{
		/// <summary>
		/// Size of the icon area at the row's left, set by the view before painting; an empty size
		/// means a square as high as the row.
		/// </summary>
		internal Size m_iconAreaSize;

		private Font m_labelFont;
		private Color m_labelForeColor = Color.Empty;
		private Color m_styleLabelForeColor = Color.Empty;
		private bool m_labelForeColorSet;
		private Color m_alternateRowColor = Color.Transparent;

		// The row being drawn, valid during DrawRow only.
		private OptionLabel m_item;
		private OptionLabelType m_rowType;
		private bool m_showIcon;
		private bool m_alternate;
		private Point m_origin;

		#region Properties

		/// <summary>
		/// Gets or sets the font of the row label; null uses the row font.
		/// </summary>
		[Category("Appearance")]
		[XmlAttribute]
		[AmbientValue((string)null)]
		public Font LabelFont
		{
			get { return m_labelFont != null ? m_labelFont : Font; }
			set
			{
				if (m_labelFont != value)
				{
					m_labelFont = value;
					Invalidate();
				}
			}
		}

		internal bool ShouldSerializeLabelFont()
		{
			return m_labelFont != null;
		}

		public void ResetLabelFont()
		{
			LabelFont = null;
		}

		/// <summary>
		/// Gets or sets the color of the row label; a transparent color uses the row text color.
		/// A value set while a style is applied is the default that ResetLabelForeColor restores.
		/// </summary>
		[Category("Appearance")]
		[XmlAttribute]
		public Color LabelForeColor
		{
			get { return m_labelForeColor; }
			set
			{
				if (HasFlags(ElementInternalFlags.StyleApplying))
					m_styleLabelForeColor = value;
				else
					m_labelForeColorSet = true;
				if (m_labelForeColor != value)
				{
					m_labelForeColor = value;
					Invalidate();
				}
			}
		}

		internal bool ShouldSerializeLabelForeColor()
		{
			return m_labelForeColorSet && m_labelForeColor != m_styleLabelForeColor;
		}

		public void ResetLabelForeColor()
		{
			m_labelForeColorSet = false;
			if (m_labelForeColor != m_styleLabelForeColor)
			{
				m_labelForeColor = m_styleLabelForeColor;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the background drawn over odd rows of a section; transparent draws none.
		/// </summary>
		[Category("Appearance")]
		[XmlAttribute]
		[DefaultValue(typeof(Color), "Transparent")]
		public Color AlternateRowColor
		{
			get { return m_alternateRowColor; }
			set
			{
				if (value.IsEmpty)
					value = Color.Transparent;
				if (m_alternateRowColor != value)
				{
					m_alternateRowColor = value;
					Invalidate();
				}
			}
		}

		#endregion

		/// <summary>
		/// Sets the theme defaults of a row style: background, border, text and label colors.
		/// </summary>
		internal static void SetDefaultAppearance(UIStyle style, Color back, Color border, Color text, Color label)
		{
			// The label color is stored first, so decoding the appearance below marks it as a
			// property that ApplyStyle sets on the row.
			style.Set("LabelForeColor", label);
			UIElementAppearance p = style.UIBaseAppearance;
			p.Set(back, border, text, 1);
			style.m_padding = new Thickness(Constants.DPIScaleX(5), 0);
			UIAppearance.SetForeColor(ref p.Disabled, style.DefaultColors.DisabledText);
		}

		#region Measure

		/// <summary>
		/// Height a row needs to show the item's title and label at the given row width, never
		/// below rowSize.Height. The measured sizes are kept in the item for drawing.
		/// </summary>
		internal int MeasureAutoHeight(Graphics g, OptionLabel item, Size rowSize, OptionLabelType rowType, bool showIcon)
		{
			int width = rowSize.Width - Padding.Horizontal - 2 * BorderOffset;
			if (showIcon)
				width -= IconAreaWidth(rowSize.Height);
			width -= RightReservedWidth(item);
			int contentHeight = MeasureItem(g, item, width, rowType);
			int height = contentHeight + Padding.Vertical + 2 * BorderOffset;
			return height < rowSize.Height ? rowSize.Height : height;
		}

		private int IconAreaWidth(int rowHeight)
		{
			return m_iconAreaSize.Width > 0 ? m_iconAreaSize.Width : rowHeight;
		}

		/// <summary>
		/// Width taken at the row's right by a right control that does not stretch over the text,
		/// or by the arrow of a page item.
		/// </summary>
		private static int RightReservedWidth(OptionLabel item)
		{
			int gap = Constants.DPIScaleX(4);
			UIElement el = item.RightControl;
			if (el != null)
			{
				ElementLayout layout = el.Layout;
				if (layout.HorizontalAlignment == HAlignment.Stretch)
					return 0;
				int w = layout.Size.Width > 0 ? layout.Size.Width : el.Width;
				return w + layout.Margin.Horizontal + gap;
			}
			OptionBasePage page = item as OptionBasePage;
			if (page != null)
			{
				Bitmap arrow = page.ArrowBitmap;
				if (arrow != null)
					return arrow.Width + Constants.DPIScaleX(5) + gap;
			}
			return 0;
		}

		/// <summary>
		/// Width of the label column for the side by side row types.
		/// </summary>
		private int LabelColumnWidth(OptionLabel item, OptionLabelType rowType, int width, Graphics g)
		{
			if (rowType == OptionLabelType.LabelAndText)
			{
				OptionSection section = item.ParentCollection != null ? item.ParentCollection.m_section : null;
				if (section != null)
					return Math.Min(section.m_LabelWidth, width);
			}
			string label = item.Label;
			if (label.Length == 0)
				return 0;
			// A label beside the text takes at most half of the row.
			int w = GraphicsEx.MeasureString(g, label, LabelFont, true).Width;
			return Math.Min(w, width / 2);
		}

		/// <summary>
		/// Measures title and label for the row type in the given content width, stores the sizes
		/// in the item and returns the content height.
		/// </summary>
		private int MeasureItem(Graphics g, OptionLabel item, int width, OptionLabelType rowType)
		{
			string text = item.DisplayText;
			string label = item.Label;
			Font font = Font;
			Font labelFont = LabelFont;
			int gap = Constants.DPIScaleX(4);
			int textWidth = width;
			int labelWidth = 0;

			if (IsSideBySide(rowType) && label.Length > 0)
			{
				labelWidth = LabelColumnWidth(item, rowType, width, g);
				textWidth = width - labelWidth - gap;
			}
			else if (IsStacked(rowType))
				labelWidth = width;

			int textHeight = MeasureHeight(g, text, font, textWidth, item.WrapText);
			int labelHeight = 0;
			if (rowType != OptionLabelType.OnlyText && label.Length > 0)
				labelHeight = MeasureHeight(g, label, labelFont, labelWidth, item.WrapLabel);

			item.m_textHeight = (short)textHeight;
			item.m_labelHeight = (short)labelHeight;
			item.m_labelWidth = (short)labelWidth;

			if (IsStacked(rowType))
				return textHeight + labelHeight;
			return Math.Max(textHeight, labelHeight);
		}

		/// <summary>
		/// Height of a text wrapped at width, or of one line; an empty text still takes one line.
		/// </summary>
		private static int MeasureHeight(Graphics g, string text, Font font, int width, bool wrap)
		{
			if (string.IsNullOrEmpty(text))
				return GraphicsEx.MeasureString(g, "Q", font, true).Height;
			if (wrap && width > 0)
				return GraphicsEx.MeasureString(g, text, font, width, false).Height;
			return GraphicsEx.MeasureString(g, text, font, true).Height;
		}

		private static bool IsSideBySide(OptionLabelType rowType)
		{
			return rowType == OptionLabelType.LabelAndText || rowType == OptionLabelType.LeftTextAndRightLabel
				|| rowType == OptionLabelType.LeftLabelAndRightText;
		}

		private static bool IsStacked(OptionLabelType rowType)
		{
			return rowType == OptionLabelType.LabelUnderText || rowType == OptionLabelType.TextUnderLabel;
		}

		#endregion

		#region Draw

		/// <summary>
		/// Draws the row of an item.
		/// </summary>
		/// <param name="e">Paint data.</param>
		/// <param name="item">The item of the row.</param>
		/// <param name="rowType">Row type to draw, Default already resolved.</param>
		/// <param name="origin">Drawing position of the view content's origin; the row lies at the item's position below it.</param>
		/// <param name="size">Row size.</param>
		/// <param name="showIcon">Whether the icon area is drawn.</param>
		/// <param name="alternate">Whether the row gets AlternateRowColor.</param>
		internal void DrawRow(UIPaintEventArgs e, OptionLabel item, OptionLabelType rowType, Point origin, Size size, bool showIcon, bool alternate)
		{
			if (item == null || size.Width <= 0 || size.Height <= 0)
				return;
			m_item = item;
			// The item's own row type wins over the one of its section.
			if (item.OptionLabelType != OptionLabelType.Default)
				rowType = item.OptionLabelType;
			m_rowType = rowType == OptionLabelType.Default ? OptionLabelType.OnlyText : rowType;
			m_showIcon = showIcon;
			m_alternate = alternate;
			m_origin = origin;
			try
			{
				Point location = new Point(origin.X, origin.Y + item.m_position);
				SetFixedBounds(new Rectangle(Point.Empty, size));
				DrawElement(e, location);
			}
			finally
			{
				m_item = null;
			}
		}

		protected internal override void OnPaintBackground(UIPaintEventArgs e, Point p)
		{
			base.OnPaintBackground(e, p);
			if (m_item != null && m_alternate && m_alternateRowColor.A > 0)
			{
				using (SolidBrush brush = new SolidBrush(m_alternateRowColor))
				{
					Rectangle r = Bounds;
					int b = BorderOffset;
					r.Inflate(-b, -b);
					e.Graphics.FillRectangle(brush, r);
				}
			}
		}

		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			OptionLabel item = m_item;
			if (item == null)
			{
				base.OnPaint(e, rect);
				return;
			}
			Graphics g = e.Graphics;
			Rectangle area = rect;

			// icon
			if (m_showIcon)
			{
				int iconAreaWidth = IconAreaWidth(Bounds.Height);
				DrawIcon(g, item, new Rectangle(area.X, Bounds.Y, iconAreaWidth, Bounds.Height));
				area.X += iconAreaWidth;
				area.Width -= iconAreaWidth;
			}
			Rectangle controlArea = area;

			// texts
			Rectangle textArea = area;
			textArea.Width -= RightReservedWidth(item);
			if (item.m_textHeight == 0)
				MeasureItem(g, item, textArea.Width, m_rowType);
			Rectangle titleRect = DrawTexts(g, item, textArea);

			// right control
			Point basePos = new Point(m_origin.X + Padding.Left, m_origin.Y + Padding.Top);
			UIElement el = item.ControlToRecalculate;
			if (el != null)
			{
				Rectangle elArea = el.Layout.HorizontalAlignment == HAlignment.Stretch ? titleRect : controlArea;
				elArea.Offset(-basePos.X, -basePos.Y);
				el.SetBounds(elArea);
				item.m_flags &= ~InternalOptionItemFlags.RecalculateCtrl;
			}
			item.DrawRightControl(e, controlArea, basePos);
		}

		/// <summary>
		/// Draws the item's icon, or the view's image list image at its ImageIndex, centered in the
		/// icon area and scaled down to fit.
		/// </summary>
		private void DrawIcon(Graphics g, OptionLabel item, Rectangle iconArea)
		{
			Image img = null;
			UIOptionView view = item.ParentCollection != null ? item.ParentCollection.Owner : null;
			if (item.HasIcon)
				img = item.Icon;
			else if (item.ImageIndex >= 0 && view != null && view.ImageList != null && item.ImageIndex < view.ImageList.Images.Count)
				img = view.ImageList.Images[item.ImageIndex];
			if (img == null)
				return;

			int side = Math.Min(iconArea.Width, iconArea.Height) - Constants.DPIScaleX(5);
			if (side <= 0)
				return;
			Size sz = img.Size;
			if (sz.Width > side || sz.Height > side)
			{
				if (sz.Width >= sz.Height)
					sz = new Size(side, Math.Max(1, sz.Height * side / sz.Width));
				else
					sz = new Size(Math.Max(1, sz.Width * side / sz.Height), side);
			}
			Rectangle dst = new Rectangle(iconArea.X + (iconArea.Width - sz.Width) / 2, iconArea.Y + (iconArea.Height - sz.Height) / 2, sz.Width, sz.Height);
			if (view != null && view.m_imageAttributes != null)
				g.DrawImage(img, dst, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, view.m_imageAttributes);
			else
				g.DrawImage(img, dst, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Draws title and label in the area by the row type and returns the title's column.
		/// </summary>
		private Rectangle DrawTexts(Graphics g, OptionLabel item, Rectangle area)
		{
			DrawObjects dobj = ActualDrawObjects;
			Font font = dobj.Font;
			Brush textBrush = dobj.ForeBrush;
			SolidBrush shadow = dobj.ShadowForeBrush;
			Font labelFont = LabelFont;
			Color labelColor = m_labelForeColor;
			bool ownLabelBrush = Enabled && labelColor.A > 0;
			Brush labelBrush = ownLabelBrush ? new SolidBrush(labelColor) : textBrush;

			string text = item.DisplayText;
			string label = item.Label;
			bool editing = (item.m_flags & InternalOptionItemFlags.EditMode) != 0;
			DrawStringOptions textOptions = item.WrapText ? DrawStringOptions.WordWrap | (DrawStringOptions)GraphicsEx.DrawStringCustomOptions.EllipsisEnd : DrawStringOptions.NoWrap | (DrawStringOptions)GraphicsEx.DrawStringCustomOptions.EllipsisEnd;
			DrawStringOptions labelOptions = item.WrapLabel ? DrawStringOptions.WordWrap | (DrawStringOptions)GraphicsEx.DrawStringCustomOptions.EllipsisEnd : DrawStringOptions.NoWrap | (DrawStringOptions)GraphicsEx.DrawStringCustomOptions.EllipsisEnd;
			int gap = Constants.DPIScaleX(4);
			Rectangle titleRect = area;
			try
			{
				if (m_rowType == OptionLabelType.OnlyText || label.Length == 0)
				{
					// The label is not shown; the title takes the whole area.
				}
				else if (IsStacked(m_rowType))
				{
					int textHeight = item.m_textHeight;
					int labelHeight = item.m_labelHeight;
					// The block is centered, also when it is higher than the area.
					int top = area.Y + (area.Height - textHeight - labelHeight) / 2;
					Rectangle labelRect;
					if (m_rowType == OptionLabelType.LabelUnderText)
					{
						titleRect = new Rectangle(area.X, top, area.Width, textHeight);
						labelRect = new Rectangle(area.X, top + textHeight, area.Width, labelHeight);
					}
					else
					{
						labelRect = new Rectangle(area.X, top, area.Width, labelHeight);
						titleRect = new Rectangle(area.X, top + labelHeight, area.Width, textHeight);
					}
					// A row lower than both lines lets them run over its padding; the row clips them.
					GraphicsEx.DrawAlignedString(g, label, labelFont, labelBrush, null, labelRect, Alignment.TopLeft, labelOptions);
					if (!editing)
						GraphicsEx.DrawAlignedString(g, text, font, textBrush, shadow, titleRect, Alignment.TopLeft, textOptions);
					return titleRect;
				}
				else
				{
					int labelWidth = item.m_labelWidth;
					Rectangle labelRect;
					Alignment labelAlignment;
					if (m_rowType == OptionLabelType.LeftTextAndRightLabel)
					{
						labelRect = new Rectangle(area.Right - labelWidth, area.Y, labelWidth, area.Height);
						titleRect = new Rectangle(area.X, area.Y, area.Width - labelWidth - gap, area.Height);
						labelAlignment = Alignment.MiddleRight;
					}
					else
					{
						labelRect = new Rectangle(area.X, area.Y, labelWidth, area.Height);
						titleRect = new Rectangle(area.X + labelWidth + gap, area.Y, area.Width - labelWidth - gap, area.Height);
						labelAlignment = Alignment.MiddleLeft;
					}
					GraphicsEx.DrawAlignedString(g, label, labelFont, labelBrush, null, labelRect, labelAlignment, labelOptions);
					if (!editing)
					{
						Alignment textAlignment = m_rowType == OptionLabelType.LeftLabelAndRightText ? Alignment.MiddleRight : Alignment.MiddleLeft;
						GraphicsEx.DrawAlignedString(g, text, font, textBrush, shadow, titleRect, textAlignment, textOptions);
					}
					return titleRect;
				}
				if (!editing)
					GraphicsEx.DrawAlignedString(g, text, font, textBrush, shadow, titleRect, Alignment.MiddleLeft, textOptions);
				return titleRect;
			}
			finally
			{
				if (ownLabelBrush)
					labelBrush.Dispose();
			}
		}

		#endregion
	}
}
