using System;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// State bits of a TouchScrollHelper: the drag axes, what the view allows, and the pending
	/// frame mode of the scroll thread.
	/// </summary>
	[Flags]
	internal enum AutoScrollFlags : uint
	{
		NONE = 0x0000,
		HorizontalTouch = 0x0001,
		VerticalTouch = 0x0002,
		TouchMove = HorizontalTouch | VerticalTouch,
		CanScrollIn_H_and_V = 0x0004,
		CanScrollIn_H_or_V = 0x0008,
		CanSnap = 0x0010,
		CanSnapToPage = 0x0020,
		ScrollStarted = 0x0040,
		MouseEventEnded = 0x0080,
		ExternCtrlTestedH = 0x0100,
		ExternCtrlTestedV = 0x0200,
		IsClosing = 0x0400,
		THREAD_MOVE = 0x1000,
		THREAD_FINISHING = 0x2000,
		THREAD_MOVE_MASK = THREAD_MOVE | THREAD_FINISHING,
		/// <summary>
		/// Finishing towards a snap point; only the THREAD_FINISHING part is kept as frame mode.
		/// </summary>
		THREAD_FINISHING_NA_POS = THREAD_FINISHING | 0x4000,
	}
}
