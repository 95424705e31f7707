/*
 * Keeps an ordered list of named style values with linear, first-match lookup by name, reachable
 * through Get, Set and string or object-keyed indexers. Derived styles decode entries into
 * concrete objects and track their progress in m_lastDecodedIndex. Set lowers that index when it
 * changes an earlier entry, and Copy resets it. WriteXml writes only the entries that no decoder
 * has marked as known.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvaren.UIElements.Themes
{
	 public class StyleValues : IDisposable, IDictionary, IUISerializable
	 {
		 internal InternalStyleFlags m_flags;
		 internal List<StyleValue> m_styleValues = new List<StyleValue>();
		 internal object m_themeObject;
		 
		 /// <summary>
		 /// Count of leading entries a derived style has already decoded; entries from here on are
		 /// decoded on next use.
		 /// </summary>
		 protected int	m_lastDecodedIndex;

		 public virtual void Dispose()
		 {
		 }

		 /// <summary>
		 /// Appends without checking for an existing name, so duplicates can exist; lookups then
		 /// see only the first.
		 /// </summary>
		 public void Add(String propertyName, Object value)
		 {
			 m_styleValues.Add(new StyleValue(propertyName,value));
		 }

		 internal void DecodeProperties(object dstObject)
		 {
			 for (int i = m_styleValues.Count - 1; i>=0; i--)
			 {
				 StyleValue el = m_styleValues[i];
			 }
		 }

		 public virtual Object Get(String propertyName)
		 {
			 for (int i = 0;i<m_styleValues.Count; i++)
			 {
				 StyleValue el = m_styleValues[i];
				 // Case-sensitive, culture-aware name match; the first matching entry wins, and a
				 // missing name returns null.
				 if (String.Compare(propertyName, el.Name) == 0)
					 return el.Value;
			 }
			 return null;
		 }

		 /// <summary>
		 /// Same lookup as Get, but a missing name yields defObject instead of null.
		 /// </summary>
		 public Object Get(String propertyName, Object defObject)
		 {
			 for (int i = 0; i < m_styleValues.Count; i++)
			 {
				 StyleValue el = m_styleValues[i];
				 if (String.Compare(propertyName, el.Name) == 0)
					 return el.Value;
			 }
			 return defObject ;
		 }

		 public Object Set(String propertyName, Object value)
		 {
			 for (int i = 0; i < m_styleValues.Count; i++)
			 {
				 StyleValue el = m_styleValues[i];
				 if (String.Compare(propertyName, el.Name) == 0)
				 {
					 // Moves the watermark back so the changed entry is decoded again; an appended
					 // entry already lies past it.
					 if (m_lastDecodedIndex > i)
						 m_lastDecodedIndex = i;
					 el.Value = value;
					 return el.Value;
				 }
			 }
			 m_styleValues.Add(new StyleValue(propertyName, value));
			 return value ;
		 }

		 internal virtual void Copy(StyleValues src)
		 {
			 m_styleValues.Clear();

			 for (int i = 0; i < src.m_styleValues.Count; i++)
				 m_styleValues.Add(src.m_styleValues[i]);
			 
			 // Flags and watermark are reset so a derived style decodes every copied entry again.
			 m_flags = InternalStyleFlags.Empty;
			 m_lastDecodedIndex = 0;
		 }

		 public virtual void ReadXml(UIReader reader)
		 {
		 }
		 /// <summary>
		 /// Each entry not marked known is written under its own name; an empty list writes
		 /// nothing.
		 /// </summary>
		 public virtual void WriteXml(UIWriter writer, string name)
		 {
			 int styleCount = m_styleValues.Count;

			 if (styleCount == 0)
				 return;

			 for (int i = 0; i < styleCount; i++)
			 {
				 StyleValue el = m_styleValues[i];
				 if (el != null && !el.KnownProperty)
					 el.WriteXml(writer, el.Name);
			 }
		 }

		 #region IDictionary Members

		 /// <summary>
		 /// Reading a missing name gives null; writing adds the name or replaces the first match.
		 /// </summary>
		 public Object this[String propertyName]
		 {
			 get
			 {
				 return Get(propertyName);
			 }
			 set
			 {
				 Set(propertyName, value);
			 }
		 }

		 /// <summary>
		 /// Both defer to object, so equality is reference identity.
		 /// </summary>
		 public override bool Equals(object obj)
		 {
			 return base.Equals(obj);
		 }

		 public override int GetHashCode()
		 {
			 return base.GetHashCode();
		 }

		 /// <summary>
		 /// Keys are converted with Convert.ToString and, as with Add, may create duplicates.
		 /// </summary>
		 void IDictionary.Add(object key, object value)
		 {
			 Add(Convert.ToString(key), value);
		 }

		 void IDictionary.Clear()
		 {
			 throw new Exception("The method or operation is not implemented.");
		 }

		 bool IDictionary.Contains(object key)
		 {
			 throw new Exception("The method or operation is not implemented.");
		 }

		 IDictionaryEnumerator IDictionary.GetEnumerator()
		 {
			 throw new Exception("The method or operation is not implemented.");
		 }

		 bool IDictionary.IsFixedSize
		 {
			 get { throw new Exception("The method or operation is not implemented."); }
		 }

		 bool IDictionary.IsReadOnly
		 {
			 get { throw new Exception("The method or operation is not implemented."); }
		 }

		 ICollection IDictionary.Keys
		 {
			 get { throw new Exception("The method or operation is not implemented."); }
		 }

		 void IDictionary.Remove(object key)
		 {
			 throw new Exception("The method or operation is not implemented.");
		 }

		 ICollection IDictionary.Values
		 {
			 get { throw new Exception("The method or operation is not implemented."); }
		 }

		 object IDictionary.this[object key]
		 {
			 get
			 {
				 return this[Convert.ToString(key)];
			 }
			 set
			 {
				 this[Convert.ToString(key)] = value;
			 }
		 }

		 #endregion

		 #region ICollection Members

		 void ICollection.CopyTo(Array array, int index)
		 {
			 throw new Exception("The method or operation is not implemented.");
		 }

		 int ICollection.Count
		 {
			 get { throw new Exception("The method or operation is not implemented."); }
		 }

		 bool ICollection.IsSynchronized
		 {
			 get { throw new Exception("The method or operation is not implemented."); }
		 }

		 object ICollection.SyncRoot
		 {
			 get { throw new Exception("The method or operation is not implemented."); }
		 }

		 #endregion

		 #region IEnumerable Members

		 IEnumerator IEnumerable.GetEnumerator()
		 {
			 throw new Exception("The method or operation is not implemented.");
		 }

		 #endregion
	 }
}
