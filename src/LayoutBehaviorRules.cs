namespace Renvaren.UIElements
{

    #region Element Enums

    /// <summary>
    /// Specifies whether the contents size or locationis fixed.
    /// </summary>
    /// <remarks>
    /// You can say, for example, that the contents width or height is fixed, but the depth is sizeable.
    /// </remarks>
    public enum LayoutBehaviorRules
    {
        /// <summary>
        /// No rules are applied.
        /// </summary>
        None = 0x00,
        
		/// <summary>
        /// The content's width is sizeable by endusers.
        /// </summary>
        HorizontalSizeable = 0x01,
        
		/// <summary>
        /// The content's height is sizeable by endusers.
        /// </summary>
        VerticalSizeable = 0x02,
        
		/// <summary>
        /// The content is resizable (X and Y) by endusers.
        /// </summary>
        Sizeable = 0x03,
        
		/// <summary>
        /// The X content's position is moveable by endusers.
        /// </summary>
        HorizontalMoveable = 0x04,
        
		/// <summary>
        /// The Y content's position is moveable by endusers.
        /// </summary>
        VerticalMoveable = 0x08,
        
		/// <summary>
        /// The content's position is moveable by endusers.
        /// </summary>
        Moveable = 0x0C,
        
		/// <summary>
        /// The content is moveable and sizeable by endusers.
        /// </summary>
        MoveableAndSizeable = 0x0F,
    }
#endregion
}
