using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.ComponentModel;

namespace Renvaren.UIElements
{
	#region UIColorForm
	/// <summary>
	/// Represents a pop-up form that displays a list of colors on the screen.
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public class UIColorForm : UIBaseForm
	{
		private ColorFormClose m_close;
		private UIColorHistory m_colorHistory;
		private bool m_enableColorHistory = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIColorForm"/> class that contains a list of colors.
		/// </summary>
		public UIColorForm()
		{
		}


        protected override void OnInitializeComponent()
        {
            // initialize history colors
            UIColorHistory colorHistory = this.ColorHistoryElement;
            this.ShowTitleBar(false);
            this.ColorListElement.AnimationDelay = 0;
            Children.Add(colorHistory);
            colorHistory.GridLocation = ColorListElement.GridLocation;
            this.SetListLayout();
        }

		protected override void OnInitializeButtonBar(UIFormButtons buttonNar)
		{
			// AutoClose adds no buttons, because picking a color closes the form.
			if (m_close != ColorFormClose.AutoClose)
			{
				if (m_close == ColorFormClose.CloseByOKCancel)
				{
					buttonNar.AddButton(FormButtonsType.ButtonOK, "OK", HAlignment.Left);
					buttonNar.AddButton(FormButtonsType.ButtonCancel, "Cancel", HAlignment.Right);
				}
				else if (m_close == ColorFormClose.CloseBySelectionAndCloseButton)
				{
					buttonNar.AddButton(FormButtonsType.ButtonCancel, "Close", HAlignment.Center);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the color history is displayed in the <see cref="UIColorForm"/>.
		/// </summary>
		/// <value>
		/// <c>true</c> if the color history is displayed in the <see cref="UIColorForm"/>; otherwise, <c>false</c>.
		/// </value>
		public bool EnableColorHistory
		{
			get { return this.m_enableColorHistory; }
			set
			{
				if (this.m_enableColorHistory != value)
				{
					this.m_enableColorHistory = value;
					this.SetListLayout();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color selection criteria to close a <see cref="UIColorForm"/>.
		/// </summary>
		/// <value>
		/// The form buttons to use.
		/// </value>
		public ColorFormClose CloseAction
		{
			get { return this.m_close; }
			set { this.m_close = value; }
		}

		/// <summary>
		/// Called to calculates the desired content size.
		/// </summary>
		/// <returns>The desired content size.</returns>
		protected override System.Drawing.Size OnCalculateDesiredContentSize()
		{
			// Computed once after initialization and cached in m_minFormSize. Example: two 60-wide
			// buttons with separator 5 need 60*2 + 5*3 = 135, which is below the 150 + 2*5 = 160
			// base width.
			if (m_minFormSize.Width == 0 && this.IsInitialized)
			{
				int buttonSep = ButtonBar.Padding.Bottom;
				int nButtons = ButtonBar.Children.Count;
				int minButtonsWidth = ButtonBar.ButtonWidth * nButtons + buttonSep * (nButtons + 1);
                m_minFormSize = new Size(150, 250);
				m_minFormSize.Width += (2 * buttonSep);
				m_minFormSize.Height += (Rows[0].Visible ? (int)Rows[0].Value : this.Title.Padding.Top);
				m_minFormSize.Height += (Rows[2].Visible ? (int)Rows[2].Value : ButtonBar.Padding.Bottom);
				if (m_minFormSize.Width < minButtonsWidth)
					m_minFormSize.Width = minButtonsWidth;
			}
			return m_minFormSize;
		}

		/// <summary>
		/// Gets the color history element used to show the recently used colors in the form.
		/// </summary>
		/// <value>The color history element.</value>
		public UIColorHistory ColorHistoryElement
		{
			get
			{
				if (m_colorHistory == null)
				{
					m_colorHistory = new UIColorHistory(this);
					m_colorHistory.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, Thickness.Empty, new Size(0, 25));
				}
				return m_colorHistory;
			}
		}

		/// <summary>
		/// Gets the UI color list element.
		/// </summary>
		/// <value>The UI color list element.</value>
		public UIColorList ColorListElement
		{
			get { return (UIColorList)this.ContentElement; }
		}

		/// <summary>
		/// Called to create the content element.
		/// </summary>
		/// <returns>The newly created content element.</returns>
		protected override UIControl CreateContentElement()
		{
			UIColorList colorList = new UIColorList();
			colorList.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Center, Thickness.Empty, new Size(0, 150));
			colorList.Name = "ColorList";
			colorList.SelectedIndexChanged += new SelectedIndexChangedEventHandler(this.OnColorChanged);
			return colorList;
		}

		/// <summary>
		/// Gets or sets the size of the history color box.
		/// </summary>
		/// <value>The size of the history color box.</value>
		public Size HistoryColorBoxSize
		{
			get { return ColorHistoryElement.BoxSize; }
			set { ColorHistoryElement.BoxSize = value; }
		}

		/// <summary>
		/// Initializes the color picker.
		/// </summary>
		/// <param name="colors">The colors.</param>
		/// <param name="mode">The mode.</param>
		public void InitColorPicker(ColorList colors, ColorPickerMode mode)
		{
			List<object> data = new List<object>();
			foreach (ColorObject col in colors)
				data.Add(col);
			UIColorList list = this.ColorListElement;
			list.ColorMode = mode;
			list.DataSource = data;
			list.ResetAutoCellSize(true);
		}

		/// <summary>
		/// Gets a value indicating whether the color history is shown.
		/// </summary>
		/// <value>
		/// <c>true</c> if the color history is shown; otherwise, <c>false</c>.
		/// </value>
		public bool ShowColorHistory
		{
			get { return (this.m_enableColorHistory && this.ColorHistoryElement.ColorCount > 0); }
		}


		/// <summary>
		/// Called to convert a color value to a color object.
		/// </summary>
		/// <param name="value">The color value.</param>
		/// <returns>The color object.</returns>
		public ColorObject ColorToObject(Color value)
		{
			// Builds the children on first use so the list element can do the lookup. Only if that
			// still yields no children does it search DefaultColors, returning ColorObject.Empty
			// when nothing matches.
			if (this.Children.Count == 0)
			{
				InitializeComponent(Size.Empty);
			}
			if (this.Children.Count > 0)
			{
				return this.ColorListElement.ColorToObject(value);
			}
			else
			{
				ColorList colorList = ColorList.DefaultColors;
				for (int i = 0; i < colorList.Count; i++)
					if (colorList[i].Color == value)
						return colorList[i];
				return ColorObject.Empty;
			}
		}

		/// <summary>
		/// Sets the list layout.
		/// </summary>
		private void SetListLayout()
		{
			if (this.Children.Count > 0)
			{
				int listHeight = ColorListElement.Height + ColorListElement.Margin.Vertical;
				int colHistBoxHeight = 0;
				int topMargin = 0;
				if (this.ShowColorHistory)
				{
					// show color history
					colHistBoxHeight = ColorHistoryElement.BoxSize.Height;
					// Pushes the list below the history row. Without history the margin is 0 and
					// the list fills the cell.
					topMargin = this.Padding.Top + colHistBoxHeight;
					m_colorHistory.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, Thickness.Empty, new Size(0, colHistBoxHeight));
					m_colorHistory.Visible = true;
				}
				else
				{
					m_colorHistory.Visible = false;
				}
				ColorListElement.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Stretch, new Thickness(0, topMargin, 0, 0), System.Drawing.Size.Empty);
			}
		}

		/// <summary>
		/// Gets the bounds of the specified layout within the container.
		/// </summary>
		/// <param name="layout">The layout.</param>
		/// <returns>The bounds of the layout.</returns>
		private Rectangle GetContainerBounds(ElementLayout layout)
		{
			if (this.Parent != null)
				return layout.GetBounds(this.Parent.ContentSize);
			Rectangle contentRect = this.ContentRectangle;
			Rectangle bounds = layout.GetBounds(contentRect.Size);
			bounds.Offset(contentRect.Location.X, contentRect.Location.Y);
			return bounds;
		}

		/// <event cref="UIColorForm.ColorChanged">Is raised when the color list selection changes.</event>
		public event SelectedIndexChangedEventHandler ColorChanged;

		/// <summary>
		/// Called when selected color changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Renvaren.UIElements.SelectedIndexChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnColorChanged(object sender, SelectedIndexChangedEventArgs e)
		{
			if (this.ColorChanged != null)
				this.ColorChanged(this, e);
			// Only mouse or Return selections count as a pick. Other selection changes only raise
			// ColorChanged.
			if (e.ChangeAction == ChangeAction.Mouse || e.ChangeAction == ChangeAction.Return)
			{
				Color col = ColorListElement.SelectedColor;
				// Fully transparent colors are never added to the history.
				if (col.A != 0)
				{
					this.AddToHistory(col);
				}
				if (m_close == ColorFormClose.AutoClose || m_close == ColorFormClose.CloseBySelectionAndCloseButton)
					this.CloseForm();
			}
		}

		/// <summary>
		/// Adds to history.
		/// </summary>
		/// <param name="col">The Color to be added</param>
		protected void AddToHistory(Color col)
		{
			// update history colors
			ColorHistoryElement.AddToHistory(col);
		
			//enable display of history colors if this is the first color
            if ((m_colorHistory.ColorCount == 1) && (m_enableColorHistory))
            {
                // Clearing the field first makes the setter see a change, so SetListLayout runs
                // again. Now that ColorCount is 1, ShowColorHistory is true and the history row
                // gets laid out.
                m_enableColorHistory = false;
                this.EnableColorHistory = true;
                this.ColorHistoryElement.Invalidate();
            }
		}

		/// <summary>
		/// Selects the color.
		/// </summary>
		/// <param name="col">The color for selection.</param>
		/// <param name="action">The change action.</param>
		private void SelectColor(Color col, ChangeAction action)
		{
            UIColorList list = ColorListElement;
			int nSelectedIndex = list.SelectedIndex;
			// The list reads this action while selecting. It is reset afterwards so later
			// selections are not reported as this action.
			list.m_selectionAction = action;
			list.SelectColor(col, true, 0);
			list.m_selectionAction = ChangeAction.None;
			// When the color is already selected, the index does not change and the list raises no
			// SelectedIndexChanged. This raise makes re-picking the current color still record
			// history and close the form.
			if (nSelectedIndex == list.SelectedIndex && nSelectedIndex >= 0)
				this.OnColorChanged(list, new SelectedIndexChangedEventArgs(nSelectedIndex, nSelectedIndex, action));
		}

		#region UIElement Members

		/// <summary>
		/// Called when a form button is pressed.
		/// </summary>
		/// <param name="e">The <see cref="Renvaren.UIElements.FormButtonPressedEventArgs"/> instance containing the event data.</param>
		protected override void OnButtonPressed(FormButtonPressedEventArgs e)
		{
			base.OnButtonPressed(e);
		}

		#endregion

		#region UIControl

		internal override void SetDefaultAppearance(UIElementAppearance p, Renvaren.UIElements.Themes.UIStyle style)
		{
			base.SetDefaultAppearance(p, style);
			this.Padding = new Thickness(5);
		}

		#endregion

		/// <summary>
		/// Defines a UIColorHistory class
		/// </summary>
		public class UIColorHistory : UIControl
		{
			/// <summary>
			/// Static, so every color form shares one history. Colors picked in one form show up in
			/// the next.
			/// </summary>
			static ColorHistory m_colorHistory;
			private UIColorForm m_colorForm;
			private Pen m_borderPen;
			private Pen m_whitePen;
			private Size m_historyBoxSize = new Size(25, 25);
			private int HISTORY_COLORS_MARGIN_W = 5;

			/// <summary>
			/// Initializes a new instance of the <see cref="UIColorHistory"/> class
			/// </summary>
			/// <param name="colorForm">The color form.</param>
			public UIColorHistory(UIColorForm colorForm)
				: base()
			{
				m_colorForm = colorForm;
				this.IsFocusable = false;
			}

			/// <summary>
			/// Disposes the unmanaged resources of underlying managed objects.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				// The pens are created lazily in OnPaint, so either may still be null here.
				base.Dispose(disposing);
				if (m_whitePen != null)
					m_whitePen.Dispose();
				if (m_borderPen != null)
					m_borderPen.Dispose();
				m_whitePen = null;
				m_borderPen = null;
			}


			/// <summary>
			/// Adds to history.
			/// </summary>
			/// <param name="col">The col.</param>
			public void AddToHistory(Color col)
			{
				// Created lazily on the first add, with 10 passed to ColorHistory. ColorCount
				// reports 0 until then.
				if (m_colorHistory == null)
					m_colorHistory = new ColorHistory(10);
				m_colorHistory.Add(col, true);
				Invalidate();
			}

			/// <summary>
			/// Gets or sets the size of the box.
			/// </summary>
			/// <value>The size of the box.</value>
			public Size BoxSize
			{
				get { return m_historyBoxSize; }
				set { m_historyBoxSize = value; }
			}

			/// <summary>
			/// Gets the color count.
			/// </summary>
			/// <value>The color count.</value>
			public int ColorCount
			{
				get { return m_colorHistory != null ? m_colorHistory.Count : 0; }
			}

			/// <summary>
			/// Scales the element.
			/// </summary>
			/// <param name="factor">The scale factor.</param>
			/// <param name="specified">The <see cref="System.Windows.Forms.BoundsSpecified"/> that represents the scaling rules for the child elements within this element.</param>
			protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
			{
				base.ScaleElement(factor, specified);
				if (specified != BoundsSpecified.None)
				{
					// Stored as int, so each scale truncates. Repeated scaling compounds the
					// rounding.
					HISTORY_COLORS_MARGIN_W = (int)(HISTORY_COLORS_MARGIN_W * factor.Width);
					m_historyBoxSize = new Size((int)(m_historyBoxSize.Width * factor.Width), (int)(m_historyBoxSize.Height * factor.Height));
				}
			}

			#region UIElement Members

			/// <summary>
			/// Starts the element rendering of a core element.
			/// </summary>
			/// <param name="e">The <see cref="UIPaintEventArgs"/> instance containing the event data.</param>
			protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
			{
				Graphics g = e.Graphics;

				if (m_borderPen == null)
				{
					m_borderPen = new Pen(Color.FromArgb(60, 60, 60));
				}
				if (m_whitePen == null)
				{
					m_whitePen = new Pen(Color.White);
				}

				int boxWidth = m_historyBoxSize.Width;
				int boxHeight = rect.Height - 1;
				int posX = rect.Left;
				int posY = rect.Top;
				// Draws newest first: the last stored color goes at the left edge, and drawing
				// stops at the first box that would cross the right edge.
				for (int i = m_colorHistory.Count - 1; i >= 0; i--)
				{
					if (posX + boxWidth > rect.Right) // no enough room on the right
						break;
					{
						Brush brush = new SolidBrush(m_colorHistory.Get(i));
						Rectangle colRect = new Rectangle(posX, posY, boxWidth, boxHeight);
						g.DrawRectangle(m_borderPen, colRect);
						colRect.Inflate(-1, -1);
						g.FillRectangle(brush, colRect);
						g.DrawRectangle(m_whitePen, colRect);
						brush.Dispose(); brush = null;
						posX += (boxWidth + HISTORY_COLORS_MARGIN_W);
					}
				}
			}

			#endregion

			/// <summary>
			/// Represents click on the color history element
			/// If user clicked a specific color then clicking is redirected to <see cref="UIColorList"/>.
			/// </summary>
			/// <param name="e">The <see cref="Renvaren.UIElements.UIMouseEventArgs"/> instance containing the event data.</param>
			protected override void OnMouseDown(UIMouseEventArgs e)
			{
				if (!e.MouseInElement(this)) return;

				if (m_colorForm != null)
				{
					Point clickedPos = e.Location;
					int boxWidth = m_historyBoxSize.Width + HISTORY_COLORS_MARGIN_W; //box W + white space
					int tmp = clickedPos.X;
					int colorIndex = tmp / boxWidth;
					int height = ContentSize.Height;

					// The offset inside a slot is compared with the content height, not the box
					// width. A click whose offset is at least the height lands in the gap between
					// boxes and is ignored.
					if (!((tmp % boxWidth) >= height)) //don't click to white-space
					{
						// Slots count from the left, and the newest color is drawn leftmost, so
						// slot 0 maps to index Count - 1. With box 25 and margin 5, X = 70 gives
						// slot 2 at offset 10, which selects index Count - 3.
						colorIndex = m_colorHistory.Count - 1 - colorIndex; //reverse order
						if (colorIndex >= 0 && colorIndex < m_colorHistory.Count)
						{
							Color col = m_colorHistory.Get(colorIndex);
							if (!col.IsEmpty)
								m_colorForm.SelectColor(col, ChangeAction.Mouse);
						}
					}
				}
				else
				{
					base.OnMouseDown(e);
				}
			}
		}
	}


	#endregion
}
