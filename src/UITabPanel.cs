/*
 * A panel that shows one page of its collection at a time, with a toolbar that is built on first
 * use and whose items act as the tabs, one per page at the same index. UITabPageCollection keeps
 * the pages in an ArrayList and calls back into OnInsertTabPage and OnRemoveTabPage after each
 * change. Those methods wire the page's events, add it as a child, insert or remove its toolbar
 * item, and keep the selected index in range. Every selection goes through the private Select. It
 * raises the changing event, then swaps page visibility or runs an exchange animation, then
 * updates the toolbar's selected index and raises the changed event. Layout comes from
 * TabPagesMode and TabPagesSize: the toolbar docks to one edge with that thickness, and the pages
 * are inset from that edge by the same amount.
 */
namespace Renvaren.UIElements
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Drawing.Design;
	using System.Xml.Serialization;
	using Renvaren.UIElements.Effects;
	using Renvaren.UIElements.Design;

	[System.ComponentModel.DesignerAttribute(typeof(UITabPanelDesigner), typeof(IDesigner))]
	public class UITabPanel : UIPanel
	{
		#region constructors
		/// <summary>
		/// The collection is given this panel as its owner, so every insert and removal calls back
		/// into OnInsertTabPage and OnRemoveTabPage.
		/// </summary>
		public UITabPanel() : base()
		{
			this.m_tabPages = new UITabPageCollection(this);
			EnableScroll = false;
		}
		#endregion
		#region dispose
		/// <summary>
		/// Unhooks the selection handlers from the toolbar before the base dispose runs, and clears
		/// the reference afterwards.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && this.m_toolbar != null)
			{
				this.m_toolbar.SelectedIndexChanging -= new SelectedIndexChangingEventHandler( OnToolbarSelectedIndexChanging );
				this.m_toolbar.SelectedIndexChanged -= new EventHandler( OnToolbarSelectedIndexChanged );
			}
			base.Dispose (disposing);
			this.m_toolbar = null;
		}
		#endregion
		#region scaling
		/// <summary>
		/// Only the width factor scales the toolbar thickness, even for vertical placements, and
		/// the result is truncated toward zero: 26 with a factor of 1.5 gives 39, and with 1.25
		/// gives 32.
		/// </summary>
		protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
		{
			this.m_toolbarSize = (int) (factor.Width * this.m_toolbarSize);
			base.ScaleElement (factor, specified);
		}
		#endregion

		#region atributes

		/// <summary>
		/// Gets the UIToolBar associated with the element.
		/// </summary>
		[Category( "TabPages" )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		[FilterElement( "Renvaren.UIElements.Design.FilterUITabPanelToolbar" )]
		public UIToolBar Toolbar
		{
			// Builds the toolbar on first access. Its layout and orientation follow the current
			// TabPagesMode, its selection and item-property events are routed back into this
			// panel, and it is added as a child and sent to the back of the z-order.
			get
			{
				if( this.m_toolbar == null )
				{
					this.m_toolbar = this.CreateToolbar();
					this.m_toolbar.Layout = this.GetToolbarLayout();
					this.m_toolbar.SelectedIndexChanging += new SelectedIndexChangingEventHandler( OnToolbarSelectedIndexChanging );
					this.m_toolbar.SelectedIndexChanged += new EventHandler( OnToolbarSelectedIndexChanged );
					this.m_toolbar.ItemPropertyChanged += new BarItemPropertyChangedEventHandler(this.OnToolbarItemPropertyChanged);
					this.m_toolbar.Orientation = (this.m_tabPagesMode == UITabPanelMode.Left || this.m_tabPagesMode == UITabPanelMode.Right)? Orientation.Vertical: Orientation.Horizontal;
					this.Children.Add( this.m_toolbar );
					this.m_toolbar.SendToBack();
				}
				return this.m_toolbar;
			}
		}

		/// <summary>
		/// Gets the UITabTollBarItem collection associated with the toolbar.
		/// </summary>
		[Category( "Items" )]
		[XmlIgnore()]
		[Editor(typeof(Renvaren.UIElements.Design.UIBarItemCollectionEditor), typeof(UITypeEditor))]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public UIBaseButtonBar.UIBarItemCollection Tabs
		{
			// Both branches return the toolbar's items; going through Toolbar creates the toolbar
			// when none exists yet.
			get { return this.m_toolbar != null? this.m_toolbar.Items: this.Toolbar.Items; }
		}

		/// <summary>
		/// Gets the UITabPage collection associated with the element.
		/// </summary>
		[Category( "TabPages" )]
		[Description( "UITabPage collection associated with the element." )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public UITabPageCollection TabPages
		{
			get { return this.m_tabPages; }
		}
        
		/// <summary>
		/// Gets or sets the location of the tabs.
		/// </summary>
		/// <remarks>The default tab placement is Top.</remarks>
		[Category( "TabPages" )]
		[Description( "" )]
		[XmlAttribute]
		[DefaultValue( UITabPanelMode.Top )]
		public UITabPanelMode TabPagesMode
		{
			get { return this.m_tabPagesMode; }
			set
			{
				// Relayout runs only on a real change, and it re-places the toolbar and every
				// page.
				if( value != this.m_tabPagesMode )
				{
					this.m_tabPagesMode = value;
					this.LayoutTabPanel();
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of tab pages.
		/// </summary>
		/// <remarks>The default size is 26.</remarks>
		[Category( "TabPages" )]
		[Description( "" )]
		[XmlAttribute]
		public int TabPagesSize
		{
			get { return this.m_toolbarSize; }
			set
			{
				if( value != this.m_toolbarSize )
				{
					this.m_toolbarSize = value;
					this.LayoutTabPanel();
				}
			}
		}

		/// <summary>
		/// Component-model serialization check: the size is written only when it differs from 26 as
		/// scaled by Constants.DPIScaleX.
		/// </summary>
		protected bool ShouldSerializeTabPagesSize()
		{
			return (this.m_toolbarSize != Constants.DPIScaleX(26));
		}

		/// <summary>
		/// Gets or sets the way how the tab pages are shown and hidden.
		/// </summary>
		/// <remarks>The default value is UITabPagesShowMode.Push.</remarks>
		[Category( "TabPages" )]
		[Description( "" )]
		[XmlAttribute]
		[DefaultValue( UITabPagesShowMode.Push )]
		public UITabPagesShowMode TabPagesShowMode
		{
			get { return this.m_tabPagesShowMode; }
			set { this.m_tabPagesShowMode = value; }
		}

		/// <summary>
		/// Gets or sets the duration of the showing and hiding of tab pages animation.
		/// </summary>
		/// <remarks>The default time is 200 ms.</remarks>
		[Category( "TabPages" )]
		[Description( "" )]
		[XmlAttribute]
		[DefaultValue( 200 )]
		public int TabPagesAnimationDuration
		{
			get { return this.m_animationDuration; }
			set { this.m_animationDuration = value; }
		}

		/// <summary>
		/// Enables or disables the tab page change by swiping the element.
		/// </summary>
		/// <remarks>The default value is true.</remarks>
		[Category( "TabPages" )]
		[Description( "" )]
		[XmlAttribute]
		[DefaultValue( true )]
		public bool TabPagesGesturesEnabled
		{
			get { return this.m_gesturesEnabled; }
			set { this.m_gesturesEnabled = value; }
		}

		/// <summary>
		/// Gets or sets the zero-based index of the currently selected tab page.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int SelectedIndex
		{
			get { return this.m_selectedIndex; }
			// Goes through Select without animation or force, but with the changing event. Setting
			// the current index therefore does nothing, and an out-of-range value is clamped to
			// the first or last page.
			set { Select( value, false, false, true ); }
		}

		/// <summary>
		/// Gets or sets the currently selected tab page.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public UITabPage SelectedPage
		{
			// Returns null while nothing is selected (index -1) or when the index lies outside the
			// collection.
			get { return (((this.m_selectedIndex >= 0) && (this.m_selectedIndex < this.TabPages.Count)))? this.TabPages[this.m_selectedIndex]: null; }
			set
			{
				// Compares by reference; a page that is not in the collection gives index -1 and
				// is ignored.
				if( (object)value != (object)this.SelectedPage )
				{
					int index = this.TabPages.IndexOf( value );

					if( index >= 0 )
					{
						this.Select( index, false, false, true );
					}
				}
			}
		}

		#endregion

		#region methodes

		/// <summary>
		/// Called once, by the Toolbar getter; a subclass can return another toolbar, which that
		/// getter then configures and wires.
		/// </summary>
		protected virtual UIToolBar CreateToolbar()
		{
			return new UIToolBar();
		}

		/// <summary>
		/// Selects the tab page with the given zero-based index.
		/// </summary>
		/// <param name="index">Index of the page.</param>
		/// <param name="animate">Determines whether an animation (with effect set in TabPagesShowMode) should be applied when selecting the tab page.</param>
		public void Select( int index, bool animate)
		{
			// Public selection always raises the changing event and never forces a reselect of the
			// current index.
			this.Select (index, animate, false, true);
		}

		/// <summary>
		/// force shows the page at the index even when the index is unchanged, as after the
		/// selected page was removed; changingEvent is false when the toolbar has already raised
		/// the changing event for this switch.
		/// </summary>
		private void Select( int index, bool animate, bool force, bool changingEvent)
        {
			// Nothing happens on an unchanged index without force or on an empty collection;
			// otherwise an out-of-range index is clamped, so -5 selects page 0 and 9 with 4 pages
			// selects page 3.
			if( (index != this.m_selectedIndex || force) && this.m_tabPages.Count > 0)
			{
				if( index < 0)
					index = 0;
				else
				if( index >= this.m_tabPages.Count)
					index = this.m_tabPages.Count - 1;

				// A hidden tab cannot be selected: the request is dropped, leaving the page, the
				// selection and the toolbar as they were. Tab and page share an index because each
				// page's toolbar item is inserted at the page's own index.
				if (!this.Toolbar.Items[index].Visible)
					return;

				if( changingEvent)
				{
					// The arguments carry the new and old index; a handler that sets Cancel stops
					// the switch before any page changes.
					SelectedIndexChangingEventArgs args = new SelectedIndexChangingEventArgs( index, this.m_selectedIndex, ChangeAction.None );
					this.OnSelectedIndexChanging( args );

					if( args.Cancel )
					{
						return;
					}
				}

				UITabPage newPage = (index >= 0)? this.m_tabPages[index]: null;

				// change layout before showing
				if( newPage != null)
					newPage.Layout = this.GetTabPageLayout();
					
				// oldPage is null for a forced reselect of the same index, or when the old index
				// is -1 or past the end after a removal; then only the new page is shown.
				UITabPage oldPage = (this.m_selectedIndex != index && this.m_selectedIndex >= 0 && this.m_selectedIndex < this.m_tabPages.Count)? this.m_tabPages[this.m_selectedIndex]: null;

				// The direction comes from comparing the indexes; coming from -1, the new index is
				// always greater, so the effect moves forward.
				AnimationEffect type = animate? GetAnimationEffect (this.m_selectedIndex, index): AnimationEffect.None;

				// Animates only when both pages exist; otherwise visibility flips at once.
				if( type != AnimationEffect.None && newPage != null && oldPage != null)
				{
					UIAnimation.Exchange( oldPage, newPage, type, this.m_animationMath, this.m_animationDuration );
				}
				else
				{
					if( newPage != null)
						newPage.Visible = true;
					if( oldPage != null)
						oldPage.Visible = false;
				}
				if( newPage != null)
				    newPage.BringToFront();
				// The field is set before Toolbar.SelectedIndex. If the toolbar then raises its
				// changed event, the re-entrant Select sees an unchanged index and returns at its
				// first check.
				this.m_selectedIndex = index;

				this.Toolbar.SelectedIndex = index;
				this.OnSelectedIndexChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Show mode never animates, and any unlisted mode gives None. Top and None placements use
		/// horizontal effects; every other placement uses vertical ones. A higher or equal new
		/// index gives Left or Up, a lower one gives Right or Down. Example: Cover with tabs on the
		/// left, going from page 3 to page 1, gives CoverDown.
		/// </summary>
		private AnimationEffect GetAnimationEffect(int oldIndex, int newIndex)
		{
			AnimationEffect animType = AnimationEffect.None;

			switch (TabPagesShowMode)
			{
				case UITabPagesShowMode.Show:
					return AnimationEffect.None;
				case UITabPagesShowMode.Push:
					if ((TabPagesMode == UITabPanelMode.Top) || (TabPagesMode == UITabPanelMode.None))
					{
						if(newIndex >= oldIndex)					
					    	return AnimationEffect.PushLeft;
						else
							return AnimationEffect.PushRight;
					}
					else
					{
						if(newIndex >= oldIndex)					
							return AnimationEffect.PushUp;
						else
							return AnimationEffect.PushDown;
					}
				case UITabPagesShowMode.Cover:
					if ((TabPagesMode == UITabPanelMode.Top) || (TabPagesMode == UITabPanelMode.None))
					{
						if(newIndex >= oldIndex)					
					    	return AnimationEffect.CoverLeft;
						else
							return AnimationEffect.CoverRight;
					}
					else
					{
						if(newIndex >= oldIndex)					
					    	return AnimationEffect.CoverUp;
						else
							return AnimationEffect.CoverDown;
					}
				default:
					break;
			}
			return animType;
		}

		#endregion

		#region events

		[Category( "Behavior" )]
		[Description( "Occurs whenever the 'SelectedIndex' property for this control is changing." )]
		public event SelectedIndexChangingEventHandler SelectedIndexChanging;

		/// <summary>
		/// Also reached from the toolbar's own changing event through
		/// OnToolbarSelectedIndexChanging. That is why a switch started from the toolbar calls
		/// Select with changingEvent false.
		/// </summary>
		protected virtual void OnSelectedIndexChanging( SelectedIndexChangingEventArgs e )
		{
			if( this.SelectedIndexChanging != null)
			{
				this.SelectedIndexChanging( this, e );
			}
		}

		[Category( "Behavior" )]
		[Description( "Occurs whenever the 'SelectedIndex' property for this control changes." )]
		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// Raised after both the field and the toolbar are updated, and also when hiding the last
		/// visible tab clears the selection to -1.
		/// </summary>
		protected virtual void OnSelectedIndexChanged( EventArgs e )
		{
			if( this.SelectedIndexChanged != null)
			{
				this.SelectedIndexChanged( this, e );
			}
		}

		/// <summary>
		/// Reacts only to Visible changes. When the selected tab is hidden, the first visible tab
		/// after it is selected, or else the nearest visible one before it. Example: four tabs,
		/// page 2 selected and tab 3 hidden; hiding tab 2 selects page 1. When a tab becomes
		/// visible while nothing is selected, that tab is selected.
		/// </summary>
		private void OnToolbarItemPropertyChanged(object sender, BarItemPropertyChangedEventArgs e)
		{
			if (e.PropertyName == BarItemPropertyName.Visible)
			{
				UIBaseButtonBar.UIBarItemCollection items = Toolbar.Items;
				int itemIndex = items.IndexOf(e.Item);

				if (!e.Item.Visible)
				{
					if ((itemIndex == m_selectedIndex) && (itemIndex >= 0))
					{
						// i holds the item count; j scans forward from the tab just after the
						// hidden one.
						for (int i = items.Count, j = itemIndex + 1; j < i; j++)
						{
							if (items[j].Visible)
							{
								Select(j, false);
								return;
							}
						}

						for (int i = itemIndex - 1; i >= 0; i--)
						{
							if (items[i].Visible)
							{
								Select(i, false);
								return;
							}
						}

						// Reached only when no other tab is visible. The page is hidden and the
						// index cleared by hand, because Select clamps -1 to 0 and cannot express
						// an empty selection.
						if (itemIndex == m_selectedIndex)
						{
							UITabPage oldPage = m_tabPages[m_selectedIndex];
							m_selectedIndex = -1;
							Toolbar.SelectedIndex = -1;
							oldPage.Visible = false;
							OnSelectedIndexChanged(EventArgs.Empty);
							Invalidate();
						}
					}
				}
				else if (m_selectedIndex == -1)
				{
					Select(itemIndex, false);
				}
			}
		}

		private void OnToolbarSelectedIndexChanging(object sender, SelectedIndexChangingEventArgs e)
		{
			this.OnSelectedIndexChanging( e );
		}

		private void OnToolbarSelectedIndexChanged(object sender, EventArgs e)
		{
			// Animated, without a second changing event, since the toolbar's changing event was
			// already forwarded to this panel's handlers.
			Select( this.Toolbar.SelectedIndex, true, false, false );
		}

		/// <summary>
		/// Reapplies the panel's computed layout whenever a page's layout changes, so the page
		/// stays inset by the toolbar strip.
		/// </summary>
		private void OnTabPageLayoutChanged(object sender, EventArgs e)
		{
			UITabPage page = sender as UITabPage;
			if( page != null)
				page.Layout = this.GetTabPageLayout();
		}
	
		/// <summary>
		/// A page disposed while still in the collection is removed; this runs OnRemoveTabPage,
		/// which unhooks these handlers and fixes the selection.
		/// </summary>
		private void OnTabPageDisposed(object sender, EventArgs e)
		{
			UITabPage page = sender as UITabPage;
			if( page != null)
				if( this.TabPages.Contains( page ))
					this.TabPages.Remove( page );	
		}

		#endregion

		#region focus stuff
		public override bool Focused
		{
			get
			{
				// Reading this creates the toolbar if it does not exist yet.
				return base.Focused | this.Toolbar.Focused;
			}
		}
		#endregion

		/// <summary>
		/// Called by the collection after the page is already in its list. The page starts hidden,
		/// with the panel's page layout and flags that make it recompute bounds. Its layout and
		/// dispose events are wired, and its toolbar item goes in at the same index as the page.
		/// </summary>
		protected void OnInsertTabPage(int index, UITabPage tabPage)
  		{
			((UIRectangle)this).SetFlags( ElementInternalFlags.RearrangePanel );
			tabPage.Layout = this.GetTabPageLayout();
			tabPage.Visible = false;
			((UIRectangle)tabPage).SetFlags( ElementInternalFlags.LayoutUpdated | ElementInternalFlags.RecalculateBounds);
			tabPage.LayoutChanged += new EventHandler(this.OnTabPageLayoutChanged);
			tabPage.Disposed += new EventHandler(this.OnTabPageDisposed);
			this.Children.Add( tabPage );
			// The first page inserted into an empty panel becomes selected, also when the index
			// left by the last removal is 0; a later insertion at or before the selected page
			// moves the selection on with that page.
			bool isFirst = this.Toolbar.Items.Count == 0;
			// Inserting the item may itself shift the toolbar's own selection; the Select calls
			// that follow realign the panel with it, forced so the same index still shows its
			// page.
			this.Toolbar.Items.Insert( index, tabPage.ToolbarItem );
			if (isFirst)
				this.Select(0, false, true, true);
			else if (index <= this.m_selectedIndex)
				this.Select(this.m_selectedIndex + 1, false, true, false);
		}

		/// <summary>
		/// Called after the page has left the list, so TabPages.Count is already the new count.
		/// Follow-up selections are forced and raise no changing event, since the removal cannot be
		/// cancelled. Example: four pages with page 3 selected; removing it leaves Count 3, so page
		/// 2 is selected. Removing the only page leaves Count 0, so Select returns at once and the
		/// index stays 0.
		/// </summary>
		protected void OnRemoveTabPage(int index, UITabPage tabPage)
		{
			if (tabPage.ToolbarItem != null && this.Toolbar.Items.Contains(tabPage.ToolbarItem))
				this.Toolbar.Items.Remove(tabPage.ToolbarItem);
			tabPage.LayoutChanged -= new EventHandler(this.OnTabPageLayoutChanged);
			tabPage.Disposed -= new EventHandler(this.OnTabPageDisposed);
			this.Children.Remove( tabPage );
			if (!this.IsDisposed)
			{
				// After a removal the selection is kept in range: removing the last page moves it
				// one back, removing the selected page selects whatever page moved into its
				// index, and removing a page before it moves it back with its page.
				if (SelectedIndex >= TabPages.Count)
					Select(TabPages.Count - 1, false, true, false);
				else
					if (SelectedIndex == index)
						Select(index, false, true, false);
					else if (SelectedIndex > index)
						Select(SelectedIndex - 1, false, true, false);
			}
		}

		/// <summary>
		/// The toolbar and the pages take their bounds from the panel's own layouts. These are
		/// written straight into the m_layout field and resolved against a rectangle of ContentSize
		/// at origin 0,0. Every other child uses the base rules.
		/// </summary>
		protected internal override Rectangle GetElementArea(UIElement ctrl)
		{
			if( object.ReferenceEquals( ctrl, this.Toolbar ) )
			{
				Rectangle area = Rectangle.Empty;
				((UIRectangle)ctrl).m_layout = this.GetToolbarLayout();
				area.Size = this.ContentSize;
				return ctrl.Layout.GetBounds( area );
			}
			else
				if( ctrl is UITabPage )
			{
				Rectangle area = Rectangle.Empty;
                ((UIRectangle)ctrl).m_layout = this.GetTabPageLayout();
                area.Size = this.ContentSize;
				return ctrl.Layout.GetBounds( area );
			}
			else
			{
				return base.GetElementArea( ctrl );
			}
		}

		/// <summary>
		/// Puts the toolbar size into the second value for Top, the first for Left, the third for
		/// Right, and the fourth for any other mode. This matches the edge where GetToolbarLayout
		/// docks the toolbar, so pages never sit under it.
		/// </summary>
		private ElementLayout GetTabPageLayout()
		{
			switch( this.m_tabPagesMode )
			{
				case UITabPanelMode.Top:
					return new ElementLayout( 0, this.m_toolbarSize, 0, 0 );
				case UITabPanelMode.Left:
					return new ElementLayout( this.m_toolbarSize, 0, 0, 0 );
				case UITabPanelMode.Right:
					return new ElementLayout( 0, 0, this.m_toolbarSize, 0 );
			}
			return new ElementLayout( 0 ,0, 0, this.m_toolbarSize );
		}

		/// <summary>
		/// The toolbar stretches along its edge, with the toolbar size as its height for Top and
		/// the fallback bottom placement, and as its width for Left and Right. None also falls
		/// through to the bottom placement.
		/// </summary>
		private ElementLayout GetToolbarLayout()
		{
			switch( this.m_tabPagesMode )
			{
				case UITabPanelMode.Top:
					return new ElementLayout( HAlignment.Stretch, VAlignment.Top, Thickness.Empty, new Size( 0, this.m_toolbarSize ) );
				case UITabPanelMode.Left:
					return new ElementLayout( HAlignment.Left, VAlignment.Stretch, Thickness.Empty, new Size( this.m_toolbarSize, 0 ) );
				case UITabPanelMode.Right:
					return new ElementLayout( HAlignment.Right, VAlignment.Stretch, Thickness.Empty, new Size( this.m_toolbarSize, 0 ) );
			}
			return new ElementLayout( HAlignment.Stretch, VAlignment.Bottom, Thickness.Empty, new Size( 0, this.m_toolbarSize ) );
		}

		/// <summary>
		/// Going through Toolbar creates the toolbar if needed; every page gets a fresh layout
		/// before the repaint.
		/// </summary>
		private void LayoutTabPanel()
		{
			this.Toolbar.Layout = this.GetToolbarLayout();
			this.Toolbar.Orientation = (this.TabPagesMode == UITabPanelMode.Left || this.TabPagesMode == UITabPanelMode.Right)? Orientation.Vertical: Orientation.Horizontal;
			foreach( UITabPage page in this.TabPages )
			{
				page.Layout = this.GetTabPageLayout();
			}

			this.Invalidate();
		}

		#region gestures
		/// <summary>
		/// Accepts a gesture only when gestures are on, the panel is enabled and visible, and the
		/// swipe runs along the axis from GetGestureDirection. The test area drops the toolbar
		/// strip, so a swipe that starts on the tabs is refused. Example: Top with content
		/// 0,0,240,300 and size 26 gives the area 0,26,240,274. A null e skips the location test
		/// and returns true.
		/// </summary>
		public override bool IsTouchGestureEnabled(UIMouseEventArgs e, GestureDirection gesture)
		{
			if (this.TabPagesGesturesEnabled && this.IsEnabledVisible && gesture == this.GetGestureDirection())
			{
				Rectangle area = this.ContentRectangle;
				switch (this.TabPagesMode)
				{
					case UITabPanelMode.Bottom:
						{
							area.Height -= this.m_toolbarSize;
						}
						break;
					case UITabPanelMode.Left:
						{
							area.X += this.m_toolbarSize;
							area.Width -= this.m_toolbarSize;
						}
						break;
					case UITabPanelMode.Right:
						{
							area.Width -= this.m_toolbarSize;
						}
						break;
					case UITabPanelMode.Top:
						{
							area.Y += this.m_toolbarSize;
							area.Height -= this.m_toolbarSize;
						}
						break;
				}
				if (e == null)
					return true;
				// The press location is converted to container coordinates and then to this
				// element's coordinates before the area test.
				Point startLocation = e.Convert(e.MouseDownLocation, CoordinateSystem.Container);
				startLocation = ElementFromContainer(startLocation);
				return area.Contains(startLocation);
			}
			return false;
		}

		/// <summary>
		/// Captures the mouse and records the gesture only when the press lies in the content
		/// rectangle; otherwise it clears the state so that OnMouseUp does nothing.
		/// </summary>
		public override void OnMouseGestureStarted(UIMouseEventArgs e, GestureDirection gesture)
		{
			if (this.ContentRectangle.Contains(e.MouseDownLocation))
			{
				this.Capture = true;
				this.m_currentGestureDirection = gesture;
				this.m_currentGestureLocation = e.MouseDownLocation;
			}
			else
			{
				this.m_currentGestureDirection = GestureDirection.None;
				this.m_currentGestureLocation = Point.Empty;
			}
		}

		/// <summary>
		/// Horizontal gestures compare X, vertical ones Y. A result of -1 or 1 moves the selection
		/// with animation, and Select clamps it at the first or last page. The gesture state is
		/// reset on every mouse-up.
		/// </summary>
		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			if (this.m_currentGestureDirection != GestureDirection.None)
			{
				Rectangle area = this.ContentRectangle;
				int change = this.m_currentGestureDirection == GestureDirection.HorizontalTouch? 
					this.GetGesture(area.X, area.Width, this.m_currentGestureLocation.X, e.Location.X):
					this.GetGesture(area.Y, area.Height, this.m_currentGestureLocation.Y, e.Location.Y);
				if (change != 0)
				{
					this.Select(this.m_selectedIndex + change, true, false, true);
				}
			
			}
			this.m_currentGestureDirection = GestureDirection.None;
			this.m_currentGestureLocation = Point.Empty;
			base.OnMouseUp (e);
		}

		private GestureDirection GetGestureDirection()
		{
			return (this.TabPagesMode == UITabPanelMode.Top || this.TabPagesMode == UITabPanelMode.None)? GestureDirection.HorizontalTouch: GestureDirection.VerticalTouch;
		}

		/// <summary>
		/// A swipe counts only if it starts on one side of the content's midpoint, ends on the
		/// other, and travels more than a third of the size. Start before the middle and end after
		/// it gives -1, and the reverse gives 1; a start exactly on the midpoint counts as the far
		/// side. Example: X 0 and width 240 give split 120 and third 80. Down at 200, up at 100
		/// moves 100, giving 1; down at 150, up at 110 moves only 40, giving 0.
		/// </summary>
		private int GetGesture(int contentPos, int contentSize, int downLoc, int currentLoc)
		{
			int thirdSize = contentSize / 3;
			int split = contentPos + contentSize / 2;
			int move = 0;
			if (downLoc < split)
			{
				if (currentLoc > split && Math.Abs(downLoc - currentLoc) > thirdSize)
				{
					move = -1;
				}
			}
			else
			{
				if (currentLoc < split && Math.Abs(downLoc - currentLoc) > thirdSize)
				{
					move = 1;
				}
			}
			return move;
		}

		#endregion

		#region designer browsing hiding

		/// <summary>
		/// The members below only forward to the base. They are never serialized and are hidden
		/// from editor completion; IsFocusable and Children are also hidden from the property grid.
		/// </summary>
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new bool IsFocusable
		{
			get { return base.IsFocusable; }
			set { base.IsFocusable = value; }
		}

		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new UIElement.UIElementCollection Children
		{
			get
			{
				return base.Children;
			}
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new Size DocumentMinSize
		{
			get { return base.DocumentMinSize; }
			set { base.DocumentMinSize = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new ScrollDirection AllowedScrollDirection
		{
			get { return base.AllowedScrollDirection; }
			set { base.AllowedScrollDirection = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[Obsolete( "Use property \"ScrollBarsMode=ScrollBarsMode.AutoHide\" instead of \"AutoHideScrollers\" ", false )]
		public new bool AutoHideScrollers
		{
			get { return base.AutoHideScrollers; }
			set { base.AutoHideScrollers = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new ScrollBarsMode ScrollBarsMode
		{
			get { return base.ScrollBarsMode; }
			set { base.ScrollBarsMode = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new BounceMode BounceMode
		{
			get { return base.BounceMode; }
			set { base.BounceMode = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new bool EnableScroll
		{
			get { return base.EnableScroll; }
			set { base.EnableScroll = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new int HorizontalScrollBarSize
		{
			get { return base.HorizontalScrollBarSize; }
			set { base.HorizontalScrollBarSize = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new ScrollBars ScrollBarsVisibility
		{
			get { return base.ScrollBarsVisibility; }
			set { base.ScrollBarsVisibility = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new int TouchScrollFriction
		{
			get { return base.TouchScrollFriction; }
			set { base.TouchScrollFriction = value; }
		}

		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new int VerticalScrollBarSize
		{
			get { return base.VerticalScrollBarSize; }
			set { base.VerticalScrollBarSize = value; }
		}

		#endregion designer browsing hiding

		#region UIElement appearance
		internal override void SetDefaultAppearance(UIElementAppearance p, Renvaren.UIElements.Themes.UIStyle style)
		{
			p.Set(style.DefaultColors.Window, Color.Transparent, style.DefaultColors.WindowText, 0);
		}

		#endregion UIElement appearance


		#region interior classes
		/// <summary>
		/// Every change goes through Insert, RemoveAt or the indexer, so the owner's hooks always
		/// run after the ArrayList is updated. A duplicate page throws ArgumentException. Removing
		/// an absent page passes -1 to RemoveAt, where the ArrayList indexer throws.
		/// </summary>
		public class UITabPageCollection : System.Collections.IList, IUISerializable
		{
			#region constructors
			public UITabPageCollection(UITabPanel owner)
			{
				this.m_tabOwner = owner;
				this.m_pages = new ArrayList();
			}
			#endregion
			/// <summary>
			/// Appends by inserting at Count, so adding to an empty panel selects the new page.
			/// </summary>
			public void Add(UITabPage tabPage)
			{
				Insert( this.Count, tabPage );
			}

			/// <summary>
			/// Removes from index 0 one page at a time, so each removal runs OnRemoveTabPage and
			/// moves the selection.
			/// </summary>
			public void Clear()
			{
				while( this.Count > 0 )
					this.RemoveAt( 0 );
			}

			public bool Contains(UITabPage tabPage)
			{
				return this.m_pages.Contains( tabPage );
			}

			public IEnumerator GetEnumerator()
			{
				return this.m_pages.GetEnumerator();
			}

			public int IndexOf(UITabPage tabPage)
			{
				return this.m_pages.IndexOf( tabPage );
			}

			public void Insert(int index, UITabPage tabPage)
			{
				if( this.Contains( tabPage ) )
					throw new ArgumentException("UITabPageCollection contains UITabPage already.");
				this.m_pages.Insert( index, tabPage );
			    this.m_tabOwner.OnInsertTabPage( index, tabPage );
			}

			public void Remove(UITabPage tabPage)
			{
				this.RemoveAt( this.IndexOf( tabPage ) );
			}

			/// <summary>
			/// The page is read before the list changes, because OnRemoveTabPage needs the instance
			/// to unwire it.
			/// </summary>
			public void RemoveAt(int index)
			{
				UITabPage item = this[index];
				this.m_pages.RemoveAt( index );
				this.m_tabOwner.OnRemoveTabPage( index, item );
			}

			public int Count
			{
				get { return this.m_pages.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public UITabPage this[int index]
			{
				get { return (UITabPage) this.m_pages[index]; }
				set
				{ 
					// Replacing a page with the same instance does nothing; otherwise the old page
					// is taken out and unwired before the new one is put in and wired at the same
					// index, and a new page in the selected place is shown.
					UITabPage oldTab = this[index];
					if( !object.ReferenceEquals(oldTab, value) )
					{
						// Captured before removal, since OnRemoveTabPage may move the selection
						// off this index.
						bool selected = index == this.m_tabOwner.SelectedIndex;
						this.m_pages.RemoveAt( index );
						this.m_tabOwner.OnRemoveTabPage( index, oldTab);
					    this.m_pages.Insert( index, value );
					    this.m_tabOwner.OnInsertTabPage(index, value);
						// Forced, so the new page is shown even though the selected index stays
						// the same.
						if( selected )
							this.m_tabOwner.Select( index, false, true, false );
					}
				}
			}

			#region interface: IList
            /// <summary>
            /// Non-page values fail the cast with InvalidCastException, here and in the other IList
            /// members.
            /// </summary>
            int IList.Add(object value)
			{
				this.Add( (UITabPage)value );
				return this.IndexOf( (UITabPage)value );
			}

			bool IList.Contains(object value)
			{
				return this.Contains( (UITabPage)value );
			}

			int IList.IndexOf(object value)
			{
				return this.IndexOf( (UITabPage)value );
			}

			void IList.Insert(int index, object value)
			{
				this.Insert( index, (UITabPage)value );
			}

			void IList.Remove(object value)
			{
				this.Remove( (UITabPage)value );
			}

			void ICollection.CopyTo(System.Array dest, int index)
			{
				this.m_pages.CopyTo( dest, index );
			}

			bool ICollection.IsSynchronized
			{
				get { return false; }
			}

			object ICollection.SyncRoot
			{
				get { return this; }
			}

			bool IList.IsFixedSize
			{
				get { return false; }
			}

			object IList.this[int index]
			{
				get { return this[index]; }
				set { this[index] = (UITabPage) value; }
			}

			#endregion

			#region IUISerializable
			/// <summary>
			/// Both directions use TabPage as the element name for each page.
			/// </summary>
			public void ReadXml(UIReader reader)
			{
				reader.ReadCollection( this, "TabPage", null );
			}

			public void WriteXml(UIWriter writer, string name)
			{
				writer.WriteCollection( this, name, "TabPage", false );
			}

			#endregion

			#region private
			private UITabPanel m_tabOwner;
			private ArrayList m_pages;
			#endregion
		}

		#endregion
        
		#region fields
		/// <summary>
		/// None outside a gesture; set when a gesture starts inside the content and reset on each
		/// mouse-up.
		/// </summary>
		private GestureDirection m_currentGestureDirection;
		private UIToolBar m_toolbar;
		private UITabPanelMode m_tabPagesMode = UITabPanelMode.Top;
		private UITabPanel.UITabPageCollection m_tabPages ;
		/// <summary>
		/// Thickness of the toolbar strip and of the matching page inset; starts at an unscaled 26.
		/// </summary>
		private int m_toolbarSize = 26;
		/// <summary>
		/// -1 means no page is selected, the state before the first insertion.
		/// </summary>
		private int m_selectedIndex = -1;
		private UITabPagesShowMode m_tabPagesShowMode = UITabPagesShowMode.Push;
		/// <summary>
		/// Passed, together with the duration, to UIAnimation.Exchange for animated switches.
		/// </summary>
		private IEffectMath m_animationMath = new CubicFunc();
		private int m_animationDuration = 200;
		private bool m_gesturesEnabled = true;
        /// <summary>
        /// The press location recorded at gesture start and compared with the release location in
        /// OnMouseUp.
        /// </summary>
        private Point m_currentGestureLocation = Point.Empty;

		#endregion
	}
}
