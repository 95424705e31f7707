using System;
using System.ComponentModel;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Shows the thumb of a scroll indicator as an expandable sub-object.
	/// </summary>
	public class UIScrollThumbConverter : ExpandableObjectConverter
	{
	}
}
