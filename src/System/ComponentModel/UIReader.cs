/*
 * Type-keyed tables convert UI element properties to and from attribute text, and a per-type cache
 * splits a type's serializable properties into XML attributes and child elements. UIReaderHelper
 * turns strings back into values by target type or by registered name, passing colors to its
 * UIReader. UIWriterHelper formats values by exact runtime type and gives each distinct image or
 * image list a generated ImageRef_n name. WriteImageCollection later emits those images as base64
 * in an ImageData element, so references must be produced before the collection is written;
 * ClearImageList empties the map and restarts the numbering. PropertyCacheCollection builds one
 * PropertyCache per type, whose Write methods emit an object's properties through a UIWriter.
 */
using System;
using System.IO;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Resources;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using Renvaren.UIElements;
using Renvaren.Controls;
using System.ComponentModel.Design.Serialization;

namespace System.ComponentModel
{
	#region Helper classes --------------------------------------------------------------------
	#region UIReaderHelper
	/// <summary>
	/// Keeps two maps filled by the private Add: the inherited one keyed by Type, used by
	/// ToObject(Type, ...), and m_backConvertors keyed by name, used by ToObject(string, ...).
	/// Bitmap is registered through the base Add, so only by type, and no name resolves to it.
	/// </summary>
	internal class UIReaderHelper : Dictionary<Type, StringToObjectDelegate>
	{
		internal Dictionary<string, StringToObjectDelegate> m_backConvertors;
		UIReader m_reader;

		public UIReaderHelper(UIReader reader)
		{
			m_reader = reader;
			m_backConvertors = new Dictionary<string, StringToObjectDelegate>();
			Add(typeof(Color), "Color", new StringToObjectDelegate(ToColor));
			Add(typeof(Font), "Font", new StringToObjectDelegate(TypeConverterEx.ToFont));
			Add(typeof(Rectangle), "Rectangle", new StringToObjectDelegate(TypeConverterEx.ToRectangle));
			Add(typeof(Thickness), "Thickness", new StringToObjectDelegate(TypeConverterEx.ToThickness));
			Add(typeof(Point), "Point", new StringToObjectDelegate(TypeConverterEx.ToPoint));
			Add(typeof(Size), "Size", new StringToObjectDelegate(TypeConverterEx.ToSize));
			Add(typeof(DateTime), "DateTime", new StringToObjectDelegate(TypeConverterEx.ToDateTime));
			Add(typeof(string[]), "StringArray", new StringToObjectDelegate(TypeConverterEx.ToStringArray));
			Add(typeof(double[]), "DoubleArray", new StringToObjectDelegate(TypeConverterEx.ToDoubleArray));
			Add(typeof(int[]), "IntArray", new StringToObjectDelegate(TypeConverterEx.ToInt32Array));
			Add(typeof(uint[]), "UIntArray", new StringToObjectDelegate(TypeConverterEx.ToUInt32Array));
			Add(typeof(int), "Int", new StringToObjectDelegate(ToInt));
			// Icon, Image and Bitmap text is not decoded: ToImageRef returns the attribute string
			// unchanged, which is the reference name rather than an image.
			Add(typeof(Icon), "Icon", new StringToObjectDelegate(ToImageRef));
			Add(typeof(Image), "Image", new StringToObjectDelegate(ToImageRef));
			Add(typeof(Bitmap), new StringToObjectDelegate(ToImageRef));
		}

		/// <summary>
		/// Registers under both keys; a repeated type or name throws from Dictionary.Add.
		/// </summary>
		private void Add(Type type, string name, StringToObjectDelegate toObject)
		{
			Add(type, toObject);
			m_backConvertors.Add(name, toObject);
		}

		/// <summary>
		/// An unregistered name yields null rather than throwing.
		/// </summary>
		public object ToObject(string name, string value)
		{
			StringToObjectDelegate cToObject;
			if (m_backConvertors.TryGetValue(name, out cToObject))
				return cToObject(value);
			return null;
		}

		/// <summary>
		/// Strings pass through unchanged and registered types use their converter. Enums go
		/// through Enum.Parse, which is case-sensitive and accepts combined flags as "A, B". Any
		/// other type yields null. The lookup is by exact type, so a subclass of a registered type
		/// does not match.
		/// </summary>
		public object ToObject(Type type, string value)
		{
			if (type == typeof(string))
				return value;
			StringToObjectDelegate cToObject;
			if (TryGetValue(type, out cToObject))
				return cToObject(value);
			else if (type.IsSubclassOf(typeof(Enum)))
			{
				value = value.Trim();
				return (Enum)Enum.Parse(type, value);
			}
			return null;
		}

