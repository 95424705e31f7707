namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Specifies the vertical alignment of an element in its parent area.
	///</summary>
	public enum VAlignment
	{
		/// <summary>
		/// Aligns the element with the top edge.
		/// </summary>
		Top,
		/// <summary>
		/// Aligns the element with the center.
		/// </summary>
		Center,
		/// <summary>
		/// Aligns the element with the bottom edge.
		/// </summary>
		Bottom,
		/// <summary>
		/// Stretches the element between the top and bottom margins.
		/// </summary>
		Stretch,
	}

	#endregion
}
