using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Lists the scrollers of the designed container that fit the edited property: vertical
	/// scrollers for VerticalScroller, horizontal ones for HorizontalScroller.
	/// </summary>
	public class UIBaseScrollerConverter : ReferenceConverter
	{
		public UIBaseScrollerConverter()
			: base(typeof(UIBaseScroller))
		{
		}

		protected override bool IsValueAllowed(ITypeDescriptorContext context, object value)
		{
			UIBaseScroller scroller = value as UIBaseScroller;
			if (scroller == null)
				return false;
			if (context != null)
			{
				if (context.Instance == value)
					return false;
				if (context.PropertyDescriptor != null)
				{
					if (context.PropertyDescriptor.Name == "VerticalScroller")
						return scroller.Orientation == Orientation.Vertical;
					if (context.PropertyDescriptor.Name == "HorizontalScroller")
						return scroller.Orientation == Orientation.Horizontal;
				}
			}
			return true;
		}
	}
}
