namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Represents the display options for the form.
	///</summary>

	public enum FormLocationType 
	{
	    /// <summary>
		/// Represents the top range the screen, left and right  - Windows Mobile form like.
		/// </summary>
		Default = 0,        
	    /// <summary>
		/// Represents the form borders which are fit according to the parent area.
		/// </summary>
		FitFormToParentsArea,    
		/// <summary>
		/// Represents the form borders which are fit according to the top range the screen, left and right is modal.
		/// </summary>
		FitFormToOptionViewArea,   
	} 

	#endregion
}
