using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Event arg for the ScrollPropertyChanged event
	/// </summary>
	public class UIScrollPropertyChangedEvent : EventArgs 
	{
		/// <summary>
		/// Identifies which scroller property changed; set once and read-only.
		/// </summary>
		ScrollerPropery m_type;

		/// <summary>
		/// Constructor for the event argument
		/// </summary>
		/// <param name="name">name of the changed property</param>
		public UIScrollPropertyChangedEvent(ScrollerPropery name)
		{
			m_type = name;
		}

		/// <summary>
		/// Changed property
		/// </summary>
		public ScrollerPropery ScrollerPropery 
		{
			get {return m_type;}
		}
	}
}
