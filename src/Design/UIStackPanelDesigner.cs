/*
 * A stack panel designer that adds nothing to UIPanelDesigner beyond its own type.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Renvaren.UIElements;


namespace Renvaren.UIElements.Design
{
	public class UIStackPanelDesigner : UIPanelDesigner
	{
		public UIStackPanelDesigner()
		{
		}
	}
}
