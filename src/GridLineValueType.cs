namespace Renvaren.UIElements
{
	#region Element Enums

	/// <summary>
	/// Represent a value type for the grid line size
	/// </summary>
	public enum GridLineValueType
	{
		/// <summary>
		/// Precentage of adding size to the size of element.
		/// </summary>
		Percentage=0,
		/// <summary>
		/// Absulute size of grid line.
		/// </summary>
		Absolute,
	} 

	#endregion
}
