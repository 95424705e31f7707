using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// State bits of a UIBarItem, written to XML as their numeric value.
	/// </summary>
	[Flags]
	public enum UIBarItemFlags : uint
	{
		None = 0,
		Pressed = 1,
		Disabled = 2,
		Hidden = 4
	}
}
