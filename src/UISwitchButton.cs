using System.Xml.Serialization;
using Renvaren.Drawing;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
    /// <summary>
    /// This class represents a 2-state check box, looking like a light switch
    /// </summary>
    public class UISwitchButton : UICheckBox
    {
        #region Constructors & Destructors
        //--------------------------------------------------------------------------
        /// <summary>
        /// Initialize new instance of the <see cref="UISwitchButton"/> class.
        /// </summary>
        public UISwitchButton()
        {
            // The switch sizes itself and flips its state on click between only two states.
            SetFlags(ElementInternalFlags.AutoSizeMode);
            m_privateLabelFlags |= LabelInternalFlags.AutoCheck | LabelInternalFlags.IsTwoStateButton;
            m_layoutRules = LayoutBehaviorRules.Moveable;
            m_boxAlignment = Alignment.VCenter;
            // Takes the switch images from the theme active at construction; later theme changes
            // do not update this field here.
            this.m_bitmap = UIThemeManager.CurrentTheme.SwitchButtonBitmaps.StateIcons;
        }

        #endregion

        #region Properties
        #region CheckAlign
        /// <summary>
        /// This function is used by the dot.net Framework for serialization.
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldSerializeCheckAlign()
        {
            // VCenter is the default set in the constructor, so it is serialized only when
            // changed.
            return m_boxAlignment != Alignment.VCenter;
        }
        #endregion
        #region CheckedBoxImage
        /// <summary>
        /// This function is used by the dot.net Framework for serialization.
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldSerializeCheckedBoxImage()
        {
            // Each image is serialized only when it differs from the current theme's matching
            // switch image, so a form that keeps theme images stays tied to the theme.
            return !UIThemeManager.CurrentTheme.StateIconsEqual(CheckedBoxImage, this, CheckBoxType.Checked);
        }


        /// <summary>
        /// resets the byte array that represents the CheckedBoxImage to the one given by the theme
        /// </summary>
        public override void ResetCheckedBoxImage()
        {
            // Reset uses the theme's switch-button images, not the plain check box images of the
            // base class.
            CheckedBoxImage = UIThemeManager.CurrentTheme.SwitchButtonBitmaps.StateIcon(CheckBoxType.Checked);
        }
        #endregion

        #region UncheckedBoxImage
        /// <summary>
        /// This function is used by the dot.net Framework for serialization.
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldSerializeUncheckedBoxImage()
        {
            return !UIThemeManager.CurrentTheme.StateIconsEqual(UncheckedBoxImage, this, CheckBoxType.Unchecked);
        }


        /// <summary>
        /// resets the byte array that represents the UncheckedBoxImage to the one given by the theme
        /// </summary>
        public override void ResetUncheckedBoxImage()
        {
            UncheckedBoxImage = UIThemeManager.CurrentTheme.SwitchButtonBitmaps.StateIcon(CheckBoxType.Unchecked);
        }
        #endregion

        #region DisabledCheckBoxImage
        /// <summary>
        /// This function is used by the dot.net Framework for serialization.
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldSerializeDisabledCheckBoxImage()
        {
            return !UIThemeManager.CurrentTheme.StateIconsEqual(DisabledCheckBoxImage, this, CheckBoxType.Disabled);
        }


        /// <summary>
        /// resets the byte array that represents the DisabledCheckBoxImage to the one given by the theme
        /// </summary>
        public override void ResetDisabledCheckBoxImage()
        {
            DisabledCheckBoxImage = UIThemeManager.CurrentTheme.SwitchButtonBitmaps.StateIcon(CheckBoxType.Disabled);
        }
        #endregion

        #region IndeterminatedCheckBoxImage
        /// <summary>
        /// This function is used by the dot.net Framework for serialization.
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldSerializeIndeterminatedCheckBoxImage()
        {
            // Kept for all four state images, including Indeterminated, even though the switch is
            // marked two-state.
            return !UIThemeManager.CurrentTheme.StateIconsEqual(IndeterminatedCheckBoxImage, this, CheckBoxType.Indeterminated);
        }


        /// <summary>
        /// resets the byte array that represents the IndeterminatedCheckBoxImage to the one given by the theme
        /// </summary>
        public override void ResetIndeterminatedCheckBoxImage()
        {
            IndeterminatedCheckBoxImage = UIThemeManager.CurrentTheme.SwitchButtonBitmaps.StateIcon(CheckBoxType.Indeterminated);
        }

        #endregion
        #endregion Properties

        internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
        {
            base.SetDefaultAppearance(p, style);
            // Overrides the base alignment after it is applied, so the text sits left of centre;
            // this must follow the base call or it would be overwritten.
            m_textAlignment = Alignment.Left;
        }
    }
}
