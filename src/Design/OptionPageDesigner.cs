/*
 * Designer for option pages that reports the page's sections as its associated components, read by
 * reflection and listed last to first.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Collections;
namespace Renvaren.UIElements.Design
{
	public class OptionPageDesigner : OptionItemDesigner
	{
		public OptionPageDesigner()
		{
		}

		public override ICollection AssociatedComponents
		{
			get
			{
				// return Sections in the reverse order. 
				IList sects = this.Sections;
				if (sects != null)
				{
					// Example: sections A, B, C give C, B, A. When Sections is missing or not an
					// IList, the base set is returned.
					object[] comps = new object[sects.Count];
					for (int i = 0; i < sects.Count; i++)
					{
						comps[i] = sects[sects.Count - i - 1];
					}
					return comps;
				}
				return base.AssociatedComponents;
			}
		}

		public IList Sections
		{
			get
			{
				return ReflectionHelper.GetProperty(Component, "Sections") as IList;
			}
		}
	}
}
