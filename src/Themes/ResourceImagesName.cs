namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Names of the images embedded as resources; the name is the resource name after "Controls.".
	/// </summary>
	internal enum ResourceImagesName
	{
		ArrowRight,
		RollerGlass,
	}
}
