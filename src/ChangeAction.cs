namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Represents the possible actions that may cause the content to change.
	///</summary>
	
	public enum ChangeAction
	{
		///<summary>
		///Nothing is changed
		///</summary>
		None,
		///<summary>
		///Changed by mouse
		///</summary>
		Mouse,
		///<summary>
		///Changed by key
		///</summary>
		Key,
		///<summary>
		///Changed by pressing the return key
		///</summary>
		Return = 130,
	}

	#endregion

}
