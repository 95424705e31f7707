/*
 * Makes a copy of a style value. Null stays null, an ICloneable is cloned, a serializable type is
 * round-tripped in memory through binary serialization, and any other object gets a shallow
 * memberwise copy.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Permissions;

namespace Renvaren.UIElements
{
	internal static class ThemeHelper
	{
		public static object CloneStyleValue(object value)
		{
			if (value == null)
			{
				return null;
			}

			Type valueType = value.GetType();
			object clone = value;

			if (value is ICloneable)
			{
				clone = ((ICloneable)value).Clone();
			}
			else if (valueType.IsSerializable)
			{
				System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				using (Stream stream = new MemoryStream())
				{
					formatter.Serialize(stream, value);
					// Rewinds the stream so that Deserialize reads what was just written.
					stream.Seek(0, SeekOrigin.Begin);
					clone = formatter.Deserialize(stream);
				}
			}
			else
			{
				clone = typeof(object).InvokeMember("MemberwiseClone", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, value, new object[0]);
			}

			// The copy is kept only when value.Equals reports it equal. A type that uses reference
			// equality never matches its copy, so for such a type the original instance is
			// returned.
			return value.Equals(clone) ? clone : value;
		}
	}
}
