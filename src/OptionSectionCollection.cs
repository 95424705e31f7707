using System;
using System.Collections;
using System.Xml.Serialization;
using System.Drawing.Design;


namespace Renvaren.UIElements
{
	#region OptionSectionCollection class

    /// <summary>
    /// Represents a collection of <see cref="OptionSection"/> objects.
    /// </summary>
	public class OptionSectionCollection : CollectionBase, IUISerializable
	{
		#region Construct/Destruct
		/// <summary>
		/// The owner may be null, for example for a page that is not yet in a view. In that case no
		/// section events are raised.
		/// </summary>
		public OptionSectionCollection(UIOptionView owner)
		{
			this.m_owner = owner;
		}
		#endregion Construct/Destruct

        /// <summary>
        /// Gets the <see cref="UIOptionView"/> control that contains this collection.
        /// </summary>
		public UIOptionView Owner
		{
			get{ return( this.m_owner ); }
		}

		/// <summary>
		/// Sections keep pointing at this collection. Each item is re-attached to its own section's
		/// Items, so it picks up the new owner view.
		/// </summary>
		internal void SetOwner(UIOptionView owner)
		{
			this.m_owner = owner;
			foreach(OptionSection section in this)
			{
                foreach (object obj in section.Items)
                {
                    OptionItem item = (OptionItem)obj;
					item.SetParentCollection(section.Items);
				}
			}
			
		}

		#region Public Methods

        /// <summary>
        /// Adds a new OptionSection to collection.
        /// </summary>
        /// <param name="value">A <see cref="OptionSection"/> that represents a new item.</param>
		/// <returns>A value specifying the zero-based index of the newly added item.</returns>
		public int Add(OptionSection value)
		{
			return( List.Add(value) );
		}

        /// <summary>
        /// Inserts a new item with given text at the specified index in the collection.
        /// </summary>
        /// <param name="value">A <see cref="OptionSection"/> that represents a new item.</param>
        /// <param name="index">A zero-based index indicating the position the item inserted.</param>
		public void Insert(int index, OptionSection value)
		{
			List.Insert(index, value);
		}

		/// <summary>
        /// Removes item with given value from collection.
        /// </summary>
        /// <param name="value">An <see cref="OptionSection"/> representing an item to be removed.</param>
		public void Remove(OptionSection value)
		{
			List.Remove(value);
		}

		/// <summary>
        /// Returns  true  if the collection contains specified value.
        /// </summary>
        /// <param name="value">An <see cref="OptionSection"/> representing an item to locate.</param>
        /// <returns>true if the collection contains value; otherwise, false .</returns>
		public bool Contains(OptionSection value)
		{
			return( List.Contains(value) );
		}

		/// <summary>
		/// Returns the index within the collection of the specified item.
		/// </summary>
        /// <param name="value">An <see cref="OptionSection"/> representing item to locate.</param>
        /// <returns>The zero-based index of the first occurrence of specified item, if found; otherwise, -1.</returns>
		public int IndexOf(OptionSection value)
		{
			return( List.IndexOf(value) );
		}
		
		#endregion

        #region Public Indexer

        /// <summary>
        /// Represents an item at the specified indexed location in the collection.
        /// </summary>
		public OptionSection this[int index]
		{
			get
			{
				// Unlike OptionItemCollection, an out-of-range index returns null here rather than
				// an empty placeholder.
				if(index < 0 || index >= List.Count)
					return(null);
				return((OptionSection)InnerList[index]);
			}
			set
			{
				if(index >= 0 && index < List.Count)
					List[index] = value;
			}
		}

        /// <summary>
		/// Gets the <see cref="OptionSection"/> found with the specified name.
		/// </summary>
		/// <param name="name">Name of <see cref="OptionSection"/> to search for.</param>
		/// <returns><see cref="OptionSection"/> with the specified name.</returns>
		public OptionSection this[string name]
		{
			get
			{
				// The first section whose Name matches exactly is returned. A null name matches a
				// section whose Name is also null.
				for(int i = 0; i < this.Count; i++)
				{
					OptionSection section = InnerList[i] as OptionSection;

					if(section != null)
					{
					if(string.Equals(section.Name, name))
						return(section);
				}
				}

				return(null);
			}
			set
			{
				// Only the first match is replaced. If no name matches, the value is not added.
				for(int i = 0; i < this.Count; i++)
				{
					OptionSection section = InnerList[i] as OptionSection;

					if(section != null)
					{
					if(string.Equals(section.Name, name))
					{
						List[i] = value;
						return;
					}
				}
			}
		}
		}

        /// <summary>
        /// Gets the <see cref="OptionLabel"/> found with the specified name in all sections.
        /// </summary>
        /// <param name="name">Name of <see cref="OptionLabel"/> to search for.</param>
        /// <returns><see cref="OptionLabel"/> with the specified name.</returns>
        public OptionLabel FindItem(string name)
        {
            // Sections are searched in order and the first label found wins, so duplicate names in
            // later sections are never returned. Items is created for each section searched.
            for (int i = 0; i < this.Count; i++)
            {                
                OptionLabel item = this[i].Items[name];                
                if (item != null)
                    return (item);                
            }
            return (null);                
        }

        #endregion

		#region Overriden from CollectionBase

		protected override void OnInsertComplete(int index, object value)
		{
			OptionSection item = (OptionSection)value;
			if(item != null)
			{
				// The owner is set before the added event fires, so handlers see the section
				// attached.
				item.SetOwner(this);
				// Items built before the section joined a view are re-attached, as SetOwner does.
				if(this.m_owner != null)
					foreach(OptionItem child in item.Items)
						child.SetParentCollection(item.Items);
				if(this.m_owner != null)
					this.m_owner.OnSectionAdded(
						new UIOptionSectionEventArgs((OptionSection)value));
			}
			base.OnInsertComplete (index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OptionSection item = (OptionSection)value;
			if(item != null)
			{
				// The removed event fires while the section is still attached. It is detached only
				// afterwards.
				if(this.m_owner != null)
					this.m_owner.OnSectionRemoved(
						new UIOptionSectionEventArgs((OptionSection)value));
				item.SetOwner(null);
			}
			base.OnRemoveComplete (index, value);
		}

		/// <summary>
		/// CollectionBase.Clear does not call OnRemoveComplete for each entry. This loop raises
		/// removal for every section first.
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
			// Each section is read from and written to a "Section" element. Reading and writing
			// must use the same name.
			reader.ReadCollection(this, "Section", null);
		}

		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteCollection(this, name, "Section", false);
		}
		#endregion

		#region Private Data Members

		internal UIOptionView m_owner;

		#endregion Private Data Members
	}

	#endregion OptionSectionCollection class
}
