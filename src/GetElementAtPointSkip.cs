namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Represents a the option to start searching from.
	///</summary>
	public enum GetElementAtPointSkip
	{
		/// <summary>
		/// Represents starting searching from the root.
		/// </summary>
		None,
		/// <summary>
		/// Represents starting searching from the element that is visible.
		/// </summary>
		Invisible,
		/// <summary>
		/// Represents starting searching from the element that is disabled.
		/// </summary>
		Disabled,
		/// <summary>
		/// Represents starting searching from the element that is transparent on the mouse.
		/// </summary>
		Transparent, 
	}
	#endregion
}
