using System;
using System.Drawing;
using Renvaren.UIElements.Animation;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Utilities;

namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Animates a change of an area of the host control: the area is captured before the change
	/// (source scene) and after it (destination scene), and then the effect is played between them.
	/// </summary>
	internal class ElementAnimationHelper : IDisposable
	{
		private UIElementControl m_container;
		private Rectangle m_bounds;
		private Bitmap m_source;
		private Bitmap m_destination;

		/// <summary>
		/// Animates the whole element.
		/// </summary>
		public ElementAnimationHelper(UIElement element)
		{
			m_container = element.ElementContainer;
			m_bounds = element.ElementToContainer();
		}

		/// <summary>
		/// Animates bounds, given in the content coordinates of parent.
		/// </summary>
		public ElementAnimationHelper(UIElement parent, Rectangle bounds)
		{
			m_container = parent.ElementContainer;
			Point origin = parent.ContentToContainer().Location;
			bounds.Offset(origin.X, origin.Y);
			m_bounds = bounds;
		}

		public void Dispose()
		{
			if (m_source != null)
			{
				m_source.Dispose();
				m_source = null;
			}
			if (m_destination != null)
			{
				m_destination.Dispose();
				m_destination = null;
			}
		}

		public void SaveBufferAsSourceScene()
		{
			if (m_source != null)
				m_source.Dispose();
			m_source = ContainerCapture.Capture(m_container, m_bounds);
		}

		public void SaveBufferAsDestinationScene()
		{
			if (m_destination != null)
				m_destination.Dispose();
			m_destination = ContainerCapture.Capture(m_container, m_bounds);
		}

		/// <summary>
		/// Plays the effect over duration milliseconds; false when there is nothing to animate (no
		/// duration or a scene could not be captured), so the caller just repaints.
		/// </summary>
		public bool DoAnimation(IAnimationEffect effect, int duration, IEffectMath math)
		{
			if (duration <= 0 || m_source == null || m_destination == null || effect == null || m_container == null)
				return false;
			Rectangle bounds = new Rectangle(m_bounds.Location, m_source.Size);
			using (Bitmap frame = new Bitmap(bounds.Width, bounds.Height))
			using (Graphics fg = Graphics.FromImage(frame))
			using (Graphics g = m_container.CreateGraphics())
			{
				Rectangle local = new Rectangle(Point.Empty, bounds.Size);
				FrameLoop.Run(duration, math ?? new PositiveCubicFunc(), delegate (double progress)
				{
					// Each frame is composed off screen, so the screen never shows a half drawn frame.
					fg.Clear(m_container.BackColor);
					effect.DrawFrame(fg, local, m_source, m_destination, progress);
					g.DrawImageUnscaled(frame, bounds.X, bounds.Y);
				});
			}
			m_container.Invalidate(bounds);
			return true;
		}
	}
}
