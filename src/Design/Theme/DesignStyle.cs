#if DESIGN
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;

namespace Renvaren.UIElements.Design.Theme
{
	public class DesignStyle : IDictionary<string, object>, ITypeDescriptorContext
	{
		IComponentChangeService m_componentChangeService;
		ISite m_site;
		object m_instance;
		PropertyDescriptor m_propertyDescritpor;
		object m_propertyValue;
		
		Dictionary<string, object> m_styleValues = new Dictionary<string, object>();

		public DesignStyle(ISite site, object component)
		{
			if (component == null || site == null || site.Container == null) return;

			m_site = site;
			m_instance = component;

			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(component);
			System.Collections.Hashtable hashProperties = new System.Collections.Hashtable(properties.Count);
			foreach (PropertyDescriptor pd in properties) hashProperties.Add(pd.Name, pd);

			InitStyle(component, hashProperties);
		}

		public DesignStyle(ISite site, object component, System.Collections.IDictionary properties)
		{
			if (component == null || site == null || site.Container == null) return;
			
			m_site = site;
			m_instance = component;
			
			InitStyle(component, properties);
		}

		void InitStyle(object component, System.Collections.IDictionary properties)
		{
			foreach (PropertyDescriptor pd in properties.Values)
			{
				if (pd.Attributes[typeof(NoStylePropertyAttribute)] != null || pd is StyledPropertyDescriptor || object.Equals(pd.Attributes[typeof(DesignOnlyAttribute)], DesignOnlyAttribute.Yes))
					continue;
				if (pd.SerializationVisibility == DesignerSerializationVisibility.Hidden && !pd.IsBrowsable)
					continue;
				if (pd.Converter is ElementLayoutConverter)
					continue;
				m_propertyDescritpor = pd;

				if ((!pd.PropertyType.IsClass || pd.SerializationVisibility != DesignerSerializationVisibility.Content) && !pd.ShouldSerializeValue(component)) 
					continue;
				m_propertyValue = pd.GetValue(component);
				if (pd.PropertyType.IsClass)
				{
					if (m_propertyValue is System.Collections.IEnumerable || m_propertyValue == null)
						continue; //ignore collections and null properties
					
					if (pd.PropertyType.IsSerializable) //do not decompose strings, etc.
					{
						this[pd.Name] = ThemeHelper.CloneStyleValue(m_propertyValue);
					}
					else
					{
						if(pd.Converter != null && pd.Converter.GetCreateInstanceSupported())
						{
							try
							{
								PropertyDescriptorCollection pdc = pd.Converter.GetProperties(this, m_propertyValue);
								System.Collections.Hashtable paramsHash = new System.Collections.Hashtable(pdc.Count);
								for (int i = 0; i < pdc.Count;i++ )
								{
									if (pd.Name != null && pd.Name.Equals(pdc[i].Name))
										paramsHash[pdc[i].Name] = m_propertyValue;
									else
										paramsHash[pdc[i].Name] = pdc[i].GetValue(m_propertyValue);
								}
								this[pd.Name] = pd.Converter.CreateInstance(this, paramsHash);
								continue;
							}
							catch
							{
								this[pd.Name] = ThemeHelper.CloneStyleValue(m_propertyValue);
								continue;
							}
							
						}

						//recursive
						this[pd.Name] = new DesignStyle(m_site, m_propertyValue);
					}
				}
				else if (pd.PropertyType.IsValueType || pd.PropertyType.IsPrimitive || pd.PropertyType.IsEnum)
				{
					this[pd.Name] = m_propertyValue; 
				}
			}

			m_site = null;
			m_instance = null;
			m_propertyDescritpor = null;
			m_propertyValue = null;
			m_componentChangeService = null;
		}

		#region IDictionary<string,object> Members

		public object this[string key]
		{
			get
			{
				object value = null;
				return m_styleValues.TryGetValue(key, out value)?value:null;
			}
			set
			{
				m_styleValues[key] = value;
			}
		}

		void IDictionary<string, object>.Add(string key, object value)
		{
			m_styleValues.Add(key, value);
		}

