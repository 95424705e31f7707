/*
 * Designer for option sections that reports the section's items as its associated components, read
 * through a reflected Items property and returned last to first.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Collections;
namespace Renvaren.UIElements.Design
{
	public class OptionSectionDesigner : OptionItemDesigner
	{
		public OptionSectionDesigner()
		{

		}

		public override ICollection AssociatedComponents
		{
			get
			{
				// return Items in the reverse order. 
				IList items = this.Items;
				// When Items is missing or not an IList, the base associated components are
				// returned; an empty list gives an empty array.
				if (items != null)
				{
					object[] comps = new object[items.Count];
					for (int i = 0; i < items.Count; i++)
					{
						comps[i] = items[items.Count - i - 1];
					}
					return comps;
				}
				return base.AssociatedComponents;
			}
		}

		public IList Items
		{
			get 
			{ 
				return ReflectionHelper.GetProperty(Component, "Items") as IList;
			}
		}
	}
}
