using System;

namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Animated changes between elements.
	/// </summary>
	public static class UIAnimation
	{
		/// <summary>
		/// Hides oldElement and shows newElement in its place, animating the change with the
		/// effect over duration milliseconds.
		/// </summary>
		public static void Exchange(UIElement oldElement, UIElement newElement, AnimationEffect effect, IEffectMath math, int duration)
		{
			using (ElementAnimationHelper animation = new ElementAnimationHelper(oldElement))
			{
				if (duration > 0 && effect != AnimationEffect.None)
					animation.SaveBufferAsSourceScene();
				newElement.Visible = true;
				oldElement.Visible = false;
				if (duration > 0 && effect != AnimationEffect.None)
				{
					// The new element has to be painted before it can be captured.
					if (newElement.ElementContainer != null)
						newElement.ElementContainer.Update();
					animation.SaveBufferAsDestinationScene();
				}
				if (!animation.DoAnimation(new SlideAnimationEffect(effect), duration, math))
					newElement.Invalidate();
			}
		}
	}
}
