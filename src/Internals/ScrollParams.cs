using System;
using System.Drawing;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// One axis of a touch scroll: the scroll range, whether the drag may pass the edges, the
	/// snapping, and the finish position the scroll settles on.
	/// </summary>
	internal class ScrollParams
	{
		/// <summary>
		/// Finger speed in pixels per second below which a snap goes to the nearest point
		/// instead of the next one in the direction of the move.
		/// </summary>
		private const double DirectionSpeed = 300.0;
		private const double SlowDirectionSpeed = 20.0;

		private int m_pageSize;
		private int m_gridSize = 1;
		private ScrollSnapMode m_snapMode;
		private bool m_axisEnabled;
		private bool m_canBounce;

		public int FinishPos;
		public int MaxScrollPos;
		public bool CanScroll;
		public bool EnableLoopScroll;

		public ScrollParams(UIScrollView view, Size contentSize, bool horizontal)
		{
			m_pageSize = horizontal ? contentSize.Width : contentSize.Height;
			RecalculateDocumentSize(view, horizontal);
		}

		/// <summary>
		/// Reads the range, snapping and bounce settings of the axis from the view again.
		/// </summary>
		public void RecalculateDocumentSize(UIScrollView view, bool horizontal)
		{
			m_snapMode = view.SnapMode;
			m_gridSize = horizontal ? view.GridSize.Width : view.GridSize.Height;
			if (m_gridSize < 1)
				m_gridSize = 1;
			EnableLoopScroll = view.CanScrollInLoop();
			ScrollDirection axis = horizontal ? ScrollDirection.Horizontal : ScrollDirection.Vertical;
			m_axisEnabled = (view.TouchScrollDirection & axis) == axis;
			// The drag limit is the one the view checks scroll positions against; a loop has none.
			Point end = view.ValidateScrollPosition(new Point(int.MaxValue, int.MaxValue));
			MaxScrollPos = EnableLoopScroll ? 0 : (horizontal ? end.X : end.Y);
			if (MaxScrollPos < 0)
				MaxScrollPos = 0;
			BounceMode bounce = view.BounceMode;
			BounceMode side = horizontal ? BounceMode.Horizontal : BounceMode.Vertical;
			BounceMode always = horizontal ? BounceMode.AlwaysHorizontal : BounceMode.AlwaysVertical;
			bool alwaysBounce = (bounce & always) == always;
			int docSize = horizontal ? view.DocumentSize.Width : view.DocumentSize.Height;
			// Always-bounce lets a document that fits the view be dragged too.
			CanScroll = m_axisEnabled && (MaxScrollPos > 0 || (EnableLoopScroll && docSize > 0) || alwaysBounce);
			m_canBounce = m_axisEnabled && (bounce & side) == side && (MaxScrollPos > 0 || alwaysBounce);
		}

		/// <summary>
		/// Keeps a drag position inside the range; with bouncing it may pass each edge by up to
		/// half a page.
		/// </summary>
		public int ValidatePos(int pos)
		{
			if (!m_axisEnabled)
				return 0;
			int overscroll = m_canBounce ? m_pageSize / 2 : 0;
			if (pos < -overscroll)
				pos = -overscroll;
			else if (pos > MaxScrollPos + overscroll)
				pos = MaxScrollPos + overscroll;
			return pos;
		}

		/// <summary>
		/// Sets FinishPos to where a scroll from pos, with the given finger speed, settles, and
		/// tells whether pos is already there.
		/// </summary>
		public bool IsAtFinishPos(int pos, double speed)
		{
			int target = pos;
			if (m_snapMode == ScrollSnapMode.SnapToPage && m_pageSize > 0)
				target = SnapTo(pos, m_pageSize, speed, DirectionSpeed);
			else if (m_snapMode == ScrollSnapMode.SnapToGrid && m_gridSize > 1)
				target = SnapTo(pos, m_gridSize, 0.0, DirectionSpeed);
			FinishPos = Clamp(target);
			return pos == FinishPos;
		}

		/// <summary>
		/// For a slowly moved roller the finish is the next grid point in the direction of the
		/// move, so even a short slow drag turns it by one item.
		/// </summary>
		public bool SetSlowRollerFinishPos(int pos, double speed)
		{
			FinishPos = Clamp(SnapTo(pos, m_gridSize, speed, SlowDirectionSpeed));
			return pos == FinishPos;
		}

		/// <summary>
		/// Grid point the momentum should rest on: the one nearest endPos, unless that lies
		/// behind startPos, then the first one past startPos in the direction of the move.
		/// </summary>
		public int GetNearestSnapPoint(int endPos, int startPos)
		{
			if (!CanScroll || m_gridSize <= 1)
				return endPos;
			int snap = RoundTo(endPos, m_gridSize);
			if (endPos > startPos && snap < startPos)
				snap = CeilTo(startPos, m_gridSize);
			else if (endPos < startPos && snap > startPos)
				snap = FloorTo(startPos, m_gridSize);
			return Clamp(snap);
		}

		/// <summary>
		/// Moves pos one frame towards FinishPos; timeLeft is what is left of the easing time.
		/// The step is a share of the distance that grows as the time runs out, so the move slows
		/// down towards the end. Returns false when pos is already at FinishPos.
		/// </summary>
		public bool RecalculateOrigin(ref int pos, int timeLeft)
		{
			int distance = FinishPos - pos;
			if (distance == 0)
				return false;
			int frame = TouchScrollHelper.FrameDelay;
			if (timeLeft <= frame)
			{
				pos = FinishPos;
				return true;
			}
			int step = (int)Math.Round(distance * Math.Min(1.0, 3.0 * frame / timeLeft));
			if (step == 0)
				step = Math.Sign(distance);
			pos += step;
			return true;
		}

		private int Clamp(int pos)
		{
			if (!m_axisEnabled)
				return 0;
			if (EnableLoopScroll)
				return pos;
			if (pos > MaxScrollPos)
				pos = MaxScrollPos;
			if (pos < 0)
				pos = 0;
			return pos;
		}

		/// <summary>
		/// The scroll position moves against the finger: a finger speed above the limit going
		/// down or right snaps to the lower point, going up or left to the upper one; a slower
		/// move snaps to the nearest.
		/// </summary>
		private static int SnapTo(int pos, int unit, double speed, double limit)
		{
			if (unit <= 1)
				return pos;
			if (speed > limit)
				return FloorTo(pos, unit);
			if (speed < -limit)
				return CeilTo(pos, unit);
			return RoundTo(pos, unit);
		}

		private static int FloorTo(int pos, int unit)
		{
			int r = pos % unit;
			if (r < 0)
				r += unit;
			return pos - r;
		}

		private static int CeilTo(int pos, int unit)
		{
			int floor = FloorTo(pos, unit);
			return floor == pos ? pos : floor + unit;
		}

		private static int RoundTo(int pos, int unit)
		{
			return FloorTo(pos + unit / 2, unit);
		}
	}
}
