/*
 * Supplies the drop-down for a DataMember property: the edited instance's DataSource is read
 * through TypeDescriptor and the helper lists the member paths of its items. The list is not
 * exclusive, so any path may be typed. ConvertTo and ConvertFrom map an empty or null member to
 * and from the helper's none string, so the grid shows that string where no member is set and
 * stores an empty string when it is chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Renvaren.UIElements.Design.Binding;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Lists the members of the items of the edited element's DataSource as dotted paths, with
	/// "(None)" for an empty member.
	/// </summary>
	public class DataMemberConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// False lets the user type a member that the list does not offer.
			return false;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			object dataSource = null;
			if (context != null && context.Instance != null)
			{
				PropertyDescriptor pd = TypeDescriptor.GetProperties(context.Instance)["DataSource"];
				if (pd != null)
					dataSource = pd.GetValue(context.Instance);
			}
			// With no context, no instance or no DataSource property, the helper gets null as the
			// source.
			List<string> list = ElementBindingHelper.GetDataSourcePropertyList(new BindingContext(), dataSource, string.Empty);
			return new StandardValuesCollection(list.ToArray());
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string && ElementBindingHelper.IsDataMemberNone((string)value))
				return string.Empty;
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && (value == null || (value is string && ((string)value).Length == 0)))
				return ElementBindingHelper.NoneString;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