		bool IDictionary<string, object>.ContainsKey(string key)
		{
			return m_styleValues.ContainsKey(key);
		}

		ICollection<string> IDictionary<string, object>.Keys
		{
			get { return m_styleValues.Keys; }
		}

		bool IDictionary<string, object>.Remove(string key)
		{
			return m_styleValues.Remove(key);
		}

		bool IDictionary<string, object>.TryGetValue(string key, out object value)
		{
			return m_styleValues.TryGetValue(key, out value);
		}

		ICollection<object> IDictionary<string, object>.Values
		{
			get { return m_styleValues.Values; }
		}

		#endregion

		#region ICollection<KeyValuePair<string,object>> Members

		void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
		{
			((ICollection<KeyValuePair<string, object>>)m_styleValues).Add(item);
		}

		void ICollection<KeyValuePair<string, object>>.Clear()
		{
			m_styleValues.Clear();
		}

		bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
		{
			return ((ICollection<KeyValuePair<string, object>>)m_styleValues).Contains(item);
		}

		void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<string, object>>)m_styleValues).CopyTo(array, arrayIndex);
		}

		int ICollection<KeyValuePair<string, object>>.Count
		{
			get { return m_styleValues.Count; }
		}

		bool ICollection<KeyValuePair<string, object>>.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
		{
			return ((ICollection<KeyValuePair<string, object>>)m_styleValues).Remove(item);
		}

		#endregion

		#region IEnumerable<KeyValuePair<string,object>> Members

		IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
		{
			return m_styleValues.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_styleValues.GetEnumerator();
		}

		#endregion

		#region ITypeDescriptorContext Members

		IComponentChangeService ComponentChangeService
		{
			get
			{
				if(m_componentChangeService == null)
					m_componentChangeService = m_site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
				return m_componentChangeService;
			}
		}

		IContainer ITypeDescriptorContext.Container
		{
			get { return m_site.Container; }
		}

		object ITypeDescriptorContext.Instance
		{
			get { return m_instance; }
		}

		void ITypeDescriptorContext.OnComponentChanged()
		{
			if (ComponentChangeService!= null) 
				ComponentChangeService.OnComponentChanged(m_propertyValue, m_propertyDescritpor, null, null);
		}

		bool ITypeDescriptorContext.OnComponentChanging()
		{
			if (ComponentChangeService!= null)
			{
				try
				{
					ComponentChangeService.OnComponentChanging(m_propertyValue, m_propertyDescritpor);
				}
				catch(CheckoutException ce)
				{
					if (ce == CheckoutException.Canceled) return false;
					throw ce;
				}
			}
			return true;
		}

		PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor
		{
			get { return m_propertyDescritpor; }
		}

		#endregion

		#region IServiceProvider Members

		object IServiceProvider.GetService(Type serviceType)
		{
			return m_site.GetService(serviceType);
		}

		#endregion

	}

	[AttributeUsage(AttributeTargets.Property)]
	public class NoStylePropertyAttribute: System.Attribute
	{}

	public class StyledPropertyDescriptor: PropertyDescriptor
	{
		private System.IServiceProvider m_serviceProvider;
		private PropertyDescriptor m_basePropertyDescriptor;
		private Attribute[] m_attributes;
		private AttributeCollection m_attributesCollection;
		
		public StyledPropertyDescriptor(PropertyDescriptor pd, IServiceProvider serviceProvider, params Attribute[] attributes): base(pd)
		{
			m_serviceProvider = serviceProvider;
			m_basePropertyDescriptor = pd;
			m_attributes = attributes;
			m_attributesCollection = null;
		}

		#region PropertyDescriptor members

		public override bool CanResetValue(object component)
		{
			if(!ShouldSerializeStyleValue(component)) 
				return false;
		
			if(!IsReadOnly)
			{
				DefaultValueAttribute defaultValueAttr = Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
				if (defaultValueAttr != null)
				{
					object defaultValue = defaultValueAttr.Value;
					object val = GetValue(component);
					if (val != null && defaultValue != null && defaultValue.Equals(val)) 
						return false; //value is same as default value - do not reset...
					else 
						return true;
				}
			}
			if (this.ResetMethodValue != null) return true;
			return m_basePropertyDescriptor.CanResetValue(component);
		}


		public override object GetEditor(Type editorBaseType)
		{
			return m_basePropertyDescriptor.GetEditor(editorBaseType);
		}

		public override object GetValue(object component)
		{
			object value = m_basePropertyDescriptor.GetValue(component);
			// register underlying property value with custom type descriptor and design style used by this component
			if(this.DefaultStyle != null)
				StyledTypeDescriptionProvider.RegisterInstance(value, m_serviceProvider, this.DefaultStyle);
			return value;
		}

		public override void ResetValue(object component)
		{
			DefaultValueAttribute defaultValueAttr = Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
			if (defaultValueAttr != null && this.DefaultStyle == null)   // reset property value to its dafault value, if necessary
				this.SetValue(component, defaultValueAttr.Value);
			else 
				m_basePropertyDescriptor.ResetValue(component);

			SetStyleValue(component);
		}

		public override void SetValue(object component, object value)
		{
			// if value == DefaultStyle then we should reset the property instead of calling SetValue
			if(value == DefaultStyle)
			{
				this.ResetValue(component);
				return;
			}
			m_basePropertyDescriptor.SetValue(component, value);
		}

		public override bool ShouldSerializeValue(object component)
		{
			if(!ShouldSerializeStyleValue(component)) 
				return false;
		
			if(!IsReadOnly)
			{
				DefaultValueAttribute defaultValueAttr = Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
				if (defaultValueAttr != null)
				{
					object defaultValue = defaultValueAttr.Value;
					object val = GetValue(component);
					if (val != null && defaultValue != null && defaultValue.Equals(val)) 
						return false; //value is same as default value - do not serialize...
					else 
						return true;
				}
			}
			return m_basePropertyDescriptor.ShouldSerializeValue(component);
		}
		
		protected virtual bool ShouldSerializeStyleValue(object component)
		{
			if (this.DefaultStyle != null)
			{
				bool serializeValue = false;
				object value = GetValue(component);
				foreach(PropertyDescriptor properyDescriptior in TypeDescriptor.GetProperties(value))
					if (properyDescriptior.SerializationVisibility != DesignerSerializationVisibility.Hidden)
						serializeValue |= properyDescriptior.ShouldSerializeValue(value);

				if (!serializeValue)
					return false;
			}
			return true;
		}

		protected virtual void SetStyleValue(object component)
		{
			if (this.DefaultStyle != null)
			{
				object value = GetValue(component);
				foreach(PropertyDescriptor properyDescriptior in TypeDescriptor.GetProperties(value))
						properyDescriptior.ResetValue(value);
			}
		}

		
		#endregion

		#region PropertyDescriptor members

		public override System.ComponentModel.AttributeCollection Attributes 
		{
			get 
			{
				if (m_attributesCollection == null)
				{
					System.Collections.Hashtable attributes = new System.Collections.Hashtable();
					foreach (System.Attribute attribute in m_basePropertyDescriptor.Attributes) attributes[attribute.TypeId] = attribute;
					foreach (System.Attribute attribute in m_attributes) attributes[attribute.TypeId] = attribute;
					
					System.Attribute[] attrs = new System.Attribute[attributes.Count];
					attributes.Values.CopyTo(attrs, 0);
					m_attributesCollection = new System.ComponentModel.AttributeCollection(attrs);
				}
				return m_attributesCollection; 
			}
		}

		public override Type ComponentType
		{
			get { return m_basePropertyDescriptor.ComponentType; }
		}

		public override System.ComponentModel.TypeConverter Converter
		{
			get { return m_basePropertyDescriptor.Converter; }
		}

		public override bool IsLocalizable
		{
			get { return m_basePropertyDescriptor.IsLocalizable; }
		}

		public override bool IsReadOnly
		{
			get { return m_basePropertyDescriptor.IsReadOnly; }
		}

		public override Type PropertyType
		{
			get { return m_basePropertyDescriptor.PropertyType; }
		}
		
		protected DesignStyle DefaultStyle
		{
			get
			{
				if(!m_defaultStyleQueried)
				{
					m_defaultStyleQueried = true;
					Attribute attribute = Attributes[typeof(DefaultValueAttribute)];
					if(attribute != null)
						m_defaultStyle = ((DefaultValueAttribute)attribute).Value as DesignStyle;
					else
						m_defaultStyle = null;
				}
				return m_defaultStyle;
			}
		}
		bool m_defaultStyleQueried = false;
		DesignStyle m_defaultStyle = null;
		
		System.Reflection.MethodInfo ResetMethodValue
		{
			get
			{
				if (!m_resetMethodQueried) 
				{
					m_resetMethodQueried = true;
					this.m_resetMethod = System.ComponentModel.MemberDescriptor.FindMethod(ComponentType, "Reset" + this.Name, new Type[0], typeof(void), false);
				}
				return m_resetMethod;
			}
		}
		System.Reflection.MethodInfo m_resetMethod = null;
		bool m_resetMethodQueried = false;

		
		#endregion
	}

	public class StyledTypeDescriptionProvider : TypeDescriptionProvider
	{
		#region static methods
		class ReferenceKeyComparer : System.Collections.IEqualityComparer
		{
			public int GetHashCode(object obj)
			{
				return obj.GetHashCode();
			}
			bool System.Collections.IEqualityComparer.Equals(object a, object b)
			{
				return (object)a == (object)b;
			}
		}
			
		private static System.Collections.Hashtable m_instanceGuard = new System.Collections.Hashtable(new ReferenceKeyComparer());

		public static void RegisterInstance(object instance, IServiceProvider serviceProvider, DesignStyle propertyStyle)
		{
			if (instance == null) return;

			Type t = instance.GetType();
			if (t.IsValueType || t.IsPrimitive || t.IsEnum || (t.Assembly.FullName == typeof(int).Assembly.FullName && !(instance is System.Collections.IEnumerable)))
				return;
		
			if (!instance.GetType().IsValueType && m_instanceGuard.ContainsKey(instance))
			{
				if (serviceProvider == null) return;
				IDesignerHost host = (IDesignerHost)serviceProvider.GetService(typeof(IDesignerHost));
				if (host == null || host == m_instanceGuard[instance]) return;
				if (m_instanceGuard[instance] == null)
				{
					return;
				}
			}

			if (instance.GetType().IsClass)
				TypeDescriptor.AddProvider(new StyledTypeDescriptionProvider(TypeDescriptor.GetProvider(instance), serviceProvider, instance, propertyStyle), instance);
		}

		#endregion

		System.IServiceProvider m_serviceProvider;
		ICustomTypeDescriptor m_customTypeDescriptor;
		object m_instance;
		DesignStyle m_propertyStyle;

		public StyledTypeDescriptionProvider(TypeDescriptionProvider baseProvider, System.IServiceProvider serviceProvider, object instance, DesignStyle propertyStyle): base(baseProvider)
		{
			m_serviceProvider = serviceProvider;
			m_propertyStyle = propertyStyle;

			IDesignerHost dh = (IDesignerHost)m_serviceProvider.GetService(typeof(IDesignerHost)); 
			if (dh.Loading)
				dh.LoadComplete += new EventHandler(OnLoadComplete);
			else 
				dh.RootComponent.Disposed += new EventHandler(UnregisterInstance);

			IComponentChangeService ccs = (IComponentChangeService)m_serviceProvider.GetService(typeof(IComponentChangeService));
			if (ccs != null) ccs.ComponentRemoved += new ComponentEventHandler(OnComponentRemoved);

			m_instance = instance;
			if (!instance.GetType().IsValueType)
			{
				if (m_instanceGuard.Contains(instance)) m_instanceGuard.Remove(instance);
				m_instanceGuard.Add(instance, dh);
			}
		}


		#region TypeDescriptionProvider members
		public override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
		{
			return null;
		}

		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			if (m_customTypeDescriptor == null)
			{
				ICustomTypeDescriptor parent = base.GetTypeDescriptor(objectType, instance);
				m_customTypeDescriptor = new StyledTypeDescriptor(parent, m_serviceProvider, m_propertyStyle);
			}
			return m_customTypeDescriptor;
		}

		

		#endregion TypeDescriptionProvider members

		#region destructor members

		private void OnLoadComplete(object sender, EventArgs e)
		{
			IDesignerHost dh = (IDesignerHost)m_serviceProvider.GetService(typeof(IDesignerHost));
			dh.LoadComplete -= new EventHandler(OnLoadComplete);
			dh.RootComponent.Disposed += new EventHandler(UnregisterInstance);
		}

		private void OnComponentRemoved(object sender, ComponentEventArgs e)
		{
			if (m_instance != null && (object)e.Component == m_instance)
				UnregisterInstance(this, new EventArgs());
		}
	
		private void UnregisterInstance(object sender, EventArgs e)
		{
			if(m_instance != null)
			{
				IDesignerHost dh = (IDesignerHost)m_serviceProvider.GetService(typeof(IDesignerHost)); 
				if(dh != null && dh.RootComponent != null)
					dh.RootComponent.Disposed -= new EventHandler(UnregisterInstance);

				IComponentChangeService ccs = (IComponentChangeService)m_serviceProvider.GetService(typeof(IComponentChangeService));
				if (ccs != null) ccs.ComponentRemoved -= new ComponentEventHandler(OnComponentRemoved);

				TypeDescriptor.RemoveProvider(this, m_instance);

				m_instanceGuard.Remove(m_instance);
				m_instance = null;
				m_propertyStyle = null;
				m_customTypeDescriptor = null;
			}
		}
		#endregion 
	
	}

	public class StyledTypeDescriptor : CustomTypeDescriptor
	{
		PropertyDescriptorCollection m_propertyDescriptors;
		IServiceProvider m_serviceProvider;
		DesignStyle m_propertyStyle;

		public StyledTypeDescriptor(ICustomTypeDescriptor baseDescriptor, IServiceProvider serviceProvider, DesignStyle propertyStyle): base(baseDescriptor)
		{
			m_serviceProvider = serviceProvider;
			m_propertyStyle = propertyStyle;
		}

		#region CustomTypeDescriptor members

		public override PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(null);
		}

		/// <summary>
		/// Caches PropertyDescriptor collection
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			if(m_propertyDescriptors == null)
			{
				PropertyDescriptorCollection baseProperties = base.GetProperties(attributes);
				System.Collections.Hashtable properties = new System.Collections.Hashtable(baseProperties.Count);
				foreach (PropertyDescriptor pd in baseProperties) properties[pd.Name] = pd;
				
				PreFilterProperties(properties);
				PropertyDescriptor[] propsArray = new PropertyDescriptor[properties.Count];
				properties.Values.CopyTo(propsArray, 0);

				m_propertyDescriptors = new PropertyDescriptorCollection(propsArray, true);
			}
			return m_propertyDescriptors;
		}
		#endregion 
   
		protected virtual void PreFilterProperties(System.Collections.IDictionary properties)
		{
			object[] keys = new object[properties.Count];
			properties.Keys.CopyTo(keys, 0);
			DesignStyle propertyStyle = PropertyStyle;
			foreach (object key in keys)
			{
				PropertyDescriptor pd = properties[key] as PropertyDescriptor;
				String keyName = Convert.ToString(key);
				if (pd != null)
				{
					object attributeValue = propertyStyle[keyName];
					if (attributeValue != null)
					{
						DefaultValueAttribute defaultAttribute = new DefaultValueAttribute(attributeValue);
						properties[key] = new StyledPropertyDescriptor(pd, m_serviceProvider, defaultAttribute);
					}
				}
			}
		}

		protected DesignStyle PropertyStyle
		{
			get { return m_propertyStyle; }
		}

	}


}
#endif
