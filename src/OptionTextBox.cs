/*
 * An option row whose value is edited in place by a hidden UITextBox serving as its right-hand
 * element. Selecting the row turns on EditMode, which shows, fills and focuses the box. Leaving
 * edit mode writes the box text back through Text, raising the view's changing and changed events,
 * and hides the box again. Outside edit mode the row shows its title, masked when a password
 * character is set, and draws the box only to show its default text.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a text input item in <see cref="UIOptionView"/>.
	/// </summary>
	public class OptionTextBox : OptionLabel
	{
		#region Construct/Destruct
		public OptionTextBox()
		{
		}
		#endregion
		[XmlIgnore]
		public bool EditMode
		{
			get{ return( (this.m_flags & InternalOptionItemFlags.EditMode)
				== InternalOptionItemFlags.EditMode ); }
			set
			{
				if(value != this.EditMode)
				{
					UITextBox elm = (UITextBox)this.RightControl;
					// Edit mode starts only on an enabled row; a true value on a disabled row
					// takes the leaving path below, which commits the box text if the box is
					// visible.
					if(value && this.Enabled)
					{
						this.m_flags |= InternalOptionItemFlags.EditMode;

						if(elm != null)
						{
							// Gives the box its parent's container when it has none yet, so it can
							// be shown and focused.
							if(elm.m_control == null && elm.m_parent != null &&
								elm.m_parent.m_control != null)
								elm.SetContainer(elm.m_parent.m_control, elm.m_parent);
							((UIRectangle)elm).ResetFlags(ElementInternalFlags.Template);
							elm.Text = this.m_title;
							// The caret goes after the copied title, and multiline follows
							// WrapText.
							elm.SelectionStart = elm.Text.Length;
							elm.Multiline = this.WrapText;
							elm.Visible = true;
							elm.Focus();
						}
					}
					else
					{
						this.m_flags &= (~InternalOptionItemFlags.EditMode) & InternalOptionItemFlags.ClearFlags;
						if(elm != null)
						{
							if(elm.ElementIsVisible)
							{
								// Commits through the Text setter, so handlers may cancel or
								// replace the edited text.
								this.Text = elm.Text;
								((UIRectangle)elm).SetFlags(ElementInternalFlags.Template);
								elm.Visible = false;
								elm.Parent.Focus();
								if((this.m_flags & 
									(InternalOptionItemFlags.AutoHeight)) != 0)
								{
									UIOptionView parent = 
										(UIOptionView)elm.Parent;
									if(parent != null)
									{
										// With AutoHeight on, the view re-measures the row; a true
										// result marks it with RecalculateCtrl, and the method
										// returns without the Invalidate below.
										if(parent.RecalculateAutoSizes(this))
											this.m_flags |= InternalOptionItemFlags.RecalculateCtrl;
										return;
									}
								}
							}
						}
					}
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the character used to mask characters of
		/// a password in a text box control.
		/// </summary>
		/// <value>The character to display instead of the text.</value>
		[Category("Behavior"), DefaultValue('\0')]
		[Description("Indicates the character to display for password input.")]
        [XmlAttribute]
        public char PasswordChar
		{
			// Reads and writes the element directly, so the right-hand element must already exist.
			get{ return( ((UITextBox)this.RightControl).PasswordChar ); }
			set{ 
				((UITextBox)this.RightControl).PasswordChar = value;
			    this.Invalidate();
			}
		}

		internal override string DisplayText 
		{
			get{ UITextBox txt = (UITextBox)this.RightControl;
				// Always six mask characters regardless of length, so the title's length is
				// hidden; for example, "secret123" with '*' shows "******", while an empty title
				// is shown unmasked.
				if(txt != null && txt.PasswordChar != 0 && this.m_title != null && this.m_title.Length > 0)
					return(new String(txt.PasswordChar,6));
				return(this.m_title); }
		}

		/// <summary>
		/// Gets or sets the current text in the text string of parent OptionItem.
		/// </summary>
		[XmlAttribute]
        public override string Text
		{
			get{ UITextBox txt = (UITextBox)this.RightControl; 
				// While editing, returns the live box text instead of the committed m_title.
				return(txt != null && this.EditMode ? txt.Text : 
				(this.m_title != null ? this.m_title : String.Empty)); }
			set
			{
				// Compared before handlers run; the possibly substituted value is stored and
				// pushed into the box, then the row is re-measured or repainted, then the changed
				// event is raised.
				if(this.m_title != value)
				{
					UIOptionItemChangingEventArgs args
						= new UIOptionItemChangingEventArgs(this,
						this.m_title, value);
					this.OnItemChanging(args);
					if(args.Cancel)
						return;
					
					value = (string)args.NewValue;
					this.m_title = value;
					
					UITextBox txt = (UITextBox)this.RightControl; 
					if(txt != null)
						txt.Text = value;

					if((this.m_flags & 
						InternalOptionItemFlags.AutoHeight) != 0)
						this.RefreshAutoHeight();
					else
						this.Invalidate();
					this.OnItemChanged(new UIOptionActionEventArgs(this));
				}
			}
		}

		/// <summary>
		/// Gets text box element.
		/// </summary>
		public UITextBox TextBoxElement
		{
			get{ return((UITextBox)this.RightControl); }
		}

		[DefaultValue("")]
		[XmlAttribute]
        public string DefaultText
		{
			get
			{
				UITextBox txt = (UITextBox)this.RightControl; 
				// Null when no element exists, although DefaultValue declares an empty string.
				return(txt != null ? txt.DefaultText : null);
			}
			set
			{
				UITextBox txt = (UITextBox)this.RightControl; 
				if(txt != null)
					txt.DefaultText = value;
			}
		}

		#region Overriden from OptionLabel

		protected override UIElement OnCreateElement()
		{
			UITextBox txt = new UITextBox();

			// Created hidden and borderless; only its focused brush has a border and a white
			// background while editing.
			txt.Visible = false;
			txt.BorderThickness = 0;
			txt.Padding = new Thickness(2,0);
			txt.BackColor = Color.Transparent;

			txt.DefaultTextColor = Color.DarkGray;

			UIBrush brush = txt.FocusedBackground;
			brush.BorderThickness = 1;
			brush.BackColor = Color.White;
			brush.BorderColor = Color.DarkGray;

			txt.Multiline = false;
			txt.EnableScroll = false;
			txt.Font = null;

			int bd = txt.BorderThickness;
			Thickness p = txt.Padding;

			// Extends the stretched box outward by border plus padding on each side; with
			// BorderThickness set to 0 above, each side is just the negated padding.
			Thickness pad = new Thickness(-(bd + p.Left), -(bd + p.Top), 
				-(bd + p.Right), -(bd + p.Bottom));

			txt.Layout = new ElementLayout(HAlignment.Stretch, 
				VAlignment.Stretch, pad, Size.Empty);

			return( txt );
		}

		protected internal override void OnSelectionChanged(bool bSelected)
		{
			// Selecting the row starts editing, and deselecting commits the text and hides the
			// box.
			this.EditMode = bSelected;
		}

		protected internal override void DrawRightControl(
			UIPaintEventArgs e, Rectangle rect,	Point pos)
		{
			// The box is drawn only while editing, or to show DefaultText when the text is empty.
			if(this.EditMode || (String.IsNullOrEmpty(this.Text) && !String.IsNullOrEmpty(this.DefaultText)))
				base.DrawRightControl(e, rect, pos);
		}

		#endregion
	}
}
