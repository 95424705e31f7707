/*
 * When a new roller panel is created on the design surface, this designer adds one roller item to
 * the panel's Rollers list so the panel does not start empty. The roller type comes from the
 * collection editor attached to the Rollers property. The roller is created through the designer
 * host, initialized by its own designer if it has one, and hidden from the component tray before
 * it is added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Renvaren.UIElements;


namespace Renvaren.UIElements.Design
{
	public class UIRollerPanelDesigner : UIElementDesigner
	{
		public UIRollerPanelDesigner()
		{
		}

		#region IComponentInitializer implementation
		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			base.InitializeNewComponent(defaultValues);

			AddEmptyRoller();
		}
		#endregion


		private void AddEmptyRoller()
		{
			if (Component != null)
			{
				// Only this exact type is handled, compared by full name without regard to case,
				// so a subclass of the panel returns here without adding a roller.
				if ( string.Compare(Component.GetType().FullName, "Renvaren.UIElements.UIRollerPanel", true) != 0 )
					return;

				PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(Component);
				if (descriptors != null)
				{
					PropertyDescriptor descriptor = descriptors["Rollers"];
					if (descriptor != null)
					{
						IList rollers = descriptor.GetValue(Component) as IList;
						UIRollerCollectionEditor editor = descriptor.GetEditor( typeof(System.Drawing.Design.UITypeEditor) ) as UIRollerCollectionEditor;
						// Nothing is added if Rollers is not an IList or if its editor is not a
						// UIRollerCollectionEditor.
						if (rollers != null && editor != null)
						{
							Type item = editor.ItemType;
							if (item != null && DesignerHost != null)
							{
								IComponent roller = DesignerHost.CreateComponent(item);
								if (roller != null)
								{
									IComponentInitializer initializer = DesignerHost.GetDesigner(roller) as IComponentInitializer;
									if (initializer != null)
										initializer.InitializeNewComponent(null);

									TypeDescriptor.AddAttributes( roller, new DesignTimeVisibleAttribute(false) );
									rollers.Add(roller);
								}
							}
						}
					}
				}
			}
		}
	}
}
