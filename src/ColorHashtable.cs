/*
 * Reflects once over the public static Color properties of Color and SystemColors to build one
 * shared table keyed by property name, ignoring case. FromName looks a name up there and falls
 * back to Color.Transparent when it is missing.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Case-insensitive lookup of known and system colors by name
	/// </summary>
	internal class ColorHashtable : Hashtable
	{
		public static Color FromName (string name)
		{
			object value = Default[name];
			if (value != null)
				return (Color)value;
			return Color.Transparent;
		}

		private ColorHashtable () : base (StringComparer.OrdinalIgnoreCase)
		{
			FillConstants (this, typeof(Color));
			FillConstants (this, typeof(SystemColors));
		}

		private static void FillConstants (Hashtable hash, Type enumType)
		{
			MethodAttributes attrs = MethodAttributes.Public | MethodAttributes.Static;
			foreach (PropertyInfo prop in enumType.GetProperties ())
			{
				if (prop.PropertyType == typeof(Color))
				{
					MethodInfo getter = prop.GetGetMethod ();
					// Only getters that are both public and static are stored; SystemColors is
					// filled second, so a name on both types keeps its SystemColors value.
					if (getter != null && (getter.Attributes & attrs) == attrs)
						hash[prop.Name] = prop.GetValue (null, null);
				}
			}
		}

		private static readonly ColorHashtable Default = new ColorHashtable ();
	}
}
