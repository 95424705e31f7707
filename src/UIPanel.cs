/*
 * Provides a scrollable container element that holds a lazily created child collection and
 * arranges those children to size its document. It passes scaling, font, enabled and visible
 * state, theme, data context and layout notifications down to the children. Arrangement runs
 * through RearrangeElements, which has OnRearrange place the children against an area, sizes the
 * document grid with SetPanelSize, and may repeat once if the scroll bars change the content area.
 * The RearrangePanel flag marks pending work, IsRearranging blocks re-entry, and m_childrenArea
 * caches the available area until a resize, layout change or min-size change clears it. A mouse
 * press is routed to the child under the point, which keeps receiving mouse events until release.
 */
namespace Renvaren.UIElements
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel.Design;
	using System.ComponentModel;
	using System.Drawing.Text;

	using Renvaren.Controls.CommonControls;
	using Renvaren.UIElements.Controls;
	using Renvaren.UIElements.Internals;
	using Renvaren.UIElements.PrivHandlers;
	using Renvaren.UIElements.Templates;
	using Renvaren.UIElements.Themes;
	using Renvaren.UIElements.Design;


	/// <summary>
	///  Base panel.
	/// </summary>

	[Designer(typeof(UIPanelDesigner), typeof(System.ComponentModel.Design.IDesigner))]
	public class UIPanel : UIScrollView
	{

		/// <summary>
		/// Stays null until the Children getter creates it, so most members null-check it instead
		/// of forcing the collection into existence.
		/// </summary>
		UIElement.UIElementCollection m_children;
		/// <summary>
		/// Child chosen on mouse down; move, click and up events go to it while it is set, and
		/// mouse up and Dispose clear it.
		/// </summary>
		UIElement m_activeChild = null;
		/// <summary>
		/// Content area passed to this panel's last OnRearrange; a parent's OnRearrange compares it
		/// with its own area to decide whether this panel must re-measure its auto size.
		/// </summary>
		internal Size m_lastUsedContentArea = Size.Empty;
		/// <summary>
		/// Cache behind ChildrenArea; a zero width means it must be recomputed.
		/// </summary>
		Size m_childrenArea = Size.Empty;

		public UIPanel()
		{
			m_allowedScrollDirection = ScrollDirection.BothSingle;
			// Setting RearrangePanel here makes the first layout pass arrange the children.
			SetFlags(ElementInternalFlags.RearrangeOnChildLayoutChanged | ElementInternalFlags.RearrangePanel);
		}

		public UIPanel(UIScrollView src): base(src)
		{
			m_allowedScrollDirection = ScrollDirection.BothSingle;
			SetFlags(ElementInternalFlags.RearrangeOnChildLayoutChanged | ElementInternalFlags.RearrangePanel);
		}

		internal override ElementInternalFlags DefaultFlags()
		{
			return ElementInternalFlags.ClipContent | ElementInternalFlags.IsTabStop;
		}

		protected override void Dispose(bool disposing)
		{
			// Marked disposed before the children are cleared, so any OnControlRemoved call made
			// while they are cleared takes its short path that only notifies the container and
			// handlers.
			m_isDisposed = true;
			m_activeChild = null;
			if (m_children != null)
			{
				m_children.DisposeAndClear();
				m_children = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Serialized only when it differs from BothSingle, the value both constructors set.
		/// </summary>
		protected override bool	ShouldSerializeAllowedScrollDirection()
		{
			return m_allowedScrollDirection != ScrollDirection.BothSingle;
		}

		public override void ResetAllowedScrollDirection()
		{
			this.AllowedScrollDirection = ScrollDirection.BothSingle;
		}


		internal override void SetContainer(UIElementControl control, UIControl parent)
		{
			base.SetContainer(control, parent);

			// Child elements are given the same control, with this panel as their parent.
			if (m_children != null)
				m_children.SetContainer(control, this);
		}

		/// <summary>
		/// Subclasses can return false to keep child sizes fixed when the panel scales; auto size
		/// is still invalidated and a pending rearrangement still runs.
		/// </summary>
		protected virtual bool ScaleChildren {get{ return true;} }

		internal override void Scale(SizeF includedFactor, SizeF excludedFactor)
		{
			base.Scale (includedFactor, excludedFactor);
			ScaleChildElements(includedFactor, excludedFactor);
		}

		void ScaleChildElements(SizeF includedFactor, SizeF excludedFactor)
		{
			if (m_children != null && ScaleChildren)
				m_children.Scale(includedFactor, excludedFactor);
			// Clearing ValidAutoSize forces the next auto-size measurement to use the scaled
			// sizes.
			ResetFlags(ElementInternalFlags.ValidAutoSize);
			if (HasFlags(ElementInternalFlags.RearrangePanel))
				Rearrange(false);
		}

		protected internal override void OnFontChanged(UIElement fontOwner, Font font)
		{
			// Painting stays locked while the font reaches this element and every child, so the
			// panel rearranges and repaints once afterwards instead of once per child.
			if (ElementContainer != null)
				ElementContainer.PaintLocked = true;

			base.OnFontChanged (fontOwner, font);
			if (m_children != null)
				m_children.OnFontChanged(fontOwner, font);

			if (ElementContainer != null)
			{
				ElementContainer.PaintLocked = false;
				if (!IsLayoutSuspended) 
				{ 
					if (HasFlags(ElementInternalFlags.RearrangePanel))
						Rearrange(false); 
					Invalidate(); 
				}
			}
		}

		protected internal override Size DefaultSize
		{
			get
			{
				// Matches the 200 fallback that CalculateChildrenBounds uses when no size can be
				// found.
				return new Size(200, 200);
			}
		}

		protected override Size OnCalculateDesiredContentSize()
		{
			// While an arrangement is pending, the desired size is measured by arranging against
			// the children's own extents. Otherwise the current document size is returned. The
			// RearrangePanel flag is not cleared here.
			if (HasFlags(ElementInternalFlags.RearrangePanel))
			{
				Size sizeInfo = CalculateChildrenBounds();
				Size res = OnRearrange(sizeInfo);
				m_lastUsedContentArea = sizeInfo;
				return res;
			}
			return DocumentSize;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIElement.UIElementCollection Children
		{
			get
			{
				// Created through the virtual factory, so subclasses can supply their own
				// collection type.
				if (m_children == null)
					m_children = CreateElementCollection();
				return m_children;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HasChildren
		{
			get
			{
				return m_children != null && m_children.Count > 0;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HasFocusableChild
		{
			get
			{
				// A nested panel is never counted as focusable itself; it counts only if one of
				// its descendants is focusable.
				if (m_children != null)
				foreach (UIElement child in m_children)
				{
					UIPanel panel = child as UIPanel;
					if (panel != null)
					{
						if (panel.HasFocusableChild)
							return true;
					}
					else if (child.IsFocusable)
						return true;
				}
				return false;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool HasActiveChild
		{
			get
			{
				// A leaf child counts as active when none of the hidden, disabled,
				// mouse-transparent or hide-in-panel flags, its own or inherited from a parent, is
				// set. Nested panels count only through their descendants.
				if (m_children != null)
					foreach (UIElement child in m_children)
					{
						UIPanel panel = child as UIPanel;
						if (panel != null)
						{
							if (panel.HasActiveChild)
								return true;
						}
						else if ((child.m_privateFlags & 
							(ElementInternalFlags.Hidden | ElementInternalFlags.Disabled | ElementInternalFlags.TransparentMouse | ElementInternalFlags.HideInPanel |
							ElementInternalFlags.ParentDisabled | ElementInternalFlags.ParentHidden)) == 0)
							return true;
					}
				return false;
			}
		}

		/// <summary>
		/// Each direct child gets the ParentDisabled flag matching this panel, then its own
		/// OnEnabledChanged, which lets a child panel pass the state further down.
		/// </summary>
		protected internal override void OnEnabledChanged()
		{
			if (m_children != null)
			{
				bool enabled = Enabled;
				foreach (UIElement child in m_children)
				{
					if (enabled)
						child.ResetFlags(ElementInternalFlags.ParentDisabled);
					else
						child.SetFlags(ElementInternalFlags.ParentDisabled);

					child.OnEnabledChanged();
				}
			}
		}

		/// <summary>
		/// Children get their ParentHidden flag and notification before the base handler runs for
		/// the panel.
		/// </summary>
		protected internal override void OnVisibleChanged(EventArgs e)
		{
			if (m_children != null)
			{
				bool visible = Visible;
				foreach (UIElement child in m_children)
				{
					if (visible)
						child.ResetFlags(ElementInternalFlags.ParentHidden);
					else
						child.SetFlags(ElementInternalFlags.ParentHidden);

					child.OnVisibleChanged(e);
				}
			}
			base.OnVisibleChanged (e);
		}

		/// <summary>
		/// Only flips ParentHidden on direct children; no notification is sent and grandchildren
		/// are not touched.
		/// </summary>
		internal void ShowChildren(bool bShow)
		{
			if (m_children != null)
			{
				foreach (UIElement child in m_children)
				{
					if (bShow)
						child.ResetFlags(ElementInternalFlags.ParentHidden);
					else
						child.SetFlags(ElementInternalFlags.ParentHidden);
				}
			}
		}

		/// <summary>
		/// Each pass takes src.Children[0] and the loop stops only when src is empty, so the loop
		/// depends on every Add detaching that child from src.
		/// </summary>
		public void MoveElements(UIPanel src)
		{
			if (src.HasChildren)
			{
				// Stack, uniform-grid and grid panels position their children themselves. For any
				// other panel, each moved child is pinned to its previous bounds with a fixed
				// layout.
				bool autosizechild = !(this is UIStackPanel) && !(this is UIUniformGrid) && !(this is UIGridPanel);
				// Layout is suspended and scrolling reset to the origin for the whole move, and a
				// single rearrangement follows at the end.
				ElementContainer.SuspendElementLayout();
				SilentScrollPositionChange(Point.Empty);
				do
				{
					UIElement child = src.Children[0];
					Rectangle lastBounds = child.Bounds;
					Children.Add(child);
					if (autosizechild)
						child.Layout = new ElementLayout(lastBounds);
				}
				while (src.Children.Count > 0);
				ElementContainer.ResumeElementLayout(false);
				Rearrange(false);
			}
		}

		/// <summary>
		/// Searches by level: the panel itself, then all direct children, then each child panel
		/// recursively in order, so a direct child wins over a deeper element with the same name.
		/// Returns null if nothing matches.
		/// </summary>
		public UIElement ElementByName(string name)
		{
			if (Name == name)
				return this;

			if (m_children != null)
			{
				foreach (UIElement child in m_children)
				{
					if (child.Name == name)
						return child;
				}
				foreach (UIElement child in m_children)
				{
					if (child is UIPanel)
					{
						UIElement panel = ((UIPanel)child).ElementByName(name);
						if (panel != null)
							return panel;
					}
				}
			}
			return null;
		}

		public void SetGridSize(Size sz)
		{
			Size docSize = this.DocumentSizeInPixels;
			// Non-positive grid sizes are raised to 1, so the divisions in SetPanelSize never
			// divide by zero.
			if (sz.Width <= 0) sz.Width = 1;
			if (sz.Height <= 0) sz.Height = 1;
			m_gridSize = sz;

			SetPanelSize (DocumentSize);
		}

		internal bool SetPanelSize (Size size)
		{
			// Rounds up to whole grid cells: a size of 250 with a grid of 100 gives (250 + 99) /
			// 100 = 3 cells. The SetDocument result tells RearrangeElements whether the document
			// changed.
			int width = (size.Width + m_gridSize.Width-1) / m_gridSize.Width;
			int height = (size.Height + m_gridSize.Height-1) / m_gridSize.Height;
			return SetDocument(height, width, m_gridSize.Height, m_gridSize.Width);
		}

		internal override bool OnSaveAppearanceToTheme(UIStyle style)
		{
			// Every child saves its appearance with a null style argument before the panel saves
			// its own.
			if (m_children != null)
				foreach (UIElement child in m_children)
					child.SaveAppearanceToTheme((string)null);

			return base.OnSaveAppearanceToTheme (style);
		}

		public override void StopScroll()
		{
			// Returns at once when nothing is scrolling. The child loop also stops as soon as no
			// scroller remains active.
			if (TouchScrollHelper.NoActiveScrollers) return; //not scrolling

			base.StopScroll();
			if (m_children != null)
				for (int i = 0; i < m_children.Count && !TouchScrollHelper.NoActiveScrollers; ++i)
				{
					UIElement el = m_children[i];
					if (el is UIRollerPanel)
						((UIRollerPanel)el).StopScroll();
					else if (el is UIScrollView)
						((UIScrollView)el).StopScroll();
				}	
		}

		/// <summary>
		/// Returns true only when a non-auto-size arrangement ran; in auto-size mode the result is
		/// applied by resizing the panel instead.
		/// </summary>
		internal bool RearrangeElements(bool bInvalidateParent)
		{
			bool changed = false;

			// Skipped while an arrangement is already running, which blocks re-entry through child
			// layout changes, and while layout is suspended. In both cases RearrangePanel stays
			// set, so the work remains pending.
			if (!HasFlags(ElementInternalFlags.IsRearranging) && !IsLayoutSuspended)
			{
				Rectangle rect = this.Bounds;
				Size sz = Size.Empty;
				// The earlier lock state is saved so an outer caller's lock is not released at the
				// end.
				bool old_lock_layout = (m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) != 0;
				bool autosize = this.AutoSize;
				SetFlags(ElementInternalFlags.IsRearranging);
				try
				{
					Size oldContentSize = Size.Empty;
					StopScroll();

					// At most two passes. The second runs only with OutOfContent scroll bars when
					// setting the document size changed ContentSize, for example when a scroll bar
					// appears and shrinks the view. Clearing m_childrenArea lets the children be
					// arranged again against the new area.
					for (int i = 0; i < 2; ++i)
					{
						ScrollDirection allow = ScrollDirection.None;
						bool changeScrollBars = ScrollBarsMode == ScrollBarsMode.OutOfContent;
						sz = Size.Empty;
						m_childrenArea = Size.Empty;
						// In auto-size mode the children are arranged against their own extents,
						// and the panel is then resized to fit the result.
						if(autosize)
						{
							Size sizeInfo = CalculateChildrenBounds();
							sz = OnRearrange (sizeInfo);
							m_lastUsedContentArea = sizeInfo;
						}
						else
						{
							Size childArea = ChildrenArea;
							oldContentSize = ContentSize;

							sz = OnRearrange(childArea);
							m_lastUsedContentArea = childArea;
							// The document is never smaller than the children area, so it always
							// fills the view.
							if (sz.Width < childArea.Width)
								sz.Width = childArea.Width;
							if (sz.Height < childArea.Height)
								sz.Height = childArea.Height;
							// Touch scrolling is allowed only along axes where the arranged size
							// exceeds the content size seen before arranging. For example, 300x150
							// against 200x200 allows Horizontal only.
							if (sz.Width > oldContentSize.Width && sz.Height > oldContentSize.Height)
								allow = ScrollDirection.Both;
							else if (sz.Width > oldContentSize.Width)
								allow = ScrollDirection.Horizontal;
							else if (sz.Height > oldContentSize.Height)
								allow = ScrollDirection.Vertical;
						}
						// Locked so that ProcessLayoutUpdate calls caused by the document change
						// return early.
						m_scrollViewFlags |= ScrollViewFlags.LockLayoutUpdate;
						TouchScrollDirection = allow;
						// The loop ends if the document did not change, in auto-size mode, or when
						// the scroll bars do not depend on the content.
						if (!SetPanelSize(sz) || autosize || !changeScrollBars)
							break;
						Size newContentSize = ContentSize;
						if (oldContentSize == newContentSize)
							break;
						oldContentSize = newContentSize;
					}
				}
				catch (Exception)
				{
				}
				// The lock is cleared only if this call set it.
				if (!old_lock_layout)
					m_scrollViewFlags &= ~ScrollViewFlags.LockLayoutUpdate;

				if (autosize)
				{
					// Padding and the largest border are added to the arranged size before the
					// panel resizes itself.
					m_padding.Inflate(ref sz, m_baseAppearance.MaxAvailableBorder);
					Resize(sz);
				}
				else
					changed = true;

				ResetFlags(ElementInternalFlags.RearrangePanel | ElementInternalFlags.IsRearranging);
				if (bInvalidateParent) 
				{
					// If the bounds changed, the parent repaints the union of the old and new
					// rectangles. A stack panel repaints its whole parent content, and any other
					// panel repaints only itself.
					if (rect != this.Bounds && Parent != null)
						Parent.InvalidateContent(Rectangle.Union(rect, this.Bounds));
					else if (this is UIStackPanel && Parent != null)
						Parent.InvalidateContent();
					else
						Invalidate();
				}
			}
			return changed;
		}

		protected virtual UIElement.UIElementCollection CreateElementCollection()
		{
			return new UIElement.UIElementCollection(this);
		}

		/// <summary>
		/// The public overload always invalidates. Internal callers pass false when they repaint by
		/// other means.
		/// </summary>
		public void Rearrange()
		{
			Rearrange(true);
		}

		internal void Rearrange(bool invalidate)
		{
			RearrangeElements(invalidate);
		}

		internal Size ChildrenArea 
		{
			get
			{
				// A zero width marks the cache as invalid. The area is ContentSize raised on each
				// axis to DocumentMinSize: content 150x300 with a minimum of 200x100 gives
				// 200x300.
				if (m_childrenArea.Width == 0)
				{
					Size minSize = DocumentMinSize;
					m_childrenArea = ContentSize;
					if (m_childrenArea.Width < minSize.Width)
						m_childrenArea.Width = minSize.Width;

					if (m_childrenArea.Height < minSize.Height)
						m_childrenArea.Height = minSize.Height;
				}
				return m_childrenArea;
			}
		}

		/// <summary>
		/// The cached area is dropped so the new minimum takes effect in the rearrangement that
		/// follows.
		/// </summary>
		protected override void OnDocumentMinSizeChanged() 
		{ 
			m_childrenArea = Size.Empty;
			Rearrange();
		}

		protected override void OnLayoutChanged(EventArgs e)
		{
			// Layout changes caused by the panel's own rearrangement are ignored, so arranging
			// cannot trigger itself and the cache is kept.
			if (!HasFlags(ElementInternalFlags.IsRearranging))
			{
				base.OnLayoutChanged (e);
				m_childrenArea = Size.Empty;
			}
		}

		public void ResizeToDesiredSize()
		{
			Resize(this.DesiredSize);
		}

		/// <summary>
		/// Option views handle the request themselves. Otherwise the code walks up through the
		/// parent panels, scrolling each one to show the rectangle and converting the rectangle
		/// into the next parent's coordinates, and stops at a page panel. Returns true if any panel
		/// scrolled.
		/// </summary>
		public bool EnsureVisible(UIElement children)
		{
			if (children == null)
				return false;

			UIElement chParent = children.Parent;
			if (chParent is UIOptionView)
				return ((UIOptionView)chParent).EnsureVisible(children);

			Rectangle chb = children.Bounds;
			
			UIPanel panel = chParent as UIPanel;
			bool changes = false;
			while (panel != null)
			{
				if (panel is UIPagePanel)
					break;

				if (panel.EnsureVisible(chb))
					changes = true;

				panel.TransformToParent(ref chb);

				children = panel;
				panel = children.Parent as UIPanel;
			}
			return changes;
		}

		/// <summary>
		/// The point arrives in parent coordinates. Subtracting the bounds origin with border and
		/// padding, then applying the scroll offset, turns it into document coordinates. If no
		/// child is hit, the panel returns itself unless it is mouse-transparent.
		/// </summary>
		public override UIElement GetElementAtPoint(Point p, GetElementAtPointSkip skipValue)
		{
			if (Skip(p, skipValue))
				return null;

			Rectangle r = Bounds;
			AddBorderAndPadding(ref r);

			p.Offset(-r.X, -r.Y);

			p = ContentPointToDocumentPoint(p);

			UIElement child = GetChildAtPoint(p, skipValue);
			if (child != null)
				return child;

			if ((m_privateFlags & ElementInternalFlags.TransparentMouse) != 0)
				return null;
			return this;
		}

		public UIElement GetChildAtPoint(Point p, GetElementAtPointSkip skipValue)
		{
			if (m_children != null)
			{
				int childrenCount = m_children.Count;
				if (childrenCount > 0)
				{
					UIElement child;
					Size z = DocumentSize;
					// Points outside the document never hit a child. Children are tested from last
					// to first, so a later child wins where children overlap.
					if (p.X >= 0 && p.Y >= 0 && p.X < z.Width && p.Y < z.Height)
						for (int i = childrenCount-1; i >= 0 ; --i)
						{
							child = m_children[i];
							child = child.GetElementAtPoint(p, skipValue);
							if (child != null)
								return child;
						}
				}
			}
			return null;
		}

		public UIElement GetChildAtPoint(Point pt)
		{
			return GetChildAtPoint(pt, GetElementAtPointSkip.Invisible); 
		}

		internal bool ContainsChildren(UIElement children, bool bRecursive)
		{
			return GetChildrenParent(children, bRecursive) != null;
		}

		/// <summary>
		/// Checks direct children first, then recurses into child panels. Returns the panel that
		/// directly holds the element, or null.
		/// </summary>
		internal UIPanel GetChildrenParent(UIElement children, bool bRecursive)
		{
			if (m_children != null)
			{
				foreach (UIElement child in m_children)
					if (child == children)
						return this;

				if (bRecursive)
				{
					foreach (UIElement child in m_children)
					{
						if (child is UIPanel)
						{
							UIPanel parent = ((UIPanel)child).GetChildrenParent(children, true);
							if (parent != null)
								return parent;
						}
					}
				}
			}
			return null;
		}

		Color GetParentsFill(UIBrush thisBkgnd)
		{
			UIElement p = this.Parent;
			while (p != null)
			{
				UIBrush bg = m_baseAppearance.Brush;
				if (bg != null) 
				{ 
					if (!bg.BackColor.IsEmpty)
						return bg.BackColor; 
				}
			
				p = p.Parent;
			}
			return thisBkgnd.BackColor;
		}

		/// <summary>
		/// Only the children are drawn here, and nothing is drawn when there are none.
		/// </summary>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			if (m_children != null && m_children.Count > 0)
				m_children.Draw(e, rect);
		}

		internal override void OnRegisterAsTemplate(UIControl owner, bool bRegister)
		{
			base.OnRegisterAsTemplate (owner, bRegister);

			if (m_children != null)
			{
				foreach (UIElement child in m_children)
				{
					// A child's AutoSizeMode flag is saved before template registration and
					// restored afterwards, so registration cannot change it.
					bool autosize = (child.m_privateFlags & ElementInternalFlags.AutoSizeMode) != 0;
					child.OnRegisterAsTemplate(this, bRegister);
					if (autosize)
						child.SetFlags(ElementInternalFlags.AutoSizeMode);
					else
						child.ResetFlags(ElementInternalFlags.AutoSizeMode);
				}
			}
		}

		/// <summary>
		/// Base hook that reports no change; subclasses can override it.
		/// </summary>
		internal virtual bool ChildPositionChanged(UIElement ctrl)
		{
			return false;
		}

		internal override void ResetChildrenDrawObject(Renvaren.UIElements.Internals.DrawObjects.Flags flags)
		{
			// Goes through Children, so the collection is created if it did not exist. Children
			// are reset before the panel itself.
			foreach (UIElement child in this.Children)
				child.ResetActualDrawObjects(flags);
			ResetActualDrawObjects(flags);
		}

		protected internal override Rectangle GetElementArea(UIElement element)
		{
			// Scroller elements get the base area. Every other child gets a rectangle at the
			// origin sized to ChildrenArea.
			if (IsScroller(element))
				return base.GetElementArea(element);
			Rectangle r = Rectangle.Empty;
			r.Size = ChildrenArea;
			return r;
		}

		/// <summary>
		/// For each axis that does not stretch, a child needs its size plus the margin on its
		/// aligned side; centered children add no margin. Example: Left width 100 with left margin
		/// 10 gives 110, and Right width 80 with right margin 50 gives 130, so the width is 130. An
		/// axis left at zero takes the parent's content size or the control size, and finally falls
		/// back to 200.
		/// </summary>
		Size CalculateChildrenBounds()
		{
			Size area = Size.Empty;
			if (m_children != null && m_children.Count > 0)
			{
				foreach (UIElement child in m_children) 
				{ 
					ElementLayout layout = child.Layout;
					if (layout.HorizontalAlignment != HAlignment.Stretch)
					{
						int width = layout.Width;
						if(layout.HorizontalAlignment == HAlignment.Left)
							width += layout.Margin.Left;
						else if (layout.HorizontalAlignment == HAlignment.Right)
							width += layout.Margin.Right;
						if(area.Width < width)
							area.Width = width;
					}
					if(layout.VerticalAlignment != VAlignment.Stretch)
					{
						int height = layout.Height;
						if(layout.VerticalAlignment == VAlignment.Top)
							height += layout.Margin.Top;
						else if (layout.VerticalAlignment == VAlignment.Bottom)
							height += layout.Margin.Bottom;
						if(area.Height < height)
							area.Height = height;
					}				
				}
				if (area.Width == 0)
				{
					if (m_parent != null)
						area.Width = m_parent.ContentSize.Width;
					else if (m_control != null)
						area.Width = m_control.Width;
				}
				if (area.Height == 0)
				{
					if (m_parent != null)
						area.Height = m_parent.ContentSize.Height;
					else if (m_control != null)
						area.Height = m_control.Height;
				}
			}
			if (area.Width == 0)
				area.Width = 200;
			if (area.Height == 0)
				area.Height = 200;
			return area;
		}

		/// <summary>
		/// The first pass places every child in contentSize. A centered or stretched child adds
		/// only its size to the extent, while any other child adds its far edge.
		/// </summary>
		protected virtual Size OnRearrange(Size contentSize)
		{
			if (m_children == null || m_children.Count == 0)
				return Size.Empty;

			Rectangle contentRect = new Rectangle(0, 0, contentSize.Width, contentSize.Height);
			Size renderSize = Size.Empty;
			int autoWidthElements = 0;

			foreach (UIElement child in m_children)
			{
				// A child panel whose last arranged area differs from this one must re-measure its
				// auto size.
				if (child is UIPanel && ((UIPanel)child).m_lastUsedContentArea != contentSize)
					child.ResetFlags(ElementInternalFlags.ValidAutoSize);

				child.RecalculateBounds(contentRect, false);

				Rectangle cr = child.Bounds;
				bool autoWidth = child.HorizontalAlignment == HAlignment.Center || child.HorizontalAlignment == HAlignment.Stretch;
				int right = autoWidth ? cr.Width : cr.Right;
				int bottom = child.VerticalAlignment == VAlignment.Center || child.VerticalAlignment == VAlignment.Stretch ?  cr.Height : cr.Bottom;

				if (renderSize.Height < bottom)
					renderSize.Height = bottom;

				if (renderSize.Width < right)
					renderSize.Width = right;

				if (autoWidth)
					++autoWidthElements;
			}

			// When any child is centered or stretched horizontally, the result is raised to at
			// least the content size. If it overflows, the children not anchored top-left are
			// placed again in an enlarged rectangle that is clipped on axes that cannot scroll.
			// Example: content 200x200 with extent 300x150 gives a 300x200 rectangle, or 200x200
			// if horizontal scrolling is off, while 300x200 is still returned.
			if (autoWidthElements > 0)
			{
				bool newSizeFound = false;
				if (renderSize.Height > contentSize.Height)
					newSizeFound = true;
				else
					renderSize.Height = contentSize.Height;

				if (renderSize.Width > contentSize.Width)
					newSizeFound = true;
				else
					renderSize.Width = contentSize.Width;

				if (newSizeFound)
				{
					contentRect = new Rectangle(0, 0, renderSize.Width, renderSize.Height);

					if ((m_allowedScrollDirection & ScrollDirection.Horizontal) == 0 && contentRect.Width > contentSize.Width)
						contentRect.Width = contentSize.Width;
					if ((m_allowedScrollDirection & ScrollDirection.Vertical) == 0 && contentRect.Height > contentSize.Height)
						contentRect.Height = contentSize.Height;

					foreach (UIElement child in m_children)
						if (child.HorizontalAlignment != HAlignment.Left || child.VerticalAlignment != VAlignment.Top)
							child.RecalculateBounds(contentRect, false);
				}
			}
			return renderSize;
		}

		protected internal override Size MeasureContentSize(Graphics gx, Size availableSize)
		{
			// Stretched axes take the children's accumulated estimate, and a non-stretched axis
			// keeps the current panel size.
			if (HorizontalAlignment != HAlignment.Stretch && VerticalAlignment != VAlignment.Stretch)
				return Size; //no need to measure content, since it cannot be stretched

			Size retVal = Size.Empty;
			if (m_children != null)
				foreach (UIElement child in m_children)
				{
					Size desiredChildSize = child.MeasureContentSize(gx, availableSize);
					child.Layout.EstimateSize (desiredChildSize, ref retVal);
				}
			if (HorizontalAlignment != HAlignment.Stretch)
				retVal.Width = this.Size.Width;
			else if (VerticalAlignment != VAlignment.Stretch)
				retVal.Height = Size.Height;
			return retVal;
		}

		protected internal override void OnLayoutResumed()
		{
			base.OnLayoutResumed();

			if (m_children != null)
			{
				// Each child is notified after the panel's own base handling.
				for (int i = 0; i < m_children.Count; ++i)
					m_children[i].OnLayoutResumed();
			}
		}

		internal override void ProcessLayoutUpdate()
		{ 
			// Returns while a rearrangement holds the lock, so document changes it makes cannot
			// start another update.
			if ((m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) != 0)
				return;
			if (!IsLayoutSuspended)
			{
				bool old_lock_layout = (m_scrollViewFlags & ScrollViewFlags.LockLayoutUpdate) != 0;
				m_scrollViewFlags |= ScrollViewFlags.LockLayoutUpdate;
				SetFlags(ElementInternalFlags.RearrangePanel);
				// While not suspended, the panel is marked for rearrangement and as updating
				// before OnLayoutUpdated runs. When suspended, the flags set in the else branch
				// record the pending update for later.
				SetFlags(ElementInternalFlags.IsUpdatingLayout, ElementInternalFlags.IsUpdatingLayout | ElementInternalFlags.LayoutUpdated);
				OnLayoutUpdated();
				ResetFlags(ElementInternalFlags.LayoutUpdated);
				UpdateScrollIndicators();
				if (!old_lock_layout)
					m_scrollViewFlags &= ~ScrollViewFlags.LockLayoutUpdate;
				ResetFlags(ElementInternalFlags.IsUpdatingLayout);
			}
			else
				SetFlags(ElementInternalFlags.LayoutUpdated  | ElementInternalFlags.RearrangePanel);
		}

		/// <summary>
		/// Children update first so their sizes are current when this panel rearranges.
		/// </summary>
		protected internal override void OnLayoutUpdated()
		{
			if (m_children != null)
				m_children.OnLayoutUpdated();
			
			if (HasFlags(ElementInternalFlags.RearrangePanel))
				Rearrange(false);
		}

		protected override void OnResize(Size newCtrlSize)
		{
			// The cache is cleared before the base resize, and a rearrangement runs only when both
			// sides of the new size are positive.
			m_childrenArea = Size.Empty;

			base.OnResize (newCtrlSize);
			if (newCtrlSize.Width > 0 && newCtrlSize.Height > 0)
				Rearrange();
		}

		internal UIElement MouseTargetedElement {get{ return m_activeChild;}}

		internal override bool ProcessMouseDown(UIMouseEventArgs e)
		{
			// During a touch move, the panel keeps the gesture if it accepts it or is itself the
			// touch-enabled element found. Otherwise the gesture is redirected to the found
			// element.
			GestureDirection dir = e.HasTouchMove;
			m_activeChild = null;

			if (dir != GestureDirection.None)
			{
				if (IsTouchGestureEnabled(e, dir))
					return base.ProcessMouseDown(e);

				UIElement el = UIElementControl.FindTouchEnabledElement(this, e, dir, 0);
				if (el == this)
					return base.ProcessMouseDown(e);
				if (el != null)
				{
					e.Set(el, true);
					return el.ProcessMouseDown(e);
				}
			}

			Point p = e.Location;
			Point pt = this.Location;

			// GetElementAtPoint expects parent coordinates, so the press point, which is relative
			// to the panel, is shifted by the panel location.
			p.Offset(pt.X, pt.Y);
			m_activeChild = GetElementAtPoint(p, GetElementAtPointSkip.Invisible);

			if (m_activeChild != null && !IsScroller(m_activeChild))
			{
				// A disabled hit is replaced by its nearest enabled ancestor. Scroller elements,
				// the panel itself and non-visible targets fall through to the base handler.
				while (m_activeChild != null && !m_activeChild.Enabled)
					m_activeChild = m_activeChild.Parent;

				if (m_activeChild != null)
				{
					if (m_activeChild == this || !m_activeChild.IsEnabledVisible)
						m_activeChild = null;
				}

				if (m_activeChild != null)
				{
					e.Set(m_activeChild, true);
                    if(m_activeChild != null) // can be null after e.Set()
                        return m_activeChild.ProcessMouseDown(e);
				}
			}
			return base.ProcessMouseDown(e);
		}

		protected internal override void OnMouseMove(UIMouseEventArgs e)
		{
			//mouse capture ?
			if (m_activeChild != null)
			{
				m_activeChild.OnMouseMove(e);
				return;
			}

			base.OnMouseMove(e);
		}

		protected internal override void OnClick(UIMouseEventArgs e)
		{
			if (m_activeChild != null)
			{
				m_activeChild.OnClick(e);
				return;
			}

			base.OnClick (e);
		}

		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			if (m_activeChild != null)
				m_activeChild.OnMouseUp(e);
			else
				base.OnMouseUp(e);

			// Cleared after release so the next press starts a new hit test.
			m_activeChild = null;
		}

		internal override void OnSetTheme(UITheme theme)
		{
			base.OnSetTheme (theme);
			if (m_children != null)
				foreach (UIElement child in m_children)
					child.OnSetTheme (theme);
		}

		/// <summary>
		/// The first child whose area contains the clip decides the result: a solid-filled element
		/// found deeper inside a child panel, otherwise the child itself if it has a solid fill,
		/// otherwise null. The location is converted into the coordinates of the element returned.
		/// </summary>
		UIElement FullBkgndElement(ref Rectangle clip, ref Point location)
		{
			if (m_children != null)
			{
				Point viewOrigin = this.ScrollPosition;
				Point ptpos = this.ContentLocation;

				viewOrigin.Offset(this.ViewOrigin.X, this.ViewOrigin.Y);
				ptpos.Offset(location.X - viewOrigin.X, location.Y - viewOrigin.Y);

				foreach (UIElement child in m_children)
				{
					if (child.ContainClip(ref clip, ref ptpos))
					{
						if (child is UIPanel)
						{
							Point childLocation = ptpos;
							UIElement el = ((UIPanel)child).FullBkgndElement(ref clip, ref childLocation);
							if (el != null && el.ActualDrawObjects.HasSolidFill)
							{
								location = childLocation;
								return el;
							}
						}
						if (child.ActualDrawObjects.HasSolidFill)
						{
							location = ptpos;
							return child;
						}
						return null;
					}
				}
			}
			return null;
		}

		protected internal override void OnDataContextChanged(EventArgs e)
		{
			base.OnDataContextChanged(e);
			if (m_children != null)
			{
				object baseDataContext = this.DataContext;
				for (int i = 0; i < m_children.Count; ++i)
				{
					UIControl child = m_children[i] as UIControl;
					// Only children whose DataContext is the same object as the panel's are
					// notified. Children with their own context are skipped.
					if (child != null && child.DataContext == baseDataContext)
						child.OnDataContextChanged(e);
				}
			}
		}

		/// <summary>
		/// Empty: the panel applies no default appearance of its own.
		/// </summary>
		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
		}
		
		public override bool SelectNextControl(UIElement ctl, bool forward, bool tabStopOnly, bool nested, bool wrap, bool allowOutsideControls)
		{
			if (m_isDisposed)
				return false;
			// The next child by tab index among this panel's children is tried first, and the base
			// search runs only if there is none.
			UIElement nextChild = this.Children.GetNextByTabIndex(ctl, forward, tabStopOnly, nested);
			if (nextChild !=null)
			{
				nextChild.Focus();
				return true;
			}
			return base.SelectNextControl(ctl, forward, tabStopOnly, nested, wrap, allowOutsideControls);
		}

		internal virtual void SetDefaultChildBehavior(UIElement element)
		{
			// Auto-sized children can only be moved, while all others can be moved and resized.
			element.SetLayoutBehavior(element.AutoSize ? LayoutBehaviorRules.Moveable : LayoutBehaviorRules.MoveableAndSizeable);
		}
		internal virtual void InitChildLayout(UIElement element)
		{}

		public event UIElementEventHandler ControlAdded;
		protected internal virtual void OnControlAdded(UIElementIndexEventArgs e)
		{
			UIElementControl ctl = ElementContainer;

			UIElement element = e.Element;

			// These are the panel's own state flags, used to decide which inherited hidden and
			// disabled flags the new child receives.
			ElementInternalFlags oldState = GetFlags(ElementInternalFlags.Hidden | ElementInternalFlags.Disabled | ElementInternalFlags.IsScaled |
				ElementInternalFlags.HideInPanel | ElementInternalFlags.ParentDisabled | ElementInternalFlags.ParentHidden);

			ElementInternalFlags elementState = ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds;

			StopScroll();

			SetDefaultChildBehavior(element); 
			if ((oldState & ElementInternalFlags.HiddenMask) != 0)
				elementState |= ElementInternalFlags.ParentHidden;
			if ((oldState & ElementInternalFlags.DisabledMask) != 0)
				elementState |= ElementInternalFlags.ParentDisabled;

			// The new child is marked for rearrangement and bounds recalculation, its
			// ValidAutoSize is cleared, and its parent-hidden and parent-disabled flags are set to
			// match the panel.
			element.SetFlags(elementState, 
				ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds | ElementInternalFlags.ValidAutoSize |
				ElementInternalFlags.ParentDisabled | ElementInternalFlags.ParentHidden);

			// A child added to a panel that is already scaled is scaled now, unless it is scaled
			// already.
			if ((oldState & ElementInternalFlags.IsScaled) != 0 && !element.HasFlags(ElementInternalFlags.IsScaled))
				element.Scale(Constants.ScaleFactor);

			// Template elements are registered with the panel. Otherwise the container is told and
			// the panel rearranges unless the container's layout is suspended.
			if (element.IsTemplate || this.IsTemplate)
				element.RegisterAsTemplate(this);
			else if (ctl != null)
			{
				ctl.ElementAdded(element);
				if (!ctl.IsLayoutSuspended)
					this.Rearrange(); 
			}

			if (ControlAdded != null)
				ControlAdded(this, e);
		}

		public event UIElementEventHandler ControlRemoved;
		protected internal virtual void OnControlRemoved(UIElementIndexEventArgs e)
		{
			UIElementControl ctl = ElementContainer;

			// While disposing, only the container and the handlers are notified, and the child is
			// left unchanged.
			if (m_isDisposed)
			{
				if (ctl != null)
					ctl.ElementRemoved(this, e.Element);
				if (ControlRemoved != null)
					ControlRemoved(this, e);
				return;
			}

			UIElement element = e.Element;

			StopScroll();
			if (element != null && !element.IsDisposed)
			{
				// The removed child gets default behavior back and loses its template and
				// inherited flags, so it carries no state from this panel.
				element.SetLayoutBehavior(LayoutBehaviorRules.MoveableAndSizeable);
				element.ResetFlags(ElementInternalFlags.Template | ElementInternalFlags.ParentDisabled | ElementInternalFlags.ParentHidden);
			}

			if (ctl != null)
				ctl.ElementRemoved(this, e.Element);

			// The panel is marked for rearrangement, which runs after the event and only when the
			// container's layout is not suspended.
			SetFlags(ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds, ElementInternalFlags.RearrangePanel | ElementInternalFlags.RecalculateBounds);

			if (ControlRemoved != null)
				ControlRemoved(this, e);

			if (ctl != null && !ctl.IsLayoutSuspended)
				this.Rearrange(); 
		}

		public event UIElementEventHandler ChildIndexChanged;
		protected internal virtual void OnChildIndexChanged(UIElementIndexEventArgs e)
		{
			StopScroll();
			if (ChildIndexChanged != null)
				ChildIndexChanged(this, e);
		}

		/// <summary>
		/// Overridden only to make the property visible to the designer and its serializer, and it
		/// passes straight through to the base.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
		public override object DataContext 
		{
			get 
			{
				return base.DataContext;
			}
			set 
			{
				base.DataContext = value;
			}
		}
	}
}
