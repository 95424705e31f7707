/*
 * A check-box option row drawn with a right-aligned switch element, with AutoBackPage cleared at
 * construction.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents an option item with <see cref="UISwitchButton"/>
	/// of <see cref="UIOptionView"/>.
	/// </summary>
	public class OptionSwitchButton : OptionCheckBox
	{
		#region Construct/Destruct
		public OptionSwitchButton()
		{
			// Removes a bit already present in m_flags after the base constructors have run.
			this.m_flags &= ((~InternalOptionItemFlags.AutoBackPage) & InternalOptionItemFlags.ClearFlags);
		}

		#endregion
		#region Overriden from OptionCheckBox
		protected override UIElement OnCreateElement()
		{
			UISwitchButton btn = new UISwitchButton();

			btn.IsFocusable = false;
			btn.AutoSize = false;

			Size sz = Size.Empty;
			if(btn.CheckedBoxImage != null)
			{
				sz = btn.CheckedBoxImage.Size;
				// Only the X scale is tested, but each side is divided by its own scale; for
				// example, a 100 by 60 image at scale 2 on both axes becomes 50 by 30 before
				// border and padding are added.
				if(Constants.X_DPIScale > 1)
				{
					sz.Width = (int)((double)sz.Width / Constants.X_DPIScale);
					sz.Height = (int)((double)sz.Height / Constants.Y_DPIScale);
				}
			}
			else
				sz = btn.DefaultSize;
						
			btn.FocusedBackground.BorderThickness = 0;
			btn.AddBorderAndPadding(ref sz);
			
			btn.Layout = new ElementLayout(
				HAlignment.Right, VAlignment.Center, Thickness.Empty, sz);

			return(btn);
		}
		#endregion
	}
}
