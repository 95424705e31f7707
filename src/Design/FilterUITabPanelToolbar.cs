/*
 * Hides data binding, item, orientation, tab-order and layout properties from the grid and from
 * designer serialization for any value FilterElement attaches this filter to.
 */
using System.Collections.Generic;
using System.Collections;

namespace Renvaren.UIElements.Design
{
    public class FilterUITabPanelToolbar : FilterElement
    {
        public FilterUITabPanelToolbar()
            : base()
        {
            
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            // Each call stands alone and skips names the object lacks, so adding or removing a
            // line affects only that property.
            FilterProperty(properties, "DataBindings");
            FilterProperty(properties, "AutoSize");
            FilterProperty(properties, "Visible");
            FilterProperty(properties, "Items");
            FilterProperty(properties, "Orientation");
            FilterProperty(properties, "TabIndex");
            FilterProperty(properties, "TabStop");
            FilterProperty(properties, "Layout");
            FilterProperty(properties, "Margin");
            FilterProperty(properties, "Location");
            FilterProperty(properties, "Size");
            FilterProperty(properties, "HorizontalAlignment");
            FilterProperty(properties, "VerticalAlignment");
        }
    }
}
