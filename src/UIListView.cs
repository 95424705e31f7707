using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using System.Drawing.Design;

using Renvaren.Controls;
using Renvaren.Drawing;
using Renvaren.Gestures;
using Renvaren.UIElements;
using Renvaren.UIElements.Binding;
using Renvaren.UIElements.Animation;

using Renvaren.UIElements.Design;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Themes;
using System.Collections;


namespace Renvaren.UIElements
{
	/// <summary>
	/// User interface element list view.
	/// </summary>
	[Designer(typeof(UIListViewDesigner), typeof(IDesigner))]
	[Designer(typeof(UIListViewDesigner), typeof(IDesigner))]
	public class UIListView : UIBaseListView
	{
		/// <summary>
		/// Enumeration of row template types
		/// </summary>
		public enum TemplateType
		{ 
			/// <summary>
			/// Normal template type
			/// </summary>
			Normal,
			/// <summary>
			/// Alternate template type
			/// </summary>
			Alternate,
			/// <summary>
			/// Selected template type
			/// </summary>
			Selected,
			/// <summary>
			/// Header template type
			/// </summary>
			Header,
			/// <summary>
			/// Footer template type
			/// </summary>
			Footer
		};

		/// <summary>
		/// Index of the row whose template panel is live, or -1 when none is.
		/// </summary>
		internal int m_activeTemplateIndex = -1;
		/// <summary>
		/// Tri-state cache: -1 means not known yet, 0 means the row template is not a panel (mouse
		/// handling for active templates is skipped), and 1 means it is a panel with an active
		/// child.
		/// </summary>
		private int m_bHasPanelTemplate = -1;
		/// <summary>
		/// Tracks whether this control has subscribed to the container's ElementActionEvent, so the
		/// subscription is added once and removed in Dispose.
		/// </summary>
		bool m_containerEventSet = false;
		private UIListViewActiveTemplateMode m_activeTemplateMode;
		/// <summary>
		/// Lazily created fallback templates, indexed by the TemplateType order: Normal=0,
		/// Alternate=1, Selected=2, Header=3, Footer=4. They are owned and disposed by this
		/// control.
		/// </summary>
		internal UIControl[] m_defaultRowTemplates = new UIControl[RowTemplateCount];
		
		private string m_displayMember = string.Empty;
		private string m_valueMember = string.Empty;
		private string m_imageMember = string.Empty;
		ImageListEx m_imageList = null;
		private Color m_selectedBackColor = UIThemeManager.CurrentTheme.DefaultColors.Highlight;
		private Color m_selectedForeColor;
		private Font m_selectedFont = UIControl.DefaultFont;

		internal UIListView(UIStyle style, string name) : base(style, name)
		{
			this.m_selectedForeColor = UIThemeManager.CurrentTheme.DefaultColors.HighlightText;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public UIListView() : this(null, null)
		{
			this.m_selectedForeColor = UIThemeManager.CurrentTheme.DefaultColors.HighlightText;
		}

		#region Rows Template

		/// <summary>
		/// Disposes the UIListView and its resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Default templates are owned here and would otherwise keep their bindings and
				// resources alive.
				ResetDefaultDataTemplates();
			
				if (m_containerEventSet)
					this.ElementContainer.ElementActionEvent -= new UITemplateActionEventHandler(OnTemplateElementAction);
			}
			base.Dispose(disposing);
		}

		#region String Data

		/// <summary>
		/// Gets or sets a data source representing elements of this collection.
		/// </summary>
		[Category("Data")]
		public string[] StringData 
		{
			get { return this.DataSource as string[];  }
			set
			{
				// An empty array is stored as null, so an empty StringData is never serialized and
				// the data source is cleared.
				if(value != null && value.Length == 0)
					value = null;
				this.DataSource = value;
			}
		}

		/// <summary>
		/// Serialize StringData property for the designer.
		/// </summary>
		/// <returns>True if it should be serialized.</returns>
		protected virtual bool ShouldSerializeStringData()
		{
			return this.StringData != null && this.StringData.Length > 0;
		}

		/// <summary>
		/// Reset StringData property to the default value.
		/// </summary>
		public virtual void ResetStringData()
		{
			this.StringData = null;
		}

		/// <summary>
		/// Serialize DataSource property for the designer.
		/// </summary>
		/// <returns>True if it should be serialized.</returns>
		protected override bool ShouldSerializeDataSource()
		{
			// When StringData is set it serializes the data source, so DataSource itself must not
			// be written a second time.
			return StringData == null && base.ShouldSerializeDataSource();
		}

		#endregion

		/// <summary>
		/// Normal row template.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override UIControl DataTemplate
		{
			get 
			{
				if(m_templates[0] != null)
					return m_templates[0];
				if(m_defaultRowTemplates[0] == null) 
					m_defaultRowTemplates[0] = CreateDefaultDataTemplate(TemplateType.Normal);
				// The default is assigned through the setter so the base registers it in
				// m_templates, and later reads take the fast path above.
				this.DataTemplate = m_defaultRowTemplates[0];
				return m_defaultRowTemplates[0]; 
			}
			set
			{
				base.DataTemplate = value;
			}
		}

		/// <summary>
		/// Selected row template.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override UIControl SelectedDataTemplate 
		{
			get 
			{
				if(m_templates[2] != null)
					return m_templates[2];
				if(m_defaultRowTemplates[2] == null) 
					m_defaultRowTemplates[2] = CreateDefaultDataTemplate(TemplateType.Selected);
				this.SelectedDataTemplate = m_defaultRowTemplates[2];
				return m_defaultRowTemplates[2]; 
			}
			set
			{
				// If the slot still holds the default selected template and a different one is
				// being assigned, the slot is cleared first so the base setter sees it as empty
				// and does not treat the default as the current user template.
				if(this.m_templates != null && value != m_defaultRowTemplates[2] && m_templates[2] == m_defaultRowTemplates[2])
					m_templates[2] = null;
				base.SelectedDataTemplate = value;
			}
		}
		
