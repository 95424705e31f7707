using System;

namespace Renvaren.UIElements
{

	#region Label enum

	/// <summary>
	/// Each member is one bit, so several can be set together in one uint.
	/// </summary>
	[Flags]
	enum LabelInternalFlags : uint
	{
		AutoEllipsis = 0x00000001,	//ellipsis set automaticaly by the label through styles and others changes
		AutoCheck = 0x00000002,
		NoWrap = 0x00000004,
		Indeterminate = 0x00000040,
		IsTwoStateButton = 0x00000080,
		StateIconsCloned = 0x00000100,
		
	}

	#endregion
}
