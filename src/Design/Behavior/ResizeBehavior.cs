using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Reflection;

using System.ComponentModel;

using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.ComponentModel.Design.Serialization;


namespace Renvaren.UIElements.Design.Behavior
{
	/// <summary>
	/// The ResizeBehavior class performs the resize operations
	/// on a Control.
	/// </summary>
	public class ResizeBehavior : System.Windows.Forms.Design.Behavior.Behavior
	{
		#region Fields


		private IServiceProvider m_serviceProvider;
		private BehaviorService m_behaviorService;
		private IMenuCommandService m_menuService;

		private bool m_pushedBehavior = false;
		private SelectionRules m_targetResizeRules = SelectionRules.None;
		private Cursor m_cursor = Cursors.Default;
		private DesignerTransaction m_resizeTransaction = null;
		private bool m_initialResize = false;
		private Point m_initialPoint = Point.Empty;
		private Point m_lastMouseLocation = Point.Empty;
		private bool m_dragging = false;
		private bool m_mouseDrag = false;
		private bool m_liveRegion = false;
		private Glyph m_liveRegionGlyph = null;

		private Component m_primaryElement = null;
		private ResizeComponent[] m_resizeComponents = null;

		private Graphics m_graphics = null;
		private Region m_lastResizeRegion = null;

		private SnapLineManager m_snapLineManager = null;

		/// <summary>
		/// Per-component state captured by BeginResize at the start of a drag. Every move step is
		/// computed from these saved values plus the total mouse distance, never from the previous
		/// step, so rounding or snapping cannot accumulate.
		/// </summary>
		private struct ResizeComponent
		{
			public object resizeElement;
			public ElementLayout resizeLayout;
			public Size resizeSize;
			public SelectionRules resizeRules;
		}

		#endregion
		
		#region constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="serviceProvider">The service provider</param>
		public ResizeBehavior(IServiceProvider serviceProvider)
		{
			m_serviceProvider = serviceProvider;
		}

		#endregion

		private enum MouseHitTestType
		{
			Down,
			Move,
			Up
		}

		#region public Methods

		/// <summary>
		/// Called after a pointer has been located.
		/// If the mouse button is pressed, the Behavior stack
		/// calls OnMouseDown, which determines if the Glyph on top
		/// of the Glyph stack is meant to resize. If so, the mouse input is captured until
		/// cancelled on mouse buttons up.
		/// </summary>
		/// <param name="g">The glyph that was located</param>
		/// <param name="button">The button(s) being held down</param>
		/// <param name="mouseLoc">The location of the pointer in client coordinates</param>
		public override bool OnMouseDown(Glyph g, MouseButtons button, Point mouseLoc)
		{
			// Only the left button starts a resize or a live-region action; other buttons report
			// whether this behavior already holds capture.
			if (button != MouseButtons.Left)
				return m_pushedBehavior;

			// A live region is a body glyph whose element container gets the real mouse events, so
			// the control under the designer can react to clicks instead of being resized.
			m_liveRegion = GetHitTest(g, mouseLoc, button, MouseHitTestType.Down, false);
			if (m_liveRegion)
			{
				m_liveRegionGlyph = g;
			}
			else
			{
				// Reset first, so a glyph that is not a SelectionGlyph leaves no rules from an
				// earlier drag.
				m_targetResizeRules = SelectionRules.None;
				SelectionGlyph selectionGlyph = g as SelectionGlyph;
				if (selectionGlyph != null)
				{
					m_targetResizeRules = selectionGlyph.SelectionRules;
					m_cursor = selectionGlyph.HitTestCursor;
				}

				if (m_targetResizeRules != SelectionRules.None)
				{
					// Get selection service and return if not available
					ISelectionService selSvc = (ISelectionService)m_serviceProvider.GetService(typeof(ISelectionService));
					if (selSvc == null)
						return false;
					
					m_initialPoint = mouseLoc;
					m_lastMouseLocation = mouseLoc;
					m_primaryElement = selSvc.PrimarySelection as Component;
					
					IDesignerHost host = m_serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
					ArrayList list = new ArrayList();
					// Only components with a UIElementDesigner are kept, and any whose "Locked"
					// property is true are skipped. A component with no "Locked" property counts
					// as unlocked.
					foreach (object selectedComponent in selSvc.GetSelectedComponents())
					{
						if (selectedComponent is Component)
						{
							IDesigner designer = host.GetDesigner((IComponent)selectedComponent);
							if (designer is UIElementDesigner)
							{
								PropertyDescriptor descriptor = TypeDescriptor.GetProperties(selectedComponent)["Locked"];
								if (descriptor == null || !(bool)descriptor.GetValue(selectedComponent))
								{
									list.Add(selectedComponent);
								}
							}
						}
					}


					// When every selected component is locked or unsupported, nothing is captured
					// and the event is not consumed.
					if (list.Count == 0)
						return false;

					m_resizeComponents = new ResizeComponent[list.Count];
					for (int i = 0; i < list.Count; ++i)
					{
						m_resizeComponents[i].resizeElement = list[i];
					}
				}
			}

			// Capture is pushed only once, even if a second mouse down arrives while this behavior
			// is still on the stack.
			if (!m_pushedBehavior)
			{
				m_pushedBehavior = true;
				BehaviorService.PushCaptureBehavior(this);
			}

			if (!m_liveRegion)
			{
				m_mouseDrag = true;
				this.OnMouseDragBegin(mouseLoc.X, mouseLoc.Y);
			}
			
			// True only for a live region, so the designer does not treat a resize press as
			// handled.
			return m_liveRegion;
		}

