using System;

namespace Renvaren.UIElements 
{
	/// <summary>
	/// Event arg for the ScrollValueChanged event
	/// </summary>
	public class UIScrollPositionChangedEvent : EventArgs
	{
		/// <summary>
		/// Immutable snapshot of a scroll move, filled once in the constructor.
		/// </summary>
		System.Windows.Forms.Orientation m_orientation;
		ScrollType m_type;
		int m_newPos;

		/// <summary>
		/// Constructor for the event argument
		/// </summary>
		/// <param name="type">type of the scroll</param>
		/// <param name="orientation">orientation</param>
		/// <param name="newPos">new position of scroller</param>
		public UIScrollPositionChangedEvent(ScrollType type, System.Windows.Forms.Orientation orientation, int newPos)
		{
			m_orientation = orientation;
			m_newPos = newPos;
			m_type = type;
		}

		/// <summary>
		/// Which kind of movement is reported by this event
		/// </summary>
		public ScrollType ScrollType 
		{
			get {return m_type;}
		}
		
		/// <summary>
		/// Gets which scroller raised the event (horisontal or vertical)
		/// </summary>
		public System.Windows.Forms.Orientation Orientation 
		{
			get {return m_orientation;}
		}


		/// <summary>
		/// position of scroller
		/// </summary>
		public int CurrentPosition 
		{
			// Position after the change, as passed by the code that raised the event.
			get {return m_newPos;}
		}
	}
}
