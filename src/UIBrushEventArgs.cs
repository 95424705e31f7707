using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Data of the PropertyChanged event of a brush.
	/// </summary>
	public class UIBrushEventArgs : EventArgs
	{
		private BrushProperty m_property;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIBrushEventArgs"/> class.
		/// </summary>
		/// <param name="property">The changed brush properties.</param>
		public UIBrushEventArgs(BrushProperty property)
		{
			m_property = property;
		}

		/// <summary>
		/// Gets the changed brush properties.
		/// </summary>
		public BrushProperty Property
		{
			get { return m_property; }
		}
	}
}
