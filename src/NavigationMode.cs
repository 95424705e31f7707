namespace Renvaren.UIElements
{
	#region Element Enums

	/// <summary>
	/// Describes which individual Options are shown.
	/// </summary>
	/// <remarks>
	/// If you define dozens of descriptor Options, setting a NavigationMode may allow a better view of how all the Options are arranged and chosing a right one.
	/// </remarks>
	public enum NavigationMode : int
	{
		/// <summary>
		/// OptionForm is displayed in normal mode.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Defines the option focus in the way where the centered item is the selected one. Vertical scrolling is not allowed.
		/// </summary>
		CenteredOneItem = 1,
		/// <summary>
		/// Defines the option focus in the way where the centered item is the selected one. Vertical scrolling is allowed.
		/// </summary>
		CenteredThreeItems = 2,
		/// <summary>
		/// Defines the option focus in the way where the centered item is the selected one. Vertical scrolling is allowed.
		/// </summary>
		CenteredItems = 3,
	}
	#endregion
}