		private object ToColor(string value)
		{
			return m_reader.ToColor(value);
		}

		private object ToImageRef(string value)
		{
			return value;
		}

		private object ToInt(string value)
		{
			// NumberStyles.Integer allows surrounding whitespace and a leading sign but no
			// thousands separators; the current culture's number format is used.
			return int.Parse(value, NumberStyles.Integer);
		}
	}
	#endregion UIReaderHelper

	#region UIWriterHelper
	/// <summary>
	/// Pairs a name with the delegate that formats one type for UIWriterHelper.
	/// </summary>
	internal class ConverterItem
	{
		public ObjectToStringDelegate ConvertToString;
		public string Name;

		public ConverterItem(string name, ObjectToStringDelegate toString)
		{
			Name = name;
			ConvertToString = toString;
		}
	}
	internal class UIWriterHelper : Dictionary<Type, ConverterItem>
	{
		/// <summary>
		/// Maps each image object to its generated reference name; keys use the object's own
		/// equality, so the same instance referenced twice shares one name.
		/// </summary>
		Dictionary<object, string> m_images;

		public UIWriterHelper()
		{
			m_images = new Dictionary<object, string>();
			Add(typeof(string), new ConverterItem("Value", new ObjectToStringDelegate(CopyString)));
			Add(typeof(Color), new ConverterItem("Color", new ObjectToStringDelegate(TypeConverterEx.ColorToString)));
			Add(typeof(Font), new ConverterItem("Font", new ObjectToStringDelegate(TypeConverterEx.FontToString)));
			Add(typeof(Rectangle), new ConverterItem("Rectangle", new ObjectToStringDelegate(TypeConverterEx.RectangleToString)));
			Add(typeof(Thickness), new ConverterItem("Thickness", new ObjectToStringDelegate(TypeConverterEx.ThicknessToString)));
			Add(typeof(Point), new ConverterItem("Point", new ObjectToStringDelegate(TypeConverterEx.PointToString)));
			Add(typeof(Size), new ConverterItem("Size", new ObjectToStringDelegate(TypeConverterEx.SizeToString)));
			Add(typeof(DateTime), new ConverterItem("DateTime", new ObjectToStringDelegate(TypeConverterEx.DateTimeToString)));
			Add(typeof(string[]), new ConverterItem("StringArray", new ObjectToStringDelegate(TypeConverterEx.StringArrayToString)));
			Add(typeof(double[]), new ConverterItem("DoubleArray", new ObjectToStringDelegate(TypeConverterEx.SerializeArray<double>.ToString)));
			Add(typeof(int[]), new ConverterItem("IntArray", new ObjectToStringDelegate(TypeConverterEx.SerializeArray<int>.ToString)));
			Add(typeof(uint[]), new ConverterItem("UIntArray", new ObjectToStringDelegate(TypeConverterEx.SerializeArray<uint>.ToString)));
			Add(typeof(Icon), new ConverterItem("Icon", new ObjectToStringDelegate(WriteImageRef)));
			Add(typeof(Image), new ConverterItem("Image", new ObjectToStringDelegate(WriteImageRef)));
			Add(typeof(Bitmap), new ConverterItem("Bitmap", new ObjectToStringDelegate(WriteImageRef)));
		}

		public void ClearImageList()
		{
			m_images.Clear();
		}

		/// <summary>
		/// The lookup uses the exact runtime type: a Bitmap hits its own entry, but other Image
		/// subclasses fall back to invariant string.Format and are not given an image reference. A
		/// null value throws on GetType.
		/// </summary>
		public string ToString(object value)
		{
			ConverterItem cItem;
			if (TryGetValue(value.GetType(), out cItem))
				return cItem.ConvertToString(value);
			return string.Format(CultureInfo.InvariantCulture, "{0}", value);
		}

		private string CopyString(object value)
		{
			return (string)value;
		}

