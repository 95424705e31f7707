/*
 * Supplies the drop-down for DataSourceMember from the edited control's DataContext, using the
 * control's own BindingContext when it has one and a new one otherwise. Display of an empty value
 * comes from the base class, but ConvertFrom maps the none string to null instead of to an empty
 * string.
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
	/// Lists "(DataContext)" and the list members of the edited element's DataContext, the values
	/// DataSourceMember can name; "(None)" stands for no member.
	/// </summary>
	public class DataSourceMemberConverter : DataMemberConverter
	{
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			object dataContext = null;
			BindingContext bindingContext = null;
			UIControl control = (context != null) ? context.Instance as UIControl : null;
			if (control != null)
			{
				dataContext = control.DataContext;
				bindingContext = control.BindingContext;
			}
			// A BindingContext is required by the helper, so one is made when the instance is not
			// a UIControl or has none.
			if (bindingContext == null)
				bindingContext = new BindingContext();
			List<string> list = ElementBindingHelper.GetDataSourcePropertyList(bindingContext, dataContext, string.Empty, false, true, true);
			return new StandardValuesCollection(list.ToArray());
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string && ElementBindingHelper.IsDataMemberNone((string)value))
				return null;
			return base.ConvertFrom(context, culture, value);
		}
	}
}
