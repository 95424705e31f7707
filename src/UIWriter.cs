/*
 * Extends XmlTextWriter to serialize trees of IUISerializable objects. Save clears the helper's
 * image collection and opens a root element carrying the current DPI. It then has the element
 * write itself, and afterwards writes the helper's image collection. Image overloads write the
 * helper's reference strings as attributes during the traversal. WriteProperty picks how to write
 * each value, and property caches are looked up by type and cleared on dispose.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Drawing.Design;
using Renvaren.Drawing;
using System.Globalization;
using System.Text;
using System.Security;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using Renvaren.Controls;

namespace Renvaren.UIElements
{
	public class UIWriter : XmlTextWriter
	{
		internal UIWriterHelper m_helper = new UIWriterHelper();
		/// <summary>
		/// Factors from the current DPI back to 96; at 144 DPI each factor is 96/144, about 0.667.
		/// </summary>
		internal float X_DPIUnscale = 96f / GraphicsEx.CurrentDpi.Width;
		internal float Y_DPIUnscale = 96f / GraphicsEx.CurrentDpi.Height;

		private PropertyCacheCollection m_propertiesCache = new PropertyCacheCollection();

		public UIWriter(TextWriter w) : base(w){}
		public UIWriter(Stream w, Encoding encoding): base(w, encoding){}
		public UIWriter(string filename, Encoding encoding): base(filename, encoding){}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_propertiesCache != null)
				{
					foreach (KeyValuePair<Type, PropertyCache> kvp in m_propertiesCache)
					{
						kvp.Value.XmlAttributes.Clear();
						kvp.Value.XmlElements.Clear();
					}
					m_propertiesCache.Clear();
				}
			}
			m_propertiesCache = null;

			base.Dispose (disposing);
		}

		/// <summary>
		/// The document is built fully in memory, and the file is opened with FileMode.Create only
		/// after serialization returns. An exception while writing the tree therefore leaves an
		/// existing file untouched.
		/// </summary>
		static public void Save(IUISerializable element, string filepath)
		{
			System.IO.MemoryStream mem = new System.IO.MemoryStream();

			if (mem == null)
				throw new OutOfMemoryException();

			using (UIWriter writer = new UIWriter(mem, Encoding.UTF8))
			{
				writer.Save(element);

				using (FileStream filew = File.Open(filepath, FileMode.Create))
				{
					mem.WriteTo(filew);
					filew.Close();
				}
			}
		}

		public void Save(IUISerializable element)
		{
			this.Formatting = Formatting.Indented;
			Size dpi = GraphicsEx.CurrentDpi;

			// Clearing first keeps images from an earlier Save out of this document. The scale
			// factors passed to the image writer stay at 1.
			m_helper.ClearImageList();
			
			WriteStartDocument();
			WriteStartElement("Renvaren.UIElements");

			float x_DpiScale = 1;
			float y_DpiScale = 1;

			// Written as "width,height", for example "96,96".
			WriteAttributeString("DPI", String.Format("{0},{1}", dpi.Width, dpi.Height));
			element.WriteXml(this, null);

			m_helper.WriteImageCollection(this, x_DpiScale, y_DpiScale);

			WriteEndElement();
			WriteEndDocument();
			
			Flush();
		}

		internal PropertyCache GetProperties(object parent)
		{
			return m_propertiesCache.Get(parent);
		}
		

		#region HELPERS
		/// <summary>
		/// Writes nothing when the cache returns no entry for the object.
		/// </summary>
		public void WriteProperties(string elementName, object data, bool bWriteType)
		{
			PropertyCache pri = m_propertiesCache.Get(data);
			if (pri != null)
			{
				pri.Write(this, data, elementName, bWriteType);
			}
		}
		internal void WriteAttributeObject(string name, object value)
		{
			string m_text = m_helper.ToString(value);
			this.WriteAttributeString(name, m_text);
		}

		internal void WriteAttributeString(Type type)
		{
			// The prefix test uses the lowercased module file name, while Substring cuts the
			// type's full name. For a type from a module starting with "renvaren.uielements.", the
			// name Renvaren.UIElements.UIBarItem becomes "UIBarItem" (20 characters removed). For
			// "renvaren.uicharts." modules, 18 characters are removed. Types from any other module
			// are written with their full name and an Assembly attribute holding the simple
			// assembly name.
			string assemblyName = type.Assembly.ManifestModule.Name.ToLower();
			if (assemblyName.StartsWith("renvaren.uielements."))
			{
				this.WriteAttributeString("Type", type.FullName.Substring(20));
			}
			else if (assemblyName.StartsWith("renvaren.uicharts."))
			{
				this.WriteAttributeString("Type", type.FullName.Substring(18));
			}
			else
			{
				this.WriteAttributeString("Type", type.FullName);
				this.WriteAttributeString("Assembly", type.Assembly.GetName().Name);
			}
		}

		internal void WriteProperty(string name, object value, bool bIsReadOnlyProperty)
		{
			// The checks run in order: a self-serializing object wins even when a converter
			// exists. Strings and arrays are kept out of the collection path, so they fall through
			// to the Value attribute.
			IUISerializable uiser = value as IUISerializable;
			if (uiser != null)
			{
				uiser.WriteXml(this, name);
				return;
			}

			ConverterItem itm;
			if (m_helper.TryGetValue(value.GetType(), out itm))
			{
				WriteStartElement("Property");
				WriteAttributeString("Name", name);
				WriteAttributeString(itm.Name, itm.ConvertToString(value));
				WriteEndElement();
				return;
			}

			if ((value is IEnumerable) && !(value.GetType().IsArray) && !(value is string))
			{
				// The collection's Type attribute is written only for properties that are not
				// read-only.
				WriteCollection((IEnumerable) value, name, "Item", !bIsReadOnlyProperty);
				return;
			}

			WriteStartElement("Property");
			WriteAttributeString("Name", name);
			// Formatted with the invariant culture, so 1.5 is written as "1.5" whatever the
			// current locale.
			string m_text = string.Format(CultureInfo.InvariantCulture, "{0}", value);
			WriteAttributeString("Value", m_text);
			WriteEndElement();
		}

		internal void WriteCollection(IEnumerable lst, string collectionName, string itemName, bool bWriteType)
		{
			// Arrays and empty collections write nothing, not even the wrapper element. The first
			// item decides the path. If it is IUISerializable, every later item is cast to that
			// interface, so all items must implement it.
			if (!lst.GetType().IsArray)
			{
				IEnumerator enm = lst.GetEnumerator();
				if (enm != null)
				{
					enm.Reset();
					if (enm.MoveNext())
					{
						object item = enm.Current;
						if (item is IUISerializable)
						{
							if (collectionName != null)
								WriteStartElement(collectionName);
							if (bWriteType)
								WriteAttributeString(lst.GetType());

							do { ((IUISerializable)enm.Current).WriteXml(this, itemName);}
							while (enm.MoveNext());

							if (collectionName != null)
								WriteEndElement();
						}
						else
						{
							if (collectionName != null)
								WriteStartElement(collectionName);

							if (bWriteType)
								WriteAttributeString(lst.GetType());

							do
							{
								item = enm.Current;
								// Null items are skipped. Each other item gets its own element
								// with a Type attribute, followed by its properties from the
								// type's cache.
								if (item != null)
								{
									PropertyCache prop = m_propertiesCache.Get(item);

									WriteStartElement(itemName);
									WriteAttributeString(item.GetType());
									prop.Write(this, item, null, true);
									WriteEndElement();
								}
							}
							while (enm.MoveNext());

							if (collectionName != null)
								WriteEndElement();
						}
					}
				}
			}
		}

		internal void Write(Bitmap image)
		{
			// The helper returns the reference string stored in this attribute.
			this.WriteAttributeString("Source", m_helper.WriteImageRef(image));
		}
		internal void Write(Image image)
		{
			this.WriteAttributeString("Source", m_helper.WriteImageRef(image));
		}
		internal void Write(ImageListEx image)
		{
			this.WriteAttributeString("ImageList", m_helper.WriteImageRef(image));
		}

		#endregion
	}
}
