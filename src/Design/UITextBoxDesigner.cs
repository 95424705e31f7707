/*
 * This designer handles a text box, which is a scroll view with a Buttons list of components
 * created at design time. A new text box gets a delete button right away, and two verbs add either
 * a plain button or a preconfigured delete button. Both verbs go through AddNewButton, which
 * creates the button with the designer host and raises change notifications around the list
 * insertion. For template elements other than the scrollers, Size and HorizontalAlignment stay
 * serialized while other placement properties are hidden. The buttons are reported as associated
 * components along with the scrollers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Renvaren.UIElements;


namespace Renvaren.UIElements.Design
{
	public class UITextBoxDesigner : UIScrollViewDesigner
	{
		DesignerVerbCollection			m_verbs = null;


		public UITextBoxDesigner()
		{

		}


		#region IComponentInitializer implementation
		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			base.InitializeNewComponent(defaultValues);

			OnAddDeleteButton(this, EventArgs.Empty);
		
		}
		#endregion


		#region Overriden methods
		protected override bool PreFilterTemplateProperties(UIElementDesigner elementDesigner, IDictionary properties)
		{
			if (base.PreFilterTemplateProperties (elementDesigner, properties))
				return true;
			
			// Each of these properties is rebuilt with the same attributes, except that any
			// DesignerSerializationVisibility attribute is forced to Visible.
			foreach (string property in new string[]{"Size", "HorizontalAlignment"})
			{

				PropertyDescriptor p = properties[property] as PropertyDescriptor;
				if (p != null)
				{
					List<Attribute> attributes = new List<Attribute>();
					for (int i = 0; i < p.Attributes.Count; i++)
					{
						Attribute a = p.Attributes[i];
						if (a is DesignerSerializationVisibilityAttribute)
							a = new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible);
						attributes.Add(a);
					}
					properties[property] = TypeDescriptor.CreateProperty(p.ComponentType, p, attributes.ToArray());
				}
			}
			properties.Remove("AutoSize");
			properties.Remove("Location");
			properties.Remove("Margin");
			properties.Remove("Layout");
			properties.Remove("VerticalAlignment");
			
			// True is returned even when the element had none of these properties.
			return true;

		}


		public override ICollection AssociatedComponents
		{
			get
			{
				IList buttons = Buttons;
				if (buttons != null)
				{
					// Buttons are appended after the scrollers in reverse order. With buttons A, B
					// and C, the list ends C, B, A.
					ArrayList list = new ArrayList(base.AssociatedComponents);
					for (int i = 0; i < buttons.Count; i++)
                        list.Add(buttons[buttons.Count - i - 1]);
					return  list.ToArray();
				}
				else
					return base.AssociatedComponents;
			}
		}
		#endregion


		#region Properties

		public IList Buttons
		{
			get
			{
				PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)["Buttons"];
				// A component without Buttons yields null, which AddNewButton treats as nothing to
				// add to.
				if (descriptor != null)
					return (IList)descriptor.GetValue(Component);
				else
					return null;
			}
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				if (m_verbs == null)
					m_verbs = new DesignerVerbCollection(new DesignerVerb[]{ new DesignerVerb("Add Empty Button", new EventHandler(OnAddEmptyButton)),
                                                                             new DesignerVerb("Add Delete Button", new EventHandler(OnAddDeleteButton)) });

				return m_verbs;
			}
		}
		#endregion


		#region Public methods
		protected virtual void OnAddEmptyButton(object sender, EventArgs e)
		{
			IComponent button = AddNewButton();
		}
		protected virtual void OnAddDeleteButton(object sender, EventArgs e)
		{
			IComponent button = AddNewButton();

			PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(button);
			// Each property is set only if the button type has it. Enum values are parsed by name
			// against the descriptor's own property type.
			if( descriptors["Action"] != null)
				descriptors["Action"].SetValue(button, Enum.Parse(descriptors["Action"].PropertyType, "Clear"));

			if( descriptors["BackColor"] != null)
				descriptors["BackColor"].SetValue(button, Color.Transparent);
			
			if( descriptors["BorderThickness"] != null)
				descriptors["BorderThickness"].SetValue(button, (int) 0);

			if( descriptors["PressedBackground"] != null)
			{
				// PressedBackground is changed in place: BackColor is set on the object it
				// returns, and the object is not assigned back to the button.
				object value = descriptors["PressedBackground"].GetValue(button);
				PropertyDescriptorCollection subDescriptors = TypeDescriptor.GetProperties(value);
				if( subDescriptors["BackColor"] != null)
					subDescriptors["BackColor"].SetValue(value, Color.Transparent);
			}
			
			if( descriptors["HorizontalAlignment"] != null)
				descriptors["HorizontalAlignment"].SetValue(button, Enum.Parse(descriptors["HorizontalAlignment"].PropertyType, "Right"));
			
			if( descriptors["Size"] != null)
				descriptors["Size"].SetValue(button, new Size(18, 18));
			
			if( descriptors["StateIcon"] != null)
				descriptors["StateIcon"].SetValue(button, Enum.Parse(descriptors["StateIcon"].PropertyType, "Delete"));
			
			if( descriptors["Text"] != null)
				descriptors["Text"].SetValue(button, string.Empty);

			if( descriptors["VisibleMode"] != null)
				descriptors["VisibleMode"].SetValue(button, Enum.Parse(descriptors["VisibleMode"].PropertyType, "WhileEditing"));	

		}

		protected IComponent AddNewButton()
		{
			IList buttons = Buttons;
			if (buttons == null)
				return null;
		
			// The button type is taken from the list's item type, so it follows whatever element
			// type the Buttons collection holds.
			Type item = ListBindingHelper.GetListItemType(buttons);
			if (item != null && DesignerHost != null)
			{
				IComponent button = DesignerHost.CreateComponent(item);
				if (button != null)
				{
					IComponentInitializer initializer = DesignerHost.GetDesigner(button) as IComponentInitializer;
					if (initializer != null)
						initializer.InitializeNewComponent(null);
					// Design-time visibility is turned off so the button does not show as a
					// separate component in the tray.
					TypeDescriptor.AddAttributes ( button, new DesignTimeVisibleAttribute(false) );

					// notify about the change, without it, undo/redo fails
					PropertyDescriptor desc = TypeDescriptor.GetProperties(Component)["Buttons"];
					ComponentChangeService.OnComponentChanging(Component, desc);
					buttons.Add(button);
					// The same list is passed as both the old and the new value because it was
					// changed in place.
					ComponentChangeService.OnComponentChanged(Component, desc, buttons, buttons);

					return button;
				}
			}

			return null;
		}
		#endregion
	}
}
