using System.Collections;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Filters a component's property descriptors, keyed by property name, in place.
	/// </summary>
	public delegate void FilterPropertiesHandler(IDictionary properties);
}
