using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Internal state and behaviour bits of a UIScrollView; each member is one bit.
	/// </summary>
	[Flags]
	internal enum ScrollViewFlags : uint
	{
		DrawScrollers = 0x00000001,
		EnableScroll = 0x00000002,
		HasScrollers = 0x00000004,
		IsScrolling = 0x00000008,
		LockLayoutUpdate = 0x00000010,
		SpinningMode = 0x00000020,
		DisableScrollDC = 0x00000040,
		ForceRedrawScrollDC = 0x00000080,
		LoopScrollEnabled = 0x00000100,
		PanoramaView = 0x00000200,
		FitColumnsToView = 0x00000400,
		FitRowsToView = 0x00000800,
		AutoResizeCell = 0x00001000,
		AlignCellWidth = 0x00002000,
		DoNotOptimizePadding = 0x00004000,
		IgnoreClick = 0x00008000,
		SelectionNtfLocked = 0x00010000,
	}
}
