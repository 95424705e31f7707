/*
 * Lets a user click an alignment handle glyph in the designer to step the vertical or horizontal
 * alignment of the selected components. A left press on a glyph that has selection rules pushes
 * this behavior as the capture behavior, so the matching release comes back to OnMouseUp. The
 * release reads the alignment of the primary selection and works out the next value from the edge
 * that was clicked. It then writes that value to each selected component that has a
 * UIElementDesigner and invalidates the adorners. The m_pushedBehavior flag links press, release
 * and OnLoseCapture, and the behavior is popped only while that flag is set.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design.Behavior;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
namespace Renvaren.UIElements.Design.Behavior
{
	public class AlignmentBehavior : System.Windows.Forms.Design.Behavior.Behavior
	{
		// Fields
		private IServiceProvider m_serviceProvider;
		private BehaviorService m_behaviorService;
		/// <summary>
		/// True from a press that pushed this behavior until it is popped. While it is false,
		/// OnMouseUp ignores releases.
		/// </summary>
		private bool m_pushedBehavior = false;

		// Methods
		public AlignmentBehavior(IServiceProvider serviceProvider)
		{
			this.m_serviceProvider = serviceProvider;
		}
		public override bool OnMouseDown(Glyph g, MouseButtons button, Point mouseLoc)
		{
			if (button != MouseButtons.Left)
			{
				// Buttons other than left are not acted on, but they are reported as handled while
				// this behavior holds the capture.
				return this.m_pushedBehavior;
			}
			AlignmentHandleGlyph glyph = g as AlignmentHandleGlyph;
			if (glyph == null)
			{
				return false;
			}
			// A glyph with SelectionRules.None has no edge to act on, so the press passes through
			// to others.
			if (glyph.SelectionRules != SelectionRules.None)
			{
				this.m_pushedBehavior = true;
				if (this.BehaviorService != null)
				{
					// PushCaptureBehavior routes the following mouse messages to this behavior
					// until it is popped, which is how the release reaches OnMouseUp.
					this.BehaviorService.PushCaptureBehavior(this);
				}
				return true;
			}
			return false;
		}
		public override bool OnMouseUp(Glyph g, MouseButtons button)
		{
			if (!this.m_pushedBehavior)
			{
				return false;
			}
			// The finally block releases capture on every path, including the early returns
			// inside.
			try
			{
				if (button == MouseButtons.Left)
				{
					AlignmentHandleGlyph glyph = g as AlignmentHandleGlyph;
					if (glyph == null)
					{
						return false;
					}
					if (glyph.SelectionRules != SelectionRules.None)
					{
						ISelectionService service = (ISelectionService)m_serviceProvider.GetService(typeof(ISelectionService));
						IDesignerHost host = m_serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
						if (service == null || host == null)
						{
							return false;
						}

						Component primarySelection = service.PrimarySelection as Component;
						if (primarySelection == null)
						{
							return false;
						}

						PropertyDescriptor pd = null;
						int alignment = -1;
						// The clicked edge and the primary selection's current value pick the new
						// value. Top maps 1 to 0, 2 to 3 and anything else to 2; Bottom maps 1 to
						// 2, 0 to 3 and anything else to 0. Left and Right do the same for
						// HorizontalAlignment. For example, a value of 1 clicked on top gives 0,
						// and a second click on top gives 2.
						switch (glyph.SelectionRules)
						{
							case SelectionRules.TopSizeable:
								pd = TypeDescriptor.GetProperties(primarySelection)["VerticalAlignment"];
								if (pd != null)
								{
									alignment = (int)pd.GetValue(primarySelection);
									if (alignment == 1)
										alignment = 0;
									else if (alignment == 2)
										alignment = 3;
									else
										alignment = 2;
								}
								break;
							case SelectionRules.BottomSizeable:
								pd = TypeDescriptor.GetProperties(primarySelection)["VerticalAlignment"];
								if (pd != null)
								{
									alignment = (int)pd.GetValue(primarySelection);
									if (alignment == 1)
										alignment = 2;
									else if (alignment == 0)
										alignment = 3;
									else
										alignment = 0;
								}
								break;
							case SelectionRules.LeftSizeable:
								pd = TypeDescriptor.GetProperties(primarySelection)["HorizontalAlignment"];
								if (pd != null)
								{
									alignment = (int)pd.GetValue(primarySelection);
									if (alignment == 1)
										alignment = 0;
									else if (alignment == 2)
										alignment = 3;
									else
										alignment = 2;
								}
								break;
							case SelectionRules.RightSizeable:
								pd = TypeDescriptor.GetProperties(primarySelection)["HorizontalAlignment"];
								if (pd != null)
								{
									alignment = (int)pd.GetValue(primarySelection);
									if (alignment == 1)
										alignment = 2;
									else if (alignment == 0)
										alignment = 3;
									else
										alignment = 0;
								}
								break;
						}
						// The value stays -1 when the edge is none of the four cases or the
						// property is missing, and then nothing is written.
						if (alignment < 0)
							return false;

						// Copying the selection into an array sized by SelectionCount gives a
						// fixed snapshot to iterate while properties are set.
						object[] selectionsArray = new object[service.SelectionCount];
						ICollection selections = service.GetSelectedComponents();
						selections.CopyTo(selectionsArray, 0);
						foreach (object obj in selectionsArray)
						{
							Component comp = obj as Component;
							if (comp != null)
							{
								// Only components whose designer is a UIElementDesigner are
								// changed; other components in a mixed selection are skipped.
								UIElementDesigner designer = host.GetDesigner((IComponent)comp) as UIElementDesigner;
								if (designer != null)
								{
									// Every component gets the one value computed from the primary
									// selection, so the whole selection ends up with the same
									// alignment.
									switch (glyph.SelectionRules)
									{
										case SelectionRules.TopSizeable:
										case SelectionRules.BottomSizeable:
											pd = TypeDescriptor.GetProperties(comp)["VerticalAlignment"];
											if (pd != null)
												pd.SetValue(comp, alignment);
											break;
										case SelectionRules.LeftSizeable:
										case SelectionRules.RightSizeable:
											pd = TypeDescriptor.GetProperties(comp)["HorizontalAlignment"];
											if (pd != null)
												pd.SetValue(comp, alignment);
											break;
									}
								}
							}
						}
						// Repaints the adorner layer so the glyphs show the new alignment.
						this.BehaviorService.Invalidate();
					}
				}
			}
			finally
			{
				this.OnLoseCapture(g, EventArgs.Empty);
			}
			// A release is never reported as handled, even after the alignment was changed.
			return false;
		}

		/// <summary>
		/// The BehaviorService also calls this when capture is taken away by other means. The flag
		/// guard keeps the behavior from being popped a second time after OnMouseUp has already
		/// popped it.
		/// </summary>
		public override void OnLoseCapture(Glyph g, EventArgs e)
		{
			if (m_pushedBehavior)
			{
				m_pushedBehavior = false;
				if (this.BehaviorService != null)
				{
					BehaviorService.PopBehavior(this);
				}
			}
		}

		// Properties
		protected BehaviorService BehaviorService
		{
			get
			{
				// Resolved on first use and cached; it stays null if the service provider has no
				// BehaviorService.
				if (m_behaviorService == null)
				{
					m_behaviorService = (BehaviorService)m_serviceProvider.GetService(typeof(BehaviorService));
				}
				return m_behaviorService;
			}
		}
	}
}
