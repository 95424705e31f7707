/*
 * Wraps a base type descriptor and returns its property list after passing it, keyed by name,
 * through a filter handler; the filtered list is cached until Reset or Unregister.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

namespace Renvaren.UIElements.Design
{
    public class FilterTypeDescriptor : CustomTypeDescriptor
    {
        public FilterTypeDescriptor(ICustomTypeDescriptor baseDescriptor, FilterPropertiesHandler handler)
            : base(baseDescriptor)
        {
            m_filterHandler = handler;
        }

        internal void Unregister()
        {
            Reset();
            m_filterHandler = null;
        }

        public virtual void Reset()
        {
            m_propertyDescriptors = null;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <summary>
        /// Only the attributes of the call that builds the cache are applied; later calls return
        /// the cached list whatever attributes they pass.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (m_propertyDescriptors == null)
            {
                PropertyDescriptorCollection baseProps = base.GetProperties(attributes);
                Hashtable props = new Hashtable(baseProps.Count);
                foreach (PropertyDescriptor pd in baseProps)
                {
                    // Keyed by name so handlers can look up and replace entries; a later property
                    // with a duplicate name overwrites an earlier one.
                    props[pd.Name] = pd;
                }

                FilterProperties(props);
                PropertyDescriptor[] aprops = new PropertyDescriptor[props.Count];
                // The values come out in Hashtable order, which can differ from the base
                // collection's order.
                props.Values.CopyTo(aprops, 0);
                m_propertyDescriptors = new PropertyDescriptorCollection(aprops, true);
            }

            return m_propertyDescriptors;
        }

        protected virtual void FilterProperties(IDictionary properties)
        {
            if (m_filterHandler != null)
            {
                m_filterHandler(properties);
            }
        }

        private PropertyDescriptorCollection m_propertyDescriptors;
        private FilterPropertiesHandler m_filterHandler;
    }
}
