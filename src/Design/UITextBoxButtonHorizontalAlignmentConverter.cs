using System;
using System.ComponentModel;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Offers only Left and Right for a text box button, the two sides a button can sit on.
	/// </summary>
	public class UITextBoxButtonHorizontalAlignmentConverter : EnumConverter
	{
		public UITextBoxButtonHorizontalAlignmentConverter()
			: base(typeof(HAlignment))
		{
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(new HAlignment[] { HAlignment.Left, HAlignment.Right });
		}
	}
}
