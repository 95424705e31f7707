/*
 * Declares drawing primitives for text in a rectangle and for copying part of an image.
 */
using System.Drawing;

namespace Renvaren.UIElements
{
    internal interface IDrawText
	{
		void DrawText(SolidBrush brush,string text,Rectangle rect);
	}

	internal interface IImagePrimitives
	{
		Graphics Graphics{get;}
		void DrawImage(Image img, Rectangle destRect, Rectangle srcRect);
	}
}
