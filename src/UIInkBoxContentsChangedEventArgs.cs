using System;

namespace Renvaren.UIElements
{
    /// <summary>
    /// Represents a event arguments for UIInkBox.ContentsChanged event.
    /// </summary>
    public class UIInkBoxContentsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor and never changed afterwards, so every handler of one raised
        /// event sees the same change type.
        /// </summary>
        UIInkBoxContentsChangedType m_contentsChangedType;

        /// <summary>
        /// Initializes a new instance of the <see cref="UIInkBoxContentsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="contentsChangedType">Type of contents changed.</param>
        public UIInkBoxContentsChangedEventArgs(UIInkBoxContentsChangedType contentsChangedType)
        {
            m_contentsChangedType = contentsChangedType;
        }

        /// <summary>
        /// Gets the type of action that caused contents to change.
        /// </summary>
        public UIInkBoxContentsChangedType ChangedBy
        {
            get { return m_contentsChangedType; }
        }
    }
}
