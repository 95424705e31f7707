namespace Renvaren.UIElements
{
    /// <summary>
    /// Determines gesture direction.
    /// </summary>
    public enum GestureDirection
    {
        /// <summary>
        /// Notspecific mouse gesture.
        /// </summary>
        None,
        /// <summary>
        /// Horizontal touch gesture.
        /// </summary>
        HorizontalTouch,
        /// <summary>
        /// Vertical touch gesture.
        /// </summary>
        VerticalTouch,
        /// <summary>
        /// Mouse gesture with direction. Useful for flicking.
        /// </summary>
        TouchMove,
    }
}
