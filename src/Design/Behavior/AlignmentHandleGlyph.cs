/*
 * Builds and paints one alignment handle on a side of a selected element. It is either a small
 * marker just beyond the control's edge, or, when the element's layout aligns to that side and the
 * gap is wide enough, a bar reaching from the control to the parent's edge. The constructor picks
 * bounds, a hand cursor and the side's selection rule from the handle position. Paint hands those
 * bounds, the rule, whether the side is set and whether the selection is primary to the shared
 * drawing helper.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	public class AlignmentHandleGlyph : SelectionGlyph
	{
		private bool m_primary;
		private bool m_set;

		public AlignmentHandleGlyph(Rectangle controlBounds, Rectangle parentBounds,
			ElementLayout layout, GrabHandlePosition type, System.Windows.Forms.Design.Behavior.Behavior behavior, bool primarySelection) : base (behavior)
		{
			m_primary = primarySelection;
			m_set = false;
			m_hitTestCursor = Cursors.Default;
			m_rules = SelectionRules.None;

			int length = 0;
			int indent = 0;
			// The handle is centred on the control's midpoint: with X 100 and width 40 the centre
			// is 120, and the handle's left edge is 120 minus half the handle size.
			int middleX = controlBounds.X + controlBounds.Width / 2 - Utils.HANDLESIZE / 2;
			int middleY = controlBounds.Y + controlBounds.Height / 2 - Utils.HANDLESIZE / 2;
			// This is the overlap minus the handle size. It is added to top/left coordinates and
			// subtracted from Bottom/Right, so each side's handle is placed the same way relative
			// to its edge.
			int offset = Utils.HANDLEOVERLAP - Utils.HANDLESIZE;

			switch (type)
			{
				case GrabHandlePosition.TopCenter:
					// This is the gap from the parent's top down to where the marker would start.
					// A bar is drawn only when the side is set and the gap is at least one handle
					// size; top and left accept an equal size, while bottom and right need a
					// strictly larger gap.
					length = controlBounds.Y - parentBounds.Y + offset - 1;
					// Stretch counts as aligned to both top and bottom, so both vertical handles
					// show as set.
					m_set = layout.VerticalAlignment == VAlignment.Top || layout.VerticalAlignment == VAlignment.Stretch;
					if (m_set && length >= Utils.HANDLESIZE)
					{
						m_bounds = new Rectangle(middleX, parentBounds.Y, Utils.HANDLESIZE, length);
					}
					else
					{
						m_bounds = new Rectangle(middleX, controlBounds.Y + offset - Utils.HANDLESIZE - 1, Utils.HANDLESIZE, Utils.HANDLESIZE);
					}
					m_hitTestCursor = Cursors.Hand;
					m_rules = SelectionRules.TopSizeable;
					break;
				case GrabHandlePosition.BottomCenter:
					length = parentBounds.Bottom - controlBounds.Bottom + offset;
					m_set = layout.VerticalAlignment == VAlignment.Bottom || layout.VerticalAlignment == VAlignment.Stretch;
					if (m_set && length > Utils.HANDLESIZE)
					{
						m_bounds = new Rectangle(middleX, controlBounds.Bottom - offset, Utils.HANDLESIZE, length);
					}
					else
					{
						m_bounds = new Rectangle(middleX, controlBounds.Bottom - offset + 1, Utils.HANDLESIZE, Utils.HANDLESIZE);
					}
					m_hitTestCursor = Cursors.Hand;
					m_rules = SelectionRules.BottomSizeable;
					break;
				case GrabHandlePosition.MiddleLeft:
					indent = controlBounds.X - parentBounds.X + offset - 1;
					m_set = layout.HorizontalAlignment == HAlignment.Left || layout.HorizontalAlignment == HAlignment.Stretch;
					if (m_set && indent >= Utils.HANDLESIZE)
					{
						m_bounds = new Rectangle(parentBounds.X, middleY, indent, Utils.HANDLESIZE);
					}
					else
					{
						m_bounds = new Rectangle(controlBounds.X + offset - Utils.HANDLESIZE - 2, middleY, Utils.HANDLESIZE, Utils.HANDLESIZE);
					}
					m_hitTestCursor = Cursors.Hand;
					m_rules = SelectionRules.LeftSizeable;
					break;
				case GrabHandlePosition.MiddleRight:
					indent = parentBounds.Right - controlBounds.Right + offset - 1;
					m_set = layout.HorizontalAlignment == HAlignment.Right || layout.HorizontalAlignment == HAlignment.Stretch;
					if (m_set && indent > Utils.HANDLESIZE)
					{
						m_bounds = new Rectangle(controlBounds.Right - offset, middleY, indent, Utils.HANDLESIZE);
					}
					else
					{
						m_bounds = new Rectangle(controlBounds.Right - offset, middleY, Utils.HANDLESIZE, Utils.HANDLESIZE);
					}
					m_hitTestCursor = Cursors.Hand;
					m_rules = SelectionRules.RightSizeable;
					break;
			}

			// Hit testing uses exactly the painted rectangle. Corner positions match no case, so
			// they keep the default cursor and no selection rules.
			m_hitBounds = m_bounds;
		}

		public override void Paint(PaintEventArgs pe)
		{
			Utils.DrawArrowHandle(pe.Graphics, m_bounds, m_rules, m_set, m_primary);
		}
	}
}
