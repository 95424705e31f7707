#region Element enum
namespace Renvaren.UIElements
{
	/// <summary>
	/// Describes how dismissal of dialog box is made.
	/// </summary>
	public enum ColorFormClose : int
	{
		/// <summary>
		/// Dialog is dismissed after color has been selected from list.
		/// </summary>
		AutoClose = 0,
		/// <summary>
		/// Dialog is dismissed after color has been selected from list or Close button has been clicked.
		/// </summary>
		CloseBySelectionAndCloseButton = 1,
		/// <summary>
		/// Dialog is dismissed after OK or Cancal button has been clicked.
		/// </summary>
		CloseByOKCancel = 2,
	}
	/// <summary>
	/// Describes the mode of <see cref="ColorPicker"/>.
	/// </summary>
	public enum ColorPickerMode : int
	{
		/// <summary>
		/// Colors are displayed as simple color list.
		/// </summary>
		SimpleList = 0,
        /// <summary>
        /// Colors are displayed as color sets.
        /// </summary>
        ColorSets = 1,
        /// <summary>
        /// Colors are displayed as matrix using font color and background color.
        /// </summary>
        UserDefined = 2,
	}
}
#endregion
