using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	/// <summary>
	/// Base of the element selection glyphs: a painted area, a hit area, the cursor shown over it
	/// and the selection rules it applies when dragged.
	/// </summary>
	public class SelectionGlyph : Glyph
	{
		protected Rectangle m_bounds;
		protected Rectangle m_hitBounds;
		protected Cursor m_hitTestCursor;
		protected SelectionRules m_rules;

		public SelectionGlyph(System.Windows.Forms.Design.Behavior.Behavior behavior)
			: base(behavior)
		{
			m_bounds = Rectangle.Empty;
			m_hitBounds = Rectangle.Empty;
			m_hitTestCursor = Cursors.Default;
			m_rules = SelectionRules.None;
		}

		/// <summary>
		/// The painted area, in adorner window coordinates.
		/// </summary>
		public override Rectangle Bounds
		{
			get { return m_bounds; }
		}

		/// <summary>
		/// The cursor shown while the pointer is over the hit area.
		/// </summary>
		public Cursor HitTestCursor
		{
			get { return m_hitTestCursor; }
		}

		/// <summary>
		/// The move and resize rules applied when this glyph is dragged.
		/// </summary>
		public SelectionRules SelectionRules
		{
			get { return m_rules; }
		}

		/// <summary>
		/// Returns the glyph's cursor when the point lies in the hit area, otherwise null.
		/// </summary>
		public override Cursor GetHitTest(Point p)
		{
			if (m_hitBounds.Contains(p))
				return m_hitTestCursor;
			return null;
		}

		/// <summary>
		/// A plain selection glyph only claims its area for hit testing; glyphs that show something
		/// override this.
		/// </summary>
		public override void Paint(PaintEventArgs pe)
		{
		}
	}
}
