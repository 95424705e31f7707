namespace Renvaren.UIElements
{
	/// <summary>
	/// Predefined actions a text box button can run on its text box.
	/// </summary>
	public enum TextBoxAction
	{
		None,
		Clear,
		Select,
		Copy,
		Cut,
		Paste
	}

	/// <summary>
	/// When a text box button is shown, depending on whether the text box holds text.
	/// </summary>
	public enum UITextBoxButtonVisibleMode
	{
		/// <summary>Always shown.</summary>
		Always,
		/// <summary>Never shown.</summary>
		Never,
		/// <summary>Shown only while the text box holds text.</summary>
		WhileEditing,
		/// <summary>Shown only while the text box is empty.</summary>
		UnlessEditing
	}

	/// <summary>
	/// Case of the characters accepted by a text box; Numeric accepts digits only.
	/// </summary>
	public enum UITextBoxCharacterCasing
	{
		Normal,
		Lower,
		Upper,
		Numeric
	}

	/// <summary>
	/// When the default text of an empty text box is shown.
	/// </summary>
	public enum UITextBoxDefaultTextVisibleMode
	{
		/// <summary>Shown while the empty text box has no focus.</summary>
		UnlessFocused,
		/// <summary>Shown while the text box is empty, focused or not.</summary>
		UnlessEditing
	}

	/// <summary>
	/// How text selection by mouse starts in a text box.
	/// </summary>
	public enum UITextBoxSelectionMode
	{
		/// <summary>A double click starts the selection.</summary>
		DoubleClick,
		/// <summary>Every press starts the selection.</summary>
		Always,
		/// <summary>The mouse never starts a selection.</summary>
		Never,
		/// <summary>A press does not start a selection, a selection already running goes on.</summary>
		AutoOff
	}

	/// <summary>
	/// Represents the method that handles the events of text box buttons.
	/// </summary>
	public delegate void UITextBoxButtonEventHandler(object sender, UITextBoxButtonEventArgs e);
}
