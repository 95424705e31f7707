/*
 * Bit flags for the touch-move direction, a canceled mouse up or click, and touch capture.
 */
namespace Renvaren.UIElements
{
	#region Element Enums

	enum MouseFlags
	{
		None=0x00000000,
		HorizontalTouchMove=0x00000002,
		VerticalTouchMove=0x00000004,
		TouchMove=HorizontalTouchMove|VerticalTouchMove,
	    UpEventCanceled=0x00000080,
	    ClickCanceled=0x00000100,
		TouchCapture = 0x00000200,
	}

	#endregion
}
