/*
 * Presents one bindable property of an element as a DesignBinding-typed child row of its bindings
 * collection, so editing a row reads or writes the collection's binding for that property name.
 * Reads fetch the binding through the collection's string indexer and wrap its DataMember. Writes
 * remove any binding for that name and then add a new one, calling the collection's Remove and Add
 * methods by reflection. Reset writes Empty, which only removes. The component passed to these
 * members is the bindings collection, not the element.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Renvaren.UIElements.Design.Binding
{
	public class DesignBindingPropertyDescriptor : PropertyDescriptor
	{
		private IServiceProvider m_serviceProvider;
		private Type m_componentType;
		private PropertyDescriptor m_property;
        
		public DesignBindingPropertyDescriptor(IServiceProvider serviceProvider, Type componentType, PropertyDescriptor pd)
			: base(pd)
		{
			m_serviceProvider = serviceProvider;
			m_componentType = componentType;
			m_property = pd;
			// Replaces the attributes copied from pd. NotifyParentProperty refreshes the parent
			// collection's row in the grid, and Repaint redraws the grid after a change.
			this.AttributeArray = new Attribute[] { NotifyParentPropertyAttribute.Yes, RefreshPropertiesAttribute.Repaint };
		}
        
		public override object GetValue(object component)
		{
			return GetBinding(component, m_property);
		}

		public override void SetValue(object component, object value)
		{
			// A value that is not a DesignBinding becomes null, which SetBinding ignores.
			// ValueChanged is still raised.
			SetBinding(component, m_property, value as DesignBinding, m_serviceProvider);
			OnValueChanged(component, EventArgs.Empty);
		}

		public override bool CanResetValue(object component)
		{
			DesignBinding binding = GetBinding(component, m_property);
			// Only a binding that names a member can be reset. The same test drives
			// ShouldSerializeValue.
			return !binding.IsEmpty;
		}

		public override void ResetValue(object component)
		{
			SetBinding(component, m_property, DesignBinding.Empty, m_serviceProvider);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return CanResetValue(component);
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override Type PropertyType
		{
			get { return typeof(DesignBinding); }
		}

		public override Type ComponentType
		{
			get { return m_componentType; }
		}

		private static DesignBinding GetBinding(object bindings, PropertyDescriptor property)
		{
			object elementBinding = ElementBindingHelper.GetElementBinding(bindings, property.Name);
			if (elementBinding != null)
			{
				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(elementBinding);
				PropertyDescriptor dataMemberDescriptor = properties["DataMember"];
				if (dataMemberDescriptor != null)
				{
					// A DataMember that is not a string becomes null through the as cast and reads
					// as Empty; an empty string reads as Default.
					return new DesignBinding(dataMemberDescriptor.GetValue(elementBinding) as string);
				}
			}
			return DesignBinding.Empty;
		}

		private static void SetBinding(object bindings, PropertyDescriptor property, DesignBinding designBinding, IServiceProvider serviceProvider)
		{
			if (designBinding != null)
			{
				object elementBinding = ElementBindingHelper.GetElementBinding(bindings, property.Name);
				if (elementBinding != null)
				{
					// The existing binding is removed first, so the collection holds at most one
					// binding per property name after the add.
					bindings.GetType().InvokeMember(
						"Remove", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
						null, bindings, new object[] { elementBinding });
				}
				if (!designBinding.IsEmpty)
				{
					// The binding type is the return type of the collection's string indexer.
					Type bindingType = ElementBindingHelper.GetElementBindingType(bindings);
					if (bindingType != null && serviceProvider != null)
					{
						// Creates the binding through its (propertyName, dataMember) constructor,
						// using the service provider so the designer can take part in creating the
						// instance. A Default binding is added with an empty data member.
						object elementBind = TypeDescriptor.CreateInstance(serviceProvider, bindingType, new Type[] { typeof(string), typeof(string) }, new object[] { property.Name, designBinding.DataMember });
						if (elementBind != null)
						{
							bindings.GetType().InvokeMember(
								"Add", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
								null, bindings, new object[] { elementBind });
						}
					}
					else
					{
						// Without a binding type or a service provider, the collection's
						// Add(string, string) overload is invoked instead.
						bindings.GetType().InvokeMember(
							"Add", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
							null, bindings, new object[] { property.Name, designBinding.DataMember });
					}
				}
			}
		}
	}
}
