namespace Renvaren.UIElements
{
	#region Element Enums

	/// <summary>
	/// Defines the animation effects.
	/// </summary>
	public enum AnimationEffect
	{	
		/// <summary>
		/// Effects are numbered in order from None = 0, so inserting an entry changes the stored
		/// numbers of all later ones.
		/// </summary>
		None,//: does nothing
		MoveLeft,//: moves the control left by its width, or the panel to the right.
		MoveRight,//: moves the control right by its width, or the panel to the left.
		MoveUp,//: moves the control up by its height, or the panel down.
		MoveDown,//: moves the control down by its height, or the panel up.
		/// <summary>
		/// Move, Push, Cover and Uncover each list Left, Right, Up, Down, so the groups are 4
		/// apart: MoveLeft is 1, PushLeft 5, CoverLeft 9, UncoverLeft 13.
		/// </summary>
		PushLeft,//: similar to MoveLeft but animates both panels
		PushRight,//: similar to MoveRight but animates both panels
		PushUp,//: similar to MoveUp but animates both panels
		PushDown,//: similar to MoveDown but animates both panels
		CoverLeft,//: is used to make a panel move left and cover another panel that is already there.
		CoverRight,//: is used to make a panel move right and cover another panel that is already there.
		CoverUp,//: is used to make a panel move up and cover another panel that is already there.
		CoverDown,//: is used to make a panel move down and cover another panel that is already there.
		UncoverLeft,//: can be used as the AddPanel effect for CoverLeft and makes the added panel appear to pull the old panel to the left. It can also be combined with Cover*.
		UncoverRight,//: can be used as the AddPanel effect for CoverRight and makes the added panel appear to pull the old panel to the right. It can also be combined with Cover*.
		UncoverUp,//: can be used as the AddPanel effect for CoverUp and makes the added panel appear to pull the old panel up. It can also be combined with Cover*.
		UncoverDown,//: can be used as the AddPanel effect for CoverDown and makes the added panel appear to pull the old panel down. It can also be combined with Cover*.
		AlphaBlend,//: for Visible/Disabled/Other property, animates the change with alpha blending. Only works with images.
	} 

	/// <summary>
	/// Defines the animation types.
	/// </summary>
	public enum AnimationType
	{
		/// <summary>
		/// Each type is its own bit from 1 to 128. The round-trip types are separate bits, not
		/// combinations: FromRightToLeftToRight is 4, not 1 | 2.
		/// </summary>
		FromRightToLeft = 1,
		FromLeftToRight = 2,
		FromRightToLeftToRight = 4,
		FromLeftToRightToLeft = 8,
		FromDownToUp = 16,
		FromUpToDown = 32,
		FromDownToUpToDown = 64,
		FromUpToDownToUp = 128,
		ReverseFlags = FromRightToLeftToRight | FromLeftToRightToLeft | FromDownToUpToDown | FromUpToDownToUp,
		ForwardFlags = FromRightToLeft | FromRightToLeftToRight | FromDownToUp | FromDownToUpToDown,
		HorizontalAll = FromRightToLeft | FromLeftToRight | FromRightToLeftToRight | FromLeftToRightToLeft,
		HorizontalAny = FromRightToLeftToRight | FromLeftToRightToLeft,
		VerticalAny = FromDownToUpToDown | FromUpToDownToUp,
	} 

	#endregion
}
