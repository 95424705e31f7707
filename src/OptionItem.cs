/*
 * Each OptionItem is one row of an option view. It holds the row's title, name, tag, enabled flag,
 * position and height, and it can build an optional right-side element through OnCreateElement the
 * first time RightControl is read. The row finds its view through the parent collection's owner.
 * The element is registered with that view as a template, and OnSelectionChanged switches it
 * between template drawing and a live, focused editor. Changes to text or enabled state reach the
 * view through Invalidate, RefreshAutoHeight or UpdateViewlayout, and each of these does nothing
 * until the item is in a collection whose owner is set. UIOptionItemEventArgs pairs an OptionLabel
 * with the section collection it appears in.
 */
using System.Xml.Serialization;
using System;
using System.Drawing;
using System.ComponentModel;




namespace Renvaren.UIElements
{
    /// <summary>
    /// Represents an option item in the OptionView.
    /// </summary>
    [System.ComponentModel.Designer(typeof(Renvaren.UIElements.Design.OptionItemDesigner), typeof(System.ComponentModel.Design.IDesigner))]
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class OptionItem : Component, IUISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionItem"/> class.
        /// </summary>
        public OptionItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionItem"/> class.
        /// </summary>
        /// <param name="title">The title of first (bold) option item text line.</param>
        public OptionItem(string title)
        {
            m_title = title;
        }

