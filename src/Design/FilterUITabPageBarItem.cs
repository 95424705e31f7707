/*
 * Hides only the Text property of the object this filter is attached to; all its other properties
 * stay visible.
 */
using System.Collections.Generic;
using System.Collections;

namespace Renvaren.UIElements.Design
{
    public class FilterUITabPageBarItem : FilterElement
    {
        public FilterUITabPageBarItem()
            : base()
        {
            
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            FilterProperty(properties, "Text");
        }
    }
}
