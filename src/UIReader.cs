/*
 * Turns an XML user-interface description into live objects by extending XmlTextReader with
 * decoding helpers. The Load overloads hand a stream to DecodeContent. DecodeContent works out DPI
 * scaling from the root "Renvaren.UIElements" element and builds each child element from its Type
 * attribute. That object then reads its own XML by calling back into ReadProperties, SetProperty,
 * ReadCollection and the color, brush and text converters while the reader sits on its element.
 * Image properties met before the ImageData section are queued and assigned when that section is
 * read. Image lists are cached by name so every reference gets one instance, and the UIResources
 * result owns images and lists for the caller to dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Renvaren.Controls;
using Renvaren.UIElements.Themes;
using Renvaren.UIElements.Controls;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Special XmlReader with some decoding functions
	/// </summary>
	public class UIReader : XmlTextReader
	{
		/// <summary>
		/// Created by the Stream constructor and again at the start of DecodeContent; supplies
		/// string-to-value conversion and the attribute back convertors used by
		/// ReadPropertyElement.
		/// </summary>
		internal UIReaderHelper m_helper;
		/// <summary>
		/// When true, DecodeContent resets the current theme's scale flags before scaling each
		/// top-level element.
		/// </summary>
		internal bool m_bScaleBorders = true;
		/// <summary>
		/// Design DPI divided by 96, for example 1.25 for a design DPI of 120; CreateObject applies
		/// it to every new UIElement while bNeedScale is set.
		/// </summary>
		private SizeF scaleFactor = SizeF.Empty;
		private bool bNeedScale;
		/// <summary>
		/// Named shared objects such as colors, brushes and text styles, filled by AddObjectToStack
		/// and resolved by name in ToColor, ToUIBrush and ToUIText; created lazily and disposed
		/// with the reader.
		/// </summary>
		private XmlObjects m_stack;
		internal string m_folder;
		/// <summary>
		/// Image lists keyed by name, shared by GetImageList, ImageListFromString and the ImageList
		/// branch of ReadImageData so one name maps to one instance.
		/// </summary>
		private System.Collections.Hashtable m_htImageLists = new System.Collections.Hashtable();
		/// <summary>
		/// Pending image assignments recorded by RegisterImageLoad and resolved when matching Image
		/// elements are decoded.
		/// </summary>
		private List<ImageProperties> m_imgList;

		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(System.IO.Stream input) : base(input) { m_helper = new UIReaderHelper(this); }
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(string url) : base(url) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(TextReader input) : base(input) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		protected UIReader(XmlNameTable nt) : base(nt) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(System.IO.Stream input, XmlNameTable nt) : base(input, nt) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(string url, System.IO.Stream input) : base(url, input) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(string url, TextReader input) : base(url, input) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(string url, XmlNameTable nt) : base(url, nt) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(TextReader input, XmlNameTable nt) : base(input, nt) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(System.IO.Stream xmlFragment, XmlNodeType fragType, XmlParserContext context) : base (xmlFragment, fragType, context) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(string url, System.IO.Stream input, XmlNameTable nt) : base(url, input, nt) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(string url, TextReader input, XmlNameTable nt) : base(url, input, nt) {}
		/// <summary>
		/// UI reader constructor
		/// </summary>
		public UIReader(string xmlFragment, XmlNodeType fragType, XmlParserContext context) : base (xmlFragment, fragType, context) {}

		/// <summary>
		/// Disposes the reader
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The stack's objects are disposed with the reader; nulling the field makes a second
			// Dispose skip them.
			base.Dispose (disposing);
			if (m_stack != null)
			{
				m_stack.ClearAndDispose ();
				m_stack = null;
			}
		}


		/// <summary>
		/// Loads a file into a control
		/// </summary>
		public static UIElementControl Load(Form form, System.IO.Stream xmlStream, out UIResources images)
		{
			// Layout is suspended on both the form and the control so adding the control does not
			// trigger intermediate layout passes; when the decoded root is not a UIElementControl,
			// nothing is added and null is returned, though images may still be filled.
			UIElementControl uiElemControl = null;
			form.SuspendLayout();
			form.AutoScroll = false;
			object p = Load(xmlStream, out images);
			if (p is UIElementControl)
			{
				uiElemControl = (UIElementControl)p;
				uiElemControl.SuspendElementLayout();
				form.Controls.Add (uiElemControl);
				uiElemControl.ResumeElementLayout(false);
			}
			form.ResumeLayout(false);
			return uiElemControl;
		}

		/// <summary>
		/// Loads a file
		/// </summary>
		public static object Load(string path, out UIResources images)
		{
			// An empty file returns null with images left null; otherwise the whole file is copied
			// into memory and decoded from there.
			images = null;
			using (FileStream fileStream = File.OpenRead(path))
			{
				int nBytes = (int)fileStream.Length;
				if (nBytes <= 0)
					return null;
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// SetLength sizes the memory stream so GetBuffer exposes an array at least
					// that long, which Read fills directly; the position stays at 0, so decoding
					// starts at the first byte.
					memoryStream.SetLength(nBytes);
					fileStream.Read(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
					fileStream.Close();
					return Load(memoryStream, out images);
				}
			}
		}

		/// <summary>
		/// Loads a file from a stream
		/// </summary>
		public static object Load(System.IO.Stream stream, out UIResources images)
		{
			// Disposing the reader after decoding also disposes the objects held in its stack.
			using (UIReader uIReader = new UIReader(stream))
				return uIReader.DecodeContent(out images);
		}

		/// <summary>
		/// Starts decoding
		/// </summary>
 		public object DecodeContent(out UIResources images)
		{
			object o = null;
			Size curDpi = GraphicsEx.CurrentDpi;
			// Used when the root has no DPI attribute, giving a scale factor of 1.
			Size designDpi = new Size(96, 96);
			bNeedScale = false;
			m_helper = new UIReaderHelper(this);	// hacky, but at least OK for anything except nested Reads (we need m_helper to be set before Read is called)
			images = null;

			// Without a root element named "Renvaren.UIElements" nothing is decoded and null is
			// returned.
			if (ReadToDescendant("Renvaren.UIElements"))
			{
				string strDpi = this["DPI"];
				bool bCheckScale = false;
				SizeF scale = SizeF.Empty;
				if (!string.IsNullOrEmpty(strDpi))
					designDpi = (Size)TypeConverterEx.ToSize(strDpi);

				//checking for the scale
				if (designDpi != Size.Empty)
				{
					// Example: design DPI 120 on a 96 DPI screen gives scaleFactor 1.25 and scale
					// 0.8; bNeedScale and bCheckScale are then both true, so CreateObject applies
					// 1.25 to each new UIElement and the top-level element is later passed 0.8.
					scaleFactor.Width = designDpi.Width / 96.0f;
					scaleFactor.Height = designDpi.Height / 96.0f;
					scale.Width = (float)curDpi.Width / (float)designDpi.Width;
					scale.Height = (float)curDpi.Height / (float)designDpi.Height;

					bNeedScale = !scaleFactor.Width.Equals(1) || !scaleFactor.Height.Equals(1);
					bCheckScale = designDpi != curDpi;
				}


				// An empty root element yields null.
				if (!IsEmptyElement)
				{
					// Each child's ReadXml must consume that child's content, so the next Read
					// lands on a sibling or on the root's end tag. Every non-ImageData child
					// replaces o, so the last object built is the one returned.
					while (Read() && NodeType != XmlNodeType.EndElement)
					{
						if (NodeType == XmlNodeType.Element)
						{
							if (Name == "ImageData")
								ReadImageData(out images);
							else
							{
								o = CreateObject(this["Type"]);
								UIElementControl element = o as UIElementControl;
								if (element != null)
								{
									element.SuspendElementLayout();
									element.ReadXml (this);									
									// When screen and design DPI match but differ from 96, the
									// element is only marked as scaled instead of being rescaled.
									if (bCheckScale)
									{
										if (m_bScaleBorders) UIThemeManager.CurrentTheme.ResetScaleFlags();
										element.Scale(scale);
									}
									else if (curDpi.Width != 96 || curDpi.Height != 96)
										element.IsScaled = true;

									element.ResumeElementLayout(true);
								}
								else
								{
									IUISerializable uiSerialize = o as IUISerializable;
									if (uiSerialize != null)
										uiSerialize.ReadXml (this);
								}
							}
						}
					}
				}
			}
			// The reader is closed after one decode, so it cannot be reused.
			Close();
			return o;
		}
		internal XmlObjects StockObjects
		{
			get { if (m_stack == null) m_stack = new XmlObjects(); return m_stack; }
		}

		internal void AddObjectToStack(string nameText, object obj)
		{
			if (m_stack == null)
				m_stack = new XmlObjects();
			// The indexer replaces an existing entry, so a later definition of the same name wins.
			m_stack[nameText] = obj;
		}
		internal object GetStackObject(string name)
		{
			if (m_stack == null)
				m_stack = new XmlObjects();
			object obj;
			// A missing name yields null rather than an exception.
			if (!m_stack.TryGetValue(name, out obj))
				return null;
			return obj;
		}
		// read the current value of this element's AttributeText attribute as an int
		internal int AttributeToInt(string name)
		{
			// The parameter is reused to hold the attribute's value. A missing or empty attribute
			// gives 0, and non-numeric text makes Convert.ToInt32 throw.
			name = this[name];
			if (name == null || name == "")
				return 0;
			return Convert.ToInt32(name);
		}

		internal object AttributeToEnum(Type enumType, string name, object defaultVal)
		{
			name = this[name];
			if (name == null || name == "")
				return defaultVal;
			// Parsing ignores case, so "left" matches a member named Left.
			return Enum.Parse(enumType, name, true);
		}

		/// <summary>
		/// Reads children of the ImageData element until its end tag; Image elements become images
		/// and ImageList elements become filled lists, all added to the returned resources for
		/// disposal.
		/// </summary>
		private void ReadImageData (out UIResources images)
		{
			images = new UIResources();
			while (Read() && this.NodeType != XmlNodeType.EndElement)
			{
				if (this.NodeType == XmlNodeType.Element)
				{
					// The Name attribute must be taken before decoding, because ReadBase64 moves
					// the reader past the element's content.
					string name = this["Name"];
					if (this.Name == "Image")
					{
						Image img = ReadImageData();
						if (img != null)
						{
							images.Add (img);
							// Every queued assignment whose image name equals this Name receives
							// the image, but only through a property whose type is exactly Image.
							if (m_imgList != null) 
							{
								foreach (ImageProperties pi in m_imgList)
								{
									if (name == pi.imageName)
									{
										PropertyDescriptor pd = TypeDescriptor.GetProperties(pi.parent)[pi.propertyName];
										if (pd != null && pd.PropertyType == typeof (Image))
										{
											pd.SetValue(pi.parent, img);
										}
									}
								}
							}
						}
					}
					else if (this.Name == "ImageList")
					{						
						// A list already handed out by GetImageList or ImageListFromString under
						// this name is reused, so controls that hold it see the images added here.
						Component list = null;
						if (m_htImageLists.Contains(name))
							list = m_htImageLists[name] as Component;
						
						if (list == null)
							list = new ImageListEx();

						if (list is ImageListEx)
						{
							// ImageSize defaults to 16x16 when absent; BeginInit and EndInit
							// bracket the additions only for ImageListEx.
							string strSize = this["ImageSize"];
							((ImageListEx)list).ImageSize = (strSize!=null)?(Size)TypeConverterEx.ToSize(strSize):new Size(16, 16);
							((ISupportInitialize)list).BeginInit();
						}
						
						images.Add (list);
						// Nested Image elements are decoded until the ImageList end tag, and
						// undecodable images are skipped.
						while (Read() && this.NodeType != XmlNodeType.EndElement)
						{
							if (this.NodeType == XmlNodeType.Element)						
								if (this.Name == "Image")
								{
									Image img = ReadImageData();
									if (img != null)
									{
										if (list is ImageListEx)
											((ImageListEx)list).Images.Add(img);
										else if (list is ImageList)
											((ImageList)list).Images.Add(img);
									}
								}
						}
						if (list is ImageListEx)
							((ISupportInitialize)list).EndInit();

					}
				}
			}
		}

		/// <summary>
		/// ReadBase64 decodes the element's text in 8000-byte chunks until it returns 0; any
		/// failure while decoding or building the bitmap yields null.
		/// </summary>
		private Image ReadImageData()
		{			
			Bitmap img = null;
			byte[] buffer = new byte [8000];
			try
			{
				using (System.IO.MemoryStream imageStream = new System.IO.MemoryStream())
				{
					int len;
					while ((len = ReadBase64(buffer, 0, 8000)) > 0)
						imageStream.Write(buffer, 0, len);
					imageStream.Position = 0;
					img = BitmapEx.FromStream(imageStream);
				}
			}
			catch {}
			buffer = null;
			return img;			
		}
	
		/// <summary>
		/// Used to mark the property when we cant decode the image immediatelly
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="property"></param>
		/// <param name="sName"></param>
		public void RegisterImageLoad(object parent, string property, string sName)
		{
			// Entries stay queued until ReadImageData matches them by image name.
			if (m_imgList == null)
				m_imgList = new List<ImageProperties>();
			m_imgList.Add(new ImageProperties(parent, property, sName));
		}
		
		/// <summary>
		/// Returns an Image List object based on the name
		/// </summary>
		/// <param name="sName"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public Component GetImageList(string sName, string type)
		{
			// An empty name gives null, and a cached name returns the cached list whatever type is
			// asked for.
			if (sName == null || sName == "")
				return null;

			if (m_htImageLists.Contains(sName))
				return (Component)m_htImageLists[sName];

			Component list = null;

			// An empty type or "ImageListEx" creates an ImageListEx scaled from 96 DPI; any other
			// type name creates a plain ImageList, which is then cached under the name.
			if (string.IsNullOrEmpty(type) || string.Compare(type, typeof(ImageListEx).Name) == 0)
			{
				list = new ImageListEx();
				((ImageListEx) list).AutoScaleDimensions = new SizeF(96, 96);

			}
			else	// ImageList
			{
				list = new ImageList();
			}

			m_htImageLists.Add(sName, list);
			return list;
		}
		/// <summary>
		/// Returns an ImageList object based on the string
		/// </summary>
		/// <param name="sList"></param>
		/// <returns></returns>
		public ImageList ImageListFromString (string sList)
		{
			// Returns the list cached under this name, or creates and caches a plain ImageList.
			if (sList == null || sList == "")
				return null;
			if (m_htImageLists.Contains(sList))
				return (ImageList)m_htImageLists[sList];
			ImageList list = new ImageList();			
			m_htImageLists.Add (sList, list);
			return list;
		}

		private Component ReadImageList()
		{
			try
			{				
				// The list name comes from the Source attribute, or from Value when Source is
				// absent, and the Type attribute selects the class; any exception gives null.
				string sName = this["Source"];
				if (sName == null)
					sName = this["Value"];
		
				return GetImageList(sName, this["Type"]);

			}
			catch {}
			return null;
		}


		/// Only color names and ARGB hex values is supported
		internal Color ToColor(string col)
		{
			// Text starting with '#' is parsed as hexadecimal ARGB: "#FF0000FF" is opaque blue,
			// while six digits such as "#FF0000" leave the alpha byte at 0. Other text is looked
			// up as a named stack color, then as a color name.
			Color c;
			if (col[0] == '#')
				c = Color.FromArgb(int.Parse(col.Substring(1), System.Globalization.NumberStyles.HexNumber));
			else
			{
				object o = GetStackObject(col);
				if (o is Color)
					return (Color)o;
				
				c = ColorHashtable.FromName(col);
				
			}

			return c;
		}

		internal UIBrush ToUIBrush(string value)
		{
			// '#' text gives a solid brush; a name resolves a stack brush (copied), gradient or
			// color into a new brush, and an unknown name gives null.
			if (value[0] == '#')
				return new UIBrush(ToColor(value));
			object o;
			UIBrush b = null;
			if (m_stack != null && m_stack.TryGetValue (value, out o))
			{
				if (o is UIBrush)
				{
					// make sure we return a new instance of UIBrush
					b = new UIBrush((short)0);
					b.Copy((UIBrush)o);
				}
				else if (o is GradientColor)
				{
					b = new UIBrush((GradientColor)o);
				}
				else if (o is Color)
				{
					b =  new UIBrush((Color)o);
				}
			}
			return b;			
		}
		internal UIText ToUIText (string value)
		{
			// '#' text sets only the foreground color; otherwise a stack UIText is copied or a
			// stack color used, and an unknown name gives null.
			UIText t = null;
			if (value[0] == '#')
			{
				t = new UIText();
				t.ForeColor = ToColor(value);
			}
			else
			{
				object o;
				if (m_stack != null && m_stack.TryGetValue (value, out o))
				{
					if (o is UIText)
						t = new UIText((UIText)o);
					else if (o is System.Drawing.Color)
						t = new UIText((Color)o);
				}
			}
			return t;
		}

		/// <summary>
		/// Fallback decoder that rejects everything, so an attribute no property accepts makes
		/// ReadProperties throw.
		/// </summary>
		private bool DefaultDecodeXmlProperty(string name, string value, object userParam, bool bIsAttribute)
		{
			return false;	// return false to indicate failure (did not decode successfully)
		}

		/// <summary>
		/// Attributes are applied first and then child elements; the Type attribute is neither set
		/// nor counted.
		/// </summary>
		internal bool ReadProperties(object obj, DecodeXmlPropertyDelegate decoder, object userParam)
		{
			// go through all the atributes and read the properties if we can
			// if this element has subelements, then read all properties until
			// we hit an EndElement xml element type

			bool bEmpty = IsEmptyElement;		// this must be called before MoveToNextAttribute, since MoveToNextAttribute
												// creates a new string instance for IsEmptyElement
			int nProps = 0;

			if (decoder == null)
				decoder = DefaultDecodeXmlProperty;

			while (MoveToNextAttribute())
			{
				string name = Name;
				string val = Value;
				// Each attribute goes first to SetPropertyValue, then to the decoder, and throws
				// when both reject it.
				if (name != "Type")
				{
					++nProps;
				
					if (!SetPropertyValue (obj, name, val))
					{
						if (!decoder(name, val, userParam, true))
							throw new Exception (string.Format("Xml argument \"{0}\" cant be decoder for object {1}", name, obj.GetType().Name));
					}
						
				}
			}

			if (!bEmpty)
			{
				while (Read())
				{
					if (NodeType == XmlNodeType.Element)
					{
						string name = this.Name;

						++nProps;

						// Property elements are set by name; other elements go first to the
						// decoder, then to a property found by element name or by the Name
						// attribute. An element with no matching property is left unapplied.
						if (name == "Property")
							ReadAndSetPropertyElement(obj);
						else if (!decoder(name, null, userParam, false))
						{

							PropertyDescriptor pi = TypeDescriptor.GetProperties(obj).Find (name, false);
							if (pi == null)
								pi = TypeDescriptor.GetProperties(obj).Find (this["Name"], false);

							// not an inner structure
							if (pi != null)
							{
								if (!SetProperty(pi, obj))
									throw new Exception (string.Format("Xml element {0} cant be decoder for object {1}", name, obj.GetType().Name));
							}
						}
					}
					else if (NodeType == XmlNodeType.EndElement)
						break;
				}
			}

			// return true if we read at least one property
			return nProps > 0;
		}

		/// <summary>
		/// Builds a value from a Property element's Name, Value, Assembly and Type attributes,
		/// returning the value and putting the property name in name.
		/// </summary>
		internal object ReadPropertyElement (out string name)
		{

			bool bEmpty = IsEmptyElement;
			string assembly = null, sType  = null, val = null;
			name = null;

			while (MoveToNextAttribute())
			{
				switch (Name)
				{
					case "Name":
						name = Value;
						break;

					case "Value":
						val = Value;
						break;
					
					case "Assembly":
						assembly = Value;
						break;

					case "Type":
						sType = Value;
						break;
					
					default:
						StringToObjectDelegate sto;
						// An attribute whose name matches a back convertor ends decoding at once
						// with its converted value.
						if (m_helper.m_backConvertors.TryGetValue(Name, out sto))
						{
							// Covers a Name attribute that comes after the convertor attribute.
							if (name == null)
								name = this["Name"];
							return sto(Value);
						}
						break;
				}
			}

			// Without a Type, or with a type that does not resolve, the raw Value string (possibly
			// null) is returned.
			if (sType != null)
			{
				Type t;
				if ((t = GetType (assembly, sType)) != null)
				{
					if (val != null)
					{
						object oTemp;
						
						try
						{
							// Conversion first uses the invariant culture, then ToColor for Color
							// types, then the current culture, and falls back to the raw string.
							oTemp = Convert.ChangeType (val, t, CultureInfo.InvariantCulture);
						}
						catch
						{
							try
							{
								if (t.Name == "Color")
									return ToColor(val);

								oTemp = Convert.ChangeType (val, t, CultureInfo.CurrentCulture);
							}
							catch
							{
								oTemp = val;
							}
						}
						
						return oTemp;
					}

					object  o;
				
					// Without a Value, an instance is created and, if it implements
					// IUISerializable, reads the element's children.
					o = CreateObject(t);
					if (!bEmpty)
					{
						while (Read() && this.NodeType != XmlNodeType.EndElement)
						{
							if (this.NodeType == XmlNodeType.Element)
							{
								IUISerializable i = o as IUISerializable;
								if (i != null)
									i.ReadXml (this);
							}
						}
					}
					return o;
				}
			}
			return val;
		}

		/// <summary>
		/// Applies a Property element to obj. String results for Image properties are queued for
		/// ImageData, and strings the helper cannot convert are dropped.
		/// </summary>
		internal void ReadAndSetPropertyElement (object obj)
		{
			string name;
			object val;
			val = ReadPropertyElement(out name);
			if (val != null)
			{
				PropertyDescriptor pd = TypeDescriptor.GetProperties (obj)[name];
				string sVal = val as string;
				if (sVal != null)
				{
					if (typeof (Image).IsAssignableFrom(pd.PropertyType))
					{
						RegisterImageLoad(obj, name, sVal);
						return;
					}
					if ((val = m_helper.ToObject(pd.PropertyType, sVal)) == null)
						return;
				}
				pd.SetValue (obj, val);
			}

		}
		/// <summary>
		/// Returns false for a null value, an unknown property, or a value nothing can convert; an
		/// Image property counts as success once queued.
		/// </summary>
		internal bool SetPropertyValue(object obj, string propertyName, string value)
		{
			if (value != null)
			{
				PropertyDescriptor pd = TypeDescriptor.GetProperties (obj)[propertyName];
				if (pd != null)
				{
					if (typeof (Image).IsAssignableFrom(pd.PropertyType))
					{
						RegisterImageLoad(obj, propertyName, value);
						return true;
					}
					Type t = pd.PropertyType;
					object o;
					// Fallback order after the helper: image lists named by the element's Source
					// or Value attribute, then TypeConverterEx.ToUnknownType.
					if ((o = m_helper.ToObject (t, value)) == null)
					{
						if (t == typeof (ImageListEx))
							o = ReadImageList() as ImageListEx;
						else if (t == typeof (ImageList))
							o = ReadImageList() as ImageList;
						else
							o = TypeConverterEx.ToUnknownType (pd, value);
					}
					if (o != null)
					{
						pd.SetValue (obj, o);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// An explicit assembly name is loaded and the type resolved in it. Without one, known
		/// namespaces are tried, then the text before the last dot is used as the assembly name;
		/// "A.B.C" loads assembly "A.B".
		/// </summary>
		internal Type GetType (string assembly, string sType)
		{
			Assembly a;
			if (assembly != null && assembly != "")
			{
				a = Assembly.Load (assembly);
				if (a != null)
					return a.GetType (sType);
				else
					return Type.GetType (sType);
			}
			else
			{
				Type t = GetType (sType);
				if (t == null)
				{
					int pointIndex = sType.LastIndexOf('.');
					if (pointIndex > 0)
					{
						assembly = sType.Substring (0, pointIndex);
						a = Assembly.Load (assembly);
						if (a != null)
							return a.GetType (sType);
					}
				}
				return t;
			}
		}

		/// sets the named property of the given object from the current XML element
		internal bool SetProperty (object parent, string propertyName)
		{
			// get the object's Property using reflection
			PropertyDescriptor pi = TypeDescriptor.GetProperties (parent).Find (propertyName, false);
			// False when the parent has no property of that name.
			return pi != null && SetProperty (pi, parent);
		}

		/// <summary>
		/// Reads a serializable, collection or array property value from the current element
		/// </summary>
		/// <param name="pi"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		internal bool SetProperty (PropertyDescriptor pi, object parent)
		{
			// IUISerializable values read the element themselves: a read-only property's existing
			// value is used, while a writable one gets a new instance from a parameterless
			// constructor. A read-only property holding null throws, which is caught and returns
			// false.
			try
			{
				Type t = pi.PropertyType;
				if (typeof (IUISerializable).IsAssignableFrom(t))
				{
					IUISerializable childObj;
					if (pi.IsReadOnly)
						childObj = pi.GetValue(parent) as IUISerializable;
					else
					{
						ConstructorInfo ci = t.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
						if (ci == null)
							return false;

						childObj = ci.Invoke (new object[0]) as IUISerializable;
						pi.SetValue (parent, childObj);
					}
					childObj.ReadXml (this);
					return true;
				}
				// Collections are filled from Item elements; writable ones are replaced by a fresh
				// instance first. A writable string property matches here too but has no
				// parameterless constructor and is not an array, so it returns false.
				if (typeof (IEnumerable).IsAssignableFrom(t))
				{
					IEnumerable inner = null;
					if (pi.IsReadOnly)
					{
						inner = pi.GetValue (parent) as IEnumerable;
						if (inner != null)
						{
							ReadCollection (inner, "Item", null);
							return true;
						}

					}
					else
					{
						ConstructorInfo ci = t.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
						if (ci != null)
						{
							inner = ci.Invoke (new object[0]) as IEnumerable;
							if (inner != null)
							{
								pi.SetValue (parent, inner);
								ReadCollection (inner, "Item", null);
								return true;
							}
						}
						else if (t.IsArray)
						{
							// Arrays have no parameterless constructor, so they are built from the
							// Value attribute by the helper.
							object o = m_helper.ToObject(t, this["Value"]);
							if (o != null)
							{
								pi.SetValue (parent, o);
								return true;
							}
						}
					}
					return false;
				}
				return false;
			}
			catch (Exception) 
			{
			}

			return false;
		}

		// reads an object or a list held in the current element into the given property
		private object SetProperty (object parent, PropertyDescriptor pd)
		{
			// A writable property receives a new instance of the element's Type, even null when
			// that type has no parameterless constructor; a read-only one supplies its current
			// value as a list.
			object val = null;

			if (!pd.IsReadOnly)
			{
				ConstructorInfo ci = GetType(this["Type"]).GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null); 
				if (ci != null)
					val = ci.Invoke (new object[0]);
				pd.SetValue (parent, val);
			}
			else 
				val = (IList) pd.GetValue (parent);

			// An IUISerializable value reads itself. A list is filled from child elements, each
			// created by its Type attribute or element name, and a nested Collection element stops
			// reading with a null result.
			if (val is IUISerializable)
				((IUISerializable)val).ReadXml (this);
			else if (val is IList)
			{
				while (Read())
				{
					if (NodeType == XmlNodeType.Element)
					{
						try
						{
							switch (this.Name)
							{	
									case ("Collection"):
										return null;	// we are done reading the values
									case ("Property"):
										ReadAndSetPropertyElement(val);
										break;
									case ("Object"):
										object o = ReadObject(this["Type"]);
										((IList)val).Add (o);
										break;
									default:
										string type = this["Type"];
										if (type == null)
											type = this.Name;
										object child = ReadObject(type);
										((IList)val).Add (child);
										break;
							}
						}
						catch
						{
						}
					}
					else if (NodeType == XmlNodeType.EndElement)
						break;
				}
			}
			return val;
		}

		/// <summary>
		/// A name without a comma is tried in the Renvaren.UIElements namespace, then in
		/// Renvaren.UICharts in that assembly; "X" is first tried as "Renvaren.UIElements.X".
		/// Otherwise the name is resolved as given.
		/// </summary>
		private Type GetType (string elementType)
		{
			if (elementType.IndexOf(',') < 0)
			{
				Type t = Type.GetType ("Renvaren.UIElements." + elementType);
				if (t != null)
					return t;
				t = Type.GetType ("Renvaren.UICharts." + elementType + ", Renvaren.UICharts");
				if (t != null)
					return t;
			}
			return Type.GetType (elementType);
		}

		/// <summary>
		/// The list is cleared before reading, and a collection that is not an IList throws. Each
		/// itemName element becomes an item, from t's parameterless constructor or the Type
		/// attribute. An item with no Type, or any other element, is read as a property of the
		/// collection itself.
		/// </summary>
		public void ReadCollection(IEnumerable collection, string itemName, Type t)
		{
			IList list = collection as IList;
			if (list != null)
			{
				// clear all the items in the collection
				list.Clear();
			
				while (Read())
				{
					if (NodeType == XmlNodeType.Element)
					{
						if (Name == itemName)
						{
							object itemObj = null;
                            if(t != null)
                            {
                                ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
                                if (ci == null)
                                    return;
                                itemObj = ci.Invoke(new object[0]);
                            }
							else
                            {
                                var type = this["Type"];
                                if(type == null)
                                {
                                    SetProperty(collection, itemName);
                                    continue;
                                }
                                itemObj = CreateObject(this["Type"]);
                            }
							// Reading stops at the first item that does not implement
							// IUISerializable, and also when t has no parameterless constructor.
							IUISerializable uis = itemObj as IUISerializable;
							if (uis != null)
							{
								uis.ReadXml(this);
                                if(itemObj != null) list.Add(itemObj);
							}
							else
								return;
						}
						else
						{
							SetProperty (collection, this.Name);
						}
					}
					else if (NodeType == XmlNodeType.EndElement)
						break;
				}
			}
			else
			{
				throw new Exception (string.Format("Xml argument \"{0}\" cant be decoder", itemName));
			}
		}


		/// <summary>
		/// Any failure, including an unknown type name, returns null. When bNeedScale is set, each
		/// new UIElement is scaled by scaleFactor and its scale flag reset.
		/// </summary>
		internal object CreateObject(string elementType)
		{
			object o = null;

			if (elementType == null)
				return null;
			try
			{
				Type t = GetType (elementType);
				try
				{
					o = TypeDescriptor.CreateInstance(null, t, null, null);	// support derived classes without default constructor
				}
				catch {}
			
				if (o == null)
				{
					ConstructorInfo ci = t.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
					if (ci == null)
						return null;
					o = ci.Invoke (new object[0]);
				}				

				if (bNeedScale && o is UIElement)
				{
					((UIElement)o).Scale(scaleFactor);
					((UIElement)o).ResetScaleFlag();
				}

				return o;
			}
			catch (Exception) 
			{
			}
			return null;
		}

		/// <summary>
		/// The cast makes types that are not UIElement throw inside the inner try, so those are
		/// built through their parameterless constructor instead; no scaling is applied here.
		/// </summary>
		internal object CreateObject(Type t)
		{
			object o = null;

			if (t == null)
				return null;
			try
			{
				try
				{
					o = (UIElement)TypeDescriptor.CreateInstance(null, t, null, null);	// support derived classes without default constructor
				}
				catch {}
			
				if (o == null)
				{
					ConstructorInfo ci = t.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
					if (ci != null)
						o = ci.Invoke (new object[0]);
				}				

				return o;
			}
			catch (Exception) 
			{
			}
			return null;
		}

		/// <summary>
		/// Builds an object from its type name. Non-serializable objects are filled from child
		/// elements until an end tag or a nested Object element, and failures on single children
		/// are ignored.
		/// </summary>
		private object ReadObject(string type)
		{
			object obj = null;
			ConstructorInfo ci = GetType(type).GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
			if (ci != null)
				obj = ci.Invoke (new object[0]);

			if (obj is IUISerializable)
			{
				((IUISerializable)obj).ReadXml (this);
			}
			else
			{
				while (Read())
				{
					if (NodeType == XmlNodeType.Element)
					{
						try
						{
							switch (this.Name)
							{
								case ("Object"):
									return obj;
								case ("Property"):
									ReadAndSetPropertyElement(obj);
									break;
								case ("Collection"):
									SetProperty(obj, TypeDescriptor.GetProperties (obj).Find (this["Name"], false));
									break;
								default:
									SetProperty(obj, this.Name);
									break;
							}
						}
						catch
						{
						}
					}
					else if (NodeType == XmlNodeType.EndElement)
						break;
				}
			}
			return obj;
		}
		/// <summary>
		/// A queued image assignment: the target object, the property to set and the image Name to
		/// match.
		/// </summary>
		private class ImageProperties
		{
			public object parent;	
			public string propertyName;		
			public string imageName;
			public ImageProperties(object p, string pName, string iName)
			{
				parent = p;
				propertyName = pName;
				imageName = iName;
			}
		}
	}


	/// <summary>
	/// List of resources we need to dispose
	/// </summary>
	public class UIResources : IDisposable
	{
		/// <summary>
		/// Images and image lists collected while decoding; Dispose disposes each disposable entry,
		/// and a second call does nothing.
		/// </summary>
		private List<object> m_imageLists;

		/// <summary>
		/// Creates a new resources object
		/// </summary>
		public UIResources ()
		{
		}

		/// <summary>
		/// Disposes the resources, we need to do this manually
		/// </summary>
		public void Dispose ()
		{
			if (m_imageLists != null)
			{
				foreach (object img in m_imageLists)
					if (img is IDisposable)
						((IDisposable)img).Dispose();
				m_imageLists.Clear();
				m_imageLists = null;
			}
		}

		/// <summary>
		/// The list is created on the first Add.
		/// </summary>
		internal void Add (object img)
		{
			if (m_imageLists == null)
				m_imageLists = new List<object> ();
			m_imageLists.Add(img);
		}
	}

}
