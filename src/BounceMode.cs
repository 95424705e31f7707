namespace Renvaren.UIElements
{
	/// <summary>	
	/// enum defining bounce mode behaviour when selecting different flags combinations
	/// </summary>		
	public enum BounceMode
	{  
		None = 0x0,
		Horizontal = 0x1,
		Vertical = 0x2,
		BothSides = Horizontal | Vertical,
		/// <summary>
		/// An Always value adds its own bit on top of the direction, so AlwaysHorizontal is 0x5 and
		/// AlwaysBothSides 0xF.
		/// </summary>
		AlwaysHorizontal = Horizontal | 0x4,
		AlwaysVertical = Vertical | 0x8,
		AlwaysBothSides = AlwaysHorizontal | AlwaysVertical,
		VerticalAndAlwaysHorizontal = Vertical | AlwaysHorizontal, 
		HorizontalAndAlwaysVertical = Horizontal | AlwaysVertical,
	}
}
