using System;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Rows whose template children take mouse input in a UIListView.
	/// </summary>
	public enum UIListViewActiveTemplateMode
	{
		/// <summary>Only the template of the selected row is active.</summary>
		OnSelectedRowOnly,
		/// <summary>The template of any row is active; the selection does not change.</summary>
		OnAnyRow,
		/// <summary>The template of any row is active, and a press on it selects the row.</summary>
		OnAnyRowWithSelect
	}

	/// <summary>
	/// How rows of a list view are selected by the user.
	/// </summary>
	public enum SelectionMode
	{
		/// <summary>Rows cannot be selected.</summary>
		None,
		/// <summary>A click selects the row.</summary>
		Simple,
		/// <summary>A click selects the row, a click on the selected row clears the selection.</summary>
		SimpleCheck
	}

	/// <summary>
	/// Represents the method that paints a cell of a list view after its template.
	/// </summary>
	/// <param name="sender">The list view.</param>
	/// <param name="e">Paint data.</param>
	/// <param name="row">Row of the cell; -1 for the header and -2 for the footer.</param>
	/// <param name="col">Column of the cell.</param>
	/// <param name="bounds">Bounds of the cell.</param>
	public delegate void UIPaintCellEventHandler(object sender, UIPaintEventArgs e, int row, int col, Rectangle bounds);

	/// <summary>
	/// Represents the method that handles the UIListView.TemplateElementAction event.
	/// </summary>
	public delegate void UIListViewTemplateActionEventHandler(object sender, UIListViewTemplateActionEventArgs e);

	/// <summary>
	/// Template action event data with the row of the active template.
	/// </summary>
	public class UIListViewTemplateActionEventArgs : UITemplateActionEventArgs
	{
		private int m_itemIndex;
		private object m_item;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIListViewTemplateActionEventArgs"/> class.
		/// </summary>
		/// <param name="e">The template action.</param>
		/// <param name="itemIndex">Row of the active template.</param>
		/// <param name="item">Data object of that row.</param>
		public UIListViewTemplateActionEventArgs(UITemplateActionEventArgs e, int itemIndex, object item)
			: base(e.Action, e.EventArgs)
		{
			m_itemIndex = itemIndex;
			m_item = item;
		}

		/// <summary>
		/// Gets the row of the active template.
		/// </summary>
		public int ItemIndex
		{
			get { return m_itemIndex; }
		}

		/// <summary>
		/// Gets the data object of the row.
		/// </summary>
		public object Item
		{
			get { return m_item; }
		}
	}
}
