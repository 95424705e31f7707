using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using Renvaren.UIElements.Utilities;
using Renvaren.UIElements.Design.Theme;

namespace Renvaren.UIElements.Controls.Design
{
    /// <summary>
    /// This provider is resolved when LicenseManager.Validate runs for this designer type.
    /// </summary>
    [LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
    public class UIElementControlDesigner : ControlDesigner
    {
        #region Constructor

        /// <summary>Create a new UIElementControlDesigner</summary>
        public UIElementControlDesigner() : base()
        {
        }

        #endregion

        #region Initialization

        /// <summary>Initialize the designer with a component on the workspace</summary>	
        /// <param name="component">The component being designed</param>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // The licence is checked only at design time, so runtime use of the controls never
            // reaches this check.
            if(LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                License lic = null; 
                try
                {
                    lic =LicenseManager.Validate(typeof(UIElementControlDesigner), this.Component);
                }
                catch (System.ArgumentException)
                {
                    lic = null;
                }
                if(lic == null)
                {
                    throw new LicenseException(this.Component.GetType(), this.Component, this.Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");
                }
            }

            // Hides the wrapped control from the designer so that only the outer component can be
            // selected and sited.
            if (this.Component != null)
            {
                TypeDescriptor.AddAttributes(this.UIControl, new DesignTimeVisibleAttribute(false));
            }
        }
        #endregion

        #region Inheritance

        #region Filtering
        /// <summary>
        /// Pre-filters the list of properties supported by a component. 
        /// </summary>
        /// <remarks>
        /// Allows a designer to add, remove, or change the items in the collection of properties that it exposes through the TypeDescriptor
        /// </remarks>
        protected override void PreFilterProperties(IDictionary properties)
        {
            // Obtain component style. This method also fills properties into ComponentStyle,
            // which is important later.
            GetComponentStyle(this.Component, properties); 

            base.PreFilterProperties(properties);
        }


        /// <summary>
        /// Post-filters the list of properties supported by a component. 
        /// </summary>
        /// <remarks>
        /// Allows a designer to add, remove, or change the items in the collection of properties that it exposes through the TypeDescriptor 
        /// </remarks>
        protected override void PostFilterProperties(IDictionary properties)
        {
            // while we are iterating, changes to the dictionary are not allowed.
            object[] propertyNames = new object[ properties.Count ];
            properties.Keys.CopyTo(propertyNames, 0);

            DesignStyle style = GetComponentStyle(this.Component, properties);

            foreach (object key in propertyNames)
            {
                PropertyDescriptor pd = properties[key] as PropertyDescriptor;
                string propertyName = System.Convert.ToString(key);
                if (pd != null)
                {
                    object value = style[propertyName];
                    // Only properties that have a style value get a DefaultValueAttribute, so the
                    // property grid shows the theme value as the default and does not serialize a
                    // value equal to it.
                    if (value != null)
                    {
                        DefaultValueAttribute attribute = new DefaultValueAttribute(value);
                        properties[key] = new StyledPropertyDescriptor(pd, DesignerHost, new Attribute[] {attribute});
                    }
                }
            }

            base.PostFilterProperties(properties);
        }
        #endregion

        #region Component Capbilities

        /// <summary>
        /// A collection of rules that describe the component manipulation. Derived classes can override and extend these rules.
        /// </summary>
        public override System.Windows.Forms.Design.SelectionRules SelectionRules
        {
            get
            {
                System.Windows.Forms.Design.SelectionRules rules = base.SelectionRules;
                if (this.Component != null)
                {
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(this.Component)["AutoSize"];
                    // A component whose AutoSize is true cannot be resized with the mouse;
                    // components without an AutoSize property keep the base rules.
                    if (pd != null && (bool)pd.GetValue(Component))
                    {
                        rules &= ~System.Windows.Forms.Design.SelectionRules.AllSizeable;
                    }
                }
                return rules;
            }
        }
        #endregion

        #endregion

        #region Access Properties

        public System.ComponentModel.Component UIControl
        {
            get
            {
                // Read by name through reflection, so any component type exposing a UIControl
                // property works; the result is null if the value is not a Component.
                return ReflectionHelper.GetProperty(this.Component, "UIControl") as Component;
            }
        }
        #endregion

        #region Design Environment Access

        private IDesignerHost m_designerHost;

        /// <summary>Returns the <see cref="IDesignerHost"/> that this designer is related to</summary>
        /// <remarks>
        /// This method is useful to obtain references to all environment components.
        /// </remarks>
        protected IDesignerHost DesignerHost
        {
            get
            {
                if (m_designerHost == null)
                {
                    // Cached after the first successful lookup; while the service is unavailable
                    // the lookup is tried again on each access.
                    m_designerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
                }
                return m_designerHost;
            }
        }
        #endregion

        #region Styling

        private DesignStyle m_componentStyle;

        /// <summary>Gets a list of property values
        /// that are known to differ from the master theme.</summary>
        protected DesignStyle GetComponentStyle(object component, IDictionary properties)
        {
            // Built once for each designer; properties passed on later calls are ignored, so the
            // first call decides what the style contains.
            if (m_componentStyle == null)
            {
                m_componentStyle = new DesignStyle(Component.Site, component, properties);
                PreFilterStyleValues(m_componentStyle);
            }
            return m_componentStyle;
        }

        /// <summary>Prefilters style values.</summary>
        /// <remarks>
        /// <para>Derived designers can override this method to change the setup of the <see cref="DesignStyle"/></para>
        /// <para>The default implementation does nothing.</para>
        /// </remarks>
        protected virtual void PreFilterStyleValues(DesignStyle style)
        {
        }
        #endregion
    }
}
