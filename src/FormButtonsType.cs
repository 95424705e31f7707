namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the method that will handle the form button pressed event.
	/// </summary>
	public delegate void FormButtonPressedHandler(object sender, FormButtonPressedEventArgs e);

	#region Element Enums

	///<summary>
	///Represents a types of buttons in form.
	///</summary>
	public enum FormButtonsType 
	{
	    /// <summary>
		/// Represents the OK button.
		/// </summary>
		ButtonOK,	
		/// <summary>
		/// Represents the Cancel button.
		/// </summary>
		ButtonCancel,	
		/// <summary>
		///Represents the first custom button.
		/// </summary>
		ButtonCustom1, 		
		/// <summary>
		///Represents the second custom button.
		/// </summary>
		ButtonCustom2,		
	} 

	#endregion
}