		/// <summary>
		/// Called when a mouse move occurs. If our target behavior
		/// is pushed, we call the derived class. When the user is satisfied
		/// with the change 'OnMouseUp' is called.
		/// </summary>
		/// <param name="g">The glyph that was located</param>
		/// <param name="button">The button(s) being held down</param>
		/// <param name="mouseLoc">The location of the pointer in client coordinates</param>
		public override bool OnMouseMove(Glyph g, MouseButtons button, Point mouseLoc)
		{
			if (!m_pushedBehavior)
				return false;
			
			// While a live-region glyph holds the press, moves go to its container (forced, even
			// outside its hit area) and no resizing happens.
			if (m_liveRegion && GetHitTest(m_liveRegionGlyph, mouseLoc, button, MouseHitTestType.Move, true))
			{
				m_lastMouseLocation = mouseLoc;
				return true;
			}

			if (m_mouseDrag && !OnMouseDragMove(mouseLoc.X, mouseLoc.Y))
				return false;
			
			IDesignerHost host = m_serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;

			if (mouseLoc != m_lastMouseLocation)
			{
				if (!m_dragging)
				{
					// The drag only starts once the pointer moves past Utils.MinDragSize on either
					// axis from the press point. This keeps a plain click from opening a
					// transaction and changing layout.
					if (Math.Abs(m_initialPoint.X - mouseLoc.X) <= Utils.MinDragSize.Width && Math.Abs(m_initialPoint.Y - mouseLoc.Y) <= Utils.MinDragSize.Height)
						return false;

					if (this.m_resizeComponents == null)
						return false;
					
					BeginResize();
					m_dragging = true;
					this.OnBeginMoveResize(EventArgs.Empty);
				}

				// BeginResize can run with an empty array only if the selection was empty, which
				// OnMouseDown already rules out. The check still guards the index 0 below.
				if (this.m_resizeComponents == null || this.m_resizeComponents.Length <= 0)
					return false;

				UIElementDesigner designerPrimary = host.GetDesigner(m_resizeComponents[0].resizeElement as IComponent) as UIElementDesigner;

				m_lastMouseLocation = mouseLoc;
				ResizeBorder[] regions = new ResizeBorder[m_resizeComponents.Length];
				// The distance is measured from the press point, not the last move. It is applied
				// to the layout saved at drag start, so each step replaces the previous one.
				// Example: press at (100,50), now at (112,47), gives distance (12,-3).
				Point distance = new Point(mouseLoc.X - m_initialPoint.X, mouseLoc.Y - m_initialPoint.Y);

				if (m_snapLineManager != null)
				{
					// Snapping may change the distance so that the dragged edges line up with
					// nearby elements before any layout is changed.
					distance = m_snapLineManager.ComputeSnapLines(m_targetResizeRules, distance);
				}

				for (int i = 0; i < m_resizeComponents.Length; ++i)
				{
					IComponent component = m_resizeComponents[i].resizeElement as IComponent;
					if (host != null && component != null)
					{
						UIElementDesigner elementDesigner = host.GetDesigner(component) as UIElementDesigner;
						if (elementDesigner != null)
						{
							SelectionRules resizeRules = m_resizeComponents[i].resizeRules;

							ElementLayout resizeLayout = m_resizeComponents[i].resizeLayout;
							Size newSize = m_resizeComponents[i].resizeSize;

							// handle all the resize cases
							// bottom
							if ((m_targetResizeRules & SelectionRules.BottomSizeable) != 0 && (resizeRules & SelectionRules.BottomSizeable) != 0)
							{
								newSize.Height += distance.Y;
								switch (resizeLayout.VerticalAlignment)
								{
									case VAlignment.Top:
										resizeLayout.Height += distance.Y;
										break;
									case VAlignment.Center:
										resizeLayout.Height += 2 * distance.Y;
										break;
									case VAlignment.Bottom:
										// A bottom-aligned element is anchored by its bottom
										// margin. Moving the bottom edge down shrinks that margin
										// and grows the height by the same amount, so the top
										// stays still.
										resizeLayout.BottomMargin -= distance.Y;
										resizeLayout.Height += distance.Y;
										break;
									// A stretched element has its height set by its margins, so
									// only the margin changes.
									case VAlignment.Stretch:
										resizeLayout.BottomMargin -= distance.Y;
										break;
								}
							}

							// top
							if ((m_targetResizeRules & SelectionRules.TopSizeable) != 0 && (resizeRules & SelectionRules.TopSizeable) != 0)
							{
								// The top edge never changes newSize here. Only the layout records
								// a top resize.
								switch (resizeLayout.VerticalAlignment)
								{
									case VAlignment.Top:
										resizeLayout.TopMargin += distance.Y;
										resizeLayout.Height -= distance.Y;
										break;
									case VAlignment.Center:
										resizeLayout.Height -= 2 * distance.Y;
										break;
									case VAlignment.Bottom:
										resizeLayout.Height -= distance.Y;
										break;
									case VAlignment.Stretch:
										resizeLayout.TopMargin += distance.Y;
										break;
								}
							}

							// right
							if ((m_targetResizeRules & SelectionRules.RightSizeable) != 0 && (resizeRules & SelectionRules.RightSizeable) != 0)
							{
								newSize.Width += distance.X;
								switch (resizeLayout.HorizontalAlignment)
								{
									case HAlignment.Left:
										resizeLayout.Width += distance.X;
										break;
									case HAlignment.Center:
										resizeLayout.Width += 2 * distance.X;
										break;
									case HAlignment.Right:
										resizeLayout.RightMargin -= distance.X;
										resizeLayout.Width += distance.X;
										break;
									case HAlignment.Stretch:
										resizeLayout.RightMargin -= distance.X;
										break;
								}
							}

							// left
							if ((m_targetResizeRules & SelectionRules.LeftSizeable) != 0 && (resizeRules & SelectionRules.LeftSizeable) != 0)
							{
								switch (resizeLayout.HorizontalAlignment)
								{
									case HAlignment.Left:
										resizeLayout.LeftMargin += distance.X;
										resizeLayout.Width -= distance.X;
										break;
									case HAlignment.Center:
										resizeLayout.Width -= 2 * distance.X;
										break;
									case HAlignment.Right:
										resizeLayout.Width -= distance.X;
										break;
									case HAlignment.Stretch:
										resizeLayout.LeftMargin += distance.X;
										break;
								}
							}

							// move
							if ((m_targetResizeRules & SelectionRules.Moveable) != 0 && (resizeRules & SelectionRules.Moveable) != 0)
							{
								// A move only shifts margins. Center alignment is not handled in
								// either switch, so centred elements do not move along that axis.
								// The margin opposite the anchor is zeroed for Left/Right and
								// Top/Bottom.
								switch (resizeLayout.HorizontalAlignment)
								{
									case HAlignment.Left:
										resizeLayout.LeftMargin += distance.X;
										resizeLayout.RightMargin = 0;
										break;
									case HAlignment.Right:
										resizeLayout.LeftMargin = 0;
										resizeLayout.RightMargin -= distance.X;
										break;
									case HAlignment.Stretch:
										resizeLayout.LeftMargin += distance.X;
										resizeLayout.RightMargin -= distance.X;
										break;
								}
								switch (resizeLayout.VerticalAlignment)
								{
									case VAlignment.Top:
										resizeLayout.TopMargin += distance.Y;
										resizeLayout.BottomMargin = 0;
										break;
									case VAlignment.Bottom:
										resizeLayout.TopMargin = 0;
										resizeLayout.BottomMargin -= distance.Y;
										break;
									case VAlignment.Stretch:
										resizeLayout.TopMargin += distance.Y;
										resizeLayout.BottomMargin -= distance.Y;
										break;
								}
							}
							// The first step writes through the PropertyDescriptor so the change
							// is recorded in the open transaction for undo. Later steps set the
							// value directly for speed. OnMouseUp then writes the final value once
							// through the descriptor.
							if (m_dragging)
							{
								Rectangle oldRect = elementDesigner.BoundsInContainer;
								PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);
								// The root component, and components without a "Layout" property,
								// are resized by Size instead of by layout margins.
								if (pdc["Layout"] == null || host.RootComponent == component)
								{
									if (m_initialResize)
									{
										PropertyDescriptor pd = pdc["Size"];
										if (pd != null)
										{
											pd.SetValue(component, newSize);
										}
									}
									else
									{
										ReflectionHelper.SetProperty(component, "Size", newSize);
									}
								}
								else
								{
									if (m_initialResize)
									{
										PropertyDescriptor pd = pdc["Layout"];
										if (pd != null)
										{
											pd.SetValue(component, resizeLayout);
										}
									}
									else
									{
										elementDesigner.ComponentLayout = resizeLayout;
									}
								}
								// invalidate
								designerPrimary.ElementContainer.Invalidate(Rectangle.Union(oldRect, elementDesigner.BoundsInContainer));
							}
							// m_graphics exists only after BeginResize. Each element's bounds are
							// turned into adorner-window coordinates so its outline can be drawn
							// on top of the design surface.
							if (m_graphics != null)
							{
								Rectangle adornerWindowBounds = BehaviorService.ControlRectInAdornerWindow(elementDesigner.ElementContainer);

								Rectangle bounds = elementDesigner.BoundsInContainer;
								bounds.Offset(adornerWindowBounds.Location);
								// collect "resize" borders
								UIElementDesigner containerDesigner = null;
								if (elementDesigner.ParentElement != null && elementDesigner.ParentElement != null)
									containerDesigner = host.GetDesigner(elementDesigner.ParentElement) as UIElementDesigner;
								// The outline colour is picked against the parent's back colour
								// when there is a parent designer, since that is what surrounds
								// the element.
								Color backColor = elementDesigner.BackColor;
								if (containerDesigner != null)
									backColor = containerDesigner.BackColor;

								regions[i].region = bounds;
								regions[i].backColor = backColor;
							}
							// Only the primary selection updates the status bar rectangle.
							if (component == m_primaryElement && MenuService != null)
							{
								MenuCommand statusCmd = MenuService.FindCommand(MenuCommands.SetStatusRectangle);
								if (statusCmd != null)
								{
									statusCmd.Invoke(elementDesigner.Bounds);
								}
							}
						}
					}
				}

				// There seems to be some bug here, resulting from other controls being moved on the designer
				// outside of the body of this method.  I tried to solve this problem by updating the control, but 
				// that doesn't seem to fix all of the problems.  Ideally, all of the designers that move or change 
				// the controls should call an Update() method on the target control after updating the control,
				// which would fix this.
				designerPrimary.ElementContainer.Update();

				// Draw the new outlines, then invalidate only the part of the previous outlines
				// that the new ones no longer cover. This avoids flicker from repainting the whole
				// adorner window on each move.
				if (m_graphics != null)
				{
					Region invalid = null;
					if (m_lastResizeRegion != null)
					{
						invalid = m_lastResizeRegion.Clone();
						m_lastResizeRegion.Dispose();
					}
					m_lastResizeRegion = null;
					for (int i = 0; i < regions.Length; ++i)
					{
						if (regions[i].region != Rectangle.Empty)
						{
							Color backColor = regions[i].backColor;
							using (Region drawingRegion = new Region(regions[i].region))
							{
								// The outline is a 2 px frame: the bounds minus the bounds shrunk
								// by 2 on each side.
								drawingRegion.Exclude(Rectangle.Inflate(regions[i].region, -2, -2));
								Brush fillBrush = SystemBrushes.ControlDarkDark;
								// On dark backgrounds (brightness below 0.5) a light brush keeps
								// the frame visible.
								if (backColor != Color.Empty && backColor.GetBrightness() < 0.5)
								{
									fillBrush = SystemBrushes.ControlLight;
								}
								m_graphics.FillRegion(fillBrush, drawingRegion);
								if (invalid != null)
								{
									invalid.Exclude(drawingRegion);
								}
								if (m_lastResizeRegion == null)
									m_lastResizeRegion = drawingRegion.Clone();
								else
									m_lastResizeRegion.Union(drawingRegion);
							}
						}
					}
					if (invalid != null)
					{
						BehaviorService.Invalidate(invalid);
						invalid.Dispose();
					}
					invalid = null;

					if (m_snapLineManager != null)
					{
						m_snapLineManager.DrawSnapLines(m_graphics);
					}
				}

				regions = null;
				// After the first step has gone through property descriptors, later steps use
				// direct assignment.
				m_initialResize = false;
			}
			return true;
		}


