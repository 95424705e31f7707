namespace Renvaren.UIElements
{
    /// <summary>
    /// Defines the allowable states of a check box or check menu item.
    /// </summary>
    public enum CheckState
    {
        /// <summary>
        /// The CheckBox or CheckMenuItem is unchecked.
        /// </summary>
        Unchecked,
        /// <summary>
        /// The CheckBox of CheckMenuItem is checked.
        /// </summary>
        Checked,
        /// <summary>
        /// The CheckBox of CheckMenuItem is indeterminate.
        /// </summary>
        Indeterminate
    }
}
