namespace Renvaren.UIElements
{
    #region Element Enums

    /// <summary>
    /// Specifies how the image is laid out in the background.
    /// </summary>
    public enum ImageLayout
    {
        /// <summary>
        /// The background is not modified.
        /// </summary>
        None,

        /// <summary>
        /// The image is repeated until the background is covered.
        /// </summary>
        Tile,

        /// <summary>
        /// The image is centered vertically and horizontally.
        /// </summary>
        Center,

        /// <summary>
        /// The image is streched to fill the background exactly.
        /// </summary>
        Stretch,

        /// <summary>
        /// The image is resized until it is entirely contained by the background.
        /// </summary>
        Fit = 5,

        /// <summary>
        /// The image is resized until it completely covers the background.
        /// </summary>
        Fill = 6,
    }

    #endregion
}
