using System;

namespace Renvaren.UIElements
{
	#region Element Enums
	/// <summary>
	/// Defines the button appearance style.
	/// </summary>
	[Flags]
	public enum AppearanceStyle
	{
		/// <summary>
		/// Custom appearance.
		/// </summary>
		Custom = 0,

		/// <summary>
		/// The Default skin is used.
		/// </summary>
		Default = 1,

		/// <summary>
		/// The Vista glass skin is used.
		/// </summary>
		Vista = 2,

		/// <summary>
		/// Skin is colorized according to the BackColor.
		/// </summary>
		Colorized = 3,

		/// <summary>
		/// Skin is colorized using the gradient brush in the rendering style and by using the BackColor as a gradient color.
		/// </summary>
		ColorizedGradient = 4,
	} 

	#endregion

}
