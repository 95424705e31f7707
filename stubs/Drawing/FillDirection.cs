// Stand-in for the outside library Renvaren.Drawing (enum FillDirection), written from its callers in src/.
using System;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Direction in which a GradientColor runs from its start to its end colour.
	/// </summary>
	public enum FillDirection
	{
		LeftToRight = 0,
		TopToBottom = 1,
		/// <summary>Diagonal, from the left bottom corner to the right top corner.</summary>
		LeftBottom = 2,
		Vertical = TopToBottom,
	}
}
