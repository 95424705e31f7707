/*
 * Event data holding one integer rate, set by the constructor and exposed read-only through
 * IncreaseRate.
 */
using System;

namespace Renvaren.UIElements {
	public class UISpinChangedEventArgs : EventArgs {

		int m_increaseRate;

		public UISpinChangedEventArgs( int increaseRate ) {
			m_increaseRate = increaseRate;
		}

		public int IncreaseRate {
			get {
				return m_increaseRate;
			}
		}

	}

}
