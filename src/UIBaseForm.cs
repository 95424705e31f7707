using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a form element: a title bar, a content element and a bar of form buttons, laid out
	/// in three grid rows. Pressing a form button raises <see cref="ButtonPressed"/> and closes the form.
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public class UIBaseForm : UIGridPanel
	{
		private const int TitleRow = 0;
		private const int ContentRow = 1;
		private const int ButtonRow = 2;

		private UILabel m_title;
		private UIControl m_content;
		private UIFormButtons m_buttonBar;
		private bool m_initialized;
		/// <summary>
		/// The minimum form size; derived forms compute and cache it in OnCalculateDesiredContentSize.
		/// </summary>
		protected Size m_minFormSize = Size.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIBaseForm"/> class.
		/// </summary>
		public UIBaseForm()
		{
			SuspendLayout();
			Rows.Add(new GridLinePosition(Constants.DPIScaleY(25), GridLineValueType.Absolute));
			Rows.Add(new GridLinePosition(100, GridLineValueType.Percentage));
			Rows.Add(new GridLinePosition(Constants.DPIScaleY(35), GridLineValueType.Absolute));
			ResumeLayout();
		}

		#region Properties

		/// <summary>
		/// Gets a value indicating whether the form elements have been created.
		/// </summary>
		[Browsable(false)]
		public bool IsInitialized
		{
			get { return m_initialized; }
		}

		/// <summary>
		/// Gets the title bar label; null before the form is initialized.
		/// </summary>
		[Browsable(false)]
		public UILabel Title
		{
			get { return m_title; }
		}

		/// <summary>
		/// Gets the bar of form buttons; null before the form is initialized.
		/// </summary>
		[Browsable(false)]
		public UIFormButtons ButtonBar
		{
			get { return m_buttonBar; }
		}

		/// <summary>
		/// Gets the content element, created on first use.
		/// </summary>
		[Browsable(false)]
		public UIControl ContentElement
		{
			get
			{
				if (m_content == null && !m_isDisposed)
					m_content = CreateContentElement();
				return m_content;
			}
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Creates the title, the content element and the button bar on the first call, then sizes
		/// the form to the given size (an empty size keeps the current one) and lays it out.
		/// </summary>
		/// <param name="size">The size of the form.</param>
		public void InitializeComponent(Size size)
		{
			if (!m_initialized)
			{
				SuspendLayout();
				m_title = new UILabel();
				m_title.Name = "Title";
				m_title.TextAlignment = Renvaren.Drawing.Alignment.MiddleCenter;
				m_title.IsFocusable = false;
				m_title.Visible = Rows[TitleRow].Visible;
				m_title.Layout = ElementLayout.Empty;
				Children.Add(m_title);
				m_title.GridLocation = new GridLocation(0, TitleRow, 1, 1);

				if (ContentElement != null)
				{
					Children.Add(m_content);
					m_content.GridLocation = new GridLocation(0, ContentRow, 1, 1);
				}

				m_buttonBar = new UIFormButtons(this);
				m_buttonBar.Name = "ButtonBar";
				m_buttonBar.Layout = ElementLayout.Empty;
				Children.Add(m_buttonBar);
				m_buttonBar.GridLocation = new GridLocation(0, ButtonRow, 1, 1);

				// The content is complete before the buttons are chosen, because a form may pick its
				// buttons from the state of its content.
				OnInitializeComponent();
				OnInitializeButtonBar(m_buttonBar);
				m_initialized = true;
				ResumeLayout();
			}
			if (!size.IsEmpty)
				Size = size;
			Rearrange();
		}

		/// <summary>
		/// Called to create the content element, placed in the middle row.
		/// </summary>
		/// <returns>The newly created content element.</returns>
		protected virtual UIControl CreateContentElement()
		{
			UIPanel panel = new UIPanel();
			panel.Layout = ElementLayout.Empty;
			return panel;
		}

		/// <summary>
		/// Called once the title, the content and the button bar exist, to initialize them.
		/// </summary>
		protected virtual void OnInitializeComponent()
		{
		}

		/// <summary>
		/// Called to add the form buttons to the button bar.
		/// </summary>
		/// <param name="buttonBar">The button bar.</param>
		protected virtual void OnInitializeButtonBar(UIFormButtons buttonBar)
		{
			buttonBar.AddButton(FormButtonsType.ButtonOK, "OK", HAlignment.Left);
			buttonBar.AddButton(FormButtonsType.ButtonCancel, "Cancel", HAlignment.Right);
		}

		/// <summary>
		/// Shows or hides the title bar row.
		/// </summary>
		/// <param name="show">true to show the title bar.</param>
		public void ShowTitleBar(bool show)
		{
			Rows[TitleRow].Visible = show;
			if (m_title != null)
				m_title.Visible = show;
			if (m_initialized)
				Rearrange();
		}

		#endregion

		#region Buttons and closing

		/// <event cref="UIBaseForm.ButtonPressed">Is raised when a form button is pressed.</event>
		public event FormButtonPressedHandler ButtonPressed;

		/// <summary>
		/// Called when a form button is pressed; raises <see cref="ButtonPressed"/> and closes the form.
		/// </summary>
		/// <param name="e">The <see cref="FormButtonPressedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnButtonPressed(FormButtonPressedEventArgs e)
		{
			if (ButtonPressed != null)
				ButtonPressed(this, e);
			CloseForm();
		}

		internal void PressButton(FormButtonsType type)
		{
			OnButtonPressed(new FormButtonPressedEventArgs(type));
		}

		/// <summary>
		/// Closes the form by hiding it.
		/// </summary>
		protected void CloseForm()
		{
			StopScroll();
			Visible = false;
		}

		#endregion

		#region Layout

		/// <summary>
		/// Lays the children out in their rows.
		/// </summary>
		protected override Size OnRearrange(Size contentSize)
		{
			if (m_initialized)
			{
				// The button row is only shown while the bar holds any buttons.
				bool hasButtons = m_buttonBar.Children.Count > 0;
				Rows[ButtonRow].Visible = hasButtons;
				m_buttonBar.Visible = hasButtons;
			}
			return base.OnRearrange(contentSize);
		}

		#endregion

		/// <summary>
		/// Lays the form out again each time it is shown.
		/// </summary>
		protected internal override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && m_initialized)
				Rearrange();
		}

		/// <summary>
		/// A form paints the theme's pop-up background, so it covers what lies behind it.
		/// </summary>
		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			base.SetDefaultAppearance(p, style);
			if (style != null)
			{
				Colors colors = style.DefaultColors;
				p.Set(colors.Popup, Color.Transparent, colors.Text);
			}
		}

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			// Once initialized, the title, content and buttons are children disposed by the panel.
			if (disposing && !m_initialized && m_content != null)
				m_content.Dispose();
			m_title = null;
			m_content = null;
			m_buttonBar = null;
			base.Dispose(disposing);
		}
	}
}
