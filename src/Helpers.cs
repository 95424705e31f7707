namespace Renvaren.UIElements
{
	using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using Renvaren.Drawing;

	using Renvaren.UIElements.Controls;
	using Renvaren.UIElements.Internals;

    /// <summary>
    /// Defines mouse related event data.
    /// </summary>
    public class UIMouseEventArgs : EventArgs
	{
		/// <summary>
		/// Button, wheel delta and the current location are replaced by each Set call, so one
		/// instance is reused across a whole gesture.
		/// </summary>
		private MouseButtons m_button;
		internal UIElement m_element;
		private Point m_currentLocation;
		private Point m_mouseDownLocation;
		private Point m_containerOffset;
		private int m_mouseDownTime;
		private int m_delta;
		internal MouseFlags m_flags;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIMouseEventArgs"/> class.
		/// </summary>
		/// <param name="element">The UIElement this event is related to.</param>
		public UIMouseEventArgs(UIElement element)
		{
			m_button = MouseButtons.None;
			m_element = element;
			// Int32.MaxValue in X marks the container offset as not yet computed; Convert,
			// Location and MouseDownLocation compute it on first use from the current element.
			m_containerOffset.X = Int32.MaxValue;
			m_mouseDownTime = Environment.TickCount;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIMouseEventArgs"/> class.
		/// </summary>
		/// <param name="element">The UIElement this event is related to.</param>
		/// <param name="e">Parameters passed with event handler of UIElementControl presenting <paramref name="element"/>.</param>
		public UIMouseEventArgs(UIElement element, MouseEventArgs e)
		{
			m_element = element;
			m_containerOffset.X = Int32.MaxValue;
			m_mouseDownTime = Environment.TickCount;
			Set(e);
			// The press location is taken from the same event that sets the current location, so
			// at creation MouseDownLocation equals Location.
			m_mouseDownLocation = m_currentLocation;
		}

		/// <summary>
		/// Copies the gesture state of a child's event for its parent: flags, button, both
		/// locations and press time are kept, but the offset is reset so coordinates are reported
		/// relative to the new element.
		/// </summary>
		internal UIMouseEventArgs(UIElement element, UIMouseEventArgs child)
		{
			m_flags = child.m_flags;
			m_button = child.m_button;
			m_element = element;
			m_containerOffset.X = Int32.MaxValue;
			m_currentLocation = child.m_currentLocation;
			m_mouseDownLocation = child.m_mouseDownLocation;
			m_mouseDownTime = child.m_mouseDownTime;
		}

		/// <summary>
		/// Converts the specified point from a element coordinates to a screen, container, or content coordinates.
		/// </summary>
		/// <param name="elementPosition">Specified point to convert.</param>
		/// <param name="type">A target coordinate system type.</param>
		/// <returns>Converted point.</returns>
		public Point Convert(Point elementPosition, CoordinateSystem type)
		{
			// The offset is cached per element; Set(UIElement, bool) resets it to Int32.MaxValue
			// whenever the active element changes.
			if (m_containerOffset.X == Int32.MaxValue)
			{
				m_containerOffset = m_element.ElementToContainer().Location;
			}
			switch (type)
			{
				case CoordinateSystem.Screen:
					// Element coordinates become container coordinates by adding the element's
					// container offset, e.g. point (5,5) in an element at (100,40) gives (105,45).
					elementPosition.Offset(m_containerOffset.X, m_containerOffset.Y);
					return m_element.ElementContainer.PointToScreen(elementPosition);
				case CoordinateSystem.Container:
					elementPosition.Offset(m_containerOffset.X, m_containerOffset.Y);
					return elementPosition;
				// Content coordinates subtract ContentLocation and, for a scroll view, are further
				// mapped into document coordinates.
				case CoordinateSystem.Content:
					Point p = m_element.ContentLocation;
					elementPosition.Offset(-p.X, -p.Y);
					if (m_element is UIScrollView)
					{
						return ((UIScrollView)m_element).ContentPointToDocumentPoint(elementPosition);
					}
					return elementPosition;
			}
			// Any other CoordinateSystem value returns the point unchanged.
			return elementPosition;
		}

		/// <summary>
		/// Gets a signed count of the number of detents the mouse wheel has rotated.
		/// </summary>
		public int Delta
		{
			get { return m_delta; }
		}

		/// <summary>
		/// Gets which mouse button was pressed.
		/// </summary>
		/// <remarks><para>MouseButtons.None is returned when method <see cref="UIMouseEventArgs.UIMouseEventArgs(UIElement)"></see> is called.</para>
		/// </remarks>
		public MouseButtons Button
		{
			get { return m_button; }
		}

		/// <summary>
		/// Gets the <see cref="Environment.TickCount"/> value at the time of running mouse gesture.
		/// </summary>
		public int MouseDownTickCount
		{
			get { return m_mouseDownTime; }
		}

		/// <summary>
		/// Gets the location of the mouse at the time gesture has been started.
		/// </summary>
		/// <remarks>The returned location is in coordinate system of the UIElement where this event has started.</remarks>
		public Point MouseDownLocation
		{
			get
			{
				if (m_containerOffset.X == Int32.MaxValue)
				{
					m_containerOffset = m_element.ElementToContainer().Location;
				}
				// Stored locations are in container (form) coordinates; subtracting the offset
				// yields coordinates relative to the current element.
				return new Point(m_mouseDownLocation.X - m_containerOffset.X, m_mouseDownLocation.Y - m_containerOffset.Y);
			}
		}

		/// <summary>
		/// Gets mouse location in coordinate system of owning form.
		/// </summary>
		public Point FormLocation
		{
			get { return m_currentLocation; }
		}

		/// <summary>
		/// Gets the location of the mouse during the gesture.
		/// </summary>
		/// <remarks>The returned location is in coordinate system of the UIElement where this event happens.</remarks>
		public Point Location
		{
			get
			{
				if (m_containerOffset.X == Int32.MaxValue)
				{
					m_containerOffset = m_element.ElementToContainer().Location;
				}
				return new Point(m_currentLocation.X - m_containerOffset.X, m_currentLocation.Y - m_containerOffset.Y);
			}
		}

		/// <summary>
		/// Gets the location of the mouse in the UIElement's local content space.
		/// </summary>
		public Point ContentLocation
		{
			get { return Convert(Location, CoordinateSystem.Content); }
		}

		/// <summary>
		/// Gets or sets whether the MouseUp event of Button should be canceled.
		/// </summary>
		/// <remarks>
		/// <para>Every click on any element will be usualy followed by corresponding MouseUp event.</para>
		/// <para>To cancel this behavior and prevent unnecessary processing of the MouseUp events,
		/// this property can be used to suppress the event.</para>
		/// </remarks>
		public bool UpEventCanceled
		{
			get { return (m_flags & MouseFlags.UpEventCanceled) != 0; }
			internal set
			{
				// Clears the bit before optionally setting it, so setting false removes a
				// previously set flag and leaves the others intact.
				m_flags &= ~MouseFlags.UpEventCanceled;
				if (value)
					m_flags |= MouseFlags.UpEventCanceled;
			}
		}

		internal bool ClickCanceled
		{
			get { return (m_flags & MouseFlags.ClickCanceled) != 0; }
			set
			{
				m_flags &= ~MouseFlags.ClickCanceled;
				if (value)
					m_flags |= MouseFlags.ClickCanceled;
			}
		}
		internal bool MouseInElement(UIElement element)
		{
			Point p = Location;
			// Only reports true when no flag at all is set, so a canceled click, canceled up event
			// or touch capture all count as outside.
			return m_flags == 0
				&& element == m_element && p.X >= 0 && p.Y >= 0 && p.X < m_element.Width && p.Y < m_element.Height;
		}

		internal void Set(MouseEventArgs e)
		{
			m_delta = e.Delta;
			m_currentLocation.X = e.X;
			m_currentLocation.Y = e.Y;
			m_button = e.Button;
		}

		/// <summary>
		/// Only switches to the element and recomputes the offset when the element differs.
		/// </summary>
		internal void Set(UIElement element)
		{
			if (element != m_element)
			{
				m_element = element;
				m_containerOffset = element.ElementToContainer().Location;
			}
		}

		internal void Set(UIElement element, MouseEventArgs e)
		{
			m_delta = e.Delta;
			m_currentLocation.X = e.X;
			m_currentLocation.Y = e.Y;
			m_button = e.Button;

			// A null element keeps the current element and its cached offset.
			if (element != m_element && element != null)
			{
				m_element = element;
				m_containerOffset = element.ElementToContainer().Location;
			}
		}

		internal void Set(UIElement element, bool bDownEvent)
		{
			if (element != m_element)
			{
				// When a move (not a press) shifts the gesture to another element, the old element
				// gets a MouseUp with click and up event flagged canceled, so it can end its
				// gesture without treating it as a click.
				if (m_element != null && !bDownEvent)
				{
					m_flags |= (MouseFlags.ClickCanceled | MouseFlags.UpEventCanceled);
					m_element.OnMouseUp(this);
				}
				m_element = element;
				// The flags are cleared after the old element's MouseUp so the new element starts
				// the gesture uncanceled.
				m_flags &= ~(MouseFlags.ClickCanceled | MouseFlags.UpEventCanceled);
				m_containerOffset.X = Int32.MaxValue;
				if (element is UIScrollView)
				{
					// A scroll view brings its own TouchScrollSensitivity as the move threshold
					// for the gesture in progress.
					UIElementControl.MouseGesture.MoveTreshold = ((UIScrollView)element).TouchScrollSensitivity;
				}
			}
		}

		/// <summary>
		/// Hands the running gesture to another element: the old one is ended through Set, the
		/// gesture direction is recorded, and the new element receives a MouseDown and an immediate
		/// repaint.
		/// </summary>
		internal void SetNewActiveElement(UIElement newEvent, GestureDirection gesture)
		{
			UIElement oldSender = m_element;
			if (newEvent != oldSender)
			{
				Set(newEvent, false);
				UIElementControl.MouseGesture.HasTouchMove = gesture;
				newEvent.ProcessMouseDown(this);
				newEvent.ElementContainer.Update();
			}
		}


		/// <summary>
		/// Gets value indicating if the element is under touch move.
		/// </summary>
		public GestureDirection HasTouchMove
		{
			get { return UIElementControl.MouseGesture.HasTouchMove; }
		}

		/// <summary>
		/// Gets or sets whether to claim touch capture and consume touch move events
		/// even if scrolling gesture has not been started yet.
		/// </summary>
		/// <remarks>
		/// Forces scrollview to claim touch capture and consume touch move events, even if scrolling gesture has not been started yet.
		/// The default value is <c>false</c>, so the scrollview claims touch capture on MouseDown event, but it is allowed
		/// to forward touch move events to its children. The children may cancel captured event if the scrolling has been
		/// started (it moved more than <b>TouchScrollSensitivity</b> at least in one of x or y axis).
		/// If the <c>TouchCapture</c> property is set to <c>true</c> on MouseDown event of the scrollview, then
		/// all touch move events will be consumed by the scrollview itself immediately.
		/// </remarks>
		public bool TouchCapture
		{
			get { return (m_flags & MouseFlags.TouchCapture) != 0; }
			set
			{
				m_flags &= ~MouseFlags.TouchCapture;
				if (value)
					m_flags |= MouseFlags.TouchCapture;
			}
		}
	}

    /// <summary>
    /// Defines option bar related event data.
    /// </summary>
    public class UIOptionActionEventArgs : CancelEventArgs
	{
		private OptionLabel m_item;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIOptionActionEventArgs"></see> class.
		/// </summary>
		/// <param name="item">An <see cref="UIElements.OptionLabel"/> to set as the current item.</param>
		public UIOptionActionEventArgs(OptionLabel item)
		{
			m_item = item;
		}

		/// <summary>
		/// Gets the option item related to this option bar events.
		/// </summary>
		public OptionLabel Item
		{
			get { return m_item; }
		}
	}

    /// <summary>
    /// Defines option item changing related event data.
    /// </summary>
    public class UIOptionItemChangingEventArgs : UIOptionActionEventArgs
	{
		private object m_oldValue, m_newValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIOptionItemChangingEventArgs"></see> class.
		/// </summary>
		/// <param name="item">An <see cref="UIElements.OptionLabel"/> to set as the current item.</param>
		/// <param name="oldValue">The old value of the item's attribute.</param>
		/// <param name="newValue">The new value of the item's attribute.</param>
		public UIOptionItemChangingEventArgs(OptionLabel item, object oldValue, object newValue)
			: base(item)
		{
			m_oldValue = oldValue;
			m_newValue = newValue;
		}

		/// <summary>
		/// Gets the old value of the item's attribute.
		/// </summary>
		public object OldValue
		{
			get { return m_oldValue; }
		}

		/// <summary>
		/// Gets the new value of the item's attribute.
		/// </summary>
		public object NewValue
		{
			get { return m_newValue; }
			set { m_newValue = value; }
		}
	}
    /// <summary>
    /// Defines option view selection related event data.
    /// </summary>
    public class UIOptionViewSelectionEventArgs : CancelEventArgs
	{
		internal OptionLabel m_oldItem;
		private OptionLabel m_newItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIOptionViewSelectionEventArgs"></see> class.
		/// </summary>
		/// <param name="oldItem">The old <see cref="UIElements.OptionLabel"/>which is being left.</param>
		/// <param name="newItem">The new <see cref="UIElements.OptionLabel"/>which is being approached.</param>
		public UIOptionViewSelectionEventArgs(OptionLabel oldItem, OptionLabel newItem)
		{
			m_oldItem = oldItem;
			m_newItem = newItem;
		}

		/// <summary>
		/// Gets the option item related to this option bar events.
		/// </summary>
		public OptionLabel SelectedItem
		{
			get { return m_oldItem; }
		}

		/// <summary>
		/// Gets the new option item related to this option bar events.
		/// </summary>
		public OptionLabel NewSelection
		{
			get { return m_newItem; }
		}
	}
}
