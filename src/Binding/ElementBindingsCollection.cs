using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Renvaren.UIElements.Binding
{
	/// <summary>
	/// The bindings of one element, at most one for each element property.
	/// </summary>
	[TypeConverter(typeof(Renvaren.UIElements.Design.Binding.ElementBindingsConverter))]
	[Editor(typeof(Renvaren.UIElements.Design.Binding.ElementBindingsEditor), typeof(UITypeEditor))]
	public class ElementBindingsCollection : BaseCollection
	{
		private ArrayList m_list = new ArrayList();
		private IBindableElement m_element;

		public ElementBindingsCollection(IBindableElement element)
		{
			m_element = element;
		}

		/// <summary>
		/// The element whose properties these bindings set.
		/// </summary>
		public IBindableElement BindableElement
		{
			get { return m_element; }
		}

		protected override ArrayList List
		{
			get { return m_list; }
		}

		public ElementBinding this[int index]
		{
			get { return (ElementBinding)m_list[index]; }
		}

		/// <summary>
		/// The binding of the named element property, or null; the name is not case sensitive.
		/// </summary>
		public ElementBinding this[string propertyName]
		{
			get
			{
				foreach (ElementBinding binding in m_list)
				{
					if (string.Compare(binding.PropertyName, propertyName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						return binding;
				}
				return null;
			}
		}

		/// <summary>
		/// Occurs when a binding is added or removed, or the collection is cleared (Refresh).
		/// </summary>
		public event CollectionChangeEventHandler CollectionChanged;

		protected virtual void OnCollectionChanged(CollectionChangeEventArgs e)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}

		/// <summary>
		/// Adds a binding; a binding of the same property is replaced.
		/// </summary>
		public void Add(ElementBinding binding)
		{
			if (binding == null)
				throw new ArgumentNullException("binding");
			if (binding.BindableElement != null && binding.BindableElement != m_element)
				throw new ArgumentException("The binding already belongs to another element.", "binding");
			ElementBinding existing = this[binding.PropertyName];
			if (existing != null)
				Remove(existing);
			binding.SetBindableElement(m_element);
			m_list.Add(binding);
			OnCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, binding));
		}

		public ElementBinding Add(string propertyName, string dataMember)
		{
			ElementBinding binding = new ElementBinding(propertyName, dataMember);
			Add(binding);
			return binding;
		}

		public void Remove(ElementBinding binding)
		{
			if (binding != null && m_list.Contains(binding))
			{
				m_list.Remove(binding);
				binding.SetBindableElement(null);
				OnCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, binding));
			}
		}

		/// <summary>
		/// Removes the binding of the named element property, if there is one.
		/// </summary>
		public void Remove(string propertyName)
		{
			Remove(this[propertyName]);
		}

		public void Clear()
		{
			if (m_list.Count > 0)
			{
				ElementBinding[] bindings = (ElementBinding[])m_list.ToArray(typeof(ElementBinding));
				m_list.Clear();
				foreach (ElementBinding binding in bindings)
					binding.SetBindableElement(null);
				OnCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
			}
		}

		/// <summary>
		/// Rebinds every binding to the element's current BindingContext and DataContext. The
		/// element calls this when either of them changes.
		/// </summary>
		public void UpdateBindings()
		{
			for (int i = 0; i < m_list.Count; i++)
				((ElementBinding)m_list[i]).UpdateBinding();
		}
	}
}
