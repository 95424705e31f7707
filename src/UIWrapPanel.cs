/*
 * Extends the stack panel so that children flow in lines, rows when horizontal and columns when
 * vertical, starting a new line once the next child would exceed the content size. OnRearrange
 * uses CalcChildrenWidth or CalcChildrenHeight to find how many children fit in each line and how
 * thick that line is, then positions them with RecalculateBounds. ChildrenHorizontalAlignment and
 * ChildrenVerticalAlignment offset or stretch each line and the block of lines. Horizontal is the
 * default orientation, set on the field directly in the constructors.
 */
using System.Windows.Forms;
using System.Drawing;
using Renvaren.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using Renvaren.UIElements.Design;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	public class UIWrapPanel : UIStackPanel
	{
		#region members
		private HAlignment m_childrenHAlignment;
		private VAlignment m_childrenVAlignment;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="UIWrapPanel"/>
		/// </summary>
		public UIWrapPanel()
		{
			// Set on the field directly so construction does not run the Orientation setter's
			// child updates and rearrange.
			this.m_orientation = Orientation.Horizontal;
		}

		public UIWrapPanel(UIScrollView src)
			: base(src)
		{
			this.m_orientation = Orientation.Horizontal;
		}

		/// <summary>
		/// Sets or gets horizontal child alignment.
		/// </summary>
		[Category("Layout")]
		[DefaultValue(HAlignment.Left)]
		[XmlAttribute]
		public HAlignment ChildrenHorizontalAlignment
		{
			get { return this.m_childrenHAlignment; }
			set
			{
				if (m_childrenHAlignment != value)
				{
					this.m_childrenHAlignment = value;
					Rearrange();
				}
			}
		}

		/// <summary>
		/// Sets or gets vertical child alignment.
		/// </summary>
		[Category("Layout")]
		[DefaultValue(VAlignment.Top)]
		[XmlAttribute]
		public VAlignment ChildrenVerticalAlignment
		{
			get { return this.m_childrenVAlignment; }
			set
			{
				if (m_childrenVAlignment != value)
				{
					this.m_childrenVAlignment = value;
					Rearrange();
				}
			}
		}
		protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
		{
			// Marks the panel for rearrangement before the base scales it.
			SetFlags(ElementInternalFlags.RearrangePanel);
			base.ScaleElement(factor, specified);
		}
		/// <summary>
		/// Starting at j, adds the estimated widths of visible children, plus hPadding after each
		/// one, until the next child would pass the content width. j is left on the first child
		/// that did not fit, which starts the next row, and height is set to the tallest child in
		/// the row. Example: width 100, padding 10, three children 40 wide: the sum runs 50, then
		/// 100, and the third child would reach 140, so the row is 90 wide and j stops at the third
		/// child.
		/// </summary>
		private int CalcChildrenWidth(ref int j, ref int height, Size contentSize, int hPadding)
		{
			int sum = 0;
			int childrenCount = this.Children.Count;
			height = 0;
			while (j < childrenCount)
			{
				UIElement child = this.Children[j];
				if (child.ElementIsVisible)
				{
					Size estimatedSize = child.EstimatedSize(contentSize);
					sum += estimatedSize.Width;
					if (sum > contentSize.Width)
					{
						sum -= estimatedSize.Width;
						break;
					}
					sum += hPadding;
					if (height < estimatedSize.Height)
						height = estimatedSize.Height;
				}
				j++;
			}
			// Subtracting hPadding drops the padding added after the last child.
			if (height > 0)
				return sum - hPadding;

			// When no counted child gave a positive height, usually because the first visible
			// child is already wider than the line, that child is taken alone at its current size
			// and j still advances, so the caller's loop always makes progress.
			if (j < childrenCount)
			{
				UIElement child = this.Children[j++];
				if (child.ElementIsVisible)
				{
					height = child.Height;
					return child.Width;
				}
			}
			return 0;
		}

		/// <summary>
		/// Mirror of CalcChildrenWidth for columns: sums heights against the content height,
		/// reports the widest child through width and leaves j on the first child of the next
		/// column.
		/// </summary>
		private int CalcChildrenHeight(ref int j, ref int width, Size contentSize, int vPadding)
		{
			int sum = 0;
			int childrenCount = this.Children.Count;
			width = 0;
			while (j < childrenCount)
			{
				UIElement child = this.Children[j];
				if (child.ElementIsVisible)
				{
					Size estimatedSize = child.EstimatedSize(contentSize);
					sum += estimatedSize.Height;
					if (sum > contentSize.Height)
					{
						sum -= estimatedSize.Height;
						break;
					}
					sum += vPadding;
					if (width < estimatedSize.Width)
						width = estimatedSize.Width;
				}
				j++;
			}
			if (width > 0)
				return sum - vPadding;

			if (j < childrenCount)
			{
				UIElement child = this.Children[j++];
				if (child.ElementIsVisible)
				{
					width = child.Width;
					return child.Height;
				}
			}
			return 0;
		}
		protected override bool ShouldSerializeOrientation()
		{
			// Horizontal is value 0 of the Windows Forms enum and is this panel's default, so only
			// Vertical is written out.
			return m_orientation != 0;
		}
		protected override Size OnRearrange(Size contentSize)
		{
			int childrenCount = this.Children.Count;
			if (childrenCount == 0)
				return Size.Empty;
			int hPadding = this.ChildrenSpacing.Width;
			int vPadding = this.ChildrenSpacing.Height;
			if (this.Orientation == Orientation.Vertical)
			{
				Rectangle childRect = Rectangle.Empty;
				int vertSize = contentSize.Height;
				int wMax = 0;
				int spacing = 0;// padding between elements - when they are stretched
				//horizontal layout  calc
				if (m_childrenHAlignment == HAlignment.Left)
					contentSize.Width = 0;
				else
				{
					//count widths
					int sum = 0;
					// A first pass over every column gives the column count and the total width,
					// used to offset or spread the block. Example: 300 wide with two columns 100
					// wide and padding 10 gives a sum of 210, so Center starts at 45, Right at 90,
					// and Stretch puts 90 extra between the columns.
					int columns = 0;
					for (int i = 0; i < childrenCount; i++)
					{
						int width = 0;
						int j2 = i;
						int h = CalcChildrenHeight(ref j2, ref width, contentSize, vPadding);
						sum += width + hPadding;
						columns++;
						// Jumps to the last child in the column, so the loop's increment resumes
						// at the first child of the next column.
						i = j2 - 1;
					}
					sum -= hPadding;
					if (m_childrenHAlignment == HAlignment.Center)
						contentSize.Width = (contentSize.Width - sum) / 2;
					else if (m_childrenHAlignment == HAlignment.Right)
						contentSize.Width = -sum + contentSize.Width;
					else //stretch
					{
						columns--;
						if (columns > 0)
							spacing = (contentSize.Width - sum) / columns;
						contentSize.Width = 0;
					}
				}

				// From here on contentSize.Width holds the running X of the current column,
				// starting at the alignment offset computed above.
				for (int i = 0; i < childrenCount; i++)
				{
					int width = 0;
					//get bound cols of wrap width
					int j = i;
					int height = 0;
					int extraSpace = 0;

					height = CalcChildrenHeight(ref j, ref width, contentSize, vPadding);

					childRect.Y = 0;
					// Stretch shares the leftover height equally among the children in the column,
					// counting hidden ones; e.g. a height of 200 and a 140-pixel column of 3
					// children gives each child 20 extra. Bottom and Center move the whole column
					// instead.
					if (m_childrenVAlignment == VAlignment.Stretch)
						extraSpace = (vertSize - height) / (j - i);
					else if (m_childrenVAlignment == VAlignment.Bottom)
						childRect.Y = vertSize - height;
					else if (m_childrenVAlignment == VAlignment.Center)
						childRect.Y = (vertSize - height) / 2;
					childRect.X = contentSize.Width;
					//refresh width
					childRect.Width = width;
					for (int k = i; k < j; k++)
					{
						UIElement child = this.Children[k];
						if (child.ElementIsVisible)
						{
							childRect.Height = child.EstimatedSize(contentSize).Height + extraSpace;
							child.RecalculateBounds(childRect, false);
							// After the loop childRect.Y is the column's bottom plus one trailing
							// gap, which wMax tracks across columns.
							childRect.Y += childRect.Height + vPadding;
						}
					}
					i = j - 1;
					if (wMax < childRect.Y)
						wMax = childRect.Y;
					// Moves the cursor past this column, its padding and any stretch spacing.
					contentSize.Width += width + hPadding + spacing;
				}
				// Removes the trailing gap and spacing; the width returned includes the starting
				// alignment offset.
				contentSize.Height = wMax - vPadding;
				contentSize.Width -= hPadding + spacing;
			}
			else//orientation horizontal
			{
				Rectangle childRect = Rectangle.Empty;
				int horSize = contentSize.Width;
				int hMax = 0;
				int spacing = 0;// padding between elements - when they are stretched
				//vertical layout  calc
				if (this.ChildrenVerticalAlignment == VAlignment.Top)
					contentSize.Height = 0;
				else
				{
					//count heights
					int sum = 0;
					// Same first pass for rows: it counts the rows and their total height to
					// offset the block vertically or spread the rows apart.
					int rows = 0;
					for (int i = 0; i < childrenCount; i++)
					{
						int height = 0;
						int j2 = i;
						int w = CalcChildrenWidth(ref j2, ref height, contentSize, hPadding);
						sum += height + vPadding;
						rows++;
						i = j2 - 1;
					}
					sum -= vPadding;
					if (this.ChildrenVerticalAlignment == VAlignment.Center)
						contentSize.Height = (contentSize.Height - sum) / 2;
					else if (this.ChildrenVerticalAlignment == VAlignment.Bottom)
						contentSize.Height = -sum + contentSize.Height;
					else //stretch
					{
						rows--;
						if (rows > 0)
							spacing = (contentSize.Height - sum) / rows;
						contentSize.Height = 0;
					}
				}

				// Here contentSize.Height holds the running Y of the current row.
				for (int i = 0; i < childrenCount; i++)
				{
					int height = 0;
					//get bound cols of wrap width
					int j = i;
					int width = 0;
					int extraSpace = 0;


					width = CalcChildrenWidth(ref j, ref height, contentSize, hPadding);

					childRect.X = 0;
					// Stretch shares the leftover width equally among the children in the row;
					// Right and Center shift the whole row.
					if (m_childrenHAlignment == HAlignment.Stretch)
						extraSpace = (horSize - width) / (j - i);
					else if (m_childrenHAlignment == HAlignment.Right)
						childRect.X = horSize - width;
					else if (m_childrenHAlignment == HAlignment.Center)
						childRect.X = (horSize - width) / 2;
					childRect.Y = contentSize.Height;
					//refresh height
					childRect.Height = height;
					for (int k = i; k < j; k++)
					{
						UIElement child = this.Children[k];
						if (child.ElementIsVisible)
						{
							childRect.Width = child.EstimatedSize(contentSize).Width + extraSpace;
							child.RecalculateBounds(childRect, false);
							childRect.X += childRect.Width + hPadding;
						}
					}
					i = j - 1;
					// hMax keeps the right edge of the widest row, including one trailing gap that
					// is removed below.
					if (hMax < childRect.X)
						hMax = childRect.X;
					contentSize.Height += height + vPadding + spacing;
				}
				contentSize.Width = hMax - hPadding;
				contentSize.Height -= vPadding + spacing;
			}
			return contentSize;
		}
		#region Overrides region
		internal override void SetDefaultChildBehavior(UIElement element)
		{
			// Wrapped children may be moved and resized on both axes, unlike the single-axis rule
			// of the stack panel.
			element.SetLayoutBehavior(LayoutBehaviorRules.MoveableAndSizeable);
		}
		internal override void InitChildLayout(UIElement element)
		{
			element.m_layout = new ElementLayout(HAlignment.Center, VAlignment.Center, 0, 0, 0, 0, element.Width, element.Height);

		}

		#endregion
	}
}