		/// <summary>
		/// Names are numbered from the current count: the first new object gets "ImageRef_1", the
		/// next "ImageRef_2". Names stay unique because entries are only removed all at once, by
		/// ClearImageList.
		/// </summary>
		public string WriteImageRef(object value)
		{
			string strImageRef;
			if (!m_images.TryGetValue(value, out strImageRef))
			{
				strImageRef = "ImageRef_" + (m_images.Count + 1).ToString();
				m_images.Add(value, strImageRef);
			}
			return strImageRef;
		}

		/// <summary>
		/// Writes nothing when no references were made. Image keys become Image elements named by
		/// their reference. An ImageListEx becomes an ImageList element whose ImageSize is scaled
		/// by the unscale factors and truncated, e.g. 32x32 with 0.75 gives "24,24", followed by
		/// its images with a null name. Keys of other types are skipped.
		/// </summary>
		public void WriteImageCollection(UIWriter writer, float X_DPIUnscale, float Y_DPIUnscale)
		{
			if (m_images.Count > 0)
			{
				writer.WriteStartElement("ImageData");
				foreach (KeyValuePair<object, string> kvPair in m_images)
				{
					object obj = kvPair.Key;
					if (obj is Image)
						WriteImageElement(writer, (Image)obj, kvPair.Value);
					else if (obj is ImageListEx)
					{
						ImageListEx cImageList = (ImageListEx)obj;
						Size szImage = cImageList.ImageSize;
						szImage.Width = (int)(X_DPIUnscale * szImage.Width);
						szImage.Height = (int)(Y_DPIUnscale * szImage.Height);

						writer.WriteStartElement("ImageList");
						writer.WriteAttributeString("Name", kvPair.Value);
						writer.WriteAttributeString("ImageSize", String.Format("{0},{1}", szImage.Width, szImage.Height));
						for (int n = 0; n < cImageList.Images.Count; n++)
							WriteImageElement(writer, cImageList.Images[n], null);
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Saves in the image's own raw format and falls back to PNG when that save throws, for
		/// example for in-memory bitmaps whose raw format has no encoder.
		/// </summary>
		private void WriteImageElement(UIWriter writer, Image image, string name)
		{
			string value;
			using (MemoryStream s = new MemoryStream())
			{
				try
				{
					image.Save(s, image.RawFormat);
				}
				catch
				{
					image.Save(s, System.Drawing.Imaging.ImageFormat.Png);
				}
				value = Convert.ToBase64String(s.ToArray());
			}
			if (value != null)
			{
				writer.WriteStartElement("Image");
				writer.WriteAttributeString("Name", name);
				writer.WriteValue(value);
				writer.WriteEndElement();
			}
		}
	}
	#endregion UIWriterHelper
	#endregion Helper classes --------------------------------------------------------------------

	#region PropertyCache
	/// <summary>
	/// Holds one type's serializable properties split into attribute-valued and element-valued
	/// lists; PropertyCacheCollection.Get fills them.
	/// </summary>
	internal class PropertyCache
	{
		public PropertyDescriptorCollection XmlAttributes = new PropertyDescriptorCollection(null);
		public PropertyDescriptorCollection XmlElements = new PropertyDescriptorCollection(null);

		/// <summary>
		/// Skips properties whose ShouldSerializeValue is false or whose value is null, and reports
		/// whether any attribute was written. It opens no element, so the caller must already have
		/// one open.
		/// </summary>
		internal bool WriteAttributes(UIWriter writer, object data)
		{
			PropertyDescriptor cPropInfo;
			object propValue;
			bool wroteAttribs = false;
			for (int nProp = XmlAttributes.Count, i = 0; i < nProp; i++)
			{
				cPropInfo = XmlAttributes[i];
				if (cPropInfo.ShouldSerializeValue(data))
				{
					if ((propValue = cPropInfo.GetValue(data)) != null)
					{
						writer.WriteAttributeObject(cPropInfo.Name, propValue);
						wroteAttribs = true;
					}
				}
			}
			return wroteAttribs;
		}

		/// <summary>
		/// The element is opened lazily, just before the first property that is non-default and
		/// non-null, together with the type attribute when bWriteType is set. An object with
		/// nothing to write therefore produces no element. With a null elementName, bStart starts
		/// true, so properties go into the caller's open element and nothing is closed. Attributes
		/// come first because XML attributes must precede child content.
		/// </summary>
		public void Write(UIWriter writer, object data, string elementName, bool bWriteType)
		{
			PropertyDescriptor cPropInfo;
			bool bStart = elementName == null;
			object propValue;
			int nAttr = XmlAttributes.Count, nElem = XmlElements.Count;
			for (int i = 0; i < nAttr; i++)
			{
				cPropInfo = XmlAttributes[i];
				if (cPropInfo.ShouldSerializeValue(data))
				{
					if ((propValue = cPropInfo.GetValue(data)) != null)
					{
						if (!bStart)
						{
							bStart = true;
							writer.WriteStartElement(elementName);
							if (bWriteType)
								writer.WriteAttributeString(data.GetType());
						}
						writer.WriteAttributeObject(cPropInfo.Name, propValue);
					}
				}
			}
			for (int i = 0; i < nElem; i++)
			{
				cPropInfo = XmlElements[i];
				if (cPropInfo.ShouldSerializeValue(data))
				{
					if ((propValue = cPropInfo.GetValue(data)) != null)
					{
						if (!bStart)
						{
							bStart = true;
							writer.WriteStartElement(elementName);
							if (bWriteType)
								writer.WriteAttributeString(data.GetType());
						}
						writer.WriteProperty(cPropInfo.Name, propValue, cPropInfo.IsReadOnly);
					}
				}
			}
			if (bStart && (elementName != null))
				writer.WriteEndElement();
		}

		/// <summary>
		/// Unlike Write, it ignores ShouldSerializeValue, opens the element whenever elementName is
		/// given, and writes every non-null property even when it holds its default.
		/// </summary>
		internal void WriteAll(UIWriter writer, object data, string elementName, bool bWriteType)
		{
			PropertyDescriptor cPropInfo;
			object propValue;
			int nAttr = XmlAttributes.Count, nElem = XmlElements.Count;
			if (elementName != null)
			{
				writer.WriteStartElement(elementName);
				if (bWriteType)
					writer.WriteAttributeString(data.GetType());
			}
			for (int i = 0; i < nAttr; i++)
			{
				cPropInfo = XmlAttributes[i];
				if ((propValue = cPropInfo.GetValue(data)) != null)
					writer.WriteAttributeObject(cPropInfo.Name, propValue);
			}
			for (int i = 0; i < nElem; i++)
			{
				cPropInfo = XmlElements[i];
				if ((propValue = cPropInfo.GetValue(data)) != null)
					writer.WriteProperty(cPropInfo.Name, propValue, cPropInfo.IsReadOnly);
			}
			if (elementName != null)
				writer.WriteEndElement();
		}
	}
	#endregion PropertyCache

	internal class PropertyCacheCollection : Dictionary<Type, PropertyCache>
	{
		/// <summary>
		/// Builds the cache on the first request for a runtime type and reuses it afterwards.
		/// Descriptors marked Hidden or XmlIgnore are dropped, XmlAttribute ones go to
		/// XmlAttributes, and the rest go to XmlElements. The descriptors come from the first
		/// instance passed in, so per-instance descriptors of later objects of that type are not
		/// picked up.
		/// </summary>
		public PropertyCache Get(object data)
		{
			PropertyCache cPC = null;
			Type type = data.GetType();
			if (!TryGetValue(type, out cPC))
			{
				PropertyDescriptorCollection cList = TypeDescriptor.GetProperties(data);

				cPC = new PropertyCache();
				foreach (PropertyDescriptor cInfo in cList)
				{
					if (cInfo.SerializationVisibility == DesignerSerializationVisibility.Hidden)
						continue;
					// Only the first element descriptor with a given name is kept; attribute names
					// are not checked this way.
					if (cPC.XmlElements[cInfo.Name] != null)
						continue; // artificial extensions of the Control (derived from another control)
					bool bHasXmlAttrib = false;
					bool bHasXmlIgnore = false;
					// XmlIgnore wins over XmlAttribute whatever their order, since finding it ends
					// the scan and the property is skipped.
					foreach (Attribute xA in cInfo.Attributes)
					{

						if (xA is XmlAttributeAttribute)
							bHasXmlAttrib = true;
						else if (xA is XmlIgnoreAttribute)
						{
							bHasXmlIgnore = true;
							break;
						}
					}
					if (bHasXmlIgnore)
						continue;
					if (bHasXmlAttrib)
						cPC.XmlAttributes.Add(cInfo);
					else
						cPC.XmlElements.Add(cInfo);
				}
				this[type] = cPC;
			}
			return cPC;
		}
	}
}
