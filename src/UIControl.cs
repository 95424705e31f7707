using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Renvaren.Drawing;
using Renvaren.UIElements.Binding;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Base of the elements that show text: adds text, font, fore colour, text alignment, the
	/// brush properties of the normal state, data binding and the measuring and scaling hooks to
	/// <see cref="UIElement"/>.
	/// </summary>
	[Designer(typeof(Renvaren.UIElements.Design.UIControlDesigner))]
	public class UIControl : UIElement, IBindableElement
	{
		internal string m_text = string.Empty;
		/// <summary>
		/// Text as shown, cached by the subclasses; cleared whenever the text changes.
		/// </summary>
		internal string m_displayText;
		internal Alignment m_textAlignment = Alignment.TopLeft;
		private object m_dataContext;
		private BindingContext m_bindingContext;
		private ElementBindingsCollection m_dataBindings;

		[Category("Property Changed")]
		[Description("Occurs when the value of the Text property changes.")]
		public event EventHandler TextChanged;

		public UIControl()
		{
		}

		internal UIControl(UIStyle style, string name)
			: base(style, name)
		{
		}

		/// <summary>
		/// Gets the font used when neither the element nor its parents set one: the control font
		/// of the current theme.
		/// </summary>
		public static Font DefaultFont
		{
			get
			{
				Font font = UIThemeManager.CurrentTheme.DefaultFonts.Control;
				return font != null ? font : Control.DefaultFont;
			}
		}

		#region Text

		/// <summary>
		/// Gets or sets the text associated with this element.
		/// </summary>
		[Localizable(true)]
		[Category("Appearance")]
		[Description("The text associated with the element.")]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual string Text
		{
			get { return m_text; }
			set
			{
				if (value == null)
					value = string.Empty;
				if (m_text != value)
				{
					m_text = value;
					m_displayText = null;
					OnTextChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Raises <see cref="TextChanged"/>; an autosized element is measured again.
		/// </summary>
		protected virtual void OnTextChanged(EventArgs e)
		{
			SetAutoSizeInvalid();
			Invalidate();
			if (TextChanged != null)
				TextChanged(this, e);
		}

		/// <summary>
		/// Gets or sets the alignment of the text in the content area.
		/// </summary>
		[Category("Appearance")]
		[Description("The alignment of the text in the element.")]
		[XmlAttribute]
		public virtual Alignment TextAlignment
		{
			get { return m_textAlignment; }
			set
			{
				if (m_textAlignment != value)
				{
					m_textAlignment = value;
					SetAutoSizeInvalid();
					InvalidateContent();
				}
			}
		}

		protected virtual bool ShouldSerializeTextAlignment()
		{
			UIStyle style = Style;
			return style == null || style.m_textAlignment != m_textAlignment;
		}

		public virtual void ResetTextAlignment()
		{
			UIStyle style = Style;
			TextAlignment = style != null ? style.m_textAlignment : Alignment.TopLeft;
		}

		/// <summary>
		/// Measures str with the element's font; a width of 0 or less means no wrapping.
		/// </summary>
		internal Size MeasureString(Graphics gx, string str, int width)
		{
			Font font = DrawFont;
			if (width > 0)
				return GraphicsEx.MeasureString(gx, str, font, width, false);
			return GraphicsEx.MeasureString(gx, str, font, false);
		}

		/// <summary>
		/// Measures str on one line with the element's font.
		/// </summary>
		internal Size MeasureString(string str)
		{
			using (UIGraphics gx = CreateGraphicsEx())
			{
				return MeasureString(gx.Graphics, str, 0);
			}
		}

		/// <summary>
		/// Draws txt in rect with the element's font, colours and text alignment.
		/// </summary>
		internal void DrawString(Graphics gx, string txt, Rectangle rect, DrawStringOptions options)
		{
			ActualDrawObjects.DrawString(this, gx, txt, rect, TextAlignment, options);
		}

		internal void DrawString(Graphics gx, string txt, Rectangle rect)
		{
			DrawString(gx, txt, rect, DrawStringOptions.WordWrap);
		}

		#endregion

		#region Font and fore colour

		/// <summary>
		/// Gets or sets the font of the text; a null font is inherited from the parent.
		/// </summary>
		[Category("Appearance")]
		[Description("The font used to display text in the element.")]
		[XmlIgnore]
		public virtual Font Font
		{
			get
			{
				Font f = OwnFont;
				if (f != null)
					return f;
				UIControl parent = Parent;
				if (parent != null)
					return parent.Font;
				return DefaultFont;
			}
			set
			{
				if (!EqualFonts(OwnFont, value))
					GetClonedText(m_baseAppearance, ElementState.Normal).Font = value;
			}
		}

		/// <summary>
		/// True when the font is set on the element itself and differs from its style's.
		/// </summary>
		internal protected bool ShouldSerializeFont()
		{
			if (!IsAppearanceCloned)
				return false;
			UIText text = StyleText;
			return !EqualFonts(text != null ? text.Font : null, OwnFont);
		}

		/// <summary>
		/// Gives the element its style's font again.
		/// </summary>
		public virtual void ResetFont()
		{
			UIText text = StyleText;
			Font = text != null ? text.Font : null;
		}

		/// <summary>
		/// Gets or sets the colour of the text; a transparent colour is inherited from the parent.
		/// </summary>
		[Category("Appearance")]
		[Description("The color of the text.")]
		[XmlIgnore]
		public Color ForeColor
		{
			get
			{
				Color c = OwnForeColor;
				if (c.A != 0)
					return c;
				UIControl parent = Parent;
				if (parent != null)
					return parent.ForeColor;
				return SystemColors.ControlText;
			}
			set
			{
				if (OwnForeColor != value)
					GetClonedText(m_baseAppearance, ElementState.Normal).ForeColor = value;
			}
		}

		/// <summary>
		/// True when the fore colour is set on the element itself and differs from its style's.
		/// </summary>
		internal protected bool ShouldSerializeForeColor()
		{
			if (!IsAppearanceCloned)
				return false;
			UIText text = StyleText;
			return (text != null ? text.ForeColor : Color.Empty) != OwnForeColor;
		}

		/// <summary>
		/// Gives the element its style's fore colour again.
		/// </summary>
		public virtual void ResetForeColor()
		{
			UIText text = StyleText;
			ForeColor = text != null ? text.ForeColor : Color.Empty;
		}

		/// <summary>
		/// Gets whether the element's appearance holds a font of its own.
		/// </summary>
		internal bool HasOwnFont
		{
			get { return OwnFont != null; }
		}

		/// <summary>
		/// Gets whether the element's appearance holds a visible fore colour of its own.
		/// </summary>
		internal bool HasOwnForeColor
		{
			get { return OwnForeColor.A != 0; }
		}

		private Font OwnFont
		{
			get
			{
				if (m_baseAppearance != null && m_baseAppearance.m_text != null)
					return m_baseAppearance.m_text.Font;
				return null;
			}
		}

		private Color OwnForeColor
		{
			get
			{
				if (m_baseAppearance != null && m_baseAppearance.m_text != null)
					return m_baseAppearance.m_text.ForeColor;
				return Color.Empty;
			}
		}

		/// <summary>
		/// Gets the font the element draws with in its current state.
		/// </summary>
		internal Font DrawFont
		{
			get { return ActualDrawObjects.Font; }
		}

		/// <summary>
		/// Gets the text colour the element draws with in its current state.
		/// </summary>
		internal Color DrawForeColor
		{
			get { return ActualDrawObjects.ForeColor; }
		}

		/// <summary>
		/// Gets the brush the element draws its text with in its current state.
		/// </summary>
		internal SolidBrush DrawForeBrush
		{
			get { return ActualDrawObjects.ForeBrush; }
		}

		/// <summary>
		/// Gets the shadow colour of the text in the current state; transparent for no shadow.
		/// </summary>
		internal Color ForeShadow
		{
			get
			{
				SolidBrush shadow = ActualDrawObjects.ShadowForeBrush;
				return shadow != null ? shadow.Color : Color.Empty;
			}
		}

		/// <summary>
		/// Gets the height of a line of text in the font the element draws with.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int FontHeight
		{
			get
			{
				Font font = DrawFont;
				return (font != null ? font : DefaultFont).Height;
			}
		}

		/// <summary>
		/// True when both fonts are null or describe the same font.
		/// </summary>
		internal static bool EqualFonts(Font a, Font b)
		{
			if (a == b)
				return true;
			if (a == null || b == null)
				return false;
			return a.Equals(b);
		}

		/// <summary>
		/// Called when the font of this element or of the parent it inherits from changes.
		/// </summary>
		protected internal virtual void OnFontChanged(UIElement fontOwner, Font font)
		{
			ResetActualDrawObjects(DrawObjects.Flags.FontChanged);
			TemplateList templates = Templates;
			if (templates != null && !templates.IsDisposed)
				templates.ResetDrawObjects(DrawObjects.Flags.FontChanged);
			SetAutoSizeInvalid();
			Invalidate();
		}

		/// <summary>
		/// Called when the fore colour changes.
		/// </summary>
		protected virtual void OnForeColorChanged()
		{
			ResetActualDrawObjects(DrawObjects.Flags.FontChanged);
			Invalidate();
		}

		/// <summary>
		/// Handles a change of one of the element's texts (normal, focused, disabled...); sender
		/// is the <see cref="UIText"/> that changed.
		/// </summary>
		protected virtual void OnForegroundChanged(object sender, UITextEventArgs e)
		{
			ResetActualDrawObjects(DrawObjects.Flags.FontChanged);
			if (m_baseAppearance != null && sender == m_baseAppearance.m_text)
			{
				if ((e.Property & TextProperty.Font) != 0)
					OnFontChanged(this, Font);
				if ((e.Property & TextProperty.ForeColor) != 0)
					OnForeColorChanged();
			}
			Invalidate();
		}

		internal override void OnAppearanceTextChanged(object sender, UITextEventArgs e)
		{
			OnForegroundChanged(sender, e);
		}

		/// <summary>
		/// An autosized element keeps its text height as a template: its owner measures it.
		/// </summary>
		internal override void OnRegisterAsTemplate(UIControl owner, bool bRegister)
		{
			if (bRegister && AutoSize)
				SetAlignment(m_layout.HorizontalAlignment, VAlignment.Stretch);
			base.OnRegisterAsTemplate(owner, bRegister);
		}

		/// <summary>
		/// Gets the text of a state from the element's own appearance, cloning the shared
		/// appearance and creating the text first when needed.
		/// </summary>
		internal UIText GetClonedText(UIAppearance appearance, ElementState state)
		{
			if (appearance != null && appearance.m_text != null && IsAppearanceCloned)
				return appearance.m_text;
			if (!IsAppearanceCloned)
				CloneElementStyle(m_baseAppearance);
			return m_baseAppearance.ValidAppearance(state).Text;
		}

		internal void SetClonedText(ElementState state, UIText text)
		{
			if (!IsAppearanceCloned)
				CloneElementStyle(m_baseAppearance);
			m_baseAppearance.SetText(state, text);
			OnForegroundChanged(m_baseAppearance.Appearance(state).m_text, new UITextEventArgs(TextProperty.All));
		}

		/// <summary>
		/// Gives a state the style's text again.
		/// </summary>
		internal void ResetText(ElementState state)
		{
			if (!IsAppearanceCloned)
				return;
			UIStyle style = Style;
			UIAppearance styleAppearance = style != null ? style.UIBaseAppearance.Appearance(state) : null;
			UIText text = styleAppearance != null && styleAppearance.m_text != null ? new UIText(styleAppearance.m_text) : null;
			if (state == ElementState.Normal)
			{
				UIText own = m_baseAppearance.Text;
				if (text != null)
					own.Copy(text);
				else
					own.Reset();
			}
			else
				SetClonedText(state, text);
			ResetActualDrawObjects(DrawObjects.Flags.FontChanged);
			Invalidate();
		}

		/// <summary>
		/// Gets the normal text of the style the element comes from.
		/// </summary>
		internal UIText StyleText
		{
			get
			{
				UIStyle style = Style;
				UIElementAppearance a = style != null ? style.UIBaseAppearance : null;
				return a != null ? a.m_text : null;
			}
		}

		/// <summary>
		/// Gets the text style of the disabled state.
		/// </summary>
		[Category("Appearance - Focused/Disabled/Pressed")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIText DisabledText
		{
			get { return GetClonedText(m_baseAppearance.Disabled, ElementState.Disabled); }
		}

		protected virtual bool ShouldSerializeDisabledText()
		{
			return IsAppearanceCloned && m_baseAppearance.TextChanged(ElementState.Disabled);
		}

		public virtual void ResetDisabledText()
		{
			ResetText(ElementState.Disabled);
		}

		/// <summary>
		/// Gets the text style of the focused state.
		/// </summary>
		[Category("Appearance - Focused/Disabled/Pressed")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIText FocusedText
		{
			get { return GetClonedText(m_baseAppearance.Focused, ElementState.Focused); }
		}

		protected virtual bool ShouldSerializeFocusedText()
		{
			return IsAppearanceCloned && m_baseAppearance.TextChanged(ElementState.Focused);
		}

		public virtual void ResetFocusedText()
		{
			ResetText(ElementState.Focused);
		}

		/// <summary>
		/// Reads back the state texts that the element's own appearance writes next to its brushes.
		/// </summary>
		protected internal override bool OnReadDescendantElement(UIReader reader, string elementName)
		{
			if (elementName == "Text")
			{
				string name = reader["Name"];
				for (ElementState state = ElementState.Normal; state <= ElementState.Focused; state++)
				{
					if (name == UIStyle.txtNames[(int)state])
					{
						UIText text = new UIText();
						text.ReadXml(reader);
						SetClonedText(state, text);
						return true;
					}
				}
				return reader.SetProperty(this, name);
			}
			return base.OnReadDescendantElement(reader, elementName);
		}

		#endregion

		#region Background brush

		private UIBrush NormalBrush
		{
			get { return m_baseAppearance != null ? m_baseAppearance.m_brush : null; }
		}

		/// <summary>
		/// Gets the normal brush of the style the element comes from.
		/// </summary>
		private UIBrush StyleBrush
		{
			get
			{
				UIStyle style = Style;
				UIElementAppearance a = style != null ? style.UIBaseAppearance : null;
				return a != null ? a.m_brush : null;
			}
		}

		/// <summary>
		/// Gets or sets the gradient of the normal background.
		/// </summary>
		[Category("Appearance")]
		[Description("The gradient of the element's background.")]
		[XmlIgnore]
		public GradientColor BackgroundGradient
		{
			get
			{
				UIBrush brush = NormalBrush;
				return brush != null && brush.ShouldSerializeGradient() ? brush.Gradient : null;
			}
			set
			{
				GetClonedBackground(m_baseAppearance, ElementState.Normal).Gradient = value;
			}
		}

		/// <summary>
		/// Gets or sets the image of the normal background.
		/// </summary>
		[Category("Appearance")]
		[Description("The image of the element's background.")]
		[XmlIgnore]
		public Image BackgroundImage
		{
			get
			{
				UIBrush brush = NormalBrush;
				return brush != null ? brush.Image : null;
			}
			set
			{
				if (BackgroundImage == value)
					return;
				GetClonedBackground(m_baseAppearance, ElementState.Normal).Image = value;
			}
		}

		/// <summary>
		/// Gets or sets how the background image is laid out.
		/// </summary>
		[Category("Appearance")]
		[Description("How the background image is laid out.")]
		[XmlIgnore]
		public ImageLayout BackgroundImageLayout
		{
			get
			{
				UIBrush brush = NormalBrush;
				return brush != null ? brush.ImageLayout : ImageLayout.Tile;
			}
			set
			{
				if (BackgroundImageLayout == value)
					return;
				GetClonedBackground(m_baseAppearance, ElementState.Normal).ImageLayout = value;
			}
		}

		/// <summary>
		/// Gets or sets how the background image is stretched and repeated.
		/// </summary>
		[Category("Appearance")]
		[Description("How the background image is stretched and repeated.")]
		[XmlIgnore]
		public ImageBrushProperties BackgroundImageProperties
		{
			get
			{
				UIBrush brush = NormalBrush;
				return brush != null ? brush.ImageBrushProperties : ImageBrushProperties.Empty;
			}
			set
			{
				GetClonedBackground(m_baseAppearance, ElementState.Normal).ImageBrushProperties = value;
			}
		}

		protected virtual bool ShouldSerializeBackgroundImageProperties()
		{
			return !BackgroundImageProperties.IsEmpty;
		}

		public virtual void ResetBackgroundImageProperties()
		{
			BackgroundImageProperties = ImageBrushProperties.Empty;
		}

		/// <summary>
		/// Gets or sets the thickness of the border of the normal state.
		/// </summary>
		[Category("Appearance")]
		[Description("The thickness of the element's border.")]
		[XmlIgnore]
		public int BorderThickness
		{
			get
			{
				UIBrush brush = NormalBrush;
				return brush != null ? brush.BorderThickness : 0;
			}
			set
			{
				if (BorderThickness == value)
					return;
				GetClonedBackground(m_baseAppearance, ElementState.Normal).BorderThickness = value;
				m_baseAppearance.m_maxAvailableBorder = -1;
				SetAutoSizeInvalid();
			}
		}

		/// <summary>
		/// True when the element's own border thickness differs from its style's.
		/// </summary>
		internal protected bool ShouldSerializeBorderThickness()
		{
			UIBrush own = NormalBrush;
			if (!IsAppearanceCloned || own == null)
				return false;
			UIBrush style = StyleBrush;
			return style == null ? own.BorderThickness >= 0 : own.BorderThickness != style.BorderThickness;
		}

		/// <summary>
		/// Gets or sets the colour of the border of the normal state.
		/// </summary>
		[Category("Appearance")]
		[Description("The color of the element's border.")]
		[XmlIgnore]
		public Color BorderColor
		{
			get
			{
				UIBrush brush = NormalBrush;
				return brush != null ? brush.BorderColor : Color.Transparent;
			}
			set
			{
				if (BorderColor == value)
					return;
				GetClonedBackground(m_baseAppearance, ElementState.Normal).BorderColor = value;
			}
		}

		/// <summary>
		/// True when the element's own border colour differs from its style's.
		/// </summary>
		internal protected bool ShouldSerializeBorderColor()
		{
			UIBrush own = NormalBrush;
			if (!IsAppearanceCloned || own == null)
				return false;
			UIBrush style = StyleBrush;
			return style == null ? own.BorderColor.A != 0 : own.BorderColor != style.BorderColor;
		}

		#endregion

		#region Layout and measuring

		/// <summary>
		/// Gets whether drawing is clipped to the content area.
		/// </summary>
		internal protected virtual bool ClipContentArea
		{
			get { return HasFlags(ElementInternalFlags.ClipContent); }
			set
			{
				if (value)
					SetFlags(ElementInternalFlags.ClipContent);
				else
					ResetFlags(ElementInternalFlags.ClipContent);
			}
		}

		/// <summary>
		/// Gets the templates the element draws its parts with; null when it has none.
		/// </summary>
		internal virtual TemplateList Templates
		{
			get { return null; }
		}

		/// <summary>
		/// Gets how the element may be moved and sized in the designer.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual LayoutBehaviorRules LayoutBehavior
		{
			get { return m_layoutRules; }
		}

		/// <summary>
		/// Gets or sets whether the element is kept from repainting, e.g. while a batch of changes
		/// is made.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool SuspendedRedraw
		{
			get { return HasFlags(ElementInternalFlags.RedrawSuspended); }
			set
			{
				if (value)
					SetFlags(ElementInternalFlags.RedrawSuspended);
				else
					ResetFlags(ElementInternalFlags.RedrawSuspended);
			}
		}

		/// <summary>
		/// Gets the area, in this element's content coordinates, that a child is laid out in.
		/// </summary>
		protected internal virtual Rectangle GetElementArea(UIElement element)
		{
			return new Rectangle(Point.Empty, ContentSize);
		}

		/// <summary>
		/// Moves a point from this element's content coordinates into its parent's content
		/// coordinates; false when it stays put.
		/// </summary>
		internal virtual bool TransformToContainer(ref Point point, UIElement child)
		{
			Rectangle bounds = Bounds;
			Rectangle content = ContentRectangle;
			point.Offset(bounds.X + content.X, bounds.Y + content.Y);
			return false;
		}

		/// <summary>
		/// Reverses <see cref="TransformToContainer"/>.
		/// </summary>
		internal virtual void TransformFromContainer(ref Point point, UIElement child)
		{
			Rectangle bounds = Bounds;
			Rectangle content = ContentRectangle;
			point.Offset(-(bounds.X + content.X), -(bounds.Y + content.Y));
		}

		/// <summary>
		/// Adds the border and the padding to a content size, which gives the element size.
		/// </summary>
		internal void AddBorderAndPadding(ref Size size)
		{
			int border = 2 * BorderOffset;
			size.Width += m_padding.Horizontal + border;
			size.Height += m_padding.Vertical + border;
		}

		/// <summary>
		/// Moves bounds (in the parent's coordinates) inside the border and the padding, which
		/// gives the content area in the parent's coordinates.
		/// </summary>
		internal void AddBorderAndPadding(ref Rectangle bounds)
		{
			int border = BorderOffset;
			bounds.X += m_padding.Left + border;
			bounds.Y += m_padding.Top + border;
			bounds.Width = Math.Max(0, bounds.Width - m_padding.Horizontal - 2 * border);
			bounds.Height = Math.Max(0, bounds.Height - m_padding.Vertical - 2 * border);
		}

		/// <summary>
		/// Adds the border and the padding to a content size on the axes that are not stretched;
		/// a stretched axis takes its size from the parent anyway.
		/// </summary>
		internal void AddBorderAndPaddingForStretch(ref Size size)
		{
			int border = 2 * BorderOffset;
			if (m_layout.HorizontalAlignment != HAlignment.Stretch)
				size.Width += m_padding.Horizontal + border;
			if (m_layout.VerticalAlignment != VAlignment.Stretch)
				size.Height += m_padding.Vertical + border;
		}

		/// <summary>
		/// Measures the whole element (content, padding and border) in availableSize.
		/// </summary>
		internal Size MeasureBoundingSize(Graphics gx, Size availableSize)
		{
			int border = 2 * BorderOffset;
			int dx = m_padding.Horizontal + border;
			int dy = m_padding.Vertical + border;
			Size available = new Size(Math.Max(0, availableSize.Width - dx), Math.Max(0, availableSize.Height - dy));
			Size size = MeasureContentSize(gx, available);
			return new Size(size.Width + dx, size.Height + dy);
		}

		internal Size MeasureBoundingSize(Size availableSize)
		{
			using (UIGraphics gx = CreateGraphicsEx())
			{
				return MeasureBoundingSize(gx.Graphics, availableSize);
			}
		}

		/// <summary>
		/// Brings the bounds up to date: a pending autosize or bounds recalculation is done now.
		/// </summary>
		internal void ValidateBounds()
		{
			if ((m_privateFlags & ElementInternalFlags.LayoutUpdated) != 0)
				ProcessLayoutUpdate();
			if ((m_privateFlags & (ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize)) == ElementInternalFlags.AutoSizeMode
				|| (m_privateFlags & ElementInternalFlags.RecalculateBounds) != 0)
			{
				RecalculateBounds();
			}
		}

		/// <summary>
		/// Makes the host control paint the invalidated areas now.
		/// </summary>
		public void Update()
		{
			if (m_control != null && !m_control.IsDisposed && DoInvalidate)
				m_control.Update();
		}

		/// <summary>
		/// Repaints the element at once.
		/// </summary>
		public void Refresh()
		{
			Invalidate();
			Update();
		}

		/// <summary>
		/// Returns a Graphics to measure or draw with outside of a paint; dispose it after use.
		/// </summary>
		internal UIGraphics CreateGraphicsEx()
		{
			return UIGraphics.FromElement(this);
		}

		#endregion

		#region Scaling

		internal override void Scale(SizeF includedFactor, SizeF excludedFactor)
		{
			ScaleElement(includedFactor, BoundsSpecified.All);
		}

		/// <summary>
		/// Scales the parts of the element that follow the DPI, without its bounds.
		/// </summary>
		internal void ScaleElement(SizeF includedFactor, SizeF excludedFactor)
		{
			ScaleElement(includedFactor, BoundsSpecified.None);
		}

		/// <summary>
		/// Scales the element: with specified other than None its layout, padding and corners, and
		/// always the borders of its own brushes. Subclasses scale their own metrics.
		/// </summary>
		protected virtual void ScaleElement(SizeF factor, BoundsSpecified specified)
		{
			if (specified != BoundsSpecified.None)
				ScaleLayout(factor);
			if (IsAppearanceCloned && m_baseAppearance != null)
			{
				bool designMode = Site != null && Site.DesignMode;
				ScaleBrush(m_baseAppearance.m_brush, factor, designMode);
				for (ElementState state = ElementState.Pressed; state <= ElementState.Focused; state++)
				{
					UIAppearance a = m_baseAppearance.Appearance(state);
					if (a != null)
						ScaleBrush(a.m_brush, factor, designMode);
				}
				m_baseAppearance.m_maxAvailableBorder = -1;
			}
		}

		private static void ScaleBrush(UIBrush brush, SizeF factor, bool force)
		{
			if (brush != null)
				brush.Scale(factor.Width, factor.Height, force);
		}

		/// <summary>
		/// Scales the layout (size and margins), the padding and the corner radius.
		/// </summary>
		internal void ScaleLayout(SizeF factor)
		{
			base.Scale(factor, factor);
		}

		#endregion

		#region Data binding

		/// <summary>
		/// Gets or sets the object the element's bindings read from; null means the parent's.
		/// </summary>
		[Category("Data")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public virtual object DataContext
		{
			get
			{
				if (m_dataContext != null)
					return m_dataContext;
				UIControl parent = Parent;
				if (parent != null)
					return parent.GetDataContext();
				return null;
			}
			set
			{
				if (m_dataContext != value)
				{
					m_dataContext = value;
					OnDataContextChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The data context the element gives its children; a list view gives its DataSource,
		/// which is read from its own DataContext.
		/// </summary>
		protected virtual object GetDataContext()
		{
			return DataContext;
		}

		/// <summary>
		/// Called when the data context changes; the bindings attach to the new one.
		/// </summary>
		protected internal virtual void OnDataContextChanged(EventArgs e)
		{
			if (m_dataBindings != null)
				m_dataBindings.UpdateBindings();
		}

		/// <summary>
		/// Gets or sets the binding context; null means the parent's, else the host control's.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public BindingContext BindingContext
		{
			get
			{
				if (m_bindingContext != null)
					return m_bindingContext;
				UIControl parent = Parent;
				if (parent != null)
					return parent.BindingContext;
				if (m_control != null)
					return m_control.BindingContext;
				return null;
			}
			set
			{
				if (m_bindingContext != value)
				{
					m_bindingContext = value;
					OnBindingContextChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Called when the binding context changes; the bindings attach to the new one.
		/// </summary>
		protected internal virtual void OnBindingContextChanged(EventArgs e)
		{
			if (m_dataBindings != null)
				m_dataBindings.UpdateBindings();
			// Children that inherit the context follow it.
			UIPanel panel = this as UIPanel;
			if (panel != null && panel.HasChildren)
			{
				foreach (UIElement child in panel.Children)
				{
					UIControl control = child as UIControl;
					if (control != null)
						control.OnParentBindingContextChanged(e);
				}
			}
		}

		/// <summary>
		/// A new parent can give a new inherited data and binding context, so the bindings of the
		/// element and its children attach again.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (m_bindingContext == null)
				OnBindingContextChanged(e);
			else if (m_dataBindings != null && m_dataBindings.Count > 0)
				m_dataBindings.UpdateBindings();
		}

		/// <summary>
		/// Called when the binding context of the parent (or host control) changes; only an
		/// element that inherits its context is affected.
		/// </summary>
		internal void OnParentBindingContextChanged(EventArgs e)
		{
			if (m_bindingContext == null)
				OnBindingContextChanged(e);
		}

		/// <summary>
		/// Gets the data bindings of the element.
		/// </summary>
		[Category("Data")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public ElementBindingsCollection DataBindings
		{
			get
			{
				if (m_dataBindings == null)
					m_dataBindings = new ElementBindingsCollection(this);
				return m_dataBindings;
			}
		}

		/// <summary>
		/// Writes the values of the bindings that update on validation back to the data source;
		/// false when a value could not be written.
		/// </summary>
		internal bool DoValidation()
		{
			if (m_dataBindings == null)
				return true;
			try
			{
				for (int i = 0; i < m_dataBindings.Count; i++)
				{
					ElementBinding binding = m_dataBindings[i];
					if (binding.DataSourceUpdateMode == DataSourceUpdateMode.OnValidation)
						binding.WriteValue();
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		#endregion
	}
}
