/*
 * Static converters turn text into colors, fonts, geometry structs, dates, images, enums and
 * comma-separated string, double, int and uint arrays, and turn those values back into text.
 * Several pairs match each other: for example, RectangleToString writes X,Y,Width,Height in the
 * same order that ToRectangle reads it back. The methods hold no state. The two delegate types are
 * the signatures under which these converters are stored in type-keyed dictionaries.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.ComponentModel
{
	internal class TypeConverterEx
	{
		internal delegate string ObjectToStringDelegate(object obj);
		internal delegate object StringToObjectDelegate(string str);

		/// <summary>
		/// Pairs a type and a name with its parse and format delegates; the field named ToString
		/// shadows the inherited method name, so ToString on this class refers to the delegate.
		/// </summary>
		internal class ConverterItem
		{
			public StringToObjectDelegate ToObject;
			public ObjectToStringDelegate ToString;
			public string Name;
			public Type Type;

			public ConverterItem(Type type, string name, StringToObjectDelegate toObject, ObjectToStringDelegate toString)
			{
				Type = type;
				Name = name;
				ToObject = toObject;
				ToString = toString;
			}
		}

		/// <summary>
		/// Names are tried in this order: the literal "Transparent", a static property of Color, a
		/// static property of SystemColors, hex with a leading '#', the literal "Empty", then bare
		/// hex. GetProperty makes name matching case-sensitive. Example: "#FF0000FF" parses as
		/// 0xFF0000FF, which is opaque blue.
		/// </summary>
		public static object ToColor(string sColor)
		{
			if (sColor == "Transparent")
				return Color.Transparent;
			else
			{
				PropertyInfo cInfo = typeof(Color).GetProperty(sColor);
				if (cInfo != null)
					return (Color)cInfo.GetValue(null, null);
				else
					cInfo = typeof(SystemColors).GetProperty(sColor);
				if (cInfo != null)
					return (Color)cInfo.GetValue(null, null);
				else if (sColor[0] == '#')
					return Color.FromArgb(Int32.Parse(sColor.Substring(1), System.Globalization.NumberStyles.HexNumber));
				else
					if (sColor == "Empty")
					return Color.Empty;
				else
					return Color.FromArgb(int.Parse(sColor, System.Globalization.NumberStyles.HexNumber));
			}
		}

		/// <summary>
		/// Any color with alpha 0 becomes "Transparent", so its RGB part is not kept. System colors
		/// are written by name. Other colors become '#' plus the ARGB value in uppercase hex, e.g.
		/// opaque red gives "#FFFF0000", which ToColor reads back.
		/// </summary>
		public static string ColorToString(object obj)
		{
			Color color = (Color)obj;
			if (color.A == 0)
				return "Transparent";
			if (color.IsSystemColor)
			{
				try
				{
					return color.Name;
				}
				catch { }
			}
			return String.Format("#{0:X}", color.ToArgb());
		}

		/// <summary>
		/// Parses "family[,size[,style]]": the family is the text before the first comma, the size
		/// defaults to "8" when there is no comma, and everything after the second comma is the
		/// style. Example: "Arial, 9.75pt, style=Bold, Italic" gives Arial, 9.75 and Bold|Italic.
		/// </summary>
		public static Font ToFont(string sFont)
		{
			sFont = sFont.Trim();
			int len = sFont.Length;
			int indexSep1 = sFont.IndexOf(',');
			if (indexSep1 < 0)
				indexSep1 = len;
			// The second comma is searched only after the first; a missing separator index is set
			// to len, which the substring steps below treat as an absent part.
			int indexSep2 = (indexSep1 < (len - 1)) ? sFont.IndexOf(',', indexSep1 + 1) : -1;
			if (indexSep2 < 0)
				indexSep2 = len;

			string fontFamilyName = sFont.Substring(0, indexSep1);
			string sFontSize = (indexSep1 < len) ? sFont.Substring(indexSep1 + 1, indexSep2 - (indexSep1 + 1)).Trim() : "8";
			string sStyle = (indexSep2 < len) ? sFont.Substring(indexSep2 + 1, len - (indexSep2 + 1)).Trim() : "";
			len = sFontSize.Length;
			// The size text is cut at its first letter, so a suffix such as "pt" is dropped; the
			// number is read with the invariant culture, so the decimal separator is '.'.
			int idx = 0;
			for (; idx < len; idx++)
			{
				if (char.IsLetter(sFontSize[idx]))
					break;
			}
			float fFontSize = Convert.ToSingle(sFontSize.Substring(0, idx).Trim(), NumberFormatInfo.InvariantInfo);

			FontStyle fStyle = FontStyle.Regular;
			if (sStyle.Length > 0)
			{
				// A leading "style=" prefix is removed; without it idx is set to 0 so the whole
				// style text is split.
				if (sStyle.StartsWith("style"))
				{
					idx = sStyle.IndexOf('=', 5);
					if (idx > 0) sStyle = sStyle.Substring(idx + 1);
				}
				else idx = 0;
				if (idx >= 0)
				{
					// Each comma-separated name is resolved as a FontStyle field and OR-ed in, so
					// "Bold, Italic" yields Bold|Italic; Regular is 0 and leaves the result
					// unchanged.
					string[] styles = sStyle.Split(',');
					foreach (string s in styles)
						fStyle |= (FontStyle)EnumFromString(typeof(FontStyle), s);
				}
			}
			return new Font(fontFamilyName, fFontSize, fStyle);
		}

		public static object ToPen(string sPen)
		{
			return null;
		}

		/// <summary>
		/// Tries the current culture first, then the invariant culture; when both fail, the
		/// original string is returned, so callers may receive either a DateTime or a string.
		/// </summary>
		public static object ToDateTime(string value)
		{
			try
			{
				return Convert.ChangeType(value, typeof(DateTime), CultureInfo.CurrentCulture);
			}
			catch
			{
				try
				{
					return Convert.ChangeType(value, typeof(DateTime), CultureInfo.InvariantCulture);
				}
				catch
				{
					return value;
				}
			}
		}

		/// <summary>
		/// Tries Convert.ChangeType with the invariant culture, then with the current culture, then
		/// a public or non-public constructor taking one string; returns null when the type has no
		/// such constructor.
		/// </summary>
		public static object ToUnknownType(System.ComponentModel.PropertyDescriptor pi, string value)
		{
			Type type = pi.PropertyType;
			try
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			catch
			{
				try
				{
					return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
				}
				catch
				{
					ConstructorInfo cInfo = pi.PropertyType.GetConstructor(
						BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, // bindingAttr
						null, // binder
						new Type[] { typeof(string) }, // types
						null // modifiers
						);
					if (cInfo == null)
						return null;
					else
						return cInfo.Invoke(new string[] { value });
				}
			}
		}

		public static object ToThickness(string str)
		{
			return new Renvaren.UIElements.Thickness(str);
		}

		/// <summary>
		/// Expects "X,Y,Width,Height" as RectangleToString writes it; parts after the fourth are
		/// ignored.
		/// </summary>
		public static object ToRectangle(string sRect)
		{
			string[] parts = sRect.Split(new char[] { ',' });
			return new Rectangle(Int32.Parse(parts[0]), Int32.Parse(parts[1]), Int32.Parse(parts[2]), Int32.Parse(parts[3]));
		}

		public static object ToSize(string sRect)
		{
			string[] parts = sRect.Split(new char[] { ',' });
			return new Size(Int32.Parse(parts[0]), Int32.Parse(parts[1]));
		}

		public static object ToPoint(string sRect)
		{
			string[] parts = sRect.Split(new char[] { ',' });
			return new Point(Int32.Parse(parts[0]), Int32.Parse(parts[1]));
		}

		/// <summary>
		/// Decodes base64 image bytes; the stream is left open, since GDI+ needs it for the
		/// Bitmap's lifetime.
		/// </summary>
		public static object ToImage(string value)
		{
			return new Bitmap(new System.IO.MemoryStream(Convert.FromBase64String(value)));
		}

		/// <summary>
		/// Only string[], double[], int[] and uint[] are handled; any other type yields null.
		/// Doubles use the invariant culture, while int and uint use the current culture. An empty
		/// string splits into one empty item, which the numeric conversions reject with an
		/// exception instead of returning an empty array.
		/// </summary>
		public static IEnumerable ToArray(Type type, string value)
		{
			string[] items = value.Split(new char[] { ',' });
			int n = items.Length;
			if (type == typeof(string[]))
				return items;
			else if (type == typeof(double[]))
			{
				double[] values = new double[n];
				for (int i = 0; i < n; i++)
					values[i] = Convert.ToDouble(items[i], CultureInfo.InvariantCulture);
				return values;
			}
			else if (type == typeof(int[]))
			{
				int[] values = new Int32[n];
				for (int i = 0; i < n; i++)
					values[i] = Convert.ToInt32(items[i]);
				return values;
			}
			else if (type == typeof(uint[]))
			{
				uint[] values = new UInt32[n];
				for (int i = 0; i < n; i++)
					values[i] = Convert.ToUInt32(items[i]);
				return values;
			}
			else
				return null;
		}

		public static object ToStringArray(string value)
		{
			return value.Split(new char[] { ',' });
		}

		/// <summary>
		/// Same parsing as the double[] branch of ToArray.
		/// </summary>
		public static object ToDoubleArray(string value)
		{
			string[] items = value.Split(new char[] { ',' });
			int n = items.Length;
			double[] array = new double[n];
			for (int i = 0; i < n; i++)
				array[i] = Convert.ToDouble(items[i], CultureInfo.InvariantCulture);
			return array;
		}

		public static object ToInt32Array(string value)
		{
			string[] items = value.Split(new char[] { ',' });
			int n = items.Length;
			int[] array = new Int32[n];
			for (int i = 0; i < n; i++)
				array[i] = Convert.ToInt32(items[i]);
			return array;
		}

		public static object ToUInt32Array(string value)
		{
			string[] items = value.Split(new char[] { ',' });
			int n = items.Length;
			uint[] array = new UInt32[n];
			for (int i = 0; i < n; i++)
				array[i] = Convert.ToUInt32(items[i]);
			return array;
		}

		/// <summary>
		/// The trimmed name is looked up as a public static field, so matching is case-sensitive,
		/// numeric text is not accepted, and an unknown name makes GetField return null, which then
		/// throws.
		/// </summary>
		public static Enum EnumFromString(Type enumType, string sValue)
		{
			sValue = sValue.Trim();
			return (Enum)enumType.GetField(sValue).GetValue(null);
		}

		#region Convert to String
		/// <summary>
		/// Writes "name,size,style" in the invariant culture with the size in points. A multi-flag
		/// style such as "Bold, Italic" adds further commas, which ToFont keeps together because it
		/// takes everything after the second comma as the style.
		/// </summary>
		public static string FontToString(object value)
		{
			Font font = value as Font;
			return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", font.Name, font.SizeInPoints, font.Style);
		}

		/// <summary>
		/// Uses the current culture, so ToDateTime's first attempt reads it back only under the
		/// same culture.
		/// </summary>
		public static string DateTimeToString(object obj)
		{
			return ((DateTime)obj).ToString();
		}

		public static string ThicknessToString(object obj)
		{
			return ((Renvaren.UIElements.Thickness)obj).ToShortString();
		}

		public static string RectangleToString(object obj)
		{
			Rectangle rect = (Rectangle)obj;
			return String.Format("{0},{1},{2},{3}", rect.X, rect.Y, rect.Width, rect.Height);
		}

		public static string PointToString(object obj)
		{
			Point point = (Point)obj;
			return String.Format("{0},{1}", point.X, point.Y);
		}

		public static string SizeToString(object obj)
		{
			Size size = (Size)obj;
			return String.Format("{0},{1}", size.Width, size.Height);
		}

		public static string StringArrayToString(object value)
		{
			return String.Join(",", (string[])value);
		}

		/// <summary>
		/// Joins elements with ',' using invariant formatting. The last element is appended outside
		/// the loop, so no trailing comma appears, and an empty array gives "". Example: {1.5, 2}
		/// gives "1.5,2".
		/// </summary>
		public static class SerializeArray<T>
		{
			public static string ToString(object obj)
			{
				System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
				T[] items = (T[])obj;
				int n = items.Length;
				if (n > 0)
				{
					int i = 0;
					for (; i < n - 1; i++)
					{
						strBuilder.Append(Convert.ToString(items[i], CultureInfo.InvariantCulture));
						strBuilder.Append(',');
					}
					strBuilder.Append(Convert.ToString(items[i], CultureInfo.InvariantCulture));
					return strBuilder.ToString();
				}
				else
					return "";
			}
		}

		/// <summary>
		/// Covers the same four array types as ToArray and returns null for any other value.
		/// </summary>
		public static string ArrayToString(object value)
		{
			if (value is string[])
				return String.Join(",", (string[])value);
			else if (value is double[])
				return SerializeArray<double>.ToString(value);
			else if (value is int[])
				return SerializeArray<int>.ToString(value);
			else if (value is uint[])
				return SerializeArray<uint>.ToString(value);
			return null;
		}
		#endregion
	}
}
