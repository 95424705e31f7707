/*
 * Converts a thickness to and from its short text form, parsing typed text through the Thickness
 * string constructor after trimming and producing text with ToShortString. For code the value is
 * written through the four-side constructor with left, top, right and bottom. The grid shows the
 * four sides as sub-properties in that order, and editing one of them rebuilds the thickness
 * through CreateInstance from all four values.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Shows a thickness in the short form "all", "horizontal,vertical" or "left,top,right,bottom"
	/// with its four sides as sub-properties, and writes it to code through the four-side constructor.
	/// </summary>
	public class ThicknessConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// These names set which sides are shown and in which order.
		/// </summary>
		private static readonly string[] s_properties = new string[] { "Left", "Top", "Right", "Bottom" };

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// InstanceDescriptor support is what lets the code serializer write the thickness as a
			// constructor call.
			return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			// The trimmed text is passed to the Thickness constructor, which handles the one-,
			// two- and four-value forms.
			if (text != null)
				return new Thickness(text.Trim());
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value is Thickness)
			{
				Thickness thickness = (Thickness)value;
				if (destinationType == typeof(string))
					return thickness.ToShortString();
				if (destinationType == typeof(InstanceDescriptor))
					return new InstanceDescriptor(typeof(Thickness).GetConstructor(new Type[] { typeof(int), typeof(int), typeof(int), typeof(int) }),
						new object[] { thickness.Left, thickness.Top, thickness.Right, thickness.Bottom });
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			// True makes the grid call CreateInstance after a side is edited, rather than changing
			// the value in place.
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			// For example, setting Left to 5 on a thickness of 1, 2, 3, 4 passes Left 5 with the
			// other sides unchanged and yields new Thickness(5, 2, 3, 4).
			return new Thickness((int)propertyValues["Left"], (int)propertyValues["Top"],
				(int)propertyValues["Right"], (int)propertyValues["Bottom"]);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection all = TypeDescriptor.GetProperties(typeof(Thickness), attributes);
			PropertyDescriptor[] shown = new PropertyDescriptor[s_properties.Length];
			for (int i = 0; i < s_properties.Length; i++)
				shown[i] = all[s_properties[i]];
			// Only the four sides go into the collection; every other property of the type is
			// hidden from the grid.
			return new PropertyDescriptorCollection(shown, true);
		}
	}
}
