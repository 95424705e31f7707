/*
 * Keeps the ordered list of buttons shown in a UITextBox and ties each button to that owner. Add,
 * Insert and the typed indexer setter prepare a button as a template of the owner with centred,
 * Left-or-Right layout, apply the current scale factor, and subscribe to its events; removal paths
 * unsubscribe. Invalidation, layout, visibility and click events from buttons are re-raised as
 * collection events carrying the button and its index, and a disposed button removes itself. The
 * typed getter and the enumerator prepare a button again when its parent or container no longer
 * match the owner.
 */
using System;
using System.Collections;

namespace Renvaren.UIElements
{
    public class UITextBoxButtonCollection : IList, IUISerializable
    {
        #region Constructor

        public UITextBoxButtonCollection(UITextBox owner)
        {
            this.m_owner = owner;
            m_scaleFactor = new System.Drawing.SizeF(1, 1);
            m_list = new ArrayList();
            // Handlers are created once, so the same delegate instances are added to and removed
            // from every button.
            m_buttonInvalidated = new UIInvalidateEventHandler(ButtonInvalidated);
            m_buttonChanged = new EventHandler(ButtonChanged);
            m_buttonClick = new UIMouseEventHandler(ButtonClick);
            m_buttonDisposed = new EventHandler(ButtonDisposed);
            m_suspendChangeEvents = false;
        }

        #endregion Constructor

        #region Public members

        public int Add(UITextBoxButton button)
        {
            // Goes through the IList implementation, which stores the button, prepares it, raises
            // Inserted and then subscribes. The result is the new index.
            return List.Add(button);
        }

        public void Clear()
        {
            // Handlers are detached from every button before the list is emptied. Cleared carries
            // a null button and index -1, and no Removed event is raised for individual buttons.
            for (int i = 0; i < Count; i++) RemoveButtonEvents((UITextBoxButton)this.List[i]);
            InnerList.Clear();
            OnCleared(new UITextBoxButtonEventArgs(null, -1));
        }

        public bool Contains(UITextBoxButton button)
        {
            return List.Contains(button);
        }

        public int IndexOf(UITextBoxButton button)
        {
            return List.IndexOf(button);
        }

        public void Insert(int index, UITextBoxButton button)
        {
            List.Insert(index, button);
        }

        public void Remove(UITextBoxButton button)
        {
            List.Remove(button);
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index throws before anything changes. Removed reports the index the
            // button had.
            if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException();
            UITextBoxButton button = (UITextBoxButton)this.List[index];
            RemoveButtonEvents(button);
            InnerList.RemoveAt(index);
            OnRemoved(new UITextBoxButtonEventArgs(button, index));
        }

