/*
 * Arranges child elements in one line, top to bottom or left to right, with a fixed gap between
 * them. Changing the spacing or the orientation calls Rearrange, which reaches OnRearrange; that
 * opens a graphics context and passes it to MeasureContentSize. MeasureContentSize estimates each
 * visible child, places the children in sequence with SetStackPanelPosition and returns the size
 * of the stacked content. The orientation also decides which axis each child may be resized on,
 * and an orientation change reapplies that rule to every current child.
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
	[Designer(typeof(UIStackPanelDesigner))]
	public class UIStackPanel : UIPanel
	{
		#region members
		/// <summary>
		/// Gap between neighbouring children: only Height is used when stacking vertically and only
		/// Width when stacking horizontally.
		/// </summary>
		private Size m_childrenSpacing = Size.Empty;
		/// <summary>
		/// Internal so the derived wrap panel can set its own default directly, without the
		/// setter's child updates and rearrange.
		/// </summary>
		internal Orientation m_orientation = Orientation.Vertical;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="UIStackPanel"/>
		/// </summary>
		public UIStackPanel()
		{
		}

		public UIStackPanel(UIScrollView src)
			: base(src)
		{
		}



		/// <summary>
		/// Gets or Sets the child spaces in the UIStackPanel
		/// </summary>
		[Category("Layout")]
		[DefaultValue(typeof(Size), "0,0")]
		[XmlAttribute]
		public Size ChildrenSpacing
		{
			get { return this.m_childrenSpacing; }
			set
			{
				if (m_childrenSpacing != value)
				{
					this.m_childrenSpacing = value;
					Rearrange();
				}
			}
		}

		[XmlAttribute]
		public Orientation Orientation
		{
			get { return this.m_orientation; }
			set
			{
				if (m_orientation != value)
				{
					SetFlags(ElementInternalFlags.RearrangePanel);
					this.m_orientation = value;
					//update all children
					if (Children.Count > 0)
						foreach (UIElement child in Children)
						{
							// A vertical stack lets children be resized in width only, and a
							// horizontal stack in height only, so every existing child has to take
							// the new rule.
							SetDefaultChildBehavior(child);
						}
					// After the flip the content runs along the other axis, so the old scroll
					// offset no longer applies and is reset to the origin.
					SilentScrollPositionChange(Point.Empty);
					Rearrange();
				}
			}
		}
		/// <summary>
		/// Vertical is the default, so the designer serializer writes the property only when it is
		/// Horizontal.
		/// </summary>
		protected virtual bool ShouldSerializeOrientation()
		{
			return m_orientation != Orientation.Vertical;
		}
		#region Overrides region

		protected override Size OnRearrange(Size availableSize)
		{
			using (UIGraphics graphics = CreateGraphicsEx())
			{
				return MeasureContentSize(graphics.Graphics, availableSize);
			}
		}
		/// <summary>
		/// Any child move restacks all children, so a child cannot keep a position of its own; true
		/// reports the change as handled.
		/// </summary>
		internal override bool ChildPositionChanged(UIElement ctrl)
		{
			Rearrange();
			return true;
		}

		/// <summary>
		/// Two passes: the first stores each visible child's estimate and the largest width and
		/// height, and the second places the children. Example, vertical with AutoSize, spacing 5,
		/// heights 20 and 30, widest 40: the children go at top 0 and 25, top ends at 60, and the
		/// result is 40 by 55 if each child takes the rectangle it is given.
		/// </summary>
		protected internal override Size MeasureContentSize(Graphics gx, Size availableSize)
		{
			bool bAutoSize = AutoSize;
			// With no children an auto-sized panel collapses, while a fixed panel keeps its
			// current size on each axis that is not stretched and reports zero on stretched axes.
			if (this.Children.Count == 0)
			{
				if (bAutoSize)
				{
					return Size.Empty;
				}
				Size res = Size.Empty;
				if (this.HorizontalAlignment != HAlignment.Stretch)
				{
					res.Width = this.Size.Width;
				}
				if (this.VerticalAlignment != VAlignment.Stretch)
				{
					res.Height = this.Size.Height;
				}
				return res;
			}
			Size[] sizes = new Size[this.Children.Count];
			Size maxChildSize = Size.Empty;
			int i = 0;
			foreach (UIElement child in this.Children)
			{
				if (child.ElementIsVisible)
				{
					Size estimatedSize = child.EstimatedSize(availableSize);
					sizes[i] = estimatedSize;
					if (maxChildSize.Width < estimatedSize.Width)
						maxChildSize.Width = estimatedSize.Width;
					if (maxChildSize.Height < estimatedSize.Height)
						maxChildSize.Height = estimatedSize.Height;
				}
				i++;
			}
			// Every visible child estimated as zero size, or no child visible, so an auto-sized
			// panel collapses.
			if (bAutoSize && maxChildSize == Size.Empty)
			{
				return Size.Empty;
			}
			i = 0;
			if (this.Orientation == Orientation.Vertical)
			{
				//resize and move items into the position
				int top = 0;
				int spacing = this.m_childrenSpacing.Height;
				int width = bAutoSize ? maxChildSize.Width : availableSize.Width;
				foreach (UIElement child in this.Children)
				{
					// Hidden children keep a zero entry in sizes, so they are skipped here and
					// take no spacing.
					if (sizes[i].Height > 0)
					{
						child.SetStackPanelPosition(new Rectangle(0, top, width, sizes[i].Height), true);
						// The next position comes from the child's actual bounds after placement,
						// so a child that adjusts its rectangle still pushes the following ones
						// along.
						top = child.Bounds.Bottom + spacing;
					}
					i++;
				}
				// The trailing gap is removed. The width reported is the widest child even when
				// the panel is not auto-sized.
				availableSize.Height = top - spacing;
				availableSize.Width = maxChildSize.Width;
			}
			else
			{
				//resize and move items into the position
				int left = 0;
				int spacing = this.m_childrenSpacing.Width;
				int height = bAutoSize ? maxChildSize.Height : availableSize.Height;
				foreach (UIElement child in this.Children)
				{
					if (sizes[i].Width > 0)
					{
						child.SetStackPanelPosition(new Rectangle(left, 0, sizes[i].Width, height), false);
						left = child.Bounds.Right + spacing;
					}
					i++;
				}
				availableSize.Width = left - spacing;
				availableSize.Height = maxChildSize.Height;
			}
			return availableSize;
		}

		internal override void InitChildLayout(UIElement element)
		{
			// New children start centred, with zero offsets and their current size.
			element.m_layout = new ElementLayout(HAlignment.Center, VAlignment.Center, 0, 0, 0, 0, element.Width, element.Height);

		}
		internal override void SetDefaultChildBehavior(UIElement element)
		{
			if (m_orientation == Orientation.Vertical)
				element.SetLayoutBehavior(LayoutBehaviorRules.HorizontalSizeable | LayoutBehaviorRules.Moveable);
			else
				element.SetLayoutBehavior(LayoutBehaviorRules.VerticalSizeable | LayoutBehaviorRules.Moveable);
		}
		
		#endregion
	}
}