		/// <summary>
		/// Alternate row template.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override UIControl AlternateDataTemplate 
		{
			get 
			{
				if(m_templates[1] != null)
					return m_templates[1];
				if(m_defaultRowTemplates[1] == null) 
					m_defaultRowTemplates[1] = CreateDefaultDataTemplate(TemplateType.Alternate);
				this.AlternateDataTemplate = m_defaultRowTemplates[1];
				return m_defaultRowTemplates[1]; 
			}
			set
			{
				base.AlternateDataTemplate = value;
			}
		}

		/// <summary>
		/// Header row template.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override UIControl HeaderTemplate 
		{ 
			get 
			{
				if(m_templates[3] != null)
					return m_templates[3];
				if(m_defaultRowTemplates[3] == null) 
					m_defaultRowTemplates[3] = CreateDefaultDataTemplate(TemplateType.Header);
				this.HeaderTemplate = m_defaultRowTemplates[3];
				return m_defaultRowTemplates[3]; 
			}
			set
			{
				base.HeaderTemplate = value;
			}
		}

		/// <summary>
		/// Footer row template.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override UIControl FooterTemplate 
		{ 
			get	
			{
				if(m_templates[4] != null)
					return m_templates[4]; 
				if(m_defaultRowTemplates[4] == null) 
					m_defaultRowTemplates[4] = CreateDefaultDataTemplate(TemplateType.Footer);
				this.FooterTemplate = m_defaultRowTemplates[4];
				return m_defaultRowTemplates[4]; 
			}
			set
			{
				base.FooterTemplate = value;
			}
		}
		
		/// <summary>
		/// Creates a default list view template.
		/// </summary>
		/// <param name="type">Template type.</param>
		/// <returns>Created template.</returns>
		protected virtual UIControl CreateDefaultDataTemplate(TemplateType type)
		{
			UIControl template;
			UILabel label = new UILabel();
			label.WordWrap = false;

			// The alternate default copies alignment and padding from the normal template, so
			// alternating rows line up. This reads DataTemplate and may create the normal default
			// first.
			if(type == TemplateType.Alternate && (template = this.DataTemplate) != null)
			{
				label.TextAlignment = template.TextAlignment;
				label.Padding = template.Padding;
			}
			else
				label.TextAlignment = this.m_textAlignment;

			// The label lets mouse input pass through, so clicks reach the list rather than the
			// cell label.
			label.SetFlags(ElementInternalFlags.TransparentMouse);
			if(type == TemplateType.Header)
			{
				label.DataBindings.Add("HeaderText", DisplayMember);
				// Placeholder text shown until a binding supplies a value.
				label.Text = "Header";
			}
			else if(type == TemplateType.Footer)
			{
				label.DataBindings.Add("FooterText", DisplayMember);
				label.Text = "Footer";
			}
			else
			{
				label.DataBindings.Add("Text", DisplayMember);
				if(type == TemplateType.Selected)
				{
					label.ForeColor = this.SelectedForeColor;
					label.BackColor = this.SelectedBackColor;
					label.Font = this.SelectedFont;
				}
			}

			SetImageBinding(label);
			label.ScaleIfNotScaled();
			return label;
		}

		/// <summary>
		/// Disposes all default templates.
		/// </summary>
		protected void ResetDefaultDataTemplates()
		{
			for(int i = 0;i < m_defaultRowTemplates.Length;++i)
			{
				if(m_defaultRowTemplates[i] != null)
				{
					m_defaultRowTemplates[i].Dispose();
					m_defaultRowTemplates[i] = null;
				}
			}
		}

		/// <summary>
		/// Gets the column of the default templates that is used for displaying the default text 
		/// in a UILabel control.
		/// </summary>
		[Category("Data"),
		XmlAttribute(),
		TypeConverter(typeof(Renvaren.UIElements.Design.DataMemberConverter)),
		DefaultValue("")]
		public virtual string DisplayMember
		{
			get	{ return this.m_displayMember == null ? String.Empty : this.m_displayMember; }
			set
			{
				if(value == null)
					value = string.Empty;
				if(value != this.m_displayMember)
				{
					m_displayMember = value;
					for(int i = 0;i < m_defaultRowTemplates.Length;++i)
						if(m_defaultRowTemplates[i] != null)
							m_defaultRowTemplates[i].DataBindings.Add("Text", m_displayMember);
				}
			}
		}

		/// <summary>
		/// Gets the object on currently selected row.
		/// </summary>
		public object GetSelectedObject() 
		{
			return GetObject(this.SelectedIndex);
		}

		/// <summary>
		/// Gets the object on specified row.
		/// </summary>
		/// <param name="iIndex">Index of the row whose data source element must be returned.</param>
		/// <returns>Element at the specified position.</returns>
		public object GetObject(int iIndex) 
		{
			if(iIndex < 0 || iIndex >= this.DataObjectCount)
				return null;

			// Only a CurrencyManager exposes positional List access, so any other binding manager
			// yields null.
			CurrencyManager binder = this.BindingManager;
			CurrencyManager currencyMgr = binder as CurrencyManager;
			if(binder == null || currencyMgr == null)
				return null;

			return currencyMgr.List[iIndex];

		}

