/*
 * Helpers for design-time binding. They build the list of bindable member paths of a data source,
 * recognise the "(None)" and "(Default)" labels, and reach into a bindings collection through
 * reflection. The collection is handled by convention rather than by a known type. Its string
 * indexer Item returns the binding for a property name, and that indexer's return type is the
 * binding type. Its public Add, Remove and Clear methods are invoked by name. The converters and
 * descriptors use these helpers to read and replace one binding per property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Renvaren.UIElements;

namespace Renvaren.UIElements.Design.Binding
{
	public static class ElementBindingHelper
	{
		public const string NoneString = "(None)";
		public const string DefaultString = "(Default)";
		public const string DataContextString = "(DataContext)";

		public static List<string> GetDataSourcePropertyList(BindingContext context, object dataSource, string dataMember)
		{
			return GetDataSourcePropertyList(context, dataSource, dataMember, false);
		}
		public static List<string> GetDataSourcePropertyList(BindingContext context, object dataSource, string dataMember, bool addDefault)
		{
			return GetDataSourcePropertyList(context, dataSource, dataMember, addDefault, false, false);
		}
		/// <summary>
		/// The list starts with "(None)", then the optional "(Default)" and "(DataContext)", then
		/// the member paths. For example, a source with Name (string) and Address (an object with
		/// City) gives "(None)", "Name", "Address", "Address.City".
		/// </summary>
		public static List<string> GetDataSourcePropertyList(BindingContext context, object dataSource, string dataMember, bool addDefault, bool addDataContext, bool showLists)
		{
			List<string> list = new List<string>();
			list.Add(NoneString);
			if (addDefault)
			{
				list.Add(DefaultString);
			}
			if (addDataContext)
			{
				list.Add(DataContextString);
			}
			if ((context != null) && (dataSource != null))
			{
				// The BindingContext indexer returns the binding manager for this source and
				// member, and its item properties describe a single item.
				PropertyDescriptorCollection itemProperties = context[dataSource, dataMember].GetItemProperties();
				if (itemProperties != null)
				{
					AddPropertyList(context, dataSource, list, itemProperties, null, showLists);
				}
			}
			return list;
		}
		private static void AddPropertyList(BindingContext context, object dataSource, List<string> propertyList, PropertyDescriptorCollection pdc, string bindingPath, bool showLists)
		{
			for (int i = 0; i < pdc.Count; i++)
			{
				bool isListMember = IsListMember(pdc[i]);
				// When showLists is false, list members are skipped and every other member is
				// added and expanded. When it is true, only list members are added, while non-list
				// members are still expanded to reach nested lists; list members themselves are
				// never expanded.
				if (!isListMember || showLists)
				{
					string bindingPath2 = (String.IsNullOrEmpty(bindingPath)) ? pdc[i].Name : (bindingPath + "." + pdc[i].Name);
					if (!showLists | isListMember)
					{
						propertyList.Add(bindingPath2);
					}
					if (!isListMember)
					{
						// Strings, byte arrays and value types are leaves; other reference types are
						// expanded through the BindingContext.
						if ((pdc[i].PropertyType != typeof(string)) && (pdc[i].PropertyType != typeof(byte[])) && !pdc[i].PropertyType.IsValueType)
						{
							// Nested members are reached through the dotted path, for example
							// "Address.City", on the same data source.
							PropertyDescriptorCollection pdc2 = context[dataSource, bindingPath2].GetItemProperties();
							if ((pdc2 != null) && (pdc2.Count > 0))
							{
								AddPropertyList(context, dataSource, propertyList, pdc2, bindingPath2, showLists);
							}
						}
					}
				}
			}
		}

		private static bool IsListMember(PropertyDescriptor property)
		{
			// A byte[] implements IList but is treated as a single value, not a list.
			if (typeof(byte[]).IsAssignableFrom(property.PropertyType))
			{
				return false;
			}
			return typeof(IList).IsAssignableFrom(property.PropertyType);
		}

		public static bool IsDataMemberNone(string dataMember)
		{
			// Null, or "(None)" in any letter case under the current culture, means no binding.
			return (dataMember == null) || (string.Compare(dataMember, NoneString, true, System.Globalization.CultureInfo.CurrentCulture) == 0);
		}

		public static bool IsDataMemberDefault(string dataMember)
		{
			// An empty string, or "(Default)" in any letter case, means the default binding.
			return (dataMember == "") || (string.Compare(dataMember, DefaultString, true, System.Globalization.CultureInfo.CurrentCulture) == 0);
		}

		public static Type GetElementBindingType(object bindings)
		{
			if (bindings != null)
			{
				// Finds the indexer that takes a string; it is null when the collection has none,
				// and the caller then gets null.
				PropertyInfo pi = bindings.GetType().GetProperty("Item", new Type[] { typeof(string) });
				if (pi != null)
					return pi.PropertyType;
			}
			return null;
		}

		public static object CreateElementBinding(IServiceProvider serviceProvider, BaseCollection bindings, string propertyName, string dataMember,
			DataSourceUpdateMode dataSourceUpdateMode, object nullValue, bool formattingEnabled, string formatString)
		{
			Type bindingType = GetElementBindingType(bindings);
			// Requires a six-argument constructor on the binding type; it returns null when the
			// collection has no string indexer.
			if (bindingType != null)
				return TypeDescriptor.CreateInstance(serviceProvider, bindingType, 
					new Type[] { typeof(string), typeof(string), typeof(DataSourceUpdateMode), typeof(object), typeof(bool), typeof(string) }, 
					new object[] { propertyName, dataMember, dataSourceUpdateMode, nullValue, formattingEnabled, formatString });
			return null;
		}

		public static void ClearElementBindings(BaseCollection bindings)
		{
			bindings.GetType().InvokeMember(
				"Clear", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
				null, bindings, null);
		}

		public static void AddElementBinding(BaseCollection bindings, object elementBinding)
		{
			bindings.GetType().InvokeMember(
				"Add", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
				null, bindings, new object[] { elementBinding });
		}

		public static object GetElementBinding(object bindings, string propertyName)
		{
			if (bindings != null)
			{
				PropertyInfo pi = bindings.GetType().GetProperty("Item", new Type[] { typeof(string) });
				if (pi != null)
					return pi.GetValue(bindings, new object[] { propertyName });
			}
			return null;
		}
	}
}
