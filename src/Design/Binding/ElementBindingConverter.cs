/*
 * Lets the designer serialize an element binding as a constructor call by converting it to an
 * InstanceDescriptor. It reads the binding's PropertyName, DataMember, DataSourceUpdateMode,
 * NullValue, FormattingEnabled and FormatString through TypeDescriptor. It then picks the
 * constructor that carries the values that are set.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
namespace Renvaren.UIElements.Design.Binding
{
	public class ElementBindingConverter : TypeConverter
	{
		public ElementBindingConverter()
		{
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor) && value != null)
			{
				PropertyDescriptorCollection signature = TypeDescriptor.GetProperties(value);

				// Each of these six properties must exist on the binding's type, because the
				// indexer result is used without a null check.
				object propertyName = signature["PropertyName"].GetValue(value);
				object dataMember = signature["DataMember"].GetValue(value);
				object updateMode = signature["DataSourceUpdateMode"].GetValue(value);
				object nullValue = signature["NullValue"].GetValue(value);
				object formattingEnabled = signature["FormattingEnabled"].GetValue(value);
				string formatString = signature["FormatString"].GetValue(value) as string;
				Type elementType = value.GetType();
				ConstructorInfo constructorInfo;
				// A non-empty format string selects the six-argument constructor. Otherwise a
				// non-null NullValue selects the five-argument one. Failing both, or when the
				// chosen constructor does not exist, the four-argument form is used, which drops
				// NullValue and FormatString. For example, FormatString "C2" gives six arguments,
				// while an empty FormatString with NullValue 0 gives five.
				if (!String.IsNullOrEmpty(formatString))
				{
					constructorInfo = elementType.GetConstructor(new Type[] { typeof(string), typeof(string), typeof(System.Windows.Forms.DataSourceUpdateMode), typeof(object), typeof(bool), typeof(string) });
					if (constructorInfo != null)
						return new InstanceDescriptor(constructorInfo, new object[] { propertyName, dataMember, updateMode, nullValue, formattingEnabled, formatString });
				}
				else if (nullValue != null)
				{
					constructorInfo = elementType.GetConstructor(new Type[] { typeof(string), typeof(string), typeof(System.Windows.Forms.DataSourceUpdateMode), typeof(object), typeof(bool) });
					if (constructorInfo != null)
						return new InstanceDescriptor(constructorInfo, new object[] { propertyName, dataMember, updateMode, nullValue, formattingEnabled });
				}
				constructorInfo = elementType.GetConstructor(new Type[] { typeof(string), typeof(string), typeof(System.Windows.Forms.DataSourceUpdateMode), typeof(bool) });
				if (constructorInfo != null)
					return new InstanceDescriptor(constructorInfo, new object[] { propertyName, dataMember, updateMode, formattingEnabled });
			}

			// Reached when no fitting constructor exists or another target type is asked for; the
			// base TypeConverter handles it.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
