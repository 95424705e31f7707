/*
 * Lays out a row of roller controls side by side inside one panel, keeps their shared appearance
 * and behavior settings in sync, and routes input, focus and selection events between the panel
 * and its rollers. Rollers are held in the nested collection, whose add and remove hooks call
 * OnRollerAdded and OnRollerRemoved, so each new roller takes the panel's settings and gets its
 * selection events hooked. Rearrange measures the panel through MeasureBoundingSize and resizes
 * it, while MeasureContentSize and CalculateScale fit the rollers' widths to the available width
 * and place them left to right. Most setters store a panel value, copy it to every roller, and
 * then repaint or rearrange. IsValid, which means at least one roller exists, guards the code that
 * reads Rollers[0].
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using Renvaren.Drawing;
using static Renvaren.UIElements.Internals.DrawObjects;
using Renvaren.UIElements.Themes;
using Renvaren.UIElements.Design;




namespace Renvaren.UIElements
{
	#region UIRollerPanel
	/// <summary>
	/// Represents mutual positioning of rollers.
	/// </summary>
	[Designer(typeof(UIRollerPanelDesigner), typeof(IDesigner))]
	public class UIRollerPanel : UIControl
	{		
		#region UIRollerCollection
		/// <summary>
		/// Represents collection of UIRoller.
		/// </summary>
		[Editor(typeof(Renvaren.UIElements.Design.UIRollerCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public class UIRollerCollection : Renvaren.UIElements.UIBaseElementCollection
		{
			/// <summary>
			/// Represents UIRollerCollection, the parent of the property must be type of UIRoller.
			/// </summary>
			/// <param name="owner">Represents owner of the property.</param>
			public UIRollerCollection(UIRollerPanel owner) : base(owner)
			{
			}

			/// <summary>
			/// Adds the specified value to the UIRollerCollection.
			/// </summary>
			/// <param name="value">Specified roller.</param>
			public int Add(UIRoller value)
			{
				// Adding to the underlying list is what triggers OnElementAdded, so the roller is
				// set up by the panel before this returns.
				return List.Add((object)value);
			}

			/// <summary>
			/// Adds roller with the given cell size and title.
			/// </summary>
			/// <param name="value">Roller.</param>
			/// <param name="cellSize">Roller's cell size.</param>
			/// <param name="title">Roller's title.</param>
			/// <returns>The position into which the new element was inserted.</returns>
			public int Add(UIRoller value, Size cellSize, string title)
			{
				// An empty size leaves the roller's own cell size unchanged, but the title is
				// always assigned, even when it is null.
				if(!cellSize.IsEmpty)
					value.CellSize = cellSize;
				value.Title = title;
				return List.Add((object)value);
			}

			/// <summary>
			/// Inserts the specified roller into the UIRollerCollection.
			/// </summary>
			/// <param name="index">Index of the element position.</param>
			/// <param name="value">Roller to be added.</param>
			public void Insert (int index, UIRoller value)
			{
				// Inserting also passes through OnElementAdded, so an inserted roller gets the
				// same setup as an added one.
				List.Insert(index, (object)value);
			}

			/// <summary>
			/// Removes the specified roller from the UIRollerCollection.
			/// </summary>
			/// <param name="value">Specified roller.</param>
			public void Remove(UIRoller value)
			{
				// Removing triggers OnElementRemoved, which unhooks the panel's selection handlers
				// from the roller.
				List.Remove((object)value);
			}

			/// <summary>
			/// Gets or sets roller in the corresponding position within the UIElementCollection.
			/// </summary>
			public new UIRoller this[int index]
			{
				// An out-of-range index returns null instead of throwing, so callers such as
				// Rollers[0] on an empty collection get null.
				get
				{
					if(index >= 0 && index < List.Count)
						return (UIRoller)InnerList[index];
					return null;
				}
				// Assigning to an out-of-range index is silently ignored.
				set
				{
					if(index >= 0 && index < List.Count)
						List[index] = value;
				}
			}

			/// <summary>
			/// Forwards every addition to the owning panel, which casts m_owner, so the owner must
			/// be a UIRollerPanel.
			/// </summary>
			internal override void OnElementAdded(int index, UIElement e)
			{
				((UIRollerPanel)m_owner).OnRollerAdded(new UIElementEventArgs(e));
			}

			/// <summary>
			/// Forwards every removal to the owning panel so it can unhook events and rearrange.
			/// </summary>
			internal override void OnElementRemoved(int index, UIElement e)
			{
				((UIRollerPanel)m_owner).OnRollerRemoved(new UIElementEventArgs(e));
			}
		}
		#endregion

		/// <summary>
		/// Working record for one visible roller during width fitting: the roller, its narrowest
		/// allowed outer width, and the width it is being given.
		/// </summary>
		struct RollerSizes
		{
			public UIRoller e;
			public int minWidth;
			public int newWidth;

			/// <summary>
			/// Both widths include the horizontal padding and twice the border offset. For example,
			/// an optimal cell width of 40, padding of 4 and border offset of 2 give hOffset 8 and
			/// newWidth 48; a minimum cell width of 30 gives minWidth 38. newWidth is then raised
			/// to minWidth if it is smaller.
			/// </summary>
			public RollerSizes(UIRoller r)
			{
				int hOffset = r.Padding.Horizontal + 2*r.BorderOffset;
				e = r;
				newWidth = e.GetOptimalCellSize().Width + hOffset;
				minWidth = e.CellMinimumSize.Width + hOffset;
				if (newWidth < minWidth) 
					newWidth = minWidth;
			}
		}

		/// <summary>
		/// Panel-wide copies of settings that OnRollerAdded pushes onto each new roller. The
		/// Transparent colors and null font mean the panel has no value of its own.
		/// </summary>
		int m_touchScrollFriction = 10;
		bool m_bShowRollerTitle = false;
		/// <summary>
		/// Created lazily by the SelectedForeColor and SelectedFont getters; it holds the selection
		/// text color and font shared by all rollers.
		/// </summary>
		UIText m_selection = null;
		private Color m_titleBackColor = Color.Transparent;
		private Color m_titleForeColor = Color.Transparent;
		private Color m_rollerForeColor = Color.Transparent;
		Font m_titleFont = null;
		/// <summary>
		/// Set while SelectionChanged is being raised so that nested selection changes are ignored.
		/// </summary>
		bool bSelChangeLocked = false;
		UIBrush m_rollerBackground = null;
		/// <summary>
		/// Background image built for the current roller height by ValidateRollerBitmap. It is
		/// owned by the panel and disposed when replaced or when the panel is disposed.
		/// </summary>
		Themes.RollerBkgnd m_customRollerBkg = null;
		Size m_cellMinimumSize = UIBaseListView.DefaultMinCellSize;
		/// <summary>
		/// The roller that received the last mouse down; moves and the next mouse up go to it.
		/// </summary>
		UIRoller m_activeRoller = null;
		/// <summary>
		/// Prevents OnBindingContextChanged from running again while it is already forwarding the
		/// change to the rollers.
		/// </summary>
		bool m_bBindingContextChanging = false;

		UIRollerCollection m_rollers;
		/// <summary>
		/// Initilaizes new instanse of the UIRollerPanel.
		/// </summary>
		public UIRollerPanel()
		{
			// The constructor runs OnAutoSizeChanged while there are no rollers, so at this point
			// it only computes the layout rules.
			SetFlags(ElementInternalFlags.ClipContent | ElementInternalFlags.RearrangeOnChildLayoutChanged | ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ClipRoundedBounds);
			OnAutoSizeChanged();
		}

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			// The disposed flag is set before the disposing check, so it is set even on a
			// finalizer path.
			m_isDisposed = true;
			if(disposing)
			{
				if(m_rollerBackground != null)
				{
					if(m_rollerBackground.HasPropertyChangedEvent)
						m_rollerBackground.PropertyChanged -= new UIBrushEventHandler(OnRollerBackgroundChanged);
				}
					
				if (m_titleFont != null)
				{
					// The title font is disposed here even if the caller supplied it, so a font
					// passed to TitleFont is owned by the panel afterwards.
					m_titleFont.Dispose();
					m_titleFont = null;
				}
						
				if (m_rollers != null)
				{
					// Disposes every roller together with the panel; later reads of Rollers would
					// create a new, empty collection.
					m_rollers.DisposeAndClear();
					m_rollers = null;
				}

				if(m_selection != null)
				{
					m_selection = null;				
				}
				if (m_customRollerBkg != null)
				{
					m_customRollerBkg.Dispose();
					m_customRollerBkg = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <exclude/>
		public override LayoutBehaviorRules LayoutBehavior 
		{
			get
			{
				// The rules are rebuilt on every read, so a panel that was sizeable before
				// AutoSize was turned on loses Sizeable as soon as AutoSize is true.
				m_layoutRules = LayoutBehaviorRules.MoveableAndSizeable;
				if(AutoSize)
					m_layoutRules &= ~LayoutBehaviorRules.Sizeable;
				return m_layoutRules;
			}
		}

		/// <summary>
		/// Changes the size to a size only large enough to contain the test area.
		/// </summary>
		protected override void OnAutoSizeChanged()
		{
			// Reading LayoutBehavior also refreshes m_layoutRules, which is why the result is
			// stored back here.
			m_layoutRules = LayoutBehavior;
			if(IsValid)
			{
				bool autoSize = AutoSize;
				foreach(UIRoller r in Rollers)
				{
					// Turning AutoSize on clears each roller's cached auto cell size so that it is
					// measured again. Turning it off keeps the cached size.
					if(autoSize) r.m_AutoCellSize = Size.Empty;
					r.AutoSize = autoSize;
				}
				if(autoSize || HasFlags(ElementInternalFlags.RearrangePanel))
					Rearrange();
			}
		}
		
		/// <exclude/>
		protected internal override void OnLayoutResumed()
		{
			// Rollers resume first, so any pending rearrange of the panel below measures rollers
			// whose layout is already current.
			if(m_rollers != null)
				for(int i = 0; i < m_rollers.Count; ++i)
					m_rollers[i].OnLayoutResumed();
			base.OnLayoutResumed ();
			if((m_privateFlags & ElementInternalFlags.RearrangePanel) != 0)
				Rearrange();
		}

		/// <summary>
		/// Specifies the physical friction that influences the speed of scrolling.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(10)]
		[Description("Specifies the physical friction that influences the speed of scrolling.")]
		[XmlAttribute]
		public int TouchScrollFriction
		{
			get { return m_touchScrollFriction; }
			set	
			{
				// Non-positive values throw before any roller is changed, so the panel and its
				// rollers keep their old value.
				if(value <= 0)
					throw new ArgumentException("Value must be a positive number.");
				foreach(UIRoller r in Rollers)
					r.TouchScrollFriction = value;
				m_touchScrollFriction = value;
			}
		}

		/// <summary>
		/// Show or hide roller's titles.
		/// </summary>
		[Category("Appearance - Roller Titles")]
		[Description("Show or hide roller's title.")]
		[XmlAttribute]
		public bool ShowRollerTitles
		{
			get { return m_bShowRollerTitle; }
			set	
			{
				// Setting the same value does nothing; without rollers only the stored flag
				// changes, and OnRollerAdded applies it to rollers added later.
				if(m_bShowRollerTitle != value)
				{
					m_bShowRollerTitle = value;
					if(IsValid)
					{
						foreach(UIRoller r in Rollers)
							r.ShowRollerTitles = m_bShowRollerTitle;
						Rearrange();
					}
				}
			}
		}

		/// <exclude/>
		protected virtual bool ShouldSerializeShowRollerTitles ()
		{
			return m_bShowRollerTitle; 
		}

		/// <summary>
		/// Set roller's title background color.
		/// </summary>
		[Category("Appearance - Roller Titles")]
		[Description("Set roller's title background color.")]
		[XmlAttribute]
		public Color TitleBackColor
		{
			// The fallback order is the explicit panel value, then the first roller's title
			// template, then the current theme. Transparent is treated as "not set".
			get
			{
				if(m_titleBackColor != Color.Transparent)
					return m_titleBackColor;
				if(IsValid)
					return Rollers[0].TitleTemplate.BackColor;
				return UIThemeManager.CurrentTheme.m_roller.TitleBackColor;
			}
			set
			{
				// An empty color is stored as Transparent, which the getter and OnRollerAdded
				// treat as "use the roller or theme default".
				if(value.IsEmpty)
					value = Color.Transparent;
				if(m_titleBackColor != value)
				{
					m_titleBackColor = value;
					if(IsValid)
					{
						foreach(UIRoller r in Rollers)
							r.TitleTemplate.BackColor = m_titleBackColor;
						Invalidate();
					}
				}
			}
		}

		/// <exclude/>
		protected virtual bool ShouldSerializeTitleBackColor ()
		{
			// Serialized only when explicitly set and different from the theme's title background,
			// so theme values are not written out.
			return m_titleBackColor != Color.Transparent && m_titleBackColor != UIThemeManager.CurrentTheme.m_roller.TitleBackColor; 
		}

		/// <summary>
		/// Set roller's title fore color.
		/// </summary>
		[Category("Appearance - Roller Titles")]
		[Description("Set roller's title fore color.")]
		[XmlAttribute]
		public Color TitleForeColor
		{
			get
			{
				// Same fallback chain as TitleBackColor: panel value, then first roller, then
				// theme title color.
				if(m_titleForeColor != Color.Transparent)
					return m_titleForeColor;
				if(IsValid)
					return Rollers[0].TitleTemplate.ForeColor;
				return UIThemeManager.CurrentTheme.m_roller.TitleColor;
			}
			set
			{
				if(value.IsEmpty)
					value = Color.Transparent;
				if(m_titleForeColor != value)
				{
					m_titleForeColor = value;
					if(IsValid)
					{
						foreach(UIRoller r in Rollers)
							r.TitleTemplate.ForeColor = m_titleForeColor;
						Invalidate();
					}
				}
			}
		}
		
		/// <exclude/>
		protected virtual bool ShouldSerializeTitleForeColor ()
		{
			return m_titleForeColor != Color.Transparent && m_titleForeColor != UIThemeManager.CurrentTheme.m_roller.TitleColor; 
		}

		/// <summary>
		/// Set roller's title font.
		/// </summary>
		[Category("Appearance - Roller Titles")]
		[Description("Set roller's title font.")]
		[XmlAttribute]
		public Font TitleFont
		{
			get
			{
				// A null panel font falls back to the first roller's title font and then to the
				// theme's title font.
				if(m_titleFont != null) return m_titleFont;
				if(IsValid)
					return Rollers[0].TitleTemplate.Font;
				return UIThemeManager.CurrentTheme.m_roller.Title;
			}
			set
			{
				if(m_titleFont != value)
				{
					m_titleFont = value;
					if(IsValid)
					{
						foreach(UIRoller r in Rollers)
						{
							r.TitleTemplate.Font = m_titleFont;
							// Roller sizes are recalculated and the panel rearranged only while
							// titles are shown; hidden titles do not affect layout.
							if(m_bShowRollerTitle)
								r.RecalculateSize(true);
						}
						if(m_bShowRollerTitle)
							Rearrange();
					}
				}
			}
		}

		/// <exclude/>
		protected virtual bool ShouldSerializeTitleFont ()
		{
			// Compares by reference with the theme font, so an equal but separate Font instance
			// still counts as a custom value.
			return m_titleFont != null && m_titleFont != UIThemeManager.CurrentTheme.m_roller.Title; 
		}

		/// <summary>
		/// Gets or sets rollers selection row text color.
		/// </summary>
		[Category("Appearance - Roller")]
		[Description("Gets or sets rollers selection row text color.")]
		[XmlAttribute]
		public Color SelectedForeColor 
		{
			get 
			{
				// The getter creates the shared selection text on first use. Setters rely on this,
				// because they read the getter before writing to m_selection.
				if(m_selection == null)
					m_selection = new UIText();
				return m_selection.ForeColor; 
			}
			set  
			{
				if(value.IsEmpty)
					value = Color.Transparent;
				// Reading SelectedForeColor here guarantees that m_selection exists before the
				// assignment below.
				if(SelectedForeColor != value) 
				{
					m_selection.ForeColor = value;
					if(IsValid)
					{
						foreach(UIRoller r in Rollers)
							r.SelectedDataTemplate.ForeColor = m_selection.ForeColor;
						Invalidate();
					}
				}
			}
		}

		/// <exclude/>
		protected virtual bool ShouldSerializeSelectedForeColor ()
		{
			// Calling the getter creates m_selection if it is missing, so checking serialization
			// also creates it.
			return (SelectedForeColor != Color.Transparent); 
		}

		/// <summary>
		/// Gets or sets roller's selection font.
		/// </summary>
		[Category("Appearance - Roller")]
        [Description("Gets or sets roller's selection font.")]
		[XmlAttribute]
		public Font SelectedFont 
		{
			get 
			{
				if(m_selection == null)
					m_selection = new UIText();
				return m_selection.Font;
			}
			set
			{
				// As with SelectedForeColor, the getter call creates m_selection before the
				// assignment.
				if(SelectedFont != value)
				{
					m_selection.Font = value;
					if(IsValid)
					{
						foreach(UIRoller r in Rollers)
							(r).SelectedDataTemplate.Font = m_selection.Font;
						Invalidate();
					}
				}
			}
		}

		/// <exclude/>
		protected virtual bool ShouldSerializeSelectedFont ()
		{
			return m_selection != null && m_selection.Font != null; 
		}

		/// <exclude/>
		public virtual void ResetSelectedFont()
		{
			// Resets by assigning null, which is then copied to every roller's selected template
			// when rollers exist.
			if(m_selection != null)
				SelectedFont = null;	  
		}

		/// <exclude/>
		[DefaultValue(Alignment.TopLeft)]
		public override Alignment TextAlignment 
		{
			get
			{
				return base.TextAlignment;
			}
			set
			{
				base.TextAlignment = value;
				// The alignment is copied to the rollers only when HasFlags is false for the
				// combined style flags, so style application does not overwrite each roller's own
				// alignment.
				if(!HasFlags(ElementInternalFlags.StyleInitialized | ElementInternalFlags.StyleApplying))
					if(m_rollers != null)
						foreach(UIRoller r in m_rollers)
							r.TextAlignment = value;
			}
		}

		/// <exclude/>
		protected override void OnForeColorChanged() 
		{
			// The panel color is remembered so that OnRollerAdded can give it to rollers added
			// later, as long as its alpha is non-zero.
			Rollers.ResetForeColor();				
			m_rollerForeColor = ForeColor;
		}

		/// <exclude/>
		protected internal override void OnFontChanged(UIElement fontOwner, Font font)
		{
			// Every roller drops its font template and its cached auto cell size so that the new
			// font is measured before the forced rearrange below.
			foreach(UIRoller r in Rollers)
			{
				r.m_templates.ResetFont();
				r.ResetAutoCellSize(false);
			}
			SetFlags(ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds);
			base.OnFontChanged(fontOwner, font);
			Rearrange();
		}
		
		/// <exclude/>
		protected internal override Size DefaultSize
		{
			get
			{
				// The default panel size comes from the current theme's roller background image.
				return UIThemeManager.CurrentTheme.RollerBkgnd.Size;
			}
		}

		/// <summary>
		/// Stops all roller's scroll animation, if any.
		/// </summary>
		public void StopScroll()
		{
			if(m_rollers != null)
				foreach(UIRoller r in m_rollers)
					r.StopScroll();
		}

		/// <exclude/>
		protected override void OnResize(Size newCtrlSize)
		{
			// Rearrange itself calls Resize, so a resize raised during rearranging is ignored to
			// avoid recursion.
			if(!HasFlags(ElementInternalFlags.IsRearranging))	
			{
				SetFlags  (ElementInternalFlags.RearrangePanel);
				if(IsValid) Rearrange();
			}
		}

		/// <exclude/>
		protected internal override void OnLayoutUpdated()
		{
			if(m_rollers != null)
			{
				int sumWidth = 0;
				bool layoutUpdated = HasFlags(ElementInternalFlags.LayoutUpdated);
				foreach(UIRoller r in m_rollers)
				{
					// A roller with zero rows is always marked for layout update; other rollers
					// are marked only when the panel itself carries LayoutUpdated.
					if(r.m_rows == 0)
						r.SetFlags(ElementInternalFlags.LayoutUpdated);
					else if(layoutUpdated)
						r.SetFlags(ElementInternalFlags.LayoutUpdated);

					if(r.LayoutRecalculationNeeded)
						r.ProcessLayoutUpdate();

					sumWidth += r.Width;
				}
				ResetFlags(ElementInternalFlags.LayoutUpdated);
				// Adds the panel's borders and padding to the rollers' total width. For example,
				// rollers of 60 and 50 with border offset 2 and padding 4 give 118; if the panel
				// is not 118 wide, a rearrange is scheduled.
				sumWidth += 2*BorderOffset + Padding.Horizontal;
				if(sumWidth != this.Width)
					SetFlags(ElementInternalFlags.RearrangePanel);

				if(HasFlags(ElementInternalFlags.RearrangePanel))
					Rearrange();
			}
		}
		#region event SelectionChanged

		/// <exclude/>
		[Category("Action")]
		[Description("Occurs when the OutlookDateTimePicker.Value property changes.")]
		public event EventHandler SelectionChanged;

		/// <exclude/>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			// Raised only from OnSelectedIndexChanged, after the per-roller SelectedIndexChanged
			// event.
			if(SelectionChanged != null)
				SelectionChanged(this, e);
		}

		#endregion

		#region event SelectedIndexChanged
		/// <exclude/>
		public event EventHandler SelectedIndexChanged;

		/// <exclude/>
		protected virtual void OnSelectedIndexChanged(object sender, SelectedIndexChangedEventArgs e)
		{
			// Selection events are dropped until the style is initialized and while a
			// SelectionChanged call is in progress.
			if(!HasFlags(ElementInternalFlags.StyleInitialized) || bSelChangeLocked)
				return;

			// SelectedIndexChanged is forwarded with the roller as sender for every change,
			// including changes that clear the selection.
			if(SelectedIndexChanged != null)
				SelectedIndexChanged(sender, e);
			// A cleared selection (index below zero) stops here, so SelectionChanged fires only
			// for real selections.
			if (sender as UIListView != null && ((UIListView)sender).SelectedIndex < 0)
				return;

			bSelChangeLocked = true;
			try
			{
				// SelectionChanged fires only when no other roller is still scrolling, so it is
				// raised once the last moving roller settles. Exceptions thrown by its handlers
				// are caught and ignored, and the lock is released afterwards.
				if (IsOnlyActiveRoller(sender))
					OnSelectionChanged(e);
			}
			catch (Exception)
			{
				
			}
			
			bSelChangeLocked = false;
		}

		#endregion

		#region event SelectedIndexChanging
		
		/// <summary>
		/// Occurs when the roller selection is changing.
		/// </summary>
		public event SelectedIndexChangingEventHandler SelectedIndexChanging;

		/// <exclude/>
		protected virtual void OnSelectedIndexChanging(object sender, SelectedIndexChangingEventArgs e)
		{
			// Forwards the roller's changing event with the roller as sender, so handlers can
			// inspect or cancel through the roller's event arguments.
			if(SelectedIndexChanging != null)
				SelectedIndexChanging(sender, e);
		}

		#endregion

		/// <summary>
		/// True when the sender is a roller and either no roller is scrolling or the sender is the
		/// only scrolling roller. The post-increment makes a second scrolling roller fail the test,
		/// and a first scrolling roller that is not the sender fails through r != sender.
		/// </summary>
		internal bool IsOnlyActiveRoller(object sender)
		{
			if(sender is UIRoller)
			{
				int numActiveRollers = 0;
				foreach(UIRoller r in Rollers)
					if(r.IsScrolling)
						if(numActiveRollers++ > 0 || r != sender)
							return false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Get or set appearance of the roller background.
		/// </summary>
		[Category("Appearance - Roller")]
		[Description("Get or set appearance of the roller background.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIBrush RollerBackground
		{
			get
			{
				// Builds the default brush from the theme and assigns it through the setter, so
				// the change subscription and the copy to rollers happen as for any other brush.
				if(m_rollerBackground == null)
				{
					UIBrush rB = new UIBrush();
					UIThemeManager.CurrentTheme.RollerBkgnd.SetBrushImage(rB, true);
					RollerBackground = rB;
				}
				return m_rollerBackground; 
			}
			set
			{
				if(m_rollerBackground != value)
				{
					// The handler is detached from the old brush before replacing it, so the old
					// brush no longer drives this panel.
					if(m_rollerBackground != null)
						if(m_rollerBackground.HasPropertyChangedEvent)
							m_rollerBackground.PropertyChanged -= new UIBrushEventHandler(OnRollerBackgroundChanged);

					m_rollerBackground = value;
					if(m_rollerBackground != null)
					{
						// The brush image is marked shared, because every roller copies this
						// brush.
						m_rollerBackground.SharedImage = true;
						m_rollerBackground.PropertyChanged += new UIBrushEventHandler(OnRollerBackgroundChanged);
						if(m_rollers != null && m_rollers.Count > 0)
							OnRollerBackgroundChanged(this, new UIBrushEventArgs(BrushProperty.All));
						for (int i = 0; i < Rollers.Count; i++)
							Rollers[i].NormalBackground.Copy(m_rollerBackground);
					}
				}
			}
		}

		/// <exclude/>
		protected virtual void OnRollerBackgroundChanged(object sender, UIBrushEventArgs e)
		{
			if(IsValid)
			{
				// Rollers whose brush already equals the panel brush are skipped. A change of
				// border thickness on any roller is handled like an image brush, because both
				// alter the measured size and need a full rearrange.
				int borderThickness = m_rollerBackground.BorderThickness;
				bool image = UIBrush.IsImageBrush(m_rollerBackground);
				foreach(UIRoller r in Rollers)
					if(!m_rollerBackground.Equals(r.m_baseAppearance.GetBrush()))
					{
						if(r.NormalBackground.BorderThickness != borderThickness)
							image = true;
						r.NormalBackground.Copy(m_rollerBackground);
					}
				if(image)
				{
					// Image brushes and border changes make the cached auto size invalid before
					// rearranging; other brush changes only repaint.
					SetAutoSizeInvalid();
					Rearrange();
				}
				else Invalidate();
			}
		}

		/// <summary>
		/// Get or set minimal size for roller's text.
		/// </summary>
		[Category("Roller")]
		[Description("Get or set minimal size for roller's text.")]
		[XmlAttribute]
		public Size CellMinimumSize
		{
			get { return m_cellMinimumSize; }
			set 
			{
				// The value is stored even without rollers, so OnRollerAdded can apply it later.
				// With rollers, each one gets the new minimum and recalculates its size before the
				// panel rearranges.
				m_cellMinimumSize = value;
				if(IsValid)
				{
					foreach(UIRoller r in Rollers)
					{
                        Size mS = r.CellSize;
						r.CellMinimumSize = m_cellMinimumSize;
						r.RecalculateSize(true);
					}
					Rearrange();
				}
			}
		}

		/// <exclude/>
		protected virtual bool ShouldSerializeCellMinimumSize()
		{
			// Compared against the DPI-scaled default, so an unscaled default on a high-DPI screen
			// is still serialized.
			return m_cellMinimumSize != Constants.DPIScaleSize(UIBaseListView.DefaultMinCellSize);
		}
		#region internal Rearrange
		internal void Rearrange()
		{
			// Reentrant calls and calls while layout is suspended return at once; OnLayoutResumed
			// runs the pending rearrange later.
			if(HasFlags(ElementInternalFlags.IsRearranging)||IsLayoutSuspended)
				return;
			SetFlags(ElementInternalFlags.IsRearranging);
			try
			{	
				// A stretched panel gives its rollers the full panel height; otherwise the
				// layout's own height is used for the background bitmap.
				int rollerHeight = (m_layout.VerticalAlignment == VAlignment.Stretch) ? Height : m_layout.Height;
				ValidateRollerBitmap(rollerHeight);
				Size offerSize;
				// Under AutoSize a large offer is passed so the rollers are not constrained and
				// the panel takes the size they report.
				if(AutoSize)	offerSize = new Size (1000, 1000);
				else offerSize = this.Size;
				Size desiredSize;
				using(Graphics gfx = ElementContainer.CreateGraphics())
					desiredSize =  MeasureBoundingSize(gfx, offerSize);
				Resize(desiredSize);
			}
			catch(Exception) { }
			// The catch above absorbs any exception, so both flags are cleared on every path, and
			// a failed pass does not block later rearranges.
			ResetFlags(ElementInternalFlags.RearrangePanel | ElementInternalFlags.IsRearranging);
		}
		#endregion

		private void ValidateRollerBitmap(int height)
		{
			// Only the first roller builds the background image; the result is then shared with
			// all rollers through RollerBackground.
			UIRoller r = Rollers[0];
			int scaleFactor = Constants.DPIScaleY(100);
			// The image height excludes the panel's top and bottom borders.
			height -= 2 * this.BorderOffset;
            Themes.RollerBkgnd rBkgnd = r.CreateRollerImage(height);

			if(rBkgnd != null)
			{
				// A new image replaces the cached one, and the old image is disposed here because
				// the panel owns it.
				if(m_customRollerBkg != null)
					m_customRollerBkg.Dispose();
				m_customRollerBkg = rBkgnd;
				UIBrush brush = new UIBrush();
				m_customRollerBkg.SetBrushImage(brush, true);
				// The brush is flagged as having its image created, and is assigned through the
				// setter so every roller copies it.
				brush.m_flags |= BrushFlags.ImageCreated;
				this.RollerBackground = brush;
			}				
		}

		/// <exclude/>
		protected override Size OnCalculateDesiredContentSize()
		{
			// Each roller is placed at its desired size, immediately to the right of the previous
			// one. Redraw is suspended during placement and then restored to its earlier state,
			// not simply turned on.
			if(m_rollers != null && m_rollers.Count > 0)
			{
				Point pt = Point.Empty;
				foreach(UIRoller r in m_rollers)
				{
					bool bStateSuspended = r.SuspendedRedraw;
					r.SuspendedRedraw = true;
                    Size size = r.DesiredSize;
					r.SetRollerPosition(pt, size);
					pt.X += size.Width;
					r.SuspendedRedraw = bStateSuspended;
				}
				// The width is the sum of the roller widths; the height comes from the first
				// roller only.
				return new Size(pt.X, m_rollers[0].Height);
			}
			return Size.Empty;
		}
		/// <summary>
		/// Fits the rollers' widths to availableWidth and returns a shrink factor for the caller.
		/// Returns the total and minimum widths through width and minW, and raises in place any
		/// newWidth below its minimum. If the total is already narrower, every roller is scaled up
		/// here and 1 is returned. For example, widths 50 and 30 with 100 available scale by 1.25
		/// to 63 and 38 after rounding; the sum of 101 is corrected by taking 1 from the widest,
		/// giving 62 and 38.
		/// </summary>
		float CalculateScale(ref RollerSizes[] sizes, int availableWidth, ref int width, ref int minW)
		{
			int defaultWidth = 0;
			int minimumWidth = 0;
			int counter = 0;
			minW = width = 0;
			for(int i = 0; i < sizes.Length; i++)
			{
				RollerSizes r = sizes[i];
				minW += r.minWidth;
				if(r.newWidth > r.minWidth)
				{
					defaultWidth += r.newWidth;
					counter++;
				}
				else
				{
					sizes[i].newWidth = r.minWidth;
					r.newWidth = r.minWidth;
					minimumWidth += r.minWidth;
				}
				width += r.newWidth;
			}
		
			// Growth path: all rollers are widened proportionally, and rounding drift is absorbed
			// by the widest roller (if too wide) or the narrowest (if too narrow), so the widths
			// add up to exactly availableWidth.
			if(width < availableWidth && width > 0)
			{
				float fScale = (float)availableWidth/(float)width;
				int longestWidth = 0;
				int shortestWidth = 0;
				width = 0;
				int newWidth;
				for(int i = 0; i < sizes.Length; i++)
				{
					float sz = sizes[i].newWidth;
					sz *= fScale;
					sizes[i].newWidth = newWidth = (int)(sz + 0.5);
					if(newWidth > sizes[longestWidth].newWidth) longestWidth = i;
					if(newWidth < sizes[shortestWidth].newWidth) shortestWidth = i;
					width += newWidth;
				}
				if(width > availableWidth)
					sizes[longestWidth].newWidth -= (width - availableWidth);
				else if(width < availableWidth)
					sizes[shortestWidth].newWidth += (availableWidth - width);
				width = availableWidth;
				return 1.0f;
			}
			// With exactly one roller above its minimum no factor is computed; the caller's loop
			// gives the last roller the remaining width.
			if(counter == 1)
			{
				defaultWidth = availableWidth - minimumWidth;
				return 1.0f;
			}
			if(defaultWidth == 0) return 1.0f;
			if(availableWidth > width) 
				return (float)availableWidth/(float)width;
			// The shrink factor applies only to rollers above their minimum. For example, rollers
			// 60 and 50 (both with minimum 20) plus one fixed at 30, with 100 available, give (100
			// − 30) / 110 ≈ 0.636.
			return (float)(availableWidth - minimumWidth)/(float)defaultWidth;
		}

		/// <exclude/>
		protected internal override Size MeasureContentSize(Graphics gx, Size availableSize)
		{
			// Without rollers, an AutoSize panel reports no content and a fixed-size panel reports
			// the whole offered size.
			if(!IsValid)
			{
				if(AutoSize)	
					return Size.Empty;
				return availableSize;
			}
			ResetFlags(ElementInternalFlags.RearrangePanel);

			if(AutoSize)
				return OnCalculateDesiredContentSize();

			Point pt = Point.Empty;
			Size size = Size.Empty;

			int sumWidth = 0;
			int sumMinWidth = 0;
			int numRollers = Rollers.Count;
			int availableWidth = availableSize.Width;
			size = availableSize;

			RollerSizes[] widthArray = new RollerSizes[numRollers];

			// Hidden rollers are left out, and the array is trimmed to the number of visible
			// rollers collected.
			numRollers = 0;
			for(int r = 0; r < Rollers.Count; r++)
				if(Rollers[r].ElementIsVisible)
					widthArray[numRollers++] = new RollerSizes(Rollers[r]);

			ArrayEx.Resize<RollerSizes>(ref widthArray, numRollers);
			float scale = CalculateScale(ref widthArray, availableWidth, ref sumWidth, ref sumMinWidth);

			if(sumWidth > 0)
			{
				// Shrinking is needed only when more than one visible roller is too wide in total.
				// The growth case was already handled inside CalculateScale, which sets sumWidth
				// to availableWidth.
				if(sumWidth != availableWidth && numRollers != 1)
				{

					bool bCalculateAgain = true;
					while(bCalculateAgain)
					{
						int remainingWidth = availableWidth;
						bCalculateAgain = false;
						if(sumWidth > availableWidth)
						{
							// The loop step subtracts each roller's final width from the remaining
							// width after its body runs, so the last roller receives whatever
							// width is left.
							for(int i = 0; i < numRollers; remainingWidth -= widthArray[i].newWidth, i++)
							{
								RollerSizes r = widthArray[i];
								if(i == numRollers - 1)
								{
									widthArray[i].newWidth = remainingWidth;
									// If the leftover width is below the last roller's minimum,
									// that roller keeps its minimum and the factor is recomputed.
									// A factor other than 1 restarts the whole pass from the first
									// roller.
									if(remainingWidth < r.minWidth)
									{
										widthArray[i].newWidth = r.minWidth;
										scale = CalculateScale(ref widthArray, availableWidth, ref sumWidth, ref sumMinWidth);
										if(scale != 1)
										{
											bCalculateAgain = true;
											break;
										}
									}						
								}
								else if(r.newWidth > r.minWidth)
								{
									// The scaled width is truncated; a result under the minimum is
									// clamped, and the factor is recomputed so the other rollers
									// shrink more to make up for it.
									widthArray[i].newWidth = (int)(r.newWidth * scale);
									if(widthArray[i].newWidth < r.minWidth)
									{
										widthArray[i].newWidth = r.minWidth;
										scale = CalculateScale(ref widthArray, availableWidth, ref sumWidth, ref sumMinWidth);
										if(scale != 1)
										{
											bCalculateAgain = true;
											break;
										}
									}						
								}
							}
						}
					}
				}
				sumWidth = 0;
				for(int i = 0; i < numRollers; i++)
				{
					RollerSizes r = widthArray[i];
					UIRoller roller = r.e;
                    // The roller may adjust the requested width, so positions are taken from its
                    // actual bounds; each roller starts where the previous one's right edge ends.
                    Size rollerSize = roller.SetCtrlWidth(r.newWidth);
					roller.SetRollerPosition(pt, rollerSize);
					Rectangle rectNew = roller.Bounds;
					pt.X += rectNew.Right - pt.X;
					sumWidth = pt.X;
				}
			}
			else sumWidth = 0;
			// The content width is always the available width, even if the rollers' total differs,
			// and the height is that of the first roller in the collection.
			size.Width = availableWidth;
			size.Height = Rollers[0].Height;
			return size;
		}

		#region overriding AutoSize resizing methods

		/// <exclude/>
		internal override void Scale(SizeF includedFactor, SizeF excludedFactor)
		{
			// After scaling, the rollers are scaled too, and the cached auto size is marked
			// invalid so that the next layout measures them again.
			base.Scale(includedFactor, excludedFactor);
			if(m_rollers != null)
				m_rollers.Scale(includedFactor, excludedFactor);
			SetFlags(ElementInternalFlags.LayoutChangeMask);
			ResetFlags(ElementInternalFlags.ValidAutoSize);
		}

		/// <exclude/>
		protected override void ScaleElement(System.Drawing.SizeF factor, BoundsSpecified specified)
		{
			base.ScaleElement(factor, specified);
		}

		#endregion

		internal override void SetContainer(Renvaren.UIElements.Controls.UIElementControl control, UIControl parent)
		{
			// Every roller is attached to the same container with this panel as its parent.
			base.SetContainer(control, parent);
			if(m_rollers != null)
				for(int i = 0; i < m_rollers.Count; ++i)
					m_rollers[i].SetContainer(control, this);
		}

		internal override void DrawElement(UIPaintEventArgs e, Point pos)
		{
			if (m_rollers != null)
			{
				// get bounding rectangles
				Rectangle clip = e.Clip.Rectangle;
				// The shortcut below applies only when the clip lies strictly inside the content
				// area, so the panel's own borders and background still get drawn when they are
				// exposed.
				Rectangle content = ContentRectangle;
				content.Offset(pos.X, pos.Y);
				Rectangle graphicsClip = Rectangle.Round(e.Graphics.ClipBounds);
				if (!graphicsClip.IsEmpty)
					clip.Intersect(graphicsClip);

				// find background element
				if (content.Contains(clip) && content != clip)
				{
					Point contentLocation = pos;
					// When a single roller with a solid fill covers the whole clip, only that
					// roller is drawn and the panel's painting is skipped.
					UIElement e2 = FullBkgndElement(ref clip, ref contentLocation);
					if (e2 != null && e2 != this)
					{
						// draw and exit
						e2.DrawElement(e, contentLocation);
						return;
					}
				}
			}
			base.DrawElement(e, pos);
		}

		/// <exclude/>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// The panel's own painting consists of drawing its rollers into the given rectangle.
			if (m_rollers != null)
				m_rollers.Draw(e, rect);
		}

		private UIElement FullBkgndElement(ref Rectangle clip, ref Point location)
		{
			if (m_rollers != null)
			{
				// Starts from the panel's content location offset by the drawing position.
				// location is updated only when a roller is returned.
				Point these = ContentLocation;
				these.Offset(location.X, location.Y);
				foreach (UIRoller e in m_rollers)
				{
					if(e.m_isDisposed)
						continue;
					// The first roller that contains the clip decides the result: if its fill is
					// not solid, null is returned and the panel paints normally.
					if (e.ContainClip(ref clip, ref these))
					{
						if (e.ActualDrawObjects.HasSolidFill)
						{
							location = these;
							return e;
						}
						else return null;
					}
				}
			}
			return null;
		}

		/// <exclude/>
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
			if(m_rollers != null)
			{
				Point p = e.Location;
				// The point is moved into the parent's coordinates before hit testing, with
				// disabled elements skipped.
				if(m_parent != null)
				{
					Point pt = m_parent.ElementToContainer().Location;
					p.Offset(- pt.X, - pt.Y);
				}
				// A hit roller becomes the mouse target: it takes focus and receives the mouse
				// down, and the panel's base handling is skipped.
				m_activeRoller = GetElementAtPoint(p, GetElementAtPointSkip.Disabled) as UIRoller;
				if(m_activeRoller != null)
				{
					m_activeRoller.Focus();
					e.Set(m_activeRoller, true);
					m_activeRoller.ProcessMouseDown(e);
					return;
				}
			}
			// A press outside any roller clears the target and focuses the panel itself.
			m_activeRoller = null;
			ElementContainer.SetFocusedElement(this);
			base.OnMouseDown (e);
		}
		
		/// <exclude/>
		protected internal override void OnMouseMove(UIMouseEventArgs e)
		{
			// While a roller holds the press, moves go only to it.
			if(m_activeRoller != null)
			{
				m_activeRoller.OnMouseMove(e);
				return;
			}
			else base.OnMouseMove (e);
		}

		/// <exclude/>
		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			if(m_activeRoller != null)
			{
				m_activeRoller.OnMouseUp(e);
			}
			else base.OnMouseUp(e);
			// The target is cleared after every mouse up, so only one press-and-release sequence
			// is captured at a time.
			m_activeRoller = null;
		}

		/// <exclude/>
		protected internal override void OnBindingContextChanged(EventArgs e)
		{
			// The guard stops the change from running again while it is being passed to the
			// rollers.
			if(m_bBindingContextChanging)
				return;
			m_bBindingContextChanging = true;
			base.OnBindingContextChanged(e);
			UIRollerCollection rc = Rollers;
			if (rc != null)
				for (int i = 0; i < rc.Count; i++)
				{
					UIControl child = rc[i];
					if (child != null) 
						child.OnParentBindingContextChanged(e);
				}
			m_bBindingContextChanging = false;
		}

		/// <exclude/>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Left moves focus back one roller; Right and Tab move it forward one. Keys already
			// handled by the base are left alone.
			if(IsValid && !e.Handled && 
				(e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Tab))
			{
				UIElement focused = ElementContainer.FocusedElement;
				int direction = (e.KeyCode == Keys.Left) ? -1 : 1;
				int i = 0; 
				for(i = 0; i < m_rollers.Count; i++)
				{
					if(m_rollers[i] == focused)
						break;
				}
				// If focus is not on a roller, Left does nothing and Right or Tab focus the first
				// roller.
				if(i == m_rollers.Count)
				{
					if(direction < 0) 
						return;
					i = 0;
				}
				else i += direction;
				// Moving past either end leaves the key unhandled. For example, with three rollers
				// and focus on the last one, Right gives index 3, which is out of range.
				if(i >= 0 && i < m_rollers.Count)
				{
					m_rollers[i].Focus();
					e.Handled = true;
				}
			}
		}

		/// <exclude/>
		public override bool SelectNextControl(UIElement ctl, bool forward, bool tabStopOnly, bool nested, bool wrap, bool allowOutsideControls)
		{
			return base.SelectNextControl (ctl, forward, tabStopOnly, nested, wrap, allowOutsideControls);
		}

		/// <exclude/>
		internal override void OnSetTheme(UITheme theme)
		{
			base.OnSetTheme(theme);
			// Each roller gets the same theme after the panel.
			foreach(UIRoller r in Rollers)
				r.OnSetTheme(theme);
		}

		/// <exclude/>
		internal override void ResetChildrenDrawObject(Flags flags)
		{
			// The panel resets only its rollers' draw objects here.
			foreach(UIRoller r in Rollers)
				r.ResetActualDrawObjects(flags);
		}

		/// <exclude/>
		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			// Default text for the panel uses the theme's roller text font, a DimGray color, and
			// top-left alignment.
			UIText text = p.Text;
			text.Font = style.Theme.m_roller.Text;
			text.ForeColor = Color.DimGray;
			TextAlignment = Alignment.TopLeft;
		}

		/// <exclude/>
		protected internal virtual void OnRollerAdded(UIElementEventArgs e)
		{
			UIRoller r = null;			
			if(e.Element is UIRoller)
			{
				// The panel's state flags are read before the roller is changed; only IsScaled is
				// used below.
				ElementInternalFlags flags = GetFlags(ElementInternalFlags.Hidden | ElementInternalFlags.Disabled | ElementInternalFlags.IsScaled | ElementInternalFlags.HideInPanel
					| ElementInternalFlags.ParentDisabled | ElementInternalFlags.ParentHidden);
				r = e.Element as UIRoller;
				r.HorizontalAlignment = HAlignment.Left;
				r.VerticalAlignment = VAlignment.Top;
				r.TouchScrollFriction = m_touchScrollFriction;
				r.ShowRollerTitles = ShowRollerTitles;
				r.TextAlignment = TextAlignment;
				UILabel title = r.TitleTemplate;
				// Panel values override the roller's own only when the panel has one: a non-null
				// font, or a color with non-zero alpha.
				if(m_titleFont != null)
					title.Font = m_titleFont;
				if(m_selection != null)
				{
					if(m_selection.ForeColor != Color.Transparent && !m_selection.ForeColor.IsEmpty)
						r.SelectedDataTemplate.ForeColor = m_selection.ForeColor;
					if(m_selection.Font != null)
						r.SelectedDataTemplate.Font = m_selection.Font;
				}
				if(m_rollerForeColor.A != 0)
					r.DataTemplate.ForeColor = m_rollerForeColor;
				if(m_titleForeColor.A != 0)
					title.ForeColor = m_titleForeColor;
				if(m_titleBackColor.A != 0)
					title.BackColor = m_titleBackColor;
				// The panel's minimum cell size is applied only if it differs from the default and
				// the roller still has the default, so a roller's own minimum is kept.
				if(m_cellMinimumSize != UIBaseListView.DefaultMinCellSize && r.CellMinimumSize == UIBaseListView.DefaultMinCellSize)
					r.CellMinimumSize = m_cellMinimumSize;
				// Clearing the roller font lets it use the inherited font.
				r.Font = null;
				r.AutoSize = AutoSize;
				// The roller copies the panel background only when its own brush differs, which
				// avoids needless copying.
				if(m_rollerBackground != null && !m_rollerBackground.Equals(r.m_baseAppearance.GetBrush()))
				{
					r.NormalBackground.Copy(m_rollerBackground);
				}
				// These subscriptions are what route roller selection events through the panel;
				// OnRollerRemoved undoes them.
				r.SelectedIndexChanged += new SelectedIndexChangedEventHandler(this.OnSelectedIndexChanged);
				r.SelectedIndexChanging += new SelectedIndexChangingEventHandler(this.OnSelectedIndexChanging);
				// A roller added after the panel was DPI-scaled is scaled once to match.
				if ((flags & ElementInternalFlags.IsScaled) != 0 && !r.HasFlags(ElementInternalFlags.IsScaled))
					r.Scale(Constants.ScaleFactor);
			}
			
		// Layout is marked changed even when the element is not a roller. The rearrange is
		// deferred while layout is suspended.
		SetFlags(ElementInternalFlags.LayoutChangeMask);
		if(!IsLayoutSuspended)
			Rearrange();
		}

		/// <exclude/>
		protected internal virtual void OnRollerRemoved(UIElementEventArgs e)
		{
			if(e.Element != null && e.Element is UIRoller)
			{
				UIRoller r = e.Element as UIRoller;
				// Delegates are compared by target and method, so new delegate instances remove
				// the handlers added in OnRollerAdded.
				r.SelectedIndexChanged -= new SelectedIndexChangedEventHandler(this.OnSelectedIndexChanged);
				r.SelectedIndexChanging -= new SelectedIndexChangingEventHandler(this.OnSelectedIndexChanging);
			}
			SetFlags(ElementInternalFlags.LayoutChangeMask);
			if(!IsLayoutSuspended)
				Rearrange();
		}

		/// <summary>
		/// Contains rollers list.
		/// </summary>
		[Category("Roller")]
		[Editor(typeof(Renvaren.UIElements.Design.UIRollerCollectionEditor),
			typeof(System.Drawing.Design.UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIRollerCollection Rollers 
		{
			get
			{
				// Created on first access, so reading Rollers never returns null.
				if(m_rollers == null) 
					m_rollers = new UIRollerCollection(this); 
				return m_rollers;
			}
		}	
		
		/// <exclude/>
		public override UIElement GetElementAtPoint(Point p, GetElementAtPointSkip skipValue)
		{
			// Converts the point into content coordinates and tests rollers from last to first,
			// returning the first element hit.
			if (Skip(p, skipValue))
				return null;
			if(m_rollers != null)
			{
				int rollerCount;
				if((rollerCount = m_rollers.Count) > 0)
				{
					Rectangle bounds = Bounds;
					Point content = ContentLocation;
					p.Offset(- (bounds.X + content.X), - (bounds.Y + content.Y));
					for(int i = rollerCount - 1; i >= 0; --i)
					{
						UIElement e = m_rollers[i];
							if((e = e.GetElementAtPoint(p, skipValue)) != null)
								return e;
					}
				}
			}
			UIElement ee = this;
			// If no roller is hit, the result moves up past any mouse-transparent ancestors; it
			// can be null if they all are transparent.
			while(ee != null && (ee.m_privateFlags & ElementInternalFlags.TransparentMouse) != 0)
				ee = ee.m_parent;
			return ee;
		}

		/// <exclude/>
		protected virtual bool ShouldSerializeRollers ()
		{
			// The roller collection is always serialized, even when it is empty.
			return true;
		}		
		
		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsValid
		{
			// Checks the field directly so it does not create the collection; many members check
			// it before reading Rollers[0].
			get { return (m_rollers != null && m_rollers.Count > 0); }
		}		

		/// <exclude/>
		protected internal override void OnGotFocus()
		{
			base.OnGotFocus ();
			// Focus given to the panel is passed on to the first roller.
			if(this.IsValid)
				m_rollers[0].Focus();
		}

		#region Removed inherited properties from VS designer

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text 
		{
			// Panel-level text and background properties are hidden from the designer and
			// serialization; rollers draw their own backgrounds through RollerBackground.
			get { return base.Text; }
			set { base.Text = value; }
		}
		
		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Color BackColor 
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new GradientColor BackgroundGradient
		{
			get { return base.BackgroundGradient; }
			set { base.BackgroundGradient = value; }
		}

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Image BackgroundImage 
		{
			get { return base.BackgroundImage; }
			set { base.BackgroundImage = value; }
		}

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ImageLayout BackgroundImageLayout	
		{
			get { return base.BackgroundImageLayout; }
			set { base.BackgroundImageLayout = value;   }
		}

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ImageBrushProperties BackgroundImageProperties 
		{
			get { return base.BackgroundImageProperties; }
			set { base.BackgroundImageProperties = value; }
		}

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new UIBrush DisabledBackground 
		{
			get { return base.DisabledBackground; }
		}

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new UIBrush FocusedBackground 
		{
			get { return base.FocusedBackground; }
		}

		/// <exclude/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Thickness Padding 
		{
			// Padding is still used in layout through the base value; it is hidden only from the
			// designer.
			get { return base.Padding; }
			set { base.Padding = value; }
		}
		#endregion
	}
	#endregion
}
