using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.UIElements.Effects
{
	/// <summary>
	/// Moves the scenes as an <see cref="AnimationEffect"/> names it: Move slides the source out, Push
	/// slides both, Cover slides the destination in over the source, Uncover slides the source away
	/// from the destination, AlphaBlend fades between them.
	/// </summary>
	public class SlideAnimationEffect : IAnimationEffect
	{
		private AnimationEffect m_effect;

		public SlideAnimationEffect(AnimationEffect effect)
		{
			m_effect = effect;
		}

		public void DrawFrame(Graphics g, Rectangle bounds, Bitmap source, Bitmap destination, double progress)
		{
			if (progress < 0) progress = 0;
			if (progress > 1) progress = 1;
			if (m_effect == AnimationEffect.AlphaBlend)
			{
				g.DrawImage(source, bounds.X, bounds.Y, bounds.Width, bounds.Height);
				using (ImageAttributes ia = new ImageAttributes())
				{
					ColorMatrix m = new ColorMatrix();
					m.Matrix33 = (float)progress;
					ia.SetColorMatrix(m);
					g.DrawImage(destination, bounds, 0, 0, destination.Width, destination.Height, GraphicsUnit.Pixel, ia);
				}
				return;
			}
			int index = (int)m_effect - (int)AnimationEffect.MoveLeft;
			if (index < 0 || index > 15)
			{
				g.DrawImage(destination, bounds.X, bounds.Y, bounds.Width, bounds.Height);
				return;
			}
			int group = index / 4;		// 0 Move, 1 Push, 2 Cover, 3 Uncover
			int direction = index % 4;	// 0 Left, 1 Right, 2 Up, 3 Down
			int dx = 0, dy = 0;
			switch (direction)
			{
				case 0: dx = -bounds.Width; break;
				case 1: dx = bounds.Width; break;
				case 2: dy = -bounds.Height; break;
				case 3: dy = bounds.Height; break;
			}
			int ox = (int)(dx * progress);
			int oy = (int)(dy * progress);
			switch (group)
			{
				case 0:	// the source leaves, uncovering the destination in place
				case 3:
					g.DrawImage(destination, bounds.X, bounds.Y, bounds.Width, bounds.Height);
					g.DrawImage(source, bounds.X + ox, bounds.Y + oy, bounds.Width, bounds.Height);
					break;
				case 1:	// both move, the destination follows the source
					g.DrawImage(source, bounds.X + ox, bounds.Y + oy, bounds.Width, bounds.Height);
					g.DrawImage(destination, bounds.X + ox - dx, bounds.Y + oy - dy, bounds.Width, bounds.Height);
					break;
				case 2:	// the destination comes in over the source
					g.DrawImage(source, bounds.X, bounds.Y, bounds.Width, bounds.Height);
					g.DrawImage(destination, bounds.X + ox - dx, bounds.Y + oy - dy, bounds.Width, bounds.Height);
					break;
			}
		}
	}
}
