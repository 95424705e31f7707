using System;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a scroll bar event arguments.
	/// </summary>
	public class UIScrollEventArgs : EventArgs
	{
		private ScrollType m_type;
		/// <summary>
		/// Positions are kept as points so one type carries both the horizontal and vertical scroll
		/// offsets.
		/// </summary>
		private Point m_oldPos;
		private Point m_newPos;

		/// <summary>
		/// Initializes event information for Scroll events.
		/// </summary>
		/// <param name="type">scroll event type</param>
		/// <param name="oldPos">old position of scroll event</param>
		/// <param name="newPos">new position of scroll event</param>
		public UIScrollEventArgs(ScrollType type, Point oldPos, Point newPos) 
		{
			m_type = type;
			m_oldPos = oldPos;
			m_newPos = newPos;
		}

		/// <summary>
		/// Overwrites all three fields, so one instance can be refilled for another scroll step
		/// instead of allocated anew. Handlers that keep a reference will see it change.
		/// </summary>
		internal void Set(ScrollType type, Point oldPos, Point newPos)
		{
			m_type = type;
			m_oldPos = oldPos;
			m_newPos = newPos;
		}

		/// <summary>
		/// Gets event type of scroll event.
		/// </summary>
		public ScrollType Type 
		{
			get { return m_type;	}
		}

		/// <summary>
		/// Gets old value of scroll event.
		/// </summary>
		public Point OldScrollPosition 
		{
			get	{ return m_oldPos; }
		}

		/// <summary>
		/// Gets new value of scroll event.
		/// </summary>
		public Point NewScrollPosition 
		{
			get { return m_newPos; }
		}
	}
}
