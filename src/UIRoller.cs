/*
 * Implements a roller: a one-column, vertically scrolling list whose selected item is the one
 * aligned with a fixed baseline, with an optional title strip drawn above the rows. Selection and
 * scroll position are kept in step: Select, OnLayoutUpdated and OnScrollPropertyChanged move the
 * scroll to the selected row, and OnTouchScroll and OnClick turn a position back into a selection.
 * The height comes from the current theme's roller background image, held in m_rollerHeight. Size
 * changes go through RecalculateSize, EstimatedDataFitSize and OnResize, which resize the roller
 * directly unless its parent is a UIRollerPanel, which is only flagged to rearrange itself.
 * UIInvalidateEventArgs carries one rectangle for an invalidation event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Renvaren.UIElements.Themes;
using System.Diagnostics;

using Renvaren.Drawing;
using System.ComponentModel.Design;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Forms.Design;
using Renvaren.UIElements.Design;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Event args used in <see cref="UIContainerCore.InvalidateView">UIContainerCore.InvalidateView</see> event. 
	/// </summary>
	public class UIInvalidateEventArgs : EventArgs
	{
		/// <summary>
		/// Set once by the constructor and only read back through InvalidRect.
		/// </summary>
		private readonly Rectangle m_invalidRect;

		public UIInvalidateEventArgs(Rectangle invalidRect)
		{
			m_invalidRect = invalidRect;
		}

		///<summary>
		///A view invalidated rectangular area.
		///</summary>
		public Rectangle InvalidRect
		{
			get { return m_invalidRect; }
		}
	}


	/// <summary>
	///  Roller is an element that allows the user to scroll items and selects new item to be displayed.
	/// </summary>
	[Designer(typeof(UIRollerDesigner), typeof(IDesigner))]
	public class UIRoller : UIListView
	{
		/// <summary>
		/// Height of the roller area without title and borders; zero means not yet known. It
		/// follows the background image height in SetDefaultAppearance, OnInitializeStyle and
		/// OnBackgroundChanged.
		/// </summary>
		private int m_rollerHeight;
		/// <summary>
		/// Title label template, created on first read of TitleTemplate; Title returns null while
		/// it is still null.
		/// </summary>
		private UILabel m_rollerTitle;
		/// <summary>
		/// When true, a strip of TitleHeight pixels sits above the rows and is added to every size
		/// estimate.
		/// </summary>
		private bool m_bShowRollerTitle;
		/// <summary>
		/// Set for the whole of OnTouchScroll, so a call that arrives while one is running returns
		/// at once.
		/// </summary>
		private bool bOnTouchScrollLocked = false;


		/// <summary>
		/// A global property for changing the default height of UIRollers. Value is set based on current theme.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new static int DefaultRollerHeight
		{
			get
			{
				// The value lives on the shared current theme, so a write affects every roller's
				// MeasureContentSize and EstimatedDataFitSize, not only one instance.
				return UIThemeManager.CurrentTheme.m_roller.DefaultHeight;				
			}
			set
			{
				UIThemeManager.CurrentTheme.m_roller.DefaultHeight = value;				
			}
		}


#region Roller Constructors & Uninitialization
		/// <summary>
		/// Create new instance of <see cref="UIRoller">UIRoller</see>.
		/// </summary>
		public UIRoller() : this((UIStyle)null, null)
		{}


		/// <summary>
		/// Create new instance of <see cref="UIRoller">UIRoller</see>.
		/// </summary>
		/// <param name="style">Style to set UIElementAppearance of this listview</param>
		internal UIRoller(UIStyle style, string name) : base(style, name)
		{
			// The roller starts with the first item selected rather than none.
			m_selectedIndex = 0;
			m_allowedScrollDirection = ScrollDirection.Vertical;
			// The flags are assigned outright and only then is IgnoreClick added.
			// OnAutoSizeChanged must follow, because it reads AutoResizeCell: with that flag set,
			// the auto cell size is cleared.
			this.m_scrollViewFlags = ScrollViewFlags.FitColumnsToView | ScrollViewFlags.FitRowsToView | ScrollViewFlags.AutoResizeCell | ScrollViewFlags.EnableScroll | ScrollViewFlags.DoNotOptimizePadding; 
			SetFlags(ScrollViewFlags.IgnoreClick);
			OnAutoSizeChanged();
			Orientation = System.Windows.Forms.Orientation.Vertical;
			this.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.None;
		}

		internal override ElementInternalFlags DefaultFlags()
		{
			// Rollers start in auto-size mode, which EstimatedDataFitSize checks before using
			// Layout.Size.
			return base.DefaultFlags() | ElementInternalFlags.AutoSizeMode;
		}
#endregion //Roller Constructors & Diconstructor


#region Roller Properties
		protected override bool ShouldSerializeAllowedScrollDirection()
		{
			// Vertical is the only default, so any other value is serialized.
			return m_allowedScrollDirection != ScrollDirection.Vertical;
		}
		/// <summary>
		/// Reset AllowedScrollDirection to default value.
		/// </summary>
		/// <remarks>Roller have only vertical allowed direction.</remarks>
		public override void ResetAllowedScrollDirection()
		{
			AllowedScrollDirection = ScrollDirection.Vertical;
		}

		/// <summary>
		/// Retrieves the default size of the element
		/// </summary>
		protected internal override System.Drawing.Size DefaultSize
		{
			get
			{
				// The theme's roller background image size; RollerHeight falls back to its height.
				return UIThemeManager.CurrentTheme.RollerBkgnd.Size;
			}
		}


		/// <summary>
		/// Gets or sets the roller height
		/// </summary>
		internal int RollerHeight
		{ 
			set
			{
				if (m_rollerHeight != value)				
					m_rollerHeight = value;
			}
			get
			{
				// Zero stands for unknown, so the first read caches DefaultSize.Height. Assigning
				// 0 later makes the next read fall back again.
				if (m_rollerHeight == 0)
					m_rollerHeight = this.DefaultSize.Height;
				return m_rollerHeight;
			}
		}
#endregion  // Roller Properties

#region Roller Public Methods

		public override bool Select(int iIndex, bool ensureVisible, int animationDelay)
		{
			// The unwrapped index is kept for the scroll offset. In loop mode with 5 items, index
			// 7 selects item 2 but scrolls to 7 cell heights, and -1 selects item 4 but scrolls to
			// minus one cell height; ValidateScrollPosition does not clamp in loop mode.
			int requestedIndex = iIndex;

			int iOldSelected = SelectedIndex;
			int iCount;
			if (this.CanScrollInLoop())
			{
				iCount = DataObjectCount;
				if (iCount > 0)
				{
					if (iIndex < 0)
						iIndex += iCount;
					iIndex = iIndex % iCount;
				}
			}
			// Scrolling and the event happen only when ChangeSelection succeeds; otherwise the
			// method returns false.
			if (ChangeSelection(iIndex))
			{
				// While a layout update is pending or layout is suspended, the scroll is left
				// alone; OnLayoutUpdated scrolls to the selected index later.
				if (!HasFlags(ElementInternalFlags.LayoutUpdated) && !IsLayoutSuspended)
				{
					Point scrollPoint = ScrollPosition;
					if (Orientation == System.Windows.Forms.Orientation.Vertical)
						scrollPoint.Y = CellSize.Height * requestedIndex;
					else
						scrollPoint.X = CellSize.Width * requestedIndex;
					if (ScrollPosition != scrollPoint)
						SetScrollPosition(scrollPoint, (animationDelay < 0) ? AnimationDelay : animationDelay);
				}
				// m_selectionAction is reported as it stands, so OnClick sets it to Mouse only
				// around its own call.
				OnSelectedIndexChanged(new SelectedIndexChangedEventArgs(m_selectedIndex, iOldSelected, m_selectionAction));
				return true;
			}
			return false;
		}
#endregion  // Roller Public Methods

#region Roller AutoSizing
		public override LayoutBehaviorRules LayoutBehavior
		{
			get
			{
				// Recomputed on every read: in auto-size mode Sizeable is removed, leaving the
				// roller moveable only.
				m_layoutRules = LayoutBehaviorRules.MoveableAndSizeable;
				if (AutoSize)
					m_layoutRules &= ~LayoutBehaviorRules.Sizeable;
				return m_layoutRules;
			}
		}
		protected override void OnAutoSizeChanged()
        {
			// With AutoResizeCell the auto cell size is cleared so it is measured again; otherwise
			// the current cell size is kept.
			m_AutoCellSize = (m_scrollViewFlags & ScrollViewFlags.AutoResizeCell) != 0 ? Size.Empty : m_cellSize;
			m_layoutRules = LayoutBehavior;
		}
		#endregion // Roller AutoSizing

#region Roller Title Properties
		/// <summary>
		/// Returns a title template that can be used to retrieve it's attributes.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]		
		public UILabel TitleTemplate
		{
			get
			{
				// Created through the setter so the new label also gets stretch alignment and is
				// registered as this roller's template.
				if (m_rollerTitle == null)
				{
					TitleTemplate =
						new UILabel() { WordWrap = false, TextAlignment = Alignment.LtW };
				}
				return m_rollerTitle;
			}
			set
			{
				m_rollerTitle = value;
				// Removing the template also hides the title, because there is nothing left to
				// draw.
				if (m_rollerTitle == null)
					ShowRollerTitles = false;
				else
				{
					m_rollerTitle.SetAlignment(HAlignment.Stretch, VAlignment.Stretch);
					m_rollerTitle.RegisterAsTemplate(this);					
				}
			}
		}


		/// <summary>
		/// Gets or sets the value indicating whether the title is shown.
		/// This property is read-only on incoming devices
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]		
		public bool ShowRollerTitles
		{
			get
			{
				return m_bShowRollerTitle;
			}
			set
			{
				// Only a real change acts: auto size is invalidated, then the size is recalculated
				// now, or flagged with RecalculateBounds while layout is suspended.
				if (m_bShowRollerTitle != value)
				{
					m_bShowRollerTitle = value;
					this.SetAutoSizeInvalid();
					if (IsLayoutSuspended)
					{
						SetFlags( ElementInternalFlags.RecalculateBounds);
					}
					else
						RecalculateSize(true);
				}
			}
		}


		/// <summary>
		/// Gets or sets the text that is shown in the title.
		/// This property is read-only on incoming devices
		/// </summary>
		[Category("Appearance"), DefaultValue(""), XmlAttribute]
		public string Title
		{
			get
			{
				// Reading does not create a template, but setting does, through TitleTemplate.
				if (m_rollerTitle == null)
					return null;
				return m_rollerTitle.Text;
			}
			set
			{
				this.TitleTemplate.Text = value;
				// A repaint is needed only while the title is visible.
				if (m_bShowRollerTitle)
					Invalidate();
			}
		}
#endregion //Roller Title Properties

#region Roller Loop Scroll
		/// <summary>
		/// Enables or disables loop scrolling. 
		/// </summary>
		/// <remarks>This property hides the ScrollViewFlags.LoopScrollEnabled flag from the 
		/// ScrollViewFlags collection.</remarks>
		[Category("Scrollbars"), DefaultValue(false), XmlAttribute]
		public bool EnableLoopScroll
		{
			get
			{
				return this.HasFlags(ScrollViewFlags.LoopScrollEnabled);
			}
			set
			{
				EnableScrollInLoop(value);
			}
		}
		#endregion // Roller Loop Scroll

#region Roller Templates



		/// <summary>
		/// retrieves the height of the roller title.
		/// </summary>
		internal int TitleHeight
		{
			get
			{
				UILabel rtitle = this.TitleTemplate;
				// Font height plus vertical padding plus the border on both sides: a font height
				// of 16, padding 2 and 2, and border offset 1 give 22. Reading this creates the
				// template if needed.
				return rtitle.FontHeight + rtitle.Padding.Vertical + 2 * rtitle.BorderOffset;
			}
		}
#endregion //Roller Templates

#region Roller Layout
		// override scaling of element to scale also roller padding
		protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
		{
			// Without a brush the element is scaled by the base logic alone.
			if (!UIAppearance.HasBrush(m_baseAppearance))
			{
				base.ScaleElement(factor, specified);
				return;
			}
			// The minimum cell size is read before any scaling and multiplied once below.
			Size cellMinSize = this.CellMinimumSize;
			if (specified != 0)
				ScaleLayout(factor);
			m_templates.Scale(factor);

			if (specified != 0)
			{
				// Truncated product: a minimum of 100x40 with factor 1.5x2 becomes 150x80.
				this.CellMinimumSize = new Size((int)(cellMinSize.Width * factor.Width), (int)(cellMinSize.Height * factor.Height));
				if ((m_scrollViewFlags & ScrollViewFlags.AutoResizeCell) != 0)
					m_AutoCellSize = Size.Empty;
				else
					m_cellSize = m_AutoCellSize = new Size((int)(m_cellSize.Width * factor.Width), (int)(m_cellSize.Height * factor.Height));
			}

			// Forces the auto size to be measured again and marks the layout as changed.
			ResetFlags(ElementInternalFlags.ValidAutoSize);
			SetFlags(ElementInternalFlags.LayoutChangeMask);
		}

		protected internal override Size MeasureContentSize(Graphics gx, Size availableSize)
		{
			// Width is the optimal cell width. The height ignores availableSize and is the theme
			// default height plus title, minus vertical padding and both borders: 200 + 22 - (20 +
			// 2) = 200.
			Size o = GetOptimalCellSize();
			int rollerHeight = UIThemeManager.CurrentTheme.m_roller.DefaultHeight;
			if (m_bShowRollerTitle)
				rollerHeight += this.TitleHeight;
			o.Height = rollerHeight - (Padding.Vertical + BorderOffset * 2);
			return o;
		}

		protected override Size OnCalculateDesiredContentSize()
		{
			// MeasureContentSize uses neither the graphics nor the available size, so null and
			// Size.Empty are enough.
			return MeasureContentSize(null, Size.Empty);
		}
		

		/// <summary>
		/// Uses the raw m_rollerHeight, not the RollerHeight fallback; OnResize compares this with
		/// the requested height.
		/// </summary>
		private int EstimatedRollerHeight
		{
			//returns rollers height without UIRollerPanel padding
			get { return m_rollerHeight + 2 * BorderOffset + (m_bShowRollerTitle ? this.TitleHeight : 0); }
		}
		/// <summary>
		/// Estimates the size needed to fit the roller data.
		/// </summary>
		/// <returns>Returns the estimated size of the roller.</returns>
		public Size EstimatedDataFitSize()
        {
			//Use special case to retrieve DesiredContentSize 
			//without recaclulating overriden OnLayoutUpdated
			if (GetFlags(ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize) == ElementInternalFlags.AutoSizeMode)
            {
				ValidateAutoSize();
				return Layout.Size;
			}

			int titleHeight = m_bShowRollerTitle ? this.TitleHeight : 0;
			return new Size(Width, UIThemeManager.CurrentTheme.m_roller.DefaultHeight + 2 * BorderOffset + titleHeight);
		}
		internal void RecalculateSize(bool force)
		{
			bool resize = false;
			// While layout is suspended, a forced call still sets flags but skips the immediate
			// layout and repaint.
			if (this.IsLayoutSuspended)
				force = false;
			// invalidate measurement
			SetFlags(ElementInternalFlags.LayoutUpdated | ElementInternalFlags.RecalculateBounds);

			if (Parent != null)
			{
				Parent.SetFlags(ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds);
				// Any other parent gets an immediate resize; a UIRollerPanel parent is only
				// flagged and sizes the roller when it rearranges.
				if (!(Parent is UIRollerPanel))	// resize if parent is not panel
					resize = true;
				else
					Parent.SetFlags(ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds);			// notify panel to recalculate size (resize after DesiredWidth will be fixed)
			}
			else if (IsContainersPanel)	// resize IContainersPanel
			{
				resize = true;
			}
			if (resize)
			{
				Size newSize = EstimatedDataFitSize();
				Resize(newSize);
			}
			// Forcing runs the pending layout update now and repaints.
			if (force)
			{
				ProcessLayoutUpdate();
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the minimal size which is still possible to fit the content without cropping.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]		
		public Size EstimatedMinimumSize
		{
			get
			{
				// Width is the minimum cell width plus horizontal padding and borders; height is
				// m_rollerHeight plus title plus borders.
				int borders = 2 * BorderOffset;			
				return new Size(this.CellMinimumSize.Width + Padding.Horizontal + borders,
								m_rollerHeight + (m_bShowRollerTitle ? this.TitleHeight : 0) + borders);
			}
		}

		/// <summary>
		/// Estimates the height of the control which belong to the requested width
		/// </summary>
		internal Size SetCtrlWidth(int width)
		{
			// Width 120, padding 5 and 5, and border offset 1 give a cell width of 108 and a
			// returned width of 120. A width that leaves no room keeps the old cell width, which
			// then sets the returned width. The document is rebuilt from the new cell area either
			// way.
			int borders = 2 * BorderOffset;
			int paddings = Padding.Horizontal + borders;
			Size o = new Size(0, m_rollerHeight + (m_bShowRollerTitle ? this.TitleHeight : 0) + borders);
			width -= paddings;
			if (width > 0)
				m_AutoCellSize = m_cellSize = new Size(width, GetOptimalCellSize().Height);
			Size gs = this.FullCellArea;
			SetDocument(m_rows, m_columns, gs.Height, gs.Width);
			o.Width = m_cellSize.Width + paddings;
			return o;
		}
		#endregion //Roller Layout

		#region Roller GetDataArea / DrawElement


		public override Rectangle ContentRectangle
		{
			get
			{
				// The title takes the top TitleHeight pixels, so content moves down and shrinks by
				// that much.
				if (this.m_bShowRollerTitle)
				{
					Rectangle a = base.ContentRectangle;
					int titleHeight = this.TitleHeight;
					a.Y += titleHeight;
					a.Height -= titleHeight;
					return a;
				}
				return base.ContentRectangle;
			}
		}

		internal override void DrawElement(UIPaintEventArgs e, Point pos)
		{
			if (m_isDisposed)
				return;
			// While scrolling, the selection is set to -1 for base drawing and then restored, so
			// base drawing sees no selected row.
			int iSel = m_selectedIndex;
			if (IsScrolling)
				m_selectedIndex = -1;
			if (m_bShowRollerTitle)
			{
				int titleHeight = TitleHeight;
				Size size = Size;
				size.Height = titleHeight;
				// The title is drawn only if the clip region starts above the bottom of the title
				// strip.
				if (e.Clip.Rectangle.Y < pos.Y + size.Height)
					this.TitleTemplate.DrawElement(e, pos, size);
			}
			base.DrawElement(e, pos);
			m_selectedIndex = iSel;
		}

		protected internal override void OnPaintBackground(UIPaintEventArgs e, Point p)
		{
			// Without a fill there is nothing to paint.
			if(m_actualDrawObjects.HasFill == false)
				return;

			// Only the area below the title is filled; the title template draws its own strip.
			if (m_bShowRollerTitle)
			{
				int titleHeight = TitleHeight;
				Rectangle rect = Bounds;
				rect.Y += titleHeight;
				rect.Height -= titleHeight;
				m_actualDrawObjects.FillRectangle(e, rect, p);
			}
			else
				base.OnPaintBackground(e, p);
		}
		#endregion // Roller GetDataArea / DrawElement

		#region Roller Notifications

		protected internal override void OnClick(UIMouseEventArgs e)
		{
			// Only enabled left clicks inside the content area count; the point is mapped to a row
			// index.
			if (Enabled && e.Button == MouseButtons.Left)
			{
				if (this.ContentRectangle.Contains(e.Location))
				{
					int index = PositionToIndex(e.ContentLocation, false);
					if (index != m_selectedIndex)
					{
						// An index outside the data is accepted only in loop mode, where Select
						// wraps it.
						if ((index >= 0 && index < base.DataObjectCount) || this.CanScrollInLoop())
						{
							// Set just around the call so the SelectedIndexChanged event reports a
							// mouse change, then reset.
							m_selectionAction = ChangeAction.Mouse;
							Select(index, false, 300);
							m_selectionAction = ChangeAction.None;
						}
					}
				}
			}
			// The base handler runs whether or not the selection changed.
			base.OnClick(e);
		}


		internal RollerBkgnd CreateRollerImage(int rollerHeight)
		{
			// The height left after borders and title is floored at a DPI-scaled 100: a height of
			// 300, border offset 2 and title 22 give 274. A new background is returned only if
			// that differs from m_rollerHeight and the theme produced a bitmap; otherwise null.
			int minHeight = Constants.DPIScaleY(100);
			rollerHeight -= 2 * BorderOffset;
			if (this.ShowRollerTitles)
				rollerHeight -= this.TitleHeight;
			if (rollerHeight < minHeight)
				rollerHeight = minHeight;
			if (m_rollerHeight != rollerHeight)
			{
				RollerBkgnd rImage = UIThemeManager.CurrentTheme.CreateRollerBkgnd(rollerHeight);
				if (rImage.RollerBmp != null)
				{
					return rImage;
				}
			}
			return null;
		}

		protected override void OnResize(Size newCtrlSize)
		{
			// A height that does not match the estimated one is first tried as a new background,
			// for parents other than UIRollerPanel. If that fails, the height is pinned back to
			// the estimate, container panels are resized to it, and base.OnResize is skipped.
			int ch = EstimatedRollerHeight;
			if (ch != newCtrlSize.Height)
			{
				if (Parent != null && !(Parent is UIRollerPanel))
				{
					RollerBkgnd rImage = this.CreateRollerImage(newCtrlSize.Height);
					if (rImage != null)
					{
						rImage.SetBrushImage(NormalBackground, false);
						NormalBackground.m_flags |= BrushFlags.ImageCreated;
						base.OnResize(newCtrlSize);
						return;
					}
				}
				m_layout.Height = ch;
				if (IsContainersPanel)
				{
					newCtrlSize.Height = ch;
					Resize(newCtrlSize);
				}
				return;
			}
			base.OnResize(newCtrlSize);
		}

		protected internal override void OnFontChanged(UIElement fontOwner, Font font)
		{
			// Template fonts are reset first; the size is recalculated only when there is data.
			m_templates.ResetFont();

			if (DataObjectCount != 0)
			{
				ResetAutoCellSize(false);
				if (IsLayoutSuspended)
				{
					SetFlags( ElementInternalFlags.LayoutUpdated | ElementInternalFlags.RecalculateBounds);
				}
				else
				{
					RecalculateSize(false);
					// The UIRollerPanel parent is rearranged now only when this roller's own font
					// changed and the roller still carries RearrangePanel.
					if (Parent != null && Parent is UIRollerPanel && (fontOwner == this) && HasFlags(ElementInternalFlags.RearrangePanel))
						((UIRollerPanel)Parent).Rearrange();
				}
			}
		}

		// roller - refresh image if DocumentSize changed too
		protected override void OnBackgroundChanged(object sender, UIBrushEventArgs e)
		{
			base.OnBackgroundChanged(sender, e);
			// A new border thickness or image makes the roller height follow the background image
			// height, then the size is recalculated or deferred.
			if ((e.Property & BrushProperty.BorderThickness) == BrushProperty.BorderThickness ||
				(e.Property & BrushProperty.Image) == BrushProperty.Image)
			{
				if (BackgroundImage != null)
					m_rollerHeight = BackgroundImage.Height;
				SetAutoSizeInvalid();
				if (IsLayoutSuspended)
				{
					SetFlags( ElementInternalFlags.RecalculateBounds);
				}
				else
				{
					RecalculateSize(false);
				}
			}
		}

		protected override void OnScrollPropertyChanged()
		{
			// The document is rebuilt and the scroll moved back to the selected row: cell height
			// 30 and index 4 give Y 120.
			Size gs = FullCellArea;
			SetDocument(m_rows, m_columns, gs.Height, gs.Width);
			if (SelectedIndex >= 0)
			{
				Point p = ScrollPosition;
				if (Orientation == System.Windows.Forms.Orientation.Vertical)
					p.Y = gs.Height * SelectedIndex;
				else
					p.X = gs.Width * SelectedIndex;
				if (ScrollPosition != p)
					ScrollPosition = p;
			}
			base.OnScrollPropertyChanged();
		}

		internal override Point ValidateScrollPosition(Point scrollPosition)
		{
			// Only non-loop scrolling is clamped: the cross axis to 0 and the main axis to between
			// 0 and the document minus grid size. The 0 check comes last, so a document smaller
			// than the grid still yields 0.
			if (CanScrollInLoop() == false)
			{
				if (this.Orientation == System.Windows.Forms.Orientation.Vertical)
				{
					scrollPosition.X = 0;
					int y = DocumentSize.Height - GridSize.Height;
					if (scrollPosition.Y > y)
						scrollPosition.Y = y;
					if (scrollPosition.Y < 0)
						scrollPosition.Y = 0;
				}
				else
				{
					scrollPosition.Y = 0;
					int x = DocumentSize.Width - GridSize.Width;
					if (scrollPosition.X > x)
						scrollPosition.X = x;
					if (scrollPosition.X < 0)
						scrollPosition.X = 0;
				}
			}

			return scrollPosition;
		}

		internal override bool SupportDynamicRows()
		{
			// The row count is always the data count, set in OnLayoutUpdated.
			return false;
		}

		// update m_columns and m_Rows
		// called from UIContainer and SetCellSize
		protected internal override void OnLayoutUpdated()
		{
			Size cellMinSize = this.CellMinimumSize;
			int dataObjectCount = DataObjectCount;
			int allowedVPadding = UIThemeManager.CurrentTheme.m_roller.VPadding;
			// Cleared first so the pending-update state is gone even though this method calls
			// Resize and SetDocument.
			ResetFlags(ElementInternalFlags.LayoutUpdated);

			Size oldSize = Size;
			// The top padding is forced to the theme's vertical padding; the other sides are kept.
			Padding = new Thickness(Padding.Left, allowedVPadding, Padding.Right, Padding.Bottom);
			m_rows = dataObjectCount;
			m_columns = 1;
			m_cellSize = GetOptimalCellSize();

			// With a fixed size, the cell width fills the client width minus padding and borders,
			// if more than 1 pixel remains.
			if (AutoSize == false)
			{
				int borders = 2 * BorderOffset;
				int cellWidth = Size.Width - (Padding.Horizontal + borders);
				if (cellWidth > 1)
				{
					m_cellSize.Width = cellWidth;
				}
			}
			else if (Parent != null && !Parent.HasFlags(ElementInternalFlags.IsRearranging))
			{
				if (Parent is UIRollerPanel)
				{
					Size newSize = EstimatedDataFitSize();
					if (oldSize != newSize)
						((UIRollerPanel)Parent).SetFlags(ElementInternalFlags.RearrangePanel);				// notify panel to recalculate size (resize after DesiredWidth will be fixed)
				}
				else if (Parent is UIPanel)
				{
					Size newSize = EstimatedDataFitSize();
					Resize(newSize);
				}
			}
			
			// Baseline is the middle of the roller area inside the vertical padding, and the
			// document is offset so a row centers on it. With height 200, padding 10 and
			// DPIScaleY(1) at 1, (200 - 20 - 1) / 2 = 89, so a 30-pixel row starts at 74.
			int baseline = (m_rollerHeight - 2 * allowedVPadding - Constants.DPIScaleY(1)) / 2;
			Size gs = FullCellArea;
			SetDocument(m_rows, m_columns, gs.Height, gs.Width, new Point(0, baseline - gs.Height / 2));
			if (dataObjectCount > 0)
			{
				int index = m_selectedIndex;
				// A negative selection is treated as the first item for positioning only.
				if (index < 0)
					index = 0;		// OnLayoutUpdate may be executed before roller is initialized
				Point scrollPoint = IndexToPosition(index);
				// The jump to the selected row is not animated.
				if (ScrollPosition != scrollPoint)
					SetScrollPosition(scrollPoint, 0);
			}
		}

		public override void ResetScrollPosition()
		{
			// With data, the roller returns to the origin, selects the first item and hides the
			// auto scrollers; without data, the base reset applies.
			if (DataObjectCount > 0)
			{
				SetScrollPosition(Point.Empty, ScrollType.None);
				if (SelectedIndex != 0)
					SelectedIndex = 0;
				HideAutoScrollers();
			}
			else
			{
				base.ResetScrollPosition();
			}
		}

		protected internal override void OnTouchScroll(UIScrollEventArgs e)
		{
			if (bOnTouchScrollLocked)
				return;
			bOnTouchScrollLocked = true;

			int iOldSelectedIndex = this.m_selectedIndex;

            bool bIsTap = false;

			if (e.Type == ScrollType.End || e.Type == ScrollType.UnInitialized)
			{	
				// Only at the end of a gesture: the selection is read from the final position,
				// wrapped by the item count, or set to -1 with no data. It is written to the field
				// before base.OnTouchScroll runs.
				this.m_selectedIndex = this.PositionToIndex(e.NewScrollPosition, true);

				this.m_selectedIndex = (this.DataObjectCount > 0) ? (m_selectedIndex % this.DataObjectCount) : -1;

				// A tap is an end with no movement, checked before the base handler runs.
				bIsTap = !this.Moved();
			}
						
			base.OnTouchScroll(e);


			if (e.Type == ScrollType.End || e.Type == ScrollType.UnInitialized)
			{
				if (bIsTap)
					Invalidate(SelectedIndex);
				if (iOldSelectedIndex != this.m_selectedIndex)
				{
					// The field is restored to the old index before Select, so the event reports
					// the pre-gesture index as old, and the scroll is not animated.
					int iSelectedIndex = this.m_selectedIndex;
					this.m_selectedIndex = iOldSelectedIndex;
					this.Select(iSelectedIndex, false, 0);
				}
			}
			bOnTouchScrollLocked = false;
		}
		#endregion // Roller Notifications

		#region Roller Serialization

		protected override bool ShouldSerializeScrollBarsVisibility()
		{
			// None is set by the constructor, so only other values are written.
			return ScrollBarsVisibility != 0;
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			// Base handling comes first. Unhandled Up and Down are marked handled here, and Left,
			// Right and Tab go to a UIRollerPanel parent.
			base.OnKeyDown(e);
			if(e.Handled == false)
			{
				if(e.KeyCode == System.Windows.Forms.Keys.Up || e.KeyCode == System.Windows.Forms.Keys.Down)
					e.Handled = true;
				else if(e.KeyCode == System.Windows.Forms.Keys.Left || e.KeyCode == System.Windows.Forms.Keys.Right || e.KeyCode == System.Windows.Forms.Keys.Tab)
				{
					if(Parent is UIRollerPanel)
						((UIRollerPanel)Parent).ProcessKeyDown(e);
				}
			}
		}
		#endregion // Roller Serialization


		#region Roller Appearance

		protected override void OnInitializeStyle(UIStyle style, string styleName)
		{
			base.OnInitializeStyle(style, styleName);
			// The style's background image decides the roller height.
			if (BackgroundImage != null)
				m_rollerHeight = BackgroundImage.Height;
		}

		protected override bool ShouldSerializePadding()
		{
			// Without a style, padding is always serialized; otherwise only when it differs from
			// the DPI-scaled theme padding.
			if (Style != null)
			{
				UIRollerStyle sRoller = Style.Theme.m_roller;
				int padding = sRoller.HPadding;
				int vpadding = sRoller.VPadding;
				return Padding != Constants.DPIScaleThickness(padding, vpadding, padding, vpadding);
			}
			return true;
		}

		protected override bool ShouldSerializeScrollBarsMode() {
			var mode = this.ScrollBarsMode;
			// Visible and Autohide count as defaults and are not serialized.
			return mode != ScrollBarsMode.Visible && mode != ScrollBarsMode.Autohide;
		}

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			Colors cols = style.DefaultColors;
			UIRollerStyle sRoller = style.Theme.m_roller;
			Image bkgImage = null;

			//background
			UIBrush b = p.Brush;
			// The border is removed and the theme background image is applied to the brush; its
			// height becomes the roller height.
			b.BorderThickness = 0;

			m_textAlignment = 0;
			if ((bkgImage = UIThemeManager.CurrentTheme.RollerBkgnd.SetBrushImage(b, true)) != null)
				m_rollerHeight = bkgImage.Height;
			this.Padding = new Thickness(sRoller.HPadding, sRoller.VPadding, sRoller.HPadding, sRoller.VPadding);

			//font
			UIText t = p.Text;
			t.Font = sRoller.Text;
			t.ForeColor = System.Drawing.Color.DimGray;

            // Adds element styles named Title and SelectedDataTemplate, each configured only if
            // AddElementStyle returns one.
            Debug.Assert(style != null);
            if (style != null)
            {
                UIStyle cstt;

                // add style template for Title
                if ((cstt= style.AddElementStyle("Title")) != null)
                {
                    p = cstt.UIBaseAppearance;
                    // The title gets 2 pixels of padding on the right and bottom only.
                    cstt.m_padding = new Thickness(0, 0, 2, 2);
                    cstt.m_textAlignment = 0;
                    p.Set(sRoller.TitleBackColor, Color.Transparent, sRoller.TitleColor);
                    p.Text.Font = sRoller.Title;
                }
                if ((cstt = style.AddElementStyle("SelectedDataTemplate")) != null)
                {
                    p = cstt.UIBaseAppearance;
                    cstt.m_textAlignment = 0;
                    p.Text.ForeColor = System.Drawing.Color.Black;
                }
            }

        }
        #endregion // Roller Appearance


        protected internal override void OnMouseWheel(UIMouseEventArgs e)
		{
			Point scrollPosition = ScrollPosition;
			// Each wheel delta of 120 moves one grid height, with positive values scrolling up: a
			// delta of 240 and a grid height of 40 move 80. Only the lower bound is clamped here.
			scrollPosition.Y -= (int)(e.Delta / 120f * GridSize.Height);
			if (scrollPosition.Y < 0)
				scrollPosition.Y = 0;
			SetScrollPosition(scrollPosition, ScrollType.None);
		}

		/// <summary>
		/// Hidden from the designer and from serialization; get and set pass straight to the base.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text { get { return base.Text; } set { base.Text = value; } }
	}
}
