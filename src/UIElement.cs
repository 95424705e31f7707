/*
 * Provides a drawable, focusable element that sits in a tree of panels hosted by a container
 * control, and the child collection those panels use. State such as enabled, focus, tab stop,
 * auto-size and pending layout is kept as bits in m_privateFlags. Layout work is deferred through
 * the LayoutUpdated flag and the m_layoutSuspend counter, and runs when drawing, when layout
 * resumes or when the element is shown. Painting goes through DrawElement in a fixed order:
 * background, content, PostPaint, Paint, then border, with clipping for rounded corners. Input
 * arrives through the Process* methods, which raise On* methods and events; arrow keys and Tab
 * walk the tab order through SelectNextControl.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Renvaren.Drawing;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	public class UIElement : UIRectangle
	{
		/// <summary>
		/// Called by DrawElement after the content paints and before the Paint event and the
		/// border, with the element's absolute bounds and its content rectangle.
		/// </summary>
		internal delegate void PostPaintDescriptorHandler(UIPaintEventArgs e, Rectangle bounds, Rectangle content);

		/// <summary>
		/// Holds a UIPanel's children. It gives each added child a tab index when it has none,
		/// reorders children (BringToFront moves a child to the last index, SendToBack to index 0),
		/// and searches tab order across nested panels.
		/// </summary>
		public class UIElementCollection : UIBaseElementCollection
		{
			/// <summary>
			/// Highest tab index seen among added children. It starts at -1 so the first
			/// auto-assigned index is 0, and removing a child does not lower it.
			/// </summary>
			private int m_maxTabIndex = -1;

			protected UIPanel Owner => (UIPanel)m_owner;

			/// <summary>
			/// An out-of-range read returns null instead of throwing, and an out-of-range write is
			/// ignored without error.
			/// </summary>
			public UIElement this[int index]
			{
				get
				{
					if (index >= 0 && index < List.Count)
					{
						return (UIElement)base.InnerList[index];
					}
					return null;
				}
				set
				{
					if (index >= 0 && index < List.Count)
					{
						List[index] = value;
					}
				}
			}

			public UIElementCollection(UIPanel owner)
				: base(owner)
			{
			}

			public virtual int Add(UIElement value)
			{
				int result = List.Add(value);
				// Runs after the add, so the element is already in the list when it receives an
				// index.
				UpdateTabIndex(value);
				return result;
			}

			public void Insert(int index, UIElement value)
			{
				List.Insert(index, value);
				UpdateTabIndex(value);
			}

			public void Remove(UIElement value)
			{
				// Removing an element that is not in the list does nothing.
				int index = List.IndexOf(value);
				if (index >= 0)
				{
					RemoveAt(index);
				}
			}

			/// <summary>
			/// An element whose _TabIndex is still -1 gets max+1, while an explicit index only
			/// raises the max. Example: adding A (unset), then B (TabIndex 5), then C (unset) gives
			/// A 0, max 5, then C 6.
			/// </summary>
			private void UpdateTabIndex(UIElement value)
			{
				if (value._TabIndex < 0)
				{
					int nextIndex = m_maxTabIndex + 1;
					m_maxTabIndex = nextIndex;
					value._TabIndex = nextIndex;
				}
				else if (value._TabIndex > m_maxTabIndex)
				{
					m_maxTabIndex = value._TabIndex;
				}
			}

			internal void BringToFront(UIElement child)
			{
				SetChildIndex(child, Count - 1);
			}

			public void SendToBack(UIElement child)
			{
				SetChildIndex(child, 0);
			}

			/// <summary>
			/// A negative newIndex is ignored, and one past the end is clamped to Count-1. Nothing
			/// happens when the child is not in this list or is already at newIndex.
			/// </summary>
			public void SetChildIndex(UIElement child, int newIndex)
			{
				int oldIndex = List.IndexOf(child);
				if (newIndex >= 0)
				{
					if (newIndex >= Count)
					{
						newIndex = Count - 1;
					}
					if (!(oldIndex < 0 || oldIndex == newIndex))
					{
						int shift = newIndex - oldIndex;
						// Neighbouring slots only need the other item copied into the old slot.
						// The child itself is written to the new slot below.
						if (shift == -1 || shift == 1)
						{
							base.InnerList[oldIndex] = base.InnerList[newIndex];
						}
						else
						{
							// Farther moves pass Copy a source, a destination and a count. Forward
							// from 1 to 4 gives source 2, destination 1, count 3. Backward from 4
							// to 1 gives source 1, destination 2 and count 3 after the sign flip.
							int sourceIndex = 0;
							int destinationIndex = 0;
							if (shift > 0)
							{
								sourceIndex = oldIndex + 1;
								destinationIndex = oldIndex;
							}
							else
							{
								sourceIndex = newIndex;
								destinationIndex = newIndex + 1;
								shift = -shift;
							}
							UITemplateCollection.Copy(this, sourceIndex, this, destinationIndex, shift);
						}
						base.InnerList[newIndex] = child;
						bool invalidate = true;
						// For a hosted, non-template child whose parent rearranges on child layout
						// changes, the parent rearranges instead of the child repainting. The mask
						// test requires IsRearranging to be clear, so a rearrange already in
						// progress is not entered again.
						if (child.m_control != null && (child.m_privateFlags & ElementInternalFlags.Template) == 0)
						{
							UIPanel parentPanel = child.m_parent as UIPanel;
							if (parentPanel != null && (parentPanel.m_privateFlags & (ElementInternalFlags.RearrangeOnChildLayoutChanged | ElementInternalFlags.IsRearranging)) == ElementInternalFlags.RearrangeOnChildLayoutChanged)
							{
								invalidate = false;
								parentPanel.Rearrange(true);
							}
						}
						if (invalidate)
						{
							child.Invalidate();
						}
						// Passes the old index, so owner handlers can see where the child came
						// from.
						OnChildIndexChanged(oldIndex, child);
					}
				}
			}

			/// <summary>
			/// Looks in this list first, then depth-first through nested panels. nestedCollection
			/// is set to the collection that actually holds the child. When the child is found
			/// nowhere, the result is -1 with nestedCollection set to this.
			/// </summary>
			public int GetChildIndex(UIElement child, out UIElementCollection nestedCollection)
			{
				int index = List.IndexOf(child);
				if (index < 0)
				{
					foreach (UIElement element in List)
					{
						if (element is UIPanel)
						{
							index = ((UIPanel)element).Children.GetChildIndex(child, out nestedCollection);
							if (index >= 0)
							{
								return index;
							}
						}
					}
				}
				nestedCollection = this;
				return index;
			}

			private static bool HigherTabIndex(UIElement e, UIElement elemToCompare)
			{
				return e.TabIndex > elemToCompare.TabIndex;
			}

			private static bool LowerTabIndex(UIElement e, UIElement elemToCompare)
			{
				return e.TabIndex < elemToCompare.TabIndex;
			}

			/// <summary>
			/// Forward, it picks the eligible child with the smallest TabIndex greater than
			/// element's; backward, the largest smaller one. A child with the same TabIndex counts
			/// only if the scan meets it after element. With a null element, it picks the lowest
			/// (forward) or highest (backward) eligible TabIndex. With nested, it descends into
			/// panels it lands on.
			/// </summary>
			public UIElement GetNextByTabIndex(UIElement element, bool forward, bool tabStopOnly, bool nested)
			{
				Func<UIElement, UIElement, bool> isAfter;
				Func<UIElement, UIElement, bool> isCloser;
				int start;
				int end;
				int step;
				if (forward)
				{
					// isAfter decides whether a candidate lies past the element in the scan
					// direction. isCloser decides whether it beats the current best. Swapping the
					// pair and the scan direction turns the same loop into a backward search.
					isAfter = HigherTabIndex;
					isCloser = LowerTabIndex;
					start = 0;
					end = Count;
					step = 1;
				}
				else
				{
					isAfter = LowerTabIndex;
					isCloser = HigherTabIndex;
					start = Count - 1;
					end = -1;
					step = -1;
				}
				UIElement result = null;
				if (element != null)
				{
					bool passedElement = false;
					for (int i = start; i != end; i += step)
					{
						UIElement candidate = this[i];
						// A candidate must be enabled and visible, and either focusable (and a tab
						// stop when tabStopOnly) or, when nested, a tab-stop panel that can be
						// entered.
						if (candidate.IsEnabledVisible && ((candidate.IsFocusable && (!tabStopOnly || candidate.TabStop)) || (candidate.TabStop && nested && candidate is UIPanel)))
						{
							// Example, forward, with children [X(1), E(2), Y(2), Z(3)] and element
							// E. X is not after. E itself is not picked because passedElement is
							// still false. Y ties and comes after E, so it is picked. Z loses
							// because 3 is not lower than 2, so the result is Y.
							if (isAfter(candidate, element) || (candidate.TabIndex == element.TabIndex && passedElement))
							{
								if (result != null && !isCloser(candidate, result))
								{
									continue;
								}
								result = candidate;
								continue;
							}
						}
						if (candidate == element)
						{
							passedElement = true;
						}
					}
				}
				else
				{
					for (int j = start; j != end; j += step)
					{
						UIElement candidate = this[j];
						// The strict isCloser test keeps the first child met in scan order when
						// several share the best TabIndex.
						if (candidate.IsEnabledVisible && ((candidate.IsFocusable && (!tabStopOnly || candidate.TabStop)) || (candidate.TabStop && nested && candidate is UIPanel)) && (result == null || isCloser(candidate, result)))
						{
							result = candidate;
						}
					}
				}
				// A page panel is replaced by its selected page, so focus enters the visible page.
				// If that page is null, the result becomes null.
				UIPagePanel pagePanel = result as UIPagePanel;
				if (pagePanel != null)
				{
					result = pagePanel.SelectedPage;
				}
				if (nested && result is UIPanel)
				{
					// Entering a panel restarts the search at its first (or last) eligible child.
					// An empty page panel is returned itself. Any other empty panel makes the
					// search continue after that panel in this collection.
					UIElement nestedResult = ((UIPanel)result).Children.GetNextByTabIndex(null, forward, tabStopOnly, nested);
					if (nestedResult == null)
					{
						if (pagePanel != null)
						{
							return pagePanel;
						}
						nestedResult = GetNextByTabIndex(result, forward, tabStopOnly, nested);
					}
					return nestedResult;
				}
				return result;
			}

			protected override void OnInsert(int index, object value)
			{
				UIElement element = value as UIElement;
				// An element still listed in another panel is first removed from that panel's
				// children, so it is not left in both lists.
				if (element != null && element.Parent != null && element.Parent != m_owner && element.Parent is UIPanel)
				{
					((UIPanel)element.Parent).Children.Remove(element);
				}
				base.OnInsert(index, value);
			}

			/// <summary>
			/// These three hooks forward list changes to the owner panel as events carrying the
			/// element and its index.
			/// </summary>
			internal override void OnElementAdded(int index, UIElement e)
			{
				((UIPanel)m_owner).OnControlAdded(new UIElementIndexEventArgs(e, index));
			}

			internal override void OnElementRemoved(int index, UIElement e)
			{
				((UIPanel)m_owner).OnControlRemoved(new UIElementIndexEventArgs(e, index));
			}

			internal virtual void OnChildIndexChanged(int index, UIElement e)
			{
				((UIPanel)m_owner).OnChildIndexChanged(new UIElementIndexEventArgs(e, index));
			}
		}

		public static readonly string DataContextSource = "(DataContext)";

		/// <summary>
		/// Cached draw objects resolved for the element's current state. A DrawChanged bit in its
		/// m_flagsEx makes ActualDrawObjects rebuild them on the next read.
		/// </summary>
		internal DrawObjects m_actualDrawObjects;

		internal PostPaintDescriptorHandler PostPaint;

		/// <summary>
		/// -1 means no tab index has been assigned yet. The TabIndex setter rejects negatives, so
		/// -1 only comes from this initial value, and UIElementCollection assigns a real index when
		/// the element is added.
		/// </summary>
		private int _TabIndex = -1;

		private GridLocation m_gridPosition = GridLocation.Empty;

		/// <summary>
		/// Pixels captured under the element while the SaveBackground flag is set, in 16bpp RGB565.
		/// The buffer is reused as long as it is large enough, and released when the element hides
		/// or the flag clears.
		/// </summary>
		internal VirtualBitmap _SavedBackground;

		private ContextMenu m_contextMenu;

		/// <summary>
		/// Nesting count for SuspendLayout and ResumeLayout. Any value above zero makes
		/// IsLayoutSuspended true.
		/// </summary>
		internal int m_layoutSuspend;

		/// <summary>
		/// The three background getters read the base appearance per state. The matching
		/// ShouldSerialize and Reset pairs below follow the designer naming pattern that decides
		/// whether each value is stored.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UIBrush NormalBackground => GetClonedBackground(m_baseAppearance, ElementState.Normal);

		[Category("Appearance - Focused/Disabled/Pressed")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIBrush DisabledBackground => GetClonedBackground(m_baseAppearance.Disabled, ElementState.Disabled);

		[Category("Appearance - Focused/Disabled/Pressed")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIBrush FocusedBackground => GetClonedBackground(m_baseAppearance.Focused, ElementState.Focused);

		[Category("Appearance")]
		[Description("Occurs when an element needs repainting.")]
		public event UIPaintEventHandler Paint;

		[Category("Appearance")]
		public event UIInvalidateEventHandler Invalidated;

		[Category("Layout")]
		public event EventHandler LayoutChanged;

		[Category("Property Changed")]
		[Description("Occurs when the element's visible state changes.")]
		public event EventHandler VisibleChanged;

		[Category("Behavior")]
		[Description("Indicates whether the element is enabled.")]
		[XmlIgnore]
		public bool Enabled
		{
			get
			{
				// Any bit in DisabledMask makes the element report disabled, not only the Disabled
				// bit the setter changes.
				return (m_privateFlags & ElementInternalFlags.DisabledMask) == 0;
			}
			set
			{
				// When the flag call returns false, nothing further runs. Otherwise a non-template
				// element marks its draw objects stale, lets OnEnabledChanged move focus away, and
				// repaints.
				if (value)
				{
					if (!ResetFlags(ElementInternalFlags.Disabled))
					{
						return;
					}
				}
				else if (!SetFlags(ElementInternalFlags.Disabled))
				{
					return;
				}
				if (!IsTemplate)
				{
					ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
					OnEnabledChanged();
					Invalidate();
				}
			}
		}

		[Category("Behavior")]
		[Description("The shortcut menu to display when the user right-clicks the element.")]
		public virtual ContextMenu ContextMenu
		{
			get
			{
				return m_contextMenu;
			}
			set
			{
				m_contextMenu = value;
			}
		}

		[Category("Action")]
		[Description("Occurs when the shortcut menu displays.")]
		public event UIContextMenuPopupEventHandler ContextMenuPopup;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool InvokeRequired
		{
			get
			{
				// With no container there is no thread to marshal to, so it reports false and
				// callers run directly.
				if (ElementContainer != null)
				{
					return ElementContainer.InvokeRequired;
				}
				return false;
			}
		}

		[Category("Layout")]
		[Description("Use optimal control size. Size property is ignored.")]
		[XmlIgnore]
		public bool AutoSize
		{
			get
			{
				return (m_privateFlags & ElementInternalFlags.AutoSizeMode) != 0;
			}
			set
			{
				// Turning AutoSize on marks the size invalid and repaints. Turning it off only
				// raises the change, so the last computed size stays in the layout.
				if (value)
				{
					if (SetFlags(ElementInternalFlags.AutoSizeMode))
					{
						SetAutoSizeInvalid();
						OnAutoSizeChanged();
						Invalidate();
					}
				}
				else if (ResetFlags(ElementInternalFlags.AutoSizeMode))
				{
					OnAutoSizeChanged();
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsLayoutSuspended
		{
			get
			{
				// Disposed elements count as suspended, so no layout runs on them.
				if (m_layoutSuspend > 0 || m_isDisposed)
				{
					return true;
				}
				if (m_control != null)
				{
					return m_control.IsLayoutSuspended;
				}
				// With no host control, a non-template element counts as suspended, while a
				// template does not.
				return (m_privateFlags & ElementInternalFlags.Template) == 0;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Capture
		{
			get
			{
				UIElementControl elementContainer = ElementContainer;
				if (elementContainer != null && elementContainer.MouseCapture == this)
				{
					return true;
				}
				return false;
			}
			set
			{
				UIElementControl elementContainer = ElementContainer;
				if (elementContainer != null)
				{
					if (value)
					{
						elementContainer.SetCapture(this);
					}
					else
					{
						elementContainer.ReleaseCapture(this);
					}
				}
			}
		}

		[Category("Mouse")]
		[Description("Occurs when a mouse button is pressed.")]
		public event UIMouseEventHandler MouseDown;

		[Category("Mouse")]
		[Description("Occurs when the mouse is moved.")]
		public event UIMouseEventHandler MouseMove;

		[Category("Mouse")]
		[Description("Occurs when the mouse hover is activated.")]
		public event UIMouseEventHandler MouseHover;

		[Category("Mouse")]
		[Description("Occurs when the mouse whole is activated.")]
		public event UIMouseEventHandler MouseWheel;

		[Category("Mouse")]
		[Description("Occurs when the mouse is entering element.")]
		public event UIMouseEventHandler MouseEnter;

		[Category("Mouse")]
		[Description("Occurs when the mouse is leaving element.")]
		public event UIMouseEventHandler MouseLeave;

		[Category("Mouse")]
		[Description("Occurs when a mouse button is released.")]
		public event UIMouseEventHandler MouseUp;

		[Category("Action")]
		[Description("Occurs when the element is clicked.")]
		public event UIMouseEventHandler Click;

		[Category("Key")]
		[Description("Occurs when a key is first pressed.")]
		public event KeyEventHandler KeyDown;

		[Category("Key")]
		[Description("Occurs when a key is released.")]
		public event KeyEventHandler KeyUp;

		[Category("Key")]
		[Description("Occurs after the user is finished pressing a key.")]
		public event KeyPressEventHandler KeyPress;

		[Category("Focus")]
		[Description("Occurs when the element is getting focus.")]
		public event CancelEventHandler GettingFocus;

		[Category("Focus")]
		[Description("Occurs when the element gets focus.")]
		public event EventHandler GotFocus;

		[Category("Focus")]
		[Description("Occurs when the element loses focus.")]
		public event EventHandler LostFocus;

		[Category("Behavior")]
		[Description("Indicates whether the user can use the TAB key to give focus to the element.")]
		[XmlIgnore]
		public bool IsFocusable
		{
			get
			{
				return (m_privateFlags & ElementInternalFlags.IsFocusable) == ElementInternalFlags.IsFocusable;
			}
			set
			{
				if (value)
				{
					SetFlags(ElementInternalFlags.IsFocusable);
					return;
				}
				// Clearing the flag also asks the container to move focus off this element if it
				// holds it.
				ResetFlags(ElementInternalFlags.IsFocusable);
				if (m_control != null)
				{
					m_control.ResetFocus(this);
				}
			}
		}

		[Category("Behavior")]
		[Description("Indicates whether the element can possibly be returned as a hit test result from some portion of its rendered content.")]
		[XmlIgnore]
		public bool IsHitTestVisible
		{
			get
			{
				// Hit testing treats TransparentMouse elements as see-through. GetElementAtPoint
				// climbs past them to an ancestor.
				return (m_privateFlags & ElementInternalFlags.TransparentMouse) != ElementInternalFlags.TransparentMouse;
			}
			set
			{
				if (value)
				{
					ResetFlags(ElementInternalFlags.TransparentMouse);
				}
				else
				{
					SetFlags(ElementInternalFlags.TransparentMouse);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool Focused
		{
			get
			{
				// Passive templates never report focus, even when the container points at them.
				if (m_control != null && (m_privateFlags & ElementInternalFlags.PassiveTemplate) == 0)
				{
					return m_control.FocusedElement == this;
				}
				return false;
			}
		}

		[Category("Behavior")]
		[Description("Determines the index in the TAB order that this element will occupy.")]
		[XmlAttribute]
		public int TabIndex
		{
			get
			{
				// An unassigned element reports 0, so in tab order it ties with elements at index
				// 0.
				if (_TabIndex >= 0)
				{
					return _TabIndex;
				}
				return 0;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("TabIndex", $"Value of '{value}' is not valid for 'TabIndex'. 'TabIndex' must be greater than or equal to 0.");
				}
				_TabIndex = value;
			}
		}

		[Category("Behavior")]
		[Description("Indicates whether the user can use the TAB key to give focus to the element.")]
		[XmlIgnore]
		public bool TabStop
		{
			get
			{
				return (m_privateFlags & ElementInternalFlags.IsTabStop) == ElementInternalFlags.IsTabStop;
			}
			set
			{
				if (value)
				{
					SetFlags(ElementInternalFlags.IsTabStop);
				}
				else
				{
					ResetFlags(ElementInternalFlags.IsTabStop);
				}
			}
		}

		[Category("Property Changed")]
		[Description("Event raised when the value of the Parent property is changed on UIElement.")]
		public event EventHandler ParentChanged;

		internal GridLocation GridLocation
		{
			get
			{
				return m_gridPosition;
			}
			set
			{
				// Spans below 1 are raised to 1 before storing, and a grid parent is told to
				// re-place the element. The change test compares the value before that
				// normalization.
				if (m_gridPosition != value)
				{
					if (value.ColumnSpan < 1)
					{
						value.ColumnSpan = 1;
					}
					if (value.RowSpan < 1)
					{
						value.RowSpan = 1;
					}
					m_gridPosition = value;
					if (Parent is UIGridPanel)
					{
						((UIGridPanel)Parent).UpdateGridPosition(this);
					}
				}
			}
		}

		public UIElement()
		{
			m_actualDrawObjects = new DrawObjects();
		}

		internal UIElement(UIStyle style, string name)
			: base(style, name)
		{
			m_actualDrawObjects = new DrawObjects();
		}

		/// <summary>
		/// New elements start focusable and as tab stops.
		/// </summary>
		internal override ElementInternalFlags DefaultFlags()
		{
			return ElementInternalFlags.IsFocusable | ElementInternalFlags.IsTabStop;
		}

		protected override void Dispose(bool disposing)
		{
			// The base class is disposed first, then the cached draw objects are emptied and the
			// saved background bitmap is released.
			base.Dispose(disposing);
			if (disposing)
			{
				if (m_actualDrawObjects != null)
				{
					m_actualDrawObjects.Empty();
					m_actualDrawObjects = null;
				}
				if (_SavedBackground != null)
				{
					_SavedBackground.Dispose();
					_SavedBackground = null;
				}
			}
		}

		internal bool ScaleIfNotScaled()
		{
			// Scales only an unscaled element whose parent is already scaled, and reports whether
			// it did so, so scaling is applied at most once per element.
			if (m_parent != null && (m_privateFlags & ElementInternalFlags.IsScaled) == 0 && (m_parent.m_privateFlags & ElementInternalFlags.IsScaled) != 0)
			{
				Scale(Constants.ScaleFactor);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Layout is held off while both axes scale. A hosted element uses the host control's
		/// counter, and a free element suspends its whole subtree. The finally blocks restore the
		/// count even if Scale throws.
		/// </summary>
		public void Scale(SizeF factor)
		{
			if (m_control != null)
			{
				m_control.m_bSuspendLayout++;
				try
				{
					Scale(factor, factor);
				}
				finally
				{
					m_control.m_bSuspendLayout--;
				}
			}
			else
			{
				SuspendAllLayout(this);
				try
				{
					Scale(factor, factor);
				}
				finally
				{
					ResumeAllLayout(this);
				}
			}
		}

		protected virtual bool ShouldSerializeNormalBackground()
		{
			return m_baseAppearance.ShouldSerializeBrush(ElementState.Normal);
		}

		public virtual void ResetNormalBackground()
		{
			ResetBackground(ElementState.Normal);
		}

		protected virtual bool ShouldSerializeDisabledBackground()
		{
			return m_baseAppearance.ShouldSerializeBrush(ElementState.Disabled);
		}

		public virtual void ResetDisabledBackground()
		{
			ResetBackground(ElementState.Disabled);
		}

		protected virtual bool ShouldSerializeFocusedBackground()
		{
			return m_baseAppearance.ShouldSerializeBrush(ElementState.Focused);
		}

		public virtual void ResetFocusedBackground()
		{
			ResetBackground(ElementState.Focused);
		}

		protected override void OnInvalidated(UIInvalidateEventArgs e)
		{
			if (this.Invalidated != null)
			{
				this.Invalidated(this, e);
			}
		}

		protected override void OnLayoutChanged(EventArgs e)
		{
			// Pending layout runs now unless LayoutUpdated is set without RecalculateBounds, which
			// leaves it for the next draw. Neither flag set, or RecalculateBounds set, runs it.
			if ((m_privateFlags & (ElementInternalFlags.LayoutUpdated | ElementInternalFlags.RecalculateBounds)) != ElementInternalFlags.LayoutUpdated && !IsLayoutSuspended)
			{
				ProcessLayoutUpdate();
			}
			// A hosted element inside a panel that rearranges on child layout changes marks the
			// parent as updated and needing rearrangement. The rearrangement runs at once only
			// when CanInvalidate allows it.
			if (m_control != null && m_parent != null && m_parent is UIPanel && m_parent.HasFlags(ElementInternalFlags.RearrangeOnChildLayoutChanged))
			{
				m_parent.m_privateFlags = (m_parent.m_privateFlags | ElementInternalFlags.LayoutUpdated) | ElementInternalFlags.RearrangePanel;
				if (CanInvalidate)
				{
					((UIPanel)m_parent).RearrangeElements(true);
				}
			}
			if (this.LayoutChanged != null)
			{
				this.LayoutChanged(this, e);
			}
		}

		/// <summary>
		/// Paints the parent's back colour where this element does not cover it. A transparent
		/// element gets the whole clip filled when that colour has any alpha, and returns false. A
		/// rounded element gets only its corner squares filled, and returns true. Otherwise it
		/// returns false.
		/// </summary>
		internal bool FillRoundedOrAlphaControlBkgnd(UIPaintEventArgs e)
		{
			if (ActualDrawObjects.IsTransparent)
			{
				Color parentBackColor = base.ElementContainer.ParentBackColor;
				if (parentBackColor.A > 0)
				{
					using (SolidBrush brush = new SolidBrush(parentBackColor))
					{
						e.Graphics.FillRectangle(brush, e.Clip.Rectangle);
					}
				}
			}
			else
			{
				int radius;
				if ((radius = GetCornerRoundRadius) > 0)
				{
					// The radius is clamped to half the shorter side. Example: a 40x20 element
					// with radius 15 is limited to 10, giving 10x10 corner squares.
					int maxRadius = Math.Min(Size.Width, Size.Height) / 2;
					radius = ((radius > maxRadius) ? maxRadius : radius);
					Rectangle bounds = new Rectangle(0, 0, Size.Width, Size.Height);
					Rectangle clipRect = e.Clip.Rectangle;
					int offset = UIBrushBase.CornerRoundOffset(radius, BorderOffset);
					Rectangle innerRect = bounds;
					innerRect.Inflate(-offset, -offset);
					Rectangle[] corners = new Rectangle[4];
					// A corner square is filled only when the clip reaches into the band between
					// the outer bounds and innerRect on that corner's sides.
					if (clipRect.Top < innerRect.Top)
					{
						if (clipRect.Left < innerRect.Left)
						{
							corners[0] = new Rectangle(bounds.Left, bounds.Top, radius, radius);
						}
						if (clipRect.Right > innerRect.Right)
						{
							corners[1] = new Rectangle(bounds.Right - radius, bounds.Top, radius, radius);
						}
					}
					if (clipRect.Bottom > innerRect.Bottom)
					{
						if (clipRect.Left < innerRect.Left)
						{
							corners[2] = new Rectangle(bounds.Left, bounds.Bottom - radius, radius, radius);
						}
						if (clipRect.Right > innerRect.Right)
						{
							corners[3] = new Rectangle(bounds.Right - radius, bounds.Bottom - radius, radius, radius);
						}
					}
					Brush cornerBrush = null;
					for (int i = 0; i < 4; i++)
					{
						// An unset array slot is a default Rectangle whose Right is 0. A set
						// corner has Right of at least radius, so this test picks out the corners
						// chosen above.
						if (corners[i].Right != 0)
						{
							if (cornerBrush == null)
							{
								cornerBrush = new SolidBrush(base.ElementContainer.ParentBackColor);
							}
							e.Graphics.FillRectangle(cornerBrush, corners[i]);
						}
					}
					cornerBrush?.Dispose();
					return true;
				}
			}
			return false;
		}

		internal override void ResetActualDrawObjects(DrawObjects.Flags flags)
		{
			if (m_actualDrawObjects != null)
			{
				// Empty clears the cache outright. Any other flag is OR-ed into m_flagsEx, so
				// DrawChanged leads to a lazy rebuild in ActualDrawObjects.
				if (flags == DrawObjects.Flags.Empty)
				{
					m_actualDrawObjects.Empty();
				}
				else
				{
					m_actualDrawObjects.m_flagsEx |= flags;
				}
			}
		}

		/// <summary>
		/// Does nothing here. OnVisibleChanged calls it with Empty so that elements with children
		/// can clear those caches too.
		/// </summary>
		internal virtual void ResetChildrenDrawObject(DrawObjects.Flags flags)
		{
		}

		internal DrawObjects ActualDrawObjects
		{
			get
			{
				// Rebuilds only when DrawChanged is set, using the current State. A passive
				// template is emptied first, so nothing from an earlier state survives.
				if ((m_actualDrawObjects.m_flagsEx & DrawObjects.Flags.DrawChanged) != 0)
				{
					ElementState state = State;
					if ((m_privateFlags & ElementInternalFlags.PassiveTemplate) != 0)
					{
						m_actualDrawObjects.Empty();
					}
					m_actualDrawObjects.Initialize(this, state);
				}
				return m_actualDrawObjects;
			}
		}

		internal DrawObjects CreateActualDrawObjects(ElementState style)
		{
			m_actualDrawObjects.Initialize(this, style);
			return m_actualDrawObjects;
		}

		/// <summary>
		/// Precedence is passive template, then disabled, pressed, focused, and finally normal. A
		/// disabled element that still has focus therefore reports Disabled.
		/// </summary>
		internal ElementState State
		{
			get
			{
				if ((m_privateFlags & ElementInternalFlags.PassiveTemplate) != 0)
				{
					return ElementState.Normal;
				}
				if ((m_privateFlags & ElementInternalFlags.DisabledMask) != 0)
				{
					return ElementState.Disabled;
				}
				if ((m_privateFlags & ElementInternalFlags.Pressed) != 0)
				{
					return ElementState.Pressed;
				}
				if (m_control != null && Focused)
				{
					return ElementState.Focused;
				}
				return ElementState.Normal;
			}
		}

		/// <summary>
		/// Draws the element alone into a new bitmap of the given size. Layout is cleared and
		/// bounds set to the bitmap for the draw, then both are restored. RecalculateBounds is set
		/// again afterwards so the next layout pass recomputes the real bounds.
		/// </summary>
		public Bitmap ToImage(int width, int height)
		{
			Bitmap bitmap = new Bitmap(width, height);
			Graphics graphics = Graphics.FromImage(bitmap);
			if (graphics != null)
			{
				ElementLayout layout = m_layout;
				Rectangle bounds = m_Bounds;
				m_layout = ElementLayout.Empty;
				m_Bounds = new Rectangle(0, 0, width, height);
				ResetFlags(ElementInternalFlags.RecalculateBounds);
				if (UIBrushBase.IsTransparentBrush(m_baseAppearance.m_brush))
				{
					using (SolidBrush brush = new SolidBrush(Color.FromArgb(16777215)))
					{
						graphics.FillRectangle(brush, m_Bounds);
					}
				}
				DrawElement(new UIPaintEventArgs(graphics, null, m_Bounds), Point.Empty);
				m_Bounds = bounds;
				m_layout = layout;
				SetFlags(ElementInternalFlags.RecalculateBounds);
				return bitmap;
			}
			bitmap.Dispose();
			return null;
		}

		protected void DrawFixedTemplate(UIPaintEventArgs e, UIElement element, Rectangle elementRect, Point parentDrawPos)
		{
			// The template takes this element's Enabled state and the fixed rectangle. The draw
			// position is then shifted by the template's own location and its draw objects are
			// rebuilt for its state, so it paints in that state.
			element.Enabled = Enabled;
			element.SetFixedBounds(elementRect);
			Point location = element.Bounds.Location;
			parentDrawPos.Offset(location.X, location.Y);
			element.ActualDrawObjects.Initialize(element, element.State);
			element.DrawElement(e, parentDrawPos);
		}

		protected void DrawTemplate(UIPaintEventArgs e, UIElement element, Rectangle parentArea, Point parentDrawPos)
		{
			// Same as DrawFixedTemplate, except the template's bounds come from its layout applied
			// to parentArea.
			element.SetBounds(parentArea);
			Point location = element.Bounds.Location;
			parentDrawPos.Offset(location.X, location.Y);
			element.Enabled = Enabled;
			element.ActualDrawObjects.Initialize(element, element.State);
			element.DrawElement(e, parentDrawPos);
		}

		/// <summary>
		/// Positions the element inside the area, draws it, then subtracts the area offset to leave
		/// bounds relative. Example: area at (100,50) and layout bounds (5,5) draw at (105,55) and
		/// end at (5,5) again.
		/// </summary>
		internal void DrawElement(UIPaintEventArgs e, Point areaLocation, Size areaSize)
		{
			SetPosition(areaLocation, areaSize);
			DrawElement(e, m_Bounds.Location);
			m_Bounds.X -= areaLocation.X;
			m_Bounds.Y -= areaLocation.Y;
		}

		internal override void DrawElement(UIPaintEventArgs e, Point pos)
		{
			// Layout still pending from UpdateLayout is processed before anything is measured.
			if ((m_privateFlags & ElementInternalFlags.LayoutUpdated) != 0)
			{
				ResetFlags(ElementInternalFlags.LayoutUpdated);
				ProcessLayoutUpdate();
			}
			Point location = Bounds.Location;
			bool isContainersPanel = IsContainersPanel;
			// While AbsoluteBounds is set, m_Bounds holds paint coordinates (pos) instead of
			// parent-relative ones. The original location is put back and the flag cleared at the
			// end.
			SetFlags(ElementInternalFlags.AbsoluteBounds);
			// Captures the pixels under the element before painting when requested. Otherwise any
			// bitmap from an earlier capture is released.
			if ((m_privateFlags & ElementInternalFlags.SaveBackground) != 0)
			{
				SaveBackground(e, pos);
			}
			else if (_SavedBackground != null)
			{
				_SavedBackground.Dispose();
				_SavedBackground = null;
			}
			m_Bounds.Location = pos;
			if (isContainersPanel)
			{
				FillRoundedOrAlphaControlBkgnd(e);
			}
			ActualDrawObjects.StartDraw(this);
			// Clears BorderDone and ExternBorderDraw so state left from the previous paint does not
			// carry over; ExternBorderDraw may be set again just below.
			m_actualDrawObjects.m_tmpFlags &= ~(BrushFlagsEx.BorderDone | BrushFlagsEx.ExternBorderDraw);
			// A focused border thicker than the base appearance reserves is drawn outside the
			// normal border area, so its thickness is recorded and ExternBorderDraw is set.
			if (Focused && m_baseAppearance.Focused != null && m_baseAppearance.Focused.m_brush != null)
			{
				int borderThickness = m_baseAppearance.Focused.m_brush.m_borderThickness;
				if (borderThickness > m_baseAppearance.MaxAvailableBorder)
				{
					m_actualDrawObjects.m_borderThickness = (short)borderThickness;
					m_actualDrawObjects.m_tmpFlags |= BrushFlagsEx.ExternBorderDraw;
				}
			}
			// The content rectangle is moved into the same paint coordinates as m_Bounds.
			Rectangle contentRectangle = ContentRectangle;
			contentRectangle.Offset(pos.X, pos.Y);
			// Without content clipping or rounded corners, background and content paint straight
			// onto the current clip.
			if ((m_privateFlags & ElementInternalFlags.ClipContent) == 0 && m_roundedCornerRadius <= 0)
			{
				OnPaintBackground(e, Point.Empty);
				OnPaint(e, contentRectangle);
			}
			else
			{
				// The outer clip and the rounded-clip counter are saved so both can be restored
				// once the content is drawn.
				UIClip clip = e.Clip;
				UIClip elementClip = UIClip.Empty;
				bool clipRounded = (m_privateFlags & ElementInternalFlags.ClipRoundedBounds) != 0;
				int roundClipCounter = e.RoundClipCounter;
				// Uses the same radius clamp as FillRoundedOrAlphaControlBkgnd. A rounded clip is
				// needed only when the corner offset cuts into the content rectangle. Example:
				// bounds (0,0,100,40), content inset by 2 and offset 5 give 0+5 > 2, so the clip
				// is rounded.
				if (!clipRounded && m_roundedCornerRadius > 0)
				{
					int maxRadius = Math.Min(Size.Width, Size.Height) / 2;
					int radius = (GetCornerRoundRadius > maxRadius) ? maxRadius : GetCornerRoundRadius;
					m_actualDrawObjects.SetCornerRound(radius, RoundedCornerStyles);
					int offset = m_actualDrawObjects.CornerRoundOffset();
					if (offset > 0 && (m_Bounds.Left + offset > contentRectangle.Left || m_Bounds.Top + offset > contentRectangle.Top || m_Bounds.Right - offset < contentRectangle.Right || m_Bounds.Bottom - offset < contentRectangle.Bottom))
					{
						clipRounded = true;
					}
				}
				if (clipRounded)
				{
					m_actualDrawObjects.m_tmpFlags |= BrushFlagsEx.ExternBorderDraw;
				}
				else
				{
					// Turns off ExternBorderDraw when no rounded clip is needed for this pass.
					m_actualDrawObjects.m_tmpFlags &= ~BrushFlagsEx.ExternBorderDraw;
				}
				elementClip = m_actualDrawObjects.SetClip(e, m_Bounds, clipRounded);
				// The element clip is applied before the background only when rounded corners or
				// an outside border need it. Otherwise the background paints under the caller's
				// clip.
				if (elementClip.Region != null && (m_actualDrawObjects.NeedClipRoundedArea || m_actualDrawObjects.ExternBorderDraw))
				{
					e.SetClip(elementClip);
				}
				OnPaintBackground(e, Point.Empty);
				// With ClipContent, an existing region is narrowed to the content rectangle. With
				// no region, a new clip is built only when the current clip extends past the
				// content, so an already tight clip costs nothing.
				if ((m_privateFlags & ElementInternalFlags.ClipContent) != 0)
				{
					if (elementClip.Region != null)
					{
						elementClip.IntersectClip(e.Graphics, contentRectangle);
					}
					else
					{
						Rectangle clipRect = e.Clip.Rectangle;
						if (clipRect.Left < contentRectangle.Left || clipRect.Top < contentRectangle.Top || clipRect.Right > contentRectangle.Right || clipRect.Bottom > contentRectangle.Bottom)
						{
							elementClip = new UIClip(e, contentRectangle);
						}
					}
				}
				if (elementClip.Region != null)
				{
					// Content paints inside the element clip, then the outer clip is restored and
					// the region disposed. If setting the clip raised RoundClipCounter, it is
					// lowered by one so nested rounded clips stay balanced.
					e.SetClip(elementClip);
					OnPaint(e, contentRectangle);
					e.SetClip(clip);
					elementClip.Region.Dispose();
					if (roundClipCounter != e.RoundClipCounter)
					{
						e.RoundClipCounter--;
					}
				}
				else
				{
					OnPaint(e, contentRectangle);
				}
			}
			// PostPaint and Paint run after the content while bounds are still absolute.
			if (PostPaint != null)
			{
				PostPaint(e, m_Bounds, contentRectangle);
			}
			if (this.Paint != null)
			{
				this.Paint(this, e, contentRectangle);
			}
			// The border is drawn last, on top of everything, unless BorderDone was set during
			// painting.
			if ((m_actualDrawObjects.m_tmpFlags & BrushFlagsEx.BorderDone) == 0)
			{
				m_actualDrawObjects.DrawBorder(e, m_Bounds);
			}
			m_Bounds.Location = location;
			ResetFlags(ElementInternalFlags.AbsoluteBounds);
		}

		protected internal override void OnPaintBackground(UIPaintEventArgs e, Point p)
		{
			// Does nothing when the draw objects have no fill, leaving whatever is already under
			// the element.
			if (m_actualDrawObjects.HasFill)
			{
				m_actualDrawObjects.FillRectangle(e, m_Bounds, p);
			}
		}

		internal virtual void SaveBackground(UIPaintEventArgs e, Point pos)
		{
			Rectangle bounds = Bounds;
			Size size = bounds.Size;
			// The bitmap is created at the bounds size and replaced only when the element grows
			// past it in either dimension, so shrinking keeps the larger buffer. A zero-sized
			// element gets no bitmap.
			if (_SavedBackground == null)
			{
				if (size.Width > 0 && size.Height > 0)
				{
					_SavedBackground = new VirtualBitmap(size.Width, size.Height, PixelFormat.Format16bppRgb565);
				}
			}
			else if (size.Width > _SavedBackground.Width || size.Height > _SavedBackground.Height)
			{
				_SavedBackground.Dispose();
				_SavedBackground = new VirtualBitmap(size.Width, size.Height, PixelFormat.Format16bppRgb565);
			}
			if (_SavedBackground != null)
			{
				_SavedBackground.BlitFrom(e.Graphics, bounds, 0, 0);
			}
		}

		internal virtual bool RestoreBackground(UIPaintEventArgs e, Point pos)
		{
			if (_SavedBackground != null)
			{
				Rectangle bounds = Bounds;
				// Only the part inside the current clip is copied back. Example: bounds
				// (10,10,50,30) and clip (0,0,30,20) give target (10,10,20,10) and source
				// (0,0,20,10) inside the bitmap. Returns true only when something is drawn.
				Rectangle rectangle = Rectangle.Intersect(bounds, e.Clip.Rectangle);
				if (!rectangle.IsEmpty)
				{
					GraphicsEx.DrawImageEx(e.Graphics, _SavedBackground, rectangle.X, rectangle.Y, new Rectangle(rectangle.X - bounds.X, rectangle.Y - bounds.Y, rectangle.Width, rectangle.Height));
					return true;
				}
			}
			return false;
		}

		protected internal override void OnVisibleChanged(EventArgs e)
		{
			// Hiding releases the saved background. Showing clears the draw caches of this element
			// and its children and runs layout if the LayoutUpdated flag was set.
			if ((m_privateFlags & ElementInternalFlags.HiddenMask) != 0)
			{
				if (_SavedBackground != null)
				{
					_SavedBackground.Dispose();
					_SavedBackground = null;
				}
			}
			else
			{
				m_actualDrawObjects.Empty();
				ResetChildrenDrawObject(DrawObjects.Flags.Empty);
				if (ResetFlags(ElementInternalFlags.LayoutUpdated))
				{
					ProcessLayoutUpdate();
				}
			}
			// An element inside a UIStackPanel recalculates its bounds on each visibility change.
			if (m_parent is UIStackPanel)
			{
				RecalculateBounds();
			}
			if (this.VisibleChanged != null)
			{
				this.VisibleChanged(this, e);
			}
		}

		protected internal virtual void OnEnabledChanged()
		{
			// Only a focused element reacts. It passes focus forward, and if it still holds focus
			// afterwards (no other target took it) the container's focus is cleared.
			if (!Focused)
			{
				return;
			}
			SelectNextControl(forward: true);
			if (Focused && m_control != null)
			{
				m_control.SetFocusedElement(null);
			}
		}

		public void BringToFront()
		{
			if (m_parent != null && m_parent is UIPanel)
			{
				UIPanel panel = (UIPanel)m_parent;
				if (panel.HasChildren)
				{
					panel.Children.BringToFront(this);
				}
			}
		}

		public void SendToBack()
		{
			if (m_parent != null && m_parent is UIPanel)
			{
				UIPanel panel = (UIPanel)m_parent;
				if (panel.HasChildren)
				{
					panel.Children.SendToBack(this);
				}
			}
		}

		protected virtual bool ShouldSerializeContextMenu()
		{
			return ContextMenu != null;
		}

		public virtual void ResetContextMenu()
		{
			ContextMenu = null;
		}

		internal bool HandleContextMenu(UIMouseEventArgs e)
		{
			// Acts only for the right button when a menu and a container exist. The popup args
			// keep the original location, while the menu is shown at the location converted to
			// container coordinates. A handler can cancel, and the method returns true only when
			// the menu is shown.
			if (base.ElementContainer != null && ContextMenu != null)
			{
				Point location = e.Convert(e.Location, CoordinateSystem.Container);
				if (e.Button == MouseButtons.Right)
				{
					UIContextMenuPopupEventArgs popupArgs = new UIContextMenuPopupEventArgs(e.Location);
					OnContextMenuPopup(popupArgs);
					if (!popupArgs.Cancel)
					{
						ContextMenu.Show(base.ElementContainer, location);
						return true;
					}
				}
			}
			return false;
		}

		protected virtual void OnContextMenuPopup(UIContextMenuPopupEventArgs e)
		{
			if (this.ContextMenuPopup != null)
			{
				this.ContextMenuPopup(this, e);
			}
		}

		/// <summary>
		/// Marshals to the container's thread when one exists. Without a container, the delegate
		/// runs on the calling thread through reflection, which wraps any exception it throws in a
		/// TargetInvocationException.
		/// </summary>
		public object Invoke(Delegate method)
		{
			if (base.ElementContainer != null)
			{
				return base.ElementContainer.Invoke(method);
			}
			return method.Method.Invoke(method.Target, null);
		}

		public object Invoke(Delegate method, params object[] args)
		{
			if (base.ElementContainer != null)
			{
				return base.ElementContainer.Invoke(method, args);
			}
			return method.Method.Invoke(method.Target, args);
		}

		/// <summary>
		/// The async forms have no fallback and throw NotSupportedException when there is no
		/// container.
		/// </summary>
		public IAsyncResult BeginInvoke(Delegate method)
		{
			if (base.ElementContainer != null)
			{
				return base.ElementContainer.BeginInvoke(method);
			}
			throw new NotSupportedException("No UIElementPanelControl container!");
		}

		public IAsyncResult BeginInvoke(Delegate method, params object[] args)
		{
			if (base.ElementContainer != null)
			{
				return base.ElementContainer.BeginInvoke(method, args);
			}
			throw new NotSupportedException("No UIElementPanelControl container!");
		}

		public object EndInvoke(IAsyncResult asyncResult)
		{
			if (base.ElementContainer != null)
			{
				return base.ElementContainer.EndInvoke(asyncResult);
			}
			throw new NotSupportedException("No UIElementPanelControl container!");
		}

		protected override void OnAutoSizeChanged()
		{
			// In a panel, the panel reapplies its child layout and default behaviour and the
			// bounds are flagged for recalculation. Outside a panel the element becomes movable
			// and sizeable.
			if (m_parent != null && m_parent is UIPanel)
			{
				((UIPanel)m_parent).InitChildLayout(this);
				((UIPanel)m_parent).SetDefaultChildBehavior(this);
				SetFlags(ElementInternalFlags.RecalculateBounds);
			}
			else
			{
				SetLayoutBehavior(LayoutBehaviorRules.MoveableAndSizeable);
			}
		}

		/// <summary>
		/// Returns true when the element should be passed over for point p, given in parent
		/// coordinates. Invisible skips any hidden bit. Disabled skips hidden, disabled,
		/// hidden-in-panel and parent-disabled or parent-hidden elements. Transparent skips an
		/// element with a transparent base brush. Every mode then also skips a point outside
		/// Bounds.
		/// </summary>
		internal bool Skip(Point parentsPoint, GetElementAtPointSkip skipValue)
		{
			if (skipValue == GetElementAtPointSkip.Invisible)
			{
				if ((m_privateFlags & ElementInternalFlags.HiddenMask) != 0)
				{
					return true;
				}
			}
			else if (skipValue == GetElementAtPointSkip.Disabled)
			{
				if ((m_privateFlags & (ElementInternalFlags.Hidden | ElementInternalFlags.Disabled | ElementInternalFlags.HideInPanel | ElementInternalFlags.ParentDisabled | ElementInternalFlags.ParentHidden)) != 0)
				{
					return true;
				}
			}
			else if (skipValue == GetElementAtPointSkip.Transparent && UIBrushBase.IsTransparentBrush(UIAppearance.GetBrush((UIAppearance)m_baseAppearance)))
			{
				return true;
			}
			return !Bounds.Contains(parentsPoint);
		}

		public virtual UIElement GetElementAtPoint(Point p, GetElementAtPointSkip skipValue)
		{
			if (!Skip(p, skipValue))
			{
				UIElement element = this;
				// A hit on a mouse-transparent element is handed to the nearest ancestor that is
				// not transparent. The result is null if no such ancestor exists.
				while (element != null && (element.m_privateFlags & ElementInternalFlags.TransparentMouse) != 0)
				{
					element = element.m_parent;
				}
				return element;
			}
			return null;
		}

		public virtual void SuspendLayout()
		{
			m_layoutSuspend++;
		}

		public virtual void ResumeLayout()
		{
			// The count never drops below zero. OnLayoutResumed runs whenever the count is zero
			// after the call, including on extra ResumeLayout calls.
			if (m_layoutSuspend > 0)
			{
				m_layoutSuspend--;
			}
			if (m_layoutSuspend == 0)
			{
				OnLayoutResumed();
			}
		}

		internal void SuspendAllLayout(UIElement start)
		{
			// The parent is suspended before its children.
			start.SuspendLayout();
			if (start is UIPanel)
			{
				foreach (UIElement child in ((UIPanel)start).Children)
				{
					SuspendAllLayout(child);
				}
			}
		}

		internal void ResumeAllLayout(UIElement start)
		{
			// Children resume before their parent, so when the parent processes its pending layout
			// the children are no longer suspended.
			if (start is UIPanel)
			{
				foreach (UIElement child in ((UIPanel)start).Children)
				{
					ResumeAllLayout(child);
				}
			}
			start.ResumeLayout();
		}

		protected internal virtual void OnLayoutResumed()
		{
			if ((m_privateFlags & ElementInternalFlags.LayoutUpdated) != 0)
			{
				ProcessLayoutUpdate();
			}
		}

		/// <summary>
		/// Only marks layout pending and repaints. The layout itself runs in DrawElement, which
		/// processes the flag.
		/// </summary>
		public void UpdateLayout()
		{
			SetFlags(ElementInternalFlags.LayoutUpdated);
			if (DoInvalidate)
			{
				Invalidate();
			}
		}

		internal void RecalculateLayout()
		{
			SetFlags(ElementInternalFlags.LayoutUpdated | ElementInternalFlags.RecalculateBounds);
			Invalidate();
		}

		internal virtual void ProcessLayoutUpdate()
		{
			// The IsUpdatingLayout bit guards against re-entry from OnLayoutUpdated. While
			// suspended, the work is only marked pending so that resume or the next draw picks it
			// up.
			if ((m_privateFlags & ElementInternalFlags.IsUpdatingLayout) != 0)
			{
				return;
			}
			if (!IsLayoutSuspended)
			{
				SetFlags(ElementInternalFlags.IsUpdatingLayout);
				OnLayoutUpdated();
				ResetFlags(ElementInternalFlags.LayoutUpdated | ElementInternalFlags.IsUpdatingLayout);
			}
			else if ((m_privateFlags & ElementInternalFlags.LayoutUpdated) == 0)
			{
				SetFlags(ElementInternalFlags.LayoutUpdated);
			}
		}

		internal bool LayoutRecalculationNeeded
		{
			get
			{
				// True only when LayoutUpdated and StyleInitialized are both set and none of the
				// hidden, hidden-in-panel, parent-hidden or updating bits are set.
				return (m_privateFlags & (ElementInternalFlags.Hidden | ElementInternalFlags.LayoutUpdated | ElementInternalFlags.HideInPanel | ElementInternalFlags.StyleInitialized | ElementInternalFlags.ParentHidden | ElementInternalFlags.IsUpdatingLayout)) == (ElementInternalFlags.LayoutUpdated | ElementInternalFlags.StyleInitialized);
			}
		}

		protected internal virtual void OnLayoutUpdated()
		{
			// Auto-size that is on but not valid flags the bounds for recalculation. The same test
			// appears in OnParentChanged, RecalculateBounds and SetStackPanelPosition.
			if ((m_privateFlags & (ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize)) == ElementInternalFlags.AutoSizeMode)
			{
				SetFlags(ElementInternalFlags.RecalculateBounds);
			}
		}

		protected virtual void OnMouseDown(UIMouseEventArgs e)
		{
			if (this.MouseDown != null)
			{
				this.MouseDown(this, e);
			}
		}

		internal virtual bool ProcessMouseDown(UIMouseEventArgs e)
		{
			// The context menu takes precedence. When it is shown, MouseDown is not raised and the
			// method returns false.
			if (!HandleContextMenu(e))
			{
				OnMouseDown(e);
				return true;
			}
			return false;
		}

		protected internal virtual void OnMouseMove(UIMouseEventArgs e)
		{
			if (this.MouseMove != null)
			{
				this.MouseMove(this, e);
			}
		}

		internal virtual void ProcessMouseHover(UIMouseEventArgs e)
		{
			// Hover and wheel call the overridable hook first and then raise the event. The other
			// mouse On* methods raise their events themselves.
			OnMouseHover(e);
			if (this.MouseHover != null)
			{
				this.MouseHover(this, e);
			}
		}

		protected internal virtual void OnMouseHover(UIMouseEventArgs e)
		{
		}

		internal virtual void ProcessMouseWheel(UIMouseEventArgs e)
		{
			OnMouseWheel(e);
			if (this.MouseWheel != null)
			{
				this.MouseWheel(this, e);
			}
		}

		protected internal virtual void OnMouseWheel(UIMouseEventArgs e)
		{
		}

		protected internal virtual void OnMouseEnter(UIMouseEventArgs e)
		{
			if (this.MouseEnter != null)
			{
				this.MouseEnter(this, e);
			}
		}

		protected internal virtual void OnMouseLeave(UIMouseEventArgs e)
		{
			if (this.MouseLeave != null)
			{
				this.MouseLeave(this, e);
			}
		}

		protected internal virtual void OnMouseUp(UIMouseEventArgs e)
		{
			if (this.MouseUp != null)
			{
				this.MouseUp(this, e);
			}
		}

		protected internal virtual void OnClick(UIMouseEventArgs e)
		{
			if (this.Click != null)
			{
				this.Click(this, e);
			}
		}

		protected virtual void OnKeyDown(KeyEventArgs e)
		{
			if (this.KeyDown != null)
			{
				this.KeyDown(this, e);
			}
		}

		internal void ProcessKeyDown(KeyEventArgs e)
		{
			OnKeyDown(e);
			// Navigation runs only when no handler marked the key handled and the element is not a
			// template.
			if (e.Handled || IsTemplate)
			{
				return;
			}
			Keys keyCode = e.KeyCode;
			// This range covers Left, Up, Right and Down. Right and Down move forward, Left and Up
			// move back, and Shift+Tab moves back. The key is marked handled only when another
			// element is actually selected.
			if (keyCode >= Keys.Left && keyCode <= Keys.Down)
			{
				bool forward = keyCode == Keys.Right || keyCode == Keys.Down;
				if (SelectNextControl(forward))
				{
					e.Handled = true;
				}
			}
			else if (keyCode == Keys.Tab)
			{
				if (SelectNextControl(!e.Shift))
				{
					e.Handled = true;
				}
			}
		}

		protected virtual void OnKeyUp(KeyEventArgs e)
		{
			if (this.KeyUp != null)
			{
				this.KeyUp(this, e);
			}
		}

		internal void ProcessKeyUp(KeyEventArgs e)
		{
			OnKeyUp(e);
		}

		protected virtual void OnKeyPress(KeyPressEventArgs e)
		{
			if (this.KeyPress != null)
			{
				this.KeyPress(this, e);
			}
		}

		internal void ProcessKeyPress(KeyPressEventArgs e)
		{
			OnKeyPress(e);
		}

		public virtual bool SelectNextControl(UIElement ctl, bool forward, bool tabStopOnly, bool nested, bool wrap, bool allowOutsideControls)
		{
			if (m_isDisposed)
			{
				return false;
			}
			// A child always delegates to its parent with itself as the starting element; the ctl
			// argument is not used here.
			if (m_parent != null)
			{
				return m_parent.SelectNextControl(this, forward, tabStopOnly, nested, wrap, allowOutsideControls);
			}
			// A root element first lets the host control's WinForms parent try, if allowed. When
			// wrap is set, it then restarts from the first element of the root panel, with wrap
			// and outside controls turned off so the retry cannot loop.
			if (m_control != null)
			{
				if (allowOutsideControls)
				{
					Control parent = m_control.Parent;
					if (parent != null && parent.SelectNextControl(m_control, forward, tabStopOnly, nested, wrap))
					{
						return true;
					}
				}
				if (wrap && m_control.m_elementCtrl is UIPanel && ((UIPanel)m_control.m_elementCtrl).SelectNextControl(null, forward, tabStopOnly, nested, wrap: false, allowOutsideControls: false))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the default navigation: tab stops only, entering nested panels, wrapping, and
		/// leaving the host control.
		/// </summary>
		public bool SelectNextControl(bool forward)
		{
			if (m_parent != null)
			{
				return m_parent.SelectNextControl(this, forward, tabStopOnly: true, nested: true, wrap: true, allowOutsideControls: true);
			}
			if (m_control != null)
			{
				Control parent = m_control.Parent;
				if (parent != null && parent.SelectNextControl(m_control, forward, tabStopOnly: true, nested: true, wrap: true))
				{
					return true;
				}
			}
			return false;
		}

		protected internal virtual void OnGettingFocus(CancelEventArgs e)
		{
			if (this.GettingFocus != null)
			{
				this.GettingFocus(this, e);
			}
		}

		protected internal virtual void OnGotFocus()
		{
			// Focus changes the draw state, so the cached draw objects are marked stale before
			// handlers run.
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			if (this.GotFocus != null)
			{
				this.GotFocus(this, EventArgs.Empty);
			}
			if (m_baseAppearance.HasFocusBkgnd)
			{
				// With a focus background, a panel parent (but not a page panel) is asked to bring
				// the element into view. The explicit Invalidate is skipped when EnsureVisible
				// returns true.
				if (m_parent is UIPanel && !(m_parent is UIPagePanel) && ((UIPanel)m_parent).EnsureVisible(this))
				{
					return;
				}
				Invalidate();
			}
		}

		protected internal virtual void OnLostFocus()
		{
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			if (this.LostFocus != null)
			{
				this.LostFocus(this, EventArgs.Empty);
			}
			if (m_baseAppearance.HasFocusBkgnd)
			{
				Invalidate();
			}
		}

		public bool Focus()
		{
			// Returns false when the element is not hosted or the container refuses the focus
			// change.
			if (m_control != null && m_control.SetFocusedElement(this))
			{
				return true;
			}
			return false;
		}

		private bool ShouldSerializeTabIndex()
		{
			// A tab index of 0 is not stored, and neither is the unassigned -1.
			return _TabIndex > 0;
		}

		internal virtual void Copy(UIElement src)
		{
			// Copies geometry, padding, flags, the host control and the corner settings from src.
			m_Bounds = src.m_Bounds;
			m_layout = src.m_layout;
			m_padding = src.m_padding;
			// The own appearance flag stays until DisposeAppearance, so a shared style appearance is
			// never disposed for the source's flag.
			m_privateFlags = (src.m_privateFlags & ~ElementInternalFlags.AppearanceCloned) | (m_privateFlags & ElementInternalFlags.AppearanceCloned);
			m_control = src.m_control;
			m_roundedCornerRadius = src.m_roundedCornerRadius;
			m_roundedCornerStyles = src.m_roundedCornerStyles;
			// The element's own appearance is released first. It then shares src's appearance when
			// that one is not cloned, and takes its own copy when it is.
			DisposeAppearance();
			if (!src.IsAppearanceCloned)
			{
				m_baseAppearance = src.m_baseAppearance;
			}
			else
			{
				CloneElementStyle(src.m_baseAppearance);
			}
		}

		protected override void OnParentChanged(EventArgs e)
		{
			// A new parent gives a different available area, so an auto-size element that is not
			// valid is flagged for recalculation.
			if ((m_privateFlags & (ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize)) == ElementInternalFlags.AutoSizeMode)
			{
				SetFlags(ElementInternalFlags.RecalculateBounds);
			}
			if (this.ParentChanged != null)
			{
				this.ParentChanged(this, EventArgs.Empty);
			}
		}

		internal void SetGridPanelPosition(Rectangle parentArea, bool bInvalidate)
		{
			// A zero-width or zero-height cell hides the element inside the grid and hands focus
			// to the parent if the element had it. A cell with area shows it again and places it.
			if (parentArea.Width == 0 || parentArea.Height == 0)
			{
				SetFlags(ElementInternalFlags.HideInPanel);
				ResetFlags(ElementInternalFlags.RecalculateBounds);
				if (Focused && m_parent != null)
				{
					m_parent.Focus();
				}
			}
			else
			{
				ResetFlags(ElementInternalFlags.HideInPanel);
				RecalculateBounds(parentArea, bInvalidate);
			}
		}

		internal void SetStackPanelPosition(Rectangle parentArea, bool bVertical)
		{
			if ((m_privateFlags & (ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize)) == ElementInternalFlags.AutoSizeMode)
			{
				ValidateAutoSize();
			}
			// In a vertical stack the element keeps its horizontal alignment, is aligned to the
			// top, and keeps only its horizontal margins. Example: Left with margin (4,3,2,1)
			// becomes margin (4,0,0,0). Center drops every margin, and a horizontal stack mirrors
			// this on the vertical axis.
			if (bVertical)
			{
				HAlignment horizontalAlignment = m_layout.HorizontalAlignment;
				switch (horizontalAlignment)
				{
				case HAlignment.Left:
					m_layout = new ElementLayout(horizontalAlignment, VAlignment.Top, new Thickness(m_layout.Margin.Left, 0, 0, 0), m_layout.Size);
					break;
				case HAlignment.Right:
					m_layout = new ElementLayout(horizontalAlignment, VAlignment.Top, new Thickness(0, 0, m_layout.Margin.Right, 0), m_layout.Size);
					break;
				case HAlignment.Center:
					m_layout = new ElementLayout(horizontalAlignment, VAlignment.Center, Thickness.Empty, m_layout.Size);
					break;
				case HAlignment.Stretch:
					m_layout = new ElementLayout(horizontalAlignment, VAlignment.Top, new Thickness(m_layout.Margin.Left, 0, m_layout.Margin.Right, 0), m_layout.Size);
					break;
				}
			}
			else
			{
				VAlignment verticalAlignment = m_layout.VerticalAlignment;
				switch (verticalAlignment)
				{
				case VAlignment.Top:
					m_layout = new ElementLayout(HAlignment.Left, verticalAlignment, new Thickness(0, m_layout.Margin.Top, 0, 0), m_layout.Size);
					break;
				case VAlignment.Bottom:
					m_layout = new ElementLayout(HAlignment.Left, verticalAlignment, new Thickness(0, 0, 0, m_layout.Margin.Bottom), m_layout.Size);
					break;
				case VAlignment.Center:
					m_layout = new ElementLayout(HAlignment.Center, verticalAlignment, Thickness.Empty, m_layout.Size);
					break;
				case VAlignment.Stretch:
					m_layout = new ElementLayout(HAlignment.Left, verticalAlignment, new Thickness(0, m_layout.Margin.Top, 0, m_layout.Margin.Bottom), m_layout.Size);
					break;
				}
			}
			RecalculateBounds(parentArea, bInvalidateParent: false);
		}

		internal override void RecalculateBounds()
		{
			ResetFlags(ElementInternalFlags.RecalculateBounds);
			if (m_isDisposed)
			{
				return;
			}
			// With a parent, bounds come from the area the parent gives this child. A hosted,
			// non-template child of a panel that rearranges on layout changes then triggers a
			// rearrangement, unless one is already running.
			if (m_parent != null)
			{
				RecalculateBounds(m_parent.GetElementArea(this), bInvalidateParent: false);
				if ((m_parent.m_privateFlags & (ElementInternalFlags.RearrangeOnChildLayoutChanged | ElementInternalFlags.IsRearranging)) == ElementInternalFlags.RearrangeOnChildLayoutChanged && (m_privateFlags & ElementInternalFlags.Template) == 0 && m_control != null && m_parent is UIPanel)
				{
					((UIPanel)m_parent).Rearrange(true);
				}
			}
			else if (m_control != null)
			{
				// An element hosted by a control but not its root element and without a parent
				// fills the control's client size.
				if ((object)m_control.m_elementCtrl != this)
				{
					RecalculateBounds(new Rectangle(0, 0, m_control.Width, m_control.Height), bInvalidateParent: true);
				}
				else if (AutoSize)
				{
					// The auto-size root sizes itself to its desired size and then resizes the
					// host control. bSizeLocked is held during that assignment so Resize does not
					// feed the change back.
					if ((m_privateFlags & ElementInternalFlags.ValidAutoSize) == 0)
					{
						ValidateAutoSize();
					}
					Size size = m_layout.Size;
					RecalculateBounds(new Rectangle(0, 0, size.Width, size.Height), bInvalidateParent: false);
					if (!m_control.bSizeLocked && m_control.Size != size)
					{
						m_control.bSizeLocked = true;
						m_control.Size = size;
						m_control.bSizeLocked = false;
					}
				}
				else
				{
					// A fixed-size root takes the control's size. It flags layout and calls
					// OnResize only when the size actually changed.
					Size oldSize = m_Bounds.Size;
					Size controlSize = m_control.Size;
					m_Bounds = new Rectangle(0, 0, controlSize.Width, controlSize.Height);
					m_layout = ElementLayout.Empty;
					if (m_Bounds.Size != oldSize)
					{
						SetFlags(ElementInternalFlags.LayoutUpdated);
						OnResize(m_Bounds.Size);
					}
					ResetFlags(ElementInternalFlags.RecalculateBounds);
				}
			}
			else
			{
				// With neither parent nor control, bounds come straight from the layout, and the
				// RecalculateBounds flag stays set.
				Point location = Layout.Location;
				Size layoutSize = Layout.Size;
				m_Bounds = new Rectangle(location.X, location.Y, layoutSize.Width, layoutSize.Height);
				m_privateFlags |= ElementInternalFlags.RecalculateBounds;
			}
		}

		/// <summary>
		/// Computes bounds from the layout within parentArea, validating auto-size first unless
		/// layout is suspended. Returns true only when the size changed; a move alone returns
		/// false. A size change marks layout pending and calls OnResize.
		/// </summary>
		internal bool RecalculateBounds(Rectangle parentArea, bool bInvalidateParent)
		{
			Rectangle bounds = m_Bounds;
			bool result = false;
			if ((m_privateFlags & (ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize)) == ElementInternalFlags.AutoSizeMode && !IsLayoutSuspended)
			{
				ValidateAutoSize();
			}
			ResetFlags(ElementInternalFlags.RecalculateBounds);
			m_Bounds = m_layout.GetBounds(parentArea);
			if (m_Bounds.Size != bounds.Size)
			{
				result = true;
				m_privateFlags |= ElementInternalFlags.LayoutUpdated;
				OnResize(m_Bounds.Size);
				ResetFlags(ElementInternalFlags.RecalculateBounds);
			}
			// The parent repaints the union of the old and new bounds, unless the element is
			// hidden, a template, suspended from redraw, drawing, scrolling, or using absolute
			// bounds.
			if (bInvalidateParent && (m_privateFlags & (ElementInternalFlags.Hidden | ElementInternalFlags.Template | ElementInternalFlags.RedrawSuspended | ElementInternalFlags.IsDrawing | ElementInternalFlags.HideInPanel | ElementInternalFlags.StyleApplying | ElementInternalFlags.IsScrolling | ElementInternalFlags.AbsoluteBounds | ElementInternalFlags.ParentHidden)) == 0 && m_parent != null)
			{
				m_parent.InvalidateContent(Rectangle.Union(bounds, m_Bounds));
			}
			return result;
		}

		internal override void ValidateAutoSize()
		{
			if ((m_privateFlags & ElementInternalFlags.LayoutUpdated) != 0)
			{
				ProcessLayoutUpdate();
			}
			// The size is marked valid before DesiredSize is read.
			m_privateFlags |= ElementInternalFlags.ValidAutoSize;
			Size desiredSize = DesiredSize;
			// The layout size is rewritten and bounds flagged when the desired size differs from
			// the layout or current bounds, or when the layout stretches, since stretching can
			// change the size.
			if (desiredSize != m_layout.Size || m_layout.ContainStretch || m_Bounds.Size != desiredSize)
			{
				m_layout.SetSize(desiredSize);
				m_privateFlags |= ElementInternalFlags.RecalculateBounds;
			}
		}

		internal void OnContainerResized(Size sz)
		{
			// The element fills the container from the origin with an empty layout, and all
			// layout-change flags are set. OnResize runs only when the size differs.
			Size size = m_Bounds.Size;
			m_Bounds = new Rectangle(0, 0, sz.Width, sz.Height);
			m_layout = ElementLayout.Empty;
			SetFlags(ElementInternalFlags.LayoutChangeMask);
			ResetFlags(ElementInternalFlags.RecalculateBounds);
			if (size != sz)
			{
				OnResize(sz);
			}
		}

		internal override void Resize(Size sz)
		{
			// The root element of a control resizes the control itself (unless bSizeLocked) and
			// fills it. Asking for the current size does nothing.
			if (m_control != null && (object)m_control.m_elementCtrl == this)
			{
				if (!(m_control.Size != sz))
				{
					return;
				}
				if (!m_control.bSizeLocked)
				{
					m_control.Size = sz;
				}
				m_Bounds = new Rectangle(0, 0, sz.Width, sz.Height);
				m_layout = ElementLayout.Empty;
				ResetFlags(ElementInternalFlags.RecalculateBounds);
				OnLayoutChanged(EventArgs.Empty);
			}
			else if (m_layout.SetSize(sz))
			{
				ResetFlags(ElementInternalFlags.RecalculateBounds);
				Invalidate(m_Bounds);
				m_privateFlags |= ElementInternalFlags.LayoutChangeMask;
				OnLayoutChanged(EventArgs.Empty);
				Invalidate();
			}
		}

		internal void SetAlignment(HAlignment h, VAlignment v)
		{
			m_layout.HorizontalAlignment = h;
			m_layout.VerticalAlignment = v;
			m_privateFlags |= ElementInternalFlags.LayoutChangeMask;
		}

		internal void RegisterAsTemplate(UIControl owner)
		{
			bool wasTemplate = (m_privateFlags & ElementInternalFlags.Template) == ElementInternalFlags.Template;
			UIControl parent = m_parent;
			OnRegisterAsTemplate(owner, bRegister: true);
			// ParentChanged is raised only when the owner differs from the previous parent or the
			// element was not already a template.
			if (parent != owner || !wasTemplate)
			{
				OnParentChanged(EventArgs.Empty);
			}
		}

		internal virtual void OnRegisterAsTemplate(UIControl owner, bool bRegister)
		{
			// Registering drops focus held by the element. A different existing parent is detached
			// through the Parent setter before m_parent is set directly to the owner.
			if (bRegister && Focused && m_control != null)
			{
				m_control.SetFocusedElement(null);
			}
			UIControl parent = m_parent;
			if (parent != null && parent != owner)
			{
				Parent = null;
			}
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			m_layoutRules = LayoutBehaviorRules.MoveableAndSizeable;
			m_parent = owner;
			if (owner != null)
			{
				m_control = owner.ElementContainer;
				// A template under a scaled owner is scaled once to match it.
				if ((owner.m_privateFlags & ElementInternalFlags.IsScaled) != 0 && (m_privateFlags & ElementInternalFlags.IsScaled) == 0)
				{
					Scale(Constants.ScaleFactor);
				}
			}
			// Registering turns AutoSize off and marks the element as a template. Unregistering
			// clears that mark and flags bounds for recalculation.
			if (bRegister)
			{
				ResetFlags(ElementInternalFlags.AutoSizeMode);
				SetFlags(ElementInternalFlags.Template);
			}
			else
			{
				SetFlags(ElementInternalFlags.RecalculateBounds);
				ResetFlags(ElementInternalFlags.Template);
			}
		}

		internal void CalculateBounds(Rectangle parentArea)
		{
			// sizeChanged compares the old bounds with the area size, not with the computed
			// bounds, and OnResize receives the area size.
			bool sizeChanged = m_Bounds.Size != parentArea.Size;
			ResetFlags(ElementInternalFlags.RecalculateBounds);
			m_Bounds = m_layout.GetBounds(parentArea);
			if (sizeChanged)
			{
				OnResize(parentArea.Size);
			}
		}

		internal void SetRollerPosition(Point p, Size sz)
		{
			bool sizeChanged = m_Bounds.Size != sz;
			ResetFlags(ElementInternalFlags.RecalculateBounds);
			// Places the element by its top-left margin p at size sz, with bounds computed against
			// sz.
			m_layout = new ElementLayout(HAlignment.Left, VAlignment.Top, new Thickness(p.X, p.Y, 0, 0), sz);
			m_Bounds = m_layout.GetBounds(sz);
			if (sizeChanged)
			{
				OnResize(sz);
			}
		}

		internal void SetFixedBounds(Rectangle bounds)
		{
			Size size = m_Bounds.Size;
			ResetFlags(ElementInternalFlags.RecalculateBounds);
			m_Bounds = bounds;
			// The layout is rebuilt from the fixed rectangle, so a later layout pass reproduces
			// the same bounds.
			m_layout = new ElementLayout(bounds);
			if (size != m_Bounds.Size)
			{
				OnResize(m_Bounds.Size);
			}
		}

		internal void SetPosition(Point p, Size sz)
		{
			Size size = m_Bounds.Size;
			ResetFlags(ElementInternalFlags.RecalculateBounds);
			// OnResize sees the size before the offset p is added, and the bounds end up shifted
			// by p.
			m_Bounds = m_layout.GetBounds(sz);
			if (size != m_Bounds.Size)
			{
				OnResize(m_Bounds.Size);
			}
			m_Bounds.Offset(p.X, p.Y);
		}

		internal void ShiftElement(int shiftX, int shiftY)
		{
			m_Bounds.Offset(shiftX, shiftY);
		}

		protected internal override void OnWriteXml(UIWriter writer)
		{
			// Writes layout attributes, the grid location if set, padding if needed, then the
			// remaining properties, and the appearance only when this element owns a cloned one.
			PropertyCache properties = writer.GetProperties(this);
			m_layout.WriteXml(writer, null);
			if (m_gridPosition != GridLocation.Empty)
			{
				writer.WriteAttributeString("GridLocation", $"{m_gridPosition}");
			}
			if (ShouldSerializePadding())
			{
				writer.WriteAttributeString("Padding", m_padding.ToShortString(writer.X_DPIUnscale, writer.Y_DPIUnscale));
			}
			properties.Write(writer, this, null, false);
			if (IsAppearanceCloned)
			{
				m_baseAppearance.Write(writer);
			}
		}

		protected internal override bool OnReadDescendantElement(UIReader reader, string elementName)
		{
			// A Brush child whose Name matches one of the per-state background names from Normal
			// through Disabled becomes that state's cloned background. Any other Brush name is set
			// as a property by name. Other elements return false so the caller can handle them.
			if (elementName == "Brush")
			{
				string name = reader["Name"];
				for (ElementState elementState = ElementState.Normal; elementState <= ElementState.Disabled; elementState++)
				{
					if (name == UIStyle.bkgndNames[(int)elementState])
					{
						UIBrush brush = new UIBrush(reader);
						SetClonedBackground(elementState, brush);
						return true;
					}
				}
				return reader.SetProperty(this, name);
			}
			return false;
		}
	}
}
