using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Renvaren.Drawing;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Internals;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Root of every element: bounds and layout in the parent, the link to the parent and the host
	/// control, the internal flags, visibility, invalidation, appearance and XML hooks.
	/// </summary>
	/// <remarks>
	/// Bounds are in the parent's content coordinates; Invalidate takes rectangles in the element's
	/// own coordinates (0,0 is its top-left corner).
	/// </remarks>
	public abstract class UIRectangle : Component, IUISerializable
	{
		internal Rectangle m_Bounds;
		internal ElementLayout m_layout;
		internal Thickness m_padding = Thickness.Empty;
		internal ElementInternalFlags m_privateFlags;
		internal UIElementControl m_control;
		internal UIControl m_parent;
		internal UIElementAppearance m_baseAppearance;
		internal short m_roundedCornerRadius;
		internal RoundedCornerStyles m_roundedCornerStyles = RoundedCornerStyles.All;
		internal LayoutBehaviorRules m_layoutRules = LayoutBehaviorRules.MoveableAndSizeable;
		internal bool m_isDisposed;

		protected UIRectangle()
			: this(null, null)
		{
		}

		/// <summary>
		/// Creates the element with the given style; a null style takes the current theme's style
		/// for the element's type.
		/// </summary>
		internal UIRectangle(UIStyle style, string name)
		{
			m_privateFlags = DefaultFlags() | ElementInternalFlags.RecalculateBounds;
			m_layout = ElementLayout.Empty;
			InitializeStyle(style, name);
		}

		internal abstract ElementInternalFlags DefaultFlags();

		/// <summary>
		/// Applies style; without one, the theme's style called name, else the theme's style for
		/// the element's type.
		/// </summary>
		private void InitializeStyle(UIStyle style, string name)
		{
			UITheme theme = UIThemeManager.CurrentTheme;
			if (style == null && name != null && theme != null)
				style = theme.GetOrCreateElementStyle(name);
			if (style != null)
				style.ApplyStyle(this);
			else if (theme != null)
				theme.ApplyStyle(this);
			// Without a theme the element still gets an (empty) appearance to draw with.
			if (m_baseAppearance == null)
				m_baseAppearance = new UIElementAppearance(style);
			OnInitializeStyle(Style, name);
			m_privateFlags |= ElementInternalFlags.StyleInitialized;
		}

		/// <summary>
		/// Called once the element has taken its first style.
		/// </summary>
		protected virtual void OnInitializeStyle(UIStyle style, string styleName)
		{
		}

		#region Flags

		/// <summary>
		/// Sets the flags; returns true when at least one of them was not set before.
		/// </summary>
		internal bool SetFlags(ElementInternalFlags flags)
		{
			ElementInternalFlags old = m_privateFlags;
			m_privateFlags |= flags;
			return old != m_privateFlags;
		}

		/// <summary>
		/// Replaces the flags selected by mask with the corresponding bits of flags.
		/// </summary>
		internal void SetFlags(ElementInternalFlags flags, ElementInternalFlags mask)
		{
			m_privateFlags = (m_privateFlags & ~mask) | (flags & mask);
		}

		/// <summary>
		/// Clears the flags; returns true when at least one of them was set before.
		/// </summary>
		internal bool ResetFlags(ElementInternalFlags flags)
		{
			ElementInternalFlags old = m_privateFlags;
			m_privateFlags &= ~flags;
			return old != m_privateFlags;
		}

		/// <summary>
		/// True when any of the flags is set.
		/// </summary>
		internal bool HasFlags(ElementInternalFlags flags)
		{
			return (m_privateFlags & flags) != 0;
		}

		internal ElementInternalFlags GetFlags(ElementInternalFlags mask)
		{
			return m_privateFlags & mask;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsTemplate
		{
			get { return (m_privateFlags & ElementInternalFlags.Template) != 0; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsDisposed
		{
			get { return m_isDisposed; }
		}

		/// <summary>
		/// Gets or sets the name the element is found by; in the designer the site's name.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[XmlAttribute]
		public string Name
		{
			get
			{
				if (m_name == null && Site != null)
					return Site.Name;
				return m_name;
			}
			set { m_name = value; }
		}

		private string m_name;

		/// <summary>
		/// Clears the scaled mark after a layout read at another DPI was scaled to the design DPI,
		/// so the element is still scaled to the screen later.
		/// </summary>
		internal void ResetScaleFlag()
		{
			m_privateFlags &= ~ElementInternalFlags.IsScaled;
		}

		internal bool StyleApplying
		{
			get { return (m_privateFlags & ElementInternalFlags.StyleApplying) != 0; }
			set
			{
				if (value)
					m_privateFlags |= ElementInternalFlags.StyleApplying;
				else
					m_privateFlags &= ~ElementInternalFlags.StyleApplying;
			}
		}

		#endregion

		#region Parent and container

		/// <summary>
		/// Gets or sets the parent element. Setting a panel moves the element into its children.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public UIControl Parent
		{
			get { return m_parent; }
			set
			{
				if (m_parent == value)
					return;
				UIElement element = (UIElement)this;
				UIPanel oldPanel = m_parent as UIPanel;
				if (oldPanel != null && oldPanel.HasChildren && oldPanel.Children.Contains(element))
					oldPanel.Children.Remove(element);
				else if (m_parent != null)
					SetContainer(null, null);
				if (value is UIPanel)
					((UIPanel)value).Children.Add(element);
				else if (value != null)
					SetContainer(value.ElementContainer, value);
			}
		}

		/// <summary>
		/// Gets the host control that draws the element.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UIElementControl ElementContainer
		{
			get { return m_control; }
		}

		/// <summary>
		/// Gets the style the element's appearance comes from.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UIStyle Style
		{
			get { return m_baseAppearance != null ? m_baseAppearance.Style : null; }
		}

		/// <summary>
		/// Attaches the element to a host control and a parent; null detaches it.
		/// </summary>
		internal virtual void SetContainer(UIElementControl control, UIControl parent)
		{
			bool parentChanged = m_parent != parent;
			m_control = control;
			m_parent = parent;
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			// The bounds stand in the parent's coordinates: only a new parent places the element
			// again, so an editor that gets its host control keeps the row it was given.
			if (parentChanged)
			{
				m_privateFlags |= ElementInternalFlags.RecalculateBounds;
				OnParentChanged(EventArgs.Empty);
			}
		}

		protected abstract void OnParentChanged(EventArgs e);

		#endregion

		#region Layout and bounds

		/// <summary>
		/// Gets or sets the alignment, margins and size of the element in its parent.
		/// </summary>
		[Category("Layout")]
		[Description("The alignment, margins and size of the element in its parent.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public ElementLayout Layout
		{
			get { return m_layout; }
			set { SetLayout(value); }
		}

		[Category("Layout")]
		[Description("The horizontal alignment of the element in its parent.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public HAlignment HorizontalAlignment
		{
			get { return m_layout.HorizontalAlignment; }
			set
			{
				ElementLayout layout = m_layout;
				layout.HorizontalAlignment = value;
				SetLayout(layout);
			}
		}

		[Category("Layout")]
		[Description("The vertical alignment of the element in its parent.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public VAlignment VerticalAlignment
		{
			get { return m_layout.VerticalAlignment; }
			set
			{
				ElementLayout layout = m_layout;
				layout.VerticalAlignment = value;
				SetLayout(layout);
			}
		}

		[Category("Layout")]
		[Description("The distances of the element to the edges of its parent.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public Thickness Margin
		{
			get { return m_layout.Margin; }
			set
			{
				ElementLayout layout = m_layout;
				layout.Margin = value;
				SetLayout(layout);
			}
		}

		/// <summary>
		/// Gets or sets the location in the parent. Setting it shifts the anchoring margins, so
		/// the alignment is kept.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public Point Location
		{
			get { return Bounds.Location; }
			set
			{
				Point location = Bounds.Location;
				int dx = value.X - location.X;
				int dy = value.Y - location.Y;
				if (dx == 0 && dy == 0)
					return;
				// The margins that anchor the element on each axis move with it: Left only the
				// left one, Right only the right one, Center and Stretch both. An element with no
				// layout of its own is fixed first, at its default size while it has no size.
				ElementLayout layout = m_layout == ElementLayout.Empty ? new ElementLayout(new Rectangle(location, Bounds.Size.IsEmpty ? DefaultSize : Bounds.Size)) : m_layout;
				Thickness margin = layout.Margin;
				if (layout.HorizontalAlignment != HAlignment.Right)
					margin.Left += dx;
				if (layout.HorizontalAlignment != HAlignment.Left)
					margin.Right -= dx;
				if (layout.VerticalAlignment != VAlignment.Bottom)
					margin.Top += dy;
				if (layout.VerticalAlignment != VAlignment.Top)
					margin.Bottom -= dy;
				layout.Margin = margin;
				SetLayout(layout);
			}
		}

		/// <summary>
		/// Gets the current size or sets the layout size; an element with no layout of its own is
		/// fixed at its location first.
		/// </summary>
		[Category("Layout")]
		[Description("The size of the element.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore]
		public Size Size
		{
			get { return Bounds.Size; }
			set
			{
				if (m_layout == ElementLayout.Empty)
					m_layout = new ElementLayout(Bounds);
				Resize(value);
			}
		}

		/// <summary>
		/// Gets the size a host control or the designer gives a new element, and an element placed
		/// by its location alone; a new element itself starts with no size and fills its parent.
		/// </summary>
		protected internal virtual Size DefaultSize
		{
			get { return new Size(100, 20); }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Width
		{
			get { return Bounds.Width; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Height
		{
			get { return Bounds.Height; }
		}

		/// <summary>
		/// Gets the bounds in the parent's content coordinates, recalculated from the layout when
		/// they are out of date.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Rectangle Bounds
		{
			get
			{
				if ((m_privateFlags & ElementInternalFlags.RecalculateBounds) != 0 && !m_isDisposed)
					RecalculateBounds();
				return m_Bounds;
			}
		}

		/// <summary>
		/// Places the element in parentArea according to its layout.
		/// </summary>
		internal void SetBounds(Rectangle parentArea)
		{
			Size size = m_Bounds.Size;
			m_privateFlags &= ~ElementInternalFlags.RecalculateBounds;
			m_Bounds = m_layout.GetBounds(parentArea);
			if (size != m_Bounds.Size)
				OnResize(m_Bounds.Size);
		}

		private void SetLayout(ElementLayout layout)
		{
			if (m_layout.Equals(layout))
				return;
			Invalidate();
			m_layout = layout;
			m_privateFlags |= ElementInternalFlags.LayoutChangeMask;
			OnLayoutChanged(EventArgs.Empty);
			Invalidate();
		}

		internal abstract void RecalculateBounds();

		internal abstract void ValidateAutoSize();

		internal abstract void Resize(Size sz);

		protected abstract void OnLayoutChanged(EventArgs e);

		protected abstract void OnAutoSizeChanged();

		/// <summary>
		/// Gets or sets the background colour of the normal state.
		/// </summary>
		[Category("Appearance")]
		[Description("The background color of the element.")]
		[XmlIgnore]
		public virtual Color BackColor
		{
			get
			{
				UIBrush brush = m_baseAppearance != null ? m_baseAppearance.m_brush : null;
				return brush != null ? brush.BackColor : Color.Transparent;
			}
			set
			{
				if (BackColor == value)
					return;
				GetClonedBackground(m_baseAppearance, ElementState.Normal).BackColor = value;
				ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
				Invalidate();
			}
		}

		internal bool ShouldSerializeBackColor()
		{
			return IsAppearanceCloned && m_baseAppearance.ShouldSerializeBrush(ElementState.Normal);
		}

		public virtual void ResetBackColor()
		{
			ResetBackground(ElementState.Normal);
		}

		/// <summary>
		/// Called when the size of the element changed.
		/// </summary>
		protected virtual void OnResize(Size newCtrlSize)
		{
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
		}

		/// <summary>
		/// Marks the autosize as out of date, so the size is measured again.
		/// </summary>
		internal void SetAutoSizeInvalid()
		{
			m_privateFlags &= ~ElementInternalFlags.ValidAutoSize;
			if ((m_privateFlags & ElementInternalFlags.AutoSizeMode) != 0)
				m_privateFlags |= ElementInternalFlags.RecalculateBounds;
		}

		internal void SetLayoutBehavior(LayoutBehaviorRules rules)
		{
			m_layoutRules = rules;
		}

		/// <summary>
		/// Gets or sets the space between the bounds and the content.
		/// </summary>
		[Category("Layout")]
		[Description("The space between the element's border and its content.")]
		[XmlIgnore]
		public Thickness Padding
		{
			get { return m_padding; }
			set
			{
				if (m_padding == value)
					return;
				m_padding = value;
				ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
				SetAutoSizeInvalid();
				m_privateFlags |= ElementInternalFlags.LayoutUpdated;
				Invalidate();
			}
		}

		protected virtual bool ShouldSerializePadding()
		{
			return m_baseAppearance == null || m_baseAppearance.Style == null || m_baseAppearance.Style.m_padding != m_padding;
		}

		public virtual void ResetPadding()
		{
			Padding = Style != null ? Style.m_padding : Thickness.Empty;
		}

		/// <summary>
		/// Gets the content area in the element's own coordinates: the bounds less the padding and
		/// the widest border of the appearance.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Rectangle ContentRectangle
		{
			get
			{
				Rectangle r = m_padding.ToRectangle(Bounds.Size, BorderOffset);
				if (r.Width < 0)
					r.Width = 0;
				if (r.Height < 0)
					r.Height = 0;
				return r;
			}
		}

		/// <summary>
		/// Gets the location of the content area in the element's own coordinates.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point ContentLocation
		{
			get { return ContentRectangle.Location; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size ContentSize
		{
			get { return ContentRectangle.Size; }
		}

		/// <summary>
		/// Gets the size the element wants: its desired content size plus the padding and border.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size DesiredSize
		{
			get
			{
				Size size = OnCalculateDesiredContentSize();
				int border = 2 * BorderOffset;
				return new Size(size.Width + m_padding.Horizontal + border, size.Height + m_padding.Vertical + border);
			}
		}

		/// <summary>
		/// Returns the size the content needs; by default the current content size.
		/// </summary>
		protected virtual Size OnCalculateDesiredContentSize()
		{
			Size size = m_layout.Size;
			int border = 2 * BorderOffset;
			return new Size(Math.Max(0, size.Width - m_padding.Horizontal - border), Math.Max(0, size.Height - m_padding.Vertical - border));
		}

		/// <summary>
		/// Measures the size the element needs in availableSize: the desired size when autosized,
		/// else its own size.
		/// </summary>
		protected internal virtual Size MeasureContentSize(Graphics gx, Size availableSize)
		{
			if ((m_privateFlags & ElementInternalFlags.AutoSizeMode) != 0)
				return DesiredSize;
			return Size;
		}

		/// <summary>
		/// Gets the size the element takes in availableSize, margins included: the layout size on
		/// fixed axes, the desired size when autosized, the available size less the margins on
		/// stretched axes.
		/// </summary>
		internal Size EstimatedSize(Size availableSize)
		{
			if ((m_privateFlags & (ElementInternalFlags.AutoSizeMode | ElementInternalFlags.ValidAutoSize)) == ElementInternalFlags.AutoSizeMode)
				ValidateAutoSize();
			Thickness margin = m_layout.Margin;
			Size size = m_layout.Size;
			if (m_layout.HorizontalAlignment == HAlignment.Stretch)
				size.Width = Math.Max(0, availableSize.Width - margin.Horizontal);
			if (m_layout.VerticalAlignment == VAlignment.Stretch)
				size.Height = Math.Max(0, availableSize.Height - margin.Vertical);
			return new Size(size.Width + margin.Horizontal, size.Height + margin.Vertical);
		}

		/// <summary>
		/// True when the element, placed at location (its parent's content origin in drawing
		/// coordinates), covers clip; location then becomes the element's own drawing location.
		/// </summary>
		internal bool ContainClip(ref Rectangle clip, ref Point location)
		{
			if ((m_privateFlags & ElementInternalFlags.HiddenMask) != 0)
				return false;
			Rectangle bounds = Bounds;
			bounds.Offset(location.X, location.Y);
			if (!bounds.Contains(clip))
				return false;
			location = bounds.Location;
			return true;
		}

		/// <summary>
		/// Scales the element's layout, padding, corner radius and brushes by includedFactor;
		/// panels pass excludedFactor on to their children. Brushes scale only once (their own
		/// flags), so brushes shared through a style are not scaled twice.
		/// </summary>
		internal virtual void Scale(SizeF includedFactor, SizeF excludedFactor)
		{
			ElementLayout layout = m_layout;
			Thickness margin = layout.Margin;
			layout.Margin = new Thickness((int)Math.Round(margin.Left * includedFactor.Width), (int)Math.Round(margin.Top * includedFactor.Height),
				(int)Math.Round(margin.Right * includedFactor.Width), (int)Math.Round(margin.Bottom * includedFactor.Height));
			Size size = layout.Size;
			layout.Size = new Size((int)Math.Round(size.Width * includedFactor.Width), (int)Math.Round(size.Height * includedFactor.Height));
			m_layout = layout;
			m_padding = new Thickness((int)Math.Round(m_padding.Left * includedFactor.Width), (int)Math.Round(m_padding.Top * includedFactor.Height),
				(int)Math.Round(m_padding.Right * includedFactor.Width), (int)Math.Round(m_padding.Bottom * includedFactor.Height));
			m_roundedCornerRadius = (short)Math.Round(m_roundedCornerRadius * Math.Min(includedFactor.Width, includedFactor.Height));
			if (m_baseAppearance != null)
			{
				for (ElementState state = ElementState.Normal; state <= ElementState.Focused; state++)
				{
					UIAppearance appearance = m_baseAppearance.Appearance(state);
					if (appearance != null && appearance.m_brush != null)
						appearance.m_brush.Scale(includedFactor.Width, includedFactor.Height, false);
				}
				m_baseAppearance.m_maxAvailableBorder = -1;
			}
			m_privateFlags |= ElementInternalFlags.IsScaled | ElementInternalFlags.LayoutChangeMask;
			m_privateFlags &= ~ElementInternalFlags.ValidAutoSize;
			ResetActualDrawObjects(DrawObjects.Flags.Empty);
		}

		#endregion

		#region Visibility

		/// <summary>
		/// Gets or sets whether the element itself is shown; a hidden parent hides it too.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates whether the element is visible.")]
		[DefaultValue(true)]
		[XmlIgnore]
		public bool Visible
		{
			get { return (m_privateFlags & ElementInternalFlags.Hidden) == 0; }
			set
			{
				if (value == Visible)
					return;
				if (!value)
				{
					// The area is repainted before the flag blocks invalidation.
					Invalidate();
					m_privateFlags |= ElementInternalFlags.Hidden;
					if (m_control != null)
						m_control.ResetFocus((UIElement)this);
				}
				else
				{
					m_privateFlags &= ~ElementInternalFlags.Hidden;
				}
				OnVisibleChanged(EventArgs.Empty);
				if (value)
					Invalidate();
			}
		}

		/// <summary>
		/// True when neither the element nor a parent is hidden.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ElementIsVisible
		{
			get { return (m_privateFlags & ElementInternalFlags.HiddenMask) == 0; }
		}

		/// <summary>
		/// True when the element is shown and enabled.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsEnabledVisible
		{
			get { return (m_privateFlags & (ElementInternalFlags.HiddenMask | ElementInternalFlags.DisabledMask)) == 0; }
		}

		protected internal abstract void OnVisibleChanged(EventArgs e);

		#endregion

		#region Invalidation

		/// <summary>
		/// True when nothing about the element itself blocks repainting (hidden, drawing, scrolling,
		/// applying a style, or being a template that its owner paints).
		/// </summary>
		internal bool CanInvalidate
		{
			get
			{
				if ((m_privateFlags & ElementInternalFlags.NoInvalidationFlags) != 0 || m_isDisposed)
					return false;
				return (m_privateFlags & (ElementInternalFlags.Template | ElementInternalFlags.CanInvalidateTemplate)) != ElementInternalFlags.Template;
			}
		}

		/// <summary>
		/// True when an invalidation would reach the host control now.
		/// </summary>
		internal bool DoInvalidate
		{
			get { return CanInvalidate && m_control != null && m_control.CanInvalidate; }
		}

		/// <summary>
		/// Repaints the whole element.
		/// </summary>
		public void Invalidate()
		{
			if ((m_privateFlags & ElementInternalFlags.NoInvalidationFlags) != 0 || m_isDisposed)
			{
				OnNotInvalidated();
				return;
			}
			Invalidate(new Rectangle(Point.Empty, Bounds.Size));
		}

		/// <summary>
		/// Repaints rect, given in the element's own coordinates. The Invalidated event is raised
		/// even for templates, whose owners repaint them.
		/// </summary>
		public void Invalidate(Rectangle rect)
		{
			if ((m_privateFlags & ElementInternalFlags.NoInvalidationFlags) != 0 || m_isDisposed)
			{
				OnNotInvalidated();
				return;
			}
			OnInvalidated(new UIInvalidateEventArgs(rect));
			if (DoInvalidate)
			{
				Rectangle clip;
				Rectangle r = ElementToContainer(rect, out clip);
				r.Intersect(clip);
				if (r.Width > 0 && r.Height > 0)
					m_control.Invalidate(r);
			}
			else
				OnNotInvalidated();
		}

		/// <summary>
		/// Repaints the content area.
		/// </summary>
		public void InvalidateContent()
		{
			Invalidate(ContentRectangle);
		}

		/// <summary>
		/// Repaints rect, given in content coordinates (the coordinates of the children's bounds,
		/// scrolled for a scroll view), clipped to the content area.
		/// </summary>
		public void InvalidateContent(Rectangle rect)
		{
			Point location = rect.Location;
			if (this is UIControl)
				((UIControl)this).TransformToContainer(ref location, null);
			else
			{
				Rectangle content = ContentRectangle;
				location.Offset(m_Bounds.X + content.X, m_Bounds.Y + content.Y);
			}
			location.Offset(-m_Bounds.X, -m_Bounds.Y);
			rect.Location = location;
			rect.Intersect(ContentRectangle);
			if (rect.Width > 0 && rect.Height > 0)
				Invalidate(rect);
		}

		/// <summary>
		/// Called when a repaint was asked for but could not be done.
		/// </summary>
		internal virtual void OnNotInvalidated()
		{
			// Hook for elements that keep pixels between paints (scroll views).
		}

		protected abstract void OnInvalidated(UIInvalidateEventArgs e);

		#endregion

		#region Coordinates

		/// <summary>
		/// Gets the bounds in the host control's coordinates.
		/// </summary>
		public Rectangle ElementToContainer()
		{
			Rectangle clip;
			return ElementToContainer(new Rectangle(Point.Empty, Bounds.Size), out clip);
		}

		/// <summary>
		/// Converts rect from the element's own coordinates to the host control's.
		/// </summary>
		public Rectangle ElementToContainer(Rectangle rect)
		{
			Rectangle clip;
			return ElementToContainer(rect, out clip);
		}

		/// <summary>
		/// Converts rect from the element's own coordinates to the host control's; visibleClip gets
		/// the part of the host control the parents' content areas leave visible.
		/// </summary>
		internal Rectangle ElementToContainer(Rectangle rect, out Rectangle visibleClip)
		{
			Rectangle bounds = Bounds;
			rect.Offset(bounds.X, bounds.Y);
			visibleClip = new Rectangle(-0x3fffffff, -0x3fffffff, 0x7ffffffe, 0x7ffffffe);
			if ((m_privateFlags & ElementInternalFlags.AbsoluteBounds) != 0)
				return rect;
			UIElement child = (UIElement)this;
			for (UIControl parent = m_parent; parent != null; child = parent, parent = parent.m_parent)
			{
				// The child's bounds are in the parent's content; the visible part is the content
				// area, after which both move into the parent's parent.
				Point origin = Point.Empty;
				bool outsideContent = parent.TransformToContainer(ref origin, child);
				rect.Offset(origin.X, origin.Y);
				visibleClip.Offset(origin.X, origin.Y);
				// A child placed outside the content (a scroller) is clipped by the bounds only.
				Rectangle parentBounds = parent.Bounds;
				if (outsideContent)
					visibleClip.Intersect(parentBounds);
				else
				{
					Rectangle content = parent.ContentRectangle;
					content.Offset(parentBounds.X, parentBounds.Y);
					visibleClip.Intersect(content);
				}
				if ((parent.m_privateFlags & ElementInternalFlags.AbsoluteBounds) != 0)
					break;
			}
			return rect;
		}

		/// <summary>
		/// Gets the content area in the host control's coordinates.
		/// </summary>
		public Rectangle ContentToContainer()
		{
			return ElementToContainer(ContentRectangle);
		}

		/// <summary>
		/// Converts a point of the host control into the element's own coordinates.
		/// </summary>
		public Point ElementFromContainer(Point point)
		{
			point = ParentFromContainer(point);
			Point location = Bounds.Location;
			point.Offset(-location.X, -location.Y);
			return point;
		}

		/// <summary>
		/// Converts a point of the host control into the element's content coordinates (the
		/// coordinates of its children, scrolled for a scroll view).
		/// </summary>
		public Point ContentFromContainer(Point point)
		{
			point = ParentFromContainer(point);
			if (this is UIControl)
				((UIControl)this).TransformFromContainer(ref point, null);
			else
			{
				Point location = Bounds.Location;
				Point content = ContentLocation;
				point.Offset(-(location.X + content.X), -(location.Y + content.Y));
			}
			return point;
		}

		/// <summary>
		/// Converts a point of the host control into the parent's content coordinates, walking
		/// down from the top parent.
		/// </summary>
		private Point ParentFromContainer(Point point)
		{
			if (m_parent == null || (m_privateFlags & ElementInternalFlags.AbsoluteBounds) != 0)
				return point;
			System.Collections.Generic.List<UIElement> path = new System.Collections.Generic.List<UIElement>();
			path.Add((UIElement)this);
			for (UIControl parent = m_parent; parent != null; parent = parent.m_parent)
			{
				path.Add(parent);
				if ((parent.m_privateFlags & ElementInternalFlags.AbsoluteBounds) != 0)
					break;
			}
			for (int i = path.Count - 1; i > 0; i--)
				((UIControl)path[i]).TransformFromContainer(ref point, path[i - 1]);
			return point;
		}

		public Rectangle ContentFromContainer(Rectangle rect)
		{
			rect.Location = ContentFromContainer(rect.Location);
			return rect;
		}

		#endregion

		#region Appearance

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsAppearanceCloned
		{
			get { return (m_privateFlags & ElementInternalFlags.AppearanceCloned) != 0; }
		}

		/// <summary>
		/// Gives the element its own copy of appearance, so changes do not reach the style.
		/// </summary>
		internal void CloneElementStyle(UIElementAppearance src)
		{
			UIElementAppearance clone = src != null ? src.Clone() : new UIElementAppearance(Style);
			DisposeAppearance();
			m_baseAppearance = clone;
			// Only an own appearance is listened to; a shared style appearance would keep every
			// element alive.
			clone.Attach(new UIBrushEventHandler(OnBackgroundChanged), new EventHandler<UITextEventArgs>(OnAppearanceTextChanged));
			m_privateFlags |= ElementInternalFlags.AppearanceCloned;
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
		}

		/// <summary>
		/// Disposes the appearance when it is the element's own copy; a shared style appearance is
		/// only let go.
		/// </summary>
		internal void DisposeAppearance()
		{
			if ((m_privateFlags & ElementInternalFlags.AppearanceCloned) != 0 && m_baseAppearance != null)
				m_baseAppearance.Dispose();
			m_privateFlags &= ~ElementInternalFlags.AppearanceCloned;
		}

		/// <summary>
		/// Gets the brush of a state from the element's own appearance, cloning the shared
		/// appearance and creating the brush first when needed.
		/// </summary>
		internal UIBrush GetClonedBackground(UIAppearance appearance, ElementState state)
		{
			if (appearance != null && appearance.m_brush != null && IsAppearanceCloned)
				return appearance.m_brush;
			if (!IsAppearanceCloned)
				CloneElementStyle(m_baseAppearance);
			UIAppearance own = m_baseAppearance.ValidAppearance(state);
			if (own.m_brush == null)
				m_baseAppearance.SetBackground(state, new UIBrush());
			return m_baseAppearance.Appearance(state).m_brush;
		}

		internal void SetClonedBackground(ElementState state, UIBrush brush)
		{
			if (!IsAppearanceCloned)
				CloneElementStyle(m_baseAppearance);
			m_baseAppearance.SetBackground(state, brush);
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			Invalidate();
		}

		/// <summary>
		/// Gives a state the style's brush again.
		/// </summary>
		internal void ResetBackground(ElementState state)
		{
			if (!IsAppearanceCloned)
				return;
			UIStyle style = Style;
			UIAppearance styleAppearance = style != null ? style.UIBaseAppearance.Appearance(state) : null;
			UIBrush brush = styleAppearance != null && styleAppearance.m_brush != null ? new UIBrush(styleAppearance.m_brush) : null;
			if (state == ElementState.Normal)
			{
				if (brush != null)
					m_baseAppearance.Brush.Copy(brush);
				else
					m_baseAppearance.ResetBrush();
			}
			else
				m_baseAppearance.SetBackground(state, brush);
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			Invalidate();
		}

		/// <summary>
		/// Fills the appearance a style starts with from the element's defaults: no background or
		/// border, the theme's text colours.
		/// </summary>
		internal virtual void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			if (style == null || style.Theme == null)
				return;
			Colors c = style.DefaultColors;
			p.Text.ForeColor = c.Text;
			UIAppearance.SetForeColor(ref p.Disabled, c.DisabledText);
		}

		/// <summary>
		/// Takes the values of the style; called by UIStyle.ApplyStyle.
		/// </summary>
		internal void OnApplyStyle(UIStyle style)
		{
			style.StyleToElement((UIElement)this);
			// Padding and borders may have changed; the host repaints once the style is applied.
			m_privateFlags |= ElementInternalFlags.LayoutUpdated;
			SetAutoSizeInvalid();
		}

		/// <summary>
		/// Takes the style of the theme for the element's type.
		/// </summary>
		internal virtual void OnSetTheme(UITheme theme)
		{
			if (theme != null)
				theme.ApplyStyle(this);
		}

		/// <summary>
		/// Stores the element's look into the style named styleName of the current theme.
		/// </summary>
		public bool SaveAppearanceToTheme(string styleName)
		{
			UITheme theme = UIThemeManager.CurrentTheme;
			if (theme == null)
				return false;
			return OnSaveAppearanceToTheme(theme.GetOrCreateElementStyle(styleName ?? GetType().FullName));
		}

		internal virtual bool OnSaveAppearanceToTheme(UIStyle style)
		{
			if (style == null)
				return false;
			style.ElementToStyle((UIElement)this);
			return true;
		}

		/// <summary>
		/// Called when a brush of the appearance changed.
		/// </summary>
		protected virtual void OnBackgroundChanged(object sender, UIBrushEventArgs e)
		{
			ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			Invalidate();
		}

		/// <summary>
		/// Called when a text (font, colour) of the own appearance changed.
		/// </summary>
		internal virtual void OnAppearanceTextChanged(object sender, UITextEventArgs e)
		{
			ResetActualDrawObjects(DrawObjects.Flags.FontChanged);
			Invalidate();
		}

		[Category("Appearance")]
		[Description("The radius of the rounded corners.")]
		[XmlAttribute]
		public int RoundedCornerRadius
		{
			get { return m_roundedCornerRadius; }
			set
			{
				if (value < 0)
					value = 0;
				if (m_roundedCornerRadius == value)
					return;
				m_roundedCornerRadius = (short)value;
				Thickness padding = m_padding;
				OnRoundedCornerRadiusChanged(ref padding);
				m_padding = padding;
				ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
				m_privateFlags |= ElementInternalFlags.LayoutUpdated;
				Invalidate();
			}
		}

		internal bool ShouldSerializeRoundedCornerRadius()
		{
			UIStyle style = Style;
			return style == null || style.m_roundedCornerRadius != m_roundedCornerRadius;
		}

		public void ResetRoundedCornerRadius()
		{
			UIStyle style = Style;
			RoundedCornerRadius = style != null ? style.m_roundedCornerRadius : 0;
		}

		/// <summary>
		/// Lets the element adapt its padding to a new corner radius.
		/// </summary>
		protected virtual void OnRoundedCornerRadiusChanged(ref Thickness padding)
		{
		}

		[Category("Appearance")]
		[Description("The corners that are drawn rounded.")]
		[XmlAttribute]
		public RoundedCornerStyles RoundedCornerStyles
		{
			get { return m_roundedCornerStyles; }
			set
			{
				if (m_roundedCornerStyles == value)
					return;
				m_roundedCornerStyles = value;
				ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
				Invalidate();
			}
		}

		internal bool ShouldSerializeRoundedCornerStyles()
		{
			UIStyle style = Style;
			return style == null ? m_roundedCornerStyles != RoundedCornerStyles.All : style.m_roundedCornerStyles != m_roundedCornerStyles;
		}

		public void ResetRoundedCornerStyles()
		{
			UIStyle style = Style;
			RoundedCornerStyles = style != null ? style.m_roundedCornerStyles : RoundedCornerStyles.All;
		}

		/// <summary>
		/// Gets the corner radius used for drawing: none when no corner is rounded.
		/// </summary>
		internal int GetCornerRoundRadius
		{
			get { return m_roundedCornerStyles == 0 ? 0 : m_roundedCornerRadius; }
		}

		/// <summary>
		/// Gets the widest border any state of the appearance draws; the content keeps clear of it.
		/// </summary>
		internal int BorderOffset
		{
			get { return m_baseAppearance != null ? Math.Max(0, m_baseAppearance.MaxAvailableBorder) : 0; }
		}

		/// <summary>
		/// True when the element is the root element of its host control.
		/// </summary>
		internal bool IsContainersPanel
		{
			get { return m_control != null && m_control.m_elementCtrl == this; }
		}

		internal abstract void ResetActualDrawObjects(DrawObjects.Flags flags);

		#endregion

		#region Painting

		internal abstract void DrawElement(UIPaintEventArgs e, Point pos);

		protected internal abstract void OnPaintBackground(UIPaintEventArgs e, Point p);

		/// <summary>
		/// Paints the content; rect is the content area in drawing coordinates. A plain element has
		/// no content of its own.
		/// </summary>
		protected virtual void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
		}

		#endregion

		#region XML

		/// <summary>
		/// Reads the element's attributes and child elements.
		/// </summary>
		public void ReadXml(UIReader reader)
		{
			reader.ReadProperties(this, new DecodeXmlPropertyDelegate(DecodeXmlProperty), reader);
			m_privateFlags |= ElementInternalFlags.LayoutChangeMask;
		}

		private bool DecodeXmlProperty(string name, string value, object userParam, bool bIsAttribute)
		{
			if (bIsAttribute)
			{
				if (name == "Flags")
				{
					SetFlags((ElementInternalFlags)UInt32.Parse(value, System.Globalization.CultureInfo.InvariantCulture), ElementInternalFlags.SerializableMask);
					if ((m_privateFlags & ElementInternalFlags.AutoSizeMode) != 0)
						SetAutoSizeInvalid();
					return true;
				}
				if (name == "GridLocation" && this is UIElement)
				{
					((UIElement)this).GridLocation = GridLocation.Parse(value);
					return true;
				}
				return false;
			}
			return OnReadDescendantElement((UIReader)userParam, name);
		}

		/// <summary>
		/// Writes the element as an Element node named by name (or its type).
		/// </summary>
		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement(name ?? "Element");
			writer.WriteAttributeString(GetType());
			// Visible, Enabled, AutoSize and the other flags of SerializableMask are written as
			// one number; their properties are not written one by one.
			writer.WriteAttributeString("Flags", ((uint)(m_privateFlags & ElementInternalFlags.SerializableMask)).ToString(System.Globalization.CultureInfo.InvariantCulture));
			OnWriteXml(writer);
			writer.WriteEndElement();
		}

		protected internal abstract void OnWriteXml(UIWriter writer);

		protected internal abstract bool OnReadDescendantElement(UIReader reader, string elementName);

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_isDisposed = true;
				if (m_control != null)
					m_control.ResetFocus((UIElement)this);
				// A panel that is being disposed clears its children itself.
				UIPanel panel = m_parent as UIPanel;
				if (panel != null && !panel.m_isDisposed && panel.HasChildren && panel.Children.Contains((UIElement)this))
					panel.Children.Remove((UIElement)this);
				DisposeAppearance();
				m_baseAppearance = null;
				m_control = null;
				m_parent = null;
			}
			base.Dispose(disposing);
		}
	}
}
