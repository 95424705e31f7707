/*
 * Hides a fixed set of layout, appearance, focus, image and text properties from the grid and from
 * generated code, through the FilterElement pre-filter hook, for any object this filter is
 * attached to.
 */
using System.Collections.Generic;
using Renvaren.UIElements.Design;
using System.Collections;

namespace Renvaren.UIElements.Design
{
    public class FilterUIBaseButtonBarItemTemplate : FilterElement
    {
        public FilterUIBaseButtonBarItemTemplate()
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
        /// FilterProperty ignores names that are not in the object's property table, so this list
        /// may include properties a given type lacks.
        /// </summary>
        static readonly string[] FilterProperties = { "DataBindings", "AppearanceStyle", "BorderColor", "BorderThickness", "TabIndex", "Enabled", "HorizontalAlignment", "AutoCheck", "Margin", "Size", "Location", "Visible", "AutoSize", "VerticalAlignment", "Image", "ImageAlignment", "ImageIndex", "ImageList", "ImageTranspatentColor", "Tag", "Text", "IsFocusable", "FocusedBackground", "FocusedText", "FocusedImage", "PressedImage", "TextImageRelation", "RoundedCornerRadius", "RoundedCornerStyles" };
    }
}
