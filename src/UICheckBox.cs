/*
 * Turns the button's pressed flag into a check box: the Pressed flag means Checked and a separate
 * label flag means Indeterminate, and the CheckState setter is where they change and where both
 * change events are raised. Clicks and Space/Return reach PerformCheck through the inherited mouse
 * and key handlers because AutoCheck is on, and PerformCheck picks the next state. Painting places
 * the box by CheckAlign, draws a state bitmap or the vector fallback from DrawCheckBox, then draws
 * text in the rectangle that remains. The four state bitmaps start as the current theme's array;
 * the first assignment swaps in a cloned array and sets StateIconsCloned so later writes go there.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Renvaren.UIElements.Themes;
using System.Xml.Serialization;

#pragma warning disable 1591
namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a Windows check box control.
	/// </summary>
	public class UICheckBox : UIButton
	{
		/// <summary>
		/// The getters read fixed slots 0 Checked, 1 Unchecked, 2 Disabled, 3 Indeterminated, while
		/// SetBtnBitmap indexes by (int)CheckBoxType, so those enum values must keep matching these
		/// slots.
		/// </summary>
		internal Bitmap[] m_bitmap;
		/// <summary>
		/// When true, PerformCheck cycles through Indeterminate as well.
		/// </summary>
		private bool m_ThreeState;
		/// <summary>
		/// One pen is shared by every DrawCheckBox call; it is created on first use and its Width
		/// is reassigned for each part drawn.
		/// </summary>
		internal static Pen m_BoxPen;

		/// <summary>
		/// Initializes a new instance of the <see cref="UICheckBox"/> class.
		/// </summary>
		public UICheckBox()
			: this(null, null)
		{
			// The chained constructor has already set this flag along with AutoCheck.
			m_privateLabelFlags |= LabelInternalFlags.IsTwoStateButton;
		}

		internal UICheckBox(UIStyle style, string name)
			: base(style, name)
		{
			// AutoCheck makes the inherited OnMouseUp and OnKeyUp call PerformCheck;
			// IsTwoStateButton keeps OnMouseDown from toggling the pressed flag and OnMouseUp from
			// restoring it.
			m_privateLabelFlags |= LabelInternalFlags.AutoCheck | LabelInternalFlags.IsTwoStateButton;
            // Only moveable, since size comes from auto-sizing.
            m_layoutRules = LayoutBehaviorRules.Moveable;
            m_bitmap = UIThemeManager.CurrentTheme.CheckBoxBitmaps.StateIcons;
		}

        internal override ElementInternalFlags DefaultFlags()
        {
            // Adds auto-sizing to the button flags so the size follows
            // OnCalculateDesiredContentSize.
            return base.DefaultFlags() | ElementInternalFlags.AutoSizeMode;
        }

        #region XML
        protected override bool ShouldSerializeAutoCheck()
        {
            // Inverted from the button's rule: AutoCheck is on by default here, so it is written
            // only when it has been turned off.
            return (m_privateLabelFlags & LabelInternalFlags.AutoCheck) == 0;
        }
        #endregion  XML

		/// <summary>
		/// Get or set bitmap describing checked button state.
		/// </summary>
		[Category("Appearance - State Images")]
		[Description("Get or set bitmap describing checked button state.")]
		public Bitmap CheckedBoxImage
		{
			get 
			{
                // A null slot is filled from the theme only while the array is still the theme's;
                // once cloned, a null slot stays null.
                if (m_bitmap[0] == null && (m_privateLabelFlags & LabelInternalFlags.StateIconsCloned) == 0)
					UIThemeManager.CurrentTheme.LoadStateIconIfThemeSource(m_bitmap, this, CheckBoxType.Checked);
				return m_bitmap[0];
			}
			set { SetBtnBitmap(CheckBoxType.Checked, value); }
		}

		#region XML
		protected virtual bool ShouldSerializeCheckedBoxImage()
		{
            // Written only when the image differs from what the theme supplies for this slot.
            return !UIThemeManager.CurrentTheme.StateIconsEqual(CheckedBoxImage, this, CheckBoxType.Checked);
		}
        public virtual void ResetCheckedBoxImage()
        {
            // Goes through the setter, so resetting also clones the array if it has not been
            // cloned yet.
            this.CheckedBoxImage = UIThemeManager.CurrentTheme.CheckBoxBitmaps.StateIcon(CheckBoxType.Checked);
        }
        #endregion  XML

		/// <summary>
		/// Get or set bitmap describing unchecked button state.
		/// </summary>
		[Category("Appearance - State Images")]
		[Description("Get or set bitmap describing unchecked button state.")]
		public Bitmap UncheckedBoxImage
		{
			get 
			{
                if (m_bitmap[1] == null && (m_privateLabelFlags & LabelInternalFlags.StateIconsCloned) == 0)
					UIThemeManager.CurrentTheme.LoadStateIconIfThemeSource(m_bitmap, this, CheckBoxType.Unchecked);
				return m_bitmap[1];
			}
			set { SetBtnBitmap(CheckBoxType.Unchecked, value); }
		}

		#region XML
		protected virtual bool ShouldSerializeUncheckedBoxImage()
		{
            return !UIThemeManager.CurrentTheme.StateIconsEqual(UncheckedBoxImage, this, CheckBoxType.Unchecked);
		}
        public virtual void ResetUncheckedBoxImage()
        {
            this.UncheckedBoxImage = UIThemeManager.CurrentTheme.CheckBoxBitmaps.StateIcon(CheckBoxType.Unchecked);
        }
		#endregion  XML

		/// <summary>
		/// Get or set bitmap describing disabled checked button state.
		/// </summary>
		[Category("Appearance - State Images")]
		[Description("Get or set bitmap describing disabled checked button state.")]
		public Bitmap DisabledCheckBoxImage
		{
			get 
			{
                if (m_bitmap[2] == null && (m_privateLabelFlags & LabelInternalFlags.StateIconsCloned) == 0)
					UIThemeManager.CurrentTheme.LoadStateIconIfThemeSource(m_bitmap, this, CheckBoxType.Disabled); 
				return m_bitmap[2]; ;
			}
			set { SetBtnBitmap(CheckBoxType.Disabled, value); }
		}

		#region XML
		protected virtual bool ShouldSerializeDisabledCheckBoxImage()
		{
            return !UIThemeManager.CurrentTheme.StateIconsEqual(DisabledCheckBoxImage, this, CheckBoxType.Disabled);
		}
        public virtual void ResetDisabledCheckBoxImage()
        {
            this.DisabledCheckBoxImage = UIThemeManager.CurrentTheme.CheckBoxBitmaps.StateIcon(CheckBoxType.Disabled);
        }
		#endregion  XML

		/// <summary>
		/// Get or set bitmap describing indetermined button state.
		/// </summary>
		[Category("Appearance - State Images")]
		[Description("Get or set bitmap describing indetermined button state.")]
		public Bitmap IndeterminatedCheckBoxImage
		{
			get 
			{
                if (m_bitmap[3] == null && (m_privateLabelFlags & LabelInternalFlags.StateIconsCloned) == 0)
					UIThemeManager.CurrentTheme.LoadStateIconIfThemeSource(m_bitmap, this, CheckBoxType.Indeterminated);
				return m_bitmap[3];
			}
			set { SetBtnBitmap(CheckBoxType.Indeterminated, value); }
		}

		#region XML
		protected virtual bool ShouldSerializeIndeterminatedCheckBoxImage()
		{
			return !UIThemeManager.CurrentTheme.StateIconsEqual(IndeterminatedCheckBoxImage, this, CheckBoxType.Indeterminated);
		}
        public virtual void ResetIndeterminatedCheckBoxImage()
        {
            this.IndeterminatedCheckBoxImage = UIThemeManager.CurrentTheme.CheckBoxBitmaps.StateIcon(CheckBoxType.Indeterminated);
        }
		#endregion XML

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal override Size DefaultSize 
		{ 
			get 
			{
				// Check boxes default to 100 by 20 instead of the button's 75 by 22.
				return new Size(100, 20); 
			}
		}

		/// <summary>
		/// Calculates desired size of control depending on <see cref="UIText.Text"/> and <see cref="Image"/> properties.
		/// </summary>
		/// <returns></returns>
		protected override Size OnCalculateDesiredContentSize()
		{
			// Unbounded size, so the text is measured on one line unless it breaks itself.
			Size s = MeasureContentSize(null, new Size(int.MaxValue, int.MaxValue));
			// The unchecked image stands for all states, so differently sized state images are not
			// measured.
			Bitmap bmp = m_bitmap != null ? UncheckedBoxImage : null;
			// Same 15-unit fallback box that OnPaint uses when there is no bitmap.
			Size bmpSize = bmp != null ? bmp.Size : new Size(Constants.DPIScaleX(15), Constants.DPIScaleX(15));
			// Left and right alignments, and VCenter (a switch, at the right), put the box beside
			// the text; top and bottom center stack it. Any other alignment, such as MiddleCenter,
			// overlays the text and only the clamps below apply.
			switch (m_boxAlignment)
			{
				case Renvaren.Drawing.Alignment.MiddleLeft:
				case Renvaren.Drawing.Alignment.TopLeft:
				case Renvaren.Drawing.Alignment.BottomLeft:
				case Renvaren.Drawing.Alignment.VCenter:
				case Renvaren.Drawing.Alignment.MiddleRight:
				case Renvaren.Drawing.Alignment.TopRight:
				case Renvaren.Drawing.Alignment.BottomRight:
					// For example text 60x14, a 13x13 box, MiddleLeft and TextImageSpacing 4 gives
					// width 77; the height clamp below leaves 14.
					s.Width += bmpSize.Width + TextImageSpacing;
					break;
				case Renvaren.Drawing.Alignment.TopCenter:
				case Renvaren.Drawing.Alignment.BottomCenter:
					s.Height += bmpSize.Height;
					break;
			}
			// With empty text the measure can be zero, and these clamps still leave room for the
			// box.
			if (s.Width < bmpSize.Width)
				s.Width = bmpSize.Width;
			if (s.Height < bmpSize.Height)
				s.Height = bmpSize.Height;
			return s;
		}

		/// <summary>
		/// MiddleLeft is the value ShouldSerializeCheckAlign treats as default.
		/// </summary>
		internal Renvaren.Drawing.Alignment m_boxAlignment = Renvaren.Drawing.Alignment.MiddleLeft;

		/// <summary>
		/// Determine the location of the check box inside the control.
		/// </summary>
		[Category("Appearance")]
		[Description("Determine the location of the check box inside the control.")]
		[XmlAttribute]
		public Renvaren.Drawing.Alignment CheckAlign
		{
			get { return m_boxAlignment; }
			set
			{
				if (m_boxAlignment != value)
				{
					m_boxAlignment = value;
					Invalidate();
				}
			}
		}

		#region XML
		protected virtual bool ShouldSerializeCheckAlign()
		{
			return m_boxAlignment != Renvaren.Drawing.Alignment.MiddleLeft;
		}
		#endregion  XML

		/// <summary>
		/// Gets or sets a value indicating whether check box is checked.
		/// </summary>
		[Bindable(true)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool Checked
		{
			get
			{
                // Indeterminate also reads as checked, so Checked is false only for Unchecked.
                if (HasFlags(ElementInternalFlags.Pressed) | HasFlags(LabelInternalFlags.Indeterminate))
					return true;
				return false;
			}
			set
			{
				// From Indeterminate, setting true does nothing because Checked is already true,
				// while setting false goes to Unchecked.
				if (Checked != value)
					CheckState = (value ? CheckState.Checked : CheckState.Unchecked);
			}
		}

		/// <summary>
		/// Indicates the check state of the check box.
		/// </summary>
		[Category("Appearance")]
		[Description("Indicates the check state of the check box.")]
		[DefaultValue(CheckState.Unchecked)]
		[XmlAttribute]
		public CheckState CheckState
		{
			get 
			{
				// Pressed is tested first, so if both flags were set the state reads as Checked.
				if ((m_privateFlags & ElementInternalFlags.Pressed) == ElementInternalFlags.Pressed)
					return CheckState.Checked;
				if ((m_privateLabelFlags & LabelInternalFlags.Indeterminate) == LabelInternalFlags.Indeterminate)
					return CheckState.Indeterminate;
				return CheckState.Unchecked;
			}
			set 
			{

                // Remembers the old Pressed flag so CheckedChanged fires only when Pressed flips;
                // Unchecked to Indeterminate raises only CheckStateChanged, Checked to
                // Indeterminate raises both.
                bool bOldChecked = false;

				//first check
				if ((m_privateFlags & ElementInternalFlags.Pressed) == ElementInternalFlags.Pressed)
				{
					// Each branch returns early when the requested state equals the current one,
					// so no events fire and nothing repaints.
					if (value == CheckState.Checked)
						return;
                    bOldChecked = true;
				}
				else if ((m_privateLabelFlags & LabelInternalFlags.Indeterminate) == LabelInternalFlags.Indeterminate)
				{
					if (value == CheckState.Indeterminate) 
						return;
				}
				else if (value == CheckState.Unchecked)
					return;


				//update
				ResetFlags(ElementInternalFlags.Pressed);
				// Both flags are cleared before one is set, so at most one is set afterwards.
				ResetFlags(LabelInternalFlags.Indeterminate);
				if (value == CheckState.Checked)
					SetFlags(ElementInternalFlags.Pressed);
				else if (value == CheckState.Indeterminate)
					SetFlags(LabelInternalFlags.Indeterminate);

                if (bOldChecked != IsPressed)
                    OnCheckedChanged(EventArgs.Empty);
                OnCheckStateChanged(EventArgs.Empty);
				// Handlers run before the repaint is requested and already see the new state.
				Invalidate();
			}
		}

		/// <summary>
		/// Controls whether the user can select the indeterminate state of the CheckBox.
		/// </summary>
		[Category("Behavior")]
		[Description("Controls whether the user can select the indeterminate state of the CheckBox.")]
		[DefaultValue(false)]
		[XmlAttribute]
		public bool ThreeState
		{
			get { return m_ThreeState; }
			set
			{
				if (m_ThreeState != value)
				{
					m_ThreeState = value;
					// Turning three-state off moves an indeterminate box to Checked through the
					// setter, raising the change events.
					if (!value && CheckState == CheckState.Indeterminate)
						CheckState = CheckState.Checked;
				}
			}
		}

		/// <summary>
		/// Occurs when the value of the <see cref="CheckState"/> property changes.
		/// </summary>
		public event EventHandler CheckStateChanged;
		/// <summary>
		/// Occurs when the value of the <see cref="Checked"/> property changes.
		/// </summary>
		public event EventHandler CheckedChanged;

		/// <summary>
		/// Raises the <see cref="CheckStateChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnCheckStateChanged(EventArgs e)
		{
			// Handlers run synchronously on the caller's thread.
			if (CheckStateChanged != null)
				CheckStateChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="CheckedChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnCheckedChanged(EventArgs e)
		{
			if (CheckedChanged != null)
				CheckedChanged(this, e);
		}

		Bitmap StateBitmap
		{
			get
			{
				// Indeterminate uses its image whether or not the control is enabled; a disabled
				// unchecked box reuses the unchecked image.
				CheckState state = this.CheckState;
				if (state == CheckState.Indeterminate)
					return this.IndeterminatedCheckBoxImage;
                else if (Enabled)
				{
					if (state == CheckState.Checked)
						return this.CheckedBoxImage;
					else
						return this.UncheckedBoxImage;
				}
				else
				{
					if (state == CheckState.Checked)
						return this.DisabledCheckBoxImage;
					else
						return this.UncheckedBoxImage;
				}				
			}
		}

		/// <summary>
		/// Click perform check
		/// </summary>
		protected override bool PerformCheck()
		{
			// In two-state mode an indeterminate box reads as checked and so goes to Unchecked; in
			// three-state mode the cycle is Checked, Indeterminate, Unchecked, Checked.
			if (!m_ThreeState) Checked = !Checked;
			else
			{
				switch (CheckState)
				{
					case CheckState.Checked: CheckState = CheckState.Indeterminate; break;
					case CheckState.Indeterminate: CheckState = CheckState.Unchecked; break;
					case CheckState.Unchecked: CheckState = CheckState.Checked; break;
				}
			}
            // Returns the new pressed flag, as the button's PerformCheck does.
            return IsPressed;
		}

		/// <summary>
		/// Subclasses need to override this function to draw needed element's content in <see cref="OnPaint"/>
		/// </summary>
		/// <param name="e"></param>
		/// <param name="rect"></param>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// r is handed by ref to AlignmentToLocation, and the rectangle it leaves there is
			// where text and image are drawn.
			Rectangle r = rect;
			Bitmap bmp = m_bitmap != null ? this.StateBitmap : null;
			Size sz = Size.Empty;
			if (bmp != null)
				sz = bmp.Size;
			else sz.Width = sz.Height = Constants.DPIScaleX(15);
			Point pos = AlignmentToLocation(m_boxAlignment, rect, sz, ref r);

			if (bmp != null)
				ImageBrushProperties.DrawImage(e, bmp, pos);
			else
				DrawCheckBox(e.Graphics, pos, sz, this.CheckState, this.Enabled);
			// This override does not call the button's OnPaint, so PressedContentOffset does not
			// shift a checked box's content.
			OnDrawImageAndText(e, r, DisplayText, ImageToDraw);
		}

		/// <summary>
		/// Draw check box in device independent way
		/// </summary>
		public static void DrawCheckBox(Graphics g, Point pos, Size sz, CheckState state, bool bEnabled)
		{
			//ensure the pen
            if (m_BoxPen == null)
                m_BoxPen = new Pen(Color.Black);

            //check state
			if (state == CheckState.Checked)
			{
				// The tick is a stack of 1-pixel lines, (int)(3.5 * DpiY/96) of them: 3 at 96 DPI,
				// 5 at 144. For a 15x15 box at (0,0) the first line runs (3,5)-(6,8) and
				// (6,8)-(11,3).
				m_BoxPen.Width = 1f;
				float ratio = g.DpiY / 96f;
				for(int i=0; i < (int)(3.5 * ratio); i++)
				{
    				g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 5.0), pos.Y + (int)(sz.Height / 2.7272+i), pos.X + (int)(sz.Width / 2.5), pos.Y + (int)(sz.Height / 1.764+i));
					g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 2.307), pos.Y + (int)(sz.Height / 1.764+i), pos.X + (int)(sz.Width / 1.3043), pos.Y + (int)(sz.Height / 4.285+i));
				}
			}
            else if (state == CheckState.Indeterminate)
			{
                // Indeterminate draws the tick as a hollow outline: its top edge, the same strokes
                // moved down by shift, and two vertical ends joining them.
                float ratio = g.DpiY / 96f;
                m_BoxPen.Width = ratio;
                int shift;
                shift = 0;
                g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 5.0), pos.Y + (int)(sz.Height / 2.7272 + shift), pos.X + (int)(sz.Width / 2.5), pos.Y + (int)(sz.Height / 1.764 + shift));
                g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 2.307), pos.Y + (int)(sz.Height / 1.764 + shift), pos.X + (int)(sz.Width / 1.3043), pos.Y + (int)(sz.Height / 4.285 + shift));
                // At 96 DPI shift is 2 and offset 0, so the outline is 3 rows high, matching the
                // filled tick.
                shift = (int)(3.5 * ratio) - 1;
                g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 5.0), pos.Y + (int)(sz.Height / 2.7272 + shift), pos.X + (int)(sz.Width / 2.5), pos.Y + (int)(sz.Height / 1.764 + shift));
                g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 2.307), pos.Y + (int)(sz.Height / 1.764 + shift), pos.X + (int)(sz.Width / 1.3043), pos.Y + (int)(sz.Height / 4.285 + shift));
                int offset = (int)ratio - 1;
                g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 5.0), pos.Y + (int)(sz.Height / 2.7272 + offset), pos.X + (int)(sz.Width / 5.0), pos.Y + (int)(sz.Height / 2.7272 + shift + offset));
                g.DrawLine(m_BoxPen, pos.X + (int)(sz.Width / 1.3043), pos.Y + (int)(sz.Height / 5.0 + offset), pos.X + (int)(sz.Width / 1.3043), pos.Y + (int)(sz.Height / 5.0 + shift + offset));
			}

			// The border width follows DpiX; adj moves the frame down and shrinks it by the extra
			// width. At 96 DPI adj is 0 and a 15x15 box gets a 14x14 rectangle, which draws 15
			// pixels across.
			m_BoxPen.Width = g.DpiX / 96f;
			int adj = (int)(m_BoxPen.Width - 1f);
			g.DrawRectangle(m_BoxPen, pos.X, pos.Y + adj, sz.Width - adj - (int)m_BoxPen.Width, sz.Height - adj - (int)m_BoxPen.Width);
		}

		private void SetBtnBitmap(CheckBoxType type, Bitmap bmp)
		{
			// Assigning the same reference again does nothing.
			if (m_bitmap[(int)type] != bmp)
			{
                if ((m_privateLabelFlags & LabelInternalFlags.StateIconsCloned) == 0)
                {
					// The theme's array is copied before the first write so this control's change
					// does not land in the array taken from the theme.
					if ((m_bitmap = UIThemeManager.CurrentTheme.CloneStateIcons(this)) != null)
                        m_privateLabelFlags |= LabelInternalFlags.StateIconsCloned;
				}
				m_bitmap[(int)type] = bmp;
				// Repaint so the new image shows.
				Invalidate();
			}
		}

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			style.DefaultColors.DefaultCheckBoxAppearance(p);
			// Overrides the button's centered text with left alignment; unlike the button's, this
			// does not set a corner radius.
			this.TextAlignment = Renvaren.Drawing.Alignment.MiddleLeft;
			this.Padding = new Thickness(2);
		}
	}
}
