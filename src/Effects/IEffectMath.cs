namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// The curve an animation follows: the progress reached after a time. Callers scale the value at
	/// the full duration to the whole distance.
	/// </summary>
	public interface IEffectMath
	{
		/// <summary>
		/// Returns the progress at time (in milliseconds); it grows with time.
		/// </summary>
		double Function(double time);
	}
}
