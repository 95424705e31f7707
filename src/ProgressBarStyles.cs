namespace Renvaren.UIElements
{
	/// <summary>
	/// How the bar of a UIProgressBar is drawn.
	/// </summary>
	public enum ProgressBarBarStyle
	{
		/// <summary>A continuous bar shows the value.</summary>
		Continuous,
		/// <summary>A row of blocks shows the value.</summary>
		ContinuousBlocks,
		/// <summary>Whole equal-width blocks show the value.</summary>
		Blocks,
		/// <summary>A continuous bar moves to show activity.</summary>
		MarqueeContinuous,
		/// <summary>A group of blocks moves to show activity.</summary>
		MarqueeBlocks
	}

	/// <summary>
	/// How the marquee of a UIProgressBar moves.
	/// </summary>
	public enum ProgressBarMarqueeStyle
	{
		/// <summary>Moves in one direction, leaving and entering the bar at its ends.</summary>
		Move,
		/// <summary>Moves in one direction and stays inside the bar.</summary>
		MoveInside,
		/// <summary>Moves back and forth, leaving the bar at its ends.</summary>
		Bounce,
		/// <summary>Moves back and forth inside the bar.</summary>
		BounceInside
	}
}
