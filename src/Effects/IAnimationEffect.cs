using System.Drawing;

namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Draws one frame of a change from the source scene to the destination scene.
	/// </summary>
	public interface IAnimationEffect
	{
		/// <summary>
		/// Draws the frame at progress (0 shows the source, 1 the destination) into bounds.
		/// </summary>
		void DrawFrame(Graphics g, Rectangle bounds, Bitmap source, Bitmap destination, double progress);
	}
}
