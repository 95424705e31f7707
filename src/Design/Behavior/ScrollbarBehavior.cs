using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Renvaren.Controls;
using Renvaren.Controls.OutlookControls;

namespace Renvaren.UIElements.Design.Behavior
{
	/// <summary>
	/// The ScrollbarBehavior class passes the mouse operations
	/// to the scrollbar glyphs.
	/// </summary>
	public class ScrollbarBehavior : System.Windows.Forms.Design.Behavior.Behavior
	{
		private IServiceProvider m_serviceProvider;
		private BehaviorService m_behaviorService;

		private ScrollbarGlyph m_pushedGlyph = null;

		private bool m_pushedBehavior = false;


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="serviceProvider">The service provider</param>
		public ScrollbarBehavior(IServiceProvider serviceProvider)
		{
			m_serviceProvider = serviceProvider;
		}

		/// <summary>
		/// Called after a pointer has been located.
		/// If the left mouse button is pressed on a scrollbar glyph,
		/// the mouse input is captured until the button is released.
		/// </summary>
		/// <param name="g">The glyph that was located</param>
		/// <param name="button">The button(s) being held down</param>
		/// <param name="mouseLoc">The location of the pointer in client coordinates</param>
		public override bool OnMouseDown(Glyph g, MouseButtons button, Point mouseLoc)
		{
			// A second press while captured is swallowed. Only a left press on a scrollbar glyph
			// starts capture.
			if (m_pushedBehavior || button != MouseButtons.Left)
				return m_pushedBehavior;

			ScrollbarGlyph scrollbar = g as ScrollbarGlyph;
			if (scrollbar == null)
				return false;

			m_pushedBehavior = true;
			m_pushedGlyph = scrollbar;

			// Capture is pushed before the press is forwarded, so the moves the glyph sets off
			// come back to this behavior.
			if (BehaviorService != null)
				BehaviorService.PushCaptureBehavior(this);
			m_pushedGlyph.OnMouseDown(mouseLoc);

			return true;
		}

		/// <summary>
		/// Called when a mouse move occurs. If our behavior
		/// is pushed, the move is passed to the captured glyph.
		/// </summary>
		/// <param name="g">The glyph that was located</param>
		/// <param name="button">The button(s) being held down</param>
		/// <param name="mouseLoc">The location of the pointer in client coordinates</param>
		public override bool OnMouseMove(Glyph g, MouseButtons button, Point mouseLoc)
		{
			if (!m_pushedBehavior)
				return false;
			
			if (m_pushedGlyph != null)
				m_pushedGlyph.OnMouseMove(mouseLoc);

			return true;
		}


		/// <summary>
		/// Called when a mouse button is released.
		/// </summary>
		/// <param name="g">The glyph that was located</param>
		/// <param name="button">The button(s) being held down</param>
		public override bool OnMouseUp(Glyph g, MouseButtons button)
		{
			// Release always goes through OnLoseCapture, so cleanup has one path whether capture
			// ends by mouse up or by being taken away.
			if (m_pushedBehavior)
			{
				try
				{
				}
				finally
				{
					OnLoseCapture(g, EventArgs.Empty);
				}
			}
			return false;
		}

		public override void OnLoseCapture(Glyph g, EventArgs e)
		{
			// The glyph is told about the release even when capture ended some other way, so it
			// never stays pressed.
			if (m_pushedGlyph != null)
				m_pushedGlyph.OnMouseUp();

			if (m_pushedBehavior)
			{
				m_pushedBehavior = false;
				m_pushedGlyph = null;
				if (BehaviorService != null)
				{
					BehaviorService.PopBehavior(this);
				}
			}
			// Syncing selection afterwards refreshes the adorners, since scrolling may have moved
			// the elements under them.
			if (BehaviorService != null)
				BehaviorService.SyncSelection();
		}

		/// <summary>
		/// Repaints one glyph straight onto the adorner window, clipped to the bounds, without a
		/// full invalidate.
		/// </summary>
		public void Invalidate(Rectangle bounds, ScrollbarGlyph glyph)
		{
			if (BehaviorService != null && glyph != null)
			{
				using (Graphics g = BehaviorService.AdornerWindowGraphics)
				{
					using (Region region = new Region(bounds))
					{
						g.Clip = region;
						PaintEventArgs pea = new PaintEventArgs(g, bounds);
						glyph.Paint(pea);
						g.ResetClip();
					}
				}
			}
		}

		/// <summary>
		/// Gets the associated BehaviorService.
		/// </summary>
		protected BehaviorService BehaviorService
		{
			get
			{
				if (m_behaviorService == null)
				{
					m_behaviorService = (BehaviorService)m_serviceProvider.GetService(typeof(BehaviorService));
				}
				return m_behaviorService;
			}
		}
	}
}
