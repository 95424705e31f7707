/*
 * A control that shows one image, set directly through Image or loaded through ImageSource from a
 * base64 string or char array, byte array, stream or file path as chosen by ImageSourceType.
 * _DisposeImage records whether the control created the current bitmap and must dispose it on
 * replacement or Dispose. ImageSourceType has to be assigned before ImageSource, because the
 * ImageSource setter switches on it. OnPaint draws Image, or DefaultImage when there is none, laid
 * out by ImageSizeMode through the shared color-key ImageAttributes. ImageSizeMode and AutoSize
 * are kept in step both ways.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.IO;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	public class UIImage : UIControl
	{
		[System.Xml.Serialization.XmlAttribute, System.ComponentModel.Category("Appearance"), System.ComponentModel.DefaultValue(ImageSizeMode.CenterImage)]
		public ImageSizeMode ImageSizeMode
		{
			get { return this._sizeMode; }
			set
			{
				// Assigning AutoSize here reaches OnAutoSizeChanged's rules with _sizeMode already
				// updated, so the two stay consistent.
				if (this._sizeMode != value)
				{
					_sizeMode = value;
					SetAutoSizeInvalid();
					AutoSize = (_sizeMode == ImageSizeMode.AutoSize);
					Invalidate();
				}
			}
		}

		[System.ComponentModel.Category("Appearance"), System.ComponentModel.Bindable(true)]
		public Image Image
		{
			get { return this._Image; }
			set
			{
				// The dispose flag is cleared below because an image handed in from outside is
				// owned by the caller; loaders that create a bitmap set it back to true only after
				// this setter runs.
				if (object.Equals(this._Image, value)) return;
				if (this._Image != null && _DisposeImage)
					this._Image.Dispose();
				_DisposeImage = false;
				this._Image = value;
				// The desired content size follows the image's size only in AutoSize mode, so only
				// then is it marked stale.
				if (AutoSize)
					SetAutoSizeInvalid();
				Invalidate();
			}
		}

		/// <summary>
		/// ShouldSerializeImage and ResetImage follow the component-model naming pattern that
		/// designers use to decide whether to persist and how to clear the property.
		/// </summary>
		protected virtual bool ShouldSerializeImage()
		{
			return Image != null;
		}
		public virtual void ResetImage()
		{
			Image = null;
		}

		[System.ComponentModel.Category("Appearance"), 
		System.ComponentModel.Description("Indicates whether specified color should be used as transparent."),
		System.ComponentModel.DefaultValue(typeof(Color), "Transparent"), 
		System.Xml.Serialization.XmlAttribute]
		public Color ImageTransparentColor
		{
			get { return this.m_imageTransparentColor; }
			set
			{
				if (value != this.m_imageTransparentColor)
				{
					// An empty color is stored as Transparent; SetColorKey with equal low and high
					// keys makes exactly that one color transparent in every later draw.
					value = value.IsEmpty ? Color.Transparent : value;
					this.m_imageTransparentColor = value;
					// The attributes are created on first use, so until this setter runs the draw
					// calls receive null.
					if (this.m_imageAttributes == null)
					{
						this.m_imageAttributes = new ImageAttributes();
					}
					this.m_imageAttributes.SetColorKey(value, value);
					Invalidate();
				}
			}
		}

		[System.ComponentModel.Category("Appearance")]
		public Image DefaultImage
		{
			get { return _DefaultImage; }
			set
			{
				this._DefaultImage = value;
				// A repaint is only needed when the default image is the one being shown.
				if (_Image == null || _Image.Width == 0)
					Invalidate();
			}
		}
		protected virtual bool ShouldSerializeDefaultImage()
		{
			return DefaultImage != null;
		}
		public virtual void ResetDefaultImage()
		{
			DefaultImage = null;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.DefaultValue(ImageSourceType.Image)]
		public ImageSourceType ImageSourceType
		{
			get { return _ImageSourceType; }
			set { _ImageSourceType = value; }		
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object ImageSource
		{
			get
			{
				// Only a weak reference is kept, so this can return null after a non-null set once
				// the source has been collected.
				if (_ImageSource == null || !_ImageSource.IsAlive)
					return null;
				return _ImageSource.Target;
			}
			set
			{
				// An owned image is disposed and _Image nulled directly, so the Image setter below
				// does not dispose it a second time; an image the caller owns is left in place if
				// the new value loads nothing.
				if (_Image != null && _DisposeImage)
				{
					_Image.Dispose();
					_Image = null;
				}
				_ImageSource = null;
				object source = value;
				// A null value only clears the stored source and leaves the shown image alone.
				if (source != null)
				{
					_ImageSource = new WeakReference(source);

					switch (_ImageSourceType)
					{
						case ImageSourceType.Image:
							if (source is Image)
							{
								_DisposeImage = false;
								this.Image = (Image)source;
								break;
							}
							goto default;
						// Empty text or arrays break out without loading; otherwise the decoded
						// bytes fall through to the ByteArray case, and a decode failure is
						// rethrown with a message naming the source type.
						case ImageSourceType.Base64:
							try
							{
								if (source is String)
								{
									String sourceString = (String)source;
									if (sourceString == String.Empty) break;
									source = Convert.FromBase64String(sourceString);
								}
								else if (source is Char[])
								{
									Char[] sourceChars = (Char[])source;
									if (sourceChars.Length == 0) break;
									source = Convert.FromBase64CharArray(sourceChars, 0, sourceChars.Length);
								}
								else goto default;
							}
							catch (System.FormatException)
							{
								throw new System.FormatException("ImageSourceType is set to ImageSourceType.Base64 and the value is not in base 64 format.");
							}
							goto case ImageSourceType.ByteArray;
						// A byte array is wrapped in a stream that is never closed, since a GDI+
						// bitmap built from a stream needs that stream for its whole lifetime.
						case ImageSourceType.ByteArray:
							if (source is byte[])
							{
								byte[] sourceBytes = (byte[])source;
								if (sourceBytes.Length == 0) break;
								source = new MemoryStream(sourceBytes);
							}
							goto case ImageSourceType.Stream;
						case ImageSourceType.Stream:
							if (source is Stream)
							{
								// The flag is set after assigning Image because that setter resets
								// it to false; in the other order an owned bitmap would never be
								// disposed.
								this.Image = new Bitmap((Stream)source); 
								_DisposeImage = true;
							}
							else goto default;
							break;
						case ImageSourceType.FilePath:
							if (source is String)
							{
								string imageFilePath = (String)source;
								// An empty path leaves the image as it was; a path that does not
								// exist shows DefaultImage, which stays owned by the caller.
								if (imageFilePath != String.Empty)
								{
									if (File.Exists(imageFilePath))
									{
										this.Image = new Bitmap(imageFilePath);
										_DisposeImage = true;
									}
									else
									{
										_DisposeImage = false;
										this.Image = this.DefaultImage;
									}
								}
								break;
							}
							goto default;
						// Reached by any value whose type does not match the selected source type,
						// including a non-stream arriving through the ByteArray chain.
						default:
							throw new ArgumentException(String.Format("Specified object type {0} does not correspond to current ImageSourceType which is {1}", value != null ? value.GetType().FullName : "(null)", _ImageSourceType));
					}
				}
			}
		}

		#region Implementation
		private bool _DisposeImage;
		private Image _Image;
		private ImageAttributes m_imageAttributes = null;
		private Image _DefaultImage;
		private ImageSourceType _ImageSourceType = ImageSourceType.Image;
		private WeakReference _ImageSource;
		private ImageSizeMode _sizeMode = ImageSizeMode.CenterImage;
		private System.Drawing.Color m_imageTransparentColor = Color.Transparent;

		public UIImage()
		{
			SetFlags(ElementInternalFlags.TransparentMouse, ElementInternalFlags.IsFocusable | ElementInternalFlags.TransparentMouse | ElementInternalFlags.IsTabStop);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only a bitmap this control created is disposed; the attributes always are, since
				// this control creates them.
				if (_Image != null && _DisposeImage)
					_Image.Dispose();

				if (m_imageAttributes != null)
				{
					m_imageAttributes.Dispose();
					m_imageAttributes = null;
				}
				_Image = null;
			}
			_ImageSource = null;
			base.Dispose(disposing);
		}

		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// A zero-width image counts as missing, so DefaultImage is drawn instead.
			Image image = _Image;

			Size size = rect.Size;
			if (size.Width <= 0 || size.Height <= 0)
				return;

			if (image == null || image.Width == 0)
				image = _DefaultImage;

			if (image != null && image.Width > 0)
			{
				Size imgSize = image.Size;

				switch (_sizeMode)
				{
					case ImageSizeMode.Normal:
					case ImageSizeMode.AutoSize:
						{
							// Normal and AutoSize draw at natural size from the top-left,
							// cropping the right and bottom edges to the area.
							if (imgSize.Width > size.Width)
								imgSize.Width = size.Width;
							if (imgSize.Height > size.Height)
								imgSize.Height = size.Height;

							GraphicsEx.DrawImageEx(e.Graphics, image,
								new Rectangle(rect.X, rect.Y, imgSize.Width, imgSize.Height),
								new Rectangle(0, 0, imgSize.Width, imgSize.Height),
								this.m_imageAttributes);
						}
						break;
					// Scales by the smaller ratio to keep the aspect, enlarging or shrinking, then
					// centers; a 200x100 image in a 100x100 area gets scale 0.5, is drawn 100x50
					// and is placed 25 pixels down.
					case ImageSizeMode.Fit:
						Size r = rect.Size;
						double scale = Math.Min((double)r.Width / (double)imgSize.Width, (double)r.Height / (double)imgSize.Height);
						Rectangle tr = new Rectangle(0, 0, (int)(imgSize.Width * scale), (int)(imgSize.Height * scale));
						tr.Location = new Point(rect.Left + (rect.Width - tr.Width) / 2, rect.Top + (rect.Height - tr.Height) / 2);
						GraphicsEx.DrawImageEx(e.Graphics, image, tr, new Rectangle(0, 0, imgSize.Width, imgSize.Height), this.m_imageAttributes);
						break;
					case ImageSizeMode.CenterImage:
						Point imgLocation = Point.Empty;
						Point imgDisplayLocation = rect.Location;

						// On each axis a larger image is cropped to its middle and a smaller one
						// is centered; a 300-pixel-wide image in a 100-pixel area uses source X
						// 100, width 100.
						if (imgSize.Width > size.Width)
						{
							imgLocation.X = (imgSize.Width - size.Width) / 2;
							imgSize.Width = size.Width;
						}
						else
							imgDisplayLocation.X += (size.Width - imgSize.Width) / 2;

						if (imgSize.Height > size.Height)
						{
							imgLocation.Y = (imgSize.Height - size.Height) / 2;
							imgSize.Height = size.Height;
						}
						else
							imgDisplayLocation.Y += (size.Height - imgSize.Height) / 2;

						GraphicsEx.DrawImageEx(e.Graphics, image,
							new Rectangle(imgDisplayLocation.X, imgDisplayLocation.Y, imgSize.Width, imgSize.Height),
							new Rectangle(imgLocation.X, imgLocation.Y, imgSize.Width, imgSize.Height),
							this.m_imageAttributes);
						break;
					case ImageSizeMode.StretchImage:
						// The whole image is stretched to the area, ignoring its aspect ratio.
						GraphicsEx.DrawImageEx(e.Graphics, image, rect, new Rectangle(0, 0, imgSize.Width, imgSize.Height), this.m_imageAttributes);
						break;
					// Same smaller-ratio scale as Fit but anchored at the top-left; 200x100 in
					// 100x100 draws 100x50 at the area's corner.
					default://zoom
						float zoomScale = (float)size.Width / imgSize.Width;
						float vScale = (float)size.Height / imgSize.Height;
						if (zoomScale > vScale)
							zoomScale = vScale;
						GraphicsEx.DrawImageEx(e.Graphics, image,
							new Rectangle(rect.Left, rect.Top, (int)(zoomScale * imgSize.Width), (int)(zoomScale * imgSize.Height)),
							new Rectangle(0, 0, imgSize.Width, imgSize.Height),
							this.m_imageAttributes);
						break;
				}
			}
		}

		protected internal override Size DefaultSize
		{
			get { return new Size(100, 100); }
		}

		/// <summary>
		/// Only the real image sizes the control; DefaultImage is not considered.
		/// </summary>
		protected override Size OnCalculateDesiredContentSize()
		{
			if (_Image != null && _Image.Width > 0)
				return _Image.Size;

			return base.OnCalculateDesiredContentSize();
		}

		/// <summary>
		/// Turning AutoSize off while in AutoSize mode falls back to CenterImage, and turning it on
		/// switches the mode to AutoSize.
		/// </summary>
		protected override void OnAutoSizeChanged()
		{
			base.OnAutoSizeChanged();

			if (_sizeMode == ImageSizeMode.AutoSize && !AutoSize)
				_sizeMode = ImageSizeMode.CenterImage;
			if (_sizeMode != ImageSizeMode.AutoSize && AutoSize)
				_sizeMode = ImageSizeMode.AutoSize;
		}

		/// <summary>
		/// Text, text alignment, font and fore color are hidden from the designer because painting
		/// draws no text; AutoSize is hidden because ImageSizeMode drives it.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Renvaren.Drawing.Alignment TextAlignment
		{
			get { return base.TextAlignment; }
			set { base.TextAlignment = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		new public bool AutoSize
		{
			get { return base.AutoSize; }
			set { base.AutoSize = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Font Font
		{
			get { return base.Font; }
			set { base.Font = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		new public Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}
		#endregion
	}
}
