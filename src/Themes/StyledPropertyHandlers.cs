namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Reads a styled property value from a component.
	/// </summary>
	public delegate object GetValueHandler(object component);

	/// <summary>
	/// Writes a styled property value to a component.
	/// </summary>
	public delegate void SetValueHandler(object component, object value);
}
