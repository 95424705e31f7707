namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Specifies the horizontal part designated for each line of the text
	///</summary>

	public enum HAlignment
	{
		/// <summary>
		/// Aligns the storage area with the left edge.
		/// </summary>
		Left,
		/// <summary>
		/// Aligns the storage area with the center.
		/// </summary>
		Center,
		/// <summary>
		/// Aligns the storage area with the right edge.
		/// </summary>
		Right,
		/// <summary>
		/// Aligns the stretch storage area.
		/// </summary>
	 	Stretch,
	} 

	#endregion
}
