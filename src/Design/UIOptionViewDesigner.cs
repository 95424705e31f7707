/*
 * Seeds a newly created option view with one section holding a label, a check box and a switch
 * button, creating each through the designer host and running its designer's new-component
 * initialization. Each type is resolved by name from the assembly of the property that will hold
 * it, and any missing property, list or type ends the seeding quietly. The view's sections are
 * also reported as associated components, after the base ones.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Windows.Forms.Design;

namespace Renvaren.UIElements.Design
{
	#region UIOptionView
	/// <summary>
	/// Designer for UIOptionView.
	/// </summary>
	public class UIOptionViewDesigner : UIScrollViewDesigner
	{
		public UIOptionViewDesigner() : base()
		{
		}

		/// <summary>
		/// Sets the specified component variable to the specified value.
		/// </summary>
		/// <param name="defaultValues">Name/value pairs of default property values.</param>
		public override void InitializeNewComponent(System.Collections.IDictionary defaultValues)
		{
			base.InitializeNewComponent (defaultValues);

			if (Component != null)
			{
				AddDefaultOptionItems();
			}
		}

		/// <summary>
		/// The section is added to Sections before its Items are read and filled. A failure after
		/// that point therefore leaves an empty section in place.
		/// </summary>
		protected virtual void AddDefaultOptionItems()
		{
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(Component);
			if (properties == null)
            {
				return;
            }

			PropertyDescriptor prop = properties["Sections"];
            if (prop == null)
            {
                return;
            }

            IList sections = prop.GetValue(Component) as IList;
			if (sections == null)
            {
				return;
            }
			Type sectionType = prop.PropertyType.Assembly.GetType("Renvaren.UIElements.OptionSection");
			if (sectionType == null)
            {
				return;
            }

			object section = CreateOption(sectionType);
			if (section == null)
            {
				return;
            }
			
			sections.Add(section);

			properties = TypeDescriptor.GetProperties(section);
			if (properties == null)
			{
				return;
			}

			prop = properties["Items"];
			if (prop == null)
            {
				return;
            }

			IList items = prop.GetValue(section) as IList;
			if (items == null)
            {
				return;
            }
			
			Type lableType = prop.PropertyType.Assembly.GetType("Renvaren.UIElements.OptionLabel");
			if (lableType != null)
			{
				IComponent lable = CreateOption(lableType);
				if (lable != null)
                {
					items.Add(lable);
                }
			}
			Type checkType = prop.PropertyType.Assembly.GetType("Renvaren.UIElements.OptionCheckBox");
			if (checkType != null)
			{
				IComponent check = CreateOption(checkType);
				if (check != null)
				{
					items.Add(check);
				}
			}
	
			Type btnType = prop.PropertyType.Assembly.GetType("Renvaren.UIElements.OptionSwitchButton");
			if (btnType != null)
			{
				IComponent btn = CreateOption(btnType);
				if(btn != null)
				{
					items.Add(btn);
				}
			}
		}

		#region Design-time support

		/// <summary>
		/// Gets the design-time associated components for the current element view.
		/// </summary>
		public override System.Collections.ICollection AssociatedComponents
		{
			// Sections are appended in reverse order after the base components. For example,
			// sections A, B, C are reported as C, B, A. A null Sections list falls back to the
			// base result alone.
			get
			{
				IList sections = Sections;
				if (sections != null)
				{
					System.Collections.ArrayList list = new System.Collections.ArrayList(base.AssociatedComponents);
					for (int i = 0; i < sections.Count; i++)
                    {
						list.Add(sections[sections.Count - i - 1]);
                    }
					return list.ToArray();
				}
				return base.AssociatedComponents;
			}
		}

		#endregion
		
		#region Properties

		public IList Sections
		{
			get
			{
				return ReflectionHelper.GetProperty(Component, "Sections") as IList;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The component is created through the host so that it is sited, and then its designer's
		/// InitializeNewComponent runs with null defaults. A section created this way gets any
		/// defaults its own designer adds.
		/// </summary>
		private IComponent CreateOption(Type type)
        {
			IComponent opt = DesignerHost.CreateComponent(type);
			IComponentInitializer optInit = DesignerHost.GetDesigner(opt) as IComponentInitializer;
			if(optInit != null)
			{
				optInit.InitializeNewComponent(null);
			}
			return opt;
		}
		#endregion
	}
	#endregion
}
