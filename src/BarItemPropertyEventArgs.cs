namespace Renvaren.UIElements
{
	#region Bar enums

    /// <summary>
    /// Represents the method that will handle the BarItemPropertyChange event of an Bar items.
    /// </summary>
    /// <param name="sender">Item object.</param>
    /// <param name="e">Information about the event.</param>
    /// <remarks>Always use the <see cref="BarItemPropertyChangedEventArgs"/>
    /// class when implementing this event handler type.</remarks>
    public delegate void BarItemPropertyChangedEventHandler(object sender, BarItemPropertyChangedEventArgs e);

	/// <summary>
	/// Specifies identifiers indicating the name of the <see cref="MenuItem"/> property which changed.
	/// </summary>
	public enum BarItemPropertyName
	{     
		/// <summary>
		///  Check.
		/// </summary>
		Check,        
		/// <summary>
		///  Enabled.
		/// </summary>
		Enabled,		
        /// <summary>
        ///  Visible.
        /// </summary>
        Visible,		
        /// <summary>
		///  Text.
		/// </summary>
		Text,		
		/// <summary>
		///  StateImage.
		/// </summary>
		StateImage,
		/// <summary>
		///  TransparentColor.
		/// </summary>
		ImageTransparentColor,
		///	<summary>
		///	 ImageList.
		///	</summary>
		ImageList,
	}
	#endregion
		

}
