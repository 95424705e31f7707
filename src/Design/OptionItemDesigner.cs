/*
 * Designer for option items. A new component gets its site name as Text, the Name property is made
 * serializable, and each property is rewrapped with a DefaultValueAttribute when a
 * Theme.DesignStyle built for the component supplies a value for that property name.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Collections;
using System;
namespace Renvaren.UIElements.Design
{
	public class OptionItemDesigner : ComponentDesigner
	{
		public OptionItemDesigner()
		{
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Only sited components are changed, and Text must be a writable, browsable string
			// property. Example: an item sited as optionItem1 starts with Text optionItem1.
			ISite site = this.Component.Site;
			if (site != null)
			{
				PropertyDescriptor textPropDesc = TypeDescriptor.GetProperties(this.Component)["Text"];
				if (textPropDesc != null && textPropDesc.PropertyType == typeof(string) && !textPropDesc.IsReadOnly && textPropDesc.IsBrowsable)
				{
					textPropDesc.SetValue(this.Component, site.Name);
				}
			}
			base.InitializeNewComponent(defaultValues);
		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			// add Name property
			base.PreFilterProperties(properties);
			// Replaces the Name entry with a copy marked visible to serialization, which requires
			// properties to already contain a Name descriptor.
			properties["Name"] = TypeDescriptor.CreateProperty(typeof(OptionItemDesigner), (PropertyDescriptor)properties["Name"],
                new Attribute[] { new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible) });

		}

		protected override void PostFilterProperties(IDictionary properties)
		{
			// Keys are copied first because entries are replaced inside the loop, which would
			// otherwise change the table being enumerated.
			object[] keys = new object[properties.Count];
			properties.Keys.CopyTo(keys, 0);
			// The style is created on the first call, using this property table, and reused on
			// later calls.
			Theme.DesignStyle ch = this.GetOptionItemStyle(this.Component, properties);
			foreach (object key in keys)
			{
				PropertyDescriptor propDesc = properties[key] as PropertyDescriptor;
				string name = Convert.ToString(key);
				if (propDesc != null)
				{
					// A null style value leaves the descriptor unchanged; any other value becomes
					// the property's default inside a Theme.StyledPropertyDescriptor wrapper.
					object value = ch[name];
					if (value != null)
					{
						Attribute a = new DefaultValueAttribute(value);
						
						properties[key] = new Theme.StyledPropertyDescriptor(propDesc, this.DesignerHost, new Attribute[] { a });
					}
				}
			}

			base.PostFilterProperties(properties);
		}

		/// <summary>
		/// Backs the Name property added in PreFilterProperties and reads and writes the
		/// component's site name directly.
		/// </summary>
		protected string Name
		{
			get
			{
				return Component.Site.Name;
			}
			set
			{
				// Writes are ignored while the designer host is loading; with no host, the write
				// always happens.
				if (this.DesignerHost == null || (this.DesignerHost != null && !this.DesignerHost.Loading))
				{
					Component.Site.Name = value;
				}
			}
		}

		protected Theme.DesignStyle GetOptionItemStyle(object component, IDictionary properties)
		{
			if (m_optionItemStyle == null)
			{
				m_optionItemStyle = new Theme.DesignStyle(this.Component.Site, component, properties);
			}
			return m_optionItemStyle;
		}

		protected IDesignerHost DesignerHost
		{
			get
			{
				if (m_designerHost == null)
				{
					m_designerHost = (IDesignerHost)GetService(typeof(IDesignerHost));
				}
				return m_designerHost;
			}			
		}

		private IDesignerHost m_designerHost;
		private Theme.DesignStyle m_optionItemStyle;
	}
}
