using System;

namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// State bits of a style value list.
	/// </summary>
	[Flags]
	internal enum InternalStyleFlags
	{
		Empty = 0,
		/// <summary>
		/// Some stored values are not decoded into fields and are applied one by one.
		/// </summary>
		HasUnknownStyles = 0x0001,
	}
}
