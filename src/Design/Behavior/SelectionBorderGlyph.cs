using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	/// <summary>
	/// SelectionBorderGlyph derived from Glyph
	/// </summary>
	public class SelectionBorderGlyph : SelectionGlyph
	{
		Brush m_selectionBorderBrush = new HatchBrush(HatchStyle.Percent50,
			SystemColors.ControlDarkDark,Color.Transparent);

		/// <summary>
		/// Initializes new instance of SelectionBorderGlyph
		/// </summary>
		/// <param name="controlBounds">Bounds of the embedded component</param>
		/// <param name="selRules">SelectionRules enumeration defining look and behavior
		/// of the selection grips</param>
		/// <param name="type">SelectionBorderGlyphType enumeration defining look and behavior
		/// of the selection borders</param>
		/// <param name="behavior">Behavior associated with the glyph</param>
		public SelectionBorderGlyph(Rectangle	controlBounds,
			SelectionRules				selRules,
			SelectionBorderGlyphType	type,
			System.Windows.Forms.Design.Behavior.Behavior		behavior) : base(behavior)
		{	
			// A border whose edge is not sizeable keeps no resize rule and the default cursor, but
			// it still gets hit bounds below.
			this.m_rules = SelectionRules.None;
			this.m_hitTestCursor = Cursors.Default;
			// m_hitBounds is a Rectangle struct, so widening it further down leaves the painted
			// m_bounds unchanged.
			m_bounds = Utils.GetBoundsForSelectionType(controlBounds,type);

			this.m_hitBounds = m_bounds;			
			// Any other glyph type leaves the hit area equal to the painted border.
			switch (type)
			{
				case SelectionBorderGlyphType.Top:
					// Only the flag for this edge is kept, so each glyph stores at most one
					// sizeable rule even when selRules holds several.
					if ((selRules & SelectionRules.TopSizeable) != 0)
					{
						this.m_hitTestCursor = Cursors.SizeNS;
						this.m_rules = SelectionRules.TopSizeable;
					}
					// The hit strip grows by HITAREA - SIZE and moves back by half of that,
					// centring it on the border. For example, a difference of 4 moves Y by -2 and
					// adds 4 to Height. An odd difference leaves the extra pixel on the far side.
					m_hitBounds.Y += - (Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE)/2;
					m_hitBounds.Height += Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE ;
					break;
				case SelectionBorderGlyphType.Bottom:
					if ((selRules & SelectionRules.BottomSizeable) != 0)
					{
						this.m_hitTestCursor = Cursors.SizeNS;
						this.m_rules = SelectionRules.BottomSizeable;
					}
					m_hitBounds.Y += - (Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE)/2;
					m_hitBounds.Height += Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE ;
					break;
				case SelectionBorderGlyphType.Left:
					if ((selRules & SelectionRules.LeftSizeable) != 0)
					{
						this.m_hitTestCursor = Cursors.SizeWE;
						this.m_rules = SelectionRules.LeftSizeable;
					}
					m_hitBounds.X += - (Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE)/2;
					m_hitBounds.Width +=  Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE ;						
					break;
				case SelectionBorderGlyphType.Right:
					if ((selRules & SelectionRules.RightSizeable) != 0)
					{
						this.m_hitTestCursor = Cursors.SizeWE;
						this.m_rules = SelectionRules.RightSizeable;
					}
					m_hitBounds.X += - (Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE)/2;
					m_hitBounds.Width +=  Utils.SELECTIONBORDERHITAREA - Utils.SELECTIONBORDERSIZE ;				
					break;
			}
		}

		/// <summary>
		/// Paints the object
		/// </summary>
		/// <param name="pe">PaintEventArgs that should be used for painting</param>
		public override void Paint(System.Windows.Forms.PaintEventArgs pe)
		{
			// Only the thin border is drawn; the wider hit area stays invisible.
			Utils.DrawSelectionBorder(pe.Graphics, m_bounds);
		}
	}
}
