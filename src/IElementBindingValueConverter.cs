using System;
using System.Windows.Forms;
using System.Globalization;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Converts values between the data source and the bound element.
	/// </summary>
	public interface IElementBindingValueConverter
	{
		/// <summary>
		/// Converts the data source value to the value shown by the element.
		/// </summary>
		object Format(object value, Type targetType, object parameter, CultureInfo culture);

		/// <summary>
		/// Converts the element value back to the data source value.
		/// </summary>
		object Parse(object value, Type targetType, object parameter, CultureInfo culture);
	}
}
