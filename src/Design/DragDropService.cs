/*
 * Routes designer drag-and-drop events to the nearest panel designer that accepts drops.
 * OnDragEnter finds that designer by climbing from the element under the cursor through the
 * element designers' parents, and stores it as the one active target. OnDragOver, OnGiveFeedback,
 * OnDragDrop and OnDragComplete forward to that target while it is set. OnDragLeave and
 * OnDragComplete clear it, and OnDragDrop ends by calling OnDragComplete, so Dragging reports true
 * only between a successful enter and the next leave or drop. GetDragComponents separately
 * extracts the components carried by a toolbox-style data object.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

namespace Renvaren.UIElements.Design
{
    public class DragDropService
    {
        public DragDropService(IServiceProvider serviceProvider)
        {
            m_serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Used only to look up the IDesignerHost on each drag enter.
        /// </summary>
        private IServiceProvider m_serviceProvider;
        /// <summary>
        /// The panel designer currently receiving drag events, or null when no drag target is
        /// active; every handler below reads it.
        /// </summary>
        private UIPanelDesigner m_activeDragPanelDesigner;

        public bool Dragging
        {
            get { return (m_activeDragPanelDesigner != null); }
        }

        public virtual void OnDragEnter(IComponent element, DragEventArgs de)
        {
            // If no designer host is available, nothing below runs and any earlier target stays
            // active.
            IDesignerHost host = (IDesignerHost)m_serviceProvider.GetService(typeof(IDesignerHost));
            if (host != null)
            {
                // A new enter replaces any earlier target, so the old target gets a leave
                // notification before the search starts.
                if (m_activeDragPanelDesigner != null)
                {
                    m_activeDragPanelDesigner.OnDragLeave(EventArgs.Empty);
                }
                m_activeDragPanelDesigner = null;

                // Climb example: element A has a panel designer with EnableDragDrop false, so it
                // is skipped; A's element designer gives parent B, whose panel designer accepts
                // drops, so B receives OnDragEnter and stays active. The search ends with no
                // target when an element has no UIElementDesigner or its ParentElement is null.
                while (m_activeDragPanelDesigner == null && element != null)
                {
                    this.m_activeDragPanelDesigner = host.GetDesigner(element) as UIPanelDesigner;
                    if (m_activeDragPanelDesigner != null && m_activeDragPanelDesigner.EnableDragDrop == true)
                    {
                        m_activeDragPanelDesigner.OnDragEnter(de);
                        return;
                    }
                    else
                    {
                        m_activeDragPanelDesigner = null;
                        UIElementDesigner elementDesigner = host.GetDesigner(element) as UIElementDesigner;
						if (elementDesigner != null)
						{
							element = elementDesigner.ParentElement;
						}
						else
						{
							break;
						}
                    }
                }
            }
        }

        public virtual void OnDragOver(DragEventArgs de)
        {
            if (m_activeDragPanelDesigner != null)
            {
                m_activeDragPanelDesigner.OnDragOver(de);
            }
        }

        public virtual void OnDragLeave(EventArgs e)
        {
            if (m_activeDragPanelDesigner != null)
            {
                m_activeDragPanelDesigner.OnDragLeave(EventArgs.Empty);
            }
            this.m_activeDragPanelDesigner = null;
        }

        public virtual void OnDragDrop(DragEventArgs de)
        {
            if (m_activeDragPanelDesigner != null)
            {
                m_activeDragPanelDesigner.OnDragDrop(de);
            }
            // The drop always finishes with OnDragComplete, which notifies the target and then
            // clears it.
            OnDragComplete(de);
        }

        public virtual void OnDragComplete(DragEventArgs de)
        {
            if (m_activeDragPanelDesigner != null)
            {
                m_activeDragPanelDesigner.OnDragComplete(de);
            }
            this.m_activeDragPanelDesigner = null;
        }

        public virtual void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            if (m_activeDragPanelDesigner != null)
            {
                m_activeDragPanelDesigner.OnGiveFeedback(e);
            }
        }

        /// <summary>
        /// Returns null unless the data object offers the "CF_XMLCODE" format and exposes, through
        /// the reflected InnerData and Components properties, a non-empty object array.
        /// </summary>
        public static IComponent[] GetDragComponents(IDataObject dataObject, UIPanelDesigner designer)
        {
            IComponent[] components = null;
            if (dataObject != null && dataObject.GetDataPresent("CF_XMLCODE"))
            {
				PropertyInfo innerDataPropInfo = dataObject.GetType().GetProperty("InnerData");
				if (innerDataPropInfo != null)
				{
					object innerData = innerDataPropInfo.GetValue(dataObject, null);
					if (innerData != null)
					{
						PropertyInfo componentsPropInfo = innerData.GetType().GetProperty("Components");
						if (componentsPropInfo != null)
						{
							object[] latentComponents = componentsPropInfo.GetValue(innerData, null) as object[];
							if (latentComponents != null)
							{
								// An empty array starts out invalid. Otherwise a single item that
								// is not an IComponent, or that designer.CanDropComponent rejects,
								// makes the whole result null; for example, three items with the
								// second rejected return null rather than the other two.
								bool isValid = (latentComponents.Length != 0);
								foreach (object component in latentComponents)
								{
									if (!(component is IComponent) || !designer.CanDropComponent((IComponent)component))
									{
										isValid = false;
										break;
									}
								}
								if (isValid)
								{
									components = new IComponent[latentComponents.Length];
									// Copies the items into a typed IComponent array, so callers
									// get components rather than the raw object array.
									Array.Copy(latentComponents, components, latentComponents.Length);
								}
							}
						}
					}
				}
            }
            return components;
        }
    }
}
