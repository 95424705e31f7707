using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renvaren.UIElements.Binding
{
	/// <summary>
	/// Provides data for the ElementBinding.BindingComplete event.
	/// </summary>
	public class ElementBindingCompleteEventArgs : CancelEventArgs
	{
		private ElementBinding m_binding;
		private BindingCompleteState m_state;
		private BindingCompleteContext m_context;
		private string m_errorText;
		private Exception m_exception;

		public ElementBindingCompleteEventArgs(ElementBinding binding, BindingCompleteState state, BindingCompleteContext context, string errorText, Exception exception)
			: base(state != BindingCompleteState.Success)
		{
			m_binding = binding;
			m_state = state;
			m_context = context;
			m_errorText = (errorText != null) ? errorText : string.Empty;
			m_exception = exception;
		}

		/// <summary>
		/// The binding whose value was transferred.
		/// </summary>
		public ElementBinding Binding
		{
			get { return m_binding; }
		}

		/// <summary>
		/// Whether the transfer succeeded or failed.
		/// </summary>
		public BindingCompleteState BindingCompleteState
		{
			get { return m_state; }
		}

		/// <summary>
		/// The direction of the transfer: to the element or to the data source.
		/// </summary>
		public BindingCompleteContext BindingCompleteContext
		{
			get { return m_context; }
		}

		public string ErrorText
		{
			get { return m_errorText; }
		}

		public Exception Exception
		{
			get { return m_exception; }
		}
	}
}
