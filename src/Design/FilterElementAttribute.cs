/*
 * Attribute for classes and properties that carries a type name string; the parameterless
 * constructor and the shared Default instance hold an empty name.
 */
using System;

namespace Renvaren.UIElements.Design
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class FilterElementAttribute : Attribute
    {
        public FilterElementAttribute()
        {
            m_typeName = String.Empty;
        }

        public FilterElementAttribute(string typeName)
        {
            // A null argument is stored as given.
            m_typeName = typeName;
        }

        public string TypeName
        {
            get { return m_typeName; }
        }
        private string m_typeName;

        public static readonly FilterElementAttribute Default = new FilterElementAttribute();
    }
}
