/*
 * A glyph over an element's body that offers a move cursor but yields to glyphs lying above it.
 * GetHitTest walks the enabled adorners from last to first until it finds the one holding this
 * glyph. It then checks the adorners still left to visit: if any of their glyphs claims the point,
 * this glyph keeps its cursor only when that glyph is a ControlBodyGlyph whose component is the
 * element designer's container.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Windows.Forms.Design.Behavior;

namespace Renvaren.UIElements.Design.Behavior
{
	public class ElementBodyGlyph : SelectionGlyph
	{
		private IComponent m_relatedComponent;

		public ElementBodyGlyph(Rectangle bounds, Cursor cursor,
			IComponent relatedComponent, System.Windows.Forms.Design.Behavior.Behavior behavior)
			: base(behavior)
		{
			m_relatedComponent = relatedComponent;
			m_rules = System.Windows.Forms.Design.SelectionRules.Moveable;
			m_hitTestCursor = cursor;
			m_bounds = bounds;
			m_hitBounds = m_bounds;
		}

		public override Cursor GetHitTest(Point p)
		{
			Cursor cur = base.GetHitTest(p);
			if (cur != null)
			{
				SelectorBehavior selectorBehavior = Behavior as SelectorBehavior;
				if (selectorBehavior != null && selectorBehavior.BehaviorService != null)
				{
					bool ignoreFirstUIElement = false;
					// Scanning runs from the highest adorner index down; before this glyph is
					// found, adorners are only searched for it.
					for (int i = selectorBehavior.BehaviorService.Adorners.Count - 1; i >= 0; i--)
					{
						if (selectorBehavior.BehaviorService.Adorners[i].Enabled)
						{
							if (!ignoreFirstUIElement)
							{
								for (int j = 0; j < selectorBehavior.BehaviorService.Adorners[i].Glyphs.Count; j++)
								{
									Glyph g = selectorBehavior.BehaviorService.Adorners[i].Glyphs[j];
									if (this.Equals(g))
									{
										// After the match, the rest of this adorner is skipped,
										// and only adorners with smaller indices are checked for
										// competing glyphs.
										ignoreFirstUIElement = true;
										break;
									}
								}
							}
							else
							{
								for (int j = 0; j < selectorBehavior.BehaviorService.Adorners[i].Glyphs.Count; j++)
								{
									Glyph g = selectorBehavior.BehaviorService.Adorners[i].Glyphs[j];
									if (g != null && g.GetHitTest(p) != null)
									{
										IDesignerHost host = selectorBehavior.GetService(typeof(IDesignerHost)) as IDesignerHost;
										//check if another control above it is actually owned by us
										ControlBodyGlyph cbg = g as ControlBodyGlyph;
										if (cbg != null && host != null)
										{
											UIElementDesigner elementDesigner = host.GetDesigner(this.RelatedComponent) as UIElementDesigner;
											if (elementDesigner != null && (object)elementDesigner.ElementContainer == (object)cbg.RelatedComponent)
											{
												return cur;
											}
											else
												return null;
										}
										// Any other glyph that claims the point, or a missing
										// designer host, hides this glyph's cursor.
										return null;
									}
								}
							}
						}
					}
				}
			}
			// Reached when the base hit test missed, the behavior is not a SelectorBehavior, or no
			// later adorner has a glyph at the point.
			return cur;
		}

		public IComponent RelatedComponent
		{
			get { return m_relatedComponent; }
		}
	}
}
