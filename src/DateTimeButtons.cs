namespace Renvaren.UIElements
{
	#region Element Enums
	///<summary>
	///Possible formats of the buttons choise for the <see cref="DatePicker"/>
	///</summary>

	public enum DateTimeButtons
	{
		/// <summary>
		/// Default is -1 and differs from None (0), which shows no buttons at all.
		/// </summary>
		Default=-1,
		/// <summary>
		/// No visible buttons
		/// </summary>
		None=0,
		/// <summary>
		/// One disabled button
		/// </summary>
		Button_None=1,
		/// <summary>
		/// Two buttons - OK, Cancel
		/// </summary>
		Buttons_OKCancel=2,
		/// <summary>
		/// Three buttons - OK, Today, Cancel
		/// </summary>
		Buttons_OKTodayCancel=3,
		/// <summary>
		/// Three buttons - OK, Disabled button, Cancel
		/// </summary>
		Buttons_OKNoneCancel=4,
		/// <summary>
		/// Two buttons - Disabled button, Today 
		/// </summary>
		Buttons_NoneToday=5,
	};

	#endregion
}
