using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a simple option item containing check box element inside.
	/// </summary>
	public class OptionCheckBox : OptionLabel
	{
		#region OptionCheckBox
		/// <summary>
		/// Initializes a new instance of the OptionCheckBox class.
		/// </summary>
		public OptionCheckBox()
		{
			// Checking by clicking anywhere on the row is the default.
			m_flags |= InternalOptionItemFlags.FullRowCheck;
		}
		#endregion

		#region OptionCheckBox Properties
		/// <summary>
		/// Indicates whether the option is checked.
		/// </summary>
		[Category("Behavior")]
        [System.ComponentModel.Description("Indicates whether the option is checked.")]
        [DefaultValue(false)]
		[XmlAttribute]
		public virtual bool Checked
		{
			get
			{
				UIElement el = RightControl;
				// With no button element the item reports checked.
				if (el == null || !(el is UIButton))
					return true;
				return ((UIButton)el).IsPressed;
			}
			set
			{
				bool oldValue = Checked;
				if (oldValue != value)
				{
					UIOptionItemChangingEventArgs args = new UIOptionItemChangingEventArgs(this, oldValue, value);
					OnItemChanging(args);
					if (args.Cancel)
						return;
					
					// A handler of the changing event may replace the new value, so the value from
					// the event args is the one applied.
					value = (bool) args.NewValue;
					
					UIElement el = RightControl;
					if (el != null && el is UIButton)
					{
						((UIButton)el).Check = value;
						Invalidate();
					}
					// The changed event is raised even when there is no button to update.
					OnItemChanged(new UIOptionActionEventArgs(this));
				}
			}
		}
		/// <summary>
		/// Indicates whether the button is checked by clicking on entire row or by clicking on button element only. 
		/// </summary>
		[Category("Behavior")]
        [System.ComponentModel.Description("Indicates whether the button is checked by clicking on entire row or by clicking on button element only.")]
        [XmlIgnore]
		public bool FullRowCheck
		{
			get { return (m_flags & InternalOptionItemFlags.FullRowCheck) != 0; }
			set
			{
				if (value)		
					m_flags |= InternalOptionItemFlags.FullRowCheck;
				else
					m_flags &= ~InternalOptionItemFlags.FullRowCheck;
			}
		}
		#endregion

		protected override UIElement OnCreateElement()
		{
			UICheckBox cbox = new UICheckBox();
            cbox.CheckAlign = Alignment.MiddleCenter;
			cbox.IsFocusable = false;
			cbox.AutoSize = false;
			cbox.FocusedBackground.BorderThickness = 0;
			
			// Sized to the checked-box image when one exists, plus border and padding, and aligned
			// to the right and vertically centered in the row.
			Size size = cbox.CheckedBoxImage != null ? cbox.CheckedBoxImage.Size : cbox.DefaultSize;
			cbox.AddBorderAndPadding(ref size);
			cbox.Layout = new ElementLayout(HAlignment.Right, VAlignment.Center, Thickness.Empty, size);

			return cbox;
		}
	}
}
