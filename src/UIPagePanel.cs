using System;
using SWF = System.Windows.Forms;
using System.Drawing;
using Renvaren.Controls;
using Renvaren.UIElements.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Renvaren.UIElements
{
    /// <summary>
    /// Provides a container for UIElements where only one page is shown at the same time.
    /// New page can be shown swiping to the left/right or up/down according to the Orientation property.
    /// </summary>
	[Designer(typeof(Renvaren.UIElements.Design.UIPagePanelDesigner), typeof(IDesigner))]
	public class UIPagePanel : UIPanel
    {
        #region members

        SWF.Orientation m_orientation;
		int m_selectedPageIndex;

		#endregion //members
		#region constructors

		/// <summary>
		/// Creates a horizontal UIPagePanel
		/// </summary>
		public UIPagePanel()
		{
			m_allowedScrollDirection = ScrollDirection.Horizontal;
			ScrollBarsMode = ScrollBarsMode.Default;
			SnapMode = ScrollSnapMode.SnapToPage;
			ScrollBarsVisibility = SWF.ScrollBars.Horizontal;
		}

		/// <summary>
		/// Creates a horizontal UIPagePanel with given scrollview
		/// </summary>
		/// <param name="src">Scrollview</param>
		public UIPagePanel(UIScrollView src)
			: base(src)
		{
			m_allowedScrollDirection = ScrollDirection.Horizontal;
			ScrollBarsMode = ScrollBarsMode.Default;
			SnapMode = ScrollSnapMode.SnapToPage;
			ScrollBarsVisibility = SWF.ScrollBars.Horizontal;
		}

		#endregion //constructors
		#region properties

        /// <summary>
        /// Horizontal is the value set by both constructors, so only other values are serialized.
        /// </summary>
        protected override bool ShouldSerializeAllowedScrollDirection()
        {
            return m_allowedScrollDirection != ScrollDirection.Horizontal;
        }

        /// <summary>
        /// Gets/sets the orientation of the UIPagePanel.
        /// </summary>
        public SWF.Orientation Orientation
        {
			get
			{
				return m_orientation;
			}
			set
			{
				// Switching orientation resets the scroll to the origin and forces a rearrange,
				// because page offsets lie on a different axis afterwards. The selected index
				// returns to the first page to match.
				if (m_orientation != value)
				{
					SetFlags(ElementInternalFlags.RearrangePanel);
					m_orientation = value;

					if (m_orientation == SWF.Orientation.Horizontal)
					{
						// The larger bottom padding leaves room for the horizontal scroll bar.
						Padding = new Thickness(5, 5, 5, 12); //otherwise scrollbar will intercept touch over UIElements
						m_allowedScrollDirection = ScrollDirection.Horizontal;
						ScrollBarsVisibility = SWF.ScrollBars.Horizontal;
					}
					else
					{
						// The larger right padding leaves room for the vertical scroll bar.
						Padding = new Thickness(5, 5, 12, 5); //otherwise scrollbar will intercept touch over UIElements
						m_allowedScrollDirection = ScrollDirection.Vertical;
						ScrollBarsVisibility = SWF.ScrollBars.Vertical;
					}

					if (Children.Count > 0)
					{
						foreach (UIElement ctrl in Children)
						{
							SetDefaultChildBehavior(ctrl);
						}
					}

					// Page offsets from the old axis would be meaningless on the new one.
					SilentScrollPositionChange(Point.Empty);
					m_selectedPageIndex = 0;

                    Rearrange();
				}
			}
		}

        /// <summary>
        /// Gets the number of pages in the UIPagePanel.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int PageCount
        {
			get
			{
				// This includes one extra empty slot when AllowNewPage is set, so it can be one
				// more than Children.Count.
				return (Children.Count + (AllowNewPage ? 1 : 0));
			}
		}

        /// <summary>
        /// Gets/sets the index of the current page.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlIgnore]
        public int SelectedPageIndex
        {
			get
			{
				return m_selectedPageIndex;
			}
			set
			{
				// Valid values run from 0 to PageCount - 1. Setting the value jumps without
				// animation and does not raise SelectedPageIndexChanged.
				if (value < 0) throw new ArgumentException("SelectedPageIndex must be 0 or higher.");
				if (value >= PageCount) throw new ArgumentException("SelectedPageIndex must be less then PageCount.");

				SelectPage(value, 0);
			}
		}

        /// <summary>
        /// Gets the reference to the current page object.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public UIElement SelectedPage
        {
			get
			{
				// The selected index may point at the extra AllowNewPage slot, which has no child,
				// so this returns null there.
				if (m_selectedPageIndex >= 0 && m_selectedPageIndex < Children.Count)
					return Children[m_selectedPageIndex];
				else
					return null;
			}
		}

		/// <summary>
		/// Maps the current scroll offset to a page by integer division, so a partly scrolled
		/// position rounds down. With a content width of 300 and ScrollPosition.X of 650 this gives
		/// page 2. An empty ContentRectangle yields page 0 rather than dividing by zero.
		/// </summary>
		private int ScrollPosToIndex()
		{
			int sliceLength;
			if (m_orientation == SWF.Orientation.Horizontal)
			{
				Rectangle rect = ContentRectangle;
				sliceLength = rect.Width; 
				if (sliceLength <= 0) return 0; //UIElement will be rearranged later and PagePanel.ContentRectangle will be empty for now
				return ScrollPosition.X / sliceLength;
			}
			else
			{
				Rectangle rect = ContentRectangle;
				sliceLength = rect.Height; 
				if (sliceLength <= 0) return 0; //UIElement will be rearranged later and PagePanel.ContentRectangle will be empty for now
				return ScrollPosition.Y / sliceLength;
			}
		}


		private bool AllowNewPage { get; set; }

		#endregion //properties
		#region Methods

		/// <summary>
		/// Change to the next page of the pagepanel with animations.
		/// </summary>
		/// <returns>Returns false if already selected the last page.</returns>
		public bool ShowNextPage()
		{
			// The default animation value is 300 ms.
			return AnimatePageExchange(1, 300);
		}

        /// <summary>
        /// Change to the next page of the pagepanel with animations.
        /// </summary>
        /// <param name="animationDelay">Delay between different frames of the smooth animation, in milliseconds</param>
        /// <returns>Returns false if already selected the last page.</returns>
        public bool ShowNextPage(int animationDelay)
        {
            return AnimatePageExchange(1, animationDelay);
        }

        /// <summary>
        /// Changes to the previous page of the pagepanel with animations.
        /// </summary>
        /// <returns>Returns false if already selected the first page.</returns>
        public bool ShowPreviousPage()
		{
			return AnimatePageExchange(-1, 300);
		}

        /// <summary>
        /// Changes to the previous page of the pagepanel with animations.
        /// </summary>
        /// <param name="animationDelay">Delay between different frames of the smooth animation, in milliseconds</param>
        /// <returns>Returns false if already selected the first page.</returns>
        public bool ShowPreviousPage(int animationDelay)
        {
            return AnimatePageExchange(-1, animationDelay);
        }

        /// <summary>
        /// Shows specified page panel with animations.
        /// </summary>
        /// <param name="pageIndex">Page to show.</param>
        /// <returns>Returns false if page already selected or if index is out of range.</returns>
        public bool ShowPage(int pageIndex)
		{
			// The request is turned into a relative move. Going from page 1 to page 3 gives an
			// offset of 2. Range checks happen in AnimatePageExchange.
			int offset = pageIndex - SelectedPageIndex;
			return AnimatePageExchange(offset, 300);
		}

        /// <summary>
        /// Shows specified page panel with animations.
        /// </summary>
        /// <param name="pageIndex">Page to show.</param>
        /// <param name="animationDelay">Delay between different frames of the smooth animation, in milliseconds</param>
        /// <returns>Returns false if page already selected or if index is out of range.</returns>
        public bool ShowPage(int pageIndex, int animationDelay)
        {
            int offset = pageIndex - SelectedPageIndex;
            return AnimatePageExchange(offset, animationDelay);
        }

		/// <summary>
		/// Scrolls so that the given page fills the content area and records it as selected. Only
		/// the scroll axis of the current orientation changes; the other coordinate keeps its
		/// value. With a content width of 300, page 3 scrolls to X = 900. This never raises
		/// SelectedPageIndexChanged.
		/// </summary>
		private void SelectPage(int pageIndex, int animationDelay)
		{
			Point xy = ScrollPosition;
			if (m_orientation == SWF.Orientation.Horizontal)
			{
				int sliceLength = (ContentRectangle.Width);
				xy.X = pageIndex * sliceLength;
			}
			else
			{
				int sliceLength = ContentRectangle.Height;
				xy.Y = pageIndex * sliceLength;
			}

			SetScrollPosition(xy, animationDelay);
			m_selectedPageIndex = pageIndex;
		}

		private bool AnimatePageExchange(int iMoveOffset, int animationDelay)
		{
			int iCurrentPage = SelectedPageIndex;
            int iNewPage = iCurrentPage + iMoveOffset;
			// Returns false for a target outside 0 to PageCount - 1 or for an offset of zero. In
			// those cases nothing is hidden, updated or scrolled.
			if (iNewPage < 0 || iNewPage >= PageCount || iCurrentPage == iNewPage)
				return false;
            
			// Auto-scrollers are hidden and the container is updated before the animated scroll
			// starts.
			HideAutoScrollers();

            ElementContainer.Update();
            SelectPage(iNewPage, animationDelay);
            return true;
		}

		/// <summary>
		/// Used when AutomationPeer is forcing focus to another panel. 
		/// Selects the page that holds the given child.
		/// </summary>
		/// <param name="children">The child page to show.</param>
        /// <returns>Specifies whether the children control is a page and therefore visible.</returns>
		internal bool EnsureVisiblePanel(UIElement children)
		{
			int index = Children.IndexOf(children);
            // Returns false both for an element that is not a direct child and for the page that
            // is already selected. The switch is immediate.
            if (index >= 0 && index != m_selectedPageIndex) {
                SelectPage(index, 0);
                return true;
            }
            return false;
		}

		#endregion //methods
		#region internal

        /// <summary>
        /// Fires after a child control is added to the Children collection.
        /// </summary>
        /// <param name="e">A UIElementIndexEventArgs that contains data about the update.</param>
		protected internal override void OnControlAdded(UIElementIndexEventArgs e)
		{
			base.OnControlAdded(e);

			// An insert at or before the selected index shifts the selected child one place up, so
			// the index follows it and the same page stays shown.
			if (e.Index <= SelectedPageIndex)
			{
				if (SelectedPageIndex < PageCount - 1)
					SelectedPageIndex++;
			}
		}

        /// <summary>
        /// Fires after a child control is removed from the Children collection.
        /// </summary>
        /// <param name="e">A UIElementIndexEventArgs that contains data about the update.</param>
		protected internal override void OnControlRemoved(UIElementIndexEventArgs e)
		{
			base.OnControlRemoved(e);

			// While disposing, the index is reset without scrolling.
			if (m_isDisposed)
			{
				m_selectedPageIndex = 0;
			}
			else if (PageCount == 0)
			{
				m_selectedPageIndex = 0;
			}
			else
			{
				// A removal before the selected page shifts it one place down.
				if (e.Index < SelectedPageIndex)
				{
					if (SelectedPageIndex > 0)
						SelectedPageIndex--;
				}

				// Clamps the index when the last page was removed while selected, keeping it below
				// PageCount.
				if (SelectedPageIndex >= PageCount)
				{
					if (PageCount > 0)
						SelectedPageIndex = PageCount - 1;
					else
						SelectedPageIndex = 0;
				}
			}
		}


        /// <summary>
        /// Fires after a child control's position is changed.
        /// </summary>
        /// <param name="e">A UIElementIndexEventArgs that contains data about the update.</param>
		protected internal override void OnChildIndexChanged(UIElementIndexEventArgs e)
		{
			base.OnChildIndexChanged(e);

			// e.Index holds the old position, and the child's current index is the new one. The
			// branches below keep the index on the same child that was selected before the move.
			int fromInd = e.Index;
			int toInd = Children.GetChildIndex(e.Element);

			// A child moved from before the selection to after it shifts the selected child one
			// place down.
			if (fromInd < SelectedPageIndex && toInd >= SelectedPageIndex)
			{
				if (SelectedPageIndex > 0)
					SelectedPageIndex--;
			}
			else if (fromInd > SelectedPageIndex && toInd <= SelectedPageIndex)
			{
				if (SelectedPageIndex < PageCount - 1)
					SelectedPageIndex++;
			}
			else if (fromInd == SelectedPageIndex && toInd < SelectedPageIndex)
			{
				SelectedPageIndex = toInd;
			}
			else if (fromInd == SelectedPageIndex && toInd > SelectedPageIndex)
			{
				SelectedPageIndex = toInd;
			}
		}

		/// <summary>
		/// Occurs after a user scroll.
		/// </summary>
		protected internal override void OnTouchScroll(UIScrollEventArgs e)
		{
			base.OnTouchScroll(e);

			// The page is resolved only when the gesture finishes, not on every intermediate
			// scroll step.
			if (e.Type == ScrollType.End || e.Type == 0)
			{
				int iCurrentPageIndex = m_selectedPageIndex;

				// The field is written directly, without SelectPage, so the snapped scroll
				// position is left as the scroll view placed it.
				m_selectedPageIndex = ScrollPosToIndex();
				if (iCurrentPageIndex != m_selectedPageIndex)
				{
					// Focus moves only when the index maps to a real child. A panel gets its first
					// focusable descendant; any other element takes focus itself.
					if (m_selectedPageIndex >= 0 && m_selectedPageIndex < Children.Count)
					{
						UIElement ctl = Children[m_selectedPageIndex];
						if (ctl is UIPanel)
							ctl.SelectNextControl(null, true, true, true, false, false);
						else
							ctl.Focus();
					}

					// The event fires only when a touch scroll ends on a different page.
					// Programmatic changes never raise it.
					OnSelectedPageIndexChanged(new SelectedIndexChangedEventArgs(m_selectedPageIndex, iCurrentPageIndex, ChangeAction.None));
				}
			}
		}

        /// <summary>
        /// Occurs when the global scroll property, like ScrollBarsVisibility, is changed.
        /// </summary>
        protected override void OnScrollPropertyChanged()
        {
            base.OnScrollPropertyChanged();
            // A change to the scroll bars can change ContentRectangle, so the scroll position is
            // realigned to the selected page.
            SelectPage(m_selectedPageIndex, 0);
        }

		/// <summary>
		/// Selects the next control as specified by ctl, forward, tabStopOnly, nested, wrap and allowOutsideControls parameters.
		/// </summary>
        /// <param name="ctl">Control to start the search with. Can be null.</param>
        /// <param name="forward">Specifies if the search should be forward (if true) or backwards (if false) in the Children collection.</param>
        /// <param name="tabStopOnly">Specifies whether only controls who have TabStop = true are taken into account.</param>
        /// <param name="nested">Specifies whether nested UIPanels are taken into account.</param>
        /// <param name="wrap">Sets if the selction should wrap around the top or bottom of the children collection.</param>
        /// <param name="allowOutsideControls">Allow processing of parent and siblings.</param>
        /// <returns>If the next control was selected.</returns>
		public override bool SelectNextControl(UIElement ctl, bool forward, bool tabStopOnly, bool nested, bool wrap, bool allowOutsideControls)
		{
			if (!m_isDisposed)
			{
				// Focus navigation stays inside the selected page first. When that page is the
				// starting control or there is none, the search moves to the logical parent, then
				// to the hosting Windows Forms control's parent.
				if (SelectedPage != null && SelectedPage != ctl)
					return SelectedPage.SelectNextControl(ctl, forward, tabStopOnly, nested, wrap, allowOutsideControls);
				else if (m_parent != null)
					return m_parent.SelectNextControl(this, forward, tabStopOnly, nested, wrap, allowOutsideControls);
				else if (m_control != null)
				{
					if (allowOutsideControls)
					{
						SWF.Control p = m_control.Parent;
						if (p != null && p.SelectNextControl(m_control, forward, tabStopOnly, nested, wrap))
							return true;
					}
					// With wrap set, the search restarts inside the hosting panel, with wrap and
					// outside controls turned off so the call cannot recurse outward.
					if (wrap)
					{
                        if ((this.m_control.m_elementCtrl as UIPanel)?.SelectNextControl(null, forward, tabStopOnly, nested, false, false) == true)
							return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Sets the default behavior for children elements.
        /// </summary>
        /// <param name="element">The child element to set the layout behavior for.</param>
		internal override void SetDefaultChildBehavior(UIElement element)
		{
			// Every page is sized by its parent instead of keeping its own bounds.
			element.SetLayoutBehavior(LayoutBehaviorRules.Sizeable);
		}

        /// <summary>
        /// Initializes the layout for the given element.
        /// </summary>
        /// <param name="element">The element to initialize the layout for.</param>
		internal override void InitChildLayout(UIElement element)
		{
			// Any stored layout is cleared, because page placement depends only on the child's
			// index.
			element.m_layout = ElementLayout.Empty;
		}

        /// <summary>
        /// Gets rectangle coordinates and size relative to parent's client area
        /// </summary>
        /// <param name="ctrl">Control to get rectangle</param>
        /// <returns>Rectangle on parent's client area</returns>
        protected internal override Rectangle GetElementArea(UIElement ctrl)
		{
			if (IsScroller(ctrl))
			{
				return base.GetElementArea(ctrl);
			}
			else
			{
				int ind = Children.IndexOf(ctrl);
				if (ind >= 0)
				{
					// This must stay in step with OnRearrange and SelectPage. Page i starts i page
					// lengths from the content origin along the scroll axis.
					Rectangle ctrlRect = ContentRectangle;
					if (Orientation == SWF.Orientation.Vertical)
					{
						ctrlRect.Y += ind * ctrlRect.Height;
					}
					else
					{ 
						ctrlRect.X += ind * ctrlRect.Width;
					}
				
					return ctrlRect;
				}
				else
					return Rectangle.Empty;
			}
		}

		/// <summary>
		/// Child position is always implicit
		/// </summary>
        internal override bool ChildPositionChanged(UIElement ctrl)
		{
			// Positions are derived from the child's index, so a position change requested by a
			// child never triggers a rearrange here.
			return false;
		}

        /// <summary>
        /// Repositions and resizes all child elements in the PagePanel.
        /// </summary>
        /// <param name="contentSize">The total size of the content.</param>
        /// <returns>The total size of the content after recalculation.</returns>
        protected override Size OnRearrange(Size contentSize)
		{
            // Pages are laid out edge to edge along the scroll axis, each sized to the full
            // ContentRectangle. The returned content size is one page size times PageCount, so the
            // extra slot for AllowNewPage is included. Three children at width 300 give a content
            // width of 900, or 1200 with AllowNewPage.
            if (Children == null || Children.Count == 0)
                return Size.Empty;
		
			Rectangle slice = Rectangle.Empty;

            Rectangle rect = ContentRectangle;
			contentSize = rect.Size;
			slice.Size = contentSize;

			if (Orientation == SWF.Orientation.Vertical)
			{
                foreach (UIElement element in Children)
                {
                    element.RecalculateBounds(slice, false);
                    slice.Y += contentSize.Height;
                }

				// The count includes the empty slot for AllowNewPage, so the scroll range matches
				// PageCount.
				contentSize.Height *= Children.Count + (AllowNewPage ? 1 : 0);
			}
			else
			{
                foreach (UIElement element in Children)
                {
                    element.RecalculateBounds(slice, false);
                    slice.X += contentSize.Width;
                }

				contentSize.Width *= Children.Count + (AllowNewPage ? 1 : 0);
			}
			return contentSize;
		}

        /// <summary>
        /// This matches the default set by the constructors.
        /// </summary>
        protected override bool ShouldSerializeScrollBarsVisibility()
        {
            return ScrollBarsVisibility != SWF.ScrollBars.Horizontal;
        }

        protected override bool ShouldSerializeScrollBarsMode()
        {
            return ScrollBarsMode != ScrollBarsMode.Default;
        }

        /// <summary>
        /// Occurs when the SelectedPageIndex property value changed due to a user scroll.
        /// </summary>
		public event SelectedIndexChangedEventHandler SelectedPageIndexChanged;

        /// <summary>
        /// Fires the SelectedPageIndexChanged event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
		protected virtual void OnSelectedPageIndexChanged(SelectedIndexChangedEventArgs e)
		{
			if (SelectedPageIndexChanged != null)
				SelectedPageIndexChanged(this, e);
		}

		#endregion //internal

        internal override void SetDefaultAppearance(UIElementAppearance p, Renvaren.UIElements.Themes.UIStyle style)
        {
            base.SetDefaultAppearance(p, style);
            // This matches the padding that the Orientation setter uses for horizontal
            // orientation.
            Padding = new Thickness(5, 5, 5, 12);
        }
	}

}
