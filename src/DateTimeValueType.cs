using System;

namespace Renvaren.UIElements
{
	#region Element Enums

	///<summary>
	///Represent a value type of DateTime.
	///</summary>
	///<seealso cref="IDateTimeElement"/>
	

	public enum DateTimeValueType {
		None = 0,
		Year = 1,
		Month = 2,		
		Day = 3,		
		MonthDay = 4,		
		Hour = 5,
        /// <summary>
        /// Minute and Second take 6 and 7, just below AMPM = 8.
        /// </summary>
        Minute,
        Second,
		AMPM = 8,
	};

	#endregion
}
