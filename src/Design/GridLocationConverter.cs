/*
 * Converts a grid location to and from its text form, parsing typed text through
 * GridLocation.Parse after trimming. The grid shows Column, Row, ColumnSpan and RowSpan as
 * sub-properties in that order, and an edit to any of them is turned into a new location by
 * CreateInstance from the four values.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Shows a grid location as "column,row,columnSpan,rowSpan" with its four values as
	/// sub-properties.
	/// </summary>
	public class GridLocationConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
				return GridLocation.Parse(text.Trim());
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is GridLocation)
				return ((GridLocation)value).ToString();
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			// True makes the grid rebuild the value through CreateInstance after a sub-property
			// edit.
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			// For example, changing ColumnSpan to 2 on a location with column 1, row 0 and spans 1
			// gives new GridLocation(1, 0, 2, 1).
			return new GridLocation((int)propertyValues["Column"], (int)propertyValues["Row"],
				(int)propertyValues["ColumnSpan"], (int)propertyValues["RowSpan"]);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// Sort with this name array lists the four values in reading order instead of
			// alphabetically.
			return TypeDescriptor.GetProperties(typeof(GridLocation), attributes).Sort(new string[] { "Column", "Row", "ColumnSpan", "RowSpan" });
		}
	}
}
