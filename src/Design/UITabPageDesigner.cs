/*
 * A tab page designer that hides Layout so a page always fills its parent. It returns null for
 * Verbs, which removes any inherited verbs.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Renvaren.UIElements;


namespace Renvaren.UIElements.Design
{
	public class UITabPageDesigner : UIPanelDesigner
	{
		public UITabPageDesigner()
		{
		}
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties (properties);

			properties.Remove ("Layout"); // fill the parent always
		}

		public override DesignerVerbCollection Verbs
		{
			get { return null; }
		}
	}
}
