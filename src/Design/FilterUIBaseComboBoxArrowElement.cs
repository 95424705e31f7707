/*
 * Hides the state, layout, focus and sizing properties listed below from the grid and from
 * serialized code for any object FilterElement attaches this filter to.
 */
using System.Collections.Generic;
using System.Collections;

namespace Renvaren.UIElements.Design
{
    public class FilterUIBaseComboBoxArrowElement : FilterElement
    {
        public FilterUIBaseComboBoxArrowElement()
            : base()
        {
            
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            foreach (string s in FilterProperties)
            {
                FilterProperty(properties, s);
            }
        }

        /// <summary>
        /// Names not found in the property table are skipped without error.
        /// </summary>
        static readonly string[] FilterProperties = { "Enabled", "TabIndex", "Visible", "Name", "AutoSize", "IsPressed", "Layout", "Margin", "Size", "Location", "HorizontalAlignment", "VerticalAlignment", "IsFocusable", "FocusedBackground" };        
    }
}