		/// <summary>
		/// Called when a mouse button is released.
		/// The designer host is committed.
		/// </summary>
		/// <param name="g">The glyph that was located</param>
		/// <param name="button">The button(s) being held down</param>
		public override bool OnMouseUp(Glyph g, MouseButtons button)
		{
			// The hit test uses the last mouse position, since OnMouseUp gets no location.
			bool liveRegion = m_liveRegion && GetHitTest(m_liveRegionGlyph, m_lastMouseLocation, button, MouseHitTestType.Up, true);
			
			try
			{
				// The final values are written through PropertyDescriptors, and only when they
				// differ from the start values. This records the change in the transaction and
				// raises change notifications once.
				if (m_dragging && m_resizeComponents != null && m_resizeComponents.Length > 0)
				{
					IDesignerHost host = m_serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;

					for (int i = 0; i < m_resizeComponents.Length; ++i)
					{
						IComponent component = m_resizeComponents[i].resizeElement as IComponent;
						if (host != null && component != null)
						{
							UIElementDesigner elementDesigner = host.GetDesigner(component) as UIElementDesigner;
							if (elementDesigner != null)
							{
								PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);
								if (pdc["Layout"] == null || host.RootComponent == component)
								{
									PropertyDescriptor pd = pdc["Size"];
									if (pd != null)
									{
										Size size = (Size)pd.GetValue(component);
										if (size != m_resizeComponents[i].resizeSize)
										{
											pd.SetValue(component, size);
										}
									}
								}
								else
								{
									PropertyDescriptor pd = pdc["Layout"];
									if (elementDesigner != null && pd != null && elementDesigner.ComponentLayout != m_resizeComponents[i].resizeLayout)
									{
										pd.SetValue(component, elementDesigner.ComponentLayout);
									}
								}
							}
						}
					}
				}

				if (m_mouseDrag)
				{
					this.OnMouseDragEnd(false);
				}
				m_mouseDrag = false;

				// don't forget to commit our host
				if (m_resizeTransaction != null)
				{
					DesignerTransaction trans = m_resizeTransaction;
					m_resizeTransaction = null;
					using (trans)
					{
						trans.Commit();
					}
				}
			}
			finally
			{
				// Always release capture and clean up, even when committing throws. If the
				// transaction is still open at that point, it is cancelled there.
				OnLoseCapture(g, EventArgs.Empty);
			}

