/*
 * Opens a modal BindingDialog to edit an element's bindings collection inside a designer
 * transaction. If the dialog reports a change, the transaction is committed and the edited
 * instance's properties are refreshed; otherwise the transaction is cancelled.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Renvaren.UIElements.Design.Binding
{
	public class ElementBindingsEditor : UITypeEditor
	{
		/// <summary>
		/// One dialog is created on first use and reused for later edits through this editor
		/// instance.
		/// </summary>
		private BindingDialog m_bindingDialog = null;

		public ElementBindingsEditor()
		{
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider != null)
			{
				IWindowsFormsEditorService edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
				IDesignerHost host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (edSvc == null || host == null)
					return value;

				if (m_bindingDialog == null)
					m_bindingDialog = new BindingDialog();
				// The value must be a BaseCollection, otherwise the cast throws.
				m_bindingDialog.Bindings = (BaseCollection)value;
				m_bindingDialog.DesignerHost = host;
				using (DesignerTransaction transaction = host.CreateTransaction())
				{
					edSvc.ShowDialog(m_bindingDialog);
					if (m_bindingDialog.Changed)
					{
						TypeDescriptor.Refresh(context.Instance);
						if (transaction != null)
							transaction.Commit();
						// The same collection is returned because the dialog edits it in place.
						return value;
					}
					// not changed, cancel the transaction
					transaction.Cancel();
				}
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
