namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Represents the position of the popup window.
	///</summary>

	public enum DropDownPosition
	{
		/// <summary>
		/// Represents the automatic continuation of the content.
		/// </summary>
		Auto, 
		/// <summary>
		/// Represents the left aligning.
		/// </summary>
		Left,
		/// <summary>
		/// Represents the right aligning.
		/// </summary>
		Right,
		/// <summary>
		/// Represents the above aligning.
		/// </summary>
		Top,
		/// <summary>
		/// Represents the under aligning.
		/// </summary>
		Bottom
	}

	#endregion
}