        public int Count
        {
            get
            {
                return InnerList.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public UITextBoxButton this[int index]
        {
            get
            {
                // Reading re-prepares the button, without scaling, unless it is already a template
                // whose parent is the owner and whose container matches the owner's; a button
                // attached elsewhere is bound back to the owner on access. Null or disposed
                // buttons are returned untouched.
                UITextBoxButton button = (UITextBoxButton)this.List[index];
                if (button != null && m_owner != null && !button.IsDisposed)
                {
                    if (!(button.IsTemplate
                        && button.Parent == m_owner
                        && button.ElementContainer == m_owner.ElementContainer))
                        PrepareButton(button, false);
                }
                return button;
            }
            set
            {
                UITextBoxButton old = this.List[index] as UITextBoxButton;
                // Assigning the same button is ignored. The new button is prepared with scaling
                // and subscribed, while the old one is only unsubscribed, and no Inserted or
                // Removed event is raised. A null value is stored without preparation.
                if (old == value) return;
                RemoveButtonEvents(old);
                this.List[index] = value;
                PrepareButton(value, true);
                AddButtonEvents(value);
            }
        }

        /// <summary>
        /// Suppresses only the forwarded Invalidated and Changed events. Click forwarding and the
        /// removal of disposed buttons continue.
        /// </summary>
        public bool SuspendChangeEvents
        {
            get { return m_suspendChangeEvents; }
            set { m_suspendChangeEvents = value; }
        }

        #endregion Public members

        #region Protected members

        protected IList List
        {
            // Returns the collection itself as IList, so the public methods route through the
            // explicit implementations below.
            get { return (IList)this; }
        }

        protected ArrayList InnerList
        {
            get { return m_list; }
        }

        #endregion Protected members

        #region Private members

        private void PrepareButton(UITextBoxButton button, bool scale)
        {
            if (button != null)
            {
                // Scaling applies only when requested and when the factor is not 1×1. The typed
                // getter passes false, so a button is not scaled again each time it is read.
                if (scale && (m_scaleFactor.Width != 1 || m_scaleFactor.Height != 1)) button.Scale(m_scaleFactor);
                
                button.RegisterAsTemplate(m_owner);
                button.VerticalAlignment = VAlignment.Center; 
                // Center, Stretch or any other value becomes Left.
                if(button.HorizontalAlignment != HAlignment.Left && button.HorizontalAlignment != HAlignment.Right)
                    button.HorizontalAlignment = HAlignment.Left;
                button.SetLayoutBehavior(LayoutBehaviorRules.Sizeable);
            }
        }

        private void AddButtonEvents(UITextBoxButton button)
        {
            if (button != null)
            {
                button.Invalidated += m_buttonInvalidated;
                // Layout and visibility changes both go to ButtonChanged, and so to the Changed
                // event.
                button.LayoutChanged += m_buttonChanged;
                button.VisibleChanged += m_buttonChanged;
                button.Click += m_buttonClick;
                button.Disposed += m_buttonDisposed;
            }
        }

        private void RemoveButtonEvents(UITextBoxButton button)
        {
            if (button != null)
            {
                button.Invalidated -= m_buttonInvalidated;
                button.LayoutChanged -= m_buttonChanged;
                button.VisibleChanged -= m_buttonChanged;
                button.Click -= m_buttonClick;
                button.Disposed -= m_buttonDisposed;
            }
        }

        #endregion Private members

        #region Scale support
        public virtual void Scale(System.Drawing.SizeF factor)
        {
            // Existing buttons are scaled only when the factor differs, and the stored factor is
            // applied to buttons added later. The loop uses the typed indexer through the
            // enumerator, so buttons may also be re-prepared.
            if (m_scaleFactor != factor)
            {
                foreach (UITextBoxButton button in this)
                    button.Scale(factor);
            }
            m_scaleFactor = factor;
        }
    #endregion Scale support

    #region Events support
    #region Public events

        public event UITextBoxButtonEventHandler Inserted;
        public event UITextBoxButtonEventHandler Removed;
        public event UITextBoxButtonEventHandler Cleared;
        public event UITextBoxButtonEventHandler Invalidated;
        public event UITextBoxButtonEventHandler Changed;
        public event UITextBoxButtonEventHandler Click;

        #endregion Public events

        #region Protected invokers

        protected virtual void OnInserted(UITextBoxButtonEventArgs e)
        {
            if (Inserted != null)
                Inserted(this, e);
        }

        protected virtual void OnRemoved(UITextBoxButtonEventArgs e)
        {
            if (Removed != null)
                Removed(this, e);
        }

        protected virtual void OnCleared(UITextBoxButtonEventArgs e)
        {
            if (Cleared != null)
                Cleared(this, e);
        }

        protected virtual void OnInvalidated(UITextBoxButtonEventArgs e)
        {
            if (Invalidated != null)
                Invalidated(this, e);
        }

        protected virtual void OnChanged(UITextBoxButtonEventArgs e)
        {
            if (Changed != null)
                Changed(this, e);
        }

        protected virtual void OnClick(UITextBoxButtonEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        #endregion Protected invokers

        #region Private handlers

        private void ButtonInvalidated(object sender, UIInvalidateEventArgs e)
        {
            // The index comes from a linear IndexOf search of the list.
            if (m_suspendChangeEvents) return;
            UITextBoxButton button = sender as UITextBoxButton;
            if (button != null)
            {
                int index = IndexOf(button);
                OnInvalidated(new UITextBoxButtonEventArgs(sender as UITextBoxButton, index));
            }
        }

        private void ButtonChanged(object sender, System.EventArgs e)
        {
            if (m_suspendChangeEvents) return;
            UITextBoxButton button = sender as UITextBoxButton;
            if (button != null)
            {
                int index = IndexOf(button);
                OnChanged(new UITextBoxButtonEventArgs(sender as UITextBoxButton, index));
            }
        }

        private void ButtonClick(object sender, UIMouseEventArgs e)
        {
            UITextBoxButton button = sender as UITextBoxButton;
            if (button != null)
            {
                int index = IndexOf(button);
                OnClick(new UITextBoxButtonEventArgs(sender as UITextBoxButton, index));
            }
        }
        private void ButtonDisposed(object sender, System.EventArgs e)
        {
            UITextBoxButton button = sender as UITextBoxButton;
            // Disposal removes the button through RemoveAt, which raises Removed.
            if (button != null) Remove(button);
        }

        #endregion Private handlers      
        #endregion Events support

        #region IList Members

        int IList.Add(object value)
        {
            // Inserted is raised before handlers are attached, so events a button raises from
            // inside an Inserted handler are not forwarded.
            int index = InnerList.Add(value);
            UITextBoxButton button = value as UITextBoxButton;
            PrepareButton(button, true);
            OnInserted(new UITextBoxButtonEventArgs(button, index));
            AddButtonEvents(button);
            return index;
        }

        bool IList.Contains(object value)
        {
            return InnerList.Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return InnerList.IndexOf(value);
        }

        void IList.Insert(int index, object value)
        {
            InnerList.Insert(index, value);
            UITextBoxButton button = value as UITextBoxButton;
            PrepareButton(button, true);
            OnInserted(new UITextBoxButtonEventArgs(button, index));
            AddButtonEvents(button);
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        void IList.Remove(object value)
        {
            // Values that are not in the list are ignored.
            int index = List.IndexOf(value);
            if (index >= 0) RemoveAt(index);
        }

        object IList.this[int index]
        {
            get
            {
                // The object indexer reads and writes the raw list, with no preparation, event
                // subscription or notification.
                return m_list[index];
            }
            set
            {
                m_list[index] = value;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies raw references without preparing the buttons.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            InnerList.CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return InnerList.IsSynchronized; }
        }

        object ICollection.SyncRoot
        {
            get { return InnerList.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return new TextBoxButtonEnumerator(this);
        }

        /// <summary>
        /// Walks the live collection by index through the typed indexer, so each returned button is
        /// prepared for the owner, and Count is read on every step.
        /// </summary>
        private class TextBoxButtonEnumerator : IEnumerator
        {
            private UITextBoxButtonCollection m_list;
            private int m_index;
            private UITextBoxButton m_currentElement;

            public TextBoxButtonEnumerator(UITextBoxButtonCollection list)
            {
                m_list = list;
                m_index = -1;
                m_currentElement = null;
            }

            public UITextBoxButton Current
            {
                get
                {
                    // Current throws before the first MoveNext and after the end, because MoveNext
                    // leaves the index at Count once the list is exhausted.
                    if (m_index < 0 || m_index > m_list.Count - 1)
                        throw new System.InvalidOperationException();
                    return m_currentElement;
                }
            }

            public bool MoveNext()
            {
                if (m_index < m_list.Count - 1)
                {
                    m_currentElement = m_list[++m_index];
                    return true;
                }
                m_index = m_list.Count;
                return false;
            }

            public void Reset()
            {
                m_index = -1;
                m_currentElement = null;
            }

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return Current; }
            }

            #endregion IEnumerator Members
        }

        #endregion

        ArrayList m_list;
        UITextBox m_owner;
        System.Drawing.SizeF m_scaleFactor;
        UIInvalidateEventHandler m_buttonInvalidated;
        EventHandler m_buttonChanged;
        UIMouseEventHandler m_buttonClick;
        EventHandler m_buttonDisposed;

        private bool m_suspendChangeEvents;

        #region Implementation of IUISerializable interface
        public void ReadXml(UIReader reader)
        {
            // Items are read and written as elements named Item through UIReader and UIWriter.
            reader.ReadCollection(this, "Item", null);
        }

        public void WriteXml(UIWriter writer, string name)
        {
            writer.WriteCollection(this, name, "Item", false);
        }
        #endregion Implementation of IUISerializable interface
    }

    /// <summary>
    /// Carries the affected button and its index; Cleared uses null and -1.
    /// </summary>
    public class UITextBoxButtonEventArgs
    {
        public UITextBoxButtonEventArgs(UITextBoxButton button, int index)
        {
            m_button = button;
            m_index = index;
        }

        public UITextBoxButton Button
        {
            get { return m_button; }
        }

        public int Index
        {
            get { return m_index; }
        }

        private UITextBoxButton m_button;
        private int m_index;
    }
}