        /// <summary>
        /// The element is disposed even when disposing is false. The field is then nulled, so a
        /// later read of RightControl would build a fresh element through OnCreateElement.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_parentCollection = null;
            if (m_element != null)
            {
                m_element.Dispose();
                m_element = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Indicates whether the option is enabled.
        /// </summary>
        [Category("Behavior")]
        [System.ComponentModel.Description("Indicates whether the option is enabled.")]
        [DefaultValue(true)]
        [XmlAttribute]
        public virtual bool Enabled
        {
            // Enabled is stored inverted, as the Disabled flag, so flags left at zero mean the
            // item is enabled.
            get { return (m_flags & InternalOptionItemFlags.Disabled) != InternalOptionItemFlags.Disabled; }
            set
            {
                if (Enabled != value)
                {
                    if (value)
                        m_flags &= ~InternalOptionItemFlags.Disabled;
                    else
                        m_flags |= InternalOptionItemFlags.Disabled;

                    // Reading RightControl creates the element if it does not exist yet, so
                    // changing Enabled can trigger OnCreateElement.
                    if (RightControl != null)
                        RightControl.Enabled = value;

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// DisplayText returns the raw title, which may be null, whereas Text maps null to an empty
        /// string. Derived items can override it to show a formatted value instead.
        /// </summary>
        [XmlIgnore]
        internal virtual string DisplayText
        {
            get { return m_title; }
        }

        /// <summary>
        /// Gets or sets the title of option item.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [XmlAttribute]
        public virtual string Text
        {
            get { return m_title ?? string.Empty; }
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    // With AutoHeight set, a title change asks the view to recompute row sizes
                    // rather than only repaint, because the new text may need a different row
                    // height.
                    if ((m_flags & InternalOptionItemFlags.AutoHeight) != 0)
                        RefreshAutoHeight();
                    else
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the title of option item.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Obsolete("Use property \"Text\" instead of \"Title\" ")]
        [XmlIgnore]
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Determines the name of <see cref="OptionItem"/>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Name
        {
            get
            {
                // An explicit name wins. Otherwise the designer site's name is used, and an empty
                // string if neither exists, so the getter never returns null.
                string name = m_name;
                if (string.IsNullOrEmpty(name))
                {
                    if (Site != null)
                        name = Site.Name;
                    if (name == null)
                        name = "";
                }
                return name;
            }
            set
            {
                // Assigning null or an empty string clears the stored name, so the site name shows
                // through again.
                if (string.IsNullOrEmpty(value))
                {
                    m_name = null;
                    return;
                }
                m_name = value;
            }
        }

        /// <summary>
        /// Gets or sets data associated with the option item.
        /// </summary>
        [Bindable(true)]
        [Category("Data")]
        [System.ComponentModel.Description("User-defined data associated with the element.")]
        [XmlAttribute]
        [TypeConverter(typeof(StringConverter))]
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        /// <summary>
        /// Tag is persisted only when it is not null. ResetTag sets it back to null, the
        /// non-persisted state.
        /// </summary>
        protected virtual bool ShouldSerializeTag()
        {
            return Tag != null;
        }

        public virtual void ResetTag()
        {
            Tag = null;
        }
        /// <summary>
        /// Invalidates this option item.
        /// </summary>
        public virtual void Invalidate()
        {
            // Repainting reaches the view only when the item has a position (m_position stays -1
            // until set) and belongs to a collection with an owner. In any other case the call is
            // a no-op.
            UIOptionView v = null;
            if (m_position >= 0 && m_parentCollection != null)
            {
                if ((v = m_parentCollection.Owner) != null)
                    v.Invalidate(this);
            }
        }

        /// <summary>
        /// Bottom is the row's lower edge, position plus height. For example, position 40 and
        /// height 30 give 70.
        /// </summary>
        internal int Bottom
        {
            get
            {
                return m_position + m_height;
            }
        }

        internal void RefreshAutoHeight()
        {
            // Only OptionLabel instances are resized, and nothing happens while the view has
            // layout suspended. Other items are left as they are.
            UIOptionView View = null;
            if (ParentCollection != null)
            {
                View = ParentCollection.Owner;
                if (View != null && !View.IsLayoutSuspended && this is OptionLabel)
                    View.RecalculateAutoSizes((OptionLabel)this);
            }
        }

        internal void UpdateViewlayout()
        {
            // Pending layout is processed first and the whole content invalidated afterwards, so
            // the repaint uses the new layout. Both steps are skipped while layout is suspended.
            UIOptionView View = null;
            if (ParentCollection != null)
            {
                View = ParentCollection.Owner;
                if (View != null && !View.IsLayoutSuspended)
                {
                    View.ProcessLayoutUpdate();
                    View.InvalidateContent();
                }
            }
        }

        /// <summary>
        /// Gets the parent collection of this options item.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OptionItemCollection ParentCollection
        {
            get { return m_parentCollection; }
        }

        protected virtual void OnParentCollectionChanged(EventArgs e)
        {
        }

        internal virtual void SetParentCollection(OptionItemCollection parentCollection)
        {
            // Passing null only clears the stored collection. OnParentCollectionChanged is raised
            // in every case.
            this.m_parentCollection = parentCollection;
            if (m_element != null && parentCollection != null)
            {
                UIOptionView v;
                if ((v = parentCollection.Owner) != null)
                {
                    // The element is registered again when it is not yet a template or belongs to
                    // a different view. Bounds are set only once the row has a positive height,
                    // because ItemBounds needs a measured row.
                    if (!m_element.IsTemplate || m_element.Parent != parentCollection.Owner)
                    {
                        m_element.RegisterAsTemplate(v);
                        if (m_height > 0)
                            m_element.SetBounds(v.ItemBounds(this));
                    }
                }
            }
            OnParentCollectionChanged(EventArgs.Empty);
        }

        [XmlIgnore]
        public UIElement RightControl
        {
            get
            {
                // The element is created lazily. If OnCreateElement returns null, the field stays
                // null, so every later read calls OnCreateElement again and sets RecalculateCtrl
                // again.
                if (m_element == null)
                {
                    m_element = OnCreateElement();
                    if (m_element != null)
                    {
                        m_element.SetFlags(ElementInternalFlags.CanInvalidateTemplate);

                        // Registration happens here only if the item already sits in an owned
                        // collection. Otherwise SetParentCollection does it later.
                        if (ParentCollection != null)
                        {
                            UIOptionView v;
                            if ((v = ParentCollection.Owner) != null)
                            {
                                m_element.RegisterAsTemplate(v);
                                if (m_height > 0)
                                    m_element.SetBounds(v.ItemBounds(this));
                            }
                        }
                        // A LostFocus handler is attached only to focusable elements. It leaves
                        // edit mode through OnSelectionChanged(false).
                        if (m_element.IsFocusable)
                            m_element.LostFocus += OnLostFocus;
                    }
                    // RecalculateCtrl marks that the element's layout must be computed.
                    // ControlToRecalculate reports the element while this flag is set.
                    m_flags |= InternalOptionItemFlags.RecalculateCtrl;
                }
                return m_element;
            }
        }
        internal bool HasVisibleFocusableControl
        {
            get
            {
                // This check does not create the element. It is true only when the element exists,
                // is enabled and visible, is focusable, and the item itself is enabled.
                return m_element != null && m_element.IsEnabledVisible && m_element.IsFocusable && Enabled;
            }
        }
        private void OnLostFocus(object sender, EventArgs e)
        {
            OnSelectionChanged(false);
        }

        protected virtual UIElement OnCreateElement()
        {
            return null;
        }

        /// <summary>
        /// Only focusable elements take part. Selecting an enabled item enters edit mode: it clears
        /// the Template flag so the element acts live, copies the title into a UIControl element,
        /// attaches the element to its parent's native control if it has none yet, then shows and
        /// focuses it. Selecting a disabled item changes nothing except the final Invalidate.
        /// </summary>
        protected internal virtual void OnSelectionChanged(bool bSelected)
        {
            if (m_element != null && m_element.IsFocusable)
            {
                if (bSelected)
                {
                    if (Enabled)
                    {
                        m_flags |= InternalOptionItemFlags.EditMode;
                        m_element.ResetFlags(ElementInternalFlags.Template);

                        if (m_element is UIControl)
                            ((UIControl)m_element).Text = m_title;

                        if (m_element.m_control == null)
                        {
                            UIControl parent = m_element.m_parent;
                            if (parent != null && parent.m_control != null)
                            {
                                m_element.SetContainer(parent.m_control, parent);
                            }
                        }
                        m_element.Visible = true;
                        m_element.Focus();
                    }
                }
                else
                {
                    // Leaving edit mode copies the editor's text back through Text, which may
                    // refresh the auto height. It then restores template mode, hides the element
                    // and returns focus to the parent view.
                    m_flags &= ~InternalOptionItemFlags.EditMode;

                    if (m_element.ElementIsVisible)
                    {
                        if (m_element is UIControl)
                            Text = ((UIControl)m_element).Text;

                        m_element.SetFlags(ElementInternalFlags.Template);
                        m_element.Visible = false;
                        m_element.Parent.Focus();

                        if ((m_flags & InternalOptionItemFlags.AutoHeight) != 0)
                        {
                            // These casts assume the parent is a UIOptionView and the item an
                            // OptionLabel. When the view exists, the method returns without
                            // calling Invalidate, and marks the control for recalculation only if
                            // RecalculateAutoSizes reports a change.
                            UIOptionView View = (UIOptionView)m_element.Parent;
                            if (View != null)
                            {
                                if (View.RecalculateAutoSizes((OptionLabel)this))
                                    m_flags |= InternalOptionItemFlags.RecalculateCtrl;
                                return;
                            }
                        }
                    }
                }
                Invalidate();
            }
        }

        internal UIElement ControlToRecalculate
        {
            // Reading this property goes through RightControl, so it may create the element. A
            // pending LayoutUpdated flag on the element is consumed and its layout processed,
            // which also marks the item. The item flag is not cleared here, so the element keeps
            // being returned until something else resets RecalculateCtrl.
            get
            {
                UIElement el = RightControl;
                if (el == null) return null;

                if (el.HasFlags(ElementInternalFlags.LayoutUpdated))
                {
                    el.ResetFlags(ElementInternalFlags.LayoutUpdated);
                    el.ProcessLayoutUpdate();
                    m_flags |= InternalOptionItemFlags.RecalculateCtrl;
                }
                if ((m_flags & InternalOptionItemFlags.RecalculateCtrl) == 0)
                    return null;

                return el;
            }
        }

        /// <summary>
        /// pos is the row's drawing origin, so the element's stored bounds are relative to the row.
        /// Hidden elements are skipped.
        /// </summary>
        protected internal virtual void DrawRightControl(UIPaintEventArgs e, Rectangle rect, Point pos)
        {
            UIElement el = RightControl;
            if (el != null && el.ElementIsVisible)
            {
                Point eloc = el.Bounds.Location;
                eloc.Offset(pos.X, pos.Y);
                el.DrawElement(e, eloc);
            }
        }

        #region IUISerializable Members

        /// <summary>
        /// Reading and writing go through the reader's and writer's property handling for the whole
        /// item. Members marked XmlIgnore, such as RightControl and Title, are excluded by their
        /// attributes.
        /// </summary>
        public virtual void ReadXml(UIReader reader)
        {
            reader.ReadProperties(this, null, null);
        }

        public virtual void WriteXml(UIWriter writer, string name)
        {
            writer.WriteProperties(name, this, true);
        }

        #endregion

        /// <summary>
        /// A position of -1 means the item has no place in the view yet, and Invalidate checks for
        /// it.
        /// </summary>
        internal int m_position = -1;
        /// <summary>
        /// The flags are internal so that derived items, such as OptionCheckBox with FullRowCheck,
        /// can share them.
        /// </summary>
        internal InternalOptionItemFlags m_flags;

        #region Private members
        private OptionItemCollection m_parentCollection;
        internal string m_title;
        private string m_name;
        private object m_tag;
        /// <summary>
        /// A height of 0 means the row is not measured yet, and element bounds are not set until it
        /// is positive.
        /// </summary>
        internal int m_height;
        private UIElement m_element;
        #endregion Private members
    }

    #region UIOptionItemEventArgs
    /// <summary>
    /// This event data does not derive from EventArgs. It carries the item that caused the call and
    /// the section collection showing it.
    /// </summary>
    public class UIOptionItemEventArgs
    {
        /// <summary>
        /// Initializes new instance of <see cref="UIOptionItemEventArgs"/>.
        /// </summary>
        /// <param name="element">The <see cref="OptionLabel"/> that is result of user action.</param>
        /// <param name="section">The <see cref="OptionSectionCollection"/> where the option item is displayed.</param>
        public UIOptionItemEventArgs(OptionLabel element, OptionSectionCollection section)
        {
            m_item = element;
            m_section = section;
        }
        /// <summary>
        /// Gets the <see cref="OptionLabel"/> that is cause of method call.
        /// </summary>
        public OptionLabel Item
        {
            get { return m_item; }
        }
        /// <summary>
        /// Gets the <see cref="OptionSectionCollection"/> where the item is displayed.
        /// </summary>
        public OptionSectionCollection Section
        {
            get { return m_section; }
        }

        private OptionSectionCollection m_section;
        private OptionLabel m_item;
    }
    #endregion
}
