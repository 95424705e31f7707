/*
 * Read-only option row with a title, a secondary label string, an optional icon or image index,
 * and wrap and height settings kept as bits of the inherited m_flags. Most setters change state
 * only when the value differs. Text and layout changes then re-measure the row through
 * RefreshAutoHeight when AutoHeight is on, and otherwise only repaint. Height and AutoHeight
 * exclude each other. Changing and changed notifications reach the view through the parent
 * collection's Owner. The shared Empty instance is what OptionItemCollection's integer indexer
 * returns for an index out of range.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Renvaren.Drawing;
using System.Xml.Serialization;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents an read-only label in OptionView.
	/// </summary>
	public class OptionLabel : OptionItem
	{
		public OptionLabel() : base(null)
		{
			this.m_optionRowType = OptionLabelType.Default;
		}

		public OptionLabel(string title) : base(title)
		{
			this.m_optionRowType = OptionLabelType.Default;
		}

		/// <summary>
		/// Writes the row type and the secondary string straight into fields, so the refresh and
		/// repaint done by the property setters does not run here.
		/// </summary>
		public OptionLabel(OptionLabelType type, string title, string subtitle)
			: base(title)
		{
			this.m_optionRowType = type;
			this.m_subTitle = subtitle;
		}

		#region Design-Time

		#region Layout

        /// <summary>
        /// Gets or sets the type of the label row.
        /// </summary>
        [Category("Appearance")]
        [XmlAttribute]
        public OptionLabelType OptionLabelType
        {
            get { return m_optionRowType; }
            set
            {
                // A new row type can change the measured height, so with AutoHeight on the row is
                // re-measured; otherwise it is only repainted.
                if (m_optionRowType != value)
                {
                    m_optionRowType = value;
                    if ((this.m_flags &
                        InternalOptionItemFlags.AutoHeight) != 0)
                        this.RefreshAutoHeight();
                    else
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Found by name through the designer's ShouldSerialize/Reset convention; the Default type
        /// is left out of generated code, and ResetOptionLabelType restores it.
        /// </summary>
        protected virtual bool ShouldSerializeOptionLabelType()
        {
            return (OptionLabelType != OptionLabelType.Default);
        }


        public virtual void ResetOptionLabelType()
        {
            OptionLabelType = OptionLabelType.Default;
        }


		/// <summary>
		/// Indicates whether the <b>Icon</b> property has been set to a <see cref="Bitmap"/>.
		/// </summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HasIcon
		{
			// An icon with zero width counts as absent, the same as null.
			get { return( this.m_icon != null && this.m_icon.Width > 0 ); }
		}

        /// <summary>
        /// Gets or sets order of icon in parent control's image list.
        /// </summary>
        [Category("Appearance"), DefaultValue(-1)]
        [XmlAttribute]
        public int ImageIndex
        {
            get { return m_imageIndex; }
            set
            {
                // Compared as an int but stored in a short field; the -1 initializer of
                // m_imageIndex matches DefaultValue(-1).
                if (this.ImageIndex != value)
                {
                    this.m_imageIndex = (short)value;
                    this.Invalidate();
                }
            }
        }

		/// <summary>
		/// Retrieves or sets the image that is displayed on the control.
		/// </summary>
		[Category("Appearance")]
        public Bitmap Icon
		{
			get{ return( this.m_icon ); }
			set
			{
                // Reference comparison: assigning the same Bitmap instance does nothing, while any
                // other instance repaints.
                if ((object)this.m_icon != (object)value)
				{
                    this.m_icon = value;
					this.Invalidate();
				}
			}
		}

        protected virtual bool ShouldSerializeIcon()
        {
            return (m_icon != null);
        }


        public virtual void ResetIcon()
        {
            Icon = null;
        }
		#endregion Layout

		#region Appearance

		/// <summary>
		/// Gets or sets the label string associated with the control.
		/// </summary>
		[Category("Appearance"), DefaultValue("")]
        [XmlAttribute]
        public string Label
		{
			// Null reads back as an empty string, but the setter compares the raw field, so
			// assigning an empty string over null still counts as a change and refreshes.
			get{ return( this.m_subTitle == null ? String.Empty : this.m_subTitle ); }
			set
			{
				if(this.m_subTitle != value)
				{
					this.m_subTitle = value;
					if((this.m_flags & 
						InternalOptionItemFlags.AutoHeight) != 0)
						this.RefreshAutoHeight();
					else
						Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the label string associated with the control.
		/// </summary>
		[Browsable(false)]
		[Obsolete("Use property \"Label\" instead of \"SubTitle\"")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
		public string SubTitle
		{
			// Forwards to Label so both names share m_subTitle; it is hidden from the designer and
			// XML, so the value is persisted once.
			get{ return( this.Label ); }
			set{ this.Label = value; }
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
				if(this.WrapText != value)
				{
					// Clearing removes the bit and masks the result with ClearFlags, the pattern
					// every flag setter in these files follows.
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
		/// Determines, whether the label will automatically wrap.
		/// </summary>
		[Category("Behavior"), DefaultValue(false)]
		[Description("Wrap label string.")]
        [XmlAttribute]
        public bool WrapLabel
		{
			get { return( (this.m_flags & 
				InternalOptionItemFlags.WrapLabel) != 0); }
			set
			{
				if(this.WrapLabel != value)
				{
					if(value)
						this.m_flags |= InternalOptionItemFlags.WrapLabel;
					else
						this.m_flags &= (~(InternalOptionItemFlags.WrapLabel)) & InternalOptionItemFlags.ClearFlags;

					if((this.m_flags & 
						InternalOptionItemFlags.AutoHeight) != 0)
						this.RefreshAutoHeight();
					else
						this.Invalidate();
				}
			}
		}
		#endregion Appearance

		#region Behavior
		[Category("Behavior"), DefaultValue(false)]
		[Description("Automatically change row height according to content")]
        [XmlAttribute]
        public bool AutoHeight
		{
			get { return( (this.m_flags & 
				InternalOptionItemFlags.AutoHeight) != 0); }
			set
			{
				if(this.AutoHeight != value)
				{
					if(value)
						this.m_flags |= InternalOptionItemFlags.AutoHeight;
					else
						this.m_flags &= (~(InternalOptionItemFlags.AutoHeight)) & InternalOptionItemFlags.ClearFlags;
					// Unlike the other setters, any change here calls RefreshAutoHeight, whether
					// the flag was turned on or off.
					this.RefreshAutoHeight();
				}
			}
		}

		[Category("Appearance"), DefaultValue(-1)]
        [XmlAttribute]
        public int Height
		{
			get 
			{
				// Reports -1 unless a positive height was set explicitly; for example, after
				// Height = 0 UserDefinedHeight is clear and the getter returns -1.
				if((this.m_flags & 
					InternalOptionItemFlags.UserDefinedHeight) != 0)
					return(this.m_height); 
				return(-1);
			}
			set
			{
				if(this.m_height != value)
				{
					this.m_height = value;
					// Any assignment turns AutoHeight off and clears UserDefinedHeight first; only
					// a value above 0 sets UserDefinedHeight again. The whole view layout is then
					// updated rather than just repainting this row.
					this.m_flags &= (~(InternalOptionItemFlags.AutoHeight | InternalOptionItemFlags.UserDefinedHeight)) & InternalOptionItemFlags.ClearFlags;
					if(this.m_height > 0)
						this.m_flags |= InternalOptionItemFlags.UserDefinedHeight;
					this.UpdateViewlayout();
				}
			}
		}

		/// <summary>
		/// Shared sentinel with a null title; callers of OptionItemCollection's integer indexer
		/// must compare against Empty rather than null.
		/// </summary>
		public static readonly OptionLabel Empty = new OptionLabel(null);

		#endregion Behavior

		#endregion Design-Time

		#region Events

		/// <summary>
		/// Forwarded only when the label is in a collection that belongs to a view; a detached
		/// label drops the notification.
		/// </summary>
		protected virtual void OnItemChanging(
			UIOptionItemChangingEventArgs e)
		{
			if(this.ParentCollection != null)
			{
				if(this.ParentCollection.Owner != null)
					this.ParentCollection.Owner.OnItemChanging(e);
			}
		}

		/// <summary>
		/// Same routing as OnItemChanging, so a detached label raises no changed notification.
		/// </summary>
		protected virtual void OnItemChanged(UIOptionActionEventArgs e)
		{
			if(this.ParentCollection != null)
			{
				if(this.ParentCollection.Owner != null)
					this.ParentCollection.Owner.OnItemChanged(e);
			}
		}

		#endregion Events

		#region Private Data Members

		internal OptionLabelType m_optionRowType;
		internal Bitmap m_icon;
		internal short m_labelWidth, m_labelHeight;
		internal short m_textHeight;
        internal short m_imageIndex = -1;
 		private string m_subTitle;

		#endregion Private Data Members

	}

}
