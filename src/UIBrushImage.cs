using System.ComponentModel;
using System.Drawing;

namespace Renvaren.UIElements
{
	public partial class UIBrush
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBrush"/> class, with the specified image.
		/// </summary>
		/// <param name="image">The image used to draw the background.</param>
		public UIBrush(Image image)
		{
			// The ImageBrush accessor is assumed to create the image holder. The image is stored
			// through SetImage, which also updates the image bits in m_flags.
			ImageBrush.SetImage(image, ref m_flags);
		}

		static public bool IsImageBrush(UIBrush b)
		{
			return b != null && (b.m_flags & BrushFlags.HasImage) != 0;
		}
		/// <summary>
		/// Gets or sets the image for the brush. The default setting is null.
		/// If image is defined, the <see cref="P:Renvaren.UIElements.UIBrush.DisableBorderScale"/> property is automatically set to true.
		/// </summary>	
		public Image Image
		{
			get
			{
				if (m_imageBrush == null)
					return null;
				return m_imageBrush.m_image;
			}
			set
			{
				// SetImage updates the image bits in m_flags and returns true only for a real
				// change.
				if (ImageBrush.SetImage(value, ref m_flags))
					this.OnPropertyChanged(BrushProperty.Image);
			}
		}

		/// <summary>
		/// This API supports the .Net Compact Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		/// <returns>Returns true if the image should be serialized, else false.</returns>		
		protected internal bool ShouldSerializeImage()
		{
			return (m_flags & BrushFlags.ImageCreated) == 0 && m_imageBrush != null && m_imageBrush.m_image != null;
		}
		/// <summary>
		/// Resets the underlying property back to default value.
		/// </summary>
		/// <seealso cref="M:Image"/>		
		public void ResetImage()
		{
			if (m_imageBrush != null)
				if (m_imageBrush.ResetImage(ref m_flags))
					this.OnPropertyChanged(BrushProperty.Image);
			// The image bits are cleared even when there is no image brush, so the flags stay
			// consistent.
			m_flags &= ~(BrushFlags.HasImage | BrushFlags.ImageCreated);
		}
		/// <summary>
		/// Gets or sets a values indicating whether image will be disposed when the brush is disposed.
		/// </summary>	
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool SharedImage
		{
			get { return (m_flags & BrushFlags.ImageShared) != 0; }
			set
			{
				// The flag only marks ownership; it does not dispose or copy the image itself.
				if (value)
					m_flags |= BrushFlags.ImageShared;
				else
					m_flags &= ~BrushFlags.ImageShared;
			}
		}
		/// <summary>
		/// The properties of image that is displayed by the brush.
		/// </summary>	
		[RefreshProperties(RefreshProperties.Repaint)]
		public ImageBrushProperties ImageBrushProperties
		{
			get
			{
				if (m_imageBrush == null)
					return ImageBrushProperties.Empty;
				return m_imageBrush.m_imageBrushProperties;
			}
			set
			{
				ImageBrush.m_imageBrushProperties = value;
			}
		}
		internal void SetImageBrushPropertiesAsScaled(ImageBrushProperties value)
		{
			// Marking the block as already scaled stops Scale from multiplying these values again.
			m_flags |= BrushFlags.RepeatScaled;
			ImageBrush.m_imageBrushProperties = value;
		}
		/// <summary>
		/// This API supports the .Net Compact Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		/// <returns>Returns true if the image properties should be serialized, else false.</returns>			
		protected internal bool ShouldSerializeImageBrushProperties()
		{
			if ((m_flags & BrushFlags.ImageCreated) == 0)
				return !ImageBrushProperties.IsEmpty;
			return false;
		}
		/// <summary>
		/// Resets the underlying property back to default value.
		/// </summary>
		/// <seealso cref="M:ImageBrushProperties"/>			
		public void ResetImageBrushProperties()
		{
			this.ImageBrushProperties = ImageBrushProperties.Empty;
		}
		/// <summary>
		/// Gets or sets the image drawing style such as Tile, Stretch, Center or Zoom, depending upon ImageAlign type. 
		/// If ImageAlign style is used the Backcolor of the brush need to be set to Color.Transparent.
		/// </summary>
		public ImageLayout ImageLayout
		{
			get
			{
				if (m_imageBrush == null)
					return ImageLayout.Tile;
				return m_imageBrush.m_imageLyout;
			}
			set
			{
				// Setting the default Tile with no image brush creates nothing, so an image-less
				// brush stays light.
				if (m_imageBrush == null && value == ImageLayout.Tile)
					return;
				// Any other value creates the image holder through ImageBrush, so the null check
				// before the write can never fail.
				if (ImageBrush.m_imageLyout != value)
				{
					m_imageBrush.m_imageLyout = value;
					this.OnPropertyChanged(BrushProperty.ImageLayout);
				}
			}
		}
		/// <summary>
		/// This API supports the .Net Compact Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		/// <returns>Returns true if the image layout should be serialized, else false.</returns>
		protected internal bool ShouldSerializeImageLayout()
		{
			return m_imageBrush != null && m_imageBrush.m_imageLyout != ImageLayout.Tile;
		}
		/// <summary>
		/// Resets the underlying property back to default value.
		/// </summary>
		/// <seealso cref="M:ImageLayout"/>
		public void ResetImageLayout()
		{
			this.ImageLayout = ImageLayout.Tile;
		}
	}
}
