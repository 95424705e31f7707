using System;
using System.ComponentModel;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Lists the controls of the designed container that can serve as a template of the edited
	/// list view; the list view itself is left out.
	/// </summary>
	public class DataTemplateConverter : ReferenceConverter
	{
		public DataTemplateConverter()
			: base(typeof(UIControl))
		{
		}

		protected override bool IsValueAllowed(ITypeDescriptorContext context, object value)
		{
			if (!(value is UIControl))
				return false;
			return context == null || context.Instance != value;
		}
	}
}
