/*
 * Gets and sets a styled value through optional delegates and ignores the descriptor argument;
 * without a get delegate GetValue returns null, and without a set delegate SetValue does nothing.
 * Subclasses can override these members.
 */
using System.ComponentModel;

namespace Renvaren.UIElements.Themes
{
	public class UIStyledProperty
	{
		private GetValueHandler m_getHandler;
		private SetValueHandler m_setHandler;

		public UIStyledProperty()
		{
		}

		public UIStyledProperty(SetValueHandler setHandler)
			: this(null, setHandler)
		{
		}

		public UIStyledProperty(GetValueHandler getHandler, SetValueHandler setHandler)
		{
			m_getHandler = getHandler;
			m_setHandler = setHandler;
		}

		#region Get, Set methods

		public virtual object GetValue(object component, PropertyDescriptor pd)
		{
			if (m_getHandler != null)
				return m_getHandler(component);
			return null;
		}

		public virtual void SetValue(object component, object value, PropertyDescriptor pd)
		{
			if (m_setHandler != null)
				m_setHandler(component, value);
		}

		#endregion

		public virtual bool RequirePropertyDescriptor
		{
			get { return false; }
		}

		/// <summary>
		/// True only when a constructor was given a non-null set delegate.
		/// </summary>
		internal bool HasSetHandler
		{
			get { return m_setHandler != null; }
		}
	}
}
