namespace Renvaren.UIElements
{
	#region Element Enums
	///<summary>
	///Possible types of the adornment.
	///</summary>
	public enum AdornmentType
	{
		/// <summary>
		/// Represent the right arrow adornment
		/// </summary>
		RightArrow,

		/// <summary>
		/// Represent the up arrow adornment
		/// </summary>
		UpArrow,
		
		/// <summary>
		/// Represent the left arrow adornment
		/// </summary>
		LeftArrow,
		
		/// <summary>
		/// Represent the down arrow adornment
		/// </summary>
		DownArrow,

		/// <summary>
		/// Represent the plus adornment
		/// </summary>
		Plus,

		/// <summary>
		/// Represent the minus adornment
		/// </summary>
		Minus,

		/// <summary>
		/// Represent the text adornment
		/// </summary>
		Text,

	    /// <summary>
	    /// Represent the none adornment
	    /// </summary>
	    None,
	};

	#endregion
}
