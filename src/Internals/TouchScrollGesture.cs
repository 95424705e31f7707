using System;
using System.Drawing;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Records the mouse samples of one press: where it went down, where it is now, whether it has
	/// moved far enough to be a touch move, and how fast it moved at the end.
	/// </summary>
	internal class TouchScrollGesture
	{
		/// <summary>
		/// Samples are kept in a ring; only the most recent ones matter for the speed.
		/// </summary>
		private const int SampleCount = 16;
		/// <summary>
		/// Only samples this many milliseconds before the last one count for the speed, so a
		/// finger that rested before release gives no momentum.
		/// </summary>
		private const uint SpeedWindow = 100u;
		private const double MaxSpeed = 8000.0;

		private TouchInfo[] m_samples = new TouchInfo[SampleCount];
		private int m_last = -1;
		private int m_count;
		private TouchInfo m_down = TouchInfo.Empty;
		private int m_defaultTreshold;
		private GestureDirection m_touchMove = GestureDirection.None;

		/// <summary>
		/// Distance in pixels, on either axis, a press must move before it is a touch move.
		/// </summary>
		public int MoveTreshold;
		public bool IsMouseDown;

		public TouchScrollGesture(int moveTreshold)
		{
			m_defaultTreshold = moveTreshold;
			MoveTreshold = moveTreshold;
		}

		/// <summary>
		/// Starts a new press; earlier samples and the detected direction are dropped.
		/// </summary>
		public void MouseDown(int x, int y)
		{
			m_down.Set(x, y, true);
			m_samples[0] = m_down;
			m_last = 0;
			m_count = 1;
			m_touchMove = GestureDirection.None;
			MoveTreshold = m_defaultTreshold;
			IsMouseDown = true;
		}

		/// <summary>
		/// Adds a sample of the running press. The first sample that leaves the threshold square
		/// around the press point fixes the gesture direction by its larger axis.
		/// </summary>
		public void Add(int x, int y, bool mouseDown)
		{
			if (m_last < 0)
			{
				MouseDown(x, y);
				IsMouseDown = mouseDown;
				return;
			}
			m_last = (m_last + 1) % SampleCount;
			m_samples[m_last].Set(x, y, mouseDown);
			if (m_count < SampleCount)
				m_count++;
			if (m_touchMove == GestureDirection.None)
			{
				int dx = Math.Abs(x - m_down.X);
				int dy = Math.Abs(y - m_down.Y);
				if (dx > MoveTreshold || dy > MoveTreshold)
					m_touchMove = dx > dy ? GestureDirection.HorizontalTouch : GestureDirection.VerticalTouch;
			}
		}

		/// <summary>
		/// Gets or sets the direction of the touch move, None while the press has not moved far
		/// enough.
		/// </summary>
		public GestureDirection HasTouchMove
		{
			get { return m_touchMove; }
			set { m_touchMove = value; }
		}

		public Point DownPosition
		{
			get { return new Point(m_down.X, m_down.Y); }
		}

		public Point LastPosition
		{
			get
			{
				if (m_last < 0)
					return DownPosition;
				return new Point(m_samples[m_last].X, m_samples[m_last].Y);
			}
		}

		/// <summary>
		/// TickCount of the last sample.
		/// </summary>
		public uint LastPositionTime
		{
			get { return m_last < 0 ? m_down.time : m_samples[m_last].time; }
		}

		/// <summary>
		/// The way the view moves over the document: the press point minus the current point, so
		/// a finger going up gives a positive Y.
		/// </summary>
		public Point MoveVector
		{
			get
			{
				Point last = LastPosition;
				return new Point(m_down.X - last.X, m_down.Y - last.Y);
			}
		}

		/// <summary>
		/// Gets the distances moved since the press, as absolute values per axis.
		/// </summary>
		public void GetMoveVectors(ref int dif_x, ref int dif_y)
		{
			Point last = LastPosition;
			dif_x = Math.Abs(last.X - m_down.X);
			dif_y = Math.Abs(last.Y - m_down.Y);
		}

		/// <summary>
		/// Finger speed in pixels per second on one axis over the last SpeedWindow milliseconds,
		/// positive to the right or down.
		/// </summary>
		public double CalcSpeed(bool horizontal)
		{
			if (m_count < 2)
				return 0.0;
			TouchInfo last = m_samples[m_last];
			TouchInfo first = last;
			for (int i = 1; i < m_count; i++)
			{
				TouchInfo s = m_samples[(m_last - i + SampleCount) % SampleCount];
				if (last.time - s.time > SpeedWindow)
					break;
				first = s;
			}
			uint dt = last.time - first.time;
			if (dt == 0u)
				return 0.0;
			int distance = horizontal ? last.X - first.X : last.Y - first.Y;
			double speed = distance * 1000.0 / dt;
			if (speed > MaxSpeed)
				speed = MaxSpeed;
			else if (speed < -MaxSpeed)
				speed = -MaxSpeed;
			return speed;
		}
	}
}
