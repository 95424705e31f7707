namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Both scenes move left; the destination comes in from the right.
	/// </summary>
	public class PushLeftAnimationEffect : SlideAnimationEffect
	{
		public PushLeftAnimationEffect() : base(AnimationEffect.PushLeft)
		{
		}
	}
}
