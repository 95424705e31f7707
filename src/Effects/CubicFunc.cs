namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Cubic curve: the movement starts slowly and speeds up.
	/// </summary>
	public class CubicFunc : IEffectMath
	{
		public virtual double Function(double time)
		{
			return time * time * time;
		}
	}
}
