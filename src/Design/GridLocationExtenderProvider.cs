/*
 * Adds a design-time GridLocation property to components whose parent element is designed by a
 * UIGridPanelDesigner. The provider reads and writes the component's own GridLocation property by
 * reflection, public or not, and asks the grid designer to invalidate after each write. One
 * instance per designer host is kept in the host's service container and counted by AddRef and
 * Release, which remove it from the extender service when the count reaches zero.
 */
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Drawing.Design;
using Renvaren.UIElements;
using Renvaren.UIElements.Design;
namespace Renvaren.UIElements.Design
{
    #region GridLocationExtenderProvider
    [
        ProvideProperty("GridLocation", typeof(IComponent))
    ]
    internal class GridLocationExtenderProvider : IExtenderProvider
    {
        /// <summary>
        /// Starts at 1 because the AddRef call that creates the instance counts as the first
        /// reference.
        /// </summary>
        int m_refCount = 1;

        /// <summary>
        /// Returns true only for sited components with a UIElementDesigner whose parent element has
        /// a UIGridPanelDesigner; every other component gets no GridLocation entry.
        /// </summary>
        public bool CanExtend(object o)
        {
            IComponent component = o as IComponent;
            if (component != null && component.Site != null)
            {
                IDesignerHost host = component.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host != null)
                {
					UIElementDesigner designer = host.GetDesigner(component) as UIElementDesigner;
                    if (designer != null && designer.ParentElement != null)
                    {
                        UIGridPanelDesigner pd = host.GetDesigner((IComponent)designer.ParentElement) as UIGridPanelDesigner;
                        if (pd != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// These attributes on the getter set the category and converter that the property grid
        /// uses for the extended property.
        /// </summary>
        [Category("Layout Grid")]
        [TypeConverter(typeof(GridLocationConverter))]
        public object GetGridLocation(IComponent c)
        {
            if (c != null)
            {
                // Returns null when the component's type has no GridLocation property.
                PropertyInfo pi = c.GetType().GetProperty("GridLocation", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pi != null)
                {
                    return pi.GetValue(c, null);
                }
            }
            return null;
        }

        public void SetGridLocation(IComponent c, object gridLocation)
        {
            if (c != null)
            {
                PropertyInfo pi = c.GetType().GetProperty("GridLocation", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pi != null)
                {
                    // The value is passed on unchanged; if its type does not match the property,
                    // SetValue throws.
                    pi.SetValue(c, gridLocation, null);
                }
                if (c.Site != null)
                {
                    IDesignerHost host = c.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (host != null)
                    {
                        UIElementDesigner designer = host.GetDesigner(c) as UIElementDesigner;
                        if (designer != null && designer.ParentElement != null)
                        {
                            UIGridPanelDesigner pd = host.GetDesigner((IComponent)designer.ParentElement) as UIGridPanelDesigner;
                            if (pd != null)
                            {
                                // Invalidating the parent grid's designer redraws it so the
                                // component shows in its new cell.
                                pd.Invalidate();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs the host's extender provider service; without it, nothing is registered or
        /// counted.
        /// </summary>
        public static void AddRef(IDesignerHost host)
        {
            if (host == null)
            {
                return;
            }
            IExtenderProviderService eps = host.GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
            if (eps != null)
            {
                GridLocationExtenderProvider ep = host.GetService(typeof(GridLocationExtenderProvider)) as GridLocationExtenderProvider;
                if (ep == null)
                {
                    ep = new GridLocationExtenderProvider();
                    // Stored in the host's service container and promoted to its parent, so later
                    // AddRef and Release calls find this same instance.
                    host.AddService(typeof(GridLocationExtenderProvider), ep, true);
                    eps.AddExtenderProvider(ep);
                }
                else
                {
                    ++ep.m_refCount;
                }
            }
        }

        /// <summary>
        /// Example: two AddRef calls leave the count at 2; the first Release makes it 1 and keeps
        /// the provider, and the second makes it 0 and removes it. A further Release finds no
        /// instance and returns.
        /// </summary>
        public static void Release(IDesignerHost host)
        {
            if (host == null)
            {
                return;
            }
            GridLocationExtenderProvider ep = host.GetService(typeof(GridLocationExtenderProvider)) as GridLocationExtenderProvider;
            if (ep != null)
            {
                // The count never drops below zero.
                if(ep.m_refCount > 0)
                {
                    --ep.m_refCount;
                }
                IExtenderProviderService eps = host.GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
                // Without the extender service, the count still drops but the provider stays
                // registered.
                if (eps != null && ep.m_refCount == 0)
                {
                    eps.RemoveExtenderProvider(ep);
                    host.RemoveService(typeof(GridLocationExtenderProvider), true);
                }
            }
        }
    }
    #endregion
}
