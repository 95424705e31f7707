using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Drawing.Design;


namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a collection of <see cref="OptionLabel"/> objects.
	/// </summary>
	[Editor(typeof(Renvaren.UIElements.Design.OptionItemCollectionEditor), typeof(UITypeEditor))]
	public class OptionItemCollection : CollectionBase, IUISerializable
	{
		#region Construct/Destruct

		/// <summary>
		/// The owner may be null. Sections and Owner then return null, and inserting or removing
		/// items raises no view events.
		/// </summary>
		public OptionItemCollection(OptionSection owner)
		{
			this.m_section = owner;
		}

		#endregion Construct/Destruct

		#region Public Properties

		/// <summary>
		/// Gets all option sections of template.
		/// </summary>
		public OptionSectionCollection Sections
		{
			get {
				if (this.m_section == null)
					return(null);
				return(this.m_section.Owner);
			}
		}

		/// <summary>
		/// Gets the <see cref="UIOptionView"/> control that contains this collection.
		/// </summary>
		public UIOptionView Owner
		{
			get {
				if (this.m_section == null || this.m_section.Owner == null)
					return(null);
				return(this.m_section.Owner.m_owner);
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Adds a new option item to collection.
		/// </summary>
        /// <param name="value">A <see cref="OptionLabel"/> that represents a new item.</param>
		/// <returns>A value specifying the zero-based index of the newly added item.</returns>
		public int Add(OptionLabel value)
		{
			return( List.Add(value) );
		}

		/// <summary>
		/// Inserts a new item with given text at the specified index in the collection.
		/// </summary>
        /// <param name="value">A <see cref="OptionLabel"/> that represents a new item.</param>
		/// <param name="index">A zero-based index indicating the position the item inserted.</param>
		public void Insert(int index, OptionLabel value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Removes item with given value from collection.
		/// </summary>
		/// <param name="value">An <see cref="OptionLabel"/> representing an item to be removed.</param>
		public void Remove(OptionLabel value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// Returns  true  if the collection contains specified value.
		/// </summary>
		/// <param name="value">An <see cref="OptionLabel"/> representing an item to locate.</param>
		/// <returns>true if the collection contains value; otherwise, false .</returns>
		public bool Contains(OptionLabel value)
		{
			return( List.Contains(value) );
		}

		/// <summary>
		/// Returns the index within the collection of the specified item.
		/// </summary>
		/// <param name="value">An <see cref="OptionLabel"/> representing item to locate.</param>
		/// <returns>The zero-based index of the first occurrence of specified item, if found; otherwise, -1.</returns>
		public int IndexOf(OptionLabel value)
		{
			return( List.IndexOf(value) );
		}
		#endregion

		#region Public Indexer

        /// <summary>
        /// Represents an item at the specified indexed location in the collection.
        /// </summary>
        public OptionLabel this[int index]
		{
			get
			{
				// An out-of-range index returns the shared OptionLabel.Empty instance instead of
				// throwing, so callers always receive a non-null label.
				if(index < 0 || index >= List.Count)
					return(OptionLabel.Empty);
				return((OptionLabel)InnerList[index]);
			}
			set
			{
				// An out-of-range index is ignored. Nothing is added or replaced.
				if(index >= 0 && index < List.Count)
					List[index] = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="OptionLabel"/> found with the specified name.
		/// </summary>
		/// <param name="name">Name of <see cref="OptionLabel"/> to search for.</param>
		/// <returns><see cref="OptionLabel"/> with the specified name.</returns>
		public OptionLabel this[string name]
		{
			get
			{
				// The first label whose Name matches exactly (case-sensitive) is returned. A null
				// name matches a label whose Name is also null.
				for(int i = 0; i < this.Count; i++)
				{
					OptionLabel opt = InnerList[i] as OptionLabel;
					if(opt != null)
					{
						if(string.Equals(opt.Name, name))
							return(opt);
					}
				}

				return(null);
			}
			set
			{
				// Only the first matching label is replaced. If no name matches, nothing happens
				// and the value is not added.
				for(int i = 0; i < this.Count; i++)
				{
					OptionLabel opt = InnerList[i] as OptionLabel;
					if(opt != null)
					{
						if(string.Equals(opt.Name, name))
						{
							List[i] = value;
							return;
						}
					}
				}
			}
		}
		#endregion

		#region Overriden from CollectionBase

		protected override void OnInsertComplete(int index, object value)
		{
			OptionLabel item = (OptionLabel)value;
			if(item != null)
			{
				// The parent collection is set before the added event fires, so handlers see the
				// item already attached.
				item.SetParentCollection(this);
				if(this.Owner != null)
					this.Owner.OnItemAdded(new UIOptionItemEventArgs(item, this.Sections));
			}
			base.OnInsertComplete (index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OptionLabel item = (OptionLabel)value;
			if(item != null)
			{
				// The removed event fires while the item is still attached. It is detached only
				// afterwards.
				if(this.Owner != null)
					this.Owner.OnItemRemoved(new UIOptionItemEventArgs(item, this.Sections));
				item.SetParentCollection(null);
			}
			base.OnRemoveComplete (index, value);
		}

		/// <summary>
		/// CollectionBase.Clear does not call OnRemoveComplete for each entry. This loop raises
		/// removal for every item before the inner list is emptied.
		/// </summary>
		protected override void OnClear()
		{
			for(int i = 0; i < this.Count; i++)
				this.OnRemoveComplete(i, this[i]);
			base.OnClear();
		}

		#endregion

		#region IUISerializable Members

		public void ReadXml(UIReader reader)
		{
			// Each item is read from and written to an "OptionItem" element. Reading and writing
			// must use the same name.
			reader.ReadCollection(this, "OptionItem", null);
		}

		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteCollection(this, name, "OptionItem", false);
		}

		#endregion

		#region Private Data Members

		internal OptionSection m_section;

		#endregion Private Data Members
	}
}
