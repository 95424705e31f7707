/*
 * Designer for a bar whose buttons live in an Items list exposed through a property. A newly
 * created bar is filled with three buttons. Each button is created through the designer host as
 * the type named by the Items property's UIBarItemCollectionEditor. It is initialized by its own
 * designer when that designer supports it, hidden from design-time display and appended to the
 * list. AssociatedComponents reports those buttons in reverse list order.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;

namespace Renvaren.UIElements.Design
{
    public class UIBaseButtonBarDesigner : UIControlDesigner
    {
        public UIBaseButtonBarDesigner()
        {
        }

        protected override void AddDefaultData()
        {
            AddEmptyButton();
            AddEmptyButton();
            AddEmptyButton();
        }
        
        public override ICollection AssociatedComponents
        {
            get
            {
                // The order is reversed: with Items [a, b, c], i = 0 takes buttons[2], so the
                // result is [c, b, a]. If the component has no Items property, the base set is
                // returned.
                IList buttons = Items;
                if (buttons != null)
                {
                    Object[] items = new object[buttons.Count];
                    for (int i = 0; i < buttons.Count; i++)
                    {
                        items[i] = buttons[buttons.Count - i - 1];
                    }
                    return items;
                }
                return base.AssociatedComponents;
            }
        }
        
        public IList Items
        {
            get
            {
                PropertyDescriptor itemProps = TypeDescriptor.GetProperties(this.Component)["Items"];
                if (itemProps != null)
                {
                    return (IList)itemProps.GetValue(this.Component);
                }
                // Null means the component has no Items property, and callers check for it.
                return null;
            }
        }

        void AddEmptyButton()
        {
            if (this.Component != null)
            {
                PropertyDescriptorCollection allProps = TypeDescriptor.GetProperties(this.Component);
                if (allProps != null)
                {
                    PropertyDescriptor itemsProp = allProps["Items"];
                    if (itemsProp != null)
                    {
                        IList items = itemsProp.GetValue(this.Component) as IList;
                        // The editor supplies the button type; without an IList value or a
                        // UIBarItemCollectionEditor nothing is added.
                        UIBarItemCollectionEditor itemsEditor = itemsProp.GetEditor(typeof(System.Drawing.Design.UITypeEditor)) as UIBarItemCollectionEditor;
                        if (items != null && itemsEditor != null)
                        {
                            Type buttonType = itemsEditor.ItemType;
                            if (buttonType != null)
                            {
                                IComponent newButton = this.DesignerHost.CreateComponent(buttonType);
                                if (this.DesignerHost != null && newButton != null)
                                {
                                    IComponentInitializer initializer = this.DesignerHost.GetDesigner(newButton) as IComponentInitializer;
                                    if (initializer != null)
                                    {
                                        // With null defaults, the new button gets only what its
                                        // own designer sets during initialization.
                                        initializer.InitializeNewComponent(null);
                                    }
                                    // DesignTimeVisible(false) keeps the button out of the
                                    // component tray, so it appears only as part of the bar's
                                    // Items.
                                    TypeDescriptor.AddAttributes(newButton, new DesignTimeVisibleAttribute(false));
                                    items.Add(newButton);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
