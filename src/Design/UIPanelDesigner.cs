namespace Renvaren.UIElements.Design
{
	using System;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Collections;
	using System.Reflection;
	using Renvaren.UIElements.Design.Behavior;
	using System.Windows.Forms.Design.Behavior;
	using System.Windows.Forms.Design;

	/// <summary>
	/// Designer for panel
	/// </summary>
	public class UIPanelDesigner : UIScrollViewDesigner
	{
		/// <summary>
		/// Set in OnDragEnter and cleared in OnDragLeave and OnDragDrop; when both this and
		/// m_dragComponents are null, no drop is accepted.
		/// </summary>
		private ToolboxItem m_dragToolboxItem;
		private IComponent[] m_dragComponents;
		private bool m_enableDragDrop = true;
		private Pen m_borderPen;
		private Pen m_paddingPen;

		/// <summary>
		/// InvalidPoint means no mouse drag is in progress; OnMouseDragMove draws nothing until
		/// OnMouseDragBegin sets a real start point.
		/// </summary>
		private Point m_mouseDragStart = UIElementDesigner.InvalidPoint;
		/// <summary>
		/// Kept in screen coordinates and normalized so that Width and Height are never negative;
		/// it stays Empty until the mouse has moved.
		/// </summary>
		private Rectangle m_mouseDragRect = Rectangle.Empty;
		/// <summary>
		/// Fetched on the first drag move and disposed in OnMouseDragEnd, so it lives only for the
		/// length of one drag.
		/// </summary>
		private Graphics m_adornerWindowGraphics;
		/// <summary>
		/// Non-null only while a drag began with a toolbox item selected; in that case
		/// OnMouseDragEnd creates the item instead of selecting by rectangle.
		/// </summary>
		private ToolboxItem m_mouseDragTool;

		/// <summary>
		/// Creates a new instance of UIPanelDesigner
		/// </summary>
		public UIPanelDesigner()
		{
		}

		/// <summary>
		/// Releases the resources used by the designer and optionally disposes the managed resources.
		/// </summary>
		/// <param name="disposing">true to dispose the managed resources, false otherwise.</param>
		protected override void Dispose(bool disposing)
		{
			// The pens are disposed only on an explicit dispose, but the references are cleared in
			// every case so the getters would rebuild them.
			if (disposing)
			{
				if (m_borderPen != null)
				{
					m_borderPen.Dispose();
				}
				if (m_paddingPen != null)
				{
					m_paddingPen.Dispose();
				}
			}
			m_borderPen = null;
			m_paddingPen = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Add an element to the panel container.
		/// </summary>
		/// <param name="newChild">New child</param>
		/// <param name="defaultValues">IDictionary of default values</param>
		public void AddElement(IComponent newChild, IDictionary defaultValues)
		{
			AddElement(newChild, defaultValues, true);
		}

		/// <summary>
		/// Add an element to the panel container.
		/// </summary>
		/// <param name="newChild">New child</param>
		/// <param name="defaultValues">IDictionary of default values</param>
		/// <param name="applyDefaults">Indicates whether to apply default values or not</param>
        public virtual void AddElement(IComponent newChild, IDictionary defaultValues, bool applyDefaults)
		{
			// The change service may be missing, so every notification below is guarded; undo and
			// serialization only see the change when it is present.
			IComponentChangeService changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));

			bool hasLocation = defaultValues != null && defaultValues.Contains("Location");
			bool hasSize = defaultValues != null && defaultValues.Contains("Size");
			// Location and Size come from the caller when present, otherwise from the designer
			// defaults; the casts throw if the dictionary holds some other type under those keys.
			Point location = hasLocation ? (Point)defaultValues["Location"] : DefaultElementLocation;
			Size size = hasSize ? (Size)defaultValues["Size"] : GetDefaultSize(newChild);

			// The root designer, and any nested designer, adds to its own component; a top-level
			// panel that is not the root adds to the hosting container instead.
			bool isRootDesigner = DesignerHost != null && DesignerHost.RootComponent == Component;
			IComponent component = ParentElement != null || isRootDesigner ? Component : ElementContainer;
			PropertyDescriptor property = TypeDescriptor.GetProperties(component)["Children"];
			if (property != null)
			{
				if (changeService != null)
				{
					// OnComponentChanging must come before the Children list is touched, so the
					// designer records the state before the change.
					changeService.OnComponentChanging(component, property);
				}

				if (applyDefaults)
				{
					PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(newChild);
					if (properties != null)
					{
						PropertyDescriptor layoutProperty = properties["Layout"];
						if (layoutProperty != null)
						{
							// With applyDefaults false, the child keeps whatever layout it already
							// has, and the location and size computed above are not used.
							ElementLayout layout = new ElementLayout(location, size);
							layoutProperty.SetValue(newChild, layout);
						}
					}
				}

				// Called by name through reflection, so renaming InitChildLayout on the component
				// breaks this without a compile error.
				ReflectionHelper.InvokeMethod(Component, "InitChildLayout", new object[] { newChild });

				IList children = property.GetValue(component) as IList;
				if (children != null)
				{
					children.Add(newChild);

					ComponentTray tray = GetService(typeof(ComponentTray)) as ComponentTray;
					if (tray != null)
					{
						// Resets the tray position of this component to the origin after each
						// added child.
						tray.SetTrayLocation(Component, Point.Empty);
					}

					// Hides the child from the designer's own control handling; the panel draws
					// and selects it through its Children list instead.
					TypeDescriptor.AddAttributes(newChild, new Attribute[] { new DesignTimeVisibleAttribute(false) });
				}

				if (changeService != null)
				{
					// The same list is passed as both old and new value, because it was changed in
					// place.
					changeService.OnComponentChanged(component, property, children, children);
				}
			}

			// Repaints at once so that the new child shows before the next paint cycle.
			ElementContainer.Update();
		}

		internal void RemoveElement(IComponent oldChild)
		{
			IComponentChangeService changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));

			// Must pick the same owner as AddElement, including treating the root designer as its
			// own owner.
			bool isRootDesigner = DesignerHost != null && DesignerHost.RootComponent == Component;
			IComponent component = (ParentElement != null || isRootDesigner) ? Component : ElementContainer;
			PropertyDescriptor property = TypeDescriptor.GetProperties(component)["Children"];
			if (property != null)
			{
				if (changeService != null)
				{
					changeService.OnComponentChanging(component, property);
				}

				IList children = property.GetValue(component) as IList;
				if (children != null)
				{
					// A child that is not in the list is skipped, but listeners still get both
					// change notifications.
					if (children.Contains(oldChild))
					{
						children.Remove(oldChild);
					}
				}

				if (changeService != null)
				{
					changeService.OnComponentChanged(component, property, children, children);
				}
			}

			Control c = this.ElementContainer;
			if (c != null)
				c.Update();
		}

		/// <summary>
		/// This method returns the default location where new Element should be placed in the VisualControl.
		/// </summary>
		/// <returns>The default location where new Element should be placed in the VisualControl.</returns>
		protected virtual Point DefaultElementLocation
		{
			get
			{
				return new Point(0, 0);
			}
		}

		/// <summary>
		/// This method returns default size of the element.
		/// </summary>
		/// <returns>Default size of the element.</returns>
		protected virtual Size DefaultElementSize
		{
			get
			{
				return new Size(100, 20);
			}
		}

		/// <summary>
		/// Border pen
		/// </summary>
		protected virtual Pen BorderPen
		{
			get
			{
				if (m_borderPen == null)
				{
					// Gives contrast with the background: 0.5 brightness is the split, so dark
					// backgrounds get a lighter border and light ones a darker border. The color
					// is fixed at first use and does not follow later BackColor changes.
					Color borderColor = this.BackColor.GetBrightness() < 0.5 ? ControlPaint.Light(this.BackColor) : ControlPaint.Dark(this.BackColor);
					m_borderPen = new Pen(borderColor);
					m_borderPen.DashStyle = DashStyle.Dash;
				}
				return m_borderPen;
			}
		}

		/// <summary>
		/// Padding pen
		/// </summary>
		protected virtual Pen PaddingPen
		{
			get
			{
				// Unlike BorderPen, the color is recomputed on every call, so the padding outline
				// follows BackColor changes.
				Color borderColor = this.BackColor.GetBrightness() < 0.5 ? ControlPaint.LightLight(BackColor) : ControlPaint.DarkDark(BackColor);

				if (m_paddingPen == null)
				{
					m_paddingPen = new Pen(borderColor);
					m_paddingPen.DashStyle = DashStyle.Dot;
				}
				else
				{
					m_paddingPen.Color = borderColor;
				}

				return m_paddingPen;
			}
		}

		/// <summary>
		/// Returns the list of child UIElements
		/// </summary>
		public IList Children
		{
			get
			{
				// Returns null when the component has no Children property or when its value is
				// not an IList.
				PropertyDescriptor properties = TypeDescriptor.GetProperties(Component)["Children"];
				if (properties != null)
				{
					return properties.GetValue(Component) as IList;
				}
				return null;
			}
		}

		/// <summary>
		/// Enables/Disables the Drag&amp;Drop functionality
		/// </summary>
		public bool EnableDragDrop
		{
			get
			{
				return this.m_enableDragDrop;
			}
			set
			{
				this.m_enableDragDrop = value;
			}
		}

		#region Standard Designer methods

		/// <summary>
		/// Handles the WM_SETCURSOR message.
		/// </summary>
		protected override void OnSetCursor()
		{
			try
			{
				// Falls back to the default cursor when no toolbox cursor was applied or when the
				// component is inherited read-only.
				if (ToolboxService == null || !ToolboxService.SetCursor() || InheritanceAttribute.Equals(InheritanceAttribute.InheritedReadOnly))
				{
					Cursor.Current = Cursors.Default;
				}
			}
			catch
			{
				// VS has some problems accessing the cursor
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Gets the behavior glyphs for the specified selectionType.
		/// </summary>
		/// <param name="selectionType">The type of selection.</param>
		/// Glyphs are used to draw selection borders around designers and to provide the user with a means to change the size/change the behavior of the designer
		public override GlyphCollection GetGlyphs(GlyphSelectionType selectionType)
		{
			GlyphCollection glyphCollection = base.GetGlyphs(selectionType);

			// If the component can be moved and if it is not inherited
			if ((SelectionRules & SelectionRules.Moveable) == SelectionRules.Moveable &&
				InheritanceAttribute != InheritanceAttribute.InheritedReadOnly &&
				selectionType != GlyphSelectionType.NotSelected)
			{
				// Get the hander point offset
				Point point = BehaviorService.ControlToAdornerWindow((Control)this.ElementContainer);

				// Determine the location of the Move glyph
				Rectangle boundsInContainer = this.BoundsInContainer;
				// BoundsInContainer is relative to the container, so it is shifted into
				// adorner-window coordinates, where the glyph is drawn.
				boundsInContainer.Offset(point);

				// Example: with a handle size of 16, the offset is 8. When the panel is narrower
				// than 32 it becomes -8, which moves the move glyph to the other side.
				int offset = (int)(Utils.CONTAINERGRABHANDLESIZE * 0.5);
				if (boundsInContainer.Width < 2 * Utils.CONTAINERGRABHANDLESIZE)
				{
					offset = -1 * offset;
				}

				// Create the move glyph
				PanelMoveGlyph moveGlyph = new PanelMoveGlyph(boundsInContainer, Utils.CONTAINERGRABHANDLESIZE, offset, this.ResizeBehavior);
				// Inserted first so that the move glyph is hit-tested before the base glyphs.
				glyphCollection.Insert(0, moveGlyph);
			}

			return glyphCollection;
		}

		/// <summary>
		/// Handle the PaintAdornments message.
		/// </summary>
		/// <param name="pe">A PaintEventArgs that contains the event data.</param>
		protected internal override void OnPaintAdornments(PaintEventArgs pe)
		{
			if (Component != null && Component.Site != null)
			{
				// The width and height are one less because DrawRectangle paints one pixel past
				// the right and bottom edges; a 100x50 panel gives a 99x49 outline.
				Rectangle rect = new Rectangle(0, 0, Bounds.Width - 1, Bounds.Height - 1);
				pe.Graphics.DrawRectangle(BorderPen, rect);

				if (this.ComponentPadding != Thickness.Empty)
				{
					rect = this.ContentRectangle;
					rect.Width--;
					rect.Height--;
					pe.Graphics.DrawRectangle(PaddingPen, rect);
				}
			}
			base.OnPaintAdornments(pe);
		}

		/// <summary>
		/// Determines the list of associated child controls within the ComponentDesigner's control.
		/// </summary>
		public override ICollection AssociatedComponents
		{
			get
			{
				IList children = this.Children;
				if (children != null)
				{
					ArrayList associatedControls = new ArrayList(base.AssociatedComponents);
					for (int i = 0; i < children.Count; i++)
					{
						// Children are added in reverse order, so the last child comes first after
						// the base components.
						associatedControls.Add(children[children.Count - i - 1]);
					}
					return associatedControls.ToArray();
				}
				return base.AssociatedComponents;
			}
		}
		#endregion

		#region Event Handling
		protected override void OnScrollerChanged(EventArgs e)
		{
			// Called by name through reflection, so the component has to expose RecalculateLayout
			// under this exact name.
			ReflectionHelper.InvokeMethod(Component, "RecalculateLayout", null);            
		    base.OnScrollerChanged(e);
		}

		//WM_LBUTTONDOWN
		protected override void OnMouseDragBegin(int x, int y)
		{
			if (!InheritanceAttribute.Equals(InheritanceAttribute.InheritedReadOnly) && ToolboxService != null)
			{
				// Remembers a toolbox item selected when the drag starts, so that the drag draws a
				// new element rather than a selection box. Inherited read-only panels never create
				// items this way.
				this.m_mouseDragTool = ToolboxService.GetSelectedToolboxItem((IDesignerHost)GetService(typeof(IDesignerHost)));
			}

			if (SelectionService != null && !SelectionService.GetComponentSelected(Component))
			{
				SelectionService.SetSelectedComponents(new Object[] { Component }, SelectionTypes.Click);
			}

			this.m_mouseDragStart = new Point(x, y);
			this.m_mouseDragRect = new Rectangle(m_mouseDragStart, Size.Empty);
		}

		//WM_MOUSEMOVE
		protected override void OnMouseDragMove(int x, int y)
		{
			if (this.m_mouseDragStart != UIElementDesigner.InvalidPoint)
			{
				Rectangle currentBounds = this.m_mouseDragRect;
				// Built from the raw mouse delta; the steps below flip a negative width or height
				// so the rectangle still covers the dragged area.
				this.m_mouseDragRect = new Rectangle(this.m_mouseDragStart.X, this.m_mouseDragStart.Y, x - m_mouseDragStart.X, y - m_mouseDragStart.Y);

				// Cache the behavior service's graphics for speed
				if (m_adornerWindowGraphics == null)
				{
					m_adornerWindowGraphics = this.BehaviorService.AdornerWindowGraphics;
				}

				// Normalize the mouse-drag rectangle - otherwise weird drawing effects occur if you drag the mouse upwards and/or to the left.
				if (this.m_mouseDragRect.Width < 0)
				{
					this.m_mouseDragRect.X += this.m_mouseDragRect.Width;
					this.m_mouseDragRect.Width = -this.m_mouseDragRect.Width;
				}
				if (this.m_mouseDragRect.Height < 0)
				{
					this.m_mouseDragRect.Y += this.m_mouseDragRect.Height;
					this.m_mouseDragRect.Height = -this.m_mouseDragRect.Height;
				}

				// Update the screen.
				if (!this.m_mouseDragRect.IsEmpty && m_adornerWindowGraphics != null)
				{
					// Convert mouse drag rectangle from screen to adorner-window coordinates
					Point screenToAdornerWindow = this.BehaviorService.AdornerWindowToScreen();

					// The rectangle is turned into a one-pixel frame region by removing its inner
					// rectangle, and the frame of the previous step is invalidated so the old
					// outline gets erased.
					Rectangle currentBoundsAWC = new Rectangle(this.m_mouseDragRect.X - screenToAdornerWindow.X, this.m_mouseDragRect.Y - screenToAdornerWindow.Y, this.m_mouseDragRect.Width, this.m_mouseDragRect.Height);
					using (Region resizeRegion = new Region(currentBoundsAWC))
					{
						resizeRegion.Exclude(Rectangle.Inflate(currentBoundsAWC, -1, -1));
						if (!currentBounds.IsEmpty)
						{
							// Convert (last) mouse drag rectangle from screen to adorner-window coordinates
							currentBounds.X -= screenToAdornerWindow.X;
							currentBounds.Y -= screenToAdornerWindow.Y;

							using (Region dirtyRegion = new Region(currentBounds))
							{
								dirtyRegion.Exclude(Rectangle.Inflate(currentBounds, -1, -1));
								this.BehaviorService.Invalidate(dirtyRegion);
							}
						}

						Utils.DrawFrame(m_adornerWindowGraphics, resizeRegion, FrameStyle.Dashed, BackColor);
					}

					if (MenuService != null)
					{
						// Sends the rectangle, in content coordinates, to the host's status bar
						// when that command exists.
						MenuCommand command = MenuService.FindCommand(MenuCommands.SetStatusRectangle);
						if (command != null)
						{
							Rectangle inBounds = ContentFromContainer(ElementContainer.RectangleToClient(this.m_mouseDragRect));
							command.Invoke(inBounds);
						}
					}
				}
			}
		}

		protected override void OnMouseDragEnd(bool cancel)
		{
			// Erases the last drawn frame before the result is acted on.
			if (!m_mouseDragRect.IsEmpty && m_adornerWindowGraphics != null)
			{
				// Convert mouse drag rectangle from screen to adorner-window coordinates
				Point screenToAdornerWindow = this.BehaviorService.AdornerWindowToScreen();

				Rectangle currentBoundsAW = new Rectangle(this.m_mouseDragRect.X - screenToAdornerWindow.X, this.m_mouseDragRect.Y - screenToAdornerWindow.Y, this.m_mouseDragRect.Width, this.m_mouseDragRect.Height);
				using (Region resizeRegion = new Region(currentBoundsAW))
				{
					resizeRegion.Exclude(Rectangle.Inflate(currentBoundsAW, -1, -1));
					this.BehaviorService.Invalidate(resizeRegion);
				}
			}

			if (m_mouseDragTool != null)
			{
				if (DesignerHost != null)
				{
					DesignerHost.Activate();
				}

			   try
				{
					// Turns the screen rectangle into content coordinates, and into template
					// coordinates when the panel is a template, before the tool is created there.
					Rectangle newBounds = ElementContainer.RectangleToClient(m_mouseDragRect);
					newBounds = ContentFromContainer(newBounds);
					if (IsTemplate)
					{
						newBounds = this.ConvertTemplateBounds(newBounds, ConvertTemplateBoundsType.FromParentToTemplate);
					}

					// If the tool is not a Control, then convert the toolbox item data into
					// a control that we can add to the design document.
					if (DesignerHost == null || !typeof(Control).IsAssignableFrom(m_mouseDragTool.GetType(DesignerHost)))
					{
						CreateTool(m_mouseDragTool, newBounds);
					}
				}
				catch (Exception exc)
				{
					DisplayError(exc);
				}
			}
			else if (m_mouseDragRect.IsEmpty == false && SelectionService != null)
			{
				//select all elements in m_mouseDragRect rectangle
				object[] elements = GetElementsInRect(m_mouseDragRect, true, false);
				if (elements.Length > 0)
				{
					SelectionService.SetSelectedComponents(elements);
				}
			}

			// Reset our drag move variables (only if appropriate).
			this.m_mouseDragStart = UIElementDesigner.InvalidPoint;
			// Resets the state so that moves arriving after the drag ends draw nothing.
			this.m_mouseDragRect = Rectangle.Empty;
			this.m_mouseDragTool = null;

			if (m_adornerWindowGraphics != null)
			{
				this.m_adornerWindowGraphics.Dispose();
			}
			this.m_adornerWindowGraphics = null;
		}

		private object[] GetElementsInRect(Rectangle value, bool screenCoords, bool containRect)
		{
			ArrayList result = new ArrayList();

			IComponent parent = Component;

		 //transaltes location from screen to client coords and removed insets
			Rectangle rect = screenCoords ? ContentFromContainer(ElementContainer.RectangleToClient(value)) : value;

		 //in design mode elements are not added directly to VisualControl container like in run-time
			IContainer container = Component.Site.Container;

			PropertyDescriptor ownerElementsProperty = TypeDescriptor.GetProperties(parent)["Children"];
			if (ownerElementsProperty != null)
			{
				IList childAll = ownerElementsProperty.GetValue(parent) as IList;
				if (childAll != null)
				{
					foreach (IComponent childEl in childAll)
					{
						UIElementDesigner childEditor = DesignerHost.GetDesigner(childEl) as UIElementDesigner;

						if (childEditor != null && childEditor.ComponentVisible)
						{
							Rectangle childBounds = childEditor.Bounds;

							if ((containRect && rect.Contains(childBounds)) ||
								(!containRect && childBounds.IntersectsWith(rect)))
							{
								// Only components sited in the same container as this panel are
								// returned.
								if (childEl.Site != null && childEl.Site.Container == container)
								{
									result.Add(childEl);
								}
							}
						}
					}
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Creates a new tool at a default position
		/// </summary>
		/// The ToolboxItem that describes the class to instantiate
		/// The CreateTool method should be called to create a new instance of the specified tool and add it to the current designer surface.
		public void CreateTool(ToolboxItem tool)
		{
			// No location and no size, so the toolbox item's own defaults apply.
			CreateToolCore(tool, 0, 0, 0, 0, false, false);
		}

		/// <summary>
		/// Creates a new tool at the specified position
		/// </summary>
		/// The ToolboxItem that describes the class to instantiate
		/// The location where the item should be placed, in screen coords.
		/// The CreateTool method should be called to create a new instance of the specified tool and add it to the current designer surface.
		public void CreateTool(ToolboxItem tool, Point location)
		{
			CreateToolCore(tool, location.X, location.Y, 0, 0, true, false);
		}

		/// <summary>
		/// Creates a new tool at the specified position and  width and height
		/// </summary>
		/// The ToolboxItem that describes the class to instantiate
		/// The bounds of the element to create in screen coords
		/// The CreateTool method should be called to create a new instance of the specified tool and add it to the current designer surface.
		public void CreateTool(ToolboxItem tool, Rectangle bounds)
		{
			CreateToolCore(tool, bounds.X, bounds.Y, bounds.Width, bounds.Height, true, true);
		}

		/// <summary>
		/// Creates a new tool with the specified bounds.
		/// </summary>
		/// ToolboxItem to create
		/// x coordinate in screen coordinates for component
		/// y coordinate in screen coordinates for component
		/// Width of bounding rectangle for component
		/// Height of bounding rectangle for component
		/// true if Left and Top are set, false to use default toolbox behavior
		/// true, if component has a specified size, false to use default size
		/// The CreateTool method should be called to create a new instance of the specified tool and add it to the current designer surface.
		protected virtual IComponent[] CreateToolCore(ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
		{
			IComponent[] bars = null;

			ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
			DesignerTransaction mainTransaction = null;

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				// Attempt to start a transaction, which will likely fail if the serialization fails.
				try
				{
					if (DesignerHost != null)
					{
						// A checkout can be refused here; when the user cancels, null is returned,
						// and any other refusal is thrown again.
						mainTransaction = DesignerHost.CreateTransaction(string.Format("UIPanelDesignerBatchCreateTool: {0}", tool.ToString()));
					}
				}
				catch (CheckoutException cex)
				{
					if (cex == CheckoutException.Canceled)
					{
						// No point in going any further without starting that transaction
						return bars;
					}
					throw cex;
				}

				try
				{
					//if we are in LocalizeMode we want to warn user that components can only be added in Default language
					if (DesignerHost != null && CurrentlyLocalizing(DesignerHost.RootComponent))
					{
						IUIService uiser = (IUIService)this.GetService(typeof(IUIService));
						if (uiser != null)
						{
							uiser.ShowMessage("Components cannot be added in localization mode. Select (Default) in the Language property to return to the default form and add components.");
						}
						// Localized forms get no new components; the user is told why and an empty
						// array is returned.
						return new IComponent[0];
					}
					Hashtable defaultValues = new Hashtable();
					defaultValues["Parent"] = this.Component;
					if (hasLocation)
						defaultValues["Location"] = new Point(x, y);
					// A zero width or height means the size was not given, so the component falls
					// back to its default size.
					if (hasSize && width != 0 && height != 0)
						defaultValues["Size"] = new Size(width, height);

					bars = tool.CreateComponents(DesignerHost, defaultValues);
				}
				catch (CheckoutException canceledExOuter)
				{
					// A cancel from inside creation is thrown again; the outer finally still
					// commits the transaction and restores the cursor.
					if (canceledExOuter == CheckoutException.Canceled)
					{
						throw;
					}
					bars = new IComponent[0];
				}
				catch (ArgumentException e)
				{
					IUIService uiserv = (IUIService)GetService(typeof(IUIService));
					if (uiserv != null)
					{
						uiserv.ShowError(e);
					}
				}
				catch (Exception e2)
				{
					IUIService uiserv = (IUIService)GetService(typeof(IUIService));

		  //get the inner exception
					string InnerMessage = string.Empty;
					if (e2.InnerException != null)
						InnerMessage = e2.InnerException.ToString();
					if (string.IsNullOrEmpty(InnerMessage))
						InnerMessage = e2.ToString();
					if (e2 is InvalidOperationException)
						InnerMessage = e2.Message;

					if (uiserv == null)
					{
						// When no UI service is present to show the error, the exception is passed
						// to the caller.
						throw;
					}
					else
					{
						uiserv.ShowError(e2, String.Format("Failed to create component '{0}'. The error message follows:\n '{1}'", tool.DisplayName, InnerMessage));
					}
				}
				finally
				{
					// Guarantees a non-null result, so callers and the selection step below can
					// read Length without a check.
					if (bars == null)
					{
						bars = new IComponent[0];
					}
					if (ToolboxService != null && tool.Equals(ToolboxService.GetSelectedToolboxItem(DesignerHost)))
					{
						// Marks the toolbox item as used only when it is still the selected one,
						// so the toolbox can drop its selection.
						ToolboxService.SelectedToolboxItemUsed();
					}
				}
			}
			finally
			{
				if (mainTransaction != null)
					mainTransaction.Commit();
				Cursor.Current = oldCursor;
			}

			// Make sure the newCtl components are selected.  We only want to replace
			// the selection if we know we have a selection service and we are
			// replacing at least one component.
			//
			if (selectionService != null && bars.Length > 0)
			{
				if (DesignerHost != null)
				{
					DesignerHost.Activate();
				}
				ArrayList tmp = new ArrayList(bars);
				for (int i = 0; i != bars.Length; ++i)
				{
					// Components hidden at design time, such as elements added through AddElement,
					// stay selectable only when a UIElementDesigner handles them.
					if (!TypeDescriptor.GetAttributes(bars[i]).Contains(DesignTimeVisibleAttribute.Yes))
					{
						if (DesignerHost == null || !(DesignerHost.GetDesigner(bars[i]) is UIElementDesigner))
						{
							tmp.Remove(bars[i]);
						}
					}
				}
				selectionService.SetSelectedComponents(tmp.ToArray(), SelectionTypes.Replace);
			}
			return bars;
		}
		#endregion

		#region Drag Drop
		#region Drag Drop related haandling
		/// <summary>
		/// Handles the drag drop move order.
		/// </summary>
		/// <param name="components">The components.</param>
		/// <param name="location">The new location.</param>
		private void DropComponents(IComponent[] components, Point location)
		{
			// No host or nothing to drop is a no-op, so no transaction is opened.
			if (DesignerHost == null || components == null || components.Length == 0)
			{
				return;
			}

			ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));

			DesignerTransaction mainTransaction = null;

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
			   if (DesignerHost != null)
					// Start our drag/drop transaction
					mainTransaction = DesignerHost.CreateTransaction(string.Format("UIPanelDesignerDropComponents: {0}", components.Length));

				DesignerHost.Activate();

				// Move our components
				for (int i = 0; i < components.Length; i++)
				{
					IComponent component = components[i];
					// Now get the component's designer from
					// its site and make sure it is a UIElementDesigner
					//
					if (component != null)
					{
						UIElementDesigner componentDesigner = DesignerHost.GetDesigner(component) as UIElementDesigner;
						if (componentDesigner != null)
						{
							// Remove from current parent (this covers the  case where we're reordering within ourself)
							IComponent oldParent = componentDesigner.ParentElement;
							// The element is removed from its old panel first; when dropped on its
							// own panel, this makes the move a re-add at the new location.
							if (oldParent != null)
							{
								UIPanelDesigner oldContainer = DesignerHost.GetDesigner(oldParent) as UIPanelDesigner;
								if (oldContainer != null)
								{
									oldContainer.RemoveElement(component);
								}
							}

							// Add the new control
							Hashtable defaultValues = new Hashtable();
							// Every dropped component gets the same location, so several
							// components end up stacked.
							defaultValues["Location"] = location;
							AddElement(component, defaultValues);
						}
					}
				}
				// Select the new controls.
				selectionService.SetSelectedComponents(components, SelectionTypes.Replace);
			}
			catch (CheckoutException cex)
			{
				if (cex == CheckoutException.Canceled)
				{
					return;
				}
				throw cex;
			}
			finally
			{
				// Complete the main transaction
				if (mainTransaction != null)
					mainTransaction.Commit();
				Cursor.Current = oldCursor;
			}
		}
		#endregion

		#region Drag - Move
		/// <summary>
		/// Handles the OnDragEnter event.
		/// </summary>
		/// <param name="de">The drag event parameters.</param>
		protected internal virtual void OnDragEnter(DragEventArgs de)
		{
			IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));

			if (host == null || de == null || de.Data == null)
			{
				// When de itself is null, this line throws.
				de.Effect = DragDropEffects.None;
				return;
			}

			if (ToolboxService != null && ToolboxService.IsToolboxItem(de.Data))
			{
				// Toolbox item. Protect against exceptions deserializing the data.
				m_dragToolboxItem = ToolboxService.DeserializeToolboxItem(de.Data, host);

			}
			else
			{
				// Existing object  - ask designer service to resolve it.
				m_dragComponents = DragDropService.GetDragComponents(de.Data, this);
			}

			// Determine the appropriate drag or drop effect.

			if (m_dragToolboxItem == null && m_dragComponents == null)
			{
				de.Effect = DragDropEffects.None;
			}
			else if ((de.AllowedEffect & DragDropEffects.Move) != 0)
			{
				de.Effect = DragDropEffects.Move;
			}
			else
			{
				de.Effect = DragDropEffects.Copy;
			}
			// The checks below only ever lower the effect to None, so their order is what decides
			// the result.
			if (InheritanceAttribute == InheritanceAttribute.InheritedReadOnly)
			{
				// The component is inherited, do not allow move in.
				de.Effect = DragDropEffects.None;
			}

			// Prevent winforms controls from being added
			if (m_dragToolboxItem != null && DesignerHost != null && typeof(Control).IsAssignableFrom(m_dragToolboxItem.GetType(DesignerHost)))
			{
				de.Effect = DragDropEffects.None;
			}


			// If we are accepting the drag operation, then select the UIElement itself
			if (de.Effect != DragDropEffects.None)
			{
				ISelectionService selSvc = (ISelectionService)GetService(typeof(ISelectionService));
				if (selSvc != null)
				{
					//select parent container
					if (ParentElement != null || Utils.IsNestedSite(this.ElementContainer))
					{
						selSvc.SetSelectedComponents(new Object[] { Component }, SelectionTypes.Replace);
					}
					else
					{
						selSvc.SetSelectedComponents(new Object[] { ElementContainer }, SelectionTypes.Replace);
					}
				}
			}
		}

		/// <summary>
		/// Handles the OnDragOver event.
		/// </summary>
		/// <param name="de">The drag event parameters.</param>
		protected internal virtual void OnDragOver(DragEventArgs de)
		{
			if (InheritanceAttribute != InheritanceAttribute.InheritedReadOnly && (m_dragToolboxItem != null || m_dragComponents != null))
			{
				// While hovering, this always reports Copy, even when OnDragEnter chose Move.
				de.Effect = DragDropEffects.Copy;
			}
			else
			{
				de.Effect = DragDropEffects.None;
			}

			// Prevent winforms controls from being added
			if (m_dragToolboxItem != null && DesignerHost != null && typeof(Control).IsAssignableFrom(m_dragToolboxItem.GetType(DesignerHost)))
			{
				de.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Handles the OnDragLeave event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected internal virtual void OnDragLeave(EventArgs e)
		{
			m_dragToolboxItem = null;
			m_dragComponents = null;
		}
		#endregion

		#region Drag - Drop
		/// <summary>
		/// Handles the OnDragDrop event.
		/// </summary>
		/// <param name="de">The drag event parameters.</param>
		protected internal virtual void OnDragDrop(DragEventArgs de)
		{
			if (InheritanceAttribute != InheritanceAttribute.InheritedReadOnly)
			{
				if (m_dragToolboxItem != null || m_dragComponents != null)
				{
					if (DesignerHost != null)
						DesignerHost.Activate();

					try
					{
						// The screen point is turned into content coordinates, and into template
						// coordinates when the panel is a template.
						Point dropPoint = ElementContainer.PointToClient(new Point(de.X, de.Y));
						dropPoint = ContentFromContainer(dropPoint);
						if (IsTemplate)
						{
							dropPoint = this.ConvertTemplateBounds(new Rectangle(dropPoint, Size.Empty), ConvertTemplateBoundsType.FromParentToTemplate).Location;
						}

						if (m_dragToolboxItem != null)
						{
							CreateTool(m_dragToolboxItem, dropPoint);
						}
						else if (m_dragComponents != null)
						{
							DropComponents(m_dragComponents, dropPoint);
						}
					}
					catch (Exception exc)
					{
						DisplayError(exc);
					}
				}
			}

			// Cleared in every case, even when the drop was refused or failed, so the next drag
			// starts fresh.
			m_dragToolboxItem = null;
			m_dragComponents = null;
		}

		/// <summary>
		/// Handles the OnDragComplete event.
		/// </summary>
		/// <param name="de">The drag event parameters.</param>
		protected internal virtual void OnDragComplete(DragEventArgs de)
		{
			// We don't need to do anything here.  The other methods on this class
			// are sufficient.
			//
		}

		/// <summary>
		/// Handles the OnGiveFeedback event.
		/// </summary>
		/// <param name="e">The drag event parameters.</param>
		protected internal virtual void OnGiveFeedback(GiveFeedbackEventArgs e)
		{
			// We don't need to do anything here.  The other methods on this class
			// are sufficient.
			//
		}
		#endregion

		#endregion

		#region Helper methods
		private Size GetDefaultSize(IComponent component)
		{
			Size result = Size.Empty;
			if (component != null)
			{
				DefaultValueAttribute defaultValueAttribute = null;
				PropertyDescriptor property = TypeDescriptor.GetProperties(component)["Size"];
				if (property != null)
				{
					// The sizes are tried in order: the current Size when positive, then the
					// DefaultValue, then the non-public DefaultSize, then DefaultElementSize. Only
					// sizes with both sides positive are used.
					result = (Size)property.GetValue(component) ;
					if (result.Width > 0 && result.Height > 0)
					{
						return result;
					}

					defaultValueAttribute = (DefaultValueAttribute)property.Attributes[typeof(DefaultValueAttribute)];
					if (defaultValueAttribute != null)
					{
						result = (Size)defaultValueAttribute.Value;
						if (result.Width > 0 && result.Height > 0)
						{
							return result;
						}
					}
				}

				// DefaultSize is read through reflection because it is not public.
				PropertyInfo defaultSizeProperty = component.GetType().GetProperty("DefaultSize", BindingFlags.Instance | BindingFlags.NonPublic);
				if (defaultSizeProperty != null)
				{
					result = (Size)defaultSizeProperty.GetValue(component, null);
					if (result.Width > 0 && result.Height > 0)
					{
						return result;
					}
				}
			}
			return DefaultElementSize;
		}


		private bool CurrentlyLocalizing(IComponent rootComponent)
		{
			if (rootComponent != null)
			{
				PropertyDescriptor languageProperty = TypeDescriptor.GetProperties(rootComponent)["Language"];
				if (languageProperty != null && languageProperty.PropertyType == typeof(System.Globalization.CultureInfo))
				{
					System.Globalization.CultureInfo lang = (System.Globalization.CultureInfo)languageProperty.GetValue(rootComponent);
					// Any culture other than the invariant one counts as localizing; a null
					// Language value throws here.
					if (!lang.Equals(System.Globalization.CultureInfo.InvariantCulture))   //Default language
						return true;
				}                
			}
			return false;
		}

		internal bool CanDropComponent(IComponent component)
		{
			if (component == null)
				return false;
			PropertyDescriptor pd = TypeDescriptor.GetProperties(Component)["Children"];
			if (pd == null)
				return false;
			Object prop = pd.GetValue(Component);
			if (prop == null)
		   	return false;
			// The component can be dropped when the Children collection has an indexer whose
			// element type accepts it.
			PropertyInfo[] childrenTypes = prop.GetType().GetProperties();
			foreach (PropertyInfo childType in childrenTypes)
			{
				if (childType.Name == "Item" && childType.PropertyType.IsAssignableFrom(component.GetType()))
				{
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
