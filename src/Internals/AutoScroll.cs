using System;
using System.Drawing;
using System.Threading;

namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Momentum of a touch scroll. The speeds are finger speeds in pixels per second, so the
	/// scroll position moves against them; friction slows both axes down to rest at EndTime.
	/// </summary>
	internal class AutoScroll
	{
		/// <summary>
		/// Deceleration in pixels per second squared for one unit of Friction.
		/// </summary>
		private const double FrictionUnit = 200.0;
		/// <summary>
		/// Slower flicks start no momentum.
		/// </summary>
		private const double MinSpeed = 100.0;

		public Thread AutoThread;
		public double SpeedX;
		public double SpeedY;
		public int Friction;
		public Point StartPos;
		public uint StartTime;
		public uint EndTime;

		public AutoScroll(double speed)
		{
			SpeedX = speed;
			SpeedY = speed;
		}

		/// <summary>
		/// Drops the momentum; the worker thread is left as it is.
		/// </summary>
		public void Reset()
		{
			SpeedX = 0.0;
			SpeedY = 0.0;
			StartPos = Point.Empty;
			StartTime = 0u;
			EndTime = 0u;
		}

		/// <summary>
		/// Starts momentum from startPos at the given time. Returns false, and starts nothing,
		/// when the flick is too slow. The time to rest is speed / deceleration, the same on
		/// both axes, so the path is a straight line.
		/// </summary>
		public bool StartAutoScroll(Point startPos, double speedX, double speedY, uint time)
		{
			double speed = Math.Sqrt(speedX * speedX + speedY * speedY);
			if (speed < MinSpeed)
				return false;
			int friction = Friction > 0 ? Friction : 1;
			uint duration = (uint)(speed / (friction * FrictionUnit) * 1000.0);
			if (duration == 0u)
				return false;
			SpeedX = speedX;
			SpeedY = speedY;
			StartPos = startPos;
			StartTime = time;
			EndTime = time + duration;
			return true;
		}

		/// <summary>
		/// Gets the time of the next frame.
		/// </summary>
		public uint NextFrameTime()
		{
			return (uint)Environment.TickCount;
		}

		/// <summary>
		/// Position at the given time. Each axis travels speed * (t - t * t / (2 * T)) for the
		/// duration T, which is half of speed * T when it comes to rest.
		/// </summary>
		public Point CalcPositionInTime(uint time)
		{
			double duration = (EndTime - StartTime) / 1000.0;
			double t = (int)(time - StartTime) / 1000.0;
			if (t < 0.0)
				t = 0.0;
			if (t > duration)
				t = duration;
			double factor = duration > 0.0 ? t - t * t / (2.0 * duration) : 0.0;
			return new Point(StartPos.X - (int)Math.Round(SpeedX * factor), StartPos.Y - (int)Math.Round(SpeedY * factor));
		}

		/// <summary>
		/// Position where the momentum comes to rest.
		/// </summary>
		public Point CalcLastPosition()
		{
			return CalcPositionInTime(EndTime);
		}

		/// <summary>
		/// Changes the speeds so the momentum, with its duration kept, rests on newEnd instead
		/// of oldEnd.
		/// </summary>
		public void CorrectSpeed(Point newEnd, Point oldEnd)
		{
			double duration = (EndTime - StartTime) / 1000.0;
			if (duration <= 0.0)
				return;
			if (newEnd.X != oldEnd.X)
				SpeedX = 2.0 * (StartPos.X - newEnd.X) / duration;
			if (newEnd.Y != oldEnd.Y)
				SpeedY = 2.0 * (StartPos.Y - newEnd.Y) / duration;
		}
	}
}
