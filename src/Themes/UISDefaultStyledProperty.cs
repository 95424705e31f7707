/*
 * Reads and writes a component's property through the supplied PropertyDescriptor instead of
 * delegates; with a null descriptor, GetValue returns null and SetValue does nothing.
 */
using System.ComponentModel;
using System;

namespace Renvaren.UIElements.Themes
{
	public class UISDefaultStyledProperty : UIStyledProperty
	{
		public UISDefaultStyledProperty()
		{ }

		#region Overrides

		public override object GetValue(object component, PropertyDescriptor pd)
		{
			if (pd != null)
				return pd.GetValue(component);
			return null;
		}

		public override void SetValue(object component, object value, PropertyDescriptor pd)
		{
			if (pd != null)
			{
				// Strings bound for enum-typed properties are parsed, ignoring case, before being
				// set.
				if (pd.PropertyType.IsEnum && value is string)
					value = Enum.Parse(pd.PropertyType, value as string, true);

				pd.SetValue(component, value);
			}
		}

		public override bool RequirePropertyDescriptor { get { return true; } }
		#endregion
	}
}
