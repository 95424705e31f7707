/*
 * Defines element visual states and a uint bit set of runtime element flags, plus masks that group
 * those flags.
 */
using System;

namespace Renvaren.UIElements
{
	#region Element Enums

	enum ElementState
	{
		Normal = 0,
		Pressed = 1,
		Disabled = 2,
		Focused = 3,
	}

	//Transient properties (not part of the Xml serialization)
	[Flags]
	enum ElementInternalFlags : uint
	{
		Hidden = 0x00000001,
		Disabled = 0x00000002,
		Pressed = 0x00000004,
		IsScaled = 0x00000008,
		PassiveTemplate = 0x00000010,
        IsFocusable = 0x00000020,
        Template = 0x00000040,
		ClipContent = 0x00000080,
		RearrangeOnChildLayoutChanged = 0x00000100,
		RedrawSuspended = 0x00000200,
		TransparentMouse = 0x00000400,
		AutoSizeMode = 0x00000800,
		LayoutUpdated = 0x00001000,
		IsDrawing = 0x00002000,
		HideInPanel = 0x00004000,
		StyleInitialized = 0x00008000,
		SaveBackground = 0x00010000,
		RearrangePanel = 0x00020000,
		IsRearranging = 0x00040000,
		RecalculateBounds = 0x00080000,
		StyleApplying = 0x00100000,
		IsScrolling = 0x00200000,
		IsAnimating = 0x00400000,
		AbsoluteBounds = 0x00800000,
		ClipRoundedBounds = 0x01000000,
		ValidAutoSize = 0x02000000,
		ParentDisabled = 0x04000000,
		ParentHidden = 0x08000000,
		CanInvalidateTemplate = 0x10000000,
		IsUpdatingLayout = 0x20000000,
        IsTabStop = 0x40000000,
		AppearanceCloned = 0x80000000,
		
		/// <summary>
		/// Combines Disabled and ParentDisabled.
		/// </summary>
		DisabledMask = 0x04000002,
		/// <summary>
		/// Combines Hidden, HideInPanel and ParentHidden.
		/// </summary>
		HiddenMask = 0x08004001,
		/// <summary>
		/// Combines Hidden, Disabled, Pressed, IsFocusable, Template, ClipContent and AutoSizeMode.
		/// </summary>
		SerializableMask = 0x000008E7,
		/// <summary>
		/// Combines LayoutUpdated, RearrangePanel and RecalculateBounds.
		/// </summary>
		LayoutChangeMask = 0x000A1000,

		/// <summary>
		/// Combines Hidden, RedrawSuspended, IsDrawing, HideInPanel, StyleApplying, IsScrolling,
		/// AbsoluteBounds and ParentHidden.
		/// </summary>
		NoInvalidationFlags = 0x08B06201,
		
	}

	#endregion
}
