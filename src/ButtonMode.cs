namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Describes how should the HandleClick be handled in Buttons.
	///</summary>
	
	public enum ButtonMode 
	{
		///<summary>
		///No <see cref="ButtonBase.HandleClick"/> is required.
		///</summary>
		Default = 0,
		///<summary>
		///Buttons are handed as <see cref="CheckBox"></see>.
		///</summary>
		SegmentedCheckBox = 1,
		///<summary>
		///Buttons are handed as <see cref="RadioButton"></see>.		
		///</summary>
		SegmentedRadioButton = 2
	} 

	#endregion
}
