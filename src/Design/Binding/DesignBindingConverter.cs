/*
 * Converts DesignBinding to and from the text shown in the property grid, and supplies the grid's
 * drop-down list. Null or "(None)" becomes Empty, an empty string or "(Default)" becomes Default,
 * and any other string becomes a new binding; ConvertTo maps back to those labels. The list
 * entries come from the DataContext of the edited object's BindableElement, produced by
 * ElementBindingHelper with "(None)" and "(Default)" first.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
namespace Renvaren.UIElements.Design.Binding
{
	public class DesignBindingConverter : TypeConverter
	{
		public DesignBindingConverter ()
		{
		}
		public override bool CanConvertFrom (ITypeDescriptorContext context, Type destType)
		{
			return (typeof (string) == destType);
		}
		public override bool CanConvertTo (ITypeDescriptorContext context, Type sourceType)
		{
			return (typeof (string) == sourceType);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A value that is not a string becomes null through the as cast, and null counts as
			// none, so it yields Empty.
			string dataMemberName = value as string;
			// Label matching ignores case, so "(none)" also gives Empty.
			if (ElementBindingHelper.IsDataMemberNone(dataMemberName))
				return DesignBinding.Empty;
			else if (ElementBindingHelper.IsDataMemberDefault(dataMemberName))
				return DesignBinding.Default;
			else
				return new DesignBinding(dataMemberName);
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			DesignBinding designBinding = value as DesignBinding;
			if (designBinding != null)
			{
				if (designBinding.IsEmpty)
					return ElementBindingHelper.NoneString;
				else if (designBinding.IsDefault)
					return ElementBindingHelper.DefaultString;
				else
					return designBinding.DataMember;
			}
			// Values that are not a DesignBinding go to the base TypeConverter.
			return base.ConvertTo(context, culture, value, destinationType);
		}
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			try
			{
				// The lookup follows context.Instance, then its BindableElement property, then
				// that element's DataContext; a missing link anywhere falls through to the base
				// result.
				if (context != null && context.Instance != null && context.PropertyDescriptor != null)
				{
					PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(context.Instance);
					if (properties != null)
					{
						PropertyDescriptor pd = properties["BindableElement"];
						if (pd != null)
						{
							object bindableElement = pd.GetValue(context.Instance);
							if (bindableElement != null)
							{
								properties = TypeDescriptor.GetProperties(bindableElement);
								if (properties != null)
								{
									pd = properties["DataContext"];
									if (pd != null)
									{
										// A new BindingContext is created on each call and serves
										// only to read the item properties of the data source.
										BindingContext bc = new BindingContext();
										object dataSource = pd.GetValue(bindableElement);
										// A null data member lists the source's top-level members,
										// and true adds "(Default)" after "(None)".
										return new StandardValuesCollection(ElementBindingHelper.GetDataSourcePropertyList(bc, dataSource, null, true));
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are shown through IUIService when the context provides one, and the base
				// standard values are then returned.
				if (context != null)
				{
					IUIService uiSvc = context.GetService(typeof(IUIService)) as IUIService;
					if (uiSvc != null)
						uiSvc.ShowError(ex);
				}
			}
			return base.GetStandardValues(context);
		}
	}
}
