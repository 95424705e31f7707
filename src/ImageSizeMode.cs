namespace Renvaren.UIElements
{
	#region Element Enums

	/// <summary>
	/// Defines the how the image will be displayed in the container.
	/// </summary>
	public enum ImageSizeMode 
	{
		/// <summary>
		/// The image is placed in the top-left corner of the PictureBox. 
		/// </summary> 
		Normal,

		/// <summary>
		/// The image is stretched or shrunk to fit the size of the <see cref="PictureBox"/>.
		/// </summary>
		StretchImage,
		/// <summary>
		/// The <see cref="PictureBox"/> is sized to equal the size of the image that it contains. 
		/// </summary>
		AutoSize,
		/// <summary>
		/// The image is displayed in the center if the <see cref="PictureBox"/> is larger than the image.
		/// </summary>
		CenterImage,

		/// <summary>
		/// If you display an entire image that is larger than the <see cref="PictureBox"/>, 
		/// then the <see cref="PictureBox"/> displays the image in its respective top-left corner,
		/// clipping the entire right and bottom side of the image.
		/// </summary>
		Zoom,
		/// <summary>
		/// If you display an entire image that is larger than the <see cref="PictureBox"/>,
		/// then the <see cref="PictureBox"/> displays the image in its entirety by scaling the image
		/// down to fit in the displayed area.
		/// </summary>
		Fit,
	}

    /// <summary>
    /// Indicates the source type of the image.
    /// </summary>
    public enum ImageSourceType
    {
        /// <summary>
        /// Image object.
        /// </summary>
        Image,
        /// <summary>
        /// Unmanaged data stream.
        /// </summary>
        Stream,
        /// <summary>
        /// Managed data array.
        /// </summary>
        ByteArray,
        /// <summary>
        /// File path for the image file.
        /// </summary>
        FilePath,
        /// <summary>
        /// Base64 as string.
        /// </summary>
        Base64

    }
	#endregion
}
