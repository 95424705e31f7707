using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	/// <summary>
	/// Behavior of an element's body glyph: a click selects the element, a drag moves the
	/// selection, a right click opens the designer's selection menu, and drag and drop over the
	/// element goes to the nearest panel designer.
	/// </summary>
	public class SelectorBehavior : ResizeBehavior
	{
		private IComponent m_component;
		private DragDropService m_dragDropService;
		private Point m_contextMenuPoint = Point.Empty;
		private bool m_contextMenuPending = false;

		public SelectorBehavior(IComponent component, IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
			m_component = component;
			m_dragDropService = new DragDropService(serviceProvider);
		}

		/// <summary>
		/// Selects the element first, so the move started by the base class applies to it.
		/// </summary>
		public override bool OnMouseDown(Glyph g, MouseButtons button, Point mouseLoc)
		{
			IComponent component = GetGlyphComponent(g);
			ISelectionService selSvc = GetService(typeof(ISelectionService)) as ISelectionService;
			if (selSvc != null && component != null && (button == MouseButtons.Left || button == MouseButtons.Right))
			{
				SelectionTypes selectionType = SelectionTypes.Primary;
				// Control toggles and Shift adds, as for ordinary controls; a right click on a
				// selected element keeps the selection.
				if (button == MouseButtons.Left && (Control.ModifierKeys & Keys.Control) != 0)
					selectionType = SelectionTypes.Toggle;
				else if (button == MouseButtons.Left && (Control.ModifierKeys & Keys.Shift) != 0)
					selectionType = SelectionTypes.Add;
				else if (!selSvc.GetComponentSelected(component))
					selectionType = SelectionTypes.Replace;

				if (selectionType != SelectionTypes.Primary || selSvc.PrimarySelection != component)
					selSvc.SetSelectedComponents(new object[] { component }, selectionType);
			}

			m_contextMenuPending = (button == MouseButtons.Right);
			if (m_contextMenuPending)
			{
				m_contextMenuPoint = (BehaviorService != null) ? BehaviorService.AdornerWindowPointToScreen(mouseLoc) : mouseLoc;
				return true;
			}

			// A toggled-off element is not moved.
			if (selSvc != null && component != null && !selSvc.GetComponentSelected(component))
				return true;

			return base.OnMouseDown(g, button, mouseLoc);
		}

		public override bool OnMouseUp(Glyph g, MouseButtons button)
		{
			bool handled = base.OnMouseUp(g, button);
			if (button == MouseButtons.Right && m_contextMenuPending)
			{
				m_contextMenuPending = false;
				if (MenuService != null)
				{
					MenuService.ShowContextMenu(MenuCommands.SelectionMenu, m_contextMenuPoint.X, m_contextMenuPoint.Y);
					return true;
				}
			}
			return handled;
		}

		public override void OnDragEnter(Glyph g, DragEventArgs e)
		{
			m_dragDropService.OnDragEnter(GetGlyphComponent(g), e);
		}

		public override void OnDragOver(Glyph g, DragEventArgs e)
		{
			m_dragDropService.OnDragOver(e);
		}

		public override void OnDragLeave(Glyph g, EventArgs e)
		{
			m_dragDropService.OnDragLeave(e);
		}

		public override void OnDragDrop(Glyph g, DragEventArgs e)
		{
			m_dragDropService.OnDragDrop(e);
		}

		public override void OnGiveFeedback(Glyph g, GiveFeedbackEventArgs e)
		{
			m_dragDropService.OnGiveFeedback(e);
		}

		/// <summary>
		/// The element a body glyph stands for, or this behavior's own element.
		/// </summary>
		private IComponent GetGlyphComponent(Glyph g)
		{
			ElementBodyGlyph bodyGlyph = g as ElementBodyGlyph;
			if (bodyGlyph != null && bodyGlyph.RelatedComponent != null)
				return bodyGlyph.RelatedComponent;
			return m_component;
		}
	}
}
