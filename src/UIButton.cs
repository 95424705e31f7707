using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

#pragma warning disable 1591
namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a Windows button control.
	/// </summary>
    [DefaultEvent("Click")]
    public class UIButton : UILabel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UIButton"/> class.
        /// </summary>
		public UIButton()
			: this(null, null)
		{ }

        /// <summary>
        /// Theme-aware constructor; the public parameterless constructor passes a null style and
        /// name through to it.
        /// </summary>
        internal UIButton(Themes.UIStyle style, string name)
            : base(style, name)
        {
            m_layoutRules = LayoutBehaviorRules.MoveableAndSizeable;
        }

       internal override ElementInternalFlags DefaultFlags()
        {
            return ElementInternalFlags.IsFocusable | ElementInternalFlags.ClipContent | ElementInternalFlags.IsTabStop;
        }

		protected internal override Size DefaultSize
		{
			get { return new Size(75, 22); }
		}

		#region pressed background
		/// <summary>
		/// Define background brush for pressed button
		/// </summary>
		[Category("Appearance - Focused/Disabled/Pressed")]
		[Description("Define background brush for pressed button")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIBrush PressedBackground
		{
			get
			{
				return GetClonedBackground(m_baseAppearance.Pressed, ElementState.Pressed);
			}
		}

		virtual protected bool ShouldSerializePressedBackground()
		{
			return m_baseAppearance.ShouldSerializeBrush(ElementState.Pressed);
		}

		public void ResetPressedBackground()
		{
			ResetBackground(ElementState.Pressed);
		}
		#endregion pressed background

		/// <summary>
		/// Gets or sets pressed style parameters.
		/// </summary>
		[Category("Appearance - Focused/Disabled/Pressed")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIText PressedText
		{
			get
			{
				return GetClonedText(m_baseAppearance.Pressed, ElementState.Pressed);
			}
			set
			{
				SetClonedText(ElementState.Pressed, value);
			}
		}

		virtual protected bool ShouldSerializePressedText()
		{
			return m_baseAppearance.TextChanged(ElementState.Pressed);
		}

		public void ResetPressedText()
		{
			if (PressedText != null)
				PressedText.Reset();
		}

		///<summary>
		///Gets or sets the image that is displayed on the pressed button element.
		///</summary>
		[Category("Appearance - Focused/Disabled/Pressed")]
		[Description("Gets or sets the image that is displayed on the pressed button element.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIIcon PressedImage
		{
			get
			{
				return GetUIIcon(ElementState.Pressed);
			}
		}

		virtual protected bool ShouldSerializePressedImage()
		{
			if (m_stateImages == null)
				return false;
			return m_stateImages.ShouldSerializeIcon(ElementState.Pressed);
		}

		public void ResetPressedImage()
		{
			if (m_stateImages != null)
				m_stateImages.ResetIcon(ElementState.Pressed, new EventHandler(OnStateIconPropertyChanged));
		}

		/// <summary>
		/// Checks if a button is on screen pressed, not if it has IsPressedFlag set !
        /// Also this is not always equal to the Check property, because a BUtton may be pressed down by a mouse button but
        /// its check state may not change to true.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPressed
		{
            get { return HasFlags(ElementInternalFlags.Pressed); }
        }

        /// <summary>
        /// Sets or resets the checked state and notifies view if it changed.
        /// </summary>
		[XmlIgnore]
		public bool Check
		{
			set
			{
				if (value)
				{
					if (!SetFlags(ElementInternalFlags.Pressed))
						return;
				}
				else if (!ResetFlags(ElementInternalFlags.Pressed))
					return;

				// Runs only when the Pressed flag really changed, because SetFlags and ResetFlags
				// return false when there is nothing to do, so repeated assignments cause no
				// redraw.
				ResetActualDrawObjects(Internals.DrawObjects.Flags.DrawChanged);
				Invalidate();
			}
		}

	    /// <summary>
	    ///Causes the check box to automatically change <see cref="Check"/> state when clicked.
	    ///</summary>
	    [Category("Behavior")]
        [Description("Causes the check box to automatically change state when clicked.")]
        [XmlAttribute]
        public bool AutoCheck
        {
            get { return HasFlags(LabelInternalFlags.AutoCheck); }
            set
            {
                if (value)
                {
                    if (SetFlags(LabelInternalFlags.AutoCheck))
                        Invalidate();
                }
                else if (ResetFlags(LabelInternalFlags.AutoCheck))
                    Invalidate();
           }
        }

        #region XML
        protected virtual bool ShouldSerializeAutoCheck()
        {
            return (m_privateLabelFlags & LabelInternalFlags.AutoCheck) != 0;
        }
        #endregion

		/// <summary>
        ///Causes the button moves its content on pressed state.
		///</summary>
		[Category("Behavior")]
		[Description("Causes the button moves its content on pressed state.")]
        [XmlAttribute]
        public int PressedContentOffset
		{
			get { return m_pressedContentOffset; }
			set { m_pressedContentOffset = value; }
		}
        private bool ShouldSerializePressedContentOffset()
        {
            // The default offset scales with DPI, so a stored value of 1 on a 96 DPI machine is
            // only the default there; at 192 DPI the default is 2 and 1 gets serialized.
            return m_pressedContentOffset != Constants.DPIScaleX(1);
        }
        private int m_pressedContentOffset;


		protected virtual bool PerformCheck()
		{
			// Toggles the Pressed flag and reports the resulting state; subclasses replace this to
			// cycle their own states.
			Check = !IsPressed;
			return IsPressed;
		}

		/// <summary>
		/// Raises the Click event. It will raise validation if <see cref="UIElement.ElementContainer"/> is
		/// set and is focused element.
		/// </summary>
		public virtual void PerformClick()
		{
			if (Visible && Enabled)
			{
				if (ElementContainer != null)
				{
					UIControl focusCtrl = ElementContainer.FocusedElement as UIControl;
					// A failing validation on the focused control cancels the click, so
					// focus-bound editors can block the action.
					if ((focusCtrl != null && focusCtrl.DoValidation() == false))
						return;
				}

				OnClick(new UIMouseEventArgs(this));
			}
		}

		///<inheritdoc/>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// A passive template never shifts its content, even when pressed.
			if (IsPressed && (m_privateFlags & ElementInternalFlags.PassiveTemplate) == 0)
			{                
				rect.X += m_pressedContentOffset;
				rect.Y += m_pressedContentOffset;
			}

			OnDrawImageAndText(e, rect, DisplayText, ImageToDraw);
		}

        /// <summary>
        /// This is static, so the pre-press state is shared by every button; a press on one button
        /// followed by a release on another restores the value recorded by the last press.
        /// </summary>
        static bool bOldCheck;
		///<inheritdoc/>
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
            // The state at press time is remembered so that a cancelled release, for example when
            // the mouse leaves, can put it back.
            bOldCheck = IsPressed;

            // A plain momentary button shows itself pressed while the mouse is down; auto-check
            // and two-state buttons wait until release to change.
            if ((!AutoCheck && ((m_privateLabelFlags & LabelInternalFlags.IsTwoStateButton) != LabelInternalFlags.IsTwoStateButton)))
                Check = !bOldCheck;
			
			base.OnMouseDown(e);
		}

		///<inheritdoc/>
		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			// A cancelled release always restores the pre-press state, whatever the button type.
			if (e.UpEventCanceled)
				Check = bOldCheck;
			else
			{
                if (!AutoCheck)
                {
                    // A momentary button springs back on release; a two-state button without
                    // AutoCheck keeps whatever state it has.
                    if ((m_privateLabelFlags & LabelInternalFlags.IsTwoStateButton) != LabelInternalFlags.IsTwoStateButton)
                    Check = bOldCheck;
                }
                else
                {
                    UIButton b = this as UIButton;
                    if (b != null)
                        b.PerformCheck();
                }
			}

			base.OnMouseUp(e);
		}

		///<inheritdoc/>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (e.Handled)
				return;

			switch (e.KeyCode)
			{
				case Keys.Return:
				case Keys.Space:
					// Momentary buttons show a pressed look while the key is held; auto-check
					// buttons change only on key up.
					if (!AutoCheck)
						Check = true;
					e.Handled = true;
					break;
			}
		}

		///<inheritdoc/>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);

			if (e.Handled)
				return;

			switch (e.KeyCode)
			{
				case Keys.Return:
				case Keys.Space:
					if (!AutoCheck)
						Check = false;
                    else
                    {
                        UIButton b = this as UIButton;
                        if (b != null)
                            b.PerformCheck();
                    }

                    // The click fires on key up after the check state is updated, so Click
                    // handlers see the new state.
                    PerformClick();
					e.Handled = true;
					break;
			}

		}

		internal override void SetDefaultAppearance(UIElementAppearance p, Themes.UIStyle style)
		{
			style.DefaultColors.DefaultButtonAppearance(p, 1);
			// A negative theme radius means the theme gives no radius, so the current value is
			// kept.
			if (style.Theme.DefaultCornerRadius >= 0) m_roundedCornerRadius = (short)style.Theme.DefaultCornerRadius;
            m_textAlignment = Renvaren.Drawing.Alignment.MiddleCenter;
		}
	}
}
