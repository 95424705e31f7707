namespace Renvaren.UIElements.Controls
{
	/// <summary>
	/// Kind of panel hosted by a UIElementPanelControl.
	/// </summary>
	public enum PanelType
	{
		Panel,
		StackPanel,
		WrapPanel,
		UniformGrid,
		Grid
	}
}
