/*
 * A move handle drawn as a bitmap across the top edge of the given bounds, shifted right by
 * glyphOffset; it reports the all-directions cursor and Moveable rules, and its hit area equals
 * its painted area.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	public class PanelMoveGlyph : SelectionGlyph
	{
		private Bitmap m_moveGlyph;

		public PanelMoveGlyph(Rectangle bounds, int glyphSize, int glyphOffset, System.Windows.Forms.Design.Behavior.Behavior behavior)
			: base (behavior)
		{
			m_rules = SelectionRules.Moveable;
			m_hitTestCursor = Cursors.SizeAll;
			// Y starts half the glyph size above bounds.Y, so the image straddles that edge; a
			// glyphSize of 16 spans from Y−8 to Y+8.
			m_bounds = new Rectangle(bounds.X + glyphOffset, bounds.Y - (int)(glyphSize * 0.5), glyphSize, glyphSize);
			m_hitBounds = m_bounds;
		}

		public override void Paint(PaintEventArgs pe)
		{
			pe.Graphics.DrawImage(MoveGlyph, Bounds);
		}

		private Bitmap MoveGlyph
		{
			get
			{
				// The bitmap is loaded on first paint from the resource found through
				// ControlBodyGlyph's type, made transparent, and cached for later paints.
				if (m_moveGlyph == null)
				{
					m_moveGlyph = new Bitmap(typeof(ControlBodyGlyph), "MoverGlyph.bmp");
					m_moveGlyph.MakeTransparent();
				}
				return m_moveGlyph;
			}
		}
	}
}
