using System;

namespace Renvaren.UIElements
{
	#region Element Enums

	[Flags]
	enum BrushFlags : ushort
	{
		SolidBrush = 0x0001,
		AlphaBrush = 0x0002,
		/// <summary>
		/// Gradient equals FillMask (SolidBrush | AlphaBrush), so a plain &amp; test for Gradient
		/// also matches the other two. Compare (flags &amp; FillMask) == Gradient instead.
		/// </summary>
		Gradient = 0x0003,
		FillMask = 0x0003,
		HasRound = 0x0010,
		HasImage = 0x0020,
		HasBorder = 0x0040,
		IsTransparent = 0x0080,
		/// <summary>
		/// Covers only the low byte; the scaling and sharing bits from 0x0100 up lie outside it.
		/// </summary>
		BrushMask = 0x00FF,
		/// <summary>
		/// NotEmpty is 0x63: HasImage, HasBorder and both fill bits.
		/// </summary>
		NotEmpty = HasImage|HasBorder|Gradient,
		BorderScaled = 0x0100,
		RepeatScaled = 0x0200,
		RoundScaled = 0x0400,
		ObjectShared = 0x0800, 	//don't dispose the object, just set the handle to zero
		ImageShared = 0x1000, 	//don't dispose the image, just set the handle to zero
		ImageCreated = 0x2000, //if some brush attribute is changed, and no imagestorage is present, the internal image is created and flag is set - this flag will cause dispose when not needed any more
		DisableBorderScale = 0x4000,
	}

	/// <summary>
	/// The values are single bits, so they can be combined even though the enum has no Flags
	/// attribute.
	/// </summary>
	enum BrushFlagsEx : ushort
	{
		BorderDone = 0x0001,
		ExternBorderDraw = 0x0002,
		NeedClipRoundedArea = 0x0004,
		IgnoreChangeEvent = 0x0008,
		HasRoundClip = 0x0010,
	}

	/// <summary>	
	/// Defines a property of Brush that has been changed
	/// </summary>	
	public enum BrushProperty 
	{
		/// <summary>
		/// No properties is defined
		/// </summary> 
		None = 0,

		/// <summary>
		/// Image property
		/// </summary>
		Image = 0x0001,

		/// <summary>
		/// ImageLayout property
		/// </summary>
		ImageLayout = 0x0002,

		/// <summary>
		/// Color property
		/// </summary>
		BackColor = 0x0004,

		/// <summary>
		/// Border property
		/// </summary>
		Border = 0x0008,

		/// <summary>
		/// Gradiend property
		/// </summary>
		Gradiend = 0x0010,

		/// <summary>
		/// Border color
		/// </summary>
		BorderColor = 0x0020,

		/// <summary>
		/// Border thickness
		/// </summary>
		BorderThickness = 0x0040,		

		/// <summary>
		/// Border radius
		/// </summary>
		CornerRadius = 0x0080,

		/// <summary>
		/// Border corner style
		/// </summary>
		CornerStyle = 0x0100,

		/// <summary>
		/// All properties of Brush
		/// </summary>
		All = 0xFFFFFFF
	}

	#endregion
}
