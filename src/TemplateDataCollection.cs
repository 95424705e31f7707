using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The list view's data list as seen by its row templates. Each template gets its own
	/// CurrencyManager on this collection, so moving it to a row leaves the list view's own
	/// position alone. Items, item properties and list changes are those of the wrapped list.
	/// </summary>
	internal class TemplateDataCollection : IBindingList, ITypedList, IDisposable
	{
		private IList m_list;
		private IBindingList m_bindingList;

		public TemplateDataCollection(IList list)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			m_list = list;
			m_bindingList = list as IBindingList;
			if (m_bindingList != null)
				m_bindingList.ListChanged += new ListChangedEventHandler(OnSourceListChanged);
		}

		/// <summary>
		/// Stops following the wrapped list; the collection is empty afterwards.
		/// </summary>
		public void Dispose()
		{
			if (m_bindingList != null)
				m_bindingList.ListChanged -= new ListChangedEventHandler(OnSourceListChanged);
			m_bindingList = null;
			m_list = ArrayList.ReadOnly(new ArrayList());
		}

		private void OnSourceListChanged(object sender, ListChangedEventArgs e)
		{
			OnListChanged(e);
		}

		protected virtual void OnListChanged(ListChangedEventArgs e)
		{
			if (ListChanged != null)
				ListChanged(this, e);
		}

		#region IList

		public object this[int index]
		{
			get { return m_list[index]; }
			set { m_list[index] = value; }
		}

		public int Add(object value)
		{
			return m_list.Add(value);
		}

		public void Clear()
		{
			m_list.Clear();
		}

		public bool Contains(object value)
		{
			return m_list.Contains(value);
		}

		public int IndexOf(object value)
		{
			return m_list.IndexOf(value);
		}

		public void Insert(int index, object value)
		{
			m_list.Insert(index, value);
		}

		public void Remove(object value)
		{
			m_list.Remove(value);
		}

		public void RemoveAt(int index)
		{
			m_list.RemoveAt(index);
		}

		public bool IsFixedSize
		{
			get { return m_list.IsFixedSize; }
		}

		public bool IsReadOnly
		{
			get { return m_list.IsReadOnly; }
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		public bool IsSynchronized
		{
			get { return m_list.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return m_list.SyncRoot; }
		}

		public void CopyTo(Array array, int index)
		{
			m_list.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		#endregion

		#region IBindingList

		/// <summary>
		/// Raised when the wrapped binding list changes, with this collection as sender.
		/// </summary>
		public event ListChangedEventHandler ListChanged;

		public bool AllowNew
		{
			get { return m_bindingList != null && m_bindingList.AllowNew; }
		}

		public bool AllowEdit
		{
			get { return m_bindingList != null ? m_bindingList.AllowEdit : !m_list.IsReadOnly; }
		}

		public bool AllowRemove
		{
			get { return m_bindingList != null && m_bindingList.AllowRemove; }
		}

		public bool SupportsChangeNotification
		{
			get { return m_bindingList != null && m_bindingList.SupportsChangeNotification; }
		}

		public bool SupportsSearching
		{
			get { return m_bindingList != null && m_bindingList.SupportsSearching; }
		}

		public bool SupportsSorting
		{
			get { return m_bindingList != null && m_bindingList.SupportsSorting; }
		}

		public bool IsSorted
		{
			get { return m_bindingList != null && m_bindingList.IsSorted; }
		}

		public PropertyDescriptor SortProperty
		{
			get { return m_bindingList != null ? m_bindingList.SortProperty : null; }
		}

		public ListSortDirection SortDirection
		{
			get { return m_bindingList != null ? m_bindingList.SortDirection : ListSortDirection.Ascending; }
		}

		public object AddNew()
		{
			if (m_bindingList == null)
				throw new NotSupportedException();
			return m_bindingList.AddNew();
		}

		public void AddIndex(PropertyDescriptor property)
		{
			if (m_bindingList != null)
				m_bindingList.AddIndex(property);
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
			if (m_bindingList != null)
				m_bindingList.RemoveIndex(property);
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			if (m_bindingList == null)
				throw new NotSupportedException();
			m_bindingList.ApplySort(property, direction);
		}

		public void RemoveSort()
		{
			if (m_bindingList == null)
				throw new NotSupportedException();
			m_bindingList.RemoveSort();
		}

		public int Find(PropertyDescriptor property, object key)
		{
			if (m_bindingList == null)
				throw new NotSupportedException();
			return m_bindingList.Find(property, key);
		}

		#endregion

		#region ITypedList

		/// <summary>
		/// The item properties of the wrapped list, so a typed list binds by its item type even while
		/// it is empty.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return ListBindingHelper.GetListItemProperties(m_list, listAccessors);
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return ListBindingHelper.GetListName(m_list, listAccessors);
		}

		#endregion
	}
}
