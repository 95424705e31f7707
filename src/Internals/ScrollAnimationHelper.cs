using System;
using System.Drawing;
using System.Threading;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Moves a scroll view to a new scroll position over a given time, frame by frame on the
	/// calling thread, slowing down towards the end. The frames are reported as a Start, Scroll
	/// and End sequence, like a touch scroll.
	/// </summary>
	internal class ScrollAnimationHelper
	{
		private uint m_animationTime;
		private UIScrollView m_view;
		private Point m_target;

		public ScrollAnimationHelper(uint animationTime)
		{
			m_animationTime = animationTime;
		}

		/// <summary>
		/// Sets the view to animate and the scroll position it ends at.
		/// </summary>
		public void AnimateElement(UIScrollView view, Point target)
		{
			m_view = view;
			m_target = target;
		}

		/// <summary>
		/// Runs the animation and returns when the target is reached.
		/// </summary>
		public void DoAnimation()
		{
			UIScrollView view = m_view;
			if (view == null)
				return;
			view.StopScroll();
			Point start = view.ScrollPosition;
			uint startTime = (uint)Environment.TickCount;
			view.SetScrollPosition(start, ScrollType.Start);
			while (!view.IsDisposed)
			{
				uint elapsed = (uint)Environment.TickCount - startTime;
				if (elapsed >= m_animationTime)
					break;
				// Ease out: the share of the way done is 1 - (1 - t)^2 at time share t.
				double t = 1.0 - (double)elapsed / m_animationTime;
				double done = 1.0 - t * t;
				Point pos = new Point(start.X + (int)Math.Round((m_target.X - start.X) * done), start.Y + (int)Math.Round((m_target.Y - start.Y) * done));
				view.SetScrollPosition(pos, ScrollType.Scroll);
				if (view.ElementContainer != null)
					view.ElementContainer.Update();
				Thread.Sleep(TouchScrollHelper.FrameDelay);
			}
			if (!view.IsDisposed)
			{
				view.SetScrollPosition(m_target, ScrollType.End);
				if (view.ElementContainer != null)
					view.ElementContainer.Update();
			}
		}
	}
}
