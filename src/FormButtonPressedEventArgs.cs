using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Provides data for the <see cref="UIBaseForm.ButtonPressed"/> event.
	/// </summary>
	public class FormButtonPressedEventArgs : EventArgs
	{
		private FormButtonsType m_buttonsType;

		/// <summary>
		/// Initializes a new instance of the <see cref="FormButtonPressedEventArgs"/> class.
		/// </summary>
		/// <param name="buttonsType">The pressed button.</param>
		public FormButtonPressedEventArgs(FormButtonsType buttonsType)
		{
			m_buttonsType = buttonsType;
		}

		/// <summary>
		/// Gets the type of the pressed button.
		/// </summary>
		public FormButtonsType ButtonsType
		{
			get { return m_buttonsType; }
		}
	}
}
