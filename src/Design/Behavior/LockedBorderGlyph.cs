/*
 * A border piece for a locked control that takes no input: it has no behavior, the default cursor
 * and no selection rules, takes its rectangle for the given border side from a shared helper, and
 * paints it as a selection border.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	public class LockedBorderGlyph : SelectionGlyph
	{
		internal LockedBorderGlyph(Rectangle controlBounds, SelectionBorderGlyphType type)
			: base (null)
		{
			m_hitTestCursor = Cursors.Default;
			m_rules = SelectionRules.None;

			m_bounds = Utils.GetBoundsForSelectionType(controlBounds, type);
			m_hitBounds = m_bounds;
		}

		public override void Paint(PaintEventArgs pe)
		{
			Utils.DrawSelectionBorder(pe.Graphics, m_bounds);
		}
	}
}
