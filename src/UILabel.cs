using System;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Forms;

using Renvaren.Controls;
using Renvaren.Drawing;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a label element that can display text.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The UILabel class represents a display-only element that has no
	/// user interface.
	/// </para>
	/// <para>
	/// The label element displays text that the user cannot edit. You can
	/// use the label element to display a caption that identifies other
	/// elements. The label element can also automatically resize
	/// itself to fit its contents. For example, if you change the text
	/// displayed by the label element, the label element updates its
	/// width to provide just enough space to display all of its text.
	/// </para>
	/// </remarks>
	public class UILabel : UIControl
	{
		/// <summary>
		/// Created lazily by StateImages or GetUIIcon. Getters that only read return defaults while
		/// it is null, so reading a property never allocates it.
		/// </summary>
		internal UIStateIcons m_stateImages;
		/// <summary>
		/// Label-specific bits kept apart from the element flags. All bits clear means word wrap on
		/// and no ellipsis.
		/// </summary>
		internal LabelInternalFlags m_privateLabelFlags;
		/// <summary>
		/// Private field to cache format string.
		/// </summary>
		private string m_formatString = "{0}";
		/// <summary>
		/// Added to measured text size and removed again from the drawing rectangle, so measuring
		/// and painting agree.
		/// </summary>
		private Thickness m_textPadding = Thickness.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="UILabel"/> class.
		/// </summary>
		public UILabel()
			: base(null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UILabel"/> class.
		/// </summary>
		/// <param name="style">Application style in which will element use.</param>
		/// <param name="name">The name used to identify element in designer.</param>
		internal UILabel(UIStyle style, string name)
			: base(style, name)
		{
			// Only this constructor sets the layout rules; the public parameterless one leaves
			// them to the base.
			this.m_layoutRules = LayoutBehaviorRules.Moveable;
		}

		internal override ElementInternalFlags DefaultFlags()
		{
			// TransparentMouse leaves mouse input to what lies beneath a plain label. The link
			// label overrides this so it can take clicks.
			return ElementInternalFlags.TransparentMouse | ElementInternalFlags.AutoSizeMode;
		}

		#region Dispose

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			// State images are released only on explicit disposal. Clearing the field lets a later
			// lazy access build a fresh set instead of using a disposed one.
			if (disposing)
			{
				if (this.m_stateImages != null)
				{
					this.m_stateImages.Dispose();
					this.m_stateImages = null;
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Gets the text that was converted by the <see cref="UILabel.TextFormat"/>.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Use <see cref="UILabel.TextFormat"/> property to format <see cref="UIControl.Text"/> property.
		/// </para>
		/// </remarks>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string DisplayText
		{
			get
			{
				// The formatted string is cached. Anything that changes the format must null
				// m_displayText, or the old text keeps being shown.
				if (this.m_displayText == null)
				{
					// A null format or the identity "{0}" skips String.Format and shows Text
					// unchanged. Any other format goes through String.Format, which throws
					// FormatException for a malformed pattern such as "{1}" when there is only one
					// argument.
					if (this.m_formatString == null
					  || this.m_formatString.CompareTo("{0}") == 0)
					{
						this.m_displayText = this.Text;
					}
					else
					{
						this.m_displayText = String.Format(this.m_formatString, this.Text);
					}
				}
				return this.m_displayText;
			}
		}

		/// <summary>
		/// Gets or sets the string of format specifier characters that indicate 
		/// how a text is to be displayed.
		/// </summary>
		/// <value>
		/// The string of format specifier characters that indicate 
		/// how a text is to be displayed.
		/// </value>
		/// <remarks>
		/// <para>
		/// After you use the <see cref="UIControl.Text"/> property to assign
		/// text to a element, you can use the <see cref="UILabel.TextFormat"/> 
		/// property to format it.
		/// </para>
		/// </remarks>
		[Localizable(true)]
		[Category("Appearance")]
		[Description("The string of format specifier characters that indicate how a text is to be displayed.")]
		[DefaultValue("{0}")]
		[XmlAttribute]
		public virtual string TextFormat
		{
			get
			{
				return this.m_formatString;
			}
			set
			{
				if (this.m_formatString != value)
				{
					// Clear the cache before storing the new format, so the repaint below rebuilds
					// DisplayText with it.
					this.m_displayText = null;
					this.m_formatString = value;
					this.InvalidateContent();
				}
			}
		}

		/// <summary>
		/// Gets or sets text padding inside element.
		/// </summary>
		[Category("Appearance")]
		[XmlAttribute]
		public Thickness TextPadding
		{
			get { return m_textPadding; }
			set
			{
				if (m_textPadding != value)
				{
					m_textPadding = value;
					// Padding changes the measured size, so auto-size is recomputed before the repaint.
					this.SetAutoSizeInvalid();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Resets the padding value to its default.
		/// </summary>
		public virtual void ResetTextPadding()
		{
			// Goes through the setter, so a repaint happens only if the padding was not already
			// empty.
			TextPadding = Thickness.Empty;
		}

		/// <summary>
		/// Determines whether the <see cref="UILabel.TextPadding"/> 
		/// should be serialized.
		/// </summary>
		/// <returns>True if property <see cref="UILabel.TextPadding"/>  
		/// should be serialized.</returns>
		protected virtual bool ShouldSerializeTextPadding()
		{
			return (m_textPadding != Thickness.Empty);
		}

		internal protected override bool ClipContentArea
		{
			get
			{
				// Clipping is requested only when there is text to draw. An image-only or empty
				// label is never clipped here, whatever the base setting is.
				return base.ClipContentArea && !string.IsNullOrEmpty(DisplayText);
			}
			set
			{
				base.ClipContentArea = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that enables the automatic handling of text that 
		/// extends beyond the width of the label element.
		/// </summary>
		/// <value>True if the automatic handling of text that 
		/// extends beyond the width of the label element is enabled; 
		/// otherwise, false.
		/// The default is false.
		/// </value>
		/// <remarks>
		/// <para>
		/// Use the <see cref="UILabel.AutoEllipsis"/> property to specify whether a
		/// text that extends beyond the width of the label element should
		/// be truncated.
		/// </para>
		///<para>
		/// For an example, see <see cref="UIControl.UpdateCountEnabled"/>.
		/// </para>
		/// </remarks>
		[Category("Behavior")]
		[Description("Enables the automatic handling of text that extends beyond the width of the label element.")]
		[DefaultValue(false)]
		[XmlAttribute]
		public bool AutoEllipsis
		{
			get
			{
				// HasFlags needs every bit of the flag set.
				return this.HasFlags(LabelInternalFlags.AutoEllipsis);
			}
			set
			{
				if (value == true)
				{
					// SetFlags returns true only when the bit was not already set, so repeated
					// assignments cause no repaint.
					if (this.SetFlags(LabelInternalFlags.AutoEllipsis))
					{
						this.Invalidate();
					}
				}
				else
				{
					if (this.ResetFlags(LabelInternalFlags.AutoEllipsis))
					{
						this.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates if lines are automatically 
		/// word-wrapped.
		/// </summary>
		/// <value>True if lines are automatically 
		/// word-wrapped, otherwise, false.
		/// The default is true.
		/// </value>
		/// <remarks>
		/// For an example, see <see cref="UIControl.UpdateCountEnabled"/>.
		/// </remarks>
		[Category("Behavior")]
		[Description("Indicates if lines are automatically word-wrapped.")]
		[DefaultValue(true)]
		[XmlAttribute]
		public bool WordWrap
		{
			get
			{
				// Stored inverted as NoWrap so that the default all-clear flags mean wrapping is
				// on, matching DefaultValue(true).
				return !this.HasFlags(LabelInternalFlags.NoWrap);
			}
			set
			{
				if (value == true)
				{
					if (this.ResetFlags(LabelInternalFlags.NoWrap))
					{
						this.Invalidate();
					}
				}
				else
				{
					if (this.SetFlags(LabelInternalFlags.NoWrap))
					{
						this.Invalidate();
					}
				}
			}
		}

		internal UIStateIcons StateImages
		{
			get
			{
				if (this.m_stateImages == null)
				{
					// Lazy creation. The setters use this property, so the first non-default image
					// setting allocates the store.
					this.m_stateImages = new UIStateIcons();
				}
				return this.m_stateImages;
			}
		}

		/// <summary>
		/// Returns the icon for the given state, creating the store if needed.
		/// OnStateIconPropertyChanged is passed so that edits to the returned icon refresh layout
		/// and painting.
		/// </summary>
		internal UIIcon GetUIIcon(ElementState state)
		{
			if (this.m_stateImages == null)
			{
				this.m_stateImages = new UIStateIcons();
			}

			return this.m_stateImages.GetValidStateIcon(state, OnStateIconPropertyChanged);
		}

		internal void OnStateIconPropertyChanged(object sender, EventArgs e)
		{
			// Icon edits can change the image size, so auto-size is recomputed before the repaint.
			this.SetAutoSizeInvalid();
			this.Invalidate();
		}

		/// <summary>
		/// Gets or sets the image that is displayed on the button.
		/// </summary>
		/// <value>
		/// The <see cref="System.Drawing.Image"/> that is displayed on 
		/// the label element. The default is <c>null</c>.
		/// </value>
		[Category("Appearance - Image")]
		[Description("Gets or sets the image that is displayed on the label element.")]
		[XmlIgnore]
		public Image Image
		{
			get
			{
				// Reading must not allocate the store, so a label with no image stays without one.
				if (this.m_stateImages == null)
				{
					return null;
				}
				return this.m_stateImages.GetStateImage(ElementState.Normal);
			}
			set
			{
				// Compares with the current image first, so assigning the same image does not
				// allocate the store.
				if (this.Image != value)
				{
					// No explicit repaint here; it relies on the icon raising its change callback.
					this.GetUIIcon(ElementState.Normal).Image = value;
				}
			}
		}

		/// <summary>
		/// Returns a value indicating whether the <see cref="Image"/> should be persisted.
		/// </summary>
		/// <returns>True if <see cref="Image"/> should be persisted; otherwise, false.</returns>
		protected virtual bool ShouldSerializeImage()
		{
			if (this.m_stateImages == null)
			{
				return false;
			}
			return this.m_stateImages.ShouldSerializeImage(ElementState.Normal);
		}

		/// <summary>
		/// Sets the <see cref="Image"/> to its default image.
		/// </summary>
		public virtual void ResetImage()
		{
			if (this.m_stateImages != null)
			{
				// Does nothing when the store was never created, because there is nothing to
				// reset.
				this.m_stateImages.ResetImage(ElementState.Normal);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether specified color should be used as transparent.
		/// </summary>
		/// <value>
		/// The default value is <see cref="System.Drawing.Color.Transparent"/>.
		/// </value>
		[Category("Appearance - Image")]
		[Description("Indicates whether specified color should be used as transparent.")]
		[DefaultValue(typeof(System.Drawing.Color), "Transparent")]
		[XmlIgnore]
		public Color ImageTransparentColor
		{
			get
			{
				if (this.m_stateImages == null)
				{
					// This default must match the DefaultValue attribute so the designer treats an
					// unset store as default.
					return System.Drawing.Color.Transparent;
				}
				return this.m_stateImages.ImageTransparentColor;
			}
			set
			{
				// Only a real change goes through StateImages, which would otherwise create the
				// store just to hold the default.
				if (value != this.ImageTransparentColor)
				{
					this.StateImages.ImageTransparentColor = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the alignment of the image on the button element.
		/// </summary>
		/// <value>
		/// One of the <see cref="Renvaren.Drawing.Alignment"/> values. 
		/// The default is <see cref="Renvaren.Drawing.Alignment.MiddleCenter"/>.
		/// </value>
		/// <remarks>
		/// <para>
		/// You can use the <see cref="UILabel.ImageAlignment"/> property in
		/// conjunction with the <see cref="UILabel.Image"/> property to determine how 
		/// the image appears on the label element. You can use the 
		/// <see cref="UILabel.ImageAlignment"/> property to specify the image 
		/// position on the label element (top left, bottom left, or center).
		/// </para>
		/// </remarks>
		[Category("Appearance - Image")]
		[Description("Gets or sets the alignment of the image on the button element.")]
		[XmlIgnore]
		public Alignment ImageAlignment
		{
			get
			{
				if (m_stateImages == null)
				{
					// Matches the documented default while no store exists.
					return Alignment.MiddleCenter;
				}
				return this.m_stateImages.ImageAlignment;
			}
			set
			{
				// Alignment can change the auto-size result, so both layout and painting are
				// invalidated.
				if (this.ImageAlignment != value)
				{
					this.StateImages.ImageAlignment = value;
					this.SetAutoSizeInvalid();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Renvaren.Controls.ImageListEx"/> that 
		/// contains the <see cref="System.Drawing.Image"/> displayed on the 
		/// label element.
		/// </summary>
		/// <value>
		/// The <see cref="Renvaren.Controls.ImageListEx"/> that 
		/// contains the <see cref="System.Drawing.Image"/> displayed on the 
		/// label element. The default value is <c>null</c>.
		/// </value>
		[Category("Appearance - Image")]
		[Description("Gets or sets the ImageList that contains the Image displayed on the label element.")]
		[XmlIgnore]
		public ImageListEx ImageList
		{
			get
			{
				if (this.m_stateImages == null)
				{
					return null;
				}
				return this.m_stateImages.ImageList;
			}
			set
			{
				// Assigning null to a label with no store compares equal and allocates nothing.
				if (this.ImageList != value)
				{
					this.StateImages.ImageList = value;
					this.SetAutoSizeInvalid();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Specifies whether the <see cref="ImageList"/> should be serialized.
		/// </summary>
		/// <returns>True if the <see cref="ImageList"/> should be serialized; otherwise, false.</returns>
		protected virtual bool ShouldSerializeImageList()
		{
			// An empty image list is treated as unset and not persisted.
			return (ImageList != null
				&& ImageList.Images.Count > 0);
		}

		/// <summary>
		/// Resets specified status icons property to its default.
		/// </summary>
		public virtual void ResetImageList()
		{
			// Guarded so that resetting never creates the store.
			if (this.m_stateImages != null)
			{
				this.ImageList = null;
			}
		}

		/// <summary>
		/// Gets or sets the image list index value of the image displayed on the label element.
		/// </summary>
		/// <value>
		/// The zero-based index value of the image displayed on the label element. The default is 0.
		/// </value>
		/// <remarks>
		/// <para>
		/// If you use the <see cref="UILabel.Image"/> property to set an
		/// image that is located in an image list, the value of the <see cref="UILabel.ImageIndex"/>
		/// property reflects the zero-based index position of the image in the
		/// image list, otherwise, <see cref="UILabel.ImageIndex"/> property has value 0.
		/// </para>
		/// </remarks>
		[Category("Appearance - Image")]
		[Description("Gets or sets the image list index value of the image displayed on the label element.")]
		[RefreshProperties(RefreshProperties.All)]
		[XmlIgnore]
		public int ImageIndex
		{
			get
			{
				if (this.m_stateImages == null)
				{
					return 0;
				}
				return this.m_stateImages.GetImageIndex(ElementState.Normal);
			}
			set
			{
				// Comparing first avoids creating the store when the index is already 0.
				if (this.ImageIndex != value)
				{
					this.GetUIIcon(ElementState.Normal).ImageIndex = value;
				}
			}
		}

		/// <summary>
		/// Returns a value indicating whether the <see cref="ImageIndex"/> value should be persisted.
		/// </summary>
		/// <returns>True if <see cref="ImageIndex"/> value should be persisted; otherwise, false.</returns>
		protected virtual bool ShouldSerializeImageIndex()
		{
			// An index is persisted only when no built-in state icon is chosen; with a state icon
			// the index is not saved.
			return this.ImageIndex != 0 && this.StateIcon == StateIcon.None;
		}
		/// <summary>
		/// Sets the image list index value of the image displayed on the label element to its default value.
		/// </summary>
		public virtual void ResetImageIndex()
		{
			ImageIndex = 0;
		}

		/// <summary>
		/// Gets or sets the default state icon from build-in image manager.
		/// </summary>
		[Category("Appearance - Image"), Description("Gets or sets the default state icon from build-in image manager.")]
		[RefreshProperties(RefreshProperties.All)]
		[XmlIgnore]
		public StateIcon StateIcon
		{
			get
			{
				if (this.m_stateImages == null)
				{
					return StateIcon.None;
				}
				return this.m_stateImages.GetStateIcon(ElementState.Normal);
			}
			set
			{
				if (this.StateIcon != value)
				{
					this.GetUIIcon(ElementState.Normal).StateIcon = value;
					// Clearing the built-in icon also returns ImageIndex to 0.
					if (value == StateIcon.None)
					{
						// Runs after StateIcon is already None, so ShouldSerializeImageIndex sees
						// the final combination.
						this.ResetImageIndex();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the spacing between text and image.
		/// </summary>
		[Category("Appearance - Image")]
		[Description("Gets or sets the spacing between text and image.")]
		[DefaultValue(0)]
		[XmlAttribute]
		public int TextImageSpacing
		{
			get
			{
				if (this.m_stateImages == null)
				{
					return 0;
				}
				return this.m_stateImages.TextImageSpacing;
			}
			set
			{
				if (this.TextImageSpacing != value)
				{
					this.StateImages.TextImageSpacing = value;
					this.SetAutoSizeInvalid();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the position of text and image relative to each other.
		/// </summary>
		[Category("Appearance - Image")]
		[Description("Gets or sets the position of text and image relative to each other.")]
		[XmlIgnore]
		public TextImageRelation TextImageRelation
		{
			get
			{
				if (this.m_stateImages == null)
				{
					// Matches TextImageRelation's default while no store exists.
					return TextImageRelation.ImageBeforeText;
				}
				return this.m_stateImages.TextImageRelation;
			}
			set
			{
				if (this.TextImageRelation != value)
				{
					this.StateImages.TextImageRelation = value;
					this.SetAutoSizeInvalid();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the image that is displayed on the focused label element.
		/// </summary>
		/// <value>
		/// The <see cref="Renvaren.UIElements.UIIcon"/> that is displayed on 
		/// the element if it has a focus. The default is <c>UISateIcons[ElementState.Normal]</c>.
		/// </value>
		[Category("Appearance - Focused/Disabled/Pressed")]
		[Description("Gets or sets the image that is displayed on the focused label element.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIIcon FocusedImage
		{
			get
			{
				// Reading this property creates the store and the focused icon, since it returns a
				// live object for the designer to edit.
				return this.GetUIIcon(ElementState.Focused);
			}
		}

		/// <summary>
		/// Returns a value indicating whether the <see cref="FocusedImage"/> should be persisted.
		/// </summary>
		/// <returns>True if <see cref="FocusedImage"/> should be persisted; otherwise, false.</returns>
		protected virtual bool ShouldSerializeFocusedImage()
		{
			if (this.m_stateImages == null)
			{
				return false;
			}
			// Asked only of an existing store, so the designer's check allocates nothing.
			return this.m_stateImages.ShouldSerializeIcon(ElementState.Focused);
		}

		/// <summary>
		/// Sets the <see cref="FocusedImage"/> to its default image.
		/// </summary>
		public void ResetFocusedImage()
		{
			if (this.m_stateImages != null)
			{
				// Passes the change callback again so the reset icon keeps refreshing the label.
				this.m_stateImages.ResetIcon(ElementState.Focused, OnStateIconPropertyChanged);
			}
		}

		/// <summary>
		/// Gets or sets the image that is displayed on the disabled label element.
		/// </summary>
		/// <value>
		/// The <see cref="Renvaren.UIElements.UIIcon"/> that is displayed on 
		/// the element when the element does not have a focus.
		/// The default is <c>UISateIcons[ElementState.Normal]</c>.
		/// </value>
		[Category("Appearance - Focused/Disabled/Pressed")]
		[Description("Gets or sets the image that is displayed on the disabled label element.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIIcon DisabledImage
		{
			get
			{
				// Like FocusedImage, reading creates the store.
				return this.GetUIIcon(ElementState.Disabled);
			}
		}

		/// <summary>
		/// Returns a value indicating whether the <see cref="DisabledImage"/> should be persisted.
		/// </summary>
		/// <returns>True if <see cref="DisabledImage"/> should be persisted; otherwise, false.</returns>
		protected virtual bool ShouldSerializeDisabledImage()
		{
			if (this.m_stateImages == null)
			{
				return false;
			}
			return this.m_stateImages.ShouldSerializeIcon(ElementState.Disabled);
		}

		/// <summary>
		/// Sets the <see cref="DisabledImage"/> to its default image.
		/// </summary>
		public void ResetDisabledImage()
		{
			if (this.m_stateImages != null)
			{
				this.m_stateImages.ResetIcon(ElementState.Disabled, OnStateIconPropertyChanged);
			}
		}

		/// <exclude/>
		protected override Size OnCalculateDesiredContentSize()
		{
			// Without a hosting control the content is not measured and the desired size is empty.
			if (ElementContainer != null)
			{
				// A MaxValue width measures wrapped text as if it had no width limit, which gives
				// the natural one-block size.
				return MeasureContentSize(null, new Size(Int32.MaxValue, Int32.MaxValue));
			}
			return Size.Empty;
		}

		/// <summary>
		/// Measures str, with padding added. A width of 0 or less means no wrap limit.
		/// </summary>
		private Size MeasureTextSize(Graphics gx, string str, int width)
		{
			Font font = this.Font;
			Size textSize = Size.Empty;
			// Falls back to DefaultFont when no font resolves.
			if (font == null)
				font = DefaultFont;

			// Graphics to measure with are tried in order: the caller's, then this element's
			// control, then the nearest ancestor's control, then a screen context.
			if (gx != null)
			{
				if (width > 0)
				{
					textSize = GraphicsEx.MeasureString(gx, str, font, width, false);
				}
				else
				{
					textSize = GraphicsEx.MeasureString(gx, str, font, false);
				}
			}
			else
			{
				UIElementControl c = ElementContainer;
				if (c == null)
				{
					UIElement p = this.Parent;
					// Walks up the parents until one has a control, so nested elements can still
					// measure before they are hosted directly.
					while (c == null && p != null)
					{
						c = p.ElementContainer;
						p = p.Parent;
					}
				}
				// A disposed control cannot create Graphics, so it is treated like no control at
				// all.
				if (c != null && !c.IsDisposed)
				{
					// This Graphics is created here and so is disposed here. A Graphics passed in
					// by the caller is not disposed.
					using (Graphics g = c.CreateGraphics())
					{
						if (width > 0)
						{
							textSize = GraphicsEx.MeasureString(g, str, font, width, false);
						}
						else
						{
							textSize = GraphicsEx.MeasureString(g, str, font, false);
						}
					}
				}
				else
				{
					// Last resort when no control exists. The result is Size.Empty if no screen
					// Graphics can be had.
					using (ScreenGraphics sg = new ScreenGraphics())
					{
						if (sg != null && sg.Graphics != null)
						{
							if (width > 0)
							{
								textSize = GraphicsEx.MeasureString(sg.Graphics, str, font, width, false);
							}
							else
							{
								textSize = GraphicsEx.MeasureString(sg.Graphics, str, font, false);
							}
						}
					}
				}
			}
			// Padding is added even when nothing could be measured, so the result is never smaller
			// than the padding.
			textSize.Width += m_textPadding.Horizontal;
			textSize.Height += m_textPadding.Vertical;
			return textSize;
		}

		/// <exclude/>
		protected internal override Size MeasureContentSize(Graphics gx, Size parentSize)
		{
			Size textSize = Size.Empty;
			Size imageSize = Size.Empty;

			// Measures the formatted text, not Text. Empty text contributes no size and no
			// padding.
			string dspTxt = this.DisplayText;
			if (!String.IsNullOrEmpty(dspTxt))
			{
				// With NoWrap, width 0 tells MeasureTextSize to measure one unwrapped line.
				int txtWidth = (this.m_privateLabelFlags & LabelInternalFlags.NoWrap) != 0 ? 0 : parentSize.Width;
				textSize = MeasureTextSize(gx, dspTxt, txtWidth);
			}

			if (this.m_stateImages != null)
			{
				//only image from state Image
				Image img = this.Image;
				int imageIndex = this.ImageIndex;
				int txtImgSpac = this.m_stateImages.TextImageSpacing;

				// An image list entry wins when the index is in range, and then the list's common
				// ImageSize is used. Otherwise the Image itself is measured.
				if (this.m_stateImages.ImageList != null && imageIndex >= 0 && imageIndex < this.m_stateImages.ImageList.Images.Count)
				{
					imageSize = this.m_stateImages.ImageList.ImageSize;
				}
				else if (img != null)
				{
					imageSize = img.Size;
				}
				else
				{
					//no image
					return textSize;
				}
				//image
				if (this.m_stateImages.TextImageRelation == TextImageRelation.Overlay)
				{
					// Overlay takes the larger of the two sizes in each direction. Example: text
					// 80x16 over image 32x32 gives 80x32.
					if (imageSize.Width > textSize.Width)
						textSize.Width = imageSize.Width;

					if (imageSize.Height > textSize.Height)
						textSize.Height = imageSize.Height;
				}
				else if (this.m_stateImages.TextImageRelation == TextImageRelation.ImageBeforeText
					|| this.m_stateImages.TextImageRelation == TextImageRelation.TextBeforeImage)
				{
					// Side by side, the widths add up with the spacing between them and the height
					// is the taller of the two. Example: text 80x16, image 16x16, spacing 4 gives
					// 100x16.
					textSize.Width += imageSize.Width + txtImgSpac;
					if (imageSize.Height > textSize.Height)
						textSize.Height = imageSize.Height;
				}
				else
				{
					// The remaining relations stack vertically. Example: text 80x16, image 16x16,
					// spacing 4 gives 80x36.
					textSize.Height += imageSize.Height + txtImgSpac;
					if (imageSize.Width > textSize.Width)
						textSize.Width = imageSize.Width;
				}
			}
			return textSize;
		}

		internal bool HasFlags(LabelInternalFlags flag)
		{
			// True only when every bit of flag is set.
			return ((this.m_privateLabelFlags & flag) == flag);
		}

		internal bool SetFlags(LabelInternalFlags flag)
		{
			// Returns true only if something changed, so callers can skip the repaint.
			if ((this.m_privateLabelFlags & flag) != flag)
			{
				this.m_privateLabelFlags |= flag;
				return true;
			}
			return false;
		}

		internal bool ResetFlags(LabelInternalFlags flag)
		{
			// Any of the bits being set counts as a change, and all of them are cleared.
			if ((this.m_privateLabelFlags & flag) != 0)
			{
				this.m_privateLabelFlags &= ~flag;
				return true;
			}
			return false;
		}

		/// <exclude/>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// Draws the image for the current state, not just the Normal image.
			OnDrawImageAndText(e, rect, DisplayText, ImageToDraw);
		}

		/// <summary>
		/// Returns the top-left point that places sz in rect according to a. It also shrinks the
		/// text rectangle by the image plus TextImageSpacing on the side the image takes. Centred
		/// and bottom cases leave the text width alone, and vertical cases do not add the spacing.
		/// </summary>
		internal Point AlignmentToLocation(Alignment a, Rectangle rect, Size sz, ref Rectangle text)
		{
			Point p = rect.Location;
			int ism = (m_stateImages != null) ? m_stateImages.TextImageSpacing : 0;
			switch (a)
			{
				case Alignment.TopLeft:
					text.X += sz.Width + ism;
					text.Width -= sz.Width + ism;
					return p;
				case Alignment.MiddleCenter:
					// Example: rect (0,0,100,20) and sz 16x16 give (42,2). Integer division rounds
					// an odd leftover toward the top-left.
					p.X = rect.X + (rect.Width - sz.Width) / 2;
					p.Y = rect.Y + (rect.Height - sz.Height) / 2;
					return p;
				case Alignment.VCenter:
				case Alignment.MiddleRight:
					p.X = rect.Right - sz.Width;
					p.Y = rect.Y + (rect.Height - sz.Height) / 2;
					text.Width -= sz.Width + ism;
					return p;
				case Alignment.MiddleLeft:
					p.Y = rect.Y + (rect.Height - sz.Height) / 2;
					text.X += sz.Width + ism;
					text.Width -= sz.Width + ism;
					return p;
				case Alignment.BottomCenter:
					p.X = rect.X + (rect.Width - sz.Width) / 2;
					p.Y = rect.Bottom - sz.Height;
					text.Height -= sz.Height;
					return p;
				case Alignment.BottomRight:
					p.X = rect.Right - sz.Width;
					p.Y = rect.Bottom - sz.Height;
					text.Width -= sz.Width + ism;
					return p;
				case Alignment.BottomLeft:
					p.Y = rect.Bottom - sz.Height;
					text.X += sz.Width + ism;
					text.Width -= sz.Width + ism;
					return p;
				case Alignment.TopCenter:
					p.X = rect.X + (rect.Width - sz.Width) / 2;
					text.Y += sz.Height;
					text.Height -= sz.Height;
					return p;
				case Alignment.TopRight:
					p.X = rect.Right - sz.Width;
					text.Width -= sz.Width + ism;
					return p;
				// Unknown alignments keep the top-left corner and leave the text rectangle
				// untouched.
				default:
					return p;
			}
		}

		internal Image ImageToDraw
		{
			get
			{
				if (m_stateImages == null)
					return null;

				// Uses the current State so that a focused or disabled image can replace the
				// normal one.
				return m_stateImages.GetImageToDraw(State);
			}
		}

		/// <summary>
		/// Draw <see cref="UILabel.Image"/> and <see cref="UIControl.Text"/> onto specified graphics object.
		/// </summary>
		/// <param name="e">Paint event args.</param>
		/// <param name="rect">Rectangle where to draw.</param>
		/// <param name="txt">Text to draw.</param>
		/// <param name="image">Image to draw.</param>
		/// <returns>Drawn rectangle.</returns>
		protected Rectangle OnDrawImageAndText(UIPaintEventArgs e, Rectangle rect, string txt, Image image)
		{
			// Starts as the whole area. Each branch below narrows it to where the text goes, and
			// the final value is returned to the caller.
			Rectangle txtRct = rect;

			//state image
			if (image != null && m_stateImages != null)
			{
				TextImageRelation imgRel = m_stateImages.TextImageRelation;
				Alignment ia = m_stateImages.ImageAlignment;
				Size imgSize = image.Size;
				Size fullimageSize = imgSize;
				// fullimageSize equals imgSize here, so imgOffset below stays zero.
				int txtImgSpac = (m_stateImages != null) ? m_stateImages.TextImageSpacing : 0;

				// With overlay, or with no text, the image is placed by ImageAlignment alone. The
				// text then keeps the whole rectangle, undoing the shrink done by
				// AlignmentToLocation.
				if (imgRel == TextImageRelation.Overlay || string.IsNullOrEmpty(txt))
				{
					Point p = AlignmentToLocation(ia, rect, imgSize, ref txtRct);
					m_stateImages.DrawImage(e, image, rect, p.X, p.Y);
					txtRct = rect;
				}
				else
				{
					Point textOffset = Point.Empty;
					Point imgOffset = Point.Empty;
					Size textSize;
					Size totalSize;
					Font font = this.ActualDrawObjects.Font;

					// When wrapping, the wrap width leaves room for padding and, if side by side,
					// the image and spacing. Example: width 200, horizontal padding 10, image 16
					// and spacing 4 wrap the text at 170.
					if (this.WordWrap)
					{
						int textMaxWidth = rect.Width - this.m_textPadding.Horizontal;
						if (imgRel == TextImageRelation.ImageBeforeText || imgRel == TextImageRelation.TextBeforeImage)
							textMaxWidth -= fullimageSize.Width + txtImgSpac;

						textSize = GraphicsEx.MeasureString(e.Graphics, txt, font != null ? font : DefaultFont, textMaxWidth, false);
					}
					else
						textSize = GraphicsEx.MeasureString(e.Graphics, txt, font != null ? font : DefaultFont, false);

					// Padding counts as part of the text block so the block is aligned with it. It
					// is taken off again before drawing.
					textSize.Width += this.m_textPadding.Horizontal;
					textSize.Height += this.m_textPadding.Vertical;
					totalSize = textSize;

					imgOffset.X = (fullimageSize.Width - imgSize.Width) / 2;
					imgOffset.Y = (fullimageSize.Height - imgSize.Height) / 2;

					if (imgRel == TextImageRelation.ImageBeforeText || imgRel == TextImageRelation.TextBeforeImage)
					{
						totalSize.Width += fullimageSize.Width + txtImgSpac;
						if (totalSize.Height < fullimageSize.Height)
						{
							// A shorter text block is centred vertically against the image.
							// Example: text 14 high beside a 32 high image gives offset 9.
							textOffset.Y = (fullimageSize.Height - totalSize.Height) / 2;
							totalSize.Height = fullimageSize.Height;
						}
					}
					else
					{
						totalSize.Height += fullimageSize.Height + txtImgSpac;
						if (totalSize.Width < fullimageSize.Width)
						{
							textOffset.X = (fullimageSize.Width - totalSize.Width) / 2;
							totalSize.Width = fullimageSize.Width;
						}
					}

					// Image and text are aligned as one block using the text alignment, not
					// ImageAlignment. txtRct is shrunk here but replaced in each branch below.
					Point p = AlignmentToLocation(this.m_textAlignment, rect, totalSize, ref txtRct);

					if (imgRel == TextImageRelation.ImageBeforeText)
					{
						// The image is centred across the block's height. The text starts after
						// the image width plus spacing.
						m_stateImages.DrawImage(e, image, rect, p.X + imgOffset.X, p.Y + (totalSize.Height - imgSize.Height) / 2);
						txtRct = new Rectangle(p.X + fullimageSize.Width + txtImgSpac, p.Y + textOffset.Y, textSize.Width, textSize.Height);
					}
					else if (imgRel == TextImageRelation.TextBeforeImage)
					{
						txtRct = new Rectangle(p.X, p.Y + textOffset.Y, textSize.Width, textSize.Height);
						// The image is drawn right after the text's right edge plus the spacing.
						m_stateImages.DrawImage(e, image, rect, imgOffset.X + txtRct.Right + txtImgSpac, p.Y + (totalSize.Height - imgSize.Height) / 2);
					}
					else if (imgRel == TextImageRelation.ImageAboveText)
					{
						m_stateImages.DrawImage(e, image, rect, p.X + (totalSize.Width - imgSize.Width) / 2, p.Y + imgOffset.Y);
						txtRct = new Rectangle(p.X + textOffset.X, p.Y + fullimageSize.Height + txtImgSpac, textSize.Width, textSize.Height);
					}
					else if (imgRel == TextImageRelation.TextAboveImage)
					{
						txtRct = new Rectangle(p.X + textOffset.X, p.Y, textSize.Width, textSize.Height);
						// The image sits below the text's bottom plus the spacing, centred across
						// the block's width.
						m_stateImages.DrawImage(e, image, rect, p.X + (totalSize.Width - imgSize.Width) / 2, imgOffset.Y + txtRct.Bottom + txtImgSpac);
					}
				}
			}

			//Drawing
			const DrawStringOptions EllipseFlag = (DrawStringOptions)GraphicsEx.DrawStringCustomOptions.EllipsisEnd;
			if (!String.IsNullOrEmpty(txt))
			{
				// Removes the padding that was added to the measured size, so the text sits inside
				// it.
				txtRct.Offset(m_textPadding.Left, m_textPadding.Top);
				txtRct.Width -= m_textPadding.Horizontal;
				txtRct.Height -= m_textPadding.Vertical;

				// Wrapping is the base option; NoWrap is added on top when WordWrap is off.
				DrawStringOptions dso = DrawStringOptions.WordWrap;
				if (this.AutoEllipsis)
					dso |= EllipseFlag;
				if (!WordWrap)
					dso |= DrawStringOptions.NoWrap;

				// Keeps the text from running past the right or bottom edge of the area. A block
				// larger than the area still starts left of or above it.
				if (txtRct.Right > rect.Right)
					txtRct.Width -= txtRct.Right - rect.Right;
				if (txtRct.Bottom > rect.Bottom)
					txtRct.Height -= txtRct.Bottom - rect.Bottom;

				if (!HasFlags(ElementInternalFlags.ClipContent))
				{
					// Without element clipping, text that starts left of or above the area would
					// spill outside it, so a clip to the area is set just for this call and the
					// previous clip is restored.
					if (txtRct.Left < rect.Left || txtRct.Top < rect.Top)
					{
						//The text must be drawn on the right place
						UIClip old = e.Clip;
						using (Region r = new Region(rect))
						{
							UIClip cl = new UIClip(r, rect);
							e.SetClip(cl);
							DrawString(e.Graphics, txt, txtRct, dso);
							e.SetClip(old);
						}
					}
					else DrawString(e.Graphics, txt, txtRct, dso);
				}
				else DrawString(e.Graphics, txt, txtRct, dso);
			}
			// Padded, clamped text rectangle. The link label uses it to find its clickable area.
			return txtRct;
		}
	}
}
