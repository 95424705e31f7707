using System.ComponentModel;
using System.Drawing;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// A brush that draws with rounded corners of its own.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIRoundedBrush : UIBrush
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UIRoundedBrush"/> class.
		/// </summary>
		public UIRoundedBrush()
		{
		}

		/// <summary>
		/// Gets or sets the radius of the rounded corners.
		/// </summary>
		[DefaultValue(0)]
		public int RoundedCornerRadius
		{
			get { return m_corner == null ? 0 : m_corner.m_radius; }
			set
			{
				if (value != RoundedCornerRadius)
				{
					SetCorners(value, RoundedCornerStyles);
					OnPropertyChanged(BrushProperty.CornerRadius);
				}
			}
		}

		/// <summary>
		/// Gets or sets which corners are rounded.
		/// </summary>
		[DefaultValue(RoundedCornerStyles.All)]
		public RoundedCornerStyles RoundedCornerStyles
		{
			get { return m_corner == null ? RoundedCornerStyles.All : m_corner.m_style; }
			set
			{
				if (value != RoundedCornerStyles)
				{
					SetCorners(RoundedCornerRadius, value);
					OnPropertyChanged(BrushProperty.CornerRadius);
				}
			}
		}
	}
}
