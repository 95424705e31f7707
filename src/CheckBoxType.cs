namespace Renvaren.UIElements
{
	/// <summary>
	/// Index of a check box or switch button state image; the value is the slot in the state icon array.
	/// </summary>
	public enum CheckBoxType
	{
		Checked,
		Unchecked,
		Disabled,
		Indeterminated
	}
}
