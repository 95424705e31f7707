using System;

namespace Renvaren.UIElements.Controls
{
	/// <summary>
	/// State bits of a <see cref="UIElementControl"/>; each member is one bit.
	/// </summary>
	[Flags]
	internal enum ControlInternalFlags
	{
		IsDrawing = 0x0001,
		ScrollDCDisabled = 0x0002,
		NoInvalidation = 0x0004,
		IsScaled = 0x0008,
		MouseIsDown = 0x0010,
		TouchMoveTested = 0x0020,
		HasCapture = 0x0040,
		KeyDown = 0x0080,
	}
}