		/// <summary>
		/// Gets or sets the name of the DataSource member that provides
		/// the values on which to perform a search i.e. the value of the property pointed
		/// to by ValueMember.
		/// </summary>
		[Category("Data"),
		XmlAttribute(),
		TypeConverter(typeof(Renvaren.UIElements.Design.DataMemberConverter)),
		DefaultValue("")]
		public virtual string ValueMember
		{
			get	{ return this.m_valueMember == null ? String.Empty : this.m_valueMember; }
			set
			{
				if(value == null)
					value = string.Empty;
				m_valueMember = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the DataSource member that contain values of the column 
		/// with images.
		/// </summary>
		[Category("Data"),
		XmlAttribute(),
		TypeConverter(typeof(Renvaren.UIElements.Design.DataMemberConverter)),
		DefaultValue("")]
		public virtual string ImageMember
		{
			get	{ return this.m_imageMember == null ? String.Empty : this.m_imageMember; }
			set
			{
				if(value == null)
					value = string.Empty;
				if(value != this.m_imageMember)
				{
					m_imageMember = value;
					for(int i = 0;i < m_defaultRowTemplates.Length;++i)
						if(m_defaultRowTemplates[i] is UILabel)
							SetImageBinding((UILabel)m_defaultRowTemplates[i]);
				}
			}
		}

		/// <summary>
		/// Gets or sets the ImageList that contains the Image displayed on a row.
		/// </summary>
		[Category("Appearance")]
		[Description("Gets or sets the ImageList that contains the Image displayed on a row.")]
		public ImageListEx ImageList
		{
			get	{ return this.m_imageList; }
			set
			{
				if(this.m_imageList != value)
				{
					m_imageList = value;
					for(int i = 0;i < m_defaultRowTemplates.Length;++i)
						if(m_defaultRowTemplates[i] is UILabel)
							SetImageBinding((UILabel)m_defaultRowTemplates[i]);

					// Images change the row content size, so automatic cell sizes and layout are
					// recomputed.
					ResetAutoCellSize(true);
					SetAutoSizeInvalid();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Serialize ImageList property for the designer.
		/// </summary>
		/// <returns>True if it should be serialized.</returns>
		protected virtual bool ShouldSerializeImageList()
		{
			return this.m_imageList != null && this.m_imageList.Images.Count > 0;
		}

		/// <summary>
		/// Reset ImageList property to the default value.
		/// </summary>
		public virtual void ResetImageList()
		{
			this.ImageList = null;
		}

		/// <summary>
		/// Gets or sets the alignment of text in the cells.
		/// </summary>
		public override Alignment TextAlignment	
		{
			get { return base.TextAlignment; }
			set 
			{
				base.TextAlignment = value;
				for(int i = 0;i < m_defaultRowTemplates.Length;++i)
					if(m_defaultRowTemplates[i] is UILabel)
						m_defaultRowTemplates[i].TextAlignment  = value;
			}
		}

		#endregion

		#region Appearance
		/// <summary>
		/// Gets or sets the thickness of the line drawn between rows.
		/// </summary>
		[Category("Appearance")]
		[Description("Sets thickness of the line between rows.")]
		[DefaultValue(0)]
		[XmlAttribute()]
		public int ItemLineThickness	
		{
			get	{ return m_itemLineThickness; }
			set 
			{ 
				if(m_itemLineThickness != value) 
				{
					m_itemLineThickness = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color of the line drawn between rows.
		/// </summary>
		[Category("Appearance")]
		[Description("Sets color of the line between rows.")]
		[DefaultValue(typeof(Color), "Transparent")]
		[XmlAttribute()]
		public Color ItemLineColor
		{
			get	
			{ 
				if(m_rowLineBrush != null)
					return m_rowLineBrush.Color;
				return Color.Transparent;
			}
			set 
			{ 
				if(ItemLineColor != value) 
				{
					if(value == Color.Transparent)
					{
						if(m_rowLineBrush != null)
						{
							m_rowLineBrush.Dispose();
							m_rowLineBrush = null;
						}
					}
					else if(m_rowLineBrush == null)
						m_rowLineBrush = new SolidBrush(value);
					else
						m_rowLineBrush.Color = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the selection background color.
		/// </summary>
		[Category("Appearance")]
		[Description("Sets selection background color.")]
		[XmlAttribute()]
		public Color SelectedBackColor
		{
			get	
			{ 
				// Once the selected default template exists it is the source of truth, and the
				// field only holds the value used to create it.
				if(m_defaultRowTemplates[2]  != null)
					return m_defaultRowTemplates[2].BackColor;
				return m_selectedBackColor; 
			}
			set 
			{ 
				if( m_selectedBackColor != value) 
				{
					m_selectedBackColor = value;
					if(m_defaultRowTemplates[2] != null) 
						m_defaultRowTemplates[2].BackColor = value;
					Invalidate();
				}
			}
		}
		
		/// <summary>
		/// Serialize SelectedBackColor property for the designer.
		/// </summary>
		/// <returns>True if it should be serialized.</returns>
		protected virtual bool ShouldSerializeSelectedBackColor()
		{
			// Serialization follows the live template when there is one, because it can have been
			// edited directly.
			if(m_defaultRowTemplates[2] != null)
				return m_defaultRowTemplates[2].ShouldSerializeBackColor();
			return m_selectedBackColor != UIThemeManager.CurrentTheme.DefaultColors.Highlight;
		}

		/// <summary>
		/// Gets or sets the selection text color.
		/// </summary>
		[Category("Appearance")]
		[Description("Sets selection text color.")]
		[XmlAttribute()]
		public Color SelectedForeColor
		{
			get	
			{ 
				if(this.m_defaultRowTemplates[2]  != null)
					return m_defaultRowTemplates[2].ForeColor;
				return m_selectedForeColor; 
			}
			set 
			{ 
				if(m_selectedForeColor != value) 
				{
					m_selectedForeColor = value;
					if(m_defaultRowTemplates[2] != null) 
						m_defaultRowTemplates[2].ForeColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Serialize SelectedForeColor property for the designer.
		/// </summary>
		/// <returns>True if it should be serialized.</returns>
		protected virtual bool ShouldSerializeSelectedForeColor()
		{
			if(m_defaultRowTemplates[2] != null)
				return m_defaultRowTemplates[2].ShouldSerializeForeColor();
			return m_selectedForeColor != UIThemeManager.CurrentTheme.DefaultColors.HighlightText;
		}

		/// <summary>
		/// Gets or sets the selection text font.
		/// </summary>
		[Category("Appearance")]
		[Description("Sets selection text font.")]
		[XmlAttribute()]
		public Font SelectedFont
		{
			get	
			{ 
				if(m_defaultRowTemplates[2] != null)
					return m_defaultRowTemplates[2].Font; 
				return m_selectedFont;
			}
			set 
			{ 
				if(m_selectedFont != value) 
				{
					m_selectedFont = value;
					if(m_defaultRowTemplates[2] != null) 
						m_defaultRowTemplates[2].Font = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Serialize SelectedFont property for the designer.
		/// </summary>
		/// <returns>True if it should be serialized.</returns>
		protected virtual bool ShouldSerializeSelectedFont()
		{
			if(m_defaultRowTemplates[2] != null)
				return m_defaultRowTemplates[2].ShouldSerializeFont();
			return m_selectedFont != UIControl.DefaultFont;
		}

		/// <summary>
		/// Occurs when the value of the ForeColor changes.
		/// </summary>
		protected override void OnForeColorChanged()
		{
			if(m_defaultRowTemplates[0] != null) 
			{
				// Transparent fore color makes the normal default template inherit the list's
				// ForeColor.
				m_defaultRowTemplates[0].ForeColor = Color.Transparent;
				this.Invalidate();
			}
		}
		
		/// <summary>
		/// Resets the ForeColor property to its default value.
		/// </summary>
		public override void ResetForeColor()
		{
			if(m_defaultRowTemplates[0] != null) 
				m_defaultRowTemplates[0].ResetForeColor();
			if(m_defaultRowTemplates[1] != null) 
				m_defaultRowTemplates[1].ResetForeColor();
			base.ResetForeColor();
		}

		/// <summary>
		/// Occurs when the value of the Font changes.
		/// </summary>
		protected internal override void OnFontChanged(UIElement fontOwner, Font font)
		{
			if(m_defaultRowTemplates[0] != null) 
				m_defaultRowTemplates[0].ResetFont();
			if(m_defaultRowTemplates[1] != null) 
				m_defaultRowTemplates[1].ResetFont();
			
			base.OnFontChanged(fontOwner, font);
			// Cells are resized only if auto-resize is on and the text height actually changed.
			if(HasFlags(ScrollViewFlags.AutoResizeCell) && m_oldFontHeight != this.FontHeight)
				ResetAutoCellSize(true);
		}

		/// <summary>
		/// Resets the Font property to its default value.
		/// </summary>
		public override void ResetFont()
		{
			for(int i = 0;i < m_defaultRowTemplates.Length;++i)
				if(m_defaultRowTemplates[i] != null) 
					m_defaultRowTemplates[i].ResetFont();
			base.ResetFont();
		}

		#endregion

		#region Selected

		/// <summary>
		/// Gets of sets the value of the member property specified by the ValueMember 
		/// property.
		/// </summary>
		[Bindable(true),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual object SelectedValue
		{
			get
			{
				object obj = this.SelectedItem;
				if(obj != null && !String.IsNullOrEmpty(this.m_valueMember))
				{
					// ValueMember may be a dotted path such as "A.B". Each part is resolved in
					// turn, and a null or missing link returns null.
					string[] parts = this.m_valueMember.Split('.');
					return GetPropertyValue(parts, obj);
				}
				return null;
			}
			set
			{
				// Null, an unbound list or no match gives -1, which clears the selection.
				this.SelectedIndex = FindPropertyValue(this.m_valueMember, value);
			}
		}
		#endregion

		#region Item Size
		
		/// <summary>
		/// Sets the height of a row with a specified index.
		/// </summary>
		/// <param name="index">Index of the row whose height you want to set.</param>
		/// <param name="rowHeight">Height of the row.</param>
		public bool SetRowHeight(int index, int rowHeight)
		{
			if(index < 0 || index >= this.DataObjectCount )
				return false;

			// The template chosen for a row depends on the current layout, so pending layout work
			// is done first.
			if(this.LayoutRecalculationNeeded)
				this.ProcessLayoutUpdate();

			UIControl tmp = SelectTemplate(index);
			if(tmp == null)
				return false;

			// Custom heights only work when the template stretches to fill the row.
			if(tmp.VerticalAlignment == VAlignment.Top || tmp.VerticalAlignment == VAlignment.Bottom)
				throw new ArgumentException("All used templates must have VerticalAlignment = VAlignment.Stretch.");

			m_bHasCustomRowHeights = true;
			if(m_dynamicRowsList == null)
				m_dynamicRowsList = new DynamicRowsList(this);
			m_dynamicRowsList.SetCustomHeight(index, rowHeight);
			return true;
		}

		/// <summary>
		/// Gets the height of a row with a specified index. 
		/// </summary>
		/// <param name="index">Index of the row whose height.</param>
		/// <returns>Height of the row.</returns>
		public int GetRowHeight(int index)
		{
			if(index < 0 || index >= this.DataObjectCount )
				return -1;

			if(m_dynamicRowsList != null)
				return m_dynamicRowsList[index];
			// With no custom heights, every row uses the uniform cell height.
			return CellSize.Height;
		}

		/// <summary>
		/// Pages the view up to the next page.
		/// </summary>
		/// <param name="animationDelay">The delay for animation.</param>
		public void PageUp(int animationDelay)
		{
			int iTopRow = this.TopVisibleRow;
			Point pos = ScrollPosition;
			Point np = pos;

			int clientSize = ContentSize.Height;
			int delta = 0, move = 0;
			using(Graphics g = ElementContainer.CreateGraphics())
			{
				// Whole rows are added until the next one would overflow the viewport, so the
				// scroll lands on a row boundary. If the first row is taller than the view, move
				// stays 0 and nothing scrolls.
				while(clientSize > move + delta && iTopRow >= 0)
				{
					move += delta;
					delta = GetRowHeight(g, iTopRow--);
				}
			}
			if(move > 0)
				SetScrollPosition(new Point(np.X, np.Y - move), animationDelay);
		}

		/// <summary>
		/// Pages the view down to the next page.
		/// </summary>
		/// <param name="animationDelay">The delay for animation.</param>
		public void PageDown(int animationDelay)
		{
			int iTopRow = this.TopVisibleRow;
			Point pos = ScrollPosition;
			Point np = pos;

			int clientSize = ContentSize.Height;
			int delta = 0, move = 0;
			int rowsCount = this.DataObjectCount;
			using(Graphics g = ElementContainer.CreateGraphics())
			{
				while(clientSize > move + delta && iTopRow < rowsCount)
				{
					move += delta;
					delta = GetRowHeight(g, iTopRow++);
				}
			}
			if(move > 0)
				SetScrollPosition(new Point(np.X, np.Y + move), animationDelay);
		}

		#endregion

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			base.SetDefaultAppearance (p, style);
			if (style == null)
				return;

			UIStyle tmpStyle = style["SelectedDataTemplate"] as UIStyle;
			if (tmpStyle != null)
				tmpStyle.UIBaseAppearance.SetText(m_selectedFont, style.DefaultColors.HighlightText);
		}

		private object GetPropertyValue(string[] propertyPath, object o) 
		{
			PropertyDescriptor propDesc;
			// A single-segment path is looked up first in the list's item properties, which can
			// expose properties the item type itself lacks.
			if(propertyPath.Length == 1 && this.BindingManager != null &&
				(propDesc = this.BindingManager.GetItemProperties().Find(propertyPath[0], true)) != null)
			{
				return propDesc.GetValue(o);
			}
			for(int i = 0; i < propertyPath.Length; i++) 
			{
				if(o != null)
				{
					if((propDesc = TypeDescriptor.GetProperties(o).Find(propertyPath[i], true)) != null)
					{
						o = propDesc.GetValue(o);
						continue;
					}
				}
				return null;
			}
			return o;
		}

		private int FindPropertyValue(string propName, object value)
		{
			if(value == null || this.BindingManager == null)
				return -1;

			PropertyDescriptor propDesc;
			if(String.IsNullOrEmpty(propName))
			{
				IList list = this.BindingManager.List;
				if(list != null)
				{
					int index = 0;
					foreach(object o in list)
					{
						// Comparison is by Equals, so boxed values and equal strings match.
						if (value.Equals(o)) 
							return index;
						index++;
					}
				}
				return -1;
			}

			propDesc = this.BindingManager.GetItemProperties().Find(propName, true);
			if(propDesc != null) 
			{
				// Lists that support searching do the lookup themselves. Otherwise the items are
				// scanned one by one, and the first match wins.
				if(this.BindingManager.List is IBindingList && ((IBindingList)this.BindingManager.List).SupportsSearching) 
				{
					return ((IBindingList)this.BindingManager.List).Find(propDesc, value);
				}
				else 
				{
					for(int i = 0; i < this.BindingManager.List.Count; i++) 
					{
						object val = propDesc.GetValue(this.BindingManager.List[i]);
						if (value.Equals(val)) 
						{
							return i;
						}
					}
				}
			}
			else 
			{
				string[] parts = propName.Split('.');
				IList list = this.BindingManager.List;
				for(int i = 0; i < list.Count; i++) 
				{
					object o = GetPropertyValue(parts, list[i]);
					if(value.Equals(o)) 
					{
						return i;
					}
				}
			}
			return -1;
		}


		private void SetImageBinding(UILabel label)
		{
			label.ImageList = this.m_imageList;
			// Both image bindings are cleared so that only one of them is active. With an
			// ImageList the member is read as an index, and without one as an image.
			label.DataBindings.Remove("Image");
			label.DataBindings.Remove("ImageIndex");
			if(!String.IsNullOrEmpty(ImageMember))
				label.DataBindings.Add((label.ImageList != null) ? "ImageIndex" : "Image", ImageMember);
		}

		#region Events

		/// <summary>
		/// Raises the UIElements.UIControl.MouseDown event.
		/// </summary>
		protected override void OnMouseDown(UIMouseEventArgs e)
		{

			if(m_bHasPanelTemplate != 0)
			{
				// A scroller inside a row template takes the press before any row or template
				// handling.
				UIBaseScroller scroller = GetActiveScrollerAtPoint(e.Location);
				if(scroller != null && scroller.DoMouseHandle(e))
				{
					m_activeControl = null;
					e.Set(scroller, true);
					e.TouchCapture = true;
					scroller.ProcessMouseDown(e);
					return;
				}

				// Template children are only activated for a plain press, not for one that is part
				// of a touch move.
				if(e.HasTouchMove == 0)
				{
					int row = GetCellAtPoint(e.ContentLocation);
					m_activeControl = null;
					if(row >= 0 && (m_activeTemplateMode != UIListViewActiveTemplateMode.OnSelectedRowOnly || row == m_selectedIndex))
					{
						if((m_activeControl = ActivateFocusableControl(e, row)) != null)
						{
							// A hit on the panel itself or on a child that cannot be hit-tested
							// falls back to normal row selection.
							if(!(m_activeControl is UIPanel) && m_activeControl.IsHitTestVisible)
							{
								if(m_activeTemplateMode == UIListViewActiveTemplateMode.OnAnyRowWithSelect &&
									row != m_selectedIndex)
								{
									Select(row, false);
								}
								// The active template is made visible before the press is
								// forwarded, so the child gets its input in a live panel.
								m_activeTemplate.Visible = true;
								e.Set(m_activeControl, true);
								m_activeControl.ProcessMouseDown(e);
								return;
							}
							else
								m_activeControl = null;
						}
					}
				}
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Raises a gesture started with mouse
		/// </summary>
		/// <param name="e"> mouse parameters</param>
		/// <param name="gesture">gesture</param>
		override public void OnMouseGestureStarted(UIMouseEventArgs e, GestureDirection gesture)
		{
			// A gesture means the press was a drag, so the pending template control is dropped.
			if (m_activeControl != null)	// dragging canceled
				m_activeControl = null;
			base.OnMouseGestureStarted (e, gesture);
		}

		/// <summary>
		/// Raises the UIElements.UIControl.KeyDown event.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Pressing Down on the last row asks for more items before the base handler runs, so
			// keyboard navigation can reach data that arrives late.
			if(e.KeyCode == Keys.Down && CanScroll && m_selectedIndex >= DataObjectCount - 1 && AllowDelayLoad && DelayLoad != null)
				OnDelayLoad(EventArgs.Empty);
			base.OnKeyDown(e);
		}

		#endregion

		#region Active Template

		/// <summary>
		/// Get or set list view active template mode.
		/// </summary>
		[Category("Behavior")]
		[Description("Get or set list view active template mode.")]
		[DefaultValue(UIListViewActiveTemplateMode.OnSelectedRowOnly)]
		[XmlAttribute()]
		public UIListViewActiveTemplateMode ActiveTemplateMode
		{
			get { return this.m_activeTemplateMode; }
			set { this.m_activeTemplateMode = value; }
		}
		

		/// <summary>
		/// Gets the UIElement.UIElement that has input focus if ActiveTemplateMode allows it.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UIElement FocusedTemplateElement
		{
			get { return this.m_activeControl; }
		}

		/// <summary>
		/// Sets the input focus to the specified element in the selected row.
		/// </summary>
		/// <param name="focusedElement">UIElement.UIElement to set the focus, can be null.</param>
		/// <returns>True if UIElement.UIElement has focus, False if not.</returns>
		public bool FocusSelectedTemplateElement(UIElement focusedElement)
		{
			return FocusTemplateElement( this.m_selectedIndex, focusedElement);
		}

		/// <summary>
		/// Sets the input focus to the specified element in the specified row.
		/// </summary>
		/// <param name="row">Row index of focused element.</param>
		/// <param name="focusedElement">UIElement.UIElement to set the focus, can be null.</param>
		/// <returns>True if UIElement.UIElement has focus, False if not.</returns>
		public bool FocusTemplateElement(int row, UIElement focusedElement)
		{
			if(row < 0 || row >= m_rows)
				return false;

			UIPanel panel = SelectTemplate(row) as UIPanel;
			if(panel == null || !panel.Enabled)
				return false;

			// A panel that was never laid out, or is flagged for relayout, is arranged before
			// focus is placed in it.
			if(panel.DocumentSize == Size.Empty || panel.HasFlags(ElementInternalFlags.RearrangePanel))
				panel.Rearrange();

			ChangeActiveTemplate(panel, row);

			// While a template is active it is unregistered as a passive template so that its
			// children can take input. ChangeActiveTemplate registers it back when it is
			// deactivated.
			if(m_activeTemplate.IsTemplate) 
				m_activeTemplate.OnRegisterAsTemplate(this, false);
	
			m_activeTemplate.Visible = true;

			if (focusedElement == null)
				focusedElement = m_activeTemplate.Children.GetNextByTabIndex(null, true, true, true);

			if (focusedElement != null) 
			{
				if (!m_containerEventSet) 
				{
					m_containerEventSet = true;
					this.ElementContainer.ElementActionEvent += new UITemplateActionEventHandler(OnTemplateElementAction);
				}

				focusedElement.Focus();
			}
	
			this.m_activeControl = focusedElement;
			return true;
		}

		private void ChangeActiveTemplate(UIPanel panel, int rowIdx)
		{
			// Switching panels re-registers the old panel as a template and invalidates its row,
			// so that row repaints passive.
			if(m_activeTemplate != panel)
			{
				if(m_activeTemplate != null)
				{
					m_activeTemplate.OnRegisterAsTemplate(this, true);
					m_activeTemplate = null;
					if(m_activeTemplateIndex != -1)
						Invalidate(m_activeTemplateIndex);
				}
				m_activeTemplateIndex = -1;
			}
			else if(m_activeTemplateIndex != -1)
			{
				if(m_activeTemplateIndex == rowIdx)
					return;
				Invalidate(m_activeTemplateIndex);
				m_activeTemplateIndex = -1;
			}

			if(panel != null)
			{
				m_activeTemplate = panel;
				m_activeTemplateIndex = rowIdx;
				
				this.SelectTemplateData(m_activeTemplate, m_activeTemplateIndex);

				// The shared template may not yet be hosted here, and it needs this container to
				// receive focus and input.
				if(!ReferenceEquals(panel.Parent, this ) || panel.ElementContainer == null)
					panel.SetContainer(this.ElementContainer, this);

				m_activeTemplate.RecalculateBounds();
			}
		}

		private void SetTemplatePassive(UIPanel tmp, bool bPassive)
		{
			if(tmp.HasFlags(ElementInternalFlags.PassiveTemplate) != bPassive)
			{
				tmp.ResetActualDrawObjects(Renvaren.UIElements.Internals.DrawObjects.Flags.DrawChanged);
				if(bPassive) 
					tmp.SetFlags(ElementInternalFlags.PassiveTemplate);
				else 
					tmp.ResetFlags(ElementInternalFlags.PassiveTemplate);
				foreach(UIElement element in tmp.Children) 
				{
					UIPanel subTmp = element as UIPanel;
					if(subTmp != null) 
					{
						SetTemplatePassive(subTmp, bPassive);
					}
					else 
					{
						element.ResetActualDrawObjects(Renvaren.UIElements.Internals.DrawObjects.Flags.DrawChanged);
						if(bPassive)
							element.SetFlags(ElementInternalFlags.PassiveTemplate);
						else 
							element.ResetFlags(ElementInternalFlags.PassiveTemplate);
					}
				}
			}
		}

		private void ResetActiveTemplate()
		{
			if(m_activeTemplate != null) 
			{
				m_activeTemplate.OnRegisterAsTemplate(this, true);
				if(m_activeTemplateIndex != -1)
					Invalidate(m_activeTemplateIndex);
				m_activeTemplateIndex = -1;
				m_activeTemplate = null;
			}
		}

		private UIElement ActivateFocusableControl(UIMouseEventArgs evn, int index)
		{
			UIPanel panel = SelectTemplate(index) as UIPanel;
			if(panel == null)
			{
				m_bHasPanelTemplate = 0;
				return null;
			}

			if(m_bHasPanelTemplate != 1)
			{
				if(!panel.HasActiveChild)
					return null;
				m_bHasPanelTemplate = 1;
			}

			UIElement control = null;

			Rectangle rect = GetCellBounds(index);
			Point pt = evn.ContentLocation;
			Point pt2 = panel.ContentLocation;
			bool fallback = false;
			bool takeFocus = false;
			// The point is converted from content coordinates to coordinates local to the panel,
			// relative to the cell and the panel's content offset.
			pt.Offset(-(rect.X + pt2.X), -(rect.Y + pt2.Y));

			ChangeActiveTemplate(panel, index);
			
			if(panel.Enabled)
			{
				Point panelPos = panel.Location;

				pt.Offset(-(panelPos.X - rect.X), -(panelPos.Y - rect.Y));
				
				if(panel.DocumentSize == Size.Empty || panel.HasFlags(ElementInternalFlags.RearrangePanel))
					panel.Rearrange();

				if(panel.GetActiveScrollerAtPoint(pt) != null)
					control = panel;
				else
					control = panel.GetChildAtPoint( pt);

				// Hits on disabled or hidden children climb to the nearest usable ancestor, and
				// stop at the panel.
				while(control != null && !control.IsEnabledVisible && control != panel)
					control = control.Parent;

				if(fallback)
				{
					// the fallback for finger, no suitable width for buttons, let's focus next control that would fit
					if(control == panel || control == null)
						control = panel.Children.GetNextByTabIndex(null, true, true, true);
				}
			}

			if(control == null || !control.IsHitTestVisible) 
			{
				// The active template is reset only when a different panel or row would be left
				// active on a miss.
				if(panel != m_activeTemplate || index != m_activeTemplateIndex)
					ResetActiveTemplate();
				return null;
			}

			if(takeFocus)
				control.Focus();

			if(m_activeTemplate.IsTemplate) 
				m_activeTemplate.OnRegisterAsTemplate(this, false);

			if(!m_containerEventSet) 
			{
				m_containerEventSet = true;
				this.ElementContainer.ElementActionEvent += new UITemplateActionEventHandler(OnTemplateElementAction);
			}

			return control;
		}

		/// <summary>
		/// Event fired when an action occured that marks important change on one of template elements.
		/// </summary>
		public event UIListViewTemplateActionEventHandler TemplateElementAction;
		
		/// <summary>
		/// Raises UIListView.TemplateElementAction event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A UIElements.UITemplateActionEventArgs that contains the event data.</param>
		protected virtual void OnTemplateElementAction(object sender, UITemplateActionEventArgs e)
		{
			if (TemplateElementAction != null && m_activeTemplate != null)
			{
				UIElement  item = (UIElement)sender;

				// Sub-elements that are templates themselves are skipped, so the event reports the
				// outermost real element.
				while (item != null && item.IsTemplate)
					item = item.Parent;

				sender = item;

				// The event fires only if the sender lies inside the active template. Actions from
				// other elements are ignored.
				while (item != null)
				{
					if (item == m_activeTemplate)
					{
						TemplateElementAction(sender, new UIListViewTemplateActionEventArgs(e, m_activeTemplateIndex, GetObject(m_activeTemplateIndex)));
						return;
					}
					item = item.Parent;
				}
			}
		}
		#endregion

		/// <summary>
		/// Raises the UIElements.UIControl.Click event.
		/// </summary>
		protected internal override void OnClick(UIMouseEventArgs e)
		{
			base.OnClick(e);
			// Focus is given on click rather than on mouse down, and only when the row uses a
			// panel template.
			if( m_bHasPanelTemplate != 0 && m_activeControl != null && m_activeControl.IsFocusable)
				m_activeControl.Focus();
		}

		/// <summary>
		/// Processes clientSize property changing and rearranges the control.
		/// </summary>
		protected override void OnResize(Size newCtrlSize)
		{
			// A resize changes the cell width, so the live panel must be laid out again.
			if(m_activeTemplate != null) 
				m_activeTemplate.SetFlags(ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds);
			base.OnResize(newCtrlSize);
		}

		/// <summary>
		/// Gets the bounds of an element.
		/// </summary>
		/// <param name="element">Element whose bounds are requested.</param>
		/// <returns>Area of the element.</returns>
		protected internal override Rectangle GetElementArea(UIElement element)
		{
			// The live panel is positioned at its row's cell and not at its stored template
			// bounds.
			if(!IsScroller(element) && m_activeTemplate == element && m_activeTemplateIndex >= 0) 
			{
				return GetCellBounds(m_activeTemplateIndex);
			}
			return base.GetElementArea(element);
		}

	
		#region Delay Load

		/// <summary>
		/// Gets or sets a flag whether the view may fire the DelayLoad event.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AllowDelayLoad{ get; set; }

		/// <summary>
		/// Occurs when the view slides over the end of its contents.
		/// </summary>
		public event EventHandler DelayLoad;

		/// <summary>
		/// Raises the DelayLoad event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected virtual void OnDelayLoad(EventArgs e)
		{
			if(DelayLoad != null)
				DelayLoad(this, e);
		}

		internal override void DrawElement(UIPaintEventArgs e, Point pos) 
		{
			// Fires when less than one extra viewport of content lies beyond the visible part.
			// Example: a Height of 300, a scroll Y of 500 and a document height of 1100 fire,
			// because 1100 <= 300*2+500.
			if(this.AllowDelayLoad && this.DelayLoad != null && ( 
				this.Orientation == Orientation.Vertical && this.DocumentSize.Height <= this.Layout.Height * 2 + this.ScrollPosition.Y ||
				this.Orientation == Orientation.Horizontal && this.DocumentSize.Width <= this.Layout.Width * 2 + this.ScrollPosition.X))
			{
				OnDelayLoad(EventArgs.Empty);
			}

			if(!this.IsScrolling && m_activeTemplate != null) 
			{
				Rectangle rect = m_activeTemplate.Bounds;
				// The Template flag is set only for the base draw so the active panel is painted
				// like a passive template inside the row loop, then cleared again afterwards.
				m_activeTemplate.SetFlags(ElementInternalFlags.Template);
				base.DrawElement(e, pos);
				// The base draw may rebind shared templates to other rows, so the active template
				// is re-pointed at its own row's data before it is drawn live.
				if(m_activeTemplateIndex >= 0)
					SelectTemplate(m_activeTemplateIndex);
				SetTemplatePassive(m_activeTemplate, false);
				m_activeTemplate.SetFlags(ElementInternalFlags.RecalculateBounds, ElementInternalFlags.Template | ElementInternalFlags.RecalculateBounds);
			}
			else 
			{
				base.DrawElement(e, pos);
			}
		}

		#endregion

		/// <summary>
		/// Paints a cell.
		/// </summary>
		/// <param name="e">A System.Windows.Forms.PaintEventArgs that contains the event data.</param>
		/// <param name="row">Cell's row.</param>
		/// <param name="col">Cell's column.</param>
		/// <param name="template">Template to be painted.</param>
		protected override void OnPaintCell(UIPaintEventArgs e, int row, int col, UIControl template) 
		{
			if(m_activeTemplate != template)
				template.DrawElement(e, template.Bounds.Location);
			else 
			{
				if(m_activeTemplate != null) 
				{
					// Cells are numbered row-major, so the flat item index is row times columns
					// plus column.
					int iRow = row * m_columns + col;
					// One panel instance serves every row that uses this template, so it is drawn
					// passive for every row except the active one. Example: with 3 columns, row 2
					// col 1 is item 7, and only item 7 is drawn live.
					this.SetTemplatePassive(m_activeTemplate, iRow != m_activeTemplateIndex);
				}
				template.DrawElement(e, template.Bounds.Location);
			}
		}

		internal override void RecalculateRowSizeChange(int newIndex)
		{
			// Any row-size change for a row other than the active one makes the stored active
			// bounds stale, so the active template is released first.
			if(newIndex != m_activeTemplateIndex)
				ResetActiveTemplate();

			base.RecalculateRowSizeChange(newIndex);
		}

		internal override void OnListChanged(System.ComponentModel.ListChangedEventArgs e)
		{
			base.OnListChanged(e);

			if(e.ListChangedType == System.ComponentModel.ListChangedType.ItemDeleted)
			{
				// Deleting the active row drops the active template. Deleting a row above it
				// shifts the stored index down by one, so it still points at the same item.
				if(e.NewIndex == m_activeTemplateIndex)
					ResetActiveTemplate();
				else if(e.NewIndex < m_activeTemplateIndex)
					--m_activeTemplateIndex;
			}
		}

		/// <summary>
		/// Raises the DataSourceChanged event.
		/// </summary>
		protected override void OnDataSourceChanged(EventArgs e)
		{
			// The active template is released before the new source is bound, because its stored
			// row index refers to the old list.
			ResetActiveTemplate();

			base.OnDataSourceChanged (e);
		}
	}
}
