namespace Renvaren.UIElements
{
	#region Element Enums
	///<summary>
	///Possible formats of the date and time title for the software calendar.
	///</summary>

	public enum DateTimeTitleMode
	{
		/// <summary>
		/// Default is -1, so the members after it count from None = 0 up to Custom = 4.
		/// </summary>
		Default=-1,
		/// <summary>
		///No visible date title
		/// </summary>
		None,
		/// <summary>
		///Only visible current date
		/// </summary>
		CurrentDate,
		/// <summary>
		///Only visible time in format hh:mm:ss
		/// </summary>
		CurrentTime,
		/// <summary>
		///Only visible name of selected day
		/// </summary>
		DayName,
		/// <summary>
		///User defined date and time format
		/// </summary>
		Custom,
	};

	#endregion
}
