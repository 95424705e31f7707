/*
 * Paints the lock marker at a locked control's top-left corner; it has no behavior or selection
 * rules and draws through a shared helper styled by whether the selection is primary.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	public class LockedHandleGlyph : SelectionGlyph
	{
		private bool m_primary;

		internal LockedHandleGlyph(Rectangle controlBounds, bool primarySelection)
			: base (null)
		{
			m_primary = primarySelection;
			m_hitTestCursor = Cursors.Default;
			m_rules = SelectionRules.None;

			// The rectangle ends LOCKHANDLEOVERLAP pixels right of and below the control's
			// top-left corner, so only that much of the marker lies over the control.
			m_bounds = new Rectangle(controlBounds.X + Utils.LOCKHANDLEOVERLAP - Utils.LOCKHANDLEWIDTH,
				controlBounds.Y + Utils.LOCKHANDLEOVERLAP - Utils.LOCKHANDLEHEIGHT, 
				Utils.LOCKHANDLEWIDTH, Utils.LOCKHANDLEHEIGHT);
			m_hitBounds = m_bounds;
		}

		public override void Paint(PaintEventArgs pe)
		{
			Utils.DrawLockedHandle(pe.Graphics, m_bounds, m_primary);
		}
	}
}
