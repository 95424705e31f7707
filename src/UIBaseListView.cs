/*
 * Shows a bound list as a scrolling grid of cells, painting each item with a reusable template
 * control. DataSource, or DataSourceMember resolved against DataContext, is turned into a
 * CurrencyManager from BindingContext and wrapped in a TemplateDataCollection. For every cell
 * painted, SelectTemplate picks a template by item index and moves that template's own currency
 * manager to the index before drawing it. Layout runs ProcessLayoutUpdate, OnLayoutUpdated,
 * GetOptimalCellSize/MeasureCellSize, UpdateDocumentSize and RefreshDocumentSize; a
 * DynamicRowsList replaces the fixed row arithmetic when rows can differ in height. The selection
 * in m_selectedIndex is kept in step with the binding manager's Position in both directions, and
 * the header and footer are drawn in a post-paint step outside the scrolled cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Renvaren.UIElements.Binding;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Themes;
using Renvaren.Drawing;
using System.Xml.Serialization;
using Renvaren.UIElements.Design;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents an abstract base class for all list view elements.
	/// </summary>
	public class UIBaseListView : UIScrollView
	{
		/// <summary>
		/// Number of template slots: 0 data, 1 alternate, 2 selected, 3 header and 4 footer,
		/// matching the template properties below.
		/// </summary>
		internal static int RowTemplateCount = 5;
		/// <summary>
		/// Starting value for CellMinimumSize; ShouldSerializeCellMinimumSize compares the current
		/// minimum against this size after DPI scaling.
		/// </summary>
		internal static Size DefaultMinCellSize = new Size(40, 1);
		
		// Fields
		private bool m_autoEnsureVisible = true;
		/// <summary>
		/// Last size measured while AutoResizeCell is on. A Height of 0 marks it stale, so
		/// GetOptimalCellSize remeasures; ResetAutoCellSize, CorrectDocumentHeight and
		/// RecalculateRowSizeChange clear it that way.
		/// </summary>
		internal Size m_AutoCellSize = Size.Empty;
		// distances
		internal DynamicRowsList m_dynamicRowsList;
		/// <summary>
		/// Backing field of HasDifferentRowHeights; when true, SupportDynamicRows returns true
		/// without measuring any template.
		/// </summary>
		internal bool m_bHasCustomRowHeights;
		/// <summary>
		/// Holds the HeaderVisible and FooterVisible bits; ContentRectangle, HeaderSize, FooterSize
		/// and DrawHeaderFooter all read it.
		/// </summary>
		internal ListViewFlags m_listFlags = 0;
		/// <summary>
		/// -1 means no selection. It normally changes through ChangeSelection, but
		/// SupportDynamicRows, MeasureCellSize and Select overwrite it briefly to steer
		/// SelectTemplate or Invalidate, then put it back.
		/// </summary>
		internal int m_selectedIndex = -1;
		/// <summary>
		/// Five slots, filled and cleared through SetTemplate.
		/// </summary>
		internal TemplateList m_templates = new TemplateList(RowTemplateCount);
		/// <summary>
		/// Padding around every cell; FullCellArea adds its totals to m_cellSize to get the step
		/// between cells.
		/// </summary>
		private Thickness m_cellPadding = Thickness.Empty;
		// characteristics
		internal int m_columns = 1;
		/// <summary>
		/// Cell size without padding. It starts at 1x1, and OnResize treats a height of 1 as a
		/// layout that has never run.
		/// </summary>
		internal Size m_cellSize = new Size(1, 1);
		/// <summary>
		/// Lower bound applied by the CellSize setter and by GetOptimalCellSize.
		/// </summary>
		private Size m_cellMinimumSize = DefaultMinCellSize;
		private SelectionMode m_selectionMode = Renvaren.UIElements.SelectionMode.Simple;
		/// <summary>
		/// Horizontal visible range from the last OnPaint; cleared when the data source or member
		/// changes.
		/// </summary>
		private ListViewInfo m_viewX = ListViewInfo.Empty;
		/// <summary>
		/// Vertical visible range from the last paint or row recalculation; TopVisibleRow,
		/// BottomVisibleRow and MeasureCellSize read it, and DynamicRowsList methods update it by
		/// reference.
		/// </summary>
		internal ListViewInfo m_viewY = ListViewInfo.Empty;
		/// <summary>
		/// Timeout EnsureVisible uses when it is passed a negative value.
		/// </summary>
		private int m_animationDelay = 300;

		// data
		private object m_dataSource = null;
		/// <summary>
		/// Null when unset; the setter turns an empty string into null.
		/// </summary>
		private string m_dataSourceMember = null;
		/// <summary>
		/// Currency manager for the resolved data source. OnDataSourceChanged hooks its
		/// PositionChanged and ListChanged events and unhooks the old one before replacing it.
		/// </summary>
		private CurrencyManager m_bindingManager;
		/// <summary>
		/// Wraps the data list and becomes the DataContext of each template, so
		/// BindingContext[m_dataCollection] on a template gives a manager that can be positioned
		/// per item.
		/// </summary>
		internal TemplateDataCollection m_dataCollection;
		// templates
		internal UIElement m_activeControl = null;
		/// <summary>
		/// SelectTemplate skips re-registering a template that is this same object.
		/// </summary>
		internal UIPanel m_activeTemplate = null;
		/// <summary>
		/// In vertical layout, the number of data items; in horizontal layout, the number of rows
		/// that fit the visible height.
		/// </summary>
		internal int m_rows = 0;
		/// <summary>
		/// Explicit header height; 0 makes HeaderSize derive the height from the header template.
		/// </summary>
		internal int m_headerSize = 0;
		/// <summary>
		/// Explicit footer height; 0 makes FooterSize derive the height from the footer template.
		/// </summary>
		internal int m_footerSize = 0;
		/// <summary>
		/// Makes SelectTemplateData refresh a template's bindings even when its position is already
		/// right. It is set by layout updates, new template registrations and repeated data source
		/// assignment, and cleared at the end of OnPaint.
		/// </summary>
		internal bool bRefreshDataFlag;
		/// <summary>
		/// Manager for the current DataContext, hooked for CurrentItemChanged so a member-based
		/// DataSource follows the current item.
		/// </summary>
		private BindingManagerBase m_dataContextBindingManager = null;
		/// <summary>
		/// True only while OnDataContextCurrentItemChanged runs, so OnDataSourceChanged keeps the
		/// scroll position.
		/// </summary>
		private bool m_bNotResetPosition = false;
		/// <summary>
		/// Optional selector asked first by SelectTemplate(object, int).
		/// </summary>
		private DataTemplateSelector m_dataTemplateSelector = null;

		//helpers
		internal ChangeAction m_selectionAction = ChangeAction.None;
		/// <summary>
		/// Horizontal draw info from the latest OnPaint; DrawHeaderFooter reuses its StartDrawPos
		/// so the header and footer line up with the scrolled columns.
		/// </summary>
		private ListViewDrawInfo m_currentDrawX;
		/// <summary>
		/// Unbounded measuring size; MeasureCellSize checks for this value to see which dimension
		/// the template did not fix.
		/// </summary>
		internal static int MAX_CONTENT_SIZE = int.MaxValue;
		internal static Size MaxContentSize = new Size(MAX_CONTENT_SIZE, MAX_CONTENT_SIZE);
		/// <summary>
		/// Height of the separator drawn at the bottom of each cell; DrawItems uses it only when
		/// m_rowLineBrush is not null.
		/// </summary>
		internal int m_itemLineThickness = 0;
		internal SolidBrush m_rowLineBrush = null;

		//other
		private bool bLockDocRecalc;
		/// <summary>
		/// Font height recorded each time GetOptimalCellSize remeasures the cells.
		/// </summary>
		internal int m_oldFontHeight = 0;

		// Methods
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBaseListView"/> class.
		/// </summary>
		public UIBaseListView() : base(null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBaseListView"/> class.
		/// </summary>
		internal UIBaseListView(UIStyle style, string name)
			: base(style, name)
		{
			// These defaults match the ones used by ShouldSerializeBounceMode, ResetBounceMode,
			// ShouldSerializeAllowedScrollDirection and ResetAllowedScrollDirection.
			this.BounceMode = BounceMode.HorizontalAndAlwaysVertical;
			m_allowedScrollDirection = ScrollDirection.BothSingle;

			// Cells are auto-sized and fitted to the view, and the cell width is aligned to the
			// view width by UpdateDocumentSize.
			m_scrollViewFlags =
				ScrollViewFlags.FitColumnsToView |
				ScrollViewFlags.FitRowsToView |
				ScrollViewFlags.AutoResizeCell |
				ScrollViewFlags.AlignCellWidth |

				ScrollViewFlags.DrawScrollers |
				ScrollViewFlags.EnableScroll;
		}

		/// <summary>
		/// Marks the element disposed before anything else. The data collection and row-line brush
		/// are disposed only on an explicit dispose, but all three references are dropped in both
		/// cases.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			m_isDisposed = true;
			if (disposing)
			{
				if (m_dataCollection != null)
					m_dataCollection.Dispose();
				if (m_rowLineBrush != null)
					this.m_rowLineBrush.Dispose();
			}
			this.m_dataCollection = null;
			this.m_rowLineBrush = null;
			m_templates = null;
			base.Dispose(disposing);
		}

		protected override bool ShouldSerializeAllowedScrollDirection()
		{
			return m_allowedScrollDirection != ScrollDirection.BothSingle;
		}

		public override void ResetAllowedScrollDirection()
		{
			AllowedScrollDirection = ScrollDirection.BothSingle;
		}

		internal override TemplateList Templates
		{
			get { return m_templates; }
		}

		/// <summary>
		/// List views clip their content, snap scrolling to cell boundaries and scroll vertically
		/// by default; the Orientation property reads this TouchScrollDirection.
		/// </summary>
		protected override void OnInitializeStyle(UIStyle style, string styleName)
		{
			base.OnInitializeStyle(style, styleName);
			ClipContentArea = true;
			SnapMode = ScrollSnapMode.SnapToGrid;
			TouchScrollDirection = ScrollDirection.Vertical;
		}

		/// <summary>
		/// Index codes: 0 or more is a data item, -1 the header and -2 the footer. Anything below
		/// -2 becomes -100, for which SelectDefaultTemplate returns null. Invalidation of m_control
		/// is switched off for the call and switched back on only if it was on before, so nested
		/// calls leave the outer state alone.
		/// </summary>
		protected internal UIControl SelectTemplate(int itemIndex)
		{
			object item = null;
			bool bSuspend = true;
			if (this.m_control != null)
			{
				bSuspend = this.m_control.HasFlags(ControlInternalFlags.NoInvalidation);
				this.m_control.SetFlags(ControlInternalFlags.NoInvalidation);
			}
			// template using data
			if (itemIndex >= 0 && itemIndex < DataObjectCount)
			{
				if (BindingManager != null)
					item = BindingManager.List[itemIndex];
			}
			else if (itemIndex < -2)
				itemIndex = -100;

			UIControl template = SelectTemplate(item, itemIndex);

			// A template used for the first time gets its own BindingContext and registers with
			// this list; bRefreshDataFlag then makes SelectTemplateData rebind it even if its
			// position already matches.
			if (template != null && (object)template != (object)m_activeTemplate && !template.IsTemplate)
			{
				template.BindingContext = new BindingContext();
				template.RegisterAsTemplate(this);
				bRefreshDataFlag = true;
			}
			// Only data indexes are bound; SelectTemplateData does nothing for header and footer
			// codes.
			SelectTemplateData(template, itemIndex);
			// During a layout update the row list is not told which template was chosen; at other
			// times it can react to the template picked for the row.
			if (m_dynamicRowsList != null && !HasFlags(ElementInternalFlags.IsUpdatingLayout))
				m_dynamicRowsList.OnTemplateSelected(itemIndex, template);
			if (!bSuspend)
			{
				m_control.ResetFlags(ControlInternalFlags.NoInvalidation);
			}
			return template;
		}

		/// <summary>
		/// Override point for template choice: the DataTemplateSelector is asked first, and a null
		/// answer falls back to SelectDefaultTemplate.
		/// </summary>
		protected virtual UIControl SelectTemplate(object item, int itemIndex)
		{
			UIControl o = null;
			if (DataTemplateSelector != null)
				o = DataTemplateSelector.SelectTemplate(this, item, itemIndex);
			if (o == null)
				o = SelectDefaultTemplate(item, itemIndex);
			return o;
		}


		/// <summary>
		/// Order for data rows: the selected row gets SelectedDataTemplate even if that slot is
		/// empty, odd rows get AlternateDataTemplate when slot 1 is filled, and all others get
		/// DataTemplate. For example, with an alternate template and selection at 4, index 3 gets
		/// the alternate, 4 the selected and 6 the plain template.
		/// </summary>
		internal UIControl SelectDefaultTemplate(object item, int itemIndex)
		{
			if (itemIndex >= 0)
			{
				if (itemIndex == this.SelectedIndex)
					return this.SelectedDataTemplate;
				if (this.m_templates[1] != null && (itemIndex % 2) == 1)
					return this.AlternateDataTemplate;
				return this.DataTemplate;
			}
			if (itemIndex == -1)
				return this.HeaderTemplate;
			if (itemIndex == -2)
				return this.FooterTemplate;
			return null;
		}

		/// <summary>
		/// Redraw stays suspended while the template's currency manager moves to itemIndex and the
		/// template's DataContext is set, then returns to its earlier state.
		/// </summary>
		protected virtual void SelectTemplateData(UIControl template, int itemIndex)
		{
			if (template != null && itemIndex >= 0 && m_dataCollection != null)
			{
				bool bLock = this.SuspendedRedraw;
				bool recalc = false;
				this.SuspendedRedraw = true;
				// suspend invalidation
				BindingManagerBase cm = template.BindingContext[m_dataCollection];
				if (cm != null && cm is CurrencyManager)
				{
					// Setting Position to the value it already has does not rebind, so when a
					// refresh is pending and the position matches, Refresh is called afterwards to
					// push current values into the template.
					if (bRefreshDataFlag && cm.Position == itemIndex)
					{
						recalc = true;
					}
					cm.Position = itemIndex;
				}
				template.DataContext = m_dataCollection;
				if (recalc)
				{
					((CurrencyManager)cm).Refresh();
				}
				this.SuspendedRedraw = bLock;
			}
		}
		/// <summary>
		/// Does nothing if the same object is assigned again. Otherwise it invalidates the auto
		/// size, detaches the old template and clears its Template flag, and drops cached row
		/// heights. The new template gets its own BindingContext so its position is independent of
		/// the others, then layout is redone.
		/// </summary>
		private void SetTemplate(int id, UIControl value)
		{
			if ((object)(m_templates[id]) != (object)value)
			{
				SetAutoSizeInvalid();
				if (m_templates[id] != null)
				{
					m_templates[id].SetContainer(null, null);
					m_templates[id].ResetFlags(ElementInternalFlags.Template);
				}
				if (m_dynamicRowsList != null)
				{
					m_dynamicRowsList.ResetAllRows();
				}
				m_templates[id] = value;
				if (value != null)
				{
					value.BindingContext = new BindingContext();
					value.RegisterAsTemplate(this);
				}
				UpdateLayout();
			}
		}

		/// <summary>
		/// Invalidates the specified row, making it repaint on next refresh.
		/// </summary>
		/// <param name="iIndex">Row index to repaint.</param>
		public virtual void Invalidate(int iIndex)
		{
			if (m_dynamicRowsList == null)
			{
				Rectangle cellBounds = GetCellBounds(iIndex);
				InvalidateContent(cellBounds);
			}
			else
				InvalidateContent();
		}

		/// <summary>
		/// Gets or sets whether selected items can be scrolled to view automatically.
		/// </summary>
		public bool AutoEnsureVisible
		{
			get { return m_autoEnsureVisible; }
			set { m_autoEnsureVisible = value; }
		}

		/// <summary>
		/// Scrolls to view cell with specified index.
		/// </summary>
		/// <param name="iIndex">Index of the cell to make visible.</param>
		/// <returns>True if scrolling occured.</returns>
		public virtual bool EnsureVisible(int iIndex, int animationTimeout)
		{
			// Works out the cell's row and column, then a target scroll position per axis. X
			// changes only when there is more than one column; Y uses CalculateVisibility for
			// fixed rows or the row list for dynamic rows. A positive timeout repaints and then
			// animates to the target, zero jumps to it, and a negative value means AnimationDelay.
			// Returns true only if the position changed.
			Size docSize = this.ContentSize;
			Size cellSize = this.FullCellArea;
			Point pos = this.ScrollPosition;
			if (animationTimeout < 0)
				animationTimeout = m_animationDelay;

			int row, col;
			if (this.TouchScrollDirection == ScrollDirection.Horizontal)
			{
				row = iIndex / m_rows;
				col = iIndex % m_rows;
			}
			else
			{
				row = iIndex / m_columns;
				col = iIndex % m_columns;
			}
			// x-axis
			if (m_columns > 1)
				pos.X = CalculateVisibility(pos.X, pos.X - ViewOrigin.X, col, m_columns, cellSize.Width, docSize.Width);
			// y-axis
			if (m_dynamicRowsList == null)
				pos.Y = CalculateVisibility(pos.Y, pos.Y - ViewOrigin.Y, row, m_rows, cellSize.Height, docSize.Height);
			else
			{
				// Row heights cached for a different item count are dropped before the row's
				// visibility is checked.
				if (this.DataObjectCount != m_dynamicRowsList.Count)
					m_dynamicRowsList.ResetAllRows();
				// A hidden dynamic row is scrolled so that its top edge is at the top of the view.
				if (!m_dynamicRowsList.IsVisible(iIndex, pos.Y, docSize.Height))
					pos.Y = m_dynamicRowsList.GetRowInfo(iIndex).Position;
			}
			if (pos != this.ScrollPosition)
			{
				if (animationTimeout > 0)
				{
					Refresh();
					SetScrollPosition(pos, animationTimeout);
				}
				else
				{
					ScrollPosition = pos;
					Invalidate();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// y is the view's offset into the document; startIndex and endIndex are the first and last
		/// cells at least partly visible. A cell above the view is scrolled to the top. A cell
		/// below the view is scrolled so it is near the bottom: with cellSize 20, contentSize 100
		/// and y 0, cells 0..4 are visible, and index 7 returns (7-3)*20 = 80, showing cells 4..8.
		/// An index outside 0..count-1 leaves pos unchanged.
		/// </summary>
		private int CalculateVisibility(int pos, int y, int index, int count, int cellSize, int contentSize)
		{
			if (index >= 0 && index < count)
			{
				int startIndex = y / cellSize;
				int endIndex = (y + contentSize - 1) / cellSize;
				if (index < startIndex)
					return (index * cellSize);
				if (index > endIndex || ((index + 1) * cellSize) - y - 1 > contentSize)
				{
					int offset = endIndex - startIndex;
					index = index - (offset - 1);
					if (index < 0)
						index = 0;
					return (index * cellSize);
				}
			}
			return pos;
		}

		/// <summary>
		/// Clears the cached height of one row, measured at the current cell width, so it is
		/// remeasured on next use.
		/// </summary>
		internal void ResetDynamicRow(int iIndex)
		{
			if (m_dynamicRowsList != null)
				m_dynamicRowsList.Reset(m_cellSize.Width, iIndex);
		}

		/// <summary>
		/// Returns whether the row's height depends on its content and stores a height in the ref
		/// parameter. A template that is not vertically stretched gives its fixed layout height and
		/// false. A stretched UIPanel is measured at the cell width (or its own width) with
		/// unbounded height, falls back to the cell height when that gives 0 or less, and returns
		/// true. Other templates report a font height and return true only for a word-wrapping
		/// UILabel.
		/// </summary>
		internal bool IsDynamicRowTest(int iIndex, ref int height)
		{
			UIControl template = SelectTemplate(iIndex);
			if (template.VerticalAlignment != VAlignment.Stretch)
			{
				height = template.Layout.Height;
				return false;
			}
			if (template is UIPanel)
			{
				Size available = new Size(
					template.HorizontalAlignment == HAlignment.Stretch ? this.m_cellSize.Width : template.Size.Width,
					MAX_CONTENT_SIZE);
				height = template.MeasureBoundingSize(available).Height;
				if (height <= 0)
					height = m_cellSize.Height;
				return true;
			}
			UIText text = template.FocusedText;
			if (text != null && text.Font != null)
				height = text.FontHeight(ElementContainer);
			else
				height = template.FontHeight;
			return (template is UILabel && ((UILabel)template).WordWrap);
		}

		/// <summary>
		/// Decides whether OnLayoutUpdated creates a DynamicRowsList. Only vertical scrolling is
		/// tested. Item 0 is measured as unselected and, if that is not content-sized, again as if
		/// selected; different heights count as dynamic. For example, a 30-pixel normal template
		/// and a 60-pixel selected template need dynamic rows. m_selectedIndex is restored before
		/// returning.
		/// </summary>
		internal virtual bool SupportDynamicRows()
		{
			if (m_bHasCustomRowHeights)
				return true;
			if ((this.TouchScrollDirection & ScrollDirection.Vertical) == ScrollDirection.Vertical)
			{
				int oldSelIndex = m_selectedIndex;
				int ht = 0;
				bool ret = false;
				m_selectedIndex = -1;
				ret = IsDynamicRowTest(0, ref ht);
				if (!ret)
				{
					int ht2 = ht;
					m_selectedIndex = 0;
					ret = IsDynamicRowTest(0, ref ht2);
					m_selectedIndex = oldSelIndex;
					if (ht != ht2)
						ret = true;
				}
				m_selectedIndex = oldSelIndex;
				return ret;
			}
			return false;
		}
		protected virtual bool ShouldSerializeDataSourceMember()
		{
			return !String.IsNullOrEmpty(m_dataSourceMember);
		}
		/// <summary>
		/// Resets the <see cref="P:Renvaren.UIElements.UIBaseListView.DataSourceMember"/> property to its default value.
		/// </summary>
		public void ResetDataSourceMember()
		{
			this.DataSourceMember = null;
		}
		/// <summary>
		/// Bindings of this element see the resolved DataSource, which may come from DataContext
		/// through DataSourceMember.
		/// </summary>
		protected override object GetDataContext()
		{
			return this.DataSource;
		}
		/// <summary>
		/// Gets or sets the name of the data member in the container of the <see cref="P:Renvaren.UIElements.UIBaseListView.DataSource"/> property
		/// whose values provides data for the element.
		/// </summary>
		/// <returns>The name of the property to bind to in the container of the <see cref="P:Renvaren.UIElements.UIBaseListView.DataSource"/> property. The default is an empty string ("").
		/// </returns>
		/// <PermissionSet>
		/// 	<IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true"/>
		/// 	<IPermission class="System.Security.Permissions.UIPermission, mscorlib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true"/>
		/// 	<IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, Execution"/>
		/// </PermissionSet>
		[Category("Data"), Description("Indicates the source of data for the DataSource property."), RefreshProperties(RefreshProperties.Repaint), TypeConverter(typeof(DataSourceMemberConverter)), XmlAttribute]
		public string DataSourceMember
		{
			// Changing the member clears both visible ranges and triggers a rebind;
			// NotifyDataSourceChanged(false) skips the rebind while an explicit DataSource is set,
			// because that source wins in the getter.
			get { return m_dataSourceMember; }
			set
			{
				if (m_dataSourceMember != value)
				{
					if (string.IsNullOrEmpty(value))
						value = null;
					m_viewX = ListViewInfo.Empty;
					m_viewY = ListViewInfo.Empty;
					m_dataSourceMember = value;
					NotifyDataSourceChanged(false);
				}
			}
		}

		protected virtual bool ShouldSerializeDataSource()
		{
			return m_dataSource != null;
		}

		/// <summary>
		/// Resets the <see cref="P:Renvaren.UIElements.UIBaseListView.DataSource"/> property to its default value.
		/// </summary>
		public virtual void ResetDataSource()
		{
			this.DataSource = null;
		}
		/// <summary>
		/// Gets or sets the data source that the element is displaying data for. 
		/// </summary>
		/// <returns>An object that represents the data source. The default is null.
		/// </returns>
		/// <exception cref="T:System.ArgumentException">An attempt is made to set the value of the <see cref="P:Renvaren.UIElements.UIBaseListView.DataSource"/> property to a value that is not null or an <see cref="T:System.Collections.IList"/> or <see cref="T:System.Collections.IListSource"/> type.</exception>
		/// <PermissionSet>
		/// 	<IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true"/>
		/// 	<IPermission class="System.Security.Permissions.UIPermission, mscorlib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true"/>
		/// 	<IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, Execution"/>
		/// </PermissionSet>
		[XmlAttribute, Category("Data"), Description("Indicates the source of data for the element."), RefreshProperties(RefreshProperties.Repaint), Editor("System.Windows.Forms.Design.DataSourceListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public virtual object DataSource
		{
			// An explicit source wins. Otherwise the member name is resolved: the
			// DataContextSource token returns DataContext itself, and any other name is read as a
			// property of the current item of DataContext's binding manager. Null when there is no
			// member, binding context or DataContext.
			get
			{
				if (m_dataSource != null)
					return m_dataSource;
				if (!string.IsNullOrEmpty(m_dataSourceMember))
				{
					if (m_dataSourceMember.Equals(UIElement.DataContextSource))
						return DataContext;
					BindingContext bc = this.BindingContext;
					if (bc != null)
					{
						object dataContext = this.DataContext;
						if (dataContext != null)
						{
							BindingManagerBase bm = bc[dataContext];
							if (bm != null)
								return BindingHelper.GetPropertyValue(bm, m_dataSourceMember, bm.Current);
						}
					}
				}
				return null;
			}
			set
			{
				SetDataSource(value, false);
			}
		}

		/// <summary>
		/// A different value always rebinds and clears the visible ranges. The same value rebinds
		/// only when forced (a binding context change); otherwise it only marks templates for a
		/// data refresh on the next paint.
		/// </summary>
		private void SetDataSource(object value, bool force)
		{
			if (m_dataSource != value)
			{
				m_viewX = ListViewInfo.Empty;
				m_viewY = ListViewInfo.Empty;

				force = true;
			}
			if (force)
			{
				m_dataSource = value;
				NotifyDataSourceChanged(true);
			}
			else
			{
				this.bRefreshDataFlag = true;
			}
		}

		/// <summary>
		/// Unforced calls do anything only when no explicit source is set, since a member or
		/// DataContext change cannot affect the result otherwise. Without a BindingContext no
		/// manager can be obtained, so only the auto cell size is reset; OnBindingContextChanged
		/// rebinds later.
		/// </summary>
		private void NotifyDataSourceChanged(bool force)
		{
			if (force || m_dataSource == null)
			{
				this.SetAutoSizeInvalid();
				SetFlags(ElementInternalFlags.LayoutUpdated);
				if (BindingContext != null)
				{
					OnDataSourceChanged(EventArgs.Empty);
					if (DoInvalidate)
						Invalidate();
				}
				else
					ResetAutoCellSize(true);
			}
		}
		/// <summary>
		/// Represents the method that handles the event that is called when
		/// the data source is changed.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDataSourceChanged(EventArgs e)
		{
			// Tears down in order (template data contexts, row heights, event hooks, data
			// collection) before building the new binding. A non-null source that BindingContext
			// does not turn into a CurrencyManager throws ArgumentException.
			m_templates.SetDataContext(null);
			m_dynamicRowsList = null;
			// The getter may resolve through DataContext, so it is read once and the same object
			// is used for the checks below.
			object dataSourceCopy = this.DataSource;
			if (m_bindingManager != null)
				HookBindingManager(m_bindingManager, false);
			m_bindingManager = null;
			if (m_dataCollection != null)
				m_dataCollection.Dispose();
			m_dataCollection = null;
			if (dataSourceCopy != null)
			{
				if (dataSourceCopy is IList || dataSourceCopy is IListSource || dataSourceCopy is IEnumerable)
				{
					m_bindingManager = BindingContext[dataSourceCopy] as CurrencyManager;
					if (m_bindingManager != null)
						HookBindingManager(m_bindingManager, true);
				}
				if (m_bindingManager == null)
					throw new ArgumentException("Not an IList, IListSource or IEnumerable");
				// An IListSource is unwrapped with GetList. A source that is only IEnumerable gets
				// a manager but no TemplateDataCollection, so templates receive no data context.
				IList ilist =
					 dataSourceCopy is IListSource ? ((IListSource)dataSourceCopy).GetList() :
					 dataSourceCopy as IList;

				if (ilist != null)
					m_dataCollection = new TemplateDataCollection(ilist);
			}

			// The container's layout counter is raised while the cell size and scroll position are
			// reset, so at most one UpdateLayout runs, and only when the counter falls back to
			// zero.
			UIElementControl container = this.IsLayoutSuspended ? null : ElementContainer;
			if (container != null)
				container.m_bSuspendLayout++;
			if (this.HasFlags(ScrollViewFlags.AutoResizeCell))
				ResetAutoCellSize(false);
			else
				SetFlags(ElementInternalFlags.LayoutUpdated);
			// Scroll position and selection are reset for a new source, but not when only the
			// DataContext's current item moved.
			if (!this.m_bNotResetPosition)
				ResetScrollPosition();
			if (container != null)
			{
				container.m_bSuspendLayout--;
				if (container.m_bSuspendLayout == 0)
					UpdateLayout();
			}
			if (DataSourceChanged != null)
				DataSourceChanged(this, e);
		}

		/// <summary>
		/// Occurs when the data source is bound.
		/// </summary>
		public event EventHandler DataSourceChanged;

		/// <summary>
		/// Unsubscribing with a new delegate instance works because delegates with the same target
		/// and method compare equal.
		/// </summary>
		private void HookBindingManager(CurrencyManager cm, bool bHook)
		{
			if (bHook)
			{
				cm.PositionChanged += new EventHandler(OnBindingManagerPositionChanged);
				cm.ListChanged += new ListChangedEventHandler(OnBindingManagerListChanged);
			}
			else
			{
				cm.PositionChanged -= new EventHandler(OnBindingManagerPositionChanged);
				cm.ListChanged -= new ListChangedEventHandler(OnBindingManagerListChanged);
			}
		}

		/// <summary>
		/// List changes can arrive from another thread; Invoke moves handling to the element's
		/// thread before any layout or painting.
		/// </summary>
		private void OnBindingManagerListChanged(object sender, ListChangedEventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<object, ListChangedEventArgs>(OnBindingManagerListChanged), sender, e);
				return;
			}
			OnListChanged(e);
		}

		/// <summary>
		/// The row list sees every change first. Add, delete, move and reset remeasure the cells
		/// and redo the layout; ItemChanged only clears that row's height and repaints it; other
		/// change types are ignored here.
		/// </summary>
		internal virtual void OnListChanged(ListChangedEventArgs e)
		{
			if (m_dynamicRowsList != null)
				m_dynamicRowsList.OnDataChanged(e);
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
				case ListChangedType.ItemMoved:
					ResetAutoCellSize(true);
					break;
				case ListChangedType.Reset:
					ResetAutoCellSize(true);
					break;
				case ListChangedType.ItemChanged:
					ResetDynamicRow(e.NewIndex);
					Invalidate(e.NewIndex);
					break;
			}
		}

		/// <summary>
		/// Follows position changes made elsewhere only while something is selected and the
		/// positions differ; with no selection (-1) a manager move does not select. It passes a
		/// timeout of 0, so any scrolling jumps.
		/// </summary>
		private void OnBindingManagerPositionChanged(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<object, EventArgs>(OnBindingManagerPositionChanged),  sender,  e);
				return;
			}
			if (m_selectedIndex >= 0 && BindingManager != null && m_selectedIndex != BindingManager.Position)
				Select(BindingManager.Position, m_autoEnsureVisible, 0);
		}

		protected CurrencyManager BindingManager
		{
			get
			{
				return m_bindingManager;
			}
		}

		/// <summary>
		/// 0 while no binding manager exists, so painting, measuring and selection treat an unbound
		/// list as empty.
		/// </summary>
		internal virtual int DataObjectCount
		{
			get
			{
				if (m_bindingManager == null)
					return 0;
				return m_bindingManager.Count;
			}
		}

		private void HookDataContextBindingManager(BindingManagerBase bmb, bool bHook)
		{
			if (bmb == null)
				return;
			if (bHook)
			{
				bmb.CurrentItemChanged += OnDataContextCurrentItemChanged;
			}
			else
			{
				bmb.CurrentItemChanged -= OnDataContextCurrentItemChanged;
			}
		}

		/// <summary>
		/// The member-based DataSource depends on the current item, so the list is rebound, with
		/// the scroll position kept.
		/// </summary>
		private void OnDataContextCurrentItemChanged(object sender, EventArgs e)
		{
			m_bNotResetPosition = true;
			NotifyDataSourceChanged(false);
			m_bNotResetPosition = false;
		}

		/// <summary>
		/// Raises the <see cref="P:Renvaren.UIElements.UIElement.DataContext"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected internal override void OnDataContextChanged(EventArgs e)
		{
			// Moves the CurrentItemChanged hook to the new context's manager before base
			// processing, then rebinds if no explicit DataSource is set.
			HookDataContextBindingManager(m_dataContextBindingManager, false);
			m_dataContextBindingManager = null;
			object dataContext = this.DataContext;
			if (dataContext != null)
			{
				m_dataContextBindingManager = this.BindingContext[dataContext];
				if (m_dataContextBindingManager != null)
					HookDataContextBindingManager(m_dataContextBindingManager, true);
			}
			base.OnDataContextChanged(e);
			NotifyDataSourceChanged(false);
		}

		/// <summary>
		/// Raises the <see cref="P:Renvaren.UIElements.UIElement.BindingContext"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected internal override void OnBindingContextChanged(EventArgs e)
		{
			// BindingContext hands out managers per context, so an explicit source is rebound with
			// force to get a manager from the new context.
			if (m_dataSource != null)
				SetDataSource(m_dataSource, true);
			base.OnBindingContextChanged(e);
		}

#region templates
		/// <summary>
		/// Gets or sets data template selector.
		/// </summary>
		[Category("Templates"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DataTemplateSelector DataTemplateSelector
		{
			get
			{
				return m_dataTemplateSelector;
			}
			set
			{
				// A new selector can change row templates and heights, so cached row heights are
				// dropped and the list is repainted.
				if ((object)m_dataTemplateSelector != (object)value)
				{
					m_dataTemplateSelector = value;
					if (this.m_dynamicRowsList != null)
					{
						this.m_dynamicRowsList.ResetAllRows();
					}
					Invalidate();
				}
			}
		}

		protected virtual bool ShouldSerializeDataTemplateSelector()
		{
			return DataTemplateSelector != null;
		}
		public virtual void ResetDataTemplateSelector()
		{
			DataTemplateSelector = null;
		}
		/// <summary>
		/// Gets or sets data template to use for cells, or default template if SelectTemplate is overridden.
		/// </summary>
		[Category("Templates"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual UIControl DataTemplate
		{
			// Slot 0; SetTemplate redoes layout and drops row heights when it changes.
			get { return m_templates[0]; }
			set { SetTemplate(0, value); }
		}

		/// <summary>
		/// Gets or sets data template to use for odd rows for default SelectTemplate implementation.
		/// </summary>
		[Category("Templates"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual UIControl AlternateDataTemplate
		{
			get { return m_templates[1]; }
			set { SetTemplate(1, value); }
		}

		/// <summary>
		/// Gets or sets data template to use for selected rows for default SelectTemplate implementation.
		/// </summary>
		[Category("Templates"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual UIControl SelectedDataTemplate
		{
			get { return m_templates[2]; }
			set { SetTemplate(2, value); }
		}

		/// <summary>
		/// Gets or sets header template.
		/// </summary>
		[Category("Templates"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual UIControl HeaderTemplate
		{
			get { return m_templates[3]; }
			set { SetTemplate(3, value); }
		}

		/// <summary>
		/// Gets or sets footer template.
		/// </summary>
		[Category("Templates"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual UIControl FooterTemplate
		{
			get { return m_templates[4]; }
			set { SetTemplate(4, value); }
		}

		/// <summary>
		/// Gets or sets extra padding around template - passed to rendered templates as Minimum/Maximum of layout manager.
		/// </summary>
		[Category("Layout"), XmlAttribute]
		public Thickness CellPadding
		{
			// Top and bottom are clamped to 0, left and right are not. A change repaints only; the
			// document is recalculated on the next layout update.
			get { return m_cellPadding; }
			set
			{
				if (value.Top < 0)
					value.Top = 0;
				if (value.Bottom < 0)
					value.Bottom = 0;
				if (m_cellPadding != value)
				{
					m_cellPadding = value;
					Invalidate();
				}
			}
		}
		private bool ShouldSerializeCellPadding()
		{
			return !m_cellPadding.IsEmpty;
		}
		protected internal override Size DefaultSize
		{
			get { return new Size(80, 100); }
		}
		/// <summary>
		/// Cell size plus the padding totals, the step between neighbouring cells. For example, a
		/// 100x20 cell with Horizontal 8 and Vertical 6 gives 108x26.
		/// </summary>
		internal Size FullCellArea
		{
			get { return new Size(m_cellSize.Width + m_cellPadding.Horizontal, m_cellSize.Height + m_cellPadding.Vertical); }
		}

		/// <summary>
		/// Gets or sets list view header visible mode.
		/// </summary>
		[Category("Behavior"), DefaultValue(false), Description("Get or set list view header visible mode."), XmlAttribute]
		public bool HeaderVisible
		{
			get { return (m_listFlags & ListViewFlags.HeaderVisible) != 0; }
			set
			{
				if (HeaderVisible != value)
				{
					if (value)
						m_listFlags |= ListViewFlags.HeaderVisible;
					else
						m_listFlags &= ~ListViewFlags.HeaderVisible;
					// The header/footer painter stays installed while either visibility bit is
					// set; DrawElement may move it to the scroll helper.
					PostPaint = (m_listFlags & ListViewFlags.HeaderFooter) != 0 ? DrawHeaderFooter : null;
					UpdateLayout();
				}
			}
		}

		/// <summary>
		/// Gets or sets the height of the header area. Header state must by Visible and template must use fixed height.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int HeaderSize
		{
			get
			{
				// With no explicit size, a visible header uses its template's height if that
				// template is not vertically stretched, otherwise the cell height.
				if (m_headerSize == 0 && (m_listFlags & ListViewFlags.HeaderVisible) != 0)
				{
					UIControl tmp = this.HeaderTemplate;
					if (tmp.Layout.VerticalAlignment != VAlignment.Stretch)
						return tmp.Height;
					return m_cellSize.Height;
				}
				return m_headerSize;
			}
			set
			{
				if (m_headerSize != value)
				{
					m_headerSize = value;
					UpdateLayout();
				}
			}
		}
		private bool ShouldSerializeHeaderSize()
		{
			return m_headerSize != 0;
		}

		/// <summary>
		/// Gets or sets the height of the footer area. Footer state must by Visible and template must use fixed height.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int FooterSize
		{
			get
			{
				// Same rule as HeaderSize, applied to the footer template.
				if (m_footerSize == 0 && (m_listFlags & ListViewFlags.FooterVisible) != 0)
				{
					UIControl tmp = this.FooterTemplate;
					if (tmp.Layout.VerticalAlignment != VAlignment.Stretch)
						return tmp.Height;
					return m_cellSize.Height;
				}
				return m_footerSize;
			}
			set
			{
				if (m_footerSize != value)
				{
					m_footerSize = value;
					UpdateLayout();
				}
			}
		}
		private bool ShouldSerializeFooterSize()
		{
			return m_footerSize != 0;
		}

		/// <summary>
		/// Gets or sets list view footer visible mode.
		/// </summary>
		[Category("Behavior"), DefaultValue(false), Description("Get or set list view footer visible mode."), XmlAttribute]
		public bool FooterVisible
		{
			get { return (m_listFlags & ListViewFlags.FooterVisible) != 0; }
			set
			{
				if (FooterVisible != value)
				{
					if (value)
						m_listFlags |= ListViewFlags.FooterVisible;
					else
						m_listFlags &= ~ListViewFlags.FooterVisible;
					PostPaint = (m_listFlags & ListViewFlags.HeaderFooter) != 0 ? DrawHeaderFooter : null;
					UpdateLayout();
				}
			}
		}

		/// <summary>
		/// Gets or sets list view selection mode.
		/// </summary>
		[Category("Behavior"), DefaultValue(Renvaren.UIElements.SelectionMode.Simple), Description("Get or set list view selection mode."), XmlAttribute]
		public SelectionMode SelectionMode
		{
			get
			{
				return m_selectionMode;
			}
			set
			{
				if (m_selectionMode != value)
				{
					m_selectionMode = value;
					// Switching to None clears the selection directly, without
					// SelectedIndexChanging or SelectedIndexChanged.
					if (m_selectionMode == SelectionMode.None)
					{
						if (m_selectedIndex >= 0)
						{
							m_selectedIndex = -1;
							Invalidate();
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets list view orientation.
		/// </summary>
		[Category("Behavior"), DefaultValue(Orientation.Vertical), Description("Get or set list view orientation."), XmlAttribute]
		public Orientation Orientation
		{
			// Only an exactly Horizontal scroll direction counts as horizontal; Vertical and
			// BothSingle both read as Vertical.
			get
			{
				if (TouchScrollDirection != ScrollDirection.Horizontal)
					return Orientation.Vertical;
				return Orientation.Horizontal;
			}
			set
			{
				if (Orientation != value)
				{
					TouchScrollDirection = (value == Orientation.Vertical) ?
						ScrollDirection.Vertical :
						ScrollDirection.Horizontal;
					SetFlags(ElementInternalFlags.LayoutUpdated);
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets rendered templates size.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size CellSize
		{
			get { return m_cellSize; }
			// The value is first raised to CellMinimumSize, so the positive check fails only when
			// the minimum itself is not positive. A real change turns AutoResizeCell off so the
			// explicit size is kept.
			set
			{
				if (value.Width < m_cellMinimumSize.Width)
					value.Width = m_cellMinimumSize.Width;
				if (value.Height < m_cellMinimumSize.Height)
					value.Height = m_cellMinimumSize.Height;
				if (m_cellSize != value)
				{
					if (value.Width <= 0 || value.Height <= 0)
						throw new ArgumentException("Value must be a positive number.");
					m_cellSize = value;
					SetFlags(ElementInternalFlags.LayoutUpdated);
					ResetFlags(ScrollViewFlags.AutoResizeCell);
				}
			}
		}

		/// <summary>
		/// Gets or sets minimum size of any cell.
		/// </summary>
		[Category("Layout"), XmlAttribute]
		public Size CellMinimumSize
		{
			get { return m_cellMinimumSize; }
			set
			{
				// The cell size is raised to the new minimum where the last auto-measured size is
				// below it. Then, if the size changed while auto-sizing with a layout pending, the
				// parent's RearrangePanel flag is cleared and the list repaints.
				if (m_cellMinimumSize != value)
				{
					Size oldCellSize = m_cellSize;
					m_cellMinimumSize = value;
					if (m_AutoCellSize.Width < m_cellMinimumSize.Width)
					{
						m_cellSize.Width = m_cellMinimumSize.Width;
						SetFlags(ElementInternalFlags.LayoutUpdated);
					}
					if (m_AutoCellSize.Height < m_cellMinimumSize.Height)
					{
						m_cellSize.Height = m_cellMinimumSize.Height;
						SetFlags(ElementInternalFlags.LayoutUpdated);
					}
					if (oldCellSize != m_cellSize)
					{
						if (Parent != null && HasFlags(ScrollViewFlags.AutoResizeCell) && HasFlags(ElementInternalFlags.LayoutUpdated))
							Parent.ResetFlags(ElementInternalFlags.RearrangePanel);
						Invalidate();
					}
				}
			}
		}
		protected virtual bool ShouldSerializeCellMinimumSize()
		{
			return m_cellMinimumSize != Constants.DPIScaleSize(DefaultMinCellSize);
		}
		/// <summary>
		/// Gets the index of the topmost visible row.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int TopVisibleRow
		{
			get
			{
				// Taken from the range computed in the last paint or row recalculation, so it can
				// lag behind scrolling that has not been painted yet.
				return m_viewY.StartIndex;
			}
		}
		/// <summary>
		/// Gets the index of the bottommost visible row.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int BottomVisibleRow
		{
			get
			{
				return m_viewY.EndIndex;
			}
		}

		/// <summary>
		/// Gets or sets delay for scrolling animation. Used when missing parameter animationTimeout.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int AnimationDelay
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

		/// <summary>
		/// Gets the bounds of the cell, or Rectangle.Empty if it is not visible.
		/// </summary>
		/// <param name="iIndex">Index of the requested cell.</param>
		/// <returns>Bounds of the requested cell.</returns>
		public virtual Rectangle GetCellBounds(int iIndex)
		{
			// Empty for indexes outside the data or an empty document. Fixed cells are placed in
			// document coordinates. For example, vertical, 3 columns, 108x26 cell area and
			// Left/Top padding 4/3: index 7 is row 2, column 1, at (112, 55) with size m_cellSize.
			if (iIndex >= 0 && iIndex < DataObjectCount)
			{
				if (!DocumentSize.IsEmpty)
				{
					if (m_dynamicRowsList != null)
						return m_dynamicRowsList.GetCellBounds(iIndex, ref m_viewY);
					else
					{
						Size AreaSize = this.FullCellArea;
						int row, col;
						if (this.TouchScrollDirection == ScrollDirection.Horizontal)
						{
							col = iIndex / m_rows;
							row = iIndex % m_rows;
						}
						else
						{
							row = iIndex / m_columns;
							col = iIndex % m_columns;
						}
						return new Rectangle(m_cellPadding.Left + col * AreaSize.Width, m_cellPadding.Top + row * AreaSize.Height, m_cellSize.Width, m_cellSize.Height);
					}
				}
			}
			return Rectangle.Empty;
		}

		/// <summary>
		/// Gets whether given cell is visible, and passes it in cell parameter.
		/// </summary>
		/// <param name="iIndex">Cell index.</param>
		/// <param name="cell">Cell bounds rectangle.</param>
		/// <returns>True if the cell is visible.</returns>
		public bool IsVisible(int iIndex, ref Rectangle cell)
		{
			// The cell is computed in document coordinates and tested against the element's
			// Bounds.
			if (iIndex >= 0 && iIndex < DataObjectCount)
			{
				cell = this.GetCellBounds(iIndex);
				return cell.IntersectsWith(this.Bounds);
			}
			return false;
		}

		/// <summary>
		/// Clamps to 0..DataObjectCount (one past the last item is allowed) and returns the
		/// unpadded top-left of that cell. For example, 2 columns and 108x26 cells: index 5 gives
		/// (108, 52).
		/// </summary>
		internal Point IndexToScrollPos(int iIndex)
		{
			if (iIndex < 0)
				iIndex = 0;
			if (iIndex > DataObjectCount)
				iIndex = DataObjectCount;
			int row, col;
			if (this.TouchScrollDirection == ScrollDirection.Horizontal)
			{
				row = iIndex / m_rows;
				col = iIndex % m_rows;
			}
			else
			{
				row = iIndex / m_columns;
				col = iIndex % m_columns;
			}
			Size cellArea = this.FullCellArea;
			return new Point(col * cellArea.Width, row * cellArea.Height);
		}

		/// <summary>
		/// Gets or sets whether cell size is determined automatically for unset horizontal/vertical size.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool EnableAutoResizeCell
		{
			// Flipping the flag remeasures only when SetFlags or ResetFlags returns true.
			get { return HasFlags(ScrollViewFlags.AutoResizeCell); }
			set
			{
				if (value)
				{
					if (SetFlags(ScrollViewFlags.AutoResizeCell))
						ResetAutoCellSize(true);
				}
				else
				{
					if (ResetFlags(ScrollViewFlags.AutoResizeCell))
						ResetAutoCellSize(true);
				}
			}
		}

		/// <summary>
		/// Invalidate auto-resize cell size, to force recalculation on next measure/draw.
		/// </summary>
		/// <param name="bRecalculateDocument">True if document is recalculated immediately after invalidation.</param>
		public void ResetAutoCellSize(bool bRecalculateDocument)
		{
			// Does nothing unless auto-resize is on. A zero Height marks the measured size stale,
			// and layout is redone now or only flagged for the next draw.
			if (this.HasFlags(ScrollViewFlags.AutoResizeCell))
			{
				m_AutoCellSize.Height = 0;
				if (bRecalculateDocument)
					UpdateLayout();
				else
					SetFlags(ElementInternalFlags.LayoutUpdated);
			}
		}

		/// <summary>
		/// Reset scroll position, first selection.
		/// </summary>
		public override void ResetScrollPosition()
		{
			// Selection is cleared through the setter, so selection events fire, before the base
			// scroll reset.
			if (this.SelectedIndex != -1)
				this.SelectedIndex = -1;
			base.ResetScrollPosition();
		}
		#endregion

		/// <summary>
		/// Gets or sets index of selected cell.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), Bindable(true)]
		public int SelectedIndex
		{
			get { return m_selectedIndex; }
			// Selects without scrolling the item into view; the negative timeout means the default
			// delay if scrolling happens.
			set { Select(value, false, -1); }
		}

		/// <summary>
		/// Gets or sets selected data bound item.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(true)]
		public object SelectedItem
		{
			// Null when nothing is selected, the list is unbound or the index is no longer inside
			// the list.
			get
			{
				int index = this.SelectedIndex;
				if (index < 0)
					return null;
				if (this.BindingManager == null || index >= this.BindingManager.Count)
					return null;
				return this.BindingManager.List[index];
			}
			set
			{
				// Searches linearly with Equals and selects the first match. A value already
				// selected or not found leaves the selection alone, while null or an unbound list
				// clears it.
				if (BindingManager != null && value != null)
				{
					object oldItem = SelectedItem;
					if (oldItem == null || !value.Equals(oldItem))
					{
						for (int i = 0; i < DataObjectCount; i++)
						{
							object o = BindingManager.List[i];
							if (o != null && value.Equals(o))
							{
								this.SelectedIndex = i;
								return;
							}
						}
					}
				}
				else
				{
					this.SelectedIndex = -1;
				}
			}
		}


		/// <summary>
		/// Select new row.
		/// </summary>
		/// <param name="iIndex">Index of row to be selected.</param>
		/// <param name="ensureVisible">Ensure visibility of selected row.</param>
		public void Select(int iIndex, bool ensureVisible)
		{
			Select(iIndex, ensureVisible, -1);
		}
		/// <summary>
		/// Clamps the request: an empty list gives -1, and an index past the end gives the last
		/// item (15 with 10 items becomes 9). A SelectedIndexChanging handler can cancel. Only a
		/// non-negative selection is written to the binding manager's Position, so clearing keeps
		/// the manager where it was. Returns true only when the index was stored.
		/// </summary>
		internal bool ChangeSelection(int iIndex)
		{
			int oldIndex = this.SelectedIndex;
			if (DataObjectCount == 0)
				iIndex = -1;
			else if (DataObjectCount <= iIndex)
				iIndex = DataObjectCount - 1;
			if (iIndex != oldIndex)
			{
				SelectedIndexChangingEventArgs changingArgs = new SelectedIndexChangingEventArgs(iIndex, oldIndex, m_selectionAction);
				OnSelectedIndexChanging(changingArgs);
				if (changingArgs.Cancel)
					return false;
				m_selectedIndex = iIndex;
				if (m_selectedIndex >= 0 && BindingManager != null)
					this.BindingManager.Position = m_selectedIndex;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Select new row.
		/// </summary>
		/// <param name="iIndex">Index of row to be selected.</param>
		/// <param name="ensureVisible">Ensure visibility of selected row.</param>
		/// <param name="animationDelay">Time to take to ensure visibility of the row.</param>
		/// <returns>True if selection changed succesfully.</returns>
		public virtual bool Select(int iIndex, bool ensureVisible, int animationDelay)
		{
			// Repainting runs only for a shown, non-template list whose layout is not suspended;
			// the selection events fire either way. Both the old and new rows have their cached
			// heights cleared, since selected and normal templates can differ in height.
			int oldIndex = this.SelectedIndex;
			if (ChangeSelection(iIndex))
			{
				UIElementControl cont = this.ElementContainer;
				if (!IsLayoutSuspended && cont != null && cont.Visible && !this.IsTemplate && this.CanInvalidate)
				{
					bool paintNeeded = false;
					if (oldIndex >= 0)
					{
						// m_selectedIndex briefly holds the old index while that cell is
						// invalidated, then returns to the new one.
						int selIndex = this.m_selectedIndex;
						this.m_selectedIndex = oldIndex;
						this.Invalidate(this.m_selectedIndex);
						this.m_selectedIndex = selIndex;
						ResetDynamicRow(oldIndex);
						paintNeeded = true;
					}
					if (this.m_selectedIndex >= 0)
					{
						paintNeeded = true;
						ResetDynamicRow(this.m_selectedIndex);
						// When EnsureVisible scrolls, the scroll repaints everything, so no cell
						// invalidation or forced Update is needed.
						if (!ensureVisible || !EnsureVisible(this.m_selectedIndex, animationDelay))
							Invalidate(this.m_selectedIndex);
						else
							paintNeeded = false;
					}
					// Recomputes dynamic row layout after the selection may have changed a row
					// height.
					RecalculateRowSizeChange(m_selectedIndex);
					if (paintNeeded)
						cont.Update();
				}
				OnSelectedItemChanged(EventArgs.Empty);
				OnSelectedIndexChanged(new SelectedIndexChangedEventArgs(m_selectedIndex, oldIndex, m_selectionAction));
				return true;
			}
			return false;
		}


		/// <summary>
		/// Occurs before the value of the <see cref="P:Renvaren.UIElements.UIBaseListView.SelectedIndex"/> property changes.
		/// </summary>
		public event SelectedIndexChangingEventHandler SelectedIndexChanging;

		/// <summary>
		/// When overridden in a derived class, raises the <see cref="E:Renvaren.UIElements.UIBaseListView.SelectedIndexChanging"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:Renvaren.UIElements.SelectedIndexChangingEventArgs"/> that contains the event data.</param>
		protected virtual void OnSelectedIndexChanging(SelectedIndexChangingEventArgs e)
		{
			// With SelectionNtfLocked set no handler runs, so nothing can cancel the change.
			if (SelectedIndexChanging != null && !HasFlags(ScrollViewFlags.SelectionNtfLocked))
				SelectedIndexChanging(this, e);
		}

		/// <summary>
		/// Occurs after the value of the <see cref="P:Renvaren.UIElements.UIBaseListView.SelectedIndex"/> property changes.
		/// </summary>
		public event SelectedIndexChangedEventHandler SelectedIndexChanged;

		/// <summary>
		/// Occurs after <see cref="P:Renvaren.UIElements.UIBaseListView.SelectedItem"/> changed
		/// </summary>
		public event EventHandler SelectedItemChanged;

		/// <summary>
		/// Raises the <see cref="SelectedItemChanged"/> event.
		/// </summary>
		/// <param name="args">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected virtual void OnSelectedItemChanged(EventArgs args)
		{
			if (SelectedItemChanged != null)
				SelectedItemChanged(this, args);
		}

		/// <summary>
		/// When overridden in a derived class, raises the <see cref="E:Renvaren.UIElements.UIBaseListView.SelectedIndexChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:Renvaren.UIElements.SelectedIndexChangedEventArgs"/> that contains the event data.</param>
		protected virtual void OnSelectedIndexChanged(SelectedIndexChangedEventArgs e)
		{
			if (SelectedIndexChanged != null && !HasFlags(ScrollViewFlags.SelectionNtfLocked))
				SelectedIndexChanged(this, e);
		}


		// Callbacks

		internal virtual void RecalculateRowSizeChange(int newIndex)
		{
			// Resets m_rows to the item count. With dynamic rows, the layout over the current
			// viewport is recomputed; if the document height changed, the auto size is marked
			// stale and a layout update is scheduled.
			m_rows = this.DataObjectCount;
			if (m_rows > 0 && m_dynamicRowsList != null)
			{
				Size cellSize = this.CellSize;
				if (cellSize.Width <= 0 || cellSize.Height <= 0)
					return;
				Rectangle bounds = ContentRectangle;
				ListViewDrawInfo drawInfoY = new ListViewDrawInfo(bounds.Top, bounds.Bottom);
				int oldHeight = DocumentSize.Height;
				if (m_rows != m_dynamicRowsList.Count)
					m_dynamicRowsList.ResetAllRows();
				using (UIGraphics gx = UIGraphics.FromElement(this))
				{
					m_dynamicRowsList.CalculateDraw(gx.Graphics, ref m_viewY, ref drawInfoY, this.ScrollPosition.Y, this.ViewOrigin.Y, m_rows, bounds.Top, bounds.Bottom);
				}
				if (oldHeight != DocumentSize.Height)
				{
					this.m_AutoCellSize.Height = 0;
					SetFlags(ElementInternalFlags.LayoutUpdated);
					Invalidate();
				}
			}
		}
		/// <summary>
		/// With scroll bars outside the content, a height change that crosses the visible height
		/// shows or hides the vertical scroller and so changes the usable width. For example, with
		/// visible height 200, going from 180 to 240 marks the auto cell size stale and schedules a
		/// layout.
		/// </summary>
		internal override void CorrectDocumentHeight(int docHeight)
		{
			if (this.ScrollBarsMode == ScrollBarsMode.OutOfContent)
			{
				int oldHeight = this.DocumentSize.Height;
				if (docHeight != oldHeight)
				{
					int visHeight = ContentSize.Height;
					if ((docHeight > visHeight && oldHeight <= visHeight) ||
						(docHeight <= visHeight && oldHeight > visHeight))
					{
						this.m_AutoCellSize.Height = 0;
						this.SetFlags(ElementInternalFlags.LayoutUpdated);
						this.Invalidate();
					}
				}
			}
			base.CorrectDocumentHeight(docHeight);
		}
		/// <summary>
		/// Scroll-helper version of the header/footer painter: moves the element bounds and content
		/// rectangle to pos, clips to the element, paints, restores the clip, then reinstalls
		/// DrawHeaderFooter as PostPaint, which DrawElement cleared.
		/// </summary>
		private void ScrollPostPaintHeaderFooter(UIPaintEventArgs e, Point pos)
		{
			Rectangle bounds = m_Bounds;
			Rectangle content = this.ContentRectangle;
			bounds.Location = pos;
			content.X += bounds.X;
			content.Y += bounds.Y;
			using (Region region = new Region(bounds))
			{
				UIClip oldClip = e.Clip;
				e.SetClip(region);
				DrawHeaderFooter(e, bounds, content);
				e.SetClip(oldClip);
			}
			this.PostPaint = DrawHeaderFooter;
		}
		/// <summary>
		/// The content rectangle is widened to take in the header above and the footer below. A
		/// header or footer template is fetched only if the update area reaches past the top or
		/// bottom of the content; with neither, nothing is drawn.
		/// </summary>
		private void DrawHeaderFooter(UIPaintEventArgs e, Rectangle bounds, Rectangle content)
		{
			UIControl header = null;
			UIControl footer = null;
			Rectangle updateRect = e.Clip.Rectangle;
			int headerSize = 0;
			int footerSize = 0;
			if ((m_listFlags & ListViewFlags.HeaderVisible) != 0 && (headerSize = HeaderSize) > 0)
			{
				if (updateRect.Top < content.Top)
					header = SelectTemplate(-1);
				content.Y -= headerSize;
				content.Height += headerSize;
			}
			else
				content.Y = content.Bottom;
			if ((m_listFlags & ListViewFlags.FooterVisible) != 0)
			{
				footerSize = FooterSize;
				if (footerSize > 0)
				{
					if (updateRect.Bottom > content.Bottom)
						footer = SelectTemplate(-2);
					content.Height += footerSize;
				}
			}
			if (header == null && footer == null)
				return;
			updateRect.Intersect(content);
			using (Region cliprect = new Region(updateRect))
			{
				UIClip oldClip = e.Clip;
				Point pos = Point.Empty;
				Size size = FullCellArea;
				int row = 0;
				// Left edge of the first cell column; the gaps left of the template and right of
				// it up to the update area are filled with the template's fill, or the element's
				// own fill when the template has none.
				int col = content.X + m_cellPadding.Left;
				e.SetClip(cliprect);
				// Uses the horizontal start from the last OnPaint so the header scrolls sideways
				// with the cells.
				pos.X = m_currentDrawX.StartDrawPos;

				if (header != null)
				{
					DrawObjects drawObj;
					int x2 = 0;
					// The header is reported to OnPaintCell and PaintCell with row -1 and column
					// 0.
					int index = -1;
					header.ResetFlags(ElementInternalFlags.ClipContent);
					pos.Y = m_cellPadding.Top + content.Top;
					size.Height = m_cellPadding.Vertical + headerSize;
					header.SetPosition(pos, size);
					drawObj = header.ActualDrawObjects.HasFill ? header.ActualDrawObjects : (m_actualDrawObjects.HasFill ? m_actualDrawObjects : null);
					if (drawObj != null)
					{
						if (col < pos.X)
							drawObj.FillRectangle(e, new Rectangle(col, pos.Y, pos.X - col, size.Height), Point.Empty);
						if ((x2 = (pos.X + header.Bounds.Width)) < updateRect.Right)
							drawObj.FillRectangle(e, new Rectangle(x2, pos.Y, updateRect.Right - x2, size.Height), Point.Empty);
					}
					if (x2 > col)
						OnPaintCell(e, index, row, header);
					if (PaintCell != null)
						PaintCell(this, e, index, row, new Rectangle(pos.X, pos.Y, size.Width, size.Height));
				}

				if (footer != null)
				{
					DrawObjects drawObj;
					int x2 = 0;
					// The footer is reported with row -2 and column 0.
					int index = -2;
					footer.ResetFlags(ElementInternalFlags.ClipContent);
					pos.Y = content.Bottom - footerSize + m_cellPadding.Top;
					size.Height = m_cellPadding.Vertical + footerSize;
					footer.SetPosition(pos, size);
					drawObj = footer.ActualDrawObjects.HasFill ? footer.ActualDrawObjects : (m_actualDrawObjects.HasFill ? m_actualDrawObjects : null);
					if (drawObj != null)
					{
						if (col < pos.X)
							drawObj.FillRectangle(e, new Rectangle(col, pos.Y, pos.X - col, size.Height), Point.Empty);
						if ((x2 = (pos.X + footer.Bounds.Width)) < updateRect.Right)
							drawObj.FillRectangle(e, new Rectangle(x2, pos.Y, updateRect.Right - x2, size.Height), Point.Empty);
					}
					if (x2 > col)
						OnPaintCell(e, index, row, footer);
					if (PaintCell != null)
						PaintCell(this, e, index, row, new Rectangle(pos.X, pos.Y, size.Width, size.Height));
				}
				e.SetClip(oldClip);
			}
		}

		/// <summary>
		/// Paints the <see cref="P:Renvaren.UIElements.UIElement.BackgroundImage"/> or <see cref="P:Renvaren.UIElements.UIElement.BackColor"/> of the element.
		/// </summary>
		/// <param name="e">An <see cref="T:Renvaren.UIElements.UIPaintEventArgs"/> that contains information about the control to paint. </param>
		/// <param name="pos">Display position of the element.</param>
		internal override void DrawElement(UIPaintEventArgs e, Point pos)
		{
			// Pending layout is processed before drawing. When a scroll helper exists, the
			// header/footer painter is handed to it and PostPaint is cleared for this pass;
			// ScrollPostPaintHeaderFooter puts it back after drawing.
			if (HasFlags(ElementInternalFlags.LayoutUpdated))
				ProcessLayoutUpdate();
			ValidateLoopScroll();
			if (m_scrollHelper != null)
			{
				m_scrollHelper.PostPaint =
					this.PostPaint != null ? ScrollPostPaintHeaderFooter : (ScrollPostPaintDescriptorHandler)null;
				PostPaint = null;
			}
			base.DrawElement(e, pos);
		}

		/// <summary>
		/// Paints the control.
		/// </summary>
		/// <param name="e">PaintEventArgs to use for drawing.</param>
		/// <param name="rect">Paint area for drawing.</param>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// An empty list paints no cells and zeroes the horizontal draw info used by the
			// header/footer. The selected template's draw objects are rebuilt for the current
			// focus and enabled state on each paint.
			int dataObjectCount = this.DataObjectCount;
			if (dataObjectCount == 0)
			{
				m_currentDrawX = new ListViewDrawInfo(0, 0);
				return;
			}
			Size largestCellSize = this.CellSize;
			if (largestCellSize.Width <= 0 || largestCellSize.Height <= 0)
				return;
			m_templates.Enabled(this.Enabled);
			UIControl template;
			if ((template = m_templates[2]) != null)
			{
				if (this.Focused)
					template.CreateActualDrawObjects(ElementState.Focused);
				else
					template.CreateActualDrawObjects(this.Enabled ? ElementState.Normal : ElementState.Disabled);
			}
			Rectangle clip = e.Clip.Rectangle;
			ListViewDrawInfo drawObjY = new ListViewDrawInfo(clip.Top, clip.Bottom);
			bool lineSelected = false;
			m_currentDrawX = new ListViewDrawInfo(clip.Left, clip.Right);
			// Clip bounds are limited to the paint rectangle so CalculateDraw and DrawItems skip
			// cells outside it.
			if (drawObjY.StartClipPos < rect.Top)
				drawObjY.StartClipPos = rect.Top;
			if (drawObjY.EndClipPos > rect.Bottom)
				drawObjY.EndClipPos = rect.Bottom;
			if (m_currentDrawX.StartClipPos < rect.Left)
				m_currentDrawX.StartClipPos = rect.Left;
			if (m_currentDrawX.EndClipPos > rect.Right)
				m_currentDrawX.EndClipPos = rect.Right;
			// Loop scrolling is evaluated once per paint and copied into both axes; DrawItems
			// reads it from the horizontal info for both directions.
			m_currentDrawX.CanScrollInLoop = drawObjY.CanScrollInLoop = CanScrollInLoop();
			// calc left and top offset, screen index of first column and row, x and y view pos, number of visible independent on clip
			CalculateDraw(e.Graphics, true, ref m_viewX, ref m_currentDrawX,
				ScrollPosition.X, ViewOrigin.X, largestCellSize.Width + m_cellPadding.Horizontal, m_columns, rect.Left, rect.Right);
			if (m_dynamicRowsList != null)
			{
				if (dataObjectCount != m_dynamicRowsList.Count)
					m_dynamicRowsList.ResetAllRows();
				m_dynamicRowsList.CalculateDraw(e.Graphics, ref m_viewY, ref drawObjY, ScrollPosition.Y, this.ViewOrigin.Y, m_rows, rect.Top, rect.Bottom);
			}
			else
			{
				CalculateDraw(e.Graphics, false, ref m_viewY, ref drawObjY,
					ScrollPosition.Y, ViewOrigin.Y, largestCellSize.Height + m_cellPadding.Vertical, m_rows, rect.Top, rect.Bottom);
			}
			// Draw positions start at the padding offset inside the first cell's area.
			m_currentDrawX.StartDrawPos += m_cellPadding.Left;
			drawObjY.StartDrawPos += m_cellPadding.Top;
			// First pass draws every unselected cell and reports whether the selected cell is in
			// range; the second pass draws only the selected cell so it appears on top of its
			// neighbours.
			DrawItems(e, ref m_currentDrawX, ref drawObjY, ref lineSelected);
			if (lineSelected)
			{
				if (SelectedIndex >= 0)
					DrawItems(e, ref m_currentDrawX, ref drawObjY, ref lineSelected);
			}
			// Visible ranges are stored relative to the paint rectangle rather than in its
			// coordinates.
			m_viewX.OffsetView(-rect.Left);
			m_viewY.OffsetView(-rect.Top);
			bRefreshDataFlag = false;
		}

		/// <summary>
		/// The selected template is drawn with Focused or Normal state, so focus changes need a
		/// repaint.
		/// </summary>
		protected internal override void OnLostFocus()
		{
			base.OnLostFocus();
            if (DoInvalidate)
			    Invalidate();
		}

		protected internal override void OnGotFocus()
		{
			base.OnGotFocus();
            if (DoInvalidate)
			    Invalidate();
		}

		/// <summary>
		/// Determine if loop scroll is possible
		/// </summary>
		/// <value>If the element allows loop scrolling it HAS this flag set.</value>
		internal override bool CanScrollInLoop()
		{
			// Looping needs the cells to cover the whole viewport along the scroll direction. For
			// example, 5 rows of 26 pixels (130) in a 200-pixel-high view cannot loop.
			if (!base.CanScrollInLoop())
				return false;
			if (this.TouchScrollDirection == ScrollDirection.Horizontal)
			{
				if (m_columns * FullCellArea.Width < ContentSize.Width)
					return false;
			}
			else if (this.TouchScrollDirection == ScrollDirection.Vertical)
			{
				if (m_rows * FullCellArea.Height < ContentSize.Height)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Draws items of the list. Separated selected item to draw it on top of others.
		/// </summary>
		/// <param name="e">PaintEventarg to use for drawing</param>
		/// <param name="drawX">Horizontal space in which to draw</param>
		/// <param name="drawY">Vertical space in which to draw</param>
		/// <param name="bSelected">False if inpute line is not selected</param>
		internal virtual void DrawItems(UIPaintEventArgs e, ref ListViewDrawInfo drawX, ref ListViewDrawInfo drawY, ref bool bSelected)
		{
			// bSelected chooses the pass on input (false for unselected cells, true for the
			// selected one) and on output reports whether the selected cell was met. Horizontal
			// lists walk columns and then rows in each column; vertical lists walk rows and then
			// columns, or one template per dynamic row. Without looping, indexes before 0 are
			// skipped while advancing the position and drawing stops at the last column or row;
			// with looping the index wraps to 0.
			Rectangle updateRect = e.Clip.Rectangle;
			Graphics gx = e.Graphics;
			Point pos = new Point(drawX.StartDrawPos, drawY.StartDrawPos);
			Size size = m_cellSize;
			Size cellAreaSize = this.FullCellArea;
			bool lineSelected = false;
			int startY = drawY.StartDrawIndex;
			int startX = drawX.StartDrawIndex;

			int lineThickness = m_itemLineThickness;
			int width = updateRect.Width;
			if (m_rowLineBrush == null)
				lineThickness = 0;

			if (this.TouchScrollDirection == ScrollDirection.Horizontal)
			{
				int y = pos.Y;
				while (pos.X < drawX.EndClipPos)
				{
					int cellEnd = pos.X + cellAreaSize.Width;
					if (!drawX.CanScrollInLoop)
					{
						if (startX >= m_columns)
							break;
						if (startX < 0)
						{
							++startX;
							pos.X = cellEnd;
							continue;
						}
					}
					else if (startX >= m_columns)
						startX = 0;

					pos.Y = y;
					for (int row = startY; pos.Y < drawY.EndClipPos && row < m_rows && ToIndex(row, startX) < DataObjectCount; row++)
					{
						int index = ToIndex(row, startX);
						bool bCellSelected = m_selectedIndex == index;
						if (bCellSelected)
							lineSelected = true;
						if ((bSelected && bCellSelected) || (!bSelected && !bCellSelected))
						{
							UIControl template = SelectTemplate(index);
							if (template != null)
							{
								template.SetPosition(pos, size);
								if (drawX.InClipHArea(template))
								{
									OnPaintCell(e, row, startX, template);
									if (PaintCell != null)
										PaintCell(this, e, row, startX, new Rectangle(pos.X, pos.Y, size.Width, size.Height));
									// The separator is drawn across the full update width at the
									// bottom of the cell area.
									if (lineThickness > 0)
										gx.FillRectangle(this.m_rowLineBrush, new Rectangle(updateRect.X, pos.Y + cellAreaSize.Height - lineThickness, width, lineThickness));
								}
							}
						}
						pos.Y += cellAreaSize.Height;
					}
					++startX;
					pos.X = cellEnd;
				}
			}
			else
			{
				int x = pos.X;
				while (pos.Y < drawY.EndClipPos)
				{
					int cellEnd = pos.Y + cellAreaSize.Height;
					if (!drawX.CanScrollInLoop)
					{
						if (startY >= m_rows)
							break;
						if (startY < 0)
						{
							++startY;
							pos.Y = cellEnd;
							continue;
						}
					}
					else if (startY >= m_rows)
						startY = 0;

					pos.X = x;
					// draw dynamic row
					if (m_dynamicRowsList != null)
					{
						UIControl template = SelectTemplate(startY);
						Size shortSize = size;
						shortSize.Height = m_dynamicRowsList.CalculateRowHeight(gx, template, startY);
						if (template != null)
						{
							template.SetPosition(pos, shortSize);
							if (drawX.InClipHArea(template))
							{
								OnPaintCell(e, startY, 0, template);
								if (PaintCell != null)
									PaintCell(this, e, startY, 0, new Rectangle(pos.X, pos.Y, shortSize.Width, shortSize.Height));
							    if (lineThickness > 0)
								    gx.FillRectangle(this.m_rowLineBrush, new Rectangle(updateRect.X, pos.Y + shortSize.Height - lineThickness, width, lineThickness));
							}
						}
						cellEnd = pos.Y + shortSize.Height + m_cellPadding.Vertical;
					}
					else
					{
						for (int col = startX; pos.X < drawX.EndClipPos && col < m_columns; col++)
						{
							int index = ToIndex(startY, col);
							bool bCellSelected = m_selectedIndex == index;
							if (bCellSelected)
								lineSelected = true;
							if ((bSelected && bCellSelected) || (!bSelected && !bCellSelected))
							{
								UIControl template = SelectTemplate(index);
								if (template != null)
								{
									template.SetPosition(pos, size);
									if (drawX.InClipHArea(template))
									{
										OnPaintCell(e, startY, col, template);
										if (PaintCell != null)
											PaintCell(this, e, startY, col, new Rectangle(pos.X, pos.Y, size.Width, size.Height));
										if (lineThickness > 0)
											gx.FillRectangle(this.m_rowLineBrush, new Rectangle(updateRect.X, pos.Y + cellAreaSize.Height - lineThickness, width, lineThickness));
								    }
								}
							}
							pos.X += cellAreaSize.Width;
						}
					}
					++startY;
					pos.Y = cellEnd;
				}
			}
			// Tells OnPaint whether a second pass for the selected cell is needed.
			bSelected = lineSelected;
		}
		/// <summary>
		/// Occurs when a cell needs repainting.
		/// </summary>
		[Category("Appearance"), Description("Occurs when a cell needs repainting.")]
		public event UIPaintCellEventHandler PaintCell;
		/// <summary>
		/// The default paints the template at the position DrawItems gave it; derived lists can
		/// override per cell.
		/// </summary>
		protected virtual void OnPaintCell(UIPaintEventArgs e, int row, int col, UIControl template)
		{
			template.DrawElement(e, template.Bounds.Location);
		}

		/// <summary>
		/// Calculates the height necessary for displaying a specified row (without spacing).
		/// </summary>
		/// <param name="row">Row index to measure.</param>
		internal int GetRowHeight(Graphics gx, int row)
		{
			// -1 for a row outside the data. Dynamic rows use their measured height; fixed rows
			// use the cell area height. Both include the vertical padding.
			if (row < 0 || row >= this.DataObjectCount)
				return -1;
			if (this.m_dynamicRowsList != null)
				return this.m_dynamicRowsList.CalculateRowHeight(gx, SelectTemplate(row), row) + m_cellPadding.Vertical;
			return this.FullCellArea.Height;
		}
		/// <summary>
		/// Calculate draw values for specified scroller with given viewport size.
		/// </summary>
		/// <param name="bHorizontal">True for horizontal scroller</param>
		/// <param name="draw">Retrieve accurate draw info: start scroll pos, start/end draw index/pos, clip index</param>
		/// <param name="scrollPos">Current value of scroll position</param>
		/// <param name="viewOffset">Origin of viewport.</param>
		/// <param name="itemSize">Cell dimensions.</param>
		/// <param name="count">Column/ROw count to iterate to.</param>
		/// <param name="minViewPos">Min view pos to start with.</param>
		/// <param name="maxViewPos">Max view pos to end with (length of viewport).</param>
		internal virtual void CalculateDraw(Graphics gr, bool bHorizontal, ref ListViewInfo rowInfo, ref ListViewDrawInfo draw, int scrollPos, int viewOffset, int itemSize, int count, int minViewPos, int maxViewPos)
		{
			// Splits the scroll position into a first index and an offset. For example, itemSize
			// 26 and scrollPos 60 give index 2 at view position -8. The back step covers a
			// positive view offset (bounce past the start): with scrollPos 0 and viewOffset 30,
			// index becomes -2 at -22.
			int index, pos;
			index = scrollPos / itemSize;
			pos = -(scrollPos % itemSize);
			// starting view pos inside of control (viewport) (left/top edge + start index view pos)
			pos += minViewPos + viewOffset;
			// lets stay at the next available index (row/column)
			int back = (pos - minViewPos + itemSize - 1) / itemSize;
			index -= back;
			pos -= back * itemSize;
			// if no looping, remove negative drawing
			int i1, i2;
			// Without looping, negative indexes are dropped and drawing starts at index 0 at the
			// offset position; with looping, they map to the tail of the list.
			if (index < 0)
			{
				if (draw.CanScrollInLoop)
				{
					// loop scrolling, now set first drawable (tmp2 is non-negative number < count)
					if (count > 0)
					{
						// With count 10 and index -2, index becomes 8, so items 8 and 9 are drawn
						// before item 0. An exact multiple gives index == count, which DrawItems
						// wraps to 0.
						int tmp2 = (-index) % count;
						index = count - tmp2;
					}
				}
				else
				{
					// no loop scrolling, negative scroll - paint just cells inside
					pos += -index * itemSize;
					index = 0;
				}
			}

			rowInfo.StartIndex = index;
			rowInfo.StartLogPos = index * itemSize;
			rowInfo.StartViewPos = pos;
			// find number of visible columns/rows
			i1 = (maxViewPos - minViewPos) / itemSize - 1;
			i2 = pos + (i1 + 1) * itemSize;
			i1 += index;
			while (i2 < maxViewPos)
			{
				i2 += itemSize;
				++i1;
			}
			if (i1 >= count)
				i1 = count - 1;
			rowInfo.EndIndex = i1;
			rowInfo.EndViewPos = rowInfo.StartViewPos + (i1 - index + 1) * itemSize;
			// find first visible column/row
			for (; draw.StartClipPos > pos + itemSize && index + 1 < count; pos += itemSize, ++index)
			{
			}
			// Moves forward past cells that end before the clip start, so drawing begins at the
			// first cell touching the clip. With clip start 30 the start moves from -8 to 18.
			draw.StartDrawIndex = index;
			draw.StartDrawPos = pos;
		}

		/// <summary>
		/// A negative or too-large count means all items. Height is the optimal cell height times
		/// the count, for example 3 x 26 = 78, then border and padding are added.
		/// </summary>
		internal Size Measure(int count)
		{
			int dataObjectCount = this.DataObjectCount;
			if (count < 0 || count > dataObjectCount)
				count = dataObjectCount;
			Size size = Size.Empty;
			if (count > 0)
			{
				size = GetOptimalCellSize();
				size.Height *= count;
			}
			AddBorderAndPaddingForStretch(ref size);
			return size;
		}

		/// <summary>
		/// Gets client rectangle adjusted by header/footer height if visible.
		/// </summary>
		[Browsable(false)]
		public override Rectangle ContentRectangle
		{
			get
			{
				// A visible header moves the content down by its height plus the top padding and
				// shrinks it by the header height plus the vertical padding.
				Rectangle content = base.ContentRectangle;
				if ((m_listFlags & ListViewFlags.HeaderVisible) != 0)
				{
					int hdrSize = this.HeaderSize;
					content.Y += hdrSize + m_cellPadding.Top;
					content.Height -= hdrSize + m_cellPadding.Vertical;
				}
				if ((m_listFlags & ListViewFlags.FooterVisible) != 0)
				{
					content.Height -= this.FooterSize - m_cellPadding.Vertical;
				}
				return content;
			}
		}

		/// <summary>
		/// Gets current scroller rectangle.
		/// </summary>
		/// <param name="scroller">Scroller indicator: vertical or horizontal.</param>
		/// <returns>Rectangle corresponding to given scroller.</returns>
		public override Rectangle GetScrollerRectangle(Orientation scroller)
		{
			// When the scroll bars sit outside the content, or Default mode uses UIScrollBar, the
			// scroller covers the whole area inside the border minus the other scroller. Otherwise
			// it follows the content rectangle and shrinks where the gap to the element edge is
			// narrower than the other scroller.
			Rectangle rc = ContentRectangle;
			int border = BorderOffset;
			Size size = Size;
			if (scroller == Orientation.Horizontal)
			{
				int height = this.HasBothScrollers ? this.VerticalScroller.Size.Width : 0;
				if (this.ScrollBarsMode == ScrollBarsMode.OutOfContent ||
					(this.ScrollBarsMode == ScrollBarsMode.Default && this.HorizontalScroller is UIScrollBar))
				{
					return new Rectangle(border, border,
						size.Width - 2 * border - height, size.Height - 2 * border);
				}
				int width = rc.Width;
				int diffH = size.Width - rc.Right;
				if (diffH < height)
					width -= height - diffH;
				if ((m_listFlags & ListViewFlags.FooterVisible) != 0)
					return new Rectangle(rc.Left, rc.Top, width, rc.Height);
				else
					return new Rectangle(rc.Left, border, width, size.Height - 2 * border);
			}
			else
			{
				int width = this.HasBothScrollers ? this.HorizontalScroller.Size.Height : 0;
				if (this.ScrollBarsMode == ScrollBarsMode.OutOfContent ||
					(this.ScrollBarsMode == ScrollBarsMode.Default && this.VerticalScroller is UIScrollBar))
				{
					return new Rectangle(border, border, size.Width - 2 * border, size.Height - 2 * border - width);
				}
				int height = rc.Height;
				int diffW = size.Height - rc.Bottom;
				if (diffW < width)
					height -= width - diffW;
				return new Rectangle(border, rc.Top, size.Width - 2 * border, height);
			}
		}
		/// <summary>
		/// Determines the optimal size of a standard <see cref="T:Renvaren.UIElements.UIRectangle"/> based on the specified size, using
		/// the specific diagnostic <see cref="T:System.Drawing.Graphics"/> object, on its current contents.
		/// </summary>
		/// <param name="gx"><see cref="T:System.Drawing.Graphics"/> to use to measure the element.</param>
		/// <returns>The optimal size of the element while using <paramref name="gx"/> as a diagnostic <see cref="T:System.Drawing.Graphics"/>, with the width of <paramref name="availableSize"/> as the available width, while its height is unlimited.</returns>
		protected internal override Size MeasureContentSize(Graphics gx, Size availableSize)
		{
			// Ignores the given size: width is one optimal cell and height counts every item at
			// the optimal cell height.
			int dataObjectCount = this.DataObjectCount;
			if (dataObjectCount > 0)
			{
				availableSize = this.GetOptimalCellSize();
				availableSize.Height *= dataObjectCount;
				return availableSize;
			}
			return Size.Empty;
		}

		/// <summary>
		/// A null template gives the cell height, a fixed-height template its own height. A
		/// stretched one is measured at the cell width (or its own width if not stretched
		/// horizontally) with unbounded height, using a temporary Graphics when none is given; 0 or
		/// less falls back to the cell height.
		/// </summary>
		internal int MeasureTemplateHeight(Graphics gx, UIControl tmp)
		{
			if (tmp == null)
				return m_cellSize.Height;
			if (tmp.VerticalAlignment != VAlignment.Stretch)
				return tmp.Size.Height;
			Size available = new Size(
				tmp.HorizontalAlignment == HAlignment.Stretch ? this.m_cellSize.Width : tmp.Size.Width,
				MAX_CONTENT_SIZE);
			Size size;
			if (gx != null)
			{
				size = tmp.MeasureBoundingSize(gx, available);
				if ((size.Height) <= 0)
					return this.m_cellSize.Height;
				return size.Height;
			}
			else using (Graphics gxTmp = this.ElementContainer.CreateGraphics())
			{
				int height = tmp.MeasureBoundingSize(gxTmp, available).Height;
				return height > 0 ? height : this.m_cellSize.Height;
			}
		}

		/// <summary>
		/// Measure cell using smallest available width.
		/// </summary>
		protected Size MeasureCellSize()
		{
			// Selection and dynamic rows are cleared while item 0's template is chosen, so the
			// plain data template is measured; the selection is restored right after, so the loops
			// below see the real selection. If the template fixes both dimensions, its layout size
			// is the answer.
			DynamicRowsList tmpDyncRowsList = m_dynamicRowsList;
			int oldSelectedIndex = m_selectedIndex;
			int count = DataObjectCount;
			this.m_selectedIndex = -1;
			this.m_dynamicRowsList = null;
			{
				UIControl template = count > 0 ? SelectTemplate(0) : DataTemplate;
				ElementLayout layout = template.Layout;
				this.m_selectedIndex = oldSelectedIndex;
				if (layout.HorizontalAlignment != HAlignment.Stretch && layout.VerticalAlignment != VAlignment.Stretch)
				{
					this.m_dynamicRowsList = tmpDyncRowsList;
					return layout.Size;
				}
				using (UIGraphics gx = UIGraphics.FromElement(this))
				{
					Graphics graphics = gx.Graphics;
					Size avSize = MaxContentSize;
					if (layout.HorizontalAlignment != HAlignment.Stretch)
						avSize.Width = layout.Width;
					else
					{
						// Aligned stretched cells share the visible width between columns. With
						// OutOfContent scroll bars the template heights are added up to predict
						// whether a vertical scroller will be needed, and its width is removed
						// only in that case. For example, width 300, padding 8, scroller 10 and
						// one column gives 292, or 282 when the rows overflow.
						if (this.HasFlags(ScrollViewFlags.AlignCellWidth))
						{
							Size content_size = ContentSize;
							int visW = content_size.Width;
							avSize.Width = (visW - m_cellPadding.Horizontal) / m_columns;

							if (ScrollBarsMode == ScrollBarsMode.OutOfContent)
							{
								// calculate size with scroller
								int width = HasVerticalScroller ? visW + VerticalScroller.Width : visW;
								avSize.Width = (width - m_cellPadding.Horizontal) / m_columns;
								int visH = content_size.Height;
								for (int i = 0; i < count && visH > 0; i++)
								{
									template = SelectTemplate(i);
									layout = template.Layout;
									if (layout.ContainStretch)
										visH -= template.MeasureBoundingSize(graphics, avSize).Height;
									else
										visH -= layout.Size.Height;
								}
								// when no scroller, use smaller width
								if (visH < 0)
									avSize.Width = (width - m_cellPadding.Horizontal - VerticalScroller.Width) / m_columns;
								else
									avSize.Width = (width - m_cellPadding.Horizontal) / m_columns;
							}
						}
					}
					if (layout.VerticalAlignment != VAlignment.Stretch)
						avSize.Height = layout.Height;
					// Any dimension still unbounded comes from the virtual MeasureCellSize
					// overload.
					if (avSize.Width == MAX_CONTENT_SIZE || avSize.Height == MAX_CONTENT_SIZE)
					{
						Size size = this.MeasureCellSize(graphics, avSize);
						if (avSize.Width == MAX_CONTENT_SIZE)
							avSize.Width = size.Width;
						if (avSize.Height == MAX_CONTENT_SIZE)
							avSize.Height = size.Height;
					}
					this.m_dynamicRowsList = tmpDyncRowsList;
					return avSize;
				}
			}
		}
		/// <summary>
		/// Virtual method for derived classes to determine optimal template size.
		/// </summary>
		protected virtual Size MeasureCellSize(Graphics gx, Size availableSize)
		{
			// Returns the largest width and largest height among the measured templates. With a
			// bounded width, it measures from the top visible row until the visible height is
			// filled; for example, heights 30, 40 and 50 against 100 stop after the third item and
			// give height 50. With unbounded width every item is measured.
			int count = DataObjectCount;
			if (count > 0)
			{
				Size avSize = Size.Empty;
				int height = 0;
				int visHeight = 0;
				if (availableSize.Width != MAX_CONTENT_SIZE)
				{
					int visH = ContentSize.Height;
					int start = m_viewY.StartIndex;
					if (start > count)
						start = count > 0 ? count - 1 : 0;

					for (int i = start; i < count && visHeight < visH; i++)
					{
						UIControl template = SelectTemplate(i);
						if (template != null)
						{
							Size size;
							if (template.Layout.ContainStretch)
								size = template.MeasureBoundingSize(gx, availableSize);
							else
								size = template.Layout.Size;
							visHeight += size.Height;
							if (avSize.Width < size.Width)
								avSize.Width = size.Width;
							if (avSize.Height < size.Height)
							{
								avSize.Height = size.Height;
								if (height == 0)
									height = avSize.Height;
							}
						}
					}
					return avSize;
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						UIControl template = SelectTemplate(i);
						if (template != null)
						{
							Size size;
							if (template.Layout.ContainStretch)
								size = template.MeasureBoundingSize(gx, availableSize);
							else
								size = template.Layout.Size;
							visHeight += size.Height;
							if (avSize.Width < size.Width)
								avSize.Width = size.Width;
							if (avSize.Height < size.Height)
							{
								avSize.Height = size.Height;
								if (height == 0)
									height = avSize.Height;
							}
						}
					}
					return avSize;
				}
			}
			return Size.Empty;
		}

		/// <summary>
		/// Horizontal layouts number items down columns and vertical ones across rows. For example,
		/// 4 rows gives (1, 2) = 9, and 3 columns gives (2, 1) = 7.
		/// </summary>
		internal int ToIndex(int row, int col)
		{
			if (this.TouchScrollDirection == ScrollDirection.Horizontal)
				return col * m_rows + row;
			return row * m_columns + col;
		}
		/// <summary>
		/// Divides the coordinate along the scroll axis by the cell step; Vertical uses Y, any
		/// other direction uses X, and an empty list gives 0. With fixLoopMargins the result wraps
		/// into 0..count-1 (count 5, result -1 gives 4). Otherwise negative coordinates round down,
		/// so -30 with a 26-pixel step gives -2.
		/// </summary>
		public int PositionToIndex(Point p, bool fixLoopMargins)
		{
			int res = 0;
			int count;
			if ((count = DataObjectCount) > 0)
			{
				if (fixLoopMargins)
				{
					if (this.TouchScrollDirection == ScrollDirection.Vertical)
						res = p.Y / FullCellArea.Height;
					else
						res = p.X / FullCellArea.Width;
					if (res < 0)
						res += 10 * count;
					res %= count;
				}
				else if (this.TouchScrollDirection == ScrollDirection.Vertical)
				{
					if (p.Y < 0)
						p.Y -= FullCellArea.Height - 1;
					res = p.Y / FullCellArea.Height;
				}
				else
				{
					if (p.X < 0)
						p.X -= FullCellArea.Width - 1;
					res = p.X / FullCellArea.Width;
				}
			}
			return res;
		}
		/// <summary>
		/// Same mapping as IndexToScrollPos without clamping the index.
		/// </summary>
		public Point IndexToPosition(int iIndex)
		{
			int row;
			int col;
			if (this.TouchScrollDirection == ScrollDirection.Horizontal)
			{
				row = iIndex / m_rows;
				col = iIndex % m_rows;
			}
			else
			{
				row = iIndex / m_columns;
				col = iIndex % m_columns;
			}
			return new Point(col * FullCellArea.Width, row * FullCellArea.Height);
		}

		internal override void ProcessLayoutUpdate()
		{
			// Nested layout updates are ignored while one is running; when layout is suspended the
			// pending flag is set again instead.
			if (bLockDocRecalc)
				return;
			if (!IsLayoutSuspended)
			{
				bool bAutoResizeFlagState = HasFlags(ScrollViewFlags.AutoResizeCell);
				SetFlags(ElementInternalFlags.IsUpdatingLayout, ElementInternalFlags.LayoutUpdated | ElementInternalFlags.IsUpdatingLayout);
				bLockDocRecalc = true;
				this.bRefreshDataFlag = true;
				OnLayoutUpdated();
				// AutoResizeCell goes back to its value before OnLayoutUpdated, so measuring
				// during the update cannot change it.
				if (bAutoResizeFlagState)
					SetFlags(ScrollViewFlags.AutoResizeCell);
				else
					ResetFlags(ScrollViewFlags.AutoResizeCell);
				ResetFlags(ElementInternalFlags.LayoutUpdated | ElementInternalFlags.IsUpdatingLayout);
				bLockDocRecalc = false;
			}
			else
				SetFlags(ElementInternalFlags.LayoutUpdated);
		}

		/// <summary>
		/// Specifies whether rows have custom height (and can't perform some optimization internally).
		/// </summary>
		[DefaultValue(false), XmlAttribute]
		public bool HasDifferentRowHeights
		{
			get { return m_bHasCustomRowHeights; }
			set
			{
				if (m_bHasCustomRowHeights != value)
				{
					// Changing this redoes layout so SupportDynamicRows is consulted again.
					m_bHasCustomRowHeights = value;
					UpdateLayout();
				}
			}
		}


		/// <summary>
		/// Starts from one column and one row per item. The row list is created before measuring so
		/// GetOptimalCellSize clears its heights; it is only created here and only dropped when the
		/// data source changes.
		/// </summary>
		protected internal override void OnLayoutUpdated()
		{
			m_columns = 1;
			m_rows = this.DataObjectCount;
			if (m_dynamicRowsList == null && m_rows > 0 && SupportDynamicRows())
				m_dynamicRowsList = new DynamicRowsList(this);
			m_cellSize = GetOptimalCellSize();
			UpdateDocumentSize();
		}

		/// <summary>
		/// Calculates columns and rows from visible size.
		/// </summary>
		internal virtual void UpdateDocumentSize()
		{
			// Horizontal layouts fit as many rows as the visible height allows (at least 1) and
			// derive the columns: height 200 with 26-pixel cells gives 7 rows, and 20 items then
			// need 3 columns. Vertical layouts widen cells to fill a wider view when
			// AlignCellWidth is set (320 wide, padding 8 gives 312), and switch to BothSingle when
			// the cells are wider than the view.
			if (this.DataObjectCount > 0)
			{
				Size size = ContentSize;
				ScrollDirection direction = TouchScrollDirection;
				if (direction == ScrollDirection.Horizontal)
				{
					int height = this.m_cellSize.Height;
					// A zero cell height falls back to the header template's desired height once
					// the element is hosted.
					if (this.m_cellSize.Height == 0 && this.ElementContainer != null)
					{
						UIControl tmp = this.SelectTemplate(-1);
						if (tmp != null)
							height = tmp.DesiredSize.Height;
					}
					this.m_cellSize.Width = this.m_AutoCellSize.Width;
					if (height > 0)
					{
						m_rows = size.Height / height;
						if (m_rows <= 0)
							m_rows = 1;
						m_columns = (DataObjectCount + m_rows - 1) / m_rows;
					}
				}
				else
				{
					int width = FullCellArea.Width * m_columns;
					direction = ScrollDirection.Vertical;
					if (size.Width > width)
					{
						// set bigger cell width to full align header/footer
						if (HasFlags(ScrollViewFlags.AlignCellWidth))
						{
							m_cellSize.Width = size.Width / m_columns - m_cellPadding.Horizontal;
							if (ScrollBarsMode == ScrollBarsMode.OutOfContent && !VerticalScroller.Visible)
								m_cellSize.Width -= VerticalScroller.Width;
						}
					}
					else if (size.Width < width)
						direction = ScrollDirection.BothSingle;
				}
				this.TouchScrollDirection = direction;
			}
			RefreshDocumentSize();
		}
		/// <summary>
		/// Sets the scrollable document from the current layout. With dynamic rows, the measured
		/// total height goes where the fixed case passes the row count, with a row step of 1; a
		/// negative result falls back to rows times cell height. BothSingle uses a single column as
		/// wide as a cell.
		/// </summary>
		internal void RefreshDocumentSize()
		{
			Size fullCellSize = this.FullCellArea;
			if (m_dynamicRowsList != null)
			{
				int count;
				if ((count = DataObjectCount) > 0)
				{
					int size = ContentSize.Height;
					int height;
					ListViewDrawInfo info = new ListViewDrawInfo(0, size);
					// first measure all until end (by shifting window size to measure everything)
					if (count != m_dynamicRowsList.Count)
						m_dynamicRowsList.ResetAllRows();
					using (UIGraphics gx = CreateGraphicsEx())
					{
						height = m_dynamicRowsList.CalculateDraw(gx.Graphics, ref m_viewY, ref info, 
							ScrollPosition.Y, ViewOrigin.Y, 
							m_rows, 0, size);
					}
					if (height < 0)
						height = m_rows * fullCellSize.Height;
					if (TouchScrollDirection == ScrollDirection.BothSingle)
						SetDocument(false, height, fullCellSize.Width, 1, 1);
					else
						SetDocument(false, height, m_columns, 1, fullCellSize.Width);
					ResetDynamicRow(m_selectedIndex);
					return;
				}
			}
			if (TouchScrollDirection == ScrollDirection.BothSingle)
				SetDocument(false, m_rows, fullCellSize.Width, fullCellSize.Height, 1);
			else
				SetDocument(false, m_rows, m_columns, fullCellSize.Height, fullCellSize.Width);
			ResetDynamicRow(m_selectedIndex);
		}

		/// <summary>
		/// With auto-resize on and a stale size, the cells are remeasured with ValidAutoSize forced
		/// on and then restored, and row heights are cleared first. The parent is flagged to
		/// re-arrange if the size changed. An empty list returns the minimum directly; with
		/// auto-resize off the current size is copied into m_AutoCellSize. The result is raised to
		/// the minimum, so a measured 30x12 with minimum 40x1 gives 40x12.
		/// </summary>
		internal Size GetOptimalCellSize()
		{
			Size cellSize = m_cellSize;
			if ((m_scrollViewFlags & ScrollViewFlags.AutoResizeCell) == ScrollViewFlags.AutoResizeCell)
			{
				if (DataObjectCount > 0)
				{
					if (m_AutoCellSize.Height == 0 || m_AutoCellSize.Width == 0)
					{
						bool oldAutoSize = HasFlags(ElementInternalFlags.ValidAutoSize);
						SetFlags(ElementInternalFlags.ValidAutoSize);
						// avoid recursion - should be reset later
						if (m_dynamicRowsList != null)
							m_dynamicRowsList.ResetAllRows();
						// Height 1 keeps the stale test false for nested calls made while
						// measuring.
						m_AutoCellSize.Height = 1;
						m_AutoCellSize = MeasureCellSize();
						m_oldFontHeight = this.FontHeight;
						if (oldAutoSize)
							SetFlags(ElementInternalFlags.ValidAutoSize);
						else
							ResetFlags(ElementInternalFlags.ValidAutoSize);
						if (m_parent != null)
						{
							if (cellSize != m_AutoCellSize)
								m_parent.SetFlags(
									ElementInternalFlags.LayoutUpdated | ElementInternalFlags.RearrangePanel,
									ElementInternalFlags.LayoutUpdated | ElementInternalFlags.RearrangePanel | ElementInternalFlags.ValidAutoSize);
						}
					}
					cellSize = m_AutoCellSize;
				}
				else
					return m_cellMinimumSize;
			}
			else
				m_AutoCellSize = cellSize;
			if (cellSize.Width < m_cellMinimumSize.Width)
				cellSize.Width = m_cellMinimumSize.Width;
			if (cellSize.Height < m_cellMinimumSize.Height)
				cellSize.Height = m_cellMinimumSize.Height;
			return cellSize;
		}

		/// <summary>
		/// Raises the <see cref="P:Renvaren.UIElements.UIElement.Resize"/> event.
		/// </summary>
		/// <param name="newCtrlSize">An <see cref="T:System.Drawing.Size"/> newCtrlSize. The old control Size should be taken from the <see cref="P:Renvaren.UIElements.UIElement.Size"/> property.</param>
		protected override void OnResize(Size newCtrlSize)
		{
			// A cell height of 1 means layout has never run, so the full update is forced;
			// otherwise only the document is recalculated unless an update is pending or layout is
			// suspended.
			if (this.m_cellSize.Height == 1)
				this.SetFlags(ElementInternalFlags.LayoutUpdated);
			if (HasFlags(ElementInternalFlags.LayoutUpdated))
				ProcessLayoutUpdate();
			else if (!IsLayoutSuspended)
				UpdateDocumentSize();
			base.OnResize(newCtrlSize);
		}

		/// <summary>
		/// Raises the <see cref="P:System.Windows.Forms.Control.ParentChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data. </param>
		protected override void OnParentChanged(EventArgs e)
		{
			// Once hosted, measurement can use the container, so the auto size is marked stale.
			if (this.ElementContainer != null)
				ResetAutoCellSize(false);
			base.OnParentChanged(e);
		}


		/// <summary>
		/// Indicates whether the BounceMode property differs from its default value.
		/// </summary>
		protected override bool ShouldSerializeBounceMode()
		{
			return this.BounceMode != BounceMode.HorizontalAndAlwaysVertical;
		}

		/// <summary>
		/// Resets the <see cref="P:Renvaren.UIElements.UIBaseListView.BounceMode"/> property to its default value.
		/// </summary>
		public override void ResetBounceMode()
		{
			this.BounceMode = BounceMode.HorizontalAndAlwaysVertical;
		}

		/// <summary>
		/// Raises the <see cref="E:Renvaren.UIElements.UIElement.Click"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:Renvaren.UIElements.UIMouseEventArgs"/> that contains the event data.</param>
		protected internal override void OnClick(UIMouseEventArgs e)
		{
			// Takes focus before anything else. A Return action (from the Enter key) raises
			// SelectedIndexChanged again with old and new both equal to the current index. A mouse
			// click selects the hit cell, and in SimpleCheck mode clicking the selected cell
			// clears it. Clicks outside the cells change nothing.
			if (!Focused)
				Focus();
			if (!HasFlags(ScrollViewFlags.IgnoreClick) && m_selectionMode != SelectionMode.None)
			{
				if (m_selectionAction == ChangeAction.Return)
				{
					int selectedIndex = this.SelectedIndex;
					if (selectedIndex >= 0)
						OnSelectedIndexChanged(new SelectedIndexChangedEventArgs(selectedIndex, selectedIndex, m_selectionAction));
				}
				else
				{
					int newIndex = GetCellAtPoint(e.ContentLocation);
					if (newIndex >= 0)
					{
						if (newIndex == m_selectedIndex && m_selectionMode == SelectionMode.SimpleCheck)
							newIndex = -1;
						m_selectionAction = ChangeAction.Mouse;
						Select(newIndex, false);
						m_selectionAction = ChangeAction.None;
					}
				}
			}
			base.OnClick(e);
		}

		/// <summary>
		/// Returns -1 outside the cells, or on an empty slot of a partly filled last row: 3 columns
		/// and 7 items make row 2, column 2 (index 8) a miss.
		/// </summary>
		protected virtual int GetCellAtPoint(Point p)
		{
			int row = 0;
			int col = 0;
			return GetCellAtPoint(p, ref row, ref col) && ToIndex(row, col) < DataObjectCount ? ToIndex(row, col) : -1;
		}
		/// <summary>
		/// The point is in document coordinates. Fixed grids divide by the cell area; dynamic rows
		/// look the row up by Y, and the column stays at the caller's initial value.
		/// </summary>
		protected virtual bool GetCellAtPoint(Point p, ref int row, ref int column)
		{
			if (m_rows == 1 && m_dynamicRowsList != null)
			{
				row = m_dynamicRowsList.GetRowAtPosition(p.Y, ref m_viewY);
			}
			else if (m_rows > 0)
			{
				Size docSize = DocumentSize;
				if (p.X < 0 || p.Y < 0 || p.X >= docSize.Width || p.Y >= docSize.Height)
					return false;

				if (m_dynamicRowsList == null)
				{
					Size cellArea = FullCellArea;
					column = p.X / cellArea.Width;
					row = p.Y / cellArea.Height;
				}
				else
					row = m_dynamicRowsList.GetRowAtPosition(p.Y, ref m_viewY);
			}
			return column >= 0 && column < m_columns && row >= 0 && row < m_rows;
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.KeyDown"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.KeyEventArgs"/> that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Base handlers and a focused child inside a template get the key first. Enter becomes
			// a Return click. Up and Down move the selection and scroll it into view. Left and
			// Right scroll horizontally by 1 when horizontal scrolling is allowed, and count as
			// handled only if the position really changed.
			base.OnKeyDown(e);
			if (e.Handled)
				return;

			if (m_activeControl != null && m_activeControl.Focused)
			{
				m_activeControl.ProcessKeyDown(e);
				if (e.Handled)
					return;
			}

			if (e.KeyCode == Keys.Return)
			{
				this.m_selectionAction = ChangeAction.Return;
				OnClick(new UIMouseEventArgs(this));
				this.m_selectionAction = ChangeAction.None;
				return;
			}
			if (CanScroll)
			{
				this.m_selectionAction = ChangeAction.Key;

				switch (e.KeyCode)
				{
				case(Keys.Up):
					// Up acts only when an item after the first is selected.
					if(m_selectedIndex > 0)
					{
						Select(m_selectedIndex == -1 ? DataObjectCount - 1 : m_selectedIndex - 1, true);
						e.Handled = true;
					}
					break;
				case(Keys.Down):
					// Down from no selection (-1) selects item 0 and stops at the last item.
					if(m_selectedIndex < DataObjectCount - 1)
					{
						Select(m_selectedIndex + 1, true);
						e.Handled = true;
					}
					break;
					case (Keys.Left):
					case (Keys.Right):
					if ((this.TouchScrollDirection & ScrollDirection.Horizontal) != 0)
					{
						Point oldPos = ScrollPosition;
						Point pos = oldPos;
						pos.X += (e.KeyCode == Keys.Left ? -1 : 1);
						this.ScrollPosition = pos;
							if (oldPos != this.ScrollPosition)
								e.Handled = true;
						}
						break;
				}
				this.m_selectionAction = ChangeAction.None;
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.KeyUp"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.KeyEventArgs"/> that contains the event data.</param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Only the focused template child gets key-up events.
			base.OnKeyUp(e);
			if (e.Handled)
				return;

			if (m_activeControl != null && m_activeControl.Focused)
			{
				m_activeControl.ProcessKeyUp(e);
				if (e.Handled)
					return;
			}
		}

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			// Registers the sub-styles the templates look up by name, each with 4,3 padding and
			// default alignment; the header text is bold 9-point, and the selected style uses the
			// theme's highlight colours for normal, focused and disabled states.
			m_textAlignment = Alignment.Default;
			style.DefaultColors.DefaultWindowAppearance(p, (int)ElementState.Disabled, false);
			if (style.Theme.DefaultCornerRadius >= 0)
				m_roundedCornerRadius = (short)style.Theme.DefaultCornerRadius;
			if (style != null)
			{
				Colors colors = style.DefaultColors;
				UIStyle s;
				if ((s = style.AddElementStyle("DataTemplate")) != null)
				{
					p = s.UIBaseAppearance;
					s.m_padding = new Thickness(4, 3);
					s.m_textAlignment = Alignment.Default;
					// text
					UIAppearance.SetForeColor(ref p.Disabled, colors.DisabledText);
				}
				if ((s = style.AddElementStyle("HeaderTemplate")) != null)
				{
					p = s.UIBaseAppearance;
					s.m_padding = new Thickness(4, 3);
					s.m_textAlignment = Alignment.Default;
					// text
					p.Text.Font = new Font(Fonts.Default.Control.Name, 9.0f, FontStyle.Bold);
					UIAppearance.SetForeColor(ref p.Disabled, colors.DisabledText);
				}
				if ((s = style.AddElementStyle("FooterTemplate")) != null)
				{
					p = s.UIBaseAppearance;
					s.m_padding = new Thickness(4, 3);
					s.m_textAlignment = Alignment.Default;
					// text
					UIAppearance.SetForeColor(ref p.Disabled, colors.DisabledText);
				}
				if ((s = style.AddElementStyle("SelectedDataTemplate")) != null)
				{
					p = s.UIBaseAppearance;
					s.m_padding = new Thickness(4, 3);
					s.m_textAlignment = Alignment.Default;
                    p.Set(Colors.GetColor(48, colors.Highlight), Color.Transparent, colors.HighlightText, 0);
                    UIAppearance.Set(ref p.Focused, colors.FocusedBkgnd, colors.Highlight, Color.Transparent, 0);
                    UIAppearance.Set(ref p.Disabled, colors.DisabledBkgnd, colors.DisabledBkgnd, Color.Transparent, 0);
                }
			}
		}

		/// <summary>
		/// Scale element and all elements contained within it.
		/// </summary>
		/// <param name="factor">Factor to use for scaling.</param>
		protected override void ScaleElement(SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			// Sizes are scaled only when something is specified, and casts truncate: a 20-pixel
			// header at factor 1.5 becomes 30. The minimum goes through its setter so the cell
			// size follows, while templates are scaled in every case.
			if (specified != 0)
			{
				m_headerSize = (int)(m_headerSize * factor.Height);
				m_footerSize = (int)(m_footerSize * factor.Height);
				this.CellMinimumSize = new Size((int)(m_cellMinimumSize.Width * factor.Width), (int)(m_cellMinimumSize.Height * factor.Height));
				ResetAutoCellSize(false);
			}
			m_templates.Scale(factor);
			base.ScaleElement(factor, specified);
		}
	}
}
