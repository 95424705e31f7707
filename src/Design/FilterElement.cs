/*
 * Attaches design-time property filtering to an object and then to the objects its properties
 * hold. Initialize hooks disposal and registers a FilterTypeDescriptionProvider whose descriptor
 * calls FilterProperties each time it rebuilds its property list. That callback runs the pre and
 * post hooks that subclasses override, then ApplyFilterProperties. ApplyFilterProperties looks at
 * each remaining visible property, and where the property or its type has a FilterElementAttribute
 * naming a filter type, it creates or refreshes a FilterElement for the property's value. A static
 * reference-keyed cache holds one element per filtered value, and Dispose removes the provider,
 * the disposal hook and the cache entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace Renvaren.UIElements.Design
{
	public class FilterElement : IDisposable
	{
		public FilterElement()
		{
		}

		/// <summary>
		/// The finalizer passes false, so the provider is not unregistered on this path; only the
		/// event unhooking and cache removal below run.
		/// </summary>
		~FilterElement()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Dispose(true) has already done the finalizer's work, so finalization is skipped.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_provider != null)
				{
					m_provider.UnregisterInstance();
				}
			}

			// unhook
			m_provider = null;
			// Unhooks whichever Disposed event Initialize hooked: the component's own when it is
			// an IComponent, otherwise the designer host's root component.
			if (m_component != null)
			{
				if (m_component is IComponent)
				{
					((IComponent)m_component).Disposed -= new EventHandler(OnComponentDisposed);
				}
				else if (DesignerHost != null && DesignerHost.RootComponent != null)
				{
					DesignerHost.RootComponent.Disposed -= new EventHandler(OnComponentDisposed);
				}
				// remove cache
				if (m_filterElemetCache.Contains(m_component))
				{
					// The cache is keyed by the filtered value, so this drops the entry that
					// ApplyFilterProperties added when it created this element.
					m_filterElemetCache.Remove(m_component);
				}
			}
			m_component = null;
		}

		/// <summary>
		/// When the watched component is disposed, this element is torn down with it; for
		/// non-components, the root component plays that role.
		/// </summary>
		void OnComponentDisposed(object sender, EventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// Does nothing on null. DesignerHost is resolved through the service provider, so
		/// SetServiceProvider must come first for the root-component fallback to work, and
		/// ApplyFilterProperties calls them in that order.
		/// </summary>
		public virtual void Initialize(object component)
		{
			if (component != null)
			{
				m_component = component;
				if (m_component is IComponent)
				{
					((IComponent)m_component).Disposed += new EventHandler(OnComponentDisposed);
				}
				else if (DesignerHost != null && DesignerHost.RootComponent != null)
				{
					DesignerHost.RootComponent.Disposed += new EventHandler(OnComponentDisposed);
				}
				
				// RegisterInstance first removes any provider already on this instance. It returns
				// null for values it declines, and then no filtering happens.
				m_provider = FilterTypeDescriptionProvider.RegisterInstance(m_component, new FilterPropertiesHandler(FilterProperties));
			}
		}

		/// <summary>
		/// FilterTypeDescriptor calls this with a name-keyed property table each time it rebuilds
		/// its cached list. The hooks edit that table in place, and the last step extends filtering
		/// to the property values.
		/// </summary>
		void FilterProperties(IDictionary properties)
		{
			PreFilterProperties(properties);
			PostFilterProperties(properties);
			ApplyFilterProperties(m_serviceProvider, Component, properties);
		}

		protected virtual void PreFilterProperties(IDictionary properties)
		{
		}

		protected virtual void PostFilterProperties(IDictionary properties)
		{
		}

		/// <summary>
		/// Replaces the named descriptor with a copy marked not browsable and hidden from
		/// serialization, so it disappears from the property grid and from generated code; a
		/// missing name is ignored.
		/// </summary>
		protected void FilterProperty(IDictionary properties, string name)
		{
			PropertyDescriptor propDesc = properties[name] as PropertyDescriptor;
			if (propDesc != null)
			{
				properties[name] = TypeDescriptor.CreateProperty(propDesc.ComponentType, propDesc,
					new Attribute[] { new BrowsableAttribute(false), new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden) });
			}
		}

		/// <summary>
		/// Clears the descriptor's cached property list so the filter runs again on the next
		/// request.
		/// </summary>
		internal void Refresh()
		{
			if (m_provider != null)
			{
				m_provider.Refresh();
			}
		}

		internal void SetServiceProvider(IServiceProvider provider)
		{
			m_serviceProvider = provider;
		}

		protected virtual object GetService(Type serviceType)
		{
			if (m_serviceProvider != null)
			{
				return m_serviceProvider.GetService(serviceType);
			}
			return null;
		}

		public object Component
		{
			get { return m_component; }
		}

		/// <summary>
		/// Resolved lazily and cached once found. It stays null when there is no service provider
		/// or no host service, and the lookup is retried on each access until it succeeds.
		/// </summary>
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

		/// <summary>
		/// Returns without doing anything when the component or table is null, or when the
		/// attribute type cannot be resolved by name.
		/// </summary>
		internal static void ApplyFilterProperties(IServiceProvider serviceProvider, object component, IDictionary properties)
		{
			Type filterAttrType = Type.GetType("Renvaren.UIElements.Design.FilterElementAttribute");
			if (component == null || properties == null || filterAttrType == null)
			{
				return;
			}
			
			Type reflectType = TypeDescriptor.GetReflectionType(component);
			if (reflectType == null)
			{
				return;
			}
			foreach (PropertyDescriptor property in properties.Values)
			{
				// Only properties still visible in the grid or in serialization are examined, so
				// those already hidden by FilterProperty are skipped.
				if (property.IsBrowsable || property.SerializationVisibility != DesignerSerializationVisibility.Hidden)
				{
					if (property.DesignTimeOnly)
					{
						continue;
					}
					PropertyInfo propInfo = GetPropertyInfo(reflectType, property.Name);
					if (propInfo != null) // this is possible when two properties have the same names
					{
						string filterType = null;
						// first look at the property attributes
						foreach (Attribute attrib in propInfo.GetCustomAttributes(filterAttrType, true))
						{
							// The filter type name is read through the attribute's TypeName
							// property descriptor; the first non-empty value wins.
							PropertyDescriptor p = TypeDescriptor.GetProperties(attrib)["TypeName"];
							if (p != null)
							{
								filterType = (string)p.GetValue(attrib);
								if (!string.IsNullOrEmpty(filterType))
								{
									break;
								}
							}
						}
						// then look at the property type attributes
						if (string.IsNullOrEmpty(filterType))
						{
							foreach (Attribute attrib in property.PropertyType.GetCustomAttributes(filterAttrType, true))
							{
								PropertyDescriptor p = TypeDescriptor.GetProperties(attrib)["TypeName"];
								if (p != null)
								{
									filterType = (string)p.GetValue(attrib);
									if (!string.IsNullOrEmpty(filterType))
									{
										break;
									}
								}
							}
						}
						if (!string.IsNullOrEmpty(filterType))
						{
							// The name is tried as given, then looked up inside this assembly, so
							// a namespace-qualified name of a type defined here also resolves.
							Type type = Type.GetType(filterType);
							if (type == null)
							{
								type = typeof(FilterElement).Assembly.GetType(filterType);
							}
							if (type != null)
							{
								object value = property.GetValue(component);
								if (value != null)
								{
									// There is one element per value instance: an existing one is
									// only refreshed, so repeated property-list rebuilds do not
									// register the value again.
									FilterElement filterElement = m_filterElemetCache[value] as FilterElement;
									if (filterElement != null)
									{
										filterElement.Refresh();
									}
									else
									{
										// Types that are not FilterElement subclasses give null
										// and are skipped. The service provider is set before
										// Initialize because Initialize reads DesignerHost through
										// it.
										filterElement = Activator.CreateInstance(type) as FilterElement;
										if (filterElement != null)
										{
											m_filterElemetCache[value] = filterElement;
											filterElement.SetServiceProvider(serviceProvider);
											filterElement.Initialize(value);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Falls back to a name scan when GetProperty finds more than one public property with this
		/// name, for example when one hides another in a derived class.
		/// </summary>
		private static PropertyInfo GetPropertyInfo(Type type, string name)
		{
			try
			{
				return type.GetProperty(name);
			}
			catch (AmbiguousMatchException)
			{ // when the type is from stronger typed assembly (older from the one we have)
				PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
				List<PropertyInfo> propList = new List<PropertyInfo>();
				foreach (PropertyInfo info in properties)
				{
					if (info.Name.Equals(name))
					{
						propList.Add(info);
					}
				}
				return GetPropertyInfo(type, propList);
			}
		}

		/// <summary>
		/// Walks from the most derived type up the base chain and returns the first candidate
		/// declared at that level, or null when none matches. Example: if Derived : Base and both
		/// declare Text, the Derived declaration is returned.
		/// </summary>
		private static PropertyInfo GetPropertyInfo(Type componentType, List<PropertyInfo> pis)
		{
			componentType = componentType.UnderlyingSystemType;
			while (componentType != null)
			{
				foreach (PropertyInfo pi in pis)
				{
					if (pi.DeclaringType == componentType)
					{
						return pi;
					}
				}
				componentType = componentType.BaseType;
			}
			return null;
		}

		/// <summary>
		/// Compares keys by reference, since both arguments are object, so distinct values that are
		/// Equals to each other still get separate entries; hash codes still come from the object's
		/// own GetHashCode.
		/// </summary>
		private class ReferenceKeyComparer : System.Collections.IEqualityComparer
		{
			public int GetHashCode(object obj)
			{
				return obj.GetHashCode();
			}

			bool System.Collections.IEqualityComparer.Equals(object a, object b)
			{
				return a == b;
			}
		}

		private object m_component;
		private FilterTypeDescriptionProvider m_provider;
		private IServiceProvider m_serviceProvider;
		private IDesignerHost m_designerHost;

		/// <summary>
		/// Static and shared by every FilterElement; maps each filtered value to the element that
		/// filters it.
		/// </summary>
		static Hashtable m_filterElemetCache = new Hashtable(new ReferenceKeyComparer());
	}
}
