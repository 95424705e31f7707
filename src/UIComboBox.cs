using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a drop-down element: it shows the selected value of its drop-down content and,
	/// when clicked, opens that content in a pop-up window below itself.
	/// </summary>
	public class UIComboBox : UILabel
	{
		private UIControl m_dropDownContent;
		private UIElementControl m_dropDownControl;
		private PopupWindow m_popup;
		private int m_dropDownWidth;
		private bool m_droppedDown;

		internal override ElementInternalFlags DefaultFlags()
		{
			// Unlike the plain label, the element takes clicks (to drop down) and keeps the size it
			// is given.
			return ElementInternalFlags.IsFocusable | ElementInternalFlags.IsTabStop;
		}

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The popup disposes the hosting control, which disposes the content.
				if (m_popup != null)
				{
					m_popup.Deactivated -= new EventHandler(OnPopupDeactivated);
					m_popup.Dispose();
					m_popup = null;
				}
				else if (m_dropDownContent != null)
					m_dropDownContent.Dispose();
				m_dropDownControl = null;
				m_dropDownContent = null;
			}
			base.Dispose(disposing);
		}

		#region Properties

		/// <summary>
		/// Gets the element shown in the drop-down, created on first use.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UIControl ListView
		{
			get
			{
				if (m_dropDownContent == null)
				{
					m_dropDownContent = CreateDropDownContent();
					UIListView list = m_dropDownContent as UIListView;
					// Once the data binds, the text shows the selection the content already has.
					if (list != null)
						list.DataSourceChanged += delegate { OnSelectedIndexChanged(list, new SelectedIndexChangedEventArgs(list.SelectedIndex, list.SelectedIndex, ChangeAction.None)); };
					// Hosting the content right away gives it a binding context, so its data and
					// selection can be set before the first drop-down.
					EnsurePopup();
				}
				return m_dropDownContent;
			}
		}

		/// <summary>
		/// Gets or sets the width of the drop-down; zero or less uses the width of the element.
		/// </summary>
		[Category("Behavior"), DefaultValue(0)]
		public int DropDownWidth
		{
			get { return m_dropDownWidth; }
			set { m_dropDownWidth = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the drop-down is open.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool DroppedDown
		{
			get { return m_droppedDown; }
			set
			{
				if (value != m_droppedDown)
				{
					if (value)
						OnDroppingDown(new CancelEventArgs());
					else
						CloseDropDown();
				}
			}
		}

		#endregion

		#region Drop-down

		/// <summary>
		/// Called to create the element shown in the drop-down.
		/// </summary>
		/// <returns>The newly created drop-down content.</returns>
		protected virtual UIControl CreateDropDownContent()
		{
			UIListView list = new UIListView();
			list.SelectedIndexChanged += new SelectedIndexChangedEventHandler(OnSelectedIndexChanged);
			list.Click += new UIMouseEventHandler(OnDropDownClick);
			return list;
		}

		/// <summary>
		/// Called before the drop-down opens; opens it below the element unless the arguments are cancelled.
		/// </summary>
		/// <param name="args">The <see cref="CancelEventArgs"/> instance; set Cancel to keep the drop-down closed.</param>
		protected virtual void OnDroppingDown(CancelEventArgs args)
		{
			if (args.Cancel || m_droppedDown)
				return;
			UIElementControl container = ElementContainer;
			UIControl content = ListView;
			if (container == null || content == null)
				return;

			int width = m_dropDownWidth > 0 ? m_dropDownWidth : Width;
			Size size = new Size(Math.Max(width, content.Width), content.Height);
			Rectangle bounds = container.ElementBounds(this);
			Point location = container.PointToScreen(new Point(bounds.Left, bounds.Bottom));
			// Opens above the element when there is no room below it on the screen.
			Rectangle screen = Screen.FromControl(container).WorkingArea;
			if (location.Y + size.Height > screen.Bottom)
				location.Y = container.PointToScreen(new Point(bounds.Left, bounds.Top)).Y - size.Height;
			if (location.X + size.Width > screen.Right)
				location.X = screen.Right - size.Width;

			EnsurePopup();
			m_dropDownControl.Size = size;
			m_popup.Bounds = new Rectangle(location, size);
			m_popup.Show();
			m_droppedDown = true;
			m_popup.Focus();
			Invalidate();
		}

		/// <summary>
		/// Creates the pop-up window that hosts the drop-down content, once the element has a container.
		/// </summary>
		private void EnsurePopup()
		{
			UIElementControl container = ElementContainer;
			if (m_popup != null || container == null || m_dropDownContent == null)
				return;
			m_dropDownControl = new UIElementControl(m_dropDownContent);
			m_popup = new PopupWindow(m_dropDownControl, container);
			m_popup.Deactivated += new EventHandler(OnPopupDeactivated);
		}

		/// <summary>
		/// Closes the drop-down.
		/// </summary>
		protected void CloseDropDown()
		{
			if (!m_droppedDown)
				return;
			m_droppedDown = false;
			if (m_popup != null)
				m_popup.Hide();
			Invalidate();
		}

		private void OnPopupDeactivated(object sender, EventArgs e)
		{
			// The popup hides itself after this notification.
			m_droppedDown = false;
			Invalidate();
		}

		/// <summary>
		/// Called when the drop-down content is clicked; closes the drop-down.
		/// </summary>
		protected virtual void OnDropDownClick(object sender, UIMouseEventArgs e)
		{
			CloseDropDown();
		}

		/// <summary>
		/// Called when the selection of the drop-down content changes; shows the selected value.
		/// </summary>
		protected virtual void OnSelectedIndexChanged(object sender, SelectedIndexChangedEventArgs e)
		{
			UIListView list = sender as UIListView;
			if (list != null)
				Text = GetItemText(list, GetSelectedItem(list));
		}

		/// <summary>
		/// Returns the selected data item, also while the list has no binding context yet.
		/// </summary>
		private static object GetSelectedItem(UIListView list)
		{
			object item = list.SelectedItem;
			System.Collections.IList data = list.DataSource as System.Collections.IList;
			int index = list.SelectedIndex;
			if (item == null && data != null && index >= 0 && index < data.Count)
				item = data[index];
			return item;
		}

		/// <summary>
		/// Returns the text shown for an item: its DisplayMember value if the list names one, as
		/// the list's rows show it, otherwise the item itself as text.
		/// </summary>
		private static string GetItemText(UIListView list, object item)
		{
			if (!String.IsNullOrEmpty(list.DisplayMember))
				item = Renvaren.UIElements.Binding.BindingHelper.GetPropertyValue(null, list.DisplayMember, item);
			return item != null ? item.ToString() : String.Empty;
		}

		#endregion

		#region UIElement Members

		/// <summary>
		/// Opens or closes the drop-down.
		/// </summary>
		protected internal override void OnClick(UIMouseEventArgs e)
		{
			base.OnClick(e);
			DroppedDown = !m_droppedDown;
		}

		/// <summary>
		/// Measures the selected value with room for the drop-down arrow.
		/// </summary>
		protected internal override Size MeasureContentSize(Graphics gx, Size parentSize)
		{
			Size size = base.MeasureContentSize(gx, parentSize);
			size.Width += ArrowWidth;
			return size;
		}

		private static int ArrowWidth
		{
			get { return Constants.DPIScaleX(12); }
		}

		/// <summary>
		/// Draws the selected value and the drop-down arrow at the right edge.
		/// </summary>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			int arrowWidth = ArrowWidth;
			Rectangle textRect = new Rectangle(rect.Left, rect.Top, Math.Max(0, rect.Width - arrowWidth), rect.Height);
			base.OnPaint(e, textRect);

			int cx = rect.Right - arrowWidth / 2;
			int cy = rect.Top + rect.Height / 2;
			int h = Constants.DPIScaleX(3);
			Point[] arrow = new Point[] { new Point(cx - h, cy - h / 2), new Point(cx + h + 1, cy - h / 2), new Point(cx, cy + h / 2 + 1) };
			using (SolidBrush brush = new SolidBrush(ForeColor))
				e.Graphics.FillPolygon(brush, arrow);
		}

		#endregion
	}
}
