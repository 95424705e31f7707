/*
 * Keeps the check state of a bar of segment items in line with the chosen ButtonMode.
 * OnItemChecked runs on a press: MouseDown saves the prior state and shows the pressed item as
 * checked, then MouseUp or Canceled uses that saved state. So MouseDown must come before the other
 * two actions for the same item. Any change to an item's Check value is reported through
 * OnItemPropertyChanged, which raises ItemCheckChanged.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;

using Renvaren.Drawing;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
    /// <summary>
    /// This class represents collection of segmented buttons.
    /// </summary>
    public class UISegmentedButtons : UIBaseButtonBar
	{	
		#region Constructors & Destructors
		//--------------------------------------------------------------------------

		/// <summary>
		/// Create an empty UISegmentedButtons.
		/// </summary>
		public UISegmentedButtons()
		{			
		}
		//--------------------------------------------------------------------------
		#endregion

		#region Properties
        #region ButtonMode

        private ButtonMode m_buttonMode = ButtonMode.SegmentedRadioButton;

        /// <summary>
        /// Get or set mode of the segmented buttons.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(ButtonMode.SegmentedRadioButton)]
        [XmlAttribute]
        public ButtonMode ButtonMode
        {
            get
            {
                return m_buttonMode;
            }
            set
            {
                if (m_buttonMode != value)
                {
                    m_buttonMode = value;

                    // Switching to any mode but SegmentedCheckBox clears every item's check, so no
                    // stale checks from toggle mode carry over.
                    if (value != ButtonMode.SegmentedCheckBox)
                        foreach (UIBarItem item in this.Items)
                            item.Check = false;
                }
            }
        }

        #endregion
		#endregion Properties
        #region Methods

        internal override void OnItemPropertyChanged(UIBarItem item, BarItemPropertyName name)
        {
            // ItemCheckChanged is raised before the base class handles the change.
            if (name == BarItemPropertyName.Check)
                OnItemCheckChanged(new UIBarItemEventArgs(item));

            base.OnItemPropertyChanged(item, name);
        }

        /// <summary>
        /// Radio mode only: the item that was checked before the current press, or null if none
        /// was.
        /// </summary>
        private UIBarItem m_oldCheckedItem;
        /// <summary>
        /// Static, so all instances share this one saved value. It holds the pressed item's check
        /// state from MouseDown in the non-radio modes.
        /// </summary>
        internal static bool m_bOldCheck = false;
        internal override void OnItemChecked(int itemIndex, CheckAction action)
        {
            // Out-of-range indexes, including a negative one, are ignored.
            if (itemIndex < 0 || itemIndex >= Items.Count)
                return;

            switch (action)
            {
                case CheckAction.Canceled:
                    {
                        // In radio mode only the item saved at MouseDown is checked again. If
                        // nothing was checked before the press, every item ends unchecked.
                        if (m_buttonMode == ButtonMode.SegmentedRadioButton)
                        {
                            foreach (UIBarItem item in this.Items)
                                item.Check = (item == m_oldCheckedItem);
                        }
                        else
                            this.Items[itemIndex].Check = m_bOldCheck;
                        break;
                    }
                case CheckAction.MouseDown:
                    {
                        // Cleared so that an item saved by an earlier press cannot be restored by
                        // this one.
                        m_oldCheckedItem = null;

                        if (m_buttonMode == ButtonMode.SegmentedRadioButton)
                        {
                            // Only the first checked item is saved and unchecked. For example,
                            // with item 0 checked, pressing item 2 saves item 0 and then checks
                            // item 2. A cancel then checks item 0 again.
                            foreach (UIBarItem item in this.Items)
                            {
                                if (item.Check)
                                {
                                    m_oldCheckedItem = item;
                                    item.Check = false;
                                    break;
                                }
                            }
                        }
                        else
                            m_bOldCheck = this.Items[itemIndex].Check;

                        // In every mode the pressed item shows as checked while the button is
                        // held.
                        this.Items[itemIndex].Check = true;
                        break;
                    }
                case CheckAction.MouseUp:
                    {
                        // In radio mode the pressed item simply stays checked. Toggle mode sets
                        // the opposite of the state saved on MouseDown, e.g. false becomes true,
                        // regardless of the temporary true set on press. Default mode restores the
                        // saved state, as a cancel does.
                        if (m_buttonMode != ButtonMode.SegmentedRadioButton)
                        {
                            if (m_buttonMode == ButtonMode.SegmentedCheckBox)
                                this.Items[itemIndex].Check = !m_bOldCheck;
                            else
                                this.Items[itemIndex].Check = m_bOldCheck;
                        }
                        break;
                    }
            }
       }

        #region OnItemCheckChanged
        
        /// <summary>
        /// Represents the method that will handle the UIBarItem event of an UISegmentedButtons.
        /// </summary>
        public event UIBarItemEventHandler ItemCheckChanged;

        /// <summary>
        /// raises the ItemCheckChanged event
        /// </summary>
        /// <param name="e">A UIBarItemEventArgs that contains the event data</param>
        protected internal virtual void OnItemCheckChanged(UIBarItemEventArgs e)
        {
            // With no subscribers nothing happens.
            if (ItemCheckChanged != null)
                ItemCheckChanged(this, e);
        }
        #endregion

        /// <summary>
        /// The bar itself gets the label look with centered text. An "ItemTemplate" element style
        /// is then added, with centered text and the button-up look. The local style variable is
        /// replaced by that element style, and if it comes back null only the bar's own settings
        /// apply.
        /// </summary>
        internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
        {
            Colors colors = style.DefaultColors;
            colors.DefaultControlAppearance(p, (int)ControlAppearanceSet.LabelAppearance, true);
            m_textAlignment = Alignment.Center;

            style = style.AddElementStyle("ItemTemplate");
            if (style != null)
            {
                UIElementAppearance app = style.UIBaseAppearance;
                style.m_textAlignment = Alignment.Center;

                colors.DefaultButtonAppearance(app, (int)ButtonAppearanceSet.ButtonUpAppearance);
            }
        }
        #endregion Methods
    }
}
