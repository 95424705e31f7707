/*
 * A component container whose sites each carry their own dictionary service. CreateSite wraps
 * every site produced by the base Container in a PasteContainerSite. That wrapper passes the
 * component, container, design mode and name straight through to the underlying site. As a service
 * provider it answers only IDictionaryService, with itself, and returns null for every other
 * service type, so components sited here cannot reach any service beyond that dictionary.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Drawing.Drawing2D;

namespace Renvaren.UIElements.Design
{
    using Drawing;


    internal class PasteContainer : Container
    {
        public PasteContainer()
        {
        }

        protected override ISite CreateSite(IComponent component, string name)
        {
            ISite site = base.CreateSite(component, name);
            // A null site from the base is returned as is, without a wrapper.
            if (site != null)
            {
                return new PasteContainerSite(site);
            }
            return site;
        }

        internal class PasteContainerSite : ISite, IServiceProvider, IDictionaryService
        {
            private ISite m_baseSite;
            /// <summary>
            /// Created on the first SetValue; until then every lookup returns null.
            /// </summary>
            private Hashtable m_dictionary;

            public PasteContainerSite(ISite site)
            {
                m_baseSite = site;
            }

            IComponent ISite.Component
            {
                get
                {
                    return m_baseSite.Component;
                }
            }

            IContainer ISite.Container
            {
                get
                {
                    return m_baseSite.Container;
                }
            }

            bool ISite.DesignMode
            {
                get
                {
                    return m_baseSite.DesignMode;
                }
            }

            string ISite.Name
            {
                get
                {
                    return m_baseSite.Name;
                }
                set
                {
                    m_baseSite.Name = value;
                }
            }

            object IServiceProvider.GetService(Type serviceType)
            {
                if (serviceType == typeof(IDictionaryService))
                    return this;

                return null;
            }

            object IDictionaryService.GetKey(object value)
            {
                if (m_dictionary != null)
                {
                    // A linear scan that returns the key of the first entry whose value equals the
                    // argument. When several keys share a value, Hashtable order decides which key
                    // wins. A null argument never matches.
                    foreach (DictionaryEntry entry in m_dictionary)
                    {
                        object entryValue = entry.Value;
                        if (value != null && value.Equals(entryValue))
                        {
                            return entry.Key;
                        }
                    }
                }
                return null;
            }

            object IDictionaryService.GetValue(object key)
            {
                if (m_dictionary != null)
                {
                    // A missing key gives null, while a null key makes Hashtable throw
                    // ArgumentNullException.
                    return m_dictionary[key];
                }
                return null;
            }

            void IDictionaryService.SetValue(object key, object value)
            {
                if (m_dictionary == null)
                {
                    m_dictionary = new Hashtable();
                }
                // Storing null removes the key, so to GetValue a null value and an absent key look
                // the same.
                if (value == null)
                {
                    m_dictionary.Remove(key);
                }
                else
                {
                    m_dictionary[key] = value;
                }
            }
        }
    }


}
