using System;

namespace Renvaren.UIElements
{
    #region Element Enums
    /// <summary>
    /// Describes how permissible user actions are interpreted by the Elements Framework.
    /// </summary>
    /// <remarks>Normally, the ElementsFramework responds with a sound when the user modifies 
    /// a value. 
    /// The mode also controls the types of user actions that are permissible. For example, 
    /// you can use the mode to specify that a value can be changed but cannot be added.
    /// </remarks>
    /// <seealso cref="Renvaren.UIElements.IOption"/>
    public enum OptionLabelType : byte
    {
        /// <summary>
        /// Default mode.
        /// </summary>
        /// <value>The default mode is such as text setting.</value>
        Default = 0,

        /// <summary>
        /// Lables - text
        /// </summary>
        /// <value>Only the text is displayed - even if a label has been assigned from the OptionForm.</value>
        OnlyText = 1,

        /// <summary>
        /// Label - Label: text
        /// </summary>
        /// <value>Label and text are displayed richly, left-right.</value>
        LabelAndText = 2,

        /// <summary>
        /// Label + information between
        /// </summary>
        /// <value>Label and text are displayed, label is old.</value>
        LabelUnderText = 3,

        /// <summary>
        /// Label + information langt, whereby the information lines up to the right.
        /// </summary>
        LeftTextAndRightLabel = 4,

        /// <summary>
        /// Left hand label + information on the right
        /// </summary>
        /// <value>Label and text are displayed, label is old.</value>
        LeftLabelAndRightText = 5,


        /// <summary>
        /// Label above + information below
        /// </summary>
        /// <value>Label and text are displayed, label is old.</value>
        TextUnderLabel = 6
    }
    #endregion

    /// <summary>
    /// Stored as a ushort, so every bit must stay below 0x10000; the highest one used is 0x2000.
    /// </summary>
    [Flags]
    internal enum InternalOptionItemFlags : ushort
    {
        /// <summary>
        /// None is 0, so HasFlag(None) is true for any value; test single bits with (flags &amp; X)
        /// != 0.
        /// </summary>
        None = 0x00,
        Disabled = 0x01,
        ShowIcon = 0x02,
        ShowHeader = 0x04,
        AutoSetLabel = 0x08,//local
        AutoSetText = 0x10,//local
        AutoBack = 0x20,
        FullRowCheck = 0x40,
        /// <summary>
        /// The bits jump from EditMode (0x80) to RecalculateCtrl (0x200), which leaves 0x100
        /// without a member.
        /// </summary>
        EditMode = 0x80,
        RecalculateCtrl = 0x200,
        WrapText = 0x400,
        WrapLabel = 0x800,
        AutoHeight = 0x1000,
        UserDefinedHeight = 0x2000,
        AutoBackPage = FullRowCheck,
        ClearFlags = 0x3EFF,
    }
}
