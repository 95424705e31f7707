using System;
using System.ComponentModel;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Shows an arrow button of a scroll bar as an expandable sub-object.
	/// </summary>
	public class UIScrollBarSpinButtonConverter : ExpandableObjectConverter
	{
	}
}
