/*
 * A check-box option row whose check is exclusive among radio rows of the same item collection,
 * with flags asking the host to go back a page or copy its text to the parent page. When the row
 * is in a collection, checking raises the view's changing event, which may cancel or replace the
 * new value. It then walks the sibling rows to update their right-hand buttons and raises the
 * changed event. The right-hand element is a right-aligned UIRadioButton built in OnCreateElement.
 */
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a radio button item of <see cref="UIOptionView"/>.
	/// </summary>
	public class OptionRadioBox : OptionCheckBox
	{
		#region Construct/Destruct
		public OptionRadioBox()
		{

		}
		#endregion
		#region Design-Time

		#region Behavior

		/// <summary>
		/// Determines, whether the page moves back after checking of this item.
		/// </summary>
		[Category("Behavior"), DefaultValue(false)]
		[Description("Open previous page after click.")]
        [XmlAttribute]
        public bool AutoBackOnPrevPage
		{
			// True only when the AutoBack bit is set; the setter writes the bit every time and
			// neither repaints nor raises events, as do the two flag properties below.
			get { return( ( this.m_flags &
				InternalOptionItemFlags.AutoBack) == 
				InternalOptionItemFlags.AutoBack ); }
			set
			{
				if(value)
					this.m_flags |= InternalOptionItemFlags.AutoBack;
				else
					this.m_flags &= (~(InternalOptionItemFlags.AutoBack)) & InternalOptionItemFlags.ClearFlags;
					
			}
		}
		
		/// <summary>
		/// Determines, whether the 'Text' value will be set as a page's
		/// 'Label' value after checking
		/// </summary>
		[Category("Behavior"), DefaultValue(false)]
		[Description("This 'Text' value will be set as parent's 'Label'.")]
        [XmlAttribute]
        public bool ModifyParentsLabel
		{
			get { return( ( this.m_flags &
				InternalOptionItemFlags.AutoSetLabel) == 
				InternalOptionItemFlags.AutoSetLabel ); }
			set
			{
				if(value)
					this.m_flags |= InternalOptionItemFlags.AutoSetLabel;
				else
					this.m_flags &= (~(InternalOptionItemFlags.AutoSetLabel)) & InternalOptionItemFlags.ClearFlags;
			}
		}
		
		/// <summary>
		/// Determines, whether the 'Text' value will be set as a page's
		/// 'Text' value after checking
		/// </summary>
		[Category("Behavior"), DefaultValue(false)]
		[Description("This 'Text' value will be set as parent's 'Text'.")]
        [XmlAttribute]
        public bool ModifyParentsText
		{
			get { return( ( this.m_flags &
				InternalOptionItemFlags.AutoSetText) == 
				InternalOptionItemFlags.AutoSetText ); }
			set
			{
				if(value)
					this.m_flags |= InternalOptionItemFlags.AutoSetText;
				else
					this.m_flags &= (~(InternalOptionItemFlags.AutoSetText)) & InternalOptionItemFlags.ClearFlags;
			}
		}
		
		#endregion Behavior
		
		#endregion Design-Time

		#region Overriden from OptionCheckBox
        [XmlIgnore]
        public override bool Checked
		{
			get{ return( base.Checked ); }
			set
			{
                bool oldChecked = this.Checked;
                if (oldChecked != value)
				{
					// Detached rows skip events and exclusivity and store the value through the
					// base class; attached rows write it only to the right-hand buttons.
					if(this.ParentCollection != null)
                    {                        
                        UIOptionItemChangingEventArgs args
                            = new UIOptionItemChangingEventArgs(
                            this, oldChecked, value);
                        this.OnItemChanging(args);
                        if (args.Cancel) return;
                        // A changing handler may substitute a different value, which is used from
                        // here on.
                        value = (bool)args.NewValue;

                        // Exclusivity covers only OptionRadioBox rows in this one collection whose
                        // right control is a UIButton; check boxes and switches there are
                        // untouched. Example: with rows A, B and C and B pressed, checking C sets
                        // B's button Check to false and C's to true.
                        for (int i = 0; i < this.ParentCollection.Count; i++)
                        {
                            OptionLabel label = this.ParentCollection[i];
                            if (label is OptionRadioBox)
                            {
                                UIElement elm = label.RightControl;
                                if (elm != null && elm is UIButton)
                                {
                                    if (label != this)
                                    {
                                        if (((UIButton)elm).IsPressed)
                                        {
                                            ((UIButton)elm).Check = false;
                                            label.Invalidate();
                                        }
                                    }
                                    else
                                    {
                                        ((UIButton)elm).Check = value;
                                        label.Invalidate();
                                    }
                                }
                            }
                        }

                        this.OnItemChanged(new UIOptionActionEventArgs(this));
                    }
                    else
                        base.Checked = value;

                    this.Invalidate();
				}
			}
		}
		/// <summary>
		/// Builds a fixed-size, non-focusable radio button with its glyph on the right. It is sized
		/// to the checked image, or to the default size, plus border and padding, and placed
		/// centred at the right of the row with no margin.
		/// </summary>
		protected override UIElement OnCreateElement()
		{
			UIRadioButton elm = new UIRadioButton();

			elm.CheckAlign = Alignment.Right;
			elm.IsFocusable = false;
			elm.AutoSize = false;

			Size sz = elm.CheckedButtonImage != null ? 
				elm.CheckedButtonImage.Size : elm.DefaultSize;
			elm.AddBorderAndPadding(ref sz);

			elm.FocusedBackground.BorderThickness = 0;
			elm.Layout = new ElementLayout(HAlignment.Right,
				VAlignment.Center, Thickness.Empty, sz);

			return(elm);
		}
		#endregion
	}
}
