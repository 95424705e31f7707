/*
 * Lets a list view choose the control that shows each item. SelectTemplate first asks the
 * container for its default control, then raises SelectTamplate with args carrying the container,
 * item and index, so any handler can swap the control before it is returned. With no handler
 * attached, the default comes back unchanged.
 */
using System;
using System.ComponentModel;
namespace Renvaren.UIElements
{
	#region === DataTemplateSelector ===============================================
	public class DataTemplateSelector : Component
	{
		public DataTemplateSelector()
		{
		}

		public UIControl SelectTemplate(UIBaseListView container, object item, int itemIndex)
		{
			SelectTemplateEventArgs e = new SelectTemplateEventArgs( container, item, itemIndex );
			// Seeding the default before raising the event lets handlers inspect it or keep it; a
			// null container throws here.
			e.UIControl = container.SelectDefaultTemplate( item, itemIndex );
			OnSelectTemplate(e);
			return e.UIControl;
		}

		protected virtual void OnSelectTemplate(SelectTemplateEventArgs e)
		{
			if ( SelectTamplate != null )
				SelectTamplate(this, e);
		}

		public event SelectTemplateEventHandler SelectTamplate;
	}
	#endregion

	#region === SelectTemplateEventArgs ============================================ 
	public class SelectTemplateEventArgs : EventArgs
	{
		UIBaseListView	m_container;
		object			m_item;
		int				m_itemIndex;
		UIControl		m_uiControl;

		public SelectTemplateEventArgs(UIBaseListView container, object item, int itemIndex)
		{
			this.m_container = container;
			this.m_item = item;
			this.m_itemIndex = itemIndex;
			this.m_uiControl = null;
		}

		public UIBaseListView Container
		{
			get	{ return m_container; }
		}

		public object Item
		{
			get	{ return m_item; }
		}

		public int ItemIndex
		{
			get	{ return m_itemIndex; }
		}

		public UIControl UIControl
		{
			get { return m_uiControl; }
			// Handlers override the choice through this setter; whatever is left after all
			// handlers run is returned, possibly null.
			set { m_uiControl = value;}
		}
	}
	#endregion
}
