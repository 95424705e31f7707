namespace Renvaren.UIElements
{
	/// <summary>
	/// Identifies the scroller property reported by the ScrollPropertyChanged event.
	/// </summary>
	public enum ScrollerPropery
	{
		/// <summary>
		/// The Orientation property.
		/// </summary>
		Orientation,
		/// <summary>
		/// The Maximum property.
		/// </summary>
		Maximal,
		/// <summary>
		/// The Minimum property.
		/// </summary>
		Minimal,
		/// <summary>
		/// The LargeChange property.
		/// </summary>
		LargeChange,
		/// <summary>
		/// The SmallChange property.
		/// </summary>
		SmallChange
	}
}
