/*
 * Implements a scrollable option list made of sections of rows, where a row can toggle a check or
 * radio box, host a right-side control, or open a sub-page that replaces the list with another
 * section list or with a separate form. Layout runs in two steps: OnLayoutUpdated computes header
 * heights and the icon width, then MeasureContentSize stacks headers and rows and caches each
 * one's position and height, which OnPaint, ItemBounds and the hit tests read back. Three shared
 * template elements (header, normal row, selected row) are restyled row by row while painting, and
 * most appearance properties forward to them. Selection goes through Select, which raises a
 * cancellable SelectionChanging and then SelectionChanged. Page navigation goes through
 * OnPageChanged, which swaps the current page so that Sections returns a different collection, or
 * shows the page's form in place, animating the switch when PageAnimationDelay is positive.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using Renvaren.Controls;
using Renvaren.Drawing;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Design;
using Renvaren.UIElements.Effects;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents OptionView, control for switching between sub forms using roll animation
	/// </summary>
	[Designer(typeof(UIOptionViewDesigner))]
	[DefaultEvent("ButtonStateChanged")]
	public class UIOptionView : UIScrollView
	{
		/// <summary>
		/// Represents templates used in HeaderTemplate and RowTemplate properties		
		/// </summary>
		private enum Template
		{
		    /// <summary>
			/// Template based on UILabel defining section header
			/// </summary>
			Header,
			/// <summary>
			/// Template based on UIRowLabel defining normal section row
			/// </summary>
			NormalRow,
			/// <summary>
			/// Template based on UIRowLabel defining ehlighted row
			/// </summary>
			SelectedRow,
			/// <summary>
			/// Templat count;
			/// </summary>
			Count
		}

        #region Members

        /// <summary>
        /// Read only by AnimateForm to decide whether a page's form is sized to the parent's
        /// content area or to this view's own bounds.
        /// </summary>
        private FormLocationType	m_formAreaType;
        
        /// <summary>
        /// Holds the three template slots indexed by the Template enum (Header, NormalRow,
        /// SelectedRow); each slot is filled lazily by its template property getter, and the list
        /// is disposed with the view.
        /// </summary>
        private TemplateList		m_templates = new TemplateList(3);
        /// <summary>
        /// Row type used when neither a section nor an item picks one; the DefaultRowType setter
        /// maps Default to OnlyText, so this field never holds Default.
        /// </summary>
        private OptionLabelType		m_optionRowType = OptionLabelType.OnlyText;

        private ImageListEx			m_imageList;

        /// <summary>
        /// Stays null until ImageTransparentColor first changes, and is then created and given a
        /// color key for that color; it is released in Dispose.
        /// </summary>
        internal ImageAttributes	m_imageAttributes;

        private Color				m_imageTransparentColor = Color.Transparent;

        /// <summary>
        /// Recomputed on every OnLayoutUpdated: 0 when no item in the current sections has an icon
        /// or image index, otherwise the row height minus DPIScaleX(5). Painting and measuring use
        /// a non-zero value, together with ShowIcons, to reserve an icon column.
        /// </summary>
        private int					m_iconWidth;

        /// <summary>
        /// Passed as the duration to DoAnimation; OnPageChanged takes the non-animated path when
        /// this is zero or negative.
        /// </summary>
        private int					m_animationDelay = 300;

        /// <summary>
        /// Minimum and default row height; auto-height rows never measure shorter than this.
        /// </summary>
        private int					m_rowHeight = 37;

        /// <summary>
        /// Row width last used by MeasureContentSize, also used for ItemBounds and hit testing.
        /// Resetting it to 0 makes the next measurement differ from the available width, so every
        /// item's cached text and label sizes are cleared and re-measured.
        /// </summary>
        internal int				m_rowWidth;

        /// <summary>
        /// -1 is a sentinel: painting then uses the row height as the icon area width.
        /// </summary>
        private int					m_iconAreaWidth = -1;

        /// <summary>
        /// Currently highlighted row; it is drawn with SelectedRowTemplate and is the target of
        /// Enter, Right and click handling.
        /// </summary>
        private OptionLabel			m_selectedItem;
        /// <summary>
        /// Non-null while a page's form is shown in place of the list; drawing, mouse and keyboard
        /// input are then routed to it.
        /// </summary>
        private UIBaseForm			m_externForm;
        /// <summary>
        /// Right-side control of the selected row that receives key input while focused and gets
        /// focus back when a touch scroll ends; every successful selection change clears it.
        /// </summary>
        private UIElement			m_selectedElement;
        /// <summary>
        /// Holds the ShowIcon and ShowHeader bits read by ShowIcons and ShowSectionTitles.
        /// </summary>
        private InternalOptionItemFlags m_optionTableFlags;

        /// <summary>
        /// Null means the home page is shown; otherwise Sections returns this page's sections when
        /// it is an OptionPage.
        /// </summary>
        private OptionBasePage		m_currentPage;
        /// <summary>
        /// Created together with m_sections in the Sections getter and wraps that root collection,
        /// so navigating back to it restores the root list.
        /// </summary>
        private OptionBasePage		m_homePage;
        private OptionSectionCollection m_sections;
        
        #endregion
        
        /// <summary>
        /// Initiates a new <see cref="UIOptionView"/> instance
        /// </summary>
		public UIOptionView()
		{
            // Vertical bounce is the default that ShouldSerializeBounceMode compares against;
            // icons and section headers start out shown.
            BounceMode = BounceMode.Vertical;
            m_optionTableFlags = InternalOptionItemFlags.ShowIcon |	InternalOptionItemFlags.ShowHeader;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the UIOptionTable and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
        {
            // Managed members are released only on an explicit dispose; m_sections is dropped in
            // either case.
            if (disposing)
            {
                m_templates.Dispose();

                if (m_sections != null)
                {
		            // Each section is disposed from last to first before the collection is
		            // cleared.
		            for (int i = m_sections.Count - 1; i >= 0; i--)
                        m_sections[i].Dispose();

                    m_sections.Clear();
                }

                if (m_imageAttributes != null)
                {
		            m_imageAttributes.Dispose();
		            m_imageAttributes = null;
                }
            }

            m_sections = null;

			base.Dispose(disposing);
		}

        /// <summary>
        /// Exposes the three template slots to the base element so it can treat them as this view's
        /// templates.
        /// </summary>
        internal override TemplateList Templates
        {
            get
            {
                return m_templates;
            }
        }

        /// <summary>
        /// Specifies a template used for drawing the section headers in this <see cref="UIOptionView"/>.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Category("Templates")]
		public UILabel HeaderTemplate
		{
			get
			{
                // Creating the label through the setter, not by writing the slot directly, makes
                // sure the new label is registered as a template of this view and layout is
                // requested.
                if (m_templates[(int)Template.Header] == null)
                    HeaderTemplate = new UILabel();

                return m_templates[(int)Template.Header] as UILabel;
			}
            set
            {
                // Assigning the same instance again does nothing; a new instance is registered as
                // a template so it is linked to this view.
                if (m_templates[(int)Template.Header] != value)
                {
                    m_templates[(int)Template.Header] = value;
                    m_templates[(int)Template.Header].RegisterAsTemplate(this);
                    // While the LayoutUpdated flag is set a layout pass is already outstanding, so
                    // no extra UpdateLayout is started; ScaleElement relies on this to batch its
                    // changes into one pass.
                    if (!HasFlags(ElementInternalFlags.LayoutUpdated))
                        UpdateLayout();
                }
		    }
		}

		/// <summary>
		///  Gets or sets the font used to display section header.
		/// </summary>
		[Category("Appearance - Section")]
		[Description("The font used to display section header.")]
		[XmlAttribute]
		[Localizable(true)]
		[AmbientValue((string)null)]
		public Font HeaderFont
		{
			get
			{
                // Section header appearance is kept entirely on the header template; this view
                // stores no font of its own.
                return HeaderTemplate.Font;
			}
			set
			{
                HeaderTemplate.Font = value;
		        // Header heights are measured from this font in OnLayoutUpdated, so a font change
		        // needs a relayout and not only a repaint.
		        UpdateLayout();
			}
		}
		
		/// <exclude/>
		protected virtual bool ShouldSerializeHeaderFont()
		{
            // The font is serialized only when the header template has its own appearance copy and
            // its style font differs from the base appearance font.
            if (!HeaderTemplate.IsAppearanceCloned)
                return false;

            UIText text = HeaderTemplate.StyleText;
            return (text != null ? text.Font : null) != HeaderTemplate.m_baseAppearance.m_text.Font;
		}

		/// <exclude/>
		public virtual void ResetHeaderFont()
		{
            // Resetting the font can change header heights, hence the layout request.
            HeaderTemplate.ResetFont();
			UpdateLayout();
		}

		/// <summary>
		///  Gets or sets the color used to display section header.
		/// </summary>
		[Category("Appearance - Section")]
		[Description("The color used to display section header.")]
		[XmlAttribute]
		[AmbientValue(typeof(Color), "Empty")]
		public Color HeaderForeColor
		{
			get
			{
                return HeaderTemplate.ForeColor;
			}
			set
			{
                // Color changes leave sizes unchanged, so a repaint is enough.
                HeaderTemplate.ForeColor = value;
		        Invalidate();
			}
		}
		
		/// <exclude/>
		protected virtual bool ShouldSerializeHeaderForeColor()
		{
            return HeaderTemplate.ShouldSerializeForeColor();
		}

		/// <exclude/>
		public virtual void ResetHeaderColor()
		{
            HeaderTemplate.ResetForeColor();
            Invalidate();
		}

		#region Row - BaseItem template

        /// <summary>
		/// Specifies a template used for drawing the rows in OptionTable.
		/// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Category("Templates")]
        public UIOptionRow RowTemplate
        {
            get
            {
                // Lazily creates the normal row template through the setter, the same way
                // HeaderTemplate does.
                if (m_templates[(int)Template.NormalRow] == null)
                    RowTemplate = new UIOptionRow();

                return m_templates[(int)Template.NormalRow] as UIOptionRow;
            }
            set
            {
                if (m_templates[(int)Template.NormalRow] != value)
                {
                    m_templates[(int)Template.NormalRow] = value;
                    m_templates[(int)Template.NormalRow].RegisterAsTemplate(this);
                    if (!HasFlags(ElementInternalFlags.LayoutUpdated))
                        UpdateLayout();
                }
            }
		}

        /// <summary>
		/// Specifies a template used for drawing the selected row in this UIOptionView.
		/// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Category("Templates")]
        public UIOptionRow SelectedRowTemplate
        {
            get
            {
                // Lazily creates the selected row template; OnPaint copies the icon area size and
                // corner radius onto it before each use.
                if (m_templates[(int)Template.SelectedRow] == null)
                    SelectedRowTemplate = new UIOptionRow();

                return m_templates[(int)Template.SelectedRow] as UIOptionRow;
            }
            set
            {
                if (m_templates[(int)Template.SelectedRow] != value)
                {
                    m_templates[(int)Template.SelectedRow] = value;
                    m_templates[(int)Template.SelectedRow].RegisterAsTemplate(this);
                    if (!HasFlags(ElementInternalFlags.LayoutUpdated))
                        UpdateLayout();
                }
		    }
		}

		/// <summary>
		///  Gets or sets the color used to display row title when the row is selected.
		/// </summary>
		[Category("Appearance - Section")]
		[Description("The color used to display row title when the row is selected.")]
		[XmlAttribute]
        [AmbientValue(typeof(Color), "Empty")]
		public System.Drawing.Color SelectedForeColor
		{
			get
			{
                return SelectedRowTemplate.ForeColor;
			}
			set
			{
                // Only the selected template changes; the normal row's fore color is separate.
                SelectedRowTemplate.ForeColor = value;
                Invalidate();
			}
		}
		
		/// <exclude/>
		protected virtual bool ShouldSerializeSelectedForeColor()
		{
            return SelectedRowTemplate.ShouldSerializeForeColor();
		}
		
		/// <exclude/>
        public virtual void ResetSelectedForeColor()
		{
            SelectedRowTemplate.ResetForeColor();
			Invalidate();
		}

		/// <summary>
		///  Gets or sets the font used to display row description.
		/// </summary>
		[Category("Appearance - Section")]
		[Description("The font used to display row description.")]
		[XmlAttribute]
		[Localizable(true)]
		[AmbientValue((string)null)]
		public System.Drawing.Font LabelFont
		{
			get
			{
				return RowTemplate.LabelFont;
			}
			set
			{
				// The label font goes to both row templates so a selected row measures and draws
				// its label the same way as a normal row; layout reruns because auto-height rows
				// depend on it.
				RowTemplate.LabelFont = value;
				SelectedRowTemplate.LabelFont = value;
                UpdateLayout();
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeLabelFont()
        {
            // Serialization checks only the normal row template, because the setter always writes
            // both.
            return RowTemplate.ShouldSerializeLabelFont();
        }

		
		/// <exclude/>
        public virtual void ResetLabelFont()
        {
            RowTemplate.ResetLabelFont();
            SelectedRowTemplate.ResetLabelFont();
            UpdateLayout();
        }


		/// <summary>
		///  Gets or sets the color used to display row description.
		/// </summary>
		[Category("Appearance - Section")]
		[Description("The color used to display row description.")]
		[XmlAttribute]
        [AmbientValue(typeof(Color), "Empty")]
		public System.Drawing.Color LabelForeColor
		{
			get
			{
				return RowTemplate.LabelForeColor;
			}
			set
			{
				// Unlike LabelFont, this color goes only to the normal row template; the selected
				// row's label color is set through SelectedLabelForeColor.
				RowTemplate.LabelForeColor = value;
                Invalidate();
			}
		}
		
		/// <exclude/>
        protected virtual bool ShouldSerializeLabelForeColor()
        {
            return RowTemplate.ShouldSerializeLabelForeColor();
        }

		/// <exclude/>
        public virtual void ResetLabelForeColor()
        {
            RowTemplate.ResetLabelForeColor();
            Invalidate();
        }

		/// <summary>
		///  Gets or sets the color used to display row description when the row is selected.
		/// </summary>
		[Category("Appearance - Section")]
		[Description("The color used to display row description when the row is selected.")]
		[XmlAttribute]
        [AmbientValue(typeof(Color), "Empty")]
		public System.Drawing.Color SelectedLabelForeColor
		{
			get
			{
				return SelectedRowTemplate.LabelForeColor;
			}
			set
			{
				SelectedRowTemplate.LabelForeColor = value;
                Invalidate();
			}
		}
		
		/// <exclude/>
        protected virtual bool ShouldSerializeSelectedLabelForeColor()
        {
            return SelectedRowTemplate.ShouldSerializeLabelForeColor();
        }

		/// <exclude/>
        public virtual void ResetSelectedLabelForeColor()
        {
            SelectedRowTemplate.ResetLabelForeColor();
        }

		/// <summary>
		/// Specifies where the forms of option pages are placed when they are shown.
		/// </summary>
        [DefaultValue(FormLocationType.Default)]
		[Category("Behavior")]
        [XmlAttribute]
		public FormLocationType FormLocationType
		{
			get
			{
				return m_formAreaType;
			}
			set
			{
				// Only stored; AnimateForm reads it the next time a form page is shown or hidden.
				m_formAreaType = value;
			}
		}

		/// <exclude/>
		[Category("Appearance - Section")]
        [XmlAttribute]
		public int SectionBorderThickness
		{
			get
			{
				return RowTemplate.BorderThickness;
			}
			set
			{
                // The change check reads the normal template only, and the value is then copied to
                // both templates so normal and selected rows keep the same border width.
                if (RowTemplate.BorderThickness != value)
                {
				    RowTemplate.BorderThickness = value;
				    SelectedRowTemplate.BorderThickness = value;
				    Invalidate();
                }
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeSectionBorderThickness()
        {
            return RowTemplate.ShouldSerializeBorderThickness();
        }

		/// <exclude/>
		[Category("Appearance - Section")]
        [XmlAttribute]
		public Color SectionBorderColor
		{
			get
			{
				return RowTemplate.BorderColor;
			}
			set
			{
				// An empty color is stored as Transparent, so the stored value is never Empty and
				// the equality check compares like with like.
				if (value.IsEmpty)
					value = Color.Transparent;
                if (RowTemplate.BorderColor != value)
                {
                    RowTemplate.BorderColor = value;
                    Invalidate();
                }
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeSectionBorderColor()
        {
            return RowTemplate.ShouldSerializeBorderColor();
        }


		/// <exclude/>
		[Category("Appearance - Section")]
        [XmlAttribute]
        [DefaultValue(typeof(Color), "Transparent")]
		public Color OddRowColor
		{
			get
			{
				// Maps to the row template's AlternateRowColor; OnPaint marks the second, fourth
				// and later even-numbered positions in each section as alternate rows.
				return RowTemplate.AlternateRowColor;
			}
			set
			{
				RowTemplate.AlternateRowColor = value;
                Invalidate();
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeOddRowColor()
        {
            // Serialized only when it differs from Transparent, matching the DefaultValue
            // attribute on the property.
            return RowTemplate.AlternateRowColor != Color.Transparent;
        }

		/// <exclude/>
        public void ResetOddRowColor()
		{
			OddRowColor = Color.Transparent;
		}

		/// <exclude/>
		[Category("Appearance - Section")]
		[XmlAttribute]
		public Color RowColor
		{
			get
			{
				return RowTemplate.BackColor;
			}
			set
			{
				// Only the normal template's back color changes; the selected row keeps
				// SelectedRowColor.
				RowTemplate.BackColor = value;
                Invalidate();
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeRowColor()
        {
            return RowTemplate.ShouldSerializeBackColor();
        }

		/// <exclude/>
		[Category("Appearance - Section")]
        [XmlAttribute]
		public Color SelectedRowColor
		{
			get
			{
				return SelectedRowTemplate.BackColor;
			}
			set
			{
				SelectedRowTemplate.BackColor = value;
                Invalidate();
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeSelectedRowColor()
        {
            return SelectedRowTemplate.ShouldSerializeBackColor();
        }

		/// <exclude/>
        [XmlAttribute]
        [Category("Appearance - Section")]
        public Color SelectedBorderColor
		{
			get
			{
				return SelectedRowTemplate.BorderColor;
			}
			set
			{
				// Same Empty-to-Transparent normalization as SectionBorderColor, here on the
				// selected template.
				if (value.IsEmpty)
					value = Color.Transparent;
				if (SelectedRowTemplate.BorderColor != value)
				{
					SelectedRowTemplate.BorderColor = value;
					Invalidate();
				}
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeSelectedBorderColor()
        {
            return SelectedRowTemplate.ShouldSerializeBorderColor();
        }

		/// <exclude/>
        [XmlAttribute]
        [Category("Appearance - Section")]
        public int SectionRoundedCornerRadius
		{
			get
			{
				return RowTemplate.RoundedCornerRadius;
			}
			set
			{
				// Only the normal template stores the radius; OnPaint copies it onto the selected
				// template before drawing the selected row.
				RowTemplate.RoundedCornerRadius = value;
				Invalidate();
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeSectionRoundedCornerRadius()
        {
            return RowTemplate.ShouldSerializeRoundedCornerRadius();
        }

		/// <exclude/>
        [XmlAttribute]
        [Category("Appearance - Section")]
        public OptionLabelType DefaultRowType
		{
			get
			{
				return m_optionRowType;
			}
			set
			{
                // Default cannot be the view's own type, since sections and items use Default to
                // mean "use the view's type"; it is stored as OnlyText instead.
                if (value == OptionLabelType.Default)
                    value = OptionLabelType.OnlyText;
                if (m_optionRowType != value)
                {
                    m_optionRowType = value;
                    // Row type affects auto-height measurement, so clearing the cached row width
                    // forces every item to be re-measured in the coming layout.
                    m_rowWidth = 0;
                    UpdateLayout();
                }
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeDefaultRowType()
        {
            // OnlyText is the value the setter falls back to, so only other types are serialized.
            return m_optionRowType != OptionLabelType.OnlyText;
        }

		/// <exclude/>
        public virtual void ResetDefaultRowType()
        {
            DefaultRowType = OptionLabelType.OnlyText;
        }

		#endregion

		#region Section Header

		/// <summary>
		/// Show or hide the section titles
		/// </summary>
        [DefaultValue(true)]
		[Category("Behavior")]
        [XmlAttribute]
		public bool ShowSectionTitles
		{
            get { return (m_optionTableFlags & InternalOptionItemFlags.ShowHeader) != 0; }
			set
			{
                // Header heights are computed only when titles are shown, so toggling needs a
                // relayout unless one is already outstanding.
                if (ShowSectionTitles != value)
                {
                    if (value)
                        m_optionTableFlags |=  InternalOptionItemFlags.ShowHeader;
                    else
                        m_optionTableFlags &=  ~InternalOptionItemFlags.ShowHeader;

                    if (!HasFlags(ElementInternalFlags.LayoutUpdated))
                        UpdateLayout();
                }
			}
		}
		#endregion

		#region Row icons
		/// <summary>
		/// Show or hide the icons for the item images
		/// </summary>
        [DefaultValue(true)]
		[Category("Behavior")]
        [XmlAttribute]
		public bool ShowIcons
		{
            get { return (m_optionTableFlags & InternalOptionItemFlags.ShowIcon) != 0; }
            set
            {
                // The XOR is true only when the stored bit differs from the requested value, so
                // setting the current value does nothing.
                if ((((m_optionTableFlags & InternalOptionItemFlags.ShowIcon) != 0) ^ value) == true)
                {
                    if (value)
                        m_optionTableFlags |= InternalOptionItemFlags.ShowIcon;
                    else
                        m_optionTableFlags &= ~InternalOptionItemFlags.ShowIcon;

                    // Icons are only drawn or hidden, so a repaint is requested rather than a
                    // relayout.
                    Invalidate();
                }
            }
		}

		/// <summary>
		/// Gets or sets the default ImageList that will be used for icons.
		/// </summary>
		[Category("Appearance - Section")]
		[Description("Gets or sets the default ImageList that will be used for icons.")]
        [XmlAttribute]
		public ImageListEx ImageList
		{
            get { return m_imageList; }
            set
            {
                if (m_imageList != value)
                {
                    m_imageList = value;
                    // Changing the image list requests a relayout.
                    UpdateLayout();
                }
            }
        }
        
        /// <exclude/>
        protected virtual bool ShouldSerializeImageList()
        {
            // Serialized only when a list is assigned; ResetImageList sets it back to null.
            return m_imageList != null;
        }

        /// <exclude/>
        public virtual void ResetImageList()
        {
            ImageList = null;
        }

        
        /// <summary>
        /// Indicates whether specified color should be used as transparent.
        /// </summary>
		[Category("Appearance - Section")]
		[Description("Indicates whether specified color should be used as transparent.")]
		[DefaultValue(typeof(Color), "Transparent")]
        [XmlAttribute]
		public Color ImageTransparentColor
		{
			get
			{
				return m_imageTransparentColor;
			}
			set
			{
				// Empty is stored as Transparent so the comparison and the color key never see an
				// empty color.
				if (value.IsEmpty)
					value = Color.Transparent;
				if (value != m_imageTransparentColor)
				{
					m_imageTransparentColor = value;
					if (m_imageAttributes == null)
						m_imageAttributes = new ImageAttributes();
					// Passing the same color as low and high key makes only that exact color
					// transparent when images are drawn with these attributes.
					m_imageAttributes.SetColorKey(value, value);
				}
			}
		}

        #endregion

        /// <summary>
        /// Duration handed to the push animation when switching pages; zero or a negative value
        /// switches pages without animating.
        /// </summary>
        [DefaultValue(300)]
		[Category("Behavior")]
        [XmlAttribute]
		public int PageAnimationDelay
		{
			get
			{
				return m_animationDelay;
			}
			set
			{
				m_animationDelay = value;
			}
		}

		#region Row height

		/// <summary>
		/// Gets or sets the height of the an option item row.
		/// </summary>
		[Category("Appearance - Section")]
        [XmlAttribute]
		public int RowHeight
		{
			get
			{
				return m_rowHeight;
			}
			set
			{
                // A new height is kept and layout reruns unless a layout pass is already
                // outstanding.
                if (value != m_rowHeight)
                {
                    m_rowHeight = value;
                    if (!HasFlags(ElementInternalFlags.LayoutUpdated))
                        UpdateLayout();
                }
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeRowHeight()
        {
            // Compared with the DPI-scaled 37 rather than the raw field initializer.
            return m_rowHeight != Constants.DPIScaleX(37);
        }

		/// <summary>
		/// gets or sets the width of the icon area
		/// </summary>
		[Category("Appearance - Section")]
        [XmlAttribute]
		public int IconAreaWidth
		{
			get { return m_iconAreaWidth; }
			set 
			{ 
				// The icon area width only matters when icons are shown, so no repaint is
				// requested while they are hidden.
				if (m_iconAreaWidth != value)
				{
					m_iconAreaWidth = value;
                    if (ShowIcons)
					    Invalidate();
				}
			}
		}

		/// <exclude/>
        protected virtual bool ShouldSerializeIconAreaWidth()
        {
            // -1 is the sentinel that makes painting use the row height as icon area width.
            return m_iconAreaWidth != -1;
        }
        #endregion Row height

		#region Control overrides

        /// <exclude/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal override Size DefaultSize
		{
			get
			{
		        // Three rows tall at the current row height; with the initial 37 this gives 220 by
		        // 111.
		        return new Size(220, 3 * m_rowHeight);
			}
		}

		#region Appearance default properties support
        /// <exclude/>
        protected override void OnForeColorChanged()
        {
            // Whenever the view's own fore color changes or is reset, the row template's fore
            // color is set to Transparent.
            RowTemplate.ForeColor = Color.Transparent;
        }

        /// <exclude/>
        public override void ResetForeColor()
        {
            RowTemplate.ForeColor = Color.Transparent;
            base.ResetForeColor();
        }

		#endregion

		/// <exclude/>
		protected internal override void OnFontChanged(UIElement fontOwner, System.Drawing.Font font)
		{
			// Row template fonts are cleared before the base handling runs, and the cached row
			// width is reset so every row is measured again with the new font.
			RowTemplate.Font = null;
			SelectedRowTemplate.Font = null;
            base.OnFontChanged(fontOwner, font);
            m_rowWidth = 0;
            UpdateLayout();
		}

		/// <exclude/>
        protected internal override void OnEnabledChanged()
		{
            // Disabling the view tries to drop the selection; Select(null) can be refused by a
            // SelectionChanging handler or by a failing validation of the selected row's control.
            if (!Enabled)
                Select(null);

            base.OnEnabledChanged();
		}

		/// <exclude/>
		protected override void OnForegroundChanged(object sender, UITextEventArgs e)
		{
		    // Only changes to the view's own disabled text are copied, as font, color and shadow,
		    // to the row template's disabled text, so disabled rows follow the view's disabled
		    // look.
		    UIText thisText = DisabledText;
		    if (sender == thisText)
		    {
		        UIText rowText = RowTemplate.DisabledText;
		        rowText.Font = thisText.Font;
		        rowText.ForeColor = thisText.ForeColor;
                rowText.ForeShadow = thisText.ForeShadow;
		    }

            base.OnForegroundChanged(sender, e);
		}

        /// <summary>
        /// Scales stored sizes in place and recurses into OptionPage items, so the sections of
        /// sub-pages are scaled together with the visible ones.
        /// </summary>
        private void ScaleSection(OptionSectionCollection sections, SizeF factor)
        {
            if (sections.Count > 0)
            {
                foreach (OptionSection section in sections)
                {
                    // Widths and heights are truncated by the int cast, for example 37 times 1.5
                    // becomes 55.
                    section.m_LabelWidth = (int)(section.m_LabelWidth * factor.Width);
                    foreach (OptionLabel label in section.Items)
                    {
                        UIElement ctrl = label.RightControl;
                        if (ctrl != null)
                        {
                            // The control's CanInvalidateTemplate flag is cleared while it is
                            // scaled and then put back to its earlier state, so scaling does not
                            // route through GetElementArea's template handling.
                            bool bInvalidate = ctrl.HasFlags(ElementInternalFlags.CanInvalidateTemplate);
                            ctrl.ResetFlags(ElementInternalFlags.CanInvalidateTemplate);
                            ctrl.Scale(factor);
                            if (bInvalidate)
                                ctrl.SetFlags(ElementInternalFlags.CanInvalidateTemplate);
                            else
                                ctrl.ResetFlags(ElementInternalFlags.CanInvalidateTemplate);
                        }
                        if (label is OptionPage)
                            ScaleSection(((OptionPage)label).Sections, factor);
                        // Only heights already measured or set are scaled; a zero height still
                        // means "measure me".
                        if (label.Height > 0)
                            label.m_height = (int)(factor.Width * label.m_height);
                    }
                }
            }
        }

        /// <exclude/>
        protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
        {
            // With BoundsSpecified.None nothing of this view's own sizes is scaled and only the
            // base scaling runs.
            if (specified != BoundsSpecified.None)
            {
                m_rowHeight	= (int)(m_rowHeight * factor.Height);
                // Only a positive icon area width is scaled, which keeps the -1 sentinel intact.
                if (m_iconAreaWidth > 0)
                    m_iconAreaWidth = (int)(m_iconAreaWidth * factor.Height);

                // Setting LayoutUpdated first makes this class's layout-triggering setters skip
                // their UpdateLayout calls while the templates and sections are scaled; a single
                // layout then runs after the base scaling if the flag is still set.
                SetFlags(ElementInternalFlags.LayoutUpdated);
                HeaderTemplate.ScaleElement(factor, factor);
                RowTemplate.ScaleElement(factor, factor);
                SelectedRowTemplate.ScaleElement(factor, factor);
                ScaleSection(Sections, factor);
            }
            base.ScaleElement(factor, specified);
            if (HasFlags(ElementInternalFlags.LayoutUpdated))
                UpdateLayout();
        }

		/// <exclude/>
        protected override void OnResize(Size newCtrlSize)
        {
            m_rowWidth = 0;
		    base.OnResize(newCtrlSize);
            UpdateLayout();
        }

        #endregion

		/// <exclude/>
		protected internal override void OnLayoutUpdated()
		{
			// Computes the per-section header height and the shared icon width, then measures the
			// content to size the scroll document; MeasureContentSize later turns these into row
			// positions.
			OptionSectionCollection sections = Sections;
			Size size;
            Size sz = Size.Empty;
            bool bAutoSize = HasFlags(ElementInternalFlags.AutoSizeMode);
            bool bShowTitles = ShowSectionTitles;

            // The flag marks layout as in progress until the sections are processed; it is cleared
            // before measuring so MeasureContentSize does not call ProcessLayoutUpdate again.
            SetFlags(ElementInternalFlags.LayoutUpdated);
            // The previous size is remembered so that, at the end, a parent panel is rearranged
            // only when auto sizing really changed the size.
            if (HasFlags(ElementInternalFlags.RecalculateBounds))
                size = Layout.Size;
            else
                size = Size;

			// Reset so the loop below can pick it up again from the first item that has an icon or
			// an image index.
			m_iconWidth	= 0;
			if (sections.Count > 0)
			{
		        UILabel sectionStyle	= HeaderTemplate;

				foreach (OptionSection section in sections)
				{
                    // Every section and item is flagged so its right-side control position is
                    // recomputed on the next paint.
                    section.m_flags |= InternalOptionItemFlags.RecalculateCtrl;
					section.m_height = 0;

                    // A section without display text, or any section while titles are hidden,
                    // keeps a header height of 0, and the measured layout then starts its rows
                    // right at the section position.
                    if (bShowTitles && !String.IsNullOrEmpty(section.DisplayText))
                    {
                        // Wrapped titles are measured with the real text on the shared header
                        // template, so one section's text is left on the template afterwards;
                        // OnPaint sets the text again before drawing.
                        if (section.WrapText)
                        {
                            sectionStyle.WordWrap = true;
                            sectionStyle.Text = section.DisplayText;
                            section.m_height = sectionStyle.DesiredSize.Height;
                        }
                        else
                        {
                            VAlignment align = sectionStyle.VerticalAlignment;
                            sectionStyle.WordWrap = false;
                            // Unwrapped titles take one line: vertical padding plus two border
                            // offsets, plus either a measured "Q" for centered or stretched text,
                            // or the template height otherwise. For example, padding 5 + 0, border
                            // offset 0 and a "Q" 13 pixels high give a header 18 pixels high.
                            section.m_height = sectionStyle.Padding.Vertical + 2 * sectionStyle.BorderOffset;
                            if (align == VAlignment.Stretch || align == VAlignment.Center)
                                section.m_height += sectionStyle.MeasureString("Q").Height;
                            else
                                section.m_height += sectionStyle.Height;
                        }
                    }
					foreach (OptionLabel item in section.Items)
					{
                        item.m_flags |= InternalOptionItemFlags.RecalculateCtrl;
						if (m_iconWidth == 0)
						{
							// A single item with an icon anywhere in the current sections gives
							// every row the icon column; with a row height of 37 and DPIScaleX(5)
							// returning 5, the icon width is 32.
							if (item.HasIcon || item.ImageIndex >= 0)
								m_iconWidth = m_rowHeight - Constants.DPIScaleX(5);
						}
					}
				}

                ResetFlags(ElementInternalFlags.LayoutUpdated);
                sz = OnCalculateDesiredContentSize();
                if (bAutoSize)
                {
                    // In auto-size mode the measured content plus border and padding becomes the
                    // new layout size, top-aligned, and bounds are marked for recalculation.
                    AddBorderAndPaddingForStretch(ref sz);
                    m_layout = new ElementLayout(HorizontalAlignment, VAlignment.Top, Margin, sz);
                    SetFlags(ElementInternalFlags.RecalculateBounds);
                }
			}

            // With no sections, sz stays empty, so the scroll document becomes zero-sized.
            SetDocument(sz);
            // Touch scrolling is enabled only when the content is taller than the view;
            // EnsureVisible and DoPageChange use a None value to hand scrolling to a parent scroll
            // view.
            TouchScrollDirection =  sz.Height > Height ? ScrollDirection.Vertical : ScrollDirection.None;
            if (bAutoSize && Parent != null && size != Size && Parent is UIPanel)
				((UIPanel)Parent).Rearrange(false);
        }

		/// <exclude/>
        protected override Size OnCalculateDesiredContentSize()
        {
            // Picks the width available for rows, then lets MeasureContentSize stack the rows at
            // that width.
            Size sz = Size.Empty;

		    int width = 0;
		    if (Parent != null)
		    {
                // A stretched view takes the parent's area for it minus horizontal margins; an
                // auto-sized view that is not stretched uses 240.
                if (HorizontalAlignment == HAlignment.Stretch)
                    width = Parent.GetElementArea(this).Width - Margin.Horizontal;
		        else if (HasFlags(ElementInternalFlags.AutoSizeMode))
		            width = 240;
		    }
	        // The current width is used unless auto-size mode is set without ValidAutoSize, in
	        // which case width stays 0 when the branches above gave nothing.
	        if (width == 0 && GetFlags(ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize) != ElementInternalFlags.AutoSizeMode)
                width = Width;
		    // Padding and both borders are taken off, for example a width of 220 with padding 4 +
		    // 4 and border offset 1 leaves 210 for rows.
		    width -= Padding.Horizontal + 2 * BorderOffset;
		    using (UIGraphics g = CreateGraphicsEx())
		    {
		        sz = MeasureContentSize(g.Graphics, new Size(width, 0));
		    }
            return sz;
        }

		/// <exclude/>
		internal bool RecalculateAutoSizes(OptionLabel changedItem)
		{
			// Re-measures one item after its content changed. It returns true when the height
			// changed and a full relayout was done, false when only the row was repainted.
			UIOptionRow normalStyle = RowTemplate;
			Size userSize = new Size(m_rowWidth, m_rowHeight);
			int calcRowHeight = m_rowHeight;
			bool bIcon = ShowIcons && m_iconWidth > 0;

            OptionLabelType itemRowType;
            if (changedItem.AutoHeight)
			{
                using (Graphics g = ElementContainer.CreateGraphics())
                {
                    // An item of Default type falls back to the view's DefaultRowType here, and
                    // its cached text and label sizes are cleared before measuring.
                    itemRowType = changedItem.OptionLabelType == OptionLabelType.Default ? m_optionRowType : changedItem.OptionLabelType;
                    changedItem.m_textHeight = changedItem.m_labelHeight = changedItem.m_labelWidth = 0;
                    calcRowHeight = normalStyle.MeasureAutoHeight(g, changedItem, userSize, itemRowType, bIcon);
                    // Measured heights below RowHeight are raised to RowHeight.
                    if (calcRowHeight < m_rowHeight)
                        calcRowHeight = m_rowHeight;
                }
			}
            else
                calcRowHeight = (changedItem.m_flags & InternalOptionItemFlags.UserDefinedHeight) != 0 ? changedItem.m_height : m_rowHeight;

            // Same height: only this row needs repainting; otherwise all cached sizes are cleared,
            // layout is processed and the whole content is repainted because rows below it move.
            if (changedItem.m_height - calcRowHeight == 0)
                Invalidate(changedItem);
            else
            {
                changedItem.m_height = changedItem.m_textHeight = changedItem.m_labelWidth = changedItem.m_labelHeight = 0;
                ProcessLayoutUpdate();
                InvalidateContent();
                return true;
            }
			return false;
		}

        /// <exclude/>
		protected internal override Size MeasureContentSize(Graphics gx, Size sz)
		{
		    // Stacks section headers and rows top to bottom at the given width, storing each
		    // section's and item's position and height, and returns the total content size.
		    bool bIcon = ShowIcons && m_iconWidth > 0;

		    OptionSectionCollection sections = Sections;
		    UIOptionRow normalStyle = RowTemplate;
            Size userSize = new Size(sz.Width, m_rowHeight);

            sz.Height = 0;
            if (sections.Count > 0)
		    {
                // Any outstanding layout pass runs first so header heights and the icon width are
                // current.
                if (HasFlags(ElementInternalFlags.LayoutUpdated))
                    ProcessLayoutUpdate();

                // Each row after the first in a section starts this many pixels higher, so
                // neighbouring rows overlap by the row border offset.
                int rowBorderThickness = RowTemplate.BorderOffset;

                foreach (OptionSection section in sections)
                {
                    OptionLabelType sectionRowType = section.OptionLabelType;
                    if (sectionRowType == OptionLabelType.Default)
                        sectionRowType = m_optionRowType;

				    int rowsInSection = 0;
                    // A section's position is the top of its header; its rows follow after the
                    // header height.
                    section.m_position = sz.Height;
                    sz.Height += section.m_height;

				    foreach (OptionLabel item in section.Items)
				    {
					    // Worked example: header 18, rows 37, border offset 1 gives the first row
					    // at 18, the second at 18 + 37 - 1 = 54, and the section ends at 91 before
					    // its spacing.
					    if (rowsInSection++ > 0)
						    sz.Height -= rowBorderThickness;

                        // A width change, or a label not yet measured, clears the item's cached
                        // sizes; a user-defined height is kept, any other height is cleared.
                        if (m_rowWidth != sz.Width || item.m_labelHeight == 0)
                        {
                            item.m_textHeight = item.m_labelHeight = item.m_labelWidth = 0;
                            if ((item.m_flags & InternalOptionItemFlags.UserDefinedHeight) == 0)
                                item.m_height = 0;
                        }

                        int height;
                        if ((item.m_flags & InternalOptionItemFlags.AutoHeight) != 0)
                        {
                            // A cleared auto-height item is measured with the item's type, or the
                            // section's type when the item says Default; a height still cached is
                            // reused.
                            if (item.m_height == 0)
                            {
                                OptionLabelType itemRowType = item.OptionLabelType;
                                if ((height = normalStyle.MeasureAutoHeight(gx, item, userSize, itemRowType == OptionLabelType.Default ? sectionRowType : itemRowType, bIcon)) < m_rowHeight)
                                    height = m_rowHeight;
                            }
                            else
                                height = item.m_height;
                        }
                        else
                            height = (item.m_flags & InternalOptionItemFlags.UserDefinedHeight) != 0 ? item.m_height : m_rowHeight;

                        item.m_flags |= InternalOptionItemFlags.RecalculateCtrl;
                        item.m_position = sz.Height;
                        item.m_height = height;
                        sz.Height += height;
				    }
                    // Section spacing is added after the last row, before the next section's
                    // header.
                    sz.Height += section.Spacing;
                }
            }
            // The row width becomes the measured width, reduced by the vertical scroller width
            // when scroll bars sit outside the content and the content is taller than the visible
            // area.
            m_rowWidth = sz.Width;

            if (ScrollBarsMode == ScrollBarsMode.OutOfContent)
            {
                if (sz.Height > ContentSize.Height)
                    m_rowWidth -= VerticalScroller.Width;
            }
		    return sz;
		}

        /// <summary>
        /// Returns bounding rectangle of an arbitrary OptionItem.
        /// </summary>
        /// <param name="item">Item in question.</param>
        /// <returns>Its bounding rectangle.</returns>
        public System.Drawing.Rectangle ItemBounds(OptionItem item)
        {
            // Returns content coordinates at x 0 with the cached row width; for a section,
            // m_height is the header height, so the rectangle covers only the header.
            return new Rectangle(0, item.m_position, m_rowWidth, item.m_height);
        }


        internal override void DrawElement(UIPaintEventArgs e, System.Drawing.Point pos)
        {
            // While a page's form is shown it draws in place of the list, and AnimateForm
            // temporarily clears m_externForm to capture the list instead.
            if (m_externForm != null)
                m_externForm.DrawElement(e, pos);
            else
                base.DrawElement(e, pos);
        }

        /// <exclude/>
		protected override void OnPaint(UIPaintEventArgs e, System.Drawing.Rectangle rect)
		{
			// Paints only what lies within the clip: headers and rows come in increasing position
			// order, so the first one starting below the clip ends the loop, and those ending
			// above the clip are skipped.
			OptionSectionCollection sections = Sections;
            if (sections.Count == 0)
                return;

			UIOptionRow normalStyle = RowTemplate;
			UILabel sectionStyle = HeaderTemplate;

			// The normal template's corner styles are split into a top pair for first rows and a
			// bottom pair for last rows; the template is changed per row and restored at the end.
			RoundedCornerStyles rcStyles = normalStyle.RoundedCornerStyles;
			RoundedCornerStyles firstRow = rcStyles & (RoundedCornerStyles.TopLeft | RoundedCornerStyles.TopRight);
			RoundedCornerStyles lastRow = rcStyles & (RoundedCornerStyles.BottomLeft | RoundedCornerStyles.BottomRight);
			Point pt = rect.Location;
            int pageTop = rect.Top;
            int renderTop = e.Clip.Rectangle.Top;
            int renderBottom = e.Clip.Rectangle.Bottom;

			int iconWidth = ShowIcons ? m_iconWidth : 0;

			if (normalStyle != null)
			{
				normalStyle.Enabled = Enabled;
				// A negative icon area width means the row height is used for the icon area.
				normalStyle.m_iconAreaSize = new Size(m_iconAreaWidth < 0 ? m_rowHeight : m_iconAreaWidth, m_rowHeight);
			}

            int nItem = pageTop;
            // Cached positions are content coordinates; subtracting the scroll offset turns them
            // into drawing coordinates.
            pageTop = nItem - ScrollPosition.Y;

            Point posInner = new Point(rect.X, pageTop);
            Size size		= new Size(m_rowWidth, 0);
            bool bEnabled	= Enabled;
            foreach (OptionSection section in sections)
            {
                OptionLabelType labelType = section.OptionLabelType;
                int numItem = 0;
                int itemsInSection = section.Items.Count;
                if (labelType == OptionLabelType.Default)
                    labelType = m_optionRowType;

                pt.Y = pageTop + section.m_position;
                if (pt.Y > renderBottom)
                    break;
                // Headers with zero height or no text are not drawn; the shared header template
                // gets this section's text, wrapping and alignment before each draw.
                if (section.m_height > 0 && renderTop < pt.Y + section.m_height && !String.IsNullOrEmpty(section.DisplayText))
				{
                    size.Height			= section.m_height;
                    sectionStyle.Text		= section.DisplayText;
				    sectionStyle.WordWrap	= section.WrapText;
                    sectionStyle.TextAlignment = section.TextAlignment;
                    sectionStyle.DrawElement(e, pt, size);
                }

                UIOptionRow selectedStyle  = null;
		        foreach (OptionLabel item in section.Items)
                {
                    int itemTop = pageTop + item.m_position;
                    if (itemTop > renderBottom)
                        break;

					size.Height = item.m_height;
					if (renderTop < itemTop + item.m_height)
					{
						UIOptionRow uiRowLabel = normalStyle;
						// The parity counts every row in the section, including rows skipped above
						// the clip, so alternate colors stay stable while scrolling.
						bool bAlternate = numItem % 2 != 0;
						if (item == m_selectedItem)
						{
							uiRowLabel = SelectedRowTemplate;
					        uiRowLabel.m_iconAreaSize = new Size(m_iconAreaWidth < 0 ? m_rowHeight : m_iconAreaWidth, m_rowHeight);
                            selectedStyle = uiRowLabel;
							selectedStyle.RoundedCornerRadius = normalStyle.RoundedCornerRadius;
						}
						// A section with several rows rounds only the top corners of its first row
						// and the bottom corners of its last; a single row gets all four, and
						// middle rows none.
						if (itemsInSection > 1)
						{
							if (numItem == 0)
								uiRowLabel.RoundedCornerStyles = firstRow;
							else if (numItem == itemsInSection-1)
								uiRowLabel.RoundedCornerStyles = lastRow;
							else
								uiRowLabel.RoundedCornerStyles = 0;
						}
						else
							uiRowLabel.RoundedCornerStyles = firstRow | lastRow;
						// The selected row is not drawn in this pass; it is drawn after the rest
						// of its section so it lies on top of the neighbouring rows it overlaps.
						if (item != m_selectedItem)
						{
                            uiRowLabel.Enabled = item.Enabled && bEnabled;
							uiRowLabel.DrawRow(e, item, labelType, posInner, size, iconWidth > 0, bAlternate);
						}
					}
					numItem++;
                }
                if (selectedStyle != null)
                {
                    // The selected row's drawing objects follow the view's state: focused, normal,
                    // or disabled.
                    if (Focused)
        				selectedStyle.CreateActualDrawObjects(ElementState.Focused);
                    else
    					selectedStyle.CreateActualDrawObjects(Enabled ? ElementState.Normal : ElementState.Disabled);

		            size.Height = m_selectedItem.m_height;
                    selectedStyle.Enabled = m_selectedItem.Enabled && bEnabled;
                    selectedStyle.DrawRow(e, m_selectedItem, labelType, posInner, size, iconWidth > 0, false);
                }
            }
            // Restores the corner styles that were overwritten row by row.
            normalStyle.RoundedCornerStyles = rcStyles;
		}

        #region Item selection

		/// <summary>
		/// Checks whether specified point sits on arbitrary item.
		/// </summary>
		/// <param name="p">Point in content coordinates.</param>
		/// <param name="section">Section containing "p"</param>
		/// <returns>OptionItem if found or null otherwise.</returns>
		protected OptionLabel ItemOnPosition(Point p, out OptionSection section)
		{
			// Walks the current sections in order and finds the row whose vertical span contains
			// the point, with both ends inclusive, so a point on an overlapping border matches the
			// upper row.
			OptionSectionCollection sections = Sections;
		    int xPos = p.Y;
            section = null;

		    foreach (OptionSection sec in sections)
			{
			    int itemCount = sec.Items.Count;
			    // Sections are in position order, so once one starts below the point none of the
			    // later ones can hold it.
			    if (sec.m_position > xPos)
			        break;
			    // A section whose last row ends above the point is skipped without scanning its
			    // items.
			    if (itemCount != 0 && sec.Items[itemCount - 1].Bottom >= xPos)
				{
				    foreach (OptionLabel item in sec.Items)
					{
                        if (xPos <= item.Bottom && xPos >= item.m_position)
                        {
							section = sec;
							// The section is reported even when the point lies left or right of
							// the rows; the item is then null.
							return (p.X >= 0 && p.X < m_rowWidth) ? item : null;
						}
					}
				}
			}
			return null;
		}

        /// <summary>
        /// Invalidates the specified option item.
        /// </summary>
        /// <param name="item">Item to invalidate</param>
        public void Invalidate(OptionItem item)
        {
            // Null items are ignored; otherwise only the item's cached bounds are repainted.
            if (item != null)
                InvalidateContent(ItemBounds(item));
        }

        /// <summary>
        /// Invalidates the specified section.
        /// </summary>
        /// <param name="section">Section to invalidate</param>
        public void Invalidate(OptionSection section)
        {
            // Repaints only the section's header area, because a section's bounds cover just its
            // header.
            if (section != null)
                InvalidateContent(ItemBounds(section));
        }
        /// <summary>
        /// Selects an item in this UIOptionView control.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true is successful false otherwise</returns>
        public bool Select(OptionLabel item)
        {
            UIElement ctrl;
            // Re-selecting the current row raises no events; if its right control can take focus,
            // is not focused and the row is enabled, the row is told again that it is selected.
            // This case always returns true.
            if (m_selectedItem == item)
            {
                if (m_selectedItem != null)
                {
                    UIElement itemElement = m_selectedItem.RightControl;
                    if (itemElement != null)
                    {
                        ctrl = itemElement;
                        if (ctrl.IsFocusable && !ctrl.Focused && m_selectedItem.Enabled)
                            m_selectedItem.OnSelectionChanged(true);
                    }
                }
                return true;
            }

            UIOptionViewSelectionEventArgs e = new UIOptionViewSelectionEventArgs(m_selectedItem, item);
            // SelectionChanging is raised only when a row is currently selected, so selecting from
            // an empty selection cannot be cancelled.
            if (m_selectedItem != null)
                OnSelectionChanging(e);
            
            if (!e.Cancel)
            {
                // On success the old row is deselected and repainted before the new one is stored,
                // repainted and notified, and then SelectionChanged is raised.
                m_selectedElement = null;
                if (m_selectedItem != null)
                {
                    m_selectedItem.OnSelectionChanged(false);
                    Invalidate(m_selectedItem);
                }
                m_selectedItem = item;
                if (m_selectedItem != null)
                {
                    Invalidate(m_selectedItem);
                    m_selectedItem.OnSelectionChanged(true);
                }
                e.m_oldItem = m_selectedItem;
                OnSelectionChanged(EventArgs.Empty);
                return true;
            }
            // False means a handler or the old row's control validation refused the change;
            // BackToPreviousPage, BackToHomePage and OnMouseDown depend on this result.
            return false;
        }

        /// <summary>
		/// Gets or sets the selected item in this <see cref="UIOptionView"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
		public OptionLabel SelectedItem
		{
			get
			{
                return m_selectedItem;
			}
			set
			{
                // The setter ignores whether the change was refused, so reading SelectedItem
                // afterwards shows the actual selection.
                Select(value);
            }
		}

        #endregion

        /// <summary>
        /// Ensures that the specified child control (UIButton for example) is visible - if it exists in UIOptionView.
        /// </summary>
        /// <param name="optionControl"></param>
        /// <returns>True succeeded, False control not found</returns>
        public bool EnsureVisible(UIElement optionControl)
        {
            // Finds the row owning the control and scrolls it into view; returns false when no row
            // in the current sections has it as RightControl.
            OptionLabel item = FindControl(optionControl);
            if (item == null)
                return false;
            else
                return EnsureVisible(item);
        }

        /// <summary>
        /// Ensures that the specified item is visible - if it exists in UIOptionView.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True succeeded, False control not found</returns>
        public bool EnsureVisible(OptionLabel item)
        {
            if (item != null)
            {
                // Outstanding layout is processed first so the cached item positions are current.
                if (HasFlags(ElementInternalFlags.LayoutUpdated))
                {
                    ProcessLayoutUpdate();
                    ResetFlags(ElementInternalFlags.LayoutUpdated);
                }

                Rectangle rc = ItemBounds(item);
                // When this view does not scroll itself and sits in a scroll view, the row
                // rectangle is shifted by this view's location and content offset into the
                // parent's coordinates, and the parent scrolls instead.
                if (TouchScrollDirection == ScrollDirection.None && Parent != null && Parent is UIScrollView)
                {
                    Point p1 = Location;
                    Point p2 = ContentRectangle.Location;
                    rc.Offset(p1.X + p2.X, p1.Y + p2.Y);
                    return ((UIScrollView)Parent).EnsureVisible(rc);
                }
                else
                    return EnsureVisible(rc);
            }
            // A null item counts as success.
            return true;
        }

        /// <exclude/>
        protected internal override void OnTouchScroll(UIScrollEventArgs e)
        {
            base.OnTouchScroll(e);
            // Focus goes back to the selected row's control only once the scroll has ended.
            if (e.Type == ScrollType.End && m_selectedElement != null)
                m_selectedElement.Focus();
        }
		/// <exclude/>
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
            // While a page's form is shown, all mouse presses go to it.
            if (m_externForm != null)
            {
                e.Set(m_externForm, true);
                m_externForm.ProcessMouseDown(e);
                return;
            }

            UIElement ctrl = ElementOnPos(e.ContentLocation);

            // Pressing away from a focused control tries to drop the selection; when that is
            // refused, the matching mouse-up is cancelled so no click follows.
            if (m_selectedElement != ctrl && m_selectedElement != null && m_selectedElement.Focused && !Select(null))
            {
                e.UpEventCanceled = true;
                return;
            }
            // A press on the selected row's control goes to that control; other presses are
            // handled by the base scroll view, and the row is selected later in OnClick.
            if (ctrl != null)
            {
                e.Set(ctrl, true);
                ctrl.ProcessMouseDown(e);
                return;
            }

            base.OnMouseDown(e);
        }

		/// <exclude/>
        protected int ItemToIndex(OptionLabel findItem, out int sectionIndex)
        {
			// Linear search through the current sections; both results are -1 when the item is not
			// found.
			OptionSectionCollection sections = Sections;
            sectionIndex = -1;
            for (int s = 0; s < sections.Count; s++)
            {
                OptionSection section = sections[s];
                int itemCount = section.Items.Count;
                if (itemCount != 0)
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        if (findItem == section.Items[i])
                        {
                            sectionIndex = s;
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Looks for an item that has specified child control (ctrl - RightControl property).
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns>OptionsItem if found UIElement, null otherwise</returns>
		public OptionLabel FindControl(UIElement ctrl)
		{
			// Returns the first row, in section then item order, whose RightControl equals the
			// argument; a null argument matches the first row without a right control.
			OptionSectionCollection sections = Sections;
            for (int s = 0; s < sections.Count; s++)
            {
                OptionSection section = sections[s];
                int itemCount = section.Items.Count;
                if (itemCount != 0)
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        if (section.Items[i].RightControl == ctrl)
                            return section.Items[i];
                    }
                }
            }
            return null;
		}

        /// <exclude/>
        public OptionLabel FindItem(string name)
        {
            // Delegates the search to the current section collection.
            return Sections.FindItem(name);
        }
        #region Control events
        
        /// <exclude/>
		private bool SelectNextRow(int moveOffset)
		{
			// Moves the selection one row up or down, crossing into the neighbouring section when
			// needed. Returns true when a target row exists even if Select refuses it, and false
			// at either end of the list.
			int i = -1, section = -1;
	        if (m_selectedItem != null)
	            i = ItemToIndex(m_selectedItem, out section);
		    OptionSectionCollection sections = Sections;
		    if (sections.Count == 0)
		        return false;

		    // Upwards with nothing selected, i and section both start at -1 and end below zero, so
		    // the result is false; upwards from the first row of section 2 lands on the last row
		    // of section 1.
		    if (moveOffset < 0)
		    {
                i += moveOffset;
		        if (i < 0)
		        {
		            section--;
		            if (section < 0)
		                return false;
		            i = sections[section].Items.Count - 1;
		        }
            }
            else
            {
		        // Downwards with nothing selected starts at the first row of the first section;
		        // stepping past a section's last row moves to row 0 of the next section, or
		        // returns false after the last section.
		        if (i < 0)
		        {
                    i = 0;
		            section = 0;
                }
                else
                    i += moveOffset;

		        if (i >= 0 && i >= sections[section].Items.Count)
		        {
		            i = 0;
		            section++;
		            if (section >= sections.Count)
		                return false;
		        }
            }
			// An upward move into an empty section leaves i at -1, so nothing is selected and
			// false is returned.
			if (i >= 0)
			{
			    // The view scrolls to the row only when the selection really changed.
			    if (Select(sections[section].Items[i]))
				    EnsureVisible(m_selectedItem);
                return true;
			}
			return false;
		}
		
        /// <exclude/>
		protected override void OnKeyDown(KeyEventArgs e)
		{
            // Keys go to an in-place form first, then to the selected row's focused control; only
            // keys the control leaves unhandled drive row navigation.
            if (m_externForm != null)
            {
                m_externForm.ProcessKeyDown(e);
                return;
            }
            if (m_selectedElement != null && m_selectedElement.Focused)
            {
                m_selectedElement.ProcessKeyDown(e);
                if (e.Handled)
                    return;
            }
            switch (e.KeyCode)
            {
                case Keys.Up:
					if (SelectNextRow(-1))
						e.Handled = true;
					break;
                case Keys.Down:
					if (SelectNextRow(1))
						e.Handled = true;
					break;
                case Keys.Right:
                    if (m_selectedItem != null && m_selectedItem is OptionBasePage && m_selectedItem.Enabled)
                    {
                        ShowPage((OptionBasePage)m_selectedItem);
                        e.Handled = true;
                    }
                    break;
                case Keys.Back:
                case Keys.Escape:
                case Keys.Left:
                    // Back, Escape and Left return to the previous page only when the selected row
                    // has no visible focusable control, so those keys stay with such a control.
                    if (m_selectedItem == null || !m_selectedItem.HasVisibleFocusableControl)
                    {
                        BackToPreviousPage();
                        e.Handled = true;
                    }
                    break;
                case Keys.Enter:
					if (m_selectedItem != null && m_selectedItem.Enabled)
					{
						if (m_selectedItem is OptionBasePage)
						{
                            ShowPage((OptionBasePage)(m_selectedItem));
                            e.Handled = true;
						}
						else if (m_selectedItem is OptionCheckBox)
						{
                            // Enter toggles a check box; CheckButton forces radio boxes to
                            // checked, and radio boxes with AutoBackOnPrevPage then return to the
                            // previous page unless the home page is shown.
                            CheckButton((OptionCheckBox)m_selectedItem, !((OptionCheckBox)m_selectedItem).Checked);
                            Invalidate(m_selectedItem);
							if (m_selectedItem is OptionRadioBox && ((OptionRadioBox)m_selectedItem).AutoBackOnPrevPage && !HomePageSelected)
								BackToPreviousPage();
                            e.Handled = true;
						}
					}
                    break;
            }
            // Keys not handled here fall through to the base scroll view.
            if (!e.Handled)
                base.OnKeyDown(e);
        }

        /// <exclude/>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
            // Character input follows the same routing as key-down: in-place form first, then the
            // focused row control, then the base.
            if (m_externForm != null)
            {
                m_externForm.ProcessKeyPress(e);
                return;
            }
            if (m_selectedElement != null && m_selectedElement.Focused)
            {
                m_selectedElement.ProcessKeyPress(e);
                return;
            }
            base.OnKeyPress(e);
        }

        /// <exclude/>
        public override bool SelectNextControl(UIElement ctl, bool forward, bool tabStopOnly, bool nested, bool wrap, bool allowOutsideControls)
        {
			// Tab navigation steps through rows first and leaves the view only when there is no
			// next or previous row.
			if (SelectNextRow(forward ? 1 : -1))
				return true;
            return base.SelectNextControl(ctl, forward, tabStopOnly, nested, wrap, allowOutsideControls);
        }
		
        /// <exclude/>
		private UIElement ElementOnPos(Point p)
        {
			// Only the selected row's control can be hit; its bounds are shifted by the row
			// template's left and top padding before the containment test.
			if (m_selectedItem != null && m_selectedItem.HasVisibleFocusableControl)
			{
				UIElement ctrl = m_selectedItem.RightControl;
				Rectangle rc = ctrl.Bounds;
				Thickness padding = RowTemplate.Padding;
				rc.Offset(padding.Left, padding.Top);
				if (rc.Contains(p))
					return ctrl;
			}
            return null;
        }

		/// <exclude/>
		protected internal override Rectangle GetElementArea(UIElement ctrl)
		{
			// Template controls hosted as a row's right control are laid out inside that row's
			// bounds, and the row is flagged so its control position is recomputed on the next
			// paint.
			if (ctrl.IsTemplate && ctrl.HasFlags(ElementInternalFlags.CanInvalidateTemplate))
			{
				OptionLabel item = FindControl(ctrl);
				if (item != null)
				{
                    item.m_flags |= InternalOptionItemFlags.RecalculateCtrl;
					return ItemBounds(item);
				}
			}
			return base.GetElementArea(ctrl);
		}

		/// <exclude/>
		protected internal override void OnClick(UIMouseEventArgs e)
		{
		    // Clicks select the row under the point; clicking outside every row clears the
		    // selection.
		    base.OnClick(e);
		    Point p = e.ContentLocation;
			OptionSection section;
		    OptionLabel item = ItemOnPosition(p, out section);
			if (item != null)
			{
		        if (item.Enabled == true)
		        {
					// If the selection change is refused, the click has no further effect.
					if (!Select(item))
						return;

					// A check box without FullRowCheck toggles only when the click falls within
					// its control's span widened by DPIScaleX(5) on each side and shifted by the
					// row padding. For example, control Left 150, Right 170, padding 4 and delta 5
					// toggle for clicks with 149 < x < 179.
					if (item is OptionCheckBox && (item.m_flags & InternalOptionItemFlags.FullRowCheck) == 0)
					{
						UIElement ctrl = item.RightControl;
						if (ctrl != null)
						{
							Rectangle rc = ctrl.Bounds;
							int deltaX = Constants.DPIScaleX(5);
							int shiftX = RowTemplate.Padding.Left;
							int xAlignFrom = shiftX + rc.Left - deltaX;
							int xAlignTo = shiftX + rc.Right + deltaX;
							if (xAlignFrom < p.X && xAlignTo > p.X)
								CheckButton((OptionCheckBox)item, !((OptionCheckBox)item).Checked);
						}
					}
					else if (item is OptionCheckBox)
					{
					    CheckButton((OptionCheckBox)item, !((OptionCheckBox)item).Checked);
					}
					else if (item is OptionBasePage)
					{
					    // Page rows open their page and return before the section's item-click
					    // notification.
					    ShowPage((OptionBasePage)item);
						return;
					}

                    // The row's focusable control, or the control under the click, becomes the
                    // element that receives keys.
                    if (m_selectedItem.HasVisibleFocusableControl)
                        m_selectedElement = m_selectedItem.RightControl;
					else
						m_selectedElement = ElementOnPos(p);

				    // The section is notified after any toggle, then radio boxes with
				    // AutoBackOnPrevPage leave the sub-page, as the Enter key does.
				    section.OnItemClick(item);
				    if (item is OptionRadioBox && ((OptionRadioBox)item).AutoBackOnPrevPage && !HomePageSelected)
				        BackToPreviousPage();
				}
			}
			else
				Select(null);
		}
		#endregion

        #region Page navigation
		/// <exclude/>
		public event UIOptionActionEventArgsHandler OptionPageChanging;

		/// <exclude/>
		public event UIOptionActionEventArgsHandler OptionPageChanged;

		/// <exclude/>
		protected virtual void OnOptionPageChanging(UIOptionActionEventArgs e)
		{
			if (OptionPageChanging != null)
				OptionPageChanging(this, e);
		}

		/// <exclude/>
		protected virtual void OnOptionPageChanged(UIOptionActionEventArgs e)
		{
			if (OptionPageChanged != null)
				OptionPageChanged(this, e);
		}


		/// <exclude/>
		public event UIOptionViewSelectionEventHandler SelectionChanging;

        /// <exclude/>
        public event EventHandler SelectionChanged;

		/// <exclude/>
		protected virtual void OnSelectionChanging(UIOptionViewSelectionEventArgs e)
		{
			// Handlers run first; if none cancels, the selected row's UIControl is validated and a
			// failed validation cancels the change.
			if (SelectionChanging != null)
				SelectionChanging(this, e);

            if (!e.Cancel)
            {
                OptionLabel item = m_selectedItem;
                if (item != null)
                {
                    UIElement formCtrl = item.RightControl;
                    if (formCtrl != null && formCtrl is UIControl && !((UIControl)formCtrl).DoValidation())
                        e.Cancel = true;
                }
            }
        }
        
		/// <exclude/>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }

		/// <summary>
		/// Occurs before a checkbox or radiobox option is clicked.
		/// </summary>
		[Obsolete("Use ItemChanging event instead.")]
        [Browsable(false)]
		public event UIOptionActionEventArgsHandler ButtonStateChanging;

		/// <summary>
		/// Occurs after a checkbox or radiobox option is clicked.
		/// </summary>
		[Obsolete("Use ItemChanged event instead.")]
        [Browsable(false)]
        public event UIOptionActionEventArgsHandler ButtonStateChanged;

		/// <exclude/>
		[Obsolete("Use OnItemChanging event instead.")]
		protected virtual void OnButtonStateChanging(UIOptionActionEventArgs e)
		{
			if (ButtonStateChanging != null)
				ButtonStateChanging(this, e);
		}
		
		/// <exclude/>
		[Obsolete("Use OnItemChanged event instead.")]
		protected virtual void OnButtonStateChanged(UIOptionActionEventArgs e)
		{
			if (ButtonStateChanged != null)
				ButtonStateChanged(this, e);
		}

		/// <summary>
		/// Occurs before an item is checked.
		/// </summary>
        public event UIOptionItemChangingEventHandler ItemChanging;
        /// <exclude/>
        protected internal virtual void OnItemChanging(UIOptionItemChangingEventArgs e)
		{
			if (ItemChanging != null)
				ItemChanging(this, e);
        }
		
		/// <summary>
		/// Occurs after an item is checked.
		/// </summary>
		public event UIOptionActionEventArgsHandler ItemChanged;
		/// <exclude/>
		protected internal virtual void OnItemChanged(UIOptionActionEventArgs e)
		{
			if (ItemChanged != null)
				ItemChanged(this, e);
        }
        /// <summary>
        /// Gets whether the home page is shown.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool HomePageSelected
        {
            // The home page is shown whenever no current page is set.
            get { return m_currentPage == null; }
        }
		/// <summary>
		/// Gets the page that is currenly shown in this <see cref="UIOptionView"/>.
		/// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public OptionBasePage CurrentPage
        {
            // Falls back to the home page, so ShowPage always has a page to store as the parent of
            // the page it opens.
            get { return m_currentPage ?? m_homePage; }
        }

		/// <exclude/>
        public bool CheckButton(OptionCheckBox item, bool bCheck)
		{
            // Radio boxes can only be switched on this way, so calling this on a checked radio box
            // does nothing and returns false.
            if (item is OptionRadioBox)
                bCheck = true;

			// The state change raises ButtonStateChanging, which can cancel it, and afterwards
			// ButtonStateChanged followed by a repaint of the row; the result is true only when
			// the state changed.
			if (item.Checked != bCheck)
			{
                UIOptionActionEventArgs e = new UIOptionActionEventArgs(item);
				OnButtonStateChanging(e);
				if (!e.Cancel)
				{
					item.Checked = bCheck;
					OnButtonStateChanged(e);
					Invalidate(item);
					return true;
				}
			}
			return false;
		}

        /// <summary>
		/// Shows specified page. Calling method on item that is not instantiated will cause NullReferenceException.
        /// </summary>
		/// <param name="item">The item which should be shown.</param>
		/// <returns>True if successful, false otherwise.</returns>
        public bool ShowPage(OptionBasePage item)
        {
            // Opens the page in the forward direction with the current page as the old one.
            return OnPageChanged(item, CurrentPage, false);
        }

        /// <summary>
        /// Shows home page.
        /// </summary>
		/// <returns>True if successful, false otherwise.</returns>
        public bool BackToHomePage()
        {
            // Does nothing on the home page, and stops when the selection cannot be cleared.
            return m_currentPage != null && Select(null) && OnPageChanged(m_homePage, m_currentPage, true);
        }

        /// <summary>
		/// Shows previous page.
        /// </summary>
		/// <returns>True if successful, false otherwise.</returns>
        public bool BackToPreviousPage()
        {
            // The selected row is captured before Select(null) clears it, so a radio box choice
            // can still be copied to the page being left.
            OptionLabel selectedItem = m_selectedItem;
            if (m_currentPage != null && Select(null))
            {
                // Returns to the page that opened this one, or the home page when no parent was
                // recorded.
                OptionBasePage backPage = m_currentPage.m_parent != null ? m_currentPage.m_parent : m_homePage;
                if (selectedItem != null && selectedItem is OptionRadioBox)
                {
                    // ModifyParentsLabel takes precedence over ModifyParentsText; only one of the
                    // page's Label or Text is set to the chosen radio box's text.
                    if (((OptionRadioBox)selectedItem).ModifyParentsLabel)
                        m_currentPage.Label = selectedItem.Text;
                    else if (((OptionRadioBox)selectedItem).ModifyParentsText)
                        m_currentPage.Text = selectedItem.Text;
                }
                return OnPageChanged(backPage, m_currentPage, true);
            }
            return false;
        }

        /// <exclude/>
        protected bool OnPageChanged(OptionBasePage newPage, OptionBasePage oldPage, bool bBackDirection)
        {
            // Raises the cancellable OptionPageChanging, switches the page, shows or hides any
            // page form, and raises OptionPageChanged; returns false when cancelled or when
            // selecting the new page's row is refused.
            UIOptionActionEventArgs e = new UIOptionActionEventArgs(newPage);

            OnOptionPageChanging(e);
            if (!e.Cancel)
            {
                UIBaseForm oldForm = m_externForm;
                // Going forward, the row of the page being opened is selected first; a refused
                // selection stops the change before anything is changed.
                if (!bBackDirection && !Select(newPage))
                    return false;   //Option item shouldn't be selected

                if (oldForm != null)
                    oldForm.StopScroll();
                // Any running scroll of the old form is stopped and auto scrollers are hidden
                // before the current picture is taken.
                HideAutoScrollers();
                Refresh();

		        // The new page supplies its form, or null when it has none; this decides which
		        // switching path runs.
		        m_externForm = newPage != null ? newPage.GetForm(this) : null;
		        // With a positive delay, a plain section-list switch animates the view itself,
		        // while any form shown or hidden goes through AnimateForm.
		        if (m_animationDelay > 0)
		        {
                    if (m_externForm == null && oldForm == null)
					AnimateOptionPage(newPage, oldPage, bBackDirection);
                    else
                        AnimateForm(oldForm, newPage, oldPage, bBackDirection);
				}
                // A form is placed as the animated path places it; with no delay nothing animates.
                else if (m_externForm != null || oldForm != null)
                    AnimateForm(oldForm, newPage, oldPage, bBackDirection);
                else
		        {
                    // No animation and no form involved: the page is switched and the view
                    // repainted.
                    DoPageChange(newPage, oldPage, bBackDirection);
                    Invalidate();
		        }

                OnOptionPageChanged(e);
                return true;
            }
            return false;
        }
        
		/// <exclude/>
        protected override bool ShouldSerializeBounceMode()
        {
            // Vertical bounce is the default set in the constructor, so only other values are
            // serialized.
            return BounceMode != BounceMode.Vertical;
        }

        /// <summary>
        /// Swaps this view and a page form inside the same container, capturing the scene before
        /// and after for a push animation; it returns without changes when the view has no
        /// container.
        /// </summary>
        private void AnimateForm(UIBaseForm oldForm, OptionBasePage newPage, OptionBasePage oldPage, bool bBackDirection)
        {
        	Renvaren.UIElements.Controls.UIElementControl container = ElementContainer;
        	UIControl parent = Parent;
			bool bParentArea = false;
		    if (container == null)
		        return;
            Rectangle bounds = container.ElementBounds(this);

            if (parent != null)
            {
				// With Default placement the form fills the parent's content area only when this
				// view does not scroll itself; otherwise the setting decides directly.
				if (m_formAreaType == FormLocationType.Default)
					bParentArea = TouchScrollDirection == ScrollDirection.None;
				else
					bParentArea = m_formAreaType == FormLocationType.FitFormToParentsArea;

				if (bParentArea)
					bounds = container.ElementContent(parent);
				else
				{
					// When the form keeps this view's own bounds, they are clipped to the size of
					// the parent's area for this view.
					Size s = bounds.Size;
					Size p = parent.GetElementArea(this).Size;
					if (s.Width > p.Width || s.Height > p.Height)
					{
						if (s.Width > p.Width)
							bounds.Width = p.Width;
						if (s.Height > p.Height)
							bounds.Height = p.Height;
					}
				}
            }
		    // The final rectangle is clipped to the container and converted to parent content
		    // coordinates for the animation helper.
		    bounds.Intersect(new Rectangle(0, 0, container.Width, container.Height));
		    Rectangle boundsR = parent != null ? parent.ContentFromContainer(bounds) : bounds;

            using (ElementAnimationHelper animation = parent != null ? new ElementAnimationHelper(parent, boundsR) : new ElementAnimationHelper(this))
            {
                bool drawnBkg = false;
				// Going forward, m_externForm is cleared during the capture because DrawElement
				// would otherwise draw the new form, so the source scene shows the list as it was.
				if (m_externForm != null && !bBackDirection)
				{
					UIBaseForm oldEF = m_externForm;
					m_externForm = null;
					animation.SaveBufferAsSourceScene();
					m_externForm = oldEF;
				}
				else
	                animation.SaveBufferAsSourceScene();
                DoPageChange(newPage, oldPage, bBackDirection);

                // Painting is locked while children are swapped so the intermediate state is not
                // painted.
                container.PaintLocked = true;
                if (parent != null)
		        {
					// Page panels and plain panels place the form through their own helpers; any
					// other parent falls through to the generic placement below.
					if (parent is UIPagePanel)
					{
                        SetFormForPagePanel(oldForm, bounds, bParentArea);
                        drawnBkg = true;
		            }
					else if (parent is UIPanel)
					{
                        SetFormForPanel(oldForm, bounds, bParentArea);
                        drawnBkg = true;
                    }
                }
                if (!drawnBkg)
		        {
                    // Generic placement hides this view, resets its scroll, attaches the form to
                    // the container if needed and gives it either the computed bounds with a
                    // full-size grid location or this view's own layout.
                    if (m_externForm != null)
		            {
                        Visible = false;
                        ResetScrollPosition();
                        if (m_externForm.ElementContainer == null)
                            m_externForm.SetContainer(container, null);
						if (bParentArea)
						{
							m_externForm.Layout = new ElementLayout(bounds);
							m_externForm.GridLocation = new GridLocation(0, 0, 100, 100);
						}
						else
						{
							m_externForm.Layout = Layout;
							m_externForm.GridLocation = GridLocation;
						}
                        m_externForm.Visible = true;
                        m_externForm.Focus();
                    }
                    // Returning from a form hides it and shows this view again.
                    if (oldForm != null)
                    {
                        oldForm.Visible = false;
                        Visible = true;
                    }
                }
                container.PaintLocked = false;

                animation.SaveBufferAsDestinationScene();
				// Back moves push to the right and forward moves to the left; if the animation
				// does not run, the view is simply repainted.
				if (!animation.DoAnimation(bBackDirection ? (IAnimationEffect)new PushRightAnimationEffect() : new PushLeftAnimationEffect(), m_animationDelay, new PositiveCubicFunc()))
                    Invalidate();
            }
        }

		/// <exclude/>
		private void SetFormForPagePanel(UIBaseForm oldForm, Rectangle bounds, bool bParentArea)
		{
			// Swaps this view and the form in the page panel's child list, so the form takes this
			// view's slot, and swaps them back when the form is left.
			UIElementControl container = ElementContainer;
            UIPagePanel parent = (UIPagePanel) Parent;
            if (m_externForm != null)
            {
                int idx = parent.Children.IndexOf(this);
                if (idx >= 0)
                {
                    parent.Children[idx] = m_externForm;
                    m_externForm.SetContainer(container, parent);
                }
                ResetScrollPosition();
				// An empty layout leaves the form's placement to the page panel's rearrange.
				m_externForm.Layout = ElementLayout.Empty;
                m_externForm.Visible = true;
                m_externForm.Focus();
				parent.Rearrange();
            }

            if (oldForm != null)
            {
                int idx = parent.Children.IndexOf(oldForm);
                if (idx >= 0)
                    parent.Children[idx] = this;
                oldForm.Visible = false;
                parent.Rearrange();
            }
        }

		/// <exclude/>
		private void SetFormForPanel(UIBaseForm oldForm, Rectangle bounds, bool bParentArea)
		{
			// Adds the form to the panel's children when absent and shows it in place of this
			// view; leaving the form removes it from the panel and shows this view again.
			UIElementControl container = ElementContainer;
            UIPanel parent = (UIPanel) Parent;
            if (m_externForm != null)
            {
                if (parent.Children.IndexOf(m_externForm) < 0)
                     parent.Children.Add(m_externForm);

                Visible = false;
                ResetScrollPosition();
                if (m_externForm.ElementContainer == null)
                    m_externForm.SetContainer(container, null);
                if (bParentArea)
                {
                    // In parent-area mode the form's layout covers the computed bounds from the
                    // origin, with a full-size grid location.
                    m_externForm.Layout = new ElementLayout(new System.Drawing.Rectangle(0, 0, bounds.Width, bounds.Height));
					m_externForm.GridLocation = new GridLocation(0, 0, 100, 100);
				}
				else
				{
					m_externForm.Layout = Layout;
					m_externForm.GridLocation = GridLocation;
				}
                m_externForm.Visible = true;
                m_externForm.Focus();
            }

            if (oldForm != null)
            {
                parent.Children.Remove(oldForm);
                oldForm.Visible = false;
                Visible = true;
            }
        }

		/// <exclude/>
        private void AnimateOptionPage(OptionBasePage newPage, OptionBasePage oldPage, bool bBackDirection)
        {
            // Captures the view before and after the page switch and animates between the two
            // scenes in place.
            using (ElementAnimationHelper animation = new ElementAnimationHelper(this))
            {
                animation.SaveBufferAsSourceScene();
                DoPageChange(newPage, oldPage, bBackDirection);
                animation.SaveBufferAsDestinationScene();
				
				if (!animation.DoAnimation(bBackDirection ? (IAnimationEffect)new PushRightAnimationEffect() : new PushLeftAnimationEffect(), m_animationDelay, new PositiveCubicFunc()))
                    Invalidate();
            }
        }

        private void DoPageChange(OptionBasePage newPage, OptionBasePage oldPage, bool bBackDirection)
        {
        	// Scroll state is saved on the view that scrolls: the parent scroll view when this
        	// view does not scroll itself, is not stretched and the parent is not a page panel.
        	UIScrollView scroll = this;
			if (TouchScrollDirection == ScrollDirection.None && VerticalAlignment != VAlignment.Stretch && Parent is UIScrollView && !(Parent is UIPagePanel))
				scroll = (UIScrollView)Parent;
			// The scroll position is read before the switch so it can be restored when coming
			// back.
			Point pScroll = scroll.ScrollPosition;
		    ElementContainer.PaintLocked = true;
            // Storing null for the home page makes Sections return the root collection again;
            // layout is then processed for the new sections.
            m_currentPage = newPage == m_homePage ? null : newPage;
            ProcessLayoutUpdate();
            if (bBackDirection)
            {
                // Coming back, the page row that was opened becomes the selected row and the
                // scroll position saved for the page shown again is restored.
                m_selectedItem = oldPage;
                if (newPage.m_scrollView != null)
                    newPage.m_scrollView.ScrollPosition = newPage.m_lastScrollPos;
            }
            else if (!bBackDirection && m_currentPage != null)
            {
                // Going forward into a sub-page, the old page remembers which view scrolled and
                // where, becomes the new page's parent for BackToPreviousPage, and the selection
                // and scroll are cleared.
                oldPage.m_scrollView = scroll;
                oldPage.m_lastScrollPos = pScroll;
                m_selectedItem = null;
                m_currentPage.m_parent = oldPage;
				scroll.ResetScrollPosition();
			}
            ElementContainer.PaintLocked = false;
        }
        #endregion

        #region Section collection

		/// <summary>
		/// Gets the collection of sections that are currently shown in this <see cref="UIOptionView"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Sections")]
		public OptionSectionCollection Sections
		{
			get
            {
                // The root collection and the home page that wraps it are created together on
                // first access.
                if (m_sections == null)
                {
                    m_sections = new OptionSectionCollection(this);
                    m_homePage	= new OptionPage(m_sections);
                }

                // Only OptionPage pages supply their own sections; for any other current page the
                // root collection is returned, so layout, painting, hit testing and navigation all
                // work on this result.
                if (m_currentPage is OptionPage)
                    return ((OptionPage)m_currentPage).Sections;
                else
                    return m_sections;
            }
        }

        /// <exclude/>
        internal bool IsValid
        {
            get 
            { 
                // True when the current page has at least one section.
                return Sections.Count > 0;
            }
        }

        /// <exclude/>
        protected internal virtual void OnItemAdded(UIOptionItemEventArgs e)
        {
            // Adding or removing an item or a section changes row positions, so each of these
            // notifications requests a relayout.
            UpdateLayout();
        }

        /// <exclude/>
        protected internal virtual void OnItemRemoved(UIOptionItemEventArgs e)
        {
            UpdateLayout();
        }


        /// <exclude/>
        protected internal virtual void OnSectionAdded(UIOptionSectionEventArgs e)
        {
            UpdateLayout();
        }

        /// <exclude/>
        protected internal virtual void OnSectionRemoved(UIOptionSectionEventArgs e)
        {
            UpdateLayout();
        }


		#endregion

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			// Sets the default text and colors of the view and of its three template styles from
			// the given style's default colors and fonts.
			Colors colors = style.DefaultColors;
			Color fore = colors.Control;
			p.SetText(style.DefaultFonts.OptionText, colors.Text);
			UIAppearance.SetForeColor(ref p.Disabled, colors.DisabledText);

			UIStyle tmpStyle;

			if ((tmpStyle = style.AddElementStyle("HeaderTemplate")) != null)
			{
				// The header template gets 5 pixels of top padding, the control font and a
				// transparent text color.
				tmpStyle.m_padding = new Thickness(0, 5, 0, 0);
			    tmpStyle.UIBaseAppearance.SetText(style.DefaultFonts.Control, Color.Transparent);
			}

            if ((tmpStyle = style.AddElementStyle("RowTemplate")) != null)
			{
				UIOptionRow.SetDefaultAppearance(tmpStyle, fore, Colors.GetColor(-80, fore), Color.Transparent, Colors.GetColor(64, colors.Text));
			}

            if ((tmpStyle = style.AddElementStyle("SelectedRowTemplate")) != null)
			{
                Color back = fore = colors.FocusedBkgnd;
                // A transparent focused background means the style has no focus color, so the
                // selected row's colors are derived from the control color and the method returns
                // early; otherwise the focused colors are used.
                if (back.A == 0)
                {
                    fore = colors.Control;
                    Color border = Colors.GetColor(-80, fore);
                    Color bkgnd = Colors.GetColor(80, fore);
                    Color high	= Colors.GetColor(-32, fore);
                    Color text	= Colors.GetColor(64, bkgnd);
                    UIOptionRow.SetDefaultAppearance(tmpStyle, border, high, bkgnd, text);
                    return;
                }
                UIOptionRow.SetDefaultAppearance(tmpStyle, fore, colors.FocusedBorder, colors.FocusedText, Colors.GetColor(64, colors.Text));
			}
		}
    }

}
