/*
 * Gives new bar items a starting Text and makes the property grid show defaults taken from a
 * style. When a component is first created, InitializeNewComponent copies the site name into a
 * writable, browsable string Text property. PostFilterProperties asks a DesignStyle, built once
 * per designer and then cached, for a value for each property name. Every property that has a
 * value is wrapped in a StyledPropertyDescriptor that carries that value as its
 * DefaultValueAttribute. The designer host is looked up lazily and passed to each wrapped
 * descriptor.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Reflection;
using Renvaren.UIElements.Design.Theme;

namespace Renvaren.UIElements.Design
{
	public class UIBarItemDesigner : ComponentDesigner
	{
		public UIBarItemDesigner ()
		{
		}

        public override void InitializeNewComponent(System.Collections.IDictionary defaultValues)
        {
            // Without a site there is no name to copy, so Text is left unchanged and only the base
            // initialization runs.
            ISite site = this.Component.Site;
            if (site != null)
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(this.Component)["Text"];
                if (property != null && property.PropertyType == typeof(string) && !property.IsReadOnly && property.IsBrowsable)
                {
                    property.SetValue(this.Component, site.Name);
                }
            }
            base.InitializeNewComponent(defaultValues);
        }
        
        protected override void PostFilterProperties(IDictionary properties)
        {
            // Copying the keys first lets the loop replace entries in properties without
            // enumerating the dictionary it is changing.
            object[] keys = new Object[properties.Count];
            properties.Keys.CopyTo(keys, 0);
            DesignStyle itemStyle = GetOptionItemStyle(this.Component, properties);
            foreach (object key in keys)
            {
                PropertyDescriptor prop = properties[key] as PropertyDescriptor;
                string keyName = Convert.ToString(key);
                if (prop != null)
                {
                    object val = itemStyle[keyName];
                    // Properties the style has no value for keep their original descriptor.
                    if (val != null)
                    {
                        DefaultValueAttribute def = new DefaultValueAttribute(val);
                        properties[key] = new StyledPropertyDescriptor(prop, this.DesignerHost, new Attribute[] { def });
                    }
                }
            }
            base.PostFilterProperties(properties);
        }

        IDesignerHost m_designerHost;
        DesignStyle m_itemStyle;
        
        /// <summary>
        /// The style is built from the site, component and properties of the first call and reused
        /// afterwards, so later calls ignore their arguments.
        /// </summary>
        protected DesignStyle GetOptionItemStyle(object component, IDictionary properties)
        {
            if (m_itemStyle == null)
            {
                m_itemStyle = new DesignStyle(this.Component.Site, component, properties);
            }
            return m_itemStyle;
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
	}
}
