namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Cubic curve limited to positive times; a time before the start gives no progress.
	/// </summary>
	public class PositiveCubicFunc : CubicFunc
	{
		public override double Function(double time)
		{
			return time <= 0 ? 0 : time * time * time;
		}
	}
}
