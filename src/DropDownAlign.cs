namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Represents the alignment of the popup window.
	///</summary>

	public enum DropDownAlign 
	{
		/// <summary>
		/// Represents the alignment of the left edge of the popup window to be left-aligned with the left edge of the associated element.
		/// </summary>
		Left,
		/// <summary>
		/// Represents the alignment of the right edge of the popup window to be left-aligned with the right edge of the associated element.
		/// </summary>
		Right,
		/// <summary>
		/// Represents the alignment of the top edge of the popup window to be above the associated element.
		/// </summary>
		Top,
		/// <summary>
		/// Represents the alignment of the bottom edge of the popup window to be below the associated element.
		/// </summary>
		Bottom,
		/// <summary>
		/// Represents the alignment of the popup window to be centered above the associated row.
		/// </summary>
		Center,
		/// <summary>
		/// Represents the alignment of the popup window to be centered inside the parent window.
		/// </summary>
		ParentCenter,
	} 

	#endregion
}
