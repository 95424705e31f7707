using System;
using Renvaren.UIElements.Effects;

namespace Renvaren.UIElements.Animation
{
	/// <summary>
	/// Runs an animation on the calling thread: the frame callback gets the progress, from 0 to 1
	/// along the curve, until the duration has passed; the last call always gets 1.
	/// </summary>
	internal static class FrameLoop
	{
		internal static void Run(int duration, IEffectMath math, Action<double> frame)
		{
			double full = math.Function(duration);
			int start = Environment.TickCount;
			int elapsed;
			while (full > 0 && (elapsed = Environment.TickCount - start) < duration)
				frame(math.Function(elapsed) / full);
			frame(1.0);
		}
	}
}
