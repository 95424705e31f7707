/*
 * Builds and paints one square resize handle at a corner or edge midpoint of a selected control.
 * The constructor maps the handle position to a handle-sized rectangle, the matching diagonal,
 * vertical or horizontal sizing cursor, and the side or sides it resizes. Paint draws that
 * rectangle through the shared helper, styled by whether the selection is primary. Positions
 * outside the eight cases keep the default cursor and no selection rules.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	public class GrabHandleGlyph : SelectionGlyph
	{
		private bool m_primary;

		public GrabHandleGlyph(Rectangle controlBounds,
			GrabHandlePosition type, System.Windows.Forms.Design.Behavior.Behavior behavior, bool primarySelection)
			: base (behavior)
		{
			m_primary = primarySelection;
			m_hitTestCursor = Cursors.Default;
			m_rules = SelectionRules.None;

			// Left and top handles start at the edge plus the overlap minus the size, so they end
			// HANDLEOVERLAP pixels inside the control. Right and bottom handles start one pixel
			// further in than Right or Bottom minus the overlap, because Right and Bottom lie one
			// past the last pixel.
			switch (type)
			{
				case GrabHandlePosition.TopLeft:
					m_bounds = new Rectangle(controlBounds.X + Utils.HANDLEOVERLAP - Utils.HANDLESIZE,
						 controlBounds.Y + Utils.HANDLEOVERLAP - Utils.HANDLESIZE, Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeNWSE;
					m_rules = SelectionRules.TopSizeable | SelectionRules.LeftSizeable;
					break;
				case GrabHandlePosition.TopRight:
					m_bounds = new Rectangle(controlBounds.Right - Utils.HANDLEOVERLAP - 1,
						controlBounds.Y + Utils.HANDLEOVERLAP - Utils.HANDLESIZE, Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeNESW;
					m_rules = SelectionRules.TopSizeable | SelectionRules.RightSizeable;
					break;
				case GrabHandlePosition.BottomLeft:
					m_bounds = new Rectangle(controlBounds.X + Utils.HANDLEOVERLAP - Utils.HANDLESIZE, 
						controlBounds.Bottom - Utils.HANDLEOVERLAP - 1, Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeNESW;
					m_rules = SelectionRules.BottomSizeable | SelectionRules.LeftSizeable;
					break;
				case GrabHandlePosition.BottomRight:
					m_bounds = new Rectangle(controlBounds.Right - Utils.HANDLEOVERLAP - 1, 
						controlBounds.Bottom - Utils.HANDLEOVERLAP - 1, Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeNWSE;
					m_rules = SelectionRules.BottomSizeable | SelectionRules.RightSizeable;
					break;
				case GrabHandlePosition.TopCenter:
					// Edge-midpoint handles are centred with integer division: with a width of 40
					// and a handle size of 8, the handle starts 16 pixels in and ends at 24,
					// centred on 20.
					m_bounds = new Rectangle((controlBounds.X + (controlBounds.Width - Utils.HANDLESIZE)/2), 
						 controlBounds.Y + Utils.HANDLEOVERLAP - Utils.HANDLESIZE, Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeNS;
					m_rules = SelectionRules.TopSizeable;
					break;
				case GrabHandlePosition.BottomCenter:
					m_bounds = new Rectangle((controlBounds.X + (controlBounds.Width - Utils.HANDLESIZE)/2),
						 controlBounds.Bottom - Utils.HANDLEOVERLAP - 1, Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeNS;
					m_rules = SelectionRules.BottomSizeable;
					break;
				case GrabHandlePosition.MiddleLeft:
					m_bounds = new Rectangle(controlBounds.X + Utils.HANDLEOVERLAP - Utils.HANDLESIZE, 
						(controlBounds.Y + (controlBounds.Height - Utils.HANDLESIZE)/2), Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeWE;
					m_rules = SelectionRules.LeftSizeable;
					break;
				case GrabHandlePosition.MiddleRight:
					m_bounds = new Rectangle(controlBounds.Right - Utils.HANDLEOVERLAP - 1, 
						 (controlBounds.Y + (controlBounds.Height - Utils.HANDLESIZE)/2), Utils.HANDLESIZE, Utils.HANDLESIZE);
					m_hitTestCursor = Cursors.SizeWE;
					m_rules = SelectionRules.RightSizeable;
					break;
			}

			// Hit testing uses exactly the painted rectangle.
			m_hitBounds = m_bounds;
		}

		public override void Paint(PaintEventArgs pe)
		{
			Utils.DrawGrabHandle(pe.Graphics, m_bounds, m_primary);
		}
	}
}