			return liveRegion;
		}

		/// <summary>
		/// Called when mouse input is redirected to a different glyph/behavior.
		/// When this happens, we cancel our resize behavior.  If we get this
		/// notification we restore the mouse buttons back to the state when we
		/// initial began this drag and stop live drawing resizing. 
		/// </summary>
		/// <param name="g">The glyph that was located</param>
		/// <param name="e">The event args</param>
		public override void OnLoseCapture(Glyph g, EventArgs e)
		{
			if (m_pushedBehavior)
			{
				m_liveRegion = false;
				m_liveRegionGlyph = null;
				m_pushedBehavior = false;
				if (BehaviorService != null)
				{
					if (m_dragging)
					{
						m_dragging = false;
						OnEndMoveResize(EventArgs.Empty);
						BehaviorService.Invalidate();
					}
					// Turn the selection handles back on; BeginResize switched them off during the
					// drag.
					foreach (Adorner adorner in BehaviorService.Adorners)
					{
						adorner.Enabled = true;
					}
					BehaviorService.PopBehavior(this);
					if (m_lastResizeRegion != null)
						m_lastResizeRegion.Dispose();
					m_lastResizeRegion = null;
				}
				if (m_mouseDrag)
				{
					this.OnMouseDragEnd(true);
				}
				m_mouseDrag = false;
			}

			// The graphics and snap lines are released even when capture was never pushed, because
			// BeginResize may have created them.
			if (m_graphics != null)
				m_graphics.Dispose();
			m_graphics = null;
			if (m_snapLineManager != null)
				m_snapLineManager.Dispose();
			m_snapLineManager = null;

			// cancel the transaction
			if (m_resizeTransaction != null)
			{
				DesignerTransaction trans = m_resizeTransaction;
				m_resizeTransaction = null;
				using (trans)
				{
					trans.Cancel();
				}
			}
		}

		/// <summary>
		/// Hooks for derived classes. Returning false from OnMouseDragMove skips the resize step
		/// for that move.
		/// </summary>
		virtual protected void OnMouseDragBegin(int x, int y)
		{
		}

		virtual protected bool OnMouseDragMove(int x, int y)
		{
			return true;
		}

		virtual protected void OnMouseDragEnd(bool cancel)
		{
		}

		#endregion

		#region public Properties

		/// <summary>
		/// Gets the cursor to be used when the user has initiated a resize.
		/// </summary>
		public override Cursor Cursor
		{
			get
			{
				return m_cursor;
			}
		}

		/// <summary>
		/// Gets the associated BehaviorService.
		/// </summary>
		public BehaviorService BehaviorService
		{
			get
			{
				if (m_behaviorService == null)
				{
					m_behaviorService = (BehaviorService)m_serviceProvider.GetService(typeof(BehaviorService));
				}
				return m_behaviorService;
			}
		}

		#endregion

		/// <summary>
		/// Occurs when a move resize operation has begun. 
		/// </summary>
		public event EventHandler BeginMoveResize;

		/// <summary>
		/// Raises the BeginMoveResize event.
		/// </summary>
		/// <param name="e">The event args</param>
		protected virtual void OnBeginMoveResize(EventArgs e)
		{
			if (this.BeginMoveResize != null)
				this.BeginMoveResize(this, e);
		}

		/// <summary>
		/// Occurs when a move resize operation is considered to of completed.
		/// </summary>
		public event EventHandler EndMoveResize;

		/// <summary>
		/// Raises the EndMoveResize event.
		/// </summary>
		/// <param name="e">The event args</param>
		protected virtual void OnEndMoveResize(EventArgs e)
		{
			if (this.EndMoveResize != null)
				this.EndMoveResize(this, e);
		}

		public object GetService(Type serviceType)
		{
			if (m_serviceProvider != null)
				return m_serviceProvider.GetService(serviceType);
			return null;
		}

		#region private Methods

		/// <summary>
		/// Gets the associated IMenuCommandService service.
		/// </summary>
		protected IMenuCommandService MenuService
		{
			get
			{
				if (m_menuService == null)
				{
					m_menuService = (IMenuCommandService)m_serviceProvider.GetService(typeof(IMenuCommandService));
				}
				return m_menuService;
			}
		}

		/// <summary>
		/// Performs any setup needed for resizing.
		/// Stores the layouts, sizes and selection rules of the components being resized,
		/// hides the selection handles, opens the transaction and prepares the snap lines.
		/// </summary>
		private void BeginResize()
		{
			// The start layout, size and rules are saved for each component. Components without a
			// UIElementDesigner get no rules, so every edge test skips them.
			IDesignerHost host = m_serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;

			ArrayList boundsComponents = new ArrayList(m_resizeComponents.Length);
			for (int i = 0; i < m_resizeComponents.Length; ++i)
			{
				UIElementDesigner elementDesigner = host.GetDesigner(m_resizeComponents[i].resizeElement as IComponent) as UIElementDesigner;
				if (elementDesigner != null)
				{
					m_resizeComponents[i].resizeLayout = elementDesigner.ComponentLayout;
					m_resizeComponents[i].resizeSize = elementDesigner.Bounds.Size;
					m_resizeComponents[i].resizeRules = elementDesigner.SelectionRules;

					boundsComponents.Add(m_resizeComponents[i].resizeElement);
				}
				else
				{
					m_resizeComponents[i].resizeRules = SelectionRules.None;
				}
			}

			// hide selection handles
			foreach (Adorner adorner in BehaviorService.Adorners)
			{
				adorner.Enabled = false;
			}


			// create our transaction
			if (host != null)
			{
				// Opened after the start values are saved, so undo returns to them.
				m_resizeTransaction = host.CreateTransaction("UIElementResizeBehavior");
			}

			m_graphics = BehaviorService.AdornerWindowGraphics;

			// Snap lines follow the host's setting and need the primary element's designer. The
			// components being resized are passed in, presumably so they are not used as snap
			// targets.
			if (Utils.UseSnapLines(host))
			{
				UIElementDesigner designerPrimary = host.GetDesigner(m_primaryElement as IComponent) as UIElementDesigner;
				if (designerPrimary != null)
					m_snapLineManager = new SnapLineManager(host, designerPrimary, boundsComponents);
			}

			// lastly, mark the first resize step
			m_initialResize = true;
		}

		#endregion

		private struct ResizeBorder
		{
			public Rectangle region;
			public Color backColor;
		}

		void InvokeMouseEvent(Control c)
		{
		}

		/// <summary>
		/// Sends the mouse event to the element container's protected handler through reflection,
		/// with coordinates changed from adorner-window to container-client space. The force flag
		/// skips the glyph hit test, so an event is still sent after the pointer leaves the
		/// element.
		/// </summary>
		bool GetHitTest(Glyph g, Point p, MouseButtons buttons, MouseHitTestType hitTest, bool force)
		{
			ElementBodyGlyph bodyGlyph = g as ElementBodyGlyph;
			IDesignerHost host = (IDesignerHost)m_serviceProvider.GetService(typeof(IDesignerHost));
			if (bodyGlyph != null && host != null)
			{
				UIElementDesigner d = host.GetDesigner(bodyGlyph.RelatedComponent) as UIElementDesigner;
				if (d != null)
				{
					Point glyphContainerLoc = BehaviorService.AdornerWindowPointToScreen(p);
					if (force || d.GetHitTest(glyphContainerLoc))
					{
						Point clientLoc = d.ElementContainer.PointToClient(glyphContainerLoc);
						MouseEventArgs args = new MouseEventArgs(buttons, 1, clientLoc.X, clientLoc.Y, 0);
						string methodName = null;
						switch (hitTest)
						{
							case MouseHitTestType.Down:
								methodName = "OnMouseDown";
								break;
							case MouseHitTestType.Move:
								methodName = "OnMouseMove";
								break;
							case MouseHitTestType.Up:
								methodName = "OnMouseUp";
								break;
						}
						// The method is invoked only when a container exists. True is still
						// returned once the hit test passes.
						if (methodName != null && d.ElementContainer != null)
							ReflectionHelper.InvokeMethod(d.ElementContainer, methodName, new Type[] { typeof(MouseEventArgs) }, new object[] { args });
						return true;
					}
				}
			}
			return false;
		}
	}
}
