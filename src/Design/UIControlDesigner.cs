/*
 * Base designer for controls that shadows the Text property and hides chosen properties under a
 * given parent. When Text is serializable and bindable, PreFilterProperties replaces it with the
 * designer's own Text. It drops the DefaultValueAttribute and remembers that default so
 * ShouldSerializeText and ResetText can use it. OnDataBindingsChanged tracks whether Text is
 * data-bound: while bound, Text shows a bracketed member name, is not serialized and ignores
 * writes through the designer. New components also get AddDefaultData, which derived designers
 * override.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms.Design;

namespace Renvaren.UIElements.Design
{
    public class UIControlDesigner : UIElementDesigner
    {
        private bool m_isTextBind = false;
        private string m_parentType;
        private string[] m_ignoreProperties;
        private object m_defaultTextValue = string.Empty;
        
        public UIControlDesigner()
        {
        }

        /// <summary>
        /// parentType is resolved with Type.GetType. The names in ignoreProperties are removed from
        /// the grid whenever the parent element is of that type or derives from it.
        /// </summary>
        public UIControlDesigner(string parentType, string[] ignoreProperties)
        {
            m_parentType = parentType;
            m_ignoreProperties = ignoreProperties;
        }

        public override void InitializeNewComponent(IDictionary defaultValues)
        {
            base.InitializeNewComponent(defaultValues);
            if (this.Component != null)
            {
                AddDefaultData();
            }
        }

        protected virtual void AddDefaultData()
        {
        }

		protected override void PreFilterProperties(IDictionary properties)
		{
            base.PreFilterProperties(properties);

            PropertyDescriptor textProp = properties["Text"] as PropertyDescriptor;
            if (textProp != null && textProp.SerializationVisibility != DesignerSerializationVisibility.Hidden)
            {
                BindableAttribute prop = textProp.Attributes[typeof(BindableAttribute)] as BindableAttribute;
                if (prop != null && prop.Bindable)
                {
                    List<Attribute> attr = new List<Attribute>();
                    foreach (Attribute btrib in textProp.Attributes)
                    {
                        if(btrib is System.ComponentModel.DefaultValueAttribute)
                            m_defaultTextValue = ((System.ComponentModel.DefaultValueAttribute)btrib).Value;
                        else
                            attr.Add(btrib);
                    }
                    // The new descriptor is reflected on UIControlDesigner, so reads and writes go
                    // through the private Text below, and ShouldSerializeText and ResetText are
                    // found by their naming convention.
                    properties["Text"] = TypeDescriptor.CreateProperty(typeof(UIControlDesigner), "Text", typeof(string), attr.ToArray());
                }
            }

            if (m_parentType != null && m_ignoreProperties != null && this.ParentElement != null)
            {
                // An unresolvable type name gives null and nothing is removed; names that are not
                // in properties leave it unchanged.
                Type parentTp = Type.GetType(m_parentType);
                if (parentTp != null && parentTp.IsAssignableFrom(this.ParentElement.GetType()))
                {
                    for (int i = m_ignoreProperties.Length - 1; i >= 0; --i)
                    {
                        properties.Remove(m_ignoreProperties[i]);
                    }
                }
            }
		}

        private string Text
        {
            get
            {
                return (string)ReflectionHelper.GetProperty(this.Component, "Text");
            }
            set
            {
                if (!m_isTextBind)
                    ReflectionHelper.SetProperty(this.Component, "Text", value);
            }
        }

        /// <summary>
        /// Bound text is never persisted; otherwise Text is written only when it differs from the
        /// remembered default.
        /// </summary>
        bool ShouldSerializeText()
        {
            if (m_isTextBind)
                return false;
            Object text = Text;
            return !Object.Equals(m_defaultTextValue, text);
        }

        void ResetText()
        {
            if (!m_isTextBind)
                ReflectionHelper.SetProperty(this.Component, "Text", m_defaultTextValue);
        }
        
        protected override void OnDataBindingsChanged(object sender, CollectionChangeEventArgs e)
        {
            base.OnDataBindingsChanged(sender, e);

            // Refresh carries no single binding, so the designer treats Text as unbound and
            // restores the default.
            if (e.Action == CollectionChangeAction.Refresh)
            {
                m_isTextBind = false;
                ResetText();
            }
            else if (e.Element != null)
            {
                PropertyDescriptor propProp = TypeDescriptor.GetProperties(e.Element)["PropertyName"];
                if (propProp != null && Object.Equals("Text", propProp.GetValue(e.Element)))
                {
                    if (e.Action == CollectionChangeAction.Add)
                    {
                        m_isTextBind = true;
                        PropertyDescriptor dataMemberProp = TypeDescriptor.GetProperties(e.Element)["DataMember"];
                        if (dataMemberProp != null)
                        {
                            string member = (string)dataMemberProp.GetValue(e.Element);
                            // DataMember "Name" shows "[Name]", and an empty or null member shows
                            // "[Default]". This call bypasses the Text setter, which would ignore
                            // the write now that the flag is set.
                            if (String.IsNullOrEmpty(member))
                                member = "Default";
                            ReflectionHelper.SetProperty(this.Component, "Text", "[" + member + "]");
                        }
                    }
                    else if (e.Action == CollectionChangeAction.Remove)
                    {
                        m_isTextBind = false;
                        ResetText();
                    }
                }
            }
        }
    }
}
