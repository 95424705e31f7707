/*
 * Lets the property grid show an element layout as "horizontal, vertical" alignment text with four
 * sub-properties, and lets the code serializer write it as a constructor call. Edits to a
 * sub-property rebuild the layout through CreateInstance from the four values, and GetProperties
 * limits the shown sub-properties to those four in a fixed order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Globalization;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Shows an element layout as its alignments, with alignment, margin and size as
	/// sub-properties, and writes it to code through the full constructor.
	/// </summary>
	public class ElementLayoutConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// These four names decide both which properties are shown and their order.
		/// </summary>
		private static readonly string[] s_properties = new string[] { "HorizontalAlignment", "VerticalAlignment", "Margin", "Size" };

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value is ElementLayout)
			{
				ElementLayout layout = (ElementLayout)value;
				if (destinationType == typeof(string))
					return layout.HorizontalAlignment.ToString() + ", " + layout.VerticalAlignment.ToString();
				if (destinationType == typeof(InstanceDescriptor))
				{
					// The code is written through the eight-argument constructor: two alignments,
					// the left, top, right and bottom margins, then width and height.
					Type[] types = new Type[] { typeof(HAlignment), typeof(VAlignment), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) };
					object[] args = new object[] { layout.HorizontalAlignment, layout.VerticalAlignment, layout.LeftMargin, layout.TopMargin,
						layout.RightMargin, layout.BottomMargin, layout.Width, layout.Height };
					return new InstanceDescriptor(typeof(ElementLayout).GetConstructor(types), args);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			// True makes the grid call CreateInstance with the sub-property values after an edit
			// instead of setting the value in place.
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			// The layout is rebuilt from the four shown values, so Margin must arrive as a
			// Thickness and Size as a Size.
			return new ElementLayout((HAlignment)propertyValues["HorizontalAlignment"], (VAlignment)propertyValues["VerticalAlignment"],
				(Thickness)propertyValues["Margin"], (Size)propertyValues["Size"]);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection all = TypeDescriptor.GetProperties(typeof(ElementLayout), attributes);
			PropertyDescriptor[] shown = new PropertyDescriptor[s_properties.Length];
			for (int i = 0; i < s_properties.Length; i++)
				shown[i] = all[s_properties[i]];
			// Building the collection from the fixed array keeps the listed order and drops every
			// other property of the type.
			return new PropertyDescriptorCollection(shown, true);
		}
	}
}
