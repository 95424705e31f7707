using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Defines which text attribute has changed.
	/// </summary>
	[Flags]
	public enum TextProperty
	{
		/// <summary>
		/// No attribute.
		/// </summary>
		None = 0,
		/// <summary>
		/// The fore colour.
		/// </summary>
		ForeColor = 0x0001,
		/// <summary>
		/// The shadow colour.
		/// </summary>
		ForeShadow = 0x0002,
		/// <summary>
		/// The font.
		/// </summary>
		Font = 0x0004,
		/// <summary>
		/// All attributes.
		/// </summary>
		All = ForeColor | ForeShadow | Font,
	}
}
