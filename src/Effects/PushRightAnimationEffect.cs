namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Both scenes move right; the destination comes in from the left.
	/// </summary>
	public class PushRightAnimationEffect : SlideAnimationEffect
	{
		public PushRightAnimationEffect() : base(AnimationEffect.PushRight)
		{
		}
	}
}
