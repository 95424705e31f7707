using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Data of the SelectedIndexChanged event.
	/// </summary>
	public class SelectedIndexChangedEventArgs : EventArgs
	{
		private int m_newIndex;
		private int m_oldIndex;
		private ChangeAction m_action;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectedIndexChangedEventArgs"/> class.
		/// </summary>
		/// <param name="newIndex">The new selected index.</param>
		/// <param name="oldIndex">The previous selected index.</param>
		/// <param name="action">The action that caused the change.</param>
		public SelectedIndexChangedEventArgs(int newIndex, int oldIndex, ChangeAction action)
		{
			m_newIndex = newIndex;
			m_oldIndex = oldIndex;
			m_action = action;
		}

		/// <summary>
		/// Gets the new selected index.
		/// </summary>
		public int NewIndex
		{
			get { return m_newIndex; }
		}

		/// <summary>
		/// Gets the previous selected index.
		/// </summary>
		public int OldIndex
		{
			get { return m_oldIndex; }
		}

		/// <summary>
		/// Gets the action that caused the change.
		/// </summary>
		public ChangeAction ChangeAction
		{
			get { return m_action; }
		}
	}

	/// <summary>
	/// Data of the SelectedIndexChanging event; setting Cancel keeps the old selection.
	/// </summary>
	public class SelectedIndexChangingEventArgs : SelectedIndexChangedEventArgs
	{
		private bool m_cancel;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectedIndexChangingEventArgs"/> class.
		/// </summary>
		/// <param name="newIndex">The index about to be selected.</param>
		/// <param name="oldIndex">The current selected index.</param>
		/// <param name="action">The action that causes the change.</param>
		public SelectedIndexChangingEventArgs(int newIndex, int oldIndex, ChangeAction action)
			: base(newIndex, oldIndex, action)
		{
		}

		/// <summary>
		/// Gets or sets whether the change is cancelled.
		/// </summary>
		public bool Cancel
		{
			get { return m_cancel; }
			set { m_cancel = value; }
		}
	}
}
