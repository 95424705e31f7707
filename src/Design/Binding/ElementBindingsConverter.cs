/*
 * Makes an element's bindings collection expandable in the property grid, with one DesignBinding
 * row for each relevant property of the element the collection belongs to. The collection itself
 * is shown as "(Element Bindings)". Its child rows come from the properties of the collection's
 * BindableElement, each wrapped in a DesignBindingPropertyDescriptor that reads and writes the
 * collection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
namespace Renvaren.UIElements.Design.Binding
{
	public class ElementBindingsConverter : TypeConverter
	{
		public ElementBindingsConverter()
		{
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return "(Element Bindings)";
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			if (value != null)
			{
				IComponent targetComponent = context.Instance as IComponent;
				// The edited component's site serves as the service provider for creating new
				// bindings; it is null when the component is not sited.
				IServiceProvider serviceProvider = (targetComponent != null) ? targetComponent.Site : null;
				// The collection's type becomes the ComponentType of each row.
				Type elementType = value.GetType();
				PropertyDescriptorCollection baseProperties = TypeDescriptor.GetProperties(value);
				if (baseProperties != null)
				{
					PropertyDescriptor bindableElementDescriptor = baseProperties["BindableElement"];
					if (bindableElementDescriptor != null)
					{
						object bindableElement = bindableElementDescriptor.GetValue(value);
						if (bindableElement != null)
						{
							ArrayList list = new ArrayList();
							Type bindableElementType = bindableElement.GetType();
							PropertyDescriptorCollection bindablePropertyCollection = TypeDescriptor.GetProperties(bindableElement);
							for (int i = 0; i < bindablePropertyCollection.Count; i++)
							{
								object binding = ElementBindingHelper.GetElementBinding(value, bindablePropertyCollection[i].Name);
								BindableAttribute bindable = bindablePropertyCollection[i].Attributes[typeof(BindableAttribute)] as BindableAttribute;
								// A property gets a row when it already has a binding or is marked
								// Bindable(true). Bound properties without the attribute still
								// appear, so their binding can be cleared.
								if (binding != null || (bindable != null && bindable.Bindable))
								{
									DesignBindingPropertyDescriptor baseProp = new DesignBindingPropertyDescriptor(serviceProvider, elementType, bindablePropertyCollection[i]);
									list.Add(baseProp);
								}
							}
							PropertyDescriptor[] properties = new PropertyDescriptor[list.Count];
							list.CopyTo(properties, 0);
							return new PropertyDescriptorCollection(properties);
						}
					}
				}
			}

			// With no BindableElement there are no rows, so the collection does not expand.
			return new PropertyDescriptorCollection(new PropertyDescriptor[0]);
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
}
