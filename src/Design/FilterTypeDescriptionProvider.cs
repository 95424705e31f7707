/*
 * Installs a per-instance TypeDescriptor provider that wraps the existing provider and returns a
 * FilterTypeDescriptor which calls back into a filter handler. RegisterInstance attaches it to an
 * object with TypeDescriptor.AddProvider, after removing any earlier registration for the same
 * instance, and UnregisterInstance removes it. A static reference-keyed table records which
 * instances currently have a provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;


namespace Renvaren.UIElements.Design
{
    public class FilterTypeDescriptionProvider : TypeDescriptionProvider
    {
        public FilterTypeDescriptionProvider(TypeDescriptionProvider baseProvider, object instance, FilterPropertiesHandler handler)
            : base(baseProvider)
        {
            m_instance = instance;
            m_filterhandler = handler;
            // Recording the registration here lets a later RegisterInstance or UnregisterInstance
            // for the same object find this provider.
            m_instanceGuard[instance] = this;
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // One descriptor is built on the first request and reused for every later call,
            // whatever objectType and instance are passed.
            if (m_customTypeDescriptor == null)
            {
                ICustomTypeDescriptor baseDesc = base.GetTypeDescriptor(objectType, instance);
                m_customTypeDescriptor = new FilterTypeDescriptor(baseDesc, m_filterhandler);
            }

            return m_customTypeDescriptor;
        }

        public void Refresh()
        {
            if (m_customTypeDescriptor != null)
            {
                // Only the descriptor's cached list is cleared; the same descriptor stays in use.
                m_customTypeDescriptor.Reset();
            }
        }

        private class ReferenceKeyComparer : System.Collections.IEqualityComparer
        {
            public int GetHashCode(object obj)
            {
                return obj.GetHashCode();
            }

            bool System.Collections.IEqualityComparer.Equals(object a, object b)
            {
                return a == b;
            }
        }

        static Hashtable m_instanceGuard = new Hashtable(new ReferenceKeyComparer());

        public static FilterTypeDescriptionProvider RegisterInstance(object instance, FilterPropertiesHandler handler)
        {
            if (instance != null)
            {
                Type type = instance.GetType();
                // Registration is limited to reference types; value types, primitives and enums
                // get null.
                if (!type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                {
					// Types from the same assembly as int are skipped unless the instance is
					// enumerable.
					if (type.Assembly.FullName != typeof(int).Assembly.FullName || instance is System.Collections.IEnumerable)
					{
						// Any earlier provider for this exact instance is removed first, so each
						// object has at most one registered provider.
						if (!instance.GetType().IsValueType && m_instanceGuard.ContainsKey(instance))
						{
							UnregisterInstance(instance);
						}
						if (type.IsClass)
						{
							FilterTypeDescriptionProvider pro = new FilterTypeDescriptionProvider(TypeDescriptor.GetProvider(instance), instance, handler);
							TypeDescriptor.AddProvider(pro, instance);
							return pro;
						}
					}
                }
            }
            return null;
        }

        public void UnregisterInstance()
        {
            // Once unregistered, the instance is cleared from the table and from this field, so a
            // second call does nothing.
            if (m_instance != null && m_instanceGuard.Contains(m_instance))
            {
                // The provider is removed from TypeDescriptor before its state is cleared, and the
                // descriptor loses its handler so it stops calling back.
                TypeDescriptor.RemoveProvider(this, m_instance);
                m_instanceGuard.Remove(m_instance);
                m_instance = null;
                m_filterhandler = null;
                if (m_customTypeDescriptor != null)
                {
                    m_customTypeDescriptor.Unregister();
                }
                m_customTypeDescriptor = null;
            }
        }

        public static void UnregisterInstance(object instance)
        {
            if (instance != null && m_instanceGuard.Contains(instance))
            {
                FilterTypeDescriptionProvider pro = m_instanceGuard[instance] as FilterTypeDescriptionProvider;
                if (pro != null)
                {
                    pro.UnregisterInstance();
                }
            }
        }

        private object m_instance;
        private FilterPropertiesHandler m_filterhandler;
        private FilterTypeDescriptor m_customTypeDescriptor;
    }
}
