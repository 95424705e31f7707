/*
 * Defines the event data for section add and remove notifications, and a section of the option
 * view that owns an item collection, row layout settings and a click event. A section is linked to
 * its OptionSectionCollection through SetOwner and reaches the view through its item collection.
 * Repaint and relayout requests go through that collection's Owner and do nothing while the
 * section is not attached to a view. Disposing a section disposes its items and drops both links.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	#region UIOptionSectionEventArgs
	/// <summary>
	/// Represents a <see cref="UIOptionView"/> Section's event structure.
	/// </summary>
	public class UIOptionSectionEventArgs
	{
		#region Construct/Destruct
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="element"><see cref="OptionSection"/>.</param>
		public UIOptionSectionEventArgs(OptionSection element)
		{
			this.m_item = element;
		}
		#endregion Construct/Destruct

		#region Public Properties
		/// <summary>
		/// Gets <see cref="OptionSection"/>.
		/// </summary>
		public OptionSection OptionSection
		{
			get{ return(this.m_item); }
		}
		#endregion Public Properties

		#region Private Data Members
		private OptionSection m_item;
		#endregion Private Data Members
	}
	#endregion UIOptionSectionEventArgs

	/// <summary>
	/// Represents a single item in the <see cref="OptionSectionCollection"/>.
	/// </summary>
	[Designer(typeof(Renvaren.UIElements.Design.OptionItemDesigner))]
	public class OptionSection : OptionItem
	{
		#region Construct/Destruct
		public OptionSection() : base(null)
		{
			this.m_optionRowType = OptionLabelType.Default;
		}
		public OptionSection(OptionLabelType type) : base(null)
		{
			this.m_optionRowType = type;
		}

		#region Events

		public event UIOptionActionEventArgsHandler ItemClicked;
		internal void OnItemClick(OptionLabel item)
		{
            // The sender is read from the owning section collection's Owner, so the section must
            // have been added to a collection before any handler is attached.
            if (this.ItemClicked != null)
            {
                this.ItemClicked(this.m_section.Owner, new UIOptionActionEventArgs(item));
            }
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(m_items != null)
				{
					// Items are disposed from last to first and the collection is cleared before
					// both links are dropped.
					for(int i = m_items.Count - 1;i >= 0;i--)
						m_items[i].Dispose();
					m_items.Clear();
				}
			}
			this.m_items = null;
			this.m_section = null;
			base.Dispose (disposing);
		}
		/// <summary>
		/// Records the collection only; nothing is inserted, so the section still has to be added
		/// for the collection to hold it.
		/// </summary>
		public OptionSection(OptionSectionCollection owner) : base(null)
		{
			this.SetOwner(owner);
		}
		internal void SetOwner(OptionSectionCollection section)
		{
			this.m_section = section;
		}
		/// <summary>
		/// Does not call the base implementation; asks the view to repaint just this section, and
		/// does nothing when the item collection is missing or detached.
		/// </summary>
		public override void Invalidate()
		{
			if(this.m_items != null && this.m_items.Owner != null)
				this.m_items.Owner.Invalidate(this);
		}
		#endregion Construct/Destruct

		#region Public Properties

		/// <summary>
		/// Gets the <see cref="OptionSectionCollection"/>.
		/// </summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OptionSectionCollection Owner
		{
			get{ return( this.m_section ); }
		}

		/// <summary>
		/// Determines, whether the text will automatically wrap.
		/// </summary>
		[Category("Behavior"), DefaultValue(false)]
		[Description("Wrap text string.")]
        [XmlAttribute]
        public bool WrapText
		{
			get { return( (this.m_flags & 
				InternalOptionItemFlags.WrapText) != 0); }
			set
			{
				// Same flag pattern as the label rows: on a change the row is re-measured when
				// AutoHeight is on, otherwise repainted.
				if(this.WrapText != value)
				{
					if(value)
						this.m_flags |= InternalOptionItemFlags.WrapText;
					else
						this.m_flags &= (~(InternalOptionItemFlags.WrapText)) & InternalOptionItemFlags.ClearFlags;

					if((this.m_flags & 
						InternalOptionItemFlags.AutoHeight) != 0)
						this.RefreshAutoHeight();
					else
						this.Invalidate();
				}
			}
		}

		/// <summary>
		/// This property specifies a text alignment of list items.
		/// </summary>
		[Category("Appearance")]
		[XmlIgnore]
		public virtual Alignment TextAlignment
		{
			get{ return(this.m_textAlignment); }
			// Excluded from XML by XmlIgnore; the Left | Top default comes from the field
			// initializer.
			set
			{
				if(this.m_textAlignment != value)
				{
					this.m_textAlignment = value;
					this.Invalidate();
				}
			}
		}

		#region LabelIndent

        /// <summary>
        /// Gets or sets the type of the section row.
        /// </summary>
        [Category("Appearance")]        
        [XmlAttribute]
        public OptionLabelType OptionLabelType
        {
            get { return m_optionRowType ; }
            set
            {
                // Unlike the label's version, a change here only repaints and never triggers an
                // auto-height refresh.
                if ( m_optionRowType != value)
                {
                    m_optionRowType = value;                    
                    Invalidate();
                }
            }
        }

        protected virtual bool ShouldSerializeOptionLabelType()
        {
            return (OptionLabelType != OptionLabelType.Default);
        }


        public virtual void ResetOptionLabelType()
        {
            OptionLabelType = OptionLabelType.Default;
        }

		/// <summary>
		/// Reperesents label cell width.
		/// </summary>
        [Category("Appearance")]
        [XmlAttribute]
        public int LabelCellWidth
		{
			get{ return(m_LabelWidth); }
			set
			{
				if(m_LabelWidth != value)
				{
					m_LabelWidth = value;
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Written only when the width differs from Constants.DPIScaleX(60), not from the raw 60 of
        /// the field initializer.
        /// </summary>
        protected Boolean ShouldSerializeLabelCellWidth()
        {
            return(m_LabelWidth != Constants.DPIScaleX(60));
        }
		#endregion LabelWidth

		#region Spacing

        /// <summary>
        /// Gets or sets the space between two items, measured in pixels.
        /// </summary>
		[Category("Appearance"), DefaultValue(0)]
		[XmlAttribute]
		public int Spacing
		{
			get{ return(this.m_spacing); }
			set
			{
				if(value != this.m_spacing)
				{
					// Spacing moves every row that follows, so the whole view lays out again
					// rather than repainting this section; a detached section only stores the
					// value.
					this.m_spacing = value;
					if(this.m_items != null && this.m_items.Owner != null)
						this.m_items.Owner.UpdateLayout();
				}
			}
		}
		#endregion Spacing

		/// <summary>
		/// Gets the collection of all items in the <see cref="UIOptionView"/>.
		/// </summary>
		[Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public OptionItemCollection Items
		{
			get 
			{
				// Created on first access with this section as owner, which lets the items reach
				// the view through the section collection.
				if(this.m_items == null)
					this.m_items = new OptionItemCollection(this);
				return(this.m_items); 
			}
		}




		#endregion Public Properties

		#region Private Data Members

		internal int m_LabelWidth = 60;
		private OptionSectionCollection m_section;
		private OptionItemCollection m_items;
		private OptionLabelType m_optionRowType;
		private int m_spacing;
		private Alignment m_textAlignment = Alignment.Left | Alignment.Top;

		#endregion Private Data Members
	}
}
