/*
 * Defines a small button hosted in a text box. It cannot take focus, is centred vertically, and
 * keeps its horizontal alignment at Left or Right. OnLayoutChanged compares each new alignment
 * with the last accepted one and turns Stretch or Center into the opposite side, so choosing those
 * values flips the button between edges.
 */
using System;
using Renvaren.UIElements.Design;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Renvaren.UIElements
{
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	public class UITextBoxButton : UIButton
	{
		#region Constructor
		public UITextBoxButton()
		{
			IsFocusable = false;
			this.VerticalAlignment = VAlignment.Center;
			this.HorizontalAlignment = HAlignment.Left;
			// Seeds the comparison value with the alignment just set, so the first layout change
			// is compared with Left.
			m_prevHorizontalAlignment = this.HorizontalAlignment;
		}
		#endregion Constructor

		#region "Internal overrides"

		protected internal override System.Drawing.Size DefaultSize
		{
			get { return new System.Drawing.Size(16, 16); }
		}

		protected override void OnLayoutChanged(EventArgs arg)
		{
			// From Left, Stretch or Center become Right; from Right, they become Left. Other
			// changes, such as Left to Right, are kept. The field is updated before the property,
			// so if the assignment raises another layout change, the values already match and that
			// nested call does nothing.
			if (m_prevHorizontalAlignment != HorizontalAlignment)
			{
				HAlignment newAlign = HorizontalAlignment;
				if (m_prevHorizontalAlignment == HAlignment.Left)
				{
					if (HorizontalAlignment == HAlignment.Stretch ||
						HorizontalAlignment == HAlignment.Center)
					{
						newAlign = HAlignment.Right;
					}
				}
				if (m_prevHorizontalAlignment == HAlignment.Right)
				{
					if (HorizontalAlignment == HAlignment.Stretch ||
						HorizontalAlignment == HAlignment.Center)
					{
						newAlign = HAlignment.Left;
					}
				}
				m_prevHorizontalAlignment = newAlign;
				HorizontalAlignment = newAlign;
			}
			base.OnLayoutChanged(arg);
		}
		#endregion "Internal overrides"

		#region "UITextBoxButton members"

		[DefaultValue(TextBoxAction.None)]
		[XmlAttribute]
		public TextBoxAction Action
		{
			get { return m_action; }
			set
			{
				m_action = value;
			}
		}

		[Category("Behavior")]
		[Description("Determines whether the button is visible or hidden.")]
		[DefaultValue(UITextBoxButtonVisibleMode.Always)]
		[XmlAttribute]
		public UITextBoxButtonVisibleMode VisibleMode
		{
			get { return m_visibleMode; }
			set
			{
				if (m_visibleMode != value)
				{
					m_visibleMode = value;
					// Notifies visibility listeners, so a mode change reaches the same handlers as
					// a visibility change.
					OnVisibleChanged(EventArgs.Empty);
				}
			}
		}
		
		protected virtual bool ShouldSerializeVisibleMode() { return VisibleMode != UITextBoxButtonVisibleMode.Always; }
		public virtual void ResetVisibleMode() { VisibleMode = UITextBoxButtonVisibleMode.Always; }

		[TypeConverter(typeof(UITextBoxButtonHorizontalAlignmentConverter))]
		public new HAlignment HorizontalAlignment
		{
			get { return base.HorizontalAlignment; }
			set { base.HorizontalAlignment = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new VAlignment VerticalAlignment
		{
			get { return base.VerticalAlignment; }
			set { base.VerticalAlignment = value; }
		}

		#endregion "UITextBoxButton members"

		#region Private objects
		private TextBoxAction m_action;
        private HAlignment m_prevHorizontalAlignment = HAlignment.Center;
        private UITextBoxButtonVisibleMode m_visibleMode = UITextBoxButtonVisibleMode.Always;
		#endregion Private objects
	}
}
