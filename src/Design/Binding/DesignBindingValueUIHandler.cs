/*
 * Shows a "bound" icon with a tooltip beside property grid rows that have a data binding.
 * Registered with IPropertyValueUIService when constructed, it is called for each row. It finds
 * the row component's UIElementDesigner and adds one BindingUIItem for each DataBindingsDictionary
 * entry whose key equals the property name. The handler is shared through a reference count:
 * AddRef for each extra user and Release for each one leaving. The Release that brings the count
 * to zero removes the handler from the host's service container, unregisters the callback and
 * frees the bitmap.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Resources;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Collections.Generic;
namespace Renvaren.UIElements.Design.Binding
{
	internal class DesignBindingValueUIHandler : IDisposable
	{
		private class BindingUIItem : PropertyValueUIItem
		{
			private object m_binding;
			public BindingUIItem(DesignBindingValueUIHandler handler, object binding)
				: base(handler.BoundBitmap, handler.OnPropertyValueUIItemInvoke, GetToolTip(binding))
			{
				m_binding = binding;
			}
			/// <summary>
			/// Builds the tooltip from the site name of the binding element's DataContext, or
			/// "(List)" when there is none, followed by " - " and the DataMember. For example, a
			/// context sited as "orders" with member "Total" gives "orders - Total".
			/// </summary>
			private static string GetToolTip(object binding)
			{
				string toolTip = String.Empty;
				PropertyDescriptorCollection bindingProperties = TypeDescriptor.GetProperties(binding);
				PropertyDescriptor bindableElementDescriptor = bindingProperties["BindableElement"];
				if (bindableElementDescriptor != null)
				{
					object bindableElement = bindableElementDescriptor.GetValue(binding);
					if (bindableElement != null)
					{
						Type bindableElementType = bindableElement.GetType();
						bindableElementDescriptor = TypeDescriptor.GetProperties(bindableElement)["DataContext"];
						if (bindableElementDescriptor != null)
						{
							IComponent dataContext = bindableElementDescriptor.GetValue(bindableElement) as IComponent;
							if (dataContext != null && dataContext.Site != null)
							{
									toolTip = dataContext.Site.Name;
							}
						}
					}
				}
				if (String.IsNullOrEmpty(toolTip))
				{
					toolTip = "(List)";
				}
				bindableElementDescriptor = bindingProperties["DataMember"];
				if (bindableElementDescriptor != null)
				{
					toolTip += " - " + Convert.ToString(bindableElementDescriptor.GetValue(binding)); 
				}
				return toolTip;
			}
			public object Binding
			{
				get
				{
					return m_binding;
				}
			}
		}

		private Bitmap m_boundBitmap;
		private IPropertyValueUIService m_propertyValueUIService;
		/// <summary>
		/// Starts at 1, which counts the creator.
		/// </summary>
		private int m_refCount = 1;

		public DesignBindingValueUIHandler(IPropertyValueUIService propertyValueUIService)
		{
			m_propertyValueUIService = propertyValueUIService;
			if (m_propertyValueUIService != null)
				m_propertyValueUIService.AddPropertyValueUIHandler(OnGetUIValueItem);
		}

		public void Dispose()
		{
			// Only the bitmap is released here, and the field is cleared so a later BoundBitmap
			// access loads it again; unregistering happens in Release.
			if (m_boundBitmap != null)
				m_boundBitmap.Dispose(); m_boundBitmap = null;
		}

		public void AddRef()
		{
			m_refCount += 1;
		}

		public void Release(IDesignerHost host)
		{
			// The count never goes below zero, so a Release call made after it reaches zero runs
			// the teardown again.
			if (m_refCount > 0) m_refCount -= 1;
			if (m_refCount <= 0)
			{
				if (host != null)
				{
					IServiceContainer serviceContainer = host.GetService(typeof(IServiceContainer)) as IServiceContainer;
					if (serviceContainer != null)
					{
						// Passing true also removes the service from parent containers.
						serviceContainer.RemoveService(typeof(DesignBindingValueUIHandler), true);
					}
				}
				if (m_propertyValueUIService != null)
					m_propertyValueUIService.RemovePropertyValueUIHandler(OnGetUIValueItem);
				Dispose();
			}
		}
		public void OnGetUIValueItem(ITypeDescriptorContext context, PropertyDescriptor propDesc, ArrayList valueUIItemList)
		{
			// Returns without adding items unless the row's instance is a sited component whose
			// designer is a UIElementDesigner.
			if (context == null || context.Instance == null)
				return;
			IComponent comp = context.Instance as IComponent;
			if (comp == null || comp.Site == null)
				return;
			IDesignerHost host = comp.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host == null)
				return;
			UIElementDesigner designer = host.GetDesigner(comp) as UIElementDesigner;
			if (designer == null)
				return;

			foreach (KeyValuePair<string, object> binding in designer.DataBindingsDictionary)
			{
				// Keys are compared with string.Equals, which is ordinal and case-sensitive; an
				// empty key never matches.
				if (!string.IsNullOrEmpty(binding.Key) && binding.Key.Equals(propDesc.Name))
					valueUIItemList.Add(new BindingUIItem(this, binding.Value));
			}
		}

		/// <summary>
		/// Clicking the icon does nothing.
		/// </summary>
		private void OnPropertyValueUIItemInvoke(ITypeDescriptorContext context, PropertyDescriptor descriptor, PropertyValueUIItem invokedItem)
		{
		}

		public Bitmap BoundBitmap
		{
			get
			{
				if (m_boundBitmap == null)
				{
					// Loads the manifest resource "BoundProperty.bmp" scoped to this type's
					// namespace, then makes the bitmap's default transparent colour transparent.
					m_boundBitmap = new Bitmap(typeof(DesignBindingValueUIHandler), "BoundProperty.bmp");
					m_boundBitmap.MakeTransparent();
				}
				return m_boundBitmap;
			}
		}
	}
}
